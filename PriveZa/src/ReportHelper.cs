/*
 * Loads SQL Server data into ActiveReports reports, gives report scripts access to the designer,
 * and restores section visibility after each run. Hook registers a ReportHelper for a report only
 * when none is found, and the constructor subscribes it to DataInitialize, ReportStart and
 * ReportEnd. DataInitialize snapshots section visibility and calls GetDataSource. GetDataSource
 * takes the SQL text from the report's current data source and runs it through ParamQuery. For a
 * subreport it can return a DataView filtered by the parent report's current field values.
 * ReportEnd writes the snapshot back.
 */
namespace PriveZa {
using System;
using System.ComponentModel;

using DataDynamics.ActiveReports;
using DataDynamics.ActiveReports.DataSources;
using System.Runtime.InteropServices;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using DataDynamics.ActiveReports.Export.Xls;

[ComVisible(false)]
class ReportHelper {
	/// <summary>
	/// Shared registry of handlers. Entries whose report has been collected are removed lazily
	/// inside GetHandler. Hook locks the list around its check and add, but GetHandler itself takes
	/// no lock.
	/// </summary>
	protected static List<ReportHelper> s_handler_list = new List<ReportHelper>();

	/// <summary>
	/// Held weakly so the static list does not keep a finished report alive.
	/// </summary>
	WeakReference m_cur_rpt;
	/// <summary>
	/// Maps section name to its Visible flag, captured on the first DataInitialize and reapplied in
	/// rpt_ReportEnd.
	/// </summary>
	Hashtable m_section_visible = new Hashtable();
	frmDesigner designer;

	/// <summary>
	/// The connection string is exposed only when set. First() throws if no loaded assembly name
	/// starts with "userextcontract". The added script methods delegate to the designer passed in
	/// as report_runtime.
	/// </summary>
	internal static void AddScriptReferencesAndVariables(frmDesigner designer, ActiveReport rpt) {
		rpt.AddNamedItem("main_report_path", designer.m_main_report_path);
		if (designer.m_conn_str != null) rpt.AddNamedItem("connection_string", designer.m_conn_str);
		rpt.AddNamedItem("report_runtime", designer);
		var userext_assemblies = AppDomain.CurrentDomain.GetAssemblies()
			.Where(asem => asem.FullName.ToLower().StartsWith("userextcontract"));
		rpt.AddAssembly(userext_assemblies.First());

		rpt.AddScriptReference("System.Core.dll");

		rpt.AddCode(@"using System.Linq;
using System.Data;
using System.Xml;
using System.Xml.Linq;
using System.IO;
public Stream GetXMLStream() { return report_runtime.GetXMLStream(); }
public object GetDataObject() { return report_runtime.DataObject; }
public void SetDataObject (object dataobject) { report_runtime.DataObject = dataobject; }
public WHOkna.IOknaDocument GetDocument() { return (WHOkna.IOknaDocument)report_runtime.GetOknaDocument(); }
");
		rpt.AddScriptReference("System.XML.Linq.dll");
		rpt.AddScriptReference("System.Data.DataSetExtensions.dll");
		rpt.AddScriptReference("System.Net.Http.dll");
		rpt.AddScriptReference("System.Threading.Tasks.dll");
	}
	public ReportHelper(frmDesigner designer, ActiveReport rpt)
	{
		rpt.DataInitialize += rpt_DataInitialize;
		rpt.ReportStart += rpt_ReportStart;
		rpt.ReportEnd += rpt_ReportEnd;
		m_cur_rpt = new WeakReference(rpt);

		AddScriptReferencesAndVariables(designer, rpt);
		this.designer = designer;
	}
 
	/// <summary>
	/// Does nothing when there is no designer or when its designer form is set. Matching controls
	/// are collected first and changed afterwards, so the section's Controls collection is not
	/// modified while it is being enumerated.
	/// </summary>
	void rpt_ReportStart(object sender, EventArgs e)
	{
		if (designer == null || designer.m_designer_form != null) return;
		ActiveReport rpt = (ActiveReport)sender;

		List<ARControl> fake_list = new List<ARControl>();
		foreach(Section section in rpt.Sections) {
			foreach(ARControl c in section.Controls) {
				if (designer.IsWHOkno(c)) {
					WHOkno wc = designer.GetWHOkno(c);
					if (wc != null && wc.m_fake == null)
						fake_list.Add(c);
				}
			}
		}
		foreach(ARControl c in fake_list) {
			// Only visible WHOkno controls get a placeholder. It is a transparent, fixed-size text
			// box named "fake_" plus the control name, with the same bounds, added to the same
			// section.
			if (c.Visible) {
			WHOkno wc = designer.GetWHOkno(c);
				wc.m_fake = new DataDynamics.ActiveReports.TextBox();
				wc.m_fake.CanGrow = false;
				wc.m_fake.CanShrink = false;
				wc.m_fake.SetBounds(c.Bounds);
				wc.m_fake.Name = "fake_" + c.Name;
				wc.m_fake.Visible = c.Visible;
				wc.m_fake.Alignment = TextAlignment.Center;
				wc.m_fake.VerticalAlignment = VerticalTextAlignment.Middle;
				wc.m_fake.BackColor = System.Drawing.Color.Transparent;
				wc.m_fake.ForeColor = System.Drawing.Color.Transparent;
				((Section)c.Parent).Controls.Add(wc.m_fake);
			}
		}
	}

	internal void rpt_DataInitialize(object sender, EventArgs e)
	{
		ActiveReport rpt = (ActiveReport)sender;
		// A DataTable or DataView source is kept as is, so a repeated DataInitialize does not
		// query again.
		if (rpt.DataSource != null) {
			if (rpt.DataSource is System.Data.DataTable) return;
			if (rpt.DataSource is System.Data.DataView) return;
		}
		// The snapshot is taken only once, so later runs keep the first-seen visibility.
		if (m_section_visible.Count == 0) {
			foreach(Section section in rpt.Sections) {
				if (section.Name != null) {
					m_section_visible[section.Name] = section.Visible;
				}
			}
		}
		rpt.DataSource = GetDataSource(rpt, null, designer);
	}
	#region helpers
	public static bool HasHandler(ActiveReport rpt) {
		return (GetHandler(rpt) != null);
	}
	public static ReportHelper GetHandler(ActiveReport rpt) {
		ReportHelper handlerResult = null;
		// Walks backwards so RemoveAt does not shift entries that have not yet been visited.
		for(int i = s_handler_list.Count - 1; i >= 0; i--) {
			ReportHelper handler = s_handler_list[i];
			if (!handler.m_cur_rpt.IsAlive) {
				s_handler_list.RemoveAt(i);
			} else {
				if (handler.m_cur_rpt.Target == rpt) {
					handlerResult = handler;
					break;
				}
			}
		}
		return handlerResult;
	}
	internal static void Hook(frmDesigner designer, ActiveReport rpt) {
		lock(s_handler_list) {
			if (!HasHandler(rpt)) {
				ReportHelper h = new ReportHelper(designer, rpt);
				s_handler_list.Add(h);
			}
		}
	}
	/// <summary>
	/// Doubles single quotes for use inside a T-SQL string literal, e.g. a'b becomes a''b.
	/// </summary>
	static string SqlQuote(string value) {
		return value == null ? null : value.Replace("'", "''");
	}
	#endregion helpers

	internal static object GetDataSource(ActiveReport rpt, ActiveReport parentRpt, frmDesigner designer)
	{
		FetchEventHandler fh = FetchEventHandler.GetHandler(rpt);
		// The fetch handler is reset before every data load.
		fh.Reset();
		string set_language = "";
		try {
			// A non-empty Language value on the parent is copied to the subreport, and the
			// parameter is created if the subreport lacks it. The resulting value becomes a "set
			// language" prefix. Any exception here is swallowed, leaving no prefix.
			if (parentRpt != null) {
				Parameter oldlang = parentRpt.Parameters["Language"];
				string oldval = oldlang == null ? "" : oldlang.Value;
				if (oldval != null && oldval.Length > 0) {
					Parameter newlang = rpt.Parameters["Language"];
					if (newlang != null) {
						newlang.Value = oldval;
					} else {
						Parameter newparam = new Parameter();
						newparam.Key = "Language";
						newparam.Value = oldval;
						rpt.Parameters.Add(newparam);
					}
				}
			}
			Parameter l = rpt.Parameters["Language"];
			if (l != null && l.Value != null && l.Value != "") {
				set_language = "set language '" + SqlQuote(l.Value) + "'\n";
			}
		} catch(Exception) { }
		string cmdText = null;
		int cmdTimeout = 0;
		try {
			if (rpt.DataSource != null) {
				Type t = rpt.DataSource.GetType();
				// Dispatches on the exact runtime type name. Any other type is read by reflection
				// for public SQL and CommandTimeout properties.
				switch (t.ToString()) {
					case "System.Data.DataTable":
						// Reads back the SQL text stored on tables that this method produced
						// earlier.
						cmdText = ((DataTable)rpt.DataSource).ExtendedProperties["SQL"].ToString();
						break;
					case "System.Data.DataView":
						DataView v = (DataView)rpt.DataSource;
						DataTable view_table = v.Table;
						if (view_table != null && view_table.ExtendedProperties.Contains("FilterFields")) {
							// Rebuilds the parent-filtered view from the FilterFields recorded by
							// an earlier load.
							return CreateView(rpt, parentRpt, view_table, (string)view_table.ExtendedProperties["FilterFields"]);
						} else return null;
					case "DataDynamics.ActiveReports.DataSources.XMLDataSource":
						return rpt.DataSource;
					default:
						PropertyInfo cmdTextProperty = t.GetProperty("SQL");
						if (cmdTextProperty != null) {
							cmdText = (string)cmdTextProperty.GetValue(rpt.DataSource, null);
						}
						PropertyInfo cmdTimeoutProperty = t.GetProperty("CommandTimeout");
						if (cmdTimeoutProperty != null) {
							cmdTimeout = (int)cmdTimeoutProperty.GetValue(rpt.DataSource, null);
						}
						break;
				}
			}
		} catch(Exception) { }
		object dataResult = null;
		if (cmdText != null && cmdText != "") {
			// PromptUser is turned on only for parameters whose key starts with "visible",
			// ignoring case.
			foreach(Parameter param in rpt.Parameters) {
				if (param != null)
					param.PromptUser = param.Key.ToLower().StartsWith("visible");
			}
			string cmdText2 = ParamQuery.Build(rpt, cmdText, false);
			SqlConnection conn = null;
			DataTable data = new DataTable();
			try {
				conn = new SqlConnection(designer.m_conn_str);
				conn.Open();
				string pre_exec = "";
				// Only a top-level report with a SrcDoc parameter takes an exclusive application
				// lock. It is owned by the transaction, so it is released at commit.
				if (parentRpt == null) {
					if (rpt.Parameters["SrcDoc"] != null) {
						pre_exec = "exec sp_getapplock @Resource ='Stats" + SqlQuote(rpt.Parameters["SrcDoc"].Value) + "',@LockMode='Exclusive',@LockOwner='Transaction',@LockTimeout=999\n";
					}
				}
				// The whole batch runs at read-uncommitted isolation inside one transaction. A
				// timeout of 0 means the command waits without limit.
				SqlDataAdapter sqlAdapter = new SqlDataAdapter(
					"set transaction isolation level read uncommitted\n"
					+ set_language
					+ "begin tran\n"
					+ pre_exec
					+ cmdText2
					+ "\ncommit tran", conn
					);
				sqlAdapter.SelectCommand.CommandType = CommandType.Text;
				sqlAdapter.SelectCommand.CommandTimeout = cmdTimeout;
				// Storing the raw SQL lets the DataTable case above find the query again on the
				// next load.
				data.ExtendedProperties.Add("SQL", cmdText);
				data.ExtendedProperties.Add("ConnectionString", designer.m_conn_str);
				sqlAdapter.Fill(data);
				sqlAdapter.Dispose();
			} catch(Exception ex) {
				if (designer.m_designer_form != null && designer.m_designer_form.Visible) {
					MessageBox.Show(ex.Message + ": " + ex.Source + ": " + ex.StackTrace, "SQL Access Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			} finally {
				if (conn != null) {
					conn.Close();
					conn.Dispose();
				}
			}
			// Example: "--rowfilter:ID,Type\r\nselect ..." gives colStr "ID,Type", since the
			// prefix is 12 characters long and the trailing carriage return is stripped.
			if (parentRpt != null && cmdText2.StartsWith("--rowfilter:")) {
				int eol = cmdText2.IndexOf('\n', 0);
				string colStr = cmdText2.Substring(12, eol - 12);
				if (colStr.EndsWith("\r")) colStr = colStr.Substring(0, colStr.Length - 1);
				data.ExtendedProperties["FilterFields"] = colStr;
				dataResult = CreateView(rpt, parentRpt,data, colStr);
			} else {
				dataResult = data;
			}
		}
		return dataResult;
	}
	/// <summary>
	/// Returns null when the parent has no fetch handler, no field values, or a null value for any
	/// listed column. The conditions are joined with AND, so ID=5 and Name a'b give "ID=5 AND
	/// Name='a''b'".
	/// </summary>
	static DataView CreateView(ActiveReport rpt, ActiveReport parentRpt, DataTable t, string filterFields) {
		FetchEventHandler pfh = FetchEventHandler.GetHandler(parentRpt);
		if (pfh == null) return null;
		FieldsCopy parent_fields = pfh.field_values;
		if (parent_fields == null) return null;
		string[] columns = filterFields.Split(new char[] { ',' });
		string filterParam = "";
		foreach(string col in columns) {
			if (filterParam.Length > 0) filterParam = filterParam + " AND ";
			object val = parent_fields.Val(col);
			if (val == null) return null;
			switch (val.GetType().ToString()) {
				case "System.Double":
					filterParam = filterParam + col + "=" + ((double)val).ToString(System.Globalization.CultureInfo.InvariantCulture);
					break;
				case "System.Int32":
					filterParam = filterParam + col + "=" + val.ToString();
					break;
				case "System.DateTime":
					// The filter syntax reads dates and numbers in the invariant culture.
					filterParam = filterParam + col + "=#" + ((DateTime)val).ToString(System.Globalization.CultureInfo.InvariantCulture) + "#";
					break;
				case "System.Boolean":
					// DataView filters take booleans here as 1 or 0.
					filterParam = filterParam + col + "=" + ((bool)val ? 1 : 0);
					break;
				default:
					filterParam = filterParam + col + "='" + val.ToString().Replace("'", "''") + "'";
					break;
			}
		}
		return new DataView(t) { RowFilter = filterParam };
	}

	/// <summary>
	/// Sections missing from the snapshot keep whatever visibility the run left them with.
	/// </summary>
	internal void rpt_ReportEnd(object sender, EventArgs e)
	{
		ActiveReport rpt = (ActiveReport)sender;
		foreach(Section section in rpt.Sections) {
			if (section.Name != null && m_section_visible.ContainsKey(section.Name)) {
				section.Visible = (bool)m_section_visible[section.Name];
			}
		}
	}
}

}
