/*
 * Defines the Instance Tracking settings page, which only sets its caption; instances come from
 * Create through DevExpress ViewModelSource.
 */
using DevExpress.Mvvm.POCO;

namespace GaltaVan.Profiler.Settings.ViewModels
{
    public class InstanceTrackingViewModel : SessionSettingsViewModel
    {
        protected InstanceTrackingViewModel()
        {
            this.Caption = "Instance Tracking";
        }

        public static InstanceTrackingViewModel Create()
        {
            return ViewModelSource.Create(() => new InstanceTrackingViewModel());
        }
    }
}
