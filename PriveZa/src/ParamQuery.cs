using System.Text.RegularExpressions;
using DataDynamics.ActiveReports;

namespace PriveZa
{
    [System.Runtime.InteropServices.ComVisible(false)]
    internal static class ParamQuery
    {
        private static readonly Regex s_placeholder = new Regex(@"<%([^|%]*)(?:\|([^|%]*))?(?:\|([^|%]*))?[^%]*%>");

        /// <summary>
        /// Puts the report's parameter values into the SQL text: each placeholder
        /// &lt;%Name|Prompt|Default|...%&gt; becomes the value of the parameter Name with quotes
        /// doubled, so a value stays inside its SQL string literal. A placeholder naming no
        /// parameter becomes its default, or stays as written when keepUnknown is set.
        /// </summary>
        internal static string Build(ActiveReport rpt, string sql, bool keepUnknown)
        {
            return s_placeholder.Replace(sql, m =>
            {
                Parameter p = rpt.Parameters[m.Groups[1].Value.Trim()];
                if (p == null && keepUnknown) return m.Value;
                string value = p != null && p.Value != null ? p.Value : m.Groups[3].Value;
                return value.Replace("'", "''");
            });
        }
    }
}
