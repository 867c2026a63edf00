/*
 * Wraps an ActiveReports RichTextBox in an object whose attributed properties a property grid
 * edits, and supplies the converter that shows ERodzajNotatki values as text. Appearance and
 * layout properties forward to the wrapped control and fall back to fixed defaults when it is
 * null. The data field, document field, kind, position type and tag live only in the wrapper.
 * SectionFormatHandler clones a wrapper per record and reads those values to fetch the note's RTF.
 */
using System;
using System.ComponentModel;
using DataDynamics.ActiveReports;
using DataDynamics.ActiveReports.Design;
using System.Drawing;
using System.Windows;
using WHOknaAutomation;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;

namespace PriveZa
{
	[DefaultProperty( "RodzajNotatki"),
	 ComVisible( false )]

	public class WHNotatka : IGetDesigner
	{
		protected RichTextBox m_textbox   = null;
		private   Designer    m_designer  = null;
		private   string      m_DataField = null;
		private   object      m_Tag       = null;
		private   ERodzajNotatki m_RodzajNotatki = ERodzajNotatki.eStopka;
		private   int         m_TypNotatkiPozycji = 0;
		private   string      m_DocField  = "SrcDoc";

		public WHNotatka( RichTextBox tb, Designer d )
		{
			m_textbox  = tb;
			m_designer = d;
		}

		/// <summary>
		/// Drops references on finalization; Tag is cleared through the virtual property setter.
		/// </summary>
		~WHNotatka()
		{
			m_designer = null;
			m_textbox  = null;
			Tag        = null;
		}

		/// <summary>
		/// All copies share one try block, so an exception in any setter silently stops the
		/// remaining assignments, leaving the later properties at their previous values.
		/// </summary>
		internal void Clone( WHNotatka src )
		{
			try
			{
				BackColor          = src.BackColor;
				CanGrow            = src.CanGrow;
				CanShrink          = src.CanShrink;
				Multiline          = src.Multiline;
				Visible            = src.Visible;
				// The raw m_DataField is copied because the DataField getter returns an empty
				// string for every kind but ePozycja, which would lose the stored name.
				DataField          = src.m_DataField;
				DocumentField      = src.DocumentField;
				Tag                = src.Tag;
				Name               = src.Name;
				Location           = src.Location;
				Size               = src.Size;
				RodzajNotatki      = src.RodzajNotatki;
				TypNotatkiPozycji  = src.TypNotatkiPozycji;
			}
			catch( Exception )
			{ }
		}

		[TypeConverter("System.Drawing.ColorConverter"),
		Category( "Appearance"),
		PokazujAttr
		]
		public virtual Color BackColor
		{
			// With no wrapped control, getters return fixed defaults (Transparent here, true,
			// "noname" or Empty elsewhere) and setters do nothing.
			get
			{
				if( m_textbox == null )
				{
					return Color.Transparent;
				}
				return m_textbox.BackColor;
			}
			set
			{
				if( m_textbox != null )
				{
					m_textbox.BackColor = value;
				}
			}
		}

		[TypeConverter("System.ComponentModel.BooleanConverter"),
		Category( "Behavior"),
		PokazujAttr
		]
		public virtual bool CanGrow
		{
			get
			{
				if( m_textbox == null )
				{
					return true;
				}
				return m_textbox.CanGrow;
			}
			set
			{
				if( m_textbox != null )
				{
					m_textbox.CanGrow = value;
				}
			}
		}

		[TypeConverter("System.ComponentModel.BooleanConverter"),
		Category( "Behavior"),
		PokazujAttr
		]
		public virtual bool CanShrink
		{
			get
			{
				if( m_textbox == null )
				{
					return true;
				}
				return m_textbox.CanShrink;
			}
			set
			{
				if( m_textbox != null )
				{
					m_textbox.CanShrink = value;
				}
			}
		}

		[TypeConverter("System.ComponentModel.BooleanConverter"),
		Category( "Behavior"),
		PokazujAttr
		]
		public virtual bool Multiline
		{
			get
			{
				if( m_textbox == null )
				{
					return true;
				}
				return m_textbox.Multiline;
			}
			set
			{
				if( m_textbox != null )
				{
					m_textbox.Multiline = value;
				}
			}
		}

		[TypeConverter("System.ComponentModel.BooleanConverter"),
		Category( "Behavior"),
		PokazujAttr
		]
		public virtual bool Visible
		{
			get
			{
				if( m_textbox == null )
				{
					return true;
				}
				return m_textbox.Visible;
			}
			set
			{
				if( m_textbox != null )
				{
					m_textbox.Visible = value;
				}
			}
		}

		[Category( "Data" ),
		PokazujAttr,
		NagrywajAttr,
		TypeConverter( "PriveZa.DataFieldConverter" )]
		public virtual string DataField
		{
			// Non-position notes report an empty DataField even when a name is stored, so only
			// ePozycja notes read a position number from the record.
			get
			{
				if( m_RodzajNotatki != ERodzajNotatki.ePozycja )
				{
					return "";
				}
				return m_DataField;
			}
			set
			{
				m_DataField = value;
			}
		}

		[Category( "Data" ),
		PokazujAttr,
		NagrywajAttr,
		TypeConverter( "PriveZa.DataFieldConverter" )]
		public virtual string DocumentField
		{
			get
			{
				return m_DocField;
			}
			// A null assignment is ignored, so the field keeps its previous name, initially
			// "SrcDoc".
			set
			{
				if( value != null )
				{
					m_DocField = value;
				}
			}
		}

		[Category( "Data" ),
		TypeConverter("System.ComponentModel.StringConverter"),
		PokazujAttr,
		NagrywajAttr
		]
		public virtual object  Tag
		{
			get
			{
				return m_Tag;
			}
			set
			{
				m_Tag = value;
			}
		}

		[Category( "Design" ),
		PokazujAttr
		]
		public virtual string Name
		{
			get
			{
				if( m_textbox == null)
				{
					return "noname";
				}
				return m_textbox.Name;
			}
			set
			{
				if( m_textbox != null )
				{
					m_textbox.Name = value;
				}
			}	
		}


		[Category( "Layout" ),
		TypeConverter( "PriveZa.PointFConverter" ),
		PokazujAttr
		]
		public virtual PointF Location
		{
			get
			{
				if( m_textbox == null)
				{
					return PointF.Empty;
				}
				return m_textbox.Location;
			}
			set
			{
				if( m_textbox != null )
				{
					m_textbox.Location = value;
				}
			}
		}

		[Category( "Layout" ),
		TypeConverter( "System.Drawing.SizeFConverter" ),
		PokazujAttr
		]
		public virtual SizeF Size
		{
			get
			{
				if( m_textbox == null)
				{
					return SizeF.Empty;
				}
				return m_textbox.Size;
			}
			set
			{
				if( m_textbox != null )
				{
					m_textbox.Size = value;
				}
			}
		}

		[Category( "Appearance" ),
		PokazujAttr,
		NagrywajAttr
		]
		[TypeConverter( "PriveZa.RodzajNotatkiConverter" )]
		public virtual ERodzajNotatki RodzajNotatki
		{
			get
			{
				return m_RodzajNotatki;
			}
			set
			{
				m_RodzajNotatki = value;
			}
		}

		/// <summary>
		/// Only the low 8 bits are used when SectionFormatHandler packs this value into the GetRTF
		/// selector.
		/// </summary>
		[Category( "Appearance" ),
		PokazujAttr,
		NagrywajAttr
		]
		public virtual int TypNotatkiPozycji
		{
			get
			{
				return m_TypNotatkiPozycji;
			}
			set
			{
				m_TypNotatkiPozycji = value;
			}
		}

		/// <summary>
		/// Implements IGetDesigner and is hidden from the property grid.
		/// </summary>
		[Browsable(false)]
		public Designer Designer
		{
			get
			{
				return m_designer;
			}
		}

		public static int s_cnt = 1;
	}

	/// <summary>
	/// Limits the property grid to the four fixed display strings, because both
	/// GetStandardValuesSupported and GetStandardValuesExclusive return true.
	/// </summary>
	[ComVisible(false)]
	public class RodzajNotatkiConverter : System.ComponentModel.EnumConverter
	{
		public RodzajNotatkiConverter() : base( typeof( ERodzajNotatki ))
		{
		}

		public override bool GetStandardValuesSupported( ITypeDescriptorContext context ) {     
			return true;
		}

		public override bool GetStandardValuesExclusive( ITypeDescriptorContext context ) {
			return true;
		}
 
		public override TypeConverter.StandardValuesCollection GetStandardValues( ITypeDescriptorContext context ) {
			return defaultRelations;
		}

		public override object ConvertTo( ITypeDescriptorContext context, 
			System.Globalization.CultureInfo culture, 
			object enumeration, 
			Type destinationType) {
	                
			// If the destination is the enum type, the value is returned unchanged; otherwise its
			// integer value indexes defaultRelations, so eDokument (2) shows "Notatka dokumentu".
			if( enumeration.GetType().Equals( destinationType )) {
				return enumeration;
			}
			return defaultRelations[(int)enumeration];
		}

		public override object ConvertFrom( ITypeDescriptorContext context, 
			System.Globalization.CultureInfo culture, 
			object str ) {

			// Matches the exact display string by position, so "Stopka" gives eStopka; an unknown
			// string gives ePozycja, and a non-string input throws InvalidCastException.
			int i = 0;
			foreach( string st in defaultRelations ) {
				if( st == (string)str ) {
					return (ERodzajNotatki)i;
				}
				i++;
			}
			return ERodzajNotatki.ePozycja;
		}

		/// <summary>
		/// The order must follow the enum's numeric values 0 to 3, since both conversions use the
		/// array position as the enum value.
		/// </summary>
		static TypeConverter.StandardValuesCollection defaultRelations =
			new TypeConverter.StandardValuesCollection(new string[] 
				{ "Stopka", "Nagłówek", "Notatka dokumentu", "Notatka pozycji" });
	}


}
