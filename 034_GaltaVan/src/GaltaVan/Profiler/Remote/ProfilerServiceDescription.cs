namespace GaltaVan.Profiler.Remote
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A profiler service that answered a discovery request, as it announces itself to the
    /// discovering client.
    /// </summary>
    [DataContract]
    public class ProfilerServiceDescription
    {
    }
}
