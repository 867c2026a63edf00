// Stand-in for the host program's document automation object (WHOknaAutomation.CAutomationDocClass),
// which can't be had here. This part is the one GLN calls; the part PriveZa calls is in
// CAutomationDocClass.PrintSupport.cs. Settings are environment variables:
//   WHOKNA_REGKEY  the registration key the host keeps.
using System;

namespace WHOknaAutomation
{
    public partial class CAutomationDocClass
    {
        private string m_connection_string = "";

        public void SetConnectionString(string newVal)
        {
            m_connection_string = newVal;
        }

        public string GetConnectionString()
        {
            return m_connection_string;
        }

        /// <summary>
        /// The registration key from the WHOKNA_REGKEY setting; throws when none is set.
        /// </summary>
        public string GetRegKey()
        {
            string key = Environment.GetEnvironmentVariable("WHOKNA_REGKEY");
            if (string.IsNullOrEmpty(key))
                throw new InvalidOperationException("No registration key is set (WHOKNA_REGKEY).");
            return key;
        }
    }
}
