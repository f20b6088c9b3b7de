/*
 * Runs back-to-back WCF UDP discovery searches and turns each endpoint found into a connection
 * obtained from the RemoteProfilingManager. Progress events publish a new connection at once,
 * while each completed round may replace the published list with what that round found. A fresh
 * object token marks the search in flight, and events carrying any other token are ignored. Start
 * begins the loop and Stop cancels it and discards the client, after which Start can begin again.
 */
namespace GaltaVan.Profiler.Remote
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Collections.Immutable;
    using GaltaVan.Profiler.Remote.Client;
    using System.ServiceProcess;
    using System.ServiceModel;
    using System.ServiceModel.Discovery;
    using GaltaVan.Profiler.Remote.Services;

    /// <summary>
    /// Keeps searching the local network over UDP for IDirectRemoteClientService endpoints,
    /// starting a new search each time one completes without error.
    /// </summary>
    internal class DirectRemoteProfilingConnectionDiscoverer : RemoteProfilingConnectionDiscoverer
    {
        private readonly DirectRemoteProfilingConnectionType connectionType;
        private readonly RemoteProfilingManager connectionManager;
        /// <summary>
        /// A non-null client means the discoverer is started; asyncState holds the token of the
        /// search in flight, or null when none runs.
        /// </summary>
        private DiscoveryClient discoveryClient;
        private object asyncState;
        /// <summary>
        /// connections is the list GetConnections publishes, while foundConnections collects the
        /// current round's results.
        /// </summary>
        private readonly List<RemoteProfilingConnection> connections = new List<RemoteProfilingConnection>();
        private List<RemoteProfilingConnection> foundConnections = new List<RemoteProfilingConnection>();
        
        internal DirectRemoteProfilingConnectionDiscoverer(DirectRemoteProfilingConnectionType connectionType, RemoteProfilingManager connectionManager)
        {
            Helpers.Assert.ArgumentNotNull(connectionType, nameof(connectionType));
            Helpers.Assert.ArgumentNotNull(connectionManager, nameof(connectionManager));

            this.connectionManager = connectionManager;          
            this.connectionType = connectionType;
        }

        public override void Start()
        {
            // Calling Start while already started does nothing.
            if (this.discoveryClient == null)
            {
                this.discoveryClient = new DiscoveryClient(new UdpDiscoveryEndpoint());
                this.discoveryClient.FindCompleted += this.OnDiscoveryCompleted;
                this.discoveryClient.FindProgressChanged += this.OnDiscoveryProgressChanged;

                this.asyncState = new object();
                this.discoveryClient.FindAsync(new FindCriteria(typeof(IDirectRemoteClientService)), this.asyncState);
            }
        }

        public override void Stop()
        {
            // Clearing the token makes any late event from the cancelled search fail the token
            // check in both handlers.
            if (this.asyncState != null)
            { 
                this.discoveryClient.CancelAsync(asyncState);
                this.asyncState = null;
            }

            if (this.discoveryClient != null)
            {
                this.discoveryClient.Close();
                this.discoveryClient = null;
            }
        }

        public override RemoteProfilingConnection[] GetConnections()
        {
            // Returns a copy, so callers cannot change the published list.
            return connections.ToArray(); 
        }

        private void OnDiscoveryProgressChanged(object sender, FindProgressChangedEventArgs e)
        {
            // Reference comparison against the current token skips events from an older or
            // cancelled search.
            if (this.asyncState == e.UserState)
            {
                System.ServiceModel.EndpointAddress ea = e.EndpointDiscoveryMetadata.Address;

                // Uri.Port gives the scheme's default port when the address names none.
                string host = ea.Uri.Host;
                int port = ea.Uri.Port;

                var connectionSettings = new DirectRemoteProfilingConnectionSettings(host, port);

                RemoteProfilingConnection connection = this.connectionManager.CreateConnection( this.connectionType, 
                                                                                                connectionSettings, null);
                this.foundConnections.Add(connection);
                // Contains uses the connection's equality, so an already published connection is
                // neither added nor announced again.
                if (!this.connections.Contains(connection))
                {
                    this.connections.Add(connection);
                    this.RaiseConnectionsChanged();
                }
            }
        }

        private void OnDiscoveryCompleted(object sender, FindCompletedEventArgs e)
        {
            if (this.asyncState == e.UserState)
            {
                if (e.Error != null)
                {
                    // A failed search leaves the published list as it is and ends the loop until
                    // the discoverer is stopped and started again.
                    this.foundConnections.Clear();
                    this.asyncState = null;
                    return;
                }

                // Only the counts are compared: if 3 connections were published and this round
                // found 2, the list becomes those 2 and listeners are notified; if both counts are
                // equal, the list is kept unchanged.
                if (this.connections.Count != this.foundConnections.Count)
                {
                    this.connections.Clear();
                    this.connections.AddRange(this.foundConnections);

                    this.RaiseConnectionsChanged();
                }

                foundConnections.Clear();

                this.asyncState = null;

                // Another round starts only while a client still exists.
                if (this.discoveryClient != null)
                {
                    // Each round gets a new token object, so events from the finished round no
                    // longer match.
                    this.asyncState = new object();
                    this.discoveryClient.FindAsync(new FindCriteria(typeof(IDirectRemoteClientService)), this.asyncState);
                }
            }
        }
    }
}
