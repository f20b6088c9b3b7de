/*
 * Adds one GC report and one full-GC report from a runtime's real-time buffers into a summary
 * aggregate, using buffer indices and change-count baselines fixed at construction. In
 * initial-scan mode it takes the newest item of each non-empty buffer. Otherwise it reads the item
 * at the stored linear index if the buffer still holds it; if that index has dropped below the
 * buffer's base and the buffer is reduced, it tells the aggregate instead. A report counts as
 * changed when the buffer's LastChangeCount is above the stored baseline.
 */
using System;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// Helper class for aggregating the results from particular GC reports. This implementation
    /// aggregates GC report values to be presented in statistics charts etc. for the data reported
    /// so far.
    /// </summary>
    public class RealTimeGcStatisticsAggregator
    {
        /// <summary>
        /// Linear indices into the buffers, compared against LinearIndexBase rather than used as
        /// physical positions.
        /// </summary>
        readonly int lastGcBufferIndex;
        readonly int lastFullGcBufferIndex;

        /// <summary>
        /// Change-count baselines; for example, a baseline of 5 with a LastChangeCount of 7 passes
        /// true to the aggregate.
        /// </summary>
        readonly int lastGcChangeCountBase;
        readonly int lastFullGcChangeCountBase;
        readonly bool initialScan;

        internal RealTimeGcStatisticsAggregator(int lastGcBufferIndexBase,
            int lastFullGcBufferIndexBase, bool initialScan,
            int lastGcChangeCountBase,
            int lastFullGcChangeCountBase)
        {
            this.lastGcChangeCountBase = lastGcChangeCountBase;
            this.lastFullGcChangeCountBase = lastFullGcChangeCountBase;
            this.lastGcBufferIndex = lastGcBufferIndexBase;
            this.lastFullGcBufferIndex = lastFullGcBufferIndexBase;
            this.initialScan = initialScan;
        }

        internal void Aggregate(AggregatedRealTimeManagedSummaryData aggregate, RuntimeRealTimeData entry)
        {
            var gcBuffer = GetGcBuffer(entry);
            var fullGcBuffer = GetFullGcBuffer(entry);

            if (initialScan)
            {
                // Always scan latest data if requested
                if (gcBuffer.ExpandedCount > 0)
                {
                    // LastItem is read only after the ExpandedCount check, so an empty buffer adds
                    // nothing.
                    var lastGc = gcBuffer.LastItem;
                    aggregate.AddGcSummary(
                        lastGc.Gen0GcCount, lastGc.Gen1GcCount, lastGc.Gen2GcCount,
                        lastGc.BytesMoved, lastGc.RootReferencesCount, lastGc.NonNullRootReferencesCount,
                        gcBuffer.LastChangeCount > lastGcChangeCountBase
                    );
                }

                if (fullGcBuffer.ExpandedCount > 0)
                {
                    var lastFullGc = fullGcBuffer.LastItem;
                    aggregate.AddFullGcSummary(
                        lastFullGc.ObjectReferencesCount,
                        fullGcBuffer.LastChangeCount > lastFullGcChangeCountBase
                    );
                }
            }
            else
            {
                // For example, with LinearIndexBase 100 and a stored index of 98, the report is no
                // longer held. If the buffer is reduced, the aggregate is told so; otherwise
                // nothing is added.
                if (lastGcBufferIndex >= gcBuffer.LinearIndexBase)
                {
                    var gc = gcBuffer[this.lastGcBufferIndex];
                    aggregate.AddGcSummary(
                        gc.Gen0GcCount, gc.Gen1GcCount, gc.Gen2GcCount, gc.BytesMoved,
                        gc.RootReferencesCount, gc.NonNullRootReferencesCount,
                        gcBuffer.LastChangeCount > lastGcChangeCountBase
                    );
                }
                else if (gcBuffer.IsReduced)
                    aggregate.OnGcReportsReduced(true);

                // Uses the same rule as for GC reports, but with the full-GC index and baseline,
                // which are independent of them.
                if (lastFullGcBufferIndex >= fullGcBuffer.LinearIndexBase)
                {
                    var fullGc = fullGcBuffer[this.lastFullGcBufferIndex];
                    aggregate.AddFullGcSummary(
                        fullGc.ObjectReferencesCount,
                        fullGcBuffer.LastChangeCount > lastFullGcChangeCountBase
                    );
                }
                else if (fullGcBuffer.IsReduced)
                    aggregate.OnFullGcReportsReduced(true);
            }
        }

        /// <summary>
        /// Both accessors just hand back the entry's buffers; Aggregate reads them through these.
        /// </summary>
        protected CompressedBuffer<RealTimeRuntimeGcBufferItem> GetGcBuffer(RuntimeRealTimeData entry)
        {
            return entry.GcReports;
        }

        protected CompressedBuffer<RealTimeRuntimeFullGcBufferItem> GetFullGcBuffer(RuntimeRealTimeData entry)
        {
            return entry.FullGcReports;
        }
    }
}
