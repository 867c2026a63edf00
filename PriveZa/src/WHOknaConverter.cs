/*
 * Supplies the text choices and text conversions for editing report and WHOkna objects in a
 * property grid. DataFieldConverter lists the field names of the report reached through the edited
 * instance. WymiarowaniaConverter and KoloryConverter map enum values to fixed Polish labels by
 * position. WHOknaConverter limits the properties shown for an object to those carrying
 * PokazujAttr. PointFConverter edits a PointF by routing it through the framework's SizeF text
 * converter.
 */
using System;
using System.ComponentModel;
using WHOknaAutomation.Raporter;

namespace PriveZa
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class DataFieldConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
        /// <summary>
        /// Returning false lets the user type a name that is not in the list.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {           
            // If Fields is null or any step below throws, this one-element array with a null entry
            // is what gets returned.
            string[] ret = new string[1];
            try
            {
                // The edited instance must implement IGetDesigner; if it does not, the cast throws
                // and the empty catch below absorbs it.
                if (((IGetDesigner)(context.Instance)).Designer.Report.Fields != null)
                {
                    ret = new string[((IGetDesigner)(context.Instance)).Designer.Report.Fields.Count];                
                    int ii = 0;
                    // Fills the array in the report's field order, so the dropdown follows the
                    // same order.
                    foreach (DataDynamics.ActiveReports.Field field in ((IGetDesigner)(context.Instance)).Designer.Report.Fields)
                    {
                        ret[ii++] = field.Name;
                    }
                }
            }
            catch (Exception)
            {
            }
            return new TypeConverter.StandardValuesCollection(ret);
        }        
    }
    [System.Runtime.InteropServices.ComVisible(false)]
    public class WymiarowaniaConverter : EnumConverter
    {        
        /// <summary>
        /// The order of these labels is the mapping: the label at index n stands for the enum value
        /// whose integer is n, so reordering or inserting labels changes which value each label
        /// means.
        /// </summary>
        private static StandardValuesCollection defaultRelations = new StandardValuesCollection(new string[] {
            "bez wymiarowań",
            "tylko główne",
            "tylko łaczniki",
            "główne+łaczniki",
            "wszystkie",
            "główne+łaczniki+słupki w ościeżnicy"});

        public WymiarowaniaConverter() : base(typeof(ERodzajWym))
        {
            
        }       
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
        /// <summary>
        /// True restricts the grid to these labels, so ConvertFrom normally receives one of them.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;         
        }
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {                        
            return defaultRelations;
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object enumeration,Type destinationType)
        {
            // A request for the enum's own type returns the value unchanged; any other destination
            // gets the label.
            if (enumeration.GetType().Equals(destinationType))
            {
                return enumeration;
            }
             
            // Indexes by the integer value, so a value of 2 yields the third label, "tylko
            // łaczniki".
            return defaultRelations[(int)enumeration]; 
        }
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object str)
        {
            int ii = 0;
            // Scans the labels with a running index; a match at position 3 ("główne+łaczniki")
            // returns the enum value whose integer is 3.
            foreach (string p in defaultRelations)
            {
                if (p == (string)str)
                    return (ERodzajWym)ii;
                ++ii;
            }
            // Text matching no label falls back to eWszystkie.
            return ERodzajWym.eWszystkie;
        }  
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public class KoloryConverter : EnumConverter
    {
        /// <summary>
        /// As in WymiarowaniaConverter, each label's index is the integer of the ESposobKolorowania
        /// value it names.
        /// </summary>
        private static StandardValuesCollection defaultRelations = new StandardValuesCollection(new string[] {
            "bez kolorów",
            "kolory z bazy",
            "według typu",
            "default"});

        public KoloryConverter() : base(typeof(ESposobKolorowania))
        {
            
        }       
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;         
        }
        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {                        
            return defaultRelations;
        }
      
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object enumeration,Type destinationType)
        {
            if (enumeration.GetType().Equals(destinationType))
            {
                return enumeration;
            }
                              
            return defaultRelations[(int)enumeration]; 
        }
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object str)
        {
            int ii = 0;
            foreach (string p in defaultRelations)
            {
                if (p == (string)str)
                    return (ESposobKolorowania)ii;
                ++ii;
            }
            // Text matching no label falls back to eMono.
            return ESposobKolorowania.eMono;
        }  
    }
 
    /// <summary>
    /// Atrybut, oznaczający własność, która ma być pokazywana w designerze
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PokazujAttr : System.Attribute
    {
        public PokazujAttr()
        {
        }
    }

    /// <summary>
    /// Atrybut, oznaczający własność, która powinna być protokołowana w trakcie designowania
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class NagrywajAttr : System.Attribute
    {
        public NagrywajAttr()
        {
        }
    }

    /// <summary>
    /// Konwerter składowych obiektów typu WHOkna do postaci umożliwiającej przypisanie atrybutu
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class WHOknaConverter : TypeConverter
    {
        public WHOknaConverter()
        {
        }
        /// <summary>
        /// The attribute array passed in by the caller is ignored; filtering always uses
        /// PokazujAttr instead.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context,object val,System.Attribute[] unused)
        {
            // With this filter, TypeDescriptor returns only the properties of val that carry
            // PokazujAttr, so unmarked properties stay hidden in the designer.
            System.Attribute[] attrs = {new PokazujAttr()};
            return TypeDescriptor.GetProperties(val,attrs);
        }
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
    }

    /// <summary>
    /// Edits a PointF as the text "x, y", read and written as SizeFConverter reads and writes a
    /// SizeF.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PointFConverter : TypeConverter
    {
        /// <summary>
        /// One shared, stateless SizeFConverter does all the parsing and formatting for every
        /// instance.
        /// </summary>
        static readonly System.Drawing.SizeFConverter s_size = new System.Drawing.SizeFConverter();

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return s_size.CanConvertFrom(context, sourceType);
        }
        /// <summary>
        /// X is taken from Width and Y from Height; for example, "3, 4" parses to SizeF(3, 4) and
        /// becomes PointF(3, 4).
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            System.Drawing.SizeF s = (System.Drawing.SizeF)s_size.ConvertFrom(context, culture, value);
            return new System.Drawing.PointF(s.Width, s.Height);
        }
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // Only a PointF is turned into a SizeF first; any other value goes to SizeFConverter
            // unchanged.
            if (value is System.Drawing.PointF)
                value = new System.Drawing.SizeF(((System.Drawing.PointF)value).X, ((System.Drawing.PointF)value).Y);
            return s_size.ConvertTo(context, culture, value, destinationType);
        }
    }

}
