/*
 * Enums for a remote connection: its lifecycle state and the kind of error. None is pinned to
 * zero, so a default error value means no error.
 */
using System.ServiceModel;
using GaltaVan.Profiler.Remote.Services;
using GaltaVan.Profiler.Runtime;

namespace GaltaVan.Profiler.Remote.Client
{
    public enum RemoteConnectionState
    {
        NotConnected,
        Connecting,
        Connected,
        ConnectionLost,
        Failed,
        Aborted
    }

    public enum RemoteConnectionErrorType
    {
        None = 0,
        Socket,
        AgentNotFound,
        InvalidCredentials,
        AccessDenied,
        InvalidHost,
        Other,
        Aborted,
    }
}
