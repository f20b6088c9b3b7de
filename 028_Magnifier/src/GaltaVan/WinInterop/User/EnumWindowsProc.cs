/*
 * Callback shape for top-level window enumeration: window handle and caller value, returning a
 * bool.
 */
#pragma warning disable 1591

namespace GaltaVan.WinInterop.User {
    internal delegate bool EnumWindowsProc(nint hWnd, nint lParam);
}
