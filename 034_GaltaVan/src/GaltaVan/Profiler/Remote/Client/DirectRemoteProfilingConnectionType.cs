/*
 * Acts as a MEF-exported factory for the direct remote profiling connection kind, handing out a
 * discoverer, connections and settings that all share this type instance.
 */
namespace GaltaVan.Profiler.Remote.Client
{
    using System.ComponentModel.Composition;
    using System.ServiceModel;
    using System.ServiceModel.Discovery;
    using GaltaVan.Profiler.Remote;
    using GaltaVan.Profiler.Remote.Services;

    /// <summary>
    /// Exported to MEF under its own concrete type, so importers ask for
    /// DirectRemoteProfilingConnectionType itself.
    /// </summary>
    [Export]
    public class DirectRemoteProfilingConnectionType : RemoteProfilingConnectionType
    {
        public DirectRemoteProfilingConnectionType()
        {
        }

        public override string Name
        {
            get
            {
                return "NMP Direct Service";
            }
        }

        public override RemoteProfilingConnectionDiscoverer CreateDiscoverer(RemoteProfilingManager connectionManager)
        {
            return new DirectRemoteProfilingConnectionDiscoverer(this, connectionManager);
        }

        public override RemoteProfilingConnection CreateConnection( RemoteProfilingConnectionSettings settings,
                                                                    IRemoteProfilingCredentialsProvider credentialsProvider, ISessionFileManager sessionFileManager)
        {
            // The cast throws InvalidCastException when settings came from another connection
            // type; settings built by CreateConnectionSettings below always pass it.
            return new DirectRemoteProfilingConnection( this, (DirectRemoteProfilingConnectionSettings)settings,
                                                        credentialsProvider, sessionFileManager);
        }

        public override RemoteProfilingConnectionSettings CreateConnectionSettings(string settingsString)
        {
            return new DirectRemoteProfilingConnectionSettings(settingsString);
        }
    }
}
