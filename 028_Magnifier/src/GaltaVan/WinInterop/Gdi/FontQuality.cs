#pragma warning disable 1591
namespace GaltaVan.WinInterop.Gdi {
    /// <summary>
    /// LOGFONT output quality values.
    /// </summary>
    internal enum FontQuality : byte {
        NONANTIALIASED_QUALITY = 3,
    }
}
