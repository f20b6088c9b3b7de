using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler.Remote.Client;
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
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			var type = new DirectRemoteProfilingConnectionType();
			var manager = new RemoteProfilingManager(new SessionFileManager(), new[] { type });

			RemoteProfilingConnection connection = manager.CreateConnection(type, type.CreateConnectionSettings("localhost:" + port), null);
			Assert.Equal("localhost:" + port, connection.Name);
			Assert.Same(connection, manager.CreateConnection(type, type.CreateConnectionSettings("localhost:" + port), null));

			var failed = new ManualResetEventSlim();
			connection.ConnectionStateChanged += (s, e) =>
			{
				if (connection.ConnectionState == RemoteConnectionState.Failed)
					failed.Set();
			};
			connection.Connect();
			Assert.True(failed.Wait(TimeSpan.FromSeconds(60)));
			Assert.Contains(connection.ConnectionStateAndError.Error, new[] { RemoteConnectionErrorType.Socket, RemoteConnectionErrorType.AgentNotFound });

			connection.Disconnect();
			Assert.Equal(RemoteConnectionState.NotConnected, connection.ConnectionState);
			Assert.Empty(connection.GetRemoteAgents());
		}
	}
}
