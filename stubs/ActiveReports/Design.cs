// Stand-in for the ActiveReports 6 end-user designer controls (DataDynamics.ActiveReports.Design):
// a plain designer that draws the report's sections and controls, selects with the mouse
// (Ctrl+click adds to the selection), moves the selection by dragging, deletes it with the Delete
// key, and places the toolbox's selected item into the clicked section; a toolbox
// (IToolboxService) with categories; a report explorer listing the sections and controls; and the
// designer's tool strips.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;

namespace DataDynamics.ActiveReports.Design
{
    public enum DesignerToolStrips { File, Standard, Layout, Align, Format, Size, Order }
    public enum DesignerAction { ShowProperties }
    public enum LayoutChangeType { Drag, Properties, Add, Delete, Other }

    public class LayoutChangingArgs : EventArgs
    {
        public LayoutChangeType Type { get; private set; }
        public bool AllowChange { get; set; } = true;
        public LayoutChangingArgs(LayoutChangeType type) { Type = type; }
    }
    public class LayoutChangedArgs : EventArgs
    {
        public LayoutChangeType Type { get; private set; }
        public LayoutChangedArgs(LayoutChangeType type) { Type = type; }
    }
    public class EditModeEnteringEventArgs : CancelEventArgs
    {
        public ARControl Control { get; private set; }
        public EditModeEnteringEventArgs(ARControl control) { Control = control; }
    }
    public delegate void SelectionChangedEventHandler();
    public delegate void LayoutChangingEventHandler(object sender, LayoutChangingArgs e);
    public delegate void LayoutChangedEventHandler(object sender, LayoutChangedArgs e);
    public delegate void EditModeEnteringEventHandler(object sender, EditModeEnteringEventArgs e);

    public class UndoManager
    {
        /// <summary>
        /// Clear does nothing in this stub, and no change here is recorded for undo. In
        /// ActiveReports, the designer's undo manager keeps the edit history and Clear empties it.
        /// </summary>
        public void Clear() { }
    }

    public class Selection : IEnumerable
    {
        private readonly List<object> m_items = new List<object>();
        internal event Action Changed;
        public int Count { get { return m_items.Count; } }
        public object this[int index] { get { return m_items[index]; } }
        public void Clear() { m_items.Clear(); if (Changed != null) Changed(); }
        public void Select(object o) { m_items.Clear(); if (o != null) m_items.Add(o); if (Changed != null) Changed(); }
        /// <summary>With continuous, the object joins the selection (a Ctrl+click).</summary>
        public void Select(object o, bool continuous)
        {
            if (!continuous) { Select(o); return; }
            if (o != null && !m_items.Contains(o)) m_items.Add(o);
            if (Changed != null) Changed();
        }
        public IEnumerator GetEnumerator() { return m_items.ToArray().GetEnumerator(); }
    }

    public class Designer : Control
    {
        private const float Dpi = 96f;
        private ActiveReport m_report;
        private Point m_drag_start;
        private bool m_dragging;
        private bool m_show_grid = true;

        public Selection Selection { get; } = new Selection();
        public UndoManager UndoManager { get; } = new UndoManager();
        public float Zoom { get; set; } = 1f;
        public bool IsDirty { get; set; }
        public PropertyGrid PropertyGrid { get; set; }
        public IToolboxService Toolbox { get; set; }
        public ToolboxItem ToolBoxItem { get; set; }
        /// <summary>
        /// EnablePreview, ReportTabsVisible and ShowDataSourceIcon are stored but never read, so
        /// this designer shows no preview or script tabs and no data source icon. In ActiveReports,
        /// these properties turn those parts of the designer on.
        /// </summary>
        public bool EnablePreview { get; set; }
        /// <summary>
        /// LockControls is stored but never read, so a drag, Delete or toolbar action still changes
        /// controls while it is set. In ActiveReports, locked controls cannot be moved or resized
        /// in the designer.
        /// </summary>
        public bool LockControls { get; set; }
        public bool ReportTabsVisible { get; set; }
        public bool ShowDataSourceIcon { get; set; }

        public event SelectionChangedEventHandler SelectionChanged;
        public event LayoutChangingEventHandler LayoutChanging;
        public event LayoutChangedEventHandler LayoutChanged;
        public event EditModeEnteringEventHandler EditModeEntering;

        public Designer()
        {
            DoubleBuffered = true;
            BackColor = Color.White;
            Selection.Changed += () => { Invalidate(); if (SelectionChanged != null) SelectionChanged(); };
        }

        public ActiveReport Report
        {
            get
            {
                if (m_report == null)
                {
                    m_report = new ActiveReport();
                    m_report.Sections.Add(new Detail { Name = "Detail" });
                }
                return m_report;
            }
            set { m_report = value; Invalidate(); }
        }

        public void ExecuteAction(DesignerAction action)
        {
            if (action == DesignerAction.ShowProperties && PropertyGrid != null) PropertyGrid.SelectedObject = Report;
        }

        /// <summary>The section under y (in pixels), and y made relative to the section's top.</summary>
        private Section SectionAt(ref float y)
        {
            foreach (Section s in Report.Sections)
            {
                float h = 20 + s.Height * Dpi * Zoom;
                if (y < h) { y = Math.Max(0, y - 20); return s; }
                y -= h;
            }
            return null;
        }

        private float SectionTop(Section section)
        {
            float top = 0;
            foreach (Section s in Report.Sections)
            {
                if (s == section) return top + 20;
                top += 20 + s.Height * Dpi * Zoom;
            }
            return top;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            float scale = Dpi * Zoom;
            foreach (Section s in Report.Sections)
            {
                float top = SectionTop(s);
                g.FillRectangle(Brushes.LightSteelBlue, 0, top - 20, Width, 20);
                g.DrawString(s.Name ?? s.GetType().Name, Font, Selection.Cast<object>().Contains(s) ? Brushes.Red : Brushes.Black, 4, top - 18);
                if (m_show_grid)
                    for (float x = 0; x < Report.PrintWidth * scale; x += scale / 4)
                        g.DrawLine(Pens.Gainsboro, x, top, x, top + s.Height * scale);
                foreach (ARControl c in s.Controls)
                {
                    RectangleF r = new RectangleF(c.Left * scale, top + c.Top * scale, c.Width * scale, c.Height * scale);
                    if (c is Picture && ((Picture)c).Image != null) g.DrawImage(((Picture)c).Image, r);
                    g.DrawRectangle(Selection.Cast<object>().Contains(c) ? Pens.Red : Pens.Gray, r.X, r.Y, r.Width, r.Height);
                    string text = c is TextControl && !string.IsNullOrEmpty(((TextControl)c).Text) ? ((TextControl)c).Text : c.DataField ?? c.Name;
                    g.DrawString(text ?? "", Font, Brushes.Black, r);
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            float y = e.Y;
            Section section = SectionAt(ref y);
            if (section == null) { Selection.Select(Report); return; }
            float scale = Dpi * Zoom;
            ToolboxItem tool = Toolbox != null ? Toolbox.GetSelectedToolboxItem() : ToolBoxItem;
            if (tool != null)
            {
                PlaceTool(tool, section, new PointF(e.X / scale, y / scale));
                if (Toolbox != null) Toolbox.SelectedToolboxItemUsed();
                return;
            }
            ARControl hit = section.Controls.Cast<ARControl>().LastOrDefault(c => c.Bounds.Contains(e.X / scale, y / scale));
            Selection.Select(hit != null ? (object)hit : section, hit != null && (ModifierKeys & Keys.Control) != 0);
            m_drag_start = e.Location;
            m_dragging = hit != null;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!m_dragging || e.Location == m_drag_start) { m_dragging = false; return; }
            m_dragging = false;
            if (!Change(LayoutChangeType.Drag)) return;
            float scale = Dpi * Zoom;
            foreach (ARControl c in Selection.OfType<ARControl>())
                c.Location = new PointF(c.Left + (e.X - m_drag_start.X) / scale, c.Top + (e.Y - m_drag_start.Y) / scale);
            Changed(LayoutChangeType.Drag);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            ARControl c = Selection.Count == 1 ? Selection[0] as ARControl : null;
            if (c is TextControl && EditModeEntering != null)
                EditModeEntering(this, new EditModeEnteringEventArgs(c));
            base.OnDoubleClick(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Delete) DeleteSelection();
        }

        /// <summary>Asks the form whether the change is allowed.</summary>
        private bool Change(LayoutChangeType type)
        {
            var args = new LayoutChangingArgs(type);
            if (LayoutChanging != null) LayoutChanging(this, args);
            return args.AllowChange;
        }

        private void Changed(LayoutChangeType type)
        {
            IsDirty = true;
            Report.IsDirty = true;
            if (LayoutChanged != null) LayoutChanged(this, new LayoutChangedArgs(type));
            Invalidate();
        }

        internal void DeleteSelection()
        {
            if (Selection.OfType<ARControl>().Count() == 0 || !Change(LayoutChangeType.Delete)) return;
            foreach (ARControl c in Selection.OfType<ARControl>())
                ((Section)c.Parent).Controls.Remove(c);
            Selection.Clear();
            Changed(LayoutChangeType.Delete);
        }

        /// <summary>Creates the tool's control at that place (in inches) of the section.</summary>
        internal void PlaceTool(ToolboxItem tool, Section section, PointF location)
        {
            if (!Change(LayoutChangeType.Add)) return;
            IComponent[] created = tool.CreateComponents(new Host());
            foreach (ARControl c in created.OfType<ARControl>())
            {
                int n = 1;
                while (section.Controls[c.GetType().Name + n] != null) n++;
                c.Name = c.GetType().Name + n;
                c.Location = location;
                c.Size = new SizeF(1f, 0.25f);
                section.Controls.Add(c);
                if (section.Height < c.Top + c.Height) section.Height = c.Top + c.Height;
            }
            Changed(LayoutChangeType.Add);
            if (created.Length > 0) Selection.Select(created[0]);
        }

        /// <summary>The designer's tool strips; their items act on the report in this designer.</summary>
        public ToolStrip[] CreateToolStrips(DesignerToolStrips[] strips)
        {
            return strips.Select(CreateToolStrip).ToArray();
        }

        private ToolStrip CreateToolStrip(DesignerToolStrips kind)
        {
            ToolStrip strip = new ToolStrip { Text = kind.ToString() };
            Func<string, EventHandler, ToolStripButton> button = (text, click) => new ToolStripButton(text, null, click);
            switch (kind)
            {
                case DesignerToolStrips.File:
                    var file = new ToolStripMenuItem("File");
                    file.DropDownItems.Add("New", null, (s, e) => { Report = null; Selection.Clear(); });
                    // Open... and Save have no click handler in this stub, so they do nothing. In
                    // ActiveReports, the File menu loads and saves report layout files.
                    file.DropDownItems.Add("Open...");
                    file.DropDownItems.Add("Save");
                    file.DropDownItems.Add(new ToolStripSeparator());
                    file.DropDownItems.Add("Close", null, (s, e) => { Form f = FindForm(); if (f != null) f.Close(); });
                    MenuStrip menu = new MenuStrip();
                    menu.Items.Add(file);
                    return menu;
                case DesignerToolStrips.Standard:
                    strip.Items.Add(button("New", (s, e) => { Report = null; Selection.Clear(); }));
                    // Open and Save get a null handler, so clicking them does nothing. In
                    // ActiveReports, these buttons load and save a report layout.
                    strip.Items.Add(button("Open", null));
                    strip.Items.Add(button("Save", null));
                    strip.Items.Add(button("Delete", (s, e) => DeleteSelection()));
                    break;
                case DesignerToolStrips.Layout:
                    strip.Items.Add(button("Grid", (s, e) => { m_show_grid = !m_show_grid; Invalidate(); }));
                    break;
                case DesignerToolStrips.Align:
                    strip.Items.Add(button("Align lefts", (s, e) => Arrange(c => c.Left = FirstSelected.Left)));
                    strip.Items.Add(button("Align tops", (s, e) => Arrange(c => c.Top = FirstSelected.Top)));
                    break;
                case DesignerToolStrips.Format:
                    strip.Items.Add(button("Bold", (s, e) => Arrange(c => { var t = c as TextControl; if (t != null) t.Font = new Font(t.Font, t.Font.Style ^ FontStyle.Bold); })));
                    break;
                case DesignerToolStrips.Size:
                    strip.Items.Add(button("Same width", (s, e) => Arrange(c => c.Width = FirstSelected.Width)));
                    strip.Items.Add(button("Same height", (s, e) => Arrange(c => c.Height = FirstSelected.Height)));
                    break;
                case DesignerToolStrips.Order:
                    strip.Items.Add(button("Bring to front", (s, e) => Arrange(c => c.BringToFront())));
                    break;
            }
            return strip;
        }

        private ARControl FirstSelected { get { return Selection.OfType<ARControl>().First(); } }

        private void Arrange(Action<ARControl> change)
        {
            if (Selection.OfType<ARControl>().Count() == 0 || !Change(LayoutChangeType.Properties)) return;
            foreach (ARControl c in Selection.OfType<ARControl>()) change(c);
            Changed(LayoutChangeType.Properties);
        }
    }

    /// <summary>The designer host that toolbox items create their components through.</summary>
    internal class Host : IDesignerHost
    {
        private readonly Container m_container = new Container();
        public bool Loading { get { return false; } }
        public bool InTransaction { get { return false; } }
        public IContainer Container { get { return m_container; } }
        public IComponent RootComponent { get { return null; } }
        public string RootComponentClassName { get { return typeof(ActiveReport).FullName; } }
        public string TransactionDescription { get { return ""; } }
        public event EventHandler Activated { add { } remove { } }
        public event EventHandler Deactivated { add { } remove { } }
        public event EventHandler LoadComplete { add { } remove { } }
        public event DesignerTransactionCloseEventHandler TransactionClosed { add { } remove { } }
        public event DesignerTransactionCloseEventHandler TransactionClosing { add { } remove { } }
        public event EventHandler TransactionOpened { add { } remove { } }
        public event EventHandler TransactionOpening { add { } remove { } }
        public void Activate() { }
        /// <summary>
        /// The new component is not added to Container and gets no site, and the two-argument
        /// overload drops the name. PlaceTool names the control itself afterwards. An IDesignerHost
        /// normally creates the component, sites it and adds it, named, to its container.
        /// </summary>
        public IComponent CreateComponent(Type componentClass) { return (IComponent)Activator.CreateInstance(componentClass); }
        public IComponent CreateComponent(Type componentClass, string name) { return CreateComponent(componentClass); }
        public DesignerTransaction CreateTransaction() { return null; }
        public DesignerTransaction CreateTransaction(string description) { return null; }
        public void DestroyComponent(IComponent component) { component.Dispose(); }
        public IDesigner GetDesigner(IComponent component) { return null; }
        public Type GetType(string typeName) { return Type.GetType(typeName); }
        public void AddService(Type serviceType, object serviceInstance) { }
        public void AddService(Type serviceType, object serviceInstance, bool promote) { }
        public void AddService(Type serviceType, ServiceCreatorCallback callback) { }
        public void AddService(Type serviceType, ServiceCreatorCallback callback, bool promote) { }
        public void RemoveService(Type serviceType) { }
        public void RemoveService(Type serviceType, bool promote) { }
        /// <summary>
        /// Services passed to AddService are discarded, and GetService gives null for every type.
        /// An IDesignerHost, as a service provider, normally returns the services registered with
        /// it.
        /// </summary>
        public object GetService(Type serviceType) { return null; }
    }

    /// <summary>Lists the report's sections and their controls; picking one selects it.</summary>
    public class ReportExplorer : Control
    {
        private readonly TreeView m_tree = new TreeView { Dock = DockStyle.Fill };
        private Designer m_designer;

        public ReportExplorer()
        {
            Controls.Add(m_tree);
            m_tree.AfterSelect += (s, e) => { if (m_designer != null && e.Node.Tag != null) m_designer.Selection.Select(e.Node.Tag); };
        }

        public bool AutoScroll { get; set; }

        public Designer ReportDesigner
        {
            get { return m_designer; }
            // The tree is built only when a designer is assigned here. Later layout changes (Add,
            // Delete) and a New report do not rebuild it, so nodes can name removed controls or an
            // old report. In ActiveReports, the explorer follows the designer's report.
            set { m_designer = value; Fill(); }
        }

        public ActiveReport Report
        {
            get { return m_designer != null ? m_designer.Report : null; }
            set { if (value == null) m_tree.Nodes.Clear(); }
        }

        private void Fill()
        {
            m_tree.Nodes.Clear();
            if (m_designer == null) return;
            TreeNode root = m_tree.Nodes.Add("Report");
            root.Tag = m_designer.Report;
            foreach (Section s in m_designer.Report.Sections)
            {
                TreeNode n = root.Nodes.Add(s.Name ?? s.GetType().Name);
                n.Tag = s;
                foreach (ARControl c in s.Controls) n.Nodes.Add(c.Name ?? "").Tag = c;
            }
            root.ExpandAll();
        }
    }
}

namespace DataDynamics.ActiveReports.Design.Toolbox
{
    /// <summary>
    /// The toolbox: items by category, shown as a list of the selected category's items; the
    /// picked item is the one the designer places next.
    /// </summary>
    public class Toolbox : Control, IToolboxService, ISupportInitialize
    {
        private readonly Dictionary<string, List<ToolboxItem>> m_items = new Dictionary<string, List<ToolboxItem>>();
        private readonly ListBox m_list = new ListBox { Dock = DockStyle.Fill };
        private readonly ComboBox m_categories = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        private string m_selected_category = "";

        public Toolbox()
        {
            Controls.Add(m_list);
            Controls.Add(m_categories);
            m_categories.SelectedIndexChanged += (s, e) => SelectedCategory = (string)m_categories.SelectedItem;
            m_list.DisplayMember = "DisplayName";
            foreach (Type t in new[] { typeof(Label), typeof(TextBox), typeof(Picture), typeof(RichTextBox), typeof(SubReport) })
                AddToolboxItem(new ToolboxItem(t) { DisplayName = t.Name }, "ActiveReports 6");
        }

        public void BeginInit() { }
        public void EndInit() { }

        public CategoryNameCollection CategoryNames { get { return new CategoryNameCollection(m_items.Keys.ToArray()); } }

        public string SelectedCategory
        {
            get { return m_selected_category; }
            set
            {
                m_selected_category = value ?? "";
                if ((string)m_categories.SelectedItem != m_selected_category && m_categories.Items.Contains(m_selected_category))
                    m_categories.SelectedItem = m_selected_category;
                m_list.Items.Clear();
                if (m_items.ContainsKey(m_selected_category))
                    m_list.Items.AddRange(m_items[m_selected_category].ToArray());
            }
        }

        public void AddToolboxItem(ToolboxItem toolboxItem, string category)
        {
            if (!m_items.ContainsKey(category)) { m_items[category] = new List<ToolboxItem>(); m_categories.Items.Add(category); }
            m_items[category].Add(toolboxItem);
            if (category == m_selected_category) m_list.Items.Add(toolboxItem);
        }
        public void AddToolboxItem(ToolboxItem toolboxItem) { AddToolboxItem(toolboxItem, m_selected_category); }
        public void AddToolboxItem(ToolboxItem toolboxItem, IDesignerHost host) { AddToolboxItem(toolboxItem); }
        public void AddLinkedToolboxItem(ToolboxItem toolboxItem, IDesignerHost host) { AddToolboxItem(toolboxItem); }
        public void AddLinkedToolboxItem(ToolboxItem toolboxItem, string category, IDesignerHost host) { AddToolboxItem(toolboxItem, category); }
        /// <summary>
        /// Creator callbacks are ignored, so a registered format is never deserialized through one.
        /// DeserializeToolboxItem only passes through objects that already are ToolboxItem.
        /// </summary>
        public void AddCreator(ToolboxItemCreatorCallback creator, string format) { }
        public void AddCreator(ToolboxItemCreatorCallback creator, string format, IDesignerHost host) { }
        public void RemoveCreator(string format) { }
        public void RemoveCreator(string format, IDesignerHost host) { }

        public ToolboxItem GetSelectedToolboxItem() { return m_list.SelectedItem as ToolboxItem; }
        public ToolboxItem GetSelectedToolboxItem(IDesignerHost host) { return GetSelectedToolboxItem(); }
        /// <summary>
        /// No cursor is ever set, even while a tool is picked. Under the IToolboxService contract,
        /// true means the toolbox set a cursor for the selected item.
        /// </summary>
        public bool SetCursor() { return false; }
        public void SetSelectedToolboxItem(ToolboxItem toolboxItem) { m_list.SelectedItem = toolboxItem; }
        public void SelectedToolboxItemUsed() { m_list.ClearSelected(); }

        public ToolboxItemCollection GetToolboxItems() { return new ToolboxItemCollection(m_items.Values.SelectMany(l => l).ToArray()); }
        public ToolboxItemCollection GetToolboxItems(IDesignerHost host) { return GetToolboxItems(); }
        public ToolboxItemCollection GetToolboxItems(string category) { return new ToolboxItemCollection(m_items.ContainsKey(category) ? m_items[category].ToArray() : new ToolboxItem[0]); }
        public ToolboxItemCollection GetToolboxItems(string category, IDesignerHost host) { return GetToolboxItems(category); }
        public bool IsSupported(object serializedObject, IDesignerHost host) { return serializedObject is ToolboxItem; }
        public bool IsSupported(object serializedObject, ICollection filterAttributes) { return serializedObject is ToolboxItem; }
        public bool IsToolboxItem(object serializedObject) { return serializedObject is ToolboxItem; }
        public bool IsToolboxItem(object serializedObject, IDesignerHost host) { return serializedObject is ToolboxItem; }
        public ToolboxItem DeserializeToolboxItem(object serializedObject) { return serializedObject as ToolboxItem; }
        public ToolboxItem DeserializeToolboxItem(object serializedObject, IDesignerHost host) { return serializedObject as ToolboxItem; }
        public object SerializeToolboxItem(ToolboxItem toolboxItem) { return toolboxItem; }
        public void RemoveToolboxItem(ToolboxItem toolboxItem)
        {
            foreach (var l in m_items.Values) l.Remove(toolboxItem);
            m_list.Items.Remove(toolboxItem);
        }
        public void RemoveToolboxItem(ToolboxItem toolboxItem, string category)
        {
            if (m_items.ContainsKey(category)) m_items[category].Remove(toolboxItem);
            m_list.Items.Remove(toolboxItem);
        }
        void IToolboxService.Refresh() { SelectedCategory = m_selected_category; }
    }
}
