// Stand-in for the ActiveReports 6 report engine (DataDynamics.ActiveReports): the .rpx layout.
// LoadLayout and SaveLayout read and write this XML form, so a saved layout loads back the same:
// <ActiveReport PrintWidth UserData ShowParameterUI>
//   <PageSettings PaperKind PaperWidth PaperHeight Left Right Top Bottom Orientation/>
//   <DataSource Type="XML" FileURL RecordsetPattern/> or <DataSource Type="SQL"|"OLEDB"
//     ConnectionString CommandTimeout>query</DataSource>
//   <Parameters><Parameter Key Value Prompt/></Parameters>  <Fields><Field Name Formula/></Fields>
//   <Sections><Section Type Name Height Visible CanGrow DataField>
//     <Control Type="AR.Field|AR.Label|AR.RichTextBox|AR.Picture|AR.SubReport" Name Left Top
//       Width Height DataField Tag Visible Text|Caption ... /></Section></Sections>
//   <Script>C# code</Script>
// </ActiveReport>
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Xml;
using DataDynamics.ActiveReports.DataSources;

namespace DataDynamics.ActiveReports
{
    public partial class ActiveReport
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private static readonly Dictionary<string, Type> s_section_types = new Dictionary<string, Type>
        {
            { "ReportHeader", typeof(ReportHeader) }, { "ReportFooter", typeof(ReportFooter) },
            { "PageHeader", typeof(PageHeader) }, { "PageFooter", typeof(PageFooter) },
            { "GroupHeader", typeof(GroupHeader) }, { "GroupFooter", typeof(GroupFooter) },
            { "Detail", typeof(Detail) },
        };
        private static readonly Dictionary<string, Type> s_control_types = new Dictionary<string, Type>
        {
            { "AR.Field", typeof(TextBox) }, { "AR.Label", typeof(Label) }, { "AR.RichTextBox", typeof(RichTextBox) },
            { "AR.Picture", typeof(Picture) }, { "AR.SubReport", typeof(SubReport) },
        };

        /// <summary>
        /// Only this XmlReader overload exists in this stub; the real ActiveReport also offers
        /// LoadLayout overloads that take a file name or a Stream.
        /// </summary>
        public void LoadLayout(XmlReader reader)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(reader);
            XmlElement root = xml.DocumentElement;
            if (root == null || root.Name != "ActiveReport")
                throw new DataDynamics.ActiveReports.Exceptions.ReportException("Not a report layout: the root element must be ActiveReport.");
            Sections.Clear();
            Parameters.Clear();
            Fields.Clear();
            DataSource = null;
            Script = "";
            PrintWidth = Float(root, "PrintWidth", 6.5f);
            UserData = root.HasAttribute("UserData") ? root.GetAttribute("UserData") : null;
            ShowParameterUI = Bool(root, "ShowParameterUI", true);
            foreach (XmlElement e in root.ChildNodes.Elements())
            {
                switch (e.Name)
                {
                    case "PageSettings":
                        PageSettings.PaperKind = (System.Drawing.Printing.PaperKind)Enum.Parse(typeof(System.Drawing.Printing.PaperKind), Str(e, "PaperKind", "Letter"));
                        PageSettings.PaperWidth = Float(e, "PaperWidth", 8.5f);
                        PageSettings.PaperHeight = Float(e, "PaperHeight", 11f);
                        PageSettings.Margins.Left = Float(e, "Left", 1);
                        PageSettings.Margins.Right = Float(e, "Right", 1);
                        PageSettings.Margins.Top = Float(e, "Top", 1);
                        PageSettings.Margins.Bottom = Float(e, "Bottom", 1);
                        PageSettings.Orientation = (Document.PageOrientation)Enum.Parse(typeof(Document.PageOrientation), Str(e, "Orientation", "Portrait"));
                        break;
                    case "DataSource":
                        string type = Str(e, "Type", "");
                        if (type == "XML")
                            DataSource = new XMLDataSource { FileURL = Str(e, "FileURL", null), RecordsetPattern = Str(e, "RecordsetPattern", null) };
                        else if (type == "SQL" || type == "OLEDB")
                        {
                            SqlDBDataSource ds = type == "SQL" ? new SqlDBDataSource() : new OleDBDataSource();
                            ds.ConnectionString = Str(e, "ConnectionString", "");
                            ds.CommandTimeout = (int)Float(e, "CommandTimeout", 30);
                            ds.SQL = e.InnerText;
                            DataSource = ds;
                        }
                        break;
                    case "Parameters":
                        foreach (XmlElement p in e.ChildNodes.Elements())
                            Parameters.Add(new Parameter { Key = Str(p, "Key", ""), Value = Str(p, "Value", ""), Prompt = Str(p, "Prompt", "") });
                        break;
                    case "Fields":
                        foreach (XmlElement f in e.ChildNodes.Elements())
                            Fields.Add(new Field(Str(f, "Name", "")) { Formula = Str(f, "Formula", null) });
                        break;
                    case "Sections":
                        foreach (XmlElement s in e.ChildNodes.Elements())
                            Sections.Add(LoadSection(s));
                        break;
                    case "Script":
                        Script = e.InnerText;
                        break;
                }
            }
            IsDirty = false;
        }

        private static Section LoadSection(XmlElement e)
        {
            Type t;
            if (!s_section_types.TryGetValue(Str(e, "Type", ""), out t))
                throw new DataDynamics.ActiveReports.Exceptions.ReportException("Unknown section type " + Str(e, "Type", ""));
            Section s = (Section)Activator.CreateInstance(t);
            s.Name = Str(e, "Name", null);
            s.Height = Float(e, "Height", 0.25f);
            s.Visible = Bool(e, "Visible", true);
            s.CanGrow = Bool(e, "CanGrow", true);
            if (s is GroupHeader) ((GroupHeader)s).DataField = Str(e, "DataField", null);
            foreach (XmlElement c in e.ChildNodes.Elements())
            {
                Type ct;
                // Elements that are not Control elements, and controls whose Type is not in
                // s_control_types, are dropped without an error in this stub. The real report
                // engine also has line, shape and check box controls, which it loads as well.
                if (c.Name != "Control" || !s_control_types.TryGetValue(Str(c, "Type", ""), out ct)) continue;
                ARControl control = (ARControl)Activator.CreateInstance(ct);
                control.Name = Str(c, "Name", null);
                control.Left = Float(c, "Left", 0);
                control.Top = Float(c, "Top", 0);
                control.Width = Float(c, "Width", 1);
                control.Height = Float(c, "Height", 0.2f);
                control.DataField = Str(c, "DataField", null);
                control.Tag = Str(c, "Tag", null);
                control.Visible = Bool(c, "Visible", true);
                TextControl t2 = control as TextControl;
                if (t2 != null)
                {
                    t2.Text = Str(c, t2 is Label ? "Caption" : "Text", "");
                    t2.Font = new Font(Str(c, "FontName", "Arial"), Float(c, "FontSize", 10f), (FontStyle)Enum.Parse(typeof(FontStyle), Str(c, "FontStyle", "Regular")));
                    t2.ForeColor = ColorTranslator.FromHtml(Str(c, "ForeColor", "Black"));
                    t2.BackColor = ColorTranslator.FromHtml(Str(c, "BackColor", "Transparent"));
                    t2.Alignment = (TextAlignment)Enum.Parse(typeof(TextAlignment), Str(c, "Alignment", "Left"));
                    t2.VerticalAlignment = (VerticalTextAlignment)Enum.Parse(typeof(VerticalTextAlignment), Str(c, "VerticalAlignment", "Top"));
                    t2.CanGrow = Bool(c, "CanGrow", true);
                    t2.CanShrink = Bool(c, "CanShrink", false);
                    t2.Multiline = Bool(c, "Multiline", true);
                    t2.OutputFormat = Str(c, "OutputFormat", null);
                    if (t2 is RichTextBox) ((RichTextBox)t2).RTF = Str(c, "RTF", "");
                }
                Picture pic = control as Picture;
                if (pic != null)
                {
                    string image = Str(c, "Image", "");
                    if (image.Length > 0) pic.Image = Image.FromStream(new MemoryStream(Convert.FromBase64String(image)));
                    pic.SizeMode = (SizeModes)Enum.Parse(typeof(SizeModes), Str(c, "SizeMode", "Clip"));
                    pic.PictureAlignment = (PictureAlignment)Enum.Parse(typeof(PictureAlignment), Str(c, "PictureAlignment", "TopLeft"));
                }
                if (control is SubReport) ((SubReport)control).ReportName = Str(c, "ReportName", null);
                s.Controls.Add(control);
            }
            return s;
        }

        public void SaveLayout(XmlWriter w)
        {
            w.WriteStartDocument();
            w.WriteStartElement("ActiveReport");
            w.WriteAttributeString("PrintWidth", PrintWidth.ToString(Inv));
            if (UserData is string) w.WriteAttributeString("UserData", (string)UserData);
            w.WriteAttributeString("ShowParameterUI", ShowParameterUI.ToString());
            w.WriteStartElement("PageSettings");
            w.WriteAttributeString("PaperKind", PageSettings.PaperKind.ToString());
            w.WriteAttributeString("PaperWidth", PageSettings.PaperWidth.ToString(Inv));
            w.WriteAttributeString("PaperHeight", PageSettings.PaperHeight.ToString(Inv));
            w.WriteAttributeString("Left", PageSettings.Margins.Left.ToString(Inv));
            w.WriteAttributeString("Right", PageSettings.Margins.Right.ToString(Inv));
            w.WriteAttributeString("Top", PageSettings.Margins.Top.ToString(Inv));
            w.WriteAttributeString("Bottom", PageSettings.Margins.Bottom.ToString(Inv));
            w.WriteAttributeString("Orientation", PageSettings.Orientation.ToString());
            w.WriteEndElement();
            if (DataSource is XMLDataSource)
            {
                w.WriteStartElement("DataSource");
                w.WriteAttributeString("Type", "XML");
                Attr(w, "FileURL", ((XMLDataSource)DataSource).FileURL);
                Attr(w, "RecordsetPattern", ((XMLDataSource)DataSource).RecordsetPattern);
                w.WriteEndElement();
            }
            else if (DataSource is SqlDBDataSource)
            {
                SqlDBDataSource ds = (SqlDBDataSource)DataSource;
                w.WriteStartElement("DataSource");
                w.WriteAttributeString("Type", ds is OleDBDataSource ? "OLEDB" : "SQL");
                Attr(w, "ConnectionString", ds.ConnectionString);
                w.WriteAttributeString("CommandTimeout", ds.CommandTimeout.ToString(Inv));
                w.WriteCData(ds.SQL ?? "");
                w.WriteEndElement();
            }
            w.WriteStartElement("Parameters");
            foreach (Parameter p in Parameters)
            {
                w.WriteStartElement("Parameter");
                Attr(w, "Key", p.Key);
                Attr(w, "Value", p.Value);
                Attr(w, "Prompt", p.Prompt);
                w.WriteEndElement();
            }
            w.WriteEndElement();
            w.WriteStartElement("Fields");
            foreach (Field f in Fields)
            {
                if (string.IsNullOrEmpty(f.Formula)) continue;
                w.WriteStartElement("Field");
                Attr(w, "Name", f.Name);
                Attr(w, "Formula", f.Formula);
                w.WriteEndElement();
            }
            w.WriteEndElement();
            w.WriteStartElement("Sections");
            foreach (Section s in Sections)
            {
                w.WriteStartElement("Section");
                w.WriteAttributeString("Type", s.GetType().Name);
                Attr(w, "Name", s.Name);
                w.WriteAttributeString("Height", s.Height.ToString(Inv));
                w.WriteAttributeString("Visible", s.Visible.ToString());
                w.WriteAttributeString("CanGrow", s.CanGrow.ToString());
                if (s is GroupHeader) Attr(w, "DataField", ((GroupHeader)s).DataField);
                foreach (ARControl c in s.Controls)
                    SaveControl(w, c);
                w.WriteEndElement();
            }
            w.WriteEndElement();
            w.WriteStartElement("Script");
            w.WriteCData(Script ?? "");
            w.WriteEndElement();
            w.WriteEndElement();
            w.WriteEndDocument();
            w.Flush();
        }

        private static void SaveControl(XmlWriter w, ARControl c)
        {
            string type = null;
            foreach (var kv in s_control_types) if (kv.Value == c.GetType()) type = kv.Key;
            if (type == null) return;
            w.WriteStartElement("Control");
            w.WriteAttributeString("Type", type);
            Attr(w, "Name", c.Name);
            w.WriteAttributeString("Left", c.Left.ToString(Inv));
            w.WriteAttributeString("Top", c.Top.ToString(Inv));
            w.WriteAttributeString("Width", c.Width.ToString(Inv));
            w.WriteAttributeString("Height", c.Height.ToString(Inv));
            Attr(w, "DataField", c.DataField);
            if (c.Tag != null) Attr(w, "Tag", c.Tag.ToString());
            w.WriteAttributeString("Visible", c.Visible.ToString());
            TextControl t = c as TextControl;
            if (t != null)
            {
                Attr(w, t is Label ? "Caption" : "Text", t.Text);
                Attr(w, "FontName", t.Font.Name);
                w.WriteAttributeString("FontSize", t.Font.Size.ToString(Inv));
                w.WriteAttributeString("FontStyle", t.Font.Style.ToString());
                Attr(w, "ForeColor", ColorTranslator.ToHtml(t.ForeColor));
                Attr(w, "BackColor", t.BackColor.A == 0 ? "Transparent" : ColorTranslator.ToHtml(t.BackColor));
                w.WriteAttributeString("Alignment", t.Alignment.ToString());
                w.WriteAttributeString("VerticalAlignment", t.VerticalAlignment.ToString());
                w.WriteAttributeString("CanGrow", t.CanGrow.ToString());
                w.WriteAttributeString("CanShrink", t.CanShrink.ToString());
                w.WriteAttributeString("Multiline", t.Multiline.ToString());
                Attr(w, "OutputFormat", t.OutputFormat);
                if (t is RichTextBox) Attr(w, "RTF", ((RichTextBox)t).RTF);
            }
            Picture pic = c as Picture;
            if (pic != null)
            {
                if (pic.Image != null)
                {
                    MemoryStream ms = new MemoryStream();
                    new Bitmap(pic.Image).Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    w.WriteAttributeString("Image", Convert.ToBase64String(ms.ToArray()));
                }
                w.WriteAttributeString("SizeMode", pic.SizeMode.ToString());
                w.WriteAttributeString("PictureAlignment", pic.PictureAlignment.ToString());
            }
            if (c is SubReport) Attr(w, "ReportName", ((SubReport)c).ReportName);
            w.WriteEndElement();
        }

        private static void Attr(XmlWriter w, string name, string value)
        {
            if (value != null) w.WriteAttributeString(name, value);
        }
        private static string Str(XmlElement e, string name, string dflt)
        {
            return e.HasAttribute(name) ? e.GetAttribute(name) : dflt;
        }
        private static float Float(XmlElement e, string name, float dflt)
        {
            return e.HasAttribute(name) ? float.Parse(e.GetAttribute(name), Inv) : dflt;
        }
        private static bool Bool(XmlElement e, string name, bool dflt)
        {
            return e.HasAttribute(name) ? bool.Parse(e.GetAttribute(name)) : dflt;
        }
    }

    internal static class XmlExtensions
    {
        public static IEnumerable<XmlElement> Elements(this XmlNodeList nodes)
        {
            foreach (XmlNode n in nodes) if (n is XmlElement) yield return (XmlElement)n;
        }
    }
}
