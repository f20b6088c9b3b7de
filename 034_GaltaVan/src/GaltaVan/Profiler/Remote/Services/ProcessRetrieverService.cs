/*
 * Contract that lists extended process information for one process type, with ProfilerFault
 * declared for failures. The alias pins ProcessType to the serialization namespace's type. The
 * client contract, named after the service through nameof, offers the same call both synchronously
 * and as a Begin/End pair.
 */
using GaltaVan.Diagnostics;
using System.ServiceModel;
using GaltaVan.NetMemProfiler.Core.Serialization;
using ProcessType = GaltaVan.NetMemProfiler.Core.Serialization.ProcessType;

namespace GaltaVan.Profiler.Remote.Services
{
    [ServiceContract]
    public interface IProcessRetrieverService
    {
        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        ExtendedProcessInfo[] GetProcesses(ProcessType processType);
    }


    [ServiceContract(Name = nameof(IProcessRetrieverService))]
    public interface IProcessRetrieverServiceClient
    {
        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        ExtendedProcessInfo[] GetProcesses(ProcessType processType);

        [OperationContract(AsyncPattern = true)]
        System.IAsyncResult BeginGetProcesses(ProcessType processType, System.AsyncCallback callback, object state);

        ExtendedProcessInfo[] EndGetProcesses(System.IAsyncResult res);
    }

}
