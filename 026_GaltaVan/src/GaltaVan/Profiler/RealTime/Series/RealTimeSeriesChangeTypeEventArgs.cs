/*
 * Supplies DataChanged arguments as two shared immutable instances, one per change type, so
 * raising an event allocates nothing.
 */
using System;

namespace GaltaVan.Profiler.RealTime.Series
{
    public class RealTimeSeriesChangeTypeEventArgs : EventArgs
    {
        public static readonly RealTimeSeriesChangeTypeEventArgs Changed
            = new RealTimeSeriesChangeTypeEventArgs(RealTimeSeriesChangeType.Changed);

        public static readonly RealTimeSeriesChangeTypeEventArgs Appended
            = new RealTimeSeriesChangeTypeEventArgs(RealTimeSeriesChangeType.Appended);

        internal RealTimeSeriesChangeTypeEventArgs(RealTimeSeriesChangeType changeType)
        {
            this.ChangeType = changeType;
        }

        public RealTimeSeriesChangeType ChangeType { get; }

        /// <summary>
        /// Returns the shared instance, so handlers receive the same object on every raise of a
        /// given type.
        /// </summary>
        public static RealTimeSeriesChangeTypeEventArgs FromChangeType(RealTimeSeriesChangeType changeType)
        {
            switch (changeType)
            {
                case RealTimeSeriesChangeType.Appended:
                    return Appended;
                case RealTimeSeriesChangeType.Changed:
                    return Changed;
            }

            // Any value other than Appended or Changed lands here and throws ArgumentException.
            throw new ArgumentException("Invalid changeType", nameof(changeType));
        }
    }
}
