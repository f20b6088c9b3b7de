using System;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// The instances of a managed type found at a GC: those that were not disposed and those finalized.
    /// </summary>
    public struct RealTimeTypeGcBufferItem : ICompressedItem<RealTimeTypeGcBufferItem>
    {
        public RealTimeTypeGcBufferItem(int undisposedInstancesCount, int finalizedInstancesCount)
        {
            this.UndisposedInstancesCount = undisposedInstancesCount;
            this.FinalizedInstancesCount = finalizedInstancesCount;
        }

        public int UndisposedInstancesCount { get; }

        public int FinalizedInstancesCount { get; }

        public bool Equals(RealTimeTypeGcBufferItem other)
        {
            return this.UndisposedInstancesCount == other.UndisposedInstancesCount && this.FinalizedInstancesCount == other.FinalizedInstancesCount;
        }
    }
}
