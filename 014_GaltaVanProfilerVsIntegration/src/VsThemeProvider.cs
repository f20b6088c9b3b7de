/*
 * Supplies colors and theme names from the active Visual Studio color theme. The constructor
 * subscribes to the global theme-changed event and re-raises it as this provider's own event. The
 * document colors are read again from the tool-window keys on every access. Matching a theme name
 * samples three themed colors and hands them to the base class overload.
 */
using System;
using System.Drawing;

using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Shell.Interop;

namespace GaltaVan.Profiler.VsIntegration
{
    public class VsThemeProvider : VsThemeProviderBase, IVsThemeProvider
    {
        public VsThemeProvider()
        {
            VSColorTheme.ThemeChanged += VSColorTheme_ThemeChanged;
        }


        /// <summary>
        /// Forwards with EventArgs.Empty, so subscribers learn nothing about the new theme and must
        /// query the colors again.
        /// </summary>
        private void VSColorTheme_ThemeChanged(ThemeChangedEventArgs e)
        {
            ThemeChanged?.Invoke(this, EventArgs.Empty);
        }

        public Color DocumentBackgroundColor => VSColorTheme.GetThemedColor(EnvironmentColors.ToolWindowBackgroundColorKey);
        public Color DocumentForegroundColor => VSColorTheme.GetThemedColor(EnvironmentColors.ToolWindowTextColorKey);

        public string? GetMatchingThemeName()
        {
            Color backgroundColor = VSColorTheme.GetThemedColor(ThemedDialogColors.WindowPanelColorKey);
            Color menuBackgroundColor = VSColorTheme.GetThemedColor(EnvironmentColors.CommandBarMenuBackgroundGradientBeginColorKey);
            Color menuBorderBackgroundColor = VSColorTheme.GetThemedColor(EnvironmentColors.CommandBarMenuBackgroundGradientEndColorKey);

            return GetMatchingThemeName(backgroundColor, menuBackgroundColor, menuBorderBackgroundColor);
        }

        public event EventHandler? ThemeChanged;

        /// <summary>
        /// The explicit interface property reads and writes the base class's UiShell member.
        /// </summary>
        IVsUIShell IVsThemeProvider.UiShell { get => UiShell; set => UiShell = value; }
    }
}
