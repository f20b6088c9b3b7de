using DevExpress.Mvvm.POCO;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.RealTime.ViewModels;

namespace GaltaVan.Profiler.Settings.ViewModels
{
    /// <summary>
    /// The real-time page: the layouts of the real-time view, shown without their data (the
    /// summary is created for layout editing only).
    /// </summary>
    public class RealTimeSettingsViewModel : SettingsPageViewModel
    {
        protected RealTimeSettingsViewModel()
        {
            this.Caption = "Real-time";
            this.Layouts = RealTimeSummaryViewModel.Create(new FieldCaptions(), true);
        }

        public RealTimeSummaryViewModel Layouts { get; }

        public static RealTimeSettingsViewModel Create()
        {
            return ViewModelSource.Create(() => new RealTimeSettingsViewModel());
        }
    }
}
