/*
 * Builds per-second sample points by summing one item value across every buffer in a collection at
 * the same expanded position, then pairing that sum with the accumulated report time of the
 * matching report. Subclasses only choose which field of an item to read through GetValueFromItem.
 * The report times and the accumulated times both come from the same buffers collection, so one
 * report index reads both.
 */
using System;

using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.Profiler.RealTime.Series.Memory
{
    public abstract class RealTimePerSecSeries<TRealTimeData, TEntry, T> : RealTimeDeltaSeriesBase<TRealTimeData, TEntry, T, TimeValue>
        where TRealTimeData : RealTimeDataBase
        where TEntry : RealTimeDataEntry
        where T : IEquatable<T>
    {
        /// <summary>
        /// Accumulated time for each report, read at the same report index as the inherited
        /// reportTimes.
        /// </summary>
        private readonly TimeCollection accumulatedReportTimes;

        internal RealTimePerSecSeries(RealTimePlotType type, ExpandedBuffersCollection<TRealTimeData, TEntry, T> deltaBuffers) :
            base(type, deltaBuffers, deltaBuffers.ReportTimes, new RealTimeSourceSeriesLock(deltaBuffers.RealTimeData))
        {
            this.accumulatedReportTimes = deltaBuffers.AccumulatedReportTimes;
        }

        public override TimedSample<TimeValue> GetUpdatedSample(int index)
        {
            var expandedBuffers = this.DeltaBuffers;
            // Sample indices are relative, so adding the collection's MinExpandedIndex gives the
            // absolute position: index 3 with a minimum of 10 reads position 13 in each buffer.
            int expandedIndex = index + expandedBuffers.MinExpandedIndex;
            double value = 0;

            for (int i = 0; i < expandedBuffers.Count; i++)
            {
                var expandedBuffer = expandedBuffers[i];
                // A buffer that starts after this position has no item here. A reduced one makes
                // the whole sample NaN and ends the sum, while an unreduced one is just left out.
                if (expandedIndex < expandedBuffer.MinExpandedIndex)
                {
                    if (expandedBuffer.IsReduced)
                        value = double.NaN;
                    else
                        continue;

                    break;
                }
                T item = expandedBuffer[expandedIndex];
                double thisValue = GetValueFromItem(ref item);
                value += thisValue;
            }
            
            int reportIndex = expandedBuffers.GetReportIndexFromExpandedIndex(expandedIndex);
            double reportTime = this.reportTimes[reportIndex];
            double accTime = this.accumulatedReportTimes[reportIndex];
            return new TimedSample<TimeValue>(reportTime, new TimeValue(value, accTime));
        }

        public override TimeValue GetInterpolatedValue(double time, TimedSample<TimeValue> lowSample, TimedSample<TimeValue> highSample)
        {
            // These samples are not interpolated, and callers get NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
