using GaltaVan.ComponentModel;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// The analysis issues of what a details pane shows: a short header version and the full
    /// version of the issue text (null when there are no issues), and the command for the issue
    /// links in them.
    /// </summary>
    public class AnalysisIssueViewModel : ObservableBase
    {
        private object? headerIssuesContent;
        private object? fullIssuesContent;

        public AnalysisIssueViewModel()
        {
        }

        public object? HeaderIssuesContent
        {
            get => this.headerIssuesContent;
            set
            {
                if (this.headerIssuesContent != value)
                {
                    this.headerIssuesContent = value;
                    this.RaisePropertyChanged(nameof(this.HeaderIssuesContent));
                }
            }
        }

        public object? FullIssuesContent
        {
            get => this.fullIssuesContent;
            set
            {
                if (this.fullIssuesContent != value)
                {
                    this.fullIssuesContent = value;
                    this.RaisePropertyChanged(nameof(this.FullIssuesContent));
                }
            }
        }

        public IssueLinkCommand? LinkClickCommand { get; set; }
    }
}
