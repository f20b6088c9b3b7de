using DevExpress.Mvvm.POCO;
using GaltaVan.ComponentModel;

namespace GaltaVan.NetMemProfiler.Updates
{
    /// <summary>
    /// The view model of AvailableUpdatesWindow: the newest release covered by the current key, the
    /// newest one that is not, and whether the user turns the update check off.
    /// </summary>
    public class AvailableUpdatesViewModel : ObservableBase
    {
        // Called by the POCO view model factory
        protected AvailableUpdatesViewModel()
        {
        }

        /// <summary>
        /// Either release may be null when there is no such release.
        /// </summary>
        public static AvailableUpdatesViewModel Create(UpdateChecker.Release latestAvailable, UpdateChecker.Release latestUnavailable)
        {
            var vm = ViewModelSource.Create(() => new AvailableUpdatesViewModel());
            vm.LatestAvailable = latestAvailable;
            vm.LatestUnavailable = latestUnavailable;
            return vm;
        }

        public UpdateChecker.Release LatestAvailable { get; private set; }

        public UpdateChecker.Release LatestUnavailable { get; private set; }

        public virtual bool DisableUpdateCheck { get; set; }
    }
}
