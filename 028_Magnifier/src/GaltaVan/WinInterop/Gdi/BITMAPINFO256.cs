#pragma warning disable 1591
using System.Runtime.InteropServices;

namespace GaltaVan.WinInterop.Gdi {
    /// <summary>
    /// GDI BITMAPINFO with its header fields laid out inline and room for a 256-entry colour table.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class BITMAPINFO256 {
        internal int bmiHeader_biSize = 40;
        internal int bmiHeader_biWidth;
        internal int bmiHeader_biHeight;
        internal short bmiHeader_biPlanes;
        internal short bmiHeader_biBitCount;
        internal int bmiHeader_biCompression;
        internal int bmiHeader_biSizeImage;
        internal int bmiHeader_biXPelsPerMeter;
        internal int bmiHeader_biYPelsPerMeter;
        internal int bmiHeader_biClrUsed;
        internal int bmiHeader_biClrImportant;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        internal int[] bmiColors;
    }
}
