/*
 * Turns WS-Discovery replies for the profiling client service into connections made by the
 * RemoteProfilingManager, and publishes them with ConnectionsChanged. Each search fills a scratch
 * list that is compared with the published one when the search completes. A findState token ties
 * each event to the search that raised it.
 */
using GaltaVan;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Profiler.Remote.Services;
using System;
using System.Collections.Generic;
using System.ServiceModel.Discovery;

namespace A
{
    /// <summary>
    /// Discovers agents over UDP WS-Discovery and restarts a search each time one completes without
    /// error, so the list keeps refreshing until Stop or a failed search.
    /// </summary>
    internal class DirectRemoteProfilingConnectionDiscoverer : RemoteProfilingConnectionDiscoverer
    {
        private readonly DirectRemoteProfilingConnectionType connectionType;
        private readonly RemoteProfilingManager connectionManager;
        private DiscoveryClient discoveryClient;
        /// <summary>
        /// Token of the running search; events whose UserState differs come from a cancelled or
        /// older search and are ignored.
        /// </summary>
        private object findState;
        /// <summary>
        /// Published list returned by GetConnections; foundConnections collects what the running
        /// search has seen so far.
        /// </summary>
        private List<RemoteProfilingConnection> connections = new List<RemoteProfilingConnection>();
        private List<RemoteProfilingConnection> foundConnections = new List<RemoteProfilingConnection>();

        internal DirectRemoteProfilingConnectionDiscoverer(DirectRemoteProfilingConnectionType connectionType, RemoteProfilingManager connectionManager)
        {
            GaltaVan.Diagnostics.Check.ArgumentNotNull(connectionType, "connectionType");
            GaltaVan.Diagnostics.Check.ArgumentNotNull(connectionManager, "connectionManager");

            this.connectionManager = connectionManager;
            this.connectionType = connectionType;
        }

        /// <summary>
        /// Calling Start again while a client exists does nothing.
        /// </summary>
        public override void Start()
        {
            if (this.discoveryClient == null)
            {
                DiscoveryEndpoint discoveryEndpoint = new UdpDiscoveryEndpoint();
                this.discoveryClient = new DiscoveryClient(discoveryEndpoint);
                this.discoveryClient.FindCompleted += this.OnFindCompleted;
                this.discoveryClient.FindProgressChanged += this.OnFindProgressChanged;

                findState = new object();
                this.discoveryClient.FindAsync(new FindCriteria(typeof(IDirectRemoteClientService)), this.findState);
            }
        }

        /// <summary>
        /// Cancels the running search before detaching handlers and closing the client; clearing
        /// discoveryClient lets a later Start create a fresh one.
        /// </summary>
        public override void Stop()
        {
            if (this.findState != null)
            {
                this.discoveryClient.CancelAsync(this.findState);
                this.findState = null;
            }
            if (this.discoveryClient != null)
            {
                this.discoveryClient.FindCompleted -= this.OnFindCompleted;
                this.discoveryClient.FindProgressChanged -= this.OnFindProgressChanged;
                this.discoveryClient.Close();
                this.discoveryClient = null;
            }
        }

        public override RemoteProfilingConnection[] GetConnections()
        {
            return this.connections.ToArray();
        }

        private void OnFindProgressChanged(object sender, FindProgressChangedEventArgs e)
        {
            if (this.findState == e.UserState)
            {
                var address = e.EndpointDiscoveryMetadata.Address;

                string host = address.Uri.Host;
                int port = address.Uri.Port;
                DirectRemoteProfilingConnectionSettings settings = new DirectRemoteProfilingConnectionSettings(host, port);

                // Each reply is recorded for the current search; a connection not yet published is
                // also added at once and announced.
                RemoteProfilingConnection conn = connectionManager.CreateConnection(connectionType, settings, null);
                this.foundConnections.Add(conn);
                if (!this.connections.Contains(conn))
                {
                    this.connections.Add(conn);
                    RaiseConnectionsChanged();
                }
            }
        }

        private void OnFindCompleted(object sender, FindCompletedEventArgs e)
        {
            if (this.findState == e.UserState && e.Error != null)
            {
                // A failed search leaves the published list as it is and ends the loop until
                // the discoverer is stopped and started again.
                this.foundConnections.Clear();
                this.findState = null;
                return;
            }

            if (this.findState == e.UserState)
            {
                // The published list is swapped only when the counts differ, e.g. 3 published and
                // 2 found replaces it with those 2 and raises ConnectionsChanged; an equal count
                // keeps the old list.
                if (this.connections.Count != this.foundConnections.Count)
                {
                    this.connections.Clear();
                    this.connections.AddRange(this.foundConnections);
                    RaiseConnectionsChanged();
                }

                this.foundConnections.Clear();
            }

            // A completion from any search, including an older one, starts the next search as long
            // as the client has not been closed.
            this.findState = null;
            if (this.discoveryClient != null)
            {
                findState = new object();
                this.discoveryClient.FindAsync(new FindCriteria(typeof(IDirectRemoteClientService)), this.findState);
            }
        }
    }
}
