namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The status information of the current profiling session shown in the status bar: the live
    /// instance and byte counts of the primary snapshot and their change since the comparison
    /// snapshot, or the active status message.
    /// </summary>
    public class ProfilerStatus
    {
        public ProfilerStatus(bool isFiltered, int totalInstances, int deltaInstances, long totalBytes, long deltaBytes,
            long instanceDataBytesCollected, long? peakBytesCount, string message, bool allowCancel)
        {
            this.IsFiltered = isFiltered;
            this.TotalInstances = totalInstances;
            this.DeltaInstances = deltaInstances;
            this.TotalBytes = totalBytes;
            this.DeltaBytes = deltaBytes;
            this.InstanceDataBytesCollected = instanceDataBytesCollected;
            this.PeakBytesCount = peakBytesCount;
            this.Message = message;
            this.AllowCancel = allowCancel;
        }

        /// <summary>
        /// Gets whether the counts are limited by the class filter.
        /// </summary>
        public bool IsFiltered { get; }

        public int TotalInstances { get; }

        public int DeltaInstances { get; }

        public long TotalBytes { get; }

        public long DeltaBytes { get; }

        public long InstanceDataBytesCollected { get; }

        public long? PeakBytesCount { get; }

        public string Message { get; }

        public bool AllowCancel { get; }
    }
}
