#pragma warning disable 1591
namespace GaltaVan.WinInterop.Gdi {
    /// <summary>
    /// Raster operation codes for BitBlt and StretchBlt: how source and destination pixels combine.
    /// </summary>
    internal enum TernaryRasterOperations {
        SourceCopy = 0x00CC0020,
        SourcePaint = 0x00EE0086,
        SourceAnd = 0x008800C6,
        SourceInvert = 0x00660046,
        NotSourceCopy = 0x00330008,
    }
}
