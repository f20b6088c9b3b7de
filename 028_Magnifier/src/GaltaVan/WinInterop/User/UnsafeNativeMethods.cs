#pragma warning disable 1591
using System.Runtime.InteropServices;

namespace GaltaVan.WinInterop.User {
    /// <summary>
    /// user32 functions. SendMessage returns the window procedure's result for the message.
    /// </summary>
    internal static class UnsafeNativeMethods {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern nint SendMessage(nint hWnd, int msg, nint wParam, nint lParam);

        /// <summary>
        /// This overload is for messages whose arguments fit in 32 bits; the nint overload above
        /// passes pointer-sized values.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern nint SendMessage(nint hWnd, int msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        internal static extern bool EnableWindow(System.IntPtr hWnd, bool bEnable);

        /// <summary>
        /// Every DC obtained from GetDC must be given back by ReleaseDC with the same window
        /// handle.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern System.IntPtr GetDC(System.IntPtr hWnd);

        [DllImport("user32.dll")]
        internal static extern int ReleaseDC(System.IntPtr hWnd, System.IntPtr hDC);

        internal const int WM_PAINT = 0x000F;
        internal const int WS_EX_TOPMOST = 0x00000008;
        internal const int WS_EX_TOOLWINDOW = 0x00000080;

        /// <summary>
        /// The string is marshalled for the duration of the call only, so the window must copy it
        /// before returning.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern nint SendMessage(nint hWnd, int msg, nint wParam, string lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern bool PostMessage(System.IntPtr hWnd, int msg, System.IntPtr wParam, System.IntPtr lParam);

        /// <summary>
        /// nMaxCount should not exceed the builder's capacity; longer class names are truncated,
        /// and a return of 0 means failure.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern int GetClassName(System.IntPtr hWnd, System.Text.StringBuilder lpClassName, int nMaxCount);

        // GetWindowLong is exported by both 32- and 64-bit user32; GetWindowLongPtr only by the 64-bit one.
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        internal static extern System.IntPtr GetWindowLongPtr(System.IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        internal static extern bool GetClientRect(System.IntPtr hWnd, out GaltaVan.WinInterop.V_RECT lpRect);

        /// <summary>
        /// Turns a client rectangle, in place, into the window rectangle needed for the given
        /// styles.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern bool AdjustWindowRectEx(ref GaltaVan.WinInterop.V_RECT lpRect, int dwStyle, bool bMenu, int dwExStyle);

        /// <summary>
        /// With DT_CALCRECT the rectangle is resized to fit the text and nothing is drawn; nCount
        /// -1 measures the whole string.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern int DrawText(System.IntPtr hDC, string lpString, int nCount, ref GaltaVan.WinInterop.V_RECT lpRect, int uFormat);

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why posting failed, for example when
        /// the thread has no message queue.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern bool PostThreadMessage(int idThread, int msg, System.IntPtr wParam, System.IntPtr lParam);

        /// <summary>
        /// Returns 0 for WM_QUIT and -1 on error, so a message loop must test for a positive
        /// result.
        /// </summary>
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

        /// <summary>
        /// Used as hWndInsertAfter in SetWindowPos, it places the window above all non-topmost
        /// windows.
        /// </summary>
        internal static readonly System.IntPtr HWND_TOPMOST = new System.IntPtr(-1);
        internal const int SWP_NOSIZE = 0x0001;
        internal const int SWP_NOMOVE = 0x0002;
        internal const int SWP_NOACTIVATE = 0x0010;
        /// <summary>
        /// These are ShowWindow commands, unrelated to the ScrollWindowEx flags of the SW enum.
        /// </summary>
        internal const int SW_HIDE = 0;
        internal const int SW_SHOWNOACTIVATE = 4;

        [DllImport("user32.dll")]
        internal static extern bool SetWindowPos(System.IntPtr hWnd, System.IntPtr hWndInsertAfter, int x, int y, int cx, int cy, int uFlags);

        [DllImport("user32.dll")]
        internal static extern bool ShowWindow(System.IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        internal static extern bool GetCursorPos(out GaltaVan.WinInterop.Gdi.POINT lpPoint);

        [DllImport("user32.dll")]
        internal static extern bool SetCursorPos(int x, int y);

        /// <summary>A null rectangle frees the cursor.</summary>
        [DllImport("user32.dll")]
        internal static extern bool ClipCursor(GaltaVan.WinInterop.Gdi.CRECT lpRect);

        /// <summary>
        /// Returns the region type of the invalidated area, or 0 on error.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern int ScrollWindowEx(System.IntPtr hWnd, int dx, int dy, GaltaVan.WinInterop.Gdi.CRECT prcScroll, GaltaVan.WinInterop.Gdi.CRECT prcClip, System.IntPtr hrgnUpdate, GaltaVan.WinInterop.Gdi.CRECT prcUpdate, int flags);

        /// <summary>
        /// Returns the previous parent, or zero on failure.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern System.IntPtr SetParent(System.IntPtr hWndChild, System.IntPtr hWndNewParent);
    }
}
