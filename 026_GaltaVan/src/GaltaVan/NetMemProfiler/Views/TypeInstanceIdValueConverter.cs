/*
 * Converts between TypeInstanceId or uint values and text for WPF bindings: Convert formats an id
 * as a string, and ConvertBack parses text into a uint or TypeInstanceId. Both pass null and
 * values already of the target type straight through. Pairs they don't handle throw
 * NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.Views
{
    public class TypeInstanceIdValueConverter : IValueConverter
    {
        public TypeInstanceIdValueConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value.GetType().Equals(targetType))
            {
                return value;
            }

            // Set from either a TypeInstanceId or a raw uint, which gets wrapped; any other value
            // type leaves it empty and reaches the throw.
            var typeInstanceId = default(TypeInstanceId?);

            if (value is TypeInstanceId typeInstanceIdValue)
            {
                typeInstanceId = typeInstanceIdValue;
            }
            else if (value is uint uintValue)
            {
                typeInstanceId = new TypeInstanceId(uintValue);
            }

            if (typeInstanceId.HasValue)
            {
                if (typeof(string).Equals(targetType))
                {
                    return typeInstanceId.Value.ToString("", culture);
                }
                if (typeof(TypeInstanceId).Equals(targetType))
                {
                    return value;
                }
            }

            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value.GetType().Equals(targetType))
            {
                return value;
            }

            if (typeof(uint).Equals(targetType) || typeof(TypeInstanceId).Equals(targetType))
            {
                if (value is string stringValue)
                {
                    // Only one leading '#' is dropped, so "#1,234" parses like "1,234".
                    if (stringValue.StartsWith("#"))
                    {
                        stringValue = stringValue.Substring(1);
                    }

                    // Surrounding white space and the culture's group separator are accepted, but
                    // a sign or decimals are not; with en-US, " 1,234 " gives 1234.
                    if (uint.TryParse(stringValue, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowThousands,
                        culture, out var uintValue))
                    {
                        return typeof(uint).Equals(targetType) ? (object)uintValue : new TypeInstanceId(uintValue);
                    }

                    // Unparsable text gives null instead of an exception.
                    return null;
                }
            }

            throw new NotSupportedException();
        }
    }
}
