/*
 * Converts a bool binding value to Visibility and back through four shared instances. The
 * instances differ in whether a hidden element is Hidden or Collapsed, and in which bool value
 * shows the element.
 */
#region Using Directives

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

#endregion

namespace GaltaVan.Mvvm
{
    /// <summary>
    /// A value converter that converts a boolean to a visibility value. 
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisibilityConverter : IValueConverter
    {
        public static readonly BoolToVisibilityConverter ToHidden = new BoolToVisibilityConverter(Visibility.Hidden, true);
        
        public static readonly BoolToVisibilityConverter ToCollapsed = new BoolToVisibilityConverter(Visibility.Collapsed, true);

        /// <summary>
        /// The inverted instances show the element for false: ToCollapsedInverted maps false to
        /// Visible and true to Collapsed.
        /// </summary>
        public static readonly BoolToVisibilityConverter ToHiddenInverted = new BoolToVisibilityConverter(Visibility.Hidden, false);

        public static readonly BoolToVisibilityConverter ToCollapsedInverted = new BoolToVisibilityConverter(Visibility.Collapsed, false);

        Visibility InvisibleVisibility;
        private bool visibleValue;

        /// <summary>
        /// The constructor is private, so the four static fields are the only instances.
        /// </summary>
        private BoolToVisibilityConverter(Visibility invisibleVisibility, bool visibleValue = true)
        {
            this.InvisibleVisibility = invisibleVisibility;
            this.visibleValue = visibleValue;
        }

        // Convert bool to visibility
        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {
            if (value is bool b)
            {
                return b == visibleValue ? Visibility.Visible : InvisibleVisibility;
            }
            else
            {
                // Null or any non-bool value hides the element.
                return InvisibleVisibility;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            if (value is Visibility v)
            {
                // Hidden and Collapsed both map to !visibleValue, so ToHidden turns Collapsed back
                // into false.
                return v == Visibility.Visible ? visibleValue : !visibleValue;
            }
            else
            {
                // Anything that is not a Visibility gives false, even for the inverted instances.
                return false;
            }
        }
    }
}
