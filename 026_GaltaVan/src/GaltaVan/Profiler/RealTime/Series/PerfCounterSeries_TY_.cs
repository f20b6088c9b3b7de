/*
 * Exposes a performance counter's expanded buffer as a timed series, pairing each expanded value
 * with the report time at the same absolute index. Listeners hear of changes in two ways: the
 * buffer's ExpandedDataChanged event is forwarded, and UpdateCore raises a change based on the
 * result of UpdateExpansion. A released series unsubscribes from the buffer. The double variant
 * interpolates through the shared extension helper.
 */
using System;

using GaltaVan.Profiler.RealTime.PerfCounters;

namespace GaltaVan.Profiler.RealTime.Series
{
    public abstract class PerfCounterSeries<TY> : TimedRealTimeSeries<TY> where TY : IEquatable<TY>
    {
        private readonly TimedExpandedBuffer<TY> timedExpandedBuffer;

        public PerfCounterSeries( TimedExpandedBuffer<TY> expandedBuffer, RealTimeSeriesLock seriesLock ) : base( seriesLock )
        {
            this.timedExpandedBuffer = expandedBuffer;
            // This subscription is undone in OnReleased; without that, the buffer would keep
            // raising changes on a released series.
            this.timedExpandedBuffer.ExpandedDataChanged += this.TimedExpandedBuffer_ExpandedDataChanged;
        }

        private void TimedExpandedBuffer_ExpandedDataChanged( object sender, RealTimeSeriesChangeTypeEventArgs e )
        {
            this.RaiseDataChanged( e.ChangeType );
        }

        public TimedExpandedBuffer<TY> TimedExpandedBuffer
        {
            get
            {
                return this.timedExpandedBuffer;
            }
        }

        /// <summary>
        /// The series counts as updated only when both the base state and the buffer's expansion
        /// are current.
        /// </summary>
        public override bool IsUpdated => base.IsUpdated && this.timedExpandedBuffer.IsExpansionUpdated;

        /// <summary>
        /// Counts only the samples that have been expanded, starting from MinExpandedIndex rather
        /// than from zero.
        /// </summary>
        public override int UpdatedCount => this.timedExpandedBuffer.ExpandedBuffer.ExpandedCount;

        public override TimedSample<TY> GetUpdatedSample( int index )
        {
            ExpandedBuffer<TY> buffer = this.timedExpandedBuffer.ExpandedBuffer;
            // Callers index from zero. With MinExpandedIndex 5, index 2 reads buffer[7] and
            // ReportTimes[7], so the value and the time always come from the same absolute slot.
            int realIndex = index + buffer.MinExpandedIndex;

            TY value = buffer[realIndex];
            double time = this.timedExpandedBuffer.ReportTimes[realIndex];

            return new TimedSample<TY>( time, value );
        }

        /// <summary>
        /// A Changed modification raises Changed and any other change raises Appended. This always
        /// returns true.
        /// </summary>
        protected override bool UpdateCore( bool allowStopOnPendingWrite )
        {
            BufferModification modification = this.timedExpandedBuffer.UpdateExpansion();
            if( modification != BufferModification.None )
            {
                this.RaiseDataChanged( modification == BufferModification.Changed ? RealTimeSeriesChangeType.Changed : RealTimeSeriesChangeType.Appended );
            }

            return true;
        }

        protected override void OnReleased()
        {
            // Unsubscribes before the base release, so no forwarded change is raised once release
            // is under way.
            this.timedExpandedBuffer.ExpandedDataChanged -= this.TimedExpandedBuffer_ExpandedDataChanged;
            base.OnReleased();
        }
    }

    /// <summary>
    /// Series of plain double counter values.
    /// </summary>
    public class PerfCounterSeries : PerfCounterSeries<double>
    {
        public PerfCounterSeries( TimedExpandedBuffer<double> expandedBuffer, RealTimeSeriesLock seriesLock ) : base( expandedBuffer, seriesLock )
        {
        }

        /// <summary>
        /// Given the samples that bracket the requested time, delegates interpolation to the shared
        /// helper for double series.
        /// </summary>
        public override double GetInterpolatedValue( double time, TimedSample<double> lowSample, TimedSample<double> highSample )
        {
            return TimedRealTimeSeriesExtensions.GetInterpolatedValue( time, lowSample, highSample );
        }
    }
    public class PerfCounterOpSeries : PerfCounterSeries<OperationValue>
    {
        public PerfCounterOpSeries( TimedExpandedBuffer<OperationValue> expandedBuffer, RealTimeSeriesLock seriesLock ) : base( expandedBuffer, seriesLock )
        {
        }

        public override OperationValue GetInterpolatedValue( double time, TimedSample<OperationValue> lowSample, TimedSample<OperationValue> highSample )
        {
            throw new NotImplementedException();
        }
    }
}
