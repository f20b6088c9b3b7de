/*
 * Serves as the shell's editor factory for profiler project files, registered under the same GUID
 * as GuidList.guidProjectEditorFactoryString. The shell first calls SetSite and then
 * CreateEditorInstance for each open request. CreateEditorInstance only validates the creation
 * flags and turns down existing document data. On success, the view, data, caption and command UI
 * outputs keep the values assigned at entry.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using IServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

using GaltaVan.Diagnostics;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
	/// <summary>
	/// Editor factory for profiler project files
	/// </summary>
	[Guid("3020F44A-8468-4FE3-9645-23CE6D4CB399")]
	public class ProjectEditorFactory : IVsEditorFactory
	{
        /// <summary>
        /// One logger shared by all instances.
        /// </summary>
        private static readonly ILogger dbgLogger = LoggerManager.GetLogger(typeof(ProjectEditorFactory));

		/// <summary>
		/// The application is supplied by the package at construction. vsServiceProvider is set
		/// later by SetSite.
		/// </summary>
		VsProfilerApplication m_application;
        IServiceProvider vsServiceProvider;

		/// <summary>
		/// Internal, so only code in this assembly can create the factory and supply the
		/// application.
		/// </summary>
		internal ProjectEditorFactory(VsProfilerApplication application)
        {
			m_application = application;
		}

        #region IVsEditorFactory Members

        /// <summary>
        /// The shell calls this before CreateEditorInstance. A second call replaces the stored
        /// provider.
        /// </summary>
        public int SetSite(IServiceProvider psp)
        {
            vsServiceProvider = psp;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Every logical view maps to the null physical view, so no view request is rejected.
        /// </summary>
        public int MapLogicalView(ref Guid rguidLogicalView, out string pbstrPhysicalView)
        {
            pbstrPhysicalView = null;    // initialize out parameter

            return VSConstants.S_OK;
        }

        public int Close()
        {
            return VSConstants.S_OK;
        }

        public int CreateEditorInstance(
                                        uint grfCreateDoc,
                                        string pszMkDocument,
                                        string pszPhysicalView,
                                        IVsHierarchy pvHier,
                                        uint itemid,
                                        IntPtr punkDocDataExisting,
                                        out IntPtr ppunkDocView,
                                        out IntPtr ppunkDocData,
                                        out string pbstrEditorCaption,
                                        out Guid pguidCmdUI,
                                        out int pgrfCDW)
        {
            // Initialize to null
            ppunkDocView = IntPtr.Zero;
            ppunkDocData = IntPtr.Zero;
            pguidCmdUI = Guid.Empty;
            // Unlike the session factory, this asks for CDW_RDTLockNew so the new document gets a
            // Running Document Table lock.
            pgrfCDW = (int)_CreateDocumentWindowFlags.CDW_RDTLockNew;
            pbstrEditorCaption = null;

            // At least one of CEF_OPENFILE or CEF_SILENT must be set. A request with only
            // CEF_CLONEFILE, for example, fails with E_INVALIDARG.
            if ((grfCreateDoc & (VSConstants.CEF_OPENFILE | VSConstants.CEF_SILENT)) == 0)
            {
                return VSConstants.E_INVALIDARG;
            }

            // Existing document data is never reused, so opening a file that already has document
            // data reports VS_E_INCOMPATIBLEDOCDATA.
            if (punkDocDataExisting != IntPtr.Zero)
            {
                return VSConstants.VS_E_INCOMPATIBLEDOCDATA;
            }
            
            return VSConstants.S_OK;
        }

        

        #endregion
    }
}
