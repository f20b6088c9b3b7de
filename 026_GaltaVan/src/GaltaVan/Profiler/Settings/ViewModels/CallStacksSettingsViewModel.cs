using DevExpress.Mvvm.POCO;

namespace GaltaVan.Profiler.Settings.ViewModels
{
    /// <summary>
    /// The page of the session settings on how call stacks are collected.
    /// </summary>
    public class CallStacksSettingsViewModel : SessionSettingsViewModel
    {
        protected CallStacksSettingsViewModel()
        {
            this.Caption = "Call Stacks";
        }

        public static CallStacksSettingsViewModel Create()
        {
            return ViewModelSource.Create(() => new CallStacksSettingsViewModel());
        }
    }
}
