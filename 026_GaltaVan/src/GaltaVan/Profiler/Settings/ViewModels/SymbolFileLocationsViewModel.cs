using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using DevExpress.Mvvm.POCO;

namespace GaltaVan.Profiler.Settings.ViewModels
{
    /// <summary>
    /// The symbol file locations page (the page DebugSymbolLocationPage shows in Visual Studio):
    /// the symbol store and its cache folder, and the additional folders. ProfilerFolders is
    /// written only in ApplyChanges.
    /// </summary>
    public class SymbolFileLocationsViewModel : SettingsPageViewModel
    {
        private bool useMicrosoftSymbolStore;
        private string symbolStoreCacheFolder;
        private bool additionalFoldersChanged;

        protected SymbolFileLocationsViewModel()
        {
            this.Caption = "Symbol File Locations";
            this.useMicrosoftSymbolStore = ProfilerFolders.UseMicrosoftSymbolStore;
            this.symbolStoreCacheFolder = ProfilerFolders.SymbolStoreCacheFolder;
            this.AdditionalFolders = new ObservableCollection<string>(ProfilerFolders.GetAdditionaSymbolFolders());
            this.AdditionalFolders.CollectionChanged += OnAdditionalFoldersChanged;
        }

        public static SymbolFileLocationsViewModel Create()
        {
            return ViewModelSource.Create(() => new SymbolFileLocationsViewModel());
        }

        public bool UseMicrosoftSymbolStore
        {
            get => this.useMicrosoftSymbolStore;
            set
            {
                if (this.useMicrosoftSymbolStore != value)
                {
                    this.useMicrosoftSymbolStore = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged(nameof(IsCacheFolderEnabled));
                    SettingsFieldChanged();
                }
            }
        }

        public string SymbolStoreCacheFolder
        {
            get => this.symbolStoreCacheFolder;
            set
            {
                if (this.symbolStoreCacheFolder != value)
                {
                    this.symbolStoreCacheFolder = value;
                    RaisePropertyChanged();
                    SettingsFieldChanged();
                }
            }
        }

        /// <summary>
        /// The cache folder can be edited only in the Professional edition with the symbol store on.
        /// </summary>
        public bool IsCacheFolderEnabled => ProfilerSettings.Edition == ProfilerEdition.Professional && this.useMicrosoftSymbolStore;

        /// <summary>
        /// The page is read-only in the Standard (smallest) edition.
        /// </summary>
        public bool IsEnabled => ProfilerSettings.Edition != ProfilerEdition.Standard;

        public ObservableCollection<string> AdditionalFolders { get; }

        private void OnAdditionalFoldersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.additionalFoldersChanged = true;
            SettingsFieldChanged();
        }

        /// <summary>
        /// The folder list is written only when it was changed; with the symbol store off, the
        /// stored cache folder is left as it was.
        /// </summary>
        internal protected override void ApplyChanges()
        {
            base.ApplyChanges();

            if (this.additionalFoldersChanged)
            {
                ProfilerFolders.SetAdditionalSymbolFolders(this.AdditionalFolders.ToArray());
                this.additionalFoldersChanged = false;
            }

            ProfilerFolders.UseMicrosoftSymbolStore = this.useMicrosoftSymbolStore;
            if (this.useMicrosoftSymbolStore)
                ProfilerFolders.SymbolStoreCacheFolder = this.symbolStoreCacheFolder;
        }
    }
}
