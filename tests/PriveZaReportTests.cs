/*
 * Loads layouts written by the Reports helpers into frmDesigner and checks the results: sub-report
 * parameters and lookup, zoom of host pictures, prepared-report handles, empty and unloaded
 * reports, rewriting of legacy markup on load, connection-string cleanup, SQL placeholders,
 * row-filtered sub-reports and report scripts. Several tests follow one order: LoadReport, then
 * SetParameter or data-source changes, then GetDocumentData, whose bytes are read back as a
 * Document and reduced to visible texts in page order. Private members such as m_conn_str,
 * ParamQuery.Build and GetWHNotatka are reached through reflection.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using DataDynamics.ActiveReports;
using DataDynamics.ActiveReports.Document;
using PriveZa;
using Xunit;
using static Tests.Reports;

namespace Tests
{
    /// <summary>Loading and running reports through frmDesigner, as the host calls it.</summary>
    public class PriveZaReportTests
    {
        const string Records = "<R Nr=\"1\" Nazwa=\"Okno uchylne\" /><R Nr=\"2\" Nazwa=\"Okno rozwierne\" /><R Nr=\"3\" Nazwa=\"Drzwi\" />";

        /// <summary>
        /// The sub-report's header prints "Sub: " plus its Nazwa parameter, which starts empty. The
        /// main layout has a page header bound to Tytul and a Detail section of the given height
        /// holding the Nazwa field above the sub-report. The height is formatted with the invariant
        /// culture, so 0.6 stays "0.6" under a comma-decimal culture.
        /// </summary>
        static string MainWithSub(string dir, string records, float detailHeight = 0.6f)
        {
            Rpx(dir, "sub.rpx", "<Section Type=\"ReportHeader\" Name=\"SubHeader\" Height=\"0.25\">"
                + Field("Opis", "=&quot;Sub: &quot; + rpt.Parameters[&quot;Nazwa&quot;].Value") + "</Section>",
                "<Parameters><Parameter Key=\"Nazwa\" Value=\"\" /></Parameters>");
            return Rpx(dir, "main.rpx",
                "<Section Type=\"PageHeader\" Name=\"PageHeader\" Height=\"0.3\">" + Field("Tytul", "=rpt.Parameters[&quot;Tytul&quot;].Value") + "</Section>"
                + "<Section Type=\"Detail\" Name=\"Detail\" Height=\"" + detailHeight.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\">" + Field("Nazwa", "Nazwa")
                + "<Control Type=\"AR.SubReport\" Name=\"Sub1\" Left=\"0\" Top=\"0.3\" Width=\"3\" Height=\"0.25\" ReportName=\"sub.rpx\" /></Section>",
                XmlSource(XmlData(dir, records)) + "<Parameters><Parameter Key=\"Tytul\" Value=\"\" /></Parameters>");
        }

        [Fact]
        public void LoadReportWithSubReportGivesEachRecordsText()
        {
            string dir = NewDir();
            frmDesigner designer = NewDesigner();
            Assert.True(designer.LoadReport(MainWithSub(dir, Records)));
            Assert.True(designer.SetParameter("Tytul", "Zamowienie 7"));
            Document doc = Load(designer.GetDocumentData(true));
            var texts = Texts(doc);
            Assert.Contains("Zamowienie 7", texts);
            foreach (string name in new[] { "Okno uchylne", "Okno rozwierne", "Drzwi" })
            {
                Assert.Contains(name, texts);
                // Finding "Sub: " plus each name shows that every row's Nazwa value reaches the
                // sub-report's Nazwa parameter.
                Assert.Contains("Sub: " + name, texts);
            }
            // The parent's field comes before its sub-report's text; only the first record's pair
            // is checked.
            Assert.True(texts.IndexOf("Okno uchylne") < texts.IndexOf("Sub: Okno uchylne"));
        }

        [Fact]
        public void SubReportIsFoundInTheSubFolder()
        {
            string dir = NewDir();
            string main = MainWithSub(dir, Records);
            Directory.CreateDirectory(Path.Combine(dir, "Sub"));
            // With the layout moved, loading finds no sub.rpx beside main.rpx and has to fall back
            // to the Sub folder.
            File.Move(Path.Combine(dir, "sub.rpx"), Path.Combine(dir, "Sub", "sub.rpx"));
            frmDesigner designer = NewDesigner();
            // Not found by its name, the sub-report is reported in a message box, then looked for in .\Sub\.
            var ui = new Ui().Step(() => System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Last().Close());
            // The driver starts before LoadReport because the message box is modal inside that
            // call; the timer tick closes the box from within the box's own loop.
            ui.Start();
            Assert.True(designer.LoadReport(main));
            Assert.Contains("Sub: Drzwi", Texts(Load(designer.GetDocumentData(true))));
        }

        [Fact]
        public void ZoomScalesASubReportsWindowsOnce()
        {
            string dir = NewDir();
            // The tag is "WHOkno" followed by the designer's own serialisation of a WHOkno with
            // Zoom set.
            string tag = "WHOkno" + CallStatic(typeof(frmDesigner), "SerializeObjectToString", new WHOkno(null, null) { Zoom = true });
            Rpx(dir, "sub.rpx", "<Section Type=\"Detail\" Name=\"SubDetail\" Height=\"1\">"
                + "<Control Type=\"AR.Picture\" Name=\"Okno\" Left=\"0\" Top=\"0\" Width=\"1\" Height=\"0.25\" Tag=\"" + tag + "\" /></Section>");
            string main = Rpx(dir, "main.rpx", "<Section Type=\"Detail\" Name=\"Detail\" Height=\"1\">"
                + "<Control Type=\"AR.SubReport\" Name=\"Sub1\" Left=\"0\" Top=\"0\" Width=\"3\" Height=\"1\" ReportName=\"sub.rpx\" /></Section>");
            frmDesigner designer = NewDesigner();
            // SetZoom comes before LoadReport, so the zoom is already in force while the main
            // report and its sub-report load.
            designer.SetZoom(2);
            Assert.True(designer.LoadReport(main));
            var sub = (SubReport)designer.m_last_rpt.Sections["Detail"].Controls["Sub1"];
            // The picture's height of 0.25 becomes 0.5 at zoom 2; scaling it twice would give 1.
            Assert.Equal(0.5f, sub.Report.Sections["SubDetail"].Controls["Okno"].Height, 3);
        }

        [Fact]
        public void PreparedReportCountsItsPages()
        {
            string dir = NewDir();
            frmDesigner designer = NewDesigner();
            // With a Detail height of 4, the three records are expected to fill two pages.
            designer.LoadReport(MainWithSub(dir, Records, 4f));
            int report = designer.PrepareReport();
            Assert.Equal(2, designer.GetPagesCount(report));
            // A page number past the end, such as 5 of 2, gives null rather than an exception.
            Assert.NotNull(designer.GetPageAsEMF(report, 1));
            Assert.Null(designer.GetPageAsEMF(report, 5));
            designer.FreeReport(report);
            Assert.Equal(-1, designer.GetPagesCount(report + 1));
        }

        [Fact]
        public void ReportWithNoRecordsGivesAnEmptyDocument()
        {
            string dir = NewDir();
            frmDesigner designer = NewDesigner();
            // An empty records string leaves data.xml with no R elements, so the report has no
            // rows.
            designer.LoadReport(MainWithSub(dir, ""));
            // With no rows the document has no pages at all, not a blank page.
            Assert.Empty(Load(designer.GetDocumentData(false)).Pages.Cast<Page>());
        }

        [Fact]
        public void UnloadedReportsAreNotRun()
        {
            string dir = NewDir();
            frmDesigner designer = NewDesigner();
            designer.LoadReport(MainWithSub(dir, Records));
            designer.UnloadReports();
            Assert.Null(designer.m_last_rpt);
            // After UnloadReports, GetDocumentData still answers, with a document that holds no
            // visible text.
            Assert.Empty(Texts(Load(designer.GetDocumentData(true))));
            Assert.True(designer.SupportsAppLock);
            designer.Clean();
        }

        [Fact]
        public void LoadingRewritesLegacyLayouts()
        {
            string dir = NewDir();
            string png = Path.Combine(dir, "logo.png");
            // A small bitmap is saved beside the layout so the reload= tag can find it by its
            // relative name.
            new Bitmap(4, 4).Save(png);
            // A note's saved properties that name a type no such property holds.
            var other = new MemoryStream();
            // The dictionary maps Tag to an ArrayList. Its Base64 form is appended after the
            // WHNotatka prefix in the Other control's tag.
            new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(other,
                new System.Collections.Specialized.ListDictionary { { "Tag", new System.Collections.ArrayList() } });
            string path = Rpx(dir, "legacy.rpx",
                "<Section Type=\"GroupHeader\" Name=\"GH\" DataField=\"A,B\" Height=\"0.25\">"
                + Field("L", "", 0, "AR.Label", "Caption=\"Napis\"") + "</Section>"
                + "<Section Type=\"Detail\" Name=\"Detail\" Height=\"1\">"
                + Field("Simple", "=Nazwa") + Field("Cmp", "=A=1 &amp;&amp; B!=2 &amp;&amp; C&lt;=3")
                + "<Control Type=\"AR.Picture\" Name=\"Logo\" Tag=\"reload=logo.png\" />"
                + "<Control Type=\"AR.Picture\" Name=\"Okno\" Tag=\"WHOkno\" />"
                + "<Control Type=\"AR.RichTextBox\" Name=\"Note\" Tag=\"WHNotatka\" />"
                + "<Control Type=\"AR.RichTextBox\" Name=\"Other\" Tag=\"WHNotatka" + Convert.ToBase64String(other.ToArray()) + "\" /></Section>");
            frmDesigner designer = NewDesigner();
            Assert.True(designer.LoadReport(path));
            ActiveReport rpt = designer.m_last_rpt;
            // The comma list "A,B" becomes one expression that joins each field's text, with "|"
            // after each.
            Assert.Equal("=A.ToString() + \"|\" + B.ToString() + \"|\"", ((GroupHeader)rpt.Sections["GH"]).DataField);
            var label = rpt.Sections["GH"].Controls["L"];
            // The label is replaced by a text box, and its Caption carries over as Text.
            Assert.IsType<DataDynamics.ActiveReports.TextBox>(label);
            Assert.Equal("Napis", ((DataDynamics.ActiveReports.TextBox)label).Text);
            var detail = rpt.Sections["Detail"].Controls;
            Assert.Equal("Nazwa", detail["Simple"].DataField);
            // A lone "=" becomes "==", while "!=" and "<=" stay as they were. The layout's XML
            // entities decode to && and <.
            Assert.Equal("=A==1 && B!=2 && C<=3", detail["Cmp"].DataField);
            Assert.NotNull(((Picture)detail["Logo"]).Image);
            // Bare WHOkno and WHNotatka tags are replaced by tags starting with #WHOknoInst and
            // #WHNotatkaInst, and the note's RTF is set to the control's name.
            Assert.StartsWith("#WHOknoInst", (string)detail["Okno"].Tag);
            Assert.StartsWith("#WHNotatkaInst", (string)detail["Note"].Tag);
            Assert.Equal("Note", ((DataDynamics.ActiveReports.RichTextBox)detail["Note"]).RTF);
            var note = (WHNotatka)typeof(frmDesigner).GetMethod("GetWHNotatka", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(designer, new object[] { detail["Other"] });
            // The ArrayList saved under Tag does not end up as the note's Tag.
            Assert.Null(note.Tag);
        }

        [Fact]
        public void ConnectionStringLosesProviderParts()
        {
            frmDesigner designer = new frmDesigner();
            // The Provider and Auto Translate parts are removed, the okna_shared catalog turns
            // into Raporter_Shared, and Pooling=false turns into pooling=true.
            designer.ConnectionString = "Provider=SQLOLEDB.1;Data Source=srv;Initial Catalog=okna_shared;Auto Translate=False;Pooling=false;";
            Assert.Equal("Data Source=srv;Initial Catalog=Raporter_Shared;pooling=true;", Internal(designer, "m_conn_str"));
            designer.ConnectionString = "Provider=sqlncli11;Data Source=srv;";
            // When there is no Pooling part, Pooling=true; is put in front of what is left.
            Assert.Equal("Pooling=true;Data Source=srv;", Internal(designer, "m_conn_str"));
        }

        [Fact]
        public void ParamQueryPutsParameterValuesIntoTheSql()
        {
            // ParamQuery is looked up by its full name in the designer's assembly, and Build is
            // called by reflection.
            Type paramQuery = typeof(frmDesigner).Assembly.GetType("PriveZa.ParamQuery");
            ActiveReport rpt = new ActiveReport();
            rpt.Parameters.Add(new Parameter { Key = "SrcDoc", Value = "5" });
            rpt.Parameters.Add(new Parameter { Key = "Name", Value = "O'K" });
            string sql = "select * from t where a = <%SrcDoc%> and n = '<%Name|Podaj|x%>' and u = <%Other|Inne|7%>";
            // <%SrcDoc%> becomes 5. <%Name|Podaj|x%> takes the parameter value, with its quote
            // doubled to O''K, and not the x after the second bar. <%Other|Inne|7%> names no
            // parameter, so it gives 7.
            Assert.Equal("select * from t where a = 5 and n = 'O''K' and u = 7", CallStatic(paramQuery, "Build", rpt, sql, false));
            // When the last argument is true, the placeholder for the missing parameter stays in
            // the SQL untouched.
            Assert.EndsWith("u = <%Other|Inne|7%>", (string)CallStatic(paramQuery, "Build", rpt, sql, true));
        }

        [Fact]
        public void RowFilterSubReportShowsOnlyItsParentsRowsAndHidesWhenEmpty()
        {
            string dir = NewDir();
            Rpx(dir, "lines.rpx", "<Section Type=\"Detail\" Name=\"LineDetail\" Height=\"0.25\">" + Field("Line", "Line") + "</Section>");
            string main = Rpx(dir, "main.rpx", "<Section Type=\"Detail\" Name=\"Detail\" Height=\"0.5\">" + Field("Name", "Name")
                + "<Control Type=\"AR.SubReport\" Name=\"Lines\" Left=\"0\" Top=\"0.25\" Width=\"3\" Height=\"0.25\" ReportName=\"lines.rpx\" /></Section>");
            // Dates are filtered alike in every culture.
            DateTime day = new DateTime(2026, 12, 14);
            DataTable parents = new DataTable();
            parents.Columns.Add("Id", typeof(int));
            parents.Columns.Add("Name", typeof(string));
            parents.Columns.Add("Day", typeof(DateTime));
            parents.Rows.Add(1, "first", day);
            parents.Rows.Add(2, "second", day);
            parents.Rows.Add(3, "empty", day);
            DataTable lines = new DataTable();
            lines.Columns.Add("Id", typeof(int));
            lines.Columns.Add("Line", typeof(string));
            lines.Columns.Add("Day", typeof(DateTime));
            lines.Rows.Add(1, "1a", day);
            lines.Rows.Add(2, "2a", day);
            lines.Rows.Add(1, "1b", day);
            lines.Rows.Add(1, "1c", day.AddDays(1));
            // FilterFields names the columns a line must share with its parent row. For parent 1
            // that keeps 1a and 1b, while 1c has the same Id but falls on the next day.
            lines.ExtendedProperties["FilterFields"] = "Id,Day";

            frmDesigner designer = NewDesigner();
            Assert.True(designer.LoadReport(main));
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The culture is switched only around the run and restored in finally, so later tests
            // keep their own culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("pl-PL");
            // The layouts name no data source, so both are set after LoadReport, on the loaded
            // main report and on its sub-report.
            designer.m_last_rpt.DataSource = parents;
            ((SubReport)designer.m_last_rpt.Sections["Detail"].Controls["Lines"]).Report.DataSource = new DataView(lines);
            System.Collections.Generic.List<string> texts;
            try { texts = Texts(Load(designer.GetDocumentData(true))); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            // Parent 3 has no lines, and the expected list shows no sub-report output after
            // "empty".
            Assert.Equal(new[] { "first", "1a", "1b", "second", "2a", "empty" }, texts.ToArray());
        }

        [Fact]
        public void ReportScriptReachesTheRuntime()
        {
            string dir = NewDir();
            // ReportStart adds a Licznik field to the Recordset. It then passes SetDataObject the
            // text "started:", that field's value, main_report_path and, when GetDocument returns
            // a document, the XML read from GetXMLStream.
            string path = Rpx(dir, "script.rpx", "<Section Type=\"Detail\" Name=\"Detail\" Height=\"0.3\">" + Field("Nazwa", "Nazwa") + "</Section>",
                XmlSource(XmlData(dir, Records)) + "<Parameters><Parameter Key=\"SrcDoc\" Value=\"\" /></Parameters>",
                "public void ActiveReport_ReportStart() { Recordset.Add(\"Licznik\"); Recordset[\"Licznik\"].Value = \"L\";"
                + " SetDataObject(\"started:\" + Recordset[\"Licznik\"].Value + \":\" + main_report_path + (GetDocument() != null ? new StreamReader(GetXMLStream()).ReadToEnd() : \"\")); }\n"
                + "public void Detail_Format() { rpt.Sections[\"Detail\"].Controls[\"Nazwa\"].Visible = (string)Recordset[\"Nazwa\"].Value != \"Drzwi\"; }");
            // The documents file and its variable are in place and SrcDoc is set to 7 before the
            // report runs, so the script's GetDocument can see document 7.
            File.WriteAllText(Path.Combine(dir, "documents.xml"), "<Documents><Document srcdoc=\"7\"><Pozycja srcdoc=\"7\" /></Document></Documents>");
            Environment.SetEnvironmentVariable("WHOKNA_DOCUMENTS", Path.Combine(dir, "documents.xml"));
            frmDesigner designer = NewDesigner();
            designer.LoadReport(path);
            designer.SetParameter("SrcDoc", "7");
            var texts = Texts(Load(designer.GetDocumentData(true)));
            // main_report_path is expected to equal the folder itself, with no trailing separator.
            // Carriage returns are dropped so the indented XML compares the same whatever the line
            // endings.
            Assert.Equal("started:L:" + dir + "<Document srcdoc=\"7\">\n  <Pozycja srcdoc=\"7\" />\n</Document>", ((string)designer.DataObject).Replace("\r", ""));
            // Detail_Format hides the Nazwa field for the Drzwi record, so only the other two
            // names are drawn.
            Assert.Equal(new[] { "Okno uchylne", "Okno rozwierne" }, texts.ToArray());
        }
    }
}
