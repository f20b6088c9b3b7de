/*
 * Maps a details sub-view value to the label text shown before its selector, for one-way bindings
 * only.
 */
using System;
using System.Windows.Data;
using System.Globalization;

using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.Mvvm
{
    [ValueConversion(typeof(DetailsSubView), typeof(string))]
    public class SubViewItemLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            if (value is DetailsSubView)
            {
                switch ((DetailsSubView)value)
                {
                    case DetailsSubView.Filters:
                        return "Filter:";
                    case DetailsSubView.Resources:
                        return "Resource:";
                    case DetailsSubView.Types:                        
                        return "Type:";
                }
            }

            // Reached for null, for values that are not DetailsSubView, and for any enum value
            // without a case above, so adding a sub-view needs a new label here.
            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: converting a label back always throws.
            throw new NotSupportedException();
        }
    }
}
