/*
 * One-way converter that reports whether a row is a ResourceInstanceEntry marked as associated
 * memory.
 */
using DevExpress.AccessibleNames;
using GaltaVan.NetMemProfiler.ViewModels;
using System;
using System.Globalization;
using System.Windows.Data;

namespace GaltaVan.NetMemProfiler.Views
{
    public class ResourceInstanceRowConverter : IValueConverter
    {
        public ResourceInstanceRowConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, or any object that is not a ResourceInstanceEntry, yields false.
            return ((value as ResourceInstanceEntry)?.IsAssociatedMemory) ?? false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion back is not supported.
            throw new NotSupportedException();
        }
    }
}
