using System;

namespace GaltaVan.Profiler.RealTime.Memory
{
    /// <summary>
    /// The live instances of a managed type found at a full GC, and the disposed ones among them.
    /// </summary>
    public struct RealTimeTypeFullGcBufferItem : ICompressedItem<RealTimeTypeFullGcBufferItem>
    {
        public RealTimeTypeFullGcBufferItem(int liveInstancesCount, long liveBytesCount, int disposedInstancesCount)
        {
            this.LiveInstancesCount = liveInstancesCount;
            this.LiveBytesCount = liveBytesCount;
            this.DisposedInstancesCount = disposedInstancesCount;
        }

        public int LiveInstancesCount { get; }

        public long LiveBytesCount { get; }

        public int DisposedInstancesCount { get; }

        public bool Equals(RealTimeTypeFullGcBufferItem other)
        {
            return this.LiveInstancesCount == other.LiveInstancesCount && this.LiveBytesCount == other.LiveBytesCount && this.DisposedInstancesCount == other.DisposedInstancesCount;
        }
    }
}
