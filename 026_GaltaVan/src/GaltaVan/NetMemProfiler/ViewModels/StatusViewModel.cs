using GaltaVan.ComponentModel;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// The status bar of the main window: the last profiler status handed over by the main
    /// presenter.
    /// </summary>
    public class StatusViewModel : ObservableBase
    {
        private ProfilerStatus status;

        public ProfilerStatus Status
        {
            get { return this.status; }
        }

        public void Update(ProfilerStatus status)
        {
            this.status = status;
            this.RaisePropertyChanged(nameof(this.Status));
        }
    }
}
