/*
 * Client view of ISilverlightProviderService, named to match it. Each of its two operations also
 * has a Begin/End pair for asynchronous calls.
 */
using System;
using System.ServiceModel;

namespace GaltaVan.Profiler.Remote.Services
{
    [ServiceContract(Name="ISilverlightProviderService")]
    public interface ISilverlightProviderServiceClient
    {
    
        [OperationContract()]
        bool GetIsSilverlightInstalled();

        [OperationContract(AsyncPattern=true)]
        System.IAsyncResult BeginGetIsSilverlightInstalled(System.AsyncCallback callback, object state);

        bool EndGetIsSilverlightInstalled(System.IAsyncResult res);

        [OperationContract()]
        SilverlightPackageInfo GetSilverlightPackageInfo(string packagePath);

        [OperationContract(AsyncPattern=true)]
        System.IAsyncResult BeginGetSilverlightPackageInfo(string packagePath, System.AsyncCallback callback, object state);

        /// <summary>
        /// Returns the package info once the call started by BeginGetSilverlightPackageInfo has
        /// finished; pass in that call's IAsyncResult.
        /// </summary>
        SilverlightPackageInfo EndGetSilverlightPackageInfo(System.IAsyncResult res);
    }
}
