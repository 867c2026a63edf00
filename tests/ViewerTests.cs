/*
 * Checks the viewer and printing paths with real windows and a real print queue. Viewer tests
 * queue Ui steps and start the driver before the blocking Preview, Print or PrintSetup call, then
 * assert on Ui.Failure. Print tests take a listing of the PDF printer's folder with PdfFiles,
 * print, and let Printed find the file that appears or changes, reading it with pdftotext or
 * pdfinfo. The host-page test adds small EMF byte arrays and checks the page they form and
 * ODTransExt's static mutex.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DataDynamics.ActiveReports.Document;
using PriveZa;
using Xunit;
using static Tests.Reports;

namespace Tests
{
    /// <summary>Preview, exports, mail, page order, printing and host pages.</summary>
    public class ViewerTests
    {
        /// <summary>Three records, two to a page.</summary>
        static string TwoPageReport(string dir)
        {
            // With a Detail height of 4, the pages are expected to start with Okno uchylne and
            // then Drzwi.
            return Rpx(dir, "pages.rpx", "<Section Type=\"Detail\" Name=\"Detail\" Height=\"4\">" + Field("Nazwa", "Nazwa") + "</Section>",
                XmlSource(XmlData(dir, "<R Nazwa=\"Okno uchylne\" /><R Nazwa=\"Okno rozwierne\" /><R Nazwa=\"Drzwi\" />")));
        }

        static frmDesigner TwoPageDesigner()
        {
            frmDesigner designer = NewDesigner();
            designer.LoadReport(TwoPageReport(NewDir()));
            return designer;
        }

        static DataDynamics.ActiveReports.Viewer.Viewer Viewer() { return Ui.Find<DataDynamics.ActiveReports.Viewer.Viewer>(); }

        [Fact]
        public void PreviewExportsMailsAndReversesPages()
        {
            string dir = NewDir();
            Environment.SetEnvironmentVariable("WHOKNA_OUTBOX", Path.Combine(dir, "outbox"));
            frmDesigner designer = NewDesigner();
            designer.LoadReport(TwoPageReport(dir));
            string[] shown = null, reversed = null;
            // Each export step is followed by the path that answers its save dialog. The mail and
            // reorder steps open no dialog, and the last step closes the viewer so Preview
            // returns.
            var ui = new Ui()
                .Step(() => shown = Viewer().Document.Pages.Cast<Page>().Select(p => Texts(p)[0]).ToArray())
                .Step(() => Ui.Click("Eksportuj do HTML")).Path(Path.Combine(dir, "r.htm"))
                .Step(() => Ui.Click("Eksportuj do PDF")).Path(Path.Combine(dir, "r.pdf"))
                .Step(() => Ui.Click("Eksportuj do RTF")).Path(Path.Combine(dir, "r.rtf"))
                .Step(() => Ui.Click("Eksportuj do XLS")).Path(Path.Combine(dir, "r.xls"))
                .Step(() => Ui.Click("Eksportuj do TXT")).Path(Path.Combine(dir, "r.txt"))
                .Step(() => Ui.Click("Wyślij pocztą"))
                .Step(() => { Ui.Click("Zmień kolejność stron"); reversed = Viewer().Document.Pages.Cast<Page>().Select(p => Texts(p)[0]).ToArray(); })
                .Step(() => Application.OpenForms.Cast<Form>().First(f => f is frmViewer).Close());
            ui.Start();
            designer.Preview();
            Assert.Null(ui.Failure);
            Assert.Equal(new[] { "Okno uchylne", "Drzwi" }, shown);
            Assert.Equal(new[] { "Drzwi", "Okno uchylne" }, reversed);
            // The second record is looked for in the text exports; the PDFs go through pdftotext
            // instead.
            foreach (string file in new[] { "r.htm", "r.rtf", "r.xls", "r.txt" })
                Assert.Contains("Okno rozwierne", File.ReadAllText(Path.Combine(dir, file)));
            Assert.Contains("Okno uchylne", PdfText(Path.Combine(dir, "r.pdf")));
            // Mail leaves rpt.pdf in the outbox set above, and no file of that name in the temp
            // folder.
            Assert.Contains("Drzwi", PdfText(Path.Combine(dir, "outbox", "rpt.pdf")));
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "rpt.pdf")));
        }

        static string PdfText(string pdf, string tool = "pdftotext")
        {
            // For pdftotext the trailing "-" sends the text to standard output; other tools get
            // only the quoted path.
            var p = Process.Start(new ProcessStartInfo(tool, "\"" + pdf + "\"" + (tool == "pdftotext" ? " -" : "")) { RedirectStandardOutput = true, UseShellExecute = false });
            // Output is read to the end before WaitForExit, so a full pipe cannot stall the child
            // process.
            string text = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return text;
        }

        /// <summary>Where cups-pdf puts the jobs of this user (root in CI): its home's PDF folder.</summary>
        static readonly string PdfDir = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "/root", "PDF");

        /// <summary>Waits until CUPS has no job left, so each print's PDF is written whole.</summary>
        static void WaitForPrinter()
        {
            // There are at most 60 checks, 500 ms apart, about 30 seconds. The sleep sits in the
            // loop's step, so the first check runs at once; if jobs remain after the last check,
            // the method just returns.
            for (int i = 0; i < 60; i++, Thread.Sleep(500))
            {
                var p = Process.Start(new ProcessStartInfo("lpstat", "-o") { RedirectStandardOutput = true, UseShellExecute = false });
                string jobs = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // lpstat -o prints nothing when no job is queued.
                if (jobs.Trim() == "") return;
            }
        }

        /// <summary>The PDF printer's files with their times, before a print.</summary>
        static System.Collections.Generic.Dictionary<string, DateTime> PdfFiles()
        {
            WaitForPrinter();
            // Each file is keyed to its last write time in UTC. A missing folder gives an empty
            // listing.
            return Directory.Exists(PdfDir) ? Directory.GetFiles(PdfDir).ToDictionary(f => f, File.GetLastWriteTimeUtc) : new System.Collections.Generic.Dictionary<string, DateTime>();
        }

        /// <summary>The text of the PDF that the printer writes anew after the given listing.</summary>
        static string Printed(System.Collections.Generic.Dictionary<string, DateTime> before, string tool = "pdftotext")
        {
            string printed = null;
            // A file counts as printed when it is new or its write time differs from the listing.
            // The folder is polled for about 30 seconds.
            for (int i = 0; i < 60 && printed == null; i++, Thread.Sleep(500))
                printed = (Directory.Exists(PdfDir) ? Directory.GetFiles(PdfDir) : new string[0])
                    .FirstOrDefault(f => !before.ContainsKey(f) || before[f] != File.GetLastWriteTimeUtc(f));
            Assert.NotNull(printed);
            // Waiting again lets the job finish writing before the file is read.
            WaitForPrinter();
            return PdfText(printed, tool);
        }

        /// <summary>The viewer's own Print button; the tests' settings pick Print2, which prints each page as a picture.</summary>
        [Fact]
        public void ViewerPrintButtonPrintsThroughTheInteropPrinter()
        {
            var before = PdfFiles();
            frmDesigner designer = TwoPageDesigner();
            var ui = new Ui().Step(() => Ui.Click("Print")).Press("OK")
                .Step(() => Application.OpenForms.Cast<Form>().First(f => f is frmViewer).Close());
            ui.Start();
            designer.Preview();
            Assert.Null(ui.Failure);
            string printed = Printed(before, "pdfinfo");
            // pdfinfo pads its labels, so the line must match with its spaces. Two pages means
            // both report pages went out.
            Assert.Contains("Pages:           2", printed);
        }

        [Fact]
        public void PreviewInTheHostsViewerControl()
        {
            frmDesigner designer = TwoPageDesigner();
            frmViewerCtrl viewer = new frmViewerCtrl();
            // m_modal is cleared before GetPreview and no Ui driver is queued, so the call has to
            // return the document without waiting in a modal loop.
            viewer.m_modal = false;
            Document doc = (Document)designer.GetPreview(viewer);
            Assert.Equal(2, doc.Pages.Count);
            Assert.Contains("Drzwi", Texts(doc));
        }

        [Fact]
        public void PrintThroughThePrintDialog()
        {
            var before = PdfFiles();
            frmDesigner designer = TwoPageDesigner();
            var ui = new Ui().Press("OK");
            ui.Start();
            // The queued OK answers the print dialog that Print(false) opens.
            designer.Print(false);
            Assert.Null(ui.Failure);
            Assert.Contains("Okno rozwierne", Printed(before));
        }

        [Fact]
        public void DirectPrintComesOutOfThePdfPrinter()
        {
            var before = PdfFiles();
            frmDesigner designer = TwoPageDesigner();
            // No driver is queued, so this call has to finish without any dialog.
            designer.PrintEx(true, 1, "PDF");
            string text = Printed(before);
            Assert.Contains("Okno uchylne", text);
            Assert.Contains("Drzwi", text);
        }

        [Fact]
        public void PrinterInterfaceGivesMarginsInTenthsOfAMillimetre()
        {
            IPrinterInterface printer = new frmDesigner().GetPrinter();
            // The expected starting margins are 50 at the top and 88 at the bottom.
            Assert.Equal(50, printer.MarginTop);
            Assert.Equal(88, printer.MarginBottom);
            Assert.True(printer.PaperWidth > 0 && printer.PaperHeight > printer.PaperWidth);
            Assert.Equal(0, printer.GetDevNames);
            // A cancelled page setup leaves the margins as they were.
            var ui = new Ui().Press("Cancel");
            ui.Start();
            printer.PrintSetup();
            Assert.Null(ui.Failure);
            Assert.Equal(50, printer.MarginTop);
            // The page setup scales the margins by 2.54 before the dialog opens (the dialog then
            // rounds them through its own units), and OK keeps what the dialog gives.
            ui = new Ui().Press("OK");
            ui.Start();
            printer.PrintSetup();
            Assert.Null(ui.Failure);
            // From 50, scaling by 2.54 gives 127, and the range allows for the dialog's rounding.
            Assert.InRange(printer.MarginTop, 126, 131);
        }

        /// <summary>A minimal EMF: header, one rectangle, end of file.</summary>
        static byte[] Emf()
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            foreach (int v in new[] { 1, 88, 0, 0, 99, 99, 0, 0, 2645, 2645, 0x464D4520, 0x10000, 132, 3 }) w.Write(v);
            w.Write((short)1); w.Write((short)0);
            foreach (int v in new[] { 0, 0, 0, 1024, 768, 320, 240, 43, 24, 10, 10, 90, 90, 14, 20, 0, 16, 20 }) w.Write(v);
            return ms.ToArray();
        }

        [Fact]
        public void HostPagesLeadTheNextDocument()
        {
            string dir = NewDir();
            frmDesigner designer = NewDesigner();
            designer.GetPrinter();
            // Both EMFs go onto one host page. GetPrinter is called first, and that page is
            // expected ahead of the report's two pages.
            Assert.True(designer.AddPage(Emf(), Emf()));
            designer.LoadReport(TwoPageReport(dir));
            Document doc = designer.GetDocument();
            Assert.Equal(3, doc.Pages.Count);
            Assert.IsType<WHPage>(doc.Pages[0]);
            var images = doc.Pages[0].CanvasItems.OfType<DrawImageItem>().ToList();
            Assert.Equal(2, images.Count);
            // The second host picture stays inside the right margin.
            Assert.True(images[1].Bounds.Right <= doc.Pages[0].Width - doc.Pages[0].Margins.Right + 0.001f);
            Assert.Equal("Okno uchylne", Texts(doc.Pages[1])[0]);
            // A page whose data is no metafile gives its guard back for the next page.
            designer.AddPage(new byte[] { 1, 2, 3 }, null);
            var mutex = (Mutex)typeof(frmDesigner).Assembly.GetType("PriveZa.ODTransExt")
                .GetField("s_mutex", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            // A Mutex can be entered again by the thread that holds it, so the check runs on a
            // pool thread, where it succeeds only if no one holds the mutex. It is released right
            // after.
            Assert.True(System.Threading.Tasks.Task.Run(() => { bool free = mutex.WaitOne(2000); if (free) mutex.ReleaseMutex(); return free; }).Result);
        }
    }
}
