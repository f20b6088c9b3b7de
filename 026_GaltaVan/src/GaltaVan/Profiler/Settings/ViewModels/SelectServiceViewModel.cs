/*
 * Lists the Windows services available for profiling and tracks the one chosen, locally through
 * ServiceController or through the connected remote agent. Each reload cancels the previous one
 * and discards its result if a newer load has started. The current selection is saved as a pending
 * service before a reload and picked again by service name once the new list arrives. A service
 * named in a start info that is not yet in the list is kept pending in the same way. Validation
 * requires a selection, and the selection becomes a Service start info.
 */
using GaltaVan.ComponentModel;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler;
using System;
using System.ServiceProcess;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System.Linq.Expressions;
using GaltaVan.Threading;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.Profiler.Settings.ViewModels
{
    public class SelectServiceViewModel : ProcessSelectionViewModel
    {
        private static readonly ILogger DbgLogger = LoggerManager.GetLogger("-GaltaVan.Profiler.Settings.ViewModels.SelectServiceViewModel");

        /// <summary>
        /// Source for the load in progress; null when no load is running or the last one has
        /// finished.
        /// </summary>
        private CancellationTokenSource? servicesCancellation;
        /// <summary>
        /// Service to reselect by name after the next list load; cleared once a non-null service is
        /// selected.
        /// </summary>
        private WindowsServiceInfo? pendingService;

        protected SelectServiceViewModel( RemoteAgentSelectionViewModel remoteAgentSelector) : base(remoteAgentSelector)
        {
            // With no agent connection the load has no awaits, so Services is filled before the
            // constructor returns.
            this.UpdateServices();

            // Only the Professional edition exposes the process choice, limited to two options;
            // other editions always use OnlyStarted.
            if (ProfilerSettings.Edition == ProfilerEdition.Professional)
            {
                this.SelectProcessesVisible = true;
                this.SelectProcessesLabel = "Select service processes to profile:";
                this.AvailableAllowedProcesses = new AllowedProcess[] { AllowedProcess.OnlyStarted, AllowedProcess.FirstManaged };
                this.AllowedProcesses = ProfilerApplication.Current.Preferences.DefaultAllowedServiceProcesses;
            }
            else
            {
                this.AllowedProcesses = AllowedProcess.OnlyStarted;
            }
        }

        internal static SelectServiceViewModel Create(RemoteAgentSelectionViewModel remoteAgentSelector)
        {
            Expression<Func<RemoteAgentSelectionViewModel, SelectServiceViewModel>> expr = rmp => new SelectServiceViewModel(rmp);
            return ViewModelSource.Factory(expr).Invoke(remoteAgentSelector);
        }


        public virtual WindowsServiceInfo? SelectedService { get; set; }

        public virtual WindowsServiceInfo[]? Services { get; protected set; }

        /// <summary>
        /// Only the service name and AllowedProcesses go into the start info; no arguments or
        /// working directory are set.
        /// </summary>
        public override ProfileProcessStartInfo? CreateStartInfo()
        {
            if (this.SelectedService == null)
            {
                return null;
            } else
            {
                return new ProfileProcessStartInfo(
                    ProfilingType.Service,
                    this.SelectedService.ServiceName)
                {
                    AllowedProcesses = this.AllowedProcesses
                };
            }
        }

        protected override void ValidateCore(ModelValidator validator, string changedProperty)
        {
            base.ValidateCore(validator, changedProperty);

            validator.UpdateError(nameof(this.SelectedService),
                SelectedService != null,
                "You must specify service to profile.");
        }

        protected void OnSelectedServiceChanged()
        {
            // A null selection keeps the pending service, so a reload that has not yet found it
            // can still pick it later.
            if (this.SelectedService != null)
            {
                this.pendingService = null;
            }
        }

        protected override void OnConnectionStateChanged()
        {
            base.OnConnectionStateChanged();
            // Services come from a different machine after a connection change, so the list is
            // reloaded.
            this.UpdateServices();
        }

        /// <summary>
        /// Cancels any earlier load before starting a new one; cancellation is swallowed and other
        /// errors are logged, because nothing awaits this async void method.
        /// </summary>
        private async void UpdateServices()
        {
            if (this.servicesCancellation != null)
            {
                this.servicesCancellation.Cancel();
                this.servicesCancellation = null;
            }

            var cancellation = new CancellationTokenSource();
            this.servicesCancellation = cancellation;

            try
            {
                await this.UpdateServices(cancellation.Token);
                // The field is cleared only if it still holds this load's source, so a newer
                // load's source is not discarded.
                if (cancellation == this.servicesCancellation)
                {
                    this.servicesCancellation = null;
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                DbgLogger.Error("Failed to retrieve services.", e);
            }
        }

        private async Task UpdateServices(CancellationToken cancellationToken)
        {
            // Remembers the selection before the list is replaced, because the old
            // WindowsServiceInfo instances are not reused.
            if (this.SelectedService != null)
            {
                this.pendingService = this.SelectedService;
            }

            // Services is null while loading; the final assignment below turns a failed or
            // unavailable retrieval into an empty array.
            this.Services = null;
            WindowsServiceInfo[]? services = null;

            if (this.AgentConnection != null)
            {
                if (this.AgentConnector != null)
                {
                    var servicesRetriever = await this.AgentConnector.GetServicesRetrieverServiceAsync(cancellationToken);
                    if (servicesRetriever != null)
                    {
                        services = await servicesRetriever.GetServicesAsync();
                        // GetServicesAsync takes no token, so cancellation is checked after it
                        // returns, and a superseded load stops before touching Services.
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
            }
            else
            {
                ServiceController[] controllers = ServiceController.GetServices();
                // Local services keep both their service name and display name.
                services = Array.ConvertAll(controllers, s => new WindowsServiceInfo(s.ServiceName, s.DisplayName));
            }

            this.Services = services ?? new WindowsServiceInfo[0];
            // Example: pending service "A" with "A" in the new list selects it, and
            // OnSelectedServiceChanged then clears the pending service; if "A" is missing, the
            // selection is null and "A" stays pending.
            this.SelectedService = this.pendingService != null
                ? Array.Find(this.Services, s => s.ServiceName == this.pendingService.ServiceName)
                : null;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Cancels a load still in progress, so it stops at its next cancellation check instead
            // of updating Services.
            if (this.servicesCancellation != null)
            {
                this.servicesCancellation.Cancel();
                this.servicesCancellation = null;
            }
        }

        public override void InitFromStartInfo(ProfileProcessStartInfo startInfo)
        {
            if (startInfo.ProfilingType == ProfilingType.Service)
            {
                WindowsServiceInfo? serviceInfo = null;
                if (this.Services != null)
                {
                    serviceInfo = Array.Find(this.Services, s => s.ServiceName == startInfo.ServiceName);
                }

                // Not found, or the list is not loaded yet: the name is kept as pending, using it
                // as the display name too, and is selected when UpdateServices next finds it.
                if (serviceInfo == null)
                {
                    this.pendingService = new WindowsServiceInfo(startInfo.ServiceName, startInfo.ServiceName);
                }
                else
                {
                    this.SelectedService = serviceInfo;
                }
            }
        }

       
    }
}
