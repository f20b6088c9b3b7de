/*
 * Mirrors the Win32 LOGBRUSH layout: brush style, color and hatch as integers.
 */
#pragma warning disable 1591
namespace GaltaVan.WinInterop.Gdi {
    internal struct LOGBRUSH {
        internal int lbStyle;
        internal int lbColor;
        internal int lbHatch;
    }
}
