/*
 * Session properties editor that also edits the remote agent connection info and the process start
 * info.
 */
using GaltaVan.Profiler.Remote.Client;
using RemoteAgentConnectionInfo = GaltaVan.NetMemProfiler.Core.Serialization.RemoteAgentConnectionInfo;

namespace GaltaVan.Profiler.Settings
{
    public interface IProcessStartInfoEditor : ISessionPropertiesEditor
    {
        RemoteAgentConnectionInfo ConnectionInfo { get; set; }

        ProfileProcessStartInfo StartInfo { get; set; }
    }
}
