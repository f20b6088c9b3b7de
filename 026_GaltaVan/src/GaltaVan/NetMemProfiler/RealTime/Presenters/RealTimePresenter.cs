/*
 * Connects a CombinedRealTimeDataProvider to a RealTimeViewModel and to grid and graph
 * sub-presenters. The constructor subscribes to the provider's statistics and stale-entry events,
 * the comparison filter event and the view model's property changes. Each handler copies the new
 * value into the provider, the graph presenter or the view model. Sampling is suspended while the
 * view is hidden, and process or session changes push the process and execution-context filter
 * into the provider. Dispose removes most of these subscriptions, and requests to add or remove
 * collected items are forwarded to the provider's current RealTimeData.
 */
using System;
using System.ComponentModel;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.RealTime.ViewModels;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Metadata.Managed;

using GaltaVan.Metadata.Native;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    /// <summary>
    /// Presenter for real-time data.
    /// </summary>
    /// <remarks>
    /// <para>This class uses the <see cref="CombinedRealTimeDataProvider"/> to periodically sample 
    /// the current memory usage of the process.</para>
    /// </remarks>
	internal sealed class RealTimePresenter : DetailsPresenterBase, IRealTimePresenter
	{
        /// <summary>
        /// Field initializers run before the base constructor call, so the provider already exists
        /// when the constructor body subscribes to its statistics objects.
        /// </summary>
        private CombinedRealTimeDataProvider m_realTimeDataProvider = new CombinedRealTimeDataProvider(null);

        /// <summary>
        /// The view model for the tracker.
        /// </summary>
        private RealTimeViewModel viewModel;

        /// <summary>
        /// The graph presenter.
        /// </summary>
        private RealTimeGraphPresenter m_graphPresenter;
        private RealTimeGridPresenter m_gridPresenter;

        private RealTimeManagedStatistics m_managedStatistics;
        private RealTimeResourceStatistics m_resourceStatistics;

        #region Constructors

        /// <summary>
        /// Constructs a new <see cref="RealTimePresenter"/>.
        /// </summary>
        /// <param name="owner">The owner presenter.</param>
        internal RealTimePresenter(ProfilerMainPresenter owner)
			: base(owner, RealTimeViewModel.Create(owner.FieldCaptions))
		{
            // The view model built in the base initializer is read back through base.ViewModel and
            // cast to its concrete type.
            viewModel = (RealTimeViewModel)base.ViewModel;

            // The statistics instances are kept in fields so Dispose unsubscribes from the same
            // objects it subscribed to here.
            m_managedStatistics = m_realTimeDataProvider.ManagedStatistics;
            m_managedStatistics.PropertiesUpdated += managedStatistics_PropertiesUpdated;
            m_resourceStatistics = m_realTimeDataProvider.ResourceStatistics;
            m_resourceStatistics.PropertiesUpdated += resourceStatistics_PropertiesUpdated;

            m_gridPresenter = new RealTimeGridPresenter(this, viewModel.GridViewModel);
            m_graphPresenter = new RealTimeGraphPresenter(this, viewModel.GraphViewModel);

            // Feeds the current statistics once so the graph has values before the first
            // PropertiesUpdated event fires.
            m_graphPresenter.UpdateManagedStatistics(m_managedStatistics);
            m_graphPresenter.UpdateResourceStatistics(m_resourceStatistics);
            m_realTimeDataProvider.HasStaleEntriesChanged += realTimeDataProvider_HasStaleEntriesChanged;
	
            Comparison.ExecutionContextFilterChanged+=Comparison_ExecutionContextFilterChanged;

            // isUpdateSuspended starts false, so a hidden view suspends the provider here, while a
            // visible view leaves it running.
            UpdateSuspended();
            viewModel.MainProgress = owner.ViewModel.MainProgress;
            viewModel.PropertyChanged+=viewModel_PropertyChanged;
            // Initial values are copied here; later changes arrive through
            // viewModel_PropertyChanged and PresenterSettingsChanged.
            m_realTimeDataProvider.AveragingTime = viewModel.AveragingTime;
            m_realTimeDataProvider.AssociateMemory = PresenterSettings.AssociateMemory;
		}

        protected internal override void PresenterSettingsChanged(PropertyChangedEventArgs e)
        {
            base.PresenterSettingsChanged(e);
            // AssociateMemory is re-read on every settings change, whichever property raised it.
            m_realTimeDataProvider.AssociateMemory = PresenterSettings.AssociateMemory;
        }

        private void viewModel_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Properties are matched by literal name; any other property change is ignored.
            if(e.PropertyName == "AveragingTime")
            {
                m_realTimeDataProvider.AveragingTime = viewModel.AveragingTime;
            } else if(e.PropertyName=="Visible")
            {
                UpdateSuspended(); 
            }
        }

        private bool isUpdateSuspended;
        /// <summary>
        /// Calls Suspend or Resume only when visibility flips, for example Visible true to false
        /// calls Suspend once, and a repeated false notification does nothing.
        /// </summary>
        private void UpdateSuspended()
        {
            bool shouldSuspend = !viewModel.Visible;
            if(shouldSuspend != isUpdateSuspended)
            {
                isUpdateSuspended = shouldSuspend; 
                if(isUpdateSuspended)
                {
                    m_realTimeDataProvider.Suspend();
                } else
                {
                    m_realTimeDataProvider.Resume();
                }
            }
        }

        private void realTimeDataProvider_HasStaleEntriesChanged(object sender, EventArgs e)
        {
            // Grid and graph always receive the same stale flag from the provider.
            viewModel.GridViewModel.HasStaleEntries = m_realTimeDataProvider.HasStaleEntries;
            viewModel.GraphViewModel.HasStaleEntries = m_realTimeDataProvider.HasStaleEntries;
        }

        #endregion

        #region Implementation of IRealTimePresenter

        /// <summary>
        /// Gets the real-time tracker's view model.
        /// </summary>
        public RealTimeViewModel ViewModel
		{
			get{return viewModel;}
		}

        public CombinedRealTimeDataProvider BufferProvider
        {
            get { return m_realTimeDataProvider; }
        }

        protected internal override void ProcessChanged()
        {
            base.ProcessChanged();
            GaltaVan.Profiler.ProfiledProcess process = Process;
            // The provider gets the new process before UpdateSession copies the filter into it.
            m_realTimeDataProvider.Process = process;
            UpdateSession();
        }

        protected internal override void SessionChanged()
        {
            base.SessionChanged();
            UpdateSession();
        }

        private void Comparison_ExecutionContextFilterChanged(object sender, EventArgs e)
        {
            // The filter is copied from the shared Comparison object and is not stored in this
            // presenter.
            m_realTimeDataProvider.ExecutionContextFilter = Comparison.ExecutionContextFilter;
        }

        /// <summary>
        /// Unhooks the handlers added in the constructor so the shared Comparison and the
        /// statistics objects do not keep this presenter alive, and suspends the provider's sampling.
        /// HasStaleEntriesChanged is left attached.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Comparison.ExecutionContextFilterChanged-=Comparison_ExecutionContextFilterChanged;
            m_managedStatistics.PropertiesUpdated -= managedStatistics_PropertiesUpdated;
            m_resourceStatistics.PropertiesUpdated -= resourceStatistics_PropertiesUpdated;
            viewModel.PropertyChanged -= viewModel_PropertyChanged;
            // Goes through the same flag as UpdateSuspended, so a provider already suspended
            // because the view was hidden is not suspended twice.
            if(!isUpdateSuspended)
            {
                isUpdateSuspended = true;
                m_realTimeDataProvider.Suspend();
            }
        }
        private void UpdateSession()
        {
            // Toggles resource panels and captions between the types-only and types/resources
            // wording.
            bool hasResourceTracking = ResourceTrackerEnabled;
            ViewModel.ResourcesVisible = hasResourceTracking;
            if (ResourceTrackerEnabled)
            {
                viewModel.GridPanelCaption = "Types/Resources";
                viewModel.SelectedGroupCaption = "Selected types/resources";
            }
            else
            {
                viewModel.GridPanelCaption = "Types";
                viewModel.SelectedGroupCaption = "Selected types";
            }

            // Re-copies the comparison's filter so the provider matches it after a process or
            // session change, not only when the filter event fires.
            m_realTimeDataProvider.ExecutionContextFilter = Comparison.ExecutionContextFilter;
        }

        private void managedStatistics_PropertiesUpdated(object sender, EventArgs e)
        {
            m_graphPresenter.UpdateManagedStatistics(m_managedStatistics);
        }

        private void resourceStatistics_PropertiesUpdated(object sender, EventArgs e)
        {
            m_graphPresenter.UpdateResourceStatistics(m_resourceStatistics);
        }

        /// <summary>
        /// Gets the graph presenter used by the real-time tracker presenter.
        /// </summary>
        public IRealTimeGraphPresenter GraphPresenter
        {
            get { return m_graphPresenter; }
        }

        public IRealTimeGridPresenter GridPresenter
        {
            get { return m_gridPresenter; }
        }

        internal void AddCollectedType(ManagedType managedType)
        {
            // Each collected-item method reads RealTimeData anew and throws
            // InvalidOperationException when it is null instead of forwarding the call.
            var realTimeData = m_realTimeDataProvider.RealTimeData;
            if(realTimeData == null)
            {
                throw new InvalidOperationException("Cannot add a collected type when no realtime data exists");
            }

            realTimeData.AddCollectedType(managedType);
        }

        internal void RemoveCollectedType(ManagedType managedType)
        {
            var realTimeData = m_realTimeDataProvider.RealTimeData;
            if (realTimeData == null)
            {
                throw new InvalidOperationException("Cannot remove a collected type when no realtime data exists");
            }

            realTimeData.RemoveCollectedType(managedType);
        }

        internal void AddCollectedResource(UnmanagedResource resource)
        {
            var realTimeData = m_realTimeDataProvider.RealTimeData;
            if (realTimeData == null)
            {
                throw new InvalidOperationException("Cannot add a collected resource when no realtime data exists");
            }

            realTimeData.AddCollectedResource(resource);
        }

        internal void RemoveCollectedType(UnmanagedResource resource)
        {
            var realTimeData = m_realTimeDataProvider.RealTimeData;
            if (realTimeData == null)
            {
                throw new InvalidOperationException("Cannot remove a collected resource when no realtime data exists");
            }

            realTimeData.RemoveCollectedResource(resource);
        }
        #endregion


    }
}
