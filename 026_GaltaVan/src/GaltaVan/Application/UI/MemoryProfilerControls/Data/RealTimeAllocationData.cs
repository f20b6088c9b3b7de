/*
 * Aggregates real-time allocation entries from a profiling session into per-type and per-resource
 * summaries for the memory profiler UI. It also keeps one target object per runtime, positioned at
 * a chosen report time. Assigning Data, NameProvider or PotentialContextFilter triggers
 * CheckReset, which rebuilds targets, positions them, re-summarizes the current entries and then
 * resets the three collection cores. Incremental updates arrive through the session's
 * RealTimeDataUpdated event, which summarizes only the new entries and collects the row indices it
 * touched for DataUpdated subscribers. ReportIndex switches between live mode (null, following the
 * latest report) and a fixed time that is located by binary search in the report-time history.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime;

using GaltaVan;
using GaltaVan.Collections;
using GaltaVan.Profiler;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory;
using GaltaVan.Application.UI.MemoryProfilerControls.Data.Summaries;


namespace GaltaVan.Application.UI.MemoryProfilerControls.Data
{
    public sealed class RealTimeAllocationData
    {
        #region Constructors

        public RealTimeAllocationData()
        {
            // The cores are handed this instance and exist before any setter can reach CheckReset,
            // which calls OnReset on each of them.
            m_GroupAllocations = new RealTimeGroupAllocationCollectionCore(this);
            m_SummaryAllocations = new RealTimeSummaryAllocationCollectionCore(this);
            m_Intervals = new RealTimeIntervalsCollectionCore(this);
        }

        #endregion

        #region NameProvider

        /// <summary>
        /// Each summary created later receives this provider, so replacing it forces a full rebuild
        /// instead of leaving older summaries with the old provider.
        /// </summary>
        private NameProvider m_NameProvider = new NameProvider(SyntaxLanguage.DotNet, true);

        public NameProvider NameProvider
        {
            get { return m_NameProvider; }
            set {
                if (m_NameProvider != value)
                {
                    m_NameProvider = value;
                    CheckReset();  // Force immediate update
                }
            }
        }

        #endregion

        #region Data collections

        /// <summary>
        /// Minimum span of accumulated report time that UpdateTargetVariables must cover before it
        /// records a GC count interval; shorter spans leave the interval at zero.
        /// </summary>
        private const double UnknownGcLimit = 0.1;

        public event EventHandler TargetsChanged;
        public event RealTimeAllocationDataUpdatedEventHandler DataUpdated;
        /// <summary>
        /// One target per runtime reported by the session. UpdateProfilerRuntimes adds them as they
        /// appear; they are removed only by CheckReset or when there is no session.
        /// </summary>
        private Dictionary<ManagedRuntime, RealTimeAllocationTargetData> m_Runtimes = new Dictionary<ManagedRuntime, RealTimeAllocationTargetData>(2);
        public event EventHandler CommentsAdded;
        public event EventHandler DataChanged;
        public event EventHandler CollectedEntriesChanged;

        /// <summary>
        /// Holds type and resource summaries together in creation order. Each summary's
        /// GroupItemIndex is its position here, and that is the index reported through DataUpdated.
        /// </summary>
        private List<RealTimeInstanceGroupSummary> m_ManagedInstances = new List<RealTimeInstanceGroupSummary>();
        /// <summary>
        /// Maps each type to the same summary object stored in m_ManagedInstances; ClearData
        /// empties this map, the resource map and the list together so they stay consistent.
        /// </summary>
        private Dictionary<ManagedType, RealTimeTypeSummary> m_Summaries = new Dictionary<ManagedType, RealTimeTypeSummary>();
        private Dictionary<UnmanagedResource, RealTimeResourceSummary> m_UnmanagedSummaries = new Dictionary<UnmanagedResource, RealTimeResourceSummary>();
        /// <summary>
        /// True when there is no session or the session uses full instance tracking. It is passed
        /// to each new type summary and to the group allocation core.
        /// </summary>
        private bool m_UnmodifiedIndices = true;

        private RealTimeGroupAllocationCollectionCore m_GroupAllocations;
        private RealTimeSummaryAllocationCollectionCore m_SummaryAllocations;
        private RealTimeIntervalsCollectionCore m_Intervals;
        /// <summary>
        /// Single target shared by every unmanaged resource entry; null when the session has no
        /// resource real-time data.
        /// </summary>
        private RealTimeAllocationTargetData m_ResourceAllocations;

        public RealTimeGroupAllocationCollectionCore GroupAllocationsCore {
            get { return m_GroupAllocations; }
        }

        public RealTimeSummaryAllocationCollectionCore SummaryAllocationsCore {
            get { return m_SummaryAllocations; }
        }

        public RealTimeIntervalsCollectionCore IntervalsCore {
            get { return m_Intervals; }
        }

        private FullRealTimeData m_Data;

        /// <summary>
        /// Gets or sets the full real-time data for this session.
        /// </summary>
        public FullRealTimeData Data {
            get { return m_Data; }
            set {
                // Handlers are detached from the old session before being attached to the new one,
                // so a replaced session no longer drives updates here.
                if (m_Data != value) {
                    if (m_Data != null) {
                        m_Data.RealTimeCommentAdded -= new EventHandler(Data_RealTimeCommentAdded);
                        m_Data.RealTimeDataUpdated -= new RealTimeDataChangedEventHandler(Data_RealTimeDataUpdated);
                        m_Data.CollectedEntriesChanged -= new EventHandler(Data_CollectedEntriesChanged);
                    }

                    m_Data = value;
                    // A report time chosen for the previous session does not apply to a new one,
                    // so the view falls back to live mode.
                    m_ReportIndex = null;

                    if (m_Data != null) {
                        m_Data.RealTimeCommentAdded += new EventHandler(Data_RealTimeCommentAdded);
                        m_Data.RealTimeDataUpdated += new RealTimeDataChangedEventHandler(Data_RealTimeDataUpdated);
                        m_Data.CollectedEntriesChanged += new EventHandler(Data_CollectedEntriesChanged);
                    }

                    // The rebuild happens before DataChanged and TargetsChanged are raised, so
                    // listeners see summaries for the new session.
                    CheckReset();

                    if (DataChanged != null)
                        DataChanged(this, EventArgs.Empty);

                    if (TargetsChanged != null)
                        TargetsChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler PotentialInstanceCountChanged;

        private ManagedExecutionContextFilter m_PotentialContextFilter;

        /// <summary>
        /// Gets or sets the <see cref="ManagedExecutionContextFilter"/> limiting the data collected for this session.
        /// </summary>
        public ManagedExecutionContextFilter PotentialContextFilter {
            get { return m_PotentialContextFilter; }
            set {
                if (m_PotentialContextFilter != value) {
                    m_PotentialContextFilter = value;
                    // PotentialInstanceCountChanged is raised only after the summaries have been
                    // rebuilt with the new filter.
                    CheckReset();  // Force immediate update
                    if (PotentialInstanceCountChanged != null)
                        PotentialInstanceCountChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Resets the state of the collected data, but keeps the
        /// same session.
        /// </summary>
        private void CheckReset() {
            // Clearing the targets first lets UpdateProfilerRuntimes create fresh ones.
            // SetTargetIndices then positions them before UpdateData summarizes entries against
            // them.
            m_Runtimes.Clear();
            m_ResourceAllocations = null;
            UpdateProfilerRuntimes();
            SetTargetIndices();
            m_UnmodifiedIndices = m_Data == null || m_Data.Session.InstanceTracking == InstanceTracking.FullTracking;
            UpdateData();
            // The flag is copied to the group core before its OnReset, so the reset works with the
            // new value.
            m_GroupAllocations.UnmodifiedIndices = m_UnmodifiedIndices;
            m_GroupAllocations.OnReset();
            m_SummaryAllocations.OnReset();
            m_Intervals.OnReset();
        }

        internal IList<RealTimeInstanceGroupSummary> GroupAllocations {
            get { return m_ManagedInstances; }
        }

        internal IList SummarizedGroupAllocations {
            get { return m_ManagedInstances; }
        }

        void Data_RealTimeDataUpdated(object sender, RealTimeDataChangedEventArgs e) {
            // Indices are gathered only when someone subscribes to DataUpdated; otherwise stats
            // stays null and UpdateGroupAllocations records nothing.
            OrderedSet<int> stats = null;
            if (DataUpdated != null)
                stats = new OrderedSet<int>();

            // Newly reported runtimes must be registered before the new entries are summarized,
            // because GetTargetData returns null for a runtime without a target.
            bool targetsChanged = UpdateProfilerRuntimes();

            // Only e.NewEntries are processed; existing summaries accumulate them through AddStats
            // instead of being rebuilt.
            UpdateGroupAllocations(e.NewEntries, stats);
            m_GroupAllocations.OnRealTimeDataChanged();
            m_SummaryAllocations.OnRealTimeDataChanged();
            m_Intervals.OnRealTimeDataChanged();

            // TargetsChanged fires only when UpdateProfilerRuntimes added or dropped a target
            // during this update.
            if (targetsChanged && TargetsChanged != null)
                TargetsChanged(this, EventArgs.Empty);

            if (DataUpdated != null)
                DataUpdated(this, new RealTimeAllocationDataEventArgs(stats));
        }

        void Data_RealTimeCommentAdded(object sender, EventArgs e) {
            if (CommentsAdded != null)
                CommentsAdded(this, e);
        }

        void Data_CollectedEntriesChanged(object sender, EventArgs e) {
            if (CollectedEntriesChanged != null)
                CollectedEntriesChanged(this, e);
        }

        private double? m_ReportIndex;

        public double? ReportIndex {
            get { return m_ReportIndex; }
            set {
                // Assigning the current value does nothing.
                if (m_ReportIndex != value) {
                    m_ReportIndex = value;

                    // Targets are repositioned first, then every summary is Reset so its figures
                    // are recomputed for the new time. DataUpdated then carries null indices,
                    // meaning any row may have changed.
                    SetTargetIndices();

                    foreach (RealTimeInstanceGroupSummary summary in m_ManagedInstances)
                        summary.Reset();

                    m_GroupAllocations.OnRealTimeDataChanged();
                    m_SummaryAllocations.OnRealTimeDataChanged();
                    m_Intervals.OnRealTimeDataChanged();

                    if (DataUpdated != null) {
                        DataUpdated(this, new RealTimeAllocationDataEventArgs(null));
                    }

                }
            }
        }

        /// <summary>
        /// Converts ReportIndex, which is a time, into a linear report index and applies it to
        /// every target. In live mode the targets take the last report and the last expanded GC
        /// reports, with IsFinalTarget set. Otherwise each runtime's GC indices come from searching
        /// its GC report-index history for the last GC at or before that report.
        /// </summary>
        private void SetTargetIndices() {
            if (m_Data != null) {
                int linearIndex;

                if (m_ReportIndex.HasValue) {
                    linearIndex = ReportIndexHelper(m_Data.ReportTimes, m_ReportIndex.Value);
                }
                else {
                    // With an empty report history TotalCount is 0, so the index becomes -1.
                    linearIndex = m_Data.ReportTimes.TotalCount - 1;

                }

                foreach (RealTimeAllocationTargetData target in m_Runtimes.Values) {
                    target.ReportIndex = linearIndex;
                    if (m_ReportIndex.HasValue) {
                        RuntimeRealTimeData runtimeData = target.RuntimeData as RuntimeRealTimeData;
                        if (runtimeData != null) {
                            target.GcIndex = ReportIndexHelper(runtimeData.GcReportIndices, linearIndex);
                            target.FullGcIndex = ReportIndexHelper(runtimeData.FullGcReportIndices, linearIndex);
                        }
                        target.IsFinalTarget = false;
                    }
                    else {
                        RuntimeRealTimeData runtimeData = target.RuntimeData as RuntimeRealTimeData;
                        if (runtimeData != null) {
                            target.GcIndex = runtimeData.GcReports.ExpandedTotalCount - 1;
                            target.FullGcIndex = runtimeData.FullGcReports.ExpandedTotalCount - 1;
                        }
                        target.IsFinalTarget = true;
                    }
                    // These flags are set after every repositioning; CheckNeedsUpdate in the
                    // life-cycle core reads them.
                    target.GcIndexChanged = true;
                    target.FullGcIndexChanged = true;
                    UpdateTargetVariables(target);
                }

                if (m_ResourceAllocations != null) {
                    m_ResourceAllocations.ReportIndex = linearIndex;
                    // The resource target gets only a report index and the final flag; it has no
                    // GC indices.
                    m_ResourceAllocations.IsFinalTarget = !m_ReportIndex.HasValue;
                    UpdateTargetVariables(m_ResourceAllocations);
                }
            }
        }

        /// <summary>
        /// Binary search over the buffer's window from LinearIndexBase to TotalCount-1, whose
        /// values must be ascending. It returns the linear index of the last entry whose value is
        /// &lt;= time, or -1 if the window is empty or every entry is later. Example: values 1.0,
        /// 2.0, 3.0 at indices 5..7 and time 2.5; 3.0 &gt; 2.5 and 1.0 &lt;= 2.5, so the loop runs,
        /// mid 6 gives 2.0 &lt; 2.5, min becomes 6, the gap is 1, and it returns 6.
        /// </summary>
        private static int ReportIndexHelper(HistoryBuffer<double> buffer, double time) {
            int minIndex = buffer.LinearIndexBase;
            int maxIndex = buffer.TotalCount - 1;

            if (maxIndex < minIndex)
                return -1;
            else if (buffer[maxIndex] <= time) {
                return maxIndex;
            }
            else if (buffer[minIndex] > time)
                return -1;
            else {
                do {
                    int mid = (minIndex + maxIndex) / 2;
                    double midValue = buffer[mid];

                    if (midValue > time) {
                        maxIndex = mid;
                    }
                    else if (midValue < time) {
                        minIndex = mid;
                    }
                    else
                        return mid;
                } while (maxIndex - minIndex > 1);

                return minIndex;
            }
        }

        /// <summary>
        /// Same search over the ascending report indices at which GCs happened. It maps a report
        /// index to the last GC at or before it, or -1 if every GC came later.
        /// </summary>
        private static int ReportIndexHelper(HistoryBuffer<int> byTypeReportIndices, int reportIndex) {
            int minIndex = byTypeReportIndices.LinearIndexBase;
            int maxIndex = byTypeReportIndices.TotalCount - 1;

            if (maxIndex < minIndex)
                return -1;
            else if (byTypeReportIndices[maxIndex] <= reportIndex) {
                return maxIndex;
            }
            else if (byTypeReportIndices[minIndex] > reportIndex)
                return -1;
            else {
                do {
                    int mid = (minIndex + maxIndex) / 2;
                    double midValue = byTypeReportIndices[mid];

                    if (midValue > reportIndex) {
                        maxIndex = mid;
                    }
                    else if (midValue < reportIndex) {
                        minIndex = mid;
                    }
                    else
                        return mid;
                } while (maxIndex - minIndex > 1);

                return minIndex;
            }
        }

        public bool LiveMode {
            get { return !m_ReportIndex.HasValue; }
        }

        /// <summary>
        /// Returns null for a runtime that has no target.
        /// </summary>
        internal RealTimeAllocationTargetData GetTargetData(ManagedRuntime runtime) {
            RealTimeAllocationTargetData data;
            m_Runtimes.TryGetValue(runtime, out data);
            return data;
        }

        internal RealTimeAllocationTargetData ResourceAllocations {
            get { return m_ResourceAllocations; }
        }

        /// <summary>
        /// Full rebuild: summaries are cleared, targets are refreshed, and the session's current
        /// entries are fetched through PotentialContextFilter and summarized.
        /// </summary>
        private void UpdateData() {
            ClearData();
            UpdateProfilerRuntimes();

            if (m_Data != null) {
                IList<RealTimeInstanceSetEntry> entries = m_Data.GetCurrentEntries(m_PotentialContextFilter);
                UpdateGroupAllocations(entries, null);
            }
        }

        private void ClearData() {
            m_Summaries.Clear();
            m_ManagedInstances.Clear();
            m_UnmanagedSummaries.Clear();
        }

        /// <summary>
        /// Adds each entry that passes the filter to the summary for its type or resource. A
        /// summary is created the first time a type or resource is seen, with GroupItemIndex equal
        /// to the current list count, so indices stay dense until the next ClearData. Entries of
        /// any other kind are ignored. A session must be set, because m_Data is queried for new
        /// summaries.
        /// </summary>
        private void UpdateGroupAllocations(ICollection<RealTimeInstanceSetEntry> entries, OrderedSet<int> stats) {
            ManagedExecutionContextFilter filter = m_PotentialContextFilter;
            foreach (RealTimeInstanceSetEntry rawEntry in entries) {
                // Both full rebuilds and incremental updates pass through this filter.
                if (!filter.Include(rawEntry.Runtime, rawEntry.AppDomain, rawEntry.Thread))
                    continue;

                RealTimeTypeEntry managedEntry = rawEntry as RealTimeTypeEntry;
                if (managedEntry != null) {
                    RealTimeTypeSummary summary;
                    if (!m_Summaries.TryGetValue(managedEntry.Type, out summary)) {
                        bool isCollected = m_Data.IsCollectedType(managedEntry.Type);
                        summary = new RealTimeTypeSummary(managedEntry.Type, isCollected, m_UnmodifiedIndices, m_ManagedInstances.Count, m_NameProvider);
                        m_Summaries.Add(managedEntry.Type, summary);
                        m_ManagedInstances.Add(summary);
                    }
                    RealTimeAllocationTargetData targetData = GetTargetData(managedEntry.Runtime);
                    summary.AddStats(managedEntry, targetData);
                    if (stats != null)
                        stats.Add(summary.GroupItemIndex);
                }
                else {
                    RealTimeResourceEntry unmanagedEntry = rawEntry as RealTimeResourceEntry;
                    if (unmanagedEntry != null) {
                        RealTimeResourceSummary summary;
                        if (!m_UnmanagedSummaries.TryGetValue(unmanagedEntry.Resource, out summary)) {
                            bool isCollected = m_Data.IsCollectedResource(unmanagedEntry.Resource);
                            summary = new RealTimeResourceSummary(unmanagedEntry.Resource, isCollected, m_ManagedInstances.Count);
                            m_UnmanagedSummaries.Add(unmanagedEntry.Resource, summary);
                            m_ManagedInstances.Add(summary);
                        }
                        // Resource entries all use the shared resource target, whereas managed
                        // entries use the target of their own runtime.
                        RealTimeAllocationTargetData targetData = m_ResourceAllocations;
                        summary.AddStats(unmanagedEntry, targetData);

                        if (stats != null)
                            stats.Add(summary.GroupItemIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the set of targets changed. With a session, it adds targets for
        /// runtimes not yet known, never removing runtime targets, and creates or drops the
        /// resource target to match the session. Without a session it clears everything and reports
        /// a change only if something was there.
        /// </summary>
        private bool UpdateProfilerRuntimes() {
            bool addedAny = false;
            if (m_Data != null) {
                RuntimeRealTimeData[] runtimes = m_Data.GetRuntimes();

                foreach (RuntimeRealTimeData rtRealTimeData in runtimes) {
                    if (!m_Runtimes.ContainsKey(rtRealTimeData.Runtime)) {
                        m_Runtimes[rtRealTimeData.Runtime] = new RealTimeAllocationTargetData(rtRealTimeData);
                        addedAny = true;
                    }
                }

                ResourceRealTimeData resourceRealTimeData = m_Data.ResourceRealTimeData;
                if (resourceRealTimeData != null) {
                    if (m_ResourceAllocations == null) {
                        m_ResourceAllocations = new RealTimeAllocationTargetData(resourceRealTimeData);
                        addedAny = true;
                    }
                }
                else if (m_ResourceAllocations != null) {
                    m_ResourceAllocations = null;
                    addedAny = true;
                }
            }
            else {
                addedAny = m_Runtimes.Count > 0 || m_ResourceAllocations != null;
                m_Runtimes.Clear();
                m_ResourceAllocations = null;
            }
            return addedAny;
        }

        /// <summary>
        /// Counts how many reports back from ReportIndex are needed for the accumulated time to
        /// span at least UnknownGcLimit, storing that count and the span; the old count is kept as
        /// PrevGcCountInterval. Example: times[10]=5.00, times[9]=4.96, times[8]=4.88 gives spans
        /// 0.04 then 0.12, so GcCountInterval=2 and TimeInterval=0.12. If the history runs out
        /// first, both stay 0.
        /// </summary>
        private void UpdateTargetVariables(RealTimeAllocationTargetData targetData) {
            targetData.PrevGcCountInterval = targetData.GcCountInterval;
            targetData.GcCountInterval = 0;
            targetData.TimeInterval = 0;
            // A report index of 0 or below, including -1 for no reports, has no earlier report to
            // measure from.
            if (targetData.ReportIndex > 0) {
                double unknownGcLimit = UnknownGcLimit;
                TimeCollection times = targetData.RuntimeData.AccumulatedReportTimes;
                // Caps the lookback so times is never read below its LinearIndexBase.
                int reportIndexDiff = targetData.ReportIndex - times.LinearIndexBase;
                double endTime = times[targetData.ReportIndex];
                double startTime = 0;

                int gcCountInterval = 0;
                // The loop runs until the span reaches UnknownGcLimit, and the result is accepted
                // against the same constant below.
                while (startTime < unknownGcLimit && gcCountInterval < reportIndexDiff) {
                    gcCountInterval++;
                    startTime = endTime - times[targetData.ReportIndex - gcCountInterval];
                }

                if (startTime >= UnknownGcLimit) {
                    targetData.GcCountInterval = gcCountInterval;
                    targetData.TimeInterval = startTime;
                }
            }
        }

        /// <summary>
        /// Returns null when the type has no summary yet.
        /// </summary>
        internal RealTimeTypeSummary GetSummaryInternal(ManagedType type) {
            RealTimeTypeSummary result;
            m_Summaries.TryGetValue(type, out result);
            return result;
        }

        /// <summary>
        /// Returns null when the resource has no summary yet.
        /// </summary>
        internal RealTimeResourceSummary GetSummaryInternal(UnmanagedResource resource) {
            RealTimeResourceSummary result;
            m_UnmanagedSummaries.TryGetValue(resource, out result);
            return result;
        }

        public IList<RealTimeComment> Comments {
            get {
                // Without a session this returns an empty list rather than null.
                if (m_Data == null)
                    return ArrayUtilities<RealTimeComment>.Empty;

                return m_Data.Comments;
            }
        }

        #endregion
    }
}
