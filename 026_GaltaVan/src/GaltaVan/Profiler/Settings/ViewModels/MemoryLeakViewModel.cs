/*
 * Defines the Memory Leak settings page. Whenever settings change, it enables the leak action
 * options only when the memory leak action is PerformActions.
 */
using DevExpress.Mvvm.POCO;

namespace GaltaVan.Profiler.Settings.ViewModels
{
    public class MemoryLeakViewModel : SessionSettingsViewModel
    {
        protected MemoryLeakViewModel()
        {
            this.Caption = "Memory Leak";
        }

        protected override void OnSettingsChanged()
        {
            base.OnSettingsChanged();

            AreActionsEnabled = Settings.MemLeakAction == MemoryLeakAction.PerformActions;
        }

        public virtual bool AreActionsEnabled { get; protected set; }

        public static MemoryLeakViewModel Create()
        {
            return ViewModelSource.Create(() => new MemoryLeakViewModel());
        }
    }
}
