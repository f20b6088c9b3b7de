using System;
using System.ComponentModel;

namespace GaltaVan.NetMemProfiler.Settings
{
    /// <summary>
    /// The symbol file locations that the symbol locations page edits: whether the symbol store
    /// is used, its cache folder, and the additional folders (read-only here; the page keeps its
    /// own list of them).
    /// </summary>
    public class SymbolLocationSettings : INotifyPropertyChanged
    {
        private bool useMicrosoftSymbolStore;
        private string symbolStoreCacheFolder;
        private readonly string[] additionalFolders;

        public SymbolLocationSettings(bool useMicrosoftSymbolStore, string symbolStoreCacheFolder, string[] additionalFolders)
        {
            this.useMicrosoftSymbolStore = useMicrosoftSymbolStore;
            this.symbolStoreCacheFolder = symbolStoreCacheFolder;
            this.additionalFolders = additionalFolders ?? new string[0];
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool UseMicrosoftSymbolStore
        {
            get { return this.useMicrosoftSymbolStore; }
            set
            {
                if (this.useMicrosoftSymbolStore != value)
                {
                    this.useMicrosoftSymbolStore = value;
                    OnPropertyChanged(nameof(UseMicrosoftSymbolStore));
                }
            }
        }

        public string SymbolStoreCacheFolder
        {
            get { return this.symbolStoreCacheFolder; }
            set
            {
                if (this.symbolStoreCacheFolder != value)
                {
                    this.symbolStoreCacheFolder = value;
                    OnPropertyChanged(nameof(SymbolStoreCacheFolder));
                }
            }
        }

        /// <summary>
        /// A copy, so the caller's changes don't reach these settings.
        /// </summary>
        public string[] GetAdditionalFolders()
        {
            return (string[])this.additionalFolders.Clone();
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
