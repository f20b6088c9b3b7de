#pragma warning disable 1591
namespace GaltaVan.WinInterop.Gdi {
    /// <summary>
    /// Stock object indexes for GetStockObject.
    /// </summary>
    internal enum StockObject {
        NullBrush = 5,
        WhitePen = 6,
        NullPen = 8,
    }
}
