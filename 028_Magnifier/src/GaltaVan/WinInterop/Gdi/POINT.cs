#pragma warning disable 1591
namespace GaltaVan.WinInterop.Gdi {
    /// <summary>
    /// A point in device or logical units, matching the GDI POINT structure.
    /// </summary>
    internal struct POINT {
        internal int x;
        internal int y;
    }
}
