using DevExpress.Mvvm.POCO;

using GaltaVan.ComponentModel;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// View model of the snapshot selector in the main window; filled by the SnapshotSelector
    /// presenter. Must be created through Create so that the POCO proxy raises change notifications.
    /// </summary>
    public class SnapshotSelectorViewModel : ObservableBase
    {
        public static SnapshotSelectorViewModel Create()
        {
            return ViewModelSource.Create(() => new SnapshotSelectorViewModel());
        }

        protected SnapshotSelectorViewModel()
        {
        }
    }
}
