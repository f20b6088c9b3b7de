/*
 * Keeps one ExpandedBuffer per entry of a report group and keeps their expansion in step with the
 * group and with a chosen set of report indices. UpdateExpansion works under the group's sync
 * root. It rebuilds the buffer list when the group version changes, keeping buffers whose
 * compressed buffer is the same instance. It then brings the list of included reports up to date,
 * hands the report limit and any new list to each buffer, and lets each buffer expand. From the
 * results it sets the expanded index range and the reduced flag, then raises ExpandedDataChanged
 * after releasing the lock. IsExpansionUpdated runs the same checks without changing anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.RealTime.Series;

namespace GaltaVan.Profiler.RealTime
{
    /// <summary>
    /// Handles a collection of expanded buffers, created from a <see cref="RealTimeEntriesReportGroup{TRealTimeData, TEntry}"/>.
    /// </summary>
    /// <typeparam name="TRealTimeData">The type of <see cref="RealTimeData"/></typeparam>
    /// <typeparam name="TEntry">The type of <see cref="RealTimeDataEntry"/></typeparam>
    internal class ExpandedBuffersCollection<TRealTimeData, TEntry, TItem> : IReadOnlyList<ExpandedBuffer<TItem>>
        where TRealTimeData : RealTimeDataBase
        where TEntry : RealTimeDataEntry
        where TItem : IEquatable<TItem>
    {
        /// <summary>
        /// Picks the compressed buffer out of a group entry; called once per entry each time the
        /// buffer list is rebuilt.
        /// </summary>
        private readonly Func<TEntry, CompressedBuffer<TItem>> getCompressedBufferFunc;
        /// <summary>
        /// This is the group's own lock, so expansion updates and reads share one lock with changes
        /// to the group.
        /// </summary>
        private readonly object syncRoot;

        /// <summary>
        /// Holds the current buffers, one per group entry, in the group's entry order.
        /// </summary>
        protected CompactList<ExpandedBuffer<TItem>> m_expandedBuffers;
        /// <summary>
        /// Starts at -1 so that, unless the group's version is itself -1, the first UpdateExpansion
        /// builds the buffer list.
        /// </summary>
        private int groupVersion = -1;
        private bool isReduced;
        /// <summary>
        /// Holds the report indices the buffers actually expand. It is null until built, and also
        /// when no included list is given.
        /// </summary>
        private IReadOnlyList<int> actualIncludedReports;
        /// <summary>
        /// Holds the included list's version at the time of the last sync; a mismatch makes
        /// UpdateExpansion rebuild the actual list.
        /// </summary>
        private int includedReportsVersion;

        internal ExpandedBuffersCollection(RealTimeEntriesReportGroup<TRealTimeData, TEntry> reportGroup, IReadOnlyList<int> includedReports,
            bool alwaysIncludeLastReport, Func<TEntry, CompressedBuffer<TItem>> getCompressedBufferFunc)
        {
            ArgumentChecker.NotNull(reportGroup, nameof(reportGroup));

            this.ReportGroup = reportGroup;
            this.syncRoot = reportGroup.SyncRoot;
            this.IncludedReports = includedReports;
            // With the last report always included, the actual list starts null, so
            // UpdateExpansion builds a separate List<int> that can also hold the last report
            // index. Otherwise it is the included list itself.
            this.actualIncludedReports = alwaysIncludeLastReport ? (IReadOnlyList<int>)null : includedReports;
            this.AlwaysIncludeLastReport = alwaysIncludeLastReport;
            this.getCompressedBufferFunc = getCompressedBufferFunc;
            // With MinExpandedIndex at its default of 0, this makes MaxExpandedItemCount 0 until
            // the first update.
            this.MaxExpandedIndex = -1;
            // Recording the version now means the first UpdateExpansion does not treat the list as
            // changed.
            if (includedReports is GaltaVan.ComponentModel.IVersioned v)
            {
                this.includedReportsVersion = v.Version;
            }
        }
        public event RealTimeSeriesChangeTypeEventHandler ExpandedDataChanged;

        internal RealTimeEntriesReportGroup<TRealTimeData, TEntry> ReportGroup { get; }

        internal TRealTimeData RealTimeData => this.ReportGroup.RealTimeData;

        internal TimeCollection ReportTimes => this.ReportGroup.RealTimeData?.ReportTimes;

        internal TimeCollection AccumulatedReportTimes => this.ReportGroup.RealTimeData?.AccumulatedReportTimes;

        /// <summary>
        /// Is -1 when there is no real-time data or no report time yet.
        /// </summary>
        internal int MaxReportIndex => (this.ReportTimes?.TotalCount ?? 0) - 1;

        /// <summary>
        /// Gets the report indices that should be included within the expanded data. 
        /// This can be null, in which case all reports are included (up to the max expanded index).
        /// </summary>
        /// <seealso cref="ActualIncludedReports"/>
        internal IReadOnlyList<int> IncludedReports { get; }

        internal bool AlwaysIncludeLastReport { get; }

        /// <summary>
        /// Gets the actual index of the first expanded value. This is normally the same as the index
        /// of the first report, but can be other if some initial values are removed whe <see cref="RealTimeDataBase.MaxRecordReportCount"/>
        /// is specified.
        /// </summary>
        internal int MinExpandedIndex { get; private set; }

        /// <summary>
        /// Gets the actual index of the last expanded value.
        /// </summary>
        internal int MaxExpandedIndex { get; private set; }
        /// <summary>
        /// Example: min 3 and max 7 give 5 items; the empty range min 0 and max -1 gives 0.
        /// </summary>
        public int MaxExpandedItemCount => this.MaxExpandedIndex - this.MinExpandedIndex + 1;
        public bool IsReduced => this.isReduced;

        /// <summary>
        /// Determines whether the expansion is up to date. This can be false if the time series or reports
        /// have been changed.
        /// </summary>
        public bool IsExpansionUpdated
        {
            get
            {
                lock (this.syncRoot)
                {
                    if (this.ReportGroup.Version != this.groupVersion)
                    {
                        return false;
                    }

                    int maxReportIndex = -1;
                    if (this.IncludedReports != null)
                    {
                        // The actual list has not been built yet, or was dropped after the
                        // included list changed.
                        if (this.actualIncludedReports == null)
                        {
                            return false;
                        }

                        if (this.IncludedReports is GaltaVan.ComponentModel.IVersioned v && this.includedReportsVersion != v.Version)
                        {
                            return false;
                        }

                        // The highest report index the actual list must reach: the last report if
                        // it is always included, otherwise the last included index.
                        maxReportIndex = this.AlwaysIncludeLastReport && this.IncludedReports.Count > 0 ? this.MaxReportIndex : -1;
                        int reportsCount = this.IncludedReports.Count;
                        if (reportsCount > 0)
                        {
                            maxReportIndex = Math.Max(this.IncludedReports[reportsCount - 1], maxReportIndex);
                        }

                        int actualReportsCount = this.actualIncludedReports.Count;
                        if (actualReportsCount > 0)
                        {
                            // Example: included [2, 5, 7] with 10 reports needs an actual list
                            // ending at 9 or above; [2, 5, 7] alone returns false.
                            if (this.actualIncludedReports[actualReportsCount - 1] < maxReportIndex)
                            {
                                return false;
                            }
                        }
                        else if (maxReportIndex >= 0)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // With no included list, each buffer is checked against the last report
                        // index, or against -1 when the last report is not forced.
                        maxReportIndex = this.AlwaysIncludeLastReport ? this.MaxReportIndex : -1;
                    }

                    for (int i = 0; i < this.m_expandedBuffers.Count; i++)
                    {
                        // Every buffer must also be up to date with that limit.
                        if (!this.m_expandedBuffers[i].IsExpansionUpdated(maxReportIndex))
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Maps a position in the expanded data to a report index. Example: with actual reports [2,
        /// 5, 9], expanded index 1 gives report 5. With no actual list, positions equal report
        /// indices.
        /// </summary>
        internal int GetReportIndexFromExpandedIndex(int expandedIndex)
        {
            if (this.actualIncludedReports != null)
            {
                return this.actualIncludedReports[expandedIndex];
            }
            else
            {
                return expandedIndex;
            }
        }

        #region IReadOnlyList<ExpandedBufferBase<TItem>> Members

        public int Count => this.m_expandedBuffers.Count;

        public ExpandedBuffer<TItem> this[int index] => this.m_expandedBuffers[index];

        #endregion

        internal BufferModification UpdateExpansion()
        {
            bool reset = false;
            bool modified = false;

            lock (this.syncRoot)
            {
                // A changed group version means the entries changed. The list is rebuilt and the
                // result is reported as Changed.
                if (this.ReportGroup.Version != this.groupVersion)
                {
                    reset = true;

                    CompactList<ExpandedBuffer<TItem>> newExpandedBuffers = default;
                    // Gets/creates the new expanded buffers.
                    RealTimeEntriesReportGroup<TRealTimeData, TEntry> group = this.ReportGroup;
                    // AddGroupBuffers reads the old m_expandedBuffers to reuse buffers, so it must
                    // run before the assignment below.
                    this.AddGroupBuffers(ref newExpandedBuffers, group);

                    this.m_expandedBuffers = newExpandedBuffers;
                    this.groupVersion = this.ReportGroup.Version;
                }

                int maxReportIndex = -1;
                IReadOnlyList<int> newIncludedReports = null;

                IReadOnlyList<int> includedReports = this.IncludedReports;
                if (includedReports != null)
                {
                    // A new version of the included list drops the actual list. It is then rebuilt
                    // from scratch below and passed to every buffer.
                    if ((includedReports is GaltaVan.ComponentModel.IVersioned v) && this.includedReportsVersion != v.Version)
                    {
                        // Rebuild actualIncludedReports
                        this.actualIncludedReports = null;
                        this.includedReportsVersion = v.Version;
                    }
                }

                if (this.AlwaysIncludeLastReport)
                {
                    maxReportIndex = -1;
                    TimeCollection reportTimes = this.ReportTimes;
                    if (reportTimes != null)
                    {
                        maxReportIndex = reportTimes.TotalCount - 1;
                    }

                    if (includedReports != null)
                    {
                        // A fresh list is also kept in newIncludedReports, so each buffer receives
                        // it in the loop below.
                        if (this.actualIncludedReports == null)
                        {
                            var newList = new List<int>();
                            newIncludedReports = newList;
                            this.actualIncludedReports = newList;
                        }

                        var actualReports = (List<int>)this.actualIncludedReports;
                        int count = actualReports.Count;
                        // Gives the highest index already copied, or -1 when the list is empty, so
                        // the backward scan copies everything.
                        int curMax = count > 0 ? actualReports[count - 1] : -1;

                        int reportsCount = includedReports.Count;
                        // This scans backwards from the end of IncludedReports to find the first
                        // index past the last one already copied, so only the new tail is
                        // appended. Example: with actualReports [2, 5] and included [2, 5, 7, 9], the scan
                        // stops at i = 2 and adds 7 and 9. This assumes IncludedReports is sorted
                        // ascending.
                        int i = reportsCount;
                        while (i > 0)
                        {
                            if (includedReports[i - 1] <= curMax)
                            {
                                break;
                            }

                            i--;
                        }

                        // All indices under i are included
                        while (i < reportsCount)
                        {
                            actualReports.Add(includedReports[i]);
                            i++;
                        }

                        // Add the last index to go beyond (bring everything to the last time).
                        if (maxReportIndex >= 0)
                        {
                            count = actualReports.Count;
                            if (count > 0 && actualReports[count - 1] < maxReportIndex)
                            {
                                actualReports.Add(maxReportIndex);
                            }
                        }
                    }
                }
                else if (this.actualIncludedReports == null && includedReports != null)
                {
                    // Without the last report, the actual list is the caller's list itself. It is
                    // passed to the buffers only when first set here or after a version change.
                    this.actualIncludedReports = newIncludedReports = includedReports;
                }

                int minExpandedIndex = int.MaxValue;
                // With an actual list, the expanded range ends at its last position (count - 1).
                // Otherwise it ends at the last report index, which is -1 unless the last report
                // is always included.
                int maxExpandedIndex = this.actualIncludedReports != null ? this.actualIncludedReports.Count - 1 : maxReportIndex;
                bool modifiedReduced = false;
                // Without a last report or included reports, the buffers keep their own maximum,
                // and the range ends where the longest of them ends.
                int bufferMaxExpandedIndex = -1;

                for (int i = 0; i < this.m_expandedBuffers.Count; i++)
                {
                    ExpandedBuffer<TItem> expandedBuffer = this.m_expandedBuffers[i];
                    // The limit is pushed only when it is known; otherwise each buffer keeps its
                    // own limit.
                    if (maxReportIndex >= 0)
                    {
                        expandedBuffer.MaxReportIndex = maxReportIndex;
                    }

                    if (newIncludedReports != null)
                    {
                        expandedBuffer.SetIncludedReportIndices(newIncludedReports);
                    }

                    // One buffer reporting Changed is enough to report the whole collection as
                    // Changed; Appended only marks it modified.
                    switch (expandedBuffer.UpdateExpansion())
                    {
                        case BufferModification.Appended:
                            modified = true;
                            break;
                        case BufferModification.Changed:
                            reset = true;
                            break;
                        default:
                            break;
                    }

                    minExpandedIndex = Math.Min(minExpandedIndex, expandedBuffer.MinExpandedIndex);
                    // A buffer's last expanded index is its first index plus its count minus one.
                    // Example: min 4 with 3 values ends at 6.
                    bufferMaxExpandedIndex = Math.Max(bufferMaxExpandedIndex, expandedBuffer.MinExpandedIndex + expandedBuffer.ExpandedCount - 1);
                    if (expandedBuffer.IsReduced)
                    {
                        modifiedReduced = true;
                    }
                }

                if (this.actualIncludedReports == null && maxReportIndex < 0)
                {
                    maxExpandedIndex = bufferMaxExpandedIndex;
                }

                if (reset || modified)
                {
                    // With no buffers, or with no values at all, the min stays int.MaxValue, so
                    // the empty range 0 to -1 is stored.
                    if (minExpandedIndex <= maxExpandedIndex)
                    {
                        this.MinExpandedIndex = minExpandedIndex;
                        this.MaxExpandedIndex = maxExpandedIndex;
                    }
                    else
                    {
                        this.MinExpandedIndex = 0;
                        this.MaxExpandedIndex = -1;
                    }

                    // The collection counts as reduced if any buffer is reduced.
                    this.isReduced = modifiedReduced;
                }
            } // lock(this.syncRoot)

            // The event is raised after the lock is released, so handlers do not run while holding
            // the group's lock. Changed takes precedence over Appended.
            if (reset)
            {
                this.RaiseExpandedDataChanged(RealTimeSeriesChangeType.Changed);
                return BufferModification.Changed;
            }
            else if (modified)
            {
                this.RaiseExpandedDataChanged(RealTimeSeriesChangeType.Appended);
                return BufferModification.Appended;
            }
            else
            {
                return BufferModification.None;
            }
        }

        private void AddGroupBuffers(ref CompactList<ExpandedBuffer<TItem>> newExpandedBuffers, RealTimeEntriesReportGroup<TRealTimeData, TEntry> group)
        {
            foreach (TEntry entry in group.Entries)
            {
                CompressedBuffer<TItem> compressedBuffer = this.getCompressedBufferFunc(entry);
                // Buffers are matched by the identity of their compressed buffer, so an entry that
                // survives a rebuild keeps its expansion state.
                ExpandedBuffer<TItem> expandedBuffer = this.m_expandedBuffers.FirstOrDefault(eb => ReferenceEquals(eb.CompressedBuffer, compressedBuffer));
                if (expandedBuffer == null)
                {
                    IReadOnlyList<int> includedReors;
                    // A new buffer gets the actual list, or an empty array if that list is not
                    // built yet. It gets null when there is no included list, meaning all reports.
                    if (this.IncludedReports != null)
                    {
                        includedReors = this.actualIncludedReports ?? ArrayUtilities<int>.Empty;
                    }
                    else
                    {
                        includedReors = null;
                    }
                    expandedBuffer = new ExpandedBuffer<TItem>(compressedBuffer, includedReors, false);
                }

                newExpandedBuffers.Add(expandedBuffer);
            }
        }


        protected void RaiseExpandedDataChanged(RealTimeSeriesChangeType changeType)
        {
            // Nothing is raised when there are no subscribers.
            this.ExpandedDataChanged?.Invoke(this, RealTimeSeriesChangeTypeEventArgs.FromChangeType(changeType));
        }

        #region IReadOnlyList<ExpandedBufferBase<TItem>> Members

         public void CopyTo(ExpandedBuffer<TItem>[] array, int arrayIndex)
        {
            this.m_expandedBuffers.CopyTo(array, arrayIndex);
        }

        public IEnumerator<ExpandedBuffer<TItem>> GetEnumerator()
        {
            // The cast selects the generic enumerator of the compact list for the typed interface.
            return ((IEnumerable<ExpandedBuffer<TItem>>)this.m_expandedBuffers).GetEnumerator();
        }

        public int IndexOf(ExpandedBuffer<TItem> item)
        {
            return this.m_expandedBuffers.IndexOf(item);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.m_expandedBuffers.GetEnumerator();
        }

        #endregion
    }
}
