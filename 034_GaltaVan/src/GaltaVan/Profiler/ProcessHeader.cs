using System;
using System.Globalization;

using Data = GaltaVan.NetMemProfiler.Core.Serialization;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// What a session knows about one of its profiled processes: its number in the session, its OS
    /// process id, name and start time. It is read from the session file's process header and updated
    /// from it (UpdateFrom) while the session runs.
    /// </summary>
    public sealed class ProcessHeader
    {
        public ProcessHeader(Data.ProcessHeader header, bool isPrimaryProcess)
        {
            this.ProcessId = new SessionProcessId(header.ProcessNo);
            this.UpdateFrom(header);
            this.IsPrimaryProcess |= isPrimaryProcess;
        }

        /// <summary>
        /// The header of a process that a running session profiles: pid is its OS process id,
        /// machineName "." this machine.
        /// </summary>
        public ProcessHeader(SessionProcessId processId, int pid, bool is64Bit, bool isDotNet, string machineName,
            string processName, string processPath, bool isPrimaryProcess)
            : this(new Data.ProcessHeader { ProcessNo = processId.ToValue(), Pid = pid, Is64Bit = is64Bit, IsDotNet = isDotNet,
                MachineName = machineName, ProcessName = processName, ProcessPath = processPath, IsPrimaryProcess = isPrimaryProcess }, isPrimaryProcess)
        {
        }

        /// <summary>
        /// The header of a running process of this machine that a session profiles.
        /// </summary>
        public ProcessHeader(SessionProcessId processId, GaltaVan.Diagnostics.ProcessInfo processInfo, bool isPrimaryProcess)
            : this(processId, processInfo.Id, processInfo.Is64Bit, true, ".", processInfo.ProcessName, processInfo.ProcessName, isPrimaryProcess)
        {
        }

        public SessionProcessId ProcessId { get; }

        public int OsPid { get; private set; }

        public string ProcessName { get; private set; }

        public bool IsPrimaryProcess { get; private set; }

        /// <summary>
        /// Null when the session file doesn't hold the start time.
        /// </summary>
        public DateTime? ProcessStartTime { get; private set; }

        /// <summary>
        /// Takes the values of a newer header of the same process.
        /// </summary>
        public void UpdateFrom(Data.ProcessHeader header)
        {
            this.OsPid = header.Pid;
            this.ProcessName = header.ProcessName;
            this.IsPrimaryProcess = header.IsPrimaryProcess;
            DateTime startTime;
            this.ProcessStartTime = DateTime.TryParse(header.ProcessStartTime, CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind, out startTime) ? startTime : (DateTime?)null;
        }
    }
}
