/*
 * Holds the parameters for one drawing request in a single object: a WHOkno reference, source
 * document number, identifiers, flags, target rectangle, pen and colour settings. The constructor
 * copies its arguments into public fields that callers can change freely afterwards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DataDynamics.ActiveReports.Interop;
using System.Drawing.Printing;
using DataDynamics.ActiveReports.Document;
using System.Resources;

namespace PriveZa
{
	public class DrawTuple
	{
		public WHOkno m_okno;
		public int m_srcdoc;
		public string m_guid;
		public string m_bizAppUrl;
		public int m_flags;
		public Rectangle m_rect;
		public int m_kolory;
		public int m_penstyle;
		public int m_penwidth;
		public Guid m_posGuid;
		public bool m_alt_wymiarowanie;
		public string m_selectedGuid;

		/// <summary>
		/// The parameter order differs from the field order (altWymiarowanie comes before
		/// bizAppUrl), so positional calls must follow this signature. Each argument is stored as
		/// given, with no checks.
		/// </summary>
		public DrawTuple(WHOkno okno, int srcdoc, string guid, int flags, Rectangle rect, int kolory, int penstyle, int penwidth, bool altWymiarowanie, string bizAppUrl, Guid posGuid, string selectedGuid)
		{
			m_okno = okno;
			m_srcdoc = srcdoc;
			m_guid = guid;
			m_flags = flags;
			m_rect = rect;
			m_kolory = kolory;
			m_penstyle = penstyle;
			m_penwidth = penwidth;
			m_bizAppUrl = bizAppUrl;
			m_posGuid = posGuid;
			m_alt_wymiarowanie = altWymiarowanie;
			m_selectedGuid = selectedGuid;
		}
	}
}
