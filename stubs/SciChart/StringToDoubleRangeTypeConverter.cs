// Stand-in for SciChart's StringToDoubleRangeTypeConverter: reads and writes a DoubleRange as text.
using System;
using System.ComponentModel;
using System.Globalization;
using SciChart.Data.Model;

namespace SciChart.Charting.Common.Databinding
{
    /// <summary>Reads a DoubleRange from "min,max" (invariant culture) and writes it back the same way.</summary>
    public class StringToDoubleRangeTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) =>
            sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                string[] parts = text.Split(',');
                if (parts.Length != 2)
                    throw new FormatException("A range is written as \"min,max\": " + text);
                return new DoubleRange(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is DoubleRange range)
                return range.Min.ToString(CultureInfo.InvariantCulture) + "," + range.Max.ToString(CultureInfo.InvariantCulture);
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
