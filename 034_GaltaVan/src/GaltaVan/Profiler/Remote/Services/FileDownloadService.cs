/*
 * Download contract that returns a stream for a stream id, starting from an offset; sessions are
 * not allowed and ProfilerFault is declared. The client contract matches it by name and adds a
 * Begin/End pair.
 */
using System;
using System.IO;
using System.ServiceModel;

namespace GaltaVan.Profiler.Remote.Services
{
    [ServiceContract(SessionMode = SessionMode.NotAllowed)]
    public interface IFileDownloadService
    {
        /// <summary>
        /// Returning a Stream lets WCF send the body as a stream when the binding uses streamed
        /// transfer.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        Stream DownloadStream(Guid streamId, long offset);
    }

    [ServiceContract(Name = "IFileDownloadService", SessionMode = SessionMode.NotAllowed)]
    public interface IFileDownloadServiceClient
    {
        [OperationContract]
        [FaultContract(typeof(ProfilerFault))]
        Stream DownloadStream(Guid streamId, long offset);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginDownloadStream(Guid streamId, long offset, AsyncCallback callback, object state);
        Stream EndDownloadStream(IAsyncResult res);
    }
}
