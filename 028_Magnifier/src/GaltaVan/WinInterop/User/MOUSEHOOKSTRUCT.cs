#pragma warning disable 1591
namespace GaltaVan.WinInterop.User {
    /// <summary>
    /// Mouse event data passed to a WH_MOUSE hook, in the field order of the Windows
    /// MOUSEHOOKSTRUCT structure.
    /// </summary>
    internal struct MOUSEHOOKSTRUCT {
        internal GaltaVan.WinInterop.Gdi.POINT pt;
        internal nint hwnd;
        internal uint wHitTestCode;
        internal nint dwExtraInfo;
    }
}
