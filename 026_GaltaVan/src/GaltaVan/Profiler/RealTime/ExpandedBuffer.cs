using System;
using System.Collections.Generic;

namespace GaltaVan.Profiler.RealTime
{
    /// <summary>
    /// Expands a <see cref="CompressedBuffer{T}"/> into one item per expanded index. Without
    /// included reports an expanded index is a report index; with them it is a position in that
    /// list. Reports after the compressed buffer's last one keep its last item.
    /// </summary>
    public sealed class ExpandedBuffer<T> : ExpandedBufferBase where T : IEquatable<T>
    {
        private readonly bool allowRemove;
        private readonly List<T> values = new List<T>();
        private IReadOnlyList<int> includedReports;
        private bool includedReportsChanged;
        private int minExpandedIndex;
        // The report index after the last expanded one.
        private int expandedReportEnd;
        private int seenChangeCount;

        public ExpandedBuffer(CompressedBuffer<T> compressedBuffer, IReadOnlyList<int> includedReports, bool allowRemove)
        {
            this.CompressedBuffer = compressedBuffer;
            this.includedReports = includedReports;
            this.allowRemove = allowRemove;
            this.MaxReportIndex = -1;
            this.seenChangeCount = compressedBuffer.LastChangeCount;
            this.Reset();
        }

        public CompressedBuffer<T> CompressedBuffer { get; }

        /// <summary>
        /// The last report to expand; reports past the compressed buffer repeat its last item. -1
        /// expands up to the compressed buffer's last report.
        /// </summary>
        public int MaxReportIndex { get; set; }

        public int MinExpandedIndex => this.minExpandedIndex;

        public int ExpandedCount => this.values.Count;

        public bool IsReduced => this.CompressedBuffer.IsReduced;

        public T this[int expandedIndex] => this.values[expandedIndex - this.minExpandedIndex];

        public void SetIncludedReportIndices(IReadOnlyList<int> includedReports)
        {
            this.includedReports = includedReports;
            this.includedReportsChanged = true;
        }

        public bool IsExpansionUpdated(int maxReportIndex)
        {
            if (this.NeedsReset())
            {
                return false;
            }

            int nextReport = this.GetReportIndex(this.minExpandedIndex + this.values.Count);
            return nextReport < 0 || nextReport > this.GetLastReportIndex(maxReportIndex);
        }

        public BufferModification UpdateExpansion(int maxReportIndex)
        {
            this.MaxReportIndex = maxReportIndex;
            return this.UpdateExpansion();
        }

        public override BufferModification UpdateExpansion()
        {
            CompressedBuffer<T> buffer = this.CompressedBuffer;
            bool reset = this.NeedsReset();
            if (reset)
            {
                this.Reset();
            }

            this.seenChangeCount = buffer.LastChangeCount;
            int addedCount = 0;
            if (buffer.ExpandedCount > 0)
            {
                int lastReport = this.GetLastReportIndex(this.MaxReportIndex);
                int reportIndex;
                while ((reportIndex = this.GetReportIndex(this.minExpandedIndex + this.values.Count)) >= 0 && reportIndex <= lastReport)
                {
                    this.values.Add(reportIndex < buffer.ExpandedTotalCount ? buffer[reportIndex] : buffer.LastItem);
                    this.expandedReportEnd = reportIndex + 1;
                    addedCount++;
                }
            }

            if (reset)
            {
                return BufferModification.Changed;
            }

            return addedCount > 0 ? BufferModification.Appended : BufferModification.None;
        }

        // A change of the included reports, of an already expanded report, or a reduction that
        // removes expanded items means expanding from the start.
        private bool NeedsReset()
        {
            CompressedBuffer<T> buffer = this.CompressedBuffer;
            return this.includedReportsChanged
                || (buffer.LastChangeCount != this.seenChangeCount && buffer.LastChangeCount <= this.expandedReportEnd)
                || (this.allowRemove && this.GetFirstExpandedIndex() != this.minExpandedIndex);
        }

        private void Reset()
        {
            this.includedReportsChanged = false;
            this.values.Clear();
            this.minExpandedIndex = this.GetFirstExpandedIndex();
            this.expandedReportEnd = 0;
        }

        // The first expanded index whose report is still held by the compressed buffer.
        private int GetFirstExpandedIndex()
        {
            int linearIndexBase = this.CompressedBuffer.LinearIndexBase;
            if (this.includedReports == null)
            {
                return linearIndexBase;
            }

            int index = 0;
            while (index < this.includedReports.Count && this.includedReports[index] < linearIndexBase)
            {
                index++;
            }

            return index;
        }

        private int GetLastReportIndex(int maxReportIndex)
        {
            return maxReportIndex >= 0 ? maxReportIndex : this.CompressedBuffer.ExpandedTotalCount - 1;
        }

        // The report of an expanded index, or -1 past the included reports.
        private int GetReportIndex(int expandedIndex)
        {
            if (this.includedReports == null)
            {
                return expandedIndex;
            }

            return expandedIndex < this.includedReports.Count ? this.includedReports[expandedIndex] : -1;
        }
    }
}
