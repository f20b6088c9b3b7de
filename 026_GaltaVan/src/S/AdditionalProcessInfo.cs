/*
 * Gathers three extra facts about a process from its ID: the user account and session ID from its
 * access token, and a title from one of its top-level windows. FromProcessID opens a query handle
 * and CreateFromHandle opens the token from it, reads the account and session, then closes the
 * token. The window title comes from a separate EnumWindows pass that ranks each titled window of
 * the process. Account and session stay null when the token cannot be opened or read, and the
 * title is an empty string when no titled window is found.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

using GaltaVan.Diagnostics;

namespace S
{
    using GaltaVan.WinInterop;
    using GaltaVan.WinInterop.User;
    using GaltaVan.WinInterop.AdvApi;
    using System.Security.Principal;
    using KernelMethods = GaltaVan.WinInterop.Kernel.UnsafeNativeMethods;
    using UserMethods = GaltaVan.WinInterop.User.UnsafeNativeMethods;
    using AdvApiMethods = GaltaVan.WinInterop.AdvApi.UnsafeNativeMethods;

    internal sealed class AdditionalProcessInfo
    {
        #region Private constants

        /// <summary>
        /// Buffer size for GetWindowText, which counts the terminating null, so titles are cut to
        /// at most 199 characters.
        /// </summary>
        private const int MAX_WINDOW_TITLE = 200;
        /// <summary>
        /// Win32 access-right values: token query for reading token information, process query for
        /// opening the token.
        /// </summary>
        private const uint TOKEN_QUERY = 0x0008;
        private const uint PROCESS_QUERY_INFORMATION = 0x0400;

        #endregion

        #region Private static fields

        private static readonly ILogger log = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.AdditionalProcessInfo");

        #endregion

        #region Private instance fields

        /// <summary>
        /// Null when the token could not be opened or the SID could not be read or translated.
        /// </summary>
        private NTAccount account;
        private int? sessionID;
        private string windowTitle;

        #endregion

        #region Constructors

        private AdditionalProcessInfo(
            NTAccount account,
            int? sessionID,
            string windowTitle)
        {
            this.account = account;
            this.sessionID = sessionID;
            this.windowTitle = windowTitle;
        }

        #endregion

        #region Public static methods

        /// <summary>
        /// The process handle is disposed on leaving the using block, after the token has already
        /// been closed inside CreateFromHandle.
        /// </summary>
        public static AdditionalProcessInfo FromProcessID(int processID)
        {
            using (SafeProcessHandle processHandle =
                KernelMethods.OpenProcess(PROCESS_QUERY_INFORMATION, false, processID))
            {
                return CreateFromHandle(processHandle, processID);
            }
        }

        #endregion

        #region Public instance properties

        public NTAccount Account
        {
            get { return this.account; }
        }

        public int? SessionID
        {
            get { return this.sessionID; }
        }

        public string WindowTitle
        {
            get { return this.windowTitle; }
        }

        #endregion

        #region Private static methods

        /// <summary>
        /// The token handle is a raw IntPtr rather than a SafeHandle, so it has to be closed
        /// explicitly.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CloseHandle(IntPtr hObject);

        private static AdditionalProcessInfo CreateFromHandle(SafeProcessHandle processHandle, int processID)
        {
            if (processHandle == null)
                return null;
            else
            {
                NTAccount account = null;
                int? sessionID = null;

                IntPtr tokenHandle;
                // If the token cannot be opened, for example when access is denied, account and
                // session stay null. The window title is still looked up, because that search
                // needs only the process ID.
                if (AdvApiMethods.OpenProcessToken(processHandle, TOKEN_QUERY, out tokenHandle))
                {
                    try
                    {
                        account = GetAccount(tokenHandle);
                        sessionID = GetSessionID(tokenHandle);
                    }
                    finally
                    {
                        CloseHandle(tokenHandle);
                    }
                }

                String windowTitle = GetWindowTitle(processID);

                return new AdditionalProcessInfo(account, sessionID, windowTitle);
            }
        }

        /// <summary>
        /// EnumWindows runs synchronously, so BestMatch is final once it returns.
        /// </summary>
        private static String GetWindowTitle(int processID)
        {
            SearchWindowInfo info = new SearchWindowInfo();
            info.ProcessID = processID;
            info.Info = new WINDOWINFO();
            info.BestMatch = null;

            UserMethods.EnumWindows(new EnumWindowsProc(info.SearchWindowCallback), IntPtr.Zero);

            string title = info.BestMatch != null ? info.BestMatch.Title : "";
            return title;
        }

        private static String GetWindowTitle(IntPtr hWnd)
        {
            StringBuilder title = new StringBuilder(MAX_WINDOW_TITLE);
            UserMethods.GetWindowText(hWnd, title, MAX_WINDOW_TITLE);
            return title.ToString();
        }

        /// <summary>
        /// Uses the two-call pattern. The first call passes a zero-length buffer only to learn the
        /// required size, and its return value is ignored. The SID pointer in TOKEN_USER points
        /// into the infoPtr buffer, so the SID is read before the finally frees that buffer. A
        /// failed translation, such as an unmapped SID, is logged and gives null; fatal exceptions
        /// are rethrown.
        /// </summary>
        private static NTAccount GetAccount(IntPtr tokenHandle)
        {
            uint cbRequired;

            AdvApiMethods.GetTokenInformation(
                tokenHandle,
                TOKEN_INFORMATION_CLASS.TokenUser,
                IntPtr.Zero,
                0,
                out cbRequired);

            IntPtr infoPtr = Marshal.AllocHGlobal((int)cbRequired);
            try
            {
                if (AdvApiMethods.GetTokenInformation(
                    tokenHandle,
                    TOKEN_INFORMATION_CLASS.TokenUser,
                    infoPtr,
                    cbRequired,
                    out cbRequired))
                {
                    TOKEN_USER tokenInfo = (TOKEN_USER)Marshal.PtrToStructure(
                        infoPtr,
                        typeof(TOKEN_USER));

                    IntPtr sidPtr = tokenInfo.User.Sid;

                    SecurityIdentifier sid = new SecurityIdentifier(sidPtr);
                    NTAccount account = (NTAccount)sid.Translate(typeof(NTAccount));

                    return account;
                }
                else
                {
                    log.Warn("Failed to get TokenUser from token information.");
                }
            }
            catch (Exception ex)
            {
                if (ExceptionManager.IsFatalException(ex))
                    throw;
                else
                    log.Warn("Failed to get account information from process token", ex);
            }
            finally
            {
                Marshal.FreeHGlobal(infoPtr);
            }
            return null;
        }

        /// <summary>
        /// The session ID is a 4-byte DWORD, read straight into a uint and then cast to int.
        /// </summary>
        private static int? GetSessionID(IntPtr tokenHandle)
        {
            uint sessionID;
            uint tokenInfoSize;
            if (AdvApiMethods.GetTokenInformation(
                tokenHandle,
                TOKEN_INFORMATION_CLASS.TokenSessionId,
                out sessionID, 4, out tokenInfoSize))
            {
                return (int)sessionID;
            }
            else
                return null;
        }

        #endregion

        #region Nested types

        /// <summary>
        /// Snapshot of the style flags and title of the best window found so far, kept for
        /// comparison with later windows.
        /// </summary>
        private sealed class WindowMatch
        {
            internal bool IsVisible;
            internal bool IsAppWindow;
            internal bool IsToolWindow;
            internal string Title;

            internal WindowMatch(bool isVisible, bool isAppWindow, bool isToolWindow, string title)
            {
                this.IsVisible = isVisible;
                this.IsAppWindow = isAppWindow;
                this.IsToolWindow = isToolWindow;
                this.Title = title;
            }
        }

        /// <summary>
        /// State shared with the EnumWindows callback. Info is refilled for each window and
        /// BestMatch carries the current winner.
        /// </summary>
        private sealed class SearchWindowInfo
        {
            private const int WS_VISIBLE = 0x10000000;
            private const int WS_EX_APPWINDOW = 0x00040000;
            private const int WS_EX_TOOLWINDOW = 0x00000080;

            public WINDOWINFO Info;
            public WindowMatch BestMatch;
            public int ProcessID;

            /// <summary>
            /// Windows of other processes and windows with empty titles are skipped. A candidate
            /// beats the current best on the first flag that differs, checked in order: visible
            /// wins, then app window wins, then not being a tool window wins. For example, if the
            /// best is visible but not an app window and a visible app window arrives, visibility
            /// ties, so the app-window flag decides and the new window replaces the old one. When
            /// all three flags match, the earlier window is kept.
            /// </summary>
            public bool SearchWindowCallback(IntPtr hWnd, IntPtr lParam)
            {
                int windowProcessID;
                UserMethods.GetWindowThreadProcessId(hWnd, out windowProcessID);
                if (windowProcessID == this.ProcessID)
                {
                    string title = GetWindowTitle(hWnd);
                    if (title.Length > 0 && UserMethods.GetWindowInfo(hWnd, this.Info))
                    {
                        bool isVisible = (this.Info.dwStyle & WS_VISIBLE) != 0;
                        bool isAppWindow = (this.Info.dwExStyle & WS_EX_APPWINDOW) != 0;
                        bool isToolWindow = (this.Info.dwExStyle & WS_EX_TOOLWINDOW) != 0;

                        bool isBetter = this.BestMatch == null;
                        if (!isBetter)
                        {
                            if (isVisible != this.BestMatch.IsVisible)
                                isBetter = isVisible;
                            else if (isAppWindow != this.BestMatch.IsAppWindow)
                                isBetter = isAppWindow;
                            else if (isToolWindow != this.BestMatch.IsToolWindow)
                                isBetter = !isToolWindow;
                        }

                        if (isBetter)
                            this.BestMatch = new WindowMatch(isVisible, isAppWindow, isToolWindow, title);
                    }
                }
                // Returning true continues the enumeration, so every top-level window is
                // considered even after a good match is found.
                return true;
            }
        }

        #endregion
    }
}
