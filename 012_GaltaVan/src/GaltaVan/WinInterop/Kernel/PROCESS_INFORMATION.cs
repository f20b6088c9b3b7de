using System;
using System.Runtime.InteropServices;

namespace GaltaVan.WinInterop.Kernel
{
    /// <summary>
    /// What CreateProcess fills in: the handles and ids of the new process and its primary thread.
    /// A class, so that it is passed by reference.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class PROCESS_INFORMATION
    {
        internal IntPtr hProcess;
        internal IntPtr hThread;
        internal int dwProcessId;
        internal int dwThreadId;
    }
}
