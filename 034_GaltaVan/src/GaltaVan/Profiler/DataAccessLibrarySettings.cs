using System;
using System.Collections.Generic;
using System.Linq;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// How the .NET data access library of a memory dump's runtime is located: through the
    /// Microsoft symbol store (downloaded into the cache folder) or as a file the user specified,
    /// by library name.
    /// </summary>
    public class DataAccessLibrarySettings
    {
        private readonly Dictionary<string, string> specifiedFiles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public bool AllowMicrosoftSymbolStore { get; set; }

        public string SymbolStoreCacheFolder { get; set; }

        public IEnumerable<KeyValuePair<string, string>> SpecifiedFiles
        {
            get { return this.specifiedFiles; }
        }

        /// <summary>
        /// A specified file is tried first; without one, the symbol store.
        /// </summary>
        public DataAccessLibraryLocation Location
        {
            get { return this.specifiedFiles.Count > 0 || !this.AllowMicrosoftSymbolStore ? DataAccessLibraryLocation.SpecifiedFile : DataAccessLibraryLocation.MicrosoftSymbolStore; }
        }

        /// <summary>
        /// The file specified last; null when none is.
        /// </summary>
        public string SpecifiedFile
        {
            get { return this.specifiedFiles.Values.LastOrDefault(); }
        }

        /// <summary>
        /// The debugger extension (SOS) that goes with the library; null when none is given.
        /// </summary>
        public string SosFile { get; set; }

        /// <summary>
        /// An empty path removes the file specified for the library.
        /// </summary>
        public void SetSpecifiedFile(string libraryName, string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                this.specifiedFiles.Remove(libraryName);
            else
                this.specifiedFiles[libraryName] = filePath;
        }
    }
}
