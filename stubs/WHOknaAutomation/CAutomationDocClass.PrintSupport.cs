// Stand-in for the host program's document automation object (WHOknaAutomation.CAutomationDocClass):
// the part PriveZa calls, compiled into PriveZa so the class can implement PriveZa's
// IWHOknaPrintSupport (there is no COM here). The host's documents are kept in one XML file
// named by the setting WHOKNA_DOCUMENTS:
//   <Documents>
//     <Document srcdoc="7">
//       <Pozycja srcdoc="7" bizApp="..." pozGuid="..." guid="..."/>
//       <Note kind="document|header|footer|position" type="0" position="0">{\rtf1 ...}</Note>
//     </Document>
//   </Documents>
// SendFile copies the mailed file into the folder named by the setting WHOKNA_OUTBOX.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using PriveZa;

namespace WHOknaAutomation
{
    public partial class CAutomationDocClass : IWHOknaPrintSupport
    {
        private int m_srcdoc;
        private string m_selected_guid = "";

        /// <summary>The document with that srcdoc in the host's file, or null.</summary>
        private static XElement FindDocument(int srcdoc)
        {
            string path = Environment.GetEnvironmentVariable("WHOKNA_DOCUMENTS");
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            return XDocument.Load(path).Root.Elements("Document").FirstOrDefault(d => (int?)d.Attribute("srcdoc") == srcdoc);
        }

        public void SetSrcDoc(int newVal) { m_srcdoc = newVal; }
        public int GetSrcDoc() { return m_srcdoc; }
        public void SetSelectedGuid(string guid) { m_selected_guid = guid ?? ""; }

        /// <summary>
        /// The note's RTF: pos -3, -2 and -1 are the footer, header and document notes; otherwise
        /// the position note of type pos >> 16 at position pos &amp; 0xFFFF. Empty when there is none.
        /// </summary>
        public string GetRTF(int srcdoc, int pos)
        {
            XElement doc = FindDocument(srcdoc);
            if (doc == null) return "";
            string kind = pos == -3 ? "footer" : pos == -2 ? "header" : pos == -1 ? "document" : "position";
            var note = doc.Elements("Note").FirstOrDefault(n => (string)n.Attribute("kind") == kind
                && (kind != "position" || ((int?)n.Attribute("type") ?? 0) == (pos >> 16) && ((int?)n.Attribute("position") ?? 0) == (pos & 0xFFFF)));
            return note == null ? "" : note.Value;
        }

        public object GetDataAsXML()
        {
            XElement doc = FindDocument(m_srcdoc);
            return doc == null ? null : Encoding.UTF8.GetBytes(doc.ToString());
        }

        public WelvoNo.IOknaDocument GetCurrentOknaDoc()
        {
            XElement doc = FindDocument(m_srcdoc);
            return doc == null ? null : new OknaDocument(doc);
        }

        private class OknaDocument : WelvoNo.IOknaDocument
        {
            internal readonly XElement m_element;
            public OknaDocument(XElement element) { m_element = element; }
        }

        public bool SupportsMultipleDrawings() { return true; }

        /// <summary>One PNG per (page, bounds, window) tuple, drawn from the tuple's window.</summary>
        public object GetMultipleDrawings(object drawTupleList)
        {
            var tuples = (List<Tuple<DataDynamics.ActiveReports.Document.Page, RectangleF, DrawTuple>>)drawTupleList;
            return tuples.Select(t => DrawWindow(t.Item3)).ToList();
        }

        /// <summary>
        /// A window of the tuple's size: frame, two sashes, the guid written inside (marked when it
        /// is the selected guid), and dimension lines for the flag's low bits (1 width, 2 height).
        /// </summary>
        private byte[] DrawWindow(DrawTuple t)
        {
            int w = Math.Max(1, t.m_rect.Width), h = Math.Max(1, t.m_rect.Height);
            Color frame = t.m_kolory == (int)ESposobKolorowania.eMono ? Color.Black : t.m_kolory == (int)ESposobKolorowania.eZBazy ? Color.SaddleBrown : Color.DarkGreen;
            Color glass = t.m_kolory == (int)ESposobKolorowania.eMono ? Color.White : Color.LightSkyBlue;
            using (Bitmap bmp = new Bitmap(w, h))
            using (Graphics g = Graphics.FromImage(bmp))
            using (Pen pen = new Pen(frame, Math.Max(1, t.m_penwidth)))
            using (Font font = new Font("Arial", Math.Max(6, h / 12f), GraphicsUnit.Pixel))
            {
                DashStyle[] styles = { DashStyle.Solid, DashStyle.Dash, DashStyle.Dot, DashStyle.DashDot, DashStyle.DashDotDot };
                g.Clear(Color.White);
                int margin = (t.m_flags & 0x3) != 0 ? Math.Max(4, Math.Min(w, h) / 8) : 0;
                Rectangle outer = new Rectangle(margin, 0, w - margin - 1, h - margin - 1);
                Rectangle inner = Rectangle.Inflate(outer, -Math.Max(2, outer.Width / 12), -Math.Max(2, outer.Height / 12));
                using (Brush b = new SolidBrush(glass)) g.FillRectangle(b, inner);
                g.DrawRectangle(pen, outer);
                g.DrawRectangle(pen, inner);
                if (t.m_penstyle != 5)
                {
                    pen.DashStyle = styles[Math.Max(0, Math.Min(4, t.m_penstyle))];
                    g.DrawLine(pen, inner.Left + inner.Width / 2, inner.Top, inner.Left + inner.Width / 2, inner.Bottom);
                    pen.DashStyle = DashStyle.Solid;
                }
                bool selected = t.m_selectedGuid != "" && t.m_selectedGuid == t.m_guid;
                g.DrawString((selected ? "* " : "") + t.m_guid, font, Brushes.Black, inner, new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center });
                if ((t.m_flags & 0x1) != 0)
                    g.DrawLine(Pens.Blue, outer.Left, h - margin / 2, outer.Right, h - margin / 2);
                if ((t.m_flags & 0x2) != 0)
                    g.DrawLine(Pens.Blue, margin / 2, outer.Top, margin / 2, outer.Bottom);
                MemoryStream ms = new MemoryStream();
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>Never touches hdc: drawing on a device context is not possible here.</summary>
        public object GetDrawing(int hdc, int srcdoc, string guid, int flags, int left, int top, int right, int bottom, int hHorFont, int kolory, int penStyle, int penWidth)
        {
            return null;
        }

        public bool SendFile(string filename)
        {
            string outbox = Environment.GetEnvironmentVariable("WHOKNA_OUTBOX");
            if (string.IsNullOrEmpty(outbox)) return false;
            Directory.CreateDirectory(outbox);
            File.Copy(filename, Path.Combine(outbox, Path.GetFileName(filename)), true);
            return true;
        }

        public bool AddPageToPMF(object page) { return false; }
        public void Clean() { }
        public void CommitSuicide() { }
        public bool CreatePMF() { return false; }
        public object GetDesigner() { return null; }
        public object GetDocument(bool newFormat) { return null; }
        public string GetVersion() { return "stand-in"; }
        public bool LoadReport(string reportPath) { return false; }
        public bool SendPMF(int hWnd) { return false; }
        public void SetDesignerConnectionString(string newVal) { }
        public void SetParameter(string name, string newVal) { }
    }
}

namespace WHOknaAutomation.Raporter
{
}
