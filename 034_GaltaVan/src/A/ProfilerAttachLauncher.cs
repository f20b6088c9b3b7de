/*
 * Launches the native ProfilerAttach.exe from the profiler's native bin folder for the requested
 * bitness and returns a ProcessInfo wrapping the new process handle. StartAttacher builds one
 * quoted command line and hands it to CreateProcess. On success the primary thread handle is
 * released at once and only the process handle is kept. On failure it throws ProfilerException.
 */
using System;
using System.Runtime.InteropServices;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.WinInterop.Kernel;

namespace A
{
    internal static class ProfilerAttachLauncher
    {
        private static readonly ILogger Log = LoggerManager.GetLogger("A.OL");

        internal static ProcessInfo StartAttacher(string attachArgument, bool attachOption, bool use64Bit)
        {
            STARTUPINFO startupInfo = new STARTUPINFO();
            startupInfo.cb = Marshal.SizeOf(typeof(STARTUPINFO));
            startupInfo.dwFlags = 0x80;

            PROCESS_INFORMATION processInformation = new PROCESS_INFORMATION();

            string toolName = "ProfilerAttach.exe";

            string binPath = ProfilerFolders.GetNativeBasePath(use64Bit);
            string fileName = System.IO.Path.Combine(binPath, toolName);

            // The bin folder doubles as the working-directory argument, so the tool receives the
            // folder it was started from.
            string workingDir = binPath;
            // See http://blogs.msdn.com/b/oldnewthing/archive/2009/06/15/9733116.aspx for quoting
            string commandLine = string.Format("\"{0}\" \"{1}\" \"{2}\" {3}", fileName, attachArgument, workingDir ?? "", attachOption ? "1" : "0");

            // With a null application name, CreateProcess takes the executable from the first
            // token of the command line, which is why that token is quoted. For example,
            // attachArgument "1234" with attachOption true gives "\"<bin>\\ProfilerAttach.exe\"
            // \"1234\" \"<bin>\" 1".
            if (UnsafeNativeMethods.CreateProcess(
                null,
                commandLine,
                IntPtr.Zero,
                IntPtr.Zero,
                false,
                0,
                IntPtr.Zero,
                null,
                startupInfo,//pass in the start up info
                processInformation))//and this will come back with the process info
            {
                // Wrapping the raw process handle in a SafeProcessHandle makes the returned
                // ProcessInfo responsible for releasing it.
                var hProcess = new GaltaVan.WinInterop.SafeProcessHandle(processInformation.hProcess);

                // The handle of the primary thread is not needed.
                UnsafeNativeMethods.CloseHandle(processInformation.hThread);

                return new ProcessInfo(processInformation.dwProcessId, binPath, hProcess, null, 0x1F0FFF, false);
            }
            else
                throw new ProfilerException("Failed to start profiler attacher.");
        }

        /// <summary>
        /// Sequential Unicode layout with Win32 BOOL fields (4 bytes each) and an inline
        /// 260-character path buffer, so the struct can be marshalled by value to native code.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct AttachSettings
        {
            [MarshalAs(UnmanagedType.Bool)]
            internal bool FirstOption;
            [MarshalAs(UnmanagedType.Bool)]
            internal bool SecondOption;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            internal string Path;
        }

    }
}
