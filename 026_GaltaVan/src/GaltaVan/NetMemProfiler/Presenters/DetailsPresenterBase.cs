using System;
using System.ComponentModel;

using GaltaVan.ComponentModel;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Base of the presenters of the main view's pages and of their sub views. The presenter is
    /// registered with the main presenter, which passes on the session, comparison, analysis,
    /// filter and settings changes through the overridable notification methods.
    /// </summary>
    public abstract class DetailsPresenterBase : IDetailsPresenter, IDisposable
    {
        private readonly ProfilerMainPresenter mainPresenter;
        private ProfilerViewModelBase viewModel;
        private readonly UpdateLock updateLock = new UpdateLock();

        /// <summary>
        /// Occurs when the page of this presenter has become the selected page of the main view.
        /// </summary>
        public event EventHandler Activated;

        protected DetailsPresenterBase(ProfilerMainPresenter mainPresenter)
            : this(mainPresenter, null)
        {
        }

        /// <summary>
        /// Subscribes to the view model, the presenter settings and the main view model, and
        /// registers with the main presenter. Dispose undoes each of these steps, so a presenter
        /// that is never disposed stays registered and keeps receiving notifications.
        /// </summary>
        protected DetailsPresenterBase(ProfilerMainPresenter mainPresenter, ProfilerViewModelBase viewModel)
        {
            this.mainPresenter = mainPresenter;
            this.viewModel = viewModel;

            if (viewModel != null)
            {
                viewModel.PropertyChanged += this.viewModel_PropertyChanged;
            }
            mainPresenter.PresenterSettings.PropertyChanged += this.presenterSettings_PropertyChanged;
            mainPresenter.ViewModel.PropertyChanged += this.mainViewModel_PropertyChanged;

            mainPresenter.AddDetailsPresenter(this);
        }

        /// <summary>
        /// Sub presenter sharing its parent's main presenter. Parent is set only after the chained
        /// constructor has registered this presenter, so Parent is still null during registration.
        /// </summary>
        protected DetailsPresenterBase(DetailsPresenterBase parentPresenter, ProfilerViewModelBase viewModel)
            : this(parentPresenter.MainPresenter, viewModel)
        {
            this.Parent = parentPresenter;
        }

        public ProfilerMainPresenter MainPresenter => this.mainPresenter;

        protected ProfilerMainPresenter Owner => this.mainPresenter;

        /// <summary>
        /// The presenter whose page shows this presenter's view, or null for a page presenter.
        /// </summary>
        public DetailsPresenterBase Parent { get; set; }

        public ProfilerViewModelBase ViewModel
        {
            get => this.viewModel;
            // A presenter that creates its view model after construction hands it over here.
            protected set
            {
                // The old view model is unsubscribed before the swap, so it no longer reaches
                // OnViewModelPropertyChanged.
                if (this.viewModel != null)
                {
                    this.viewModel.PropertyChanged -= this.viewModel_PropertyChanged;
                }
                this.viewModel = value;
                if (value != null)
                {
                    value.PropertyChanged += this.viewModel_PropertyChanged;
                }
            }
        }

        public ProfilerSession Session => this.mainPresenter.Session;

        public ProfiledProcess Process => this.mainPresenter.Process;

        public ProfilerComparison Comparison => this.mainPresenter.Comparison;

        public ProfilerApplication Application => this.mainPresenter.Application;

        public ProfilerPresenterSettings PresenterSettings => this.mainPresenter.PresenterSettings;

        public Metadata.NameProvider NameProvider => this.mainPresenter.NameProvider;

        protected bool ResourceTrackerEnabled => this.mainPresenter.ResourceTrackerEnabled;

        /// <summary>
        /// Gets whether real-time data is collected, by the session or, without one, by the default
        /// settings.
        /// </summary>
        protected bool RealTimeTrackerEnabled => this.Session != null
            ? this.Session.CollectRealTime
            : this.Application.DefaultSettings.CollectRealTime;

        protected bool HasFullInstanceTracking => this.Comparison.HasFullInstanceTracking;

        protected bool HasComparisonCallStacks => this.Comparison.HasComparisonCallStacks;

        protected bool HasInstanceCallStacks => this.Comparison.HasInstanceCallStacks;

        protected bool IsPeakComparison => this.Comparison.IsPeakComparison;

        protected bool DualSessions => this.Comparison.DualSessions;

        protected bool ShowPerSec => this.PresenterSettings.ShowPerSec;

        protected bool ShowUtilPercent => this.PresenterSettings.ShowUtilPercent;

        /// <summary>
        /// A sub presenter is active when its parent is. A page presenter is active when its view
        /// model is the selected page. A presenter without a view model is never active.
        /// </summary>
        public bool IsActive => this.Parent != null
            ? this.Parent.IsActive
            : this.viewModel != null && this.mainPresenter.ViewModel.SelectedPage == this.viewModel;

        /// <summary>
        /// Gets whether the presenter shows something whose state can be stored.
        /// </summary>
        public virtual bool HasValidState => false;

        protected bool IsUpdating => this.updateLock.IsUpdating;

        protected UpdateHandle BeginUpdate()
        {
            return this.updateLock.BeginUpdate();
        }

        /// <summary>
        /// Brings the page of this presenter to the front; a sub presenter activates its parent.
        /// </summary>
        public void Activate()
        {
            if (this.Parent != null)
            {
                this.Parent.Activate();
            }
            else if (this.viewModel != null)
            {
                this.mainPresenter.ViewModel.SelectedPage = this.viewModel;
            }
        }

        public virtual DetailsPresenterState GetPresenterState()
        {
            return null;
        }

        public virtual void ApplyPresenterState(DetailsPresenterState viewState)
        {
        }

        /// <summary>
        /// The handler is invoked late-bound with this presenter as sender. An exception thrown by
        /// the handler arrives wrapped in a TargetInvocationException.
        /// </summary>
        protected void RaiseEvent(Delegate handler, EventArgs e)
        {
            handler?.DynamicInvoke(this, e);
        }

        protected virtual void OnActivated(EventArgs e)
        {
            this.Activated?.Invoke(this, e);
        }

        protected virtual void OnViewModelPropertyChanged(PropertyChangedEventArgs e)
        {
        }

        protected internal virtual void SessionChanged()
        {
        }

        protected internal virtual void SessionChanged(ProfilerSession oldSession)
        {
        }

        protected internal virtual void SessionStateChanged()
        {
        }

        protected internal virtual void ProcessChanged()
        {
        }

        protected internal virtual void ComparedSnapshotsChanged()
        {
        }

        protected internal virtual void ComparisonVersionChanged()
        {
        }

        protected internal virtual void AnalysisResultsChanged()
        {
        }

        protected internal virtual void ActiveFiltersChanged()
        {
        }

        protected internal virtual void SettingsChanged()
        {
        }

        protected internal virtual void PreferencesChanged()
        {
        }

        protected internal virtual void PresenterSettingsChanged(PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Unsubscribes the current view model, which may differ from the one passed to the
        /// constructor if ViewModel was set since.
        /// </summary>
        public virtual void Dispose()
        {
            if (this.viewModel != null)
            {
                this.viewModel.PropertyChanged -= this.viewModel_PropertyChanged;
            }
            this.mainPresenter.PresenterSettings.PropertyChanged -= this.presenterSettings_PropertyChanged;
            this.mainPresenter.ViewModel.PropertyChanged -= this.mainViewModel_PropertyChanged;

            this.mainPresenter.RemoveDetailsPresenter(this);
        }

        private void viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnViewModelPropertyChanged(e);
        }

        private void presenterSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.PresenterSettingsChanged(e);
        }

        private void mainViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only page presenters raise Activated from here. A sub presenter (Parent set) never
            // does, even when its parent's page is selected.
            if (e.PropertyName == nameof(ProfilerMainViewModel.SelectedPage)
                && this.Parent == null && this.viewModel != null
                && this.mainPresenter.ViewModel.SelectedPage == this.viewModel)
            {
                this.OnActivated(EventArgs.Empty);
            }
        }
    }
}
