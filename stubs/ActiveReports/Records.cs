// Stand-in for the ActiveReports 6 report engine: reading the records of a report's data source.
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using DataDynamics.ActiveReports.DataSources;

namespace DataDynamics.ActiveReports.Data
{
    internal static class Records
    {
        /// <summary>
        /// The records of the data source, each a lookup by column name; the fields named by the
        /// columns are added to Fields.
        /// </summary>
        public static List<Func<string, object>> Open(object dataSource, string dataMember, FieldCollection fields)
        {
            var records = new List<Func<string, object>>();
            object ds = dataSource;
            if (ds is DataSet) ds = ((DataSet)ds).Tables.Count > 0 ? ((DataSet)ds).Tables[dataMember ?? ""] ?? ((DataSet)ds).Tables[0] : null;
            if (ds is DataTable) ds = ((DataTable)ds).DefaultView;
            if (ds is DataView)
            {
                DataView v = (DataView)ds;
                foreach (DataColumn c in v.Table.Columns) fields.Add(c.ColumnName);
                foreach (DataRowView row in v)
                {
                    DataRowView rv = row;
                    records.Add(name => rv.Row.Table.Columns.Contains(name) ? rv[name] : null);
                }
            }
            else if (ds is XMLDataSource)
            {
                XmlNodeList nodes = ((XMLDataSource)ds).SelectRecords();
                foreach (XmlNode node in nodes)
                {
                    XmlNode n = node;
                    records.Add(name => XMLDataSource.Value(n, name));
                }
                // The fields are the first record's attributes and child elements.
                if (nodes.Count > 0)
                {
                    foreach (XmlAttribute a in nodes[0].Attributes) fields.Add(a.Name);
                    foreach (XmlNode c in nodes[0].ChildNodes) if (c is XmlElement) fields.Add(c.Name);
                }
            }
            return records;
        }
    }
}
