/*
 * Fills an ActiveReports Picture control's image with a drawing fetched from a COM automation
 * document, or with a placeholder picture when rendering for the designer. Render reads the
 * settings held in the properties below and packs them into a pen code and a bit-flag word. It
 * then either draws straight into an enhanced metafile through GetDrawing or, when a marker
 * TextBox is attached, queues a DrawTuple on the frmDesigner for later drawing. That frmDesigner
 * supplies the reference device context, its DPI, the automation document and the queue. A static
 * lock keeps Render calls from interleaving on them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.InteropServices;
using DataDynamics.ActiveReports;
using DataDynamics.ActiveReports.Document;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using WHOknaAutomation;

namespace PriveZa
{
  /// <summary>
  /// Settings and rendering logic for one picture control. Name, Location and Size are read from
  /// and written to the picture itself, so they are not stored here.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  [System.ComponentModel.TypeConverter(typeof(WHOknaConverter))]
  public class WHOkno : IGetDesigner, IDisposable
  {
    /// <summary>
    /// Static, so one lock serialises Render across every instance, which all share the designer's
    /// reference device context and automation document.
    /// </summary>
    internal static System.Object s_lock_helper = String.Empty;
    /// <summary>
    /// Source of the reference device context, its DPI, the automation document, the designer form
    /// and the draw queue. Dispose drops it, after which Render returns early.
    /// </summary>
    internal frmDesigner m_designer;
    /// <summary>
    /// A weak reference, so this object does not keep the picture alive. Every use checks IsAlive
    /// and falls back to a neutral value when the picture has been collected.
    /// </summary>
    internal System.WeakReference m_parent;
    /// <summary>
    /// Identifies what to draw. Render does nothing when it is null or only whitespace, since
    /// TrimEnd with an empty array trims whitespace.
    /// </summary>
    internal String m_guid;
    /// <summary>
    /// Zero is treated as unset: SetSrcDoc is skipped, and nothing is queued for a marker TextBox.
    /// </summary>
    internal int m_srcdoc;
    /// <summary>
    /// When set, Render queues the drawing instead of producing it, and this TextBox's Text names
    /// the queued entry. Clone shares the reference rather than copying it.
    /// </summary>
    internal DataDynamics.ActiveReports.TextBox m_fake;
    private ESposobKolorowania m_kolory;
    private bool m_proporcje;
    private bool m_pozycja_laczenia;
    private bool m_zoom;
    private bool m_extRect;
    private bool m_onlySizes;
    private bool m_onlyPositions;
    /// <summary>
    /// Passed unchanged into each queued DrawTuple together with m_posGuid.
    /// </summary>
    internal String m_bizApp = "";
    internal System.Guid m_posGuid = System.Guid.Empty;
    internal static Dictionary<String, System.WeakReference> s_image_cache = new Dictionary<string, System.WeakReference>();

    [System.ComponentModel.Category("Data")]
    [NagrywajAttr()]
    [PokazujAttr()]
    [System.ComponentModel.TypeConverter("System.ComponentModel.StringConverter")]
    public Object Tag;
    public enum ERenderContext
    {
      eDesigner = 0,
      eViewer = 1
    }
    /// <summary>
    /// eDesigner makes Render draw only the placeholder picture. The default, eViewer, requests the
    /// real drawing.
    /// </summary>
    public ERenderContext RenderContext = ERenderContext.eViewer;
    #region Implementacja

    /// <summary>
    /// Frees GDI handles. Render uses it for the HFONT made by Font.ToHfont, which the garbage
    /// collector does not release.
    /// </summary>
    [DllImport("gdi32")]
    public static extern bool DeleteObject(System.IntPtr hObject);


    public WHOkno(DataDynamics.ActiveReports.Picture parent, frmDesigner designer)
    {
      m_parent = new WeakReference(parent);
      m_designer = designer;
    }

    /// <summary>
    /// Runs only if Dispose() was not called, since Dispose() suppresses finalisation.
    /// </summary>
    ~WHOkno()
    {
      this.Dispose(false);
    }

    /// <summary>
    /// Disposes both owned fonts and drops every reference, so afterwards Render returns early and
    /// Name falls back to "noname".
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (m_font != null)
      {
        m_font.Dispose();
        m_font = null;
      }
      if (m_fake_font != null)
      {
        m_fake_font.Dispose();
        m_fake_font = null;
      }
      m_designer = null;
      m_parent = null;
      Tag = null;
      m_fake = null;
    }
    /// <summary>
    /// Copies every setting of src onto this instance. The font is cloned because this object
    /// disposes its own font when the Font property is replaced or when it is disposed. Name,
    /// Location and Size are written to this instance's picture. An exception ends the copy at that
    /// property: earlier assignments stay in place and the exception is dropped.
    /// </summary>
    internal void Clone(WHOkno src)
    {
      if (src != null)
      {
        try
        {
          Wymiarowania = src.Wymiarowania;
          Kolory = src.Kolory;
          Laczenia = src.Laczenia;
          Labels = src.Labels;
          Proporcje = src.Proporcje;
          PozycjaLaczenia = src.PozycjaLaczenia;
          DataField = src.DataField;
          DocumentField = src.DocumentField;
          Tag = src.Tag;
          Name = src.Name;
          Location = src.Location;
          Size = src.Size;
          PenStyle = src.PenStyle;
          PenWidth = src.PenWidth;
          Font = (System.Drawing.Font)src.Font.Clone();
          m_fake = src.m_fake;
          AltWymiarowanie = src.AltWymiarowanie;
          ExtRect = src.ExtRect;
          OnlySizes = src.OnlySizes;
          OnlyPositions = src.OnlyPositions;
          SelectedGuid = src.SelectedGuid;
        }
        catch (System.Exception e)
        {
        }
      }
    }

    /// <summary>
    /// Builds the designer's placeholder bitmap at the picture's pixel size. For a 300 px width,
    /// delta is 20, so the green frame is inset to x 20 with width 260, and the panes are inset a
    /// further 14 to x 34 with width 232. With a gap of 14, each pane is 102 px wide: the left
    /// starts at 34 and the right at 164.
    /// </summary>
    private void DrawFakeWindow()
    {
      DataDynamics.ActiveReports.Picture parent = m_parent != null && m_parent.IsAlive ? (DataDynamics.ActiveReports.Picture)m_parent.Target : null;
      if (parent == null)
        return;
      int width = (int)(parent.Width * m_designer.m_ref_DpiX);
      int height = (int)(parent.Height * m_designer.m_ref_DpiX);
      // A zero-sized bitmap cannot be created, so an empty picture keeps no image.
      if (width == 0 || height == 0)
        return;
      Bitmap image = new Bitmap(width, height);
      Graphics gr = Graphics.FromImage(image);
      gr.Clear(Color.Blue);
      float delta = width / 15.0f;
      Rectangle rec = new Rectangle(0, 0, width, height);
      rec.Inflate((int)-delta, (int)-delta);
      gr.FillRectangle(Brushes.Green, rec);
      rec.Inflate((int)(-0.7f * delta), (int)(-0.7f * delta));
      int gap = (int)(0.7f * delta);
      gr.FillRectangle(Brushes.Aqua, rec.X, rec.Y, rec.Width / 2f - gap, rec.Height);
      gr.FillRectangle(Brushes.Aqua, rec.X + rec.Width / 2f + gap, rec.Y, rec.Width / 2f - gap, rec.Height);
      gr.FillRectangle(Brushes.Blue, rec.X + rec.Width / 2f - 1, 0, 2, height);
      PointF[] points = new PointF[5];
      points[0] = new PointF(rec.X, rec.Y);
      points[1] = new PointF(rec.X + rec.Width / 2 - gap, rec.Y + rec.Height / 2f);
      points[2] = new PointF(rec.X, rec.Y + rec.Height);
      points[3] = new PointF(rec.X + rec.Width / 4f, rec.Y);
      points[4] = new PointF(rec.X + rec.Width / 2f - gap, rec.Y + rec.Height);
      gr.DrawLines(Pens.Black, points);
      float ypos = 0;
      for (int count = 0; count < 20; count++)
      {
        // rec.Height is an int, so the division truncates. With a pane height of 232 the step is
        // 5, giving 20 lines at 0 to 95 px, which covers the upper half of the right pane.
        ypos = (rec.Height / 40) * count;
        gr.DrawLine(Pens.Black, rec.X + rec.Width / 2f + gap, rec.Y + ypos, rec.X + rec.Width, rec.Y + ypos);
      }
      // Created once and reused on later calls. Dispose releases it.
      if (m_fake_font == null)
      {
        m_fake_font = new Font("Verdana", 16, FontStyle.Bold);
      }
      if (m_fake_font != null)
      {
        StringFormat frmt = new StringFormat();
        frmt.Alignment = StringAlignment.Center;
        frmt.LineAlignment = StringAlignment.Center;
        // The state is saved so the rotation applies only to the caption and not to the black bar
        // drawn afterwards.
        System.Drawing.Drawing2D.GraphicsState state = gr.Save();
        gr.TranslateTransform(width / 2f, height / 2f);
        gr.RotateTransform(45);
        gr.DrawString("EXAMPLE", m_fake_font, Brushes.Black, new PointF(0, 0), frmt);
        gr.Restore(state);
      }
      gr.FillRectangle(Brushes.Black, rec.X + 0.6f * rec.Width / 2, rec.Y + rec.Height / 2f, 0.4f * rec.Width / 2, rec.Height / 30.0f);
      parent.Image = image;
      gr.Dispose();
    }

    public void Render()
    {
      // Everything below uses the shared reference device context and automation document, so the
      // whole body runs under the lock.
      lock (s_lock_helper)
      {
        DataDynamics.ActiveReports.Picture parent = m_parent != null && m_parent.IsAlive ? (DataDynamics.ActiveReports.Picture)m_parent.Target : null;
        Graphics gr = null;
        Image image = null;
        System.IntPtr hdc = IntPtr.Zero;
        System.IO.Stream stream = null;
        // The old image is cleared before any early return, so a picture with no guid or no
        // designer ends up blank rather than stale.
        if (parent != null)
          parent.ResetImage();
        if (RenderContext == ERenderContext.eDesigner)
        {
          DrawFakeWindow();
          return;
        }
        if (m_guid == null || m_guid.TrimEnd(new char[0]) == "")
          return;
        if (m_designer == null || parent == null)
          return;
        try
        {
          if (m_designer.m_doc == null)
          {
            // The automation document is created on first use and then kept on the designer for
            // every later render.
            m_designer.m_doc = (IWHOknaPrintSupport)new CAutomationDocClass();
            if (m_designer.m_doc == null)
              return;
          }
          // Converts the report pen style to an integer code for the automation document. The
          // default Dash gives 1, and any style not listed stays 0.
          int pen_style = 0;
          switch (PenStyle)
          {
            case PenStyles.Transparent: pen_style = 5; break;
            case PenStyles.Solid: pen_style = 0; break;
            case PenStyles.Dash: pen_style = 1; break;
            case PenStyles.Dot: pen_style = 2; break;
            case PenStyles.DashDot: pen_style = 3; break;
            case PenStyles.DashDotDot: pen_style = 4; break;
          }
          // The settings are packed as bits. For example, Proporcje and Labels set with eGłówneWym
          // give 0x00010000 | 0x00080000 | 0x0001 = 0x00090001. The default eWszystkie adds
          // 0x800F.
          int dwFlags = Proporcje ? 0x00010000 : 0;
          if (Laczenia) dwFlags |= 0x00040000;
          if (Labels) dwFlags |= 0x00080000;
          if (PozycjaLaczenia) dwFlags |= 0x00100000;
          switch (Wymiarowania)
          {
            case ERodzajWym.eGłówneWym: dwFlags |= 0x0001; break;
            case ERodzajWym.eSłupkiWym: dwFlags |= 0x0002; break;
            case ERodzajWym.eGłówneSłupkiWym: dwFlags |= 0x0003; break;
            case ERodzajWym.eGłówneŁącznikiSłWOscWym: dwFlags |= 0x8003; break;
            case ERodzajWym.eWszystkie: dwFlags |= 0x800F; break;
            case ERodzajWym.eBrakWym: break;
            default: break;
          }
          Rectangle bounds  =Rectangle.Empty;
          stream = new System.IO.MemoryStream();
          if (m_fake == null)
          {
            // Repeats until a metafile is created. A failure discards the reference context, so
            // the next pass builds a fresh one from a new DummyForm.
            while (true)
            {
              if (m_designer.m_ref_dc == null)
              {
                var dummy_form = new DummyForm();
                m_designer.m_ref_dc = dummy_form.CreateGraphics();
                m_designer.m_ref_DpiX = m_designer.m_ref_dc.DpiX;
                m_designer.m_ref_DpiY = m_designer.m_ref_dc.DpiY;
                m_designer.m_ref_hdc = m_designer.m_ref_dc.GetHdc();
              }
              // Pixel bounds are the picture size times the reference horizontal DPI. A width of
              // 2.0 at 96 DPI gives 192.
              bounds = new Rectangle(0, 0, (int)(parent.Width * m_designer.m_ref_DpiX), (int)(parent.Height * m_designer.m_ref_DpiX));
              try
              {
                // The metafile records into the memory stream and takes its resolution from the
                // reference HDC. It stays null when a marker TextBox is attached, so gr is also
                // null on that path.
                image = new Metafile(stream, m_designer.m_ref_hdc, EmfType.EmfPlusOnly);
                if (image != null)
                  break;

              }
              catch (System.Exception )
              {//HDC to nie hdc z wcześniejszego grafiki
                m_designer.m_ref_dc = null;
              }
            }

          }


          if (image != null)
          {
            gr = Graphics.FromImage(image);
            gr.PageUnit = GraphicsUnit.Pixel;
          }
          else
          {
            gr = null;
          }
          // Without a designer form, the extra flag bits are added and the drawing is only queued.
          // With a designer form, GetDrawing paints into the metafile at once.
          if (m_designer.m_designer_form == null)
          {
            if (AltWymiarowanie)
            {
              dwFlags |= 0x00200000;
            }
            if (ExtRect)
            {
              dwFlags |= 0x00400000;
            }

            if (OnlySizes)
            {
              dwFlags |= 0x00800000;
            }
            if (OnlyPositions)
            {
              dwFlags |= 0x01000000;
            }
            if (m_fake != null)
            {
              // Queued entries use a fixed 96 pixels per unit instead of the reference DPI.
              bounds = new Rectangle(0, 0, (int)(parent.Width * 96), (int)(parent.Height * 96));
              if (m_srcdoc != 0 && m_guid != null && m_guid.Length > 0 && bounds.Width > 0 && bounds.Height > 0)
              {
                m_fake.SetBounds(parent.Bounds);
                // The marker follows the picture's bounds. It is visible only when both the
                // picture and its section are visible.
                m_fake.Visible = parent.Visible && (parent.Parent as Section).Visible;
                if (m_fake.Visible)
                {
                  // The queue count is read before Add, so the text matches the new entry's index:
                  // the first entry is fake_0.
                  m_fake.Text = "fake_" + m_designer.m_image2drawtuple.Count;
                  m_designer.m_image2drawtuple.Add(new DrawTuple(this, m_srcdoc, m_guid, dwFlags, bounds, (int)Kolory, pen_style, PenWidth, AltWymiarowanie, m_bizApp, m_posGuid, SelectedGuid));
                }
                else
                {
                  m_fake.Text = "";
                }
              }
              else
              {
                m_fake.Text = "";
              }
              m_fake.BringToFront();
            }
          }
          else
          {
            // GetDrawing draws through a raw HDC, which must be released before gr is disposed
            // (done in finally).
            hdc = gr.GetHdc();
            if (m_srcdoc != 0)
            {
              m_designer.m_doc.SetSrcDoc(m_srcdoc);
            }
            try
            {
              // A failure to pass the selected guid is ignored, so the drawing still goes ahead.
              if (SelectedGuid != string.Empty)
              {
                m_designer.m_doc.SetSelectedGuid(SelectedGuid);
              }
            }
            catch (Exception )
            {
            }
            // The handle is created for this one call and freed right after it.
            IntPtr hf = Font.ToHfont();
            m_designer.m_doc.GetDrawing(hdc.ToInt32(), m_srcdoc, m_guid, dwFlags, bounds.Left, bounds.Top, bounds.Right, bounds.Bottom, hf.ToInt32(), (int)Kolory, pen_style, PenWidth);
            DeleteObject(hf);
          }
        }
        catch (System.Exception )
        {
        }
        finally
        {
          // Releasing the HDC and then disposing the Graphics completes the metafile recording
          // before it is assigned to the picture below.
          if (gr != null)
          {
            if (hdc != IntPtr.Zero)
            {
              gr.ReleaseHdc(hdc);
            }
            gr.Dispose();
          }
          if (stream != null)
            stream.Close();
        }
        try
        {
          if (image != null)
          {
            // Drawn here, the metafile becomes the picture; a queued drawing leaves it unused.
            if (m_fake == null)
            {
              parent.Image = image;
            }
            else
              image.Dispose();
          }
        }
        catch (Exception )
        {
        }
      }
    }
    #endregion
    #region Implementacja config

    /// <summary>
    /// Selects which dimension bits Render adds to the flag word. The default is eWszystkie.
    /// </summary>
    [PokazujAttr()]
    [System.ComponentModel.Category("Appearance")]
    [System.ComponentModel.TypeConverter("PriveZa.WymiarowaniaConverter")]
    [NagrywajAttr()]
    virtual public ERodzajWym Wymiarowania
    {
      get { return m_Dimensions; }
      set { m_Dimensions = value; }
    }
    private ERodzajWym m_Dimensions = ERodzajWym.eWszystkie;
    private bool m_laczenia = true;
    private bool m_display_labels = true;
    /// <summary>
    /// Defaults for DataField and DocumentField.
    /// </summary>
    protected string m_Field = "Obrazek";
    private string m_DocField = "SrcDoc";

    [System.ComponentModel.Category("Appearance")]
    [System.ComponentModel.TypeConverter("PriveZa.KoloryConverter")]
    [PokazujAttr()]
    [NagrywajAttr()]
    virtual public ESposobKolorowania Kolory
    {
      get { return m_kolory; }
      set { m_kolory = value; }
    }

    [System.ComponentModel.Category("Appearance")]
    [System.ComponentModel.TypeConverter("System.ComponentModel.BooleanConverter")]
    [PokazujAttr()]
    [NagrywajAttr()]
    virtual public bool Laczenia
    {
      get { return m_laczenia; }
      set { m_laczenia = value; }
    }

    [System.ComponentModel.Category("Appearance")]
    [System.ComponentModel.TypeConverter("System.ComponentModel.BooleanConverter")]
    [PokazujAttr()]
    [NagrywajAttr()]
    virtual public bool Proporcje
    {
      get { return m_proporcje; }
      set { m_proporcje = value; }
    }

    [System.ComponentModel.Category("Appearance")]
    [System.ComponentModel.TypeConverter("System.ComponentModel.BooleanConverter")]
    [PokazujAttr()]
    [NagrywajAttr()]
    virtual public bool PozycjaLaczenia
    {
      get { return m_pozycja_laczenia; }
      set { m_pozycja_laczenia = value; }
    }

    [System.ComponentModel.Category("Appearance")]
    [System.ComponentModel.TypeConverter("System.ComponentModel.BooleanConverter")]
    [PokazujAttr()]
    [NagrywajAttr()]
    virtual public bool Zoom
    {
      get { return m_zoom; }
      set { m_zoom = value; }
    }

    [System.ComponentModel.Category("Appearance")]
    [System.ComponentModel.TypeConverter("System.ComponentModel.BooleanConverter")]
    [PokazujAttr()]
    [NagrywajAttr()]
    virtual public bool Labels
    {
      get { return m_display_labels; }
      set { m_display_labels = value; }
    }

    [System.ComponentModel.Category("Appearance")]
    [System.ComponentModel.TypeConverter("System.ComponentModel.BooleanConverter")]
    [System.ComponentModel.Description("Wymiar z zachodzeniem na mur")]
    [PokazujAttr()]
    [NagrywajAttr()]
    virtual public bool ExtRect
    {
      get { return m_extRect; }
      set { m_extRect = value; }
    }

    [System.ComponentModel.Category("Appearance")]
    [System.ComponentModel.TypeConverter("System.ComponentModel.BooleanConverter")]
    [System.ComponentModel.Description("Tylko rozmiary")]
    [PokazujAttr()]
    [NagrywajAttr()]
    virtual public bool OnlySizes
    {
      get { return m_onlySizes; }
      set { m_onlySizes = value; }
    }

    [System.ComponentModel.Category("Appearance")]
    [System.ComponentModel.TypeConverter("System.ComponentModel.BooleanConverter")]
    [System.ComponentModel.Description("Tylko pozycje")]
    [PokazujAttr()]
    [NagrywajAttr()]
    virtual public bool OnlyPositions
    {
      get { return m_onlyPositions; }
      set { m_onlyPositions = value; }
    }

    [System.ComponentModel.Category("Data")]
    [System.ComponentModel.TypeConverter("PriveZa.DataFieldConverter")]
    [PokazujAttr()]
    [NagrywajAttr()]
    virtual public string DataField
    {
      get { return m_Field; }
      set { m_Field = value; }
    }

    [System.ComponentModel.Category("Data")]
    [System.ComponentModel.TypeConverter("PriveZa.DataFieldConverter")]
    [PokazujAttr()]
    [NagrywajAttr()]
    virtual public string SelectedGuid
    {
      get { return m_selected_guid; }
      // A null value is ignored, so the property is never null. Render sends it to the automation
      // document only when it is not empty.
      set
      {
        if (value != null)
        {
          m_selected_guid = value;
        }
      }
    }

    [System.ComponentModel.Category("Data")]
    [System.ComponentModel.TypeConverter("PriveZa.DataFieldConverter")]
    [PokazujAttr()]
    [NagrywajAttr()]
    virtual public string DocumentField
    {
      get { return m_DocField; }
      // A null value is ignored, keeping the previous name, which defaults to SrcDoc.
      set
      {
        if (value != null)
        {
          m_DocField = value;
        }
      }
    }


    [System.ComponentModel.Category("Design")]
    [PokazujAttr()]
    virtual public String Name
    {
      // Returns "noname" when the picture has been collected. Setting the name then does nothing.
      get { DataDynamics.ActiveReports.Picture parent = m_parent != null && m_parent.IsAlive ? (DataDynamics.ActiveReports.Picture)m_parent.Target : null; return (parent != null) ? parent.Name : "noname"; }
      set { DataDynamics.ActiveReports.Picture parent = m_parent != null && m_parent.IsAlive ? (DataDynamics.ActiveReports.Picture)m_parent.Target : null; if (parent != null) parent.Name = value; }
    }

    [System.ComponentModel.Category("Layout")]
    [System.ComponentModel.TypeConverter("PriveZa.PointFConverter")]
    [PokazujAttr()]
    virtual public PointF Location
    {
      // Returns PointF.Empty when the picture has been collected.
      get { DataDynamics.ActiveReports.Picture parent = m_parent != null && m_parent.IsAlive ? (DataDynamics.ActiveReports.Picture)m_parent.Target : null; return (parent != null) ? parent.Location : PointF.Empty; }
      set { DataDynamics.ActiveReports.Picture parent = m_parent != null && m_parent.IsAlive ? (DataDynamics.ActiveReports.Picture)m_parent.Target : null; if (parent != null) parent.Location = value; }
    }

    [System.ComponentModel.Category("Layout")]
    [System.ComponentModel.TypeConverter("System.Drawing.SizeFConverter")]
    [PokazujAttr()]
    virtual public SizeF Size
    {
      // Returns SizeF.Empty when the picture has been collected.
      get { DataDynamics.ActiveReports.Picture parent = m_parent != null && m_parent.IsAlive ? (DataDynamics.ActiveReports.Picture)m_parent.Target : null; return (parent != null) ? parent.Size : SizeF.Empty; }
      set { DataDynamics.ActiveReports.Picture parent = m_parent != null && m_parent.IsAlive ? (DataDynamics.ActiveReports.Picture)m_parent.Target : null; if (parent != null) parent.Size = value; }
    }

    private DataDynamics.ActiveReports.Document.PenStyles m_pen_styles = DataDynamics.ActiveReports.Document.PenStyles.Dash;
    [System.ComponentModel.Category("Appearance")]
    [System.ComponentModel.Description("Określa sposób rysowania symboli okuć")]
    [PokazujAttr()]
    [NagrywajAttr()]
    virtual public DataDynamics.ActiveReports.Document.PenStyles PenStyle
    {
      get { return this.m_pen_styles; }
      set { this.m_pen_styles = value; }
    }

    private int m_pen_width;
    [System.ComponentModel.Category("Appearance")]
    [System.ComponentModel.Description("Grubość linii w .1 mm")]
    [PokazujAttr()]
    [NagrywajAttr()]
    virtual public int PenWidth
    {
      // Passed unchanged to GetDrawing and to queued entries.
      get { return this.m_pen_width; }
      set { this.m_pen_width = value; }
    }

    private System.Drawing.Font m_font;
    private Font m_fake_font;
    [System.ComponentModel.Category("Appearance")]
    [System.ComponentModel.TypeConverter(typeof(System.Drawing.FontConverter))]
    [PokazujAttr()]
    [NagrywajAttr()]
    virtual public System.Drawing.Font Font
    {
      // A default 8.25 pt Arial is created the first time the font is read, so Render and Clone
      // always get a font.
      get
      {
        if (m_font == null)
        {
          m_font = new System.Drawing.Font("Arial", 8.25f, FontStyle.Regular, GraphicsUnit.Point);
        }
        return m_font;
      }
      set
      {
        // This object takes ownership of the assigned font. The previous one is disposed unless
        // the same instance is assigned again.
        if (m_font != null && !Object.ReferenceEquals(m_font, value))
        {
          m_font.Dispose();
        }
        m_font = value;
      }
    }
    [System.ComponentModel.Browsable(false)]
    public DataDynamics.ActiveReports.Design.Designer Designer
    {
      get
      {
        // Null when there is no designer form, the same condition under which Render only queues
        // the drawing.
        if (m_designer == null || m_designer.m_designer_form == null)
          return null;
        return m_designer.m_designer_form.arDesigner;
      }
    }

    #endregion

    #region Public Methods

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// When set, flag bit 0x00200000 is added, but only in the queued path. The value is also
    /// stored in the DrawTuple.
    /// </summary>
    private bool m_alt_wymiarowanie = false;
    [System.ComponentModel.Category("Appearance")]
    [System.ComponentModel.Description("Alternatywne wymiarowanie")]
    [PokazujAttr()]
    [NagrywajAttr()]
    virtual public bool AltWymiarowanie
    {
      get { return this.m_alt_wymiarowanie; }
      set { this.m_alt_wymiarowanie = value; }
    }
    #endregion

    /// <summary>
    /// Starts as an empty string, so Render skips SetSelectedGuid until a value is assigned.
    /// </summary>
    internal String m_selected_guid = "";
  }
}
