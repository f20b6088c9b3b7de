/*
 * Callback shape for enumerating a thread's windows: window handle and caller value, returning a
 * bool.
 */
#pragma warning disable 1591

namespace GaltaVan.WinInterop.User {
    internal delegate bool EnumThreadWndProc(nint hwnd, nint lParam);
}
