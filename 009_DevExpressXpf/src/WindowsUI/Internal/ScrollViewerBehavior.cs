/*
 * Attached HorizontalOffset and VerticalOffset properties that let a binding or setter drive a
 * ScrollViewer's scroll position. Each change callback scrolls the target to the new value. On
 * elements other than a ScrollViewer the value is stored but has no effect. Both properties
 * default to 0.
 */
using DevExpress.Xpf.WindowsUI.Base;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.WindowsUI.Internal {
    internal class ScrollViewerBehavior {
        public static DependencyProperty HorizontalOffsetProperty;

        public static DependencyProperty VerticalOffsetProperty;

        static ScrollViewerBehavior() {
            var registrator = new DependencyPropertyRegistrator<ScrollViewerBehavior>();
            registrator.RegisterAttached("HorizontalOffset", ref HorizontalOffsetProperty, 0d, OnHorizontalOffsetChanged);
            registrator.RegisterAttached("VerticalOffset", ref VerticalOffsetProperty, 0d, OnVerticalOffsetChanged);
        }

        /// <summary>
        /// The accessors take a FrameworkElement, while the change callbacks accept any
        /// DependencyObject.
        /// </summary>
        public static void SetHorizontalOffset(FrameworkElement target, double value) {
            target.SetValue(HorizontalOffsetProperty, value);
        }

        public static double GetHorizontalOffset(FrameworkElement target) {
            return (double)target.GetValue(HorizontalOffsetProperty);
        }

        /// <summary>
        /// This runs only when the stored value changes, and user scrolling never writes back to
        /// it. Setting the same offset again after the user has scrolled away therefore does not
        /// re-scroll.
        /// </summary>
        private static void OnHorizontalOffsetChanged(DependencyObject target, DependencyPropertyChangedEventArgs e) {
            ScrollViewer scroll = target as ScrollViewer;
            if (scroll != null) {
                scroll.ScrollToHorizontalOffset((double)e.NewValue);
            }
        }

        public static void SetVerticalOffset(FrameworkElement target, double value) {
            target.SetValue(VerticalOffsetProperty, value);
        }

        public static double GetVerticalOffset(FrameworkElement target) {
            return (double)target.GetValue(VerticalOffsetProperty);
        }

        /// <summary>
        /// Mirrors the horizontal callback. An unchanged value does not re-scroll, and
        /// non-ScrollViewer targets are ignored.
        /// </summary>
        private static void OnVerticalOffsetChanged(DependencyObject target, DependencyPropertyChangedEventArgs e) {
            ScrollViewer scroll = target as ScrollViewer;
            if (scroll != null) {
                scroll.ScrollToVerticalOffset((double)e.NewValue);
            }
        }
    }
}
