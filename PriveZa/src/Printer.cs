/*
 * Exposes one PrintDocument to COM for page setup, paper and margin queries and printer handles.
 * The margin properties turn the document's hundredths of an inch into tenths of a millimetre.
 * GetDC and ReleaseDC must be called as a pair because they share one Graphics field. GetDevNames
 * and GetDevMode return 0 until PrintSetup has been confirmed with OK.
 */
using System;
using DataDynamics.ActiveReports.Document;
using DataDynamics.ActiveReports.Toolbar;
using DataDynamics.ActiveReports.Interop;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
namespace PriveZa
{
    [ComVisibleAttribute(true)]
	[GuidAttribute("1017923B-F59E-3251-AC61-9049D124ABCD")]
    public class Printer : IPrinterInterface
	{
		internal PrintDocument m_print_document;
		internal bool m_print_document_initialized;
		private System.Drawing.Graphics m_dc_graphics;

		/// <summary>
		/// On a new instance the field is always null here, so every Printer gets its own
		/// PrintDocument. The default margins are in hundredths of an inch.
		/// </summary>
		public Printer()
		{
			if(m_print_document == null)
			{
				m_print_document = new PrintDocument();
				m_print_document.DefaultPageSettings.Margins = new Margins(20, 20, 20, 35);
			}
		}

		public int MarginTop
		{
			get
			{
				// Hundredths of an inch times 2.54 give tenths of a millimetre, truncated: the
				// default top of 20 gives (int)50.8 = 50, and the bottom of 35 gives 88.
				return (int)(m_print_document.DefaultPageSettings.Margins.Top*2.54);
			}
		}
		public int MarginBottom
		{
			get
			{
				return (int)(m_print_document.DefaultPageSettings.Margins.Bottom*2.54);
			}
		}
		public int MarginLeft
		{
			get
			{
				return (int)(m_print_document.DefaultPageSettings.Margins.Left*2.54);
			}
		}
		public int MarginRight
		{
			get
			{
				return (int)(m_print_document.DefaultPageSettings.Margins.Right*2.54);
			}
		}
		/// <summary>
		/// The Graphics is kept in a field so that ReleaseDC can release the handle and dispose it.
		/// A second GetDC before ReleaseDC replaces the stored Graphics.
		/// </summary>
		public int GetDC()
		{
			m_dc_graphics = m_print_document.PrinterSettings.CreateMeasurementGraphics();
			return m_dc_graphics.GetHdc().ToInt32();
		}
		public void ReleaseDC(int dc)
		{
			// The handle goes back to the Graphics that GetDC took it from.
			m_dc_graphics.ReleaseHdc(new IntPtr(dc));
			m_dc_graphics.Dispose();
		}
		public void PrintSetup()
		{
			PageSetupDialog setupDialog = new PageSetupDialog();
			setupDialog.Document = m_print_document;
			setupDialog.PrinterSettings = m_print_document.PrinterSettings;
			setupDialog.PageSettings = (PageSettings)m_print_document.DefaultPageSettings.Clone();

			// The margins are scaled by 2.54 before the dialog opens, on a copy of the page
			// settings, so a cancelled dialog leaves the live margins as they were.
			setupDialog.PageSettings.Margins.Left = (int)(setupDialog.PageSettings.Margins.Left*2.54);
			setupDialog.PageSettings.Margins.Right = (int)(setupDialog.PageSettings.Margins.Right*2.54);
			setupDialog.PageSettings.Margins.Top = (int)(setupDialog.PageSettings.Margins.Top*2.54);
			setupDialog.PageSettings.Margins.Bottom = (int)(setupDialog.PageSettings.Margins.Bottom*2.54);

			// Only OK marks the document initialized and adopts the dialog's printer and page
			// settings, which enables the handle getters below.
			if(setupDialog.ShowDialog() == DialogResult.OK)
			{
				m_print_document_initialized = true;
				m_print_document.PrinterSettings = setupDialog.PrinterSettings ;
				m_print_document.DefaultPageSettings = setupDialog.PageSettings ;
			}
		}
		public int PaperWidth
		{
			get
			{
				return m_print_document.DefaultPageSettings.PaperSize.Width;
			}
		}
		public int PaperHeight
		{
			get
			{
				return m_print_document.DefaultPageSettings.PaperSize.Height;
			}
		}
		public int GetDevNames 
		{
			get
			{
				// Returns 0 instead of a handle while no setup dialog has been confirmed.
				if(!m_print_document_initialized)
					return 0;
				return m_print_document.PrinterSettings.GetHdevnames().ToInt32();
			}
		}
		public int GetDevMode 
		{
			get
			{
				if(!m_print_document_initialized)
					return 0;
				return m_print_document.PrinterSettings.GetHdevmode(m_print_document.DefaultPageSettings).ToInt32();
			}
		}
	}
}
