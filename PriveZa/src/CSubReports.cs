/*
 * Holds a file name string, a boolean flag set false on construction, and an ActiveReports report
 * object reached through an internal property.
 */
using System;
using DataDynamics.ActiveReports;
namespace PriveZa
{
    [System.Runtime.InteropServices.ComVisible(false)]
    class CSubReports
    {
        public String m_fileName = "";
        public bool m_dirty;
        /// <summary>
        /// Stays null until assigned through m_report.
        /// </summary>
        private ActiveReport _report = null;

        public CSubReports()
        {
            m_dirty = false;
        }
        ~CSubReports()
        {
            m_fileName = null;
        }
        internal ActiveReport m_report { get { return _report; } set { _report = value; } }
    }
}
