/*
 * Collects real-time figures for resources, filtered by execution context, into two heN counter
 * sets built with the flag false and the flag true. bQ calls IV and then bH, which feeds every
 * included resource summary entry through Xt, runs Ia and raises A. DM refreshes both counter sets
 * before IC, DG repeats DM, and De does nothing. The public nullable properties come in primary
 * and secondary pairs, each reading the same member from one of the two sets.
 */
using System;
using System.Threading;

using GaltaVan.Profiler;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace S
{
    public class hqV : hbJ
    {
        private heN primaryCounters;
        private heN secondaryCounters;
        private heY dataProvider;
        public hqV(heY dataProvider)
        {
            lA.md(dataProvider, "dataProvider");
            this.dataProvider = dataProvider;
            // The boolean is the only difference between the two sets, and its meaning lies inside
            // heN.
            this.primaryCounters = new heN(this, false);
            this.secondaryCounters = new heN(this, true);
        }
        internal void bQ()
        {
            IV();
            bH();
        }
        internal void bH()
        {
            FullRealTimeData fullData = dataProvider.f;
            if (fullData != null)
            {
                ManagedExecutionContextFilter filter = dataProvider.j;
                foreach (GaltaVan.Profiler.RealTime.Memory.RealTimeResourceSummaryEntry entry in fullData.ResourceSummaryEntries)
                {
                    if (filter.Include(entry.Runtime, entry.AppDomain, entry.Thread))
                    {
                        // Unlike the per-runtime series used for types, every resource entry
                        // shares the single series dataProvider.q.
                        heb s = dataProvider.q;
                        Xt(entry, s);
                    }
                }
            }
            // Ia runs and A is raised even when fullData is null.
            Ia();
            if (this.A != null)
                this.A(this, EventArgs.Empty);
        }
        /// <summary>
        /// Both the primary and the secondary counters are refreshed here.
        /// </summary>
        protected override void DM()
        {
            this.primaryCounters.BV();
            this.secondaryCounters.BV();
            IC();
        }
        protected override void DG()
        {
            DM();
        }
        /// <summary>
        /// There are no per-runtime values for resources, so there is nothing to rebuild here.
        /// </summary>
        protected override void De()
        {
        }

        #region Return values
        /// <summary>
        /// The pairs are P and L from U, d and W from v, R and M from l, and K and SecondaryRate
        /// from h.
        /// </summary>
        public int? P
        {
            get
            {
                return this.primaryCounters.U;
            }
        }
        public int? L
        {
            get
            {
                return this.secondaryCounters.U;
            }
        }
        public long? d
        {
            get
            {
                return this.primaryCounters.v;
            }
        }
        public long? W
        {
            get
            {
                return this.secondaryCounters.v;
            }
        }
        public double? R
        {
            get
            {
                return this.primaryCounters.l;
            }
        }
        public double? M
        {
            get
            {
                return this.secondaryCounters.l;
            }
        }
        public double? K
        {
            get
            {
                return this.primaryCounters.h;
            }
        }
        public double? SecondaryRate
        {
            get
            {
                return this.secondaryCounters.h;
            }
        }
        #endregion
        public event EventHandler A;
    }
}
