/*
 * A top-level profiler view model that groups the page view models, the command-data objects, the
 * snapshot selector, progress, status and command mappings. Instances come from the Create
 * factory, because the constructor is protected. The constructor builds only the snapshot
 * selector, progress, mappings and status. Most other children and command data have internal
 * setters and are assigned inside the assembly afterwards, so they stay null until then. The
 * selected page is not stored: SelectedPage reads it from and writes it to the pages' Active
 * flags. FieldSetItem turns FieldSet values into display labels.
 */
namespace GaltaVan.NetMemProfiler.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using DevExpress.Mvvm;
    using DevExpress.Mvvm.POCO;
    using GaltaVan.Mvvm;
    using GaltaVan.NetMemProfiler.Presenters;
    using GaltaVan.Rpc;

    public class ProfilerMainViewModel : ProfilerViewModelBase
    {
        private ObservableCollection<ProfilerViewModelBase> pages = new ObservableCollection<ProfilerViewModelBase>();

        private NewCommandData stopProfilerCommandData;

        private TasksViewModel tasksView;

        /// <summary>
        /// Protected, so outside code goes through Create rather than calling new directly.
        /// </summary>
        protected ProfilerMainViewModel()
            : base()
        {
            this.SnapshotSelector = SnapshotSelectorViewModel.Create();

            // These three have private or no setters, so the constructor is the place where they
            // get their values.
            this.MainProgress = new BlockingProgressViewModel();
            this.CommandMappings = new CommandMappingCollection();
            this.Status = new StatusViewModel();
        }


        /// <summary>
        /// ViewModelSource.Factory returns a delegate that builds instances through the DevExpress
        /// POCO mechanism. The lambda reaches the protected constructor because it is inside the
        /// class.
        /// </summary>
        public static Func<ProfilerMainViewModel> Create = ViewModelSource.Factory<ProfilerMainViewModel>(() => new ProfilerMainViewModel());

        public IDialogServices DialogServices
        {
            // The service is looked up again on every read and is not cached.
            get { return this.GetService<IDialogServices>(); }
        }

        public virtual IDialogService DialogService
        {
            // The body here returns null, and the property is virtual so a derived type can supply
            // the service.
            get { return null; }
        }

        public ProfilerPresenterSettings Settings { get; internal set; }

        public StatusViewModel Status { get; private set; }

        public StartViewModel Start { get; internal set; }

        public TypesAndResourcesViewModel TypesAndResources { get; internal set; }

        public TypeAndResourceDetailsViewModel TypeAndResourceDetails { get; internal set; }

        public TypeAndResourceInstanceDetailsViewModel InstanceDetails { get; internal set; }

        public CallStacksAndMethodsViewModel CallStacksAndMethods { get; internal set; }

        public NativeMemoryViewModel NativeMemory { get; internal set; }

        public GaltaVan.Profiler.RealTime.ViewModels.RealTimeViewModel RealTime { get; internal set; }

        public SnapshotSelectorViewModel SnapshotSelector { get; private set; }

        public BlockingProgressViewModel MainProgress { get; }

        public NewCommandData SaveCommandData { get; internal set; }

        public NewCommandData SaveAsCommandData { get; internal set; }

        public ListCommandData FieldSetsCommandData { get; internal set; }

        public CheckCommandData ShowPerSecCommandData { get; internal set; }

        public CheckCommandData ShowPercentCommandData { get; internal set; }

        public CheckCommandData IgnoreFrameworkIssuesCommandData { get; internal set; }

        public CheckCommandData OnlyNewIssuesCommandData { get; internal set; }

        public NewCommandData ShowConditionalFormattingCommandData { get; internal set; }

        public NewCommandData UseTotalsConditionalFormattingCommandData { get; internal set; }

        public NewCommandData StartProfilerCommandData { get; internal set; }

        public NewCommandData CancelAnalysisCommandData { get; internal set; }

        public NewCommandData StopProfilerCommandData
        {
            get { return this.stopProfilerCommandData; }
            internal set { this.stopProfilerCommandData = value; }
        }

        public NewCommandData ShowMemLeakCommandData { get; internal set; }

        public NewCommandData ShowDetailsCommandData { get; internal set; }

        public CheckCommandData TrackPeakSnapshotCommandData { get; internal set; }

        public CheckCommandData NoAutoDetectTrivialDuplicatesCommandData { get; internal set; }
        public CheckCommandData OnlyDetectTrivialDuplicatesCommandData { get; internal set; }
        public CheckCommandData AutoDetectAllDuplicatesCommandData { get; internal set; }

        public System.Windows.Input.ICommand DetectDuplicatesCommand { get; internal set; }

        public System.Windows.Input.ICommand ManageSnapshotsCommand { get; internal set; }

        public CommandMappingCollection CommandMappings { get; private set; }
        public TasksViewModel TasksView
        {
            get => this.tasksView;
            internal set
            {
                // Replacing the value first clears the old view model's parent and then sets this
                // as the new one's parent. Assigning the same instance again does nothing. A value
                // that does not implement ISupportParentViewModel is stored without any parent
                // link.
                if (this.tasksView != value)
                {
                    (this.tasksView as ISupportParentViewModel)?.SetParentViewModel(null);
                    this.tasksView = value;
                    (this.tasksView as ISupportParentViewModel)?.SetParentViewModel(this);
                }
            }
        }

        public ProfilerViewModelBase SelectedPage
        {
            get
            {
                // Returns the first page whose Active flag is true, and null when Pages is empty
                // or no page is active.
                foreach (var page in this.pages)
                {
                    if (page.Active)
                    {
                        return page;
                    }
                }

                return null;
            }

            set
            {
                // Sets Active to true only on the page equal to value and false on every other
                // page. For pages A, B and C with B active, setting C leaves only C active, so the
                // getter then returns C. Passing null or a page that is not in Pages deactivates
                // them all. This setter raises no SelectedPage change notification.
                foreach (var page in this.pages)
                {
                    page.Active = page == value;
                }
            }
        }

        public ObservableCollection<ProfilerViewModelBase> Pages
        {
            get
            {
                // Returns the live collection itself, so callers add and remove pages on it
                // directly.
                return this.pages;
            }
        }

        public override void Dispose()
        {
            // Only forwards to the base Dispose.
            base.Dispose();
        }
    }

    /// <summary>
    /// Wraps a FieldSet value so that ToString can supply its display label.
    /// </summary>
    public class FieldSetItem
    {
        internal FieldSetItem(FieldSet fieldSet)
        {
            this.FieldSet = fieldSet;
        }

        public FieldSet FieldSet { get; private set; }

        public override string ToString()
        {
            switch(this.FieldSet)
            {
                case FieldSet.Standard:
                    return "Standard";
                case FieldSet.Dispose:
                    return "Dispose info";
                case FieldSet.LeakAssertion:
                    return "Memory leaks";
                case FieldSet.HeapUtilization:
                    return "Heap utilization";
                // Any other value, including a number cast to FieldSet that matches no named
                // member, throws instead of returning a label.
                default:
                    throw new InvalidOperationException("Invalid view.");
            }
        }
    }
}
