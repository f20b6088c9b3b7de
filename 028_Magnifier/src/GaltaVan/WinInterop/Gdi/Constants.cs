#pragma warning disable 1591
namespace GaltaVan.WinInterop.Gdi {
    /// <summary>
    /// gdi32 constants and the COLORREF conversion used with them.
    /// </summary>
    internal static class Constants {
        internal const int TRANSPARENT = 1;
        internal const int CBM_INIT = 4;
        internal const int DIB_RGB_COLORS = 0;

        /// <summary>COLORREF of an ARGB value: red in the low byte, then green, then blue; alpha is dropped.</summary>
        internal static int RGB(int argb) {
            return ((argb >> 16) & 0xFF) | (argb & 0xFF00) | ((argb & 0xFF) << 16);
        }
    }
}
