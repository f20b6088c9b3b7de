namespace GaltaVan.Profiler.RealTime.Series.Memory
{
    /// <summary>
    /// The values are set explicitly from 0 to 16, so any value that is stored or mapped keeps its
    /// meaning. Keep the existing numbers and add new members after 16.
    /// </summary>
    public enum RealTimePlotType
    {
        /// <summary>
        /// Instances (Total)
        /// </summary>
        TotalInstances = 0,

        /// <summary>
        /// Instances (Live)
        /// </summary>
        LiveInstances = 1,

        /// <summary>
        /// Bytes (Total)
        /// </summary>
        TotalBytes = 2,

        /// <summary>
        /// Bytes (Live)
        /// </summary>
        LiveBytes = 3,

        /// <summary>
        /// Instances (Disposed)
        /// </summary>
        DisposedInstances = 4,

        /// <summary>
        /// Instances (Undisposed)
        /// </summary>
        UndisposedInstances = 5,

        /// <summary>
        /// Instances (Finalized)
        /// </summary>
        FinalizedInstances = 6,

        /// <summary>
        /// Allocations/sec
        /// </summary>
        AllocsPerSec = 7,

        /// <summary>
        /// Bytes/sec
        /// </summary>
        BytesPerSec = 8,

        /// <summary>
        /// GCs (Gen0)
        /// </summary>
        Gen0Gcs = 9,

        /// <summary>
        /// GCs (Gen1)
        /// </summary>
        Gen1Gcs = 10,

        /// <summary>
        /// GCs (Gen2)
        /// </summary>
        Gen2Gcs = 11,

        /// <summary>
        /// Root references
        /// </summary>
        RootReferences = 12,

        /// <summary>
        /// Non-null root references
        /// </summary>
        NonNullRootReferences = 13,

        /// <summary>
        /// Object references
        /// </summary>
        ObjectReferences = 14,

        /// <summary>
        /// Bytes moved
        /// </summary>
        BytesMoved = 15,


        /// <summary>
        /// Generation where instance lives (for live instances only)
        /// </summary>
        Generation = 16,
    }

    /// <summary>
    /// Explicit values 0 to 2 for the kind of series update.
    /// </summary>
    enum SeriesUpdate
    {
        Delta = 0,
        GC = 1,
        FullGC = 2
    }
}
