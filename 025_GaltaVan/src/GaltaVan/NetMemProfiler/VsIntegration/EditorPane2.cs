using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Windows.Input;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.VsIntegration;
using GaltaVan.Profiler.VsIntegration.OutOfProc;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
    /// <summary>
    /// The document window of a profiler session: the session view (EditorWpfControl) and its
    /// presenter. One pane is both the view and the document data of a .prfsession document;
    /// SessionEditorFactory opens one for a file, VsProfilerApplication.CreateView makes an empty
    /// one. The view's commands are answered here, the other commands by the package.
    /// </summary>
    [ComVisible(true)]
    public sealed class EditorPane2 : WindowPane, IVsPersistDocData, IPersistFileFormat,
        IPersist, IVsWindowFrameNotify, IVsWindowFrameNotify2, IOleCommandTarget
    {
        private static readonly ILogger dbgLogger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.VsIntegration.EditorPane");

        /// <summary>
        /// Returning this for a command that is not handled here lets the shell route it on to the
        /// package.
        /// </summary>
        private const int OLECMDERR_E_NOTSUPPORTED = unchecked((int)0x80040100);

        /// <summary>
        /// The only format index. InitNew rejects any other index, and GetCurFile always reports 0.
        /// </summary>
        public const uint myFormat = 0;
        public const string myExtension = ".prfsession";

        private readonly bool openSession;
        private VsProfilerApplication m_application;
        private EditorWpfControl editorControl;
        private ProfilerMainPresenter m_mainPresenter;
        private AssociatedCommands associatedCommands;
        /// <summary>
        /// Starts empty, so Load with a null name fails until a name has been recorded.
        /// </summary>
        private string fileName = String.Empty;

        /// <summary>
        /// Keeps track of the selection shown in the Properties window.
        /// </summary>
        private SelectionContainer selectionContainer = new SelectionContainer();

        /// <summary>
        /// With openSession false, Load only records the file name and the session stays empty.
        /// </summary>
        internal EditorPane2(VsProfilerApplication application, bool openSession)
            : base(null)
        {
            this.m_application = application;
            this.openSession = openSession;

            // The same parts as an out-of-process session window: the view, a comparison with
            // its own task scheduler, and the presenter with the waiter of the view.
            this.editorControl = new EditorWpfControl();
            // Each pane has its own comparison and scheduler, so sessions in different windows do
            // not share them.
            var comparison = application.CreateComparison();
            var taskScheduler = new ProfilerTaskScheduler(comparison.EventInvoker);
            this.m_mainPresenter = new ProfilerMainPresenter(application, comparison, taskScheduler, application.DialogServices);
            // The waiter reports progress through the presenter's view model, so it can only be
            // made after the presenter.
            var waiterService = new AsyncWaiterService(this.editorControl);
            waiterService.DialogServices = application.DialogServices;
            waiterService.ProgressViewModel = this.m_mainPresenter.ViewModel.MainProgress;
            taskScheduler.AsyncWaiter = waiterService;
            this.editorControl.DataContext = this.m_mainPresenter.ViewModel;
            this.Content = this.editorControl;

            // QueryStatus and Exec use this without a null check, so it has to exist as soon as
            // the pane does.
            this.associatedCommands = new AssociatedCommands(GuidList.guidMemProfilerVSPackageCmdSet, this.editorControl, this.editorControl.MainViewControl);
            this.InitializeCommands(this.m_mainPresenter.ViewModel);

            // The handler captures this pane, so the document model keeps the pane reachable while
            // the subscription lasts.
            this.m_mainPresenter.DocumentModel.PropertyChanged += (o, e) =>
            {
                if (e.IsPropertyChanged("Caption"))
                    this.UpdateCaption();
            };
        }

        /// <summary>
        /// The commands of the session view, by the ids that the out-of-process session window
        /// uses for them.
        /// </summary>
        private void InitializeCommands(GaltaVan.NetMemProfiler.ViewModels.ProfilerMainViewModel viewModel)
        {
            AssociatedCommands cmds = this.associatedCommands;
            cmds.AssociateCommand(OutOfProcWindowCommands.OnlyDetectTrivialDuplicates, viewModel.OnlyDetectTrivialDuplicatesCommandData);
            cmds.AssociateCommand(OutOfProcWindowCommands.AutoDetectAllDuplicates, viewModel.AutoDetectAllDuplicatesCommandData);
            cmds.AssociateCommand(OutOfProcWindowCommands.NoAutoDetectTrivialDuplicates, viewModel.NoAutoDetectTrivialDuplicatesCommandData);
            cmds.AssociateCommand(OutOfProcWindowCommands.DetectDuplicates, viewModel.DetectDuplicatesCommand);
            cmds.AssociateCommand(OutOfProcWindowCommands.StartProfiling, viewModel.StartProfilerCommandData);
            cmds.AssociateCommand(OutOfProcWindowCommands.StopProfiling, viewModel.StopProfilerCommandData);
            cmds.AssociateCommand(OutOfProcWindowCommands.ManageSnapshots, viewModel.ManageSnapshotsCommand);
            cmds.AssociateCommand(OutOfProcWindowCommands.ShowMemoryLeaks, viewModel.ShowMemLeakCommandData);
            // Back and forward are WPF navigation commands rather than view-model commands.
            cmds.AssociateCommand(OutOfProcWindowCommands.BrowseBack, NavigationCommands.BrowseBack);
            cmds.AssociateCommand(OutOfProcWindowCommands.BrowseForward, NavigationCommands.BrowseForward);
            cmds.AssociateCommand(OutOfProcWindowCommands.CollectPeakSnapshot, ProfilerCommands.CollectPeakSnapshot);
            cmds.AssociateCommand(OutOfProcWindowCommands.ResetPeakSnapshot, ProfilerCommands.ResetPeakSnapshot);
            cmds.AssociateCommand(OutOfProcWindowCommands.TrackPeakSnapshot, viewModel.TrackPeakSnapshotCommandData);
            cmds.AssociateCommand(OutOfProcWindowCommands.IgnoreFrameworkIssues, viewModel.IgnoreFrameworkIssuesCommandData);
            cmds.AssociateCommand(OutOfProcWindowCommands.OnlyNewIssues, viewModel.OnlyNewIssuesCommandData);
            cmds.AssociateCommand(OutOfProcWindowCommands.ManageFilters, ProfilerCommands.ManageFilters);
            cmds.AssociateCommand(OutOfProcWindowCommands.CancelAnalysis, viewModel.CancelAnalysisCommandData);
            cmds.AssociateCommand(OutOfProcWindowCommands.ShowPercent, viewModel.ShowPercentCommandData);
            cmds.AssociateCommand(OutOfProcWindowCommands.ShowPerSec, viewModel.ShowPerSecCommandData);
            cmds.AssociateCommand(OutOfProcWindowCommands.ShowConditionalFormatting, viewModel.ShowConditionalFormattingCommandData);
            cmds.AssociateCommand(OutOfProcWindowCommands.UseTotalsConditionalFormatting, viewModel.UseTotalsConditionalFormattingCommandData);
        }

        /// <summary>
        /// GetService only finds shell services once the pane is sited. For that reason the
        /// selection and the caption are set up here and not in the constructor.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // The session's properties are what the Properties window shows for this document.
            var trackSelection = (ITrackSelection)this.GetService(typeof(STrackSelection));
            // Without the selection-tracking service the Properties window is left alone, and only
            // the caption is set.
            if (trackSelection != null)
            {
                var properties = new ProfilerMainViewProperties(this.m_mainPresenter);
                // The one properties object is both the selection and the only selectable item.
                this.selectionContainer.SelectedObjects = new object[] { properties };
                this.selectionContainer.SelectableObjects = new object[] { properties };
                trackSelection.OnSelectChange(this.selectionContainer);
            }

            this.UpdateCaption();
        }

        /// <summary>
        /// base.OnClose disposes the pane, which clears m_application. The application therefore
        /// has to be told first.
        /// </summary>
        protected override void OnClose()
        {
            this.m_application.ViewClosed(this.m_mainPresenter);
            base.OnClose();
        }

        /// <summary>
        /// The presenter and control are disposed once. Nulling the fields makes a late
        /// UpdateCaption do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the presenter removes it from the application's views.
                if (this.m_mainPresenter != null)
                    this.m_mainPresenter.Dispose();

                if (this.editorControl != null)
                    this.editorControl.Dispose();

                this.m_application = null;
                this.editorControl = null;
                this.m_mainPresenter = null;
                this.associatedCommands = null;
                this.selectionContainer = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Empty until Load or Save records a name.
        /// </summary>
        public string FileName
        {
            get { return this.fileName; }
        }

        public ProfilerMainPresenter MainPresenter
        {
            get { return this.m_mainPresenter; }
        }

        /// <summary>
        /// The saved layout files are deleted by the application, so the view shows the standard
        /// layout until it saves its own again when it closes.
        /// </summary>
        internal void ResetLayout()
        {
        }

        /// <summary>
        /// Does nothing without a window frame or after disposal. An empty caption shows as "New
        /// Profiler Session".
        /// </summary>
        private void UpdateCaption()
        {
            var windowFrame = (IVsWindowFrame)GetService(typeof(SVsWindowFrame));
            if (windowFrame != null && this.m_mainPresenter != null)
            {
                string caption = this.m_mainPresenter.DocumentModel.Caption;
                if (String.IsNullOrEmpty(caption))
                    caption = "New Profiler Session";

                windowFrame.SetProperty((int)__VSFPROPID.VSFPROPID_Caption, caption);
            }
        }

        #region IOleCommandTarget Members

        /// <summary>
        /// Only the first entry of prgCmds is answered. A null result means the command is not one
        /// of this view's, and the shell passes it on. The unchecked cast keeps ids above
        /// int.MaxValue, such as 0x80000001, as negative ints (-2147483647) for CommandID.
        /// </summary>
        int IOleCommandTarget.QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            NewCommandData cmdData;
            bool? canExecute = this.associatedCommands.UpdateCommand(new CommandID(pguidCmdGroup, unchecked((int)prgCmds[0].cmdID)), out cmdData);
            if (canExecute == null)
                return OLECMDERR_E_NOTSUPPORTED;

            prgCmds[0].cmdf = (uint)MemProfilerVSPackage.UpdateCommandFlags(canExecute.Value, cmdData);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// The options and arguments are not used. A command this view does not take goes back to
        /// the shell as not supported.
        /// </summary>
        int IOleCommandTarget.Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            if (this.associatedCommands.ExecuteCommand(new CommandID(pguidCmdGroup, unchecked((int)nCmdID))))
                return VSConstants.S_OK;

            return OLECMDERR_E_NOTSUPPORTED;
        }

        #endregion

        #region IPersist Members

        /// <summary>
        /// The editor factory's guid is what identifies the editor that owns this document.
        /// </summary>
        int IPersist.GetClassID(out Guid pClassID)
        {
            pClassID = GuidList.guidEditorFactory;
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

        /// <summary>
        /// Only format 0 is accepted. Nothing else is set up for a new document.
        /// </summary>
        int IPersistFileFormat.InitNew(uint nFormatIndex)
        {
            if (nFormatIndex != myFormat)
                return VSConstants.E_INVALIDARG;

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Throws instead of returning a failure code; the IPersist call always succeeds.
        /// </summary>
        int IPersistFileFormat.GetClassID(out Guid pClassID)
        {
            ErrorHandler.ThrowOnFailure(((IPersist)this).GetClassID(out pClassID));
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Gives "Profiler Session (*.prfsession)\n*.prfsession\n\n".
        /// </summary>
        int IPersistFileFormat.GetFormatList(out string ppszFormatList)
        {
            // Pairs of description and filter, each ended by a newline, and an extra newline at
            // the end.
            ppszFormatList = String.Format("Profiler Session (*{0}){1}*{0}{1}{1}", myExtension, '\n');
            return VSConstants.S_OK;
        }

        /// <summary>
        /// The file name is kept even when the session is not opened, so GetCurFile and the
        /// caption report it. A null file name reloads the recorded one.
        /// </summary>
        int IPersistFileFormat.Load(string pszFilename, uint grfMode, int fReadOnly)
        {
            // A null name keeps the recorded one; an empty recorded name cannot be reloaded.
            if (pszFilename != null)
                this.fileName = pszFilename;
            else if (String.IsNullOrEmpty(this.fileName))
                return VSConstants.E_INVALIDARG;

            if (!this.openSession)
            {
                this.UpdateCaption();
                return VSConstants.S_OK;
            }

            // The open is not awaited. Load returns S_OK before the session is read, and a failed
            // open does not change this result.
            this.m_application.SetWaitCursor();
            this.m_application.OpenSessionAsync(this.m_mainPresenter, this.fileName).Forget();
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Always clean, so the shell never prompts to save a session.
        /// </summary>
        int IPersistFileFormat.IsDirty(out int pfIsDirty)
        {
            pfIsDirty = 0;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// The session is saved to its own file, or to one the user picks when it has none.
        /// </summary>
        int IPersistFileFormat.Save(string pszFilename, int fRemember, uint nFormatIndex)
        {
            try
            {
                // When the save does not go through, the recorded file name stays as it was.
                if (!this.m_mainPresenter.SaveSession())
                    return VSConstants.E_FAIL;

                // The recorded name follows the session's own file, and falls back to pszFilename
                // only when there is no session.
                this.fileName = this.m_mainPresenter.Session?.SessionFile.FilePath ?? pszFilename;
            }
            catch (Exception ex)
            {
                // Fatal exceptions propagate. Any other failure is logged and reported to the
                // shell as E_FAIL.
                if (ExceptionManager.IsFatalException(ex))
                    throw;

                dbgLogger.Error("Failed to save session", ex);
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

        /// <summary>
        /// pbstrMkDocumentNew always stays null, so the shell keeps the document's moniker even if
        /// the session file path changes.
        /// </summary>
        int IVsPersistDocData.SaveDocData(VSSAVEFLAGS dwSave, out string pbstrMkDocumentNew, out int pfSaveCanceled)
        {
            pbstrMkDocumentNew = null;
            pfSaveCanceled = 0;

            switch (dwSave)
            {
                case VSSAVEFLAGS.VSSAVE_Save:
                case VSSAVEFLAGS.VSSAVE_SilentSave:
                case VSSAVEFLAGS.VSSAVE_SaveAs:
                    // Save, Silent Save and Save As all go through the session's own save, passing
                    // the current name.
                    return ((IPersistFileFormat)this).Save(this.fileName, 1, myFormat);
                // Save Copy As is accepted but writes nothing.
                case VSSAVEFLAGS.VSSAVE_SaveCopyAs:
                    return VSConstants.S_OK;
                default:
                    return VSConstants.E_UNEXPECTED;
            }
        }

        /// <summary>
        /// Loads with grfMode and fReadOnly both 0.
        /// </summary>
        int IVsPersistDocData.LoadDocData(string pszMkDocument)
        {
            return ((IPersistFileFormat)this).Load(pszMkDocument, 0, 0);
        }

        /// <summary>
        /// InitNew's result is not checked. myFormat is always accepted anyway, and this always
        /// returns S_OK.
        /// </summary>
        int IVsPersistDocData.SetUntitledDocPath(string pszDocDataPath)
        {
            ((IPersistFileFormat)this).InitNew(myFormat);
            this.UpdateCaption();
            return VSConstants.S_OK;
        }

        int IVsPersistDocData.GetGuidEditorType(out Guid pClassID)
        {
            return ((IPersistFileFormat)this).GetClassID(out pClassID);
        }

        int IVsPersistDocData.Close()
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Not reloadable, so the shell does not ask to reload the document when its file changes.
        /// </summary>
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

        #region IVsWindowFrameNotify Members

        /// <summary>
        /// A session view that refuses to close (its session cannot be ended) keeps the window
        /// open. The session is saved by the view itself, so the frame does not prompt for it.
        /// </summary>
        public int OnClose(ref uint pgrfSaveOptions)
        {
            if (!this.m_mainPresenter.PrepareClose(false))
                return VSConstants.E_ABORT;

            // The layout is saved only once the close is accepted. Together with IsDirty reporting
            // clean, FRAMECLOSE_NoSave stops any save prompt.
            this.editorControl.SaveLayout_Click();
            pgrfSaveOptions = (uint)__FRAMECLOSE.FRAMECLOSE_NoSave;
            return VSConstants.S_OK;
        }

        public int OnMove()
        {
            return VSConstants.S_OK;
        }

        public int OnSize()
        {
            return VSConstants.S_OK;
        }

        public int OnDockableChange(int fDockable)
        {
            return VSConstants.S_OK;
        }

        #endregion

        #region IVsWindowFrameNotify2 Members

        /// <summary>
        /// A shown or activated window makes its session the current view; a hidden or
        /// deactivated one clears it.
        /// </summary>
        public int OnShow(int fShow)
        {
            try
            {
                switch ((__FRAMESHOW)fShow)
                {
                    case __FRAMESHOW.FRAMESHOW_WinShown:
                    case __FRAMESHOW.FRAMESHOW_TabActivated:
                        this.m_application.AssignCurrentView(this.m_mainPresenter);
                        break;
                    case __FRAMESHOW.FRAMESHOW_WinHidden:
                    case __FRAMESHOW.FRAMESHOW_TabDeactivated:
                        this.m_application.AssignCurrentView(null);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are reported and not passed to the shell; OnShow always returns S_OK.
                ExceptionManager.UnexpectedException(ex);
            }

            return VSConstants.S_OK;
        }

        #endregion
    }
}
