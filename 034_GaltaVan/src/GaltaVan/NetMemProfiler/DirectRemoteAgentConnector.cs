/*
 * Builds the set of remote service proxies for one agent once the shared remote profiler service
 * reports a live connection. TryConnect first opens the session service with a callback and binds
 * it to the agent. It then creates each remaining service on the same connection id. Every proxy
 * is registered as a channel of that connection and stored, either raw or wrapped in a client
 * object, in a dictionary keyed by service name. That dictionary reaches AfterInitialize only when
 * every step succeeded; a non-fatal failure is logged and recorded through SetConnectionError
 * instead.
 */
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Profiler.Remote.Services;
using System;
using System.Collections.Generic;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// Sets up services over the connection already held by the remote profiler service. The base
    /// class receives the same service object, and this class keeps its own reference to call the
    /// creation and registration methods.
    /// </summary>
    class DirectRemoteAgentConnector : RemoteAgentConnector
    {
        readonly RemoteProfilerService remoteProfilerService;

        internal DirectRemoteAgentConnector( RemoteProfilerService remoteProfilerService, Guid agentId, GaltaVan.Profiler.ISessionFileManager fileManager )
            : base( remoteProfilerService, agentId, fileManager )
        {
            this.remoteProfilerService = remoteProfilerService;
        }

        private static readonly ILogger Logger = LoggerManager.GetLogger( "-GaltaVan.Profiler.Remote.Client.DirectRemoteAgentConnector" );

        /// <summary>
        /// Does nothing unless the state is Connected, so a call while disconnected creates no
        /// services and records no error.
        /// </summary>
        protected override void TryConnect()
        {
            using( var logScope = Logger.LogScope("TryConnect") )
            {
                var creds = remoteProfilerService.Credentials;
                var info = remoteProfilerService.ConnectionStateAndError;

                if( info.State == RemoteConnectionState.Connected )
                {
                    Dictionary<string,object> serviceDict = new Dictionary<string, object>();

                    // The same connection id goes to every create and register call, so all
                    // services are tied to this one connection.
                    object connectionId = info.ConnectionId;

                    try
                    {
                        // Only the session service gets a callback, and ConnectToAgent runs on it
                        // before any other service exists; if it throws, nothing else is created
                        // and the catch records the error.
                        var sessionService= this.remoteProfilerService.CreateSessionServiceRef<Profiler.Remote.Services.IProfilerSessionServiceClient>(connectionId, ProfilerSessionServiceName, this.CreateServiceCallback() );
                        sessionService.ConnectToAgent( AgentId );
                        this.remoteProfilerService.AddConServiceChannel( connectionId, sessionService, ProfilerSessionServiceName );

                        // Every entry uses Dictionary.Add, so two services sharing a name would
                        // throw ArgumentException, which the catch treats like any other
                        // connection failure.
                        serviceDict.Add( ProfilerSessionServiceName, sessionService );

                        InitializeServiceRef<Profiler.Remote.Services.IProfilerRealTimeServiceClient>( connectionId, ProfilerRealTimeServiceName, serviceDict );

                        InitializeServiceRef<IFileDownloadServiceClient, DownloadManagerBase>( connectionId, FileDownloadServiceName, ( proxy ) => new HttpDownloadManager( proxy ), serviceDict );

                        InitializeService<Profiler.Remote.Services.IFileBrowserServiceClient, Profiler.Remote.Client.IClientFileBrowserService>( 
                            connectionId, FileBrowserServiceName, (proxy) => new ClientFileBrowserService(proxy), serviceDict );

                        InitializeService<Profiler.Remote.Services.IProcessRetrieverServiceClient, Profiler.Remote.Client.IClientProcessRetrieverService>(
                            connectionId, ProcessRetrieverServiceName, ( proxy ) => new ClientProcessRetrieverService( proxy ), serviceDict );

                        InitializeService<Profiler.Remote.Services.IServicesRetrieverServiceClient, Profiler.Remote.Client.IClientServicesRetrieverService>(
                            connectionId, ServicesRetrieverServiceName, ( proxy ) => new ClientServicesRetrieverService( proxy ), serviceDict );

                        InitializeService<Profiler.Remote.Services.IWinStoreAppPackageRetrieverServiceClient, Profiler.Remote.Client.IClientWinStoreAppRetriever>(
                            connectionId, WinStoreAppRetrieverServiceName, ( proxy ) => new ClientWinAppRetriever( proxy ), serviceDict );

                        InitializeService<Profiler.Remote.Services.IIisProviderServiceClient, Profiler.Remote.Client.IIisProviderWrapper>(
                            connectionId, IisProviderServiceName, ( proxy ) => new ClientIisProvider( proxy ), serviceDict );

                        InitializeService<Profiler.Remote.Services.ISilverlightProviderServiceClient, Profiler.Remote.Client.IClientSilverlightService>(
                            connectionId, SilverlightProviderServiceName, ( proxy ) => new ClientSilverlightProvider( proxy ), serviceDict );

                        InitializeService<Profiler.Remote.Services.IPerfCountersServiceClient>( connectionId, PerfCountersServiceName, serviceDict );

                        // Reached only when every service was created; an exception partway
                        // through means AfterInitialize is not called.
                        AfterInitialize( serviceDict );
                    }
                    catch ( Exception x )
                    {
                        // Exceptions that ExceptionManager judges fatal propagate out of
                        // TryConnect; all others are logged and stored as the connection error.
                        if ( GaltaVan.Diagnostics.ExceptionManager.IsFatalException( x ) )
                            throw;

                        Logger.Warn( "Failed to connect to: " + remoteProfilerService.ToString(), x );
                        SetConnectionError( x );
                    }
                }
            }
        }

        /// <summary>
        /// Creates a proxy with CreateSessionService and registers it on the connection. It then
        /// stores what the factory returns rather than the proxy; the callers' factories build
        /// wrappers such as ClientFileBrowserService.
        /// </summary>
        private void InitializeService<TService, TClient>( 
            object connectionId, string serviceName, Func<TService, TClient> createDownloadManager, 
            IDictionary<string, object> serviceDict )
        {
            TService serviceClient = this.remoteProfilerService.CreateSessionService<TService>( connectionId, serviceName );
            this.remoteProfilerService.AddConServiceChannel( connectionId, serviceClient, serviceName );

            var clientDownloadManager = createDownloadManager( serviceClient );
            serviceDict.Add( serviceName, clientDownloadManager );
        }

        /// <summary>
        /// Like the overload above, but stores the raw proxy itself; the perf counters service is
        /// set up this way.
        /// </summary>
        private void InitializeService<TService>( 
            object connectionId, string serviceName,
            IDictionary<string, object> serviceDict )
        {
            TService serviceClient = this.remoteProfilerService.CreateSessionService<TService>( connectionId, serviceName );
            this.remoteProfilerService.AddConServiceChannel( connectionId, serviceClient, serviceName );

            serviceDict.Add( serviceName, serviceClient );
        }

        /// <summary>
        /// Uses CreateSessionServiceRef instead of CreateSessionService and stores the returned
        /// reference unwrapped; the real-time service is set up this way.
        /// </summary>
        private void InitializeServiceRef<TService>( 
            object connectionId, string serviceName,
            IDictionary<string, object> serviceDict )
        {
            var serviceClientRef = this.remoteProfilerService.CreateSessionServiceRef<TService>( connectionId, serviceName );
            this.remoteProfilerService.AddConServiceChannel( connectionId, serviceClientRef, serviceName );

            serviceDict.Add( serviceName, serviceClientRef );
        }

        /// <summary>
        /// Reference-based variant with a factory; its only caller wraps the download service
        /// reference in an HttpDownloadManager, stored as a DownloadManagerBase.
        /// </summary>
        private void InitializeServiceRef<TService, TClient>( 
            object connectionId, string serviceName, Func<TService, TClient> createDownloadManager, 
            IDictionary<string, object> serviceDict )
        {
            var serviceClientRef = this.remoteProfilerService.CreateSessionServiceRef<TService>( connectionId, serviceName );
            this.remoteProfilerService.AddConServiceChannel( connectionId, serviceClientRef, serviceName );

            var clientObject = createDownloadManager( serviceClientRef );
            serviceDict.Add( serviceName, clientObject );
        }
    }
}
