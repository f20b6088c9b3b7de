/*
 * Keeps a time plot of memory statistics in step with a profiling session, and binds a summary
 * grid to the session's statistics nodes. ProfilerSessionView reacts to session events (data
 * added, reset, cleared, restarted, event-log and settings changes) by creating, recreating or
 * removing line series for the totals, for each selected managed type and for each selected
 * unmanaged resource. Every series is registered both with the plot control and with the provider
 * that created it, and is removed from both together. Batched changes go through BeginPlotUpdate
 * and EndPlotUpdate, which share the updateDepth counter so that only the outermost pair suspends
 * the plot, prunes value axes and redraws. ObjectPropertyBag feeds node values to the grid and
 * turns edits of the Collect column into calls that add or remove the matching per-type or
 * per-resource plot.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler;
using GaltaVan.UI;

using App.Plots;
using App.Plots.Layout;
using App.Presentation;

namespace App.MemoryComparison
{
    internal sealed partial class ProfilerSessionView : PresenterBase, ISessionPlotPresenter, IPresenterSource, IDisposable
    {

        /// <summary>
        /// Switches resource plots between real-time and non-real-time data. All existing resource
        /// series are removed from both the plot and their provider before the flag changes.
        /// UpdatePlotSeries with recreate false only builds a series when FindSeries returns null,
        /// so series built under the old mode would otherwise survive. The totals and each resource
        /// plot are then rebuilt from scratch.
        /// </summary>
        private void OnRealTimeChanged(object sender, EventArgs e)
        {
            PlotControl plot = plotView.Plot;
            bool realTime = base.Context.RealTime.IsEnabled();

            // The resource totals provider loses its series here, and its RealTime flag is set
            // after the per-resource loop. UpdateTotalsPlots then recreates them.
            foreach (LineSeries series in resourceTotals.GetAllSeries())
            {
                plot.RemoveSeries(series);
                resourceTotals.RemoveSeries(series);
            }
            foreach (UnmanagedResourcePlot resourcePlot in resourcePlots.Values)
            {
                foreach (LineSeries series in resourcePlot.PrimarySource.GetAllSeries())
                {
                    plot.RemoveSeries(series);
                    resourcePlot.PrimarySource.RemoveSeries(series);
                }
                ((ResourceTotalsProvider)resourcePlot.PrimarySource).RealTime = realTime;
            }

            resourceTotals.RealTime = realTime;

            UpdateTotalsPlots(false);

            foreach (UnmanagedResourcePlot resourcePlot in resourcePlots.Values)
            {
                UpdatePlotSeries(resourcePlot, false);
            }
        }

        /// <summary>
        /// Highlighting sets every line series on the plot to zero margins, and turning it off
        /// restores Margins.Default. UpdatePlotSeries reads the same flag, so series created later
        /// follow the current state.
        /// </summary>
        public bool IsHighlighted
        {
            get
            {
                return isHighlighted;
            }
            set
            {
                if (isHighlighted != value)
                {
                    isHighlighted = value;
                    Margins margins = isHighlighted ? new Margins(0d, 0d) : Margins.Default;
                    // Items are copied to an array before the loop, so the loop walks a fixed
                    // snapshot of the plot's item list.
                    foreach (PlotItem item in plotView.Plot.GetItems().ToArray())
                    {
                        LineSeries series = item as LineSeries;
                        if (series != null)
                        {
                            series.SetMargins(margins);
                        }
                    }
                    plotView.Plot.Redraw(true);
                }
            }
        }

        /// <summary>
        /// Turning live values on makes UpdatePlotSeries add a line series next to each point
        /// series of dual providers, and turning them off removes those line series. The work is
        /// wrapped in one batch, so the plot is redrawn once at the end.
        /// </summary>
        public bool ShowLiveValues
        {
            get
            {
                return showLiveValues;
            }
            set
            {
                if (showLiveValues != value)
                {
                    showLiveValues = value;
                    BeginPlotUpdate();
                    try
                    {
                        UpdateTotalsPlots(false);
                        UpdateAllPlotSeries();
                    }
                    finally
                    {
                        EndPlotUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Opens a batched plot update. Only the call that takes updateDepth from 0 to 1 suspends
        /// the plot. Each call must be paired with EndPlotUpdate, which is why callers use
        /// try/finally.
        /// </summary>
        private void BeginPlotUpdate()
        {
            if (updateDepth == 0)
            {
                plotView.Plot.BeginUpdate();
            }
            updateDepth++;
        }

        /// <summary>
        /// Closes a batched update. For example, an outer Begin (0 to 1) suspends the plot, and an
        /// inner Begin/End (1 to 2 to 1) does nothing. Only the outer End (1 to 0) removes unused
        /// value axes, resumes the plot and forces a redraw. An unmatched call would leave the
        /// counter off by one, and the plot would never resume.
        /// </summary>
        private void EndPlotUpdate()
        {
            updateDepth--;
            if (updateDepth == 0)
            {
                RemoveUnusedAxes();
                plotView.Plot.EndUpdate();
                plotView.Plot.Redraw(true);
            }
        }

        /// <summary>
        /// On a new session, the old marker is released and the event-log data is rebuilt from the
        /// new session's event log before the event series are created. A time marker is only
        /// created when the session is not an ActiveSession or has already stopped, so a running
        /// session gets no draggable marker.
        /// </summary>
        protected internal override void SessionChanged()
        {
            base.SessionChanged();
            ReleaseSessionObjects();
            eventLogData = new EventLogData(sessionData.EventLog);
            CreateEventSeries();
            ActiveSession session = base.Session as ActiveSession;
            if (session == null || session.State == ActiveSessionState.Stopped)
            {
                CreateTimeMarker();
            }
        }

        /// <summary>
        /// When the session ends, the marker is recreated, because the stopped-session check in
        /// ResetTimeMarker now passes.
        /// </summary>
        protected internal override void OnSessionEnded()
        {
            base.OnSessionEnded();
            ResetTimeMarker();
        }

        /// <summary>
        /// Rebuilds every series without recreating existing ones, then updates the axes and the
        /// time marker, all inside one batch. In dispose mode, a type's series info is enabled only
        /// when the type is disposable. In default mode, every type is enabled.
        /// </summary>
        private void RefreshAllPlots()
        {
            BeginPlotUpdate();
            try
            {
                UpdateTotalsPlots(false);
                foreach (ManagedTypePlot typePlot in typePlots.Values)
                {
                    UpdatePlotSeries(typePlot, false);
                    typePlot.SeriesInfo.IsEnabled = !showDisposeInfo || typePlot.IsDisposable;
                }
                foreach (UnmanagedResourcePlot resourcePlot in resourcePlots.Values)
                {
                    UpdatePlotSeries(resourcePlot, false);
                }
                UpdateAxes();
                ResetTimeMarker();
            }
            finally
            {
                EndPlotUpdate();
            }
        }

        /// <summary>
        /// Removes any existing marker first, so calling this repeatedly never stacks markers. It
        /// then recreates the marker under the same no-running-session rule as SessionChanged.
        /// </summary>
        private void ResetTimeMarker()
        {
            ReleaseSessionObjects();
            ActiveSession session = base.Session as ActiveSession;
            if (session == null || session.State == ActiveSessionState.Stopped)
            {
                CreateTimeMarker();
            }
        }

        private void OnSessionDataUpdated(object sender, EventArgs e)
        {
            UpdateTimeRange();
        }

        private void OnPlotSettingsChanged(object sender, EventArgs e)
        {
            UpdateTimeRange();
        }

        /// <summary>
        /// The event-log series is only rebuilt when no batch is open. A change that arrives while
        /// updateDepth is above zero is not applied by this handler.
        /// </summary>
        private void OnShowEventLogChanged(object sender, EventArgs e)
        {
            if (updateDepth == 0)
            {
                UpdateEventLogSeries();
            }
        }

        /// <summary>
        /// Only the data object is refreshed. The event-log series already points at it, so no
        /// series is recreated here.
        /// </summary>
        private void OnEventLogChanged(object sender, EventArgs e)
        {
            if (eventLogData != null)
            {
                eventLogData.Refresh();
            }
        }

        /// <summary>
        /// Series whose providers are not ready are recreated first. Then every series is refreshed
        /// and the marker is reset.
        /// </summary>
        private void OnDataReset(object sender, EventArgs e)
        {
            RefreshIncompleteSeries();
            RefreshAllPlots();
        }

        /// <summary>
        /// A cleared session keeps the current zoom, while a restarted one (below) also resets the
        /// view.
        /// </summary>
        private void OnSessionCleared(object sender, EventArgs e)
        {
            ResetPlot(false);
        }

        private void OnSessionRestarted(object sender, EventArgs e)
        {
            ResetPlot(true);
        }

        /// <summary>
        /// New data only recreates series whose providers report they are not ready. Ready series
        /// are left in place.
        /// </summary>
        private void OnDataAdded(object sender, DataAddedEventArgs e)
        {
            RefreshIncompleteSeries();
        }

        /// <summary>
        /// Tears down every plot object, recreates the incomplete totals, and rebuilds everything.
        /// With resetView true, zoom also returns to automatic.
        /// </summary>
        private void ResetPlot(bool resetView)
        {
            ClearPlot(resetView);
            RefreshIncompleteSeries();
            RefreshAllPlots();
        }

        /// <summary>
        /// Order matters here. The marker is released and type/resource plots are removed through
        /// their providers, which keeps the providers' own series lists in step. Only then is
        /// everything else cleared from the plot. Clearing the event series list and nulling
        /// eventLogSeries keeps later handlers from removing series that are no longer on the plot.
        /// </summary>
        private void ClearPlot(bool resetView)
        {
            ReleaseSessionObjects();
            RemoveAllTypePlots();
            PlotControl plot = plotView.Plot;
            plot.ClearSeries();
            eventSeries.Clear();
            eventLogSeries = null;
            // Only value axes are cleared; the time axis stays, because new series are built
            // against plot.GetTimeAxis().
            plot.ClearAxes(AxisKind.Value);
            if (resetView)
            {
                plot.ResetZoom();
                plot.SetZoomMode(ZoomMode.Auto);
            }
        }

        /// <summary>
        /// The six totals providers are checked individually, and if any is not ready, all totals
        /// series are recreated together. Per-type and per-resource plots are checked separately,
        /// so only plots with an unready source are rebuilt. Event series data is refreshed outside
        /// the batch, since it does not add or remove series.
        /// </summary>
        private void RefreshIncompleteSeries()
        {
            bool notReady = false;
            if (!managedTotals.IsReady())
            {
                notReady = true;
            }
            if (!managedLive.IsReady())
            {
                notReady = true;
            }
            if (!managedUndisposed.IsReady())
            {
                notReady = true;
            }
            if (!gcStatistics.IsReady())
            {
                notReady = true;
            }
            if (!instanceReferences.IsReady())
            {
                notReady = true;
            }
            if (!resourceTotals.IsReady())
            {
                notReady = true;
            }

            foreach (EventSeries series in eventSeries)
            {
                EventSeriesData data = series.GetData() as EventSeriesData;
                if (data != null)
                {
                    data.Refresh();
                }
            }

            // Recreation runs in one batch, so the many add/remove calls below produce a single
            // axis prune and redraw.
            BeginPlotUpdate();
            try
            {
                if (notReady)
                {
                    UpdateTotalsPlots(true);
                }
                foreach (ManagedTypePlot typePlot in typePlots.Values)
                {
                    if (!typePlot.AllSourcesReady())
                    {
                        UpdatePlotSeries(typePlot, true);
                    }
                }
                foreach (UnmanagedResourcePlot resourcePlot in resourcePlots.Values)
                {
                    if (!resourcePlot.AllSourcesReady())
                    {
                        UpdatePlotSeries(resourcePlot, true);
                    }
                }
            }
            finally
            {
                EndPlotUpdate();
            }
        }

        /// <summary>
        /// Each handler is removed with a new delegate for the same instance method. Delegate
        /// equality compares target and method, so this removes the original subscriptions and the
        /// session data no longer calls into a disposed view.
        /// </summary>
        public override void Dispose()
        {
            plotView.LayoutChanged -= new EventHandler(this.OnPlotLayoutChanged);
            plotView.SettingsChanged -= new EventHandler(this.OnPlotSettingsChanged);
            plotView.ShowEventLogChanged -= new EventHandler(this.OnShowEventLogChanged);
            sessionData.DataReset -= new EventHandler(OnDataReset);
            sessionData.SessionCleared -= new EventHandler(this.OnSessionCleared);
            sessionData.SessionRestarted -= new EventHandler(OnSessionRestarted);
            sessionData.DataAdded -= new DataAddedEventHandler(OnDataAdded);
            sessionData.EventLogChanged -= new EventHandler(OnEventLogChanged);
            sessionData.Updated -= new EventHandler(this.OnSessionDataUpdated);
            base.Dispose();
        }

        /// <summary>
        /// The marker, its series and its value series are created and released together.
        /// markerValueSeries serves as the flag that they exist. A second call finds it null and
        /// does nothing.
        /// </summary>
        public void ReleaseSessionObjects()
        {
            if (markerValueSeries != null)
            {
                PlotControl plot = plotView.Plot;
                plot.RemoveMarker(timeMarker);
                plot.RemoveSeries(markerSeries);
                timeMarker = null;
                markerValueSeries = null;
                markerSeries = null;
            }
        }

        /// <summary>
        /// While dragging, the selected time is published and the marker's value series is updated.
        /// FixedValueSeries.Value calls NotifyChanged, so the plotted line follows the marker.
        /// </summary>
        private void OnTimeMarkerDragging(object sender, MarkerMovedEventArgs e)
        {
            sessionData.SelectedTime = new double?(e.Value);
            markerValueSeries.Value = e.Value;
        }

        /// <summary>
        /// A finished move only publishes the selected time; the value series was already updated
        /// during dragging.
        /// </summary>
        private void OnTimeMarkerMoved(object sender, MarkerMovedEventArgs e)
        {
            sessionData.SelectedTime = new double?(e.Value);
        }

        /// <summary>
        /// Only the visibility flag of the totals info is set. Series are added or removed when the
        /// totals plots are next updated.
        /// </summary>
        public void ShowPlot(PlotKind plotKind, RealTimePlotType plotType)
        {
            plotView.GetTotalsInfo(plotKind, plotType).IsVisible = true;
        }

        public void HidePlot(PlotKind plotKind, RealTimePlotType plotType)
        {
            plotView.GetTotalsInfo(plotKind, plotType).IsVisible = false;
        }

        /// <summary>
        /// The previous event-log series is always dropped. A new one is built only when the view
        /// shows the event log and event-log data exists. It uses the time axis and the plot's
        /// font.
        /// </summary>
        private void UpdateEventLogSeries()
        {
            PlotControl plot = plotView.Plot;
            if (eventLogSeries != null)
            {
                plot.RemoveSeries(eventLogSeries);
            }
            eventLogSeries = null;
            if (plotView.ShowEventLog && eventLogData != null)
            {
                eventLogSeries = new EventSeries(plot.GetTimeAxis(), AxisKind.Time, eventLogData);
                eventLogSeries.SetFont(new FontDescr(plot.Font));
                plot.AddSeries(eventLogSeries);
            }
        }

        /// <summary>
        /// Removes the series of one plot type from both the plot and the provider. A dual provider
        /// gives up every series for the type, including point and live series. A simple provider
        /// only gives up the series it finds for each source.
        /// </summary>
        private void RemoveProviderSeries(PlotDescriptor descriptor, SeriesProvider provider)
        {
            PlotControl plot = plotView.Plot;
            SourceCollection sources = provider.Sources;
            for (int i = 0; i < sources.Count; i++)
            {
                DataSource source = sources[i];
                DualSeriesProvider dualProvider = provider as DualSeriesProvider;
                if (dualProvider != null)
                {
                    LineSeries[] seriesList = dualProvider.GetSeries(descriptor.PlotType);
                    for (int j = 0; j < seriesList.Length; j++)
                    {
                        plot.RemoveSeries(seriesList[j]);
                        dualProvider.RemoveSeries(seriesList[j]);
                    }
                }
                else
                {
                    SimpleSeriesProvider simpleProvider = provider as SimpleSeriesProvider;
                    LineSeries series = simpleProvider.FindSeries(source, descriptor.PlotType);
                    if (series != null)
                    {
                        plot.RemoveSeries(series);
                        provider.RemoveSeries(series);
                    }
                }
            }
        }

        /// <summary>
        /// Starts from every axis and strikes out each one still used as a value axis by a line
        /// series. Of the remaining axes, only those of kind Value are removed, so the time axis is
        /// kept even when no series uses it.
        /// </summary>
        private void RemoveUnusedAxes()
        {
            PlotControl plot = plotView.Plot;
            List<PlotAxis> unusedAxes = new List<PlotAxis>();
            unusedAxes.AddRange(plot.GetAxes());
            foreach (PlotItem item in plot.GetItems().ToArray())
            {
                LineSeries series = item as LineSeries;
                if (series != null)
                {
                    unusedAxes.Remove(series.GetValueAxis());
                }
            }
            foreach (ValueAxis axis in unusedAxes)
            {
                if (axis.GetKind() == AxisKind.Value)
                {
                    plot.RemoveAxis(axis);
                }
            }
        }

        /// <summary>
        /// Maps a totals plot to its provider. For managed totals, the four cumulative types share
        /// managedTotals, undisposed types use managedUndisposed, live and disposed types use
        /// managedLive, and GC, root and byte-moved counts use gcStatistics. Unmanaged totals only
        /// exist for the four cumulative types. Any other type returns null rather than throwing,
        /// so callers must check for null. An unknown plot kind throws.
        /// </summary>
        private SeriesProvider GetTotalsProvider(PlotKind plotKind, RealTimePlotType plotType)
        {
            switch (plotKind)
            {
                case PlotKind.Managed:
                    switch (plotType)
                    {
                        case RealTimePlotType.TotalInstances:
                        case RealTimePlotType.TotalBytes:
                        case RealTimePlotType.AllocsPerSec:
                        case RealTimePlotType.BytesPerSec:
                            return managedTotals;
                        case RealTimePlotType.UndisposedInstances:
                        case RealTimePlotType.UndisposedBytes:
                            return managedUndisposed;
                        case RealTimePlotType.LiveInstances:
                        case RealTimePlotType.LiveBytes:
                        case RealTimePlotType.DisposedInstances:
                            return managedLive;
                        case RealTimePlotType.Gen0Collections:
                        case RealTimePlotType.Gen1Collections:
                        case RealTimePlotType.Gen2Collections:
                        case RealTimePlotType.RootReferences:
                        case RealTimePlotType.NonNullRootReferences:
                        case RealTimePlotType.BytesMoved:
                            return gcStatistics;
                        case RealTimePlotType.InstanceReferences:
                            return instanceReferences;
                        default:
                            throw new ArgumentException("Invalid plotType", "plotType");
                    }
                case PlotKind.Unmanaged:
                    switch (plotType)
                    {
                        case RealTimePlotType.TotalInstances:
                        case RealTimePlotType.TotalBytes:
                        case RealTimePlotType.AllocsPerSec:
                        case RealTimePlotType.BytesPerSec:
                            return resourceTotals;
                        default:
                            return null;
                    }
                default:
                    throw new ArgumentException("Invalid plotKind supplied.", "plotKind");
            }
        }

        /// <summary>
        /// Series that share an axis title share one value axis. For example, "Total instances" and
        /// "Live instances" both land on the "Instances" axis. An empty title is compared as null
        /// when searching. When no axis matches, a new titled value axis is added and shown.
        /// </summary>
        private ValueAxis GetValueAxis(string title)
        {
            PlotControl plot = plotView.Plot;
            PlotAxis[] axes = plot.GetAxes();
            string axisTitle = title == null || title.Length > 0 ? title : null;
            for (int i = 0; i < axes.Length; i++)
            {
                if (axes[i].GetKind() == AxisKind.Value)
                {
                    if (((ValueAxis)axes[i]).GetTitle() == axisTitle)
                    {
                        return (ValueAxis)axes[i];
                    }
                }
            }
            TitledValueAxis axis = new TitledValueAxis(AxisKind.Value, title, "", 8);
            // Byte-valued axes get a SizeUnitFormatter, so their labels scale by powers of 1024.
            // Other titles keep the axis's default formatting.
            if (title == "Bytes")
            {
                axis.SetFormatter(bytesFormatter);
            }
            else if (title == "Bytes/sec")
            {
                axis.SetFormatter(bytesPerSecFormatter);
            }
            plot.AddAxis(axis);
            plot.ShowAxis(axis);
            return axis;
        }

        /// <summary>
        /// Cycles through the nine SeriesColors by the number of plots already added. For example,
        /// 2 type plots and 1 resource plot give index 3 (Cyan), and the tenth plot wraps back to
        /// Green. The callers read it before adding the new plot, so repeated calls in one Add
        /// return the same color.
        /// </summary>
        private Color GetNextSeriesColor()
        {
            return SeriesColors[(typePlots.Count + resourcePlots.Count) % SeriesColors.Length];
        }

        /// <summary>
        /// Moves each channel a seventh of the way toward 255 per index step. Index 0 returns the
        /// color unchanged and index 7 gives white. For example, Green (0,128,0) at index 2 gives
        /// steps of 36.43, 18.14 and 36.43, so the result is (72,164,72) after truncation to byte.
        /// </summary>
        private Color GetShade(Color color, int index)
        {
            float stepR = (255f - color.R) / 7f;
            float stepG = (255f - color.G) / 7f;
            float stepB = (255f - color.B) / 7f;
            return Color.FromArgb((byte)(color.R + stepR * index), (byte)(color.G + stepG * index), (byte)(color.B + stepB * index));
        }

        /// <summary>
        /// Brings the series of one type or resource plot in line with the current mode, visibility
        /// and live-value settings, for each of the eight TypePlotDescriptors. A series is only
        /// created when its provider has none for that source and type, unless recreate first
        /// removes the old ones. Descriptors that are disabled or hidden lose all their series.
        /// Each call ends with its own axis prune and redraw, even inside a batch.
        /// </summary>
        private void UpdatePlotSeries(PlotSourceBase plotSource, bool recreate)
        {
            Margins margins = isHighlighted ? new Margins(0d, 0d) : Margins.Default;
            int shadeIndex = -1;
            PlotControl plot = plotView.Plot;
            for (int i = 0; i < TypePlotDescriptors.Length; i++)
            {
                PlotDescriptor descriptor = TypePlotDescriptors[i];
                bool enabled;
                // In dispose mode, only disposable managed types show the descriptors marked for
                // that mode, and resource plots show nothing. In default mode, the descriptor's
                // ShowInDefaultMode flag alone decides.
                if (showDisposeInfo)
                {
                    ManagedTypePlot typePlot = plotSource as ManagedTypePlot;
                    if (typePlot != null)
                    {
                        enabled = descriptor.ShowInDisposeMode && typePlot.IsDisposable;
                    }
                    else
                    {
                        enabled = false;
                    }
                }
                else
                {
                    enabled = descriptor.ShowInDefaultMode;
                }
                // shadeIndex counts only enabled descriptors, so each shown metric of a plot gets
                // the next lighter shade. In default mode, the six enabled descriptors get shades
                // 0 to 5. The index is read only when enabled is true, so its starting value of -1
                // is never used as a shade.
                if (enabled)
                {
                    shadeIndex++;
                }

                SeriesProvider provider = plotSource.GetSourceForType(descriptor.PlotType);
                // Resource plots have no undisposed or live provider, so their live, disposed and
                // undisposed descriptors are skipped here.
                if (provider == null)
                {
                    continue;
                }

                DualSeriesProvider dualProvider = provider as DualSeriesProvider;
                SimpleSeriesProvider simpleProvider = provider as SimpleSeriesProvider;
                SourceCollection sources = provider.Sources;
                PlotSeriesInfo typeInfo = plotView.GetPlotTypeInfo(descriptor.PlotType);

                if (enabled && typeInfo.IsVisible && plotSource.SeriesInfo.IsVisible)
                {
                    if (recreate)
                    {
                        RemoveProviderSeries(descriptor, provider);
                    }
                    ValueAxis axis = GetValueAxis(descriptor.AxisTitle);
                    string title = TypePlotDescriptors[i].Title;
                    // The legend title puts the metric name and the plot's name on separate lines.
                    title = string.Concat(title, ": \r\n", plotSource.Name);
                    Color color = GetShade(plotSource.SeriesColor, shadeIndex);

                    for (int j = 0; j < sources.Count; j++)
                    {
                        DataSource source = sources[j];
                        if (simpleProvider != null)
                        {
                            if (simpleProvider.FindSeries(source, descriptor.PlotType) == null)
                            {
                                PlotData data = simpleProvider.CreateData(source, descriptor.PlotType);
                                LineSeries series = new LineSeries(plot.GetTimeAxis(), axis, data);
                                series.SetTitle(title);
                                series.SetColor(color);
                                series.SetMargins(margins);
                                plot.AddSeries(series);
                                simpleProvider.AddSeries(series);
                            }
                        }
                        else
                        {
                            // Dual providers always get a point series: zero line width with a 4x4
                            // point marker in the shade color. The line series below it is
                            // optional.
                            LineSeries pointSeries = dualProvider.FindSeries(source, descriptor.PlotType, false);
                            if (pointSeries == null)
                            {
                                PlotData pointData = dualProvider.CreateData(source, descriptor.PlotType, false);
                                pointSeries = new LineSeries(plot.GetTimeAxis(), axis, pointData);
                                pointSeries.SetTitle(title);
                                pointSeries.Appearance.LineWidth = 0;
                                pointSeries.Appearance.Marker = new PointMarker(5, new Size(4, 4), new PenDescr(color, 1f, GraphicsUnit.Point));
                                pointSeries.Appearance.Marker.SetSizeUnit(GraphicsUnit.Point);
                                pointSeries.SetMargins(margins);
                                plot.AddSeries(pointSeries);
                                dualProvider.AddSeries(pointSeries);
                            }

                            LineSeries liveSeries = dualProvider.FindSeries(source, descriptor.PlotType, true);
                            // With live values on, the line series is created if missing and moved
                            // before the point series in the plot's item list. With live values
                            // off, an existing line series is removed from both the plot and the
                            // provider.
                            if (showLiveValues)
                            {
                                if (liveSeries == null)
                                {
                                    PlotData liveData = dualProvider.CreateData(source, descriptor.PlotType, true);
                                    liveSeries = new LineSeries(plot.GetTimeAxis(), axis, liveData);
                                    liveSeries.SetTitle(title);
                                    liveSeries.SetColor(color);
                                    liveSeries.SetMargins(margins);
                                    plot.AddSeries(liveSeries);
                                    dualProvider.AddSeries(liveSeries);
                                }
                                plot.GetItems().MoveBefore(liveSeries, pointSeries);
                            }
                            else if (liveSeries != null)
                            {
                                plot.RemoveSeries(liveSeries);
                                dualProvider.RemoveSeries(liveSeries);
                            }
                        }
                    }
                }
                else
                {
                    LineSeries[] seriesList = provider.GetSeries(descriptor.PlotType);
                    for (int j = 0; j < seriesList.Length; j++)
                    {
                        plot.RemoveSeries(seriesList[j]);
                        provider.RemoveSeries(seriesList[j]);
                    }
                }
            }
            RemoveUnusedAxes();
            plot.Redraw(true);
        }

        /// <summary>
        /// Does not open a batch itself. Callers such as ShowLiveValues wrap it in one.
        /// </summary>
        private void UpdateAllPlotSeries()
        {
            foreach (ManagedTypePlot typePlot in typePlots.Values)
            {
                UpdatePlotSeries(typePlot, false);
            }
            foreach (UnmanagedResourcePlot resourcePlot in resourcePlots.Values)
            {
                UpdatePlotSeries(resourcePlot, false);
            }
        }

        /// <summary>
        /// Adds a plot for a managed type, backed by three providers built from the type's
        /// statistics node. It is stored in typePlots under the type, replacing any entry already
        /// held there, and its series are built at once.
        /// </summary>
        private void AddManagedType(ManagedType type)
        {
            plotView.HasTypeSeries = true;
            ManagedTypeNode node = sessionData.GetTypeNode(type);
            Color color = GetNextSeriesColor();
            PlotSeriesInfo info = plotView.AddSeriesInfo(nameFormatter.GetNestedName(type), GetNextSeriesColor());
            ManagedTypePlot typePlot = new ManagedTypePlot(node, info, color);
            typePlots[type] = typePlot;
            UpdatePlotSeries(typePlot, false);
        }

        /// <summary>
        /// Removes every series of a plot for all descriptors, skipping null providers. The plot's
        /// series info in the view is left for the caller to remove.
        /// </summary>
        private void RemoveAllPlotSeries(PlotSourceBase plotSource)
        {
            for (int i = 0; i < TypePlotDescriptors.Length; i++)
            {
                PlotDescriptor descriptor = TypePlotDescriptors[i];
                SeriesProvider provider = plotSource.GetSourceForType(descriptor.PlotType);
                if (provider != null)
                {
                    LineSeries[] seriesList = provider.GetSeries(descriptor.PlotType);
                    for (int j = 0; j < seriesList.Length; j++)
                    {
                        plotView.Plot.RemoveSeries(seriesList[j]);
                        provider.RemoveSeries(seriesList[j]);
                    }
                }
            }
        }

        /// <summary>
        /// Unknown types are ignored. After removal, HasTypeSeries is recomputed so it turns false
        /// once no type or resource plots remain.
        /// </summary>
        private void RemoveManagedType(ManagedType type)
        {
            ManagedTypePlot typePlot;
            if (typePlots.TryGetValue(type, out typePlot))
            {
                RemoveAllPlotSeries(typePlot);
                plotView.RemoveSeriesInfo(typePlot.SeriesInfo);
                typePlots.Remove(type);
                UpdateHasTypeSeries();
            }
        }

        private void UpdateHasTypeSeries()
        {
            plotView.HasTypeSeries = typePlots.Count != 0 || resourcePlots.Count != 0;
        }

        /// <summary>
        /// Same flow as AddManagedType, except that the provider takes the current real-time flag.
        /// OnRealTimeChanged keeps that flag up to date later.
        /// </summary>
        internal void AddUnmanagedResource(UnmanagedResource resource)
        {
            plotView.HasTypeSeries = true;
            UnmanagedResourceNode node = sessionData.GetResourceNode(resource);
            Color color = GetNextSeriesColor();
            PlotSeriesInfo info = plotView.AddSeriesInfo(resource.ResourceName, GetNextSeriesColor());
            UnmanagedResourcePlot resourcePlot = new UnmanagedResourcePlot(node, info, color, base.Context.RealTime.IsEnabled());
            resourcePlots[resource] = resourcePlot;
            UpdatePlotSeries(resourcePlot, false);
        }

        internal void RemoveUnmanagedResource(UnmanagedResource resource)
        {
            UnmanagedResourcePlot resourcePlot;
            if (resourcePlots.TryGetValue(resource, out resourcePlot))
            {
                RemoveAllPlotSeries(resourcePlot);
                plotView.RemoveSeriesInfo(resourcePlot.SeriesInfo);
                resourcePlots.Remove(resource);
                UpdateHasTypeSeries();
            }
        }

        /// <summary>
        /// Removes all type and resource plots in one batch and clears both dictionaries.
        /// HasTypeSeries is recomputed after the batch closes, which sets it to false.
        /// </summary>
        private void RemoveAllTypePlots()
        {
            BeginPlotUpdate();
            try
            {
                foreach (KeyValuePair<ManagedType, ManagedTypePlot> entry in typePlots)
                {
                    RemoveAllPlotSeries(entry.Value);
                    plotView.RemoveSeriesInfo(entry.Value.SeriesInfo);
                }
                typePlots.Clear();
                foreach (KeyValuePair<UnmanagedResource, UnmanagedResourcePlot> entry in resourcePlots)
                {
                    RemoveAllPlotSeries(entry.Value);
                    plotView.RemoveSeriesInfo(entry.Value.SeriesInfo);
                }
                resourcePlots.Clear();
            }
            finally
            {
                EndPlotUpdate();
            }
            UpdateHasTypeSeries();
        }

        private void OnPlotLayoutChanged(object sender, EventArgs e)
        {
            UpdateTotalsPlots(false);
        }

        /// <summary>
        /// TypePlotDescriptors use the per-type constructor, with flags in the order show in
        /// default mode, show in dispose mode, and selected by default. The unmanaged totals
        /// descriptors use the short constructor, so they show in both modes and are not selected
        /// by default. SeriesColors holds the nine colors GetNextSeriesColor cycles through.
        /// </summary>
        static ProfilerSessionView()
        {
            TypePlotDescriptors = new PlotDescriptor[] {
                new PlotDescriptor("Total instances", "Instances", RealTimePlotType.TotalInstances, true, true, true),
                new PlotDescriptor("Live instances", "Instances", RealTimePlotType.LiveInstances, true, true, false),
                new PlotDescriptor("Total bytes", "Bytes", RealTimePlotType.TotalBytes, true, false, true),
                new PlotDescriptor("Live bytes", "Bytes", RealTimePlotType.LiveBytes, true, false, false),
                new PlotDescriptor("Allocs/sec", "Allocs/sec", RealTimePlotType.AllocsPerSec, true, false, false),
                new PlotDescriptor("Bytes/sec", "Bytes/sec", RealTimePlotType.BytesPerSec, true, false, false),
                new PlotDescriptor("Disposed instances", "Instances", PlotKind.Managed, RealTimePlotType.DisposedInstances, false, true, true),
                new PlotDescriptor("Undisposed instances", "Instances", PlotKind.Managed, RealTimePlotType.UndisposedInstances, false, true, true)};
            TotalsPlotDescriptors = new PlotDescriptor[] {
                new PlotDescriptor("Total managed instances", "Instances", PlotKind.Managed, RealTimePlotType.TotalInstances, true, true, true),
                new PlotDescriptor("Live managed instances", "Instances", PlotKind.Managed, RealTimePlotType.LiveInstances, true, true, false),
                new PlotDescriptor("Total managed bytes", "Bytes", PlotKind.Managed, RealTimePlotType.TotalBytes, true, false, true),
                new PlotDescriptor("Live managed bytes", "Bytes", PlotKind.Managed, RealTimePlotType.LiveBytes, true, false, false),
                new PlotDescriptor("Managed allocs/sec", "Allocs/sec", PlotKind.Managed, RealTimePlotType.AllocsPerSec, true, false, false),
                new PlotDescriptor("Managed bytes/sec", "Bytes/sec", PlotKind.Managed, RealTimePlotType.BytesPerSec, true, false, false),
                new PlotDescriptor("Disposed instances", "Instances", PlotKind.Managed, RealTimePlotType.DisposedInstances, false, true, true),
                new PlotDescriptor("Undisposed instances", "Instances", PlotKind.Managed, RealTimePlotType.UndisposedInstances, false, true, true),
                new PlotDescriptor("Gen #0 GCs", "", PlotKind.Managed, RealTimePlotType.Gen0Collections, true, true, false),
                new PlotDescriptor("Gen #1 GCs", "", PlotKind.Managed, RealTimePlotType.Gen1Collections, true, true, false),
                new PlotDescriptor("Gen #2 GCs", "", PlotKind.Managed, RealTimePlotType.Gen2Collections, true, true, false),
                new PlotDescriptor("Root references", "", PlotKind.Managed, RealTimePlotType.RootReferences, true, true, false),
                new PlotDescriptor("Non-null root references", "", PlotKind.Managed, RealTimePlotType.NonNullRootReferences, true, true, false),
                new PlotDescriptor("Instance references", "", PlotKind.Managed, RealTimePlotType.InstanceReferences, true, true, false),
                new PlotDescriptor("Bytes moved", "Bytes", PlotKind.Managed, RealTimePlotType.BytesMoved, true, true, false),
                new PlotDescriptor("Total resource instances", "Instances", PlotKind.Unmanaged, RealTimePlotType.TotalInstances),
                new PlotDescriptor("Total resource bytes", "Bytes", PlotKind.Unmanaged, RealTimePlotType.TotalBytes),
                new PlotDescriptor("Resource allocs/sec", "Allocs/sec", PlotKind.Unmanaged, RealTimePlotType.AllocsPerSec),
                new PlotDescriptor("Resource bytes/sec", "Bytes/sec", PlotKind.Unmanaged, RealTimePlotType.BytesPerSec)};
            SeriesColors = new Color[] {
                Color.Green, Color.Yellow, Color.Magenta, Color.Cyan, Color.Pink,
                Color.Gray, Color.DarkGray, Color.Turquoise, Color.YellowGreen};
        }

        /// <summary>
        /// Describes one plottable metric: its legend title, the title of the value axis it shares,
        /// the kind of source it belongs to, and flags for which display mode shows it.
        /// </summary>
        private sealed class PlotDescriptor
        {
            internal readonly string Title;
            internal readonly string AxisTitle;
            internal readonly bool ShowInDefaultMode;
            internal readonly bool ShowInDisposeMode;
            internal readonly PlotKind Kind;
            internal readonly RealTimePlotType PlotType;
            internal readonly bool IsSelectedByDefault;

            internal PlotDescriptor(string title, string axisTitle, PlotKind kind, RealTimePlotType plotType, bool showInDefaultMode, bool showInDisposeMode, bool isSelectedByDefault)
            {
                Title = title;
                AxisTitle = axisTitle;
                ShowInDefaultMode = showInDefaultMode;
                ShowInDisposeMode = showInDisposeMode;
                Kind = kind;
                PlotType = plotType;
                IsSelectedByDefault = isSelectedByDefault;
            }

            internal PlotDescriptor(string title, string axisTitle, PlotKind kind, RealTimePlotType plotType)
                : this(title, axisTitle, kind, plotType, true, true, false)
            {
            }

            internal PlotDescriptor(string title, string axisTitle, RealTimePlotType plotType, bool showInDefaultMode, bool showInDisposeMode, bool isSelectedByDefault)
                : this(title, axisTitle, PlotKind.PerType, plotType, showInDefaultMode, showInDisposeMode, isSelectedByDefault)
            {
            }

            /// <summary>
            /// True for the four metrics that UpdatePlotSeries and GetTotalsProvider route to the
            /// primary or totals provider.
            /// </summary>
            internal bool IsCumulative
            {
                get
                {
                    switch (PlotType)
                    {
                        case RealTimePlotType.TotalInstances:
                        case RealTimePlotType.TotalBytes:
                        case RealTimePlotType.AllocsPerSec:
                        case RealTimePlotType.BytesPerSec:
                            return true;
                        default:
                            return false;
                    }
                }
            }
        }

        /// <summary>
        /// Holds the providers behind one type or resource plot, along with its color, view series
        /// info and display name. Any of the three providers may be null, and callers treat a null
        /// provider as a metric that does not exist.
        /// </summary>
        private class PlotSourceBase
        {
            private readonly SimpleSeriesProvider primarySource;
            private readonly DualSeriesProvider undisposedSource;
            private readonly DualSeriesProvider liveSource;
            private readonly Color seriesColor;
            private readonly PlotSeriesInfo seriesInfo;
            internal readonly string Name;

            protected PlotSourceBase(StatisticsNode node, PlotSeriesInfo info, Color color, SimpleSeriesProvider primary, DualSeriesProvider undisposed, DualSeriesProvider live)
            {
                primarySource = primary;
                undisposedSource = undisposed;
                liveSource = live;
                seriesColor = color;
                seriesInfo = info;
                Name = node.DisplayName;
            }

            internal Color SeriesColor
            {
                get
                {
                    return seriesColor;
                }
            }

            internal PlotSeriesInfo SeriesInfo
            {
                get
                {
                    return seriesInfo;
                }
            }

            /// <summary>
            /// Uses &amp;= rather than &amp;&amp;, so IsReady is called on every non-null provider
            /// even after one returns false. A plot with no providers counts as ready.
            /// </summary>
            internal bool AllSourcesReady()
            {
                bool ready = true;
                if (primarySource != null)
                {
                    ready &= primarySource.IsReady();
                }
                if (undisposedSource != null)
                {
                    ready &= undisposedSource.IsReady();
                }
                if (liveSource != null)
                {
                    ready &= liveSource.IsReady();
                }
                return ready;
            }

            internal SimpleSeriesProvider PrimarySource
            {
                get
                {
                    return primarySource;
                }
            }

            /// <summary>
            /// Cumulative types go to the primary provider, undisposed types to the undisposed
            /// provider, and live and disposed types to the live provider. Any other type, such as
            /// a GC statistic, throws.
            /// </summary>
            internal SeriesProvider GetSourceForType(RealTimePlotType realTimePlotType)
            {
                switch (realTimePlotType)
                {
                    case RealTimePlotType.TotalInstances:
                    case RealTimePlotType.TotalBytes:
                    case RealTimePlotType.AllocsPerSec:
                    case RealTimePlotType.BytesPerSec:
                        return primarySource;
                    case RealTimePlotType.UndisposedInstances:
                    case RealTimePlotType.UndisposedBytes:
                        return undisposedSource;
                    case RealTimePlotType.LiveInstances:
                    case RealTimePlotType.LiveBytes:
                    case RealTimePlotType.DisposedInstances:
                        return liveSource;
                    default:
                        throw new ArgumentException("realTimePlotType", "realTimePlotType");
                }
            }
        }

        /// <summary>
        /// IsDisposable is read once from the node's type at construction. Dispose-mode filtering
        /// in UpdatePlotSeries and RefreshAllPlots depends on it.
        /// </summary>
        private sealed class ManagedTypePlot : PlotSourceBase
        {
            internal readonly bool IsDisposable;

            internal ManagedTypePlot(ManagedTypeNode node, PlotSeriesInfo info, Color color)
                : base(node, info, color, new TypeTotalsProvider(node), new TypeUndisposedProvider(node), new TypeLiveProvider(node))
            {
                IsDisposable = node.Type.IsDisposable;
            }
        }

        /// <summary>
        /// Only a primary provider is supplied, so a resource plot never has undisposed, live or
        /// disposed series.
        /// </summary>
        private sealed class UnmanagedResourcePlot : PlotSourceBase
        {
            internal UnmanagedResourcePlot(UnmanagedResourceNode node, PlotSeriesInfo info, Color color, bool realTime)
                : base(node, info, color, new ResourceTotalsProvider(node, realTime), null, null)
            {
            }
        }

        /// <summary>
        /// Plot data holding a single value. Setting Value notifies the plot, so a series drawn
        /// from it is redrawn at the new value.
        /// </summary>
        private sealed class FixedValueSeries : PlotData
        {
            private double value;

            internal FixedValueSeries(double value)
            {
                this.value = value;
            }

            internal double Value
            {
                get
                {
                    return value;
                }
                set
                {
                    this.value = value;
                    base.NotifyChanged();
                }
            }

            /// <summary>
            /// Two segment styles are returned. The second is a horizontal line and the first keeps
            /// the default value.
            /// </summary>
            public override SegmentStyle[] GetSegmentStyles()
            {
                SegmentStyle[] styles = new SegmentStyle[2];
                styles[1] = SegmentStyle.HorizontalLine;
                return styles;
            }

            public override int GetSeriesCount()
            {
                return 1;
            }
        }

        /// <summary>
        /// Scales byte values to a larger unit from the given unit list. The list must hold at
        /// least one unit, since units[0] is always reachable.
        /// </summary>
        private sealed class SizeUnitFormatter : IValueFormatter
        {
            private readonly string[] units;

            internal SizeUnitFormatter(string[] units)
            {
                this.units = units;
            }

            /// <summary>
            /// Divides by 1024 while the value is above 10240 and a larger unit remains. For
            /// example, 5,000,000 becomes 4882.8 after one step, which stops the loop, giving scale
            /// 1/1024 and units[1]. A value of exactly 10240 stays in units[0]. The format and unit
            /// arguments are not used.
            /// </summary>
            public ScaledUnit FormatValue(double value, string format, string unit)
            {
                int unitIndex = 0;
                double scale = 1d;
                while (value > 10240d && unitIndex < units.Length - 1)
                {
                    unitIndex++;
                    value /= 1024d;
                    scale /= 1024d;
                }
                return new ScaledUnit(scale, units[unitIndex], null);
            }
        }
    }

    internal sealed partial class SessionSummaryController : PresenterBase, ISummaryPresenter, IPresenterSource, IDisposable
    {
        /// <summary>
        /// The node list is loaded into the bag before the bag becomes the grid's data source, so
        /// the grid binds to filled rows. Three session events are then subscribed, and Dispose
        /// undoes them.
        /// </summary>
        internal SessionSummaryController(ProfilerForm form, TypeSummaryGrid summaryGrid, IPresenterHost host)
            : base(form.Context, host)
        {
            sessionData = form.SessionData;
            summaryView = summaryGrid;
            this.propertyBag = new ObjectPropertyBag(form);
            this.RefreshNodes();
            summaryView.DataSource = this.propertyBag;
            sessionData.SessionRestarted += new EventHandler(OnSessionRestarted);
            sessionData.DataAdded += new DataAddedEventHandler(OnDataAdded);
            sessionData.SessionCleared += new EventHandler(OnSessionCleared);
        }

        private void OnSessionCleared(object sender, EventArgs e)
        {
            this.RefreshNodes();
        }

        /// <summary>
        /// New data is passed to the grid together with the current nodes for an incremental
        /// update. Clear and restart reload the whole node list instead.
        /// </summary>
        private void OnDataAdded(object sender, DataAddedEventArgs e)
        {
            summaryView.UpdateData(sessionData.Nodes, e.Data);
        }

        private void OnSessionRestarted(object sender, EventArgs e)
        {
            this.RefreshNodes();
        }

        /// <summary>
        /// Unsubscribes with new delegates for the same instance methods. Delegate equality matches
        /// these to the ones added in the constructor.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            sessionData.SessionRestarted -= new EventHandler(OnSessionRestarted);
            sessionData.DataAdded -= new DataAddedEventHandler(OnDataAdded);
            sessionData.SessionCleared -= new EventHandler(OnSessionCleared);
        }

        protected internal override void ResetPlotState()
        {
            base.ResetPlotState();
        }

        private void RefreshNodes()
        {
            this.propertyBag.SetItems(sessionData.Nodes);
        }
    }

    /// <summary>
    /// Binding list over statistics nodes with twelve fixed columns. Collect is the only column
    /// that can be written.
    /// </summary>
    internal sealed class ObjectPropertyBag : InstanceBindingList
    {
        private static Property[] allocPlotApis = new Property[12]{
            new Property("IsResource", typeof(bool)),
            new Property("Collect", typeof (bool), false),
            new Property("Namespace", typeof (string)),
            new Property("Name", typeof (string)),
            new Property("TotalInstancesCount", typeof (int)),
            new Property("LiveInstancesCount", typeof (int)),
            new Property("TotalBytesCount", typeof (long)),
            new Property("LiveBytesCount", typeof (long)),
            new Property("AllocsPerSec", typeof (double)),
            new Property("BytesPerSec", typeof (double)),
            new Property("DisposedInstancesCount", typeof (int)),
            new Property("UndisposedInstancesCount", typeof (int))};

        private ProfilerForm theForm;
        private RealTimeSettings allocAccess;

        internal ObjectPropertyBag(ProfilerForm form)
            : base(allocPlotApis)
        {
            theForm = form;
            allocAccess = theForm.Context.RealTime;
        }

        /// <summary>
        /// The real-time flag is read on every call, so grid values follow the current mode without
        /// rebinding. The instance must be a StatisticsNode, or the cast throws.
        /// </summary>
        public override object GetValue(object instance, string memberName)
        {

            StatisticsNode node = (StatisticsNode)instance;

            bool realTime = allocAccess.IsEnabled();

            return node.GetFieldValue(memberName, true, realTime);

        }

        /// <summary>
        /// Only Collect can be set. It updates the node flag, then asks the form to show or remove
        /// the matching managed type or unmanaged resource plot. Any other node kind only has its
        /// flag changed. Writing any other column throws InvalidOperationException.
        /// </summary>
        protected override void DoSetValue(object instance, string memberName, object value)
        {

            if (memberName == "Collect")
            {

                StatisticsNode node = (StatisticsNode)instance;

                node.Collect = (bool)value;

                if (node is ManagedTypeNode)
                {
                    if ((bool)value)
                        theForm.DisplayManagedType(((ManagedTypeNode)node).Type);
                    else
                        theForm.RemoveManagedType(((ManagedTypeNode)node).Type);


                }
                else if (node is UnmanagedResourceNode)
                {
                    if ((bool)value)
                        theForm.DisplayResource(((UnmanagedResourceNode)node).Resource);
                    else
                        theForm.RemoveResource(((UnmanagedResourceNode)node).Resource);
                }
            }
            else
                throw new InvalidOperationException("The field '" + memberName + "' is readonly.");

        }

    }
}
