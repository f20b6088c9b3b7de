using System.Collections.ObjectModel;
using System.Windows.Input;

using DevExpress.Mvvm.POCO;

using GaltaVan.ComponentModel;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// The view model of the application's main window: the open documents and the active one.
    /// </summary>
    public class ProfilerApplicationViewModel : ObservableBase
    {
        private readonly ObservableCollection<DocumentViewModel> documents = new ObservableCollection<DocumentViewModel>();
        private DocumentViewModel activeDocument;

        /// <summary>
        /// Protected so outside code builds instances through Create, which lets ViewModelSource
        /// generate the POCO subclass.
        /// </summary>
        protected ProfilerApplicationViewModel()
        {
        }

        public static ProfilerApplicationViewModel Create()
        {
            return ViewModelSource.Create(() => new ProfilerApplicationViewModel());
        }

        /// <summary>
        /// Always the same collection instance, so bindings stay attached; change its contents
        /// rather than replacing it.
        /// </summary>
        public ObservableCollection<DocumentViewModel> Documents => this.documents;

        // The application's commands, set by the application; the host's menus are bound to them.
        public ICommand NewSessionCommand { get; internal set; }

        public ICommand ClearSessionCommand { get; internal set; }

        public ICommand ResetLayoutCommand { get; internal set; }

        public ICommand ShowIgnoredIssuesCommand { get; internal set; }

        public ICommand OptionsCommand { get; internal set; }

        public ICommand OpenProjectCommand { get; internal set; }

        public ICommand NewProjectCommand { get; internal set; }

        public ICommand SaveProjectCommand { get; internal set; }

        public ICommand SaveProjectAsCommand { get; internal set; }

        public ICommand ShowProjectsExplorer { get; internal set; }

        public DocumentViewModel ActiveDocument
        {
            get { return this.activeDocument; }
            set
            {
                // Reassigning the current document raises no change notification.
                if (this.activeDocument != value)
                {
                    this.activeDocument = value;
                    this.RaisePropertyChanged();
                }
            }
        }
    }
}
