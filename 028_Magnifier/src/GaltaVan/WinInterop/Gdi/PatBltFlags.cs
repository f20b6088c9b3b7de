#pragma warning disable 1591
namespace GaltaVan.WinInterop.Gdi {
    /// <summary>
    /// Raster operation codes for PatBlt.
    /// </summary>
    internal enum PatBltFlags {
        Blackness = 0x00000042,
    }
}
