/*
 * WCF contract for project operations keyed by OutOfProcWindowId: asynchronous load, dirty check
 * and save. It also transfers user options as raw bytes and sends a solution-closed notification.
 */
using System.ServiceModel;
using System.Threading.Tasks;

namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
    [ServiceContract]
    public interface IOutOfProcProjectService
    {
        [OperationContract]
        Task<bool> LoadProjectAsync( OutOfProcWindowId windowId, string projectPath );

        [OperationContract]
        bool IsProjectDirty( OutOfProcWindowId windowId );

        [OperationContract]
        bool SaveProject( OutOfProcWindowId windowId, string filePath );

        /// <summary>
        /// The options travel as an opaque byte array, the same form SetUserOptionsData accepts.
        /// </summary>
        [OperationContract]
        byte[] GetUserOptionsData();

        [OperationContract]
        void SetUserOptionsData( byte[] userOptionsData );
		
		[OperationContract]
		void SolutionClosed();
	}
}
