/*
 * Lets a view model close its dialog by binding a bool? to the attached DialogResult property.
 * Each change walks up the element's Parent chain to the first Window and sets that window's
 * DialogResult.
 */
using System.Windows;

namespace GaltaVan.Mvvm
{
    public static class DialogCloser
    {
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached(
                "DialogResult",
                typeof(bool?),
                typeof(DialogCloser),
                new PropertyMetadata(DialogResultChanged));

        private static void DialogResultChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // The search stops silently when the chain reaches a parent that is not a
            // FrameworkElement, and no window is changed.
            for (var target = d as FrameworkElement; target != null; target = target.Parent as FrameworkElement)
            {
                var window = target as Window;
                if (window != null)
                {
                    window.DialogResult = e.NewValue as bool?;
                    return;
                }
            }
        }

        public static void SetDialogResult(FrameworkElement target, bool? value)
        {
            target.SetValue(DialogResultProperty, value);
        }
    }
}
