namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The live instance counts of a session shown on a view's status line, with their change
    /// since the previous status. MaxBytes is null when peak memory is not tracked.
    /// </summary>
    public class StatusInformation
    {
        public long InstanceCount { get; set; }

        public long InstanceCountChange { get; set; }

        public long TotalBytes { get; set; }

        public long TotalBytesChange { get; set; }

        public long InstanceDataSize { get; set; }

        public long? MaxBytes { get; set; }
    }
}
