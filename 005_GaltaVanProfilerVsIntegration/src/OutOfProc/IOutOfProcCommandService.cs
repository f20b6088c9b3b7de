/*
 * WCF contract for executing and querying commands addressed by window id, command-set GUID and
 * command id; UpdateCommand returns the command's state through an out RemoteCommandData.
 */
using System;
using System.ServiceModel;

namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
    [ServiceContract]
    public interface IOutOfProcCommandService
    {
        [OperationContract]
        bool ExecuteCommand(OutOfProcWindowId windowId, Guid cmdSetId, int cmdId);

        /// <summary>
        /// One-way, so the caller gets no return value and no fault back.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ExecuteOneWayCommand(OutOfProcWindowId windowId, Guid cmdSetId, int cmdId);

        [OperationContract]
        UpdateCommandResult UpdateCommand(OutOfProcWindowId windowId, Guid cmdSetId, int cmdId, out RemoteCommandData cmdData);
    }
}
