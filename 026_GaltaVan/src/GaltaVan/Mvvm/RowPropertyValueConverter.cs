using System;
using System.Globalization;
using System.Windows.Data;

namespace GaltaVan.Mvvm
{
    /// <summary>
    /// Converts a row object to the value of its property named by the converter parameter.
    /// </summary>
    public class RowPropertyValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string propertyName = parameter as string;
            if (value == null || string.IsNullOrEmpty(propertyName))
                return null;

            var property = value.GetType().GetProperty(propertyName);
            return property != null ? property.GetValue(value, null) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
