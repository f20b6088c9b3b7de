using System;
using DevExpress.Mvvm.POCO;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
    /// <summary>
    /// Wizard page that selects a running process to attach to.
    /// </summary>
    public class AttachToProcessViewModel : ProcessSelectionWizardPageViewModel
    {
        protected AttachToProcessViewModel(RemoteProfilingManager remoteProfilingManager)
            : base(remoteProfilingManager, SyncContextEx.Current)
        {
            this.PageTitle = "Select process to attach to";
            this.Settings = new AttachUISettings();
        }

        public static AttachToProcessViewModel Create(RemoteProfilingManager remoteProfilingManager)
        {
            // The factory builds the DevExpress POCO subclass whose virtual properties raise
            // change notifications, which is why the constructor is protected.
            return ViewModelSource.Factory((RemoteProfilingManager rpm) => new AttachToProcessViewModel(rpm))(remoteProfilingManager);
        }

        public AttachUISettings Settings { get; private set; }

        public virtual int ProcessId { get; set; }

        public virtual string ProcessName { get; set; }

        public virtual Version AttachRuntimeVersion { get; set; }

        /// <summary>
        /// Without a selected process no start info is produced.
        /// </summary>
        public override ProfileProcessStartInfo CreateStartInfo()
        {
            // A process id of 0 means no process is selected.
            if (this.ProcessId == 0)
                return null;

            return new ProfileProcessStartInfo(ProfilingType.Attach, this.ProcessName)
            {
                ProcessId = this.ProcessId,
                ProcessName = this.ProcessName ?? "",
                AttachRuntimeVersion = this.AttachRuntimeVersion,
                AttachType = this.Settings.AttachUsingAPI ? AttachType.UsingAPI : AttachType.NoAPI,
            };
        }

        public override void ValidateCore(ModelValidator validator)
        {
            base.ValidateCore(validator);
            // The error is reported only once validation of the page has started.
            if (this.IsValidated && this.ProcessId == 0)
                validator.AddError(nameof(this.ProcessId), "You must select a process to attach to.");
        }
    }
}
