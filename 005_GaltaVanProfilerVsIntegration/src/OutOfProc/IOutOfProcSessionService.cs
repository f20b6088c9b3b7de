/*
 * WCF service contract for profiling sessions: checking, starting, stopping, loading and saving
 * them, setting test-runner configuration, launching or injecting into processes, and reading or
 * setting a window's field sets and status. Windows are addressed by OutOfProcWindowId and
 * sessions by a string id. Apart from BeginStartProcessAsync, which takes a session id, the
 * launch-related calls take only an int startContextId, so calls given the same number refer to
 * the same launch.
 */
using System.ServiceModel;
using System.Threading.Tasks;
using GaltaVan.Profiler.VsIntegration.Serialization;

namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
    [ServiceContract]
    public interface IOutOfProcSessionService
    {
        [OperationContract]
        bool IsSessionAvailable(string sessionId);

        [OperationContract]
        Task<OutOfProcSessionInformation> StartTestRunnerSessionAsync(OutOfProcWindowId windowId, string title);

        [OperationContract]
        Task<OutOfProcSessionInformation> SetTestRunnerConfig(OutOfProcWindowId windowId, NmpDataCollectorConfiguration config);

        /// <summary>
        /// The SessionCloseAction chooses whether the session's document is closed never, only when
        /// empty, or always.
        /// </summary>
        [OperationContract]
        Task<bool> StopSessionAsync(string sessionId, SessionCloseAction documentCloseAction);

        [OperationContract]
        Task ShowInstanceInfoAsync(int processId, uint instanceId);

        [OperationContract]
        void OnDebugContinue();

        [OperationContract]
        bool IsSessionModified(OutOfProcWindowId windowId);

        [OperationContract]
        Task<bool> LoadSessionAsync(OutOfProcWindowId windowId, string sessionPath);

        [OperationContract]
        bool SaveSession(OutOfProcWindowId windowId, string sessionPath);

        [OperationContract]
        Task<OutOfProcStartProcessContext> BeginStartProcessAsync(
            string sessionId,
            bool expectProcInfo,
            DbgLaunchAction dbgLaunchAction);

        [OperationContract]
        Task EndStartProcessAsync(int startContextId);

        [OperationContract]
        Task AbortStartProcessAsync(int startContextId);

        [OperationContract]
        Task NotifyProcessStartedAsync(int startContextId, StartedProcessInfo startedProcess);

        /// <summary>
        /// FaultContract lets the service fail with a typed OutOfProcFault, which a WCF client
        /// catches as FaultException&lt;OutOfProcFault&gt;; StartProcessAsync and
        /// StartWinStoreAppAsync declare the same.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(OutOfProcFault))]
        Task LaunchIEAsync(int startContextId, string url);

        [OperationContract]
        [FaultContract(typeof(OutOfProcFault))]
        Task StartProcessAsync(
            int startContextId,
            string executablePath,
            string workingDir,
            string arguments,
            System.Collections.Generic.IDictionary<string, string> environment);

        [OperationContract]
        [FaultContract(typeof(OutOfProcFault))]
        Task StartWinStoreAppAsync(
            int startContextId,
            string appId,
            string userModelId,
            System.Collections.Generic.IDictionary<string, string> environment);

        [OperationContract]
        Task<bool> InjectCallbackAsync(
            int startContextId,
            int processId);

        /// <summary>
        /// The ? on the return type lets the reply carry no field set.
        /// </summary>
        [OperationContract]
        FieldSet? GetFieldSet(OutOfProcWindowId windowId);

        [OperationContract]
        FieldSet[] GetAvailableFieldSets(OutOfProcWindowId windowId);

        /// <summary>
        /// One-way: the caller returns once the message is sent, gets no result and sees no service
        /// fault, so it cannot tell whether the field set was applied.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SetFieldSet(OutOfProcWindowId windowId, FieldSet fieldSet, bool isSingleFieldSet);

        [OperationContract]
        Task<SessionStatus> GetSessionStatusAsync(OutOfProcWindowId windowId);
    }
}
