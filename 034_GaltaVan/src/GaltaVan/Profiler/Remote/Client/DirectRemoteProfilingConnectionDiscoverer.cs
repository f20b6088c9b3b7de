/*
 * Turns WCF Discovery results into the list of connections this discoverer publishes. Each search
 * is tagged with a fresh lastState object, and the event handlers compare it by reference so
 * results from cancelled or earlier searches are ignored. Every found endpoint's host and port
 * become settings for a connection from the manager. New connections are published at once, and at
 * completion the list is replaced by that search's findings. Start does nothing while a client
 * exists; Stop cancels the current search and closes the client.
 */
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Profiler.Remote.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Discovery;

namespace GaltaVan.Profiler.Remote.Client
{
	/// <summary>
	/// Keeps a UDP WCF Discovery search running until one fails and publishes a connection for each
	/// agent endpoint it finds.
	/// </summary>
	internal class DirectRemoteProfilingConnectionDiscoverer : RemoteProfilingConnectionDiscoverer
	{
		private readonly DirectRemoteProfilingConnectionType connectionType;
				private readonly RemoteProfilingManager connectionManager;
		private DiscoveryClient discoveryClient;
		private object lastState;
		private List<RemoteProfilingConnection> connections = new List<RemoteProfilingConnection>();
		private List<RemoteProfilingConnection> eventConnections = new List<RemoteProfilingConnection>();

		internal DirectRemoteProfilingConnectionDiscoverer(DirectRemoteProfilingConnectionType connectionType, RemoteProfilingManager connectionManager)
		{
			Check.ArgumentNotNull(connectionType, "connectionType");
			Check.ArgumentNotNull(connectionManager, "connectionManager");

			this.connectionManager = connectionManager;
			this.connectionType = connectionType;
		}

		public override void Start()
		{
			if ( this.discoveryClient == null )
			{
				var discoveryEndpoint = new UdpDiscoveryEndpoint();
				this.discoveryClient = new DiscoveryClient(discoveryEndpoint);

				this.discoveryClient.FindCompleted += this.DiscoveryClient_FindCompleted;
				this.discoveryClient.FindProgressChanged += this.DiscoveryClient_FindProgressChanged;

				this.lastState = new object();

				// Searches for endpoints of the IDirectRemoteClientService contract over the UDP
				// discovery endpoint.
				this.discoveryClient.FindAsync(new FindCriteria(typeof(IDirectRemoteClientService)), this.lastState);
			}
		}

		public override void Stop()
		{
			if ( this.lastState != null )
			{
				this.discoveryClient.CancelAsync(this.lastState);
				// Clearing the token makes the completion event of the cancelled search fall
				// through both handler checks.
				this.lastState = null;
			}

			if ( this.discoveryClient != null )
			{
				this.discoveryClient.Close();
				this.discoveryClient = null;
			}
		}

		public override RemoteProfilingConnection[] GetConnections()
		{
			return this.connections.ToArray();
		}

		private void DiscoveryClient_FindProgressChanged(object sender, FindProgressChangedEventArgs e)
		{
			if ( lastState == e.UserState )
			{
				EndpointAddress add = e.EndpointDiscoveryMetadata.Address;
				String host = add.Uri.Host;
				int port = add.Uri.Port;
				DirectRemoteProfilingConnectionSettings settings = new DirectRemoteProfilingConnectionSettings(host, port);
				var connection = this.connectionManager.CreateConnection(this.connectionType, settings, null);
				// Every hit in this search is collected, while the published list gains only
				// connections it does not already Contains.
				this.eventConnections.Add(connection);
				if ( !this.connections.Contains(connection) )
				{
					this.connections.Add(connection);
					this.RaiseConnectionsChanged();
				}

			}
		}

		private void DiscoveryClient_FindCompleted(object sender, FindCompletedEventArgs e)
		{
			if ( lastState == e.UserState && e.Error != null )
			{
				// A failed search leaves the published list as it is and ends the loop until
				// the discoverer is stopped and started again.
				this.eventConnections.Clear();
				this.lastState = null;
				return;
			}

			if ( lastState == e.UserState )
			{

				// Only the counts are compared: with {A,B} published and this search finding A
				// then C, C is added during the search, giving 3 against 2, so the list becomes
				// {A,C}.
				if ( this.connections.Count != this.eventConnections.Count )
				{
					this.connections.Clear();
					this.connections.AddRange(this.eventConnections);
					this.RaiseConnectionsChanged();
				}
				this.eventConnections.Clear();

			}

			// A new search starts immediately after the current one completes without error, until
			// Stop clears the client.
			if ( lastState != e.UserState )
			{
				return;
			}
			this.lastState = null;

			// default is to stay in discovery mode
			if ( this.discoveryClient != null )
			{
				lastState = new object();
				this.discoveryClient.FindAsync(new FindCriteria(typeof(IDirectRemoteClientService)), lastState);
			}
		}
	}

}
