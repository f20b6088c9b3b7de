/*
 * Converts a DetailsSubView value into a caption label such as "Filter:" for display bindings.
 * ConvertBack is unsupported, so only one-way bindings can use it.
 */
using System;
using System.Windows;
using System.Windows.Data;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.Views
{
    public class SubviewToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is DetailsSubView)
            {
                switch ((DetailsSubView)value)
                {
                    case DetailsSubView.Filters:
                        return "Filter:";
                    case DetailsSubView.Types:
                        return "Type:";
                    case DetailsSubView.Resources:
                        return "Resource:";
                }
            }
            // Values that are not DetailsSubView, and DetailsSubView values other than Filters,
            // Types or Resources, reach this line and are returned unchanged rather than replaced
            // by a label.
            return value;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // A two-way binding that tries to write back through this converter throws here.
            throw new NotSupportedException();
        }
    }
}
