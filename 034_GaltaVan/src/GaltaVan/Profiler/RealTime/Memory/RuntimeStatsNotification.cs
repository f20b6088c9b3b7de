namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// The GC statistics of one runtime as the profiled process reports them: collections per
    /// generation, the bytes moved and the root references.
    /// </summary>
    internal struct RuntimeStatsNotification
    {
        internal int Gen0GcCount;

        internal int Gen1GcCount;

        internal int Gen2GcCount;

        internal long BytesMoved;

        internal int RootReferencesCount;

        internal int NonNullRootReferencesCount;

        /// <summary>The generation of the GC the report was taken at; negative when it was taken at no GC.</summary>
        internal int Generation;

        /// <summary>The object references counted at a full GC.</summary>
        internal int ObjectReferencesCount;
    }
}
