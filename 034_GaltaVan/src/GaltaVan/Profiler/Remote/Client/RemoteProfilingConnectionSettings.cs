namespace GaltaVan.Profiler.Remote.Client
{
    /// <summary>
    /// The settings of a connection to a remote profiling server; each connection type has its
    /// own kind (see <see cref="RemoteProfilingConnectionType.CreateConnectionSettings"/>).
    /// </summary>
    public abstract class RemoteProfilingConnectionSettings
    {
    }
}
