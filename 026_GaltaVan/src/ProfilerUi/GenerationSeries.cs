/*
 * Labels garbage collections with their generation: each point sits at the report time that
 * GcReportIndices records for a GC report, and its text is that report's Generation.
 * ApplyBufferChange should be called after the GC reports change, so that the expanded buffer is
 * updated and the view is told.
 */
using b;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace ProfilerUi {
    internal sealed class GenerationSeries : DataView {
        private TimeCollection reportTimes;
        private HistoryBuffer<int> indices;
        private ExpandedBuffer<RealTimeRuntimeGcBufferItem> data;

        internal GenerationSeries(RuntimeRealTimeData data) {
            reportTimes = data.Owner.ReportTimes;
            indices = data.GcReportIndices;
            this.data = new ExpandedBuffer<RealTimeRuntimeGcBufferItem>(data.GcReports, false);
        }

        public override PlotterDataLabel[] GetDataLabels() {
            PlotterDataLabel[] labels = new PlotterDataLabel[2];
            labels[1] = PlotterDataLabel.YAnnotation;
            return labels;
        }

        /// <summary>
        /// When the data buffer is not reduced its first entry is skipped; the index is then
        /// shifted by LinearIndexBase and used for both the report time lookup and the GC item.
        /// </summary>
        public override bool GetValues(int index, PlotterPoint point) {
            if (!data.IsReduced) {
                index++;
            }
            index += indices.LinearIndexBase;
            int timeIndex = indices[index];
            point.Values[0].Value = reportTimes[timeIndex];
            RealTimeRuntimeGcBufferItem item = data[index];
            point.Values[1].Text = item.Generation.ToString();
            return false;
        }

        /// <summary>
        /// Drops one point when the index history is non-empty and not reduced; for example, a
        /// Count of 4 gives 3 points.
        /// </summary>
        public override int GetValueCount() {
            int indexCount = indices.Count;
            if ((indexCount > 0) && (!indices.IsReduced)) {
                indexCount--;
            }
            return indexCount;
        }

        internal void ApplyBufferChange() {
            // Only ValuesAdded and ValuesRemoved notify the view; NoChange returns at once.
            switch (data.UpdateExpansion()) {
                case BufferModification.NoChange: return;
                case BufferModification.ValuesAdded: OnDataChanged(); break;
                case BufferModification.ValuesRemoved: OnDataRangeChanged(); break;
            }           
        }
    }   // GenerationSeries
}   // ProfilerUi
