/*
 * Event arguments that carry one AggregatedRealTimeInstanceSetEntry to change-event handlers; the
 * entry is set once at construction and then only read.
 */
using System;
using GaltaVan.NetMemProfiler.RealTime.Presenters;

namespace GaltaVan.Profiler.RealTime.Presenters
{
    public class CollectEntryChangedEventArgs : System.EventArgs
    {
        public CollectEntryChangedEventArgs(AggregatedRealTimeInstanceSetEntry entry)
        {
            Entry = entry;
        }

        public AggregatedRealTimeInstanceSetEntry Entry { get; }
    }
}
