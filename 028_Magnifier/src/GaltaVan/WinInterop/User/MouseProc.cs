/*
 * Mouse hook callback shape: hook code plus wParam and lParam, returning an nint result.
 */
#pragma warning disable 1591

namespace GaltaVan.WinInterop.User {
    internal delegate nint MouseProc(int nCode, nint wParam, nint lParam);
}
