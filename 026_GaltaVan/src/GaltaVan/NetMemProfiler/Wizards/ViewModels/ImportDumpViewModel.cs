using System;
using DevExpress.Mvvm.POCO;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
    /// <summary>
    /// Wizard page that selects the memory dump file to import, either into a new session or as a
    /// snapshot of the current one.
    /// </summary>
    public class ImportDumpViewModel : ProcessSelectionWizardPageViewModel
    {
        protected ImportDumpViewModel(RemoteProfilingManager remoteProfilingManager)
            : base(remoteProfilingManager, SyncContextEx.Current)
        {
            this.PageTitle = "Select memory dump to import";
        }

        public static ImportDumpViewModel Create(RemoteProfilingManager remoteProfilingManager)
        {
            return ViewModelSource.Factory((RemoteProfilingManager rpm) => new ImportDumpViewModel(rpm))(remoteProfilingManager);
        }

        public virtual string DumpFilePath { get; set; }

        /// <summary>
        /// Whether the dump may be added as a snapshot of the current session.
        /// </summary>
        public virtual bool AllowAddSnapshot { get; set; }

        /// <summary>
        /// Whether the dump may be imported into a new session.
        /// </summary>
        public virtual bool AllowNew { get; set; }

        public virtual bool ImportAsNew { get; set; }

        public virtual bool IncludeInstanceAddresses { get; set; }

        /// <summary>
        /// Without a dump file no start info is produced.
        /// </summary>
        public override ProfileProcessStartInfo CreateStartInfo()
        {
            if (string.IsNullOrEmpty(this.DumpFilePath))
                return null;

            // The dump file is imported from ProgramPath; the session is named after the file.
            return new ProfileProcessStartInfo(ProfilingType.MemoryDumpImport, System.IO.Path.GetFileName(this.DumpFilePath))
            {
                ProgramPath = this.DumpFilePath,
            };
        }

        public override void ValidateCore(ModelValidator validator)
        {
            base.ValidateCore(validator);
            if (this.IsValidated && string.IsNullOrEmpty(this.DumpFilePath))
                validator.AddError(nameof(this.DumpFilePath), "You must specify a memory dump file.");
        }
    }
}
