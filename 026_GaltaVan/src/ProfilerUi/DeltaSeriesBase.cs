/*
 * Plots a value summed over every interval buffer of a DeltaBufferView, one point per report time;
 * subclasses choose which field of each item is added.
 */
using System;
using b;
using GaltaVan.Profiler.RealTime;

namespace ProfilerUi {
    internal abstract class DeltaSeriesBase<T> : RealTimeSeriesBase where T : ICompressedItem<T> {
        private DeltaBufferView<T> reportData;

        protected abstract long GetDeltaValue(ref T item);

        internal DeltaSeriesBase(j.PlotMetric type, ViewContext owner, DeltaBufferView<T> reportData) : base(owner, type) {
            this.reportData = reportData;
        }

        /// <summary>
        /// Indexes count back from the end: with IntervalStartTime 5, index 4 becomes -1, which is
        /// the last item of each buffer (ExpandedTotalCount 10 gives 9) and also the last report
        /// time.
        /// </summary>
        public override bool GetValues(int index, PlotterPoint point) {
            int offset = reportData.IntervalStartTime;
            double accValue = 0;
            index -= offset;

            for (int bufferIndex = 0; bufferIndex < reportData.IntervalCount; bufferIndex++) {
                ExpandedBuffer<T> buffer = reportData[bufferIndex];
                int indexInBuffer = index + buffer.ExpandedTotalCount;
                // A position before LinearIndexBase is gone from this buffer: a buffer that is not
                // reduced adds nothing, while a reduced one makes the whole point NaN.
                if (indexInBuffer < buffer.LinearIndexBase) {
                    if (!buffer.IsReduced) {
                        continue;
                    } else {
                        accValue = Double.NaN;
                        break;
                    }
                }
                T item = buffer[indexInBuffer];
                accValue += GetDeltaValue(ref item);
            }

            int timeIndex = index + ReportTimes.TotalCount;
            double time = ReportTimes[timeIndex];
            point.Values[0].Value = time;
            point.Values[1].Value = accValue;
            return true;
        }

        public override int GetValueCount() {
            return reportData.IntervalStartTime;
        }
    }   // DeltaSeriesBase
}   // ProfilerUi
