#pragma warning disable 1591
namespace GaltaVan.WinInterop.Gdi {
    /// <summary>
    /// Polygon fill modes for SetPolyFillMode.
    /// </summary>
    internal enum PolyFillMode {
        ALTERNATE = 1,
        WINDING = 2,
    }
}
