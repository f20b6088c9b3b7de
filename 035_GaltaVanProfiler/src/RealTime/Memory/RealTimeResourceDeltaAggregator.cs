/*
 * Resource variant of the delta aggregator. It reads each resource entry's delta buffer and
 * reports either the resources' own sizes or the associated sizes, chosen once by a constructor
 * flag.
 */
using System;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.Profiler.RealTime.Memory
{
    public class RealTimeResourceDeltaAggregator
        : RealTimeDeltaAggregator<RealTimeResourceDeltaBufferItem>
    {
        /// <summary>
        /// When true, both size accessors return the Associated instance and byte counts instead of
        /// the plain ones.
        /// </summary>
        private bool associatedData;
        internal RealTimeResourceDeltaAggregator(ResourceRealTimeData realTimeData,
            double wantedAveraging, int lastAveragingReportCount,
            int reportIndex, bool associatedData, int lastLastKnownReportCount)
            : base(realTimeData,
                  wantedAveraging, lastAveragingReportCount, 
                  reportIndex,
                  lastLastKnownReportCount)
        {
            this.associatedData = associatedData;
        }

        /// <summary>
        /// Hides the base property and casts it to ResourceRealTimeData, which the constructor
        /// guarantees by its parameter type.
        /// </summary>
        internal new ResourceRealTimeData RealTimeData
        {
            get
            {
                return (ResourceRealTimeData)base.RealTimeData;
            }
        }
        
        /// <summary>
        /// Entries passed in must be RealTimeResourceEntry, or the cast throws.
        /// </summary>
        internal override CompressedBuffer<RealTimeResourceDeltaBufferItem> GetBuffer(RealTimeDataEntry entry)
        {
            return ((RealTimeResourceEntry)entry).DeltaBuffer;
        }

        /// <summary>
        /// Allocation counts per report, which the base class weights by the report span and
        /// divides by the averaging time.
        /// </summary>
        internal override ExtendedSize GetAllocedSize(ref RealTimeResourceDeltaBufferItem item)
        {
            if (this.associatedData)
            {
                return new ExtendedSize(item.AllocedAssociatedInstancesCount, item.AllocedAssociatedBytesCount);
            }
            else
            {
                return new ExtendedSize(item.AllocedInstancesCount, item.AllocedBytesCount);
            }
        }

        /// <summary>
        /// Running totals at one report, passed to AddDelta.
        /// </summary>
        internal override ExtendedSize GetTotalSize(ref RealTimeResourceDeltaBufferItem item)
        {
            if (this.associatedData)
            {
                return new ExtendedSize(item.TotalAssociatedInstancesCount, item.TotalAssociatedBytesCount);
            }
            else
            {
                return new ExtendedSize(item.TotalInstancesCount, item.TotalBytesCount);
            }
        }
    }
}
