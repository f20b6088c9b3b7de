/*
 * Presents a live memory view: it draws session-wide managed, resource and GC series and per-item
 * series for each collected type or resource, all on one plot control. Data-provider and view
 * events come in through handlers and lead into UpdateSessionPlots and RefreshRuntimePlotData.
 * Those two methods walk the static templates and create or remove SeriesPlot objects against
 * PlotSource instances, which record which plots they own. LockRefresher and UnlockRefresher nest
 * through a counter, so batches of plot changes end in one EndUpdate, one axis cleanup and one
 * redraw. The dispose-info mode, the difference toggle and the zero-baseline setting are fields
 * that every rebuild reads when it decides what to show and how.
 */
namespace ProfilerUi
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.Metadata.Native;
    using GaltaVan.Profiler;
    using GaltaVan.Profiler.RealTime;
    using GaltaVan.Profiler.RealTime.Memory;
    using GaltaVan.UI;

    /// <summary>
    /// The display plot presenter for real-time plots
    /// </summary>
    internal sealed partial class MemoryPresenter : BrowserBase, j.IChildPresenter, j.IBrowserPresenter, IDisposable
    {
        #region Constructors and initialization

        /// <summary>
        /// Builds the shared template tables and palette once per type. The order of itemTemplates
        /// sets the shade each item plot gets, and the order of sessionTemplates sets the order in
        /// which session plots are created.
        /// </summary>
        static MemoryPresenter()
        {
            // Per-item templates. They use the constructor without a kind, so each has
            // PlotType.Item. The first six show in standard mode and the last two show only in
            // dispose mode. Only the first four are also flagged for dispose mode.
            itemTemplates = new RealTimePlotItemTemplate[]
            {
                new RealTimePlotItemTemplate("Total instances", "Instances", j.PlotMetric.TotalInstances, true, true, true),
                new RealTimePlotItemTemplate("Live instances", "Instances", j.PlotMetric.LiveInstances, true, true, false),
                new RealTimePlotItemTemplate("Total bytes", "Bytes", j.PlotMetric.TotalBytes, true, false, true),
                new RealTimePlotItemTemplate("Live bytes", "Bytes", j.PlotMetric.LiveBytes, true, false, false),
                new RealTimePlotItemTemplate("Allocs/sec", "Allocs/sec", j.PlotMetric.AllocsPerSec, true, false, false),
                new RealTimePlotItemTemplate("Bytes/sec", "Bytes/sec", j.PlotMetric.BytesPerSec, true, false, false),
                new RealTimePlotItemTemplate("Disposed instances", "Instances", j.PlotType.Managed, j.PlotMetric.DisposedInstances, false, true, true),
                new RealTimePlotItemTemplate("Undisposed instances", "Instances", j.PlotType.Managed, j.PlotMetric.UndisposedInstances, false, true, true)
            };

            // Session-wide templates, keyed by kind and metric. GetSessionSource maps each pair to
            // the source that feeds it. The four resource entries use the short constructor, which
            // makes them visible in both modes with no complete-history requirement.
            sessionTemplates = new RealTimePlotItemTemplate[]
            {
                new RealTimePlotItemTemplate("Total managed instances", "Instances", j.PlotType.Managed, j.PlotMetric.TotalInstances, true, true, true),
                new RealTimePlotItemTemplate("Live managed instances", "Instances", j.PlotType.Managed, j.PlotMetric.LiveInstances, true, true, false),
                new RealTimePlotItemTemplate("Total managed bytes", "Bytes", j.PlotType.Managed, j.PlotMetric.TotalBytes, true, false, true),
                new RealTimePlotItemTemplate("Live managed bytes", "Bytes", j.PlotType.Managed, j.PlotMetric.LiveBytes, true, false, false),
                new RealTimePlotItemTemplate("Managed allocs/sec", "Allocs/sec", j.PlotType.Managed, j.PlotMetric.AllocsPerSec, true, false, false),
                new RealTimePlotItemTemplate("Managed bytes/sec", "Bytes/sec", j.PlotType.Managed, j.PlotMetric.BytesPerSec, true, false, false),
                new RealTimePlotItemTemplate("Disposed instances", "Instances", j.PlotType.Managed, j.PlotMetric.DisposedInstances, false, true, true),
                new RealTimePlotItemTemplate("Undisposed instances", "Instances", j.PlotType.Managed, j.PlotMetric.UndisposedInstances, false, true, true),
                new RealTimePlotItemTemplate("Gen #0 GCs", "", j.PlotType.Managed, j.PlotMetric.Gen0Collections, true, true, false),
                new RealTimePlotItemTemplate("Gen #1 GCs", "", j.PlotType.Managed, j.PlotMetric.Gen1Collections, true, true, false),
                new RealTimePlotItemTemplate("Gen #2 GCs", "", j.PlotType.Managed, j.PlotMetric.Gen2Collections, true, true, false),
                new RealTimePlotItemTemplate("Root references", "", j.PlotType.Managed, j.PlotMetric.RootReferences, true, true, false),
                new RealTimePlotItemTemplate("Non-null root references", "", j.PlotType.Managed, j.PlotMetric.NonNullRootReferences, true, true, false),
                new RealTimePlotItemTemplate("Instance references", "", j.PlotType.Managed, j.PlotMetric.InstanceReferences, true, true, false),
                new RealTimePlotItemTemplate("Bytes moved", "Bytes", j.PlotType.Managed, j.PlotMetric.BytesMoved, true, true, false),
                new RealTimePlotItemTemplate("Total resource instances", "Instances", j.PlotType.Resource, j.PlotMetric.TotalInstances),
                new RealTimePlotItemTemplate("Total resource bytes", "Bytes", j.PlotType.Resource, j.PlotMetric.TotalBytes),
                new RealTimePlotItemTemplate("Resource allocs/sec", "Allocs/sec", j.PlotType.Resource, j.PlotMetric.AllocsPerSec),
                new RealTimePlotItemTemplate("Resource bytes/sec", "Bytes/sec", j.PlotType.Resource, j.PlotMetric.BytesPerSec)
            };

            // Palette for new items. GetNextColor picks from it by item count, so colors repeat
            // after nine items.
            plotColors = new Color[]
            {
                Color.Green,
                Color.Yellow,
                Color.Magenta,
                Color.Cyan,
                Color.Pink,
                Color.Gray,
                Color.DarkGray,
                Color.Turquoise,
                Color.YellowGreen
            };
        }

        #endregion

        #region Destructor and Disposing

        /// <summary>
        /// Rebuilds every resource totals plot after the include-zero option flips. All existing
        /// resource plots are removed from the plot and from their sources first. FindPlot then
        /// returns null, and UpdateSessionPlots and RefreshRuntimePlotData create new views from
        /// sources that already carry the new flag.
        /// </summary>
        private void OnIncludeZeroChanged(object sender, EventArgs e)
        {
            b.PlotControl plot = this.plotView.Plot;
            bool includeZero = this.Host.IncludeZeroOption.IsChecked();

            foreach (b.SeriesPlot seriesPlot in this.resourceTotalsSource.GetPlots())
            {
                plot.RemoveObject(seriesPlot);
                this.resourceTotalsSource.RemovePlot(seriesPlot);
            }

            foreach (UnmanagedResourceHolder item in this.resourceItems.Values)
            {
                foreach (b.SeriesPlot seriesPlot in item.TotalsSource.GetPlots())
                {
                    plot.RemoveObject(seriesPlot);
                    item.TotalsSource.RemovePlot(seriesPlot);
                }

                ((ResourceDeltaBufferPresenter)item.TotalsSource).IncludeZero = includeZero;
            }

            this.resourceTotalsSource.IncludeZero = includeZero;
            UpdateSessionPlots(false);

            foreach (UnmanagedResourceHolder item in this.resourceItems.Values)
            {
                RefreshRuntimePlotData(item, false);
            }
        }

        /// <summary>
        /// Gets or sets whether the plots should be drawn from a zero baseline.
        /// </summary>
        public bool ZeroBaseline
        {
            get => this.zeroBaseline;

            set
            {
                if (this.zeroBaseline != value)
                {
                    this.zeroBaseline = value;

                    // A zero snap size is applied when zero baseline is on; otherwise the library
                    // default is used. New plots created elsewhere compute the same value, so old
                    // and new plots stay consistent.
                    Helpers.SizeD snapSize = this.zeroBaseline ? new Helpers.SizeD(0d, 0d) : Helpers.SizeD.Default;

                    // Only SeriesPlot objects take a snap size; marker series and other plot
                    // objects are skipped.
                    foreach (b.PlotObject plotObject in this.plotView.Plot.GetObjectList().GetAll())
                    {
                        b.SeriesPlot seriesPlot = plotObject as b.SeriesPlot;
                        if (seriesPlot != null)
                        {
                            seriesPlot.SetSnapSize(snapSize);
                        }
                    }

                    this.plotView.Plot.Refresh(true);
                }
            }
        }

        /// <summary>
        /// Gets or sets whether difference plots should be shown.
        /// </summary>
        public bool ShowDifferences
        {
            get => this.showDifferences;

            set
            {
                if (this.showDifferences != value)
                {
                    this.showDifferences = value;

                    // The session rebuild and the item rebuild run under one lock, so adding or
                    // removing the difference plots ends in a single redraw.
                    LockRefresher();

                    try
                    {
                        UpdateSessionPlots(false);
                        RefreshItemPlots();
                    }
                    finally
                    {
                        UnlockRefresher();
                    }
                }
            }
        }

        /// <summary>
        /// Nesting counter. Only the outermost lock calls BeginUpdate. Every call must be paired
        /// with UnlockRefresher in a finally block; otherwise the counter never returns to zero and
        /// the plot stays in update mode.
        /// </summary>
        private void LockRefresher()
        {
            if (this.refreshLock == 0)
                this.plotView.Plot.BeginUpdate();

            this.refreshLock++;
        }

        private void UnlockRefresher()
        {
            // When the last nested lock is released, axes left without any series are removed
            // before EndUpdate and a forced refresh. A rebuild that drops every plot on an axis
            // therefore also drops the axis.
            this.refreshLock--;

            if (this.refreshLock == 0)
            {
                RemoveUnusedAxes();
                this.plotView.Plot.EndUpdate();
                this.plotView.Plot.Refresh(true);
            }
        }

        protected internal override void PresenterSettingsChanged(PropertyChangedEventArgs e)
        {
            base.PresenterSettingsChanged(e);

            // Dispose-info mode is on only when the current field set is the DisposeInfo kind. The
            // flag changes template visibility and which items stay enabled.
            bool disposeInfo = base.FieldSettings.GetFieldSetKind() == j.FieldSetKind.DisposeInfo;

            this.showDisposeInfo = disposeInfo;

            RefreshPlotSettings();
        }

        protected internal override void Connected()
        {
            base.Connected();

            // A new connection may find a session that is stopped or absent, so the elapsed-time
            // pointer is re-evaluated.
            UpdateElapsedTimePointer();
        }

        /// <summary>
        /// Recreates one DarkSlateBlue marker series per runtime that passes the runtime filter.
        /// Each series is backed by a GenerationSeries for that runtime. The old markers are
        /// removed first, so repeated calls never stack duplicates.
        /// </summary>
        private void UpdateRuntimePlots()
        {
            LockRefresher();

            try
            {
                b.PlotControl plot = this.plotView.Plot;

                foreach (b.MarkerSeries item in this.runtimeLimits)
                    plot.RemoveObject(item);

                this.runtimeLimits.Clear();

                GenerationSeries limitData;
                b.MarkerSeries totalGCLimit;

                if (this.DataProvider.RealTimeData != null)
                {
                    foreach (RuntimeRealTimeData runtime in this.DataProvider.RealTimeData.GetRuntimes())
                    {
                        if (this.DataProvider.RuntimeFilter.Include(runtime.Runtime))
                        {
                            limitData = new GenerationSeries(runtime);

                            totalGCLimit = new b.MarkerSeries(plot.CreateHandle(), b.MouseButton.None, limitData);

                            totalGCLimit.SetFillColor(Color.DarkSlateBlue);
                            totalGCLimit.SetLineColor(Color.DarkSlateBlue);
                            totalGCLimit.SetLineWidth(0);
                            totalGCLimit.SetShowLines(false);
                            totalGCLimit.SetHorizontalAlignment(StringAlignment.Far);
                            totalGCLimit.SetVerticalAlignment(StringAlignment.Center);
                            totalGCLimit.SetLabelPosition(2);
                            totalGCLimit.SetFont(new FontDescr(plot.GetDefaultFont()));

                            // Inserted at position 0 of the object list instead of appended, and
                            // tracked in runtimeLimits so later calls can find and remove it.
                            plot.GetObjectList().Insert(totalGCLimit, 0);
                            this.runtimeLimits.Add(totalGCLimit);
                        }
                    }

                    plot.Refresh(true);
                }
            }
            finally
            {
                UnlockRefresher();
            }
        }

        /// <summary>
        /// Updates each template's plot item. IsApplicable follows the mode-visibility rule, and
        /// IsEnabled is false only for templates that need complete history when
        /// this.hasCompleteHistory is false. RefreshType then rebuilds the plots.
        /// </summary>
        private void RefreshPlotSettings()
        {
            bool completeHistory = this.hasCompleteHistory;

            LockRefresher();

            try
            {
                for (int i = 0; i < sessionTemplates.Length; i++)
                {
                    RealTimePlotItemTemplate t = sessionTemplates[i];

                    // In standard mode (showDisposeInfo false) this is true when
                    // ShowInStandardMode is true or ShowInDisposeMode is false. In dispose mode it
                    // is true when ShowInStandardMode is false or ShowInDisposeMode is true. For
                    // example, "Total bytes" (true, false) shows only in standard mode, and
                    // "Disposed instances" (false, true) shows only in dispose mode.
                    bool visible = t.ShowInStandardMode != this.showDisposeInfo || t.ShowInDisposeMode == this.showDisposeInfo;

                    IPlotItem plotItem = this.plotView.GetPlotItem(t.Kind, t.Metric);
                    plotItem.IsApplicable = visible;
                    plotItem.IsEnabled = !t.RequiresCompleteHistory ? true : completeHistory;
                }

                for (int i = 0; i < itemTemplates.Length; i++)
                {
                    RealTimePlotItemTemplate t = itemTemplates[i];

                    bool visible = t.ShowInStandardMode != this.showDisposeInfo || t.ShowInDisposeMode == this.showDisposeInfo;

                    IPlotItem plotItem = this.plotView.GetItemPlotItem(t.Metric);
                    plotItem.IsApplicable = visible;
                    plotItem.IsEnabled = !t.RequiresCompleteHistory ? true : completeHistory;
                }

                RefreshType();
            }
            finally
            {
                UnlockRefresher();
            }
        }

        /// <summary>
        /// Full rebuild under one lock: session plots, then every type and resource item, then the
        /// runtime limit markers and the elapsed-time pointer.
        /// </summary>
        private void RefreshType()
        {
            LockRefresher();

            try
            {
                UpdateSessionPlots(false);

                foreach (ManagedTypeHolder item in this.typeItems.Values)
                {
                    RefreshRuntimePlotData(item, false);
                    // In dispose mode only disposable types stay enabled in the item list. In
                    // standard mode every type is enabled.
                    item.PlotItem.IsEnabled = !this.showDisposeInfo || item.IsDisposable;
                }

                foreach (UnmanagedResourceHolder item in this.resourceItems.Values)
                {
                    RefreshRuntimePlotData(item, false);
                }

                UpdateRuntimePlots();
                UpdateElapsedTimePointer();
            }
            finally
            {
                UnlockRefresher();
            }
        }

        /// <summary>
        /// Always removes the pointer, then adds it back only when there is no active session or
        /// the active session is stopped. While a session runs, no elapsed-time pointer is shown.
        /// </summary>
        private void UpdateElapsedTimePointer()
        {
            StopLiveCollection();

            ActiveSession session = base.Session as ActiveSession;

            if (session == null || session.State == ActiveSessionState.Stopped)
            {
                StartLiveCollection();
            }
        }

        private void OnCollectedItemsChanged(object sender, EventArgs e)
        {
            UpdateCollectedItems();
        }

        private void OnItemSetChanged(object sender, EventArgs e)
        {
            UpdateCollectedItems();
        }

        private void OnLabelSettingsChanged(object sender, EventArgs e)
        {
            // Label changes made during a locked rebuild are ignored here. The rebuild's own
            // UpdateSessionPlots call refreshes the generation label.
            if (this.refreshLock == 0)
            {
                UpdateGenerationLabel();
            }
        }

        private void OnBufferChanged(object sender, EventArgs e)
        {
            if (this.generationSeries != null)
            {
                this.generationSeries.ApplyBufferChange();
            }
        }

        private void OnRuntimeFilterChanged(object sender, EventArgs e)
        {
            RefreshChangedData();
            RefreshType();
        }

        private void OnSessionChanged(object sender, EventArgs e)
        {
            ClearPlotAreaAndRefreshRuntimePlotsAndDataPlot(false);
        }

        private void OnSessionRestarted(object sender, EventArgs e)
        {
            ClearPlotAreaAndRefreshRuntimePlotsAndDataPlot(true);
        }

        private void OnDataChanged(object sender, DataChangedEventArgs e)
        {
            RefreshChangedData();
        }

        /// <summary>
        /// Used for both session change and restart. Only a restart passes true, which also resets
        /// the view and returns the plot to live mode.
        /// </summary>
        private void ClearPlotAreaAndRefreshRuntimePlotsAndDataPlot(bool releaseObjects)
        {
            this.ClearPlotArea(releaseObjects);
            RefreshChangedData();
            RefreshType();
        }

        /// <summary>
        /// Removes all item groups, every plot object, the limit markers, the generation label and
        /// the left axes. The tracking fields are reset alongside the plot, so later rebuilds do
        /// not remove objects that are already gone.
        /// </summary>
        private void ClearPlotArea(bool releaseObjects)
        {
            StopLiveCollection();
            ClearItems();

            b.PlotControl plot = this.plotView.Plot;
            plot.ClearObjects();
            this.runtimeLimits.Clear();
            this.generationLabel = null;
            plot.RemoveAxes(b.MouseButton.Left);

            if (releaseObjects)
            {
                plot.ResetView();
                plot.SetMode(b.PlotMode.Live);
            }
        }

        /// <summary>
        /// Rebuilds only what is stale. If any session source reports out of date, every session
        /// plot is recreated. Items are recreated one by one only when their own sources are stale.
        /// The limit series get ApplyBufferChange unconditionally, before the lock is taken.
        /// </summary>
        private void RefreshChangedData()
        {
            bool sessionChanged = false;

            if (!this.managedTotalsSource.IsUpToDate())
                sessionChanged = true;

            if (!this.managedLiveSource.IsUpToDate())
                sessionChanged = true;

            if (!this.managedUndisposedSource.IsUpToDate())
                sessionChanged = true;

            if (!this.gcStatisticsSource.IsUpToDate())
                sessionChanged = true;

            if (!this.instanceReferencesSource.IsUpToDate())
                sessionChanged = true;

            if (!this.resourceTotalsSource.IsUpToDate())
                sessionChanged = true;

            GenerationSeries series;

            foreach (b.MarkerSeries limitLine in this.runtimeLimits)
            {
                series = limitLine.GetData() as GenerationSeries;

                if (series != null)
                    series.ApplyBufferChange();
            }

            LockRefresher();

            try
            {
                // Passing true makes UpdateSessionPlots drop and recreate the plots of each
                // visible, selected template instead of reusing them.
                if (sessionChanged)
                    UpdateSessionPlots(true);

                foreach (ManagedTypeHolder item in this.typeItems.Values)
                {
                    if (!item.IsUpToDate())
                        RefreshRuntimePlotData(item, true);
                }

                foreach (UnmanagedResourceHolder item in this.resourceItems.Values)
                {
                    if (!item.IsUpToDate())
                        RefreshRuntimePlotData(item, true);
                }
            }
            finally
            {
                UnlockRefresher();
            }
        }

        /// <summary>
        /// Detaches from every view and data-provider event before base disposal. Removing a newly
        /// created delegate works because delegates with the same target and method compare equal.
        /// </summary>
        public override void Dispose()
        {
            this.plotView.ViewSettingsChanged -= new EventHandler(OnViewSettingsChanged);
            this.plotView.ItemSetChanged -= new EventHandler(OnItemSetChanged);
            this.plotView.LabelSettingsChanged -= new EventHandler(OnLabelSettingsChanged);
            this.DataProvider.RuntimeFilterChanged -= new EventHandler(OnRuntimeFilterChanged);
            this.DataProvider.SessionChanged -= new EventHandler(OnSessionChanged);
            this.DataProvider.SessionRestarted -= new EventHandler(OnSessionRestarted);
            this.DataProvider.DataChanged -= new DataChangedEventHandler(OnDataChanged);
            this.DataProvider.BufferChanged -= new EventHandler(OnBufferChanged);
            this.DataProvider.CollectedItemsChanged -= new EventHandler(OnCollectedItemsChanged);

            base.Dispose();
        }

        #endregion

        #region Plot display

        /// <summary>
        /// Shows the elapsed time pointer.
        /// </summary>
        public void StartLiveCollection()
        {
            // No-op without real-time data, or when a pointer already exists (elapsedTimeData is
            // the marker for that). A second call therefore never adds a second pointer.
            if (this.DataProvider.RealTimeData == null || this.elapsedTimeData != null)
                return;

            double totalSeconds = 0d;
            HistoryBuffer<double> reportTimes;
            b.PlotControl plot;

            double? referenceTime = this.DataProvider.ElapsedReferenceTime;

            // On first use the reference time is the last reported time, or 0 when no reports
            // exist yet. It is stored on the data provider, so later calls reuse it instead of
            // jumping to the newest report.
            if (!referenceTime.HasValue)
            {
                reportTimes = this.DataProvider.RealTimeData.ReportTimes;

                if (reportTimes.Count > 0)
                {
                    // The buffer is indexed by total count rather than Count, so TotalCount - 1
                    // addresses the most recent report.
                    totalSeconds = reportTimes[reportTimes.TotalCount - 1];
                }

                this.DataProvider.ElapsedReferenceTime = totalSeconds;
            }
            else
            {
                totalSeconds = this.DataProvider.ElapsedReferenceTime.Value;
            }

            this.elapsedTimeData = new ElapsedTimeItem(totalSeconds);

            plot = this.plotView.Plot;

            // The pointer is bound to the marker line, and both are registered so
            // StopLiveCollection can remove them as a pair.
            this.elapsedTimeLine = new b.MarkerSeries(plot.CreateHandle(), b.MouseButton.None, this.elapsedTimeData);
            this.elapsedTimePointer = new b.ValuePointer(plot.CreatePointerHandle(), this.elapsedTimeLine);
            this.elapsedTimePointer.AddValueChangingHandler(new b.PointerEventHandler(Pointer_ValueChange));
            this.elapsedTimePointer.AddValueChangedHandler(new b.PointerEventHandler(Pointer_ValueChanged));

            plot.AddObject(this.elapsedTimeLine);
            plot.AddPointer(this.elapsedTimePointer, true);
        }

        /// <summary>
        /// Removes the elapsed time pointer.
        /// </summary>
        public void StopLiveCollection()
        {
            // All three pointer fields are cleared together; StartLiveCollection uses
            // elapsedTimeData being null as its signal to create a new pointer.
            if (this.elapsedTimeData != null)
            {
                b.PlotControl plot = this.plotView.Plot;
                plot.RemovePointer(this.elapsedTimePointer);
                plot.RemoveObject(this.elapsedTimeLine);

                this.elapsedTimePointer = null;
                this.elapsedTimeData = null;
                this.elapsedTimeLine = null;
            }
        }

        /// <summary>
        /// During a drag, both the shared reference time and the line's data are updated. Setting
        /// ElapsedTime raises the data-changed notification, so the line follows the pointer.
        /// </summary>
        private void Pointer_ValueChange(object sender, b.PointerEventArgs e)
        {
            this.DataProvider.ElapsedReferenceTime = e.Value;
            this.elapsedTimeData.ElapsedTime = e.Value;
        }

        private void Pointer_ValueChanged(object sender, b.PointerEventArgs e)
        {
            this.DataProvider.ElapsedReferenceTime = e.Value;
        }

        /// <summary>
        /// Selects the plot of the supplied kind and metric.
        /// </summary>
        public void ShowPlot(j.PlotType plotKind, j.PlotMetric plotType)
        {
            // Selecting or deselecting the item fires the view's item events, which rebuild the
            // plots. This method does not create or remove plots itself.
            this.plotView.GetPlotItem(plotKind, plotType).IsSelected = true;
        }

        /// <summary>
        /// Deselects the plot of the supplied kind and metric.
        /// </summary>
        public void HidePlot(j.PlotType plotKind, j.PlotMetric plotType)
        {
            this.plotView.GetPlotItem(plotKind, plotType).IsSelected = false;
        }

        /// <summary>
        /// Reconciles the plot with sessionTemplates. For each visible, selected template it
        /// ensures one plot per view context of its source; for any other template it removes that
        /// template's plots. Difference sources get a marker-only value plot and, when differences
        /// are shown, a line plot in the item color placed behind it. Buffer sources get a single
        /// line plot.
        /// </summary>
        private void UpdateSessionPlots(bool recreate)
        {
            FullRealTimeData realTimeData = this.DataProvider.RealTimeData;

            if (realTimeData == null)
                return;

            Helpers.SizeD snapSize = this.zeroBaseline ? new Helpers.SizeD(0d, 0d) : Helpers.SizeD.Default;
            b.PlotControl plot = this.plotView.Plot;

            LockRefresher();

            try
            {
                for (int i = 0; i < sessionTemplates.Length; i++)
                {
                    RealTimePlotItemTemplate template = sessionTemplates[i];
                    PlotSource source = GetSessionSource(template.Kind, template.Metric);

                    // Resource metrics without a session source map to null and are skipped.
                    if (source == null)
                        continue;

                    DifferencePlotSource differenceSource = source as DifferencePlotSource;
                    BufferPlotSource bufferSource = source as BufferPlotSource;
                    IPlotItem plotItem = this.plotView.GetPlotItem(template.Kind, template.Metric);

                    // Same mode-visibility rule as RefreshPlotSettings.
                    bool visible = template.ShowInStandardMode != this.showDisposeInfo || template.ShowInDisposeMode == this.showDisposeInfo;

                    if (visible && plotItem.IsSelected)
                    {
                        if (recreate)
                            RemoveTemplatePlots(template, source);

                        b.ValueAxis axis = GetAxis(template.Unit);

                        string plotName = template.Name;
                        // A trailing colon is dropped, so a name such as "Gen #0 GCs:" would be
                        // titled "Gen #0 GCs".
                        if (plotName.EndsWith(":"))
                            plotName = plotName.Substring(0, plotName.Length - 1);

                        ViewContextList contexts = source.Contexts;

                        for (int c = 0; c < contexts.Count; c++)
                        {
                            ViewContext context = contexts[c];

                            if (differenceSource != null)
                            {
                                b.SeriesPlot valuePlot = differenceSource.FindPlot(context, template.Metric, false);

                                if (valuePlot == null)
                                {
                                    b.DataView view = differenceSource.CreateView(context, template.Metric, false);
                                    valuePlot = new b.SeriesPlot(plot.CreateHandle(), axis, view);
                                    valuePlot.SetTitle(plotName);
                                    // Zero line width with a 4×4 point marker draws the raw values
                                    // as points only; the difference plot carries the connecting
                                    // line.
                                    valuePlot.Style.LineWidth = 0;
                                    valuePlot.Style.Marker = new b.Marker(5, new Size(4, 4), new b.PenInfo(plotItem.Color, 1f, GraphicsUnit.Point));
                                    valuePlot.Style.Marker.SetUnit(GraphicsUnit.Point);
                                    valuePlot.SetSnapSize(snapSize);
                                    plot.AddObject(valuePlot);
                                    differenceSource.AddPlot(valuePlot);
                                }

                                b.SeriesPlot differencePlot = differenceSource.FindPlot(context, template.Metric, true);

                                if (this.showDifferences)
                                {
                                    if (differencePlot == null)
                                    {
                                        b.DataView differenceView = differenceSource.CreateView(context, template.Metric, true);
                                        differencePlot = new b.SeriesPlot(plot.CreateHandle(), axis, differenceView);
                                        differencePlot.SetTitle(plotName);
                                        differencePlot.SetColor(plotItem.Color);
                                        differencePlot.SetSnapSize(snapSize);
                                        plot.AddObject(differencePlot);
                                        differenceSource.AddPlot(differencePlot);
                                    }

                                    // Keeps the difference line behind the value markers,
                                    // including when the line already existed.
                                    plot.GetObjectList().MoveBehind(differencePlot, valuePlot);
                                }
                                else if (differencePlot != null)
                                {
                                    plot.RemoveObject(differencePlot);
                                    differenceSource.RemovePlot(differencePlot);
                                }
                            }
                            else
                            {
                                // Any source that is not a DifferencePlotSource is treated as a
                                // BufferPlotSource here.
                                b.SeriesPlot seriesPlot = bufferSource.FindPlot(context, template.Metric);

                                if (seriesPlot == null)
                                {
                                    b.DataView view = bufferSource.CreateView(context, template.Metric);
                                    seriesPlot = new b.SeriesPlot(plot.CreateHandle(), axis, view);
                                    seriesPlot.SetTitle(plotName);
                                    seriesPlot.SetColor(plotItem.Color);
                                    seriesPlot.SetSnapSize(snapSize);
                                    plot.AddObject(seriesPlot);
                                    source.AddPlot(seriesPlot);
                                }
                            }
                        }
                    }
                    else
                    {
                        RemoveTemplatePlots(template, source);
                    }
                }

                UpdateGenerationLabel();
            }
            finally
            {
                UnlockRefresher();
            }
        }

        /// <summary>
        /// Replaces the generation label rather than updating it. A label exists only while the
        /// view asks for it and generationSeries is set.
        /// </summary>
        private void UpdateGenerationLabel()
        {
            b.PlotControl plot = this.plotView.Plot;

            if (this.generationLabel != null)
                plot.RemoveObject(this.generationLabel);

            this.generationLabel = null;

            if (this.plotView.ShowGenerationLabel && this.generationSeries != null)
            {
                this.generationLabel = new b.MarkerSeries(plot.CreateHandle(), b.MouseButton.None, this.generationSeries);
                this.generationLabel.SetFont(new FontDescr(plot.Font));
                plot.AddObject(this.generationLabel);
            }
        }

        /// <summary>
        /// For a difference source, every plot of the metric is removed, value and difference
        /// alike. For a buffer source, only the plot found for each context is removed.
        /// </summary>
        private void RemoveTemplatePlots(RealTimePlotItemTemplate template, PlotSource source)
        {
            b.PlotControl plot = this.plotView.Plot;
            ViewContextList contexts = source.Contexts;

            for (int i = 0; i < contexts.Count; i++)
            {
                ViewContext context = contexts[i];
                DifferencePlotSource differenceSource = source as DifferencePlotSource;

                if (differenceSource != null)
                {
                    b.SeriesPlot[] plots = differenceSource.GetPlots(template.Metric);

                    for (int j = 0; j < plots.Length; j++)
                    {
                        plot.RemoveObject(plots[j]);
                        differenceSource.RemovePlot(plots[j]);
                    }
                }
                else
                {
                    BufferPlotSource bufferSource = source as BufferPlotSource;
                    b.SeriesPlot seriesPlot = bufferSource.FindPlot(context, template.Metric);

                    if (seriesPlot != null)
                    {
                        plot.RemoveObject(seriesPlot);
                        source.RemovePlot(seriesPlot);
                    }
                }
            }
        }

        /// <summary>
        /// Starts from all axes and strikes out each axis still used by a series plot. Only the
        /// remaining axes of kind MouseButton.Left are removed, so other axes survive even when
        /// unused.
        /// </summary>
        private void RemoveUnusedAxes()
        {
            b.PlotControl plot = this.plotView.Plot;
            List<b.Axis> unusedAxes = new List<b.Axis>();
            unusedAxes.AddRange(plot.GetAxes());

            foreach (b.PlotObject plotObject in plot.GetObjectList().GetAll())
            {
                b.SeriesPlot seriesPlot = plotObject as b.SeriesPlot;

                if (seriesPlot != null)
                    unusedAxes.Remove(seriesPlot.GetAxis());
            }

            foreach (b.ValueAxis axis in unusedAxes)
            {
                if (axis.GetKind() == b.MouseButton.Left)
                    plot.RemoveAxis(axis);
            }
        }

        /// <summary>
        /// Maps a session template to the source that feeds it. An unknown managed metric or plot
        /// kind throws ArgumentException. Resource metrics other than the four totals return null.
        /// </summary>
        private PlotSource GetSessionSource(j.PlotType plotKind, j.PlotMetric plotType)
        {
            switch (plotKind)
            {
                case j.PlotType.Managed:
                    switch (plotType)
                    {
                        case j.PlotMetric.TotalInstances:
                        case j.PlotMetric.TotalBytes:
                        case j.PlotMetric.AllocsPerSec:
                        case j.PlotMetric.BytesPerSec:
                            return this.managedTotalsSource;
                        case j.PlotMetric.UndisposedInstances:
                        case j.PlotMetric.UndisposedBytes:
                            return this.managedUndisposedSource;
                        case j.PlotMetric.LiveInstances:
                        case j.PlotMetric.LiveBytes:
                        case j.PlotMetric.DisposedInstances:
                            return this.managedLiveSource;
                        case j.PlotMetric.Gen0Collections:
                        case j.PlotMetric.Gen1Collections:
                        case j.PlotMetric.Gen2Collections:
                        case j.PlotMetric.RootReferences:
                        case j.PlotMetric.NonNullRootReferences:
                        case j.PlotMetric.BytesMoved:
                            return this.gcStatisticsSource;
                        case j.PlotMetric.InstanceReferences:
                            return this.instanceReferencesSource;
                        default:
                            throw new ArgumentException("Invalid plotType", "plotType");
                    }

                case j.PlotType.Resource:
                    switch (plotType)
                    {
                        case j.PlotMetric.TotalInstances:
                        case j.PlotMetric.TotalBytes:
                        case j.PlotMetric.AllocsPerSec:
                        case j.PlotMetric.BytesPerSec:
                            return this.resourceTotalsSource;
                        default:
                            return null;
                    }

                default:
                    throw new ArgumentException("Invalid plotKind supplied.", "plotKind");
            }
        }

        /// <summary>
        /// Reuses the first left axis whose unit matches, so plots with the same unit share one
        /// axis. Otherwise it creates and registers a new left UnitAxis. That axis gets the bytes
        /// formatter for "Bytes" and the bytes-per-second formatter for "Bytes/sec", and no
        /// formatter for other units.
        /// </summary>
        private b.ValueAxis GetAxis(string unit)
        {
            b.PlotControl plot = this.plotView.Plot;
            b.Axis[] axes = plot.GetAxes();
            int i;
            string axisUnit;

            for (i = 0; i < axes.Length; i++)
            {
                if (axes[i].GetKind() == b.MouseButton.Left)
                {
                    // An empty unit is compared as null, while a null or non-empty unit is
                    // compared as it stands.
                    axisUnit = unit == null || unit.Length > 0 ? unit : null;

                    if (((b.ValueAxis)axes[i]).GetUnit() == axisUnit)
                        return (b.ValueAxis)axes[i];
                }
            }

            b.UnitAxis axis = new b.UnitAxis(b.MouseButton.Left, unit, "", 8);

            if (unit == "Bytes")
            {
                axis.SetFormatter(this.bytesFormatter);
            }
            else if (unit == "Bytes/sec")
            {
                axis.SetFormatter(this.bytesPerSecFormatter);
            }

            plot.AddValueAxis(axis);
            plot.AddAxis(axis);

            return axis;
        }

        /// <summary>
        /// Chooses the color from how many items exist now. With nine items, for example, 9 % 9 = 0
        /// picks Green again.
        /// </summary>
        private Color GetNextColor()
        {
            return plotColors[(this.typeItems.Count + this.resourceItems.Count) % plotColors.Length];
        }

        /// <summary>
        /// Moves each channel one seventh of the way toward 255 per index step, so index 7 yields
        /// white. For Green (0,128,0) at index 1, the steps are 36.43 for red and blue and 18.14
        /// for green, giving (36,146,36).
        /// </summary>
        private Color GetShade(Color color, int index)
        {
            float stepR = (255f - color.R) / 7f;
            float stepG = (255f - color.G) / 7f;
            float stepB = (255f - color.B) / 7f;

            return Color.FromArgb((byte)(color.R + stepR * index), (byte)(color.G + stepG * index), (byte)(color.B + stepB * index));
        }

        /// <summary>
        /// Reconciles one item's plots with itemTemplates, using the same create, reuse and remove
        /// pattern as UpdateSessionPlots. A template's plots exist only when the template is
        /// visible in the current mode, its template item is selected and the item itself is
        /// selected. Each visible template gets the next shade of the item's color.
        /// </summary>
        private void RefreshRuntimePlotData(ReferencedPlotItem plotData, bool recreate)
        {
            Helpers.SizeD snapSize = this.zeroBaseline ? new Helpers.SizeD(0d, 0d) : Helpers.SizeD.Default;
            int shadeIndex = -1;
            b.PlotControl plot = this.plotView.Plot;

            for (int i = 0; i < itemTemplates.Length; i++)
            {
                RealTimePlotItemTemplate template = itemTemplates[i];

                bool visible;

                // In dispose mode, resources never show and types show only when disposable. This
                // rule differs from the session-template rule, which compares both flags.
                if (this.showDisposeInfo)
                {
                    if (plotData is ManagedTypeHolder)
                        visible = template.ShowInDisposeMode && ((ManagedTypeHolder)plotData).IsDisposable;
                    else
                        visible = false;
                }
                else
                {
                    visible = template.ShowInStandardMode;
                }

                // The shade index advances before the source check. Each visible template keeps
                // the same shade whether or not this item has a source for it; the first visible
                // template gets index 0, the unshaded item color.
                if (visible)
                    shadeIndex++;

                PlotSource source = plotData.GetSource(template.Metric);

                // Resource holders have no live or undisposed sources, so those templates are
                // skipped for resources.
                if (source == null)
                    continue;

                DifferencePlotSource differenceSource = source as DifferencePlotSource;
                BufferPlotSource bufferSource = source as BufferPlotSource;
                ViewContextList contexts = source.Contexts;
                IPlotItem templatePlotItem = this.plotView.GetItemPlotItem(template.Metric);

                if (visible && templatePlotItem.IsSelected && plotData.PlotItem.IsSelected)
                {
                    if (recreate)
                        RemoveTemplatePlots(template, source);

                    b.ValueAxis axis = GetAxis(template.Unit);

                    string plotName = itemTemplates[i].Name;
                    // Titles combine template and item on two lines, for example "Live bytes:
                    // \r\n" followed by the item name.
                    plotName = string.Concat(plotName, ": \r\n", plotData.Name);

                    Color color = GetShade(plotData.Color, shadeIndex);

                    for (int c = 0; c < contexts.Count; c++)
                    {
                        ViewContext context = contexts[c];

                        if (bufferSource != null)
                        {
                            if (bufferSource.FindPlot(context, template.Metric) == null)
                            {
                                b.DataView view = bufferSource.CreateView(context, template.Metric);
                                b.SeriesPlot seriesPlot = new b.SeriesPlot(plot.CreateHandle(), axis, view);
                                seriesPlot.SetTitle(plotName);
                                seriesPlot.SetColor(color);
                                seriesPlot.SetSnapSize(snapSize);
                                plot.AddObject(seriesPlot);
                                bufferSource.AddPlot(seriesPlot);
                            }
                        }
                        else
                        {
                            b.SeriesPlot valuePlot = differenceSource.FindPlot(context, template.Metric, false);
                            b.DataView view;

                            if (valuePlot == null)
                            {
                                view = differenceSource.CreateView(context, template.Metric, false);
                                valuePlot = new b.SeriesPlot(plot.CreateHandle(), axis, view);
                                valuePlot.SetTitle(plotName);
                                valuePlot.Style.LineWidth = 0;
                                valuePlot.Style.Marker = new b.Marker(5, new Size(4, 4), new b.PenInfo(color, 1f, GraphicsUnit.Point));
                                valuePlot.Style.Marker.SetUnit(GraphicsUnit.Point);
                                valuePlot.SetSnapSize(snapSize);
                                plot.AddObject(valuePlot);
                                differenceSource.AddPlot(valuePlot);
                            }

                            b.SeriesPlot differencePlot = differenceSource.FindPlot(context, template.Metric, true);

                            if (this.showDifferences)
                            {
                                if (differencePlot == null)
                                {
                                    b.DataView differenceView = differenceSource.CreateView(context, template.Metric, true);
                                    differencePlot = new b.SeriesPlot(plot.CreateHandle(), axis, differenceView);
                                    differencePlot.SetTitle(plotName);
                                    differencePlot.SetColor(color);
                                    differencePlot.SetSnapSize(snapSize);
                                    plot.AddObject(differencePlot);
                                    differenceSource.AddPlot(differencePlot);
                                }

                                plot.GetObjectList().MoveBehind(differencePlot, valuePlot);
                            }
                            else if (differencePlot != null)
                            {
                                plot.RemoveObject(differencePlot);
                                differenceSource.RemovePlot(differencePlot);
                            }
                        }
                    }
                }
                else
                {
                    // Hidden or deselected templates lose all their plots for this item.
                    b.SeriesPlot[] objects = source.GetPlots(template.Metric);

                    for (int j = 0; j < objects.Length; j++)
                    {
                        plot.RemoveObject(objects[j]);
                        source.RemovePlot(objects[j]);
                    }
                }
            }

            // Runs even inside a lock, so every item refresh also prunes empty axes and redraws.
            RemoveUnusedAxes();
            plot.Refresh(true);
        }

        private void RefreshItemPlots()
        {
            foreach (ManagedTypeHolder item in this.typeItems.Values)
                RefreshRuntimePlotData(item, false);

            foreach (UnmanagedResourceHolder item in this.resourceItems.Values)
                RefreshRuntimePlotData(item, false);
        }

        #endregion

        #region Other methods

        /// <summary>
        /// Syncs the item groups with the provider's collected types and resources. Copies of both
        /// dictionaries start as removal candidates, and each key still collected is struck out.
        /// Whatever remains is removed, which means everything when there is no real-time data.
        /// Calls made while a rebuild holds the lock are ignored.
        /// </summary>
        private void UpdateCollectedItems()
        {
            if (this.refreshLock != 0)
                return;

            var removedTypes = new Dictionary<ManagedType, ManagedTypeHolder>(this.typeItems);
            var removedResources = new Dictionary<UnmanagedResource, UnmanagedResourceHolder>(this.resourceItems);

            LockRefresher();

            try
            {
                if (this.DataProvider.RealTimeData != null)
                {
                    ICollection<ManagedType> types = this.DataProvider.RealTimeData.GetCollectedTypes();
                    ICollection<UnmanagedResource> resources;

                    foreach (ManagedType type in types)
                    {
                        if (!this.typeItems.ContainsKey(type))
                            AddTypeGroup(type);
                        else
                            RefreshRuntimePlotData(this.typeItems[type], false);

                        removedTypes.Remove(type);
                    }

                    resources = this.DataProvider.RealTimeData.GetCollectedResources();

                    foreach (UnmanagedResource resource in resources)
                    {
                        if (!this.resourceItems.ContainsKey(resource))
                            AddResourceGroup(resource);
                        else
                            RefreshRuntimePlotData(this.resourceItems[resource], false);

                        removedResources.Remove(resource);
                    }
                }

                foreach (ManagedType type in removedTypes.Keys)
                    RemoveTypeGroup(type);

                foreach (UnmanagedResource resource in removedResources.Keys)
                    RemoveResourceGroup(resource);
            }
            finally
            {
                UnlockRefresher();
            }
        }

        /// <summary>
        /// Registers a type under its ManagedType key and draws its plots at once. Both
        /// GetNextColor calls return the same color because the dictionary has not grown yet.
        /// </summary>
        private void AddTypeGroup(ManagedType type)
        {
            this.plotView.HasItems = true;

            TypeDeltaContext context = this.DataProvider.GetTypeContext(type);
            Color c = GetNextColor();
            IPlotItem plotItem = this.plotView.AddPlotItem(base.TypeFormatter.GetNestedName(type), GetNextColor());
            var t = new ManagedTypeHolder(context, plotItem, c);
            this.typeItems[type] = t;

            RefreshRuntimePlotData(t, false);
        }

        /// <summary>
        /// Removes the plots of every item template metric that has a source for this item. This
        /// includes templates hidden in the current mode.
        /// </summary>
        private void RemoveItemPlots(ReferencedPlotItem plotItem)
        {
            for (int i = 0; i < itemTemplates.Length; i++)
            {
                RealTimePlotItemTemplate t = itemTemplates[i];
                PlotSource source = plotItem.GetSource(t.Metric);

                if (source != null)
                {
                    b.SeriesPlot[] objects = source.GetPlots(t.Metric);

                    for (int j = 0; j < objects.Length; j++)
                    {
                        this.plotView.Plot.RemoveObject(objects[j]);
                        source.RemovePlot(objects[j]);
                    }
                }
            }
        }

        /// <summary>
        /// Unknown types are ignored. Otherwise the plots, the view item and the dictionary entry
        /// go, and HasItems is recomputed.
        /// </summary>
        private void RemoveTypeGroup(ManagedType type)
        {
            if (this.typeItems.TryGetValue(type, out ManagedTypeHolder plotItem))
            {
                this.RemoveItemPlots(plotItem);
                this.plotView.RemovePlotItem(plotItem.PlotItem);
                this.typeItems.Remove(type);
                UpdateHasItems();
            }
        }

        private void UpdateHasItems()
        {
            this.plotView.HasItems = this.typeItems.Count != 0 || this.resourceItems.Count != 0;
        }

        internal void AddResourceGroup(UnmanagedResource res)
        {
            this.plotView.HasItems = true;

            ResourceDeltaContext context = this.DataProvider.GetResourceContext(res);
            Color c = GetNextColor();
            IPlotItem plotItem = this.plotView.AddPlotItem(res.ResourceName, GetNextColor());
            var t = new UnmanagedResourceHolder(context, plotItem, c, this.Host.IncludeZeroOption.IsChecked());
            this.resourceItems[res] = t;

            RefreshRuntimePlotData(t, false);
        }

        internal void RemoveResourceGroup(UnmanagedResource res)
        {
            if (this.resourceItems.TryGetValue(res, out UnmanagedResourceHolder plotItem))
            {
                this.RemoveItemPlots(plotItem);
                this.plotView.RemovePlotItem(plotItem.PlotItem);
                this.resourceItems.Remove(res);
                UpdateHasItems();
            }
        }

        /// <summary>
        /// Removes every item's plots and view entries under one lock, then recomputes HasItems,
        /// which is false afterwards.
        /// </summary>
        private void ClearItems()
        {
            LockRefresher();

            try
            {
                foreach (KeyValuePair<ManagedType, ManagedTypeHolder> item in this.typeItems)
                {
                    RemoveItemPlots(item.Value);
                    this.plotView.RemovePlotItem(item.Value.PlotItem);
                }

                this.typeItems.Clear();

                foreach (KeyValuePair<UnmanagedResource, UnmanagedResourceHolder> item in this.resourceItems)
                {
                    RemoveItemPlots(item.Value);
                    this.plotView.RemovePlotItem(item.Value.PlotItem);
                }

                this.resourceItems.Clear();
            }
            finally
            {
                UnlockRefresher();
            }

            UpdateHasItems();
        }

        private void OnViewSettingsChanged(object sender, EventArgs e)
        {
            UpdateSessionPlots(false);
        }

        #endregion

        #region Nested types

        /// <summary>
        /// Immutable description of one selectable metric: its title, the axis unit, which display
        /// modes show it, its plot kind and metric, and whether it needs complete history to be
        /// enabled.
        /// </summary>
        private sealed class RealTimePlotItemTemplate
        {
            internal readonly string Name;
            internal readonly string Unit;
            internal readonly bool ShowInStandardMode;
            internal readonly bool ShowInDisposeMode;
            internal readonly j.PlotType Kind;
            internal readonly j.PlotMetric Metric;
            internal readonly bool RequiresCompleteHistory;

            internal RealTimePlotItemTemplate(string name, string unit, j.PlotType kind, j.PlotMetric metric, bool showInStandardMode, bool showInDisposeMode, bool requiresCompleteHistory)
            {
                this.Name = name;
                this.Unit = unit;
                this.ShowInStandardMode = showInStandardMode;
                this.ShowInDisposeMode = showInDisposeMode;
                this.Kind = kind;
                this.Metric = metric;
                this.RequiresCompleteHistory = requiresCompleteHistory;
            }

            /// <summary>
            /// Resource session form: visible in both modes and never gated on complete history.
            /// </summary>
            internal RealTimePlotItemTemplate(string name, string unit, j.PlotType kind, j.PlotMetric metric)
                : this(name, unit, kind, metric, true, true, false)
            {
            }

            /// <summary>
            /// Item form: the kind is always PlotType.Item.
            /// </summary>
            internal RealTimePlotItemTemplate(string name, string unit, j.PlotMetric metric, bool showInStandardMode, bool showInDisposeMode, bool requiresCompleteHistory)
                : this(name, unit, j.PlotType.Item, metric, showInStandardMode, showInDisposeMode, requiresCompleteHistory)
            {
            }

            /// <summary>
            /// True for exactly the metrics that GetSource and GetSessionSource serve from a totals
            /// source.
            /// </summary>
            internal bool IsTotalMetric
            {
                get
                {
                    switch (this.Metric)
                    {
                        case j.PlotMetric.TotalInstances:
                        case j.PlotMetric.TotalBytes:
                        case j.PlotMetric.AllocsPerSec:
                        case j.PlotMetric.BytesPerSec:
                            return true;
                        default:
                            return false;
                    }
                }
            }
        }

        /// <summary>
        /// Holds the plot sources of a collected type or resource.
        /// </summary>
        private class ReferencedPlotItem
        {
            private readonly BufferPlotSource totalsSource;
            private readonly DifferencePlotSource undisposedSource;
            private readonly DifferencePlotSource liveSource;
            private readonly Color plotColor;
            private readonly IPlotItem plotItem;

            internal readonly string Name;

            protected ReferencedPlotItem(CollectedItemContext context, IPlotItem plotItem, Color color, BufferPlotSource totalsSource, DifferencePlotSource undisposedSource, DifferencePlotSource liveSource)
            {
                this.totalsSource = totalsSource;
                this.undisposedSource = undisposedSource;
                this.liveSource = liveSource;
                this.plotColor = color;
                this.plotItem = plotItem;
                this.Name = context.Name;
            }

            /// <summary>
            /// Gets the color.
            /// </summary>
            internal Color Color
            {
                get { return this.plotColor; }
            }

            internal IPlotItem PlotItem
            {
                get { return this.plotItem; }
            }

            /// <summary>
            /// True only when every non-null source is up to date. Each source is asked, even after
            /// one reports stale.
            /// </summary>
            internal bool IsUpToDate()
            {
                bool isUpToDate = true;

                if (this.totalsSource != null)
                    isUpToDate &= this.totalsSource.IsUpToDate();

                if (this.undisposedSource != null)
                    isUpToDate &= this.undisposedSource.IsUpToDate();

                if (this.liveSource != null)
                    isUpToDate &= this.liveSource.IsUpToDate();

                return isUpToDate;
            }

            internal BufferPlotSource TotalsSource
            {
                get { return this.totalsSource; }
            }

            /// <summary>
            /// Unknown metrics, such as the GC statistics metrics, throw ArgumentException. A
            /// metric whose source was given as null returns null.
            /// </summary>
            internal PlotSource GetSource(j.PlotMetric realTimePlotType)
            {
                switch (realTimePlotType)
                {
                    case j.PlotMetric.TotalInstances:
                    case j.PlotMetric.TotalBytes:
                    case j.PlotMetric.AllocsPerSec:
                    case j.PlotMetric.BytesPerSec:
                        return this.totalsSource;
                    case j.PlotMetric.UndisposedInstances:
                    case j.PlotMetric.UndisposedBytes:
                        return this.undisposedSource;
                    case j.PlotMetric.LiveInstances:
                    case j.PlotMetric.LiveBytes:
                    case j.PlotMetric.DisposedInstances:
                        return this.liveSource;
                    default:
                        throw new ArgumentException("realTimePlotType", "realTimePlotType");
                }
            }
        }

        private sealed class ManagedTypeHolder : ReferencedPlotItem
        {
            internal readonly bool IsDisposable;

            internal ManagedTypeHolder(TypeDeltaContext typeHolder, IPlotItem plotItem, Color color)
                : base(typeHolder, plotItem, color, new ManagedTotalsSource(typeHolder), new ManagedUndisposedSource(typeHolder), new ManagedLiveSource(typeHolder))
            {
                // The disposability is read once at construction and drives item enabling and
                // visibility in dispose mode.
                this.IsDisposable = typeHolder.ManagedType.IsDisposable;
            }
        }

        private sealed class UnmanagedResourceHolder : ReferencedPlotItem
        {
            /// <summary>
            /// Resources have only a totals source, built with the include-zero setting current at
            /// creation. OnIncludeZeroChanged updates it later.
            /// </summary>
            internal UnmanagedResourceHolder(ResourceDeltaContext resHolder, IPlotItem plotItem, Color color, bool includeZero)
                : base(resHolder, plotItem, color, new ResourceDeltaBufferPresenter(resHolder, includeZero), null, null)
            {
            }
        }

        /// <summary>
        /// A one-row data view holding a single elapsed time, used as the data of the pointer's
        /// marker line. Column 1 is text and is always empty.
        /// </summary>
        private sealed class ElapsedTimeItem : b.DataView
        {
            private double elapsedTime;

            internal ElapsedTimeItem(double value)
            {
                this.elapsedTime = value;
            }

            internal double ElapsedTime
            {
                get { return this.elapsedTime; }

                set
                {
                    this.elapsedTime = value;
                    base.OnDataChanged();
                }
            }

            public override b.ValueKind[] GetColumnKinds()
            {
                b.ValueKind[] kinds = new b.ValueKind[2];
                kinds[1] = b.ValueKind.Text;
                return kinds;
            }

            public override bool GetRow(int index, b.RowData row)
            {
                row.Values[0].Number = this.elapsedTime;
                row.Values[1].Text = "";
                return false;
            }

            public override int GetCount()
            {
                return 1;
            }
        }

        private sealed class UnitScaleFormatter : b.AxisFormatter
        {
            private readonly string[] units;

            internal UnitScaleFormatter(string[] units)
            {
                this.units = units;
            }

            /// <summary>
            /// Divides by 1024 while the value exceeds 10240 and a larger unit remains. For
            /// example, 20480 becomes 20 with units[1] and a scale of 1/1024, while 10240 stays at
            /// units[0].
            /// </summary>
            public b.ScaleInfo GetScale(double value, string unit, string format)
            {
                int unitIndex = 0;
                double scale = 1d;

                while (value > 10240d && unitIndex < this.units.Length - 1)
                {
                    unitIndex++;
                    value /= 1024d;
                    scale /= 1024d;
                }

                return new b.ScaleInfo(scale, this.units[unitIndex], (string)null);
            }
        }

        #endregion
    }
}
