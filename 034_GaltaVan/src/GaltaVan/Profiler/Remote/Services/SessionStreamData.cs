namespace GaltaVan.Profiler.Remote.Services
{
    using System.ServiceModel;

    /// <summary>
    /// A session stream sent to the remote agent by the file upload service.
    /// </summary>
    [MessageContract]
    public class SessionStreamData
    {
    }
}
