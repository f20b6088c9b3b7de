/*
 * Keeps a reference-counted connection to one remote profiling agent at a fixed server name and
 * port, with all shared state guarded by syncRoot. The first Connect queues runConnector on the
 * thread pool. runConnector builds a DirectRemoteClientService proxy, asks it for the agent and,
 * on success, records the binding factory, the agent info and a fresh ConnectionId, then starts a
 * keep-alive loop. Services created later through the Create methods and RegisterChannel are
 * tracked in activeChannels. A fault or keep-alive timeout on any tracked channel drops them all,
 * marks the connection lost and schedules a retry after PollInterval. The last Disconnect cancels
 * the keep-alive and closes the tracked channels.
 */
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Internal.Collections;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Profiler.Remote.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GaltaVan.Profiler.Remote.Client
{
	using System.ServiceModel;
	using Remote;

	internal class DirectRemoteProfilingConnection : RemoteProfilingConnection
	{
		private readonly ISessionFileManager sessionFileManager;
		private readonly DirectRemoteProfilingConnectionSettings directSettings;
		private readonly IBindingInfoFactory[] bindingInfoFactories = { new BasicHttpBindingInfoFactory() };
		private IBindingInfoFactory bindingInfoFactory;
		/// <summary>
		/// Replaced as a whole rather than mutated, so readers such as GetRemoteAgents can copy the
		/// reference without the lock.
		/// </summary>
		private RemoteAgentInfo remoteAgentInfo;
		/// <summary>
		/// Net number of Connect calls minus Disconnect calls; connecting happens only while it is
		/// above zero.
		/// </summary>
		private int connectionCount;
		/// <summary>
		/// True while a runConnector loop is queued or running, so checkConnect never starts a
		/// second one.
		/// </summary>
		private bool refreshPending;
		internal const int PollInterval = 3000;
		/// <summary>
		/// The ConnectionId the current keep-alive loop was started for, or null when no loop owns
		/// cancellationSource.
		/// </summary>
		private object lastReceivedEvenId;
		private CancellationTokenSource cancellationSource;
		private static readonly ILogger Logger = LoggerManager.GetLogger("-GaltaVan.Profiler.Remote.Client.DirectRemoteProfilingConnection");

		/// <summary>
		/// Keyed by reference, so two channels that compare equal are still tracked separately.
		/// </summary>
		private Dictionary<IClientChannel, string> activeChannels = new Dictionary<IClientChannel, string>(new GaltaVan.Util.ReferenceComparer<IClientChannel>());
		private readonly Dictionary<Guid, WeakReference> remoteAgentConnectors = new Dictionary<Guid, WeakReference>();

		internal DirectRemoteProfilingConnection(
			DirectRemoteProfilingConnectionType connectionType,
			DirectRemoteProfilingConnectionSettings settings,
			IRemoteProfilingCredentialsProvider credentialsProvider,
			ISessionFileManager sessionFileManager)
			: base(connectionType, credentialsProvider)
		{
			if (settings == null)
				throw new ArgumentNullException("settings");

			if (sessionFileManager == null)
				throw new ArgumentNullException("sessionFileManager");

			this.sessionFileManager = sessionFileManager;
			this.directSettings = settings;
			// The port is left out of the display name only when it equals 35650, so ("host",
			// 35650) gives "host" and ("host", 4000) gives "host:4000".
			if (settings.ServerPort != 35650)
				this.Name = settings.ServerName + ":" + settings.ServerPort;
			else
				this.Name = settings.ServerName;
		}

		public override RemoteProfilingConnectionSettings Settings
		{
			get { return this.directSettings; }
		}

		internal IBindingInfoFactory BindingInfoFactory
		{
			get
			{
				return this.bindingInfoFactory;
			}
		}

		public override void Connect()
		{
			lock (this.syncRoot)
			{
				this.connectionCount++;
				// Only the transition from zero starts a connect attempt; nested Connect calls
				// just raise the count.
				if (this.connectionCount == 1)
					this.checkConnect();
			}
		}

		public override void Disconnect()
		{
			object[] channelsToBeClosed = null;
			lock (this.syncRoot)
			{
				this.connectionCount--;
				if (this.connectionCount == 0)
				{
					if (this.cancellationSource != null)
					{
						this.cancellationSource.Cancel();
						this.cancellationSource = null;
					}

					this.ConnectionStateAndError = new RemoteConnectionStateAndError(RemoteConnectionState.NotConnected, null);

					// The channels are copied out and closed after the lock is released, so close
					// callbacks such as Service_Closed can take syncRoot without running while it
					// is held here.
					channelsToBeClosed = this.activeChannels.Keys.ToArray();
					this.activeChannels.Clear();
					this.bindingInfoFactory = null;
				}
			}

			RemoteClientUtilities.CloseIClientChannels(channelsToBeClosed);
		}

		public override IBindingProvider CreateBindingProvider()
		{
			throw new NotSupportedException();
		}

		public override bool HasAreas
		{
			get { return false; }
		}
		#region Client API implementation




		private bool connectPending
		{
			get
			{
				lock (this.syncRoot)
				{
					// A null state counts as no error. Only an InvalidHost error stops retries;
					// any other error keeps the connection pending.
					RemoteConnectionErrorType error = this.ConnectionStateAndError == null ? RemoteConnectionErrorType.None : this.ConnectionStateAndError.Error;
					return this.connectionCount > 0 && !this.IsConnected && error != RemoteConnectionErrorType.InvalidHost;
				}
			}
		}

		public override IList<RemoteAgentInfo> GetRemoteAgents()
		{
			try
			{
				// Read once into a local so a concurrent discardChannel setting the field to null
				// cannot produce an array holding null.
				var agentInfo = this.remoteAgentInfo;
				if (agentInfo != null)
					return new[] { agentInfo };
				else
					return ArrayUtilities<RemoteAgentInfo>.Empty;
			}
			catch (Exception ex)
			{
				RemoteClientUtilities.HandleUnexpectedException(ex);
				throw;
			}
		}

		public override RemoteAgentConnector GetRemoteAgentConnector(Guid agentId)
		{
			lock (this.syncRoot)
			{
				DirectRemoteAgentConnector connector = null;
				WeakReference agentReference;
				// Connectors are held weakly, so the same instance is returned while a caller
				// keeps it alive; once collected, a new one replaces the dead entry.
				if (this.remoteAgentConnectors.TryGetValue(agentId, out agentReference))
					connector = (DirectRemoteAgentConnector)agentReference.Target;

				if (connector == null)
				{
					connector = new DirectRemoteAgentConnector(this, agentId, this.sessionFileManager);
					this.remoteAgentConnectors[agentId] = new WeakReference(connector);
				}

				return connector;
			}
		}

		internal CallbackSvcType CreateCallbackService<CallbackSvcType>(object connectionId, string callbackSvcName, object obj)
		{
			lock (this.syncRoot)
			{
				// ConnectionId is a fresh object per successful connect and is compared by
				// reference, so an id from before a reconnect is rejected.
				if ( this.ConnectionId == connectionId)
				{
					var rps = (DirectRemoteProfilingConnectionSettings)this.Settings;
					// Unlike the probe in runConnector, services are bound with the connection's
					// Credentials.
					return this.bindingInfoFactory.CreateBindingInfo(rps.ServerName, rps.ServerPort, this.Credentials).
						CreateCallbackService<CallbackSvcType>(callbackSvcName, obj);
				}
				else
				{
					throw new InvalidOperationException("Connection id does not match.");
				}
			}
		}

		internal StrSvcType CreateStreamingService<StrSvcType>(object connectionId, string svcName)
		{
			lock (this.syncRoot)
			{
				if (this.ConnectionId == connectionId)
				{
					var rps = (DirectRemoteProfilingConnectionSettings)this.Settings;
					return this.bindingInfoFactory.CreateBindingInfo(rps.ServerName, rps.ServerPort, this.Credentials).
						CreateStreamingService<StrSvcType>(svcName);
				}
				else
				{
					throw new InvalidOperationException("Connection id does not match.");
				}
			}
		}

		internal SvcType CreateService<SvcType>(object connectionId, string svcName)
		{
			lock (this.syncRoot)
			{
				if (this.ConnectionId == connectionId)
				{
					var rps = (DirectRemoteProfilingConnectionSettings)this.Settings;
					return this.bindingInfoFactory.CreateBindingInfo(rps.ServerName, rps.ServerPort, this.Credentials).
						CreateService<SvcType>(svcName);
				}
				else
				{
					throw new InvalidOperationException("Connection id does not match.");
				}
			}
		}

		/// <summary>
		/// This method takes syncRoot, because other threads change activeChannels under
		/// that lock.
		/// </summary>
		internal void RegisterChannel(object connectionId, object channel, string svcName)
		{
			lock (this.syncRoot)
			{
				// A stale connection id is ignored silently here rather than throwing as the
				// Create methods do.
				if (this.ConnectionId == connectionId)
				{
					var clientChannel = channel as IClientChannel;
					if (clientChannel != null)
					{
						// Dictionary.Add throws if the same channel instance is registered twice.
						this.activeChannels.Add(clientChannel, svcName);

						clientChannel.Faulted += this.Callback_Faulted;
						clientChannel.Closed += this.Service_Closed;
					}
				}
			}
		}

		#endregion

		private void checkConnect()
		{
			lock (this.syncRoot)
			{
				// Requires a pending connect (count above zero, not connected, no invalid host)
				// and no connector already running.
				if (this.connectPending && !this.refreshPending)
				{
					this.refreshPending = true;
					// Only NotConnected is switched to Connecting, so a ConnectionLost state stays
					// visible while a retry runs.
					if (this.ConnectionState == RemoteConnectionState.NotConnected)
						this.ConnectionStateAndError = new RemoteConnectionStateAndError(RemoteConnectionState.Connecting, RemoteConnectionErrorType.None, "Connecting...");
					ThreadPool.QueueUserWorkItem(this.runConnector);
				}
			}
		}

		/// <summary>
		/// Runs as fire-and-forget: after PollInterval (3000 ms) it re-evaluates, so a lost
		/// connection is retried three seconds later if still wanted.
		/// </summary>
		private async void delayCheckConnect()
		{
			await Task.Delay(PollInterval);
			this.checkConnect();
		}

		private void runConnector()
		{
			using (GaltaVan.Diagnostics.Logger.LogScope(Logger, "RunConnector-" + this.ToString()))
			{
				try
				{
					while (true)
					{
						// Each pass tries every binding factory in order. The array holds one
						// basic HTTP factory, so a pass makes a single attempt.
						if (this.connectPending)
						{
							foreach (IBindingInfoFactory bindingInfoFactory in this.bindingInfoFactories)
							{
								// Now we iterate over the different profile with fall back when one fails.
								BindingInfo bindingInfo;

								try
								{
									// The probe proxy is created without credentials.
									bindingInfo = bindingInfoFactory.CreateBindingInfo(this.directSettings.ServerName,
										this.directSettings.ServerPort, null);
								}
								catch ( Exception ex )
								{

									if ( ExceptionManager.IsFatalException(ex) )
										throw;

									Logger.Warn("Failed to CreateBindingInfo in RunConnector (invalid host name?)", ex);
									this.ConnectionStateAndError = new RemoteConnectionStateAndError(RemoteConnectionState.Failed, RemoteConnectionErrorType.InvalidHost, "Invalid host name.");

									// An unresolvable host ends this pass. The InvalidHost error
									// then makes connectPending false, so the outer loop clears
									// refreshPending and exits instead of retrying.
									break;
								}

								var proxy = bindingInfo.CreateService<IDirectRemoteClientServiceClient>("DirectRemoteClientService");

								// Register so we can deal with service events.
								var channel = (IClientChannel)proxy;
								// Subscribed before the proxy is tracked; both handlers ignore
								// channels not in activeChannels, so a proxy whose GetRemoteAgent
								// call fails triggers no discard.
								channel.Faulted += this.Callback_Faulted;
								channel.Closed += this.Service_Closed;

								try
								{
									// This call is blocking in the current version

									var agentInfo = proxy.GetRemoteAgent();
									this.handleConnected(proxy, bindingInfoFactory, agentInfo);
								}
								catch ( Exception ex )
								{
									if ( ExceptionManager.IsFatalException(ex) )
										throw;

									Logger.Warn("Connection failed: " + this, ex);
									this.SetConnectionError(ex);
								}
							}
						}

						lock (this.syncRoot)
						{
							// Monitor.Wait releases syncRoot for up to five seconds before the
							// next attempt. The loop ends once connectPending turns false, whether
							// from a successful connect, the count reaching zero or an invalid
							// host.
							if (this.connectPending)
							{
								TimeSpan wait = TimeSpan.FromSeconds(5.0);
								Monitor.Wait(this.syncRoot, wait);
							}
							else
							{
								this.refreshPending = false;
								break;
							}
						}
					}
				}
				catch (Exception ex)
				{
					ExceptionManager.UnexpectedException(ex);
				}
			}
		}

		void Service_Closed(object sender, EventArgs e)
		{
			bool isActive = false;
			lock (this.syncRoot)
			{
				// Remove returns false for channels already dropped by discardChannel or
				// Disconnect, so handlers are detached only for channels still tracked.
				isActive = this.activeChannels.Remove((IClientChannel)sender);
			}
			if ( isActive )
			{
				IClientChannel callback = ((IClientChannel)sender);
				callback.Faulted -= this.Callback_Faulted;
				callback.Closed -= this.Service_Closed;
			}
		}

		private void Callback_Faulted(object sender, EventArgs e)
		{
			bool isActive = false;
			lock ( this.syncRoot )
			{
				// A fault on an untracked channel, such as a stale proxy from an earlier
				// connection, is ignored.
				isActive = this.activeChannels.ContainsKey((IClientChannel)sender);
			}

			if ( isActive )
			{
				IClientChannel callback = ((IClientChannel)sender);
				callback.Faulted -= this.Callback_Faulted;
				callback.Closed -= this.Service_Closed;

				this.discardChannel(sender);
			}
				
		}

		private void handleConnected(IDirectRemoteClientServiceClient proxy, IBindingInfoFactory bindingInfoFactory, RemoteAgentInfo agentInfo)
		{
			Logger.Info("HandleConnected - " + this);
			bool raiseChange = false;
			lock ( this.syncRoot )
			{
				// The count may have dropped to zero, or another attempt may have connected, while
				// GetRemoteAgent was blocking; the new proxy is then aborted instead of kept.
				if (!this.connectPending)
				{
					Logger.Info("Already connected");
					RemoteClientUtilities.AbortChannel(proxy);

				}
				else
				{
					this.activeChannels.Add((IClientChannel)proxy, "DirectRemoteClientService");

					this.bindingInfoFactory = bindingInfoFactory;
					// Listeners are notified only when the agent is new or its AgentId differs,
					// not on every reconnect to the same agent.
					if (this.remoteAgentInfo == null ||
						this.remoteAgentInfo.AgentId != agentInfo.AgentId)
					{
						this.remoteAgentInfo = agentInfo;
						raiseChange = true;
					}
					// A new identity object invalidates every id handed out before, so services
					// bound to the old connection fail the id checks.
					this.ConnectionId = new object();

					// Called while holding syncRoot; the async method runs synchronously up to its
					// first await, and its own lock on syncRoot re-enters because Monitor locks
					// are reentrant.
					this.keepAlive(proxy, this.ConnectionId);

					this.ConnectionStateAndError = new RemoteConnectionStateAndError(RemoteConnectionState.Connected, this.ConnectionId);
				}
			}

			if (raiseChange)
				this.NotifyRemoteAgentsChanged();
		}

		async void keepAlive(IDirectRemoteClientServiceClient proxy, object id)
		{
			CancellationToken cancellationToken;
			lock ( this.syncRoot )
			{
				// Prevents a second loop for the same ConnectionId; a different id cancels the
				// previous loop's token first.
				if ( this.lastReceivedEvenId == id )
					return;

				if ( this.cancellationSource != null )
					this.cancellationSource.Cancel();

				this.lastReceivedEvenId = id;
				this.cancellationSource = new CancellationTokenSource();
				cancellationToken = this.cancellationSource.Token;
			}

			try
			{
				while (true)
				{
					// Every 10 seconds the agent is queried; if that call does not complete within
					// another 10 seconds, the connection is discarded and this loop ends.
					await Task.Delay(10000, cancellationToken);

					var t = Task.Factory.FromAsync(proxy.BeginGetRemoteAgent, proxy.EndGetRemoteAgent, null);

					var any = await Task.WhenAny(t, Task.Delay(10000, cancellationToken));
					// Timeout or error
					if ( any != t )
					{
						this.discardChannel(proxy);
						break;
					}
				}
			}
			catch (OperationCanceledException )
			{
				// Possible and intentional; ignore silently
			}
			catch (Exception )
			{
			}
			finally
			{
				lock (this.syncRoot)
				{
					// Clears the shared fields only if no newer loop has taken them over, so a
					// finished old loop cannot wipe a newer loop's cancellation source.
					if ( this.lastReceivedEvenId == id )
					{
						this.lastReceivedEvenId = null;
						this.cancellationSource = null;
					}
				}
			}
		}

		internal void discardChannel(object sender)
		{
			bool isConnected = false;
			bool raiseChange = false;
			lock (this.syncRoot)
			{
				// A fault on any one tracked channel drops all of them. They are only forgotten
				// here, not closed, and the factory, agent and ConnectionId are reset with them.
				if (this.activeChannels.ContainsKey((IClientChannel)sender))
				{
					this.activeChannels.Clear();
					this.bindingInfoFactory = null;

					if (this.remoteAgentInfo != null)
					{
						this.remoteAgentInfo = null;
						raiseChange = true;
					}
					this.ConnectionId = null;
					this.ConnectionStateAndError = new RemoteConnectionStateAndError(RemoteConnectionState.ConnectionLost, RemoteConnectionErrorType.None, "Connection lost, retrying...");
					// Marks that a tracked channel was hit, so a reconnect is scheduled after the
					// lock is released.
					isConnected = true;
				}
			}

			if (raiseChange)
				this.NotifyRemoteAgentsChanged();

			if (isConnected)
				this.delayCheckConnect();
		}

		/// <summary>
		/// WaitCallback adapter so ThreadPool.QueueUserWorkItem can start the connector loop.
		/// </summary>
		private void runConnector(object state)
		{
			this.runConnector();
		}
	}

}
