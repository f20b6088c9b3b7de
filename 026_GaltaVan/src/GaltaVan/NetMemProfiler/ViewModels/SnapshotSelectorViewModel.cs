using DevExpress.Mvvm.POCO;

using GaltaVan.ComponentModel;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Runtime;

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

        /// <summary>
        /// The snapshot shown, the snapshot it is compared with (ProcessSnapshotHeader.Empty for
        /// none), and the runtime and AppDomain the data is limited to (null for all).
        /// </summary>
        public virtual ProcessSnapshotHeader SelectedSnapshot { get; set; }

        public virtual ProcessSnapshotHeader ComparisonSnapshot { get; set; }

        public virtual ManagedRuntime SelectedRuntime { get; set; }

        public virtual ManagedAppDomain SelectedAppDomain { get; set; }

        /// <summary>
        /// True while the selected snapshots are being compared.
        /// </summary>
        public virtual bool IsComparing { get; set; }
    }
}
