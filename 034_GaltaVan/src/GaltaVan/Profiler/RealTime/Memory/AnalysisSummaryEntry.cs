namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// The positions an entry's buffers are written from: the report (delta) index and the GC and
    /// full GC sample positions that start at that report.
    /// </summary>
    internal sealed class AnalysisSummaryEntry
    {
        internal AnalysisSummaryEntry(int itemCount, int finalizationBufferItemCount, int fullGcItemCount)
        {
            this.ItemCount = itemCount;
            this.FinalizationBufferItemCount = finalizationBufferItemCount;
            this.FullGcItemCount = fullGcItemCount;
        }

        internal int ItemCount { get; }

        internal int FinalizationBufferItemCount { get; }

        internal int FullGcItemCount { get; }
    }
}
