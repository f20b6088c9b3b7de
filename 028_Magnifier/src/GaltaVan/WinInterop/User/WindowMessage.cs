#pragma warning disable 1591
namespace GaltaVan.WinInterop.User {
    /// <summary>
    /// Window message ids.
    /// </summary>
    internal enum WindowMessage : uint {
        WM_CLOSE = 0x0010,
    }
}
