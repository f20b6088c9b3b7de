using System;
using System.Drawing;
using Microsoft.VisualStudio.Shell.Interop;

namespace GaltaVan.Profiler.VsIntegration
{
    /// <summary>
    /// Supplies the colours of the current Visual Studio theme, read through the IDE's shell.
    /// </summary>
    public interface IVsThemeProvider
    {
        IVsUIShell UiShell { get; set; }

        Color DocumentBackgroundColor { get; }

        Color DocumentForegroundColor { get; }

        string GetMatchingThemeName();

        event EventHandler ThemeChanged;
    }
}
