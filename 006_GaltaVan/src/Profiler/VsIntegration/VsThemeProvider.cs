using Microsoft.VisualStudio.Shell.Interop;

using System;
using System.Drawing;

namespace GaltaVan.Profiler.VsIntegration
{
    /// <summary>
    /// Supplies IDE theme colours through IVsUIShell5, and falls back to fixed defaults when the
    /// shell does not implement that interface.
    /// </summary>
    public class VsThemeProvider : VsThemeProviderBase, IVsThemeProvider
    {
        /// <summary>
        /// Color type constant for getting the background color of the window. To be used in GetThemedColor.
        /// </summary>
        private const UInt32 BackgroundColorType = 0;

        private static readonly Guid EnvironmentColorsGuid = new Guid("624ed9c3-bdfd-41fa-96c3-7c824ea32e3d");

        public event EventHandler ThemeChanged;

        public VsThemeProvider()
        {
        }

        /// <summary>
        /// Gets the current document color for the current Visual Studio color theme.
        /// </summary>
        public Color DocumentBackgroundColor
        {
            get
            {
                var uiColors = this.UiShell as IVsUIShell5;
                if (uiColors != null)
                {
                    var colorsGuid = EnvironmentColorsGuid;
                    // GetThemedColor returns a packed uint in Win32 byte order, so it is read as a
                    // COLORREF.
                    return ColorTranslator.FromWin32((Int32)uiColors.GetThemedColor(ref colorsGuid, "ToolWindowBackground", BackgroundColorType));
                }

                return System.Drawing.Color.White;

            }
        }

        /// <summary>
        ///  Gets the current document color for the current Visual Studio color theme.
        /// </summary>
        public Color DocumentForegroundColor
        {
            get
            {
                var uiColors = this.UiShell as IVsUIShell5;
                if (uiColors != null)
                {
                    var colorsGuid = EnvironmentColorsGuid;
                    // This fetches the text colour with the same colour type constant that is used
                    // for backgrounds.
                    return ColorTranslator.FromWin32((Int32)uiColors.GetThemedColor(ref colorsGuid, "ToolWindowText", BackgroundColorType));
                }

                return System.Drawing.Color.Black;
            }
        }

        /// <summary>
        /// Returns a name for a Bootstrap theme matching the current document and menu color.
        /// </summary>
        public String GetMatchingThemeName()
        {
            try
            {
                var uiShell = this.UiShell as IVsUIShell5;
                if (uiShell != null)
                {
                    var colorsGuid = EnvironmentColorsGuid;
                    // Here the value is read as a Win32 COLORREF through ColorTranslator, as in the
                    // two properties above.
                    var docColor = ColorTranslator.FromWin32((Int32)uiShell.GetThemedColor(ref colorsGuid, "ToolWindowBackground", BackgroundColorType));
                    // The GUID is reset before each call because it is passed by ref, and the
                    // callee may write to it.
                    colorsGuid = EnvironmentColorsGuid;
                    var menuColorStart = ColorTranslator.FromWin32((Int32)uiShell.GetThemedColor(ref colorsGuid, "CommandBarMenuBackgroundGradientBegin", BackgroundColorType));
                    colorsGuid = EnvironmentColorsGuid;
                    var menuColorEnd = ColorTranslator.FromWin32((Int32)uiShell.GetThemedColor(ref colorsGuid, "CommandBarMenuBackgroundGradientEnd", BackgroundColorType));
                    return GetMatchingThemeName(docColor, menuColorStart, menuColorEnd);
                }
            }
            catch (Exception)
            {
            }

            // This name is returned when there is no IVsUIShell5 or when a lookup throws.
            return "VS2017Blue";

        }

        IVsUIShell IVsThemeProvider.UiShell
        {
            get => this.UiShell;
            set => this.UiShell = value;
        }
    }
}
