using GaltaVan.Profiler.Remote.Client;

namespace GaltaVan.Profiler.Settings
{
    /// <summary>
    /// Edits the process start info together with the remote agent connection.
    /// </summary>
    public interface IProcessStartInfoEditor : ISessionPropertiesEditor
    {
        RemoteAgentConnectionInfo ConnectionInfo { get; set; }

        ProfileProcessStartInfo StartInfo { get; set; }
    }
}
