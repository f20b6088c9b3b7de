/*
 * Plots per-report values summed across all interval buffers, placed at report times found through
 * a report-index history that the subclass selects. Without separate throws, each report gives one
 * point. With separate throws, each report gives two points, one at its own report time and one at
 * the next, so the value holds as a step, and the last value is extended to every report time
 * after the last report. RequestRefresh and the overridden notify methods decide whether a change
 * is sent as a data change or a range change.
 */
using System;
using b;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace ProfilerUi {
    internal abstract class TypeCountSeriesBase<T> : RealTimeSeriesBase where T : ICompressedItem<T> {
        private DeltaBufferView<T> reportData;
        private HistoryBuffer<int> reportIndices;
        private SeriesDataProvider<T> owner;
        private bool Throwing;
        private bool separateThrows;

        protected abstract HistoryBuffer<int> SelectReportIndices(RuntimeRealTimeData runtime);
        protected abstract long GetItemValue(ref T item);

        internal TypeCountSeriesBase(SeriesDataProvider<T> owner, j.PlotMetric type, ViewContext presenter, bool separateThrows) : base(presenter, type) {
            this.owner = owner;
            this.reportData = owner.GetReportData(presenter);
            this.separateThrows = separateThrows;
            RuntimeRealTimeData runtime = (RuntimeRealTimeData)presenter.Profiler.RealTime;
            reportIndices = SelectReportIndices(runtime);
        }

        internal bool IsAssociated {
            get {
                return separateThrows;
            }
        }

        internal override void OnItemsRemoved() {
            this.Throwing = false;
            base.OnItemsRemoved();
        }

        /// <summary>
        /// After RequestRefresh, the next addition is sent as a range change instead, and the flag
        /// is then cleared.
        /// </summary>
        internal override void OnItemsAdded() {
            if (Throwing) {
                this.Throwing = false;
                base.OnItemsRemoved();
            } else {
                base.OnItemsAdded();
            }
        }

        /// <summary>
        /// Calls the base notify directly, so the override above does not see this call.
        /// </summary>
        internal void RequestRefresh() {
            if (separateThrows) {
                this.Throwing = true;
                base.OnItemsAdded();
            }
        }

        public override bool GetValues(int index, PlotterPoint point) {
            double accValue = 0;
            int offset = reportData.IntervalStartTime;
            int fullIndex;
            int fullBufferIndex;
            int additionalIndex;
            // With offset 3, offset2 is 5. Indexes 0 and 1 use report -3 at its own and at the
            // next report time, 2 and 3 use report -2, and 4 uses report -1. Index 5 and beyond
            // reuse report -1 at one, two and more report times past it.
            if (separateThrows) {
                int offset2 = offset * 2 - 1;
                if (index < offset2) {
                    fullIndex = index / 2 - offset;
                    fullBufferIndex = index & 1;
                    additionalIndex = 0;
                } else {
                    fullIndex = -1;
                    additionalIndex = index - offset2 + 1;
                    fullBufferIndex = 0;
                }
            } else {
                fullIndex = index - offset;
                fullBufferIndex = 0;
                additionalIndex = 0;
            }

            for (int bufferIndex = 0; bufferIndex < reportData.IntervalCount; bufferIndex++) {
                ExpandedBuffer<T> buffer = reportData[bufferIndex];
                int indexInBuffer = fullIndex + buffer.ExpandedTotalCount;
                if (indexInBuffer < buffer.LinearIndexBase) {
                    if (!buffer.IsReduced) {
                        continue;
                    } else {
                        accValue = Double.NaN;
                        break;
                    }
                }
                T item = buffer[indexInBuffer];
                accValue += GetItemValue(ref item);
            }

            // The history entry counted back by fullIndex is a position in ReportTimes.
            int timeIndex = reportIndices[reportIndices.TotalCount + fullIndex + fullBufferIndex] + additionalIndex;
            double time = ReportTimes[timeIndex];
            point.Values[0].Value = time;
            point.Values[1].Value = accValue;
            return true;
        }

        public override int GetValueCount() {
            int index = reportData.IntervalStartTime;
            // Zero intervals mean no points; this also stops the separate-throws path from
            // computing -1 and reading the last index entry.
            if (index == 0) {
                return 0;
            }
            if (separateThrows) {
                index = index * 2 - 1;
            }
            if (separateThrows) {
                // Adds the report times after the last report: with 20 report times and a last
                // index of 16, this adds three points, at 17, 18 and 19.
                int timeIndex = ReportTimes.TotalCount - reportIndices[reportIndices.TotalCount - 1] - 1;
                index += timeIndex;
            }
            return index;
        }

        public override PlotterDataLabel[] GetDataLabels() {
            PlotterDataLabel[] labels = new PlotterDataLabel[2];
            labels[1] = PlotterDataLabel.YLabel;
            return labels;
        }

    }
}
