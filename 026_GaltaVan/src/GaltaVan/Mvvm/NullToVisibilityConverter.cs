/*
 * Maps whether a binding value is null to a Visibility, with the hidden state and the direction
 * fixed per instance; the parameterless constructor, usable from XAML, gives Hidden for null.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace GaltaVan.Mvvm
{
    /// <summary>
    /// Non-null maps to Visible; null maps to the configured hidden state. When visibleValue
    /// is false the mapping is inverted, so ToHiddenInverted shows only for null.
    /// </summary>
    public class NullToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Private, so the collapsed and inverted variants are reached only through the static
        /// instances below.
        /// </summary>
        private NullToVisibilityConverter(Visibility invisibleVisibility, bool visibleValue = true)
        {
            this.invisibleVisibility = invisibleVisibility;
            this.visibleValue = visibleValue;
        }

        public NullToVisibilityConverter()
        {
            this.invisibleVisibility = Visibility.Hidden;
            this.visibleValue = true;
        }

        /// <summary>
        /// Shared instances for x:Static use; their fields are set only in the constructor.
        /// </summary>
        public static readonly NullToVisibilityConverter ToHidden = new NullToVisibilityConverter(Visibility.Hidden);

        public static readonly NullToVisibilityConverter ToCollapsed = new NullToVisibilityConverter(Visibility.Collapsed);

        public static readonly NullToVisibilityConverter ToHiddenInverted = new NullToVisibilityConverter(Visibility.Hidden, false);

        private Visibility invisibleVisibility;

        private bool visibleValue;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Example: with visibleValue false, a non-null value gives true == false, so the
            // hidden state; null gives false == false, so Visible.
            return (value != null) == visibleValue ? Visibility.Visible : invisibleVisibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
