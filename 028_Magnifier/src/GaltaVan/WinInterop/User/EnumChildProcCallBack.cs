/*
 * Callback shape for child-window enumeration: window handle and caller value in, continue flag
 * out.
 */
#pragma warning disable 1591

namespace GaltaVan.WinInterop.User {
    internal delegate bool EnumChildProcCallBack(nint hwnd, nint lParam);
}
