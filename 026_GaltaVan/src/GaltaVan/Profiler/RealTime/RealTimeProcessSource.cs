using System;
using System.Collections.Generic;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Profiler.RealTime.Series.Memory;
using GaltaVan.Services;

namespace GaltaVan.Profiler.RealTime
{
    /// <summary>
    /// The real-time data of one process as a real-time source shows it: the entries of the runtimes
    /// that the execution context filter includes, combined per type, per summary and per runtime,
    /// and the series providers over them. New data of the process is taken in by Update, which
    /// runs on the update scheduler (or at once without one) when the process tells of new data.
    /// </summary>
    public class RealTimeProcessSource : IWeakRealTimeSource, IDisposable
    {
        /// <summary>
        /// Guards the source dictionaries, the combined entries, the added counters, addedRuntimes,
        /// hasPendingUpdate and disposed.
        /// </summary>
        private readonly object syncRoot = new object();
        private readonly ThrottledUpdater updateScheduler;
        private readonly Action updateAction;
        private readonly RealTimeSeriesCache cache = new RealTimeSeriesCache();
        private readonly Dictionary<ManagedType, RealTimeTypeSource> typeSources = new Dictionary<ManagedType, RealTimeTypeSource>();
        private readonly Dictionary<UnmanagedResource, RealTimeResourceSource> resourceSources = new Dictionary<UnmanagedResource, RealTimeResourceSource>();
        private readonly CombinedRealTimeEntry<ResourceRealTimeData, RealTimeResourceEntry> combinedResourceSummaryEntry;
        private readonly HashSet<RuntimeRealTimeData> addedRuntimes = new HashSet<RuntimeRealTimeData>();
        private readonly CombinedRealTimeEntry<RuntimeRealTimeData, RealTimeTypeSummaryEntry> combinedSummaryEntry;
        private readonly CombinedRealTimeEntry<RuntimeRealTimeData, RealTimeRuntimeEntry> combinedRuntimeEntry;
        private ManagedExecutionContextFilter executionContextFilter;
        private int addedInstanceSetCount;
        private int addedSummaryCount;
        private int addedResourceSummaryCount;
        private bool hasPendingUpdate;
        private bool disposed;

        internal RealTimeProcessSource(ProfiledProcess process, ManagedExecutionContextFilter executionContextFilter, ThrottledUpdater updateScheduler)
        {
            this.Process = process;
            // A null filter becomes Empty, so AddEntry never sees a null filter.
            this.executionContextFilter = executionContextFilter ?? ManagedExecutionContextFilter.Empty;
            this.updateScheduler = updateScheduler;
            this.updateAction = () => this.Update();
            // May be null. Update, AddEntry and the Get*Source replays then do nothing.
            this.ProcessRealTimeData = process.RealTimeData;

            this.combinedSummaryEntry = new CombinedRealTimeEntry<RuntimeRealTimeData, RealTimeTypeSummaryEntry>(this);
            this.combinedRuntimeEntry = new CombinedRealTimeEntry<RuntimeRealTimeData, RealTimeRuntimeEntry>(this);
            this.SummaryDeltaSeriesProvider = new TypeSummaryDeltaSeriesProvider(this.combinedSummaryEntry, this.cache);
            this.SummaryGcSeriesProvider = new TypeSummaryGcSeriesProvider(this.combinedSummaryEntry, this.cache);
            this.SummaryFullGcSeriesProvider = new TypeSummaryFullGcSeriesProvider(this.combinedSummaryEntry, this.cache);
            this.RuntimeGcSeriesProvider = new RuntimeGcSeriesProvider(this.combinedRuntimeEntry, this.cache);
            this.RuntimeFullGcSeriesProvider = new RuntimeFullGcSeriesProvider(this.combinedRuntimeEntry, this.cache);
            this.combinedResourceSummaryEntry = new CombinedRealTimeEntry<ResourceRealTimeData, RealTimeResourceEntry>(this);
            this.ResourceSummarySeriesProvider = new ResourceDeltaSeriesProvider(null, this.combinedResourceSummaryEntry, this.cache);

            // The subscription comes before the first Update, so data that arrives in between
            // triggers another update instead of being missed. The added counters make the
            // repeated Update take nothing in twice.
            process.RealTimeDataChanged += this.Process_RealTimeDataChanged;
            this.Update();
        }

        /// <summary>Raised when series were added to or changed in this source.</summary>
        public event EventHandler AvailableSeriesChanged;

        public ProfiledProcess Process { get; }

        public ProcessRealTimeData ProcessRealTimeData { get; }

        public TypeNameCache TypeNameCache => this.Process.GetTypeNameCache();

        /// <summary>
        /// A changed filter combines the entries again, from the runtimes it includes.
        /// </summary>
        public ManagedExecutionContextFilter ExecutionContextFilter
        {
            get { return this.executionContextFilter; }
            set
            {
                lock (this.syncRoot)
                {
                    if (this.executionContextFilter == value)
                        return;
                    this.executionContextFilter = value ?? ManagedExecutionContextFilter.Empty;
                    // All combined entries, the runtime set and the counters are reset, so the
                    // next Update re-adds every entry from index 0 under the new filter. Existing
                    // type and resource sources are kept and refilled.
                    this.combinedSummaryEntry.Clear();
                    this.combinedRuntimeEntry.Clear();
                    this.combinedResourceSummaryEntry.Clear();
                    foreach (RealTimeTypeSource typeSource in this.typeSources.Values)
                        typeSource.CombinedTypeEntry.Clear();
                    foreach (RealTimeResourceSource resourceSource in this.resourceSources.Values)
                        resourceSource.CombinedResourceEntry.Clear();
                    this.addedRuntimes.Clear();
                    this.addedInstanceSetCount = 0;
                    this.addedSummaryCount = 0;
                    this.addedResourceSummaryCount = 0;
                }

                // This runs after the lock is released, so AvailableSeriesChanged is raised
                // outside syncRoot.
                this.Update();
            }
        }

        internal TypeSummaryDeltaSeriesProvider SummaryDeltaSeriesProvider { get; }

        internal TypeSummaryGcSeriesProvider SummaryGcSeriesProvider { get; }

        internal TypeSummaryFullGcSeriesProvider SummaryFullGcSeriesProvider { get; }

        internal RuntimeGcSeriesProvider RuntimeGcSeriesProvider { get; }

        internal RuntimeFullGcSeriesProvider RuntimeFullGcSeriesProvider { get; }

        /// <summary>The series of the resource summaries (all kinds of resources together).</summary>
        internal ResourceDeltaSeriesProvider ResourceSummarySeriesProvider { get; }

        /// <summary>
        /// The source of the series of a type, created on first request with the entries of the
        /// type already collected.
        /// </summary>
        internal RealTimeTypeSource GetTypeSource(ManagedType type)
        {
            RealTimeTypeSource typeSource;
            lock (this.syncRoot)
            {
                if (this.typeSources.TryGetValue(type, out typeSource))
                    return typeSource;

                typeSource = new RealTimeTypeSource(this, type, this.cache);
                // The source is registered before the replay. AddEntry finds sources through the
                // dictionary, so replaying first would drop every entry.
                this.typeSources.Add(type, typeSource);
                if (this.ProcessRealTimeData != null)
                {
                    using (this.ProcessRealTimeData.EnterRead())
                    {
                        IReadOnlyList<RealTimeInstanceSetEntry> entries = this.ProcessRealTimeData.InstanceSetEntries;
                        // Only entries already taken in by Update are replayed. Later ones reach
                        // the new source through Update.
                        for (int i = 0; i < this.addedInstanceSetCount; i++)
                        {
                            if (entries[i] is RealTimeTypeEntry typeEntry && typeEntry.Type == type)
                                this.AddEntry(typeEntry);
                        }

                        typeSource.Update();
                    }
                }
            }

            return typeSource;
        }

        /// <summary>
        /// The source of the series of a resource, created on first request with the entries of
        /// the resource already collected.
        /// </summary>
        internal RealTimeResourceSource GetResourceSource(UnmanagedResource resource)
        {
            RealTimeResourceSource resourceSource;
            lock (this.syncRoot)
            {
                if (this.resourceSources.TryGetValue(resource, out resourceSource))
                    return resourceSource;

                resourceSource = new RealTimeResourceSource(this, resource, this.cache);
                this.resourceSources.Add(resource, resourceSource);
                if (this.ProcessRealTimeData != null)
                {
                    using (this.ProcessRealTimeData.EnterRead())
                    {
                        IReadOnlyList<RealTimeInstanceSetEntry> entries = this.ProcessRealTimeData.InstanceSetEntries;
                        for (int i = 0; i < this.addedInstanceSetCount; i++)
                        {
                            if (entries[i] is RealTimeResourceEntry resourceEntry && resourceEntry.Resource == resource)
                                this.AddEntry(resourceEntry);
                        }

                        resourceSource.DeltaSeriesProvider.Update();
                    }
                }
            }

            return resourceSource;
        }

        /// <summary>
        /// Adds an entry of the process to the combined entries, when its runtime is included.
        /// </summary>
        public void AddEntry(RealTimeDataEntry entry)
        {
            // Entries of excluded execution contexts are dropped but still counted by Update. They
            // come back only after a filter change resets the counters.
            if (this.ProcessRealTimeData == null || !this.executionContextFilter.IsIncluded(entry.ExecutionContext))
                return;

            ResourceRealTimeData resourceData = this.ProcessRealTimeData.ResourceRealTimeData;
            RealTimeResourceSource resourceSource;
            switch (entry)
            {
                // Resource entries are combined with the process's resource data rather than a
                // runtime's, so they are handled before the runtime lookup.
                case RealTimeResourceSummaryEntry resourceSummaryEntry:
                    this.combinedResourceSummaryEntry.Add(resourceSummaryEntry, resourceData);
                    return;
                case RealTimeResourceEntry resourceEntry:
                    // Entries of resources without a source are skipped. GetResourceSource replays
                    // them when the source is created.
                    if (this.resourceSources.TryGetValue(resourceEntry.Resource, out resourceSource))
                        resourceSource.CombinedResourceEntry.Add(resourceEntry, resourceData);
                    return;
            }

            RuntimeRealTimeData runtimeData = this.ProcessRealTimeData.GetRuntimeData(entry.ExecutionContext);
            RealTimeTypeSource typeSource;
            switch (entry)
            {
                case RealTimeTypeEntry typeEntry:
                    // Entries of types without a source are skipped. GetTypeSource replays them
                    // when the source is created.
                    if (this.typeSources.TryGetValue(typeEntry.Type, out typeSource))
                        typeSource.CombinedTypeEntry.Add(typeEntry, runtimeData);
                    break;
                case RealTimeTypeSummaryEntry summaryEntry:
                    this.combinedSummaryEntry.Add(summaryEntry, runtimeData);
                    break;
                case RealTimeRuntimeEntry runtimeEntry:
                    this.combinedRuntimeEntry.Add(runtimeEntry, runtimeData);
                    break;
            }
        }

        /// <summary>
        /// Takes in the entries added to the process since the last update and brings the
        /// expanded buffers of the providers up to date; returns whether anything changed.
        /// </summary>
        public bool Update()
        {
            bool updated = false;
            lock (this.syncRoot)
            {
                // This is cleared first, so a change notice arriving while this update runs queues
                // another one.
                this.hasPendingUpdate = false;
                if (this.disposed || this.ProcessRealTimeData == null)
                    return false;

                using (this.ProcessRealTimeData.EnterRead())
                {
                    foreach (RuntimeRealTimeData runtimeData in this.ProcessRealTimeData.GetRuntimes())
                    {
                        // HashSet.Add is true only the first time, so each runtime's entry is
                        // added once.
                        if (this.addedRuntimes.Add(runtimeData))
                            this.AddEntry(runtimeData.RuntimeEntry);
                    }

                    IReadOnlyList<RealTimeInstanceSetEntry> entries = this.ProcessRealTimeData.InstanceSetEntries;
                    // The counters persist across updates, so each entry is taken in once. This
                    // relies on these lists only growing.
                    for (; this.addedInstanceSetCount < entries.Count; this.addedInstanceSetCount++)
                        this.AddEntry(entries[this.addedInstanceSetCount]);

                    IReadOnlyList<RealTimeTypeSummaryEntry> summaries = this.ProcessRealTimeData.TypeSummaryEntries;
                    for (; this.addedSummaryCount < summaries.Count; this.addedSummaryCount++)
                        this.AddEntry(summaries[this.addedSummaryCount]);

                    IReadOnlyList<RealTimeResourceSummaryEntry> resourceSummaries = this.ProcessRealTimeData.ResourceSummaryEntries;
                    for (; this.addedResourceSummaryCount < resourceSummaries.Count; this.addedResourceSummaryCount++)
                        this.AddEntry(resourceSummaries[this.addedResourceSummaryCount]);

                    // The operator |= is used rather than ||, so every provider is updated even
                    // after an earlier one reported a change.
                    updated |= this.SummaryDeltaSeriesProvider.Update();
                    updated |= this.SummaryGcSeriesProvider.Update();
                    updated |= this.SummaryFullGcSeriesProvider.Update();
                    updated |= this.RuntimeGcSeriesProvider.Update();
                    updated |= this.RuntimeFullGcSeriesProvider.Update();
                    updated |= this.ResourceSummarySeriesProvider.Update();
                    foreach (RealTimeTypeSource typeSource in this.typeSources.Values)
                        updated |= typeSource.Update();
                    foreach (RealTimeResourceSource resourceSource in this.resourceSources.Values)
                        updated |= resourceSource.DeltaSeriesProvider.Update();
                }
            }

            if (updated)
                this.AvailableSeriesChanged?.Invoke(this, EventArgs.Empty);
            return updated;
        }

        private void Process_RealTimeDataChanged(object sender, EventArgs e)
        {
            // Without a scheduler, the update runs synchronously on the thread that raised the
            // event.
            if (this.updateScheduler == null)
            {
                this.Update();
                return;
            }

            lock (this.syncRoot)
            {
                // At most one update is queued at a time. Further notices before it runs are
                // folded into it.
                if (this.disposed || this.hasPendingUpdate)
                    return;
                this.hasPendingUpdate = true;
            }

            this.updateScheduler.QueueAction(this.updateAction);
        }

        public void Dispose()
        {
            lock (this.syncRoot)
            {
                if (this.disposed)
                    return;
                this.disposed = true;
            }

            // This is unsubscribed outside the lock. A notice already in flight finds disposed
            // set, and Update then returns false.
            this.Process.RealTimeDataChanged -= this.Process_RealTimeDataChanged;
        }
    }
}
