#pragma warning disable 1591
namespace GaltaVan.WinInterop.User {
    /// <summary>
    /// Scroll bar ids for GetScrollInfo/SetScrollInfo.
    /// </summary>
    internal enum ScrollBar {
        HORZ = 0,
        VERT = 1,
        CTL = 2,
        BOTH = 3,
    }
}
