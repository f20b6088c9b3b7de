/*
 * Exposes the current Visual Studio theme to the profiler: document colors are read from
 * tool-window theme keys on each access, and IDE theme switches are relayed as this object's
 * ThemeChanged event. GetMatchingThemeName passes three sampled theme colors to the inherited
 * overload.
 */
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Collections.Immutable;
using System.Drawing;

namespace GaltaVan.Profiler.VsIntegration
{
    public class VsThemeProvider : VsThemeProviderBase, IVsThemeProvider
    {
        /// <summary>
        /// Explicit interface implementation that maps the interface property onto the inherited
        /// UiShell member.
        /// </summary>
        IVsUIShell IVsThemeProvider.UiShell { get => this.UiShell; set => this.UiShell = value; }

        public event EventHandler ThemeChanged;

        public VsThemeProvider()
        {
            // The static theme event is relayed with empty args, so subscribers re-read the colors
            // themselves.
            VSColorTheme.ThemeChanged += VSColorTheme_ThemeChanged;
        }

        private void VSColorTheme_ThemeChanged(ThemeChangedEventArgs e)
        {
            ThemeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Read on every get, so after ThemeChanged these properties already return the new theme's
        /// colors.
        /// </summary>
        public Color DocumentBackgroundColor => VSColorTheme.GetThemedColor(EnvironmentColors.ToolWindowBackgroundColorKey);

        public Color DocumentForegroundColor => VSColorTheme.GetThemedColor(EnvironmentColors.ToolWindowTextColorKey);

        public string GetMatchingThemeName()
        {
            var dialogBackgroundColor = VSColorTheme.GetThemedColor(ThemedDialogColors.WindowPanelColorKey);
            var commandBarBackgroundColorBegin = VSColorTheme.GetThemedColor(EnvironmentColors.CommandBarMenuBackgroundGradientBeginColorKey);
            var commandBarBackgroundColorEnd = VSColorTheme.GetThemedColor(EnvironmentColors.CommandBarMenuBackgroundGradientEndColorKey);
            return GetMatchingThemeName(dialogBackgroundColor, commandBarBackgroundColorBegin, commandBarBackgroundColorEnd);
        }
    }
}
