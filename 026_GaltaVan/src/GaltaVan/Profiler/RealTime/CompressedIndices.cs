namespace GaltaVan.Profiler.RealTime
{
    /// <summary>
    /// Where a linear report index lies in a <see cref="CompressedBuffer{T}"/>: the run holding it
    /// (-1 when the report is not held), and its position within that run.
    /// </summary>
    public struct CompressedIndices
    {
        internal CompressedIndices(int compressedIndex, int expandedIndex, int reportSubIndex)
        {
            this.CompressedIndex = compressedIndex;
            this.ExpandedIndex = expandedIndex;
            this.ReportSubIndex = reportSubIndex;
        }

        public int CompressedIndex { get; }

        /// <summary>The linear report index.</summary>
        public int ExpandedIndex { get; }

        /// <summary>The number of reports of the run before ExpandedIndex.</summary>
        public int ReportSubIndex { get; }
    }
}
