/*
 * Collects real-time memory figures for managed types, filtered by execution context. It uses
 * three helpers: heap counters (heK), GC counters (hqh) and per-runtime values (hqt). yU calls IV
 * and then yy, while yy alone feeds every included type summary entry through Xt, runs Ia and
 * raises b. DM refreshes both counter helpers before IC, and DG does the same. De rebuilds the
 * runtime values: it clears them and then passes each included runtime to on and ol. The public
 * nullable properties read the helpers, and g and m are always null.
 */
using System;
using System.Threading;

using GaltaVan.Profiler;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace S
{
    public partial class hqP : hbJ
    {
        private hqh gcCounters;
        private heK heapCounters;
        private readonly hqt runtimeValues = new hqt();
        private heY dataProvider;
        public hqP(heY dataProvider)
        {
            lA.md(dataProvider, "dataProvider");
            this.dataProvider = dataProvider;
            // Both counter helpers receive this instance as their parent. They are created only
            // after dataProvider is stored.
            heapCounters = new heK(this);
            gcCounters = new hqh(this);
        }
        public event EventHandler b;
        internal void yU()
        {
            IV();
            yy();
        }
        internal void yy()
        {
            // When no real-time data exists yet, the loop is skipped, but Ia and the event still
            // run.
            FullRealTimeData fullData = dataProvider.f;
            if (fullData != null)
            {
                ManagedExecutionContextFilter filter = dataProvider.j;
                foreach (GaltaVan.Profiler.RealTime.Memory.RealTimeTypeSummaryEntry entry in fullData.ManagedSummaryEntries)
                {
                    if (filter.Include(entry.Runtime, entry.AppDomain, entry.Thread))
                    {
                        // Each entry is paired with the instance series of its own runtime, as
                        // returned by Kt.
                        heb instanceSeries = dataProvider.Kt(entry.Runtime);
                        Xt(entry, instanceSeries);
                    }
                }
            }
            Ia();
            if (this.b != null)
                this.b(this, EventArgs.Empty);
        }
        /// <summary>
        /// The getter reads only the heap counters' flag, while the setter writes the same value to
        /// both helpers.
        /// </summary>
        internal bool a
        {
            get
            {
                return heapCounters.J;
            }
            set
            {
                gcCounters.b = value;
                heapCounters.J = value;
            }
        }
        protected override void DM()
        {
            heapCounters.BV();
            gcCounters.vx();
            IC();
        }
        protected override void DG()
        {
            DM();
        }
        protected override void De()
        {
            UpdateRuntimeValues();
        }
        private void UpdateRuntimeValues()
        {
            // Clearing first means every field in the loop below starts as null for this pass.
            runtimeValues.qm();
            FullRealTimeData fullData = dataProvider.f;
            if (fullData != null)
            {
                ManagedExecutionContextFilter filter = dataProvider.j;
                foreach (GaltaVan.Profiler.RealTime.Memory.RuntimeRealTimeData entry in fullData.GetRuntimes())
                {
                    if (filter.Include(entry.Runtime))
                    {
                        on(entry);
                        ol(entry);
                    }
                }
            }
        }
        #region Return values
        public int? D
        {
            get
            {
                return gcCounters.X;
            }
        }
        /// <summary>
        /// Both are fixed null and are never assigned.
        /// </summary>
        public long? g { get; } = null;
        public int? m { get; } = null;
        public long? j
        {
            get
            {
                return heapCounters.v;
            }
        }
        public double? v
        {
            get
            {
                return heapCounters.l;
            }
        }
        public double? I
        {
            get
            {
                return heapCounters.h;
            }
        }
        public int? o
        {
            get
            {
                return gcCounters.I;
            }
        }
        public int? f
        {
            get
            {
                return gcCounters.t;
            }
        }
        public int? r
        {
            get
            {
                return gcCounters.D;
            }
        }
        public hqt k
        {
            get
            {
                // It runs before every read, and the same hqt instance is returned each time.
                It();
                return runtimeValues;
            }
        }
        #endregion
        private void oW(ref GaltaVan.Profiler.RealTime.Memory.RealTimeRuntimeGcBufferItem item)
        {
            // Because of ??, each field keeps the first value it receives after qm cleared it. For
            // example, BytesMoved values of 500 and then 800 leave s at 500.
            runtimeValues.s = runtimeValues.s ?? item.BytesMoved;
            runtimeValues.q = runtimeValues.q ?? item.NonNullRootReferencesCount;
            runtimeValues.e = runtimeValues.e ?? item.RootReferencesCount;
            runtimeValues.p = runtimeValues.p ?? item.Gen0GcCount;
            runtimeValues.u = runtimeValues.u ?? item.Gen1GcCount;
            runtimeValues.y = runtimeValues.y ?? item.Gen2GcCount;
        }
        private void oc(ref GaltaVan.Profiler.RealTime.Memory.RealTimeRuntimeFullGcBufferItem item)
        {
            // Like oW, only the first reference count after a clear is kept.
            runtimeValues.F = runtimeValues.F ?? item.ObjectReferencesCount;
        }
    }
}
