namespace GaltaVan.Profiler.Remote
{
    using System.Runtime.Serialization;

    /// <summary>
    /// An active profiling session, as the discovery service lists it.
    /// </summary>
    [DataContract]
    public class SessionInfo
    {
    }
}
