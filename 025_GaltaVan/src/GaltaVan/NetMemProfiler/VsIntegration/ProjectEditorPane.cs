using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Settings;
using GaltaVan.Profiler.VsIntegration;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
    /// <summary>
    /// The document window of a profiler project (.prfproj): the project's settings in the
    /// settings editor. One pane is both the view and the document data; ProjectEditorFactory
    /// opens it. The project is saved with Visual Studio's save commands.
    /// </summary>
    [ComVisible(true)]
    public sealed class ProjectEditorPane : WindowPane, IVsPersistDocData, IPersistFileFormat, IPersist
    {
        private static readonly ILogger dbgLogger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.VsIntegration.ProjectEditorPane");

        /// <summary>
        /// The only format index. InitNew rejects any other index, and GetCurFile always reports 0.
        /// </summary>
        public const uint myFormat = 0;
        public const string myExtension = ".prfproj";

        /// <summary>
        /// With openProject false the presenter never gets a project, so Save fails with E_FAIL.
        /// </summary>
        private readonly bool openProject;
        private VsProfilerApplication m_application;
        private ProjectEditorControl editorControl;
        private SettingsEditorPresenter m_presenter;
        /// <summary>
        /// Starts empty, so Load with a null name fails until a name has been recorded.
        /// </summary>
        private string fileName = String.Empty;

        /// <summary>
        /// With openProject false, Load only records the file name.
        /// </summary>
        internal ProjectEditorPane(VsProfilerApplication application, bool openProject)
            : base(null)
        {
            this.m_application = application;
            this.openProject = openProject;

            this.editorControl = new ProjectEditorControl();
            this.m_presenter = new SettingsEditorPresenter(application.SessionFileManager, application.RemoteProfilingManager, application.RealTimeSeriesFactoryManager);
            this.editorControl.DataContext = this.m_presenter.ViewModel;
            this.Content = this.editorControl;
        }

        /// <summary>
        /// The editor's text in the window caption.
        /// </summary>
        internal string Caption
        {
            get { return this.m_presenter.ViewModel.Caption; }
        }

        /// <summary>
        /// The presenter and control are disposed once, then released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.m_presenter != null)
                    this.m_presenter.Dispose();

                if (this.editorControl != null)
                    this.editorControl.Dispose();

                this.m_presenter = null;
                this.editorControl = null;
                this.m_application = null;
            }

            base.Dispose(disposing);
        }

        #region IPersist Members

        /// <summary>
        /// The project editor factory's guid is what identifies the editor that owns this document.
        /// </summary>
        int IPersist.GetClassID(out Guid pClassID)
        {
            pClassID = GuidList.guidProjectEditorFactory;
            return VSConstants.S_OK;
        }

        #endregion

        #region IPersistFileFormat Members

        int IPersistFileFormat.SaveCompleted(string pszFilename)
        {
            return VSConstants.S_OK;
        }

        int IPersistFileFormat.GetCurFile(out string ppszFilename, out uint pnFormatIndex)
        {
            pnFormatIndex = 0;
            ppszFilename = this.fileName;
            return VSConstants.S_OK;
        }

        int IPersistFileFormat.InitNew(uint nFormatIndex)
        {
            if (nFormatIndex != myFormat)
                return VSConstants.E_INVALIDARG;

            return VSConstants.S_OK;
        }

        int IPersistFileFormat.GetClassID(out Guid pClassID)
        {
            ErrorHandler.ThrowOnFailure(((IPersist)this).GetClassID(out pClassID));
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Gives "Profiler Project (*.prfproj)\n*.prfproj\n\n".
        /// </summary>
        int IPersistFileFormat.GetFormatList(out string ppszFormatList)
        {
            // Pairs of description and filter, each ended by a newline, and an extra newline at
            // the end.
            ppszFormatList = String.Format("Profiler Project (*{0}){1}*{0}{1}{1}", myExtension, '\n');
            return VSConstants.S_OK;
        }

        /// <summary>
        /// A project that cannot be read leaves the editor empty and fails the load. A null file
        /// name reloads the recorded one.
        /// </summary>
        int IPersistFileFormat.Load(string pszFilename, uint grfMode, int fReadOnly)
        {
            if (pszFilename != null)
                this.fileName = pszFilename;
            else if (String.IsNullOrEmpty(this.fileName))
                return VSConstants.E_INVALIDARG;

            // Only the name is recorded; the presenter keeps no project.
            if (!this.openProject)
                return VSConstants.S_OK;

            try
            {
                // If reading fails, nothing is assigned. The project is set before its layouts
                // provider is made from it.
                ProfilerProject project = this.m_application.LoadProject(this.fileName);
                this.m_presenter.Project = project;
                this.m_presenter.RealTimeLayoutsProvider =
                    this.m_application.LayoutStorageProviderFactory.CreateStorageProvider(project.RealTimeLayouts, true);
            }
            catch (Exception ex)
            {
                if (ExceptionManager.IsFatalException(ex))
                    throw;

                dbgLogger.Error("Failed to load project", ex);
                return VSConstants.E_FAIL;
            }
            return VSConstants.S_OK;
        }

        int IPersistFileFormat.IsDirty(out int pfIsDirty)
        {
            // Follows the presenter's IsModified, so the shell prompts to save unapplied edits.
            pfIsDirty = this.m_presenter.IsModified ? 1 : 0;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Edits that do not pass the editor's checks are not applied, and nothing is written.
        /// </summary>
        int IPersistFileFormat.Save(string pszFilename, int fRemember, uint nFormatIndex)
        {
            ProfilerProject project = this.m_presenter.Project;
            // Without a loaded project there is nothing to write.
            if (project == null)
                return VSConstants.E_FAIL;

            try
            {
                if (!this.m_presenter.ApplyChanges())
                    return VSConstants.E_FAIL;

                // A null name saves to the recorded file.
                string filePath = pszFilename ?? this.fileName;
                project.Save(filePath);
                // A zero fRemember, as in Save Copy As, writes the file but keeps the recorded
                // name.
                if (fRemember != 0)
                    this.fileName = filePath;
            }
            catch (Exception ex)
            {
                if (ExceptionManager.IsFatalException(ex))
                    throw;

                dbgLogger.Error("Failed to save project", ex);
                return VSConstants.E_FAIL;
            }
            return VSConstants.S_OK;
        }

        #endregion

        #region IVsPersistDocData Members

        int IVsPersistDocData.IsDocDataDirty(out int pfDirty)
        {
            return ((IPersistFileFormat)this).IsDirty(out pfDirty);
        }

        int IVsPersistDocData.SaveDocData(VSSAVEFLAGS dwSave, out string pbstrMkDocumentNew, out int pfSaveCanceled)
        {
            pbstrMkDocumentNew = null;
            pfSaveCanceled = 0;

            switch (dwSave)
            {
                case VSSAVEFLAGS.VSSAVE_Save:
                case VSSAVEFLAGS.VSSAVE_SilentSave:
                case VSSAVEFLAGS.VSSAVE_SaveAs:
                case VSSAVEFLAGS.VSSAVE_SaveCopyAs:
                    // The shell asks for the file name when needed and calls Save with it.
                    var uiShell = (IVsUIShell)GetService(typeof(SVsUIShell));
                    // The shell asks for a file name when needed and then calls back into
                    // IPersistFileFormat.Save.
                    return uiShell.SaveDocDataToFile(dwSave, this, this.fileName, out pbstrMkDocumentNew, out pfSaveCanceled);
                default:
                    return VSConstants.E_UNEXPECTED;
            }
        }

        int IVsPersistDocData.LoadDocData(string pszMkDocument)
        {
            return ((IPersistFileFormat)this).Load(pszMkDocument, 0, 0);
        }

        int IVsPersistDocData.SetUntitledDocPath(string pszDocDataPath)
        {
            // Returns InitNew's result; myFormat is always accepted.
            return ((IPersistFileFormat)this).InitNew(myFormat);
        }

        int IVsPersistDocData.GetGuidEditorType(out Guid pClassID)
        {
            return ((IPersistFileFormat)this).GetClassID(out pClassID);
        }

        int IVsPersistDocData.Close()
        {
            return VSConstants.S_OK;
        }

        int IVsPersistDocData.IsDocDataReloadable(out int pfReloadable)
        {
            pfReloadable = 0;
            return VSConstants.S_OK;
        }

        int IVsPersistDocData.RenameDocData(uint grfAttribs, IVsHierarchy pHierNew, uint itemidNew, string pszMkDocumentNew)
        {
            return VSConstants.S_OK;
        }

        int IVsPersistDocData.ReloadDocData(uint grfFlags)
        {
            return VSConstants.S_OK;
        }

        int IVsPersistDocData.OnRegisterDocData(uint docCookie, IVsHierarchy pHierNew, uint itemidNew)
        {
            return VSConstants.S_OK;
        }

        #endregion
    }
}
