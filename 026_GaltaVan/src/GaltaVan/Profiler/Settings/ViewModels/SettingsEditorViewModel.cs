using System.Windows.Input;

using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;

using GaltaVan.ComponentModel;

namespace GaltaVan.Profiler.Settings.ViewModels
{
    /// <summary>
    /// The settings editor window: its caption, the tree of settings pages and the apply command,
    /// all set by SettingsEditorPresenter. Create it through Create so that the virtual properties
    /// raise change notifications and MessageBoxService finds the view's service.
    /// </summary>
    public class SettingsEditorViewModel : ObservableBase
    {
        // Called by the POCO view model factory
        protected SettingsEditorViewModel()
        {
        }

        public static SettingsEditorViewModel Create()
        {
            return ViewModelSource.Create(() => new SettingsEditorViewModel());
        }

        public virtual string Caption { get; set; }

        public virtual SettingsNode[] SettingsNodes { get; set; }

        public virtual ICommand ApplyCommand { get; set; }

        public virtual bool ApplyButtonEnabled { get; set; }

        /// <summary>
        /// Set to true when the changes have been applied, which closes the window.
        /// </summary>
        public virtual bool? DialogResult { get; set; }

        public virtual IMessageBoxService MessageBoxService { get { return null; } }
    }
}
