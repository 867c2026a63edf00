// Stand-in for the ActiveReports 6 report engine: paging. Each formatted section becomes a band
// (its height and items); a main report's bands are stacked onto pages between the page header
// and footer, with a new page when a band no longer fits; a sub-report's bands go into its
// parent's section.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using DataDynamics.ActiveReports.Document;

namespace DataDynamics.ActiveReports
{
    internal class Band
    {
        public float Height;
        public List<CanvasItem> Items = new List<CanvasItem>();
    }

    internal interface IBandSink
    {
        void SetPageSections(Section pageHeader, Section pageFooter);
        void Add(Band band);
    }

    /// <summary>A sub-report's bands; it has no pages of its own.</summary>
    internal class BandList : IBandSink
    {
        public readonly List<Band> Bands = new List<Band>();
        public void SetPageSections(Section pageHeader, Section pageFooter) { }
        public void Add(Band band) { if (band != null) Bands.Add(band); }
    }

    internal class Pager : IBandSink
    {
        private readonly ActiveReport m_report;
        private readonly DataDynamics.ActiveReports.Document.Document m_document;
        private Section m_header, m_footer;
        private Page m_page;
        private float m_y;
        private bool m_page_has_bands;

        public Pager(ActiveReport report, DataDynamics.ActiveReports.Document.Document document)
        {
            m_report = report;
            m_document = document;
        }

        private PageSettings Settings { get { return m_report.PageSettings; } }
        private float Bottom
        {
            get { return Settings.PaperHeight - Settings.Margins.Bottom - (m_footer != null && m_footer.Visible ? m_footer.Height : 0); }
        }

        public void SetPageSections(Section pageHeader, Section pageFooter)
        {
            m_header = pageHeader;
            m_footer = pageFooter;
        }

        public void Add(Band band)
        {
            if (band == null) return;
            // In this stub a band starts a new page only when it no longer fits above the footer.
            // Real ActiveReports sections also have NewPage and KeepTogether settings that control
            // page breaks, and this stub has neither.
            if (m_page == null || (m_page_has_bands && m_y + band.Height > Bottom)) NewPage();
            Place(band, m_y);
            m_y += band.Height;
            m_page_has_bands = true;
        }

        private void Place(Band band, float y)
        {
            foreach (CanvasItem item in band.Items)
                m_page.CanvasItems.Add(item.Moved(Settings.Margins.Left, y));
        }

        private void NewPage()
        {
            EndPage();
            m_page = new Page { Width = Settings.PaperWidth, Height = Settings.PaperHeight, Orientation = Settings.Orientation };
            m_page.Margins.Left = Settings.Margins.Left;
            m_page.Margins.Right = Settings.Margins.Right;
            m_page.Margins.Top = Settings.Margins.Top;
            m_page.Margins.Bottom = Settings.Margins.Bottom;
            m_document.Pages.Add(m_page);
            m_y = Settings.Margins.Top;
            m_page_has_bands = false;
            Band header = m_report.LayOut(m_header);
            if (header != null)
            {
                Place(header, m_y);
                m_y += header.Height;
            }
        }

        private void EndPage()
        {
            if (m_page == null) return;
            Band footer = m_report.LayOut(m_footer);
            if (footer != null) Place(footer, Settings.PaperHeight - Settings.Margins.Bottom - footer.Height);
        }

        public void Finish() { EndPage(); }
    }

    internal static class TextLayout
    {
        /// <summary>The height, in inches, that the text needs at that width.</summary>
        public static float Height(string text, Font font, float width)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            using (Bitmap b = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(b))
            {
                g.PageUnit = GraphicsUnit.Pixel;
                float dpi = g.DpiY;
                return g.MeasureString(text, font, (int)Math.Max(1, width * dpi)).Height / dpi;
            }
        }
    }

    /// <summary>The plain text of RTF: groups of fonts, colours, styles and info are skipped.</summary>
    internal static class RtfText
    {
        public static string ToPlain(string rtf)
        {
            if (string.IsNullOrEmpty(rtf) || !rtf.TrimStart().StartsWith("{\\rtf")) return rtf ?? "";
            StringBuilder sb = new StringBuilder();
            Stack<bool> skip = new Stack<bool>();
            bool skipping = false;
            Regex token = new Regex(@"\\([a-z]+)(-?\d+)? ?|\\'([0-9a-fA-F]{2})|\\([^a-z])|([{}])|\r?\n|([^\\{}\r\n]+)");
            foreach (Match m in token.Matches(rtf))
            {
                if (m.Groups[5].Success)
                {
                    if (m.Value == "{") skip.Push(skipping);
                    else if (skip.Count > 0) skipping = skip.Pop();
                    continue;
                }
                if (m.Groups[4].Success)
                {
                    if (m.Groups[4].Value == "*") skipping = true;
                    else if (!skipping && m.Groups[4].Value != "\n") sb.Append(m.Groups[4].Value == "~" ? " " : m.Groups[4].Value);
                    continue;
                }
                if (m.Groups[1].Success)
                {
                    string word = m.Groups[1].Value;
                    if (word == "fonttbl" || word == "colortbl" || word == "stylesheet" || word == "info" || word == "pict") skipping = true;
                    else if (!skipping && (word == "par" || word == "line")) sb.Append('\n');
                    else if (!skipping && word == "tab") sb.Append('\t');
                    else if (!skipping && word == "u" && m.Groups[2].Success) sb.Append((char)(short)int.Parse(m.Groups[2].Value));
                    continue;
                }
                if (skipping) continue;
                if (m.Groups[3].Success) sb.Append(Encoding.Default.GetString(new[] { Convert.ToByte(m.Groups[3].Value, 16) }));
                else if (m.Groups[6].Success) sb.Append(m.Groups[6].Value);
            }
            return sb.ToString().TrimEnd('\n');
        }
    }
}
