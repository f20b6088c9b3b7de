using System;
using System.Collections.Generic;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.RealTime.Series;

namespace GaltaVan.Profiler.RealTime
{
    /// <summary>
    /// The real-time data of a running session: it follows the session's processes and tells, once
    /// and after each update, that real-time data has arrived for any of them. Updates may be
    /// raised on a background thread.
    /// </summary>
    public class SessionRealTimeData
    {
        private readonly object syncRoot = new object();
        private readonly HashSet<ProfiledProcess> processes = new HashSet<ProfiledProcess>();
        private readonly ActiveSession session;
        private volatile bool hasRealTimeData;
        private InstanceTracking instanceTracking;

        internal SessionRealTimeData(ActiveSession session)
        {
            if (session == null)
                throw new ArgumentNullException(nameof(session));
            this.session = session;
            this.instanceTracking = session.InstanceTracking;
            session.ProcessesChanged += this.Session_ProcessesChanged;
            this.Session_ProcessesChanged(session, EventArgs.Empty);
        }

        public event EventHandler RealTimeDataUpdated;

        private readonly HashSet<string> collectedTypes = new HashSet<string>();
        private readonly HashSet<string> collectedResources = new HashSet<string>();

        /// <summary>
        /// Raised when a type or resource has been added to or removed from the collected ones.
        /// </summary>
        public event EventHandler CollectedEntriesChanged;

        /// <summary>
        /// The names of the managed types whose detailed real-time data the user has chosen to
        /// collect (a copy).
        /// </summary>
        public ICollection<string> CollectedTypes
        {
            get { lock (this.syncRoot) return new List<string>(this.collectedTypes); }
        }

        /// <summary>
        /// The full names of the unmanaged resources whose detailed real-time data the user has
        /// chosen to collect (a copy).
        /// </summary>
        public ICollection<string> CollectedResources
        {
            get { lock (this.syncRoot) return new List<string>(this.collectedResources); }
        }

        /// <summary>Returns whether the collected types changed; types are kept by reflection name.</summary>
        public bool AddCollectedType(TypeName typeName) => this.ChangeCollected(this.collectedTypes, typeName.FullName, true);

        public bool RemoveCollectedType(TypeName typeName) => this.ChangeCollected(this.collectedTypes, typeName.FullName, false);

        public bool AddCollectedResource(string resourceName) => this.ChangeCollected(this.collectedResources, resourceName, true);

        public bool RemoveCollectedResource(string resourceName) => this.ChangeCollected(this.collectedResources, resourceName, false);

        private bool ChangeCollected(HashSet<string> names, string name, bool add)
        {
            bool changed;
            lock (this.syncRoot)
            {
                changed = add ? names.Add(name) : names.Remove(name);
            }

            if (changed)
                this.CollectedEntriesChanged?.Invoke(this, EventArgs.Empty);
            return changed;
        }

        /// <summary>
        /// The performance counters collected in the session.
        /// </summary>
        public PerfCounters.PerfCountersRealTimeData PerfCountersRealTimeData { get; } = new PerfCounters.PerfCountersRealTimeData();

        /// <summary>
        /// Raised when performance counters have been added to or removed from the collected ones.
        /// </summary>
        public event EventHandler CollectedCountersChanged
        {
            add { this.PerfCountersRealTimeData.CollectedCountersChanged += value; }
            remove { this.PerfCountersRealTimeData.CollectedCountersChanged -= value; }
        }

        /// <summary>
        /// True once real-time data has arrived for any process of the session.
        /// </summary>
        public bool HasRealTimeData
        {
            get { return this.hasRealTimeData; }
        }

        /// <summary>
        /// Whether the series can have data in this session: the managed statistics that need full
        /// instance tracking are there only when the session tracks instances fully.
        /// </summary>
        public bool IsRealTimeSeriesAvailable(FullRealTimeItemKey key)
        {
            if (key.FactoryId != KnownRealTimeSeriesFactories.ManagedSeries || this.instanceTracking == InstanceTracking.Full)
                return true;
            lock (FullInstanceTrackingKeys)
                return !FullInstanceTrackingKeys.Contains(key.ItemKey);
        }

        /// <summary>
        /// Takes the instance tracking of the session once the profiling run has reported it (a
        /// remote session); it decides which series are available.
        /// </summary>
        internal void SetInstanceTracking(InstanceTracking instanceTracking)
        {
            this.instanceTracking = instanceTracking;
        }

        /// <summary>
        /// The keys of the managed statistics series that need full instance tracking (filled by
        /// their factory).
        /// </summary>
        internal static readonly HashSet<string> FullInstanceTrackingKeys = new HashSet<string>();

        /// <summary>
        /// The reflection names of the managed types that real-time data has been collected for, in
        /// any process of the session.
        /// </summary>
        public ICollection<string> GetCollectedTypes()
        {
            var names = new HashSet<string>();
            lock (this.syncRoot)
            {
                foreach (ProfiledProcess process in this.processes)
                {
                    ProcessRealTimeData data = process.RealTimeData;
                    if (data == null)
                        continue;
                    using (data.EnterRead())
                    {
                        foreach (ManagedType type in data.GetCollectedTypes())
                            names.Add(type.FullName);
                    }
                }
            }

            return names;
        }

        private void Session_ProcessesChanged(object sender, EventArgs e)
        {
            lock (this.syncRoot)
            {
                var current = new HashSet<ProfiledProcess>(this.session.GetProfiledProcesses());
                foreach (ProfiledProcess process in this.processes)
                {
                    if (!current.Contains(process))
                        process.RealTimeDataChanged -= this.Process_RealTimeDataChanged;
                }

                foreach (ProfiledProcess process in current)
                {
                    if (!this.processes.Contains(process))
                        process.RealTimeDataChanged += this.Process_RealTimeDataChanged;
                }

                this.processes.Clear();
                this.processes.UnionWith(current);
            }
        }

        private void Process_RealTimeDataChanged(object sender, EventArgs e)
        {
            this.hasRealTimeData = true;
            this.RealTimeDataUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
