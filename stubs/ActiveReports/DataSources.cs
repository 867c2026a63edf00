// Stand-in for the ActiveReports 6 report engine: its data sources (DataDynamics.ActiveReports.DataSources).
// SQL sources only carry their query, connection and timeout: PriveZa's ReportHelper runs them.
using System;
using System.Xml;

namespace DataDynamics.ActiveReports.DataSources
{
    public class SqlDBDataSource
    {
        public string ConnectionString { get; set; }
        public string SQL { get; set; }
        public int CommandTimeout { get; set; } = 30;
    }

    public class OleDBDataSource : SqlDBDataSource { }

    /// <summary>
    /// Records are the nodes of the file FileURL that RecordsetPattern (XPath) selects; a field is
    /// an attribute or child element of the record. A whole number reads as Int32, other text as
    /// a string.
    /// </summary>
    public class XMLDataSource
    {
        public string FileURL { get; set; }
        public string RecordsetPattern { get; set; }

        internal XmlNodeList SelectRecords()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(FileURL);
            return doc.SelectNodes(string.IsNullOrEmpty(RecordsetPattern) ? "/*/*" : RecordsetPattern);
        }

        internal static object Value(XmlNode record, string name)
        {
            XmlNode n = record.Attributes != null ? record.Attributes[name] : null;
            if (n == null) n = record[name];
            if (n == null) return null;
            string text = n is XmlElement ? n.InnerText : n.Value;
            int i;
            return int.TryParse(text, System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out i) ? (object)i : text;
        }
    }
}
