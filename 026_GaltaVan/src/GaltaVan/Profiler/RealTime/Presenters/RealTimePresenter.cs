/*
 * Runs a real-time view by wiring a summary, a graph and a grid presenter to one view model, one
 * shared series updater and a combined buffer provider. The buffer provider reports stale entries
 * and collect toggles. A collect toggle may add a type or resource series group to the selected
 * layout. The summary's SeriesUpdated event then redraws the graph. The view's visibility suspends
 * or resumes the buffer provider. Graph time markers set the buffer's time and each series' marker
 * positions, and session, process or filter changes are pushed to the buffer.
 */
using DevExpress.Data;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.RealTime.Presenters;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.MemProfiler.RealTime;
using GaltaVan.MemProfiler.RealTime.Series;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Profiler.RealTime.Series.Memory;
using GaltaVan.Profiler.RealTime.Series.ResourceTracker;
using GaltaVan.Profiler.RealTime.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using GaltaVan.Profiler.Storage;
using GaltaVan.Charts;

namespace GaltaVan.Profiler.RealTime.Presenters
{
    public class RealTimePresenter : DetailsPresenterBase, IRealTimePresenter
    {
        private static readonly ILogger DbgLogger =
            LoggerManager.GetLogger($"-GaltaVan.NetMemProfiler.RealTime.Presenters.{nameof(RealTimePresenter)}2");

        /// <summary>
        /// Looked up by factory id when a collect toggle arrives, and also handed to the summary
        /// and graph presenters.
        /// </summary>
        private readonly RealTimeSeriesFactoryManager seriesFactoryManager;
        private readonly RealTimePresentationSeriesFactory presentationSeriesFactory =
            new RealTimePresentationSeriesFactory();

        /// <summary>
        /// A single updater instance is shared by the summary and graph presenters.
        /// </summary>
        private RealTimeSeriesUpdater seriesUpdater;

        /// <summary>
        /// The cast holds because the constructor passes RealTimeViewModel.Create to the base.
        /// </summary>
        public RealTimeViewModel ViewModel => (RealTimeViewModel)base.ViewModel;

        /// <summary>
        /// The child presenter fields are nullable because Dispose clears them. Members that use
        /// them with ! throw if called after Dispose.
        /// </summary>
        private RealTimeSummaryPresenter? summaryPresenter;

        private RealTimeGridPresenter? gridPresenter;

        private RealTimeGraphPresenter? graphPresenter;

        private IProfilerStorageProviderFactory<RealTimeLayoutsStorage, RealTimePresentationLayout> layoutStorageProviderFactory;

        /// <summary>
        /// Starts false and records the last state applied, so Suspend and Resume run only when
        /// visibility actually flips.
        /// </summary>
        private bool isUpdateSuspended;

        /// <summary>
        /// Builds the child presenters and hooks their events before calling UpdateSuspended. That
        /// call needs the buffer provider and graph presenter to exist already.
        /// </summary>
        public RealTimePresenter(ProfilerMainPresenter mainPresenter,
            RealTimeSeriesFactoryManager seriesFactoryManager)
            : base(mainPresenter, RealTimeViewModel.Create(mainPresenter.FieldCaptions))
        {
            ArgumentChecker.NotNull(seriesFactoryManager, nameof(seriesFactoryManager));

            this.seriesFactoryManager = seriesFactoryManager;

            this.layoutStorageProviderFactory =
                new StdRealTimeLayoutStorageProviderFactory(Application);

            this.seriesUpdater = new RealTimeSeriesUpdater();

            this.BufferProvider = new CombinedRealTimeDataProvider(mainPresenter.SyncContext);

            this.SummaryViewModel = this.ViewModel.Summary;
            this.summaryPresenter = new RealTimeSummaryPresenter(mainPresenter,
                 this.seriesFactoryManager, this.ViewModel.Summary, this.seriesUpdater);
            this.summaryPresenter.SeriesUpdated += this.SummaryPresenter_SeriesUpdated;

            graphPresenter = new RealTimeGraphPresenter(mainPresenter, this.seriesFactoryManager,
                presentationSeriesFactory, seriesUpdater, this.ViewModel.Summary, this.ViewModel.Graph);

            this.gridPresenter = new RealTimeGridPresenter(this, ViewModel.Grid);
            this.ViewModel.PropertyChanged += this.ViewModel_PropertyChanged;
            this.ViewModel.Graph.TimeMarkersChanged += this.Graph_TimeMarkerChanged;

            // Seeds the summary with the graph's current recent-data setting.
            // Graph_TimeMarkerChanged keeps it in step afterwards.
            summaryPresenter.ShowRecentData = this.ViewModel.Graph.ShowRecentDataGraph;
            this.BufferProvider.HasStaleEntriesChanged += this.realTimeDataProvider_HasStaleEntriesChanged;
            this.BufferProvider.CollectEntryChanged += this.BufferProvider_CollectEntryChanged;

            this.Comparison.ExecutionContextFilterChanged += Comparison_ExecutionContextFilterChanged;

            // The field starts false, so a hidden view suspends the buffer here. A visible view
            // triggers no Resume and no UpdatesResumed call.
            this.UpdateSuspended();
        }

        public RealTimeSummaryViewModel SummaryViewModel { get; }

        /// <summary>
        /// After Dispose this returns null despite the non-nullable type.
        /// </summary>
        public IRealTimeGridPresenter GridPresenter => gridPresenter!;

        public CombinedRealTimeDataProvider BufferProvider { get; private set; }

        /// <summary>
        /// A non-null session gets a layout storage provider created from the session-storage kind.
        /// Clearing the session removes the provider. Either way the process-dependent captions and
        /// buffer filter are refreshed.
        /// </summary>
        protected internal override void SessionChanged()
        {
            base.SessionChanged();

            if (Session != null)
            {
                summaryPresenter!.LayoutStorageProvider = layoutStorageProviderFactory.CreateStorageProvider(Session, ProfilerStorages.Sessions, false);
            }
            else
            {
                summaryPresenter!.LayoutStorageProvider = null;
            }

            this.UpdateProcess();
        }

        /// <summary>
        /// Suspension mirrors hidden-ness. Example: Visible goes true→false calls Suspend;
        /// false→true calls Resume and then tells the graph that updates resumed. Repeated
        /// notifications with the same visibility do nothing.
        /// </summary>
        private void UpdateSuspended()
        {
            bool newIsUpdateSuspended = !this.ViewModel.Visible;
            if (newIsUpdateSuspended != isUpdateSuspended)
            {
                isUpdateSuspended = newIsUpdateSuspended;

                if (isUpdateSuspended)
                {
                    this.BufferProvider.Suspend();
                }
                else
                {
                    this.BufferProvider.Resume();
                    this.graphPresenter!.UpdatesResumed();
                }
            }
        }

        /// <summary>
        /// Acts only when the selected layout has a primary source matched in
        /// SummaryViewModel.Sources. With no layout or no match the toggle is ignored. Entries that
        /// are neither type nor resource entries are also ignored.
        /// </summary>
        private void UpdateTypesAndResourcesSeries(AggregatedRealTimeInstanceSetEntry changedEntry)
        {
            bool collected = changedEntry.Collect;

            RealTimePresentationLayout? layout = summaryPresenter!.SelectedLayout;

            var primarySourceVm = layout?.PrimarySource == null ? null :
               SummaryViewModel.Sources.FirstOrDefault(vm => vm.SourceItem == layout.PrimarySource);
            if (primarySourceVm != null)
            { 
                if (changedEntry is AggregatedRealTimeTypeEntry typeEntry )
                {
                    UpdateCollectedTypeSeries(layout!, primarySourceVm, typeEntry);
                }
                else if (changedEntry is AggregatedRealTimeResourceEntry resourceEntry )
                {
                    UpdateCollectedResourceSeries(layout!, primarySourceVm, resourceEntry);
                }
            }
        }

        /// <summary>
        /// Scans every series in the layout for one produced by the managed-type factory whose item
        /// key belongs to this type. A new group is added only when collecting is on and no such
        /// series exists, so repeated toggles never duplicate a group.
        /// </summary>
        private void UpdateCollectedTypeSeries(
            RealTimePresentationLayout layout,
            RealTimeSourceViewModel primarySourceVm,
            AggregatedRealTimeTypeEntry typeEntry)
        {
            bool collected = typeEntry.Collect;
            RealTimeSeriesFactoryId factoryId = ManagedTypeSeriesFactory.FactoryId;
            var factory = seriesFactoryManager.GetFactory(factoryId) as ManagedTypeSeriesFactory;
            ManagedType? type = typeEntry.Type;
            // If the factory is missing or of another class, or the entry has no type, nothing
            // happens.
            if (factory is not null && type is not null)
            {
                string seriesTypeKey = ManagedTypeSeriesFactory.GetSeriesTypeKey(type);
                bool found = false;
                List<string>? removedItems = collected ? null : new List<string>();

                foreach (var series in layout.AllSeries)
                {
                    if (series.FactoryId == factoryId && factory.IsTypeSeriesKey(series.ItemKey, seriesTypeKey))
                    {
                        found = true;
                        if (!collected)
                        {
                            removedItems!.Add(series.ItemKey);
                        }
                    }
                }

                // Example: collect on with no matching series adds a group; collect on with a
                // match, or collect off, adds nothing.
                if (collected && !found)
                {
                    // Add a view series for this type
                    RealTimeGroupDescription groupDescription = factory.GetGroupDescription(
                        primarySourceVm.Source,
                        ManagedTypeSeriesFactory.GetGroupKey(type), NameProvider);
                    // The group is placed in the category the summary presenter resolves for
                    // managed types, keyed by the primary source.
                    var category = summaryPresenter!.LookupCategory(ManagedTypeSeriesFactory.Category);

                    summaryPresenter.AddSeriesGroup(category, groupDescription);
                }
            }
        }

        /// <summary>
        /// Same scan-then-add pattern as UpdateCollectedTypeSeries, using the resource factory and
        /// resource keys.
        /// </summary>
        private void UpdateCollectedResourceSeries(
            RealTimePresentationLayout layout,
            RealTimeSourceViewModel primarySourceVm,
            AggregatedRealTimeResourceEntry resourceEntry)
        {
            bool collected = resourceEntry.Collect;
            RealTimeSeriesFactoryId factoryId = ResourceSeriesFactory.FactoryId;
            var factory = seriesFactoryManager.GetFactory(factoryId) as ResourceSeriesFactory;
            UnmanagedResource? resource = resourceEntry.Resource;
            if (factory is not null && resource is not null)
            {
                string seriesResourceKey = ResourceSeriesFactory.GetSeriesResourceKey(resource);
                bool found = false;
                List<string>? removedItems = collected ? null : new List<string>();

                foreach (var series in layout.AllSeries)
                {
                    if (series.FactoryId == factoryId && factory.IsResourceSeriesKey(series.ItemKey, seriesResourceKey))
                    {
                        found = true;
                        if (!collected)
                        {
                            removedItems!.Add(series.ItemKey);
                        }
                    }
                }

                // A group is added only for a newly collected resource with no existing series in
                // the layout.
                if (collected && !found)
                {
                    // Add a view series for this resource
                    RealTimeGroupDescription groupDescription = factory.GetGroupDescription(
                        primarySourceVm.Source,
                        ResourceSeriesFactory.GetGroupKey(resource), NameProvider);
                    var category = summaryPresenter!.LookupCategory(ResourceSeriesFactory.Category);
                    summaryPresenter.AddSeriesGroup(category, groupDescription);
                }
            }
        }

        /// <summary>
        /// Redraws the graph for exactly the sources currently included in the summary.
        /// </summary>
        private void UpdateSeries()
        {
            this.graphPresenter!.UpdateGraph(this.SummaryViewModel.IncludedSources);
        }

        /// <summary>
        /// The caption follows ResourceTrackerEnabled, while panel visibility follows
        /// RealTimeTrackerEnabled, a separate flag. The buffer then receives the current process
        /// and execution-context filter.
        /// </summary>
        private void UpdateProcess()
        {
            if (ResourceTrackerEnabled)
            {
                ViewModel.GridPanelCaption = "Types/Resources";
            }
            else
            {
                ViewModel.GridPanelCaption = "Types";
            }

            ViewModel.TypesResourcesVisible = this.RealTimeTrackerEnabled;
            this.BufferProvider!.SetProcessAndFilter(this.Process, Comparison.ExecutionContextFilter);
        }

        /// <summary>
        /// Lets the base update its state first, then pushes the process and filter to the buffer
        /// and refreshes the captions.
        /// </summary>
        protected internal override void ProcessChanged()
        {
            base.ProcessChanged();
            this.BufferProvider.SetProcessAndFilter(this.Process, Comparison.ExecutionContextFilter);
            this.UpdateProcess();
        }

        /// <summary>
        /// Unsubscribes from the buffer, comparison and view model first, so no handler runs
        /// against disposed children. The summary is unhooked before it is disposed, and the base
        /// is disposed last.
        /// </summary>
        public override void Dispose()
        {
            this.BufferProvider.HasStaleEntriesChanged -= this.realTimeDataProvider_HasStaleEntriesChanged;
            this.BufferProvider.CollectEntryChanged -= this.BufferProvider_CollectEntryChanged;
            this.Comparison.ExecutionContextFilterChanged -= Comparison_ExecutionContextFilterChanged;
            if (ViewModel != null)
            {
                this.ViewModel.PropertyChanged -= this.ViewModel_PropertyChanged;
                this.ViewModel.Graph.TimeMarkersChanged -= this.Graph_TimeMarkerChanged;
            }
            this.gridPresenter?.Dispose();
            this.graphPresenter?.Dispose();

            this.gridPresenter = null;
            this.graphPresenter = null;

            if (this.summaryPresenter != null)
            {
                this.summaryPresenter.SeriesUpdated -= this.SummaryPresenter_SeriesUpdated;
                this.summaryPresenter.Dispose();
                this.summaryPresenter = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// A filter change resends the unchanged process together with the new filter, because the
        /// buffer takes both in one call.
        /// </summary>
        private void Comparison_ExecutionContextFilterChanged(object? sender,
            EventArgs e)
        {
            this.BufferProvider.SetProcessAndFilter(this.Process, this.Comparison.ExecutionContextFilter);
        }

        /// <summary>
        /// Any series change in the summary redraws the graph.
        /// </summary>
        private void SummaryPresenter_SeriesUpdated(object? sender, EventArgs e)
        {
            this.UpdateSeries();
        }

        /// <summary>
        /// Does nothing after Dispose because the summary field is null by then.
        /// </summary>
        internal void CommitLayoutChanges()
        {
            summaryPresenter?.Commit();
        }

        /// <summary>
        /// The primary axis position becomes the buffer's time, and a missing position becomes
        /// double.MaxValue. With no markers at all, the time and each series' markers become null.
        /// </summary>
        private void Graph_TimeMarkerChanged(object? sender, EventArgs e)
        {
            var cursorPositions = this.ViewModel.Graph.ActiveTimeMarkers;
            AxisCursorPositions? timeMarkers = cursorPositions.TimeMarkers;
            double[]? positions = null;

            if (timeMarkers is not null)
            {
                double? primaryPosition = timeMarkers.GetPosition("primaryTimeAxis");

                this.BufferProvider.Time = primaryPosition ?? double.MaxValue;

                var sources = this.SummaryViewModel.IncludedSources;
                var updatedSourceAxes = this.graphPresenter!.updatedSourceAxes;
                // Per-source positions are read by index only when the graph's axis array has one
                // entry per included source. Example: 3 sources and 2 axes gives [MaxValue,
                // MaxValue, MaxValue].
                if (sources.Count != updatedSourceAxes?.Length)
                {
                    updatedSourceAxes = null;
                }
                positions = new double[sources.Count];
                for (int i = 0; i < sources.Count; i++)
                {
                    double? position = null;
                    if (updatedSourceAxes != null)
                    {
                        position = timeMarkers.GetPosition(updatedSourceAxes[i].Id);
                    }

                    positions[i] = position ?? double.MaxValue;
                }
            }
            else
            {
                this.BufferProvider!.Time = null;
            }

            // Recent-data mode follows the cursor on every marker change. The same positions
            // array, or null, is then shared by all series.
            summaryPresenter!.ShowRecentData = cursorPositions.IsRecentData;
            foreach (RealTimeSeriesViewModel series in this.SummaryViewModel.EnumSeries())
            {
                series.TimeMarkers = positions;
            }
        }

        /// <summary>
        /// Copies the buffer's stale flag to the grid, skipping it when the view model or grid is
        /// missing.
        /// </summary>
        private void realTimeDataProvider_HasStaleEntriesChanged(object sender, EventArgs e)
        {
            if (this.ViewModel?.Grid != null)
                this.ViewModel.Grid.HasStaleEntries = this.BufferProvider.HasStaleEntries;
        }

        private void BufferProvider_CollectEntryChanged(object sender, CollectEntryChangedEventArgs e)
        {
            UpdateTypesAndResourcesSeries(e.Entry);
        }

        private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // A null or empty property name signals that all properties changed, so visibility is
            // re-evaluated in that case too.
            if (e.PropertyName == nameof(ViewModel.Visible) || string.IsNullOrEmpty(e.PropertyName))
            {
                UpdateSuspended();
            }
        }
    }
}
