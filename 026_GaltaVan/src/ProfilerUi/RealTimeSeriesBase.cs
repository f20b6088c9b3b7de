/*
 * Common base for the real-time numeric series. It stores the view context and the j.PlotMetric
 * chosen for the series, caches the report-time collections of the profiler's real-time data, and
 * labels the second value of each point as a Y label. Subclasses compute the points, and the two
 * virtual notify methods let them change how added or removed items are reported.
 */
using b;
using GaltaVan.Profiler;
using GaltaVan.Profiler.RealTime;

namespace ProfilerUi {
    internal abstract class RealTimeSeriesBase : DataView {
        private ViewContext model;
        private j.PlotMetric kind;
        private TimeCollection reportTimes;
        private TimeCollection accumulatedReportTimes;

        /// <summary>
        /// Both time collections are fetched once here and not looked up again.
        /// </summary>
        protected RealTimeSeriesBase(ViewContext owner, j.PlotMetric type) {
            model = owner;
            kind = type;
            RealTimeDataBase data = owner.Profiler.RealTime;
            reportTimes = data.Owner.ReportTimes;
            accumulatedReportTimes = data.AccumulatedReportTimes;
        }

        public override PlotterDataLabel[] GetDataLabels() {
            PlotterDataLabel[] labels = new PlotterDataLabel[2];
            labels[1] = PlotterDataLabel.YLabel;
            return labels;
        }

        internal TimeCollection ReportTimes {
            get {
                return reportTimes;
            }
        }

        internal TimeCollection AccumulatedReportTimes {
            get {
                return accumulatedReportTimes;
            }
        }

        /// <summary>
        /// TypeCountSeriesBase overrides this to send some additions as range changes.
        /// </summary>
        internal virtual void OnItemsAdded() {
            OnDataChanged();
        }

        internal virtual void OnItemsRemoved() {
            OnDataRangeChanged();
        }

        internal ViewContext Model {
            get {
                return model;
            }
        }

        internal j.PlotMetric Kind {
            get {
                return kind;
            }
        }
    }   // RealTimeSeriesBase
}
