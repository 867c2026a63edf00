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
		internal PrintDocument s_print_doc;
		internal bool s_print_doc_initialized;
		private System.Drawing.Graphics m_dc_graphics;

		public Printer()
		{
			if(s_print_doc == null)
			{
				s_print_doc = new PrintDocument();
				// Margins are in hundredths of an inch, so 20 is 0.2 in.
				s_print_doc.DefaultPageSettings.Margins = new Margins(20, 20, 20, 35);
			}
		}

		public int MarginTop
		{
			get
			{
				// Hundredths of an inch times 2.54 gives tenths of a millimetre, truncated: 20
				// becomes 50 (5.0 mm), 35 becomes 88.
				return (int)(s_print_doc.DefaultPageSettings.Margins.Top*2.54);
			}
		}
		public int MarginBottom
		{
			get
			{
				return (int)(s_print_doc.DefaultPageSettings.Margins.Bottom*2.54);
			}
		}
		public int MarginLeft
		{
			get
			{
				return (int)(s_print_doc.DefaultPageSettings.Margins.Left*2.54);
			}
		}
		public int MarginRight
		{
			get
			{
				return (int)(s_print_doc.DefaultPageSettings.Margins.Right*2.54);
			}
		}
		public int GetDC()
		{
			// The handle is cast to int, so on a 64-bit process a handle above the int range would
			// throw.
			m_dc_graphics = s_print_doc.PrinterSettings.CreateMeasurementGraphics();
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
			PageSetupDialog m_setupDialog = new PageSetupDialog();
			m_setupDialog.Document = s_print_doc;
			m_setupDialog.PrinterSettings = s_print_doc.PrinterSettings;
			m_setupDialog.PageSettings = (PageSettings)s_print_doc.DefaultPageSettings.Clone();

			// The margins are scaled by 2.54 before the dialog opens, on a copy of the page
			// settings, so a cancelled dialog leaves the live margins as they were.
			m_setupDialog.PageSettings.Margins.Left = (int)(m_setupDialog.PageSettings.Margins.Left*2.54);
			m_setupDialog.PageSettings.Margins.Right = (int)(m_setupDialog.PageSettings.Margins.Right*2.54);
			m_setupDialog.PageSettings.Margins.Top = (int)(m_setupDialog.PageSettings.Margins.Top*2.54);
			m_setupDialog.PageSettings.Margins.Bottom = (int)(m_setupDialog.PageSettings.Margins.Bottom*2.54);

			if(m_setupDialog.ShowDialog() == DialogResult.OK)
			{
				s_print_doc_initialized = true;
				s_print_doc.PrinterSettings = m_setupDialog.PrinterSettings ;
				s_print_doc.DefaultPageSettings = m_setupDialog.PageSettings ;
			}
		}
		public int PaperWidth
		{
			get
			{
				return s_print_doc.DefaultPageSettings.PaperSize.Width;
			}
		}
		public int PaperHeight
		{
			get
			{
				return s_print_doc.DefaultPageSettings.PaperSize.Height;
			}
		}
		public int GetDevNames 
		{
			get
			{
				// Returns 0 until a page-setup dialog has been confirmed, so callers can tell
				// default settings from chosen ones.
				if(!s_print_doc_initialized)
					return 0;
				return s_print_doc.PrinterSettings.GetHdevnames().ToInt32();
			}
		}
		public int GetDevMode 
		{
			get
			{
				if(!s_print_doc_initialized)
					return 0;
				return s_print_doc.PrinterSettings.GetHdevmode(s_print_doc.DefaultPageSettings).ToInt32();
			}
		}
	}
}
