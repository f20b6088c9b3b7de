using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace GaltaVan.Diagnostics
{
    /// <summary>
    /// A process of this machine, opened by its id or started by the profiler, possibly with its
    /// primary thread held until ResumePrimaryThread. The instance owns the process handle.
    /// </summary>
    public sealed class ProcessInfo : IDisposable
    {
        private const int ProcessQueryInformation = 0x0400;
        private const int ProcessVmRead = 0x0010;
        private const int Synchronize = 0x00100000;
        private const int CreateSuspended = 0x00000004;
        private const int CreateUnicodeEnvironment = 0x00000400;
        private const int CreateNoWindow = 0x08000000;

        /// <summary>
        /// A process that has loaded one of these runs managed code.
        /// </summary>
        private static readonly string[] RuntimeModules = { "mscorwks.dll", "mscorsvr.dll", "clr.dll", "coreclr.dll" };

        private IntPtr handle;
        private IntPtr primaryThread;
        private string processName;

        private ProcessInfo(int id, IntPtr handle, IntPtr primaryThread)
        {
            this.Id = id;
            this.handle = handle;
            this.primaryThread = primaryThread;
        }

        /// <summary>
        /// A process that this program started in folder, whose handle (opened with desiredAccess)
        /// the instance takes over; its primary thread, when given, is held until
        /// ResumePrimaryThread if the process was started suspended, else let go.
        /// </summary>
        internal ProcessInfo(int id, string folder, GaltaVan.WinInterop.SafeProcessHandle processHandle,
            GaltaVan.WinInterop.SafeThreadHandle primaryThread, int desiredAccess, bool suspended)
            : this(id, processHandle.DangerousGetHandle(), IntPtr.Zero)
        {
            processHandle.SetHandleAsInvalid();
            if (primaryThread != null)
            {
                if (suspended)
                {
                    this.primaryThread = primaryThread.DangerousGetHandle();
                    primaryThread.SetHandleAsInvalid();
                }
                else
                {
                    primaryThread.Dispose();
                }
            }
        }

        public static bool Is64BitOS => Environment.Is64BitOperatingSystem;

        public static bool IsCurrent64BitProcess => Environment.Is64BitProcess;

        public int Id { get; }

        public IntPtr Handle => this.handle;

        /// <summary>
        /// The file name of the process image, with its extension.
        /// </summary>
        public string ProcessName
        {
            get
            {
                if (this.processName == null && this.handle == IntPtr.Zero)
                {
                    this.processName = GetUnixProcessName(this.Id);
                }
                else if (this.processName == null)
                {
                    var path = new StringBuilder(1024);
                    int size = path.Capacity;
                    this.processName = NativeMethods.QueryFullProcessImageName(this.handle, 0, path, ref size)
                        ? Path.GetFileName(path.ToString()) : "";
                }

                return this.processName;
            }
        }

        public bool Is64Bit
        {
            get
            {
                bool isWow64;
                if (this.handle == IntPtr.Zero)
                    return Is64BitOS;
                return Is64BitOS && NativeMethods.IsWow64Process(this.handle, out isWow64) && !isWow64;
            }
        }

        public bool IsManaged => this.HasModule(RuntimeModules);

        public static ProcessInfo FromProcessId(int processId)
        {
            // Without the Windows API (Mono on Unix) a process is known by its id alone; it must run.
            if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                Process.GetProcessById(processId).Dispose();
                return new ProcessInfo(processId, IntPtr.Zero, IntPtr.Zero);
            }

            IntPtr handle = NativeMethods.OpenProcess(ProcessQueryInformation | ProcessVmRead | Synchronize, false, processId);
            if (handle == IntPtr.Zero)
                throw new Win32Exception();

            return new ProcessInfo(processId, handle, IntPtr.Zero);
        }

        /// <summary>
        /// A new handle to this process with only the given rights; the caller owns it.
        /// </summary>
        public GaltaVan.WinInterop.SafeProcessHandle GetHandle(ProcessRights rights)
        {
            IntPtr processHandle = NativeMethods.OpenProcess((int)rights, false, this.Id);
            if (processHandle == IntPtr.Zero)
                throw new Win32Exception();

            return new GaltaVan.WinInterop.SafeProcessHandle(processHandle);
        }

        /// <summary>
        /// The processes of the given type that can be opened; others are left out.
        /// </summary>
        public static ProcessInfo[] GetProcesses(ProcessType processType)
        {
            var result = new List<ProcessInfo>();
            foreach (Process process in Process.GetProcesses())
            {
                ProcessInfo info;
                using (process)
                {
                    try
                    {
                        info = FromProcessId(process.Id);
                    }
                    catch (Win32Exception)
                    {
                        continue;
                    }
                }

                bool include = processType == ProcessType.Any
                    || (processType == ProcessType.Managed && info.IsManaged)
                    || (processType == ProcessType.Unmanaged && !info.IsManaged)
                    || (processType == ProcessType.Silverlight && info.HasModule(new[] { "agcore.dll" }));
                if (include)
                    result.Add(info);
                else
                    info.Dispose();
            }

            return result.ToArray();
        }

        /// <summary>
        /// Starts the program of startInfo with its arguments, working folder and environment.
        /// When suspended, the primary thread waits for ResumePrimaryThread.
        /// </summary>
        public static ProcessInfo StartProcess(ProcessStartInfo startInfo, bool suspended)
        {
            var commandLine = new StringBuilder("\"" + startInfo.FileName + "\"");
            if (!string.IsNullOrEmpty(startInfo.Arguments))
                commandLine.Append(' ').Append(startInfo.Arguments);

            var environment = new StringBuilder();
            var names = new List<string>();
            foreach (DictionaryEntry variable in startInfo.EnvironmentVariables)
                names.Add((string)variable.Key);
            names.Sort(StringComparer.OrdinalIgnoreCase);
            foreach (string name in names)
                environment.Append(name).Append('=').Append(startInfo.EnvironmentVariables[name]).Append('\0');
            environment.Append('\0');

            int flags = CreateUnicodeEnvironment | (suspended ? CreateSuspended : 0) | (startInfo.CreateNoWindow ? CreateNoWindow : 0);
            var startupInfo = new NativeMethods.STARTUPINFO { cb = Marshal.SizeOf(typeof(NativeMethods.STARTUPINFO)) };
            NativeMethods.PROCESS_INFORMATION processInformation;
            IntPtr environmentBlock = Marshal.StringToHGlobalUni(environment.ToString());
            try
            {
                if (!NativeMethods.CreateProcess(null, commandLine, IntPtr.Zero, IntPtr.Zero, false, flags, environmentBlock,
                        string.IsNullOrEmpty(startInfo.WorkingDirectory) ? null : startInfo.WorkingDirectory,
                        ref startupInfo, out processInformation))
                    throw new Win32Exception();
            }
            finally
            {
                Marshal.FreeHGlobal(environmentBlock);
            }

            if (!suspended)
            {
                NativeMethods.CloseHandle(processInformation.hThread);
                processInformation.hThread = IntPtr.Zero;
            }

            return new ProcessInfo(processInformation.dwProcessId, processInformation.hProcess, processInformation.hThread);
        }

        /// <summary>
        /// Sets a privilege of this process's token, e.g. "SeDebugPrivilege"; false when it could
        /// not be set.
        /// </summary>
        public static bool EnablePrivilege(string privilegeName, bool enable)
        {
            IntPtr token;
            if (!NativeMethods.OpenProcessToken(NativeMethods.GetCurrentProcess(), 0x0020 | 0x0008, out token))
                return false;

            try
            {
                var privileges = new NativeMethods.TOKEN_PRIVILEGES { PrivilegeCount = 1, Attributes = enable ? 0x00000002 : 0 };
                return NativeMethods.LookupPrivilegeValue(null, privilegeName, out privileges.Luid)
                    && NativeMethods.AdjustTokenPrivileges(token, false, ref privileges, 0, IntPtr.Zero, IntPtr.Zero)
                    && Marshal.GetLastWin32Error() == 0;
            }
            finally
            {
                NativeMethods.CloseHandle(token);
            }
        }

        /// <summary>
        /// Lets a process started suspended run; does nothing otherwise or a second time.
        /// </summary>
        public void ResumePrimaryThread()
        {
            if (this.primaryThread != IntPtr.Zero)
            {
                NativeMethods.ResumeThread(this.primaryThread);
                NativeMethods.CloseHandle(this.primaryThread);
                this.primaryThread = IntPtr.Zero;
            }
        }

        public void Dispose()
        {
            if (this.primaryThread != IntPtr.Zero)
            {
                NativeMethods.CloseHandle(this.primaryThread);
                this.primaryThread = IntPtr.Zero;
            }

            if (this.handle != IntPtr.Zero)
            {
                NativeMethods.CloseHandle(this.handle);
                this.handle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// The name of a process known by its id alone: of a program that a mono runtime runs, the
        /// program's file name (the first argument of its command line that names an .exe).
        /// </summary>
        private static string GetUnixProcessName(int processId)
        {
            string name;
            using (Process process = Process.GetProcessById(processId))
                name = process.ProcessName;
            string commandLine = "/proc/" + processId + "/cmdline";
            if (name.StartsWith("mono", StringComparison.Ordinal) && File.Exists(commandLine))
            {
                foreach (string argument in File.ReadAllText(commandLine).Split('\0'))
                {
                    if (argument.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                        return Path.GetFileName(argument);
                }
            }

            return name;
        }

        /// <summary>
        /// False also when the modules can't be read, e.g. of a process of the other bit size.
        /// </summary>
        private bool HasModule(string[] moduleNames)
        {
            try
            {
                using (Process process = Process.GetProcessById(this.Id))
                {
                    foreach (ProcessModule module in process.Modules)
                    {
                        if (Array.Exists(moduleNames, name => string.Equals(name, module.ModuleName, StringComparison.OrdinalIgnoreCase)))
                            return true;
                    }
                }
            }
            catch (Win32Exception)
            {
            }
            catch (InvalidOperationException)
            {
            }
            catch (ArgumentException)
            {
            }

            return false;
        }

        private static class NativeMethods
        {
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            internal struct STARTUPINFO
            {
                public int cb;
                public string lpReserved;
                public string lpDesktop;
                public string lpTitle;
                public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
                public short wShowWindow, cbReserved2;
                public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
            }

            [StructLayout(LayoutKind.Sequential)]
            internal struct PROCESS_INFORMATION
            {
                public IntPtr hProcess;
                public IntPtr hThread;
                public int dwProcessId;
                public int dwThreadId;
            }

            [StructLayout(LayoutKind.Sequential, Pack = 4)]
            internal struct TOKEN_PRIVILEGES
            {
                public int PrivilegeCount;
                public long Luid;
                public int Attributes;
            }

            [DllImport("kernel32.dll", SetLastError = true)]
            internal static extern IntPtr OpenProcess(int desiredAccess, bool inheritHandle, int processId);

            [DllImport("kernel32.dll", SetLastError = true)]
            internal static extern bool CloseHandle(IntPtr handle);

            [DllImport("kernel32.dll", SetLastError = true)]
            internal static extern bool IsWow64Process(IntPtr process, out bool wow64Process);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern bool QueryFullProcessImageName(IntPtr process, int flags, StringBuilder exeName, ref int size);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern bool CreateProcess(string applicationName, StringBuilder commandLine, IntPtr processAttributes, IntPtr threadAttributes,
                bool inheritHandles, int creationFlags, IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

            [DllImport("kernel32.dll", SetLastError = true)]
            internal static extern int ResumeThread(IntPtr thread);

            [DllImport("kernel32.dll")]
            internal static extern IntPtr GetCurrentProcess();

            [DllImport("advapi32.dll", SetLastError = true)]
            internal static extern bool OpenProcessToken(IntPtr process, int desiredAccess, out IntPtr token);

            [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern bool LookupPrivilegeValue(string systemName, string name, out long luid);

            [DllImport("advapi32.dll", SetLastError = true)]
            internal static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAllPrivileges, ref TOKEN_PRIVILEGES newState, int bufferLength, IntPtr previousState, IntPtr returnLength);
        }
    }
}
