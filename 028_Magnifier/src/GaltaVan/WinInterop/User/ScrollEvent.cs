#pragma warning disable 1591
namespace GaltaVan.WinInterop.User {
    /// <summary>
    /// Scroll request codes carried in the low word of WM_HSCROLL/WM_VSCROLL.
    /// </summary>
    internal enum ScrollEvent {
        LINEUP = 0,
        LINEDOWN = 1,
        PAGEUP = 2,
        PAGEDOWN = 3,
        THUMBPOSITION = 4,
        THUMBTRACK = 5,
        TOP = 6,
        BOTTOM = 7,
        ENDSCROLL = 8,
    }
}
