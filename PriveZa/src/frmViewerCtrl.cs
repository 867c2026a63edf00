/*
 * Hosts an ActiveReports viewer and reworks its toolbar: the built-in print tool is hidden and a
 * copy with its own id takes its place, and export, mail and page-order buttons are appended.
 * viewer1_ToolClick handles every custom button by its tool id. Pages reach the shown document
 * through AddPageProc, which addPageDelegate wraps. It holds the shared WHOkno.s_lock_helper lock
 * that the click handler also takes, and the handler also does nothing while m_reporting_thread is
 * alive. SetDocName supplies one base name that the save dialogs, the mail attachment, the print
 * job title and the caption built on Load all use.
 */
using WHOknaAutomation;
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using DataDynamics.ActiveReports.Interop;
using System.Drawing.Printing;
using DataDynamics.ActiveReports.Document;
using System.Resources;
using System.Globalization;
using System.Threading;
using System.Configuration;
using System.Runtime.InteropServices;
using System.Text;

namespace PriveZa
{
    [ComVisibleAttribute(false)]
	public class frmViewerCtrl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Tool indexes and ids; the 333 and higher ids are the custom buttons handled in
		/// viewer1_ToolClick.
		/// </summary>
		internal const int btnTOC = 0;
		/// <summary>
		/// An index into viewer1.Toolbar.Tools, not a tool id; Initialize hides the built-in tool
		/// found at this position.
		/// </summary>
		private const int btnPrint = 2;
		/// <summary>
		/// Each id must be distinct from the others, because viewer1_ToolClick chooses its action
		/// with a switch on e.Tool.Id.
		/// </summary>
		private const int btnIdExportHtml = 333;
		private const int btnIdExportPdf = 334;
		private const int btnIdExportXls = 335;
		private const int btnIdExportTxt = 336;
		private const int btnIdExportMail = 337;
		private const int btnIdZmienKolejnosc = 338;
		private const int btnIdExportRtf = 339;
		private const int btnIdPrint = 340;

		/// <summary>
		/// Grows in AddPageProc by the number of pages appended each time, for example 3 and then 2
		/// gives 5; nothing in this class resets it.
		/// </summary>
		internal int pagesCount;
        /// <summary>
        /// Stays null when the parameterless constructor is used; the mail action then fails inside
        /// its try and only deletes the temporary file.
        /// </summary>
        internal IWHOknaPrintSupport m_doc; 
        internal DataDynamics.ActiveReports.Viewer.Viewer viewer1;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Initialize copies images out of this list by position, so the positions must match the
        /// SetKeyName order in InitializeComponent: 0 html, 1 pdf, 2 page order, 3 xls, 4 txt, 5
        /// mail, 6 rtf.
        /// </summary>
        private System.Windows.Forms.ImageList m_toolbar_images;
        /// <summary>
        /// Not assigned in this class; while it refers to a live thread, every toolbar action
        /// returns at once.
        /// </summary>
        internal System.Threading.Thread m_reporting_thread;
        /// <summary>
        /// Each dialog keeps the FileName chosen last, so a later export of the same kind starts
        /// from that path.
        /// </summary>
        private System.Windows.Forms.SaveFileDialog m_saveFileDialogHtml;
        private System.Windows.Forms.SaveFileDialog m_saveFileDialogXls;
        private System.Windows.Forms.SaveFileDialog m_saveFileDialogTXT;
        private System.Windows.Forms.SaveFileDialog m_saveFileDialogPdf;
        private System.Windows.Forms.SaveFileDialog m_saveFileDialogRtf;

		public bool m_modal;
        /// <summary>
        /// Null until SetDocName is called; while null, the print job title and the caption get no
        /// name suffix in angle brackets.
        /// </summary>
        private string m_doc_name;


		public frmViewerCtrl()
		{
            Initialize(null);
		}
        /// <summary>
        /// Both constructors go through Initialize, which must build the designer components before
        /// it touches viewer1.Toolbar.
        /// </summary>
        public frmViewerCtrl(IWHOknaPrintSupport doc)
        {
            Initialize(doc);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (null != m_doc)
                {
                    // Only the reference is dropped here; the object behind it is not disposed by
                    // this control.
                    m_doc = null;
                }

                if (null != viewer1)
                {
//FIXING PROBLEM IN ACTIVE REPORTS

					DataDynamics.ActiveReports.Document.Document doc = viewer1.Document;

					// The document is detached first, so it is disposed while the viewer no longer
					// refers to it, and the viewer is disposed only after that.
					viewer1.Document = null;

					if(null != doc)
						doc.Dispose();

					viewer1.Dispose();
					viewer1 = null;
				}
                if (components != null) 
                {
                    // The container owns m_toolbar_images, so the image list is released here as
                    // well.
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        internal void Initialize(IWHOknaPrintSupport doc)
        {
            m_modal = true;
            m_doc = doc;
            // AddPageProc is static, so the delegate carries no reference to this control.
            addPageDelegate = new AddPageDelegate(AddPageProc);

            InitializeComponent();

            DataDynamics.ActiveReports.Toolbar.Button btn;

            //remove "print" button
            btn = (DataDynamics.ActiveReports.Toolbar.Button)viewer1.Toolbar.Tools[btnPrint];
            // The tool is hidden rather than removed, so the positions of the other tools stay
            // unchanged and its tooltip, image and caption can still be copied.
            btn.Visible = false;

            //add our own "print" button
            DataDynamics.ActiveReports.Toolbar.Button btnOwnPrint = new DataDynamics.ActiveReports.Toolbar.Button();
            btnOwnPrint.ToolTip = btn.ToolTip;
            btnOwnPrint.ImageIndex = btn.ImageIndex;
            btnOwnPrint.ButtonStyle =  btn.ButtonStyle;
            btnOwnPrint.Caption = btn.Caption;
            btnOwnPrint.Id = btnIdPrint;
            // Inserting at the hidden tool's position moves that tool one place to the right, so
            // the new button appears where the original print button was.
            viewer1.Toolbar.Tools.Insert(viewer1.Toolbar.Tools.IndexOf(btn),  btnOwnPrint);

            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmViewerCtrl));
            DataDynamics.ActiveReports.Toolbar.Button btnOwn;
            //add "save as html" button
            btnOwn = new DataDynamics.ActiveReports.Toolbar.Button();
            // ResourceManager.GetString returns null for a missing key, which leaves the button
            // without a tooltip.
            btnOwn.ToolTip = resources.GetString("EksportujHTML");
            // The new image's index is the list count taken before Add, so it points at the image
            // appended on the next line.
            btnOwn.ImageIndex = viewer1.Toolbar.Images.Images.Count;
            viewer1.Toolbar.Images.Images.Add(m_toolbar_images.Images[0]);
            btnOwn.ButtonStyle = default(DataDynamics.ActiveReports.Toolbar.ButtonStyle);
            btnOwn.Id = btnIdExportHtml;
            viewer1.Toolbar.Tools.Add(btnOwn);
            
            //add "save as pdf" button
            btnOwn = new DataDynamics.ActiveReports.Toolbar.Button();
            btnOwn.ToolTip = resources.GetString("EksportujPDF");
            btnOwn.ImageIndex = viewer1.Toolbar.Images.Images.Count;
            viewer1.Toolbar.Images.Images.Add(m_toolbar_images.Images[1]);
            btnOwn.ButtonStyle = default(DataDynamics.ActiveReports.Toolbar.ButtonStyle);
            btnOwn.Id = btnIdExportPdf;
            viewer1.Toolbar.Tools.Add(btnOwn);
            
            //add "save as xls" button
            btnOwn = new DataDynamics.ActiveReports.Toolbar.Button();
            btnOwn.ToolTip = resources.GetString("EksportujXLS");
            btnOwn.ImageIndex = viewer1.Toolbar.Images.Images.Count;
            // The button order (html, pdf, xls, txt, rtf, mail, page order) differs from the order
            // of the image list, which is why each button picks its image by an explicit position.
            viewer1.Toolbar.Images.Images.Add(m_toolbar_images.Images[3]);
            btnOwn.ButtonStyle = default(DataDynamics.ActiveReports.Toolbar.ButtonStyle);
            btnOwn.Id = btnIdExportXls;
            viewer1.Toolbar.Tools.Add(btnOwn);
            
            //add "save as txt" button
            btnOwn = new DataDynamics.ActiveReports.Toolbar.Button();
            btnOwn.ToolTip = resources.GetString("EksportujTXT");
            btnOwn.ImageIndex = viewer1.Toolbar.Images.Images.Count;
            viewer1.Toolbar.Images.Images.Add(m_toolbar_images.Images[4]);
            btnOwn.ButtonStyle = default(DataDynamics.ActiveReports.Toolbar.ButtonStyle);
            btnOwn.Id = btnIdExportTxt;
            viewer1.Toolbar.Tools.Add(btnOwn);
            
            //add "save as rtf" button
            btnOwn = new DataDynamics.ActiveReports.Toolbar.Button();
            btnOwn.ToolTip = resources.GetString("EksportujRTF");
            btnOwn.ImageIndex = viewer1.Toolbar.Images.Images.Count;
            viewer1.Toolbar.Images.Images.Add(m_toolbar_images.Images[6]);
            btnOwn.ButtonStyle = default(DataDynamics.ActiveReports.Toolbar.ButtonStyle);
            btnOwn.Id = btnIdExportRtf;
            viewer1.Toolbar.Tools.Add(btnOwn);
            
            //add "send by mail" button
            btnOwn = new DataDynamics.ActiveReports.Toolbar.Button();
            btnOwn.ToolTip = resources.GetString("Wyslijpoczta");
            btnOwn.ImageIndex = viewer1.Toolbar.Images.Images.Count;
            viewer1.Toolbar.Images.Images.Add(m_toolbar_images.Images[5]);
            btnOwn.ButtonStyle = default(DataDynamics.ActiveReports.Toolbar.ButtonStyle);
            btnOwn.Id = btnIdExportMail;
            viewer1.Toolbar.Tools.Add(btnOwn);
            
            //add "change page order" button
            btnOwn = new DataDynamics.ActiveReports.Toolbar.Button();
            btnOwn.ToolTip = resources.GetString("Zmienkolejnosc");
            btnOwn.ImageIndex = viewer1.Toolbar.Images.Images.Count;
            viewer1.Toolbar.Images.Images.Add(m_toolbar_images.Images[2]);
            btnOwn.ButtonStyle = default(DataDynamics.ActiveReports.Toolbar.ButtonStyle);
            btnOwn.Id = btnIdZmienKolejnosc;
            viewer1.Toolbar.Tools.Add(btnOwn);
        }

        /// <summary>
        /// Call this before the control loads if the caption should include the name, because
        /// frmViewerCtrl_Load reads m_doc_name only once.
        /// </summary>
        public void SetDocName(string doc_name)
        {
            // Chained assignment gives every save dialog and the mailed PDF the same base name.
            m_saveFileDialogHtml.FileName = m_saveFileDialogXls.FileName =
            m_saveFileDialogTXT.FileName = 
            m_saveFileDialogPdf.FileName = m_saveFileDialogRtf.FileName = 
            m_doc_name = doc_name;
        }

        internal delegate void AddPageDelegate(frmViewer v, PagesCollection Pages, DataDynamics.ActiveReports.Document.Document print_doc);

        internal AddPageDelegate addPageDelegate;

        /// <summary>
        /// Appends pages to the shown document under the shared lock and adds their number to the
        /// viewer's page count.
        /// </summary>
        internal static void AddPageProc(frmViewer v, PagesCollection Pages, DataDynamics.ActiveReports.Document.Document print_doc)
        {
            // The two locks are taken in this order, shared lock first and then print_doc.Pages;
            // any other code that takes both must use the same order, or the two could block each
            // other.
            lock (WHOkno.s_lock_helper)
            {
                lock (print_doc.Pages)
                {
                    // Example: with 3 pages in the document and the document's last page at
                    // position 4 in Pages, first_index becomes 5.
                    int first_index = 0;
                    // If the document's last page is already in Pages, the position after it is
                    // computed as the first new page.
                    if (print_doc.Pages.Count > 0 &&
                                Pages.Contains(print_doc.Pages[print_doc.Pages.Count - 1]))
                    {
                        first_index = Pages.IndexOf(print_doc.Pages[print_doc.Pages.Count - 1]) + 1;
                    }

                    // This list starts empty and nothing adds to it, so the bookmark loop below
                    // never runs.
                    ArrayList arrSavedBookmarks = new ArrayList();
                    print_doc.Pages.AddRange(Pages);

                    // With v null, the pages are still appended but no page count is updated.
                    if (v != null)
                    {
                        for (int ibk = 0; ibk < arrSavedBookmarks.Count; ibk++)
                        {
                            ArrayList pagebm = (ArrayList)arrSavedBookmarks[ibk];
                            if (pagebm.Count > 0)
                            {
                                for (int z = 0; z < pagebm.Count; z++)
                                {
                                    print_doc.Bookmarks.Add((Bookmark)pagebm[z]);

                                    print_doc.Pages[((Bookmark)pagebm[z]).PageNumber - 1].Bookmarks.Add((Bookmark)pagebm[z]);
                                }
                            }
                        }
                        arrSavedBookmarks.Clear();

                        v.GetControl().pagesCount += Pages.Count;
                    }
                }
            }
        }

		/// <summary>
		/// If the InitialFileDialogDir app setting is present, it becomes the starting folder of
		/// all five save dialogs; a missing or unreadable setting throws and is swallowed. The HTML
		/// dialog, unlike the others, gets no default file name.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmViewerCtrl));
            viewer1 = new DataDynamics.ActiveReports.Viewer.Viewer();
            this.m_toolbar_images = new System.Windows.Forms.ImageList(this.components);
            this.m_saveFileDialogHtml = new System.Windows.Forms.SaveFileDialog();
            this.m_saveFileDialogPdf = new System.Windows.Forms.SaveFileDialog();
            this.m_saveFileDialogRtf = new System.Windows.Forms.SaveFileDialog();
            this.m_saveFileDialogXls = new System.Windows.Forms.SaveFileDialog();
            this.m_saveFileDialogTXT = new System.Windows.Forms.SaveFileDialog();
			AppSettingsReader appsettings = new AppSettingsReader();
			try 
			{
				string initial_dir = (string)appsettings.GetValue("InitialFileDialogDir", typeof(string));
				m_saveFileDialogHtml.InitialDirectory = initial_dir;
				m_saveFileDialogPdf.InitialDirectory = initial_dir;
				m_saveFileDialogRtf.InitialDirectory = initial_dir;
				m_saveFileDialogXls.InitialDirectory = initial_dir;
				m_saveFileDialogTXT.InitialDirectory = initial_dir;
			}
			catch(Exception)
			{
			}


			this.SuspendLayout();
            // 
            // viewer1
            // 
            this.viewer1.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.viewer1, "viewer1");

			this.viewer1.Document = new DataDynamics.ActiveReports.Document.Document("ARNet Document");
            this.viewer1.Name = "viewer1";
			this.viewer1.ReportViewer.AllowSplitter = false;
            this.viewer1.ReportViewer.BackColor = System.Drawing.SystemColors.Control;
			this.viewer1.ReportViewer.CurrentPage = 0;
			this.viewer1.ReportViewer.DisplayUnits = DataDynamics.ActiveReports.Viewer.DisplayUnits.Centimeter;
			this.viewer1.ReportViewer.MultiplePageCols = 2;
			this.viewer1.ReportViewer.MultiplePageRows = 1;
			this.viewer1.ReportViewer.RepositionPage = true;
			this.viewer1.ReportViewer.ViewType = DataDynamics.ActiveReports.Viewer.ViewType.Normal;
			this.viewer1.TableOfContents.SelectedIndex = 1;
			this.viewer1.TableOfContents.Text = "Lista raportów";
			this.viewer1.TableOfContents.Visible = true;
			this.viewer1.TableOfContents.Width = 180;
			this.viewer1.TabTitleLength = 35;
			this.viewer1.Toolbar.Font = new System.Drawing.Font("Arial", 7.2F);
			this.viewer1.ToolClick += new DataDynamics.ActiveReports.Toolbar.ToolClickEventHandler(this.viewer1_ToolClick);
            // 
            // m_toolbar_images
            // 
            this.m_toolbar_images.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_toolbar_images.ImageStream")));
            this.m_toolbar_images.TransparentColor = System.Drawing.Color.Aqua;
            this.m_toolbar_images.Images.SetKeyName(0, "Html.bmp");
            this.m_toolbar_images.Images.SetKeyName(1, "Pdf.bmp");
            this.m_toolbar_images.Images.SetKeyName(2, "Kolejnos.bmp");
            this.m_toolbar_images.Images.SetKeyName(3, "xls.bmp");
            this.m_toolbar_images.Images.SetKeyName(4, "txt.bmp");
            this.m_toolbar_images.Images.SetKeyName(5, "mail.bmp");
            this.m_toolbar_images.Images.SetKeyName(6, "Rtf.bmp");
            // 
            // m_saveFileDialogHtml
            // 
            this.m_saveFileDialogHtml.DefaultExt = "htm";
            // 
            // m_saveFileDialogPdf
            // 
            this.m_saveFileDialogPdf.DefaultExt = "pdf";
            this.m_saveFileDialogPdf.FileName = "raport";
            // 
            // m_saveFileDialogRtf
            // 
            this.m_saveFileDialogRtf.DefaultExt = "rtf";
            this.m_saveFileDialogRtf.FileName = "raport";
            // 
            // m_saveFileDialogXls
            // 
            this.m_saveFileDialogXls.DefaultExt = "xls";
            this.m_saveFileDialogXls.FileName = "raport";
            // 
            // m_saveFileDialogTXT
            // 
            this.m_saveFileDialogTXT.DefaultExt = "txt";
            this.m_saveFileDialogTXT.FileName = "raport";
            // 
            // frmViewerCtrl
            // 
            this.Controls.Add(this.viewer1);
            this.Name = "frmViewerCtrl";
            resources.ApplyResources(this, "$this");
            this.Load += new System.EventHandler(this.frmViewerCtrl_Load);
            
            this.ResumeLayout(false);
		}
		
        /// <summary>
        /// A null argument clears the viewer's document, while an object that is not a Document
        /// raises InvalidCastException for the caller.
        /// </summary>
        public void showDocument(Object doc)
        {
            try
            {
                viewer1.Document = (DataDynamics.ActiveReports.Document.Document)doc;
            }
            catch (Exception)
            {
                // A bare throw rethrows the exception with its original stack trace.
                throw;
            }

        }

        /// <summary>
        /// Printing through the interop printer, used when AR.UseInteropPrint is true; pages are
        /// drawn one by one in pixel units.
        /// </summary>
        private void Print2()
        {
            Page page;
            SystemPrinter printer = new DataDynamics.ActiveReports.Interop.SystemPrinter();
            printer.PrinterSettings.MinimumPage = 1;
            // The page count bounds the page range the print dialog offers.
            printer.PrinterSettings.MaximumPage = viewer1.Document.Pages.Count;

            if( printer.PrintDialog() == DialogResult.OK ) 
            {
                // AllPages keeps these defaults. For SomePages from 2 to 4, the loop runs ipage
                // from 1 to 3, which prints the second to fourth pages.
                int start_page = 1, end_page = viewer1.Document.Pages.Count;
                switch (printer.PrinterSettings.PrintRange)
                {
                    case PrintRange.SomePages:
                        start_page = printer.PrinterSettings.FromPage;
                        end_page = printer.PrinterSettings.ToPage;
                        break;
                    case PrintRange.CurrentPage:
                        // CurrentPage counts from 0; the page numbers here count from 1, and the
                        // loop subtracts one from start_page.
                        start_page = end_page = viewer1.ReportViewer.CurrentPage + 1;
                        break;
                }
                // The job title gets the document name in angle brackets only after SetDocName has
                // set one.
                printer.StartJob("GALMETRA Okna" + (m_doc_name != null ? " <" + m_doc_name + ">" : ""));

                for (int ipage = start_page - 1; ipage < end_page; ipage++)
                {
                    printer.StartPage();
                    page = viewer1.Document.Pages[ipage];
                    // The clip rectangle uses the page's Width and Height values as given, with
                    // the printer graphics set to pixel units.
                    printer.Graphics.PageUnit = GraphicsUnit.Pixel;
                    RectangleF clip = RectangleF.FromLTRB(0, 0, page.Width, page.Height);
                    page.Draw(printer.Graphics, clip);

                    printer.EndPage();
                }
                // The job is started and ended only when the print dialog returns OK; a cancelled
                // dialog prints nothing.
                printer.EndJob();
            }
        }

		/// <summary>
		/// Tool ids not listed here, such as those of the viewer's built-in tools, fall through the
		/// switch and nothing is done in this handler.
		/// </summary>
		private void viewer1_ToolClick(object sender, DataDynamics.ActiveReports.Toolbar.ToolClickEventArgs e)
		{
			// All toolbar actions run under the same lock as AddPageProc, so pages are not
			// appended while they run.
			lock (WHOkno.s_lock_helper)
			{
				switch (e.Tool.Id)
				{
					case btnIdPrint :
						// Every action returns early while the reporting thread is alive, so
						// output never comes from a half-built document.
						if (null != m_reporting_thread && m_reporting_thread.IsAlive)
						{
							return; //printing in progress
						}
						try
						{
							// This handler is attached only to viewer1 in InitializeComponent, so
							// sender is that viewer.
							DataDynamics.ActiveReports.Viewer.Viewer v = (DataDynamics.ActiveReports.Viewer.Viewer)sender;
							bool use_interop = false;
							try
							{
								AppSettingsReader appsettings = new AppSettingsReader();
								// A missing or unreadable setting leaves use_interop false, which
								// selects the viewer's own print path.
								use_interop = (bool) appsettings.GetValue("AR.UseInteropPrint", typeof(bool));
							}
							catch (Exception)
							{
							}

							if(use_interop)
							{
								Print2();
							}
							else
							{
								// Printer.Reinitialize runs before each print on this path.
								v.Document.Printer.Reinitialize();
								v.Document.Print(true, false, false);
							}
						}
						catch (Exception ex)
						{
							// A failure on either print path is shown in a message box, and the
							// shared lock stays held until the box is closed.
							MessageBox.Show(ex.Message);
						}
						break;
					case btnIdExportHtml:
						if (null != m_reporting_thread && m_reporting_thread.IsAlive)
						{
							return; //printing in progress
						}
						// A cancelled dialog returns without exporting; the export itself runs on
						// the UI thread, still under the lock.
						if (m_saveFileDialogHtml.ShowDialog(this) != DialogResult.OK)
						{
							return;
						}
						DataDynamics.ActiveReports.Export.Html.HtmlExport exporthtml = new DataDynamics.ActiveReports.Export.Html.HtmlExport();
						exporthtml.Export(viewer1.Document, m_saveFileDialogHtml.FileName);
						break;
					case btnIdExportPdf:
						if (null != m_reporting_thread && m_reporting_thread.IsAlive)
						{
							return; //printing in progress
						}
						if (m_saveFileDialogPdf.ShowDialog(this) != DialogResult.OK)
						{
							return;
						}
						DataDynamics.ActiveReports.Export.Pdf.PdfExport exportpdf = new DataDynamics.ActiveReports.Export.Pdf.PdfExport();
						// A saved PDF uses 300 dpi images at the highest quality; the mailed PDF
						// below uses the same resolution at medium quality.
						exportpdf.ImageResolution = 300;
						exportpdf.Options.Application = "GALMETRA Okna";
						exportpdf.ConvertMetaToPng = true;
						exportpdf.ImageQuality = DataDynamics.ActiveReports.Export.Pdf.ImageQuality.Highest;
						exportpdf.Version = DataDynamics.ActiveReports.Export.Pdf.PdfVersion.Version4;
						exportpdf.Export(viewer1.Document, m_saveFileDialogPdf.FileName);
						break;
					case btnIdExportRtf:
						if (null != m_reporting_thread && m_reporting_thread.IsAlive)
						{
							return; //printing in progress
						}
						if (m_saveFileDialogRtf.ShowDialog(this) != DialogResult.OK)
						{
							return;
						}
						DataDynamics.ActiveReports.Export.Rtf.RtfExport exportrtf = new DataDynamics.ActiveReports.Export.Rtf.RtfExport();
						exportrtf.EnableShapes = true;
						exportrtf.Export(viewer1.Document, m_saveFileDialogRtf.FileName);
						break;
					case btnIdExportMail:
						if (null != m_reporting_thread && m_reporting_thread.IsAlive)
						{
							return; //printing in progress
						}
						String temp_mail_path;
						// The temporary PDF is named after the document; with no name set, it
						// becomes a bare ".pdf" in the temp folder.
						temp_mail_path = System.IO.Path.GetTempPath()+ m_doc_name;
						temp_mail_path = System.IO.Path.ChangeExtension(temp_mail_path, "pdf");
                    
						DataDynamics.ActiveReports.Export.Pdf.PdfExport exportpdfmail = new DataDynamics.ActiveReports.Export.Pdf.PdfExport();
						exportpdfmail.ImageResolution = 300;
						exportpdfmail.Options.Application = "GALMETRA Okna";
						exportpdfmail.ConvertMetaToPng = true;
						exportpdfmail.ImageQuality = DataDynamics.ActiveReports.Export.Pdf.ImageQuality.Medium;
						exportpdfmail.Version = DataDynamics.ActiveReports.Export.Pdf.PdfVersion.Version4;
						exportpdfmail.Export(viewer1.Document, temp_mail_path);

						// Send failures are ignored so the temporary file is still deleted.
						try
						{
							// SendFile gets the full path of the temporary PDF.
							m_doc.SendFile(temp_mail_path);
						}
						catch (Exception)
						{
						}

						// The file is deleted as soon as SendFile returns, so whatever SendFile
						// does with it must be finished by then.
						System.IO.File.Delete(temp_mail_path);

						break;
					case btnIdExportXls:
						if (null != m_reporting_thread && m_reporting_thread.IsAlive)
						{
							return; //printing in progress
						}
						if (m_saveFileDialogXls.ShowDialog(this) != DialogResult.OK)
						{
							return;
						}
						DataDynamics.ActiveReports.Export.Xls.XlsExport exportxls = new DataDynamics.ActiveReports.Export.Xls.XlsExport();
						// The spreadsheet is written in Excel8 format, and cells are merged where
						// the export supports it.
						exportxls.FileFormat = DataDynamics.ActiveReports.Export.Xls.FileFormat.Excel8;
						exportxls.UseCellMerging = true;
						exportxls.Export(viewer1.Document, m_saveFileDialogXls.FileName);
						break;
					case btnIdExportTxt:
						if (null != m_reporting_thread && m_reporting_thread.IsAlive)
						{
							return; //printing in progress
						}
						if (m_saveFileDialogTXT.ShowDialog(this) != DialogResult.OK)
						{
							return;
						}
						DataDynamics.ActiveReports.Export.Text.TextExport exporttext = new DataDynamics.ActiveReports.Export.Text.TextExport();
						// Where the decimal separator is a comma, fields are split with a
						// semicolon so numbers stay in one field.
						exporttext.TextDelimiter = (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",") ? ";" : ",";
						// The output is always written as UTF-8, whatever the delimiter is.
						exporttext.Encoding = Encoding.UTF8;
						exporttext.Export (viewer1.Document, m_saveFileDialogTXT.FileName);
						break;
					case btnIdZmienKolejnosc:
						if (null != m_reporting_thread && m_reporting_thread.IsAlive)
						{
							return; //printing in progress
						}

						// The table of contents is cleared before the pages are swapped; nothing
						// in this case rebuilds it.
						viewer1.TableOfContents.Clear();

						// The same position is shown again after the reversal, so it now holds a
						// different page: with 5 pages, position 1 shows what was at position 3.
						int selected_page = viewer1.ReportViewer.CurrentPage;
						DataDynamics.ActiveReports.Document.Document doc = viewer1.Document;
						DataDynamics.ActiveReports.Document.Document new_doc = new DataDynamics.ActiveReports.Document.Document();
						// An empty document is shown while the pages are copied, so the old one is
						// no longer displayed when it is disposed.
						viewer1.Document = new DataDynamics.ActiveReports.Document.Document();
						// Pages are cloned last to first; a page whose clone fails is dropped
						// without notice.
						for (int i = (doc.Pages.Count>0) ? doc.Pages.Count-1 : -1 ; i >= 0 ; i--)
						{
							DataDynamics.ActiveReports.Document.Page page = doc.Pages[i];
							try
							{
								// Clone returns an object, which is cast back to Page before it is
								// added.
								new_doc.Pages.Add((Page)page.Clone());
							}
							catch (Exception)
							{
							}
						}
						viewer1.Document = new_doc;
						// The old document is disposed only after the new one is in the viewer.
						doc.Dispose();

						// The page is first moved to the other end of the document, likely so the
						// next assignment counts as a change and the view redraws.
						viewer1.ReportViewer.CurrentPage = (selected_page > 0) ? 0 : viewer1.Document.Pages.Count-1;
						viewer1.ReportViewer.CurrentPage = selected_page;
						break;
				}
			}
		}

		private void frmViewerCtrl_Load(object sender, System.EventArgs e)
		{
			// The resource name depends on the region code; if no such resources exist, the
			// caption and localization stay at their defaults.
			string locale = System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName;
			try
			{
				ResourceManager res = new ResourceManager("PriveZa.localization-"+locale, this.GetType().Assembly);
				// ResourceManager.GetString returns null for a missing key, so the caption may
				// then consist of the name suffix alone.
				this.Text = res.GetString("ViewerCaption")+((m_doc_name != null) ? " <"+m_doc_name+">" : "");
				viewer1.Localize= res;
			}
			catch(Exception)
			{
			}

		}
	}
}
