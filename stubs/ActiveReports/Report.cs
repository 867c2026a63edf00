// Stand-in for the ActiveReports 6 report engine (DataDynamics.ActiveReports), which no registry
// serves. Only the types and members that PriveZa calls are here, written from those calls.
// This file: the report's object model (sections, controls, fields, parameters, page settings).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;

namespace DataDynamics.ActiveReports
{
    public enum TextAlignment { Left, Right, Center, Justify }
    public enum VerticalTextAlignment { Top, Middle, Bottom }
    public enum PictureAlignment { TopLeft, TopRight, Center, BottomLeft, BottomRight }
    public enum SizeModes { Clip, Stretch, Zoom }

    /// <summary>A named collection: the string indexer gives null for an unknown name.</summary>
    public abstract class NamedCollection<T> : IEnumerable where T : class
    {
        protected readonly List<T> m_items = new List<T>();
        protected abstract string NameOf(T item);
        public int Count { get { return m_items.Count; } }
        public T this[int index] { get { return m_items[index]; } }
        public T this[string name]
        {
            get
            {
                foreach (T item in m_items)
                    if (string.Equals(NameOf(item), name, StringComparison.OrdinalIgnoreCase)) return item;
                return null;
            }
        }
        public virtual void Add(T item) { m_items.Add(item); }
        public void Remove(T item) { m_items.Remove(item); }
        public void Clear() { m_items.Clear(); }
        public int IndexOf(T item) { return m_items.IndexOf(item); }
        public IEnumerator GetEnumerator() { return m_items.ToArray().GetEnumerator(); }
    }

    public class Field
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public string Formula { get; set; }
        public Field() { }
        public Field(string name) { Name = name; }
    }

    public class FieldCollection : NamedCollection<Field>
    {
        protected override string NameOf(Field f) { return f.Name; }
        public Field Add(string name)
        {
            Field f = this[name];
            if (f == null) { f = new Field(name); Add(f); }
            return f;
        }
    }

    public class Parameter
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string Prompt { get; set; }
        public bool PromptUser { get; set; }
    }

    public class ParameterCollection : NamedCollection<Parameter>
    {
        protected override string NameOf(Parameter p) { return p.Key; }
    }

    public class Margins
    {
        public float Left { get; set; } = 1;
        public float Right { get; set; } = 1;
        public float Top { get; set; } = 1;
        public float Bottom { get; set; } = 1;
    }

    /// <summary>Paper and margins in inches.</summary>
    public class PageSettings
    {
        public PaperKind PaperKind { get; set; } = PaperKind.Letter;
        public float PaperWidth { get; set; } = 8.5f;
        public float PaperHeight { get; set; } = 11f;
        public Margins Margins { get; } = new Margins();
        public Document.PageOrientation Orientation { get; set; } = Document.PageOrientation.Portrait;
    }

    /// <summary>Base of every report control; positions and sizes are in inches.</summary>
    public abstract class ARControl : System.ComponentModel.Component
    {
        public string Name { get; set; }
        public object Tag { get; set; }
        public string DataField { get; set; }
        public bool Visible { get; set; } = true;
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public object Parent { get; internal set; }

        public PointF Location
        {
            get { return new PointF(Left, Top); }
            set { Left = value.X; Top = value.Y; }
        }
        public SizeF Size
        {
            get { return new SizeF(Width, Height); }
            set { Width = value.Width; Height = value.Height; }
        }
        public RectangleF Bounds { get { return new RectangleF(Left, Top, Width, Height); } }

        public void SetBounds(RectangleF r) { Location = r.Location; Size = r.Size; }

        /// <summary>Moves the control to the end of its section, so it is drawn last.</summary>
        public void BringToFront()
        {
            Section s = Parent as Section;
            if (s == null) return;
            s.Controls.Remove(this);
            s.Controls.Add(this);
        }
    }

    public abstract class TextControl : ARControl
    {
        public string Text { get; set; } = "";
        public Font Font { get; set; } = new Font("Arial", 10f);
        public Color ForeColor { get; set; } = Color.Black;
        public Color BackColor { get; set; } = Color.Transparent;
        public TextAlignment Alignment { get; set; }
        public VerticalTextAlignment VerticalAlignment { get; set; }
        public bool CanGrow { get; set; } = true;
        public bool CanShrink { get; set; }
        public bool Multiline { get; set; } = true;
        /// <summary>.NET format string applied to a bound value, e.g. "0.00".</summary>
        public string OutputFormat { get; set; }
    }

    public class TextBox : TextControl { }

    public class Label : TextControl { }

    public class RichTextBox : TextControl
    {
        private string m_rtf = "";
        public string RTF
        {
            get { return m_rtf; }
            set { m_rtf = value ?? ""; Text = RtfText.ToPlain(m_rtf); }
        }
    }

    public class Picture : ARControl
    {
        public Image Image { get; set; }
        public PictureAlignment PictureAlignment { get; set; }
        public SizeModes SizeMode { get; set; }
        public void ResetImage() { Image = null; }
    }

    public class SubReport : ARControl
    {
        public string ReportName { get; set; }
        public ActiveReport Report { get; set; }
    }

    public class ControlCollection : NamedCollection<ARControl>
    {
        private readonly Section m_owner;
        public ControlCollection(Section owner) { m_owner = owner; }
        protected override string NameOf(ARControl c) { return c.Name; }
        public override void Add(ARControl c) { c.Parent = m_owner; base.Add(c); }
    }

    public abstract class Section
    {
        public string Name { get; set; }
        public float Height { get; set; } = 0.25f;
        public bool Visible { get; set; } = true;
        public bool CanGrow { get; set; } = true;
        public ControlCollection Controls { get; }
        /// <summary>
        /// Format is the only section event in this stub; real ActiveReports sections also raise
        /// BeforePrint and AfterPrint.
        /// </summary>
        public event EventHandler Format;

        protected Section() { Controls = new ControlCollection(this); }

        internal void OnFormat() { if (Format != null) Format(this, EventArgs.Empty); }
    }

    public class ReportHeader : Section { }
    public class ReportFooter : Section { }
    public class PageHeader : Section { }
    public class PageFooter : Section { }
    public class Detail : Section { }
    public class GroupHeader : Section
    {
        /// <summary>A field name, or "=" and an expression; a new value starts a new group.</summary>
        public string DataField { get; set; }
    }
    public class GroupFooter : Section { }

    public class SectionCollection : NamedCollection<Section>
    {
        protected override string NameOf(Section s) { return s.Name; }
    }
}
