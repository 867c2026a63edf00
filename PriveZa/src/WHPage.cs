/*
 * Builds one report page in millimetres from static page size, margins and orientation, then draws
 * up to two metafiles onto it. Each image may come as EMF bytes or as a non-zero integer handle;
 * any other value draws nothing. Drawing happens under the shared ODTransExt mutex, and any
 * exception is written to the console, which can leave the page blank.
 */
using System;
using DataDynamics.ActiveReports.Document;
using DataDynamics.ActiveReports.Toolbar;
using DataDynamics.ActiveReports.Interop;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace PriveZa
{
    [ComVisibleAttribute(false)]
	public class WHPage : Page
	{
		protected Metafile m_meta;

		/// <summary>
		/// Shared by every page; they must be set before pages are built.
		/// </summary>
		internal static float s_width;
		internal static float s_height;

		internal static float s_margTop;
		internal static float s_margLeft;
		internal static float s_margBottom;
		internal static float s_margRight;
		internal static bool s_landscape;

		public WHPage(object emf, Object emf2) : base ()
		{
			try
			{
				base.Units = Units.Mm;
				base.Height = s_height;
				base.Width = s_width;
				base.Margins.Top = s_margTop;
				base.Margins.Left = s_margLeft;
				base.Margins.Right = s_margRight;
				base.Margins.Bottom = s_margBottom;
				base.Orientation = s_landscape ? PageOrientation.Landscape : PageOrientation.Portrait;
				if(emf != null)
				{
					// Printable width, e.g. a 210 mm page with 10 mm side margins gives px = 190.
					float px = base.Width - Margins.Left - Margins.Right;
						ODTransExt.s_mutex.WaitOne();
						try
						{
					    Metafile meta = null;

						if(emf.GetType().Equals(typeof(byte[])))
						{
							meta = new Metafile(new MemoryStream((byte[])emf));

						}else if (emf.GetType().Equals(typeof(int)) && ((int)emf) != 0)
						{
							// Passing false leaves the handle undeleted when the Metafile is
							// disposed, so the caller keeps it.
							meta = new Metafile(new IntPtr((int)emf), false);
						}

					if(meta != null)
					{
						// The first image spans the whole printable area; a second image is drawn
						// over its right half, e.g. starting at 10 + 95 = 105 mm and 95 mm wide.
						base.DrawImage(meta, Margins.Left, Margins.Top, px, base.Height - Margins.Top - Margins.Bottom);

						if(emf2 != null)
						{
							meta = null;
							if(emf2.GetType().Equals(typeof(byte[])))
							{
								meta = new Metafile(new MemoryStream((byte[])emf2));
							}else if(emf2.GetType().Equals(typeof(int)) && ((int)emf2) != 0)
							{
								meta = new Metafile(new IntPtr((int)emf2), false);
							}
							if(meta != null)
							{
								// The second image fills the right half of the printable width.
								base.DrawImage(meta, Margins.Left + px/2, Margins.Top, px/2, base.Height - Margins.Top - Margins.Bottom);
							}
						}
					}
						}
						finally
						{
							// Released also when a metafile can't be made from the data.
							ODTransExt.s_mutex.ReleaseMutex();
						}
				}

			}
			catch(System.Exception e)
			{
				Console.WriteLine(e.Message);

			}

		}

	}
}
