/*
 * Wraps a profiler project as Visual Studio document data. OnRegisterDocData stores the document
 * cookie, hierarchy and item id. LoadDocData asks the shared application to load the project from
 * the moniker, then tells the application that this wrapper now holds it. Dirty state follows the
 * loaded project's IsModified flag.
 */
using System;
using GaltaVan.Profiler;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
    [Guid(GuidList.guidProjectEditorString)]
    public class ProjectWrapper : Control, IVsPersistDocData, IPersistFileFormat, Microsoft.VisualStudio.OLE.Interop.IPersist
    {
        /// <summary>
        /// The shared application that loads projects and is notified when this wrapper receives
        /// one.
        /// </summary>
        private VsProfilerApplication m_application;
        /// <summary>
        /// Null until LoadDocData runs, so Project returns null before then.
        /// </summary>
        private ProfilerProject m_project;
        private IVsHierarchy m_hierarchy;
        /// <summary>
        /// Document cookie from OnRegisterDocData; it stays zero until that call, and the Cookie
        /// property exposes it to other code in this assembly.
        /// </summary>
        private uint m_cookie;
        private uint m_itemId;

        /// <summary>
        /// Passes null as the control's text; the wrapper starts without a project and without
        /// registration data.
        /// </summary>
        internal ProjectWrapper(VsProfilerApplication application)
            : base(null)
        {
            m_application = application;
        }


        internal ProfilerProject Project
        {
            get { return m_project; }
        }
        internal uint Cookie
        {
            get { return m_cookie; }
        }

        int IVsPersistDocData.Close()
        {
            // Releases nothing and reports success; the loaded project stays referenced.
            return VSConstants.S_OK;
        }

        int IVsPersistDocData.GetGuidEditorType(out Guid pClassID)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        int IVsPersistDocData.IsDocDataDirty(out int pfDirty)
        {
            // With no project loaded the document reports clean (0); otherwise it reports 1 when
            // the project is modified and 0 when not.
            if (m_project != null)
                pfDirty = m_project.IsModified ? 1 : 0;
            else
                pfDirty = 0;
            return VSConstants.S_OK;
        }

        int IVsPersistDocData.IsDocDataReloadable(out int pfReloadable)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        int IVsPersistDocData.LoadDocData(string pszMkDocument)
        {
            // The project is stored before the application is notified, so Project already returns
            // it while ProjectAssignedToWrapper runs.
            m_project = m_application.LoadProject(pszMkDocument);
            m_application.ProjectAssignedToWrapper(this);
            return VSConstants.S_OK;
        }

        int IVsPersistDocData.OnRegisterDocData(uint docCookie, IVsHierarchy pHierNew, uint itemidNew)
        {
            // Each registration overwrites any previously stored cookie, hierarchy and item id.
            m_cookie = docCookie;
            m_hierarchy = pHierNew;
            m_itemId = itemidNew;
            return VSConstants.S_OK;
        }

        int IVsPersistDocData.ReloadDocData(uint grfFlags)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        int IVsPersistDocData.RenameDocData(uint grfAttribs, IVsHierarchy pHierNew, uint itemidNew, string pszMkDocumentNew)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        int IVsPersistDocData.SaveDocData(VSSAVEFLAGS dwSave, out string pbstrMkDocumentNew, out int pfSaveCanceled)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        int IVsPersistDocData.SetUntitledDocPath(string pszDocDataPath)
        {
            throw new Exception("The method or operation is not implemented.");
        }


        int IPersistFileFormat.GetClassID(out Guid pClassID)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        int IPersistFileFormat.GetCurFile(out string ppszFilename, out uint pnFormatIndex)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        int IPersistFileFormat.GetFormatList(out string ppszFormatList)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        int IPersistFileFormat.InitNew(uint nFormatIndex)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        int IPersistFileFormat.IsDirty(out int pfIsDirty)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        int IPersistFileFormat.Load(string pszFilename, uint grfMode, int fReadOnly)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        int IPersistFileFormat.Save(string pszFilename, int fRemember, uint nFormatIndex)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        int IPersistFileFormat.SaveCompleted(string pszFilename)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        int Microsoft.VisualStudio.OLE.Interop.IPersist.GetClassID(out Guid pClassID)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
