namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Which kinds of data a list of instances has, so the view shows only the columns that
    /// have something to show.
    /// </summary>
    public class InstancesSummaryFlags
    {
        public bool IsEmptyComparison { get; set; }

        public bool HasNewRemoved { get; set; }

        public bool HasAge { get; set; }

        public bool HasDisposed { get; set; }

        public bool? HasMemLeak { get; set; }

        public bool HasUnreachable { get; set; }

        public bool HasRootKind { get; set; }

        public bool HasInstanceAddress { get; set; }

        public bool? HasAnyArrayUsage { get; set; }

        public bool? HasAllArrayUsage { get; set; }

        public bool HasAnyInstanceValue { get; set; }

        public bool HasAllInstanceValue { get; set; }

        public bool HasAllInstanceNumericValue { get; set; }
    }
}
