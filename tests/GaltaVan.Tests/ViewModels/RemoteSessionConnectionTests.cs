using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler.Remote;
using GaltaVan.Profiler.Remote.Client;
using Xunit;

namespace GaltaVan.Tests.ViewModels
{
	/// <summary>
	/// The connection that a remote session is created through, as StartProfilerAsync makes it:
	/// the prompting credentials provider, over a direct connection to this machine.
	/// </summary>
	public class RemoteSessionConnectionTests
	{
		[Fact]
		public void ASessionStartedWithoutCredentialsConnectsWithWindowsCredentialsThroughItsOwnProvider()
		{
			var type = new DirectRemoteProfilingConnectionType();
			var manager = new RemoteProfilingManager(new SessionFileManager(), new[] { type });
			// A settings page's agent selector has already connected to the same server without a provider.
			RemoteProfilingConnection selectorConnection = manager.CreateConnection(type, type.CreateConnectionSettings("localhost"), null);

			var provider = new CredentialsProviderWithPrompt(null, null);
			RemoteProfilingConnection connection = manager.CreateConnection(type, type.CreateConnectionSettings("localhost"), provider);

			Assert.NotSame(selectorConnection, connection);
			Assert.Same(provider, connection.CredentialsProvider);
			Assert.Equal(RemoteCredentialsType.Windows, connection.Credentials.Type);
			Assert.Null(selectorConnection.Credentials);
		}
	}
}
