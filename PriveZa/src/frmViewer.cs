/*
 * A maximized form that hosts one frmViewerCtrl filling its client area. The control is built from
 * the print-support object passed to the constructor, and GetControl gives callers access to it.
 */
using WHOknaAutomation;
using System.ComponentModel;
using System.Windows.Forms;
using DataDynamics.ActiveReports.Interop;
using System.Drawing.Printing;
using DataDynamics.ActiveReports.Document;
using System.Resources;
using System.Runtime.InteropServices;

namespace PriveZa
{
    [ComVisibleAttribute(false)]
    public class frmViewer : System.Windows.Forms.Form
    {
        private frmViewerCtrl viewerCtrl;
        private IWHOknaPrintSupport m_doc;

        /// <summary>
        /// The document has to be stored before InitializeComponent, because the control is built
        /// from it.
        /// </summary>
        public frmViewer(IWHOknaPrintSupport doc)
        {
            m_doc = doc;

            InitializeComponent();
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmViewer));
            viewerCtrl = new frmViewerCtrl(m_doc);
                
            this.SuspendLayout();

            resources.ApplyResources(viewerCtrl, "viewerCtrl");
            viewerCtrl.Name = "viewerCtrl";
            viewerCtrl.Dock = DockStyle.Fill;

            // 
            // frmViewer
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(viewerCtrl);
            this.Name = "frmViewer";
            this.WindowState = FormWindowState.Maximized;
            
            this.ResumeLayout(false);
        }

        #endregion

        public frmViewerCtrl GetControl() 
        {
            return viewerCtrl;
        }
    }
}
