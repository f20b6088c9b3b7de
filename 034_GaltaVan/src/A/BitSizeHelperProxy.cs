/*
 * Starts a separate BitSizeHelper.exe of a chosen bitness and talks to it over two anonymous
 * pipes: one carries commands from this process, the other carries replies back. Every call
 * follows the same pattern. It writes a short command code and its arguments through writer,
 * flushes, then reads the reply fields from reader in a fixed order. Process handles sent to the
 * helper must first be duplicated into it with DuplicateHandleToHelper, because a handle value
 * only means something inside the process that owns it. Dispose sends the shut-down command, waits
 * briefly for the helper to exit and closes both pipe ends.
 */
using System;
using System.Runtime.InteropServices;
using GaltaVan.WinInterop;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Diagnostics;
using System.Collections;
using System.Globalization;
using System.ComponentModel;
using GaltaVan.WinInterop.Kernel;
using Architecture = GaltaVan.Profiler.Runtime.Architecture;

namespace A
{
    /// <summary>
    /// Requests and replies share one pipe pair and are matched only by order, so each call must
    /// read its whole reply before the next command is written. The class takes no lock, so callers
    /// on several threads have to serialize access themselves.
    /// </summary>
    internal class BitSizeHelperProxy : IDisposable
    {
        private const string HelperFileName = "BitSizeHelper.exe";
        /// <summary>
        /// Command codes are typed short so that BinaryWriter.Write picks its two-byte overload and
        /// every command goes out as two bytes. Changing the type to int would make it four bytes
        /// and shift every field after it.
        /// </summary>
        private const short CmdShutDown = 0;
        private const short CmdGetRuntimeInfos = 1;
        private const short CmdIsCorMemoryDump = 2;
        private const short CmdRunNonElevated = 3;
        private const short CmdGetRuntimeInfo = 4;
        private const short CmdProfApiEvent = 5;
        private const short CmdNewProcess = 6;
        private const short CmdShowMessageBox = 7;
        private const short CmdVirtualQueryEx = 8;
        private const short CmdGetModuleFromAddress = 9;
        private const short CmdGetMethodFromAddress = 10;
        private const short CmdGetExportAddresses = 11;
        private const short CmdGetVirtualAddressSpace = 12;
        private const short CmdGetActivityName = 13;
        /// <summary>
        /// Win32 STARTF_FORCEOFFFEEDBACK, which keeps the busy cursor from showing while the helper
        /// starts.
        /// </summary>
        private const int StartfForceOffFeedback = 0x80;
        /// <summary>
        /// Win32 DUPLICATE_SAME_ACCESS: the duplicate gets the source's access rights, so the
        /// desired-access argument of DuplicateHandle is ignored.
        /// </summary>
        private const int DuplicateSameAccess = 2;
        /// <summary>
        /// Win32 WAIT_TIMEOUT, the result WaitForSingleObject returns when the wait ends before the
        /// object is signaled.
        /// </summary>
        private const int WaitTimeout = 258;
        private static readonly ILogger Log = LoggerManager.GetLogger("-GaltaVan.Profiler.BitSizeHelper");
        /// <summary>
        /// Handle to the helper process. It is the target of every handle duplication, is waited on
        /// during Dispose, and is null afterwards.
        /// </summary>
        private SafeProcessHandle helperProcess;
        /// <summary>
        /// Read end of the reply pipe; the write end is handed to the helper.
        /// </summary>
        private Microsoft.Win32.SafeHandles.SafeFileHandle pipeReadHandle;
        /// <summary>
        /// Write end of the command pipe; the read end is handed to the helper.
        /// </summary>
        private Microsoft.Win32.SafeHandles.SafeFileHandle pipeWriteHandle;
        private BJ reader;
        private System.IO.BinaryWriter writer;
        private bool isDisposed;
        /// <summary>
        /// Bitness the helper actually runs with, after a 32-bit OS has forced it to false;
        /// ReadRuntimeInfo uses it to choose the architecture of runtime records.
        /// </summary>
        private bool is64Bit;

        /// <param name="use64Bit">If true, a 64-bit bitsize helper will be started, otherwise a 32-bit.</param>
        internal BitSizeHelperProxy(bool use64Bit, bool reserved)
        {
            // A 64-bit helper cannot run on a 32-bit OS, so the request is lowered to 32-bit
            // without an error.
            if (!ProcessInfo.Is64BitOS)
            {
                use64Bit = false;
            }

            this.is64Bit = use64Bit;
            // Passed quoted as the helper's second command-line argument.
            string providerName = "";
                
            Log.Info("Initializing BitSizeHelper");

            // Security attributes shared by both CreatePipe calls below.
            AW securityAttributes = new AW();
            securityAttributes.J = true;
            securityAttributes.R = IntPtr.Zero;
            securityAttributes.Q = Marshal.SizeOf<AW>(securityAttributes);

            IntPtr pipeServerRead, pipeClientRead, pipeClientWrite, pipeServerWrite;

            // Two one-way pipes, each with a 64 KiB buffer. The server pair carries commands to
            // the helper and the client pair carries replies back. The helper gets its ends by
            // inheritance, with their numeric values on its command line.
            UnsafeNativeMethods.CreatePipe(out pipeServerRead, out pipeServerWrite, ref securityAttributes, 65536);
            UnsafeNativeMethods.CreatePipe(out pipeClientRead, out pipeClientWrite, ref securityAttributes, 65536);

            // Only the ends this process keeps are wrapped with ownership, so closing the streams
            // later closes them. The helper's ends stay raw IntPtrs and are closed by hand after
            // CreateProcess.
            this.pipeReadHandle = new Microsoft.Win32.SafeHandles.SafeFileHandle(pipeClientRead, true); // owner
            this.pipeWriteHandle = new Microsoft.Win32.SafeHandles.SafeFileHandle(pipeServerWrite, true);// owner

            Log.Info("m_hProxyRead: " + pipeServerRead.ToString());
            Log.Info("m_hPipeWrite: " + pipeServerWrite.ToString());
            Log.Info("m_hPipeRead: " + pipeClientRead.ToString());
            Log.Info("m_hProxyWrite: " + pipeClientWrite.ToString());

            // Both streams use UTF-16 for strings, and BinaryWriter prefixes each string with its
            // byte length, so the helper has to encode and decode strings the same way.
            this.reader = new BJ(new System.IO.FileStream(this.pipeReadHandle, System.IO.FileAccess.Read), true, System.Text.Encoding.Unicode);
            this.writer = new System.IO.BinaryWriter(new System.IO.FileStream(this.pipeWriteHandle, System.IO.FileAccess.Write), System.Text.Encoding.Unicode);

            Log.Info("Pipes created");

            STARTUPINFO startupInfo = new STARTUPINFO();
            startupInfo.cb = Marshal.SizeOf(typeof(STARTUPINFO));
            startupInfo.dwFlags = StartfForceOffFeedback;

            PROCESS_INFORMATION processInfo = new PROCESS_INFORMATION();

            // The helper exe is looked up in the native folder for the chosen bitness.
            string proxyFolder = GetHelperFolder(use64Bit);

            string helperPath = System.IO.Path.Combine(proxyFolder, HelperFileName);

            // The helper receives its exe path and providerName, each quoted, followed by the
            // decimal values of pipeServerRead (where it reads commands) and pipeClientWrite
            // (where it writes replies). For example, handles 1234 and 5678 end the line with 1234
            // 5678.
            string helperCommandLine = string.Format(System.Globalization.CultureInfo.InvariantCulture, "\"{0}\" \"{1}\" {2} {3}", helperPath, providerName, pipeServerRead, pipeClientWrite);
            // bInheritHandles is true so that the helper gets its own copies of the pipe handles
            // whose values are on its command line.
            if (UnsafeNativeMethods.CreateProcess(
              null,   // lpApplicationName
              helperCommandLine,   // lpCommandLine
              IntPtr.Zero,   // lpProcessAttributes
              IntPtr.Zero,   // lpThreadAttributes
              true,  // bInheritHandles
              0,      // dwCreationFlags
              IntPtr.Zero,   // lpEnvironment
              null,  // lpCurrentDirectory
              startupInfo,  // lpStartupInfo
              processInfo   // lpProcessInformation
              ))
            {
                Log.Info("BitSizeHelper process created.");

                this.helperProcess = new SafeProcessHandle(processInfo.hProcess);
                // The thread handle is not needed; only the process handle is kept.
                UnsafeNativeMethods.CloseHandle(processInfo.hThread);
                // The helper now holds its own inherited copies of its pipe ends, so ours are
                // closed.
                UnsafeNativeMethods.CloseHandle(pipeServerRead);
                // Once this process drops its copy of the reply write end, a read on the reply
                // pipe fails instead of blocking forever if the helper exits.
                UnsafeNativeMethods.CloseHandle(pipeClientWrite);
            }
            else
            {
                Log.Error("Failed to create BitSizeHelper process: " + Marshal.GetLastWin32Error());
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error(), "Failed to start bitsize helper.");
            }
        }

        private static string GetHelperFolder(bool use64Bit)
        {
            return GaltaVan.Profiler.ProfilerFolders.GetNativeBasePath(use64Bit);
        }

        /// <returns>Returns a list of all Common Language Runtimes in the process.</returns>
        internal ClrInfo[] GetRuntimeInfos()
        {
            ArrayList infos = new ArrayList();
            this.writer.Write(CmdGetRuntimeInfos);
            this.writer.Flush();
            // The reply is a count followed by that many runtime records. Records for unmanaged
            // entries come back null and are dropped, so the array can be shorter than the count:
            // a count of 3 with one unmanaged entry yields 2 ClrInfo objects.
            int count = this.reader.UQ();
            for (int i = 0; i < count; i++)
            {
                ClrInfo info = this.ReadRuntimeInfo();
                if (info != null)
                {
                    infos.Add(info);
                }
            }
            return (ClrInfo[])infos.ToArray(typeof(ClrInfo));
        }

        internal ClrInfo GetRuntimeInfo(int pid)
        {
            // Asks about a single process by pid. The reply is one runtime record, so the result
            // is null when the helper reports the process as unmanaged.
            this.writer.Write(CmdGetRuntimeInfo);
            this.writer.Write(pid);
            this.writer.Flush();
            return this.ReadRuntimeInfo();
        }

        /// <summary>
        /// Consumes one record in this order: version, managed flag, runtime path, runtime count,
        /// then that many runtime entries. All fields are read even when the managed flag is zero,
        /// which keeps the stream aligned for whatever follows; only then is null returned.
        /// </summary>
        private ClrInfo ReadRuntimeInfo()
        {
            int version = this.reader.UQ();

            bool isManaged = (this.reader.JQ() != 0);

            string mscorWksPath = this.reader.RQ();

            int len = this.reader.UQ();

            RuntimeInfo[] clrFlavors = new RuntimeInfo[len];

            for (int i = 0; i < len; i++)
            {
                // Runtime entries are tagged with the helper's bitness, not with a bitness
                // reported in the record.
                RuntimeInfo clrFlavor = RuntimeInfo.N(this.reader, this.is64Bit ? Architecture.X64 : Architecture.X86);
                clrFlavors[i] = clrFlavor;
            }

            ClrInfo runtimeInfo = null;
            if (isManaged)
            {
                runtimeInfo = new ClrInfo(version, mscorWksPath, clrFlavors);
            }
            return runtimeInfo;
        }

        internal MemoryDumpInfo GetMemoryDumpInfo(string prefix)
        {
            this.writer.Write(CmdIsCorMemoryDump);
            this.writer.Write(prefix);
            this.writer.Flush();

            // A zero leading flag returns null with nothing more read; otherwise three flags and
            // the runtime list follow.
            if (this.reader.JQ() != 0)
            {
                bool totalCountValid = this.reader.JQ() != 0;
                // Unlike ReadRuntimeInfo, the runtime entries here take their architecture from
                // this flag sent in the reply, which can differ from the helper's own bitness.
                bool is64Bit = this.reader.JQ() != 0;
                bool zipped = this.reader.JQ() != 0;

                int len = this.reader.UQ();
                RuntimeInfo[] clrFlavors = new RuntimeInfo[len];

                for (int i = 0; i < len; i++)
                {
                    clrFlavors[i] = RuntimeInfo.N(this.reader, is64Bit ? Architecture.X64 : Architecture.X86);
                }
                return new MemoryDumpInfo(is64Bit, zipped, totalCountValid, clrFlavors);
            }
            return null;
        }

        /// <summary>
        /// Run a process non-elevated (if the current process is elevated) and get its process id. Note: This only works when the instance was started with same bitness as the OS.
        /// </summary>
        internal int RunNonElevated(string programPath, string arguments, string workingDirectory, byte[] base64UserSID)
        {
            const short proc = CmdRunNonElevated;

            // A proxy created with use64Bit on a 64-bit OS passes this check, while a 32-bit
            // helper on a 64-bit OS throws before anything is written.
            if (this.is64Bit != ProcessInfo.Is64BitOS)
            {
                throw new System.InvalidOperationException("RunNonElevated should only be called for a BitSizeHelper that have the same bitness as the OS.");
            }
            if (programPath == null || programPath.Length == 0)
            {
                throw new System.ArgumentException("programPath must be specified", "programPath");
            }

            this.writer.Write(proc);
            this.writer.Write(programPath);
            // Null arguments and a null working directory go out as empty strings, because
            // BinaryWriter.Write throws on a null string.
            this.writer.Write((arguments != null) ? arguments : "");
            this.writer.Write((workingDirectory != null) ? workingDirectory : "");
            // BinaryWriter writes a byte array without a length, so the length goes first; a
            // length of 0 means no SID bytes follow.
            if (base64UserSID != null)
            {
                this.writer.Write(base64UserSID.Length);
                this.writer.Write(base64UserSID);
            }
            else
            {
                this.writer.Write(0);
            }
            this.writer.Flush();
            return this.reader.UQ();
        }

        public bool ShowMessageBox(SafeProcessHandle handle, string text, string caption)
        {
            const short proc = CmdShowMessageBox;
            // The target handle is duplicated into the helper so that the value sent is valid
            // there. The using block closes that duplicate inside the helper only after the reply
            // has been read.
            using (HelperProcessHandle processHandle = this.DuplicateHandleToHelper(handle))
            {
                this.writer.Write(proc);
                this.writer.Write(processHandle.DangerousGetHandle().ToInt64());
                this.writer.Write(text ?? "");
                this.writer.Write(caption ?? "");
                this.writer.Flush();
                return this.reader.NQ();
            }
        }

        internal int SendProfApiEvent(int profApiThreadID, int threadState, ref Guid providerId, string providerName, string eventName, string filePath)
        {
            // The Guid goes out as its 16 raw bytes. providerName and eventName are written as
            // given, so they must not be null, while a null filePath is sent as an empty string.
            this.writer.Write(CmdProfApiEvent);
            this.writer.Write(profApiThreadID);
            this.writer.Write(threadState);
            this.writer.Write(providerId.ToByteArray());
            this.writer.Write(providerName);
            this.writer.Write(eventName);
            this.writer.Write(filePath ?? "");
            this.writer.Flush();
            return this.reader.UQ();
        }

        internal XD StartProcess(string profAPIPath, bool suspend)
        {
            const short proc = CmdNewProcess;
            // suspend goes on the wire as a single byte. The reply is the new process id followed
            // by its thread id, returned together in an XD.
            this.writer.Write(proc);
            this.writer.Write(profAPIPath);
            this.writer.Write(suspend);
            this.writer.Flush();
            int pid = this.reader.UQ();
            int tid = this.reader.UQ();
            return new XD()
            {
                Q = pid,
                R = tid
            };

        }

        /// <summary>
        /// Copies handle from this process into the helper with the same access rights and no
        /// inheritance. The returned value is only meaningful inside the helper, so commands send
        /// it rather than the original handle. Disposing the result closes the copy inside the
        /// helper.
        /// </summary>
        internal HelperProcessHandle DuplicateHandleToHelper(SafeHandle handle)
        {
            IntPtr dupHandle;
            UnsafeNativeMethods.DuplicateHandle(
                  UnsafeNativeMethods.GetCurrentProcess(),
                  handle, this.helperProcess, out dupHandle, 0, false, DuplicateSameAccess);
            return new HelperProcessHandle(dupHandle, this.helperProcess);
        }

        internal bool VirtualQueryEx(SafeHandle processHandle, ulong address, MemoryBasicInformation buffer)
        {
            const short proc = CmdVirtualQueryEx;
            // Only the numeric value of processHandle is sent, so it must be a handle valid in the
            // helper, such as one returned by DuplicateHandleToHelper.
            this.writer.Write(proc);
            this.writer.Write(processHandle.DangerousGetHandle().ToInt64());
            this.writer.Write(address);
            this.writer.Flush();
            // buffer is filled only on success, in the fixed field order of the reply. On failure
            // nothing more is read and its fields keep their previous values.
            bool success = this.reader.NQ();
            if (success)
            {
                buffer.BaseAddress = (ulong)this.reader.SQ();
                buffer.AllocationBase = (ulong)this.reader.SQ();
                buffer.AllocationProtect = this.reader.DQ();
                buffer.RegionSize = (ulong)this.reader.SQ();
                buffer.State = this.reader.DQ();
                buffer.Protect = this.reader.DQ();
                buffer.Type = this.reader.DQ();
            }
            return success;
        }

        internal ulong GetVirtualAddressSpace()
        {
            // Takes no arguments; the reply is a single 64-bit value.
            this.writer.Write(CmdGetVirtualAddressSpace);
            this.writer.Flush();
            return this.reader.SQ();
        }

        internal string GetModuleFromAddress(SafeHandle processHandle, ulong address)
        {
            // The same handle rule as VirtualQueryEx applies; the reply is one string, as it is
            // for GetMethodFromAddress below.
            this.writer.Write(CmdGetModuleFromAddress);
            this.writer.Write(processHandle.DangerousGetHandle().ToInt64());
            this.writer.Write(address);
            this.writer.Flush();
            return this.reader.RQ();
        }

        internal string GetMethodFromAddress(SafeHandle processHandle, ulong address)
        {
            this.writer.Write(CmdGetMethodFromAddress);
            this.writer.Write(processHandle.DangerousGetHandle().ToInt64());
            this.writer.Write(address);
            this.writer.Flush();
            return this.reader.RQ();
        }

        internal ulong[] GetExportAddresses(SafeHandle processHandle)
        {
            this.writer.Write(CmdGetExportAddresses);
            this.writer.Write(processHandle.DangerousGetHandle().ToInt64());
            this.writer.Flush();
            // The result holds the count in element 0 and the addresses after it. A count of 3
            // gives a length-4 array [3, a, b, c], and a count of 0 gives [0].
            ulong count = this.reader.SQ();
            ulong[] addresses = new ulong[count + 1];
            addresses[0] = count;
            for (ulong i = 0; i < count; i++)
            {
                addresses[i + 1] = this.reader.SQ();
            }
            return addresses;
        }

        internal string GetActivityName(System.Guid activityId)
        {
            this.writer.Write(CmdGetActivityName);
            // The activity id goes out as its 16 raw bytes; the reply is a single string.
            this.writer.Write(activityId.ToByteArray());
            this.writer.Flush();
            return this.reader.RQ();
        }

        public void Dispose()
        {
            if (!this.isDisposed)
            {

                // The flag is set before anything else, so a second call does nothing even if a
                // step below throws.
                this.isDisposed = true;

                // shut down the process
                this.writer.Write(CmdShutDown);
                this.writer.Flush();

                if (this.helperProcess != null)
                {
                    // allow the process some time to close
                    if (UnsafeNativeMethods.WaitForSingleObject(this.helperProcess.DangerousGetHandle(), 100) == WaitTimeout)
                    {
                        // A timeout after 100 ms is only logged; the process handle is closed
                        // either way.
                        Log.Warn("BitSizeHelper process close timed out.");
                    }

                    this.helperProcess.Close();
                    this.helperProcess = null;
                }

                if (this.reader != null)
                {
                    this.reader.XQ();
                }

                if (this.writer != null)
                {
                    // Closing the writer closes its FileStream and with it the command pipe's
                    // write end.
                    this.writer.Close();
                }
                this.reader = null;
                this.writer = null;

            }
        }

        /// <summary>
        /// Built only by ReadRuntimeInfo and only when the managed flag is set, so every ClrInfo
        /// describes a managed process.
        /// </summary>
        internal class ClrInfo
        {
            internal int Version;
            internal string RuntimePath;
            internal RuntimeInfo[] Runtimes;
            internal ClrInfo(int version, string runtimePath, RuntimeInfo[] runtimes)
            {
                this.RuntimePath = runtimePath;
                this.Version = version;
                this.Runtimes = runtimes;
            }
        }
    }
}
