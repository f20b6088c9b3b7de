using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Threading;
using Xunit;

namespace GaltaVan.Tests.Engine
{
	/// <summary>
	/// A direct remote connection goes to the server that its setting names, here this machine.
	/// </summary>
	public class RemoteConnectionTests
	{
		[Fact]
		public void AConnectionToTheServerOfItsSettingReportsWhyItFailedAndStopsOnDisconnect()
		{
			// A port of this machine that nothing listens on.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			// Port 0 lets the system pick a free port. The listener is stopped again at once, so
			// the connection is refused on a port that is known to be unused.
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			var type = new DirectRemoteProfilingConnectionType();
			var manager = new RemoteProfilingManager(new SessionFileManager(), new[] { type });

			RemoteProfilingConnection connection = manager.CreateConnection(type, type.CreateConnectionSettings("localhost:" + port), null);
			Assert.Equal("localhost:" + port, connection.Name);
			// The same connection type and settings give back the same connection object, not a
			// second one.
			Assert.Same(connection, manager.CreateConnection(type, type.CreateConnectionSettings("localhost:" + port), null));

			var failed = new ManualResetEventSlim();
			connection.ConnectionStateChanged += (s, e) =>
			{
				// The event fires on every state change, so only the change into Failed releases
				// the wait.
				if (connection.ConnectionState == RemoteConnectionState.Failed)
					failed.Set();
			};
			connection.Connect();
			Assert.True(failed.Wait(TimeSpan.FromSeconds(60)));
			// Either error type is accepted. This test does not fix which one a refused connection
			// reports.
			Assert.Contains(connection.ConnectionStateAndError.Error, new[] { RemoteConnectionErrorType.Socket, RemoteConnectionErrorType.AgentNotFound });

			connection.Disconnect();
			Assert.Equal(RemoteConnectionState.NotConnected, connection.ConnectionState);
			// After a disconnect the state is NotConnected again and no agents stay listed.
			Assert.Empty(connection.GetRemoteAgents());
		}

		[Fact]
		public async Task ADownloadBeforeTheAgentIsReachedWaitsForItAndEndsWhenCancelled()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			var type = new DirectRemoteProfilingConnectionType();
			var manager = new RemoteProfilingManager(new SessionFileManager(), new[] { type });
			RemoteProfilingConnection connection = manager.CreateConnection(type, type.CreateConnectionSettings("localhost:" + port), null);
			var op = new OpInfo();

			using (var downloader = new SessionSyncDownloader(SessionId.NewId(), connection.GetRemoteAgentConnector(Guid.NewGuid())))
			{
				// Without a session service the call returns at once, with a download that waits.
				var call = Task.Factory.StartNew(() => downloader.DownloadSyncStreamsAsync(null, op.Token));
				// This checks that the call itself returns within 10 seconds, even though nothing
				// answers on the port.
				Assert.Same(call, await Task.WhenAny(call, Task.Delay(TimeSpan.FromSeconds(10))));
				var download = await call;
				// The returned download is still pending, because no agent has been reached.
				Assert.False(download.IsCompleted);

				// Cancelling the token is the only thing that ends the download. It must then be
				// cancelled, not faulted.
				op.Cancel();
				Assert.Same(download, await Task.WhenAny(download, Task.Delay(TimeSpan.FromSeconds(10))));
				Assert.True(download.IsCanceled);
			}
		}
	}
}
