using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

using GaltaVan.Profiler.Client;
using GaltaVan.Profiler.Remote.Services;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Remote.Client
{
    /// <summary>
    /// Connects to one profiling agent through a remote profiling connection and holds the
    /// services opened to it. Connect and Disconnect are counted; the services are opened again
    /// whenever the connection comes back.
    /// </summary>
    public abstract class RemoteAgentConnector
    {
        /// <summary>
        /// These names are relative addresses below the agent's base address, so they must match
        /// the names the services are hosted under.
        /// </summary>
        protected const string ProfilerSessionServiceName = "ProfilerSessionService";
        protected const string ProfilerRealTimeServiceName = "ProfilerRealTimeService";
        protected const string FileDownloadServiceName = "FileDownloadService";
        protected const string FileBrowserServiceName = "FileBrowserService";
        protected const string ProcessRetrieverServiceName = "ProcessRetrieverService";
        protected const string ServicesRetrieverServiceName = "ServicesRetrieverService";
        protected const string WinStoreAppRetrieverServiceName = "WinStoreAppPackageRetrieverService";
        protected const string IisProviderServiceName = "IisProviderService";
        protected const string SilverlightProviderServiceName = "SilverlightProviderService";
        protected const string PerfCountersServiceName = "PerfCountersService";

        /// <summary>
        /// Guards services, connectCount and connectionStateAndError. Events are always raised
        /// outside this lock.
        /// </summary>
        private readonly object syncRoot = new object();
        private readonly RemoteProfilingConnection connection;
        private readonly Guid agentId;
        private readonly ISessionFileManager sessionFileManager;
        private readonly RemoteAsyncOpTracker asyncOpTracker;
        private IDictionary<string, object> services;
        private int connectCount;
        private RemoteConnectionStateAndError connectionStateAndError = new RemoteConnectionStateAndError(RemoteConnectionState.NotConnected);

        protected RemoteAgentConnector(RemoteProfilingConnection connection, Guid agentId, ISessionFileManager sessionFileManager)
        {
            // agentId and sessionFileManager are not checked. A null sessionFileManager makes
            // session callbacks do nothing.
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));

            this.connection = connection;
            this.agentId = agentId;
            this.sessionFileManager = sessionFileManager;
            // Created once, so the tracker and its running operations survive reconnects.
            this.asyncOpTracker = new RemoteAsyncOpTracker(this);
        }

        public event EventHandler ConnectionStateChanged;

        /// <summary>
        /// Raised each time the services to the agent have been opened.
        /// </summary>
        public event EventHandler Connected;

        public Guid AgentId
        {
            get { return this.agentId; }
        }

        public RemoteProfilingConnection Connection
        {
            get { return this.connection; }
        }

        public ISessionFileManager SessionFileManager
        {
            get { return this.sessionFileManager; }
        }

        public RemoteConnectionStateAndError ConnectionStateAndError
        {
            get { return this.connectionStateAndError; }
            protected set
            {
                // Handlers run outside the lock, so they can call back into the connector without
                // deadlocking.
                bool changed;
                lock (this.syncRoot)
                {
                    changed = !object.Equals(this.connectionStateAndError, value);
                    this.connectionStateAndError = value;
                }

                // Nothing is raised when the new value equals the old one by object.Equals.
                // Setting Connected twice therefore raises Connected once.
                if (changed)
                {
                    this.ConnectionStateChanged?.Invoke(this, EventArgs.Empty);
                    // Connected follows ConnectionStateChanged, and only after InitializeServices
                    // has stored the services.
                    if (value.State == RemoteConnectionState.Connected)
                        this.Connected?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The remote operations started through this agent that are still running.
        /// </summary>
        internal RemoteAsyncOpTracker AsyncOpTracker
        {
            get { return this.asyncOpTracker; }
        }

        /// <summary>
        /// The session service, through which remote operations are cancelled; null while not
        /// connected.
        /// </summary>
        internal IRemoteAsyncServiceClient RemoteAsyncService
        {
            get
            {
                lock (this.syncRoot)
                {
                    // The session service is looked up by name but cast to another interface. The
                    // result is null unless it implements IRemoteAsyncServiceClient.
                    object service = null;
                    if (this.services != null)
                        this.services.TryGetValue(ProfilerSessionServiceName, out service);
                    return service as IRemoteAsyncServiceClient;
                }
            }
        }

        /// <summary>
        /// The session service; null while not connected.
        /// </summary>
        internal IProfilerSessionServiceClient SessionService
        {
            get { return this.GetService<IProfilerSessionServiceClient>(ProfilerSessionServiceName); }
        }

        /// <summary>
        /// The service that downloads the session's streams; null while not connected.
        /// </summary>
        internal IClientFileDownloadService DataStreamService
        {
            get { return this.GetService<IClientFileDownloadService>(FileDownloadServiceName); }
        }

        /// <summary>
        /// The credentials that the connection to the agent is made with.
        /// </summary>
        public IRemoteProfilingCredentialsProvider CredentialsProvider
        {
            get { return this.connection.CredentialsProvider; }
        }

        /// <summary>
        /// The connection and the agent as a project stores them.
        /// </summary>
        public GaltaVan.NetMemProfiler.Core.Serialization.RemoteAgentConnectionInfo ConnectionInfo
        {
            get
            {
                var info = new GaltaVan.NetMemProfiler.Core.Serialization.RemoteAgentConnectionInfo
                {
                    ConnectionName = this.connection.Name,
                    ConnectionType = this.connection.ConnectionType?.Name,
                    AgentId = this.agentId.ToString()
                };
                // Only direct connection settings are stored. Other settings leave Settings unset.
                var directSettings = this.connection.Settings as DirectRemoteProfilingConnectionSettings;
                if (directSettings != null)
                {
                    info.Settings = new GaltaVan.NetMemProfiler.Core.Serialization.DirectRemoteProfilingConnectionSettings
                    {
                        ServerName = directSettings.ServerName,
                        ServerPort = directSettings.ServerPort
                    };
                }
                return info;
            }
        }

        /// <summary>
        /// The session service, once the agent is connected; null when it is not being connected.
        /// </summary>
        internal Task<IProfilerSessionServiceClient> GetSessionServiceAsync(CancellationToken cancellationToken)
        {
            return this.GetServiceAsync<IProfilerSessionServiceClient>(ProfilerSessionServiceName, cancellationToken);
        }

        internal Task<IProfilerRealTimeServiceClient> GetRealTimeServiceAsync(CancellationToken cancellationToken)
        {
            return this.GetServiceAsync<IProfilerRealTimeServiceClient>(ProfilerRealTimeServiceName, cancellationToken);
        }

        internal Task<IClientFileDownloadService> GetServiceClientAsync(CancellationToken cancellationToken)
        {
            return this.GetServiceAsync<IClientFileDownloadService>(FileDownloadServiceName, cancellationToken);
        }

        internal IClientFileBrowserService FileBrowserService
        {
            get { return this.GetService<IClientFileBrowserService>(FileBrowserServiceName); }
        }

        internal Task<IClientFileBrowserService> GetFileBrowserServiceAsync(CancellationToken cancellationToken)
        {
            return this.GetServiceAsync<IClientFileBrowserService>(FileBrowserServiceName, cancellationToken);
        }

        internal Task<IClientServicesRetrieverService> GetServicesRetrieverServiceAsync(CancellationToken cancellationToken)
        {
            return this.GetServiceAsync<IClientServicesRetrieverService>(ServicesRetrieverServiceName, cancellationToken);
        }

        internal Task<IClientSilverlightService> GetSilverlightServiceAsync(CancellationToken cancellationToken)
        {
            return this.GetServiceAsync<IClientSilverlightService>(SilverlightProviderServiceName, cancellationToken);
        }

        internal Task<IIisProviderWrapper> GetIisServiceAsync(CancellationToken cancellationToken)
        {
            return this.GetServiceAsync<IIisProviderWrapper>(IisProviderServiceName, cancellationToken);
        }

        /// <summary>
        /// Null when not connected, when no service has that name, or when it does not implement T.
        /// </summary>
        private T GetService<T>(string serviceName) where T : class
        {
            lock (this.syncRoot)
            {
                object service = null;
                if (this.services != null)
                    this.services.TryGetValue(serviceName, out service);
                return service as T;
            }
        }

        /// <summary>
        /// The opened service; while the agent is still being connected, it is waited for. Null
        /// when the connector is not connecting or the connection failed.
        /// </summary>
        private async Task<T> GetServiceAsync<T>(string serviceName, CancellationToken cancellationToken) where T : class
        {
            // The state is checked again after every change until it is Connected or no longer on
            // its way there.
            while (true)
            {
                // A new source is made each round because one can complete only once.
                var changed = new TaskCompletionSource<bool>();
                EventHandler handler = (s, e) => changed.TrySetResult(true);
                // Subscribing before reading the state ensures that a change between the read and
                // the await still wakes this loop.
                this.ConnectionStateChanged += handler;
                try
                {
                    RemoteConnectionState state;
                    bool connecting;
                    lock (this.syncRoot)
                    {
                        state = this.connectionStateAndError.State;
                        // Waiting continues only while Connect is in effect and the state can
                        // still become Connected. Failed ends the wait with null.
                        connecting = this.connectCount > 0 &&
                            (state == RemoteConnectionState.NotConnected || state == RemoteConnectionState.Connecting || state == RemoteConnectionState.ConnectionLost);
                    }

                    if (state == RemoteConnectionState.Connected)
                        return this.GetService<T>(serviceName);
                    if (!connecting)
                        return null;

                    // Cancelling makes the await throw TaskCanceledException instead of returning
                    // null.
                    using (cancellationToken.Register(() => changed.TrySetCanceled()))
                    {
                        // The continuation may run inline on the thread that raised
                        // ConnectionStateChanged, outside the lock.
                        await changed.Task.ConfigureAwait(false);
                    }
                }
                finally
                {
                    // The handler is removed every round, including on return or cancellation.
                    this.ConnectionStateChanged -= handler;
                }
            }
        }

        /// <summary>
        /// Calls are counted, and only the first one connects. The state handler is attached before
        /// connecting so no change is missed. TryConnect covers a connection that is already up and
        /// raises no event.
        /// </summary>
        public void Connect()
        {
            lock (this.syncRoot)
            {
                if (++this.connectCount != 1)
                    return;
            }

            this.connection.ConnectionStateChanged += this.OnConnectionStateChanged;
            this.connection.Connect();
            this.TryConnect();
        }

        /// <summary>
        /// Must pair with Connect, and only the last call disconnects. Detaching first keeps the
        /// closing connection from reporting ConnectionLost or reconnecting. Services close before
        /// the state turns NotConnected, and the connection closes last.
        /// </summary>
        public void Disconnect()
        {
            lock (this.syncRoot)
            {
                if (--this.connectCount != 0)
                    return;
            }

            this.connection.ConnectionStateChanged -= this.OnConnectionStateChanged;
            this.CloseServices();
            this.ConnectionStateAndError = new RemoteConnectionStateAndError(RemoteConnectionState.NotConnected);
            this.connection.Disconnect();
        }

        /// <summary>
        /// Opens the services to the agent over the connection, if it is connected, and hands them
        /// to InitializeServices.
        /// </summary>
        protected abstract void TryConnect();

        /// <summary>
        /// The object that receives the calls that the agent makes back to this client.
        /// </summary>
        protected object CreateServiceCallback()
        {
            return new ServiceCallback(this);
        }

        /// <summary>
        /// Services are stored before the state turns Connected, so Connected handlers and waiters
        /// find them.
        /// </summary>
        protected void InitializeServices(IDictionary<string, object> connectedServices)
        {
            lock (this.syncRoot)
            {
                this.services = connectedServices;
            }

            this.ConnectionStateAndError = new RemoteConnectionStateAndError(RemoteConnectionState.Connected, this.connection.ConnectionId);
        }

        protected void SetConnectionError(Exception ex)
        {
            // Failed ends every GetServiceAsync wait with null.
            this.ConnectionStateAndError = new RemoteConnectionStateAndError(RemoteConnectionState.Failed, RemoteClientUtilities.GetErrorType(ex), ex.Message);
        }

        /// <summary>
        /// When the connection comes back, services are opened again. On loss, the services close
        /// and the state becomes ConnectionLost, so waiters keep waiting for the retry.
        /// </summary>
        private void OnConnectionStateChanged(object sender, EventArgs e)
        {
            if (this.connection.IsConnected)
            {
                if (this.ConnectionStateAndError.State != RemoteConnectionState.Connected)
                    this.TryConnect();
            }
            else if (this.ConnectionStateAndError.State == RemoteConnectionState.Connected)
            {
                this.CloseServices();
                this.ConnectionStateAndError = new RemoteConnectionStateAndError(RemoteConnectionState.ConnectionLost, RemoteConnectionErrorType.None, "Connection lost, retrying...");
            }
        }

        /// <summary>
        /// Swapping under the lock means concurrent callers close a given set only once. Closing
        /// happens outside the lock.
        /// </summary>
        private void CloseServices()
        {
            IDictionary<string, object> closed;
            lock (this.syncRoot)
            {
                closed = this.services;
                this.services = null;
            }

            if (closed == null)
                return;

            foreach (object service in closed.Values)
            {
                var disposable = service as IDisposable;
                // WCF communication objects are not disposed here. They go to CloseIClientChannels
                // with the rest.
                if (disposable != null && !(service is ICommunicationObject))
                    disposable.Dispose();
            }

            RemoteClientUtilities.CloseIClientChannels(new List<object>(closed.Values).ToArray());
        }

        /// <summary>
        /// Hands the progress and results of remote operations to the operations waiting for them.
        /// </summary>
        [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
        private sealed class ServiceCallback : IProfilerSessionCallback
        {
            /// <summary>
            /// With ConcurrencyMode.Multiple and no synchronization context, these calls may arrive
            /// in parallel on any thread.
            /// </summary>
            private readonly RemoteAgentConnector connector;

            internal ServiceCallback(RemoteAgentConnector connector)
            {
                this.connector = connector;
            }

            public void InitAgent(Guid agentId, string accessKey)
            {
            }

            public void ProgressChanged(RemoteAsyncOp op, OpProgress progressState)
            {
                this.connector.asyncOpTracker.Progress(op, progressState);
            }

            public void Completed(RemoteAsyncOp op, RemoteAsyncResult result)
            {
                this.connector.asyncOpTracker.Completed(op, result);
            }

            public void PrepareForBackgroundWork(SessionId sessionId, RemoteAsyncOp asyncOp)
            {
            }

            /// <summary>
            /// The agent has new sync data of a session: the session following it fetches it.
            /// </summary>
            public void SessionSyncDataGenerated(SessionId sessionId, int syncDataChangeCount, int streamsChangeCount)
            {
                // A session that is not active in this client is ignored.
                this.GetSession(sessionId)?.UpdateSessionChangeCount(syncDataChangeCount, streamsChangeCount);
            }

            /// <summary>
            /// A stream of a session has been uploaded: the session's downloader may take it.
            /// </summary>
            public void StreamUploaded(SessionId sessionId, Guid streamId)
            {
                this.GetSession(sessionId)?.DiscardSessionSyncData(streamId);
            }

            private A.NNS GetSession(SessionId sessionId)
            {
                // Null when there is no session file manager, no active session with this id, or a
                // session that is not an NNS.
                return this.connector.SessionFileManager?.GetActiveSession(sessionId) as A.NNS;
            }
        }
    }
}
