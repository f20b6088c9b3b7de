/*
 * Formats numbers as text for WPF bindings and parses text back into numbers. It works both as an
 * IValueConverter and as a markup extension that returns itself, so it can be written inline in
 * XAML. Doubles are scaled by the multiplier of DefaultPrefix before formatting, and PrefixedValue
 * inputs use their scaled value when their prefix is valid. ConvertBack parses strings into a
 * double or a PrefixedValue through NumberConvert, and a null format is passed to NumberConvert as
 * an empty string.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using System.Globalization;
using GaltaVan.Util;

namespace GaltaVan.Mvvm
{
    public class NumberConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Set only by the constructor; a null format is passed on as an empty string.
        /// </summary>
        private string format;

        public NumberConverter()
        {
        }

        public NumberConverter(string format)
        {
            this.format = format;
        }

        public char DefaultPrefix { get; set; }

        #region IValueConverter Members

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Object targets are accepted along with string; any other target type throws.
            if (targetType != typeof(string) && targetType != typeof(object))
                throw new ArgumentException("NumberConverter can only convert to string.");

            // A null source is shown as an empty string.
            if (value == null) return string.Empty;

            if (value is double d)
            {
                Prefix p = Prefix.FromChar(this.DefaultPrefix);
                // A valid prefix other than None multiplies the value by its Multiplier before
                // formatting.
                if (p.Valid && p != Prefix.None)
                {
                    d *= p.Multiplier;
                }

                if (format != null && format.Contains('p'))
                {
                    d *= 1;
                }

                return NumberConvert.DoubleToString(d, format ?? string.Empty, culture);
            }
            else if (value is PrefixedValue prefixedValue)
            {
                // A PrefixedValue with no value is shown as an empty string.
                if (prefixedValue.Value == null)
                    return string.Empty;

                // With a valid prefix the scaled value is formatted, otherwise the raw value is
                // used.
                if (prefixedValue.Prefix.Valid)
                {
                    return NumberConvert.DoubleToString(prefixedValue.ScaledValue.Value, format ?? string.Empty, culture);
                }
                
                return NumberConvert.DoubleToString(prefixedValue.Value.Value, format ?? string.Empty, culture);
            }
            // Values of any other type are shown with ToString.
            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string str = value != null ? value.ToString() : string.Empty;

            // Both double and nullable double targets get a double. With a valid DefaultPrefix the
            // culture-aware prefix overload is used and its Value is returned; otherwise the
            // string is parsed as a plain number.
            if (targetType == typeof(double) || targetType == typeof(double ?))
            {
                Prefix p = Prefix.FromChar(this.DefaultPrefix);
                if (p.Valid)
                    return NumberConvert.StringToDouble(str, p, (Unit)null, culture).Value;
                else
                    return NumberConvert.StringToDouble(str, NumberType.Number);
            }
            else if (targetType == typeof(PrefixedValue))
            {
                // The prefix will be extracted from the string
                return NumberConvert.StringToDouble(str, Prefix.Undefined, (Unit)null, culture);
            }

            // Targets other than double, double? and PrefixedValue throw.
            throw new ArgumentException("NumberConverter can only convert string to double .");
        }

        #endregion
        #endregion


        #region MarkupExtension Members

        /// <summary>
        /// Returning this makes the instance created in XAML the converter that the binding uses.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        #endregion
    }
}
