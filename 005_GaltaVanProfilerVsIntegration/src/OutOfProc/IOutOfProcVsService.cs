/*
 * WCF service contract through which the out-of-process side asks the IDE for startup and selected
 * projects, builds, debugger attach and launch, source display, test-runner setup, debugging
 * state, profiled-process bookkeeping and snapshot collection. Most calls are request-reply,
 * several task-based, while CancelAsync, UpdateUI and EndCollectSnapshot are one-way. Failures
 * cross the boundary only as the typed faults each operation declares.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using GaltaVan.Profiler.VsIntegration.Serialization;

namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
    [ServiceContract]
    public interface IOutOfProcVsService
    {
        [OperationContract]
        VsProject[] GetStartupProjects();

        [OperationContract]
        VsProject GetSelectedProject(bool allowItem);

        [OperationContract]
        [FaultContract(typeof(OutOfProcFault))]
        Task<GaltaVan.Profiler.VsIntegration.Serialization.ProfileProcessStartInfo> ExtractProcessStartInfoAsync(VsProject project);

        /// <summary>
        /// Both build calls take needDeploy and return a BuildProjectResult; they differ only in
        /// building the whole solution or one VsProject.
        /// </summary>
        [OperationContract]
        Task<BuildProjectResult> BuildSolutionAsync(bool needDeploy);

        [OperationContract]
        Task<BuildProjectResult> BuildProjectAsync(VsProject project, bool needDeploy);

        [OperationContract]
        StartedProcessInfo AttachDebugger(ProcessInfo procInfo, ProcessType processType);

        [OperationContract]
        [FaultContract(typeof(OutOfProcFault))]
        Task<StartedProcessInfo> LaunchDebuggerAsync(System.Diagnostics.ProcessStartInfo startInfo, ProcessType processType, string options, bool anyCpuAs32Bit);

        [OperationContract]
        [FaultContract(typeof(OutOfProcFault))]
        Task StartProjectAsync(string sessionId, VsProject project, bool isDebugging, bool resourceTrackerEnabled);

        [OperationContract]
        Task ShowSourceDocumentAsync(string documentName, int sourceLine);

        [OperationContract]
        Task ShowSourceAsync(string sourceCode, string language);

        [OperationContract]
        bool CanDecompile();

        [OperationContract]
        Task ShowDecompiledAsync(string assemblyPath, int token);

        /// <summary>
        /// The caller chooses the Guid and passes the same value to CancelAsync to stop this call;
        /// a stopped call ends with the OperationCancelledFault its FaultContract declares.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(OperationCancelledFault))]
        Task<string> GetDecompiledAsync(string assemblyPath, int token, Guid cancellationTokenId);

        /// <summary>
        /// One-way, so the caller is not blocked and gets nothing back; the effect shows only in
        /// the pending call holding the matching Guid.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void CancelAsync(Guid cancellationTokenId);

        [OperationContract]
        [FaultContract(typeof(OutOfProcFault))]
        bool InitTestRunnerClient(bool throwOnError);

        [OperationContract]
        [FaultContract(typeof(OutOfProcFault))]
        void UpdateTestRunnerEnvironment(OutOfProcSessionInformation sessionInformation);

        [OperationContract]
        bool GetIsBuilding();

        [OperationContract]
        bool GetIsSolutionLoaded();

        [OperationContract]
        [FaultContract(typeof(OutOfProcFault))]
        Task<StartedProcessInfo> LaunchAppPackageAsync(
            WinStoreAppCollection appCollection,
            IDictionary<string, string> environment,
            bool anyCpuAs32Bit);

        [OperationContract]
        Version GetDevEnvVersion();

        [OperationContract]
        int GetCurrentDbgProcessId();

        [OperationContract]
        DebuggingState GetDebuggingState();

        [OperationContract]
        bool IsDebuggingProcess(int id);

        [OperationContract(IsOneWay = true)]
        void UpdateUI();

        /// <summary>
        /// AddProfiledProcess and RemoveProfiledProcess are keyed by the same procId.
        /// </summary>
        [OperationContract]
        void AddProfiledProcess(int procId, long fnDebuggerExchangeEntryPoint);

        [OperationContract]
        void RemoveProfiledProcess(int procId);

        /// <summary>
        /// This request-reply call may fail with OutOfProcFault, while its partner
        /// EndCollectSnapshot is one-way and returns nothing and no fault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(OutOfProcFault))]
        Task BeginCollectSnapshotAsync(int processId, bool inspectionOnly);

        [OperationContract(IsOneWay = true)]
        void EndCollectSnapshot();
    }
}
