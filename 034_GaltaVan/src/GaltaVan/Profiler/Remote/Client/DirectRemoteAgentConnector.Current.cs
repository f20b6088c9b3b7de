/*
 * Connects a client to a remote profiling agent over a direct connection. TryConnect gives up with
 * an Aborted failure when there are no credentials or they are of type None. It leaves the state
 * unchanged when the target is not Connected. Otherwise it opens the session callback channel,
 * binds it to this agent and then opens every other named service channel on the same connection
 * id. Some proxies are wrapped in client-side adapters, and all channels are collected by name and
 * handed to InitializeServices. Any exception that is not fatal is recorded as the connection
 * error, and credentials rejected as invalid are invalidated on the target.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Profiler.Remote.Services;

namespace GaltaVan.Profiler.Remote.Client
{
    class DirectRemoteAgentConnector : RemoteAgentConnector
    {
        /// <summary>
        /// Stored with its derived type so that members specific to the direct connection, such as
        /// CreateService, CreateStreamingService and RegisterChannel, can be reached.
        /// </summary>
        private readonly DirectRemoteProfilingConnection remoteTarget;

        internal DirectRemoteAgentConnector(DirectRemoteProfilingConnection target, Guid agentId,
            ISessionFileManager sessionFileManager)
            : base(target, agentId, sessionFileManager)
        {
            remoteTarget = target;
        }

        static readonly ILogger log = GaltaVan.Diagnostics.LoggerManager.GetLogger("-GaltaVan.Profiler.Remote.Client.DirectRemoteAgentConnector");
        protected override void TryConnect()
        {
            using ( Logger.LogScope(log, "TryConnect") )
            {
                var creds = remoteTarget.Credentials;
                if (creds == null || creds.Type == RemoteCredentialsType.None)
                {
                    // The message is empty and no channel is opened.
                    ConnectionStateAndError = new RemoteConnectionStateAndError(RemoteConnectionState.Failed,
                        RemoteConnectionErrorType.Aborted, "");
                }
                else
                {
                    var serverState = remoteTarget.ConnectionStateAndError;
                    // There is no else branch, so when the target is not Connected the method
                    // returns and ConnectionStateAndError stays as it was.
                    if ( serverState.State == RemoteConnectionState.Connected )
                    {
                        // Channels are keyed by service name. Dictionary.Add throws on a duplicate
                        // name, and that exception is handled by the catch below.
                        IDictionary<String, Object> channels = new Dictionary<String, Object>();
                        var connectionId = serverState.ConnectionId;
                        try
                        {
                            // The session service is the only channel created with a callback. It
                            // is told which agent to attach to before it is registered and before
                            // any other channel is opened.
                            var profSessionService = remoteTarget.CreateCallbackService<IProfilerSessionServiceClient>(connectionId, ProfilerSessionServiceName, CreateServiceCallback());
                            profSessionService.ConnectToAgent(this.AgentId);

                            remoteTarget.RegisterChannel(connectionId, profSessionService, ProfilerSessionServiceName);

                            channels.Add(ProfilerSessionServiceName, profSessionService);

                            // The real-time and file-download channels go through
                            // ConnectFaultlessChannel, which uses streaming proxies instead of
                            // ordinary ones.
                            this.ConnectFaultlessChannel<IProfilerRealTimeServiceClient>(connectionId, creds, ProfilerRealTimeServiceName, channels);
                            // The map stores the ClientFileDownloadService wrapper under this
                            // name, not the raw proxy.
                            this.ConnectFaultlessChannel<IFileDownloadServiceClient, IClientFileDownloadService>(
                                connectionId,
                                creds,
                                FileDownloadServiceName,
                                p => new ClientFileDownloadService(p),
                                channels);

                            this.ConnectChannel<IFileBrowserServiceClient, IClientFileBrowserService>(
                                connectionId,
                                creds,
                                FileBrowserServiceName,
                                p=> new ClientFileBrowserService(p),
                                channels);

                            this.ConnectChannel<IProcessRetrieverServiceClient, IClientProcessRetrieverService>(
                                connectionId,
                                creds,
                                ProcessRetrieverServiceName,
                                p=>new ClientProcessRetrieverService(p),
                                channels);

                            this.ConnectChannel<IServicesRetrieverServiceClient, IClientServicesRetrieverService>(
                                connectionId,
                                creds,
                                ServicesRetrieverServiceName,
                                p=>new ClientServicesRetrieverService(p),
                                channels);

                            this.ConnectChannel<IWinStoreAppPackageRetrieverServiceClient, IClientWinStoreAppRetriever>(
                                connectionId,
                                creds,
                                WinStoreAppRetrieverServiceName,
                                p=>new ClientWinStoreAppRetriever(p),
                                channels);

                            this.ConnectChannel<IIisProviderServiceClient, IIisProviderWrapper>(
                                connectionId,
                                creds,
                                IisProviderServiceName,
                                p=>new IisProviderWrapper(p),
                                channels);

                            this.ConnectChannel<ISilverlightProviderServiceClient, IClientSilverlightService>(
                                connectionId,
                                creds,
                                SilverlightProviderServiceName,
                                p=>new ClientSilverlightService(p),
                                channels);

                            // Performance counters have no client wrapper, so the raw proxy is
                            // stored.
                            this.ConnectChannel<IPerfCountersServiceClient>(connectionId, creds, PerfCountersServiceName, channels);

                            // Services are initialised only after every channel succeeded; a
                            // failure on any channel skips this, leaving channels opened earlier
                            // registered with RegisterChannel but unused here.
                            InitializeServices(channels);
                            return;
                        }
                        catch (Exception ex)
                        {
                            // Fatal exceptions propagate without recording a connection error.
                            if ( ExceptionManager.IsFatalException(ex) )
                            {
                                throw;
                            }

                            log.Warn( "Failed to connect to: " + this.remoteTarget.ToString(), ex );
                            this.SetConnectionError(ex);

                            // The check reads the state that SetConnectionError has just set, so
                            // it depends on how that call classifies the exception.
                            if (this.ConnectionStateAndError.Error == RemoteConnectionErrorType.InvalidCredentials)
                            {
                                // The credentials captured at the start of the attempt are the
                                // ones invalidated.
                                this.remoteTarget.InvalidateCredentials(creds);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates an ordinary proxy and registers it with the target, then wraps it with the
        /// factory and adds the wrapper to the map. Registration comes before the factory, so the
        /// channel stays registered even if the factory or the Add throws.
        /// </summary>
        private void ConnectChannel<TService, TClientService>(
            object connectionId,
            RemoteProfilingCredentials creds,
            String channelName,
            Func<TService, TClientService> factory,
            IDictionary<String, object> channels)
        {
            var proxy = remoteTarget.CreateService<TService>(connectionId, channelName);
            remoteTarget.RegisterChannel(connectionId, proxy, channelName);
            var service = factory(proxy);
            channels.Add(channelName, service);
        }

        /// <summary>
        /// Same as the wrapping overload, but the proxy itself is added to the map.
        /// </summary>
        private void ConnectChannel<TService>(
            object connectionId,
            RemoteProfilingCredentials creds,
            String channelName,
            IDictionary<String,Object> channels)
        {
            var proxy = remoteTarget.CreateService<TService>(connectionId, channelName);
            remoteTarget.RegisterChannel(connectionId, proxy, channelName);
            channels.Add(channelName, proxy);
        }

        /// <summary>
        /// Same as the plain ConnectChannel, but the proxy comes from CreateStreamingService.
        /// </summary>
        private void ConnectFaultlessChannel<TService>(
            object connectionId,
            RemoteProfilingCredentials creds,
            String channelName,
            IDictionary<String, Object> channels)
        {
            var proxy = remoteTarget.CreateStreamingService<TService>(connectionId, channelName);
            remoteTarget.RegisterChannel(connectionId, proxy, channelName);
            channels.Add(channelName, proxy);
        }

        /// <summary>
        /// Streaming counterpart of the wrapping ConnectChannel. The proxy is registered before the
        /// factory runs, and the wrapper is added to the map.
        /// </summary>
        private void ConnectFaultlessChannel<TService, TClientService>(
            object connectionId,
            RemoteProfilingCredentials creds,
            String channelName,
            Func<TService, TClientService> factory,
            IDictionary<String, object> channels)
        {
            var proxy = remoteTarget.CreateStreamingService<TService>(connectionId, channelName);
            remoteTarget.RegisterChannel(connectionId, proxy, channelName);
            var service = factory(proxy);
            channels.Add(channelName, service);
        }

    }
}
