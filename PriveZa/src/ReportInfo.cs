/*
 * A serializable, COM-hidden holder that pairs a Hashtable with a free-form tag object, both
 * exposed as read-write properties marked NagrywajAttr.
 */
using System;
using DataDynamics.ActiveReports;
using DataDynamics.ActiveReports.Design;
using System.Runtime.InteropServices;

namespace PriveZa
{
	// trzyma wszystkie zmiany w raporcie
	[Serializable(),
	ComVisible(false)
	]
	public class ReportInfo
	{
		System.Collections.Hashtable m_locked_controls = new System.Collections.Hashtable();

		private object m_tag = null;

		public ReportInfo()
		{ }

		[NagrywajAttr]
		public System.Collections.Hashtable Map
		{
			get { return m_locked_controls; }
			// The setter swaps the whole table reference; entries of the previous table are not
			// merged in.
			set { m_locked_controls = value; }
		}

		[NagrywajAttr]
		public Object Tag
		{
			get { return m_tag; }
			set { m_tag = value; }
		}
	}
}
