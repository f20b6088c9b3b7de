/*
 * Keeps the control's DevExpress theme in step with the application theme. The theme is set once
 * at construction and again on each ApplicationThemeChanged. Dispose unsubscribes from that static
 * event; until it does, the event holds a reference to the control.
 */
using System.Windows;

namespace GaltaVan.Profiler.VsIntegration
{
    /// <summary>
    /// Visual Studio project editor control.
    /// </summary>
    public partial class ProjectEditorControl
    {
        public ProjectEditorControl()
        {
            DevExpress.Xpf.Core.ThemeManager.ApplicationThemeChanged += ThemeManager_ApplicationThemeChanged;
            DevExpress.Xpf.Core.ThemeManager.SetThemeName(this, DevExpress.Xpf.Core.ApplicationThemeHelper.ApplicationThemeName);
            this.InitializeComponent();
        }

        private void ThemeManager_ApplicationThemeChanged(System.Windows.DependencyObject sender, DevExpress.Xpf.Core.ThemeChangedRoutedEventArgs e)
        {
            DevExpress.Xpf.Core.ThemeManager.SetThemeName(this, DevExpress.Xpf.Core.ApplicationThemeHelper.ApplicationThemeName);
        }

        /// <summary>
        /// Call this when the control is discarded, so the static theme event no longer keeps the
        /// control reachable.
        /// </summary>
        public void Dispose()
        {
            DevExpress.Xpf.Core.ThemeManager.ApplicationThemeChanged -= ThemeManager_ApplicationThemeChanged;
        }
    }
}
