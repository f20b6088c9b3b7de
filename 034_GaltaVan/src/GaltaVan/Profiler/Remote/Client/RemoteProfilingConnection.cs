using System;
using System.Collections.Generic;

namespace GaltaVan.Profiler.Remote.Client
{
    /// <summary>
    /// A connection to a remote profiling server, of one connection type, with the agents found
    /// through it. Its state and error, its credentials and the id of the current connection are
    /// kept here; the connection type makes the connection itself.
    /// </summary>
    public abstract class RemoteProfilingConnection
    {
        protected readonly object syncRoot = new object();

        private readonly RemoteProfilingConnectionType connectionType;
        private readonly IRemoteProfilingCredentialsProvider credentialsProvider;
        private RemoteProfilingCredentials credentials;
        private bool credentialsRequested;
        private RemoteConnectionStateAndError connectionStateAndError = new RemoteConnectionStateAndError(RemoteConnectionState.NotConnected);

        protected RemoteProfilingConnection(RemoteProfilingConnectionType connectionType, IRemoteProfilingCredentialsProvider credentialsProvider)
        {
            this.connectionType = connectionType;
            this.credentialsProvider = credentialsProvider;
        }

        /// <summary>
        /// Raised, on the thread that changed it, when ConnectionStateAndError changes.
        /// </summary>
        public event EventHandler ConnectionStateChanged;

        public event EventHandler RemoteAgentsChanged;

        public RemoteProfilingConnectionType ConnectionType
        {
            get { return this.connectionType; }
        }

        public string Name { get; protected set; }

        public abstract RemoteProfilingConnectionSettings Settings { get; }

        public IRemoteProfilingCredentialsProvider CredentialsProvider
        {
            get { return this.credentialsProvider; }
        }

        /// <summary>
        /// The credentials the connection logs on with, asked of the credentials provider the first
        /// time; null without a provider or credentials.
        /// </summary>
        public RemoteProfilingCredentials Credentials
        {
            get
            {
                lock (this.syncRoot)
                {
                    if (!this.credentialsRequested && this.credentialsProvider != null)
                    {
                        this.credentialsRequested = true;
                        this.credentials = this.credentialsProvider.GetCredentials(null, RemoteConnectionErrorType.None);
                    }

                    return this.credentials;
                }
            }
        }

        public RemoteConnectionStateAndError ConnectionStateAndError
        {
            get { return this.connectionStateAndError; }
            protected set
            {
                bool changed;
                lock (this.syncRoot)
                {
                    changed = !object.Equals(this.connectionStateAndError, value);
                    this.connectionStateAndError = value;
                }

                if (changed)
                    this.ConnectionStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public RemoteConnectionState ConnectionState
        {
            get { return this.connectionStateAndError.State; }
        }

        public bool IsConnected
        {
            get { return this.ConnectionState == RemoteConnectionState.Connected; }
        }

        /// <summary>
        /// A new object for each connection made; services created for an earlier connection carry
        /// an id that no longer matches. Null while not connected.
        /// </summary>
        internal object ConnectionId { get; set; }

        public abstract bool HasAreas { get; }

        /// <summary>
        /// Counted: each Connect is matched by a Disconnect, and the last Disconnect closes the
        /// connection.
        /// </summary>
        public abstract void Connect();

        public abstract void Disconnect();

        public abstract IBindingProvider CreateBindingProvider();

        public abstract IList<RemoteAgentInfo> GetRemoteAgents();

        public abstract RemoteAgentConnector GetRemoteAgentConnector(Guid agentId);

        /// <summary>
        /// Credentials the server refused are replaced by the ones the provider gives for the next
        /// attempt.
        /// </summary>
        internal void InvalidateCredentials(RemoteProfilingCredentials failedCredentials)
        {
            lock (this.syncRoot)
            {
                if (!object.ReferenceEquals(this.credentials, failedCredentials))
                    return;

                this.credentials = this.credentialsProvider != null
                    ? this.credentialsProvider.GetCredentials(failedCredentials, RemoteConnectionErrorType.InvalidCredentials)
                    : null;
            }
        }

        protected void SetConnectionError(Exception ex)
        {
            this.ConnectionStateAndError = new RemoteConnectionStateAndError(RemoteConnectionState.Failed, RemoteClientUtilities.GetErrorType(ex), ex.Message);
        }

        protected void NotifyRemoteAgentsChanged()
        {
            this.RemoteAgentsChanged?.Invoke(this, EventArgs.Empty);
        }

        public override string ToString()
        {
            return this.Name ?? base.ToString();
        }
    }
}
