namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// The update of one unmanaged resource (ResourceId) under one resource kind (KindId) in a real-time report.
    /// </summary>
    internal struct ResourceDeltaItem
    {
        internal uint ResourceId;
        internal uint KindId;
        // The resource's counts in the report.
        internal RealTimeResourceDeltaBufferItem counts;
    }
}
