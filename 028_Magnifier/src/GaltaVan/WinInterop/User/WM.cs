#pragma warning disable 1591
namespace GaltaVan.WinInterop.User {
    /// <summary>
    /// Window message ids.
    /// </summary>
    internal enum WM {
        PAINT = 0x000F,
        /// <summary>
        /// Sent so that a control can claim keys such as Tab or the arrows inside a dialog.
        /// </summary>
        GETDLGCODE = 0x0087,
        HSCROLL = 0x0114,
        VSCROLL = 0x0115,
        LBUTTONDOWN = 0x0201,
        RBUTTONDOWN = 0x0204,
        MBUTTONDOWN = 0x0207,
    }
}
