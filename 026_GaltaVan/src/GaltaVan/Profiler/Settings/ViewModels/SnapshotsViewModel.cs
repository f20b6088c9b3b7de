using DevExpress.Mvvm.POCO;

namespace GaltaVan.Profiler.Settings.ViewModels
{
    /// <summary>
    /// The page of the session settings on snapshot collection: peak and automatic snapshots.
    /// </summary>
    public class SnapshotsViewModel : SessionSettingsViewModel
    {
        protected SnapshotsViewModel()
        {
            this.Caption = "Snapshots";
        }

        public static SnapshotsViewModel Create()
        {
            return ViewModelSource.Create(() => new SnapshotsViewModel());
        }
    }
}
