// Stand-in for DevExpress WPF Core: the themed windows and dialog (plain WPF windows here), the message box and the splash screen.
using System;
using System.Windows;

namespace DevExpress.Xpf.Core
{
    public class DXWindow : Window
    {
    }

    public class ThemedWindow : Window
    {
    }

    /// <summary>A window that shows a view as a dialog.</summary>
    public class DXDialog : DXWindow
    {
    }

    public enum FloatingMode { Window, Adorner, Popup }

    /// <summary>Shows the WPF message box (the floating mode has no meaning here).</summary>
    public static class DXMessageBox
    {
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return Show(owner, messageBoxText, caption, button, icon, MessageBoxResult.None, MessageBoxOptions.None, FloatingMode.Window);
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon,
            MessageBoxResult defaultResult, MessageBoxOptions options, FloatingMode floatingMode)
        {
            return owner != null
                ? MessageBox.Show(owner, messageBoxText, caption, button, icon, defaultResult, options)
                : MessageBox.Show(messageBoxText, caption, button, icon, defaultResult, options);
        }
    }

    /// <summary>Shows a splash screen (a window, or a view in a borderless window) until Close.</summary>
    public static class DXSplashScreen
    {
        static Window splash;

        public static void Show<T>(WindowStartupLocation startupLocation) where T : new()
        {
            Close();
            object view = new T();
            splash = view as Window ?? new Window { Content = view, WindowStyle = WindowStyle.None, SizeToContent = SizeToContent.WidthAndHeight };
            splash.WindowStartupLocation = startupLocation;
            splash.ShowInTaskbar = false;
            splash.Show();
        }

        public static void Close()
        {
            Window w = splash;
            splash = null;
            w?.Close();
        }
    }
}
