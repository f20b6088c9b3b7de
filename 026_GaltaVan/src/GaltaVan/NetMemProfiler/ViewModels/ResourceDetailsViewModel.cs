namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// Resource details pane: the instances of the selected resource, their creation call stacks
    /// and the info and issues header. It builds its own child panes, which live as long as it
    /// does.
    /// </summary>
    public class ResourceDetailsViewModel : DetailsViewModel
    {
        private string? stackUnavailableMessage;

        public ResourceDetailsViewModel()
        {
            this.InstancesList = new ResourceInstancesListViewModel();
            this.CallStacksBrowser = new CallStacksBrowserViewModel();
            this.InfoAndIssues = new AnalysisIssueAndInfoViewModel();
        }

        public ResourceInstancesListViewModel InstancesList { get; private set; }

        public CallStacksBrowserViewModel CallStacksBrowser { get; private set; }

        public AnalysisIssueAndInfoViewModel InfoAndIssues { get; private set; }

        public ProgressViewModel MainProgress { get; internal set; }

        /// <summary>
        /// Shown instead of the call stacks when they can't be listed; null when they can.
        /// </summary>
        public string? StackUnavailableMessage
        {
            get
            {
                return this.stackUnavailableMessage;
            }
            internal set
            {
                if (this.stackUnavailableMessage != value)
                {
                    this.stackUnavailableMessage = value;
                    this.RaisePropertyChanged("StackUnavailableMessage");
                }
            }
        }
    }
}
