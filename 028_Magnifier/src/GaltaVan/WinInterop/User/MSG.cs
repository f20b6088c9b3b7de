/*
 * Window message record: target window, message id, both parameters, timestamp and cursor point,
 * in native order.
 */
#pragma warning disable 1591
namespace GaltaVan.WinInterop.User {
    internal struct MSG {
        internal nint hwnd;
        internal int message;
        internal nint wParam;
        internal nint lParam;
        internal int time;
        internal GaltaVan.WinInterop.Gdi.POINT pt;
    }
}
