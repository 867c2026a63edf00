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
        static Designer Designer() { return Ui.Find<Designer>(); }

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
            toolbox.SetSelectedToolboxItem(toolbox.GetToolboxItems(category).Cast<ToolboxItem>().First(i => i.DisplayName == tool));
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Designer(), new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, 25, 0) });
        }

        static object Wrapper(frmDesigner designer, string getter, object control)
        {
            return typeof(frmDesigner).GetMethod(getter, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(designer, new[] { control });
        }

        static void Show(frmDesigner designer, Ui ui)
        {
            ui.Step(() => MenuClick("Exit")).Start();
            designer.Show(true);
            Assert.Null(ui.Failure);
        }

        [Fact]
        public void DesignerWindowOpensWithToolboxMenusAndProperties()
        {
            string[] categories = null, fileMenu = null;
            object properties = null;
            frmDesigner designer = NewDesigner();
            Show(designer, new Ui()
                .Step(() => categories = Ui.Find<DataDynamics.ActiveReports.Design.Toolbox.Toolbox>().CategoryNames.Cast<string>().ToArray())
                .Step(() => fileMenu = Application.OpenForms.Cast<Form>().SelectMany(Ui.All).OfType<MenuStrip>().First().Items.OfType<ToolStripMenuItem>()
                    .First().DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToArray())
                .Step(() => { MenuClick("Report properties"); properties = Ui.Find<PropertyGrid>().SelectedObject; }));
            Assert.Contains("WH Okna", categories);
            Assert.Equal(new[] { "New", "Open...", "Save", "Save As...", "", "Report properties", "", "Exit" }, fileMenu);
            Assert.IsType<ActiveReport>(properties);
        }

        [Fact]
        public void WindowAndNoteToolsAreSavedAndLoadBack()
        {
            string dir = NewDir(), file = Path.Combine(dir, "new.rpx");
            frmDesigner designer = NewDesigner();
            Show(designer, new Ui()
                .Step(() => Place("ActiveReports 6", "TextBox", 10))
                .Step(() => Place("WH Okna", "Okno", 150))
                .Step(() => ((WHOkno)Ui.Find<PropertyGrid>().SelectedObject).DataField = "Guid")
                .Step(() => Place("WH Okna", "Notatka", 300))
                .Step(() => ((WHNotatka)Ui.Find<PropertyGrid>().SelectedObject).RodzajNotatki = ERodzajNotatki.eDokument)
                .Step(() => MenuClick("Save As...")).Path(file));
            frmDesigner loader = NewDesigner();
            Assert.True(loader.LoadReport(file));
            var controls = loader.m_last_rpt.Sections["Detail"].Controls.Cast<ARControl>().ToList();
            Assert.Single(controls.OfType<DataDynamics.ActiveReports.TextBox>());
            Assert.Equal("Guid", ((WHOkno)Wrapper(loader, "GetWHOkno", controls.OfType<Picture>().Single())).DataField);
            Assert.Equal(ERodzajNotatki.eDokument, ((WHNotatka)Wrapper(loader, "GetWHNotatka", controls.OfType<DataDynamics.ActiveReports.RichTextBox>().Single())).RodzajNotatki);
        }

        [Fact]
        public void OpenShowsSubReportTabsAndPreviews()
        {
            string dir = NewDir();
            Rpx(dir, "sub.rpx", "<Section Type=\"Detail\" Name=\"SubDetail\" Height=\"0.25\">" + Field("Nr", "Nr") + "</Section>");
            string main = Rpx(dir, "main.rpx", "<Section Type=\"Detail\" Name=\"Detail\" Height=\"0.6\">" + Field("Nazwa", "Nazwa")
                + "<Control Type=\"AR.SubReport\" Name=\"Sub1\" Left=\"0\" Top=\"0.3\" Width=\"3\" Height=\"0.25\" ReportName=\"sub.rpx\" /></Section>",
                XmlSource(XmlData(dir, "<R Nazwa=\"Okno uchylne\" />")));
            string[] tabs = null, previewed = null;
            frmDesigner designer = NewDesigner();
            Show(designer, new Ui()
                .Step(() => MenuClick("Open...")).Path(main)
                .Step(() => tabs = Ui.Find<TabControl>().TabPages.Cast<TabPage>().Select(t => t.Text).ToArray())
                .Step(() => Ui.Click("Preview"))
                .Step(() => { previewed = Texts(Ui.Find<DataDynamics.ActiveReports.Viewer.Viewer>().Document).ToArray(); Application.OpenForms.Cast<Form>().First(f => f is frmViewer).Close(); })
                .Step(() => Assert.True(designer.SaveReport())));
            Assert.Equal(new[] { "Main report", "Sub1" }, tabs);
            Assert.Contains("Okno uchylne", previewed);
            Assert.True(NewDesigner().LoadReport(main));
        }

        [Fact]
        public void LockedControlsCannotBeDeleted()
        {
            int locked = -1, unlocked = -1;
            frmDesigner designer = NewDesigner();
            designer.CanEditLocked = true;
            Func<int> count = () => Designer().Report.Sections["Detail"].Controls.Count;
            Show(designer, new Ui()
                .Step(() => Place("ActiveReports 6", "TextBox", 10))
                .Step(() => { Ui.Click("Lock"); Ui.Click("Delete"); locked = count(); })
                .Step(() => { Ui.Click("Unlock"); Ui.Click("Delete"); unlocked = count(); }));
            Assert.Equal(1, locked);
            Assert.Equal(0, unlocked);
        }

        [Fact]
        public void PropertyConvertersMapLabelsToValues()
        {
            Assert.Equal("wszystkie", new WymiarowaniaConverter().ConvertTo(null, null, ERodzajWym.eWszystkie, typeof(string)));
            Assert.Equal(ERodzajWym.eSłupkiWym, new WymiarowaniaConverter().ConvertFrom(null, null, "tylko łaczniki"));
            Assert.Equal(ERodzajWym.eWszystkie, new WymiarowaniaConverter().ConvertFrom(null, null, "nic"));
            Assert.Equal(ESposobKolorowania.eMono, new KoloryConverter().ConvertFrom(null, null, "nic"));
            Assert.Equal("według typu", new KoloryConverter().ConvertTo(null, null, ESposobKolorowania.eWgTypu, typeof(string)));
            Assert.Equal("Notatka pozycji", new RodzajNotatkiConverter().ConvertTo(null, null, ERodzajNotatki.ePozycja, typeof(string)));
            Assert.Equal(ERodzajNotatki.ePozycja, new RodzajNotatkiConverter().ConvertFrom(null, null, "nic"));
        }
    }
}
