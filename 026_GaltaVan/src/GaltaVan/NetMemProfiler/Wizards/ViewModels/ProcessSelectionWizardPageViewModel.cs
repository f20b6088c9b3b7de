using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Profiler.Settings.ViewModels;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
    /// <summary>
    /// Base for the wizard pages that choose the process to profile: the remote agent to profile
    /// through, the project the page belongs to, and the start info made from the page.
    /// </summary>
    public abstract class ProcessSelectionWizardPageViewModel : WizardPageViewModel
    {
        private RemoteAgentSelectionViewModel remoteAgentSelector;
        private ProfilerProject associatedProject;

        protected ProcessSelectionWizardPageViewModel(RemoteProfilingManager remoteProfilingManager, SyncContextEx syncContext)
        {
            this.SyncContext = syncContext;
            this.remoteAgentSelector = RemoteAgentSelectionViewModel.Create(remoteProfilingManager);
            // Removed again in Dispose.
            this.remoteAgentSelector.ConnectionStateChanged += RemoteAgentSelector_ConnectionStateChanged;
        }

        protected SyncContextEx SyncContext { get; private set; }

        /// <summary>
        /// Raised when another project is assigned to the page.
        /// </summary>
        public event EventHandler AssociatedProjectChanged;

        public abstract ProfileProcessStartInfo CreateStartInfo();

        public ProfilerApplication Application { get; set; }

        public ProfilerProject AssociatedProject
        {
            get { return this.associatedProject; }
            set
            {
                // The event is raised only for a different project.
                if (this.associatedProject != value)
                {
                    this.associatedProject = value;
                    AssociatedProjectChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool IsProject { get; set; }

        public virtual bool SelectProcessesVisible { get; protected set; }

        public virtual AllowedProcess AllowedProcesses { get; set; }

        public RemoteProfilingCredentials Credentials { get; set; }

        public GaltaVan.Profiler.Settings.ViewModels.RemoteAgentConnectionItem AgentConnection
        {
            // Null once the page is disposed.
            get { return this.remoteAgentSelector?.AgentConnection; }
            set
            {
                if (this.remoteAgentSelector != null)
                    this.remoteAgentSelector.AgentConnection = value;
            }
        }

        public RemoteAgentSelectionViewModel RemoteAgentSelector
        {
            get { return this.remoteAgentSelector; }
        }

        public RemoteAgentConnector AgentConnector
        {
            get { return this.remoteAgentSelector?.AgentConnector; }
        }

        protected global::GaltaVan.Mvvm.IDialogServices DialogService => this.GetService<global::GaltaVan.Mvvm.IDialogServices>();

        /// <summary>
        /// Null here, so unless a derived page supplies a service, local browsing returns null.
        /// </summary>
        protected virtual IOpenFileDialogService OpenFileDialogService => null;

        private void RemoteAgentSelector_ConnectionStateChanged(object sender, EventArgs e)
        {
            OnConnectionStateChanged();
        }

        protected virtual void OnConnectionStateChanged()
        {
        }

        /// <summary>
        /// With an agent connection the agent's file browser is shown, else the local open-file
        /// dialog; null means cancelled or no usable service.
        /// </summary>
        protected string BrowseFile(string title, string initialFile, string filter)
        {
            // An agent connection means the file lives on the agent's machine, so the local dialog
            // would not help.
            if (this.AgentConnection != null)
            {
                var fileBrowserService = this.AgentConnector?.FileBrowserService;
                var dialogService = this.DialogService;
                if (fileBrowserService != null && dialogService != null)
                {
                    var fileBrowser = NetMemProfiler.ViewModels.RemoteFileBrowserViewModel.Create(fileBrowserService);
                    fileBrowser.Caption = title;
                    fileBrowser.Filter = filter;
                    fileBrowser.SelectedFilePath = initialFile;
                    // ShowDialog gives a nullable result; only an explicit true counts as
                    // accepted.
                    if (global::GaltaVan.Mvvm.DialogServicesExtensions.ShowDialog(dialogService, fileBrowser) == true)
                        return fileBrowser.SelectedFilePath;
                }
            }
            else
            {
                var ofdService = this.OpenFileDialogService;
                if (ofdService != null)
                {
                    ofdService.Title = title;
                    ofdService.Filter = filter;
                    if (ofdService.ShowDialog() && ofdService.File != null)
                        return System.IO.Path.Combine(ofdService.File.DirectoryName, ofdService.File.Name);
                }
            }

            return null;
        }

        /// <summary>
        /// Null when the agent's file browser can't be reached, so that "unknown" differs from
        /// "missing".
        /// </summary>
        protected async Task<bool?> FileExists(string path, CancellationToken cancellationToken)
        {
            // A path for which HasAnyProperty holds counts as existing without any check.
            if (HasAnyProperty(path))
                return true;

            // An empty or null path is never sent to the agent.
            if (string.IsNullOrEmpty(path))
                return false;

            if (this.AgentConnection != null)
            {
                var fileBrowserService = this.AgentConnector?.FileBrowserService;
                if (fileBrowserService == null)
                    return null;
                // Only the result is passed on, so there is no need to resume on the captured
                // context.
                return await fileBrowserService.FileExistsAsync(path, cancellationToken).ConfigureAwait(false);
            }

            // Without an agent the check runs on this machine.
            return System.IO.File.Exists(path);
        }

        protected async Task<bool?> DirectoryExists(string path, CancellationToken cancellationToken)
        {
            if (HasAnyProperty(path))
                return true;

            if (string.IsNullOrEmpty(path))
                return false;

            if (this.AgentConnection != null)
            {
                var fileBrowserService = this.AgentConnector?.FileBrowserService;
                if (fileBrowserService == null)
                    return null;
                return await fileBrowserService.DirectoryExistsAsync(path, cancellationToken).ConfigureAwait(false);
            }

            return System.IO.Directory.Exists(path);
        }

        protected override void AppendAsyncOps(IList<AsyncOp> asyncOps)
        {
            base.AppendAsyncOps(asyncOps);
            // The agent selector's operations are added so they are tracked with the page's own.
            this.remoteAgentSelector?.AppendAsyncOps(asyncOps);
        }

        public override void Dispose()
        {
            if (this.remoteAgentSelector != null)
            {
                // Unsubscribed before disposal. Setting the field to null makes AgentConnection
                // and AgentConnector report null afterwards.
                this.remoteAgentSelector.ConnectionStateChanged -= RemoteAgentSelector_ConnectionStateChanged;
                this.remoteAgentSelector.Dispose();
                this.remoteAgentSelector = null;
            }
            base.Dispose();
        }
    }
}
