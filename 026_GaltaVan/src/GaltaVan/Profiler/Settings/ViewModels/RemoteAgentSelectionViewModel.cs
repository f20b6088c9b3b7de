using DevExpress.Mvvm.POCO;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Threading;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaltaVan.Profiler.Settings.ViewModels
{
    /// <summary>
    /// The agent that a process-selection page profiles through. A selected connection is resolved
    /// through the remote profiling manager to the connector of its agent, which is kept connected
    /// while selected; no selection means the local machine.
    /// </summary>
    public class RemoteAgentSelectionViewModel : ObservableBaseWithError, IDisposable
    {
        private readonly RemoteProfilingManager remoteProfilingManager;
        private RemoteAgentConnectionItem agentConnection;
        private RemoteAgentConnector agentConnector;

        protected RemoteAgentSelectionViewModel(RemoteProfilingManager remoteProfilingManager)
        {
            this.remoteProfilingManager = remoteProfilingManager;
        }

        internal static RemoteAgentSelectionViewModel Create(RemoteProfilingManager remoteProfilingManager)
        {
            return ViewModelSource.Factory((RemoteProfilingManager rpm) => new RemoteAgentSelectionViewModel(rpm))(remoteProfilingManager);
        }

        /// <summary>
        /// Raised when another agent is selected and when the selected agent's connection state
        /// changes.
        /// </summary>
        public event EventHandler ConnectionStateChanged;

        public RemoteAgentConnectionItem AgentConnection
        {
            get => this.agentConnection;
            set
            {
                if (!object.Equals(this.agentConnection, value))
                {
                    this.agentConnection = value;
                    this.SetAgentConnector(this.ResolveConnector(value));
                    this.RaisePropertyChanged(nameof(AgentConnection));
                }
            }
        }

        /// <summary>
        /// The connector of the selected agent; null for the local machine and for a selection
        /// that names no known connection type or agent.
        /// </summary>
        public RemoteAgentConnector AgentConnector => this.agentConnector;

        public bool IsConnected =>
            this.agentConnector?.ConnectionStateAndError.State == RemoteConnectionState.Connected;

        /// <summary>
        /// The selector runs no operations of its own: connecting is reported through
        /// ConnectionStateChanged.
        /// </summary>
        public void AppendAsyncOps(IList<AsyncOp> asyncOps)
        {
        }

        private RemoteAgentConnector ResolveConnector(RemoteAgentConnectionItem item)
        {
            var info = item?.ConnectionInfo;
            if (info == null || this.remoteProfilingManager == null)
                return null;

            var connectionType = this.remoteProfilingManager.ConnectionTypes.FirstOrDefault(t => t.Name == info.ConnectionType);
            Guid agentId;
            if (connectionType == null || !Guid.TryParse(info.AgentId, out agentId))
                return null;

            // The project stores the server of a direct connection; the client settings are made
            // from it.
            var serverSettings = info.Settings as NetMemProfiler.Core.Serialization.DirectRemoteProfilingConnectionSettings;
            if (serverSettings == null || string.IsNullOrEmpty(serverSettings.ServerName))
                return null;

            var settings = new DirectRemoteProfilingConnectionSettings(serverSettings.ServerName, serverSettings.ServerPort);
            var connection = this.remoteProfilingManager.CreateConnection(connectionType, settings, null);
            return connection.GetRemoteAgentConnector(agentId);
        }

        private void SetAgentConnector(RemoteAgentConnector connector)
        {
            if (this.agentConnector == connector)
                return;

            if (this.agentConnector != null)
            {
                this.agentConnector.ConnectionStateChanged -= this.AgentConnector_ConnectionStateChanged;
                this.agentConnector.Disconnect();
            }

            this.agentConnector = connector;

            if (this.agentConnector != null)
            {
                this.agentConnector.ConnectionStateChanged += this.AgentConnector_ConnectionStateChanged;
                this.agentConnector.Connect();
            }

            this.OnConnectionStateChanged();
        }

        private void AgentConnector_ConnectionStateChanged(object sender, EventArgs e)
        {
            this.OnConnectionStateChanged();
        }

        private void OnConnectionStateChanged()
        {
            this.RaisePropertyChanged(nameof(IsConnected));
            this.ConnectionStateChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void ValidateCore(ModelValidator validator, string changedProperty)
        {
            base.ValidateCore(validator, changedProperty);

            // A remote selection must reach an agent; the local machine needs no connector.
            validator.UpdateError(nameof(AgentConnection),
                this.agentConnection == null || this.agentConnection.ConnectionInfo == null || this.agentConnector != null,
                "The selected remote agent is not available.");
        }

        public void Dispose()
        {
            this.SetAgentConnector(null);
        }
    }
}
