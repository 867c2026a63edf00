// Stand-in for the ActiveReports 6 viewer control (DataDynamics.ActiveReports.Viewer, .Toolbar).
// It shows the document's current page (drawn with Page.Draw) under a toolbar built from
// Toolbar.Tools; every tool raises ToolClick. The built-in tools are, by index: 0 table of
// contents, 1 a separator, 2 print, 3 previous page, 4 next page.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace DataDynamics.ActiveReports.Toolbar
{
    public enum ButtonStyle { Icon, Text, TextAndIcon }

    public class Button
    {
        public int Id { get; set; }
        public string Caption { get; set; }
        public string ToolTip { get; set; }
        public int ImageIndex { get; set; } = -1;
        public ButtonStyle ButtonStyle { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
    }

    public class ToolsCollection : List<Button> { }

    public class ToolClickEventArgs : EventArgs
    {
        public Button Tool { get; private set; }
        public ToolClickEventArgs(Button tool) { Tool = tool; }
    }

    public delegate void ToolClickEventHandler(object sender, ToolClickEventArgs e);

    public class Toolbar
    {
        public ToolsCollection Tools { get; } = new ToolsCollection();
        public ImageList Images { get; } = new ImageList();
        public Font Font { get; set; }
    }
}

namespace DataDynamics.ActiveReports.Toc
{
    /// <summary>The viewer's list of pages.</summary>
    public class TableOfContents
    {
        internal ListBox m_list = new ListBox { Dock = DockStyle.Left };
        public int SelectedIndex { get; set; }
        public string Text { get; set; }
        public bool Visible { get { return m_list.Visible; } set { m_list.Visible = value; } }
        public int Width { get { return m_list.Width; } set { m_list.Width = value; } }
        public void Clear() { m_list.Items.Clear(); }
    }
}

namespace DataDynamics.ActiveReports.Viewer
{
    using DataDynamics.ActiveReports.Toolbar;
    using DataDynamics.ActiveReports.Toc;

    public enum DisplayUnits { Inch, Centimeter }
    public enum ViewType { Normal, Continuous, Multipage }

    public class ReportViewer
    {
        internal Viewer m_owner;
        private int m_current_page;
        public bool AllowSplitter { get; set; }
        public Color BackColor { get; set; }
        public DisplayUnits DisplayUnits { get; set; }
        public int MultiplePageCols { get; set; }
        public int MultiplePageRows { get; set; }
        public bool RepositionPage { get; set; }
        public ViewType ViewType { get; set; }
        /// <summary>The shown page, from 0.</summary>
        public int CurrentPage
        {
            get { return m_current_page; }
            set { m_current_page = value; if (m_owner != null) m_owner.ShowPage(); }
        }
    }

    public class Viewer : UserControl
    {
        private DataDynamics.ActiveReports.Document.Document m_document;
        private readonly ToolStrip m_strip = new ToolStrip { Dock = DockStyle.Top };
        private readonly Panel m_canvas = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
        private readonly PictureBox m_page = new PictureBox { SizeMode = PictureBoxSizeMode.AutoSize };

        public ReportViewer ReportViewer { get; } = new ReportViewer();
        public TableOfContents TableOfContents { get; } = new TableOfContents();
        public DataDynamics.ActiveReports.Toolbar.Toolbar Toolbar { get; } = new DataDynamics.ActiveReports.Toolbar.Toolbar();
        public int TabTitleLength { get; set; }
        public ResourceManager Localize { get; set; }
        public event ToolClickEventHandler ToolClick;

        public Viewer()
        {
            ReportViewer.m_owner = this;
            string[] captions = { "Table of contents", "|", "Print", "Previous page", "Next page" };
            for (int i = 0; i < captions.Length; i++)
                Toolbar.Tools.Add(new Button { Id = i + 1, Caption = captions[i], ToolTip = captions[i], ImageIndex = -1, Enabled = i != 1 });
            m_canvas.Controls.Add(m_page);
            Controls.Add(m_canvas);
            Controls.Add(TableOfContents.m_list);
            Controls.Add(m_strip);
        }

        public DataDynamics.ActiveReports.Document.Document Document
        {
            get { return m_document; }
            set
            {
                m_document = value;
                TableOfContents.Clear();
                if (value != null)
                    for (int i = 0; i < value.Pages.Count; i++) TableOfContents.m_list.Items.Add("Page " + (i + 1));
                BuildToolbar();
                ShowPage();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            BuildToolbar();
        }

        /// <summary>One tool strip button per visible tool, in the tools' order.</summary>
        internal void BuildToolbar()
        {
            m_strip.Items.Clear();
            m_strip.ImageList = Toolbar.Images;
            if (Toolbar.Font != null) m_strip.Font = Toolbar.Font;
            foreach (Button tool in Toolbar.Tools)
            {
                if (!tool.Visible) continue;
                if (tool.Caption == "|") { m_strip.Items.Add(new ToolStripSeparator()); continue; }
                Button t = tool;
                var item = new ToolStripButton(tool.Caption ?? "") { ToolTipText = tool.ToolTip, Enabled = tool.Enabled, Tag = tool };
                if (tool.ImageIndex >= 0) item.ImageIndex = tool.ImageIndex;
                item.Click += (s, e) => OnToolClick(t);
                m_strip.Items.Add(item);
            }
        }

        /// <summary>Built-in tools act first; every tool then raises ToolClick.</summary>
        internal void OnToolClick(Button tool)
        {
            int count = m_document == null ? 0 : m_document.Pages.Count;
            switch (tool.Id)
            {
                case 1: TableOfContents.Visible = !TableOfContents.Visible; break;
                case 3: if (m_document != null) m_document.Print(true, true, false); break;
                case 4: if (ReportViewer.CurrentPage > 0) ReportViewer.CurrentPage--; break;
                case 5: if (ReportViewer.CurrentPage < count - 1) ReportViewer.CurrentPage++; break;
            }
            if (ToolClick != null) ToolClick(this, new ToolClickEventArgs(tool));
        }

        /// <summary>Draws the current page at 96 dots per inch.</summary>
        internal void ShowPage()
        {
            var doc = m_document;
            if (doc == null || doc.Pages.Count == 0) { m_page.Image = null; return; }
            int index = Math.Max(0, Math.Min(ReportViewer.CurrentPage, doc.Pages.Count - 1));
            var page = doc.Pages[index];
            Bitmap bmp = new Bitmap((int)(page.Width * 96), (int)(page.Height * 96));
            bmp.SetResolution(96, 96);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                page.Draw(g, new RectangleF(0, 0, page.Width, page.Height));
            }
            m_page.Image = bmp;
        }
    }
}
