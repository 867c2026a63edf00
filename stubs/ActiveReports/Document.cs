// Stand-in for the ActiveReports 6 report engine: the run's output (DataDynamics.ActiveReports.Document).
// A document is a list of pages; a page holds canvas items (text with its bounds, images) in
// inches. Save writes the pages as XML (gzip with SaveOptions.Compress) that Load reads back;
// Page.Draw draws the items, leaving out an image with no width or height (a metafile recorded
// empty here): after libgdiplus plays one, its Graphics draws nothing more. Print sends the
// pages to a printer through System.Drawing.Printing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using System.Xml;

namespace DataDynamics.ActiveReports.Document
{
    /// <summary>
    /// Keeps a run's pages as lists of positioned text and image items, in inches. Document.Save
    /// serializes the pages through each item's Write, and Load rebuilds them with DrawText2.Read
    /// and CanvasItem.ReadBounds. Page.Draw maps each item's bounds from page inches into the
    /// target Graphics' units, and then the item draws itself. Print drives a PrintDocument that
    /// draws one page per PrintPage event, and it passes on Printer's name, page settings and
    /// copies only where they were set.
    /// </summary>
    public enum Units { Inches, Cm, Mm }
    public enum PageOrientation { Default, Portrait, Landscape }
    public enum PenStyles { Transparent, Solid, Dash, Dot, DashDot, DashDotDot }
    public enum RdfFormat { OldFormat, Enhanced }
    [Flags] public enum SaveOptions { None = 0, Compress = 1 }

    public class Bookmark
    {
        public string Label { get; set; }
        public int PageNumber { get; set; }
    }

    public class BookmarksCollection : List<Bookmark> { }

    public class PageMargins
    {
        public float Left { get; set; }
        public float Right { get; set; }
        public float Top { get; set; }
        public float Bottom { get; set; }
    }

    /// <summary>Something drawn on a page; Bounds are in inches from the page's corner.</summary>
    public abstract class CanvasItem
    {
        public RectangleF Bounds { get; set; }
        internal abstract void Draw(Graphics g, Func<RectangleF, RectangleF> map, float scale, bool atPoint);
        internal abstract void Write(XmlWriter w);
        internal CanvasItem Moved(float dx, float dy)
        {
            CanvasItem c = (CanvasItem)MemberwiseClone();
            RectangleF r = Bounds;
            r.Offset(dx, dy);
            c.Bounds = r;
            return c;
        }
        protected void WriteBounds(XmlWriter w)
        {
            w.WriteAttributeString("X", Bounds.X.ToString(CultureInfo.InvariantCulture));
            w.WriteAttributeString("Y", Bounds.Y.ToString(CultureInfo.InvariantCulture));
            w.WriteAttributeString("W", Bounds.Width.ToString(CultureInfo.InvariantCulture));
            w.WriteAttributeString("H", Bounds.Height.ToString(CultureInfo.InvariantCulture));
        }
        internal static RectangleF ReadBounds(XmlElement e)
        {
            Func<string, float> f = n => float.Parse(e.GetAttribute(n), CultureInfo.InvariantCulture);
            return new RectangleF(f("X"), f("Y"), f("W"), f("H"));
        }
    }

    /// <summary>A text box's text; a rich text box also keeps its RTF.</summary>
    public class DrawText2 : CanvasItem
    {
        public string Text { get; set; } = "";
        public string Rtf { get; set; }
        public Font Font { get; set; } = new Font("Arial", 10f);
        public Color ForeColor { get; set; } = Color.Black;
        public Color BackColor { get; set; } = Color.Transparent;
        public TextAlignment Alignment { get; set; }
        public VerticalTextAlignment VerticalAlignment { get; set; }

        internal override void Draw(Graphics g, Func<RectangleF, RectangleF> map, float scale, bool atPoint)
        {
            RectangleF r = map(Bounds);
            if (BackColor.A > 0)
                using (Brush b = new SolidBrush(BackColor)) g.FillRectangle(b, r);
            if (ForeColor.A == 0 || string.IsNullOrEmpty(Text)) return;
            // On pixel surfaces the font is sized in pixels at the page's scale (Mono sizes points
            // at 96 per inch whatever the surface's resolution); on printers it stays in points.
            float pixels = Font.SizeInPoints / 72f * map(new RectangleF(0, 0, 1, 1)).Width;
            using (StringFormat f = new StringFormat())
            using (Brush b = new SolidBrush(ForeColor))
            using (Font font = (g.PageUnit == GraphicsUnit.Pixel || (g.PageUnit == GraphicsUnit.Display && !atPoint)) && pixels > 0
                ? new Font(Font.FontFamily, pixels, Font.Style, GraphicsUnit.Pixel)
                : new Font(Font.FontFamily, Font.SizeInPoints * scale, Font.Style, GraphicsUnit.Point))
            {
                f.Alignment = Alignment == TextAlignment.Center ? StringAlignment.Center : Alignment == TextAlignment.Right ? StringAlignment.Far : StringAlignment.Near;
                f.LineAlignment = VerticalAlignment == VerticalTextAlignment.Middle ? StringAlignment.Center : VerticalAlignment == VerticalTextAlignment.Bottom ? StringAlignment.Far : StringAlignment.Near;
                // Mono's printer surfaces draw no text into a layout rectangle, and take a text's
                // point in points (1/72 inch) where the page unit is 1/100 inch: there the text is
                // drawn at the aligned point, converted.
                if (atPoint)
                    g.DrawString(Text, font, b, new PointF((f.Alignment == StringAlignment.Near ? r.Left : f.Alignment == StringAlignment.Center ? r.Left + r.Width / 2 : r.Right) * 0.72f,
                        (f.LineAlignment == StringAlignment.Near ? r.Top : f.LineAlignment == StringAlignment.Center ? r.Top + r.Height / 2 : r.Bottom) * 0.72f), f);
                else
                    g.DrawString(Text, font, b, r, f);
            }
        }

        internal override void Write(XmlWriter w)
        {
            w.WriteStartElement("Text");
            WriteBounds(w);
            w.WriteAttributeString("Font", new FontConverter().ConvertToInvariantString(Font));
            w.WriteAttributeString("ForeColor", ForeColor.ToArgb().ToString(CultureInfo.InvariantCulture));
            w.WriteAttributeString("BackColor", BackColor.ToArgb().ToString(CultureInfo.InvariantCulture));
            w.WriteAttributeString("Alignment", Alignment.ToString());
            w.WriteAttributeString("VerticalAlignment", VerticalAlignment.ToString());
            if (Rtf != null) w.WriteAttributeString("Rtf", Rtf);
            w.WriteString(Text);
            w.WriteEndElement();
        }

        internal static DrawText2 Read(XmlElement e)
        {
            return new DrawText2
            {
                Bounds = ReadBounds(e),
                Text = e.InnerText,
                Rtf = e.HasAttribute("Rtf") ? e.GetAttribute("Rtf") : null,
                Font = (Font)new FontConverter().ConvertFromInvariantString(e.GetAttribute("Font")),
                ForeColor = Color.FromArgb(int.Parse(e.GetAttribute("ForeColor"), CultureInfo.InvariantCulture)),
                BackColor = Color.FromArgb(int.Parse(e.GetAttribute("BackColor"), CultureInfo.InvariantCulture)),
                Alignment = (TextAlignment)Enum.Parse(typeof(TextAlignment), e.GetAttribute("Alignment")),
                VerticalAlignment = (VerticalTextAlignment)Enum.Parse(typeof(VerticalTextAlignment), e.GetAttribute("VerticalAlignment")),
            };
        }
    }

    public class DrawImageItem : CanvasItem
    {
        public Image Image { get; set; }
        public DrawImageItem(Image image, RectangleF bounds) { Image = image; Bounds = bounds; }

        internal override void Draw(Graphics g, Func<RectangleF, RectangleF> map, float scale, bool atPoint)
        {
            if (Image.Width > 0 && Image.Height > 0) g.DrawImage(Image, map(Bounds));
        }

        internal override void Write(XmlWriter w)
        {
            w.WriteStartElement("Image");
            WriteBounds(w);
            w.WriteString(Convert.ToBase64String(Png(Image)));
            w.WriteEndElement();
        }

        /// <summary>The image as PNG; a picture that can't be drawn here gives a blank one.</summary>
        internal static byte[] Png(Image image)
        {
            MemoryStream ms = new MemoryStream();
            Bitmap bmp = new Bitmap(Math.Max(1, image.Width), Math.Max(1, image.Height));
            try
            {
                using (Graphics g = Graphics.FromImage(bmp)) g.DrawImage(image, 0, 0, bmp.Width, bmp.Height);
            }
            catch (Exception) { }
            bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            return ms.ToArray();
        }
    }

    public class CanvasItemCollection : List<CanvasItem> { }

    public class Page : IDisposable
    {
        /// <summary>Kept as set; sizes, margins and item bounds are always in inches.</summary>
        public Units Units { get; set; }
        public float Width { get; set; } = 8.5f;
        public float Height { get; set; } = 11f;
        public PageMargins Margins { get; } = new PageMargins();
        public PageOrientation Orientation { get; set; } = PageOrientation.Portrait;
        public CanvasItemCollection CanvasItems { get; private set; } = new CanvasItemCollection();
        public BookmarksCollection Bookmarks { get; } = new BookmarksCollection();

        public void DrawImage(Image image, float x, float y, float width, float height)
        {
            CanvasItems.Add(new DrawImageItem(image, new RectangleF(x, y, width, height)));
        }
        public void DrawImage(Image image, RectangleF bounds) { CanvasItems.Add(new DrawImageItem(image, bounds)); }
        /// <summary>With copy, the page keeps its own copy of the image.</summary>
        public void DrawImage(Image image, bool copy, RectangleF bounds)
        {
            CanvasItems.Add(new DrawImageItem(copy ? (Image)image.Clone() : image, bounds));
        }

        /// <summary>
        /// Draws the page's items; bounds is the page's place on g, in inches. Items are drawn in
        /// g's own units, with fonts scaled as the page is.
        /// </summary>
        public void Draw(Graphics g, RectangleF bounds)
        {
            float perInch;
            switch (g.PageUnit)
            {
                case GraphicsUnit.Inch: perInch = 1; break;
                case GraphicsUnit.Point: perInch = 72; break;
                case GraphicsUnit.Millimeter: perInch = 25.4f; break;
                case GraphicsUnit.Document: perInch = 300; break;
                default: perInch = g.DpiX; break;
            }
            Draw(g, bounds, perInch / g.PageScale, false);
        }

        internal void Draw(Graphics g, RectangleF bounds, float perInch, bool atPoint)
        {
            float sx = Width > 0 ? bounds.Width / Width : 1, sy = Height > 0 ? bounds.Height / Height : 1;
            Func<RectangleF, RectangleF> map = r => new RectangleF((bounds.X + r.X * sx) * perInch, (bounds.Y + r.Y * sy) * perInch, r.Width * sx * perInch, r.Height * sy * perInch);
            foreach (CanvasItem item in CanvasItems) item.Draw(g, map, sy, atPoint);
        }

        public object Clone()
        {
            Page p = (Page)MemberwiseClone();
            p.CanvasItems = new CanvasItemCollection();
            p.CanvasItems.AddRange(CanvasItems);
            return p;
        }

        public void Dispose() { }
    }

    public class PagesCollection : IEnumerable
    {
        private readonly List<Page> m_pages = new List<Page>();
        public int Count { get { return m_pages.Count; } }
        public Page this[int index] { get { return m_pages[index]; } }
        public void Add(Page page) { m_pages.Add(page); }
        public void Insert(int index, Page page) { m_pages.Insert(index, page); }
        public void AddRange(Page[] pages) { m_pages.AddRange(pages); }
        public void AddRange(PagesCollection pages) { m_pages.AddRange(pages.m_pages.ToArray()); }
        public bool Contains(Page page) { return m_pages.Contains(page); }
        public int IndexOf(Page page) { return m_pages.IndexOf(page); }
        public void RemoveAt(int index) { m_pages.RemoveAt(index); }
        public void Clear() { m_pages.Clear(); }
        public IEnumerator GetEnumerator() { return m_pages.ToArray().GetEnumerator(); }
    }

    /// <summary>The printer a document prints on; an empty name is the machine's default printer.</summary>
    public class Printer
    {
        private System.Drawing.Printing.PageSettings m_page_settings;
        public string PrinterName { get; set; } = "";
        public System.Drawing.Printing.PageSettings DefaultPageSettings
        {
            get
            {
                if (m_page_settings == null) m_page_settings = new System.Drawing.Printing.PageSettings();
                return m_page_settings;
            }
            set { m_page_settings = value; }
        }
        internal bool HasPageSettings { get { return m_page_settings != null; } }
        internal bool HasPrinterSettings { get { return m_printer_settings != null; } }
        /// <summary>The copies to print; the printer is PrinterName.</summary>
        public PrinterSettings PrinterSettings
        {
            get { return m_printer_settings ?? (m_printer_settings = new PrinterSettings()); }
        }
        private PrinterSettings m_printer_settings;
        /// <summary>Drops the page settings, so the next print takes the printer's own.</summary>
        public void Reinitialize() { m_page_settings = null; }
    }

    public class Document : IDisposable
    {
        public string Name { get; set; }
        public PagesCollection Pages { get; } = new PagesCollection();
        public BookmarksCollection Bookmarks { get; } = new BookmarksCollection();
        public Printer Printer { get; } = new Printer();
        /// <summary>
        /// This is only stored: the stub always keeps every page in memory and never writes a
        /// cache, whereas in ActiveReports a true value makes the document cache its pages on disk.
        /// </summary>
        public bool CacheToDisk { get; set; }
        public string CacheToDiskLocation { get; set; }

        public Document() : this("") { }
        public Document(string name) { Name = name; }

        public void Dispose() { }

        public void Save(string fileName)
        {
            using (FileStream f = File.Create(fileName)) Save(f, RdfFormat.Enhanced);
        }
        public void Save(Stream stream, RdfFormat format) { Save(stream, format, SaveOptions.None); }
        /// <summary>
        /// The same XML is written for either format, and the format is named only in an attribute,
        /// where ActiveReports writes its binary RDF layout.
        /// </summary>
        public void Save(Stream stream, RdfFormat format, SaveOptions options)
        {
            Stream target = (options & SaveOptions.Compress) != 0 ? new GZipStream(stream, CompressionMode.Compress, true) : stream;
            XmlWriter w = XmlWriter.Create(target, new XmlWriterSettings { CloseOutput = false });
            w.WriteStartElement("Document");
            w.WriteAttributeString("Name", Name ?? "");
            w.WriteAttributeString("Format", format.ToString());
            foreach (Page p in Pages)
            {
                w.WriteStartElement("Page");
                w.WriteAttributeString("Width", p.Width.ToString(CultureInfo.InvariantCulture));
                w.WriteAttributeString("Height", p.Height.ToString(CultureInfo.InvariantCulture));
                w.WriteAttributeString("Orientation", p.Orientation.ToString());
                foreach (CanvasItem item in p.CanvasItems) item.Write(w);
                w.WriteEndElement();
            }
            w.WriteEndElement();
            w.Close();
            if (target != stream) target.Close();
        }

        /// <summary>Reads pages saved by Save, compressed or not.</summary>
        public void Load(Stream stream)
        {
            MemoryStream ms = new MemoryStream();
            stream.CopyTo(ms);
            ms.Position = 0;
            Stream source = ms.Length > 1 && ms.GetBuffer()[0] == 0x1f && ms.GetBuffer()[1] == 0x8b ? (Stream)new GZipStream(ms, CompressionMode.Decompress) : ms;
            XmlDocument xml = new XmlDocument();
            xml.Load(source);
            Name = xml.DocumentElement.GetAttribute("Name");
            Pages.Clear();
            foreach (XmlElement pe in xml.DocumentElement.SelectNodes("Page"))
            {
                Page p = new Page
                {
                    Width = float.Parse(pe.GetAttribute("Width"), CultureInfo.InvariantCulture),
                    Height = float.Parse(pe.GetAttribute("Height"), CultureInfo.InvariantCulture),
                    Orientation = (PageOrientation)Enum.Parse(typeof(PageOrientation), pe.GetAttribute("Orientation")),
                };
                foreach (XmlElement ie in pe.SelectNodes("*"))
                {
                    if (ie.Name == "Text") p.CanvasItems.Add(DrawText2.Read(ie));
                    else p.CanvasItems.Add(new DrawImageItem(Image.FromStream(new MemoryStream(Convert.FromBase64String(ie.InnerText))), CanvasItem.ReadBounds(ie)));
                }
                Pages.Add(p);
            }
        }

        /// <summary>
        /// Prints every page on Printer; with showPrintDialog the user picks the printer first
        /// and may cancel.
        /// </summary>
        public void Print(bool showPrintDialog, bool showPrintProgressDialog, bool usePrintingThread)
        {
            using (PrintDocument pd = new PrintDocument())
            {
                pd.DocumentName = Name;
                if (!string.IsNullOrEmpty(Printer.PrinterName)) pd.PrinterSettings.PrinterName = Printer.PrinterName;
                if (Printer.HasPageSettings) pd.DefaultPageSettings = Printer.DefaultPageSettings;
                if (Printer.HasPrinterSettings) pd.PrinterSettings.Copies = Printer.PrinterSettings.Copies;
                if (showPrintDialog)
                    using (PrintDialog dlg = new PrintDialog { Document = pd, UseEXDialog = true })
                        if (dlg.ShowDialog() != DialogResult.OK) return;
                int index = 0;
                pd.PrintPage += (s, e) =>
                {
                    if (index < Pages.Count)
                    {
                        // A printer's Display unit is a hundredth of an inch.
                        Page p = Pages[index++];
                        e.Graphics.PageUnit = GraphicsUnit.Display;
                        p.Draw(e.Graphics, new RectangleF(0, 0, p.Width, p.Height), 100, true);
                    }
                    e.HasMorePages = index < Pages.Count;
                };
                pd.Print();
            }
        }
    }
}
