#pragma warning disable 1591
using System.Runtime.InteropServices;

namespace GaltaVan.WinInterop.User {
    /// <summary>
    /// user32 functions. SendMessage returns the window procedure's result for the message.
    /// </summary>
    internal static class UnsafeNativeMethods {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern nint SendMessage(nint hWnd, int msg, nint wParam, nint lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern nint SendMessage(nint hWnd, int msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        internal static extern System.IntPtr GetDC(System.IntPtr hWnd);

        [DllImport("user32.dll")]
        internal static extern int ReleaseDC(System.IntPtr hWnd, System.IntPtr hDC);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern int DrawText(System.IntPtr hDC, string lpString, int nCount, ref GaltaVan.WinInterop.V_RECT lpRect, int uFormat);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern bool PostThreadMessage(int idThread, int msg, System.IntPtr wParam, System.IntPtr lParam);

        [DllImport("user32.dll")]
        internal static extern int GetMessage(out MSG lpMsg, System.IntPtr hWnd, int wMsgFilterMin, int wMsgFilterMax);

        [DllImport("user32.dll")]
        internal static extern bool TranslateMessage(ref MSG lpMsg);

        [DllImport("user32.dll")]
        internal static extern System.IntPtr DispatchMessage(ref MSG lpMsg);

        [DllImport("user32.dll")]
        internal static extern System.IntPtr GetActiveWindow();

        [DllImport("user32.dll")]
        internal static extern System.IntPtr GetTopWindow(System.IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern System.IntPtr GetWindow(System.IntPtr hWnd, GetWindow_Cmd uCmd);

        [DllImport("user32.dll")]
        internal static extern int GetWindowThreadProcessId(System.IntPtr hWnd, out int processId);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool PostMessage(System.Runtime.InteropServices.HandleRef hWnd, WindowMessage msg, System.IntPtr wParam, System.IntPtr lParam);

        [DllImport("user32.dll")]
        internal static extern int SetScrollInfo(System.IntPtr hWnd, int fnBar, [In] SCROLLINFO lpsi, bool fRedraw);

        [DllImport("user32.dll")]
        internal static extern bool GetScrollInfo(System.IntPtr hWnd, int fnBar, [In, Out] SCROLLINFO lpsi);

        [DllImport("user32.dll")]
        internal static extern int ScrollWindowEx(System.IntPtr hWnd, int dx, int dy, GaltaVan.WinInterop.Gdi.CRECT prcScroll, GaltaVan.WinInterop.Gdi.CRECT prcClip, System.IntPtr hrgnUpdate, GaltaVan.WinInterop.Gdi.CRECT prcUpdate, int flags);
    }
}
