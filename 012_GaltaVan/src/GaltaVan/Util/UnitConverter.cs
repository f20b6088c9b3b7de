using System;
using System.ComponentModel;
using System.Globalization;

namespace GaltaVan.Util
{
    /// <summary>
    /// Reads a <see cref="Unit"/> from its unit string (as <see cref="Unit.Create(string)"/>) and writes it back as its symbol.
    /// </summary>
    public class UnitConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string str = value as string;
            if (str != null)
                return Unit.Create(str.Trim());
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Unit)
                return ((Unit)value).ToString();
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
