#pragma warning disable 1591
using System.Runtime.InteropServices;

namespace GaltaVan.WinInterop.User {
    /// <summary>
    /// Scroll bar parameters, matching the Win32 SCROLLINFO structure. A class, so it is passed
    /// by reference to GetScrollInfo/SetScrollInfo.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal sealed class SCROLLINFO {
        internal int cbSize = Marshal.SizeOf(typeof(SCROLLINFO));
        internal SIF fMask;
        internal int nMin;
        internal int nMax;
        internal int nPage;
        internal int nPos;
        internal int nTrackPos;
    }
}
