/*
 * Serves as the shell's editor factory for profiler session files, registered under the same GUID
 * as GuidList.guidEditorFactoryString. After validating the creation flags and turning down
 * existing document data, CreateEditorInstance builds one EditorPane2. That pane is handed back as
 * both the document view and the document data. The pane is told whether the file is being opened
 * as existing, based on CEF_OPENASNEW.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using IServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Controls;
using GaltaVan.NetMemProfiler.Application;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
	/// <summary>
	/// Editor factory for the .nmp3 files
	/// </summary>
	[Guid("1C42B1DD-B7C3-4FC4-A89C-3620B89F7A35")]
	public class SessionEditorFactory : IVsEditorFactory
	{
        private static readonly ILogger dbgLogger = LoggerManager.GetLogger(typeof(SessionEditorFactory));

        /// <summary>
        /// The application is supplied at construction and passed on to every pane this factory
        /// creates. vsServiceProvider is set later by SetSite.
        /// </summary>
        VsProfilerApplication m_application;
        IServiceProvider vsServiceProvider;

        internal SessionEditorFactory(VsProfilerApplication application)
        {
            dbgLogger.Info( "SessionEditorFactory ctor." );
            m_application = application;
        }

        #region IVsEditorFactory Members

        /// <summary>
        /// A second call replaces the stored provider.
        /// </summary>
        public int SetSite(IServiceProvider psp)
        {
            vsServiceProvider = psp;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Every logical view maps to the null physical view.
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
            // No window creation flags are requested, unlike the project factory, which asks for
            // an RDT lock.
            pgrfCDW = 0;
            pbstrEditorCaption = null;

            // At least one of CEF_OPENFILE or CEF_SILENT must be set, or the request fails with
            // E_INVALIDARG.
            if ((grfCreateDoc & (VSConstants.CEF_OPENFILE | VSConstants.CEF_SILENT)) == 0)
            {
                return VSConstants.E_INVALIDARG;
            }

            // A pane is never attached to existing document data, so such requests report
            // VS_E_INCOMPATIBLEDOCDATA.
            if (punkDocDataExisting != IntPtr.Zero)
            {
                return VSConstants.VS_E_INCOMPATIBLEDOCDATA;
            }

            // The flag is true when CEF_OPENASNEW is clear. For example, CEF_OPENFILE alone gives
            // true, while CEF_OPENFILE with CEF_OPENASNEW gives false.
            EditorPane2 pane = new EditorPane2(m_application,
                ((grfCreateDoc & VSConstants.CEF_OPENASNEW) == 0));

            // Each GetIUnknownForObject call adds a reference, so the shell receives two counted
            // pointers to the same pane, one for the view and one for the data.
            ppunkDocView = Marshal.GetIUnknownForObject(pane);
            ppunkDocData = Marshal.GetIUnknownForObject(pane);
            // The caption is set to an empty string rather than left null.
            pbstrEditorCaption = "";

            return VSConstants.S_OK;
        }

        #endregion
    }
}
