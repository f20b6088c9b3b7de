/*
 * WCF service contract asking the host side to handle what surrounds a hosted window: tab-out and
 * message preprocessing, dialog ownership and centering, editor host creation, activation,
 * commands, captions, tool windows and dirty state. Window handles cross the boundary as int.
 */
using System.ServiceModel;
using System.Threading.Tasks;

namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
    [ServiceContract]
    public interface IOutOfProcWindowHostService
    {
        [OperationContract]
        bool TabOut(OutOfProcWindowId windowId, WpfTraversalRequest request);

        [OperationContract]
        bool BeginPreProcessMessage(OutOfProcWindowId windowId, WindowsMessage msg, bool handled);

        [OperationContract]
        bool EndPreProcessMessage(OutOfProcWindowId windowId, WindowsMessage msg, bool handled);

        [OperationContract]
        void BeginShowDialog();

        [OperationContract]
        void EndShowDialog(bool setForeground);

        /// <summary>
        /// The owner comes back as an int handle; CenterDialog and ReleaseDialogOwner take handles
        /// as int too.
        /// </summary>
        [OperationContract]
        int GetDialogOwner();

        [OperationContract]
        void CenterDialog(int hWndDialog, int hWndParent);

        [OperationContract]
        void ReleaseDialogOwner(int hWnd);

        [OperationContract]
        Task CreateEditorWindowHostAsync(OutOfProcWindowId windowId, string windowType, bool activate);

        [OperationContract(IsOneWay = true)]
        void ActivateWindow(OutOfProcWindowId windowId);

        [OperationContract]
        void UpdateCommands(OutOfProcWindowId windowId, RemoteCommandData[] commands);

        /// <summary>
        /// Fire-and-forget caption update; TrySetWindowCaptionAsync takes the same arguments but
        /// waits and reports a bool.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SetWindowCaption(OutOfProcWindowId windowId, string monikerOrCaption, bool isFile);

        [OperationContract]
        Task<bool> TrySetWindowCaptionAsync(OutOfProcWindowId windowId, string monikerOrCaption, bool isFile);

        [OperationContract(IsOneWay = true)]
        void ShowToolWindow(string toolWindowType);

        [OperationContract(IsOneWay = true)]
        void UpdateUI(OutOfProcWindowId windowId, string uiIdentifier);

        [OperationContract(IsOneWay = true)]
        void NotifyDocumentDirty(OutOfProcWindowId windowId, bool isDirty);
    }
}
