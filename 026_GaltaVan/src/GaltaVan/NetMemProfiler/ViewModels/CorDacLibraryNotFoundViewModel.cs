/*
 * Backs a dialog shown when the .NET data access library for a memory dump cannot be found,
 * letting the user name a library file, set a symbol store cache folder, or both. Instances come
 * from Create, where DevExpress's ViewModelSource builds a POCO view model whose virtual
 * properties raise change notifications and whose null-returning service properties are replaced
 * with the framework's services. The constructor builds the display labels once from the runtime
 * info. Validation checks the chosen file and folder, and Ok copies them into the shared settings
 * only when validation passes, setting DialogResult to true; Cancel sets it to false.
 */
using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;

using GaltaVan.ComponentModel;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Profiler.Runtime;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// ViewModel for a dialog that lets the user specify the data access library file to use.
    /// </summary>
    public class CorDacLibraryNotFoundViewModel : ObservableBaseWithError
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CorDacLibraryNotFoundViewModel"/> class. 
        /// </summary>
        protected CorDacLibraryNotFoundViewModel(DataAccessLibrarySettings settings,
            RuntimeInfo runtime, string libraryName, bool downloadFailed)
        {
            this.Settings = settings;
            this.Runtime = runtime;
            this.LibraryName = libraryName;
            this.DownloadFailed = downloadFailed;
            // The folder is copied so edits in the dialog stay local until Ok writes them back to
            // the settings.
            this.SymbolStoreCacheFolder = this.Settings.SymbolStoreCacheFolder;

            // Runtime and LibraryName are get-only, so the labels built here never need
            // recomputing.
            UpdateDumpInfo();
        }

        internal static CorDacLibraryNotFoundViewModel Create(DataAccessLibrarySettings settings,
            RuntimeInfo runtime, string libraryName, bool downloadFailed)
        {
            // The constructor is protected, so this is the way to get an instance; a plain
            // instance would have null services and non-notifying virtual properties.
            return ViewModelSource.Create(() =>
                new CorDacLibraryNotFoundViewModel(settings, runtime, libraryName, downloadFailed));
        }

        public string TitleMessage { get; private set; }

        public bool DownloadFailed { get; }

        public string LibraryName { get; }

        public string UseSpecifiedFileLabel { get; private set; }

        public string SpecifiedFileInfoLabel { get; private set; }

        public virtual string SpecifiedFile { get; set; }

        public virtual string SymbolStoreCacheFolder { get; set; }

        public virtual bool? DialogResult { get; protected set; }

        public DataAccessLibrarySettings Settings { get; }

        public RuntimeInfo Runtime { get; }

        /// <summary>
        /// These stay null unless the POCO proxy overrides them; both browse methods do nothing in
        /// that case.
        /// </summary>
        protected virtual IOpenFileDialogService OpenFileDialogService => null;
        protected virtual IFolderBrowserDialogService FolderBrowserService => null;
        protected virtual IMessageBoxService MessageBoxService => null;

        protected override void ValidateCore(ModelValidator validator, string changedProperty)
        {
            base.ValidateCore(validator, changedProperty);

            // A blank path skips both file checks. Because of the else, the runtime match is
            // tested only for a file that exists.
            if (!string.IsNullOrWhiteSpace(this.SpecifiedFile) && !File.Exists(this.SpecifiedFile))
            {
                validator.AddError(nameof(SpecifiedFile), "The specified the .NET data access library file does not exist.");
            }
            else if (!string.IsNullOrWhiteSpace(this.SpecifiedFile) && this.Runtime != null && !this.Runtime.IsMatchingDacLibrary(this.SpecifiedFile))
            {
                validator.AddError(nameof(SpecifiedFile), "The specified the .NET data access library does not match the runtime in the memory dump.");
            }

            // The folder is checked only when the symbol store is allowed and a folder is typed;
            // with the store disallowed, any folder text passes.
            validator.UpdateError(nameof(SymbolStoreCacheFolder), 
                !this.Settings.AllowMicrosoftSymbolStore 
                || string.IsNullOrEmpty(this.SymbolStoreCacheFolder) 
                || Directory.Exists(this.SymbolStoreCacheFolder),
                "The specified symbol store cache directory does not exist.");

            // Raised only while committing, so the user is not shown this error while still
            // filling in the dialog.
            if (validator.IsCommitting && !this.Settings.AllowMicrosoftSymbolStore && string.IsNullOrEmpty(this.SpecifiedFile))
            {

                validator.AddError("You must either allow the data access library to be retrieved from the symbol store or specify the library to use.");

            }
        }
 
        public void Ok()
        {
            // On failure nothing is written to the settings and DialogResult stays unchanged, so
            // the dialog remains open.
            if (Validate())
            {
                Settings.SymbolStoreCacheFolder = SymbolStoreCacheFolder;
                // Stored against the library name; the file may be empty when the symbol store is
                // allowed.
                Settings.SetSpecifiedFile(LibraryName, SpecifiedFile);
                DialogResult = true;
            }
            else
            {
                this.MessageBoxService.ShowMessage(this.Validator.ErrorText);
            }
        }

        public void Cancel()
        {
            DialogResult = false;
        }

        public void BrowseCache()
        {
            if (FolderBrowserService != null)
            {
                // The browser starts at the folder saved in the settings, not at the one currently
                // edited in the dialog.
                FolderBrowserService.StartPath = Settings.SymbolStoreCacheFolder;
                if (FolderBrowserService.ShowDialog())
                {
                    SymbolStoreCacheFolder = FolderBrowserService.ResultPath;
                }
            }
        }

        public void BrowseSpecifiedFile()
        {
            if (OpenFileDialogService != null)
            {
                OpenFileDialogService.Title = "Select .NET Data Access Library";
                OpenFileDialogService.Filter = "Library files (*.dll)|*.dll|All files (*.*)|*.*";
                string initialDir = null;
                if (!string.IsNullOrEmpty(this.SpecifiedFile))
                {
                    try
                    {
                        // GetDirectoryName can throw on an invalid path; the exception is
                        // swallowed and the dialog opens with a null start directory.
                        initialDir = Path.GetDirectoryName(SpecifiedFile);
                    }
                    catch { }
                }

                if (OpenFileDialogService.ShowDialog(initialDir))
                {
                    SpecifiedFile = OpenFileDialogService.GetFullFileName();
                }
            }
        }

        private void UpdateDumpInfo()
        {
            var runtime = this.Runtime;
            if (runtime != null)
            {
                // Any architecture other than X64 is shown as 32 bit.
                bool is64bit = runtime.Architecture == Architecture.X64;
                Version version = runtime.Version;

                // For example, version 4.0.30319.42000 on X64 gives "Use this <LibraryName> file
                // (should be v4.0.30319.42000, 64 bit)".
                this.UseSpecifiedFileLabel = string.Format(
                    ProfilerCultureInfo.CurrentCulture,
                    "Use this {0} file (should be v{1}.{2}.{3}.{4}, {5} bit)",
                    this.LibraryName, version.Major, version.Minor, version.Build, version.Revision, is64bit ? "64" : "32");

                // Stays empty if ClrPath is missing or cannot be parsed, which blanks the location
                // hint below.
                string clr = "";
                try
                {
                    if (!string.IsNullOrEmpty(runtime.ClrPath))
                    {
                        clr = Path.GetDirectoryName(runtime.ClrPath);
                    }
                }
                catch (Exception)
                {
                }

                if (!string.IsNullOrEmpty(clr))
                {
                    this.SpecifiedFileInfoLabel = string.Format(
                        ProfilerCultureInfo.CurrentCulture,
                        "(can be found in the \"{0}\" directory on the machine where the memory dump was created)",
                        clr);
                }
                else
                {
                    this.SpecifiedFileInfoLabel = "";
                }

                this.TitleMessage = "The correct version of the .NET Data Access library ("
                                    + this.LibraryName + ") cannot be found.\r\nIn order to import the memory dump, the "
                                    + "correct version must be available. Please specify how the file should be located.";
            }
            else
            {
                // Without runtime info no version, architecture or location hint can be given, so
                // only the generic texts are set.
                this.TitleMessage = "The correct version of the .NET Data Access library cannot be found.\r\n"
                    + "In order to import the memory dump, the correct version must be available. Please specify how the file should be located.";
                this.UseSpecifiedFileLabel = "Use this " + this.LibraryName + " file";
                this.SpecifiedFileInfoLabel = "";
            }
        }
    }
}
