namespace PriveZa {
    partial class EndUserDesignerMainForm {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PropertyGrid arPropertyGrid;
        private DataDynamics.ActiveReports.Design.ReportExplorer arReportExplorer;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
        private System.Windows.Forms.SplitContainer splitContainerProperties;
        private System.Windows.Forms.SplitContainer splitContainerToolbox;
        private DataDynamics.ActiveReports.Design.Toolbox.Toolbox arToolbox;
        private System.Windows.Forms.SplitContainer splitContainerDesigner;
        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        internal System.Windows.Forms.TabControl tabControl1;
        internal DataDynamics.ActiveReports.Design.Designer arDesigner;
        internal System.Windows.Forms.TabPage tabPage1;
        internal System.Windows.Forms.ImageList imageList;
        private frmDesigner m_report_runtime;
        internal System.Windows.Forms.TabPage m_selTab;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(EndUserDesignerMainForm));
            arPropertyGrid = new System.Windows.Forms.PropertyGrid();
            arReportExplorer = new DataDynamics.ActiveReports.Design.ReportExplorer();
            statusStrip1 = new System.Windows.Forms.StatusStrip();
            toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            splitContainerProperties = new System.Windows.Forms.SplitContainer();
            splitContainerToolbox = new System.Windows.Forms.SplitContainer();
            arToolbox = new DataDynamics.ActiveReports.Design.Toolbox.Toolbox();
            splitContainerDesigner = new System.Windows.Forms.SplitContainer();
            tabControl1 = new System.Windows.Forms.TabControl();
            tabPage1 = new System.Windows.Forms.TabPage();
            arDesigner = new DataDynamics.ActiveReports.Design.Designer();
            toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            imageList = new System.Windows.Forms.ImageList(components);
            statusStrip1.SuspendLayout();
            splitContainerProperties.Panel1.SuspendLayout();
            splitContainerProperties.Panel2.SuspendLayout();
            splitContainerProperties.SuspendLayout();
            splitContainerToolbox.Panel1.SuspendLayout();
            splitContainerToolbox.Panel2.SuspendLayout();
            splitContainerToolbox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(arToolbox)).BeginInit();
            splitContainerDesigner.Panel1.SuspendLayout();
            splitContainerDesigner.Panel2.SuspendLayout();
            splitContainerDesigner.SuspendLayout();
            tabControl1.SuspendLayout();
            tabPage1.SuspendLayout();
            toolStripContainer1.ContentPanel.SuspendLayout();
            toolStripContainer1.SuspendLayout();
            SuspendLayout();
            // 
            // arPropertyGrid
            // 
            arPropertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            arPropertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
            arPropertyGrid.Location = new System.Drawing.Point(0, 0);
            arPropertyGrid.Margin = new System.Windows.Forms.Padding(4);
            arPropertyGrid.Name = "arPropertyGrid";
            arPropertyGrid.Size = new System.Drawing.Size(205, 448);
            arPropertyGrid.TabIndex = 3;
            // 
            // arReportExplorer
            // 
            arReportExplorer.AutoScroll = true;
            arReportExplorer.Dock = System.Windows.Forms.DockStyle.Fill;
            arReportExplorer.Location = new System.Drawing.Point(0, 0);
            arReportExplorer.Margin = new System.Windows.Forms.Padding(4);
            arReportExplorer.Name = "arReportExplorer";
            arReportExplorer.ReportDesigner = null;
            arReportExplorer.Size = new System.Drawing.Size(205, 183);
            arReportExplorer.TabIndex = 1;
            // 
            // statusStrip1
            // 
            statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { toolStripStatusLabel1, toolStripStatusLabel2 });
            statusStrip1.Location = new System.Drawing.Point(0, 661);
            statusStrip1.Name = "statusStrip1";
            statusStrip1.Padding = new System.Windows.Forms.Padding(1, 0, 19, 0);
            statusStrip1.Size = new System.Drawing.Size(1056, 29);
            statusStrip1.TabIndex = 10;
            statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            toolStripStatusLabel1.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
            toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            toolStripStatusLabel1.Size = new System.Drawing.Size(518, 24);
            toolStripStatusLabel1.Spring = true;
            // 
            // toolStripStatusLabel2
            // 
            toolStripStatusLabel2.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            toolStripStatusLabel2.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
            toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            toolStripStatusLabel2.Size = new System.Drawing.Size(518, 24);
            toolStripStatusLabel2.Spring = true;
            toolStripStatusLabel2.Text = "statusLabel2";
            toolStripStatusLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // splitContainerProperties
            // 
            splitContainerProperties.Dock = System.Windows.Forms.DockStyle.Fill;
            splitContainerProperties.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            splitContainerProperties.Location = new System.Drawing.Point(0, 0);
            splitContainerProperties.Margin = new System.Windows.Forms.Padding(4);
            splitContainerProperties.Name = "splitContainerProperties";
            splitContainerProperties.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainerProperties.Panel1
            // 
            splitContainerProperties.Panel1.Controls.Add(arReportExplorer);
            // 
            // splitContainerProperties.Panel2
            // 
            splitContainerProperties.Panel2.Controls.Add(arPropertyGrid);
            splitContainerProperties.Size = new System.Drawing.Size(205, 636);
            splitContainerProperties.SplitterDistance = 183;
            splitContainerProperties.SplitterWidth = 5;
            splitContainerProperties.TabIndex = 0;
            // 
            // splitContainerToolbox
            // 
            splitContainerToolbox.Dock = System.Windows.Forms.DockStyle.Fill;
            splitContainerToolbox.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            splitContainerToolbox.Location = new System.Drawing.Point(0, 0);
            splitContainerToolbox.Margin = new System.Windows.Forms.Padding(4);
            splitContainerToolbox.Name = "splitContainerToolbox";
            // 
            // splitContainerToolbox.Panel1
            // 
            splitContainerToolbox.Panel1.Controls.Add(arToolbox);
            // 
            // splitContainerToolbox.Panel2
            // 
            splitContainerToolbox.Panel2.Controls.Add(splitContainerDesigner);
            splitContainerToolbox.Size = new System.Drawing.Size(1056, 636);
            splitContainerToolbox.SplitterDistance = 170;
            splitContainerToolbox.SplitterWidth = 5;
            splitContainerToolbox.TabIndex = 0;
            // 
            // arToolbox
            // 
            arToolbox.Dock = System.Windows.Forms.DockStyle.Fill;
            arToolbox.Location = new System.Drawing.Point(0, 0);
            arToolbox.Margin = new System.Windows.Forms.Padding(4);
            arToolbox.Name = "arToolbox";
            arToolbox.Size = new System.Drawing.Size(170, 636);
            arToolbox.TabIndex = 1;
            // 
            // splitContainerDesigner
            // 
            splitContainerDesigner.Dock = System.Windows.Forms.DockStyle.Fill;
            splitContainerDesigner.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            splitContainerDesigner.Location = new System.Drawing.Point(0, 0);
            splitContainerDesigner.Margin = new System.Windows.Forms.Padding(4);
            splitContainerDesigner.Name = "splitContainerDesigner";
            // 
            // splitContainerDesigner.Panel1
            // 
            splitContainerDesigner.Panel1.Controls.Add(tabControl1);
            // 
            // splitContainerDesigner.Panel2
            // 
            splitContainerDesigner.Panel2.Controls.Add(splitContainerProperties);
            splitContainerDesigner.Size = new System.Drawing.Size(881, 636);
            splitContainerDesigner.SplitterDistance = 671;
            splitContainerDesigner.SplitterWidth = 5;
            splitContainerDesigner.TabIndex = 0;
            // 
            // tabControl1
            // 
            tabControl1.Controls.Add(tabPage1);
            tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            tabControl1.Location = new System.Drawing.Point(0, 0);
            tabControl1.Margin = new System.Windows.Forms.Padding(0);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new System.Drawing.Size(671, 636);
            tabControl1.TabIndex = 4;
            // 
            // tabPage1
            // 
            tabPage1.Controls.Add(arDesigner);
            tabPage1.Location = new System.Drawing.Point(4, 25);
            tabPage1.Name = "tabPage1";
            tabPage1.Padding = new System.Windows.Forms.Padding(3);
            tabPage1.Size = new System.Drawing.Size(663, 607);
            tabPage1.TabIndex = 1;
            tabPage1.Text = "Main report";
            tabPage1.UseVisualStyleBackColor = true;
            // 
            // arDesigner
            // 
            arDesigner.Dock = System.Windows.Forms.DockStyle.Fill;
            arDesigner.EnablePreview = false;
            arDesigner.IsDirty = false;
            arDesigner.Location = new System.Drawing.Point(3, 3);
            arDesigner.LockControls = false;
            arDesigner.Margin = new System.Windows.Forms.Padding(0);
            arDesigner.Name = "arDesigner";
            arDesigner.PropertyGrid = arPropertyGrid;
            arDesigner.ReportTabsVisible = true;
            arDesigner.ShowDataSourceIcon = true;
            arDesigner.Size = new System.Drawing.Size(657, 601);
            arDesigner.TabIndex = 3;
            arDesigner.Toolbox = null;
            arDesigner.ToolBoxItem = null;
            arDesigner.SelectionChanged += new DataDynamics.ActiveReports.Design.SelectionChangedEventHandler(arDesigner_SelectionChanged);
            // 
            // toolStripContainer1
            // 
            // 
            // toolStripContainer1.ContentPanel
            // 
            toolStripContainer1.ContentPanel.Controls.Add(splitContainerToolbox);
            toolStripContainer1.ContentPanel.Margin = new System.Windows.Forms.Padding(4);
            toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(1056, 636);
            toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            toolStripContainer1.Margin = new System.Windows.Forms.Padding(4);
            toolStripContainer1.Name = "toolStripContainer1";
            toolStripContainer1.Size = new System.Drawing.Size(1056, 661);
            toolStripContainer1.TabIndex = 9;
            toolStripContainer1.Text = "toolStripContainer1";
            // 
            // imageList
            // 
            imageList.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("imageList.ImageStream");
            imageList.TransparentColor = System.Drawing.Color.Teal;
            imageList.Images.SetKeyName(0, "Preview.ico");
            imageList.Images.SetKeyName(1, "Okno.ico");
            imageList.Images.SetKeyName(2, "Notatka.ico");
            imageList.Images.SetKeyName(3, "Lock.bmp");
            imageList.Images.SetKeyName(4, "Unlock.bmp");
            // 
            // EndUserDesignerMainForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1056, 690);
            Controls.Add(toolStripContainer1);
            Controls.Add(statusStrip1);
            Margin = new System.Windows.Forms.Padding(4);
            Name = "EndUserDesignerMainForm";
            Text = "GrapeCity ActiveReports 6 Report Designer";
            WindowState = System.Windows.Forms.FormWindowState.Maximized;
            statusStrip1.ResumeLayout(false);
            statusStrip1.PerformLayout();
            splitContainerProperties.Panel1.ResumeLayout(false);
            splitContainerProperties.Panel2.ResumeLayout(false);
            splitContainerProperties.ResumeLayout(false);
            splitContainerToolbox.Panel1.ResumeLayout(false);
            splitContainerToolbox.Panel2.ResumeLayout(false);
            splitContainerToolbox.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(arToolbox)).EndInit();
            splitContainerDesigner.Panel1.ResumeLayout(false);
            splitContainerDesigner.Panel2.ResumeLayout(false);
            splitContainerDesigner.ResumeLayout(false);
            tabControl1.ResumeLayout(false);
            tabPage1.ResumeLayout(false);
            toolStripContainer1.ContentPanel.ResumeLayout(false);
            toolStripContainer1.ResumeLayout(false);
            toolStripContainer1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();

        }
    }
}
