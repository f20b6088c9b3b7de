#pragma warning disable 1591
namespace GaltaVan.WinInterop.Gdi {
    /// <summary>
    /// ExtTextOut options; NONE draws the string with no clipping or opaque background.
    /// </summary>
    internal enum ETO_Options {
        NONE = 0,
    }
}
