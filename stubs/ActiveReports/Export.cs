// Stand-in for the ActiveReports 6 exports (DataDynamics.ActiveReports.Export.*) and the interop
// printer (DataDynamics.ActiveReports.Interop.SystemPrinter). Each export writes the document's
// pages in its format with their text in page order: HTML (positioned text and images), PDF
// (text in Helvetica and JPEG images), RTF (one section per page), XLS (an Excel XML workbook,
// a worksheet per page, a row per line of text), text (a line per line of text, items joined
// by TextDelimiter).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using DataDynamics.ActiveReports.Document;
using Doc = DataDynamics.ActiveReports.Document.Document;

namespace DataDynamics.ActiveReports.Export
{
    /// <summary>
    /// The exports read only the pages' canvas items. PageText picks a page's visible texts and
    /// groups those whose tops lie within 0.05 inch of a line's first text into that line, ordered
    /// left to right; the RTF, XLS and text exports turn these lines into paragraphs, rows and
    /// delimited lines. HTML and PDF place each item at its own bounds instead. SystemPrinter is
    /// separate from the exports: it collects the bitmaps drawn between StartJob and EndJob and
    /// prints them all together at the end.
    /// </summary>
    internal static class PageText
    {
        public static IEnumerable<DrawText2> Texts(Page p) { return p.CanvasItems.OfType<DrawText2>().Where(t => t.ForeColor.A > 0 && !string.IsNullOrEmpty(t.Text)); }

        /// <summary>The page's texts grouped into lines by their top, left to right.</summary>
        public static List<List<DrawText2>> Lines(Page p)
        {
            var lines = new List<List<DrawText2>>();
            foreach (var t in Texts(p).OrderBy(t => t.Bounds.Top).ThenBy(t => t.Bounds.Left))
            {
                if (lines.Count > 0 && Math.Abs(lines[lines.Count - 1][0].Bounds.Top - t.Bounds.Top) < 0.05f) lines[lines.Count - 1].Add(t);
                else lines.Add(new List<DrawText2> { t });
            }
            return lines;
        }
        public static string F(float v) { return v.ToString("0.###", CultureInfo.InvariantCulture); }
    }
}

namespace DataDynamics.ActiveReports.Export.Html
{
    using DataDynamics.ActiveReports.Export;
    public class HtmlExport
    {
        public void Export(Doc document, string filePath)
        {
            StringBuilder sb = new StringBuilder("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(document.Name) + "</title></head><body>\n");
            foreach (Page p in document.Pages)
            {
                sb.AppendFormat("<div style=\"position:relative;width:{0}in;height:{1}in;border:1px solid #ccc;margin:8px\">\n", PageText.F(p.Width), PageText.F(p.Height));
                foreach (CanvasItem item in p.CanvasItems)
                {
                    string pos = string.Format("position:absolute;left:{0}in;top:{1}in;width:{2}in;height:{3}in", PageText.F(item.Bounds.X), PageText.F(item.Bounds.Y), PageText.F(item.Bounds.Width), PageText.F(item.Bounds.Height));
                    if (item is DrawText2 && ((DrawText2)item).ForeColor.A > 0)
                        sb.AppendFormat("<div style=\"{0};font:{1}pt {2}\">{3}</div>\n", pos, PageText.F(((DrawText2)item).Font.Size), ((DrawText2)item).Font.Name, WebUtility.HtmlEncode(((DrawText2)item).Text).Replace("\n", "<br>"));
                    else if (item is DrawImageItem)
                        sb.AppendFormat("<img style=\"{0}\" src=\"data:image/png;base64,{1}\">\n", pos, Convert.ToBase64String(DrawImageItem.Png(((DrawImageItem)item).Image)));
                }
                sb.Append("</div>\n");
            }
            File.WriteAllText(filePath, sb.Append("</body></html>\n").ToString());
        }
    }
}

namespace DataDynamics.ActiveReports.Export.Pdf
{
    using DataDynamics.ActiveReports.Export;
    public enum ImageQuality { Lowest, Medium, Highest }
    public enum PdfVersion { Version3, Version4 }
    public class PdfOptions { public string Application { get; set; } }

    /// <summary>
    /// ImageResolution and ConvertMetaToPng are stored but never read, and all text is set in
    /// Helvetica whatever its font, where ActiveReports applies these settings and draws each text
    /// in its own font.
    /// </summary>
    public class PdfExport
    {
        public int ImageResolution { get; set; } = 96;
        public PdfOptions Options { get; } = new PdfOptions();
        public bool ConvertMetaToPng { get; set; }
        public ImageQuality ImageQuality { get; set; } = ImageQuality.Medium;
        public PdfVersion Version { get; set; } = PdfVersion.Version4;

        public void Export(Doc document, string filePath)
        {
            var objects = new List<byte[]>();
            Func<string, int> add = s => { objects.Add(Encoding.GetEncoding(1252).GetBytes(s)); return objects.Count; };
            Func<byte[], string, int> addStream = (data, dict) =>
            {
                var head = Encoding.ASCII.GetBytes("<< " + dict + " /Length " + data.Length + " >>\nstream\n");
                var tail = Encoding.ASCII.GetBytes("\nendstream");
                objects.Add(head.Concat(data).Concat(tail).ToArray());
                return objects.Count;
            };
            add("<< /Type /Catalog /Pages 2 0 R >>");
            add("");
            int font = add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
            int info = add("<< /Producer (" + Escape(Options.Application ?? "") + ") /Title (" + Escape(document.Name ?? "") + ") >>");
            var kids = new List<int>();
            long quality = ImageQuality == ImageQuality.Highest ? 95 : ImageQuality == ImageQuality.Medium ? 75 : 40;
            foreach (Page p in document.Pages)
            {
                StringBuilder content = new StringBuilder();
                StringBuilder xobjects = new StringBuilder();
                float h = p.Height * 72;
                foreach (CanvasItem item in p.CanvasItems)
                {
                    RectangleF r = item.Bounds;
                    if (item is DrawImageItem)
                    {
                        int img = AddImage(addStream, ((DrawImageItem)item).Image, quality);
                        xobjects.AppendFormat("/Im{0} {0} 0 R ", img);
                        content.AppendFormat(CultureInfo.InvariantCulture, "q {0:0.##} 0 0 {1:0.##} {2:0.##} {3:0.##} cm /Im{4} Do Q\n", r.Width * 72, r.Height * 72, r.X * 72, h - r.Bottom * 72, img);
                    }
                    else if (item is DrawText2 && ((DrawText2)item).ForeColor.A > 0)
                    {
                        DrawText2 t = (DrawText2)item;
                        float size = t.Font.SizeInPoints;
                        float y = h - r.Y * 72 - size;
                        foreach (string line in (t.Text ?? "").Split('\n'))
                        {
                            content.AppendFormat(CultureInfo.InvariantCulture, "BT /F1 {0:0.##} Tf {1:0.##} {2:0.##} Td ({3}) Tj ET\n", size, r.X * 72, y, Escape(line.TrimEnd('\r')));
                            y -= size * 1.2f;
                        }
                    }
                }
                int contents = addStream(Encoding.GetEncoding(1252).GetBytes(content.ToString()), "");
                kids.Add(add(string.Format(CultureInfo.InvariantCulture, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0:0.##} {1:0.##}] /Resources << /Font << /F1 {2} 0 R >> /XObject << {3}>> >> /Contents {4} 0 R >>", p.Width * 72, h, font, xobjects, contents)));
            }
            objects[1] = Encoding.ASCII.GetBytes("<< /Type /Pages /Kids [" + string.Join(" ", kids.Select(k => k + " 0 R")) + "] /Count " + kids.Count + " >>");
            using (var f = new FileStream(filePath, FileMode.Create))
            {
                var offsets = new List<long>();
                Action<string> write = s => { var b = Encoding.ASCII.GetBytes(s); f.Write(b, 0, b.Length); };
                write(Version == PdfVersion.Version4 ? "%PDF-1.4\n" : "%PDF-1.3\n");
                for (int i = 0; i < objects.Count; i++)
                {
                    offsets.Add(f.Position);
                    write((i + 1) + " 0 obj\n");
                    f.Write(objects[i], 0, objects[i].Length);
                    write("\nendobj\n");
                }
                long xref = f.Position;
                write("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
                foreach (long o in offsets) write(o.ToString("0000000000") + " 00000 n \n");
                write("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R /Info " + info + " 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            }
        }

        private static int AddImage(Func<byte[], string, int> addStream, Image image, long quality)
        {
            Bitmap bmp = new Bitmap(new MemoryStream(DrawImageItem.Png(image)));
            MemoryStream ms = new MemoryStream();
            var codec = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid);
            var prms = new System.Drawing.Imaging.EncoderParameters(1);
            prms.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
            bmp.Save(ms, codec, prms);
            return addStream(ms.ToArray(), "/Type /XObject /Subtype /Image /Width " + bmp.Width + " /Height " + bmp.Height + " /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode");
        }

        private static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)"); }
    }
}

namespace DataDynamics.ActiveReports.Export.Rtf
{
    using DataDynamics.ActiveReports.Export;
    public class RtfExport
    {
        /// <summary>
        /// This is never read, and the export writes only the pages' text, where ActiveReports also
        /// exports shapes when this is true.
        /// </summary>
        public bool EnableShapes { get; set; }

        public void Export(Doc document, string filePath)
        {
            StringBuilder sb = new StringBuilder("{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Arial;}}\n");
            for (int i = 0; i < document.Pages.Count; i++)
            {
                if (i > 0) sb.Append("\\page\n");
                foreach (var line in PageText.Lines(document.Pages[i]))
                    sb.Append(Escape(string.Join("\t", line.Select(t => t.Text)))).Append("\\par\n");
            }
            File.WriteAllText(filePath, sb.Append("}\n").ToString(), Encoding.ASCII);
        }

        private static string Escape(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                if (c == '\\' || c == '{' || c == '}') sb.Append('\\').Append(c);
                else if (c == '\t') sb.Append("\\tab ");
                else if (c == '\n') sb.Append("\\line ");
                else if (c > 127) sb.Append("\\u").Append((short)c).Append('?');
                else if (c != '\r') sb.Append(c);
            }
            return sb.ToString();
        }
    }
}

namespace DataDynamics.ActiveReports.Export.Xls
{
    using DataDynamics.ActiveReports.Export;
    public enum FileFormat { Excel8, Xlsx }

    public class XlsExport
    {
        /// <summary>
        /// FileFormat and UseCellMerging are never read: both formats give the same Excel XML
        /// spreadsheet, where ActiveReports writes a binary Excel 97-2003 workbook for Excel8 and
        /// an Open XML workbook for Xlsx.
        /// </summary>
        public FileFormat FileFormat { get; set; }
        public bool UseCellMerging { get; set; }

        public void Export(Doc document, string filePath)
        {
            StringBuilder sb = new StringBuilder("<?xml version=\"1.0\"?>\n<?mso-application progid=\"Excel.Sheet\"?>\n<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\">\n");
            for (int i = 0; i < document.Pages.Count; i++)
            {
                sb.AppendFormat("<Worksheet ss:Name=\"Page {0}\"><Table>\n", i + 1);
                foreach (var line in PageText.Lines(document.Pages[i]))
                    sb.Append("<Row>").Append(string.Concat(line.Select(t => "<Cell><Data ss:Type=\"String\">" + WebUtility.HtmlEncode(t.Text) + "</Data></Cell>"))).Append("</Row>\n");
                sb.Append("</Table></Worksheet>\n");
            }
            File.WriteAllText(filePath, sb.Append("</Workbook>\n").ToString(), Encoding.UTF8);
        }
    }
}

namespace DataDynamics.ActiveReports.Export.Text
{
    using DataDynamics.ActiveReports.Export;
    public class TextExport
    {
        public string TextDelimiter { get; set; } = ",";
        public Encoding Encoding { get; set; } = Encoding.UTF8;

        public void Export(Doc document, string filePath)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Page p in document.Pages)
                foreach (var line in PageText.Lines(p))
                    sb.AppendLine(string.Join(TextDelimiter, line.Select(t => t.Text.Replace("\r", "").Replace('\n', ' '))));
            File.WriteAllText(filePath, sb.ToString(), Encoding);
        }
    }
}

namespace DataDynamics.ActiveReports.Interop
{
    /// <summary>
    /// A print job made page by page: each page is drawn on Graphics (a page-sized bitmap at the
    /// printer's resolution) and EndJob sends the pages to the printer.
    /// </summary>
    public class SystemPrinter
    {
        private readonly PrintDocument m_document = new PrintDocument();
        private readonly List<Bitmap> m_pages = new List<Bitmap>();
        private Bitmap m_page;
        public PrinterSettings PrinterSettings { get { return m_document.PrinterSettings; } }
        public Graphics Graphics { get; private set; }
        public float PhysicalOffsetX { get { return m_document.DefaultPageSettings.HardMarginX; } }
        public float PhysicalOffsetY { get { return m_document.DefaultPageSettings.HardMarginY; } }

        public DialogResult PrintDialog()
        {
            using (PrintDialog dlg = new PrintDialog { Document = m_document, AllowSomePages = true, AllowCurrentPage = true, UseEXDialog = true })
                return dlg.ShowDialog();
        }

        /// <summary>The job's graphics are there from its start, on its first page.</summary>
        public void StartJob(string name)
        {
            m_document.DocumentName = name;
            m_pages.Clear();
            NewPage();
        }

        public void StartPage()
        {
            if (m_page == null) NewPage();
        }

        private void NewPage()
        {
            var size = m_document.DefaultPageSettings.PaperSize;
            m_page = new Bitmap(size.Width * 3 / 2, size.Height * 3 / 2);
            m_page.SetResolution(150, 150);
            if (Graphics != null) Graphics.Dispose();
            Graphics = Graphics.FromImage(m_page);
            Graphics.Clear(Color.White);
        }

        public void EndPage()
        {
            m_pages.Add(m_page);
            m_page = null;
        }

        public void EndJob()
        {
            int index = 0;
            m_document.PrintPage += (s, e) =>
            {
                e.Graphics.PageUnit = GraphicsUnit.Display;
                if (index < m_pages.Count)
                    e.Graphics.DrawImage(m_pages[index++], new Rectangle(0, 0, e.PageBounds.Width, e.PageBounds.Height));
                e.HasMorePages = index < m_pages.Count;
            };
            if (m_pages.Count > 0) m_document.Print();
            // The job's graphics and pages are released here: left to the finalizer, a page could
            // be freed before the graphics that draws on it, which crashes libgdiplus.
            Graphics.Dispose();
            Graphics = null;
            foreach (Bitmap page in m_pages) page.Dispose();
            m_pages.Clear();
        }
    }
}
