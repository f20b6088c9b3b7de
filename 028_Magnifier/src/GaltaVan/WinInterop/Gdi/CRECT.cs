#pragma warning disable 1591
using System.Runtime.InteropServices;

namespace GaltaVan.WinInterop.Gdi {
    /// <summary>
    /// A rectangle matching the GDI RECT structure, as a class so a call can pass null for it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal sealed class CRECT {
        internal int left;
        internal int top;
        internal int right;
        internal int bottom;

        internal CRECT() {
        }

        internal CRECT(int left, int top, int right, int bottom) {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }
    }
}
