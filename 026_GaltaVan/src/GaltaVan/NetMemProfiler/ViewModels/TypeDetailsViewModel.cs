/*
 * Bundles the state of the type details page: two instance list view models, one per item plus one
 * grouped by type, a root paths browser, a call stacks browser, static fields, an instance graph,
 * analysis info and several progress view models, all created once in the constructor. Flags such
 * as IncludeUnreachable, GroupByType and the list's visibility and active state are stored with
 * change-only notification. Commands are assigned from inside the assembly, since each setter is
 * internal. InstancesList chooses between the two lists at each read according to the grouped
 * list's Active flag. Clear and Dispose act on both lists regardless of which one is in use.
 */
using DevExpress.Data.Extensions;
using GaltaVan.Metadata.Managed;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.Visualization.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class TypeDetailsViewModel : DetailsViewModel
    {
        public TypeDetailsViewModel()
        {
            // The grouped list is constructed directly, unlike the per-item list below.
            this.groupedInstancesList = new GroupedInstancesListViewModel();
            // Made through ViewModelSource, so its DialogFlyoutService finds the view's flyout service.
            this.typeInstancesList = DevExpress.Mvvm.POCO.ViewModelSource.Create(() => new TypeInstancesListViewModel());
            this.RootPathsBrowser = new TypeRootPathsBrowserViewModel();
            this.RootPathsProgress = new ProgressViewModel();
            this.CallStacksBrowser = new CallStacksBrowserViewModel();
            this.RetrieveInstancesProgress = new ProgressViewModel();
            this.CompareFilterProgress = new ProgressViewModel();
            this.InstancesCalculationProgress = new ProgressViewModel();
            this.InstancesGraph = new DualGraphViewModel { IsInstanceGraph = false };
            this.InfoAndIssues = new AnalysisIssueAndInfoViewModel();
            this.StaticFields = new FieldsViewModel();

        }

        /// <summary>
        /// Plain auto-property with no change notification.
        /// </summary>
        public ManagedType? SelectedType { get; set; }

        private bool includeUnreachable;

        /// <summary>
        /// Starts true while the other flags start false; the setter is internal, so only code in
        /// this assembly can hide the option.
        /// </summary>
        private bool includeUnreachableVisible = true;

        /// <summary>
        /// Stores the user's choice; this class doesn't reload instances when it changes.
        /// </summary>
        public bool IncludeUnreachable
        {
            get
            {
                return this.includeUnreachable;
            }
            set
            {
                if (this.includeUnreachable != value)
                {
                    this.includeUnreachable = value;
                    this.RaisePropertyChanged("IncludeUnreachable");
                }
            }
        }

        public bool IncludeUnreachableVisible
        {
            get
            {
                return this.includeUnreachableVisible;
            }
            internal set
            {
                if (this.includeUnreachableVisible != value)
                {
                    this.includeUnreachableVisible = value;
                    this.RaisePropertyChanged("IncludeUnreachableVisible");
                }
            }
        }

        private bool groupByType;
        private bool groupByTypeVisible;

        /// <summary>
        /// Both list fields are assigned only in the constructor; which one is in use is read from
        /// the grouped list's Active flag.
        /// </summary>
        private GroupedInstancesListViewModel groupedInstancesList;

        private TypeInstancesListViewModel typeInstancesList;

        /// <summary>
        /// Stored flag only; this class doesn't switch the grouped list's Active state when it
        /// changes.
        /// </summary>
        public bool GroupByType
        {
            get
            {
                return this.groupByType;
            }
            set
            {
                if (this.groupByType != value)
                {
                    this.groupByType = value;
                    this.RaisePropertyChanged("GroupByType");
                }
            }
        }

        public bool GroupByTypeVisible
        {
            get
            {
                return this.groupByTypeVisible;
            }
            set
            {
                if (this.groupByTypeVisible != value)
                {
                    this.groupByTypeVisible = value;
                    this.RaisePropertyChanged("GroupByTypeVisible");
                }
            }
        }

        private bool instancesListActive;

        /// <summary>
        /// Uses nameof for the notification, so the event name follows a rename of the property.
        /// </summary>
        public bool InstancesListActive
        {
            get
            {
                return this.instancesListActive;
            }
            set
            {
                if (this.instancesListActive != value)
                {
                    this.instancesListActive = value;
                    this.RaisePropertyChanged(nameof(this.InstancesListActive));
                }
            }
        }

        private bool instancesListVisible;

        public bool InstancesListVisible
        {
            get
            {
                return this.instancesListVisible;
            }
            set
            {
                if (this.instancesListVisible != value)
                {
                    this.instancesListVisible = value;
                    this.RaisePropertyChanged("InstancesListVisible");
                }
            }
        }

        public InstancesListViewModelBase InstancesList
        {
            get
            {
                // The grouped list wins when its Active flag is true; otherwise the per-item list
                // is returned. The cast gives both operands of the conditional the common base
                // type.
                return this.groupedInstancesList.Active ? this.groupedInstancesList : (InstancesListViewModelBase)this.typeInstancesList;
            }
        }

        public TypeInstancesListViewModel TypeInstancesList
        {
            get
            {
                return this.typeInstancesList;
            }
        }

        public GroupedInstancesListViewModel GroupedInstancesList
        {
            get
            {
                return this.groupedInstancesList;
            }
        }

        public TypeRootPathsBrowserViewModel RootPathsBrowser { get; private set; }

        public ProgressViewModel RootPathsProgress { get; private set; }

        public CallStacksBrowserViewModel CallStacksBrowser { get; private set; }

        public FieldsViewModel StaticFields { get; private set; }

        public DualGraphViewModel InstancesGraph { get; private set; }

        public ICommand? ShowDerivedCommand { get; internal set; }

        public ICommand? SaveFilterCommand { get; internal set; }

        public ICommand? ComparisonFilterCommand { get; internal set; }

        /// <summary>
        /// Constant true, so the comparison filter control is always shown.
        /// </summary>
        public bool ComparisonFilterVisible
        {
            get
            {
                return true;
            }
        }


        private string? instancesErrorMessage;

        /// <summary>
        /// The setter is internal, so only code in the assembly reports an error text; null or an
        /// unchanged value raises nothing.
        /// </summary>
        public string? InstancesErrorMessage
        {
            get
            {
                return this.instancesErrorMessage;
            }

            internal set
            {
                if (this.instancesErrorMessage != value)
                {
                    this.instancesErrorMessage = value;
                    this.RaisePropertyChanged("InstancesErrorMessage");
                }
            }
        }

        /// <summary>
        /// Runs the base disposal first, then disposes the two instance lists this object created.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (this.typeInstancesList is not null)
            {
                this.typeInstancesList.Dispose();
            }

            if (this.groupedInstancesList is not null)
            {
                this.groupedInstancesList.Dispose();
            }
        }

        /// <summary>
        /// This progress object and the two below are created once in the constructor and only
        /// replaced from inside the class.
        /// </summary>
        public ProgressViewModel RetrieveInstancesProgress
        {
            get;
            private set;
        }

        public ProgressViewModel CompareFilterProgress
        {
            get;
            private set;
        }

        private string? layoutName;
        public string? LayoutName
        {
            get
            {
                return this.layoutName;
            }

            set
            {
                if(this.layoutName != value)
                {
                    this.layoutName = value;
                    this.RaisePropertyChanged("LayoutName");
                }
            }
        }

        /// <summary>
        /// Unlike the other progress objects, this one isn't created by the constructor; it is
        /// assigned from inside the assembly.
        /// </summary>
        public ProgressViewModel MainProgress
        {
            get;
            internal set;
        }

        public ProgressViewModel InstancesCalculationProgress
        {
            get;
            private set;
        }

        public AnalysisIssueAndInfoViewModel? InfoAndIssues
        {
            get;
            private set;
        }

        public bool CallStacksVisible
        {
            get;
            set;
        }

        /// <summary>
        /// Empties both lists, so switching between grouped and per-item display afterwards shows
        /// no rows from earlier data.
        /// </summary>
        internal void Clear()
        {
            this.TypeInstancesList.Clear();
            this.GroupedInstancesList.Clear();
        }
    }

    /// <summary>
    /// Holds the name of a field to sort by.
    /// </summary>
    public class SortInfo
    {
        public SortInfo()
        {
        }

        public string? FieldName { get; set; }

        private System.ComponentModel.ListSortDirection Direction { get; set; }
    }
}
