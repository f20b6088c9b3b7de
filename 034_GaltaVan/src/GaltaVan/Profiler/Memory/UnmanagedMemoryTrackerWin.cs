/*
 * Reads memory information about another Windows process through its handle. It queries regions
 * with VirtualQueryEx, reads the working-set page list with QueryWorkingSet, and gets the file
 * names of mapped views and modules. Structure layouts and call widths follow the bitness of the
 * profiler process, while MaxAddress follows the target's. A working set handed to SetWorkingSet
 * replaces live queries. BinaryFiberEvent holds one fiber event record read from or written to a
 * binary stream, and the fiber cookie is present only from file version 800.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory;
using GaltaVan.WinInterop.Kernel;

namespace GaltaVan.Profiler.Memory
{
    internal class WinProcessMemoryAccessor : IProcessMemoryAccessor, IDisposable
    {
        /// <summary>
        /// Working-set buffer sizes in entries: the starting length, and the caps for 32-bit and
        /// 64-bit entries past which growth stops with an exception.
        /// </summary>
        private const uint InitialWorkingSetLength = 65536u;
        private const uint MaxWorkingSetLength32 = 1048576u;
        private const uint MaxWorkingSetLength64 = 268435455u;
        /// <summary>
        /// Characters reserved for each file name result.
        /// </summary>
        private const int MaxFileNameLength = 16384;

        private GaltaVan.Diagnostics.ProcessInfo _processInfo;
        private ulong[] _workingSet;
        /// <summary>
        /// Output buffers reused by every VirtualQueryEx call and overwritten each time, so
        /// concurrent queries on one accessor share them.
        /// </summary>
        private MemoryBasicInformation32 _memoryInfo32 = new MemoryBasicInformation32();
        private MemoryBasicInformation64 _memoryInfo64 = new MemoryBasicInformation64();

        private static readonly ILogger s_logger = LoggerManager.GetLogger(typeof(WinProcessMemoryAccessor));

        internal WinProcessMemoryAccessor(GaltaVan.Diagnostics.ProcessInfo processInfo)
        {
            _processInfo = processInfo;
        }

        public bool Is64Bit
        {
            get { return _processInfo.Is64Bit; }
        }

        public ulong MaxAddress
        {
            get
            {
                // For a 64-bit target the limit is one past the system's highest application
                // address, which makes it exclusive. A 32-bit target uses the tracker's fixed
                // MaxAddress32.
                if (_processInfo.Is64Bit)
                {
                    SystemInfo systemInfo = new SystemInfo();
                    UnsafeNativeMethods.GetSystemInfo(systemInfo);
                    return (ulong)(((IntPtr)systemInfo.MaximumApplicationAddress).ToInt64() + 1L);
                }
                return UnmanagedMemoryTracker.MaxAddress32;
            }
        }

        public ulong TranslateAddress(ulong address)
        {
            // Addresses are returned unchanged; this accessor needs no translation.
            return address;
        }

        public bool QueryMemoryRegion(ulong address, MemoryRegionInfo regionInfo)
        {
            bool found;
            // The structure and call are chosen by the profiler's own bitness, and the 32-bit
            // branch passes the address as 32 bits. VirtualQueryEx returns the bytes written, so
            // zero means no region was described and regionInfo is left untouched.
            if (GaltaVan.Diagnostics.ProcessInfo.IsCurrent64BitProcess)
            {
                found = UnsafeNativeMethods.VirtualQueryEx64(_processInfo.Handle, address, _memoryInfo64, (uint)Marshal.SizeOf(typeof(MemoryBasicInformation64))) != 0L;
                if (found)
                    regionInfo.Assign(_memoryInfo64);
            }
            else
            {
                found = UnsafeNativeMethods.VirtualQueryEx32(_processInfo.Handle, (uint)address, _memoryInfo32, (uint)Marshal.SizeOf(typeof(MemoryBasicInformation32))) != 0;
                if (found)
                    regionInfo.Assign(_memoryInfo32);
            }
            return found;
        }

        public ulong[] GetWorkingSet()
        {
            // A set given to SetWorkingSet is returned as it is. Otherwise the process is queried
            // on every call, and the result is not stored.
            if (_workingSet != null)
                return _workingSet;

            s_logger.Info("Initializing working set");
            ulong[] workingSet;
            if (GaltaVan.Diagnostics.ProcessInfo.IsCurrent64BitProcess)
                workingSet = QueryWorkingSet64();
            else
                workingSet = QueryWorkingSet32();
            s_logger.Info("Working set initialized");
            return workingSet;
        }

        private ulong[] QueryWorkingSet64()
        {
            ulong[] buffer = new ulong[InitialWorkingSetLength];
            while (true)
            {
                try
                {
                    // The first entry receives the page count and each later entry one page. It is
                    // zeroed so that a failed call which wrote no count is recognised.
                    buffer[0] = 0ul;
                    bool succeeded = PsapiMethods.QueryWorkingSet64(_processInfo.Handle, buffer, buffer.Length * 8);
                    uint count = (uint)buffer[0];
                    // A failed call with a nonzero count is treated as a buffer that was too
                    // small, and the growth below handles it.
                    if (!succeeded && count == 0u)
                        throw new UnmanagedMemoryTrackerException("Failed to retrieve working set.");

                    // The count must leave room for the header entry. With 65536 entries, a count
                    // of 65535 or more triggers a retry with count + 1000 entries, so 70000 gives
                    // 71000. On success the whole buffer is returned, including the header and any
                    // unused tail.
                    if (count < buffer.Length - 1)
                        return buffer;

                    // Growth ends with an exception once the buffer has reached the 64-bit cap.
                    if (buffer.Length >= MaxWorkingSetLength64)
                        throw new UnmanagedMemoryTrackerException("Failed to retrieve working set.");

                    buffer = new ulong[(int)count + 1000];
                }
                catch (Exception e)
                {
                    // The catch also takes the exceptions thrown inside the try, so each failure
                    // reaches the caller wrapped around the original, after one error log.
                    s_logger.Error("Working set initialization failed");
                    throw new UnmanagedMemoryTrackerException("Failed to retrieve working set.", e);
                }
            }
        }

        private ulong[] QueryWorkingSet32()
        {
            uint[] buffer = new uint[InitialWorkingSetLength];
            uint count;
            while (true)
            {
                try
                {
                    buffer[0] = 0u;
                    bool succeeded = PsapiMethods.QueryWorkingSet32(_processInfo.Handle, buffer, buffer.Length * 4);
                    count = buffer[0];
                    if (!succeeded && count == 0u)
                        throw new UnmanagedMemoryTrackerException("Failed to retrieve working set.");

                    if (count < buffer.Length - 1)
                        break;

                    // Growth ends with an exception once the buffer has reached the 32-bit cap.
                    if (buffer.Length >= MaxWorkingSetLength32)
                        throw new UnmanagedMemoryTrackerException("Failed to retrieve working set.");

                    buffer = new uint[(int)count + 1000];
                }
                catch (Exception e)
                {
                    s_logger.Error("Working set initialization failed");
                    throw new UnmanagedMemoryTrackerException("Failed to retrieve working set.", e);
                }
            }

            // Copies the header entry plus count page entries into 64-bit values. The result keeps
            // the 64-bit path's layout with the unused tail cut off.
            ulong[] workingSet = new ulong[(int)count + 1];
            for (int i = 0; i < workingSet.Length; i++)
            {
                workingSet[i] = buffer[i];
            }
            return workingSet;
        }

        public void SetWorkingSet(ulong[] workingSet)
        {
            _workingSet = workingSet;
        }

        public string GetMappedFileName(ulong address)
        {
            StringBuilder fileName = new StringBuilder(MaxFileNameLength);
            // Both name queries return null when the native call reports zero characters, which is
            // how failure is signalled.
            if (PsapiMethods.GetMappedFileName(_processInfo.Handle, (UIntPtr)address, fileName, fileName.Capacity) > 0)
                return fileName.ToString();
            return null;
        }

        public string GetModuleFileName(ulong address)
        {
            StringBuilder fileName = new StringBuilder(MaxFileNameLength);
            if (PsapiMethods.GetModuleFileNameEx(_processInfo.Handle, (UIntPtr)address, fileName, fileName.Capacity) > 0)
                return fileName.ToString();
            return null;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Holds one fiber event: its type, thread, call stack, fiber cookie, stack offset and three
    /// parameters. They are read from and written to a binary record in that field order.
    /// </summary>
    internal class BinaryFiberEvent
    {
        private int _eventType;
        private CallStackId _callStackId;
        private uint _tid;
        private uint _fiberCookie;
        private int _stackOffset;
        private long _param1;
        private int _param2;
        private long _param3;

        internal BinaryFiberEvent(int eventType, uint threadId, CallStackId callStackId, uint fiberCookie, int stackOffset, long param1, int param2, long param3)
        {
            _eventType = eventType;
            _tid = threadId;
            _callStackId = callStackId;
            _fiberCookie = fiberCookie;
            _stackOffset = stackOffset;
            _param1 = param1;
            _param2 = param2;
            _param3 = param3;
        }


        internal BinaryFiberEvent(BinaryBlockReader reader, int fileVersion)
        {
            _eventType = reader.ReadInt32();
            _tid = reader.ReadUInt32();
            _callStackId = new CallStackId(reader.ReadUInt32());
            // Files before version 800 carry no fiber cookie, so for them it stays 0.
            if (fileVersion >= 800)
            {
                _fiberCookie = reader.ReadUInt32();
            }
            _stackOffset = reader.ReadInt32();
            _param1 = reader.ReadInt64();
            _param2 = reader.ReadInt32();
            _param3 = reader.ReadInt64();
        }
      
        internal int EventType
        {
            get { return _eventType; }
        }

        public CallStackId CallStackId
        {
            get { return _callStackId; }
        }

        public uint ThreadId
        {
            get { return _tid; }
        }

		/// <summary>
		/// Returns the fiber cookie read from the record or given to the constructor.
		/// </summary>
		public uint FiberId
		{
			get { return _fiberCookie; }
		}

		public int StackOffset
        {
            get { return _stackOffset; }
        }

        public long Param1
        {
            get { return _param1; }
        }

        public int Param2
        {
            get { return _param2; }
        }

        public long Param3
        {
            get { return _param3; }
        }

        internal void WriteBinary(System.IO.BinaryWriter bw)
        {
            // The cookie is always written, so the output follows the layout of version 800 and
            // later, whatever version the event was read from.
            bw.Write(_eventType);
            bw.Write(_tid);
            bw.Write(_callStackId.Value);
            bw.Write(_fiberCookie);
            bw.Write(_stackOffset);
            bw.Write(_param1);
            bw.Write(_param2);
            bw.Write(_param3);
        }
    }
}
