/*
 * Hosts an ActiveReports end-user designer in which the main report and each opened subreport have
 * their own tab, and one Designer control is moved onto whichever tab is selected. Each tab's Tag
 * holds a CSubReports record with the report, its file name and a dirty flag. Tab switching copies
 * the designer's dirty state into the old record and loads the new record into the designer.
 * Saving runs SaveReport, then SaveLayout, then SaveHelper: WHOkno and WHNotatka controls are
 * serialized into their Tags, locked controls are recorded in UserData, the layout is written as
 * XML, and the runtime then rebuilds the custom controls. m_locked_controls is checked by the
 * layout, edit-mode and selection handlers to refuse changes to locked controls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Configuration;
using DataDynamics.ActiveReports;
using DataDynamics.ActiveReports.Design;
using WHOknaAutomation;
using System.Timers;
using System.Xml;
using System.Text;
namespace PriveZa {
    public partial class EndUserDesignerMainForm : System.Windows.Forms.Form 
    {
        private SaveFileDialog saveFileDialog1 = new SaveFileDialog();
        /// <summary>
        /// Shared by Load, AddTab and the ReportName timer, so the "Select subreport" title and the
        /// filter set below appear in all three.
        /// </summary>
        private OpenFileDialog openFileDialog1 = new OpenFileDialog();
        /// <summary>
        /// A one-shot timer that opens the subreport file dialog one second after the ReportName
        /// row is focused. SynchronizingObject makes Elapsed run on the form's UI thread.
        /// </summary>
        private System.Timers.Timer timer1 = new System.Timers.Timer();

        /// <summary>
        /// Controls blocked by Lock, compared by reference. Lock never adds a duplicate, and
        /// SaveLayout takes out each entry it records in ReportInfo.
        /// </summary>
        internal List<ARControl> m_locked_controls = new List<ARControl>();

        /// <summary>
        /// report_runtime is the frmDesigner that supplies layout loading, the registry of custom
        /// control instances and the CanEditLocked switch used throughout this form.
        /// </summary>
        public EndUserDesignerMainForm(frmDesigner report_runtime)
        {
            m_report_runtime = report_runtime;
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // These handlers are attached after InitializeComponent because the controls only
            // exist from then on. arDesigner.SelectionChanged now has two handlers: the one from
            // InitializeComponent updates the status bar, and designer_SelectionChanged enforces
            // locks and fills the grid.
            arPropertyGrid.SelectedGridItemChanged += propertyGrid_SelectedGridItemChanged;
            arPropertyGrid.PropertyValueChanged += propertyGrid_PropertyValueChanged;
            arDesigner.SelectionChanged += designer_SelectionChanged;
            arDesigner.DoubleClick += designer_DoubleClick;
            arDesigner.LayoutChanged += designer_LayoutChanged;
            arDesigner.EditModeEntering += arDesigner_EditModeEntering; 
            arDesigner.LayoutChanging += arDesigner_LayoutChanging;
            tabControl1.SelectedIndexChanged += tab_SelectedIndexChanged;

            // A missing InitialFileDialogDir key, or one of the wrong type, throws here. The catch
            // ignores it, so both dialogs keep their default directory.
            AppSettingsReader r = new AppSettingsReader();
            try {
                string pathname = (string)r.GetValue("InitialFileDialogDir", typeof(string));
                saveFileDialog1.InitialDirectory = pathname;
                openFileDialog1.InitialDirectory = pathname;
            } catch (Exception) { /* eat all exceptions */ }
            saveFileDialog1.DefaultExt = "rpx";
            saveFileDialog1.Filter = "Report files (*.rpx)|*rpx"; 
            saveFileDialog1.RestoreDirectory = true;

            openFileDialog1.CheckFileExists = false;
            openFileDialog1.CheckPathExists = false;
            openFileDialog1.DefaultExt = "rpx"; 
            openFileDialog1.Filter = "Report files (*.rpx)|*rpx"; 
            openFileDialog1.RestoreDirectory = true;
            openFileDialog1.Title = "Select subreport";

            // AutoReset false makes each Start fire Elapsed once, 1000 ms later.
            timer1.AutoReset = false;
            timer1.Interval = 1000;
            timer1.SynchronizingObject = this;
            timer1.Elapsed += timer1_Elapsed;
            // InitializeComponent left Toolbox null, so the toolbox is connected here, before
            // LoadTools adds items to it.
            arDesigner.Toolbox = arToolbox;

            arReportExplorer.ReportDesigner = arDesigner;
            
            // The first three File-menu entries keep their text and image but are rebuilt with
            // this form's New, Load and Save handlers. Loading and saving therefore go through
            // DesignerLoadReport and SaveReport, which handle the subreport tabs.
            ToolStrip[] stripsFile = arDesigner.CreateToolStrips(new DesignerToolStrips[] {
                DesignerToolStrips.File
            });
            {
                ToolStripDropDownItem file_item = (ToolStripDropDownItem)stripsFile[0].Items[0];
                ToolStripItem newItem = file_item.DropDownItems[0];
                file_item.DropDownItems.RemoveAt(0);
                file_item.DropDownItems.Insert(0, new ToolStripMenuItem(newItem.Text, newItem.Image, this.menuNewLayout_Click));
                ToolStripItem loadItem = file_item.DropDownItems[1];
                file_item.DropDownItems.RemoveAt(1);
                file_item.DropDownItems.Insert(1, new ToolStripMenuItem(loadItem.Text, loadItem.Image, this.mnuLoadLayout_Click));
                ToolStripItem saveItem = file_item.DropDownItems[2];
                file_item.DropDownItems.RemoveAt(2);
                file_item.DropDownItems.Insert(2, new ToolStripMenuItem(saveItem.Text, saveItem.Image, this.mnuSaveLayout_Click));
                // Calling RemoveAt(3) twice removes the original fourth and fifth entries, because
                // the list shifts up after the first removal.
                file_item.DropDownItems.RemoveAt(3);
                file_item.DropDownItems.RemoveAt(3);
                // The image comes from index 2, the rebuilt Save entry.
                file_item.DropDownItems.Add(new ToolStripMenuItem("Save As...", file_item.DropDownItems[2].Image, this.menuSaveAs_Click));
                file_item.DropDownItems.Add(new ToolStripSeparator());
                file_item.DropDownItems.Add(new ToolStripMenuItem("Report properties", null, this.ShowProps));
                file_item.DropDownItems.Add(new ToolStripSeparator());
                file_item.DropDownItems.Add(new ToolStripMenuItem("Exit", null, this.OnExit));
            }
            // Row 0 of the top panel holds the File strip, row 1 the Standard, Layout, Align and
            // Format strips, and row 2 the Size and Order strips.
            AppendToolStrips(0, stripsFile);

            ToolStrip[] stripsRest = arDesigner.CreateToolStrips(new DesignerToolStrips[] {
                DesignerToolStrips.Standard,
                DesignerToolStrips.Layout,
                DesignerToolStrips.Align,
                DesignerToolStrips.Format
            });
            {
                // The first three buttons of the first strip in this group are replaced as in the
                // File menu, so toolbar clicks reach the same handlers.
                ToolStripItem newItem = stripsRest[0].Items[0];
                stripsRest[0].Items.RemoveAt(0);
                stripsRest[0].Items.Insert(0, new ToolStripButton(newItem.Text, newItem.Image, this.menuNewLayout_Click));
                ToolStripItem loadItem = stripsRest[0].Items[1];
                stripsRest[0].Items.RemoveAt(1);
                stripsRest[0].Items.Insert(1, new ToolStripButton(loadItem.Text, loadItem.Image, this.mnuLoadLayout_Click));
                ToolStripItem saveItem = stripsRest[0].Items[2];
                stripsRest[0].Items.RemoveAt(2);
                stripsRest[0].Items.Insert(2, new ToolStripButton(saveItem.Text, saveItem.Image, this.mnuSaveLayout_Click));

                // Preview is added as a new button with image 0; it serializes every tab into
                // copies before showing them (see OnDesignerPreview).
                stripsRest[0].Items.Add("Preview", imageList.Images[0], this.OnDesignerPreview);
            }
            AppendToolStrips(1, stripsRest);

            ToolStrip[] stripsFormat = arDesigner.CreateToolStrips(new DesignerToolStrips[] {
                DesignerToolStrips.Size,
                DesignerToolStrips.Order
            });
            AppendToolStrips(2, stripsFormat);
            // Lock and Unlock buttons go on the second strip of this group only when the runtime
            // allows editing locked controls. Without them nothing in this form adds to
            // m_locked_controls.
            if (m_report_runtime.CanEditLocked) {
                stripsRest[1].Items.Add("Lock", this.imageList.Images[3], this.OnItemLock);
                stripsRest[1].Items.Add("Unlock", this.imageList.Images[4], this.OnItemUnlock);
            }
            // LoadTools adds the custom items under their own category, and the toolbox then opens
            // on the "ActiveReports 6" category.
            LoadTools(this, arToolbox);
            arToolbox.SelectedCategory = "ActiveReports 6";
        }

        /// <summary>
        /// For drag, property, add and delete changes, AllowChange is ANDed with "not locked" for
        /// each selected object, so one locked object vetoes the whole change. For example, with
        /// selection {Label1, Locked2} the change is refused. Other change types are always
        /// allowed. On an allowed delete, the tab whose record's file name equals a deleted
        /// SubReport's ReportName is removed.
        /// </summary>
        void arDesigner_LayoutChanging(object sender, LayoutChangingArgs e) {
            if (e.Type == LayoutChangeType.Drag || e.Type == LayoutChangeType.Properties || e.Type == LayoutChangeType.Add || e.Type == LayoutChangeType.Delete) {
                foreach(object o in arDesigner.Selection)
                    e.AllowChange &= !m_locked_controls.Exists((item) => { return item == o; });
                if (e.AllowChange && e.Type == LayoutChangeType.Delete)
                    foreach (object o in arDesigner.Selection)
                        if (o is SubReport) {
                            foreach (TabPage page in tabControl1.TabPages) {
                                if (page != null && ((CSubReports)page.Tag).m_fileName == ((SubReport)o).ReportName)
                                    tabControl1.TabPages.Remove(page);
                            }
                        }
            }
            else
                e.AllowChange = true;
        }

        /// <summary>
        /// Unlike SelectionChanged, this check ignores CanEditLocked, so in-place editing of a
        /// locked control is refused for every user.
        /// </summary>
        void arDesigner_EditModeEntering(object sender, EditModeEnteringEventArgs e) {
            if (m_locked_controls.Exists((item) => { return item == e.Control; }))
                e.Cancel = true;
        }

        /// <summary>
        /// Walks the strips from last to first and joins each to the given row of the top panel. An
        /// empty list adds nothing.
        /// </summary>
        private void AppendToolStrips(int row, IList<ToolStrip> toolStrips) {
            ToolStripPanel panel = toolStripContainer1.TopToolStripPanel;
            int count = toolStrips.Count;
            while (--count >= 0)
                panel.Join(toolStrips[count], row);
        }

        /// <summary>
        /// Registers two items in the "WH Okna" category: a Picture shown as "Okno" with image 1
        /// and a RichTextBox shown as "Notatka" with image 2. Both send ComponentsCreated to
        /// tbitem_ComponentsCreated, which attaches the wrapper object to the new control.
        /// </summary>
        private static void LoadTools(EndUserDesignerMainForm form, IToolboxService toolbox) {
            ToolboxItem item = new ToolboxItem(typeof(Picture));
            item.DisplayName = "Okno";
            item.Company = "Cytanex";
            item.Bitmap = (Bitmap)form.imageList.Images[1];
            item.ComponentsCreated += form.tbitem_ComponentsCreated;
            toolbox.AddToolboxItem(item, "WH Okna");
            item = new ToolboxItem(typeof(DataDynamics.ActiveReports.RichTextBox));
            item.DisplayName = "Notatka";
            item.Company = "Cytanex";
            item.Bitmap = (Bitmap)form.imageList.Images[2];
            item.ComponentsCreated += form.tbitem_ComponentsCreated;
            toolbox.AddToolboxItem(item, "WH Okna");
        }

        /// <summary>
        /// Detaches the explorer and resets to a blank report through menuNewLayout_Click, which
        /// also drops every subreport tab. It then fills the designer's new Report from the file
        /// and reloads its subreports. Returns whether m_main_report_path is non-empty: loading
        /// C:\Rep\Main.rpx successfully leaves C:\Rep and returns true, while a failed LoadLayout
        /// clears the path and returns false.
        /// </summary>
        public bool DesignerLoadReport(string pathname) {
            arReportExplorer.ReportDesigner = null;
            arDesigner.Selection.Clear();
            menuNewLayout_Click(null, null);
            // load new report
            CSubReports sub = new CSubReports();
            // The main folder is set before LoadLayout and LoadSubreports run, and it is cleared
            // again if the load fails.
            m_report_runtime.m_main_report_path = Path.GetDirectoryName(pathname);
            ActiveReport report = sub.m_report = this.arDesigner.Report;
            // load report definition
            if (!m_report_runtime.LoadLayout(report, pathname, false, null))
                m_report_runtime.m_main_report_path = "";
            // Replaces the record that menuNewLayout_Click made with one holding this file name
            // and the same report object.
            tabPage1.Tag = sub;
            sub.m_fileName = pathname;
            m_report_runtime.LoadSubreports(report, true);
            Text = pathname;
            if (arDesigner != null) {
                // Custom controls loaded from the file are drawn once in the designer context so
                // they show their rendered image.
                RenderOkna(report);
            }
            arDesigner.Selection.Select(sub.m_report);
            arPropertyGrid.SelectedObject = sub.m_report;
            // The explorer is reattached only after loading finishes, mirroring the detach at the
            // start.
            arReportExplorer.ReportDesigner = arDesigner;
            return m_report_runtime.m_main_report_path != "";
        }

        /// <summary>
        /// Clearing FileName stops a subreport path picked earlier from being prefilled. The result
        /// of DesignerLoadReport is not used here.
        /// </summary>
        private void mnuLoadLayout_Click(object sender, System.EventArgs e) {
            GC.Collect();
            GC.WaitForPendingFinalizers();

            openFileDialog1.FileName = null;
            if (openFileDialog1.ShowDialog(this) == DialogResult.OK)
                DesignerLoadReport(openFileDialog1.FileName);
        }

        private void mnuSaveLayout_Click(object sender, System.EventArgs e) {
            SaveReport(false);
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Saves every tab; the first tab is the main report. Save As prompts only once, for the
        /// first tab that has a report, and any tab without a file name always prompts. Cancelling
        /// a dialog returns false at once, and tabs written before that stay written. A tab that
        /// can't be serialized is not written and stays dirty, and the method returns false.
        /// </summary>
        internal bool SaveReport(bool save_as) {
            try {
                bool saved = true;
                // Copies the current tab's dirty state into its record before the loop, because
                // the designer holds that state only for the tab on screen.
                UpdateCurrentLayout();
                TabPage tab_main = null;
                foreach (TabPage page in tabControl1.TabPages) {
                    if (tab_main == null)
                        tab_main = page;
                    CSubReports sub = page != null ? (CSubReports)page.Tag : null;
                    if (sub != null && sub.m_report != null) {
                        if (save_as || sub.m_fileName == null || sub.m_fileName.Length == 0) {
                            // Clearing save_as limits the Save As prompt to the first tab that has
                            // a report; later tabs prompt only when they have no file name.
                            save_as = false;
                            saveFileDialog1.FileName = sub.m_fileName;
                            if (saveFileDialog1.ShowDialog(this) == DialogResult.OK) {
                                sub.m_fileName = saveFileDialog1.FileName;
                                if (page == tab_main)
                                    m_report_runtime.m_main_report_path = Path.GetDirectoryName(saveFileDialog1.FileName);
                            }
                            else
                                return false;
                        }
                        // The main tab writes to its own file name as given. A relative subreport
                        // name is joined to the main folder, so main path C:\Rep and name
                        // sub\a.rpx write C:\Rep\sub\a.rpx.
                        string pathname = tab_main == page || Path.IsPathRooted(sub.m_fileName) ? sub.m_fileName : Path.Combine(m_report_runtime.m_main_report_path, sub.m_fileName);
                        // The layout is serialized to memory first. The file is opened with
                        // FileMode.Create only after that succeeds with non-empty output, so a
                        // failed serialization leaves the existing file untouched.
                        MemoryStream ms = new MemoryStream();
                        if (SaveLayout(sub.m_report, ms, false) && ms.Length > 0) {
                            ms.Position = 0;
                            using (FileStream f = new FileStream(pathname, FileMode.Create))
                                ms.CopyTo(f);
                            sub.m_dirty = false;
                        }
                        else
                            saved = false;
                    }
                }
                // The designer's flags are cleared after the loop, and the custom controls on
                // screen are redrawn, since SaveLayout set their Picture images to null.
                if (arDesigner != null) {
                    arDesigner.Report.IsDirty = false;
                    arDesigner.IsDirty = false;
                    RenderOkna(arDesigner.Report);
                }
                return saved;
            }
            catch (Exception ex) {
                // While the form is hidden the error is not shown, and the method just returns
                // false.
                if (Visible)
                    MessageBox.Show(frmDesigner.BuildMessage(ex));
            }
            return false;
        }

        /// <summary>
        /// Redraws every control in every section that the runtime reports as a WHOkno, using the
        /// designer render context. A null report or one with no sections does nothing, and a
        /// control whose WHOkno lookup returns null is skipped.
        /// </summary>
        internal void RenderOkna(ActiveReport rpt) {
            if (rpt != null && rpt.Sections != null && rpt.Sections.Count > 0)
                foreach (Section section in rpt.Sections) {
                    if (section.Controls.Count > 0)
                        foreach(ARControl control in section.Controls)
                            if (m_report_runtime.IsWHOkno(control)) {
                                WHOkno wh_okno = m_report_runtime.GetWHOkno(control);
                                if (wh_okno != null) {
                                    wh_okno.RenderContext = WHOkno.ERenderContext.eDesigner;
                                    wh_okno.Render();
                                }
                            }
                }
        }

        private void OnExit(object sender, System.EventArgs e) {
            Close();
        }

        /// <summary>
        /// Builds an array that matches the designer selection index by index, putting the WHOkno
        /// or WHNotatka object in place of each such control. The grid therefore edits the
        /// wrapper's properties rather than the bare Picture or RichTextBox.
        /// </summary>
        private void selChangePropGrid() {
            int count = arDesigner.Selection.Count;
            object[] objs = new object[count];
            try {
                for (int i = 0; i < arDesigner.Selection.Count; i++) {
                    if (m_report_runtime.IsWHOkno(arDesigner.Selection[i]))
                        objs.SetValue(m_report_runtime.GetWHOkno(arDesigner.Selection[i]), i);
                    else
                        if (m_report_runtime.IsWHNotatka(arDesigner.Selection[i]))
                            objs.SetValue(m_report_runtime.GetWHNotatka(arDesigner.Selection[i]), i);
                        else
                            objs.SetValue(arDesigner.Selection[i], i);
                }
                // The -= is harmless when the handler is not attached yet, and it stops this
                // assignment from calling back into this method. After the first call the handler
                // stays attached, so assigning the grid's selection elsewhere leads back here and
                // re-derives it from the designer selection.
                arPropertyGrid.SelectedObjectsChanged -= arPropertyGrid_SelectedObjectsChanged;
                arPropertyGrid.SelectedObjects = objs;
                arPropertyGrid.SelectedObjectsChanged += arPropertyGrid_SelectedObjectsChanged;
            }
            catch (Exception e) {
                MessageBox.Show(e.Message + ": " + e.Source + ": " + e.StackTrace, "Selection Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void arPropertyGrid_SelectedObjectsChanged(object sender, EventArgs e) {
            selChangePropGrid();
        }

        /// <summary>
        /// Acts only when exactly one ARControl was dropped. A Picture gets a WHOkno wrapper drawn
        /// in designer mode, and a RichTextBox gets a WHNotatka wrapper. Either way the new control
        /// is then selected and the grid refreshed to show its wrapper. If building the WHOkno
        /// fails, the message is shown and the control stays a plain Picture that is still
        /// selected.
        /// </summary>
        internal void tbitem_ComponentsCreated(object sender, ToolboxComponentsCreatedEventArgs e) {
            if (e.Components.Length == 1 && e.Components[0] is ARControl) {
                if (e.Components[0] is Picture) {
                    Picture pic = (Picture)e.Components[0];
                    try {
                        // m_doc is created on the first dropped Picture and then kept in the
                        // runtime for every later drop and for preview.
                        if (m_report_runtime.m_doc == null) {
                            m_report_runtime.m_doc = (IWHOknaPrintSupport)new CAutomationDocClass();
                        }
                        WHOkno o = new WHOkno(pic, m_report_runtime);
                        // The Tag keeps whatever AddWHOknoInstance returns; SaveLayout later
                        // overwrites it with a "WHOkno" string.
                        pic.Tag = m_report_runtime.AddWHOknoInstance(o);
                        pic.PictureAlignment = PictureAlignment.Center;
                        pic.SizeMode = SizeModes.Zoom;
                        o.RenderContext = WHOkno.ERenderContext.eDesigner;
                        o.Render();
                        arDesigner.Refresh();
                    }
                    catch (Exception ex) {
                        MessageBox.Show(ex.Message);
                    }
                }
                else {
                    if (e.Components[0] is DataDynamics.ActiveReports.RichTextBox) {
                        DataDynamics.ActiveReports.RichTextBox rtb = (DataDynamics.ActiveReports.RichTextBox)e.Components[0];
                        if (rtb != null)
                            rtb.Tag = m_report_runtime.AddWHNotatkaInstance(new WHNotatka(rtb, arDesigner));
                    }
                }
                arDesigner.Selection.Select(e.Components[0]);
                selChangePropGrid();
            }
        }

        /// <summary>
        /// When locked controls may not be edited, a selection containing any locked control is
        /// cleared completely. The method then returns before the grid update, so the grid is not
        /// refilled from that selection. Selecting Label1 together with a locked Picture1 leaves
        /// nothing selected.
        /// </summary>
        private void designer_SelectionChanged() {
            if (!m_report_runtime.CanEditLocked) {
                int count = arDesigner.Selection.Count;
                bool cleared = false;
                for (int i = count - 1; i >= 0; i--) {
                    foreach (ARControl v in m_locked_controls) {
                        if (v == arDesigner.Selection[i]) {
                            arDesigner.Selection.Clear();
                            cleared = true;
                            break;
                        }
                    }
                    if (cleared)
                        return;
                }
            }
            selChangePropGrid();
        }

        /// <summary>
        /// Passes null EventArgs so only the first half of the tab handler runs. The current tab's
        /// dirty state is stored, and the designer is not swapped.
        /// </summary>
        private void UpdateCurrentLayout() {
            tab_SelectedIndexChanged(m_selTab = tabControl1.SelectedTab, null);
        }

        /// <summary>
        /// On entry m_selTab is still the previously shown tab, so its record receives the
        /// designer's dirty flags before anything changes. For a real tab change the designer then
        /// switches to the new tab's report. The undo history is cleared because it belongs to the
        /// previous report. The zoom is kept, and the saved dirty flags are restored.
        /// </summary>
        private void tab_SelectedIndexChanged(object sender, System.EventArgs e) {
            if (m_selTab != null && m_selTab.Tag != null) {
                CSubReports sub = (CSubReports)m_selTab.Tag;
                sub.m_dirty = arDesigner.Report.IsDirty || arDesigner.IsDirty;
            }
            TabPage page = tabControl1.SelectedTab;
            m_selTab = page;
            if (e != null && page != null && page.Tag != null) {
                CSubReports sub = (CSubReports)page.Tag;
                float zoom = arDesigner.Zoom;
                arReportExplorer.ReportDesigner = null;
                arDesigner.Selection.Clear();
                arDesigner.UndoManager.Clear();
                arDesigner.Report = sub.m_report;
                arDesigner.Selection.Select(sub.m_report);
                arPropertyGrid.SelectedObject = sub.m_report;
                arReportExplorer.ReportDesigner = arDesigner;
                // Only one Designer exists, so it is moved: it is removed from the tab that had it
                // and added to the selected tab.
                page.Controls.Clear();
                page.Controls.Add(arDesigner);
                arDesigner.Zoom = zoom;
                arDesigner.IsDirty =  arDesigner.Report.IsDirty = sub.m_dirty;
            }
        }

        /// <summary>
        /// Before writing, custom controls are turned into serializable tags: WHOkno and WHNotatka
        /// wrappers become "WHOkno" and "WHNotatka" strings, and their Picture image or RTF is
        /// emptied. Locked controls are listed by section and control name in UserData. The layout
        /// goes through SaveHelper into a temporary stream and is copied to the target only on
        /// success. InitCustomControlsFromTag then rebuilds the custom controls from the tags, on
        /// both success and failure.
        /// </summary>
        internal bool SaveLayout(ActiveReport report, Stream stream, bool closeStream) {
            bool saved = false;
            ReportInfo info = new ReportInfo();
            info.Tag = report.UserData;
            try {
                foreach (Section section in report.Sections)
                    foreach (var c in section.Controls) {
                        ARControl control = c as ARControl;
                        if (m_report_runtime.IsWHOkno(control)) {
                            WHOkno wh_okno = m_report_runtime.GetWHOkno(control);
                            ((Picture)control).Image = null;
                            control.Tag = "WHOkno" + frmDesigner.SerializeObjectToString(wh_okno);
                        }
                        // A plain Picture whose string Tag starts with "reload=" also has its
                        // image dropped, so it is not written into the layout.
                        if (control.GetType().Equals(typeof(Picture))) {
                            if (control.Tag != null && control.Tag.GetType().Equals(typeof(string)) && ((string)control.Tag).StartsWith("reload=")) {
                                ((Picture)control).Image = null;
                            }
                        }

                        if (m_report_runtime.IsWHNotatka(control)) {
                            WHNotatka wh_notatka = m_report_runtime.GetWHNotatka(control);
                            control.Tag = "WHNotatka" + frmDesigner.SerializeObjectToString(wh_notatka);
                            ((DataDynamics.ActiveReports.RichTextBox)control).RTF = "";
                        }
                        if (control.GetType().Equals(typeof(SubReport))) {
                            SubReport sub = (SubReport)control;
                            string subDir = sub.ReportName.ToLower();
                            string mainDir = m_report_runtime.m_main_report_path.ToLower().TrimEnd('\\', '/');
                            // A rooted subreport path inside the main report folder becomes
                            // relative, and the whole name is lowercased. With main path C:\Rep
                            // and ReportName C:\Rep\Sub\A.rpx, the stored name is .\sub\a.rpx;
                            // C:\Rep2\A.rpx, or any path while the main path is empty, stays.
                            if (Path.IsPathRooted(subDir) && mainDir.Length > 0 && (subDir.StartsWith(mainDir + "\\") || subDir.StartsWith(mainDir + "/")))
                                sub.ReportName = "." + subDir.Substring(mainDir.Length);
                        }
                        // Each locked control becomes a (section name, control name) key in
                        // info.Map and is taken out of m_locked_controls once recorded.
                        if (m_locked_controls.Exists(ctrl => ctrl == control)) {
                            info.Map.Add(new string[] { section.Name, control.Name }, null);
                            m_locked_controls.Remove(control);
                        }
                    }
                // UserData is replaced only when some control was locked. info.Tag already holds
                // the previous UserData, so the serialized ReportInfo carries it.
                if (info.Map.Count > 0)
                    report.UserData = "@#ReportInfo" + frmDesigner.SerializeObjectToString(info);
                MemoryStream tmp = new MemoryStream();
                saved = SaveHelper(report, tmp);
                // SetLength(0) empties the target before copying, so writing a shorter layout into
                // a reused stream leaves no old bytes at the end.
                if (saved) {
                    tmp.Position = 0;
                    stream.SetLength(0);
                    tmp.CopyTo(stream);
                }
                if (closeStream)
                    stream.Close();
                // revert custom okna if applicable as serialized custom class has no reference
                m_report_runtime.InitCustomControlsFromTag(report);
            }
            catch (Exception e) {
                // The custom controls converted before the failure are made again from their tags.
                MessageBox.Show(frmDesigner.BuildMessage(e));
                m_report_runtime.InitCustomControlsFromTag(report);
                return false;
            }
            return saved;
        }

        /// <summary>
        /// Writes the layout as indented XML in UTF-16 with CRLF line breaks. XmlWriter.Create
        /// leaves CloseOutput false, so Close flushes the writer but keeps the stream open for
        /// SaveLayout to rewind and copy. Any error is shown and false is returned.
        /// </summary>
        internal bool SaveHelper(ActiveReport rep, Stream stream) {
            XmlWriterSettings w = new XmlWriterSettings();
            w.Indent = true;
            w.NewLineHandling = NewLineHandling.Replace;
            w.NewLineOnAttributes = false;
            w.NewLineChars = "\r\n";
            w.Encoding = Encoding.Unicode;
            bool ok = false;
            try {
                XmlWriter xw = XmlWriter.Create(stream, w);
                rep.SaveLayout(xw);
                xw.Close();
                ok = true;
            }
            catch (Exception e) {
                MessageBox.Show(frmDesigner.BuildMessage(e));
            }
            return ok;
        }

        /// <summary>
        /// For each tab whose file name equals either name, asks whether to reload. If the tab is
        /// dirty it may first write the current layout to old_name. It then gives the tab a fresh
        /// ActiveReport loaded from new_name, with its subreports. The tab caption is not changed
        /// here.
        /// </summary>
        private void ChangeReportName(string old_name, string new_name) {
            foreach (TabPage page in tabControl1.TabPages) {
                CSubReports sub = (CSubReports)page.Tag;
                if (sub.m_fileName == new_name || sub.m_fileName == old_name)
                    if (MessageBox.Show("Reload subreport?", "Subreport filename changed", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                        if (sub.m_dirty && MessageBox.Show("Save changes to old?", "Subreport changed", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                            try {
                                MemoryStream ms = new MemoryStream();
                                if (SaveLayout(sub.m_report, ms, false)) {
                                    ms.Position = 0;
                                    using (FileStream f = new FileStream(old_name, FileMode.Create))
                                        ms.CopyTo(f);
                                }
                            }
                            catch (Exception e) {
                                MessageBox.Show(frmDesigner.BuildMessage(e));
                            }
                        }
                        ActiveReport report = new ActiveReport();
                        sub.m_fileName = new_name;
                        sub.m_report = report;
                        m_report_runtime.LoadLayout(report, new_name, false, null);
                        m_report_runtime.LoadSubreports(report, true);

                    }
            }
        }

        /// <summary>
        /// For each SubReport in the grid, marks its report dirty. A ReportName change calls
        /// ChangeReportName once for each tab already carrying the new name. A (Name) change
        /// retitles the first tab whose file name equals the subreport's ReportName. WHOkno
        /// wrappers, which selChangePropGrid puts in the grid, are redrawn after any edit.
        /// </summary>
        private void propertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e) {
            PropertyGrid grid = (PropertyGrid)s;
            if (grid.SelectedObjects.Length > 0) {
                foreach (object so in grid.SelectedObjects) {
                    if (so.GetType().Equals(typeof(SubReport))) {
                        SubReport sub = (SubReport)so;
                        sub.Report.IsDirty = true;
                        switch (e.ChangedItem.Label) {
                            case "ReportName":
                                foreach (TabPage page in tabControl1.TabPages)
                                    if (((CSubReports)page.Tag).m_fileName == (string)e.ChangedItem.Value)
                                        ChangeReportName((string)e.OldValue, (string)e.ChangedItem.Value);
                                break;
                            case "(Name)":
                                foreach (TabPage page in tabControl1.TabPages) {
                                    CSubReports sb = (CSubReports)page.Tag;
                                    if (sb.m_fileName == sub.ReportName) {
                                        page.Text = (string)e.ChangedItem.Value;
                                        tabControl1.Refresh();
                                        break;
                                    }
                                }
                                break;
                        }
                    }
                    if (so.GetType().Equals(typeof(WHOkno))) {
                        ((WHOkno)so).RenderContext = WHOkno.ERenderContext.eDesigner;
                        ((WHOkno)so).Render();
                    }
                }
            }
        }

        /// <summary>
        /// Gives the subreport a new report with at least one Detail section. If ReportName is null
        /// or equals the control's Name, it asks for a file, and cancelling uses the Name, so
        /// SubReport1 becomes SubReport1.rpx. A file picked here is not loaded yet.
        /// ChangeReportName then finds this new tab by its file name and asks whether to reload,
        /// and answering yes loads it. Any other ReportName is loaded directly.
        /// </summary>
        internal void AddTab(SubReport sub) {
            CSubReports report = new CSubReports();
            sub.Report = report.m_report = new ActiveReport();
            if (sub.Report.Sections.Count == 0)
                sub.Report.Sections.Add(new Detail());
            string old_name = sub.ReportName;
            if (sub.ReportName == null || sub.ReportName == sub.Name) {
                if (openFileDialog1.ShowDialog(this) == DialogResult.OK)
                    report.m_fileName = sub.ReportName = openFileDialog1.FileName;
                else
                    report.m_fileName = sub.ReportName = sub.Name + ".rpx";
            }
            else {
                report.m_fileName = sub.ReportName;
                m_report_runtime.LoadLayout(sub.Report, sub.ReportName, false, null);
            }
            TabPage page = new TabPage(sub.Name);
            page.Tag = report;
            page.ToolTipText = report.m_fileName;
            tabControl1.ShowToolTips = true;
            tabControl1.Controls.Add(page);
            if (old_name != report.m_fileName)
                ChangeReportName(old_name, report.m_fileName);
        }

        /// <summary>
        /// Focusing the ReportName row of a single SubReport creates its tab if it has no report
        /// yet. It also starts timer1, so the file dialog opens one second later, outside this
        /// event.
        /// </summary>
        private void propertyGrid_SelectedGridItemChanged(object s, SelectedGridItemChangedEventArgs e) {
            PropertyGrid grid = (PropertyGrid)s;
            if (e.NewSelection.Label == "ReportName" && grid.SelectedObjects.Length == 1 && grid.SelectedObject.GetType().Equals(typeof(SubReport))) {
                if (((SubReport)grid.SelectedObject).Report == null)
                    AddTab((SubReport)grid.SelectedObject);
                timer1.Start();
            }
        }

        /// <summary>
        /// Re-checks that the ReportName row of a single object is still focused, since the
        /// selection may have changed during the delay. ChangeReportName receives the old name from
        /// sub.ReportName before the assignment below replaces it.
        /// </summary>
        private void timer1_Elapsed(object sender, ElapsedEventArgs e) {
            timer1.Stop();
            if (arPropertyGrid.SelectedGridItem != null && arPropertyGrid.SelectedGridItem.Label == "ReportName" && arPropertyGrid.SelectedObjects.Length == 1) {
                SubReport sub = (SubReport)arPropertyGrid.SelectedObject;
                openFileDialog1.FileName = sub.ReportName;
                if (sub != null && openFileDialog1.ShowDialog(this) == DialogResult.OK) {
                    ChangeReportName(sub.ReportName, openFileDialog1.FileName);
                    sub.ReportName = openFileDialog1.FileName;
                    arPropertyGrid.Refresh();
                }
            }
        }

        /// <summary>
        /// Installs a blank report with one section named "Detail" plus the script references and
        /// variables from ReportHelper. It then clears the main folder, resets tabPage1's record
        /// (no file name, not dirty, the new report), and clears the tabs so that only tabPage1 is
        /// added back. DesignerLoadReport relies on this to get an empty Report to fill.
        /// </summary>
        internal void menuNewLayout_Click(object sender, EventArgs e) {
            arDesigner.UndoManager.Clear();
            arDesigner.SuspendLayout();
            try {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                var report = new ActiveReport();
                var detail = new Detail();
                detail.Name = "Detail";
                report.Sections.Add(detail);
                ReportHelper.AddScriptReferencesAndVariables(m_report_runtime, report);
                arDesigner.Report = report;
            } catch(Exception) {
                MessageBox.Show("Error creating new report. Exit designer window");
            }
            arDesigner.ResumeLayout(true);
            m_report_runtime.m_main_report_path = "";
            var main_sub = (CSubReports)tabPage1.Tag;
            if (main_sub == null)
                tabPage1.Tag = main_sub = new CSubReports();
            main_sub.m_fileName = null;
            main_sub.m_report = arDesigner.Report;
            main_sub.m_dirty = false;
            // Selecting index 0 before clearing lets the tab handler store the old tab's dirty
            // state and load tabPage1's record, which already points at the new report.
            tabControl1.SelectedIndex = 0;
            tabControl1.Controls.Clear();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            tabControl1.Controls.Add(tabPage1);
        }

        private void OnItemLock(object sender, EventArgs e) {
            int count = arDesigner.Selection.Count;
            for (int i = 0; i < count; i++) {
                // Sections and the report itself are not locked.
                ARControl ctrl = arDesigner.Selection[i] as ARControl;
                bool found = false;
                foreach (ARControl v in m_locked_controls)
                    if (v == ctrl)
                        found = true;
                // ctrl is null for sections and the report, and the found check stops the same
                // control from being listed twice.
                if (!found && ctrl != null)
                    m_locked_controls.Add(ctrl);
            }
        }

        /// <summary>
        /// Removes each selected control from the list. Since Lock never adds duplicates, one
        /// Remove fully unlocks a control, and non-controls or controls that are not locked are
        /// ignored.
        /// </summary>
        private void OnItemUnlock(object sender, EventArgs e) {
            int count = arDesigner.Selection.Count;
            for (int i = 0; i < count; i++) {
                ARControl ctrl = arDesigner.Selection[i] as ARControl;
                if (ctrl != null && m_locked_controls.Exists((item) => { return item == ctrl; }))
                    m_locked_controls.Remove(ctrl);
            }
        }

        /// <summary>
        /// Each tab's report is serialized and loaded into a new, hooked ActiveReport, so the
        /// preview runs copies rather than the designer's reports. The first tab's copy is the
        /// root, and the dictionary maps file names to copies for SetSubreports. SaveLayout runs on
        /// the designer's own reports here, so its side effects also happen on preview: tags are
        /// rewritten, and locked controls are moved into UserData and out of m_locked_controls.
        /// </summary>
        private void OnDesignerPreview(object sender, EventArgs e) {
            frmViewer fv = new frmViewer(m_report_runtime.m_doc);
            fv.GetControl().SetDocName(m_report_runtime.m_doc_name);
            UpdateCurrentLayout();
            Dictionary<string, ActiveReport> dict = new Dictionary<string, ActiveReport>();
            ActiveReport rpt = null;
            foreach (TabPage page in tabControl1.TabPages) {
                CSubReports sub = (CSubReports)page.Tag;
                ActiveReport report = new ActiveReport();
                ReportHelper.Hook(m_report_runtime, report);
                if (rpt == null)
                    rpt = report;
                MemoryStream ms = new MemoryStream();
                SaveLayout(sub.m_report, ms, false);
                ms.Position = 0;
                m_report_runtime.LoadLayout(report, ms, false);
                ms.Close();
                ms.Dispose();
                report.NoData += m_report_runtime.rpt_NoData;
                // A tab with no file name gets a key from the copy's hash code; the tab itself
                // keeps no file name, so saving it still asks for one.
                string key = sub.m_fileName;
                if (key == null)
                    key = report.GetHashCode().ToString();
                dict[key] = report;
            }
            m_report_runtime.SetSubreports(rpt, dict);
            m_report_runtime.m_loaded_reports.Clear();
            // The viewer is disposed, and the copies released, only after PrintHelper returns.
            m_report_runtime.PrintHelper(rpt, fv.GetControl(), true);
            fv.Dispose();
            dict.Clear();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Runs the designer's own ShowProperties action for the File menu's "Report properties"
        /// entry.
        /// </summary>
        private void ShowProps(object sender, EventArgs e) {
            arDesigner.ExecuteAction(DesignerAction.ShowProperties);
        }

        /// <summary>
        /// Only property edits matter here. Each selected WHOkno is redrawn so its image matches
        /// its new size or settings.
        /// </summary>
        private void designer_LayoutChanged(object sender, LayoutChangedArgs e) {
            if (e.Type != LayoutChangeType.Properties)
                return;
            int count = arDesigner.Selection.Count;
            for (int i = 0; i < count; i++) {
                var selection = arDesigner.Selection[i];
                if (m_report_runtime.IsWHOkno(selection)) {
                    WHOkno o = m_report_runtime.GetWHOkno(selection);
                    o.RenderContext = WHOkno.ERenderContext.eDesigner;
                    o.Render();
                }
            }
        }

        /// <summary>
        /// Runs the designer's current report with Run(false), then saves the generated document to
        /// the chosen RDF file.
        /// </summary>
        private void DoExportRdf(object sender, EventArgs e) {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "RDF files (*.rdf)|*.rdf|All files (*.*)|*.*";
            if (sfd.ShowDialog() == DialogResult.OK) {
                arDesigner.Report.Run(false);
                arDesigner.Report.Document.Save(sfd.FileName);
            }
        }

        /// <summary>
        /// Lists the selected sections, controls and fields by Name, parameters by Key and the
        /// report by its document name, skipping other types. For example, "Current Selection:
        /// Detail, Label1"; an empty or null selection shows "No Selection".
        /// </summary>
        private void arDesigner_SelectionChanged() {
            List<string> selection = new List<string>();
            if (arDesigner.Selection != null) {
                foreach (object o in arDesigner.Selection) {
                    string name = "";
                    if (o is Section)
                        name = ((Section)o).Name;
                    else if (o is ARControl)
                        name = ((ARControl)o).Name;
                    else if (o is Field)
                        name = ((Field)o).Name;
                    else if (o is Parameter)
                        name = ((Parameter)o).Key;
                    else if (o is ActiveReport)
                        name = ((ActiveReport)o).Document.Name;
                    else
                        continue;
                    selection.Add(name);
                }
            }
            if (selection.Count > 0)
                toolStripStatusLabel2.Text = "Current Selection: " + string.Join(", ", selection.ToArray());
            else
                toolStripStatusLabel2.Text = "No Selection";
        }

        private void menuSaveAs_Click(object sender, EventArgs e) {
            SaveReport(true);
        }

        /// <summary>
        /// Runs the same prompting save as Save As.
        /// </summary>
        private void subreport_DoubleClick(object sender, EventArgs e) {
            SaveReport(true);
        }

        /// <summary>
        /// Double-clicking a single SubReport clears the selection, the grid and the explorer's
        /// report, then opens the tab whose file name equals its ReportName. The switch happens
        /// through a 50 ms one-shot timer tied to the form, so it occurs after this handler
        /// returns. If no tab matches, the selection is still cleared and no tab changes.
        /// </summary>
        private void designer_DoubleClick(object sender, EventArgs e) {
            if (arDesigner.Selection.Count == 1 && arDesigner.Selection[0].GetType().Equals(typeof(SubReport))) {
                var selSubreport = (SubReport)arDesigner.Selection[0];
                arDesigner.Selection.Clear();
                arPropertyGrid.SelectedObject = null;
                arReportExplorer.Report = null;
                foreach (TabPage tp in tabControl1.TabPages)
                    if (((CSubReports)tp.Tag).m_fileName == selSubreport.ReportName) {
                        System.Timers.Timer timer = new System.Timers.Timer();
                        timer.AutoReset = false;
                        timer.Interval = 50;
                        timer.SynchronizingObject = this;
                        timer.Elapsed += (s, a) => { tabControl1.SelectedTab = tp; };
                        timer.Start();
                        break;
                    }
            }
        }
    }
}
