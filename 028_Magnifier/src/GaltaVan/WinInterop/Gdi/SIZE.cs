/*
 * Width and height pair laid out like the Win32 SIZE structure.
 */
#pragma warning disable 1591
namespace GaltaVan.WinInterop.Gdi {
    internal struct SIZE {
        internal int cx;
        internal int cy;
    }
}
