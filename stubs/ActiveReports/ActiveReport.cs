// Stand-in for the ActiveReports 6 report engine (DataDynamics.ActiveReports): the report class
// and its run. A run fires ReportStart, DataInitialize, FetchData per record, each section's
// Format before it is laid out, NoData when there is no record, and ReportEnd; the laid-out
// sections become pages of Document.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Xml;
using DataDynamics.ActiveReports.DataSources;
using DataDynamics.ActiveReports.Document;

namespace DataDynamics.ActiveReports
{
    public partial class ActiveReport : IDisposable
    {
        public class FetchEventArgs : EventArgs
        {
            public bool EOF { get; set; }
        }
        public delegate void FetchEventHandler(object sender, FetchEventArgs eArgs);

        public SectionCollection Sections { get; } = new SectionCollection();
        public ParameterCollection Parameters { get; } = new ParameterCollection();
        public FieldCollection Fields { get; } = new FieldCollection();
        public PageSettings PageSettings { get; } = new PageSettings();
        public DataDynamics.ActiveReports.Document.Document Document { get; } = new DataDynamics.ActiveReports.Document.Document();
        /// <summary>Width of the sections, in inches.</summary>
        public float PrintWidth { get; set; } = 6.5f;
        public object DataSource { get; set; }
        public string DataMember { get; set; }
        public object UserData { get; set; }
        /// <summary>
        /// ShowParameterUI is kept but never read here, so a run shows no prompt for parameter
        /// values. In ActiveReports, when it is true, a run shows a dialog for the parameters that
        /// prompt the user.
        /// </summary>
        public bool ShowParameterUI { get; set; } = true;
        public bool IsDirty { get; set; }
        public string ExpressionErrorMessage { get; internal set; }
        public ActiveReport ParentReport { get; internal set; }
        /// <summary>The report's script (C#): methods named like "Detail_Format" run on events.</summary>
        public string Script { get; set; } = "";

        public event EventHandler ReportStart;
        public event EventHandler ReportEnd;
        public event EventHandler DataInitialize;
        public event EventHandler NoData;
        public event FetchEventHandler FetchData;

        private bool m_cancel;
        private bool m_running;

        /// <summary>The report's own fields and the record's columns.</summary>
        public FieldCollection AllFields() { return Fields; }

        public void Cancel() { m_cancel = true; }
        public void Stop() { m_cancel = true; }

        public void Dispose()
        {
            DataSource = null;
            m_script = null;
        }

        public void Run() { Run(false); }

        public void Run(bool keepLastPage)
        {
            // The same document is filled again, so its printer settings made before the run stay.
            if (!keepLastPage) Document.Pages.Clear();
            var pager = new Pager(this, Document);
            Render(pager);
            pager.Finish();
        }

        /// <summary>
        /// Runs the report, handing each laid-out section to the sink: a pager for a main report,
        /// the parent's section for a sub-report.
        /// </summary>
        internal void Render(IBandSink sink)
        {
            if (m_running) return;
            m_running = true;
            m_cancel = false;
            ExpressionErrorMessage = null;
            try
            {
                PrepareScript();
                Raise(ReportStart, "ActiveReport_ReportStart");
                Raise(DataInitialize, "ActiveReport_DataInitialize");
                if (m_cancel) return;
                List<Func<string, object>> records = DataDynamics.ActiveReports.Data.Records.Open(DataSource, DataMember, Fields);

                Section reportHeader = Find<ReportHeader>(), reportFooter = Find<ReportFooter>();
                sink.SetPageSections(Find<PageHeader>(), Find<PageFooter>());
                if (records.Count == 0)
                {
                    Raise(NoData, "ActiveReport_NoData");
                    if (m_cancel) return;
                    sink.Add(LayOut(reportHeader));
                    sink.Add(LayOut(reportFooter));
                    return;
                }
                sink.Add(LayOut(reportHeader));
                List<GroupHeader> headers = new List<GroupHeader>();
                List<GroupFooter> footers = new List<GroupFooter>();
                foreach (Section s in Sections)
                {
                    if (s is GroupHeader) headers.Add((GroupHeader)s);
                    if (s is GroupFooter) footers.Add((GroupFooter)s);
                }
                // Footers stand innermost first: the footer of header g is footers[count - 1 - g].
                Action<int> closeGroupsFrom = first =>
                {
                    for (int g = headers.Count - 1; g >= first; g--)
                    {
                        int f = headers.Count - 1 - g;
                        if (f < footers.Count) sink.Add(LayOut(footers[f]));
                    }
                };
                object[] groupValues = new object[headers.Count];
                for (int r = 0; r < records.Count && !m_cancel; r++)
                {
                    LoadRecord(records[r]);
                    int changed = headers.Count;
                    for (int g = 0; g < headers.Count; g++)
                    {
                        object v = Evaluate(headers[g].DataField);
                        if (r == 0 || !Equals(v, groupValues[g])) { changed = g; break; }
                    }
                    if (r > 0 && changed < headers.Count)
                    {
                        // Footers show the record before the break.
                        LoadRecord(records[r - 1]);
                        closeGroupsFrom(changed);
                        LoadRecord(records[r]);
                    }
                    // Each call gets a new argument whose EOF is never read, so a handler cannot
                    // end the data early. In ActiveReports, an unbound report keeps firing
                    // FetchData until the handler leaves EOF true.
                    if (FetchData != null) FetchData(this, new FetchEventArgs());
                    CallScript("ActiveReport_FetchData", false);
                    for (int g = changed; g < headers.Count; g++)
                    {
                        groupValues[g] = Evaluate(headers[g].DataField);
                        sink.Add(LayOut(headers[g]));
                    }
                    foreach (Section s in Sections)
                        if (s is Detail) sink.Add(LayOut(s));
                }
                closeGroupsFrom(0);
                sink.Add(LayOut(reportFooter));
            }
            finally
            {
                m_running = false;
                Raise(ReportEnd, "ActiveReport_ReportEnd");
            }
        }

        private Section Find<T>() where T : Section
        {
            foreach (Section s in Sections) if (s is T) return s;
            return null;
        }

        private void Raise(EventHandler handler, string scriptMethod)
        {
            if (handler != null) handler(this, EventArgs.Empty);
            CallScript(scriptMethod);
        }

        private void LoadRecord(Func<string, object> record)
        {
            foreach (Field f in Fields)
                if (string.IsNullOrEmpty(f.Formula))
                    f.Value = record(f.Name);
            foreach (Field f in Fields)
                if (!string.IsNullOrEmpty(f.Formula))
                    f.Value = Evaluate("=" + f.Formula);
        }

        /// <summary>
        /// A field name gives the field's value; "=" and an expression is computed by the
        /// report's compiled script; an unknown name gives null.
        /// </summary>
        internal object Evaluate(string dataField)
        {
            if (string.IsNullOrEmpty(dataField)) return null;
            if (dataField.StartsWith("="))
                return EvaluateExpression(dataField.Substring(1));
            Field f = Fields[dataField];
            return f == null ? null : f.Value;
        }

        /// <summary>
        /// Fires the section's Format, then lays its visible controls out into a band whose
        /// height grows with text and sub-reports that need more room.
        /// </summary>
        internal Band LayOut(Section section)
        {
            if (section == null) return null;
            section.OnFormat();
            CallScript(section.Name + "_Format");
            if (!section.Visible) return null;
            Band band = new Band { Height = section.Height };
            foreach (ARControl c in section.Controls)
            {
                if (!c.Visible) continue;
                RectangleF r = c.Bounds;
                if (c is TextControl)
                {
                    TextControl t = (TextControl)c;
                    string text = t.Text;
                    if (!(t is RichTextBox) && !string.IsNullOrEmpty(t.DataField))
                    {
                        object v = Evaluate(t.DataField);
                        text = Format(v, t.OutputFormat);
                    }
                    float need = TextLayout.Height(text, t.Font, r.Width);
                    if (t.CanGrow && need > r.Height) r.Height = need;
                    var item = new DrawText2 { Text = text, Bounds = r, Font = t.Font, ForeColor = t.ForeColor, BackColor = t.BackColor, Alignment = t.Alignment, VerticalAlignment = t.VerticalAlignment };
                    if (t is RichTextBox) item.Rtf = ((RichTextBox)t).RTF;
                    band.Items.Add(item);
                }
                else if (c is Picture)
                {
                    Picture p = (Picture)c;
                    if (p.Image != null) band.Items.Add(new DrawImageItem(p.Image, r));
                }
                else if (c is SubReport)
                {
                    SubReport sr = (SubReport)c;
                    if (sr.Report == null) continue;
                    sr.Report.ParentReport = this;
                    var inner = new BandList();
                    sr.Report.Render(inner);
                    float y = r.Top;
                    foreach (Band b in inner.Bands)
                    {
                        foreach (CanvasItem ci in b.Items) band.Items.Add(ci.Moved(r.Left, y));
                        y += b.Height;
                    }
                    r.Height = y - r.Top;
                }
                if (r.Bottom > band.Height && (section.CanGrow || c is SubReport)) band.Height = r.Bottom;
            }
            return band;
        }

        internal static string Format(object v, string format)
        {
            if (v == null || v is DBNull) return "";
            if (!string.IsNullOrEmpty(format) && v is IFormattable)
                return ((IFormattable)v).ToString(format, null);
            return v.ToString();
        }
    }
}
