/*
 * WCF contract through which an agent, identified by an access key and an agent id, pushes session
 * sync data and reports uploaded streams and removed sessions.
 */
using System;
using System.ServiceModel;

namespace GaltaVan.Profiler.Remote.Services
{
    [ServiceContract(SessionMode=SessionMode.Allowed)]
    public interface ISessionSyncProducerService
    {
    
        [OperationContract()]
        void SessionSyncDataGenerated(string accessKey, System.Guid agentId, SessionSyncData syncData);
    
        [OperationContract()]
        void StreamUploaded(string accessKey, System.Guid agentId, SessionId sessionId, System.Guid streamId);
    
        [OperationContract()]
        void SessionRemoved(string accessKey, System.Guid agentId, SessionId sessionId);
    }
}
