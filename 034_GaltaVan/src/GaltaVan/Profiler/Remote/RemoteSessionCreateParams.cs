namespace GaltaVan.Profiler.Remote
{
    using System.Runtime.Serialization;

    /// <summary>
    /// What the client asks the remote session service to create a profiling session with.
    /// </summary>
    [DataContract]
    public class RemoteSessionCreateParams
    {
    }
}
