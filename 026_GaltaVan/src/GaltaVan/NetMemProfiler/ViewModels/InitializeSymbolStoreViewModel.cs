/*
 * Lets the user decide whether to use the symbol store and which cache folder to use. It reads the
 * shared ProfilerFolders settings when created and again after the options dialog is shown. Ok
 * validates and writes the settings back, or shows the validation errors. CacheEnabled follows
 * UseSymbolStore through the POCO change callback.
 */
using GaltaVan.Collections;
using GaltaVan.ComponentModel;
using GaltaVan.IO;
using GaltaVan.NetMemProfiler;
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.UI;
using GaltaVan.Profiler;
using DevExpress.Mvvm;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// The support behind the symbol store initialization dialog.
    /// </summary>
    [POCOViewModel]
    [SuppressMessage("Microsoft.MicrosoftCodeQualityAnalysis", "CA1001", Justification = "Managed by DevExpress.Mvvm")]
    public class InitializeSymbolStoreViewModel : ObservableBaseWithError
    {
        private ProfilerApplication application;

        /// <summary>
        /// Creates a new dialog view model. 
        /// </summary>
        protected InitializeSymbolStoreViewModel(ProfilerApplication app )
        {
            this.application = app;
            // Sets the properties through their POCO setters, so OnUseSymbolStoreChanged also sets
            // CacheEnabled at construction.
            this.InitSettings();
        }

        /// <summary>
        /// Factory method for creating the dialog view model. 
        /// </summary>
        public static Func<ProfilerApplication, InitializeSymbolStoreViewModel> Create =
            DevExpress.Mvvm.POCO.ViewModelSource.Factory((ProfilerApplication a) => new InitializeSymbolStoreViewModel(a));

        public virtual bool CacheEnabled { get; protected set; }

        public virtual string SymbolStoreFolder{ get; set; }

        public virtual bool UseSymbolStore { get; set; }

        public virtual bool? DialogResult { get; protected set; }

        /// <summary>
        /// Null by default; the POCO-generated subclass supplies the registered dialog service, and
        /// without one BrowseCache does nothing.
        /// </summary>
        protected virtual DevExpress.Mvvm.IFolderBrowserDialogService FolderBrowserService { get { return null; } }
        protected virtual DevExpress.Mvvm.IMessageBoxService MessageBoxService { get { return null; } }

        public void BrowseCache()
        {
            IFolderBrowserDialogService srv = this.FolderBrowserService;
            if (srv != null)
            {
                // The browser opens at the current folder, and a cancelled dialog leaves
                // SymbolStoreFolder unchanged.
                srv.StartPath = this.SymbolStoreFolder;
                if (srv.ShowDialog())
                {
                    this.SymbolStoreFolder = srv.ResultPath;
                }
            }
        }

        public void Ok()
        {
            if (this.Validate(true, null))
            {
                // The shared settings change only after validation has passed, so an invalid
                // folder is never stored.
                ProfilerFolders.UseMicrosoftSymbolStore = this.UseSymbolStore;
                ProfilerFolders.SymbolStoreCacheFolder = this.SymbolStoreFolder;

                this.DialogResult = true;
            }
            else
            {
                // With no message box service the failure is silent and DialogResult stays unset,
                // so the dialog stays open.
                this.MessageBoxService?.ShowMessage(this.Validator.ErrorText, ".NET Memory Profiler", MessageButton.OK, MessageIcon.Error);
            }
        }

        protected override void ValidateCore(GaltaVan.ComponentModel.ModelValidator validator, string changedProperty)
        {
            base.ValidateCore(validator, changedProperty);

            // The folder is checked only when the store is used; with it off, an empty or invalid
            // folder still passes.
            if (this.UseSymbolStore)
            {
                if (string.IsNullOrEmpty(this.SymbolStoreFolder))
                {
                    validator.AddError(nameof(SymbolStoreFolder), "Symbol store cache folder must be specified.", false, false);
                }
                else if (!FileUtilities.IsValidPath(this.SymbolStoreFolder))
                {
                    validator.AddError(nameof(SymbolStoreFolder), "The symbol store cache folder is not valid.", false, false);
                }
            }
        }

        public void ShowOptions()
        {
            if (application != null)
            {
                application.ShowOptions();
                // ProfilerFolders is read again so values changed while the options were shown
                // appear here, and any unsaved edits made in this dialog are overwritten.
                this.InitSettings();
            }
        }

        protected void OnUseSymbolStoreChanged()
        {
            // Keeps the folder controls enabled only while the symbol store is selected.
            this.CacheEnabled = this.UseSymbolStore;
        }

        void InitSettings()
        {
            this.UseSymbolStore = ProfilerFolders.UseMicrosoftSymbolStore;
            this.SymbolStoreFolder = ProfilerFolders.SymbolStoreCacheFolder;
        }
    }
}
