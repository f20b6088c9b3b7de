namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// The update of one unmanaged resource (u) under one resource kind (n) in a real-time report.
    /// </summary>
    internal struct ResourceDeltaItem
    {
        internal uint u;
        internal uint n;
        // The resource's counts in the report.
        internal RealTimeResourceDeltaBufferItem counts;
    }
}
