namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// The GC data of one type that the agent reports after a full GC: the live instances and bytes,
    /// and the number of collections.
    /// </summary>
    internal struct GcDataEntry
    {
        internal int LiveInstanceCount;
        internal long LiveBytes;
        internal int CollectionCount;
    }
}
