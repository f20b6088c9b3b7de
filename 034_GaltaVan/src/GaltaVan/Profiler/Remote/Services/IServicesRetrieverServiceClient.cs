/*
 * Client view of IServicesRetrieverService, named to match it. BeginGetServices and EndGetServices
 * are the asynchronous form of the same GetServices operation.
 */
using System;
using System.ServiceModel;
using GaltaVan.Diagnostics;

namespace GaltaVan.Profiler.Remote.Services
{
    [ServiceContract(Name="IServicesRetrieverService")]
    public interface IServicesRetrieverServiceClient
    {
    
        [OperationContract()]
        WindowsServiceInfo[] GetServices();

        [OperationContract(AsyncPattern=true)]
        System.IAsyncResult BeginGetServices(System.AsyncCallback callback, object state);

        WindowsServiceInfo[] EndGetServices(System.IAsyncResult res);
    }
}
