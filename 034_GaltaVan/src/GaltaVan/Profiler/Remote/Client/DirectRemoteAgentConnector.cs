/*
 * Connects a remote-profiling client to an agent by creating a proxy for each named agent service
 * over a connection the session already holds, and wraps file downloads so their streams can be
 * closed. TryConnect checks the credentials and the session's connection state. It then opens the
 * session service and registers this client with the agent, and creates the other proxies through
 * helpers that each create a proxy, connect it, optionally wrap it and record it in a dictionary
 * keyed by service name. A failure is logged and stored as the connection error.
 * ClientFileDownloadService keeps in-flight remote streams in a locked list so Dispose can close
 * them before closing the download client.
 */
using GaltaVan;
using GaltaVan.Diagnostics;
using System;
using System.Collections.Generic;
using GaltaVan.IO;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Profiler.Remote.Services;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using GaltaVan.Threading;
using System.Threading.Tasks;
using System.IO;

namespace GaltaVan.Profiler.Remote.Client
{
    internal class DirectRemoteAgentConnector : RemoteAgentConnector
    {
        private static readonly ILogger sm_Logger = LoggerManager.GetLogger("-GaltaVan.Profiler.Remote.Client.DirectRemoteAgentConnector");
        /// <summary>
        /// Same session passed to the base constructor; every proxy here is created and connected
        /// through it.
        /// </summary>
        private readonly RemoteAgentSession m_FileDownloadSession;

        internal DirectRemoteAgentConnector(RemoteAgentSession fileDownloadSession, RemoteAgentConnectionInfo connectionInfo, GaltaVan.Profiler.ISessionFileManager sessionFileManager)
            : base(fileDownloadSession, connectionInfo, sessionFileManager)
        {
            m_FileDownloadSession = fileDownloadSession;
        }

        /// <summary>
        /// Builds all service proxies when the session is already connected; it does not open the
        /// underlying connection itself.
        /// </summary>
        protected override void TryConnect()
        {
            using (Logger.LogScope(sm_Logger, "TryConnect"))
            {
                RemoteProfilingCredentials credentials =
                    m_FileDownloadSession.Credentials;

                // Without usable credentials no proxy is attempted and the state becomes
                // Failed/Aborted with an empty message.
                if (credentials == null || credentials.Type == RemoteAuthenticationType.None)
                {
                    ConnectionStateAndError = new RemoteConnectionStateAndError(RemoteConnectionState.Failed, RemoteConnectionErrorType.Aborted, "");
                    return;
                }

                var stateAndError = m_FileDownloadSession.ConnectionStateAndError;
                // In any state other than Connected the method returns without changing
                // ConnectionStateAndError.
                if (stateAndError.State == RemoteConnectionState.Connected)
                {
                    // Collects every created service by name; a repeated name would make Add
                    // throw, which the catch below turns into a connection error.
                    var dict = new Dictionary<string, object>();

                    object connectionId = stateAndError.ConnectionId;
                    try
                    {
                        // Only the session service is created with a callback, so it is the one
                        // duplex proxy built outside the helpers.
                        var sessionService = this.m_FileDownloadSession.CreateProxy<IProfilerSessionServiceClient>(connectionId, credentials, ProfilerSessionServiceName, CreateServiceCallback());
                        // The agent learns this ClientId before the session service is connected
                        // on the session and before any other proxy is created.
                        sessionService.ConnectToAgent(this.ClientId);

                        this.m_FileDownloadSession.Connect( connectionId, sessionService, ProfilerSessionServiceName);

                        dict.Add(ProfilerSessionServiceName, sessionService);

                        // The real-time service is stored as the raw proxy, with no wrapper.
                        this.CreateNonDuplex<IProfilerRealTimeServiceClient>(connectionId, credentials, ProfilerRealTimeServiceName, dict);
                        // Stored as the ClientFileDownloadService wrapper, not the proxy, so
                        // callers get stream tracking and Dispose.
                        this.CreateNonDuplex<IFileDownloadServiceClient, IClientFileDownloadService>(connectionId, credentials, FileDownloadServiceName, s => new ClientFileDownloadService(s), dict);
                        this.CreateAction<IFileBrowserServiceClient, IClientFileBrowserService>(connectionId, credentials, FileBrowserServiceName,  s => new GaltaVan.Profiler.Remote.Client.ClientFileBrowserService(s), dict);
                        this.CreateAction<IProcessRetrieverServiceClient, IClientProcessRetrieverService>( connectionId, credentials, ProcessRetrieverServiceName, s => new GaltaVan.Profiler.Remote.Client.ClientProcessRetrieverService(s), dict);
                        this.CreateAction<IServicesRetrieverServiceClient, IClientServicesRetrieverService>(connectionId, credentials, ServicesRetrieverServiceName, s => new GaltaVan.Profiler.Remote.Client.ClientServicesRetrieverService(s), dict);
                        this.CreateAction<IWinStoreAppPackageRetrieverServiceClient, IClientWinStoreAppRetriever>(connectionId, credentials, WinStoreAppRetrieverServiceName, s => new GaltaVan.Profiler.Remote.Client.ClientWinStoreAppRetriever(s), dict);

                        this.CreateAction<IIisProviderServiceClient, IIisProviderWrapper>(connectionId, credentials, IisProviderServiceName, s => new IisProviderWrapper(s), dict);

                        this.CreateAction<ISilverlightProviderServiceClient, IClientSilverlightService>(connectionId, credentials, SilverlightProviderServiceName, s => new GaltaVan.Profiler.Remote.Client.ClientSilverlightService(s), dict);
                        // Performance counters are stored as the raw proxy, the same as the
                        // real-time service.
                        this.CreateAction<IPerfCountersServiceClient>(connectionId, credentials, PerfCountersServiceName, dict);

                        // Reached only if every proxy above succeeded; an exception part-way skips
                        // it, so no partial set is published.
                        this.SetConnectedServices(dict);
                    }
                    catch (Exception ex)
                    {
                        // Fatal exceptions escape; every other exception becomes a recorded
                        // connection error.
                        if (ExceptionManager.IsFatalException(ex)) throw;

                        sm_Logger.Warn("Failed to connect to: " + this.m_FileDownloadSession.ToString(), ex);
                        this.SetConnectionError(ex);

                        // Reads the error type that SetConnectionError just derived from the
                        // exception, so the credentials are dropped only when they were rejected.
                        if (ConnectionStateAndError.Error == RemoteConnectionErrorType.InvalidCredentials)
                        {
                            this.m_FileDownloadSession.InvalidateCredentials(credentials);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a duplex proxy without a callback, connects it, then stores the wrapper built by
        /// createDelegate under serviceName.
        /// </summary>
        private void CreateAction<T, R>(object connectionId, RemoteProfilingCredentials credentials, string serviceName, Func<T,R> createDelegate, IDictionary<string, object> dict)
        {
            T service = this.m_FileDownloadSession.CreateProxy<T>(connectionId, credentials, serviceName);
            this.m_FileDownloadSession.Connect(connectionId, service, serviceName);
            R result = createDelegate(service);
            dict.Add(serviceName, result);
        }

        /// <summary>
        /// Same as the wrapping overload but stores the proxy itself.
        /// </summary>
        private void CreateAction<T>(object connectionId, RemoteProfilingCredentials credentials, string serviceName, IDictionary<string, object> dict)
        {
            T service = this.m_FileDownloadSession.CreateProxy<T>(connectionId, credentials, serviceName);
            this.m_FileDownloadSession.Connect(connectionId, service, serviceName);
            dict.Add(serviceName, service);
        }

        /// <summary>
        /// Uses the non-duplex proxy factory and stores the unwrapped proxy.
        /// </summary>
        private void CreateNonDuplex<T>(object connectionId, RemoteProfilingCredentials credentials, string serviceName, IDictionary<string, object> dict)
        {
            T service = this.m_FileDownloadSession.CreateProxyNonDuplex<T>(connectionId, credentials, serviceName);
            this.m_FileDownloadSession.Connect(connectionId, service, serviceName);
            dict.Add(serviceName, service);
        }

        /// <summary>
        /// Non-duplex counterpart of the wrapping CreateAction.
        /// </summary>
        private void CreateNonDuplex<T, R>(object connectionId, RemoteProfilingCredentials credentials, string serviceName, Func<T, R> createDelegate, IDictionary<string, object> dict)
        {
            T service = this.m_FileDownloadSession.CreateProxyNonDuplex<T>(connectionId, credentials, serviceName);
            this.m_FileDownloadSession.Connect(connectionId, service, serviceName);
            R result = createDelegate(service);
            dict.Add(serviceName, result);
        }
    }

    internal class ClientFileDownloadService : IClientFileDownloadService, IDisposable
    {
        private IFileDownloadServiceClient m_DownloadClient;
        private List<Stream> m_ActiveStreams = new List<Stream>();

        internal ClientFileDownloadService(IFileDownloadServiceClient downloadClient)
        {
            this.m_DownloadClient = downloadClient;
        }

        /// <summary>
        /// Copies one remote stream into targetStream, honouring the cancellation token in opInfo.
        /// </summary>
        public async Task DownloadStreamAsync(Guid streamId, Stream targetStream, long? expectedLength, OpInfoToken opInfo)
        {
            IFileDownloadServiceClient downloadClient = this.m_DownloadClient;
            // Adapts the Begin/End pair to a Task; a null expectedLength is sent as 0.
            Stream remoteStream = await Task.Factory.FromAsync(downloadClient.BeginDownloadStream(streamId, expectedLength ?? 0, null, null), a => downloadClient.EndDownloadStream(a)).ConfigureAwait(false);
            // Registered so that Dispose, running on another thread, can close this stream while
            // the copy is still in progress.
            lock (m_ActiveStreams) m_ActiveStreams.Add(remoteStream);

            try
            {
                await StreamUtils.CopyToAsync(remoteStream, targetStream, opInfo.CancellationToken).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Rethrows with the original stack trace, so the finally block only cleans up.
                throw;
            }
            finally
            {
                // Removed before disposing so Dispose never sees a stream that this finally block
                // already owns.
                lock (m_ActiveStreams) m_ActiveStreams.Remove(remoteStream);
                try
                {
                    // Errors from closing are swallowed so they cannot replace an exception thrown
                    // by the copy.
                    remoteStream.Dispose();
                }
                catch (Exception)
                { }
            }
        }

        public void Dispose()
        {
            Stream[] remoteStreams;
            // Copies the list under the lock and disposes outside it, so the lock isn't held
            // during stream closing.
            lock (m_ActiveStreams) remoteStreams = m_ActiveStreams.ToArray();
            foreach (Stream remoteStream in remoteStreams)
            {
                try
                {
                    remoteStream.Dispose();
                }
                catch (Exception)
                { }
            }
            // The client is closed only after the remote streams have been disposed.
            ServiceClientUtils.CloseClient(this.m_DownloadClient);

            this.m_DownloadClient = null;
        }
    }
}
