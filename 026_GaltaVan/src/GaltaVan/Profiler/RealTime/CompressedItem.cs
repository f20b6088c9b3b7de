using System;

namespace GaltaVan.Profiler.RealTime
{
    /// <summary>
    /// One run of a <see cref="CompressedBuffer{T}"/>: an item and the linear report indices it
    /// covers, from ReportIndex and ReportCount reports on.
    /// </summary>
    public struct CompressedItem<T> where T : IEquatable<T>
    {
        internal CompressedItem(T item, int reportIndex, int reportCount)
        {
            this.Item = item;
            this.ReportIndex = reportIndex;
            this.ReportCount = reportCount;
        }

        public T Item { get; }

        public int ReportIndex { get; }

        public int ReportCount { get; }
    }
}
