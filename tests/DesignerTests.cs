/*
 * Tests that drive the report designer (frmDesigner) through its own window. Each test builds a
 * chain of Ui steps. Show then appends a final Exit menu click, starts the chain, calls
 * designer.Show(true) and fails if the Ui recorded a failure. Menu items, toolbox tools and the
 * Detail section are reached through the open forms' control trees and by reflection on non-public
 * members, so these helpers depend on the designer's menu texts, toolbox names and private method
 * names. Saved reports are read back with LoadReport and m_last_rpt. The WHOkno and WHNotatka
 * wrappers are recovered from their controls through the designer's private getters.
 */
using System;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DataDynamics.ActiveReports;
using DataDynamics.ActiveReports.Design;
using PriveZa;
using Xunit;
using static Tests.Reports;

namespace Tests
{
    /// <summary>The designer window (frmDesigner.Show), driven through its menus, tools and handlers.</summary>
    public class DesignerTests
    {
        /// <summary>
        /// The design surface that Place clicks into, and whose Report and Selection the lock test
        /// reads and changes.
        /// </summary>
        static Designer Designer() { return Ui.Find<Designer>(); }

        /// <summary>
        /// Only the first level of each top menu's drop-down is searched, across every open form's
        /// menu strips; First throws when no item has exactly that text, so a renamed entry fails
        /// the step.
        /// </summary>
        static void MenuClick(string text)
        {
            Application.OpenForms.Cast<Form>().SelectMany(Ui.All).OfType<MenuStrip>().SelectMany(m => m.Items.OfType<ToolStripMenuItem>())
                .SelectMany(m => m.DropDownItems.OfType<ToolStripItem>()).First(i => i.Text == text).PerformClick();
        }

        /// <summary>Picks the toolbox item and clicks into the Detail section, as a user places a control.</summary>
        static void Place(string category, string tool, int x)
        {
            var toolbox = Ui.Find<DataDynamics.ActiveReports.Design.Toolbox.Toolbox>();
            toolbox.SelectedCategory = category;
            // The category is chosen before the item, and First throws if that category lists no
            // item with the display name, e.g. "Okno" must be under "WH Okna".
            toolbox.SetSelectedToolboxItem(toolbox.GetToolboxItems(category).Cast<ToolboxItem>().First(i => i.DisplayName == tool));
            // OnMouseDown is protected, so it is invoked by reflection as a left click at (x, 25);
            // callers pass x values of 10, 150 and 300 to keep placed controls apart.
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Designer(), new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, 25, 0) });
        }

        /// <summary>
        /// Calls a non-public getter such as GetWHOkno or GetWHNotatka with a report control, and
        /// returns the wrapper the designer keeps for that control.
        /// </summary>
        static object Wrapper(frmDesigner designer, string getter, object control)
        {
            return typeof(frmDesigner).GetMethod(getter, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(designer, new[] { control });
        }

        static void Show(frmDesigner designer, Ui ui)
        {
            // Exit is added as the last step, so the window opened below is closed after the
            // test's own steps.
            ui.Step(() => MenuClick("Exit")).Start();
            designer.Show(true);
            // Any failure the Ui recorded while running the steps fails the test here, once Show
            // has returned.
            Assert.Null(ui.Failure);
        }

        [Fact]
        public void DesignerWindowOpensWithToolboxMenusAndProperties()
        {
            string[] categories = null, fileMenu = null;
            object properties = null;
            frmDesigner designer = NewDesigner();
            // The three steps read the toolbox category names, the texts of the first menu's
            // drop-down items, and the property grid's object after Report properties is chosen.
            Show(designer, new Ui()
                .Step(() => categories = Ui.Find<DataDynamics.ActiveReports.Design.Toolbox.Toolbox>().CategoryNames.Cast<string>().ToArray())
                .Step(() => fileMenu = Application.OpenForms.Cast<Form>().SelectMany(Ui.All).OfType<MenuStrip>().First().Items.OfType<ToolStripMenuItem>()
                    .First().DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToArray())
                .Step(() => { MenuClick("Report properties"); properties = Ui.Find<PropertyGrid>().SelectedObject; }));
            Assert.Contains("WH Okna", categories);
            // Separators come through as empty texts, so the File menu holds six commands and two
            // separators in this order.
            Assert.Equal(new[] { "New", "Open...", "Save", "Save As...", "", "Report properties", "", "Exit" }, fileMenu);
            // Report properties puts the report object itself into the property grid.
            Assert.IsType<ActiveReport>(properties);
        }

        [Fact]
        public void WindowAndNoteToolsAreSavedAndLoadBack()
        {
            // One new folder holds both files: Save writes new.rpx, Save As writes copy.rpx, and
            // the copy is the one loaded back.
            string dir = NewDir(), file = Path.Combine(dir, "new.rpx"), copy = Path.Combine(dir, "copy.rpx");
            frmDesigner designer = NewDesigner();
            // Each Path step gives the file name for the save dialog that the menu click before it
            // opens.
            Show(designer, new Ui()
                .Step(() => MenuClick("New"))
                .Step(() => Place("ActiveReports 6", "TextBox", 10))
                .Step(() => Place("WH Okna", "Okno", 150))
                .Step(() => ((WHOkno)Ui.Find<PropertyGrid>().SelectedObject).DataField = "Guid")
                .Step(() => Place("WH Okna", "Notatka", 300))
                .Step(() => ((WHNotatka)Ui.Find<PropertyGrid>().SelectedObject).RodzajNotatki = ERodzajNotatki.eDokument)
                // A new report (File, New) previewed still has no file: Save asks for one.
                .Step(() => Ui.Click("Preview"))
                .Step(() => Application.OpenForms.Cast<Form>().First(f => f is frmViewer).Close())
                .Step(() => MenuClick("Save")).Path(file)
                .Step(() => MenuClick("Save As...")).Path(copy));
            Assert.True(File.Exists(file) && File.Exists(copy));
            // A second designer reads the copy, so the checks rest on the file alone and not on
            // state kept by the designer that saved it.
            frmDesigner loader = NewDesigner();
            Assert.True(loader.LoadReport(copy));
            // A window is stored as a Picture and a note as a RichTextBox. Each is found by
            // control type, and its wrapper shows whether the value set in the grid survived
            // saving and loading.
            var controls = loader.m_last_rpt.Sections["Detail"].Controls.Cast<ARControl>().ToList();
            Assert.Single(controls.OfType<DataDynamics.ActiveReports.TextBox>());
            Assert.Equal("Guid", ((WHOkno)Wrapper(loader, "GetWHOkno", controls.OfType<Picture>().Single())).DataField);
            Assert.Equal(ERodzajNotatki.eDokument, ((WHNotatka)Wrapper(loader, "GetWHNotatka", controls.OfType<DataDynamics.ActiveReports.RichTextBox>().Single())).RodzajNotatki);
        }

        [Fact]
        public void OpenShowsSubReportTabsAndPreviews()
        {
            // The sub-report lies in a sibling folder whose name starts with the main folder's.
            string dir = Path.Combine(NewDir(), "rep"), subDir = dir + "2";
            Directory.CreateDirectory(dir);
            Directory.CreateDirectory(subDir);
            // The sub-report's ReportName is its full path. The main report's XML data gives a
            // single row with Nazwa "Okno uchylne" and Obrazek "A-100".
            string sub = Rpx(subDir, "sub.rpx", "<Section Type=\"Detail\" Name=\"SubDetail\" Height=\"0.25\">" + Field("Nr", "Nr") + "</Section>");
            string main = Rpx(dir, "main.rpx", "<Section Type=\"Detail\" Name=\"Detail\" Height=\"0.9\">" + Field("Nazwa", "Nazwa")
                + "<Control Type=\"AR.SubReport\" Name=\"Sub1\" Left=\"0\" Top=\"0.3\" Width=\"3\" Height=\"0.25\" ReportName=\"" + sub + "\" />"
                + "<Control Type=\"AR.Picture\" Name=\"Okno1\" Left=\"4\" Top=\"0\" Width=\"1\" Height=\"0.5\" Tag=\"WHOkno\" />"
                + Field("Obrazek", "Obrazek", 0.6f) + "</Section>",
                XmlSource(XmlData(dir, "<R Nazwa=\"Okno uchylne\" Obrazek=\"A-100\" />")));
            string[] tabs = null, previewed = null;
            int pictures = 0, ink = 0;
            frmDesigner designer = NewDesigner();
            // Opens main.rpx, reads the tab titles, previews the report, and finally saves it
            // unchanged with SaveReport.
            Show(designer, new Ui()
                .Step(() => MenuClick("Open...")).Path(main)
                .Step(() => tabs = Ui.Find<TabControl>().TabPages.Cast<TabPage>().Select(t => t.Text).ToArray())
                .Step(() => Ui.Click("Preview"))
                .Step(() =>
                {
                    var viewer = Ui.Find<DataDynamics.ActiveReports.Viewer.Viewer>();
                    var doc = viewer.Document;
                    previewed = Texts(doc).ToArray();
                    // On the first page, only the window's Picture becomes an image item; the text
                    // bounds used below are in inches.
                    pictures = doc.Pages[0].CanvasItems.OfType<DataDynamics.ActiveReports.Document.DrawImageItem>().Count();
                    // The text laid out after the window is drawn on the shown page (96 dots per inch).
                    var shown = (System.Drawing.Bitmap)Ui.All(viewer).OfType<PictureBox>().First().Image;
                    var r = doc.Pages[0].CanvasItems.OfType<DataDynamics.ActiveReports.Document.DrawText2>().First(t => t.Text == "A-100").Bounds;
                    // Converts inches to pixels at 96 per inch, e.g. a box from 0.6 to 0.8 inch
                    // tall spans rows 57 through 75, and counts pixels darker than half
                    // brightness.
                    for (int x = (int)(r.Left * 96); x < (int)(r.Right * 96); x++)
                        for (int y = (int)(r.Top * 96); y < (int)(r.Bottom * 96); y++)
                            if (shown.GetPixel(x, y).GetBrightness() < 0.5f) ink++;
                    // The preview is closed so that the next step, SaveReport, runs with only the
                    // designer open.
                    Application.OpenForms.Cast<Form>().First(f => f is frmViewer).Close();
                })
                .Step(() => Assert.True(designer.SaveReport())));
            // One tab for the main report and one named after the SubReport control.
            Assert.Equal(new[] { "Main report", "Sub1" }, tabs);
            Assert.Contains("Okno uchylne", previewed);
            // The window drawn for the preview is its picture's image.
            Assert.Equal(1, pictures);
            Assert.True(ink > 0);
            // Saving keeps the sub-report's full path as written, even though its folder name
            // begins with the main folder's name.
            Assert.Contains("ReportName=\"" + sub + "\"", File.ReadAllText(main));
            Assert.True(NewDesigner().LoadReport(main));
        }

        [Fact]
        public void LockedControlsCannotBeDeleted()
        {
            // A count left at -1 means its step never ran.
            int locked = -1, mixed = -1, unlocked = -1;
            frmDesigner designer = NewDesigner();
            designer.CanEditLocked = true;
            // Read anew on each call, because the Detail section's controls change as the steps
            // run.
            Func<ControlCollection> controls = () => Designer().Report.Sections["Detail"].Controls;
            // A lone locked TextBox survives Delete. A second TextBox is then placed and both are
            // selected with the locked one first, so Delete removes neither. Unlock on that
            // selection lets Delete remove both.
            Show(designer, new Ui()
                .Step(() => Place("ActiveReports 6", "TextBox", 10))
                .Step(() => { Ui.Click("Lock"); Ui.Click("Delete"); locked = controls().Count; })
                // A section takes no lock; a selection with a locked control first is not deleted.
                .Step(() => { Designer().Selection.Select(Designer().Report.Sections["Detail"]); Ui.Click("Lock"); })
                .Step(() => Place("ActiveReports 6", "TextBox", 150))
                .Step(() => { Designer().Selection.Select(controls()[0]); Designer().Selection.Select(controls()[1], true); Ui.Click("Delete"); mixed = controls().Count; })
                .Step(() => { Ui.Click("Unlock"); Ui.Click("Delete"); unlocked = controls().Count; }));
            Assert.Equal(1, locked);
            // Both controls remain, not only the locked one.
            Assert.Equal(2, mixed);
            Assert.Equal(0, unlocked);
        }

        [Fact]
        public void PropertyConvertersMapLabelsToValues()
        {
            Assert.Equal("wszystkie", new WymiarowaniaConverter().ConvertTo(null, null, ERodzajWym.eWszystkie, typeof(string)));
            Assert.Equal(ERodzajWym.eSłupkiWym, new WymiarowaniaConverter().ConvertFrom(null, null, "tylko łaczniki"));
            // An unknown label falls back to eWszystkie here; KoloryConverter falls back to eMono
            // and RodzajNotatkiConverter to ePozycja.
            Assert.Equal(ERodzajWym.eWszystkie, new WymiarowaniaConverter().ConvertFrom(null, null, "nic"));
            Assert.Equal(ESposobKolorowania.eMono, new KoloryConverter().ConvertFrom(null, null, "nic"));
            Assert.Equal("według typu", new KoloryConverter().ConvertTo(null, null, ESposobKolorowania.eWgTypu, typeof(string)));
            Assert.Equal("Notatka pozycji", new RodzajNotatkiConverter().ConvertTo(null, null, ERodzajNotatki.ePozycja, typeof(string)));
            Assert.Equal(ERodzajNotatki.ePozycja, new RodzajNotatkiConverter().ConvertFrom(null, null, "nic"));
            // Location and Size are edited as text in the grid.
            var note = new WHNotatka(new DataDynamics.ActiveReports.RichTextBox(), null);
            var okno = new WHOkno(new Picture(), null);
            // Location and Size go through their property descriptors' converters from invariant
            // text, as typed in the grid; "1.5, 2" becomes PointF(1.5, 2) and "3, 0.25" becomes
            // SizeF(3, 0.25).
            foreach (object o in new object[] { note, okno })
            {
                var props = System.ComponentModel.TypeDescriptor.GetProperties(o);
                props["Location"].SetValue(o, props["Location"].Converter.ConvertFromInvariantString("1.5, 2"));
                props["Size"].SetValue(o, props["Size"].Converter.ConvertFromInvariantString("3, 0.25"));
            }
            Assert.Equal(new System.Drawing.PointF(1.5f, 2f), note.Location);
            Assert.Equal(new System.Drawing.SizeF(3f, 0.25f), okno.Size);
            // The converter writes back the same text it read.
            Assert.Equal("1.5, 2", System.ComponentModel.TypeDescriptor.GetProperties(okno)["Location"].Converter.ConvertToInvariantString(okno.Location));
        }

        /// <summary>
        /// Every instance has hash code 1, which forces two windows to collide.
        /// </summary>
        class SameHashWindow : WHOkno
        {
            public SameHashWindow() : base(new Picture(), null) { }
            public override int GetHashCode() { return 1; }
        }

        /// <summary>Mono gives a new object the hash code of a collected one, so two windows can share it.</summary>
        [Fact]
        public void WindowsSharingAHashCodeKeepTheirOwnTags()
        {
            frmDesigner designer = NewDesigner();
            // AddWHOknoInstance returns the tag to store on the window's Picture; GetWHOkno must
            // map each tag back to its own window despite the equal hash codes.
            MethodInfo add = typeof(frmDesigner).GetMethod("AddWHOknoInstance", BindingFlags.Instance | BindingFlags.NonPublic);
            var first = new SameHashWindow();
            var second = new SameHashWindow();
            var a = new Picture { Tag = add.Invoke(designer, new object[] { first }) };
            var b = new Picture { Tag = add.Invoke(designer, new object[] { second }) };
            // Checked with Same, not Equal, because the exact instance that was added must come
            // back.
            Assert.Same(first, Wrapper(designer, "GetWHOkno", a));
            Assert.Same(second, Wrapper(designer, "GetWHOkno", b));
        }
    }
}
