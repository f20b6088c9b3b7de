using System.Collections.Generic;
using System.Windows.Input;
using DevExpress.Mvvm.POCO;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.ResourceTracker.Presenters;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace GaltaVan.NetMemProfiler.ResourceTracker
{
    /// <summary>
    /// Details pane for one unmanaged resource instance: its creation info, related (nested and
    /// outer) instances, referrers, root paths and creation call stack. It builds its own child
    /// panes, which live as long as it does.
    /// </summary>
    public class ResourceInstanceDetailsViewModel : DetailsViewModel
    {
        private string creationInfo;
        private bool onlyIncludeIdentifiedRoots;
        private IList<RelatedInstanceEntry> relatedInstances;
        private RelatedInstanceEntry selectedRelatedInstance;

        // Called by the POCO view model factory
        protected ResourceInstanceDetailsViewModel()
        {
            // The child panes are created once here and have private setters, so views bound to
            // them never see them replaced.
            this.IssuesAndInfo = new AnalysisIssueAndInfoViewModel();
            this.Referrers = new ReferrersViewModel();
            this.RootGraphList = new RootGraphListViewModel<GaltaVan.Profiler.Memory.TypeInstanceId>();
            this.CallStackFrames = new CallStackFramesViewModel();
        }

        public static ResourceInstanceDetailsViewModel Create()
        {
            // ViewModelSource.Create builds the POCO subclass, which is why the constructor is
            // protected. An instance made with new would lack the generated additions.
            return ViewModelSource.Create(() => new ResourceInstanceDetailsViewModel());
        }

        public AnalysisIssueAndInfoViewModel IssuesAndInfo { get; private set; }

        public ReferrersViewModel Referrers { get; private set; }

        public RootGraphListViewModel<GaltaVan.Profiler.Memory.TypeInstanceId> RootGraphList { get; private set; }

        public CallStackFramesViewModel CallStackFrames { get; private set; }

        /// <summary>
        /// MainProgress and ShowDetailsCommand stay null until code in this assembly assigns them.
        /// </summary>
        public ProgressViewModel MainProgress { get; internal set; }

        public ICommand ShowDetailsCommand { get; internal set; }

        /// <summary>
        /// Set by the view when the related instances grid is attached; null until then.
        /// </summary>
        public IGridService RelatedInstancesGridService { get; set; }

        public string CreationInfo
        {
            get => this.creationInfo;
            set
            {
                if (this.creationInfo != value)
                {
                    this.creationInfo = value;
                    this.RaisePropertyChanged(nameof(this.CreationInfo));
                }
            }
        }

        public bool OnlyIncludeIdentifiedRoots
        {
            get => this.onlyIncludeIdentifiedRoots;
            set
            {
                if (this.onlyIncludeIdentifiedRoots != value)
                {
                    this.onlyIncludeIdentifiedRoots = value;
                    this.RaisePropertyChanged(nameof(this.OnlyIncludeIdentifiedRoots));
                }
            }
        }

        public IList<RelatedInstanceEntry> RelatedInstances
        {
            get => this.relatedInstances;
            set
            {
                // This compares references. A new list with the same entries still raises
                // PropertyChanged. Changing the current list in place raises nothing, so the grid
                // is only told about a whole new list.
                if (this.relatedInstances != value)
                {
                    this.relatedInstances = value;
                    this.RaisePropertyChanged(nameof(this.RelatedInstances));
                }
            }
        }

        public RelatedInstanceEntry SelectedRelatedInstance
        {
            get => this.selectedRelatedInstance;
            set
            {
                if (this.selectedRelatedInstance != value)
                {
                    this.selectedRelatedInstance = value;
                    this.RaisePropertyChanged(nameof(this.SelectedRelatedInstance));
                }
            }
        }
    }
}
