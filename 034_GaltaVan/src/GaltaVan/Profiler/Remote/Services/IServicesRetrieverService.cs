/*
 * WCF contract that returns information about Windows services as an array.
 */
using System.ServiceModel;
using GaltaVan.Diagnostics;

namespace GaltaVan.Profiler.Remote.Services
{
    [ServiceContract()]
    public interface IServicesRetrieverService
    {
    
        [OperationContract()]
        WindowsServiceInfo[] GetServices();
    }
}
