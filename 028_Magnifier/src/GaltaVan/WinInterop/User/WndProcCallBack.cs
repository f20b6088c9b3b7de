/*
 * Window procedure shape: window handle, message id and two parameters, returning the message
 * result.
 */
#pragma warning disable 1591

namespace GaltaVan.WinInterop.User {
    internal delegate nint WndProcCallBack(nint hWnd, int msg, nint wParam, nint lParam);
}
