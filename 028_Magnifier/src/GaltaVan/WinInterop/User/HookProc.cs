/*
 * Windows hook callback shape: hook code plus message-specific wParam and lParam, returning an
 * nint.
 */
#pragma warning disable 1591

namespace GaltaVan.WinInterop.User {
    internal delegate nint HookProc(int nCode, nint wParam, nint lParam);
}
