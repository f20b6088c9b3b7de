/*
 * Upload contract for session stream data; sessions are not allowed, so each call stands alone.
 * The client contract inherits the operation, reuses its contract name, and adds a Begin/End pair
 * for asynchronous upload.
 */
using System;
using System.ServiceModel;

namespace GaltaVan.Profiler.Remote.Services
{
    /// <summary>
    /// Used for uploading parameters and other serialized data objects.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.NotAllowed)]
    public interface IFileUploadService
    {
        [OperationContract]
        void UploadStream(SessionStreamData streamData);
    }

    [ServiceContract(Name = nameof(IFileUploadService), SessionMode = SessionMode.NotAllowed)]
    public interface IFileUploadServiceClient : IFileUploadService
    {
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginUploadStream(SessionStreamData streamData, AsyncCallback callback, object asyncState);
        void EndUploadStream(IAsyncResult res);
    }
}
