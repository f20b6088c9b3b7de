using DevExpress.Mvvm.POCO;

namespace GaltaVan.Profiler.Settings.ViewModels
{
    /// <summary>
    /// The page of the session settings on what is done with the session file when the session ends.
    /// </summary>
    public class SessionFileViewModel : SessionSettingsViewModel
    {
        protected SessionFileViewModel()
        {
            this.Caption = "Session File";
        }

        public static SessionFileViewModel Create()
        {
            return ViewModelSource.Create(() => new SessionFileViewModel());
        }
    }
}
