/*
 * Turns the profiler's real-time statistics into chart series, annotations and axis settings on a
 * view model. It draws a fixed set of summary plots, plus per-type and per-resource plots for
 * collected entries. Events from the data provider, the view model, plot selectors and presenter
 * settings all lead into UpdateChangedRealTimeData, UpdateSummaryPlots and UpdateCollectedPlots,
 * which create or remove series through plotter objects. Series are added and removed in batches:
 * BeginPlotUpdate copies the view model's curves into activeSeries, nested calls edit that list,
 * and the outermost EndPlotUpdate publishes it back and works out which Y axes to show. Selector
 * visibility and enabling follow the dispose field set and whether full instance tracking is
 * available.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.Annotations;
using DevExpress.Data;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using GaltaVan;
using GaltaVan.Charts;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.RealTime.ViewModels;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Threading;
using GaltaVan.Drawing;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    internal sealed class RealTimeGraphPresenter : DetailsPresenterBase, IRealTimeGraphPresenter
    {
        /// <summary>
        /// Plot choices offered for each collected type or resource. Array order sets selector
        /// order and, through collectedPlotIndex in UpdateCollectedPlots, the tint step each plot
        /// of a set is drawn with. GraphInstanceSet.GetPlotter maps every plot type listed here, so
        /// this table never reaches its throwing default.
        /// </summary>
        internal static readonly PlotInfo[] InstanceSetPlots = new PlotInfo[] {
            new PlotInfo("Total instances", "Instances", RealTimePlotType.TotalInstances, true, true, true, false, PlotUpdate.Delta),
            new PlotInfo("Live instances", "Instances", RealTimePlotType.LiveInstances, true, true, false, false, PlotUpdate.GC),
            new PlotInfo("Total bytes", "Bytes", RealTimePlotType.TotalBytes, true, false, true, false, PlotUpdate.Delta) {IsDefault = true},
            new PlotInfo("Live bytes","Bytes", RealTimePlotType.LiveBytes, true, false, false, false, PlotUpdate.GC) {IsDefault = true},
            new PlotInfo("Allocs/sec", "InstancesPerSec", RealTimePlotType.AllocsPerSec, true, false, false, true, PlotUpdate.Delta),
            new PlotInfo("Bytes/sec","BytesPerSec", RealTimePlotType.BytesPerSec, true, false, false, false, PlotUpdate.Delta),
            new PlotInfo("Disposed instances","Instances", RealTimePlotKind.Managed, RealTimePlotType.DisposedInstances, false, true, true, true,PlotUpdate.Delta),
            new PlotInfo("Undisposed instances","Instances", RealTimePlotKind.Managed, RealTimePlotType.UndisposedInstances,false, true, true, false,PlotUpdate.GC),
        };

        /// <summary>
        /// Summary plot choices; entry i matches summaryPlotSelectors[i]. Fifteen entries are
        /// managed and four are resource. With fifteen SummaryPlotColors, no managed color repeats,
        /// and the resource selectors take the first four colors.
        /// </summary>
        private static readonly PlotInfo[] SummaryPlots = new PlotInfo[]
        {
            new PlotInfo("Total managed instances","Instances", RealTimePlotKind.Managed, RealTimePlotType.TotalInstances, true, true, true, false, PlotUpdate.Delta),
            new PlotInfo("Live managed instances","Instances", RealTimePlotKind.Managed, RealTimePlotType.LiveInstances, true, true, false, false, PlotUpdate.GC),
            new PlotInfo("Total managed bytes","Bytes", RealTimePlotKind.Managed, RealTimePlotType.TotalBytes, true, false, true, false, PlotUpdate.Delta) {IsDefault = true},
            new PlotInfo("Live managed bytes","Bytes", RealTimePlotKind.Managed, RealTimePlotType.LiveBytes, true, false, false, false, PlotUpdate.GC) {IsDefault = true},
            new PlotInfo("Managed allocs/sec","InstancesPerSec", RealTimePlotKind.Managed, RealTimePlotType.AllocsPerSec, true, false, false, true, PlotUpdate.Delta),
            new PlotInfo("Managed bytes/sec","BytesPerSec", RealTimePlotKind.Managed, RealTimePlotType.BytesPerSec, true, false, false, false, PlotUpdate.Delta),
            new PlotInfo("Disposed instances","Instances", RealTimePlotKind.Managed, RealTimePlotType.DisposedInstances, false, true, true, true,PlotUpdate.Delta),
            new PlotInfo("Undisposed instances","Instances", RealTimePlotKind.Managed, RealTimePlotType.UndisposedInstances,false, true, true, false,PlotUpdate.GC),
            new PlotInfo("Gen #0 GCs","Count", RealTimePlotKind.Managed, RealTimePlotType.Gen0GCs, true, true, false, true,PlotUpdate.GC),
            new PlotInfo("Gen #1 GCs","Count", RealTimePlotKind.Managed, RealTimePlotType.Gen1GCs, true, true, false, false,PlotUpdate.GC),
            new PlotInfo("Gen #2 GCs","Count", RealTimePlotKind.Managed, RealTimePlotType.Gen2GCs, true, true, false, false,PlotUpdate.GC),
            new PlotInfo("Root references","Count", RealTimePlotKind.Managed, RealTimePlotType.RootReferences, true, true, false, true,PlotUpdate.GC),
            new PlotInfo("Non-null root references","Count", RealTimePlotKind.Managed, RealTimePlotType.NonNullRootReferences, true, true, false, false,PlotUpdate.GC),
            new PlotInfo("Instance references","Count", RealTimePlotKind.Managed, RealTimePlotType.InstanceReferences, true, true, false, false,PlotUpdate.GC),
            new PlotInfo("Bytes moved","Bytes", RealTimePlotKind.Managed, RealTimePlotType.MovedBytes, true, true, false, false,PlotUpdate.GC),
            new PlotInfo("Total resource instances","Instances", RealTimePlotKind.Resource, RealTimePlotType.TotalInstances, false, PlotUpdate.Delta) ,
            new PlotInfo("Total resource bytes","Bytes", RealTimePlotKind.Resource, RealTimePlotType.TotalBytes, false,PlotUpdate.Delta),
            new PlotInfo("Resource allocs/sec","InstancesPerSec", RealTimePlotKind.Resource, RealTimePlotType.AllocsPerSec, false,PlotUpdate.Delta),
            new PlotInfo("Resource bytes/sec","BytesPerSec", RealTimePlotKind.Resource, RealTimePlotType.BytesPerSec, false,PlotUpdate.Delta),
        };

        /// <summary>
        /// Base colors given to collected types and resources by FindColor, least-used first. Each
        /// plot of a set is then lightened from its base color by GetClassPlotColor.
        /// </summary>
        private static readonly Color[] ClassPlotColors = new Color[] {
            Color.FromRgb( 0xe4, 0x1a, 0x1c),
            Color.FromRgb( 0x37, 0x7e, 0xb8),
            Color.FromRgb( 0x4d, 0xaf, 0x4a),
            Color.FromRgb( 0x98, 0x4e, 0xa3),
            Color.FromRgb( 0xff, 0x7f, 0x00),
            Color.FromRgb( 0xa6, 0x56, 0x28),
            Color.FromRgb( 0xf7, 0x81, 0xbf),
        };

        private const int MaxClassColorSteps = 6;

        /// <summary>
        /// Summary selector colors, taken in order and wrapped by modulo in InitPlotSelectors.
        /// </summary>
        private static readonly Color[] SummaryPlotColors = new Color[] {
            Color.FromRgb( 0xbd, 0x00, 0x26),
            Color.FromRgb( 0xf0, 0x3b, 0x20),
            Color.FromRgb( 0xfd, 0x8d, 0x3c),
            Color.FromRgb( 0xfe, 0xcc, 0x5c),
            Color.FromRgb( 0x00, 0x6d, 0x2c),
            Color.FromRgb( 0x2c, 0xa2, 0x5f),
            Color.FromRgb( 0x7a, 0x01, 0x77),
            Color.FromRgb( 0xc5, 0x1b, 0x8a),
            Color.FromRgb( 0x04, 0x5a, 0x8d),
            Color.FromRgb( 0x2b, 0x8c, 0xbe),
            Color.FromRgb( 0x74, 0xa9, 0xcf),
            Color.FromRgb( 0xa6, 0x36, 0x03),
            Color.FromRgb( 0xe6, 0x55, 0x0d),
            Color.FromRgb( 0xfd, 0x8d, 0x3c),
            Color.FromRgb( 0xfd, 0xbe, 0x85),
        };

        /// <summary>
        /// One selector per SummaryPlots entry at the same index. They are built in
        /// InitPlotSelectors before the constructor's first UpdateAllPlotsAndState call reads them.
        /// </summary>
        private RealTimePlotSelector[] summaryPlotSelectors;

        private readonly RealTimeGraphViewModel viewModel;
        /// <summary>
        /// Working copy of the chart's curves, non-null only while an update batch is open.
        /// AddChart and RemoveChart edit it, and the outermost EndPlotUpdate publishes it to
        /// viewModel.Curves.
        /// </summary>
        private List<ChartSeriesInfo> activeSeries;
        /// <summary>
        /// True when the presenter settings use the dispose field set. Drives selector visibility,
        /// enabling, and which collected plots are included.
        /// </summary>
        private bool m_showDisposeInfo;
        private CombinedRealTimeDataProvider m_dataProvider;
        private readonly int[] colorsUseCount = new int[ClassPlotColors.Length];
        private TypeSummaryFullGcPlotter m_summaryFullGcPlotter;
        private TypeSummaryGcPlotter m_summaryGcPlotter;
        private TypeSummaryDeltaPlotter m_summaryDeltaPlotter;
        private RuntimeGcPlotter m_runtimeGcPlotter;
        private RuntimeFullGcPlotter m_runtimeFullGcPlotter;
        /// <summary>
        /// GC event series currently in activeSeries, in the same order as the first entries of
        /// that list. UpdateChangedRealTimeData calls UpdateData on each one.
        /// </summary>
        private readonly List<GcEventDataSeries> gcEventSeries = new List<GcEventDataSeries>();
        private ResourceSummaryDeltaPlotter m_summaryResourceDeltaPlotter;

        /// <summary>
        /// Collected managed types and unmanaged resources now plotted, kept in step with the
        /// provider's collected sets by SyncCollectedEntries.
        /// </summary>
        private Dictionary<ManagedType, GraphType> m_collectedTypes = new Dictionary<ManagedType, GraphType>();
        private Dictionary<UnmanagedResource, GraphResource> m_collectedResources = new Dictionary<UnmanagedResource, GraphResource>();

        /// <summary>
        /// The six summary plotters, listed so ClearPlot can remove all of their curves in one
        /// pass.
        /// </summary>
        IRealTimePlotter[] summaryPlotters;
        /// <summary>
        /// Nesting depth of BeginPlotUpdate/EndPlotUpdate. Only the step from 0 to 1 copies the
        /// curve list and only the step from 1 to 0 publishes it. SyncCollectedEntries and
        /// view_IncludeCommentsChanged do nothing while it is non-zero.
        /// </summary>
        private int m_plotUpdateCount = 0;

        internal RealTimeGraphPresenter(RealTimePresenter owner, RealTimeGraphViewModel viewModel)
            : base(owner,viewModel)
        {
            ArgumentChecker.NotNull(owner, nameof(owner));
            ArgumentChecker.NotNull(viewModel, nameof(viewModel));

            // The buffer provider supplies every event source and statistics object used below.
            // The plotters are built once here from its statistics and are not replaced anywhere
            // else in this class.
            this.m_dataProvider = owner.BufferProvider;
            this.viewModel = viewModel;

            PresenterSettings.AssociateMemoryChanged += PresenterSettings_AssociateMemoryChanged;
            this.m_dataProvider.RealTimeDataUpdated +=new CombinedRealTimeDataChangedEventHandler(dataProvider_RealTimeDataUpdated);
            m_dataProvider.RealTimeDataChanged += dataProvider_RealTimeDataChanged;
            m_dataProvider.RealTimeBuffersChanged += dataProvider_RealTimeBuffersChanged;
            m_dataProvider.ExecutionContextFilterChanged += dataProvider_ExecutionContextFilterChanged;
            m_dataProvider.RealTimeCommentAdded += dataProvider_RealTimeCommentAdded;
            m_dataProvider.CollectedEntriesChanged += dataProvider_CollectedEntriesChanged;

            RealTimeManagedStatistics managedStatistics = m_dataProvider.ManagedStatistics;
            m_summaryDeltaPlotter = new TypeSummaryDeltaPlotter(managedStatistics);
            m_summaryFullGcPlotter = new TypeSummaryFullGcPlotter(managedStatistics);
            m_summaryGcPlotter = new TypeSummaryGcPlotter(managedStatistics);
            m_runtimeGcPlotter = new RuntimeGcPlotter(m_dataProvider.RuntimeStatistics);
            m_runtimeFullGcPlotter = new RuntimeFullGcPlotter(m_dataProvider.RuntimeStatistics);
            m_summaryResourceDeltaPlotter = new ResourceSummaryDeltaPlotter(m_dataProvider.ResourceStatistics, PresenterSettings.AssociateMemory);

            summaryPlotters = new IRealTimePlotter[] {
                m_summaryDeltaPlotter,
                m_summaryFullGcPlotter,
                m_summaryGcPlotter,
                m_runtimeGcPlotter,
                m_runtimeFullGcPlotter,
                m_summaryResourceDeltaPlotter,
            };

            // The handlers this triggers call DataChanged on every summary plotter, so the
            // plotters above must exist first.
            viewModel.PropertyChanged += viewModel_PropertyChanged;

            InitCommandMappings();

            // Selectors must exist before UpdateAllPlotsAndState, which iterates
            // summaryPlotSelectors and InstanceSetPlotSelectors. Passing true then selects the
            // enabled IsDefault plots, which are the total and live byte plots.
            InitPlotSelectors();

            UpdateAllPlotsAndState(true);

            // Starts with the time marker shown. resetPosition true clears any stored marker
            // position when data exists, as UpdateTimeMarker(bool) decides.
            AddTimeSelector(true);
        }

        void viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these four view-model properties trigger presenter work; other property changes
            // are ignored.
            switch (e.PropertyName)
            {
                case nameof(RealTimeGraphViewModel.ConnectGC) :
                    OnConnectGCChanged();
                    break;
                case nameof(RealTimeGraphViewModel.TimeMarker):
                    UpdateTimeMarker();
                    break;

                case nameof(RealTimeGraphViewModel.TimeMarkerVisible):
                    // The stored position is first checked against the current data range, kept if
                    // still inside it and cleared otherwise. Only then is it pushed to the
                    // provider, so an out-of-range position from before the marker was hidden is
                    // never applied.
                    UpdateTimeMarker(false);
                    UpdateTimeMarker();
                    break;

                // UpdateChangedRealTimeData polls every plotter and rebuilds the plots whose
                // DataChanged result calls for it.
                case nameof(RealTimeGraphViewModel.AveragingTime):
                    UpdateChangedRealTimeData();
                    break;
            }
        }

        private void UpdateTimeMarker()
        {
            // A hidden marker sets the provider's Time to null rather than leaving the last value
            // in place.
            if (viewModel.TimeMarkerVisible)
                m_dataProvider.Time = viewModel.TimeMarker;
            else
                m_dataProvider.Time = null;
        }

        private void OnConnectGCChanged()
        {
            // ConnectGCs controls HasConnection on GC series and whether the full-GC digital-line
            // series exist. Summary and collected plots are therefore re-walked in one batch.
            // forceUpdate is false, so existing series are reused and only those flags and the
            // full-GC series change.
            UpdateChangedRealTimeData();

            BeginPlotUpdate();

            try
            {
                UpdateSummaryPlots(false);
                UpdateAllCollectedPlots();
                viewModel.UpdateAveragingTime();
            }
            finally
            {
                EndPlotUpdate();
            }
        }

        private void InitCommandMappings()
        {
            // Starting hides the time marker. Pausing shows it again without resetting its
            // position, so it stays where it was if that still lies inside the data.
            viewModel.StartCommand = new DelegateCommand(() =>
            {
                RemoveTimeSelector();
            });

            viewModel.PauseCommand = new DelegateCommand(() =>
            {
                AddTimeSelector(false);
            });
        }

        private void InitPlotSelectors()
        {
            this.summaryPlotSelectors = new RealTimePlotSelector[SummaryPlots.Length];

            // Separate counters so managed and resource selectors each begin at the first summary
            // color.
            int summaryColorIndex = 0;
            int summaryColorIndex2 = 0;

            List<RealTimePlotSelector> managedPlotSelectors = new List<RealTimePlotSelector>();
            List<RealTimePlotSelector> resourcePlotSelectors = new List<RealTimePlotSelector>();
            for (int i = 0; i < SummaryPlots.Length; ++i)
            {
                RealTimePlotSelector ps = new RealTimePlotSelector(viewModel, SummaryPlots[i]);
                
                if (ps.PlotInfo.plotKind == RealTimePlotKind.Managed)
                {
                    // Modulo wraps the palette; a sixteenth managed entry, for example, would
                    // reuse the first color.
                    ps.Color = SummaryPlotColors[summaryColorIndex % SummaryPlotColors.Length];
                    managedPlotSelectors.Add(ps);
                    summaryColorIndex += 1;
                }
                else
                {
                    ps.Color = SummaryPlotColors[summaryColorIndex2 % SummaryPlotColors.Length];
                    resourcePlotSelectors.Add(ps);
                    summaryColorIndex2 += 1;
                }
            

                // Every summary selector redraws all plots when its selection changes.
                ps.SelectedChanged += selector_SelectedChanged;

                summaryPlotSelectors[i] = ps;
            }

            // Instance-set selectors are shared by all collected types and resources;
            // UpdateCollectedPlots walks this one list for each set.
            viewModel.InstanceSetPlotSelectors = Array.ConvertAll(InstanceSetPlots, pi =>
            {
                RealTimePlotSelector ps = new RealTimePlotSelector(viewModel, pi);

                ps.SelectedChanged += selector_SelectedChanged;
                
                return ps;
            });

            // Comments and snapshots rebuild annotations from scratch (reset true), so deselecting
            // them drops their annotations. Toggling GC events only redoes the GC event series.
            viewModel.CommentsSelector.SelectedChanged += (s, e) => GenerateAnnotations(true);

            viewModel.SnapshotsSelector.SelectedChanged += (s, e) => GenerateAnnotations(true);

            viewModel.GcEventsSelector.SelectedChanged += (s, e) => UpdateGcEventPlots();

            viewModel.ManagedSummarySelectors = managedPlotSelectors;
            viewModel.UnmanagedSummarySelectors = resourcePlotSelectors;
        }

        /// <summary>
        /// Shared by summary, instance-set and collected-set selectors. It does a non-forced full
        /// redraw, so series for plots that stay selected are reused.
        /// </summary>
        private void selector_SelectedChanged(object sender, EventArgs e)
        {
            UpdateAllPlots();
        }

        private void PresenterSettings_AssociateMemoryChanged(object sender, EventArgs e)
        {
            // The flag goes to the summary resource plotter and to each collected resource. Their
            // curves are rebuilt with forceUpdate true, so existing series are recreated under the
            // new setting.
            this.BeginPlotUpdate();
            try
            {
                bool associateMemory = this.PresenterSettings.AssociateMemory;
                this.m_summaryResourceDeltaPlotter.AssociateMemory = associateMemory;
                UpdateSummaryPlots(true);
                foreach (GraphResource graphResource in this.m_collectedResources.Values)
                {
                    graphResource.AssociateMemory = associateMemory;
                    UpdateCollectedPlots(graphResource, true);
                }
            }
            finally
            {
                this.EndPlotUpdate();
            }
        }

        /// <summary>
        /// Pass-through to the view model; change notifications for ConnectGC are handled by the
        /// ConnectGC case of viewModel_PropertyChanged.
        /// </summary>
        public bool ConnectGCs
        { 
            get { return viewModel.ConnectGC; }
            set { viewModel.ConnectGC = value; }
        }

        /// <summary>
        /// Pass-through to the Y autoscale settings; no plots are rebuilt here.
        /// </summary>
        public bool IncludeZero
        {
            get { return viewModel.AutoscaleYSettings.IncludeZero; }
            set { viewModel.AutoscaleYSettings.IncludeZero = value; }
        }

        private void BeginPlotUpdate()
        {
            // Only the outermost call takes a copy of the chart's curves, so nested batches share
            // one working list.
            if (this.m_plotUpdateCount == 0)
            {
                this.activeSeries = new List<ChartSeriesInfo>(viewModel.Curves);
            }
            this.m_plotUpdateCount += 1;
        }

        private void EndPlotUpdate()
        {
            // Calls must pair with BeginPlotUpdate; every caller here does so through try/finally.
            // An unpaired call would leave the count below zero, and the publish step below would
            // not run again.
            this.m_plotUpdateCount -= 1;
            if (m_plotUpdateCount == 0)
            {
                RemoveUnusedAxes();
                // Hands the batch result to viewModel.Curves in one Set call. It then shows only
                // the Y axes used by at least one visible series, so a hidden series, such as an
                // unselected overview series, keeps no axis visible.
                viewModel.Curves.Set(this.activeSeries, true);
                var visibleAxes = new HashSet<string>();

                foreach (var s in activeSeries)
                {
                    if (!string.IsNullOrEmpty(s.YAxisId) && s.IsVisible)
                        visibleAxes.Add(s.YAxisId);
                }

                UpdateVisibleAxes(visibleAxes);
                this.activeSeries = null;
            }
        }

        protected internal override void PresenterSettingsChanged(PropertyChangedEventArgs e)
        {
            base.PresenterSettingsChanged(e);

			// Dispose columns are shown only for the dispose field set. This flag feeds the
			// visibility and enabled rules below.
			bool showDisposeInfo= this.PresenterSettings.FieldSet == FieldSet.Dispose;
			this.m_showDisposeInfo = showDisposeInfo;
            // false keeps the user's selections and only deselects plots that the new field set
            // disables.
            this.UpdateAllPlotsAndState(false);
        }

        protected internal override void SessionChanged(ProfilerSession oldSession)
        {
            base.SessionChanged(oldSession);

            // Moves the snapshot subscription from the old session file to the new one, so only
            // the current session's snapshots regenerate annotations.
            if (oldSession != null)
                oldSession.SessionFile.SnapshotsChanged -= SessionFile_SnapshotsChanged;

            ProfilerSession newSession = this.Session;
            if(newSession != null)
                newSession.SessionFile.SnapshotsChanged += SessionFile_SnapshotsChanged;

            // A new session clears the marker position when data exists, and the enabled default
            // plots are selected again.
            UpdateTimeMarker(true);

            UpdateAllPlotsAndState(true);
        }

        protected internal override void ProcessChanged()
        {
            base.ProcessChanged();

            ProfiledProcess process = this.Process;
            // Snapshot annotations are placed relative to the process start time, so the selector
            // is shown only when that time is known. With no process it is hidden.
            this.viewModel.SnapshotsSelector.Visible = process?.Header.ProcessStartTime != null;
        }

        private void SessionFile_SnapshotsChanged(object sender, EventArgs e)
        {
            GenerateAnnotations(true);
        }

        private void UpdateGcEventPlots()
        {
            BeginPlotUpdate();
            try
            {
                // Walks backwards because RemoveAt shifts later items. Every GC event series is
                // removed before the current runtimes are added again.
                for (int i = activeSeries.Count - 1; i >= 0; --i)
                {
                    GcEventDataSeries ds = activeSeries[i].DataSeries as GcEventDataSeries;
                    if (ds != null)
                        activeSeries.RemoveAt(i);
                }

                gcEventSeries.Clear();

                if (m_dataProvider.RealTimeData != null && viewModel.GcEventsSelector.Selected)
                {
                    foreach (RuntimeRealTimeData rrtd in m_dataProvider.RealTimeData.GetRuntimes())
                    {
                        // Runtimes excluded by the execution context filter get no series.
                        if (!m_dataProvider.ExecutionContextFilter.Include(rrtd.Runtime))
                            continue;

                        var gcEls = new GcEventDataSeries(rrtd);
                        var ds = new ChartSeriesInfo { DataSeries = gcEls, Color = viewModel.GcEventsSelector.Color };
                        gcEls.DataChanged();
                        
                        // Inserting at gcEventSeries.Count before the Add keeps the GC event
                        // series at the front of the curve list in runtime order. For three
                        // runtimes they land at indices 0, 1 and 2.
                        activeSeries.Insert(gcEventSeries.Count, ds);

                        gcEventSeries.Add(gcEls);
                    }
                }

            }
            finally
            {
                EndPlotUpdate();
            }
        }

        private void UpdateAllPlotsAndState(bool selectDefaultPlots)
        {
            // Plots that need full instance tracking are disabled when this is false.
            bool fullInstancesAvailable = this.HasFullInstanceTracking;
          
            BeginPlotUpdate();
            try
            {
                // Update summary plot selector's enabled state
                for (int i = 0; i < summaryPlotSelectors.Length; i++)
                {
                    RealTimePlotSelector ps = summaryPlotSelectors[i];
                    PlotInfo plotInfo = ps.PlotInfo;

                    // With the standard field set, a plot is visible when stdInclude is true or
                    // disposeInclude is false. With the dispose field set, it is visible when
                    // stdInclude is false or disposeInclude is true. So stdInclude true with
                    // disposeInclude false shows only in standard mode, the reverse shows only in
                    // dispose mode, and equal flags show in both.
                    bool visible = plotInfo.stdInclude != this.m_showDisposeInfo || plotInfo.disposeInclude == this.m_showDisposeInfo;

                    ps.Visible = visible;

                    ps.Enabled = visible && (!plotInfo.m_needFullInstanceTracking || fullInstancesAvailable);

                    // On reset, only enabled default plots are selected. Otherwise selections
                    // persist, except on selectors that have just become disabled.
                    if (selectDefaultPlots)
                        ps.Selected = plotInfo.IsDefault && ps.Enabled;
                    else
                        if (!ps.Enabled)
                        ps.Selected = false;
                }

                // Update plot selector's enabled state (not ones for graph types/resources)
                foreach (RealTimePlotSelector ps in viewModel.InstanceSetPlotSelectors)
                {
                    PlotInfo plotInfo = ps.PlotInfo;

                    // Same visibility and enabling rules as the summary loop above.
                    bool visible = plotInfo.stdInclude != this.m_showDisposeInfo || plotInfo.disposeInclude == this.m_showDisposeInfo;
                 
                    ps.Visible = visible;

                    ps.Enabled = visible && (!plotInfo.m_needFullInstanceTracking || fullInstancesAvailable);

                    if (selectDefaultPlots)
                        ps.Selected = plotInfo.IsDefault && ps.Enabled;
                    else
                        if (!ps.Enabled)
                        ps.Selected = false;
                }
				
				// Runs inside this batch, so the selection changes and the redraw are published as
				// one curve-list update.
				UpdateAllPlots();
            }
            finally
            {
                EndPlotUpdate();
            }
        }

        private void UpdateAllPlots()
        {
            UpdateChangedRealTimeData();

            BeginPlotUpdate();

            try
            {
                UpdateSummaryPlots(false);

                foreach (GraphType graphType in m_collectedTypes.Values)
                {
                    UpdateCollectedPlots(graphType, false);

                    // In dispose mode only disposable types keep an enabled selector; resource
                    // selectors are not touched here.
                    graphType.PlotSelector.Enabled = !this.m_showDisposeInfo || graphType.isDisposable;
                }

                foreach (GraphResource graphResource in m_collectedResources.Values)
                {
                    UpdateCollectedPlots(graphResource, false);
                }

                // GC event series are rebuilt on every full redraw.
                UpdateGcEventPlots();
                viewModel.UpdateAveragingTime();
            }
            finally
            {
                EndPlotUpdate();
            }
        }

        private void GenerateAnnotations(bool reset)
        {
            // When reset is false, existing annotations are reused by comparing their Tag with the
            // comment or snapshot object by reference, so only new items get new annotations. With
            // reset true every annotation is recreated.
            IList<AnnotationBase> existingAnnotations = null;
            if (!reset)
                existingAnnotations = viewModel.Annotations;

            List<AnnotationBase> newAnnotations = new List<AnnotationBase>();
            if(m_dataProvider != null)
            {
                IList<RealTimeComment> comments = m_dataProvider.Comments;
                if (comments != null && viewModel.CommentsSelector.Selected)
                {
                    // Comments are read while holding the real-time data's read lock.
                    using (m_dataProvider.RealTimeData.EnterRead())
                    {
                        foreach (RealTimeComment comment in comments)
                        {
                            AnnotationBase ann = existingAnnotations?.FirstOrDefault(a => a.Tag == comment);
                            if (ann == null)
                                ann = CreateCommentAnnotation(comment);

                            newAnnotations.Add(ann);
                        }
                    }
                }
            }

            if (viewModel.SnapshotsSelector.Selected)
            {
                // Add snapshots
                ProfilerSession session = this.Session;
                ProfiledProcess process = this.Process;
                if (session != null && process != null)
                {
                    DateTime? startDate = process.Header.ProcessStartTime;
                    if (startDate != null)
                    {
                        // Only snapshots that include this process id are drawn. Each sits at its
                        // seconds since process start; a snapshot taken 90.5 s after start is
                        // placed at X = 90.5.
                        var snapshots = session.SessionFile.GetSnapshotHeaders();
                        Color snapshotColor = viewModel.SnapshotsSelector.Color;
                        foreach (var snapshot in snapshots)
                        {
                            int processId = process.Id;
                            if (snapshot.Processes.Any(p => p.ProcessId == processId))
                            {
                                AnnotationBase ann = existingAnnotations?.FirstOrDefault(a => a.Tag == snapshot);
                                if (ann == null)
                                {
                                    ann = CreateCommentAnnotation(
                                        new TimeSpan(snapshot.SnapshotTime.Ticks - startDate.Value.Ticks).TotalSeconds,
                                        snapshot.Name,
                                        snapshotColor, snapshot);
                                }
                                newAnnotations.Add(ann);
                            }
                        }
                    }
                }
            }
            // newAnnotations holds every annotation that should remain. Anything not reused or
            // rebuilt above, such as comments when their selector is off, is left out.
            viewModel.Annotations.Set(newAnnotations, true);
        }

        private AnnotationBase CreateCommentAnnotation(RealTimeComment comment)
        {
            // Uses the comment's elapsed seconds as X and the comments selector's current color.
            return CreateCommentAnnotation(comment.Time.TotalSeconds, comment.Comment, viewModel.CommentsSelector.Color, comment);
        }

        private AnnotationBase CreateCommentAnnotation(double time, string text, Color color, Object tag)
        {
            // Vertical line at X = time spanning the full plot height: RelativeY coordinates with
            // Y1 0 and Y2 1 run from the bottom of the axis to its top. It is tied to the
            // Instances axis id, with a bold label at the top rotated 270 degrees.
            VerticalLineAnnotation result = new VerticalLineAnnotation();

            AnnotationBase ann = result;
            ann.Tag = tag;
            ann.X1 = ann.X2 = time;
            ann.YAxisId = "Instances";
            ann.CoordinateMode = AnnotationCoordinateMode.RelativeY;
            ann.Y1 = 0;
            ann.Y2 = 1;
            result.Stroke = new SolidColorBrush(color);
            result.StrokeThickness = 2;
            ann.AnnotationCanvas = AnnotationCanvas.AboveChart;
            result.FontSize = 12;
            result.FontWeight = System.Windows.FontWeights.Bold;
            AnnotationLabel l = result.AddLabel();
            l.Text = text;
            l.LabelPlacement = LabelPlacement.Top;
            l.RotationAngle = 270;

            return ann;
        }

        private void dataProvider_CollectedEntriesChanged(object sender, EventArgs e)
        {
            SyncCollectedEntries();
        }

        private void view_CollectedPlotsChanged(object sender, EventArgs e)
        {
            SyncCollectedEntries();
        }

        private void view_IncludeCommentsChanged(object sender, EventArgs e)
        {
            // Ignored while an update batch is open.
            if (m_plotUpdateCount == 0)
            {
                UpdateCommentPlot();
            }
        }

        private void dataProvider_RealTimeCommentAdded(object sender, EventArgs e)
        {
            GenerateAnnotations(false);
        }

        private void dataProvider_RealTimeBuffersChanged(object sender, EventArgs e)
        {
            // Refreshes data, then does a full non-forced redraw; UpdateAllPlots also calls
            // UpdateChangedRealTimeData first.
            UpdateChangedRealTimeData();

            UpdateAllPlots();
        }

        private void dataProvider_ExecutionContextFilterChanged(object sender, System.EventArgs e)
        {
            // A filter change rebuilds everything but keeps the X scale.
            ResetGraph(false);
        }

        /// <summary>
        /// Process seen at the last RealTimeDataChanged, starting as null; it tells a new process
        /// apart from new data for the same one.
        /// </summary>
        ProfiledProcess currProcess;

        private void dataProvider_RealTimeDataChanged(object sender, System.EventArgs e)
        {
            ProfiledProcess newProcess = m_dataProvider?.Process;
            // The X scale is reset only when the provider's process is a different object from the
            // previous one, compared by reference. The first non-null process therefore resets it.
            ResetGraph(!Object.ReferenceEquals(currProcess, newProcess));
            currProcess = newProcess;
        }

        void dataProvider_RealTimeDataUpdated(object source, CombinedRealTimeDataChangedEventArgs e)
        {
            // Incremental updates only refresh data; curves are rebuilt only where a DataChanged
            // result forces it.
            UpdateChangedRealTimeData();
        }

        private void ResetGraph(bool resetScale)
        {
            // Order matters: the plot is cleared and the marker checked first, then data is
            // refreshed and annotations rebuilt from scratch. After that, collected sets are
            // re-synced with the provider, and plots are rebuilt last.
            ClearPlot(resetScale);
            UpdateTimeMarker(resetScale);
            UpdateChangedRealTimeData();

            GenerateAnnotations(true);

            SyncCollectedEntries();
            UpdateAllPlots();
        }

        private void ClearPlot(bool resetScale)
        {
            BeginPlotUpdate();
            try
            {
                // Collected sets go first, through the same removal path used for a single set,
                // then every summary plotter's curves.
                RemoveAllCollectedClasses();
                foreach (IRealTimePlotter plotter in summaryPlotters)
                {
                    foreach (ChartSeriesInfo curve in plotter.GetCurves())
                    {
                        RemoveChart(plotter, curve);
                    }
                }

                gcEventSeries.Clear();
            
                viewModel.OverviewSeries = null;

                viewModel.Curves?.Clear();
            }
            finally
            {
                EndPlotUpdate();
            }

            // Annotations are cleared after the batch ends. resetScale additionally returns X
            // autoscaling to MinMax.
            viewModel.Annotations?.Clear();

            if (resetScale)
                viewModel.AutoscaleXSettings.DefaultAutoscale = StandardAutoscale.MinMax;
        }

        private void UpdateChangedRealTimeData()
        {
            // Every summary plotter's DataChanged is called, with none skipped. If any returns
            // false, the summary plots are rebuilt with forceUpdate true. If all six return true,
            // hasData stays false and summary series are left as they are.
            bool hasData = false;

            if (!m_summaryDeltaPlotter.DataChanged())
                hasData = true;
      
            if (!m_summaryFullGcPlotter.DataChanged())
                hasData = true;
           
            if (!m_summaryGcPlotter.DataChanged())
                hasData = true;
      
            if (!m_runtimeGcPlotter.DataChanged())
                hasData = true;
       
            if (!m_runtimeFullGcPlotter.DataChanged())
                hasData = true;

            if (!m_summaryResourceDeltaPlotter.DataChanged())
                hasData = true;

            BeginPlotUpdate();
            try
            {
                if (hasData)
                    UpdateSummaryPlots(true);

                // GC event series are updated in place on every call.
                foreach (GcEventDataSeries ds in gcEventSeries)
                {
                    ds.UpdateData();
                }

                foreach (GraphType graphType in m_collectedTypes.Values)
                {
                    // Collected sets follow the same rule: a false from
                    // GraphInstanceSet.DataChanged forces that set's curves to be rebuilt.
                    if (!graphType.DataChanged())
                        UpdateCollectedPlots(graphType, true);
                }

                foreach (GraphResource graphResource in m_collectedResources.Values)
                {
                    if (!graphResource.DataChanged())
                        UpdateCollectedPlots(graphResource, true);
                }

                viewModel.UpdateAveragingTime();
            }
            finally
            {
                EndPlotUpdate();
            }
        }

        public override void Dispose()
        {
            // Detaches from the provider events subscribed in the constructor.
            m_dataProvider.RealTimeBuffersChanged -= dataProvider_RealTimeBuffersChanged;
            m_dataProvider.ExecutionContextFilterChanged -= dataProvider_ExecutionContextFilterChanged;
            m_dataProvider.RealTimeDataChanged -= dataProvider_RealTimeDataChanged;
            m_dataProvider.RealTimeDataUpdated -= dataProvider_RealTimeDataUpdated;
            m_dataProvider.RealTimeCommentAdded -= dataProvider_RealTimeCommentAdded;
            m_dataProvider.CollectedEntriesChanged -= dataProvider_CollectedEntriesChanged;

            base.Dispose();
        }

        public void AddTimeSelector(bool resetPosition)
        {
            // Does nothing if the marker is already visible. Otherwise the stored position is
            // checked, or cleared when resetPosition is true, before the marker is shown and
            // pushed to the provider.
            if(!viewModel.TimeMarkerVisible)
            {
                UpdateTimeMarker(resetPosition);
                viewModel.TimeMarkerVisible = true;
                UpdateTimeMarker();
            }
        }

        /// <summary>
        /// Keeps the marker position only when resetPosition is false and the position is neither
        /// below 0 nor above maxTime; otherwise it becomes null. With maxTime 120, a marker at 150
        /// becomes null while 60 is kept. A null position passes both lifted comparisons and stays
        /// null. With no real-time data the position is left unchanged.
        /// </summary>
        void UpdateTimeMarker(bool resetPosition)
        {
            double? time = null;

            // Cached value may have changed...
            time = viewModel.TimeMarker;
            var realTimeData = m_dataProvider.RealTimeData;
            if (realTimeData != null)
            {
                var times = realTimeData.ReportTimes;
                double maxTime = 0;
                // With no report times maxTime stays 0, so only a marker at exactly 0 is kept.
                if (times.Count > 0)
                    maxTime = times[times.TotalCount - 1];

                if (!resetPosition && !(time < 0) && !(time > maxTime))
                {
                    // Keep old position
                }
                else
                {
                    // Set default.
                    time = null;
                }
            }

            // TimeMarker changes from the view model are handled by the TimeMarker case of
            // viewModel_PropertyChanged.
            viewModel.TimeMarker = time;
        }

        public void RemoveTimeSelector()
        {
            viewModel.TimeMarkerVisible = false;
        }

        /// <summary>
        /// Selects every summary selector whose kind and type match; arguments that match nothing
        /// select nothing. Each selector's SelectedChanged is wired to selector_SelectedChanged,
        /// which redraws all plots.
        /// </summary>
        public void AddSummaryPlot(RealTimePlotKind plotKind, RealTimePlotType plotType)
        {
            foreach(RealTimePlotSelector selector in this.summaryPlotSelectors)
            {
                if(selector.PlotInfo.plotKind == plotKind && selector.PlotInfo.plotType == plotType)
                {
                    selector.Selected = true;
                }
            }
        }

        /// <summary>
        /// Counterpart of AddSummaryPlot that deselects the matching selectors.
        /// </summary>
        public void RemoveSummaryPlot(RealTimePlotKind plotKind, RealTimePlotType plotType)
        {
            foreach (RealTimePlotSelector selector in this.summaryPlotSelectors)
            {
                if (selector.PlotInfo.plotKind == plotKind && selector.PlotInfo.plotType == plotType)
                {
                    selector.Selected = false;
                }
            }
        }

        /// <summary>
        /// For each summary selector with a non-null plotter, creates, shows, hides or removes one
        /// series per sub-entry of the plotter's combined entry. forceUpdate first removes the
        /// plotter's existing curves for that plot type so they are built again. Nothing happens
        /// without real-time data.
        /// </summary>
        private void UpdateSummaryPlots(bool forceUpdate)
        {
            ProcessRealTimeData realTimeData = this.m_dataProvider.RealTimeData;
            if (realTimeData == null)
                return;

            IDataSeries defaultOverviewSeries = null;

            BeginPlotUpdate();

            try
            {
                for (int i = 0; i < this.summaryPlotSelectors.Length; i++)
                {
                    RealTimePlotSelector selector = this.summaryPlotSelectors[i];
                    PlotInfo plotInfo = selector.PlotInfo;
                    // Resource selectors for unmapped plot types get a null plotter and are
                    // skipped.
                    IRealTimePlotter plotter = this.GetSummaryPlotter(plotInfo.plotKind, plotInfo.plotType);

                    if (plotter != null)
                    {
                        IRealTimeGcPlotter gcPlotter = plotter as IRealTimeGcPlotter;
                        IRealTimeDeltaPlotter deltaPlotter = plotter as IRealTimeDeltaPlotter;

                        // default overview series is selected by requesting an empty/no overview series
                        bool defaultOverviewSelection = defaultOverviewSeries == null && plotInfo.plotKind == RealTimePlotKind.Managed &&
                            (plotInfo.plotType == RealTimePlotType.TotalBytes);

                        // A selected plot passes when it is visible under the current field set.
                        // The managed total bytes plot also passes while it still has to supply
                        // the overview series.
                        bool includePlotter = selector.Selected && (plotInfo.stdInclude != m_showDisposeInfo
                            || plotInfo.disposeInclude == m_showDisposeInfo || defaultOverviewSelection);

                        // The managed total bytes plot is processed even when unselected, so it
                        // can supply the chart's overview series. In that case its series is
                        // created but hidden.
                        if (includePlotter || defaultOverviewSelection)
                        {
                            if (forceUpdate)
                                this.RemovePlotterCurves(plotInfo, plotter);

                            string name = plotInfo.Name;
                            if (name.EndsWith(":"))
                                name = name.Substring(0, name.Length - 1);

                            CombinedRealTimeEntry entry = plotter.CombinedEntry;
                            for (int j = 0; j < entry.Count; ++j)
                            {
                                RealTimeEntriesReportGroup subEntry = entry[j];
                                if (gcPlotter != null)
                                {
                                    // GC plotters keep two series per sub-entry: the GC-point
                                    // series (false), drawn with markers, and the full-GC series
                                    // (true), drawn as a digital line.
                                    ChartSeriesInfo gcSeriesInfo = gcPlotter.GetCurve(subEntry, plotInfo.plotType, false);
                                    if (includePlotter)
                                    {
                                        if (gcSeriesInfo == null)
                                        {
                                            // Create data series for selected plots
                                            RealTimeDataSeries dataSeries = gcPlotter.CreateDataSeries(subEntry, plotInfo.plotType, false);
                                            dataSeries.DataChanged();
                                            dataSeries.SeriesName = selector.PlotInfo.Name;

                                            gcSeriesInfo = ViewModelSource.Create<ChartSeriesInfo>();
                                            gcSeriesInfo.DataSeries = dataSeries;
                                            gcSeriesInfo.Color = selector.Color;
                                            gcSeriesInfo.YAxisId = plotInfo.unit;
                                            gcSeriesInfo.IncludeMarker = true;
                                            AddChart(gcPlotter,gcSeriesInfo);
                                        }

                                        ((RealTimeGcDataSeries)gcSeriesInfo.DataSeries).HasConnection = this.ConnectGCs;
                                    }
                                    else
                                        RemoveChart(gcPlotter, gcSeriesInfo);

                                    ChartSeriesInfo fullGcSeriesInfo
                                        = gcPlotter.GetCurve(subEntry, plotInfo.plotType, true);

                                    // The full-GC series exists only when the plot is included and
                                    // ConnectGCs is on, or when it is claimed for the overview; it
                                    // is visible only in the first case.
                                    if ((includePlotter && ConnectGCs) || (defaultOverviewSelection && defaultOverviewSeries == null))
                                    {
                                        if (fullGcSeriesInfo == null)
                                        {
                                            // Create full GC data series for selected plots
                                            RealTimeDataSeries dataSeries = gcPlotter.CreateDataSeries(subEntry, plotInfo.plotType, true);
                                            dataSeries.DataChanged();
                                            dataSeries.SeriesName = selector.PlotInfo.Name;

                                            fullGcSeriesInfo = ViewModelSource.Create<ChartSeriesInfo>();
                                            fullGcSeriesInfo.IsDigitalLine = true;
                                            fullGcSeriesInfo.DataSeries = dataSeries;
                                            fullGcSeriesInfo.YAxisId = plotInfo.unit;
                                            AddChart(gcPlotter, fullGcSeriesInfo);
                                        }

                                        fullGcSeriesInfo.IsVisible = includePlotter && ConnectGCs;
                                        fullGcSeriesInfo.Color = selector.Color;

                                        if (defaultOverviewSelection && defaultOverviewSeries == null)
                                            defaultOverviewSeries = fullGcSeriesInfo.DataSeries;
                                    }
                                    else
                                        RemoveChart(gcPlotter,fullGcSeriesInfo);
                                }
                                else
                                {
                                    ChartSeriesInfo seriesInfo = deltaPlotter.GetCurve(subEntry, plotInfo.plotType);

                                    // Only the first sub-entry's series can become the overview.
                                    // Once defaultOverviewSeries is set, later sub-entries of an
                                    // unselected plot have their series removed.
                                    if (includePlotter || (defaultOverviewSelection && defaultOverviewSeries == null))
                                    {
                                        if (seriesInfo == null)
                                        {
                                            // Create data series for selected plot.
                                            RealTimeDataSeries dataSeries = deltaPlotter.CreateDataSeries(subEntry, plotInfo.plotType);
                                            dataSeries.DataChanged();
                                            dataSeries.SeriesName = selector.PlotInfo.Name;

                                            seriesInfo = ViewModelSource.Create<ChartSeriesInfo>();
                                            seriesInfo.DataSeries = dataSeries;
                                            seriesInfo.YAxisId = plotInfo.unit;
                                            AddChart(deltaPlotter, seriesInfo);
                                        }

                                        // An unselected series kept for the overview stays in the
                                        // list but hidden.
                                        seriesInfo.IsVisible = includePlotter;
                                        seriesInfo.Color = selector.Color;

                                        if (defaultOverviewSelection && defaultOverviewSeries == null)
                                            defaultOverviewSeries = seriesInfo.DataSeries;
                                    }
                                    else
                                        RemoveChart(deltaPlotter, seriesInfo);
                                }
                            }
                        }
                        else
                            this.RemovePlotterCurves(plotInfo, plotter);
                    }
                }

                UpdateCommentPlot();
                // Null when the managed total bytes plot produced no series, for example when its
                // plotter's combined entry has no sub-entries.
                viewModel.OverviewSeries = defaultOverviewSeries;
            }
            finally
            {
                EndPlotUpdate();
            }
        }


        /// <summary>
        /// Registers the series with its plotter and the working list. activeSeries is non-null
        /// only inside a BeginPlotUpdate/EndPlotUpdate pair, so callers must have a batch open.
        /// </summary>
        private void AddChart(IRealTimePlotter plotter, ChartSeriesInfo seriesInfo)
        {
            plotter.AddCurve(seriesInfo);
            this.activeSeries.Add(seriesInfo);
        }

        /// <summary>
        /// Mirror of AddChart; it needs an open batch for the same reason.
        /// </summary>
        private void RemoveChart(IRealTimePlotter plotter, ChartSeriesInfo seriesInfo)
        {
            plotter.RemoveCurve(seriesInfo);
            this.activeSeries.Remove(seriesInfo);
        }

        /// <summary>
        /// The primary Y axis is chosen in priority order BytesPerSec, InstancesPerSec, Bytes,
        /// Instances, Count. With Bytes and Count visible, the primary is Bytes; with none visible,
        /// it is null.
        /// </summary>
        private void UpdateVisibleAxes(HashSet<string> visibleAxes)
        {
            viewModel.InstancesAxisVisible = visibleAxes.Contains("Instances");
            viewModel.BytesAxisVisible = visibleAxes.Contains("Bytes");
            viewModel.InstancesPerSecAxisVisible = visibleAxes.Contains("InstancesPerSec");
            viewModel.BytesPerSecAxisVisible = visibleAxes.Contains("BytesPerSec");
            viewModel.CountAxisVisible = visibleAxes.Contains("Count");

            if (viewModel.BytesPerSecAxisVisible)
                viewModel.PrimaryYAxis = "BytesPerSec";
            else if (viewModel.InstancesPerSecAxisVisible)
                viewModel.PrimaryYAxis = "InstancesPerSec";
            else if (viewModel.BytesAxisVisible)
                viewModel.PrimaryYAxis = "Bytes";
            else if (viewModel.InstancesAxisVisible)
                viewModel.PrimaryYAxis = "Instances";
            else if(viewModel.CountAxisVisible)
                viewModel.PrimaryYAxis = "Count";
            else
                viewModel.PrimaryYAxis = null;
        }

        private void UpdateCommentPlot()
        {
        }

        /// <summary>
        /// For a GC plotter, all curves of the plot type are fetched at once and removed. For a
        /// delta plotter, each sub-entry's curve is looked up and removed when present.
        /// </summary>
        private void RemovePlotterCurves(PlotInfo plotInfo, IRealTimePlotter plotter)
        {
            CombinedRealTimeEntry entry = plotter.CombinedEntry;
            for (int j = 0; j < entry.Count; ++j)
            {
                RealTimeEntriesReportGroup subEntry = entry[j];
                if (plotter is IRealTimeGcPlotter gcPlotter)
                {
                    ChartSeriesInfo[] curves = ((IRealTimePlotter)gcPlotter).GetCurves(plotInfo.plotType);
                    for (int k = 0; k < curves.Length; ++k)
                        this.RemoveChart(gcPlotter, curves[k]);
                }
                else
                {
                    IRealTimeDeltaPlotter deltaPlotter = (IRealTimeDeltaPlotter)plotter;
                    ChartSeriesInfo curve = deltaPlotter.GetCurve(subEntry, plotInfo.plotType);
                    if (curve != null)
                        this.RemoveChart(deltaPlotter, curve);
                }
            }
        }

        private void RemoveUnusedAxes()
        {
        }

        /// <summary>
        /// Routes each managed plot type to one of five summary plotters and throws for unmapped
        /// managed types or unknown kinds. Resource kinds map the four delta types to the resource
        /// plotter and return null for anything else, which UpdateSummaryPlots skips.
        /// </summary>
        private IRealTimePlotter GetSummaryPlotter(RealTimePlotKind plotKind, RealTimePlotType plotType)
        {
            switch (plotKind)
            {
                case RealTimePlotKind.Managed:
                    switch (plotType)
                    {
                        case RealTimePlotType.TotalInstances:
                        case RealTimePlotType.TotalBytes:
                        case RealTimePlotType.AllocsPerSec:
                        case RealTimePlotType.BytesPerSec:
                            // Delta plotters
                            return this.m_summaryDeltaPlotter;

                        case RealTimePlotType.UndisposedInstances:
                        case RealTimePlotType.FinalizedInstances:
                            return this.m_summaryGcPlotter;

                        case RealTimePlotType.LiveBytes:
                        case RealTimePlotType.LiveInstances:
                        case RealTimePlotType.DisposedInstances:
                            return this.m_summaryFullGcPlotter;

                        case RealTimePlotType.Gen0GCs:
                        case RealTimePlotType.Gen1GCs:
                        case RealTimePlotType.Gen2GCs:
                        case RealTimePlotType.RootReferences:
                        case RealTimePlotType.NonNullRootReferences:
                        case RealTimePlotType.MovedBytes:
                            return this.m_runtimeGcPlotter;

                        case RealTimePlotType.InstanceReferences:
                            return this.m_runtimeFullGcPlotter;

                        default:
                            throw new ArgumentException("Invalid plotType", "plotType");
                    }

                case RealTimePlotKind.Resource:
                    switch (plotType)
                    {
                        case RealTimePlotType.TotalInstances:
                        case RealTimePlotType.TotalBytes:
                        case RealTimePlotType.AllocsPerSec:
                        case RealTimePlotType.BytesPerSec:
                            return this.m_summaryResourceDeltaPlotter;

                        default:
                            return null;
                    }

                default:
                    throw new ArgumentException("Invalid plotKind supplied.", "plotKind");
            }
        }

        /// <summary>
        /// Counts how many collected types and resources use each base color and returns the
        /// least-used one, taking the earliest on ties. Sets colored with palette entries 0, 1 and
        /// 0 give counts [2,1,0,…], so entry 2 is returned. The set being added is not yet in the
        /// dictionaries, so its own color is never counted.
        /// </summary>
        private System.Windows.Media.Color FindColor()
        {
			var colorsUseCount = new int[ClassPlotColors.Length];

            foreach (GraphType graphType in this.m_collectedTypes.Values)
            {
                int index;
                index = Array.IndexOf(ClassPlotColors, graphType.Color);

                if (index >= 0)
                    colorsUseCount[index] += 1;
            }

            foreach (GraphResource graphResource in this.m_collectedResources.Values)
            {
                int index;
				index = Array.IndexOf(ClassPlotColors, graphResource.Color);

                if (index >= 0)
                    colorsUseCount[index] += 1;
            }

            var count = colorsUseCount.Min();
            int minIndex = Array.IndexOf(colorsUseCount, count);
            return ClassPlotColors[minIndex >= 0 ? minIndex : 0];
        }

        /// <summary>
        /// Returns a modified plot color for each plot by blending the basic class/resource color
        /// with white, one ninth of the way toward pure white per step
        /// </summary>
        private Color GetClassPlotColor(Color baseColor, int index)
        {
            // A channel of 0 steps by 255/9 ≈ 28.33, so index 3 gives 85 after the byte cast
            // truncates, and index 9 would reach 255. Indices come from collectedPlotIndex and
            // stay at 7 or below with eight instance-set plots, so no channel goes past 255.
            float rStep = (255-baseColor.R) / 9f;
            float gStep = (255-baseColor.G) / 9f;
            float bStep = (255-baseColor.B) / 9f;

            return Color.FromRgb((byte)(baseColor.R + rStep * index), (byte)(baseColor.G + gStep * index), (byte)(baseColor.B + bStep * index));
        }

        /// <summary>
        /// For one collected set, walks the shared instance-set selectors. Each plot type the set
        /// has a plotter for is included or left out by field-set rules. Its curves are drawn only
        /// when both the plot's selector and the set's own selector are selected.
        /// </summary>
        private void UpdateCollectedPlots(GraphInstanceSet cc, bool forceUpdate)
        {
            int collectedPlotIndex = -1;
            foreach (RealTimePlotSelector selector in viewModel.InstanceSetPlotSelectors)
            {
                PlotInfo plotInfo = selector.PlotInfo;
                var plotter = cc.GetPlotter(plotInfo.plotType);
                if(plotter != null)
                {
                    bool includePlot;
                    // Dispose mode shows only plots flagged for it, and only on disposable types;
                    // resources never qualify. Standard mode uses stdInclude alone.
                    if (this.m_showDisposeInfo)
                    {
                        includePlot = (cc is GraphType gt) && plotInfo.disposeInclude && gt.isDisposable;
                    }
                    else
                        includePlot = plotInfo.stdInclude;

                    // collectedPlotIndex counts included plots whether or not they are selected,
                    // so a plot's tint stays the same when other plots are toggled. The third
                    // included plot, for example, is always drawn at step 2.
                    if (includePlot)
                        collectedPlotIndex += 1;

                    IRealTimeGcPlotter gcPlotter = plotter as IRealTimeGcPlotter;
                    IRealTimeDeltaPlotter deltaPlotter = plotter as IRealTimeDeltaPlotter;
                    CombinedRealTimeEntry entry = plotter.CombinedEntry;
                    bool includeCurves = includePlot && selector.Selected && cc.PlotSelector.Selected;
                    // Curves are removed when the plot is no longer drawn, and also before a
                    // forced rebuild.
                    if (!includeCurves || forceUpdate)
                        this.RemovePlotterCurves(plotInfo, plotter);

                    if (includeCurves)
                    {
                        string name = plotInfo.Name;
                        // Series names join the set and plot names; a set named Foo with the Live
                        // bytes plot gives "Foo, Live bytes".
                        name = cc.name + ", " + name;

                        var color = GetClassPlotColor(cc.Color, collectedPlotIndex);
                        for (int j = 0; j < entry.Count; ++j)
                        {
                            RealTimeEntriesReportGroup subEntry = entry[j];
                            if (deltaPlotter != null)
                            {
                                ChartSeriesInfo seriesInfo = deltaPlotter.GetCurve(subEntry, plotInfo.plotType);
                                if (seriesInfo == null)
                                {
                                    RealTimeDataSeries dataSeries = deltaPlotter.CreateDataSeries(subEntry, plotInfo.plotType);
                                    dataSeries.DataChanged();
                                    dataSeries.SeriesName = name;

                                    seriesInfo = ViewModelSource.Create<ChartSeriesInfo>();
                                    seriesInfo.DataSeries = dataSeries;
                                    seriesInfo.YAxisId = plotInfo.unit;
                                    AddChart(deltaPlotter, seriesInfo);
                                }

                                seriesInfo.Color = color;
                            }
                            else
                            {
                                ChartSeriesInfo seriesInfo = gcPlotter.GetCurve(subEntry, plotInfo.plotType, false);
                                if (seriesInfo == null)
                                {
                                    RealTimeDataSeries dataSeries = gcPlotter.CreateDataSeries(subEntry, plotInfo.plotType, false);
                                    dataSeries.DataChanged();
                                    dataSeries.SeriesName = name;

                                    seriesInfo = ViewModelSource.Create<ChartSeriesInfo>();
                                    seriesInfo.DataSeries = dataSeries;
                                    seriesInfo.YAxisId = plotInfo.unit;
                                    seriesInfo.IncludeMarker = true;
                                    AddChart(gcPlotter, seriesInfo);
                                }
                                ((RealTimeGcDataSeries)seriesInfo.DataSeries).HasConnection = ConnectGCs;

                                seriesInfo.Color = color;

                                ChartSeriesInfo fullGCSeriesInfo
                                    = gcPlotter.GetCurve(subEntry, plotInfo.plotType, true);
                                // As in the summary plots, full-GC digital-line series exist only
                                // while ConnectGCs is on.
                                if (ConnectGCs)
                                {
                                    if (fullGCSeriesInfo == null)
                                    {
                                        RealTimeDataSeries dataSeries = gcPlotter.CreateDataSeries(subEntry, plotInfo.plotType, true);
                                        dataSeries.DataChanged();
                                        dataSeries.SeriesName = name;

                                        fullGCSeriesInfo = ViewModelSource.Create<ChartSeriesInfo>();
                                        fullGCSeriesInfo.IsDigitalLine = true;
                                        fullGCSeriesInfo.DataSeries = dataSeries;
                                        fullGCSeriesInfo.YAxisId = plotInfo.unit;
                                        AddChart(gcPlotter, fullGCSeriesInfo);
                                    }

                                    fullGCSeriesInfo.Color = color;
                                }
                                else if (fullGCSeriesInfo != null)
                                {
                                    RemoveChart(gcPlotter, fullGCSeriesInfo);
                                }
                            }
                        }
                    }
                }
            }

            RemoveUnusedAxes();
        }

        void UpdateAllCollectedPlots()
        {
            foreach (GraphType graphType in m_collectedTypes.Values)
            {
                UpdateCollectedPlots(graphType, false);
            }

            foreach (GraphResource graphResource in m_collectedResources.Values)
            {
                UpdateCollectedPlots(graphResource, false);
            }
        }

        /// <summary>
        /// Plot state for one collected entry: its base color, its own selector and up to three
        /// plotters. GraphType supplies all three plotters, GraphResource only a delta plotter.
        /// </summary>
        private class GraphInstanceSet
        {
            internal string name;

            protected GraphInstanceSet(CombinedRealTimeInstanceSetEntry realTimeEntry,
                CollectedPlotSelector plotSelector, Color color,
                IRealTimeDeltaPlotter deltaPlotter, IRealTimeGcPlotter gcPlotter, IRealTimeGcPlotter fullGcPlotter)
            {
                m_deltaPlotter = deltaPlotter;
                m_gcPlotter = gcPlotter;
                m_fullGcPlotter = fullGcPlotter;
                m_color = color;
                m_plotSelector = plotSelector;
                this.name = realTimeEntry.Name;
            }

            internal Color Color
            {
                [System.Diagnostics.DebuggerStepThrough]
                get { return m_color; }
            }

            internal CollectedPlotSelector PlotSelector
            {
                [System.Diagnostics.DebuggerStepThrough]
                get { return m_plotSelector; }
            }

            /// <summary>
            /// Calls DataChanged on each non-null plotter (bool &amp;= does not short-circuit).
            /// Returns true only if all of them return true, and returns true when there are no
            /// plotters.
            /// </summary>
            internal Boolean DataChanged()
            {
                bool hasData = true;
                if (m_deltaPlotter != null)
                {
                    hasData &= m_deltaPlotter.DataChanged();
                }

                if (m_gcPlotter != null)
                {
                    hasData &= m_gcPlotter.DataChanged();
                }

                if (m_fullGcPlotter != null)
                {
                    hasData &= m_fullGcPlotter.DataChanged();
                }

                return hasData;
            }

            internal IRealTimeDeltaPlotter DeltaPlotter
            {
                [System.Diagnostics.DebuggerStepThrough]
                get { return m_deltaPlotter; }
            }

            /// <summary>
            /// Maps plot types to this set's plotters. For a resource, the GC mappings return null,
            /// which UpdateCollectedPlots and RemoveCollectedPlots skip; other types throw.
            /// </summary>
            internal IRealTimePlotter GetPlotter(RealTimePlotType realTimePlotType)
            {
                switch (realTimePlotType)
                {
                    case RealTimePlotType.TotalInstances:
                    case RealTimePlotType.TotalBytes:
                    case RealTimePlotType.AllocsPerSec:
                    case RealTimePlotType.BytesPerSec:
                        return m_deltaPlotter;

                    case RealTimePlotType.UndisposedInstances:
                    case RealTimePlotType.FinalizedInstances:
                        return m_gcPlotter;

                    case RealTimePlotType.LiveBytes:
                    case RealTimePlotType.LiveInstances:
                    case RealTimePlotType.DisposedInstances:
                        return m_fullGcPlotter;

                    default:
                        throw new ArgumentException("realTimePlotType", "realTimePlotType");
                }
            }

            private IRealTimeDeltaPlotter m_deltaPlotter;
            private IRealTimeGcPlotter m_gcPlotter;
            private IRealTimeGcPlotter m_fullGcPlotter;
            private CollectedPlotSelector m_plotSelector;
            private Color m_color;
        }

        /// <summary>
        /// Collected managed type; isDisposable is read once from the type and gates dispose-mode
        /// plots and selector enabling.
        /// </summary>
        private sealed class GraphType : GraphInstanceSet
        {
            internal bool isDisposable;

            internal GraphType(CombinedRealTimeTypeEntry realTimeEntry,
                CollectedPlotSelector selector, Color color)
                : base(realTimeEntry, selector, color,
                new TypeDeltaPlotter(realTimeEntry), new TypeGcPlotter(realTimeEntry), new TypeFullGcPlotter(realTimeEntry))
            {
                this.isDisposable = realTimeEntry.Type.IsDisposable;
            }
        }

        /// <summary>
        /// Collected unmanaged resource with only a delta plotter, whose AssociateMemory setting it
        /// mirrors.
        /// </summary>
        private sealed class GraphResource : GraphInstanceSet
        {
            internal GraphResource(CombinedRealTimeResourceEntry realTimeEntry,
                CollectedPlotSelector selector, Color color, bool associateMemory)
                : base(realTimeEntry, selector, color,
                 new ResourceDeltaPlotter(realTimeEntry, associateMemory), null, null)
            {
                this.associateMemory = associateMemory;
            }

            internal bool AssociateMemory
            {
                get { return this.associateMemory; }
                set
                {
                    // Only real changes are forwarded. The cast holds because the constructor
                    // always passes a ResourceDeltaPlotter.
                    if (this.associateMemory != value)
                    {
                        this.associateMemory = value;
                        ((ResourceDeltaPlotter)this.DeltaPlotter).AssociateMemory = value;
                    }
                }
            }

            private bool associateMemory;
        }

        /// <summary>
        /// Picks the least-used base color before registering the entry and wires the new selector
        /// to the shared redraw handler. It then adds the selector to the collected list and draws
        /// the resource's plots non-forced. SyncCollectedEntries calls it only for resources not
        /// yet in the dictionary.
        /// </summary>
        internal void AddCollectedResource(UnmanagedResource resource)
        {
            UpdateChangedRealTimeData();

            CombinedRealTimeResourceEntry realTimeEntry = m_dataProvider.GetResourceEntry(resource);
            Color color = this.FindColor();
            var collectedPlotSelector = CollectedPlotSelector.Create(resource.ResourceName, color);
            collectedPlotSelector.SelectedChanged += this.selector_SelectedChanged;

            GraphResource graphResource = new GraphResource(realTimeEntry, collectedPlotSelector, color,
                PresenterSettings.AssociateMemory);

            this.m_collectedResources[resource] = graphResource;

            viewModel.CollectedPlotSelectors.Add(collectedPlotSelector);
    
            UpdateCollectedPlots(graphResource, false);
            UpdateCollectPanel();
        }

        /// <summary>
        /// Removes every curve the set's plotters hold for each instance-set plot type; plot types
        /// without a plotter for this set are skipped.
        /// </summary>
        private void RemoveCollectedPlots(GraphInstanceSet cc)
        {
            UpdateChangedRealTimeData();

            for (int i = 0; i < InstanceSetPlots.Length; ++i)
            {
                PlotInfo plotInfo = InstanceSetPlots[i];

                IRealTimePlotter plotter = cc.GetPlotter(plotInfo.plotType);
                if (plotter != null)
                {
                    // Must be reverse: items are removed from collection during iteration.
                    var curves = plotter.GetCurves(InstanceSetPlots[i].plotType);
                    for (int j = curves.Length - 1; j >= 0; j--)
                        RemoveChart(plotter,curves[j]);
                }
            }
        }

        /// <summary>
        /// Unknown resources are ignored. Otherwise the selector is detached from the view and from
        /// the redraw handler before the curves and the dictionary entry are removed.
        /// </summary>
        internal void RemoveCollectedResource(UnmanagedResource resource)
        {
            UpdateChangedRealTimeData();

            GraphResource graphResource;
            if (this.m_collectedResources.TryGetValue(resource, out graphResource))
            {
                viewModel.CollectedPlotSelectors.Remove(graphResource.PlotSelector);
                graphResource.PlotSelector.SelectedChanged -= this.selector_SelectedChanged;

                RemoveCollectedPlots(graphResource);

                this.m_collectedResources.Remove(resource);
                UpdateCollectPanel();
            }
        }

        private void RemoveAllCollectedClasses()
        {
            UpdateChangedRealTimeData();
            BeginPlotUpdate();
            try
            {
                // Iterates a copy of the keys because RemoveCollectedType removes entries from the
                // dictionary during the loop.
                foreach (ManagedType type in m_collectedTypes.Keys.ToArray())
                {
                    this.RemoveCollectedType(type);
                }

                this.m_collectedTypes.Clear();

                foreach (UnmanagedResource resource in m_collectedResources.Keys.ToArray())
                {
                    RemoveCollectedResource(resource);
                }

                this.m_collectedResources.Clear();
            }
            finally
            {
                EndPlotUpdate();
            }

            UpdateCollectPanel();
        }

        /// <summary>
        /// Fills the value shown on each managed summary selector; disabled selectors show null.
        /// Every managed plot type in SummaryPlots has a case in GetStatisticsValue.
        /// </summary>
        internal void UpdateManagedStatistics(RealTimeManagedStatistics managedStatistics)
        {
            foreach (RealTimePlotSelector selector in this.summaryPlotSelectors)
            {
                if (selector.PlotInfo.plotKind == RealTimePlotKind.Managed)
                {
                    if (selector.Enabled)
                        selector.Value = GetStatisticsValue(managedStatistics, selector.PlotInfo.plotType);
                    else
                        selector.Value = null;
                }
            }
        }

        /// <summary>
        /// Same for the resource selectors, using the four resource totals and rates.
        /// </summary>
        internal void UpdateResourceStatistics(RealTimeResourceStatistics resourceStatistics)
        {
            foreach (RealTimePlotSelector selector in this.summaryPlotSelectors)
            {
                if (selector.PlotInfo.plotKind == RealTimePlotKind.Resource)
                {
                    if (selector.Enabled)
                        selector.Value = this.GetStatisticsValue(resourceStatistics, selector.PlotInfo.plotType);
                    else
                        selector.Value = null;
                }
            }
        }

        /// <summary>
        /// Returns the boxed statistics value for a plot type; GC and reference counts come from
        /// GcStatistics, and unlisted types give null.
        /// </summary>
        private static object GetStatisticsValue(RealTimeManagedStatistics statistics, RealTimePlotType plotType)
        {
            switch (plotType)
            {
                case RealTimePlotType.TotalInstances:
                    return statistics.TotalInstancesCount;
                case RealTimePlotType.TotalBytes:
                    return statistics.TotalBytesCount;
                case RealTimePlotType.AllocsPerSec:
                    return statistics.AllocsPerSec;
                case RealTimePlotType.MovedBytes:
                    return statistics.GcStatistics.BytesMoved;
                case RealTimePlotType.BytesPerSec:
                    return statistics.BytesPerSec;
                case RealTimePlotType.DisposedInstances:
                    return statistics.DisposedInstancesCount;
                case RealTimePlotType.FinalizedInstances:
                    return statistics.FinalizedInstancesCount;
                case RealTimePlotType.Gen0GCs:
                    return statistics.GcStatistics.Gen0GcCount;
                case RealTimePlotType.Gen1GCs:
                    return statistics.GcStatistics.Gen1GcCount;
                case RealTimePlotType.Gen2GCs:
                    return statistics.GcStatistics.Gen2GcCount;
                case RealTimePlotType.LiveBytes:
                    return statistics.LiveBytesCount;
                case RealTimePlotType.LiveInstances:
                    return statistics.LiveInstancesCount;
                case RealTimePlotType.NonNullRootReferences:
                    return statistics.GcStatistics.NonNullRootReferencesCount;
                case RealTimePlotType.InstanceReferences:
                    return statistics.GcStatistics.ObjectReferencesCount;
                case RealTimePlotType.RootReferences:
                    return statistics.GcStatistics.RootReferencesCount;
                case RealTimePlotType.UndisposedInstances:
                    return statistics.UndisposedInstancesCount;
                default:
                    return null;
            }
        }

        private object GetStatisticsValue(RealTimeResourceStatistics statistics, RealTimePlotType plotType)
        {
            bool associateMemory = this.PresenterSettings.AssociateMemory;
            switch (plotType)
            {
                case RealTimePlotType.TotalInstances:
                    return statistics.TotalInstancesCount;
                case RealTimePlotType.TotalBytes:
                    return statistics.TotalBytesCount;
                case RealTimePlotType.AllocsPerSec:
                    return statistics.AllocsPerSec;
                case RealTimePlotType.BytesPerSec:
                    return statistics.BytesPerSec;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The collect panel is shown while at least one type or resource is collected.
        /// </summary>
        private void UpdateCollectPanel()
        {
            viewModel.CollectPanelVisible = this.m_collectedTypes.Count != 0 || this.m_collectedResources.Count != 0;
        }

        /// <summary>
        /// Same steps as AddCollectedResource, with the selector named by
        /// NameProvider.GetNestedName and no associate-memory flag.
        /// </summary>
        private void AddCollectedType(ManagedType type)
        {
            UpdateChangedRealTimeData();

            CombinedRealTimeTypeEntry realTimeEntry = m_dataProvider.GetTypeEntry(type);
            Color color = this.FindColor();
            CollectedPlotSelector collectedPlotSelector = CollectedPlotSelector.Create(NameProvider.GetNestedName(type), color);
            collectedPlotSelector.SelectedChanged += this.selector_SelectedChanged;

            GraphType graphType = new GraphType(realTimeEntry, collectedPlotSelector, color);

            this.m_collectedTypes[type] = graphType;

            viewModel.CollectedPlotSelectors.Add(collectedPlotSelector);
            UpdateCollectedPlots(graphType, false);
            UpdateCollectPanel();
        }

        /// <summary>
        /// Mirror of RemoveCollectedResource for managed types.
        /// </summary>
        private void RemoveCollectedType(ManagedType type)
        {
            UpdateChangedRealTimeData();

            GraphType graphType;
            if (this.m_collectedTypes.TryGetValue(type, out graphType))
            {
                viewModel.CollectedPlotSelectors.Remove(graphType.PlotSelector);
                graphType.PlotSelector.SelectedChanged -= this.selector_SelectedChanged;


                RemoveCollectedPlots(graphType);
                
                this.m_collectedTypes.Remove(type);
                UpdateCollectPanel();
            }
        }

        /// <summary>
        /// Brings the collected dictionaries in line with the provider: new entries are added,
        /// existing ones are redrawn non-forced, and entries the provider no longer reports are
        /// removed. With plotted {A, B} and provider {B, C}, C is added, B redrawn and A removed.
        /// With no real-time data every collected entry is removed.
        /// </summary>
        private void SyncCollectedEntries()
        {
            // Returns at once while an update batch is open, so the provider event cannot re-enter
            // a batch in progress.
            if (m_plotUpdateCount != 0)
                return;

            UpdateChangedRealTimeData();

            // The copies start as everything now plotted. Each entry the provider still reports is
            // struck off, leaving only the ones to remove.
            Dictionary<ManagedType, GraphType> oldSeparateClasses =
                new Dictionary<ManagedType, GraphType>(m_collectedTypes);
            Dictionary<UnmanagedResource, GraphResource> oldSeparateResources =
                new Dictionary<UnmanagedResource, GraphResource>(m_collectedResources);

            BeginPlotUpdate();

            try
            {
                ProcessRealTimeData realTimeData = m_dataProvider.RealTimeData;

                if (realTimeData != null)
                {
                    ICollection<ManagedType> collectedTypes =
                        m_dataProvider.RealTimeData.GetCollectedTypes();

                    foreach (ManagedType type in collectedTypes)
                    {
                        if (!m_collectedTypes.ContainsKey(type))
                        {
                            this.AddCollectedType(type);
                        }
                        else
                        {
                            this.UpdateCollectedPlots(this.m_collectedTypes[type], false);
                        }

                        oldSeparateClasses.Remove(type);
                    }

                    ICollection<UnmanagedResource> collectedResources =
                        m_dataProvider.RealTimeData.GetCollectedResources();

                    foreach (UnmanagedResource resource in collectedResources)
                    {
                        if (!m_collectedResources.ContainsKey(resource))
                        {
                            this.AddCollectedResource(resource);
                        }
                        else
                        {
                            this.UpdateCollectedPlots(this.m_collectedResources[resource], false);
                        }

                        oldSeparateResources.Remove(resource);
                    }
                
                }

                foreach (ManagedType type in oldSeparateClasses.Keys)
                {
                    RemoveCollectedType(type);
                }

                foreach (UnmanagedResource resource in oldSeparateResources.Keys)
                {
                    RemoveCollectedResource(resource);
                }
            }
            finally
            {
                EndPlotUpdate();
            }
        }
    }
}
