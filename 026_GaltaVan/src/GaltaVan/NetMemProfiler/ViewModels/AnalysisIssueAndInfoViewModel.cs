namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// Analysis issues together with the info text of what a details pane shows: a header line and
    /// the contents, each plain or formatted text.
    /// </summary>
    public class AnalysisIssueAndInfoViewModel : AnalysisIssueViewModel
    {
        private object? headerText;
        private object? contentsText;

        public AnalysisIssueAndInfoViewModel()
        {
        }

        public object? HeaderText
        {
            get => this.headerText;
            set
            {
                if (this.headerText != value)
                {
                    this.headerText = value;
                    this.RaisePropertyChanged(nameof(this.HeaderText));
                }
            }
        }

        public object? ContentsText
        {
            get => this.contentsText;
            set
            {
                if (this.contentsText != value)
                {
                    this.contentsText = value;
                    this.RaisePropertyChanged(nameof(this.ContentsText));
                }
            }
        }
    }
}
