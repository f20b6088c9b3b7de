using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace GaltaVan.NetMemProfiler.Core.Serialization
{
    [Serializable,XmlType(Namespace=ProfilerProject.Namespace)]
    public sealed class ProcessHeader
    {
        public int ProcessNo;
        public bool Is64Bit;
        public bool ResourceTrackerEnabled;
        public bool IsDotNet;
        public string MachineName;
        public int Pid;
        public string ProcessName;
        public string ProcessPath;
        /// <summary>
        /// Members with a DefaultValue are left out when they equal it, so a missing element reads
        /// back as false, null or 0.
        /// </summary>
        [DefaultValue(false)]
        public bool IsPrimaryProcess;
        [DefaultValue(null)]
        public string ProcessStartTime;

        public ProfilingType ProfilingType;
        [DefaultValue(null)]
        public bool? IsAttached;
        [DefaultValue(0)]
        public int ExitCode;
        /// <summary>
        /// Has no DefaultValue, so XmlSerializer writes it as a nil element when null instead of
        /// leaving it out.
        /// </summary>
        public int? AvailableRealTimeData;
    }

    [Serializable, XmlType(Namespace = ProfilerProject.Namespace)]
    public sealed class ProcessInfo
    {
        public int Pid;
        public string MachineName;
        public string ProcessPath;
        public string ProcessName;
        public bool Is64Bit;
        public bool IsDotNet;
    }

    [Serializable,XmlType(Namespace=ProfilerProject.Namespace)]
    public class CollectedSnapshotInfo
    {
        /// <summary>
        /// The time of the snapshot.
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        /// The total bytes allocated at the end of the snapshot
        /// </summary>
        public long TotalBytesCount { get; set; }

        /// <summary>
        /// The total number of bytes still live at the end of the snapshot.
        /// </summary>
        public long LiveBytesCount { get; set; }
    }

}
