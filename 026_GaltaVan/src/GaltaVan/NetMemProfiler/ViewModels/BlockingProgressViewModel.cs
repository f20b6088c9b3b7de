namespace GaltaVan.NetMemProfiler.ViewModels
{
    using System.Windows.Input;

    /// <summary>
    /// Progress of a wait that blocks the user interface: tells the window whether its controls
    /// (or only a limited set of them) stay enabled, and holds the command that cancels the wait.
    /// </summary>
    public class BlockingProgressViewModel : ProgressViewModel
    {
        private bool isUiEnabled = true;
        private bool isLimitedUiEnabled = true;
        private ICommand cancelCommand;

        public bool IsUiEnabled
        {
            get { return this.isUiEnabled; }
            set
            {
                if (this.isUiEnabled != value)
                {
                    this.isUiEnabled = value;
                    RaisePropertyChanged(nameof(IsUiEnabled));
                }
            }
        }

        public bool IsLimitedUiEnabled
        {
            get { return this.isLimitedUiEnabled; }
            set
            {
                if (this.isLimitedUiEnabled != value)
                {
                    this.isLimitedUiEnabled = value;
                    RaisePropertyChanged(nameof(IsLimitedUiEnabled));
                }
            }
        }

        public ICommand CancelCommand
        {
            get { return this.cancelCommand; }
            set
            {
                if (this.cancelCommand != value)
                {
                    this.cancelCommand = value;
                    RaisePropertyChanged(nameof(CancelCommand));
                }
            }
        }
    }
}
