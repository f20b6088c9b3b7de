/*
 * Acts as the document data object for a profiler project, and is also a WinForms Control tagged
 * with the project editor GUID. The shell first calls OnRegisterDocData to hand over the Running
 * Document Table cookie, hierarchy and item id. It then calls LoadDocData, which loads the project
 * through the application and tells the application that this wrapper now holds it. IsDocDataDirty
 * then reflects the loaded project's modified flag.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;

using GaltaVan.Profiler;
using GaltaVan.Profiler.Utilities;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
    /// <summary>
    /// The string constant is used because attribute arguments must be compile-time constants.
    /// </summary>
    [Guid(GuidList.guidProjectEditorString)]
    public class ProjectWrapper : Control, IVsPersistDocData, IPersistFileFormat, IPersist
	{
        /// <summary>
        /// m_project stays null until LoadDocData runs.
        /// </summary>
        VsProfilerApplication m_application;
        ProfilerProject m_project;

        /// <summary>
        /// These are filled by OnRegisterDocData and keep the shell's cookie, hierarchy and item id
        /// for this document.
        /// </summary>
        IVsHierarchy m_hierarchy;
        uint m_cookie, m_itemId;


        #region IVsPersistDocData Members

        int IVsPersistDocData.Close()
        {
            return VSConstants.S_OK;
        }

        int IVsPersistDocData.GetGuidEditorType(out Guid pClassID)
        {
            throw new Exception("The method or operation is not implemented.");
        }



        /// <summary>
        /// Before LoadDocData, or if loading gave back null, the document is reported as clean.
        /// Otherwise 1 means modified and 0 means unmodified.
        /// </summary>
        int IVsPersistDocData.IsDocDataDirty(out int pfDirty)
        {
            if (m_project != null)
            {
                pfDirty = m_project.IsModified ? 1 : 0;
            }
            else
                pfDirty = 0;

            return VSConstants.S_OK;
        }



        int IVsPersistDocData.IsDocDataReloadable(out int pfReloadable)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// The project is stored before ProjectAssignedToWrapper is called, so the wrapper already
        /// holds it when the application is notified. S_OK is returned whatever LoadProject gives
        /// back.
        /// </summary>
        int IVsPersistDocData.LoadDocData(string pszMkDocument)
        {
            this.m_project = m_application.LoadProject(pszMkDocument);
            m_application.ProjectAssignedToWrapper(this);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// The values are stored as given, and each call overwrites the previous registration.
        /// </summary>
        int IVsPersistDocData.OnRegisterDocData(uint docCookie, IVsHierarchy pHierNew, uint itemidNew)
        {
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

        #endregion

        #region IPersistFileFormat Members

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

        #endregion

        #region IPersist Members

        int IPersist.GetClassID(out Guid pClassID)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
