/*
 * WPF value converter that maps a grid row object to a boolean: InstanceEntry rows yield their
 * IsUnreachable flag and any other value yields false. ConvertBack returns its input unchanged.
 */
using System;
using System.Windows;
using System.Windows.Data;
using GaltaVan.Profiler.Memory.Presenters;

namespace GaltaVan.NetMemProfiler.Views
{
    public sealed class RowToUnreachableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is InstanceEntry instanceSetEnttry)
                return instanceSetEnttry.IsUnreachable;
            else
                return false;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
