/*
 * Formats the first bound value with the second as its format string, using the binding's culture.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace GaltaVan.Mvvm
{
    /// <summary>
    /// Multi-value converter that takes an <see cref="IFormattable"/> and a format
    /// string as <see cref="String"/> and returns a <see cref="String"/>.
    /// </summary>
    public class StringFormatConverter : IMultiValueConverter
    {
        /// <summary>
        /// Shared instance for x:Static use.
        /// </summary>
        public static readonly StringFormatConverter Default = new StringFormatConverter();

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than exactly two values, or a non-null first value that is not
            // IFormattable, throws ArgumentException. A second value that is not a string passes a
            // null format, meaning the general format. Example: 3.14159 and "F2" under the
            // invariant culture give "3.14".
            if (values != null && values.Length == 2)
            {
                if (values[0] == null) return null;
                IFormattable formattable = values[0] as IFormattable;
                string formatString = values[1] as string;

                if (formattable != null)
                    return formattable.ToString(formatString, culture);
            }

            throw new ArgumentException();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
