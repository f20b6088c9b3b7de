using DevExpress.Mvvm.POCO;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler.Remote.Client;
using RemoteAgentConnectionInfo = GaltaVan.NetMemProfiler.Core.Serialization.RemoteAgentConnectionInfo;
using System;
using System.ComponentModel;
using System.Linq;

namespace GaltaVan.Profiler.Settings.ViewModels
{
    /// <summary>
    /// The launch page of a project or session: the kind of process to profile, the agent it runs
    /// on and its process selection page. Edits are made on a clone of the start info and copied
    /// back in ApplyChanges; the page is read-only during an active session.
    /// </summary>
    public class LaunchSettingsViewModel : SettingsPageViewModel, IProcessStartInfoEditor, IDisposable
    {
        private readonly RemoteProfilingManager remoteProfilingManager;
        private ProfileProcessStartInfo startInfo;
        private ProfileProcessStartInfo editStartInfo;
        private RemoteAgentConnectionInfo connectionInfo;
        private ActiveSession activeSession;
        private ProfilingProcessTypeItem selectedProcessType;
        private ProcessSelectionViewModel processSelection;

        /// <summary>
        /// Instances are made through Create, so ViewModelSource builds the POCO view model type.
        /// </summary>
        protected LaunchSettingsViewModel(RemoteProfilingManager remoteProfilingManager)
        {
            this.remoteProfilingManager = remoteProfilingManager;
            this.Caption = "Launch";
            // None must stay last: LoadStartInfo falls back to the last item for a type that has
            // no item.
            this.ProcessTypes = new[]
            {
                new ProfilingProcessTypeItem(ProfilingType.Application),
                new ProfilingProcessTypeItem(ProfilingType.Silverlight),
                new ProfilingProcessTypeItem(ProfilingType.IIS),
                new ProfilingProcessTypeItem(ProfilingType.WpfBrowserApplication),
                new ProfilingProcessTypeItem(ProfilingType.Service),
                new ProfilingProcessTypeItem(ProfilingType.UnitTest),
                new ProfilingProcessTypeItem(ProfilingType.None)
            };
        }

        public static LaunchSettingsViewModel Create(RemoteProfilingManager remoteProfilingManager)
        {
            return ViewModelSource.Factory((RemoteProfilingManager rpm) => new LaunchSettingsViewModel(rpm))(remoteProfilingManager);
        }

        public ProfilingProcessTypeItem[] ProcessTypes { get; }

        public ProfilingProcessTypeItem SelectedProcessType
        {
            get => this.selectedProcessType;
            set
            {
                if (this.selectedProcessType != value)
                {
                    this.selectedProcessType = value;
                    this.RaisePropertyChanged(nameof(SelectedProcessType));
                    // The selection page is rebuilt before the change is reported, so the report
                    // follows the new page.
                    this.UpdateProcessSelection();
                    this.SettingsFieldChanged();
                }
            }
        }

        /// <summary>
        /// The selection page of the chosen process type; null for None.
        /// </summary>
        public ProcessSelectionViewModel ProcessSelection
        {
            get => this.processSelection;
            private set
            {
                if (this.processSelection != value)
                {
                    // The page belongs to this view model: a replaced page is unhooked and
                    // disposed.
                    if (this.processSelection != null)
                    {
                        this.processSelection.PropertyChanged -= this.ProcessSelection_PropertyChanged;
                        this.processSelection.Dispose();
                    }

                    this.processSelection = value;

                    if (this.processSelection != null)
                        this.processSelection.PropertyChanged += this.ProcessSelection_PropertyChanged;

                    this.RaisePropertyChanged(nameof(ProcessSelection));
                }
            }
        }

        public bool IsModifiableSession => !this.IsActiveSession;

        /// <summary>
        /// A null session and the Idle and Stopped states all count as not active.
        /// </summary>
        public bool IsActiveSession =>
            this.activeSession != null && this.activeSession.State != ActiveSessionState.Idle && this.activeSession.State != ActiveSessionState.Stopped;

        public ProfileProcessStartInfo StartInfo
        {
            get => this.startInfo;
            set
            {
                this.startInfo = value;
                // Edits go to the clone; the assigned start info is untouched until ApplyChanges.
                // A null start info selects None.
                this.editStartInfo = value?.Clone();
                this.LoadStartInfo();
            }
        }

        /// <summary>
        /// The agent connection of the page: as assigned until ApplyChanges, then the one selected
        /// on the page.
        /// </summary>
        public RemoteAgentConnectionInfo ConnectionInfo
        {
            get => this.connectionInfo;
            set
            {
                this.connectionInfo = value;
                // The page is rebuilt from the edit copy, so edits on the current page that are
                // not yet applied are lost.
                this.LoadStartInfo();
            }
        }

        public ActiveSession ActiveSession
        {
            get => this.activeSession;
            set
            {
                if (this.activeSession != value)
                {
                    this.activeSession = value;
                    this.RaisePropertyChanged(nameof(IsActiveSession));
                    this.RaisePropertyChanged(nameof(IsModifiableSession));
                }
            }
        }

        private void LoadStartInfo()
        {
            this.BeginUIUpdate();
            try
            {
                var profilingType = this.editStartInfo?.ProfilingType ?? ProfilingType.None;
                // The web server kinds share the ASP.NET item.
                if (profilingType == ProfilingType.IISExpress || profilingType == ProfilingType.WebDevServer)
                    profilingType = ProfilingType.IIS;

                // The field is set directly, not through SelectedProcessType, so loading does not
                // call SettingsFieldChanged.
                this.selectedProcessType = this.ProcessTypes.FirstOrDefault(t => t.ProfilingType == profilingType)
                    ?? this.ProcessTypes.Last();
                this.RaisePropertyChanged(nameof(SelectedProcessType));
                this.UpdateProcessSelection();
            }
            finally
            {
                this.EndUIUpdate();
            }
        }

        private void UpdateProcessSelection()
        {
            // A new agent selector is made on every call; it is handed to the page, or disposed
            // when no page takes it.
            var selector = RemoteAgentSelectionViewModel.Create(this.remoteProfilingManager);
            // Without a connection the selector keeps its own default agent.
            if (this.connectionInfo != null)
                selector.AgentConnection = new RemoteAgentConnectionItem(this.connectionInfo);

            ProcessSelectionViewModel selection;
            switch (this.selectedProcessType?.ProfilingType ?? ProfilingType.None)
            {
                case ProfilingType.Application:
                    selection = SelectExecutableViewModel.Create(selector);
                    break;
                case ProfilingType.Silverlight:
                    selection = SelectSilverlightViewModel.Create(selector);
                    break;
                case ProfilingType.IIS:
                    selection = SelectAspProfilingViewModel.Create(selector);
                    break;
                case ProfilingType.WpfBrowserApplication:
                    selection = SelectBrowserAppViewModel.Create(selector);
                    break;
                case ProfilingType.Service:
                    selection = SelectServiceViewModel.Create(selector);
                    break;
                case ProfilingType.UnitTest:
                    selection = SelectUnitTestViewModel.Create(selector);
                    break;
                default:
                    selector.Dispose();
                    selection = null;
                    break;
            }

            if (selection != null)
            {
                // The properties provider is assigned before the page is initialised from the edit
                // copy.
                selection.PropertiesProvider = this.PropertiesProvider;
                if (this.editStartInfo != null)
                    selection.InitFromStartInfo(this.editStartInfo);
            }

            this.ProcessSelection = selection;
        }

        private void ProcessSelection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.SettingsFieldChanged();
        }

        protected override void ValidateCore(ModelValidator validator, string changedProperty)
        {
            base.ValidateCore(validator, changedProperty);

            var selection = this.processSelection;
            // With no page (None) the settings are always valid.
            bool isValid = selection == null || selection.Validate(validator.IsCommitting, null);
            validator.UpdateError(nameof(ProcessSelection), isValid,
                isValid ? null : selection.Validator.ErrorText);
        }

        internal protected override void ApplyChanges()
        {
            base.ApplyChanges();

            // Without a start info only the base changes are applied, and ConnectionInfo keeps its
            // assigned value.
            if (this.startInfo == null)
                return;

            var selection = this.processSelection;
            var newStartInfo = selection != null
                ? selection.CreateStartInfo()
                : new ProfileProcessStartInfo(ProfilingType.None, "");
            // When the page creates no start info, the start info and edit copy are kept, but the
            // connection below is still replaced.
            if (newStartInfo != null)
            {
                // Assigned into the existing object, so holders of StartInfo see the change; the
                // edit copy is then renewed from it.
                this.startInfo.Assign(newStartInfo);
                this.editStartInfo = this.startInfo.Clone();
            }

            // With None there is no page, so the connection becomes null.
            this.connectionInfo = selection?.AgentConnection?.ConnectionInfo;
        }

        public void Dispose()
        {
            // Going through the setter disposes and unhooks the current page.
            this.ProcessSelection = null;
        }
    }
}
