/*
 * GDI world transform: four linear matrix coefficients plus horizontal and vertical translation,
 * all floats.
 */
#pragma warning disable 1591
namespace GaltaVan.WinInterop.Gdi {
    internal struct XFORM {
        internal float eM11;
        internal float eM12;
        internal float eM21;
        internal float eM22;
        internal float eDx;
        internal float eDy;
    }
}
