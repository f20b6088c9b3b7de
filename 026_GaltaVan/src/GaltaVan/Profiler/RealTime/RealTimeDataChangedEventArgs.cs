using System;
using System.Collections.Generic;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.Profiler.RealTime
{
    /// <summary>
    /// Tells that real-time data was updated, and which entries the update added.
    /// </summary>
    public class RealTimeDataChangedEventArgs : EventArgs
    {
        public RealTimeDataChangedEventArgs(ICollection<RealTimeInstanceSetEntry> newEntries)
        {
            this.NewEntries = newEntries;
        }

        public ICollection<RealTimeInstanceSetEntry> NewEntries { get; }
    }
}
