/*
 * Two WPF value converters for `Orientation` and a behavior that only holds a reference to a
 * `WinUIDialogWindow` through a dependency property. The converters are stateless and independent
 * of each other; neither reads the converter parameter or culture.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using DevExpress.Mvvm.UI.Interactivity;

namespace DevExpress.Xpf.WindowsUI.Internal {
    [ValueConversion(typeof(Orientation), typeof(Orientation))]
    public class OrientationInvertConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // The unboxing cast throws if the value is not an `Orientation`, such as null. Any
            // value other than Horizontal yields Horizontal.
            var orientation = (Orientation)value;
            if(orientation == Orientation.Horizontal)
                return Orientation.Vertical;
            return Orientation.Horizontal;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return value;
        }
    }
    public class OrientationToVisibilityConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // Horizontal makes the target visible and Vertical collapses it. `ConvertBack` returns
            // `UnsetValue`, so a two-way binding never writes back to the source.
            return (Orientation)value == Orientation.Horizontal ? Visibility.Visible : Visibility.Collapsed;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return DependencyProperty.UnsetValue;
        }
    }
    public class WindowStorage : Behavior<FrameworkElement> {
        /// <summary>
        /// Defaults to null. The behavior adds no logic of its own, so attaching it just gives an
        /// element a bindable place to keep a dialog window reference.
        /// </summary>
        public static readonly DependencyProperty WindowProperty = DependencyProperty.Register("Window", typeof(WinUIDialogWindow), typeof(WindowStorage),new PropertyMetadata(null));
        public WinUIDialogWindow Window {
            get { return (WinUIDialogWindow)GetValue(WindowProperty); }
            set { SetValue(WindowProperty, value); }
        }
    }
}
