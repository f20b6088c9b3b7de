/*
 * Creates the session editor for Visual Studio. Each valid open request gets a new EditorPane2,
 * returned both as the document view and as its document data, with an empty caption. Unlike the
 * project editor factory, it does not initialize the shared application first. Logical views are
 * not mapped and Close does nothing.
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
    /// Factory for the session editor
    /// </summary>
    [Guid(GuidList.guidEditorFactoryString)]
    public class SessionEditorFactory : IVsEditorFactory
    {
        static readonly ILogger dbgLogger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.VsIntegration.SessionEditorFactory");

        VsProfilerApplication m_application;

        private Microsoft.VisualStudio.OLE.Interop.IServiceProvider vsServiceProvider;

        internal SessionEditorFactory(VsProfilerApplication application)
        {
            dbgLogger.Info("SessionEditorFactory ctor.");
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
            // Out parameters get their defaults up front because C# requires them to be assigned
            // before any return, including the error returns.
            ppunkDocView = IntPtr.Zero;
            ppunkDocData = IntPtr.Zero;
            pguidCmdUI = Guid.Empty;
            pgrfCDW = 0;
            pbstrEditorCaption = null;

            // Validate inputs
            if ((grfCreateDoc & (VSConstants.CEF_OPENFILE | VSConstants.CEF_SILENT)) == 0)
            {
                // A request with neither CEF_OPENFILE nor CEF_SILENT set is rejected; for example,
                // a request with CEF_OPENASNEW alone.
                return VSConstants.E_INVALIDARG;
            }
            if (punkDocDataExisting != IntPtr.Zero)
            {
                // Existing document data is refused, because the new pane supplies its own.
                return VSConstants.VS_E_INCOMPATIBLEDOCDATA;
            }

            // The flag passed is true unless CEF_OPENASNEW is set. View and data are one object,
            // and each returned pointer carries its own reference.
            EditorPane2 instance = new EditorPane2(m_application, (grfCreateDoc & (uint)__VSCREATEEDITORFLAGS.CEF_OPENASNEW) == 0);
            ppunkDocView = Marshal.GetIUnknownForObject(instance);
            ppunkDocData = Marshal.GetIUnknownForObject(instance);
            pbstrEditorCaption = "";
            return VSConstants.S_OK;
        }

        #endregion
    }
}
