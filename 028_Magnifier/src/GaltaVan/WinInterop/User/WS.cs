#pragma warning disable 1591
namespace GaltaVan.WinInterop.User {
    /// <summary>
    /// Window style bits, as ints so they combine with CreateParams.Style.
    /// </summary>
    internal static class WS {
        internal const int TABSTOP = 0x00010000;
        internal const int HSCROLL = 0x00100000;
        internal const int VSCROLL = 0x00200000;
    }
}
