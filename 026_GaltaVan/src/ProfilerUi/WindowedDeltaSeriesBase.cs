/*
 * Plots a rate. For each report it sums item values backwards over a window of at least 0.95 in
 * accumulated report time, divides that sum by the window length, and then adds up the rates of
 * all interval buffers.
 */
using System;
using b;
using GaltaVan.Profiler.RealTime;

namespace ProfilerUi {
    internal abstract class WindowedDeltaSeriesBase<T> : RealTimeSeriesBase where T : ICompressedItem<T> {
        private DeltaBufferView<T> reportData;

        protected abstract long GetWindowedDeltaValue(ref T item);

        internal WindowedDeltaSeriesBase(j.PlotMetric type, ViewContext owner, DeltaBufferView<T> reportData) : base(owner, type) {
            this.reportData = reportData;
        }

        /// <summary>
        /// GetValueCount is IntervalStartTime - 1, so with IntervalStartTime 5, indexes 0 to 3
        /// become -4 to -1, counted from the end of buffers and times.
        /// </summary>
        public override bool GetValues(int index, PlotterPoint point) {
            int offset = reportData.IntervalStartTime;
            double accValue = 0;
            // Ignore initial empty report
            index -= offset - 1;

            for (int bufferIndex = 0; bufferIndex < reportData.IntervalCount; bufferIndex++) {
                ExpandedBuffer<T> buffer = reportData[bufferIndex];
                int indexInBuffer = index + buffer.ExpandedTotalCount;
                int indexInTime = index + AccumulatedReportTimes.TotalCount;
                int bufferBaseIndex = buffer.LinearIndexBase;

                double acc = AccumulatedReportTimes[indexInTime];
                double period = 0;
                long alloced = 0;
                // Example: with accumulated times 10.0, 10.4, 10.8 and 11.2, starting at 11.2 adds
                // three items before the period reaches 1.2, so a sum of 600 gives 500.
                while ((indexInTime > bufferBaseIndex) && (period < 0.95)) {
                    T item = buffer[indexInBuffer];

                    alloced += GetWindowedDeltaValue(ref item);

                    indexInTime--;
                    indexInBuffer--;
                    period = acc - AccumulatedReportTimes[indexInTime];
                }

                // A window cut short by the buffer base is still divided by 0.95, unless the
                // buffer is reduced, in which case the point becomes NaN.
                if (period >= 0.95) {
                    accValue += alloced / period;
                } else {
                    if (buffer.IsReduced) {
                        accValue = Double.NaN;
                        break;
                    }
                    accValue += alloced / (0.95);
                }
            }
            int timeIndex = index + ReportTimes.TotalCount;
            double time = ReportTimes[timeIndex];
            point.Values[0].Value = time;
            point.Values[1].Value = accValue;
            return true;
        }

        public override int GetValueCount() {
            return reportData.IntervalStartTime - 1;
        }
    }
}
