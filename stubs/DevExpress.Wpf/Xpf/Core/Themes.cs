// Stand-in for DevExpress WPF Core: the application theme name and the per-element theme name, with the change event.
using System;
using System.Windows;

namespace DevExpress.Xpf.Core
{
    public class ThemeChangedRoutedEventArgs : RoutedEventArgs
    {
        public ThemeChangedRoutedEventArgs(string themeName)
        {
            ThemeName = themeName;
        }

        public string ThemeName { get; }
    }

    public delegate void ThemeChangedRoutedEventHandler(DependencyObject sender, ThemeChangedRoutedEventArgs e);

    public static class ThemeManager
    {
        public static readonly DependencyProperty ThemeNameProperty =
            DependencyProperty.RegisterAttached("ThemeName", typeof(string), typeof(ThemeManager),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static event ThemeChangedRoutedEventHandler ApplicationThemeChanged;

        public static string GetThemeName(DependencyObject obj)
        {
            return (string)obj.GetValue(ThemeNameProperty);
        }

        public static void SetThemeName(DependencyObject obj, string value)
        {
            obj.SetValue(ThemeNameProperty, value);
        }

        internal static void RaiseApplicationThemeChanged(string themeName)
        {
            ApplicationThemeChanged?.Invoke(null, new ThemeChangedRoutedEventArgs(themeName));
        }
    }

    public static class ApplicationThemeHelper
    {
        static string applicationThemeName;

        /// <summary>Setting a different name raises ThemeManager.ApplicationThemeChanged.</summary>
        public static string ApplicationThemeName
        {
            // Setting a name here only stores it and raises the event, where the library also
            // applies the theme to the application's windows.
            get { return applicationThemeName; }
            set
            {
                if (applicationThemeName == value)
                    return;
                applicationThemeName = value;
                ThemeManager.RaiseApplicationThemeChanged(value);
            }
        }
    }
}
