/*
 * Loads ActiveReports layouts for a calling application, runs them into one page document, and
 * hands that document out in several forms. Loading resolves subreports, rewrites older layout
 * text and expressions, and turns tagged picture and rich-text controls into live WHOkno and
 * WHNotatka objects kept in two key-to-object dictionaries. PrintHelper moves pages queued by
 * AddPage into m_pages, makes that the current m_print_doc, and calls PrintThreadProc, which runs
 * each queued report through RunReport. PrintThreadProc then replaces "fake_" placeholder text
 * with drawings from the print-support object m_doc and tears the reports down. The result is
 * shown in a viewer, printed, saved as bytes, or kept in m_prepared_reports for page-by-page EMF
 * export, and UnloadReports or Clean release everything between uses.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading;
using System.Collections;
using com.zalvilor.userextconsts;
//
using DataDynamics.ActiveReports;
using DataDynamics.ActiveReports.Document;
using DataDynamics.ActiveReports.Toc;
using DataDynamics.ActiveReports.Viewer;
using DataDynamics.ActiveReports.Design;
using DataDynamics.ActiveReports.Export.Html;
using DataDynamics.ActiveReports.Export.Pdf;
using DataDynamics.ActiveReports.Export.Rtf;
using DataDynamics.ActiveReports.Export.Xls;
using DataDynamics.ActiveReports.Export.Text;
using DataDynamics.ActiveReports.Data;
using DataDynamics.ActiveReports.DataSources;

namespace PriveZa
{
    /// <summary>
    /// The GuidAttribute from InteropServices fixes the identity that COM interop uses for this
    /// class.
    /// </summary>
    [Guid("E3CBF087-FAD7-448e-982C-700322B9C43A")]
    public class frmDesigner : IDesignerInterface
    {
        /// <summary>
        /// Print-support object that selects source documents, supplies XML data and draws the
        /// pictures pasted into pages; it is set through PrintSupport or SetAutomationDoc and
        /// released in Clean when it is a COM object.
        /// </summary>
        internal IWHOknaPrintSupport m_doc;
        /// <summary>
        /// Non-null only between its creation in Show and its disposal there; several methods test
        /// it to tell designer use from runs without a designer.
        /// </summary>
        internal EndUserDesignerMainForm m_designer_form;
        private object m_data_object;
        private bool m_bCanEditLocked;
        /// <summary>
        /// Most recent report loaded by LoadReport; SetParameter and GetOknaDocument act on it, and
        /// UnloadReports disposes it.
        /// </summary>
        public ActiveReport m_last_rpt;
        /// <summary>
        /// Directory of the main report; relative subreport names, layout paths and "reload=" image
        /// paths are combined with it.
        /// </summary>
        internal string m_main_report_path = "";
        /// <summary>
        /// Target document of the current run: PrintHelper sets it from m_pages, RunReport may swap
        /// in a report's own Document, and PrintHelper's finally block sets it back to null.
        /// </summary>
        internal DataDynamics.ActiveReports.Document.Document m_print_doc;
        internal XDocument m_xml_data = new XDocument();
        /// <summary>
        /// Reference graphics taken from a hidden form when a metafile needs a device context; each
        /// print or export releases it and sets it back to null.
        /// </summary>
        internal Graphics m_ref_dc;
        /// <summary>
        /// Exception caught inside PrintThreadProc, kept here so that PrintHelper can rethrow it
        /// after the cleanup in PrintThreadProc's finally block has run.
        /// </summary>
        private Exception m_thread_exception;
        /// <summary>
        /// Report whose own Document became m_print_doc in RunReport; teardown skips DestroyReport
        /// for it, and UnloadReports disposes it.
        /// </summary>
        private ActiveReport m_document_parent;
        /// <summary>
        /// Maps the key part of a "#WHOknoInst" tag to its live WHOkno; AddWHOknoInstance fills it,
        /// GetWHOkno reads it, and UnloadReports and Clean empty it.
        /// </summary>
        private Dictionary<string, WHOkno> m_whokna_objects = new Dictionary<string, WHOkno>();
        /// <summary>
        /// Same scheme for "#WHNotatkaInst" tags and WHNotatka objects.
        /// </summary>
        private Dictionary<string, WHNotatka> m_whnotatka_objects = new Dictionary<string, WHNotatka>();
        /// <summary>
        /// Connection string as cleaned by the ConnectionString setter; the LoadLayout overloads
        /// write it into OLE DB and SQL data sources.
        /// </summary>
        internal string m_conn_str = "";
        /// <summary>
        /// Created on first use by GetPrinter; when set, its default page settings replace those of
        /// every run.
        /// </summary>
        private Printer m_printer;
        /// <summary>
        /// When non-null, this name is applied to the printer of the document that PrintHelper
        /// returns.
        /// </summary>
        internal string m_printerName;
        //prywatne dane do rysowania
        internal List<Tuple<string, ActiveReport>> m_loaded_reports = new List<Tuple<string, ActiveReport>>();
        /// <summary>
        /// Device handle taken from m_ref_dc; a non-zero value means ReleaseHdc must run before
        /// m_ref_dc is disposed, and each cleanup block keeps that order.
        /// </summary>
        internal IntPtr m_ref_hdc = IntPtr.Zero;
        /// <summary>
        /// The DPI values start at 120 and are overwritten with the reference graphics' DPI
        /// whenever m_ref_dc is created.
        /// </summary>
        internal float m_ref_DpiX = 120;
        internal float m_ref_DpiY = 120;
        /// <summary>
        /// Drawing requests collected while the reports run; a page text "fake_N" refers to entry
        /// N. PrintThreadProc clears the list at its start and at its end.
        /// </summary>
        public List<DrawTuple> m_image2drawtuple = new List<DrawTuple>();
        /// <summary>
        /// Pages gathered for the next run; PrintHelper moves the tmpPages entries into it, hands
        /// it over as m_print_doc and replaces it with an empty document.
        /// </summary>
        DataDynamics.ActiveReports.Document.Document m_pages = new DataDynamics.ActiveReports.Document.Document();
        /// <summary>
        /// Pages queued by AddPage; at the start of PrintHelper they are copied into m_pages ahead
        /// of any report pages.
        /// </summary>
        List<WHPage> tmpPages = new List<WHPage>();
        /// <summary>
        /// Documents kept by PrepareReport. The index returned there selects one in GetPagesCount,
        /// GetPageAsEMF, GetPagesAsEMF and FreeReport; freed slots hold null so that later indexes
        /// do not shift.
        /// </summary>
        List<DataDynamics.ActiveReports.Document.Document> m_prepared_reports = new List<DataDynamics.ActiveReports.Document.Document>();
        /// <summary>
        /// Height factor for WHOkno pictures whose Zoom flag is set, applied while
        /// InitCustomControlsFromTag prepares a layout; 1 leaves them unchanged.
        /// </summary>
        double m_zoom = 1;
        internal int m_copies = 1;
        internal string m_doc_name = "rpt";

        public Object DataObject { get { return m_data_object; } set { m_data_object = value; } }

        /// <summary>
        /// Points m_doc at the source document named by the last report's "SrcDoc" parameter and
        /// returns m_doc's current document. A missing m_doc or report gives null, and so does any
        /// exception, such as a missing parameter or a value that does not convert to Int32.
        /// </summary>
        public object GetOknaDocument()
        {
            object doc = null;
            try
            {
                if (m_doc != null && m_last_rpt != null)
                {
                    m_doc.SetSrcDoc(Convert.ToInt32(m_last_rpt.Parameters["SrcDoc"].Value));
                    doc = m_doc.GetCurrentOknaDoc();
                }
            }
            catch (Exception ex) { }
            return doc;
        }

        /// <summary>
        /// Wraps the byte array from m_doc.GetDataAsXML in a memory stream. If that fails, for
        /// example because m_doc is null or the result is not a byte array, a fixed file on disk is
        /// opened read-only instead. Null is returned only when both attempts fail.
        /// </summary>
        public Stream GetXMLStream() 
        {
            Stream sout = null;
            try
            {
                Object xml_data = m_doc.GetDataAsXML();
                Byte[] bytes = (Byte[])xml_data;
                MemoryStream stream = new MemoryStream(bytes);
                sout = stream;
            }
            catch (Exception ex) 
            {
                try 
                {
                    return new FileStream("c:\\export\\poz.xml", FileMode.Open, FileAccess.Read);
                }
                catch (Exception ex2) { }
            }
            return sout;
        }

        /// <summary>
        /// The caller must pass an ARControl whose Tag is null or a string, because either cast
        /// throws otherwise; only the "#WHOknoInst" prefix is checked, not whether the key is
        /// registered.
        /// </summary>
        internal bool TestTagOkno(object control) 
        {
            ARControl c = (ARControl)control;
            if (c == null || c.Tag == null) return false;
            string stag = (string)c.Tag;
            return (stag != null && stag.StartsWith("#WHOknoInst"));
        }

        internal bool TestTagNotatka(object control)
        {
            ARControl c = (ARControl)control;
            if (c == null || c.Tag == null) return false;
            string stag = (string)c.Tag;
            return (stag != null && stag.StartsWith("#WHNotatkaInst"));
        }

        /// <summary>
        /// GetType().Equals needs the exact Picture type, so a subclass of Picture is not accepted
        /// even when its tag matches.
        /// </summary>
        internal bool IsWHOkno(object control)
        {
            return (control.GetType().Equals(typeof(Picture)) && TestTagOkno(control));
        }

        /// <summary>
        /// Same rule as IsWHOkno, for the exact ActiveReports RichTextBox type and the
        /// "#WHNotatkaInst" prefix.
        /// </summary>
        internal bool IsWHNotatka(object control)
        {
            return (control.GetType().Equals(typeof(DataDynamics.ActiveReports.RichTextBox)) && TestTagNotatka(control));
        }

        /// <summary>
        /// Gives each SubReport control the report registered in ht under its ReportName, then
        /// descends into that report with the same map. Names that are missing from ht, and null
        /// names, leave the control's report as it was. Only controls held directly in a section's
        /// Controls collection are visited.
        /// </summary>
        internal void SetSubreports(ActiveReport rpt, Dictionary<string, ActiveReport> ht)
        {
            if (rpt != null && rpt.Sections != null && rpt.Sections.Count > 0)
            {
                foreach (Section s in rpt.Sections)
                {
                    if (s.Controls.Count > 0)
                    {
                        foreach (ARControl c in s.Controls)
                            if (c.GetType().Equals(typeof(SubReport)))
                            {
                                SubReport sr = (SubReport)c;
                                if (sr.ReportName != null && ht.ContainsKey(sr.ReportName))
                                {
                                    sr.Report = ht[sr.ReportName];
                                    SetSubreports(sr.Report, ht);
                                }
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Gives every SubReport control directly in the report's sections a new, empty
        /// ActiveReport and drops whatever report it held before.
        /// </summary>
        private void SetSubreports(ActiveReport rpt)
        {
            if (rpt.Sections.Count > 0)
            {
                foreach (Section s in rpt.Sections)
                {
                    if (s.Controls.Count > 0)
                    {
                        foreach (ARControl c in s.Controls)
                            if (c.GetType().Equals(typeof(SubReport)))
                            {
                                SubReport sr = (SubReport)c;
                                sr.Report = new ActiveReport();
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the 11-character "#WHOknoInst" prefix to get the dictionary key: the tag
        /// "#WHOknoInst4711+" gives the key "4711+". A non-Picture control or an unregistered key
        /// makes the code throw, and the catch turns that into null.
        /// </summary>
        internal WHOkno GetWHOkno(object picture_control)
        {
            WHOkno o = null;
            try
            {
                Picture p = (Picture)picture_control;
                if (p == null || p.Tag == null) return null;
                string stag = (string)p.Tag;
                if (stag == null || stag.StartsWith("#WHOknoInst") == false) return null;
                o = m_whokna_objects[stag.Substring(11)];
            }
            catch (Exception ex) { }
            return o;
        }

        /// <summary>
        /// Registers o under a key built from its hash code and returns the tag to store on its
        /// Picture. If hash 4711 is already taken, the key becomes "4711+" and the tag
        /// "#WHOknoInst4711+". A null object gives an empty tag and registers nothing.
        /// </summary>
        internal string AddWHOknoInstance(WHOkno o)
        {
            if (o == null) return "";
            String n = o.GetHashCode().ToString();
            // Mono hands a new object the hash code of one that lived at its address before, so
            // two live objects can share it: the key is made unique.
            while (m_whokna_objects.ContainsKey(n)) n += "+";
            m_whokna_objects.Add(n, o);
            return "#WHOknoInst" + n;
        }

        /// <summary>
        /// Uses the 14-character "#WHNotatkaInst" prefix. Unlike GetWHOkno there is no catch, so an
        /// unregistered key reaches the caller as a KeyNotFoundException, and a control of another
        /// type reaches it as a cast exception.
        /// </summary>
        internal WHNotatka GetWHNotatka(object text_control)
        {
            DataDynamics.ActiveReports.RichTextBox t = (DataDynamics.ActiveReports.RichTextBox)text_control;
            if (t == null || t.Tag == null) return null;
            string stag = (string)t.Tag;
            if (stag == null || stag.StartsWith("#WHNotatkaInst") == false) return null;
            return m_whnotatka_objects[stag.Substring(14)];
        }

        /// <summary>
        /// A null object gives an empty tag; otherwise the returned tag is the one GetWHNotatka
        /// later resolves back to o.
        /// </summary>
        internal string AddWHNotatkaInstance(WHNotatka o)
        {
            if (o == null) return "";
            String n = o.GetHashCode().ToString();
            // The key is made unique, as in AddWHOknoInstance.
            while (m_whnotatka_objects.ContainsKey(n)) n += "+";
            m_whnotatka_objects.Add(n, o);
            return "#WHNotatkaInst" + n;
        }

        /// <summary>
        /// Restores saved property values onto o. The string is Base64 of a binary-serialised
        /// ListDictionary that maps property names to values, the form SerializeObjectToString
        /// produces. Each key that names a public property of o's runtime type is set, and other
        /// keys are skipped. An error stops the restore, and properties set before it keep their
        /// new values.
        /// </summary>
        internal static void DeserializeObjectFromString(string str, object o)
        {
            if (str == null || str.Length == 0) return;
            MemoryStream memoryStream = null;
            try
            {
                System.Type t = o.GetType();
                byte[] bytes = System.Convert.FromBase64String(str);
                // Serialised WHOkno data may name older ActiveReports assemblies. The first place
                // where either 23-byte pattern occurs is overwritten with a replacement of the
                // same 23-byte length, so no other byte in the stream moves.
                if (o is WHOkno)
                {
                    byte[] ar_v = System.Text.Encoding.UTF8.GetBytes("ActiveReports.Viewer, V");
                    byte[] ar_v3 = System.Text.Encoding.UTF8.GetBytes("ActiveReports.Viewer3, ");
                    int l = ar_v.Length;
                    // The loop stops l bytes before the end, so bytes[i + j] always stays inside
                    // the array.
                    for (int i = 0; i < bytes.Length - l; i++)
                    {
                        bool match = true;
                        bool match3 = true;
                        for (int j = 0; j < l; j++)
                            if (bytes[i + j] != ar_v[j]) { match = false; break; }
                        for (int j = 0; j < l; j++)
                            if (bytes[i + j] != ar_v3[j]) { match3 = false; break; }
                        if (match || match3)
                        {
                            // A match of the Viewer3 pattern becomes the Document assembly name,
                            // and the other pattern becomes Viewer6; the break means only the
                            // first match is replaced.
                            byte[] replaceb = match3 ? System.Text.Encoding.UTF8.GetBytes("ActiveReports.Document,") : System.Text.Encoding.UTF8.GetBytes("ActiveReports.Viewer6,V");
                            for (int j = 0; j < l; j++) bytes[i + j] = replaceb[j];
                            break;
                        }
                    }
                }
                memoryStream = new MemoryStream();
                memoryStream.Write(bytes, 0, bytes.GetLength(0));
                memoryStream.Position = 0;

                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new
                        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                // The binder refuses every type outside its list, so a stream that names another
                // type ends in the catch below before any property of o is set.
                formatter.Binder = new SavedPropertiesBinder();
                System.Collections.Specialized.ListDictionary ht = (System.Collections.Specialized.ListDictionary)formatter.Deserialize(memoryStream);

                if (ht != null)
                {
                    foreach (string key in ht.Keys)
                    {
                        // GetProperty looks up public properties by exact name. A saved value of
                        // the wrong type makes SetValue throw, which ends the loop through the
                        // catch.
                        PropertyInfo info = t.GetProperty(key);
                        if (info != null)
                            info.SetValue(o, ht[key], null);
                    }
                }
            }
            catch (Exception ex) { }
            finally
            {
                if (memoryStream != null) memoryStream.Close();
            }
        }

        /// <summary>
        /// Lets the formatter build only the types that the saved properties hold; a tag that names
        /// any other type is refused, and the object keeps its defaults.
        /// </summary>
        sealed class SavedPropertiesBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// Full type names that are accepted; the assembly name given with each type is not
            /// compared.
            /// </summary>
            static readonly string[] s_types = {
                "System.Collections.Specialized.ListDictionary", "System.Collections.Specialized.ListDictionary+DictionaryNode",
                "System.Collections.Hashtable", "System.Drawing.Font", "System.Drawing.FontStyle", "System.Drawing.GraphicsUnit",
                "PriveZa.ERodzajWym", "PriveZa.ESposobKolorowania", "PriveZa.ERodzajNotatki", "DataDynamics.ActiveReports.Document.PenStyles" };

            /// <summary>
            /// Returning null after the check lets the formatter resolve the type in the usual way
            /// from the assembly named in the stream.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (Array.IndexOf(s_types, typeName) < 0)
                    throw new System.Runtime.Serialization.SerializationException(typeName);
                return null;
            }
        }

        /// <summary>
        /// Collects every writable property of o that carries a NagrywajAttr and has a non-null
        /// value, and binary-serialises the resulting name-to-value ListDictionary as Base64. It
        /// returns "" for a null object and null when no property qualifies or serialisation fails;
        /// DeserializeObjectFromString treats both results as nothing to restore.
        /// </summary>
        internal static string SerializeObjectToString(object o)
        {
            if (o == null) return "";
            try
            {
                System.Collections.Specialized.ListDictionary ht = new System.Collections.Specialized.ListDictionary();

                Attribute[] attr = new Attribute[1];
                attr[0] = new NagrywajAttr();

                // With an attribute filter, TypeDescriptor.GetProperties keeps only the properties
                // that carry a matching NagrywajAttr.
                PropertyDescriptorCollection pDC = TypeDescriptor.GetProperties(o, attr);
                foreach (PropertyDescriptor pd in pDC)
                {
                    if (pd != null)
                    {
                        if (!pd.IsReadOnly)
                        {
                            object oi = pd.GetValue(o);
                            if (oi != null)
                                ht.Add(pd.Name, oi);
                        }
                    }
                }

                if (ht.Count > 0)
                {
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    MemoryStream s = new MemoryStream();
                    formatter.Serialize(s, ht);
                    s.Position = 0;
                    byte[] b = new byte[s.Length];
                    s.Read(b, 0, (int)s.Length);
                    string xs = System.Convert.ToBase64String(b);
                    return xs;
                }
            }
            catch (Exception ex) { }
            return null;
        }

        /// <summary>
        /// Prepares a freshly loaded report. It restores lock information from UserData, hooks each
        /// section, rewrites group and control DataField expressions, and turns picture and
        /// rich-text tags into registered WHOkno and WHNotatka objects. Both LoadLayout overloads
        /// call it after a layout loads.
        /// </summary>
        internal void InitCustomControlsFromTag(ActiveReport report)
        {
            ReportInfo ri = null;
            // UserData must be a string or null here, because the cast throws otherwise. The
            // "@#ReportInfo" marker is 12 characters long, which is why the payload starts at
            // index 12.
            string stag = (string)report.UserData;
            if (stag != null && stag.StartsWith("@#ReportInfo"))
            {
                ri = new ReportInfo();
                DeserializeObjectFromString(stag.Substring(12), ri);
                // After the ReportInfo is restored, UserData gets back the plain tag that the
                // serialised info carried.
                report.UserData = ri.Tag;
                // Each Map key is a string array of section name and control name. A matching
                // control is added once to the designer's locked list; nothing is added when no
                // designer form is open.
                foreach (DictionaryEntry de in ri.Map)
                {
                    DataDynamics.ActiveReports.Section sec = report.Sections[((string[])de.Key)[0]];
                    if (sec != null)
                    {
                        DataDynamics.ActiveReports.ARControl c = sec.Controls[((string[])de.Key)[1]];
                        if (c != null && m_designer_form != null)
                        {
                            List<ARControl> l = m_designer_form.m_locked_controls;
                            if (!l.Exists(delegate(ARControl ctrl) { return ctrl == c; }))
                                m_designer_form.m_locked_controls.Add(c);
                        }
                    }
                }
            }
                                        
            foreach (DataDynamics.ActiveReports.Section section in report.Sections)
            {
                SectionEventHandler.Hook(this, report, section);
                if (section is GroupHeader)
                {
                    GroupHeader gh = (GroupHeader)section;
                    // A comma list becomes one string expression: "a,b" turns into =a.ToString() +
                    // "|" + b.ToString() + "|". Fields that already start with "=", and lists with
                    // a comma at position 0, are left as they are.
                    if (gh.DataField != null && !gh.DataField.StartsWith("=") && gh.DataField.IndexOf(",") > 0)
                    {
                        string[] parts = gh.DataField.Split(new char[] { ',' });
                        string ntext = "";
                        foreach (string s in parts)
                            ntext += (ntext.Length > 0 ? " + " : "=") + s + ".ToString() + \"|\"";
                        gh.DataField = ntext;
                    }
                }

                ControlCollection controls = section.Controls;
                foreach (ARControl control in controls)
                {
                    // An expression that is only "=" followed by a plain name, with none of the
                    // listed operator or punctuation characters, is reduced to the bare field:
                    // "=Price" becomes "Price", while "=a+b" stays an expression.
                    if (control != null && control.DataField != null && control.DataField != "" && control.DataField.StartsWith("="))
                    {
                        string ntext = control.DataField.Substring(1);
                        if (ntext.IndexOfAny(" \t.()'\"*/\\!%&<>[]|+-,?".ToCharArray()) < 0)
                            control.DataField = ntext;
                    }

                    //-----------------------korekta braku obługi ==
                    if (control != null && control.DataField != null && control.DataField != "")
                    {
                        // Turns each single "=" into "==" and keeps "==", "!=", "<=" and ">=" as
                        // they were. Existing "==" is parked as a placeholder first so that it is
                        // not doubled. Example: "=x=1 and y==2" becomes "x=1 and y**__**2", then
                        // "x==1 and y==2", and gets its leading "=" back. "<>" comes out as "!=".
                        string ntext = control.DataField.Replace("==", "**__**");
                        bool is_expression = ntext.StartsWith("=");
                        if (is_expression)
                            ntext = ntext.Substring(1);
                        ntext = ntext.Replace("!=", "<>");
                        ntext = ntext.Replace("=", "==");
                        ntext = ntext.Replace("<>", "!=");
                        ntext = ntext.Replace("**__**", "==");
                        ntext = ntext.Replace("<==", "<=");
                        ntext = ntext.Replace(">==", ">=");
                        if (is_expression)
                            ntext = "=" + ntext;
                        control.DataField = ntext;
                    }


                    if (control.GetType().Equals(typeof(Picture)) && control.Tag != null)
                    {
                        // When the tag already resolves to a registered WHOkno, only its
                        // back-links are refreshed. The WeakReference lets the picture control be
                        // collected even though the WHOkno still points to it.
                        WHOkno o = GetWHOkno(control);
                        if (o != null)
                        {
                            o.m_designer = this;
                            o.m_parent = new WeakReference(control);
                        }
                        else if (control.Tag.GetType().Equals(typeof(string)))
                        {
                            string tag = (string)control.Tag;

                            // A plain "WHOkno" tag carries serialised settings after its
                            // 6-character prefix. A new WHOkno is created and registered, and the
                            // tag is replaced by its instance key before the settings are applied
                            // to the object.
                            if (tag.StartsWith("WHOkno")) //nowy okno w starym reportcie
                            {
                                o = new WHOkno((Picture)control, this);
                                control.Tag = AddWHOknoInstance(o);
                                DeserializeObjectFromString(tag.Substring(6), o);
                            }

                            // A "reload=" tag names an image file, and a relative path is combined
                            // with the main report directory. Any failure leaves the picture's
                            // current image in place.
                            if (tag.StartsWith("reload="))
                            {
                                try
                                {
                                    string rpath = tag.Substring(7);
                                    if (!System.IO.Path.IsPathRooted(rpath))
                                        rpath = System.IO.Path.Combine(m_main_report_path, rpath);
                                    FileStream fs = System.IO.File.OpenRead(rpath);
                                    // The whole file is copied into a buffer of its own length.
                                    // The memory stream is not closed, because a Bitmap built from
                                    // a stream keeps reading from it.
                                    MemoryStream ms = new MemoryStream((int)fs.Length);
                                    ms.SetLength(ms.Capacity);
                                    fs.Read(ms.GetBuffer(), 0, (int)ms.Length);
                                    fs.Close();
                                    ((Picture)control).Image = new Bitmap(ms);
                                }
                                catch (Exception ex) { }
                            }
                        }

                        // Only the height of a zoomed picture is scaled: with m_zoom at 1.5, a
                        // height of 2.0 becomes 3.0 and the width stays the same.
                        if (o != null && o.Zoom)
                        {
                            if (m_zoom != 1)
                            {
                                SizeF sf = o.Size;
                                sf.Height = (float)(sf.Height * m_zoom);
                                o.Size = sf;
                            }
                        }
                    }

                    if (control is DataDynamics.ActiveReports.RichTextBox)
                    {
                        DataDynamics.ActiveReports.RichTextBox t = (DataDynamics.ActiveReports.RichTextBox)control;
                        //w starych report alg. tworzenia macierzy przez vvvv jest błędny, trzeba go ominąć fałszywym RTF
                        if (control.Tag != null && control.Tag is string && control.Tag.ToString().StartsWith("WHNotatka"))
                        {
                            // The editor is passed only when a designer is open. The settings
                            // after the 9-character "WHNotatka" prefix are restored before the tag
                            // is swapped for the instance key.
                            WHNotatka o = new WHNotatka(t, m_designer_form != null ? m_designer_form.arDesigner : null);
                            DeserializeObjectFromString(control.Tag.ToString().Substring(9), o);
                            control.Tag = AddWHNotatkaInstance(o);

                            t.RTF = control.Name;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Strips the OLE DB provider and driver-only keywords, swaps one catalog name for another
        /// and forces pooling on. LoadLayout puts its own provider prefix back for OLE DB sources
        /// and gives the string to SQL sources unchanged. Each CIReplace changes only the first
        /// case-insensitive match: "Provider=SQLOLEDB.1;Data Source=s;Pooling=false" becomes "Data
        /// Source=s;pooling=true".
        /// </summary>
        public string ConnectionString
        {
            set 
            {
                m_conn_str = value;
                m_conn_str = CIReplace(m_conn_str, "provider=sqloledb.1;", "");
                m_conn_str = CIReplace(m_conn_str, "provider=sqloledb;", "");
                m_conn_str = CIReplace(m_conn_str, "provider=sqlncli10;", "");
                m_conn_str = CIReplace(m_conn_str, "provider=sqlncli11;", "");
                m_conn_str = CIReplace(m_conn_str, "datatypecompatibility=80;", "");
                m_conn_str = CIReplace(m_conn_str, "mars connection=true;", "");
                m_conn_str = CIReplace(m_conn_str, "okna_shared", "Raporter_Shared");
                m_conn_str = CIReplace(m_conn_str, "auto translate=0", "");
                m_conn_str = CIReplace(m_conn_str, "auto translate=1", "");
                m_conn_str = CIReplace(m_conn_str, "auto translate=false", "");
                m_conn_str = CIReplace(m_conn_str, "auto translate=true", "");
                m_conn_str = CIReplace(m_conn_str, "pooling=false", "pooling=true");
                // When the string has no pooling keyword at all, "Pooling=true;" is put in front
                // of it.
                if (m_conn_str.ToLower().IndexOf("pooling=") < 0) m_conn_str = "Pooling=true;" + m_conn_str;
                // Collapses the first doubled separator that a removal left behind.
                m_conn_str = CIReplace(m_conn_str, ";;", ";");
            }
        }

        public bool CanEditLocked
        {
            get { return m_bCanEditLocked; }
            set { m_bCanEditLocked = value; }
        }

        public bool SupportsAppLock
        {
            get { return true; }
        }

        /// <summary>
        /// Loads the layout of each SubReport control found directly in the report's sections, then
        /// recurses into that subreport. In designer mode each subreport also gets a designer tab.
        /// A subreport whose file name is already the file of an open tab is skipped completely,
        /// including its loading.
        /// </summary>
        internal void LoadSubreports(ActiveReport report, bool in_designer)
        {
            if (report.Sections.Count > 0)
            {
                foreach (Section s in report.Sections)
                {
                    if (s.Controls.Count > 0)
                    {
                        foreach (ARControl c in s.Controls)
                            if (c is SubReport)
                            {
                                SubReport sr = (SubReport) c;
                                if (in_designer)
                                {
                                    bool found = false;
                                    foreach (TabPage tab in m_designer_form.tabControl1.TabPages)
                                    {
                                        // Each tab's Tag must be a CSubReports, because the cast
                                        // throws otherwise; names are compared as exact strings.
                                        if (sr.ReportName != null && ((CSubReports)tab.Tag).m_fileName == sr.ReportName)
                                        {
                                            found = true;
                                            break;
                                        }
                                    }
                                    if (found)
                                        continue;
                                    m_designer_form.AddTab(sr);
                                }
                                // A subreport that has no report gets an empty one with a Detail
                                // section, the same NoData handler as main reports, and the report
                                // hooks, before its layout is loaded into it.
                                if (sr.Report == null)
                                {
                                    sr.Report = new ActiveReport();
                                    sr.Report.Sections.Add(new Detail());
                                    sr.Report.NoData += new EventHandler(rpt_NoData);
                                    ReportHelper.Hook(this, sr.Report);
                                }
                                // Paths are tried in order: the name as given (relative names
                                // under the main report directory), then the file name alone under
                                // .\Sub\, then under ..\Sub\. Each failed attempt shows the error
                                // box from LoadLayout.
                                bool ret = LoadLayout(sr.Report, sr.ReportName, true);
                                if (ret == false)
                                {
                                    string filename = System.IO.Path.GetFileName(sr.ReportName);
                                    ret = LoadLayout(sr.Report, ".\\Sub\\" + filename, true);
                                    if (ret == false)
                                        ret = LoadLayout(sr.Report, "..\\Sub\\" + filename, true);
                                }
                                // A loaded layout was set up by LoadLayout already.
                                if (ret == true)
                                    LoadSubreports(sr.Report, in_designer);
                                else
                                    InitCustomControlsFromTag(sr.Report);
                                // The parameter prompt is turned off for every subreport, whether
                                // its layout loaded or not.
                                sr.Report.ShowParameterUI = false;
                            }
                    }
                }
            }
        }

        internal bool LoadLayout(ActiveReport report, Stream stream, bool set_conn_str)
        {
            return LoadLayout(report, stream, set_conn_str, null);
        }

        /// <summary>
        /// Loads a layout from the start of a stream, copies the raw bytes into copy when one is
        /// given, points the data source at m_conn_str and prepares the custom controls. A load or
        /// preparation failure returns false without a message; connection-string errors are
        /// ignored.
        /// </summary>
        internal bool LoadLayout(ActiveReport report, Stream stream, bool set_conn_str, Stream copy)
        {
            try
            {
                XmlReaderSettings xmlsettings = new XmlReaderSettings();
                // CloseInput false keeps the caller's stream open, so it can be rewound for the
                // copy below.
                xmlsettings.CloseInput = false;
                xmlsettings.IgnoreWhitespace = true;
                xmlsettings.IgnoreComments = true;

                stream.Position = 0;
                XmlReader reader = XmlReader.Create(stream, xmlsettings);
                report.LoadLayout(reader);
                reader.Close();
                if (copy != null)
                {
                    stream.Position = 0;
                    // Truncating copy first keeps bytes from a longer earlier content from
                    // remaining after the new data.
                    copy.SetLength(0);
                    stream.CopyTo(copy);
                }
                try
                {
                    if (set_conn_str && m_conn_str != null && report.DataSource != null)
                    {
                        // Matching is done on the type name string, so data sources of other types
                        // keep their own connection string. OLE DB sources get back the provider
                        // prefix that the ConnectionString setter removed.
                        switch(report.DataSource.GetType().ToString())
                        {
                            case "DataDynamics.ActiveReports.DataSources.OleDBDataSource":
                                OleDBDataSource ds_ole = (OleDBDataSource)report.DataSource;
                                ds_ole.ConnectionString = "Provider=sqloledb;" + m_conn_str;
                                break; 
                            case "DataDynamics.ActiveReports.DataSources.SqlDBDataSource":
                                SqlDBDataSource ds_sql = (SqlDBDataSource)report.DataSource;
                                ds_sql.ConnectionString = m_conn_str;
                                break;
                        }
                    }
                }
                catch (Exception e2) { }

                InitCustomControlsFromTag(report);
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        internal bool LoadLayout(ActiveReport report, string ReportName, bool set_conn_str)
        {
            return LoadLayout(report, ReportName, set_conn_str, null);
        }

        /// <summary>
        /// Reads the whole file as UTF-16 text and rewrites older layout markup. Label controls
        /// become text boxes with Text instead of Caption, rpt.Fields references become Recordset,
        /// ActiveReport3 becomes ActiveReport, and two boolean casts become Convert.ToBoolean
        /// calls. The file must be UTF-16 for these replacements to match. The result is a
        /// read-only memory stream in the same encoding.
        /// </summary>
        internal Stream LoadHelper(string path)
        {
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            byte[] b = new byte[fs.Length];
            fs.Read(b, 0, b.GetLength(0));
            fs.Close();

            string layout = System.Text.Encoding.Unicode.GetString(b);
            layout = layout.Replace("AR.Label", "AR.Field");
            layout = layout.Replace("(DataDynamics.ActiveReports.Label)", "(DataDynamics.ActiveReports.TextBox)"); 
            layout = layout.Replace("Caption=\"", "Text=\"");
            // Line breaks that directly follow a closing ">" are removed before the text is
            // trimmed.
            layout = layout.Replace(">\n", ">");
            layout = layout.Replace("rpt.Fields", "Recordset"); 
            layout = layout.Replace("ActiveReport3", "ActiveReport");
            layout = layout.Replace("(bool)Recordset[\"area_type\"].Value", "System.Convert.ToBoolean(Recordset[\"area_type\"].Value)");
            layout = layout.Replace("(bool)Recordset[\"dwie_bele\"].Value", "System.Convert.ToBoolean(Recordset[\"dwie_bele\"].Value)");
            layout = layout.Trim();
            MemoryStream ms = new MemoryStream(System.Text.Encoding.Unicode.GetBytes(layout), false);

            return ms;
        }

        /// <summary>
        /// Resolves relative names against m_main_report_path, loads the text rewritten by
        /// LoadHelper, and shows the full error in a message box on failure. set_conn_str is
        /// overwritten with true, so a file load always retargets the data source whatever the
        /// caller passes. Unlike the stream overload, an exception thrown in
        /// InitCustomControlsFromTag reaches the caller.
        /// </summary>
        internal bool LoadLayout(ActiveReport report, string ReportName, bool set_conn_str, Stream copy)
        {
            string fullpath = System.IO.Path.IsPathRooted(ReportName) ? ReportName : System.IO.Path.Combine(m_main_report_path, ReportName);
            set_conn_str = true;
            try
            {
                XmlReaderSettings xmlsettings = new XmlReaderSettings();
                xmlsettings.CloseInput = false;
                xmlsettings.IgnoreWhitespace = false;
                xmlsettings.IgnoreComments = false;
                xmlsettings.IgnoreProcessingInstructions = true;
                XmlReader reader = XmlReader.Create(LoadHelper(fullpath), xmlsettings);
                report.LoadLayout(reader);
                reader.Close();
                if (copy != null)
                {
                    // The copy receives the file's original bytes, not the text as LoadHelper
                    // rewrote it.
                    FileStream fr = new FileStream(fullpath, FileMode.Open, FileAccess.Read);
                    copy.SetLength(0);
                    fr.CopyTo(copy);
                    fr.Close();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + ": " + e.Source + ": " + e.StackTrace, "Load Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            try
            {
                if (set_conn_str && m_conn_str != null && report.DataSource != null)
                {
                    switch (report.DataSource.GetType().ToString())
                    {
                        case "DataDynamics.ActiveReports.DataSources.OleDBDataSource":
                            OleDBDataSource ds_ole = (OleDBDataSource)report.DataSource;
                            ds_ole.ConnectionString = "Provider=sqloledb;" + m_conn_str;
                            break;
                        case "DataDynamics.ActiveReports.DataSources.SqlDBDataSource":
                            SqlDBDataSource ds_sql = (SqlDBDataSource)report.DataSource;
                            ds_sql.ConnectionString = m_conn_str;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
            }

            InitCustomControlsFromTag(report);
            return true;
        }

        /// <summary>
        /// Stops a report that may be running and detaches its data source; the report object
        /// itself is not disposed here.
        /// </summary>
        internal static void DestroyReport(ActiveReport report)
        {
            report.Stop();
            if (report.DataSource != null)
            {
                report.DataSource = null;
            }
        }

        /// <summary>
        /// Works depth-first: nested subreports are closed before the subreport that holds them is
        /// stopped and unlinked. Any exception ends the walk without notice.
        /// </summary>
        internal static void CloseSubreports(ActiveReport report)
        {
            try
            {
                if (report.Sections.Count > 0)
                {
                    foreach (Section s in report.Sections)
                    {
                        if (s.Controls.Count > 0)
                        {
                            foreach (ARControl c in s.Controls)
                                if (c.GetType().Equals(typeof(SubReport)))
                                {
                                    SubReport sr = (SubReport)c;
                                    if (sr.Report != null)
                                    {
                                        CloseSubreports(sr.Report);
                                        DestroyReport(sr.Report);
                                        sr.Report = null;
                                    }
                                }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string msg = e.Message; // do debug purpose only
            }
        }

        /// <summary>
        /// Replaces only the first case-insensitive occurrence and keeps the casing of the rest of
        /// obj. Example: CIReplace("A;Pooling=False", "pooling=false", "pooling=true") finds index
        /// 2 and returns "A;pooling=true".
        /// </summary>
        internal static string CIReplace(string obj, string what, string with)
        {
            string local = obj.ToLower();
            string lwhat = what.ToLower();
            int i = local.IndexOf(lwhat);
            if (i >= 0)
            {
                return obj.Substring(0, i) + with + obj.Substring(i + what.Length, obj.Length - i - what.Length);
            }
            return obj;
        }

        /// <summary>
        /// Loads a main report with its subreports and appends it to m_loaded_reports, so several
        /// calls queue several reports for one run. The report's directory becomes the base for
        /// relative paths. UserData is set to the file name without extension only after
        /// InitCustomControlsFromTag has read the layout's own UserData.
        /// </summary>
        public bool LoadReport(string pathname)
        {
            lock (this)
            {
                ActiveReport rep;
                try
                {
                    rep = new ActiveReport();
                    m_main_report_path = System.IO.Path.GetDirectoryName(pathname);

                    ReportHelper.Hook(this, rep);
                    if (LoadLayout(rep, pathname, true) == false) return false;

                    LoadSubreports(rep, false);

                    rep.NoData += new EventHandler(rpt_NoData);

                    rep.UserData = System.IO.Path.GetFileNameWithoutExtension(pathname);

                    m_loaded_reports.Add(new Tuple<string,ActiveReport>(pathname, rep));

                    m_last_rpt = rep;
                }
                catch (Exception ex)
                {
                    // Errors are shown only while the designer is visible; otherwise the false
                    // return is the only signal.
                    if (m_designer_form != null && m_designer_form.Visible == true)
                        MessageBox.Show(ex.Message);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Returns false when no designer form is open.
        /// </summary>
        public bool SaveReport()
        {
            if (m_designer_form != null)
                return m_designer_form.SaveReport(false);
            return false;
        }

        /// <summary>
        /// Builds a designer form, starts a new layout and ties the first tab to the designer's
        /// report through a CSubReports tag. With do_show set, the modal dialog is retried when
        /// ShowDialog throws, up to three attempts in all. In both cases the form is disposed and
        /// m_designer_form is null again on return.
        /// </summary>
        public void Show(bool do_show)
        {
            m_designer_form = new EndUserDesignerMainForm(this);
            m_designer_form.menuNewLayout_Click(null, null);
            m_designer_form.m_selTab = m_designer_form.tabPage1;
            CSubReports csb = new CSubReports();
            m_designer_form.m_selTab.Tag = csb;
            csb.m_report = m_designer_form.arDesigner.Report;

            if (do_show)
            {
                int times = 0;
                do
                {
                    try
                    {
                        times++;
                        m_designer_form.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        continue;
                    }
                    break;
                } while (times < 3);
            }
            else
                m_designer_form.Close();
            m_designer_form.Dispose();
            m_designer_form = null;
        }

        /// <summary>
        /// Runs either rep_processed or every queued report into one document and returns it. Pages
        /// queued through AddPage come first, because they are moved into m_pages before m_pages
        /// becomes m_print_doc. With a viewer the result is shown there and errors appear in a
        /// message box; without one, errors reach the caller.
        /// </summary>
        public DataDynamics.ActiveReports.Document.Document PrintHelper(ActiveReport rep_processed, frmViewerCtrl viewer, bool cacheToDisk)
        {
            if (tmpPages.Count > 0)
            {
                int c = tmpPages.Count;
                DataDynamics.ActiveReports.Document.Page[] p = new DataDynamics.ActiveReports.Document.Page[c];
                for (int i = 0; i < c; i++)
                    p[i] = tmpPages[i];
                tmpPages.Clear();
                // This lock on m_pages.Pages matches the one in UnloadReports.
                lock (m_pages.Pages)
                    m_pages.Pages.AddRange(p);
            }

            DataDynamics.ActiveReports.Document.Document ret = null;
            DummyForm dummy = null;
            try
            {
                // A document left from an earlier run is disposed before the new one takes its
                // place.
                if (m_print_doc != null)
                    m_print_doc.Dispose();
                m_print_doc = ret = m_pages;
                // The new m_pages collects pages for the next run. The cache-to-disk settings
                // below are applied to this new document, not to the one this call returns.
                m_pages = new DataDynamics.ActiveReports.Document.Document();
                try
                {
                    if (cacheToDisk)
                    {
                        System.Configuration.AppSettingsReader reader = new System.Configuration.AppSettingsReader();
                        // The AR.CacheToDisk app setting gives the final value; a missing key
                        // throws, and the catch leaves caching unchanged.
                        cacheToDisk = (bool)reader.GetValue("AR.CacheToDisk", typeof(System.Boolean));
                        if (m_pages != null)
                        {
                            m_pages.CacheToDiskLocation = System.IO.Path.GetTempPath();
                            m_pages.CacheToDisk = cacheToDisk;
                        }
                    }
                }
                catch (Exception ex) { }

                m_print_doc.Name = m_doc_name;

                // The reference context is created only when missing; the finally block below
                // releases it whether it was created here or earlier.
                if (m_ref_dc == null)
                {
                    dummy = new DummyForm();
                    m_ref_dc = dummy.CreateGraphics();
                    m_ref_DpiX = m_ref_dc.DpiX;
                    m_ref_DpiY = m_ref_dc.DpiY;
                    m_ref_hdc = m_ref_dc.GetHdc();
                }

                // The reports hold the viewer's window, which the run hands its pages to.
                object viewer_form = viewer != null ? viewer.Parent : null;
                if (rep_processed != null)
                    rep_processed.UserData = viewer_form;
                foreach (Tuple<string, ActiveReport> tup in m_loaded_reports)
                    tup.Item2.UserData = viewer_form;

                if (viewer != null)
                {
                    // The table-of-contents button stays disabled during the run;
                    // PrintThreadProc's teardown can enable it again through the report's
                    // UserData, and GetPreview enables it afterwards.
                    viewer.viewer1.Toolbar.Tools[frmViewerCtrl.btnTOC].Enabled = false;

                    // The run happens on the calling thread, and the viewer's m_reporting_thread
                    // is cleared afterwards.
                    PrintThreadProc(rep_processed);
                    viewer.m_reporting_thread = null;
                    // PrintThreadProc stores errors instead of throwing them, so they are rethrown
                    // here once its cleanup has finished.
                    if (m_thread_exception != null)
                    {
                        Exception ex = m_thread_exception;
                        m_thread_exception = null;
                        throw ex;
                    }
                    
                    // An empty result still gets one blank page before it is shown.
                    lock(m_print_doc.Pages)
                        if (m_print_doc.Pages.Count == 0)
                            m_print_doc.Pages.Add(new DataDynamics.ActiveReports.Document.Page());
                    viewer.showDocument(m_print_doc);
                    if (viewer.m_modal)
                        ((System.Windows.Forms.Form)viewer.Parent).ShowDialog();

                    rep_processed = null;
                }
                else
                {
                    PrintThreadProc(rep_processed);
                }

                if (m_thread_exception != null)
                {
                    Exception ex = m_thread_exception;
                    m_thread_exception = null;
                    throw ex;
                }
            }
            catch (System.Threading.ThreadAbortException ex) { }
            catch (Exception ex)
            {
                if (viewer != null)
                    System.Windows.Forms.MessageBox.Show(BuildMessage(ex));
                else
                    throw;
            }
            finally
            {
                // Releases the device handle before the graphics that owns it, then clears
                // m_print_doc, so this class holds no reference to the returned document
                // afterwards.
                if (m_ref_hdc != IntPtr.Zero)
                {
                    m_ref_dc.ReleaseHdc(m_ref_hdc);
                    m_ref_hdc = IntPtr.Zero;
                }
                if (m_ref_dc != null)
                    m_ref_dc.Dispose();
                m_ref_dc = null;
                if (dummy != null) dummy.Dispose();
                dummy = null;
                ret = m_print_doc;
                if(m_printerName != null)
                    ret.Printer.PrinterName = m_printerName;
                m_print_doc = null;
                // With a designer open, its report goes to RenderOkna after every run.
                if (m_designer_form != null)
                    m_designer_form.RenderOkna(m_designer_form.arDesigner.Report);

            }
            return ret;
        }

        /// <summary>
        /// Joins the message and stack trace of ex and then, recursively, of each inner exception,
        /// separated by newlines.
        /// </summary>
        internal static String BuildMessage(Exception ex)
        {
            string ret = ex.Message;
            ret += "\n";
            ret += ex.StackTrace;
            if (ex.InnerException != null)
                ret += "\n" + BuildMessage(ex.InnerException);
            return ret;
        }

        /// <summary>
        /// Runs rep_processed, or every queued report in order when it is null, into m_print_doc,
        /// which must already be set as PrintHelper does. It then replaces placeholder texts with
        /// drawings from m_doc and tears the reports down. Exceptions from the runs go to
        /// m_thread_exception; exceptions from the batch drawing in the finally block propagate.
        /// </summary>
        public void PrintThreadProc(ActiveReport rep_processed)
        {
            m_image2drawtuple.Clear();
            m_thread_exception = null;

            try
            {
                if (m_printer != null)
                {
                    m_print_doc.Printer.DefaultPageSettings = m_printer.m_print_document.DefaultPageSettings;
                }

                if (rep_processed != null)
                    RunReport(rep_processed);
                else
                {
                    foreach (Tuple<string,ActiveReport> tup in m_loaded_reports)
                    {
                        rep_processed = tup.Item2;
                        RunReport(rep_processed);
                    }
                    rep_processed = null;
                }
            }
            catch (Exception ex)
            {
                m_thread_exception = ex;
            }
            finally
            {
                List<Tuple<DataDynamics.ActiveReports.Document.Page, RectangleF, DrawTuple>> v_image2drawtuple = new List<Tuple<DataDynamics.ActiveReports.Document.Page, RectangleF, DrawTuple>>();
                // Placeholders are searched for on every page of m_print_doc, including pages
                // queued through AddPage.
                foreach (DataDynamics.ActiveReports.Document.Page rpg in m_print_doc.Pages)
                    foreach (CanvasItem ci in rpg.CanvasItems)
                        if (ci is DataDynamics.ActiveReports.Document.DrawText2)
                        {
                            DataDynamics.ActiveReports.Document.DrawText2 dri = (DataDynamics.ActiveReports.Document.DrawText2)ci;
                            if (dri.Text.StartsWith("fake_"))
                            {
                                // The text after the 5-character "fake_" prefix is an index into
                                // m_image2drawtuple. A failed parse or an index out of range drops
                                // one character from the end and tries again: "fake_12x" tries
                                // "12x" and then "12"; with only 5 entries, "fake_12" falls back
                                // to entry 1. The text is skipped once it is empty.
                                string sid = dri.Text.Substring(5);
                                do
                                {
                                    try
                                    {
                                        v_image2drawtuple.Add(System.Tuple.Create(rpg, dri.Bounds, m_image2drawtuple[System.Convert.ToInt32(sid)]));
                                        break;
                                    }
                                    catch (Exception ex) { sid = sid.Substring(0, sid.Length - 1); }
                                } while (sid != "");
                            }
                        }
                // Batch drawing is used only when no designer is open and m_doc reports that it
                // supports it; an error while asking falls back to drawing the requests one at a
                // time.
                bool b_SupportsMultipleDrawings = false;
                try
                {
                    b_SupportsMultipleDrawings = m_designer_form == null && m_doc.SupportsMultipleDrawings();
                }
                catch (Exception ex) { }
                if (b_SupportsMultipleDrawings)
                {
                    try
                    {
                        // The batch call returns one image per request, in the order of
                        // v_image2drawtuple, and each image is drawn over its own placeholder
                        // bounds.
                        List<Byte[]> ov_images = (List<Byte[]>)m_doc.GetMultipleDrawings(v_image2drawtuple);
                        for(int j=0; j<ov_images.Count; j++)
                            {
                                Image im = Image.FromStream(new MemoryStream(ov_images[j]));
                                if (im != null)
                                {
                                    RectangleF rect = v_image2drawtuple[j].Item2;
                                    // Inflate(0.01) widens each side by 0.01, and the offset moves
                                    // the box back by 0.005: a 1.0 x 0.5 box at (2, 3) becomes
                                    // 1.02 x 0.52 at (1.985, 2.985), slightly overlapping the
                                    // placeholder.
                                    rect.Inflate(0.01f, 0.01f);
                                    rect.Offset(-0.005f, -0.005f);
                                    v_image2drawtuple[j].Item1.DrawImage(im, true, rect);
                                }
                            }
                    }
                    catch (Exception ex2)
                    {
                        throw;
                    }
                }
                else
                {
                    // Fallback: m_doc draws each request through a GDI device handle into its own
                    // EMF+ metafile, using the WHOkno's font as a GDI font handle, and the
                    // metafile is then placed on the page.
                    foreach (Tuple<DataDynamics.ActiveReports.Document.Page, RectangleF, DrawTuple> tupel in v_image2drawtuple)
                    {
                        Metafile metafile = null;
                        IntPtr hdc = IntPtr.Zero;
                        IntPtr hfont = IntPtr.Zero;
                        Graphics graf = null;
                        Stream stream = null;
                        Font fon = null;
                        DrawTuple tuple = tupel.Item3;
                        try
                        {
                            stream = new MemoryStream();
                            // The metafile is based on m_ref_hdc, which PrintHelper sets up before
                            // the run starts.
                            metafile = new Metafile(stream, m_ref_hdc, EmfType.EmfPlusOnly);
                            graf = Graphics.FromImage(metafile);
                            graf.PageUnit = GraphicsUnit.Pixel;
                            hdc = graf.GetHdc();
                            // A non-zero m_srcdoc switches m_doc to that source document before
                            // drawing.
                            if (tuple.m_srcdoc != 0)
                                m_doc.SetSrcDoc(tuple.m_srcdoc);
                            fon = tuple.m_okno.Font;
                            hfont = fon.ToHfont();
                            try
                            {
                                if (tuple.m_selectedGuid != string.Empty)
                                    m_doc.SetSelectedGuid(tuple.m_selectedGuid);
                            }
                            catch (Exception ex)
                            { }
                            // The device and font handles are passed as 32-bit integers; when
                            // m_alt_wymiarowanie is set, the bit 2097152 is added to the flags.
                            m_doc.GetDrawing(hdc.ToInt32(),
                                tuple.m_srcdoc, tuple.m_guid,
                                tuple.m_flags | (tuple.m_alt_wymiarowanie ? 2097152 : 0),
                                tuple.m_rect.Left, tuple.m_rect.Top, tuple.m_rect.Right, tuple.m_rect.Bottom, hfont.ToInt32(), tuple.m_kolory,
                                tuple.m_penstyle, tuple.m_penwidth);
                            stream.Close();
                        }
                        catch (Exception ex) { }
                        finally
                        {
                            if (graf != null)
                            {
                                if (hdc != IntPtr.Zero)
                                    graf.ReleaseHdc(hdc);
                                graf.Dispose();
                            }
                        }
                        // The GDI font made by ToHfont is deleted here whether the drawing
                        // succeeded or not.
                        if (hfont != IntPtr.Zero)
                            WHOkno.DeleteObject(hfont);
                        if (metafile != null)
                        {

                            RectangleF rect = tupel.Item2;
                            rect.Inflate(0.01f, 0.01f);
                            rect.Offset(-0.005f, -0.005f);
                            try
                            {
                                // The metafile gets the same slight enlargement as in the batch
                                // path; drawing errors are ignored.
                                tupel.Item1.DrawImage(metafile, rect);
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                }
                // Teardown: first the single report, then every queued report, has its subreports
                // closed and, unless its Document became m_print_doc, is stopped and detached.
                // Emptying m_loaded_reports means each queue filled by LoadReport runs only once.
                if(rep_processed != null) 
                {
                    if (rep_processed.UserData != null)
                    {
                        // UserData holds the viewer form that PrintHelper stored; when it is a
                        // frmViewer, its table-of-contents button is enabled again.
                        frmViewer rvf = rep_processed.UserData as frmViewer;
                        try
                        {
                            if (rvf != null)
                                rvf.GetControl().viewer1.Toolbar.Tools[frmViewerCtrl.btnTOC].Enabled = true;
                        }
                        catch (Exception ex) { }
                    }

                    CloseSubreports(rep_processed);
                    if (m_document_parent != rep_processed)
                        DestroyReport(rep_processed);
                }
                rep_processed = null;

                foreach (Tuple<string,ActiveReport> rep in m_loaded_reports)
                {
                    rep_processed = rep.Item2;
                    CloseSubreports(rep_processed);
                    if (m_document_parent != rep_processed)
                        DestroyReport(rep_processed);
                }
                rep_processed = null;
                m_loaded_reports.Clear();
                m_image2drawtuple.Clear();
            }
        }

        /// <summary>
        /// Runs one report and merges its pages. While m_print_doc has no pages after the run, the
        /// report's own Document replaces it and the report becomes m_document_parent. Otherwise
        /// the new pages are appended to m_print_doc, through the viewer's UI thread when the
        /// viewer form has a handle.
        /// </summary>
        private void RunReport(ActiveReport rep)
        {
            try
            {
                frmViewer rvf = rep.UserData as frmViewer;
                rep.Document.Printer.PrinterName = "";
                // A custom paper size goes to the output printer under a random name, scaled by
                // 101 for size and 99 for margins and then truncated: an 8.5 x 11 page gives 858 x
                // 1111, and a 0.5 margin gives 49.
                if (rep.PageSettings.PaperKind == System.Drawing.Printing.PaperKind.Custom)
                {
                    m_print_doc.Printer.DefaultPageSettings.PaperSize = new System.Drawing.Printing.PaperSize(
                        System.IO.Path.GetRandomFileName(),
                        (int)(rep.PageSettings.PaperWidth * 101),
                        (int)(rep.PageSettings.PaperHeight * 101));
                    m_print_doc.Printer.DefaultPageSettings.Margins = new System.Drawing.Printing.Margins(
                        (int)(rep.PageSettings.Margins.Left * 99),
                        (int)(rep.PageSettings.Margins.Right * 99),
                        (int)(rep.PageSettings.Margins.Top * 99),
                        (int)(rep.PageSettings.Margins.Bottom * 99));
                }

                // Page settings from a printer made by GetPrinter replace the report's own
                // settings.
                if (m_printer != null && m_printer.m_print_document != null)
                {
                    rep.Document.Printer.DefaultPageSettings = m_printer.m_print_document.DefaultPageSettings;
                }

                rep.Run();
                if (m_print_doc.Pages.Count == 0) 
                {
                    m_print_doc = rep.Document;
                    m_document_parent = rep;
                }
                else
                {
                    m_document_parent = null;
                    // Invoke moves the page copy onto the viewer form's UI thread; when no handle
                    // exists yet, AddPageProc adds the pages directly on this thread.
                    if (rvf != null && rvf.IsHandleCreated)
                        rvf.Invoke(rvf.GetControl().addPageDelegate, rvf, rep.Document.Pages, m_print_doc);
                    else
                        frmViewerCtrl.AddPageProc(rvf, rep.Document.Pages, m_print_doc);
                }
                m_print_doc.Name = m_doc_name;
            }
            catch (Exception ex2)
            {
                throw;
            }
        }

        private void rep_PageEnd(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs every queued report into a new viewer window, which PrintHelper shows modally when
        /// the viewer asks for it, and disposes that window on return.
        /// </summary>
        public void Preview()
        {
            frmViewer v = new frmViewer(m_doc);
            v.GetControl().SetDocName(m_doc_name);
            PrintHelper(null, v.GetControl(), true);
            v.Dispose();
        }

        /// <summary>
        /// Returns Document object graphic presentation or null (any error).
        /// </summary>
        /// <param name="viewer">Pass frmViewerCtrl object.</param>
        /// <returns>Document object.</returns>
        public object GetPreview(frmViewerCtrl viewer)
        {
            viewer.SetDocName(m_doc_name);
            DataDynamics.ActiveReports.Document.Document doc = PrintHelper(null, viewer, true);
            // The table of contents is shown and its button enabled only after the run has
            // finished.
            viewer.viewer1.TableOfContents.Visible = true;

            viewer.viewer1.Toolbar.Tools[frmViewerCtrl.btnTOC].Enabled = true;

            return doc;
        }

        /// <summary>
        /// The copy count and printer name stay stored for later calls, not just for this print.
        /// </summary>
        public void PrintEx(bool direct, byte copies, string printer)
        {
            Copies = copies;
            Printer = printer;
            Print(direct);
        }

        /// <summary>
        /// Adds the parameter to the last loaded report when it is absent, or sets the value of the
        /// existing one. For an existing parameter only, a name that starts with "visible" in any
        /// case also turns off the parameter prompt. Returns false only when no report has been
        /// loaded.
        /// </summary>
        public bool SetParameter(string name, string val)
        {
            if (m_last_rpt != null)
            {
                Parameter p = m_last_rpt.Parameters[name];
                if (p == null)
                {
                    Parameter np = new Parameter();
                    np.Key = name;
                    np.Value = val as string;
                    m_last_rpt.Parameters.Add(np);
                    return true;
                }
                else if (p != null)
                {
                    p.Value = val as string;
                    if (name.ToLower().StartsWith("visible"))
                    {
                        m_last_rpt.ShowParameterUI = false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Disposes every report and page this class holds, empties both tag dictionaries, the
        /// designer's locked list and the shared WHOkno image cache, and forces a collection.
        /// Documents in m_prepared_reports are kept. Instance tags left on controls no longer
        /// resolve after this call.
        /// </summary>
        public void UnloadReports()
        {
            if (m_document_parent != null)
            {
                m_document_parent.Dispose();
                m_document_parent = null;
            }

            if (m_last_rpt != null)
            {
                m_last_rpt.Dispose();
                m_last_rpt = null;
            }

            m_whokna_objects.Clear();
            m_whnotatka_objects.Clear();
            foreach (Tuple<string, ActiveReport> tup in m_loaded_reports) 
            {
                if(tup.Item2 != null)
                    tup.Item2.Dispose();
            }
            m_loaded_reports.Clear();

            lock (m_pages.Pages)
            {
                foreach (DataDynamics.ActiveReports.Document.Page p in m_pages.Pages)
                    if (p != null) p.Dispose();
                m_pages.Pages.Clear();
            }
            lock (tmpPages)
            {
                foreach (DataDynamics.ActiveReports.Document.Page p in tmpPages)
                    if (p != null) p.Dispose();
                tmpPages.Clear();
            }
            if (m_designer_form != null) m_designer_form.m_locked_controls.Clear();
            // The image cache is static and shared, so it is cleared under its own lock.
            lock (WHOkno.s_image_cache)
                WHOkno.s_image_cache.Clear();
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// The page built from the two given objects goes ahead of the report pages in the next
        /// run's output. Always returns true.
        /// </summary>
        public bool AddPage(object emf, object emf2)
        {
            WHPage new_page = new WHPage(emf, emf2);
            tmpPages.Add(new_page);
              
            return true;
        }

        /// <summary>
        /// Performs UnloadReports and also releases m_doc when it is a COM object; an m_doc that is
        /// not a COM object stays set.
        /// </summary>
        public void Clean()
        {
            UnloadReports();
            m_whokna_objects.Clear();
            m_whnotatka_objects.Clear();
            if (m_doc != null)
            {
                try
                {
                    if (Marshal.IsComObject(m_doc))
                    {
                        Marshal.FinalReleaseComObject(m_doc);
                        m_doc = null;
                    }
                }
                catch (Exception ex) { }
            }
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Runs every queued report without a viewer, so errors reach the caller, then prints with
        /// the stored copy count cast to short; direct is passed negated as the first Print
        /// argument.
        /// </summary>
        public void Print(bool direct)
        {
            DataDynamics.ActiveReports.Document.Document doc = PrintHelper(null, null, true);
            if (doc != null)
            {
                doc.Printer.PrinterSettings.Copies = (short)m_copies;
                doc.Print(!direct, true, false);
            }
            doc.Dispose();
        }

        /// <summary>
        /// Runs the queued reports, unloads them, and keeps the resulting document. The returned
        /// index identifies that document in the per-page calls; -1 means nothing was produced.
        /// </summary>
        public int PrepareReport()
        {
            DataDynamics.ActiveReports.Document.Document doc = PrintHelper(null, null, false);
            UnloadReports();
            if (doc != null)
            {
                m_prepared_reports.Add(doc);
                return m_prepared_reports.Count - 1;
            }
            return -1;
        }

        /// <summary>
        /// Returns -1 for an index out of range or a slot already freed by FreeReport.
        /// </summary>
        public int GetPagesCount(int report)
        {
            if (report < 0 || report >= m_prepared_reports.Count)
                return -1;
            DataDynamics.ActiveReports.Document.Document doc = m_prepared_reports[report];
            int ret;
            if (doc != null)
            {
                lock (doc.Pages)
                    ret = doc.Pages.Count;
            }
            else
                return -1;
            return ret;
        }

        /// <summary>
        /// Renders one page into an in-memory EMF against a reference device context and returns
        /// the metafile bytes. The result is null for a bad report index, a freed slot, or any
        /// rendering error, including a page index out of range. The reference context is released
        /// afterwards even if it existed before the call.
        /// </summary>
        public object GetPageAsEMF(int report, int page)
        {
            if (report < 0 || report >= m_prepared_reports.Count)
                return null;

            DataDynamics.ActiveReports.Document.Document doc = m_prepared_reports[report];
            if (doc == null)
                return null;

            byte[] ret = null;
            DataDynamics.ActiveReports.Document.Page pg;
            Stream s = null;
            Metafile m = null;
            DummyForm dummy = null;
            Graphics g;
            if (m_ref_dc == null)
            {
                dummy = new DummyForm();
                m_ref_dc = dummy.CreateGraphics();
                m_ref_DpiX = m_ref_dc.DpiX;
                m_ref_DpiY = m_ref_dc.DpiY;
                m_ref_hdc = m_ref_dc.GetHdc();
            }
            try
            {
                lock (doc.Pages)
                {
                    pg = doc.Pages[page];
                    s = new MemoryStream();
                    // Plain EMF records are used here, while placeholder drawings use EMF+ only.
                    m = new Metafile(s, m_ref_hdc, EmfType.EmfOnly);
                    using(g = Graphics.FromImage(m))
                    {
                        g.PageUnit = GraphicsUnit.Pixel;
                        pg.Draw(g, new RectangleF(0, 0, pg.Width, pg.Height));
                    }
                    s.Position = 0;                    
                    ret = new byte[s.Length];
                    s.Read(ret, 0, (int)s.Length);
                }
            }
            catch (Exception ex) { string msg = ex.Message; }
            finally 
            {
                if (m_ref_hdc != IntPtr.Zero)
                {
                    m_ref_dc.ReleaseHdc(m_ref_hdc);
                    m_ref_hdc = IntPtr.Zero;
                }
                if (m_ref_dc != null)
                    m_ref_dc.Dispose();
                m_ref_dc = null;
                if (dummy != null) dummy.Dispose();
                if (m != null) m.Dispose();
                if (s != null) { s.Close(); s.Dispose(); }
            }
            return ret;
        }

        /// <summary>
        /// Renders every page the same way as GetPageAsEMF and returns the results in page order.
        /// Any error returns null instead of a partial list.
        /// </summary>
        public List<byte[]> GetPagesAsEMF(int report)
        {
            if (report < 0 || report >= m_prepared_reports.Count)
                return null;

            DataDynamics.ActiveReports.Document.Document doc = m_prepared_reports[report];
            if( doc == null)
                return null;

            List<byte[]> ret = new List<byte[]>(m_prepared_reports.Count);
            byte[] bret = null;
            Stream s = null;
            DummyForm dummy = null;
            if (m_ref_dc == null)
            {
                dummy = new DummyForm();
                m_ref_dc =dummy.CreateGraphics();
                m_ref_DpiX = m_ref_dc.DpiX;
                m_ref_DpiY = m_ref_dc.DpiY;
                m_ref_hdc = m_ref_dc.GetHdc();
            }
            try
            {
                lock (doc.Pages)
                {
                    for (int i = 0; i < doc.Pages.Count; i++)
                    {
                        DataDynamics.ActiveReports.Document.Page pg = doc.Pages[i];
                        s = new MemoryStream();
                        using (s)
                        using (Metafile m = new Metafile(s, m_ref_hdc, EmfType.EmfOnly))
                        {
                            using (Graphics g = Graphics.FromImage(m))
                            {
                                g.PageUnit = GraphicsUnit.Pixel;
                                pg.Draw(g, new RectangleF(0, 0, pg.Width, pg.Height));
                            }
                            s.Position = 0;
                            bret = new byte[s.Length];
                            s.Read(bret, 0, (int)s.Length);
                            ret.Add(bret);
                            s.Close();
                        }
                    }
                }
            }
            catch (Exception ex) { string msg = ex.Message; return null; }
            finally 
            {
                if (m_ref_hdc != IntPtr.Zero)
                {
                    m_ref_dc.ReleaseHdc(m_ref_hdc);
                    m_ref_hdc = IntPtr.Zero;
                }
                if (m_ref_dc != null)
                    m_ref_dc.Dispose();
                m_ref_dc = null;
                if (dummy != null) dummy.Dispose();
            }
            return ret;
        }

        /// <summary>
        /// Releases the reference context, disposes the chosen prepared document and leaves null in
        /// its slot so that other indexes keep their meaning, then calls UnloadReports. An invalid
        /// index returns before both the disposal and the unload.
        /// </summary>
        public void FreeReport(int report)
        {
            if (m_ref_dc != null)
            {
                if (m_ref_hdc != IntPtr.Zero)
                {
                    m_ref_dc.ReleaseHdc(m_ref_hdc);
                    m_ref_hdc = IntPtr.Zero;
                }
                if (m_ref_dc != null)
                    m_ref_dc.Dispose();
                m_ref_dc = null;
            }
            if (report < 0 || report >= m_prepared_reports.Count)
                return;
            DataDynamics.ActiveReports.Document.Document doc = m_prepared_reports[report];
            if( doc != null)
            {
                m_prepared_reports[report] = null;
                doc.Dispose();
            }
            UnloadReports();
            
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Affects only layouts loaded after the call, because the zoom is applied in
        /// InitCustomControlsFromTag.
        /// </summary>
        public void SetZoom(double zoom)
        {
            m_zoom = zoom;
        }

        /// <summary>
        /// Creates the printer on first use and copies its default page bounds and margins into
        /// WHPage's static fields, divided by 100: a bounds height of 1169 gives an s_height of
        /// 11.69.
        /// </summary>
        public IPrinterInterface GetPrinter()
        {
            if (m_printer == null)
                m_printer = new Printer();
            Rectangle r = m_printer.m_print_document.DefaultPageSettings.Bounds;
            WHPage.s_height = (float) (r.Height / 100.0);
            WHPage.s_width = (float) (m_printer.m_print_document.DefaultPageSettings.Bounds.Width / 100.0);
            WHPage.s_margTop = (float) (m_printer.m_print_document.DefaultPageSettings.Margins.Top / 100.0);
            WHPage.s_margLeft = (float) (m_printer.m_print_document.DefaultPageSettings.Margins.Left / 100.0);
            WHPage.s_margRight = (float) (m_printer.m_print_document.DefaultPageSettings.Margins.Right / 100.0);
            WHPage.s_margBottom = (float) (m_printer.m_print_document.DefaultPageSettings.Margins.Bottom / 100.0);
            WHPage.s_landscape = m_printer.m_print_document.DefaultPageSettings.Landscape ;
            return m_printer;
        }

        /// <summary>
        /// Runs the queued reports, saves the result as RDF bytes (the compressed enhanced format
        /// or the old format), disposes the document and unloads all reports. An error before the
        /// bytes are read gives null.
        /// </summary>
        public object GetDocumentData(bool newFormat)
        {
            Byte[] b = null;
            MemoryStream sr = null;
            try
            {
                DataDynamics.ActiveReports.Document.Document doc = GetDocument();
                if (doc != null)
                {
                    sr = new MemoryStream();
                    if (newFormat)
                        doc.Save(sr, RdfFormat.Enhanced, DataDynamics.ActiveReports.Document.SaveOptions.Compress);
                    else
                        doc.Save(sr, RdfFormat.OldFormat);
                    doc.Dispose();
                    b = new Byte[sr.Length];
                    sr.Seek(0, System.IO.SeekOrigin.Begin);
                    sr.Read(b, 0, (int)sr.Length);
                }
                UnloadReports();
            }
            catch (Exception ex2) { }
            finally
            {
                if (sr != null) sr.Close();
            }
            return b;
        }

        /// <summary>
        /// Creates the automation document only when m_doc is not set yet; an existing m_doc is
        /// kept and true is returned.
        /// </summary>
        public bool SetAutomationDoc()
        {
            if (m_doc != null)
                return true;
            m_doc = (IWHOknaPrintSupport)new WHOknaAutomation.CAutomationDocClass();
            if (m_doc == null)
                return false;
            return true;
        }

        public IWHOknaPrintSupport PrintSupport { set { m_doc = value; } }
        public string DocumentName { set { m_doc_name = value; } }
        public string Printer { set { m_printerName = value; } }
        public int Copies { set { m_copies = value; } }

        /// <summary>
        /// Shares the instance lock with LoadReport, so loading and running do not overlap.
        /// </summary>
        public DataDynamics.ActiveReports.Document.Document GetDocument()
        {
            lock (this)
                return PrintHelper(null, null, false);
        }

        /// <summary>
        /// Cancels a top-level report (one with no ParentReport) that has no data, unless an
        /// expression error message is set; subreports are left to run.
        /// </summary>
        internal void rpt_NoData(object sender, EventArgs e)
        {
            ActiveReport report = (ActiveReport)sender;
            if (report != null && report.ExpressionErrorMessage == null && report.ParentReport == null)
            {
                report.Cancel();
            }
        }

    }

}
