using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Mvvm.POCO;
using GaltaVan.Charts;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.MemProfiler.RealTime.Series;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Profiler.RealTime.ViewModels;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.RealTime.Presenters
{
    /// <summary>
    /// Presenter of the live graph of the real-time page. Each included series of the summary is
    /// charted once per included source, against that source's time axis and the Y axis of the
    /// series' axis order; text series become annotations. The primary source is charted in the
    /// recent data graph as well while that graph is shown. Curves follow their data through the
    /// shared series updater.
    /// </summary>
    public class RealTimeGraphPresenter : IDisposable
    {
        internal const string PrimaryTimeAxisId = "primaryTimeAxis";

        private readonly RealTimeSeriesFactoryManager seriesFactoryManager;
        private readonly RealTimePresentationSeriesFactory presentationSeriesFactory;
        private readonly RealTimeSeriesUpdater seriesUpdater;
        private readonly RealTimeSummaryViewModel summaryViewModel;
        private readonly RealTimeGraphViewModel graphViewModel;
        private readonly SciChartAnnotationsBuilder annotationsBuilder;
        private readonly SciChartAnnotationsBuilder recentAnnotationsBuilder;

        /// <summary>
        /// The time axis of each source of the last update, indexed like those sources.
        /// </summary>
        internal ChartAxisInfo[] updatedSourceAxes;

        private RealTimeSourceViewModel[] sources;
        private List<AnnotationSeriesInfo> annotationSeries = new List<AnnotationSeriesInfo>();
        private List<AnnotationSeriesInfo> recentAnnotationSeries = new List<AnnotationSeriesInfo>();
        private bool recentGraphShown;

        public RealTimeGraphPresenter(IProfilerMainPresenter mainPresenter,
            RealTimeSeriesFactoryManager seriesFactoryManager,
            RealTimePresentationSeriesFactory presentationSeriesFactory,
            RealTimeSeriesUpdater seriesUpdater,
            RealTimeSummaryViewModel summaryViewModel,
            RealTimeGraphViewModel graphViewModel)
        {
            ArgumentChecker.NotNull(mainPresenter, nameof(mainPresenter));
            ArgumentChecker.NotNull(seriesFactoryManager, nameof(seriesFactoryManager));
            ArgumentChecker.NotNull(presentationSeriesFactory, nameof(presentationSeriesFactory));
            ArgumentChecker.NotNull(seriesUpdater, nameof(seriesUpdater));
            ArgumentChecker.NotNull(summaryViewModel, nameof(summaryViewModel));
            ArgumentChecker.NotNull(graphViewModel, nameof(graphViewModel));

            this.seriesFactoryManager = seriesFactoryManager;
            this.presentationSeriesFactory = presentationSeriesFactory;
            this.seriesUpdater = seriesUpdater;
            this.summaryViewModel = summaryViewModel;
            this.graphViewModel = graphViewModel;
            // Annotations are rebuilt on the thread that creates the presenter, the UI thread.
            var syncContext = SyncContextEx.Current;
            this.annotationsBuilder = new SciChartAnnotationsBuilder(graphViewModel.Annotations, seriesUpdater, syncContext);
            this.recentAnnotationsBuilder = new SciChartAnnotationsBuilder(graphViewModel.RecentDataAnnotations, seriesUpdater, syncContext);

            this.graphViewModel.GraphSettingsChanged += this.GraphViewModel_GraphSettingsChanged;
        }

        /// <summary>
        /// Rebuilds the axes, curves and annotations for the given sources, and the series of the
        /// summary's labels.
        /// </summary>
        public void UpdateGraph(IReadOnlyList<RealTimeSourceViewModel> includedSources)
        {
            ArgumentChecker.NotNull(includedSources, nameof(includedSources));

            var sources = includedSources.ToArray();
            this.sources = sources;
            int primaryIndex = RealTimeSourceViewModel.GetPrimarySourceIndex(sources);

            this.updatedSourceAxes = UpdateSourceAxes(sources, primaryIndex, this.updatedSourceAxes);
            this.graphViewModel.XAxes.Update(this.updatedSourceAxes);

            // Recent data is only collected for the running session.
            this.graphViewModel.CanShowRecentDataGraph = primaryIndex >= 0 && sources[primaryIndex].IsCurrentSession;
            this.recentGraphShown = this.graphViewModel.ShowRecentDataGraph;
            bool showRecentLabels = this.graphViewModel.ActiveTimeMarkers?.IsRecentData ?? false;

            var includedSeries = new List<RealTimeSeriesViewModel>();
            var yAxes = new List<ChartAxisInfo>();
            foreach (var seriesVm in this.EnumAllSeries())
            {
                seriesVm.UpdateFromSettings(sources, this.presentationSeriesFactory, this.seriesUpdater,
                    this.summaryViewModel.UseEndTimes, showRecentLabels);
                if (seriesVm.IsIncluded == true)
                {
                    includedSeries.Add(seriesVm);
                    if (seriesVm.AxisOrder is int axisOrder)
                    {
                        this.LookupYAxis(yAxes, axisOrder, seriesVm.SeriesDescription);
                    }
                }
            }

            yAxes.Sort((a, b) => a.AxisOrder.CompareTo(b.AxisOrder));
            // Annotations span the whole height, so any Y axis will do for them.
            string annotationYAxisId = yAxes.FirstOrDefault()?.Id;

            var curves = new List<ChartSeriesInfo>();
            var recentCurves = new List<ChartSeriesInfo>();
            var annotations = new List<AnnotationSeriesInfo>();
            var recentAnnotations = new List<AnnotationSeriesInfo>();
            foreach (var seriesVm in includedSeries)
            {
                string yAxisId = seriesVm.AxisOrder is int axisOrder ? GetYAxisId(axisOrder) : annotationYAxisId;
                for (int i = 0; i < sources.Length; i++)
                {
                    this.AddSeries(seriesVm, sources[i], false, this.updatedSourceAxes[i].Id, yAxisId, i != primaryIndex,
                        this.graphViewModel.Curves, curves, this.annotationSeries, annotations);
                }

                if (this.recentGraphShown)
                {
                    this.AddSeries(seriesVm, sources[primaryIndex], true, this.graphViewModel.RecentDataXAxis.Id, yAxisId, false,
                        this.graphViewModel.RecentDataCurves, recentCurves, this.recentAnnotationSeries, recentAnnotations);
                }
            }

            this.graphViewModel.YAxes.Update(yAxes);
            this.graphViewModel.OverviewSeries = curves.FirstOrDefault(c => !c.IsSecondary)?.DataSeries;
            ReplaceCurves(this.graphViewModel.Curves, curves);
            ReplaceCurves(this.graphViewModel.RecentDataCurves, recentCurves);
            this.annotationSeries = this.ReplaceAnnotations(this.annotationsBuilder, this.annotationSeries, annotations);
            this.recentAnnotationSeries = this.ReplaceAnnotations(this.recentAnnotationsBuilder, this.recentAnnotationSeries, recentAnnotations);
        }

        /// <summary>
        /// Called when the data provider resumes after the view was hidden; the graph is built again
        /// for the current sources so that it catches up.
        /// </summary>
        public void UpdatesResumed()
        {
            if (this.sources != null)
            {
                this.UpdateGraph(this.sources);
            }
        }

        /// <summary>
        /// One time axis per source: the primary source gets the primary time axis, the others an
        /// axis of their own. An axis whose id is unchanged is kept, with its scaling. Each source
        /// is told the id of its axis.
        /// </summary>
        internal static ChartAxisInfo[] UpdateSourceAxes(IReadOnlyList<RealTimeSourceViewModel> sources, int primaryIndex, ChartAxisInfo[] oldAxes)
        {
            var axes = new ChartAxisInfo[sources.Count];
            for (int i = 0; i < axes.Length; i++)
            {
                string id = i == primaryIndex ? PrimaryTimeAxisId : "timeAxis" + i;
                var axis = oldAxes?.FirstOrDefault(a => a.Id == id);
                if (axis == null)
                {
                    axis = ChartAxisInfo.Create(id, "s", NumericScaling.Normal, i);
                    axis.AutoscaleSettings = new AutoscaleSettings();
                }

                axis.IsPrimary = i == primaryIndex;
                sources[i].AxisId = id;
                axes[i] = axis;
            }

            return axes;
        }

        /// <summary>
        /// Creates the presented series of one item for one source, the same way the summary's
        /// series view models do: the factory's series, shaped by the presentation type and
        /// accumulation and shifted by the source's time offsets. Returns null when the factory is
        /// missing, the source is not resolved or nothing timed is made. The caller owns one
        /// reference of the result.
        /// </summary>
        internal static TimedRealTimeSeriesBase CreatePresentationSeries(RealTimeSeriesFactory factory,
            RealTimePresentationSeriesFactory presentationSeriesFactory, RealTimeSeriesDescription description,
            string itemKey, SeriesPresentationType presentationType, AccumulationSettings accumulationSettings,
            RealTimeSourceViewModel source, bool isRecent)
        {
            if (factory == null || !source.Source.IsResolved)
            {
                return null;
            }

            bool discrete = !description.HasContinuousData;
            var series = factory.CreateSeries(source.Source, itemKey, discrete);
            if (series == null)
            {
                return null;
            }

            try
            {
                var settings = new SeriesPresentationSettings(presentationType, accumulationSettings,
                    source.ResolvedTimeOffsets, isRecent, discrete);
                var presentationSeries = presentationSeriesFactory.CreatePresentationSeries(series, description, settings);
                if (presentationSeries is TimedRealTimeSeriesBase timedSeries)
                {
                    return timedSeries;
                }

                presentationSeries?.Release();
                return null;
            }
            finally
            {
                foreach (var s in series)
                {
                    s.Release();
                }
            }
        }

        private static string GetYAxisId(int axisOrder) => "yAxis" + axisOrder;

        /// <summary>
        /// Series with the same axis order share one Y axis; the first of them gives its unit. An
        /// axis of the previous update with the same id, unit and scaling is kept.
        /// </summary>
        private ChartAxisInfo LookupYAxis(List<ChartAxisInfo> yAxes, int axisOrder, RealTimeSeriesDescription description)
        {
            string id = GetYAxisId(axisOrder);
            var axis = yAxes.FirstOrDefault(a => a.Id == id);
            if (axis == null)
            {
                axis = this.graphViewModel.YAxes.FirstOrDefault(a => a.Id == id && a.Unit == description.Unit && a.Scaling == description.AllowedPrefix);
                if (axis == null)
                {
                    axis = ChartAxisInfo.Create(id, description.Unit, description.AllowedPrefix, axisOrder);
                    axis.AutoscaleSettings = new AutoscaleSettings();
                }

                yAxes.Add(axis);
            }

            return axis;
        }

        /// <summary>
        /// The summary's series: the visible ones and those of collapsed groups.
        /// </summary>
        private IEnumerable<RealTimeSeriesViewModel> EnumAllSeries()
        {
            return this.summaryViewModel.EnumSeries()
                .Concat(this.summaryViewModel.EnumGroups().SelectMany(g => g.ChildItems))
                .Distinct();
        }

        /// <summary>
        /// Charts one series of one source: numeric data as a curve (reusing the current curve of
        /// the same data on the same axis), text as annotations.
        /// </summary>
        private void AddSeries(RealTimeSeriesViewModel seriesVm, RealTimeSourceViewModel source, bool isRecent,
            string xAxisId, string yAxisId, bool isSecondary,
            IEnumerable<ChartSeriesInfo> oldCurves, List<ChartSeriesInfo> curves,
            List<AnnotationSeriesInfo> oldAnnotations, List<AnnotationSeriesInfo> annotations)
        {
            var series = CreatePresentationSeries(this.seriesFactoryManager.GetFactory(seriesVm.SeriesSettings.FactoryId),
                this.presentationSeriesFactory, seriesVm.SeriesDescription, seriesVm.Settings.ItemKey,
                seriesVm.PresentationType, seriesVm.AccumulationSettings, source, isRecent);
            if (series == null)
            {
                return;
            }

            try
            {
                var color = seriesVm.ActualColor;
                if (series is TimedRealTimeSeries<double> signal)
                {
                    var curve = oldCurves.FirstOrDefault(c => c.XAxisId == xAxisId
                        && (c.DataSeries as RealTimeXyDataSeries)?.Signal == signal && !curves.Contains(c));
                    if (curve == null)
                    {
                        curve = ViewModelSource.Create<ChartSeriesInfo>();
                        curve.DataSeries = new RealTimeXyDataSeries(signal, this.seriesUpdater,
                            seriesVm.PresentationType == SeriesPresentationType.TimeLine);
                        curve.XAxisId = xAxisId;
                    }

                    var style = seriesVm.ValueSeriesPresentationStyle;
                    curve.Color = color;
                    curve.YAxisId = yAxisId;
                    curve.IsSecondary = isSecondary;
                    curve.ChartSeriesType = GetChartSeriesType(style);
                    curve.IncludeMarker = style == ValueSeriesPresentationStyle.Discrete
                        || style == ValueSeriesPresentationStyle.ContinuousAndDiscrete;
                    curves.Add(curve);
                }
                else if (series is TimedRealTimeSeries<string> textSeries)
                {
                    var annotation = oldAnnotations.FirstOrDefault(a => a.AnnotationSeries == textSeries
                        && a.XAxisId == xAxisId && a.YAxisId == yAxisId && a.Tag == seriesVm && !annotations.Contains(a));
                    if (annotation != null)
                    {
                        annotation.AddRef();
                    }
                    else
                    {
                        annotation = new AnnotationSeriesInfo(textSeries, xAxisId, yAxisId, color, seriesVm);
                    }

                    annotation.Color = color;
                    annotation.IsSecondary = isSecondary;
                    annotations.Add(annotation);
                }
            }
            finally
            {
                series.Release();
            }
        }

        private static ChartSeriesType GetChartSeriesType(ValueSeriesPresentationStyle style)
        {
            switch (style)
            {
                case ValueSeriesPresentationStyle.Discrete:
                    return ChartSeriesType.Scatter;
                case ValueSeriesPresentationStyle.Bar:
                    return ChartSeriesType.Bar;
                case ValueSeriesPresentationStyle.Mountain:
                    return ChartSeriesType.Mountain;
                case ValueSeriesPresentationStyle.EventLine:
                    return ChartSeriesType.Event;
                default:
                    return ChartSeriesType.Line;
            }
        }

        /// <summary>
        /// Shows the new curves and releases the data series of the curves no longer shown.
        /// </summary>
        private static void ReplaceCurves(BulkObservableCollection<ChartSeriesInfo> target, List<ChartSeriesInfo> curves)
        {
            var removed = target.Where(c => !curves.Contains(c)).ToList();
            target.Update(curves);
            foreach (var curve in removed)
            {
                (curve.DataSeries as RealTimeXyDataSeries)?.Release();
            }
        }

        /// <summary>
        /// Hands the new annotation series to the builder, then gives back the references held for
        /// the previous ones (a kept one holds a reference taken for the new list).
        /// </summary>
        private List<AnnotationSeriesInfo> ReplaceAnnotations(AnnotationsBuilder builder,
            List<AnnotationSeriesInfo> oldAnnotations, List<AnnotationSeriesInfo> annotations)
        {
            builder.UpdateAnnotationSeries(annotations);
            foreach (var annotation in oldAnnotations)
            {
                annotation.Release();
            }

            return annotations;
        }

        private void GraphViewModel_GraphSettingsChanged(object sender, EventArgs e)
        {
            // Only showing or hiding the recent data graph changes which curves are made.
            if (this.sources != null && this.graphViewModel.ShowRecentDataGraph != this.recentGraphShown)
            {
                this.UpdateGraph(this.sources);
            }
        }

        public void Dispose()
        {
            this.graphViewModel.GraphSettingsChanged -= this.GraphViewModel_GraphSettingsChanged;
            this.graphViewModel.OverviewSeries = null;
            ReplaceCurves(this.graphViewModel.Curves, new List<ChartSeriesInfo>());
            ReplaceCurves(this.graphViewModel.RecentDataCurves, new List<ChartSeriesInfo>());
            this.annotationSeries = this.ReplaceAnnotations(this.annotationsBuilder, this.annotationSeries, new List<AnnotationSeriesInfo>());
            this.recentAnnotationSeries = this.ReplaceAnnotations(this.recentAnnotationsBuilder, this.recentAnnotationSeries, new List<AnnotationSeriesInfo>());
            this.sources = null;
            this.updatedSourceAxes = null;
        }
    }
}
