#pragma warning disable 1591
namespace GaltaVan.WinInterop.User {
    /// <summary>
    /// SCROLLINFO mask flags: which members GetScrollInfo/SetScrollInfo read or write.
    /// </summary>
    [System.Flags]
    internal enum SIF {
        RANGE = 0x0001,
        PAGE = 0x0002,
        POS = 0x0004,
        DISABLENOSCROLL = 0x0008,
        TRACKPOS = 0x0010,
        ALL = RANGE | PAGE | POS | TRACKPOS,
    }
}
