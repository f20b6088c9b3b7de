/*
 * Server and client WCF contracts for browsing a file system remotely: roots, a directory listing
 * with a search pattern, and file or directory existence. Every synchronous operation declares
 * ProfilerFault, so failures can reach the caller as typed faults. The client contract is named
 * IFileBrowserService so it binds to the same operations. Each call also has a Begin/End pair that
 * maps to the same operation as its synchronous form.
 */
using System;
using System.ServiceModel;

namespace GaltaVan.Profiler.Remote.Services
{
    [ServiceContract]
    public interface IFileBrowserService
    {
        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        FileBrowserItem[] GetRootItems();
        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        FileBrowserItem[] GetDirectoryItems(string path, string searchPattern);

        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        bool FileExists(string path);

        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        bool DirectoryExists(string path);
    }

    /// <summary>
    /// The name here is a string literal rather than nameof, so renaming the server interface would
    /// not update it and the contracts would stop matching.
    /// </summary>
    [ServiceContract(Name = "IFileBrowserService")]
    public interface IFileBrowserServiceClient
    {
        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        FileBrowserItem[] GetRootItems();

        [OperationContract(AsyncPattern = true)]
        System.IAsyncResult BeginGetRootItems(AsyncCallback callback, object state);
        FileBrowserItem[] EndGetRootItems(IAsyncResult res);

        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        FileBrowserItem[] GetDirectoryItems(string path, string searchPattern);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginGetDirectoryItems(string path, string searchPattern, AsyncCallback callback, object state);
        FileBrowserItem[] EndGetDirectoryItems(IAsyncResult res);

        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        bool FileExists(string path);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginFileExists(string path, AsyncCallback callback, object state);
        bool EndFileExists(IAsyncResult res);

        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        bool DirectoryExists(string path);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginDirectoryExists(string path, 
            AsyncCallback callback, object state);
        bool EndDirectoryExists(IAsyncResult res);
    }
}
