namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// An instance update of one type that the agent reports: its instance and reference totals and
    /// the instances undisposed and finalized since the last report.
    /// </summary>
    internal interface IInstanceUpdateEntry
    {
        int InstanceCount { get; }

        long TotalBytes { get; }

        int ReferenceCount { get; }

        long ReferenceBytes { get; }

        int UndisposedCount { get; }

        int FinalizedCount { get; }
    }
}
