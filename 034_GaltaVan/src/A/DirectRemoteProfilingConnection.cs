/*
 * Keeps a reference-counted connection to one remote profiling host, identified by server and
 * port. The first Connect queues a thread-pool connector that probes the host's client service for
 * its agent. On success it publishes a fresh connection id, starts a ping loop and tracks the
 * channel. Faults and ping timeouts lead to a delayed reconnect. The last Disconnect cancels
 * pinging and drops all channels. Service factories accept only the current connection id, and
 * credentials are requested by one thread at a time and then shared.
 */
using GaltaVan.Collections;
using GaltaVan.Internal.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Profiler.Remote.Services;
using GaltaVan.Profiler.Remote;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Threading;

namespace A
{
    internal class DirectRemoteProfilingConnection : RemoteProfilingConnection
    {

        /// <summary>
        /// Milliseconds RetryConnectAfterDelay waits after a lost connection before restarting the
        /// connector.
        /// </summary>
        internal const int ReconnectDelay = 3000;

        private static readonly ILogger log =
                LoggerManager.GetLogger(
                    "-GaltaVan.Profiler.Remote.Client.DirectRemoteProfilingConnection");
        private readonly ISessionFileManager sessionFileManager;
        private readonly DirectRemoteProfilingConnectionSettings settings;
        /// <summary>
        /// Factory that produced the current connection; set by HandleConnected and cleared on
        /// connection loss and on the last Disconnect.
        /// </summary>
        private IBindingInfoFactory bindingInfoFactory;
        /// <summary>
        /// Agent reported by the host on connect; GetRemoteAgents reads it, and it is replaced only
        /// when the agent id changes.
        /// </summary>
        private RemoteAgentInfo remoteAgent;
        /// <summary>
        /// True while one thread is inside the credentials provider; other callers of
        /// GetCredentials wait on credentialsLock until it resets.
        /// </summary>
        private bool isRequestingCredentials = false;
        /// <summary>
        /// Cached credentials shared by all callers until InvalidateCredentials clears this same
        /// instance.
        /// </summary>
        private RemoteProfilingCredentials credentials;
        private RemoteProfilingCredentials lastCredentials;
        private RemoteConnectionErrorType lastError = RemoteConnectionErrorType.None;
        private IBindingInfoFactory[] bindingInfoFactories = new IBindingInfoFactory[] {
            new KHH()
        };
        private int connectCount = 0;
        /// <summary>
        /// Prevents queuing a second connector loop while one is running; set and cleared under EH.
        /// </summary>
        private bool isConnectorRunning;
        /// <summary>
        /// Connection id whose ping loop is active, with the source that cancels it; the loop's
        /// finally resets both only if they are still its own.
        /// </summary>
        private object pingConnectionId = null;
        private CancellationTokenSource pingCancellationSource = null;

        /// <summary>
        /// Channels of the current connection with their service names, keyed by instance rather
        /// than Equals; membership here decides whether a fault or close event counts.
        /// </summary>
        private Dictionary<IClientChannel, string> clientChannels =
            new Dictionary<IClientChannel, string>(new ReferenceEqualityComparer<IClientChannel>());

        /// <summary>
        /// Per-agent connectors held weakly, so GetRemoteAgentConnector reuses one only while
        /// something else keeps it alive.
        /// </summary>
        private Dictionary<Guid, WeakReference> agentConnectors = new Dictionary<Guid, WeakReference>();
        /// <summary>
        /// Separate from EH so waiting on the credentials provider does not hold the
        /// connection-state lock.
        /// </summary>
        private object credentialsLock = new object();

        internal DirectRemoteProfilingConnection(
            DirectRemoteProfilingConnectionType connectionType,
            DirectRemoteProfilingConnectionSettings settings,
            IRemoteProfilingCredentialsProvider credentialsProvider,
            ISessionFileManager sessionFileManager)
            : base(connectionType, credentialsProvider)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));
            if (sessionFileManager == null)
                throw new ArgumentNullException(nameof(sessionFileManager));

            this.sessionFileManager = sessionFileManager;
            this.settings = settings;

            // Any port other than 35650 is shown in the name, e.g. host 'build01' and port 4000
            // give 'build01:4000', while port 35650 gives just 'build01'.
            if (settings.ServerPort != 35650)
            {
                Name = settings.ServerName + ":" + settings.ServerPort;
            }
            else
            {
                Name = settings.ServerName;
            }
        }

        public override RemoteProfilingConnectionSettings Settings => settings;

        internal IBindingInfoFactory BindingInfoFactory => bindingInfoFactory;

        /// <summary>
        /// Returns the cached credentials or, if none, lets one thread at a time ask the provider
        /// while the other callers block; the provider call itself runs outside the lock. With no
        /// provider it returns null.
        /// </summary>
        internal RemoteProfilingCredentials GetCredentials()
        {
            if (CredentialsProvider == null)
                return null;

            RemoteProfilingCredentials lastCredentials = null;
            RemoteConnectionErrorType error = RemoteConnectionErrorType.None;

            lock (credentialsLock)
            {
                // Waiters wake on PulseAll; if the finished request left credentials null, the
                // flag is already false, so the next waiter makes its own request.
                while (this.credentials == null && isRequestingCredentials)
                {
                    Monitor.Wait(credentialsLock);
                }

                if (this.credentials != null)
                    return this.credentials;

                isRequestingCredentials = true;
                lastCredentials = this.lastCredentials;
                error = lastError;
            }

            RemoteProfilingCredentials credentials = null;
            try
            {
                credentials = CredentialsProvider.GetCredentials(lastCredentials, error);
            }
            finally
            {
                // Runs even when the provider throws, so the flag is cleared and waiters are woken
                // instead of blocking forever; a throw leaves the cache null.
                lock (credentialsLock)
                {
                    this.credentials = credentials;
                    isRequestingCredentials = false;
                    Monitor.PulseAll(credentialsLock);
                }
            }

            return credentials;
        }

        /// <summary>
        /// Records a failure for the next provider request. The cache is cleared only when it still
        /// holds the very instance that failed, so a late report about older credentials does not
        /// discard newer ones.
        /// </summary>
        public void InvalidateCredentials(RemoteProfilingCredentials lastCredentials, RemoteConnectionErrorType error)
        {
            lock (credentialsLock)
            {
                this.lastCredentials = lastCredentials;
                lastError = error;

                if (ReferenceEquals(credentials, lastCredentials))
                    credentials = null;
            }
        }

        /// <summary>
        /// Only the call that raises the count to one starts the connector; later calls just add to
        /// the count.
        /// </summary>
        public override void Connect()
        {
            lock (EH)
            {
                connectCount++;
                if (connectCount == 1)
                    StartConnector();
            }
        }

        /// <summary>
        /// Only the call that brings the count to zero tears down: it stops pinging, marks the
        /// connection NotConnected and drops every tracked channel.
        /// </summary>
        public override void Disconnect()
        {
            IClientChannel[] clients = null;
            lock (EH)
            {
                connectCount--;
                if (connectCount == 0)
                {
                    if (pingCancellationSource != null)
                    {
                        pingCancellationSource.Cancel();
                        pingCancellationSource = null;
                    }
                    this.ConnectionStateAndError = new RemoteConnectionStateAndError(RemoteConnectionState.NotConnected, null);

                    clients = this.clientChannels.Keys.ToArray();
                    this.clientChannels.Clear();
                    this.bindingInfoFactory = null;
                }
            }
            // The removed channels are passed on outside the lock; clients stays null when the
            // count did not reach zero.
            SHH.A(clients);

        }

        public override IBindingProvider CreateBindingProvider()
        {
            throw new NotSupportedException();
        }

        public override bool HasAreas => false;

        /// <summary>
        /// True while at least one Connect is outstanding, the connection is not up and the last
        /// error is not InvalidHost; an invalid host therefore stops all retries.
        /// </summary>
        private bool ShouldConnect
        {
            get
            {
                lock (EH)
                {
                    RemoteConnectionErrorType error = this.ConnectionStateAndError != null ?
                        this.ConnectionStateAndError.Error : RemoteConnectionErrorType.None;
                    return connectCount > 0 && !IsConnected && error != RemoteConnectionErrorType.InvalidHost;
                }
            }
        }

        public override IList<RemoteAgentInfo> GetRemoteAgents()
        {
            try
            {
                // Read once into a local so a concurrent HandleConnectionLost nulling the field
                // cannot change it between the check and building the array.
                var remoteAgent = this.remoteAgent;
                if (remoteAgent != null)
                {
                    return new[] { remoteAgent };
                }
                else
                {
                    return ArrayUtilities<RemoteAgentInfo>.Empty;
                }
            }
            catch (Exception x)
            {
                SHH.C(x);
                throw;
            }
        }

        public override RemoteAgentConnector GetRemoteAgentConnector(RemoteAgentConnectionInfo connectionInfo)
        {
            // The info must name this connection's type and carry the very same settings instance,
            // not merely equal settings.
            if (this.ConnectionType?.Name != connectionInfo.ConnectionType ||
                !ReferenceEquals(this.Settings, connectionInfo.Settings))
            {
                throw new InvalidOperationException("The connection and connectionInfo does not match.");
            }

            Guid agentId = connectionInfo.AgentId;
            lock (EH)
            {
                YNH connector = null;

                WeakReference weakRef;
                // A collected connector leaves a weak reference whose Target is null, which falls
                // through to creating a new one under the same agent id.
                if (agentConnectors.TryGetValue(agentId, out weakRef))
                {
                    connector = (YNH)weakRef.Target;
                }

                if (connector == null)
                {
                    connector = new YNH(this, connectionInfo, sessionFileManager);
                    agentConnectors[agentId] = new WeakReference(connector);
                }

                return connector;
            }
        }

        /// <summary>
        /// Each Create*Service method rejects ids from earlier connections: HandleConnected issues
        /// a new id object per connection and HandleConnectionLost nulls it, so a caller holding an
        /// old id gets InvalidOperationException.
        /// </summary>
        internal TService CreateCallbackService<TService>(
            object connectionId,
            RemoteProfilingCredentials credentials,
            string serviceName,
            object callbackInstance
            )
        {
            lock (EH)
            {
                if (this.ConnectionId != connectionId)
                {
                    throw new InvalidOperationException("Connection id does not match.");
                }

                var s = ((DirectRemoteProfilingConnectionSettings)this.Settings);

                return bindingInfoFactory.CreateBindingInfo(s.ServerName, s.ServerPort, credentials).CreateCallbackService<TService>(
                    serviceName, callbackInstance);
            }
        }

        internal TService CreateStreamingService<TService>(
            object connectionId,
            RemoteProfilingCredentials credentials,
            string serviceName
            )
        {
            lock (EH)
            {
                if (this.ConnectionId != connectionId)
                {
                    throw new InvalidOperationException("Connection id does not match.");
                }

                var s = ((DirectRemoteProfilingConnectionSettings)this.Settings);

                return bindingInfoFactory.CreateBindingInfo(s.ServerName, s.ServerPort, credentials).CreateStreamingService<TService>(serviceName);
            }
        }

        internal TService CreateService<TService>(object connectionId, RemoteProfilingCredentials credentials,
            string serviceName)
        {
            lock (EH)
            {
                if (this.ConnectionId != connectionId)
                {
                    throw new InvalidOperationException("Connection id does not match.");
                }

                var s = ((DirectRemoteProfilingConnectionSettings)this.Settings);
                return bindingInfoFactory.CreateBindingInfo(s.ServerName, s.ServerPort, credentials).CreateService<TService>(serviceName);
            }
        }

        /// <summary>
        /// Tracks a service only if it belongs to the current connection and is a WCF client
        /// channel; anything else is ignored. Adding the same channel instance twice throws, as
        /// Dictionary.Add does on a duplicate key.
        /// </summary>
        internal void RegisterClientService(object connectionId, object clientService, string serviceName)
        {
            lock (EH)
            {
                if (this.ConnectionId == connectionId)
                {
                    IClientChannel clientChannel = clientService as IClientChannel;
                    if (clientChannel != null)
                    {
                        this.clientChannels.Add(clientChannel, serviceName);
                        clientChannel.Faulted += this.OnClientChannelFaulted;
                        clientChannel.Closed += this.OnClientChannelClosed;
                    }
                }
            }
        }

        /// <summary>
        /// Queues the connector only when a connection is wanted and none is running. Connecting is
        /// shown only from the initial None state, so an earlier Failed or ConnectionLost state
        /// stays visible during retries.
        /// </summary>
        private void StartConnector()
        {
            lock (EH)
            {
                if (ShouldConnect && !isConnectorRunning)
                {
                    isConnectorRunning = true;
                    if (this.ConnectionState == RemoteConnectionState.None)
                    {
                        this.ConnectionStateAndError = new RemoteConnectionStateAndError(RemoteConnectionState.Connecting, RemoteConnectionErrorType.None, "Connecting...");
                    }
                    System.Threading.ThreadPool.QueueUserWorkItem(this.ConnectorThreadProc);
                }
            }
        }

        /// <summary>
        /// Fire-and-forget: after the delay StartConnector rechecks ShouldConnect, so a Disconnect
        /// during the wait makes it do nothing.
        /// </summary>
        private async void RetryConnectAfterDelay()
        {
            await Task.Delay(ReconnectDelay);
            StartConnector();
        }

        /// <summary>
        /// While ShouldConnect holds, it tries each factory, then waits up to five seconds on EH
        /// before trying again. Once ShouldConnect is false, it clears isConnectorRunning and
        /// exits.
        /// </summary>
        private void RunConnector()
        {
            using (Logger.LogScope(log, "RunConnector-" + this.ToString()))
            {
                try
                {
                    while (true)
                    {
                        if (ShouldConnect)
                        {
                            foreach (IBindingInfoFactory bindingInfoFactory in bindingInfoFactories)
                            {
                                BindingInfo bindingInfo;
                                try
                                {
                                    // The probe binding is built without credentials; a failure
                                    // here marks the host InvalidHost, which makes ShouldConnect
                                    // false and so ends the loop.
                                    bindingInfo = bindingInfoFactory.CreateBindingInfo(settings.ServerName, settings.ServerPort, null);
                                }
                                catch (Exception x) when (!ExceptionManager.IsFatalException(x))
                                {
                                    log.Warn("Failed to CreateBindingInfo in RunConnector (invalid host name?)", x);
                                    this.ConnectionStateAndError = new RemoteConnectionStateAndError(
                                        RemoteConnectionState.Failed,
                                        RemoteConnectionErrorType.InvalidHost,
                                        "Invalid host name.");
                                    break;
                                }

                                IDirectRemoteClientServiceClient client = bindingInfo.CreateService<IDirectRemoteClientServiceClient>("DirectRemoteClientService");
                                IClientChannel channel = (IClientChannel)client;
                                // Handlers are attached before the first call, but until
                                // HandleConnected adds the channel to clientChannels its events
                                // are ignored.
                                channel.Faulted += this.OnClientChannelFaulted;
                                channel.Closed += this.OnClientChannelClosed;

                                try
                                {
                                    // This synchronous call is the connection test; a non-fatal
                                    // failure is recorded by SetConnectionError, and the loop
                                    // tries again after the wait.
                                    RemoteAgentInfo remoteAgent = client.GetRemoteAgent();

                                    HandleConnected(client, bindingInfoFactory, remoteAgent);
                                }
                                catch (Exception x)
                                {
                                    if (ExceptionManager.IsFatalException(x))
                                        throw;

                                    log.Warn("Connection failed: " + this, x);

                                    SetConnectionError(x);
                                }
                            }
                        }

                        lock (EH)
                        {
                            // Checked under the same lock StartConnector uses, so clearing
                            // isConnectorRunning cannot race a new start into thinking a loop is
                            // still running.
                            if (ShouldConnect)
                            {
                                TimeSpan timeout = TimeSpan.FromSeconds(5);
                                Monitor.Wait(EH, timeout);
                            }
                            else
                            {
                                isConnectorRunning = false;
                                return;
                            }

                        }
                    }
                }
                catch (Exception x)
                {
                    ExceptionManager.UnexpectedException(x);
                }
            }
        }

        /// <summary>
        /// A closed channel is only forgotten; unlike a fault it does not count as losing the
        /// connection. Handlers are removed only if the channel was still tracked.
        /// </summary>
        private void OnClientChannelClosed(object sender, EventArgs e)
        {
            bool removed;
            lock (EH)
            {
                removed = clientChannels.Remove((IClientChannel)sender);
            }
            if (removed)
            {
                IClientChannel clientChannel = (IClientChannel)sender;
                clientChannel.Faulted -= this.OnClientChannelFaulted;
                clientChannel.Closed -= this.OnClientChannelClosed;
            }
        }

        /// <summary>
        /// A tracked channel's fault counts as loss of the whole connection; untracked channels,
        /// such as a probe that failed before HandleConnected, are ignored.
        /// </summary>
        private void OnClientChannelFaulted(object sender, EventArgs e)
        {
            bool contained;
            lock (EH)
            {
                contained = clientChannels.ContainsKey((IClientChannel)sender);
            }

            if (contained)
            {
                IClientChannel clientChannel = (IClientChannel)sender;
                clientChannel.Faulted -= this.OnClientChannelFaulted;
                clientChannel.Closed -= this.OnClientChannelClosed;
                
                HandleConnectionLost(sender);
            }
        }

        /// <summary>
        /// Publishes a successful probe. ShouldConnect is rechecked under the lock, and if the
        /// connection is no longer wanted, the client goes to SHH.N instead. The agent is replaced
        /// only when its id changed, and listeners are then notified outside the lock, so
        /// reconnecting to the same agent raises no change.
        /// </summary>
        private void HandleConnected(IDirectRemoteClientServiceClient client, IBindingInfoFactory bindingInfo, RemoteAgentInfo remoteAgent)
        {
            log.Info("HandleConnected - " + this);

            bool agentChanged = false;
            lock (EH)
            {
                if (ShouldConnect)
                {
                    clientChannels.Add((IClientChannel)client, "DirectRemoteClientService");
                    bindingInfoFactory = bindingInfo;

                    if (this.remoteAgent == null || this.remoteAgent.AgentId != remoteAgent.AgentId)
                    {
                        this.remoteAgent = remoteAgent;
                        agentChanged = true;
                    }
                    // A new id object invalidates every id handed out for earlier connections; the
                    // ping loop gets it before Connected is published.
                    this.ConnectionId = new Object();

                    this.StartupConnectionPingLoop(client, this.ConnectionId);

                    this.ConnectionStateAndError = new RemoteConnectionStateAndError(RemoteConnectionState.Connected, this.ConnectionId);
                }
                else
                {
                    log.Info("Already connected");
                    SHH.N(client);
                }
            }

            if (agentChanged)
            { 
                this.NotifyRemoteAgentsChanged();
            }
        }

        /// <summary>
        /// Pings the host every 10 seconds by asking for its agent; a reply still missing after
        /// another 10 seconds counts as connection lost. A second start for the same id returns at
        /// once, and a new id cancels the previous loop.
        /// </summary>
        private async void StartupConnectionPingLoop(IDirectRemoteClientServiceClient client, object connectionId)
        {
            CancellationToken cancellationToken;

            object orgLock = this.EH;
            lock (orgLock)
            {
                if (this.pingConnectionId == connectionId)
                {
                    return;
                }

                if (this.pingCancellationSource != null)
                {
                    this.pingCancellationSource.Cancel();
                }

                this.pingConnectionId = connectionId;
                this.pingCancellationSource = new CancellationTokenSource();
                cancellationToken = this.pingCancellationSource.Token;
            }

            try
            {
                while (true)
                {
                    await Task.Delay(10000, cancellationToken);

                    var getRemoteAgentTask = Task.Factory.FromAsync<RemoteAgentInfo>(
                        client.BeginGetRemoteAgent(null, null), client.EndGetRemoteAgent);
                    // If cancellation fires during this wait, WhenAny returns the cancelled delay,
                    // which also reaches HandleConnectionLost; that call acts only while this
                    // client is still tracked.
                    var completedTask = await Task.WhenAny(getRemoteAgentTask, Task.Delay(10000, cancellationToken));

                    if (completedTask != getRemoteAgentTask)
                    {
                        this.HandleConnectionLost(client);
                        break;
                    }
                }
            }
            catch (System.OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                // Clean up and free CancellationTokenSource
                lock (orgLock)
                {
                    // Resets the shared fields only if no newer loop has replaced them, so ending
                    // an old loop cannot erase a newer loop's cancellation source.
                    if (this.pingConnectionId == connectionId)
                    {
                        this.pingConnectionId = null;
                        this.pingCancellationSource = null;
                    }
                }
            }
        }

        /// <summary>
        /// Acts only while the reporting client is still tracked, so a fault event and a ping
        /// timeout for the same connection are handled once, because the first clears every
        /// channel. It drops the agent and id and shows ConnectionLost. Outside the lock it then
        /// notifies and schedules a reconnect.
        /// </summary>
        internal void HandleConnectionLost(object clientService)
        {
            bool raise = false;
            bool removed = false;
            lock (EH)
            {
                if (this.clientChannels.ContainsKey((IClientChannel)clientService))
                {
                    this.clientChannels.Clear();
                    this.bindingInfoFactory = null;
                    if (remoteAgent != null)
                    {
                        remoteAgent = null;
                        removed = true;
                    }

                    this.ConnectionId = null;

                    this.ConnectionStateAndError =
                        new RemoteConnectionStateAndError(RemoteConnectionState.ConnectionLost, RemoteConnectionErrorType.None, "Connection lost, retrying...");

                    raise = true;
                }
            }

            if (removed)
            {
                NotifyRemoteAgentsChanged();
            }

            if (raise)
            {
                RetryConnectAfterDelay();
            }
        }

        private void ConnectorThreadProc(object state)
        {
            this.RunConnector();
        }
    }
}
