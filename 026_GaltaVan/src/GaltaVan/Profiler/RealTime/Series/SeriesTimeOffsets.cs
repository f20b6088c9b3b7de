/*
 * Observable origin time and optional end time, which TimeOffsetSeries subscribes to. Each setter
 * raises PropertyChanged only when the value actually changes, which makes subscribed series
 * recompute.
 */
using System;

using GaltaVan.ComponentModel;

namespace GaltaVan.Profiler.RealTime.Series
{
    public sealed class SeriesTimeOffsets : ObservableBase
    {
        private double originTime;

        private Nullable<double> endTime;

        public SeriesTimeOffsets()
        {
        }

        public double OriginTime
        {
            get => this.originTime;
            set
            {
                if (originTime != value)
                {
                    originTime = value;
                    RaisePropertyChanged(nameof(OriginTime));
                }
            }
        }

        public Nullable<double> EndTime
        {
            get => this.endTime;
            set
            {
                // This is a lifted nullable comparison: null to null counts as unchanged, and null
                // to 5 counts as a change.
                if (endTime != value)
                {
                    endTime = value;
                    RaisePropertyChanged(nameof(EndTime));
                }
            }
        }

        /// <summary>
        /// True only at the defaults: origin 0 and no end time.
        /// </summary>
        public bool IsEmpty => this.originTime == 0 && !this.endTime.HasValue;
    }
}
