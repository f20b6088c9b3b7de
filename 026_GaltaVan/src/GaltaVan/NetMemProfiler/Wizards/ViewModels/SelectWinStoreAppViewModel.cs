using System;
using DevExpress.Mvvm.POCO;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
    /// <summary>
    /// Wizard page for choosing the Windows Store app to launch and profile. The apps are listed
    /// on the local machine.
    /// </summary>
    public class SelectWinStoreAppViewModel : ProcessSelectionWizardPageViewModel
    {
        private static readonly ILogger DbgLogger = LoggerManager.GetLogger("-GaltaVan.NetMemProfiler.Wizards.ViewModels.SelectWinStoreAppViewModel");

        private readonly WinStoreHelper winStoreHelper;

        protected SelectWinStoreAppViewModel(RemoteProfilingManager remoteProfilingManager, WinStoreHelper winStoreHelper)
            : base(remoteProfilingManager, SyncContextEx.Current)
        {
            this.PageTitle = "Select Windows app to profile";
            this.winStoreHelper = winStoreHelper;
            this.UpdateApps();
        }

        public static SelectWinStoreAppViewModel Create(RemoteProfilingManager remoteProfilingManager, WinStoreHelper winStoreHelper)
        {
            // ViewModelSource.Factory builds the DevExpress POCO proxy, which is what makes the
            // virtual Apps and SelectedApp properties raise change notifications. That is why the
            // constructor is protected and pages are made only through Create.
            return ViewModelSource.Factory((RemoteProfilingManager rpm, WinStoreHelper wsh) => new SelectWinStoreAppViewModel(rpm, wsh))(remoteProfilingManager, winStoreHelper);
        }

        public virtual WinStoreApp[] Apps { get; protected set; }

        public virtual WinStoreApp SelectedApp { get; set; }

        public override ProfileProcessStartInfo CreateStartInfo()
        {
            if (this.SelectedApp == null)
                return null;

            return new ProfileProcessStartInfo(this.SelectedApp);
        }

        public override void ValidateCore(ModelValidator validator)
        {
            base.ValidateCore(validator);
            // The error is added only once IsValidated is set, so the page shows no error before
            // its first validation.
            if (this.IsValidated && this.SelectedApp == null)
                validator.AddError(nameof(this.SelectedApp), "You must select an app to profile.");
        }

        protected override void OnConnectionStateChanged()
        {
            base.OnConnectionStateChanged();
            this.UpdateApps();
        }

        /// <summary>
        /// Remote agents give no app list here, so the list is empty while one is selected.
        /// </summary>
        private async void UpdateApps()
        {
            // Selection and list are cleared first, so an app from the previous connection can
            // never stay selected. With an agent connection the method stops here and the list
            // stays empty.
            this.SelectedApp = null;
            this.Apps = new WinStoreApp[0];
            if (this.AgentConnection != null)
                return;

            // This is async void, so an exception left uncaught would escape to the
            // synchronization context. A failed lookup is logged and leaves the list empty.
            try
            {
                var apps = await new LocalWinStoreAppRetrieverService().GetLaunchableApps(System.Threading.CancellationToken.None);
                this.Apps = apps.Apps;
            }
            catch (Exception e)
            {
                DbgLogger.Error("Failed to retrieve Windows apps.", e);
            }
        }
    }
}
