/*
 * Runs reports through frmDesigner with the host's automation object attached and checks what the
 * host adds: pictures for controls tagged WHOkno, rich-text notes for controls tagged WHNotatka,
 * the example program's data command, and sending a file to an outbox. WindowReport writes a
 * documents file and points WHOKNA_DOCUMENTS at it before building the layout, so the note text
 * can come from that file when the report runs. These environment variables hold for the whole
 * process, so each test sets the ones it needs before calling the designer.
 */
using System;
using System.IO;
using System.Linq;
using DataDynamics.ActiveReports.Document;
using PriveZa;
using Xunit;
using static Tests.Reports;

namespace Tests
{
    /// <summary>The host's part: its automation object's drawings and notes, and the example's commands.</summary>
    public class HostTests
    {
        /// <summary>A report with a window picture (drawn from Obrazek) and a footer note bound to SrcDoc.</summary>
        static string WindowReport(string dir)
        {
            // Document 7 holds one Pozycja and a footer note in RTF. The first data record names
            // SrcDoc 7 and an Obrazek; the second names neither.
            File.WriteAllText(Path.Combine(dir, "documents.xml"), "<Documents><Document srcdoc=\"7\"><Pozycja srcdoc=\"7\" bizApp=\"okna\" pozGuid=\"3f2504e0-4f89-11d3-9a0c-0305e82c3301\" />"
                + "<Note kind=\"footer\">{\\rtf1\\ansi Notatka {\\b siedem}\\par}</Note></Document></Documents>");
            Environment.SetEnvironmentVariable("WHOKNA_DOCUMENTS", Path.Combine(dir, "documents.xml"));
            return Rpx(dir, "okna.rpx", "<Section Type=\"Detail\" Name=\"Detail\" Height=\"1.5\">" + Field("Nr", "Nr")
                + "<Control Type=\"AR.Picture\" Name=\"Okno1\" Left=\"4\" Top=\"0\" Width=\"1\" Height=\"1\" Tag=\"WHOkno\" />"
                + "<Control Type=\"AR.RichTextBox\" Name=\"Notatka1\" Left=\"0\" Top=\"0.3\" Width=\"3\" Height=\"0.25\" Tag=\"WHNotatka\" /></Section>",
                XmlSource(XmlData(dir, "<R Nr=\"1\" SrcDoc=\"7\" Obrazek=\"A-100\" /><R Nr=\"2\" />")));
        }

        [Fact]
        public void WindowsAreDrawnByTheHostAndNotesComeFromItsDocument()
        {
            string dir = NewDir();
            frmDesigner designer = NewDesigner();
            Assert.True(designer.LoadReport(WindowReport(dir)));
            Document doc = Load(designer.GetDocumentData(true));
            Page page = doc.Pages[0];
            var images = page.CanvasItems.OfType<DrawImageItem>().ToList();
            Assert.Single(images);
            // The picture's X comes out as 5, one more than the control's Left of 4.
            Assert.Equal(5f, images[0].Bounds.X, 1);
            Assert.Equal(96, images[0].Image.Width);
            // Only rich-text items with a visible colour are counted, and just one is expected
            // although the detail runs for two records.
            var notes = page.CanvasItems.OfType<DrawText2>().Where(t => t.Rtf != null && t.ForeColor.A > 0).ToList();
            Assert.Single(notes);
            Assert.Equal("Notatka siedem", notes[0].Text);
            Assert.Contains("{\\b siedem}", notes[0].Rtf);
        }

        [Fact]
        public void ExampleDataCommandWritesTheDocument()
        {
            string dir = NewDir();
            string report = WindowReport(dir);
            string output = Path.Combine(dir, "out.rdf");
            Assert.Equal(0, PriveZaHost.Program.Main(new[] { "data", report, output }));
            var texts = Texts(Load(File.ReadAllBytes(output)));
            Assert.Contains("Notatka siedem", texts);
            Assert.Contains("2", texts);
        }

        [Fact]
        public void MailedFileReachesTheHostsOutbox()
        {
            string dir = NewDir(), file = Path.Combine(dir, "raport.pdf");
            File.WriteAllText(file, "%PDF-1.4");
            Environment.SetEnvironmentVariable("WHOKNA_OUTBOX", Path.Combine(dir, "outbox"));
            var host = (IWHOknaPrintSupport)Internal(NewDesigner(), "m_doc");
            // SendFile has to leave a file of the same name in the outbox folder, which the test
            // never creates beforehand.
            Assert.True(host.SendFile(file));
            Assert.True(File.Exists(Path.Combine(dir, "outbox", "raport.pdf")));
        }
    }
}
