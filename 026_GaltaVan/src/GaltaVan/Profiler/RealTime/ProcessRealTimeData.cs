using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.RealTime
{
    /// <summary>
    /// The real-time data of a profiled process: the report times that the real-time data of its
    /// runtimes and resources index by. Readers hold the read lock while they read.
    /// </summary>
    public partial class ProcessRealTimeData
    {
        private readonly ReaderWriterLock dataLock = new ReaderWriterLock();

        internal ProcessRealTimeData(ProfiledProcess process)
        {
            this.Process = process;
            this.ReportTimes = new TimeCollection(0);
            if (process.Session.ResourceTrackerEnabled)
            {
                this.ResourceRealTimeData = new ResourceRealTimeData(this);
            }
        }

        /// <summary>The real-time data of the unmanaged resources; null when resources are not tracked.</summary>
        public ResourceRealTimeData ResourceRealTimeData { get; }

        public ProfiledProcess Process { get; }

        public ProfilerSession Session => this.Process.Session;

        /// <summary>Raised after real-time data has been applied, with the entries it added.</summary>
        public event RealTimeDataChangedEventHandler RealTimeDataUpdated;

        internal void OnRealTimeDataUpdated(ICollection<RealTimeInstanceSetEntry> newEntries)
        {
            this.RealTimeDataUpdated?.Invoke(this, new RealTimeDataChangedEventArgs(newEntries));
        }

        /// <summary>The type and resource entries that the filter includes.</summary>
        public ICollection<RealTimeInstanceSetEntry> GetCurrentEntries(ManagedExecutionContextFilter filter)
        {
            using (this.EnterRead())
            {
                return this.instanceSetEntries.Where(entry => filter.IsIncluded(entry.ExecutionContext)).ToList();
            }
        }

        /// <summary>Whether the session collects the detailed real-time data of the type (chosen by name).</summary>
        public bool IsCollectedType(ManagedType type)
        {
            SessionRealTimeData data = this.Session.RealTimeData;
            return data != null && data.CollectedTypes.Contains(type.TypeName.FullName);
        }

        /// <summary>Whether the session collects the detailed real-time data of the resource (chosen by full name).</summary>
        public bool IsCollectedResource(GaltaVan.Metadata.Native.UnmanagedResource resource)
        {
            SessionRealTimeData data = this.Session.RealTimeData;
            return data != null && data.CollectedResources.Contains(resource.FullName);
        }

        public TimeCollection ReportTimes { get; }

        public AcquiredReadLock EnterRead()
        {
            this.dataLock.AcquireReaderLock(Timeout.Infinite);
            return new AcquiredReadLock(this.dataLock);
        }

        public void LeaveRead()
        {
            this.dataLock.ReleaseReaderLock();
        }

        private readonly Dictionary<ManagedRuntime, RuntimeRealTimeData> runtimeData = new Dictionary<ManagedRuntime, RuntimeRealTimeData>();

        /// <summary>Raised when a comment has been added to the real-time data.</summary>
        public event EventHandler RealTimeCommentAdded;

        /// <summary>The comments of the real-time data, in the order they were added; read under the read lock.</summary>
        public IList<RealTimeComment> Comments { get; } = new List<RealTimeComment>();

        /// <summary>The real-time data of a runtime of the process, created on first request.</summary>
        public RuntimeRealTimeData GetRuntimeData(ManagedRuntime runtime)
        {
            lock (this.runtimeData)
            {
                RuntimeRealTimeData data;
                if (!this.runtimeData.TryGetValue(runtime, out data))
                {
                    data = new RuntimeRealTimeData(this, runtime);
                    this.runtimeData.Add(runtime, data);
                    (this.Session as ActiveSession)?.OnRuntimesChanged();
                }

                return data;
            }
        }

        /// <summary>The real-time data of the runtimes that have any.</summary>
        public RuntimeRealTimeData[] GetRuntimes()
        {
            lock (this.runtimeData)
            {
                return this.runtimeData.Values.ToArray();
            }
        }

        /// <summary>The managed types that real-time data has been collected for.</summary>
        public ICollection<ManagedType> GetCollectedTypes()
        {
            var types = new HashSet<ManagedType>();
            foreach (RealTimeInstanceSetEntry entry in this.instanceSetEntries)
            {
                if (entry is RealTimeTypeEntry typeEntry)
                    types.Add(typeEntry.Type);
            }

            return types;
        }

        /// <summary>The unmanaged resources that real-time data has been collected for.</summary>
        public ICollection<GaltaVan.Metadata.Native.UnmanagedResource> GetCollectedResources()
        {
            var resources = new HashSet<GaltaVan.Metadata.Native.UnmanagedResource>();
            foreach (RealTimeInstanceSetEntry entry in this.instanceSetEntries)
            {
                if (entry is RealTimeResourceEntry resourceEntry)
                    resources.Add(resourceEntry.Resource);
            }

            return resources;
        }

        private readonly List<RealTimeInstanceSetEntry> instanceSetEntries = new List<RealTimeInstanceSetEntry>();
        private readonly List<RealTimeTypeSummaryEntry> typeSummaryEntries = new List<RealTimeTypeSummaryEntry>();
        private readonly HashSet<RealTimeInstanceSetEntry> inactiveEntries = new HashSet<RealTimeInstanceSetEntry>();
        private readonly HashSet<ManagedTypeId> typeIdsToUpdate = new HashSet<ManagedTypeId>();
        private readonly HashSet<uint> resourceIdsToUpdate = new HashSet<uint>();

        /// <summary>The type and resource entries of all the runtimes, in the order they were created.</summary>
        public IReadOnlyList<RealTimeInstanceSetEntry> InstanceSetEntries => this.instanceSetEntries;

        /// <summary>The per-kind type summaries of all the runtimes, in the order they were created.</summary>
        public IReadOnlyList<RealTimeTypeSummaryEntry> TypeSummaryEntries => this.typeSummaryEntries;

        internal void AddInstanceSetEntry(RealTimeInstanceSetEntry entry)
        {
            this.instanceSetEntries.Add(entry);
        }

        internal void AddTypeSummaryEntry(RealTimeTypeSummaryEntry entry)
        {
            this.typeSummaryEntries.Add(entry);
        }

        private readonly List<RealTimeResourceSummaryEntry> resourceSummaryEntries = new List<RealTimeResourceSummaryEntry>();

        /// <summary>The per-kind resource summaries, in the order they were created.</summary>
        public IReadOnlyList<RealTimeResourceSummaryEntry> ResourceSummaryEntries => this.resourceSummaryEntries;

        internal void AddResourceSummaryEntry(RealTimeResourceSummaryEntry entry)
        {
            this.resourceSummaryEntries.Add(entry);
        }

        /// <summary>
        /// An entry is active (counted on the owned side and rebased to the recent report) unless
        /// it has been marked inactive.
        /// </summary>
        internal bool IsActiveEntry(RealTimeInstanceSetEntry entry)
        {
            return !this.inactiveEntries.Contains(entry);
        }

        internal void SetEntryActive(RealTimeInstanceSetEntry entry, bool active)
        {
            if (active)
            {
                this.inactiveEntries.Remove(entry);
            }
            else
            {
                this.inactiveEntries.Add(entry);
            }
        }

        /// <summary>A type met before its metadata was read is noted, so its names can be fetched later.</summary>
        internal void NoteTypeToUpdate(ManagedType type)
        {
            if (!type.IsResolved)
            {
                this.typeIdsToUpdate.Add(type.Id);
            }
        }

        internal void NoteResourceIdToUpdate(uint resourceId)
        {
            this.resourceIdsToUpdate.Add(resourceId);
        }

        /// <summary>The ids of the types noted since the last call, whose names are still to be read; clears them.</summary>
        public IList<ManagedTypeId> GetTypeIdsToUpdate()
        {
            var ids = new List<ManagedTypeId>(this.typeIdsToUpdate);
            this.typeIdsToUpdate.Clear();
            return ids;
        }

        /// <summary>The resource ids noted since the last call; clears them.</summary>
        public IList<uint> GetResourceIdsToUpdate()
        {
            var ids = new List<uint>(this.resourceIdsToUpdate);
            this.resourceIdsToUpdate.Clear();
            return ids;
        }
    }
}
