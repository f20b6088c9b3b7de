/*
 * Base for objects that produce series from a CombinedRealTimeEntry and share a
 * RealTimeSeriesCache for reuse. Subclasses implement Update; RaiseAvailableSeriesChanged lets
 * them raise AvailableSeriesChanged synchronously to subscribers.
 */
using System;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.Profiler.RealTime.Series
{
    internal abstract class RealTimeSeriesProvider<TRealTimeData, TEntry>
        where TRealTimeData : RealTimeDataBase
        where TEntry : RealTimeDataEntry
    {
        protected RealTimeSeriesProvider(
            CombinedRealTimeEntry<TRealTimeData, TEntry> combinedEntry, RealTimeSeriesCache cache)
        {
            this.CombinedEntry = combinedEntry;
            this.Cache = cache;
        }

        public RealTimeSeriesCache Cache { get; }

        protected CombinedRealTimeEntry<TRealTimeData, TEntry> CombinedEntry { get; }

        public abstract bool Update();

        public event EventHandler AvailableSeriesChanged;

        protected void RaiseAvailableSeriesChanged()
        {
            AvailableSeriesChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
