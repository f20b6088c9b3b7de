using System.Collections.ObjectModel;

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

        protected ProfilerApplicationViewModel()
        {
        }

        public static ProfilerApplicationViewModel Create()
        {
            return ViewModelSource.Create(() => new ProfilerApplicationViewModel());
        }

        public ObservableCollection<DocumentViewModel> Documents => this.documents;

        public DocumentViewModel ActiveDocument
        {
            get { return this.activeDocument; }
            set
            {
                if (this.activeDocument != value)
                {
                    this.activeDocument = value;
                    this.RaisePropertyChanged();
                }
            }
        }
    }
}
