/*
 * Keeps this user control's DevExpress theme in step with the application theme. The theme is
 * applied before InitializeComponent and again on each ApplicationThemeChanged. Dispose removes
 * the handler from the static event, which otherwise keeps the control reachable.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm.POCO; 

namespace GaltaVan.Profiler.VsIntegration
{
    /// <summary>
    /// Interaction logic for ProjectsToolWindowControl.xaml
    /// </summary>
    public partial class ProjectsToolWindowControl : System.Windows.Controls.UserControl, IDisposable
    {
        public ProjectsToolWindowControl()
        {
            DevExpress.Xpf.Core.ThemeManager.SetThemeName(this, DevExpress.Xpf.Core.ApplicationThemeHelper.ApplicationThemeName);
            InitializeComponent();

            // The subscription comes after InitializeComponent, so if loading the XAML throws, no
            // handler is left attached to the static event.
            DevExpress.Xpf.Core.ThemeManager.ApplicationThemeChanged += ThemeManager_ApplicationThemeChanged;
        }

        private void ThemeManager_ApplicationThemeChanged(System.Windows.DependencyObject sender, DevExpress.Xpf.Core.ThemeChangedRoutedEventArgs e)
        {
            DevExpress.Xpf.Core.ThemeManager.SetThemeName(this, DevExpress.Xpf.Core.ApplicationThemeHelper.ApplicationThemeName);
        }

        /// <summary>
        /// Dispose is the only place the handler is removed, so owners must call it when the
        /// control is discarded.
        /// </summary>
        public void Dispose()
        {
            DevExpress.Xpf.Core.ThemeManager.ApplicationThemeChanged -= ThemeManager_ApplicationThemeChanged;
        }
    }
}
