/*
 * Creates the project editor for Visual Studio. Once the shared profiler application has
 * initialized, each valid open request gets a new ProjectEditorPane that serves as both document
 * view and document data. Logical views are not mapped, the site is only stored, and Close does
 * nothing.
 */
using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using GaltaVan.NetMemProfiler.Presenters;
using Microsoft.VisualStudio.Shell.Interop;
using System.Runtime.InteropServices;
using GaltaVan;
using GaltaVan.Diagnostics;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
    /// <summary>
    /// Factory for the projects editor
    /// </summary>
    [Guid(GuidList.guidProjectEditorFactoryString)]
    public class ProjectEditorFactory : IVsEditorFactory
    {
        static readonly ILogger dbgLogger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.VsIntegration.ProjectEditorFactory");

        VsProfilerApplication m_application;

        private Microsoft.VisualStudio.OLE.Interop.IServiceProvider vsServiceProvider;

        internal ProjectEditorFactory(VsProfilerApplication application)
        {
            m_application = application;
        }

        #region IVsEditorFactory Members

        public int SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp)
        {
            this.vsServiceProvider = psp;
            return VSConstants.S_OK;
        }

        public int MapLogicalView(ref Guid rguidLogicalView, out string pbstrPhysicalView)
        {
            pbstrPhysicalView = null;    // initialize out parameter
            return VSConstants.S_OK;
        }

        public int Close()
        {
            return VSConstants.S_OK;
        }

        public int CreateEditorInstance(uint grfCreateDoc,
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
            // Every out parameter is set first because C# requires it before any return, so the
            // failure paths below hand back zero pointers and an empty GUID.
            ppunkDocView = IntPtr.Zero;
            ppunkDocData = IntPtr.Zero;
            pguidCmdUI = Guid.Empty;
            pgrfCDW = 0;
            pbstrEditorCaption = null;

            // Initialization runs before the argument checks, so a failed initialization reports
            // E_FAIL even for a request that would otherwise be invalid.
            if (!m_application.DoInitialize())
                return VSConstants.E_FAIL;

            // Validate inputs
            if ((grfCreateDoc & (VSConstants.CEF_OPENFILE | VSConstants.CEF_SILENT)) == 0)
            {
                // Reached when neither CEF_OPENFILE nor CEF_SILENT is set; for example, a request
                // carrying only CEF_OPENASNEW is rejected here.
                return VSConstants.E_INVALIDARG;
            }
            if (punkDocDataExisting != IntPtr.Zero)
            {
                // Existing document data cannot be reused, because the new pane is its own
                // document data.
                return VSConstants.VS_E_INCOMPATIBLEDOCDATA;
            }

            // The second argument is true unless CEF_OPENASNEW is set. The same object is returned
            // as both view and data, and each returned pointer carries its own IUnknown reference.
            ProjectEditorPane instance = new ProjectEditorPane(m_application, (grfCreateDoc & (uint)__VSCREATEEDITORFLAGS.CEF_OPENASNEW) == 0);
            ppunkDocView = Marshal.GetIUnknownForObject(instance);
            ppunkDocData = Marshal.GetIUnknownForObject(instance); ;
            pbstrEditorCaption = instance.Caption;
            return VSConstants.S_OK;
        }

        #endregion
    }
}
