/*
 * WCF lifecycle contract: Connect with the host's process id, initialize the profiler service
 * asynchronously, then ShutDown.
 */
using System.ServiceModel;
using System.Threading.Tasks;

namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
    [ServiceContract]
    public interface IOutOfProcService
    {
        [OperationContract]
        void Connect( int hostProcId );

        [OperationContract]
        Task<bool> InitializeProfilerServiceAsync();

        [OperationContract]
        void ShutDown();
    }
}
