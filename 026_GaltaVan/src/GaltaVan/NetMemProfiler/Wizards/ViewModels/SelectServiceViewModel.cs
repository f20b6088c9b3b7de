using System;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.Mvvm.POCO;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
    /// <summary>
    /// Wizard page for choosing a Windows service to profile, listed locally or through a remote
    /// agent.
    /// </summary>
    public class SelectServiceViewModel : ProcessSelectionWizardPageViewModel
    {
        private static readonly ILogger DbgLogger = LoggerManager.GetLogger("-GaltaVan.NetMemProfiler.Wizards.ViewModels.SelectServiceViewModel");

        private CancellationTokenSource servicesCancellation;
        private WindowsServiceInfo pendingService;

        protected SelectServiceViewModel(RemoteProfilingManager remoteProfilingManager)
            : base(remoteProfilingManager, SyncContextEx.Current)
        {
            this.PageTitle = "Select service to profile";

            // Only the Professional edition can choose the service processes; other editions
            // always profile the service's own process.
            if (ProfilerSettings.Edition == ProfilerEdition.Professional)
            {
                this.SelectProcessesVisible = true;
                // Professional starts from the preferred default; other editions are fixed to the
                // service's own process.
                this.AllowedProcesses = ProfilerApplication.Current.Preferences.DefaultAllowedServiceProcesses;
            }
            else
            {
                this.AllowedProcesses = AllowedProcess.OnlyStarted;
            }

            // Starts the first load; later loads follow connection changes.
            this.UpdateServices();
        }

        public static SelectServiceViewModel Create(RemoteProfilingManager remoteProfilingManager)
        {
            return ViewModelSource.Factory((RemoteProfilingManager rpm) => new SelectServiceViewModel(rpm))(remoteProfilingManager);
        }

        public virtual WindowsServiceInfo SelectedService { get; set; }

        public virtual WindowsServiceInfo[] Services { get; protected set; }

        public override ProfileProcessStartInfo CreateStartInfo()
        {
            if (this.SelectedService == null)
                return null;

            return new ProfileProcessStartInfo(ProfilingType.Service, this.SelectedService.ServiceName)
            {
                AllowedProcesses = this.AllowedProcesses
            };
        }

        public override void ValidateCore(ModelValidator validator)
        {
            base.ValidateCore(validator);
            if (this.IsValidated && this.SelectedService == null)
                validator.AddError(nameof(this.SelectedService), "You must specify service to profile.");
        }

        /// <summary>
        /// A real selection replaces any service waiting to be selected again after a reload.
        /// </summary>
        protected void OnSelectedServiceChanged()
        {
            if (this.SelectedService != null)
                this.pendingService = null;
        }

        protected override void OnConnectionStateChanged()
        {
            base.OnConnectionStateChanged();
            this.UpdateServices();
        }

        /// <summary>
        /// Starting a new reload cancels the previous one, so only the latest list is applied.
        /// </summary>
        private async void UpdateServices()
        {
            // Cancelling the previous load keeps a slower, older list from replacing a newer one.
            this.servicesCancellation?.Cancel();
            var cancellation = new CancellationTokenSource();
            this.servicesCancellation = cancellation;

            try
            {
                await this.UpdateServices(cancellation.Token);
                // Cleared only if no newer load has replaced the source meanwhile.
                if (cancellation == this.servicesCancellation)
                    this.servicesCancellation = null;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                // As an async void method this must catch everything; an escaping exception would
                // go to the synchronization context.
                DbgLogger.Error("Failed to retrieve services.", e);
            }
        }

        private async Task UpdateServices(CancellationToken cancellationToken)
        {
            // The selection is remembered because the list is emptied while loading.
            if (this.SelectedService != null)
                this.pendingService = this.SelectedService;

            // The list stays null until the load finishes.
            this.Services = null;
            WindowsServiceInfo[] services = null;

            if (this.AgentConnection != null)
            {
                if (this.AgentConnector != null)
                {
                    var servicesRetriever = await this.AgentConnector.GetServicesRetrieverServiceAsync(cancellationToken);
                    if (servicesRetriever != null)
                    {
                        services = await servicesRetriever.GetServicesAsync();
                        // GetServicesAsync takes no token, so cancellation is checked afterwards
                        // before a stale list is applied.
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
            }
            else
            {
                ServiceController[] controllers = ServiceController.GetServices();
                // The local list comes from this machine's services.
                services = Array.ConvertAll(controllers, s => new WindowsServiceInfo(s.ServiceName, s.DisplayName));
            }

            // With no agent connector or retriever, the list is empty rather than null.
            this.Services = services ?? new WindowsServiceInfo[0];
            // The new list holds new objects, so the old choice is found again by service name; it
            // becomes null if the service is gone.
            this.SelectedService = this.pendingService != null
                ? Array.Find(this.Services, s => s.ServiceName == this.pendingService.ServiceName)
                : null;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Cancels a pending load so it applies nothing to the disposed page.
            this.servicesCancellation?.Cancel();
            this.servicesCancellation = null;
        }
    }
}
