/*
 * WCF service contract for creating, querying, activating and closing out-of-process windows, each
 * addressed by the OutOfProcWindowId that CreateWindowAsync returns.
 */
using System.ServiceModel;
using System.Threading.Tasks;
using GaltaVan.Profiler.VsIntegration.Serialization;

namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
    /// <summary>
    /// SessionMode.Required makes WCF refuse a binding without sessions, so calls from one client
    /// proxy share one session.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IOutOfProcWindowService
    {
        [OperationContract(IsOneWay = true)]
        void Close(OutOfProcWindowId windowId);

        [OperationContract]
        Task<OutOfProcWindowId> CreateWindowAsync(string windowType);

        [OperationContract]
        Task<int> GetWindowHandleAsync(OutOfProcWindowId windowId);

        [OperationContract]
        Task<string> GetWindowCaptionAsync(OutOfProcWindowId windowId);

        [OperationContract(IsOneWay = true)]
        void OnAttached(OutOfProcWindowId windowId);

        [OperationContract(IsOneWay = true)]
        void OnWindowActivated(OutOfProcWindowId windowId);

        [OperationContract(IsOneWay = true)]
        void OnWindowDeactivated(OutOfProcWindowId windowId);

        /// <summary>
        /// PrepareClose answers with a bool, while Close itself is one-way and returns nothing.
        /// </summary>
        [OperationContract]
        bool PrepareClose(OutOfProcWindowId windowId);

        [OperationContract(IsOneWay = true)]
        void SetHostThemeName(string themeName);
    }
}
