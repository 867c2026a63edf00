/*
 * Builds one-off report folders and layouts for the tests and reads rendered documents back. A
 * test makes a folder with NewDir, writes data with XmlData and a layout with Rpx built from Field
 * and XmlSource, then loads it with a designer from NewDesigner. It reduces the designer's bytes
 * to visible texts with Load and Texts. Internal and CallStatic reach private fields and static
 * methods by name through reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using DataDynamics.ActiveReports.Document;
using PriveZa;

namespace Tests
{
    /// <summary>Test helpers: report layouts written as the host keeps them, and documents read back.</summary>
    static class Reports
    {
        static Reports()
        {
            // The host loads the user-extension contract before reports are hooked.
            Assembly.Load("UserExtContract");
        }

        public static string NewDir()
        {
            // A GUID in N format is 32 hex digits, so each call gives a fresh folder and tests
            // never share files.
            string dir = Path.Combine(Path.GetTempPath(), "privez-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Writes a layout (UTF-16, as PriveZa reads it) around the given sections.</summary>
        public static string Rpx(string dir, string name, string sections, string head = "", string script = "")
        {
            string path = Path.Combine(dir, name);
            // The head goes inside the ActiveReport element before Sections, which is where tests
            // put DataSource and Parameters. The script sits in a CDATA block, so its quotes and
            // angle brackets need no escaping.
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-16\"?>\n<ActiveReport PrintWidth=\"6.5\">" + head
                + "<Sections>" + sections + "</Sections><Script><![CDATA[" + script + "]]></Script></ActiveReport>", Encoding.Unicode);
            return path;
        }

        public static string XmlData(string dir, string records)
        {
            // The file name is always data.xml, so a second call in the same folder replaces the
            // first call's records.
            string path = Path.Combine(dir, "data.xml");
            File.WriteAllText(path, "<Data>" + records + "</Data>");
            return path;
        }

        /// <summary>
        /// The pattern //R makes every R element in the file a record.
        /// </summary>
        public static string XmlSource(string file) { return "<DataSource Type=\"XML\" FileURL=\"" + file + "\" RecordsetPattern=\"//R\" />"; }

        public static string Field(string name, string dataField, float top = 0, string type = "AR.Field", string extra = "")
        {
            // Top is written with the invariant culture, so 0.3 stays "0.3" whatever the thread's
            // culture. The extra text is placed in the element unchanged.
            return "<Control Type=\"" + type + "\" Name=\"" + name + "\" Left=\"0\" Top=\"" + top.ToString(System.Globalization.CultureInfo.InvariantCulture)
                + "\" Width=\"3\" Height=\"0.25\" DataField=\"" + dataField + "\" " + extra + " />";
        }

        public static frmDesigner NewDesigner()
        {
            frmDesigner designer = new frmDesigner();
            designer.SetAutomationDoc();
            return designer;
        }

        public static Document Load(object data)
        {
            Document doc = new Document();
            doc.Load(new MemoryStream((byte[])data));
            return doc;
        }

        public static List<string> Texts(Page page)
        {
            // Text items whose colour has zero alpha are left out.
            return page.CanvasItems.OfType<DrawText2>().Where(t => t.ForeColor.A > 0).Select(t => t.Text).ToList();
        }

        public static List<string> Texts(Document doc)
        {
            return doc.Pages.Cast<Page>().SelectMany(Texts).ToList();
        }

        public static object Internal(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        public static object CallStatic(Type type, string name, params object[] args)
        {
            return type.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(null, args);
        }
    }
}
