/*
 * Runs the profiler's application layer inside Visual Studio. It binds the package's start and
 * debug commands and turns a Visual Studio project's properties into a ProfileProcessStartInfo. It
 * builds the project through the package, building a second time with the active solution
 * configuration for Windows Store apps, and then starts profiling in a session view. Each session
 * view is hosted in a document window created through the external files manager;
 * AssignCurrentView and ViewClosed track the current one, and FindActivePresenter picks a view for
 * snapshot commands. Snapshot commands switch to debugger-aware overloads when Visual Studio is
 * stopped at a break in the profiled process. DoInitialize must report success before the start
 * commands do any work.
 */
using System;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using GaltaVan.Profiler;
using GaltaVan.Threading;
using GaltaVan.Reflection;
using GaltaVan.Diagnostics;
using System.Runtime.InteropServices;

using GaltaVan.NetMemProfiler.Application;
using GaltaVan.NetMemProfiler.VsIntegration.Properties;
using System.Text.RegularExpressions;

using DialogResult = System.Windows.Forms.DialogResult;
using Form = System.Windows.Forms.Form;
using DTE = EnvDTE.DTE;
using DTE2 = EnvDTE80.DTE2;
using Document = EnvDTE.Document;
using Window = EnvDTE.Window;
using TextSelection = EnvDTE.TextSelection;
using Debugger = EnvDTE.Debugger;
using EditPoint = EnvDTE.EditPoint;
using vsPaneShowHow = EnvDTE.vsPaneShowHow;
using vsBrowseInfoFlags = Microsoft.VisualStudio.Shell.Interop.__VSBROWSEINFOFLAGS;
using vsBrowseInfoFlags2 = Microsoft.VisualStudio.Shell.Interop.__VSNEWBROWSEINFOFLAGS;

using IVsUIShell = Microsoft.VisualStudio.Shell.Interop.IVsUIShell;
using IVsUIShell2 = Microsoft.VisualStudio.Shell.Interop.IVsUIShell2;
using IVsExternalFilesManager = Microsoft.VisualStudio.Shell.Interop.IVsExternalFilesManager;
using IVsExternalFilesManager2 = Microsoft.VisualStudio.Shell.Interop.IVsExternalFilesManager2;
using HelpProvider = GaltaVan.NetMemProfiler.Application.HelpProvider;

using GaltaVan.UI;
using NetMemProfilerBase;


namespace GaltaVan.NetMemProfiler.VsIntegration
{
    internal sealed class VsProfilerApplication : ProfilerApplication
    {
        #region Instance fields

        /// <summary>
        /// Shared by every instance; used for the CreateView and FinishProfileProject log scopes
        /// and for non-fatal failures that are logged instead of thrown.
        /// </summary>
        private static readonly ILogger dbgLogger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.VsIntegration.VsProfilerApplication");

        /// <summary>
        /// Set by the constructor, so Instance returns the most recently constructed application
        /// and null before any construction; ValidateProfessional reads its TopLevelWindow.
        /// </summary>
        private static VsProfilerApplication s_instance;

        private MemProfilerVSPackage m_package;

        /// <summary>
        /// Changed only through AssignCurrentView and ViewClosed; the CurrentView setter activates
        /// a document but never writes this field itself.
        /// </summary>
        private SessionView m_currentView;

        private Form m_invokeForm;
        private IntPtr hInvokeForm;

        private static Regex urlRegEx = new Regex(@"^(http|https)://([^/:]+)(?:\:(\d+))?((?:/[^:/]+)+)/?", RegexOptions.IgnoreCase);

        internal static readonly string[] ValidPageExtensions = new string[] { ".aspx", ".asp", ".asmx", ".html", ".htm" };

        #endregion

        #region Events

        #region CurrentViewChanged

        /// <summary>
        /// Raised by AssignCurrentView only when the current view actually changes, never for a
        /// repeat assignment of the same view.
        /// </summary>
        public override event EventHandler CurrentViewChanged;

        #endregion CurrentViewChanged

        #endregion

        #region Ctor

        /// <summary>
        /// The constructor both registers this object as the shared Instance and adds the command
        /// bindings to the global top-level collection, so constructing a second application adds a
        /// second set of bindings.
        /// </summary>
        internal VsProfilerApplication(MemProfilerVSPackage package)
        {
            this.m_package = package;

            // Reading Handle makes Windows Forms create the hidden form's native window
            // immediately, on the constructing thread.
            this.m_invokeForm = new Form();
            this.m_invokeForm.Visible = false;
            this.hInvokeForm = this.m_invokeForm.Handle;
            // Hands the constructing thread's SynchronizationContext.Current to EventInvoker, so
            // the value depends on which thread runs this constructor and may be null on a thread
            // without a context.
            EventInvoker.Init(SynchronizationContext.Current);
            s_instance = this;

            InitCommandBindings();
        }

        /// <summary>
        /// Registers seven command bindings, each pairing an execute delegate with an update
        /// delegate that sets the command's visibility and enabled state. Each delegate looks up
        /// the startup or selected project afresh when it runs instead of capturing a project now.
        /// </summary>
        private void InitCommandBindings()
        {
            UICommandBindingCollection bindings = UICommandManager.TopLevelCommandBindings;
            bindings.Add(
                new UICommandBinding(
                VsUiCommand.StartProject,
                delegate(object source, ProcessUICommandEventArgs pe)
                {
                    StartProject(Package.GetStartupProject(), ProjectStartType.Normal);
                },
                delegate(object source, UpdateUICommandEventArgs ue)
                {
                    UpdateStartProject(Package.GetStartupProject(), ProjectStartType.Normal, ue);
                }));

            bindings.Add(
                new UICommandBinding(
                VsUiCommand.DebugProject,
                delegate(object source, ProcessUICommandEventArgs pe)
                {
                    StartProject(Package.GetStartupProject(), ProjectStartType.Debug);
                },
                delegate(object source, UpdateUICommandEventArgs ue)
                {
                    UpdateStartProject(Package.GetStartupProject(), ProjectStartType.Debug, ue);
                }));

            bindings.Add(
                new UICommandBinding(
                VsUiCommand.StartSelectedProject,
                delegate(object source, ProcessUICommandEventArgs pe)
                {
                    // The selected-project commands pass false to GetSelectedProject when
                    // executing, while their shared update handler always queries with true.
                    StartProject(Package.GetSelectedProject(false), ProjectStartType.Normal);
                },
                delegate(object source, UpdateUICommandEventArgs ue)
                {
                    UpdateStartSelectedProject(ProjectStartType.Normal, ue);
                }));

            bindings.Add(
                new UICommandBinding(
                VsUiCommand.DebugSelectedProject,
                delegate(object source, ProcessUICommandEventArgs pe)
                {
                    StartProject(Package.GetSelectedProject(false), ProjectStartType.Debug);
                },
                delegate(object source, UpdateUICommandEventArgs ue)
                {
                    UpdateStartSelectedProject(ProjectStartType.Debug, ue);
                }));

            bindings.Add(
                new UICommandBinding(
                VsUiCommand.StartSelectedWebProject,
                delegate(object source, ProcessUICommandEventArgs pe)
                {
                    // The web variants differ from the plain selected-project commands only in
                    // passing true to GetSelectedProject; both reuse UpdateStartSelectedProject.
                    StartProject(Package.GetSelectedProject(true), ProjectStartType.Normal);
                },
                delegate(object source, UpdateUICommandEventArgs ue)
                {
                    UpdateStartSelectedProject(ProjectStartType.Normal, ue);
                }));

            bindings.Add(
                new UICommandBinding(
                VsUiCommand.DebugSelectedWebProject,
                delegate(object source, ProcessUICommandEventArgs pe)
                {
                    StartProject(Package.GetSelectedProject(true), ProjectStartType.Debug);
                },
                delegate(object source, UpdateUICommandEventArgs ue)
                {
                    UpdateStartSelectedProject(ProjectStartType.Debug, ue);
                }));

            // The only binding that goes through the current profiler project rather than straight
            // to a Visual Studio project; its update handler enables it only in the Professional
            // edition.
            bindings.Add(new UICommandBinding(
                VsUiCommand.StartProjectActive,
                delegate(object source, ProcessUICommandEventArgs pe)
                {
                    StartAssociatedProfilerProject(Package.GetStartupProject(), ProjectStartType.Normal);
                },
                delegate(object source, UpdateUICommandEventArgs ue)
                {
                    UpdateStartAssociatedProfilerProject(Package.GetStartupProject(), ue);
                }));
        }

        #endregion

        #region Command handlers

        /// <summary>
        /// Does nothing when DoInitialize fails, and otherwise returns false only when a Debug
        /// start is refused by the edition check. Symbol loading comes from the current profiler
        /// project's settings when there is one, else from the defaults. Example: with no current
        /// project and DefaultSettings.LoadSymbols = None, Symbols is false. The build and the
        /// profiling start then continue asynchronously in BeginProfileProject.
        /// </summary>
        private bool StartProject(EnvDTE.Project project, ProjectStartType startType)
        {
            if (DoInitialize())
            {
                if (startType == ProjectStartType.Debug && !ValidateProfessional())
                    return false;

                SymbolLoad loadSymbols = this.DefaultSettings.LoadSymbols;
                ProfilerProject profilerProject = this.CurrentProject;
                if (profilerProject != null)
                    loadSymbols = profilerProject.Settings.LoadSymbols;

                ProjectStartArgs startArgs = new ProjectStartArgs();
                startArgs.Symbols = loadSymbols != SymbolLoad.None;
                startArgs.Project = profilerProject;
                BeginProfileProject(project, null, startArgs, startType);
            }
            return true;
        }

        /// <summary>
        /// Error and ClrServer projects are left alone. WebSolution projects build and profile the
        /// Visual Studio startup project with the profiler project attached. Every other profiling
        /// type is launched directly through LaunchFromProject without a build.
        /// </summary>
        private void StartAssociatedProfilerProject(EnvDTE.Project project, ProjectStartType startType)
        {
            if (DoInitialize())
            {
                if (!ValidateProfessional())
                    return;

                ProfilerProject profilerProject = this.CurrentProject;
                if (profilerProject != null)
                {
                    SymbolLoad loadSymbols = profilerProject.Settings.LoadSymbols;
                    switch (profilerProject.StartInfo.ProfilingType)
                    {
                        case ProfilingType.Error:
                        case ProfilingType.ClrServer:
                            return;
                        case ProfilingType.WebSolution:
                            EnvDTE.Project vsProject = Package.GetStartupProject();
                            ProjectStartArgs startArgs = new ProjectStartArgs();
                            startArgs.Project = profilerProject;
                            startArgs.Symbols = loadSymbols != SymbolLoad.None;
                            BeginProfileProject(vsProject, null, startArgs, ProjectStartType.Normal);
                            return;
                    }

                    LaunchFromProject(profilerProject, null);
                }
            }
        }

        /// <summary>
        /// Before DoInitialize has run, the edition check is skipped, so the Debug command can
        /// still appear. A missing project or a build in progress leaves the command un-enabled,
        /// and hides it only when no solution is loaded at all.
        /// </summary>
        private void UpdateStartProject(EnvDTE.Project project, ProjectStartType startType, UpdateUICommandEventArgs updateArgs)
        {
            updateArgs.Handled = true;
            if (initialized)
            {
                bool isProfessional = ProfilerSettings.Edition == ProfilerEdition.Professional;
                if (startType == ProjectStartType.Debug && !isProfessional)
                {
                    updateArgs.CommandUpdater.Visible = false;
                    return;
                }
            }

            // Returning here skips the Enabled assignment, so during a build the command keeps
            // whatever state the updater already had.
            if (project == null || Package.IsBuilding)
            {
                if (!Package.IsSolutionLoaded)
                    updateArgs.CommandUpdater.Visible = false;
                return;
            }

            updateArgs.CommandUpdater.Enabled = true;
        }

        /// <summary>
        /// Outside the Professional edition the event is marked handled but neither Enabled nor
        /// Visible is touched. Server and solution profiling types need a startup project, so they
        /// enable only when vsProject is non-null; any other current profiler project always
        /// enables the command.
        /// </summary>
        private void UpdateStartAssociatedProfilerProject(EnvDTE.Project vsProject, UpdateUICommandEventArgs updateArgs)
        {
            updateArgs.Handled = true;
            bool isProfessional = ProfilerSettings.Edition == ProfilerEdition.Professional;
            if (!isProfessional)
                return;

            bool enabled = false;
            ProfilerProject profilerProject = this.CurrentProject;
            if (profilerProject != null)
            {
                if (profilerProject.StartInfo.ProfilingType == ProfilingType.ClrServer ||
                    profilerProject.StartInfo.ProfilingType == ProfilingType.WebSolution)
                {
                    enabled = vsProject != null;
                }
                else
                {
                    enabled = true;
                }
            }

            updateArgs.CommandUpdater.Enabled = enabled;
        }

        /// <summary>
        /// Unlike UpdateStartProject, a missing selected project hides the command even when a
        /// solution is loaded. During a build, the command stays visible but is not enabled while a
        /// project is selected.
        /// </summary>
        private void UpdateStartSelectedProject(ProjectStartType startType, UpdateUICommandEventArgs updateArgs)
        {
            EnvDTE.Project project = Package.GetSelectedProject(true);
            updateArgs.Handled = true;
            if (initialized)
            {
                bool isProfessional = ProfilerSettings.Edition == ProfilerEdition.Professional;
                if (startType == ProjectStartType.Debug && !isProfessional)
                {
                    updateArgs.CommandUpdater.Visible = false;
                    return;
                }
            }

            if (project == null || Package.IsBuilding)
            {
                updateArgs.CommandUpdater.Visible = project != null;
                return;
            }

            updateArgs.CommandUpdater.Enabled = true;
        }

        #endregion

        #region Static properties

        internal static VsProfilerApplication Instance
        {
            get { return s_instance; }
        }

        #endregion


        #region Instance properties

        internal MemProfilerVSPackage Package
        {
            get { return this.m_package; }
        }

        #endregion

        #region Overriden methods and properties

        /// <summary>
        /// Intentionally empty here: the Visual Studio shell already provides the UI, so no
        /// separate profiler window is started.
        /// </summary>
        public override void StartProfilerUI()
        {
        }
        
        public override bool CanProfileWinStore
        {
            // Requires Visual Studio major version 11 or later in addition to the base class's own
            // condition; e.g. Major = 10 yields false regardless of the base value.
            get { return this.Package.DevEnvVersion.Major >= 11 && base.CanProfileWinStore; }
        }

        public override bool CanCreateView
        {
            get { return true; }
        }

        public override bool CanShowSource
        {
            get { return true; }
        }

        public override bool IsVisualStudio
        {
            get { return true; }
        }

        /// <summary>
        /// Only rooted paths to existing files are opened; relative or missing paths return
        /// silently. The edit point scrolls the editor so the line is centered, and GotoLine then
        /// moves the caret to it. Exceptions never escape: fatal ones are passed to
        /// ExceptionManager.UnexpectedException first, and every failure is logged.
        /// </summary>
        public override void ShowSource(string documentName, int sourceLine)
        {
            try
            {
                if (!Path.IsPathRooted(documentName) || !File.Exists(documentName))
                    return;
                DTE dte = Package.DTE;
                if (dte != null)
                {
                    Window w = dte.ItemOperations.OpenFile(documentName);
                    if (w != null)
                    {
                        TextSelection sel = w.Selection as TextSelection;
                        if (sel != null)
                        {
                            EditPoint p = sel.Parent.CreateEditPoint(null);
                            if (p != null)
                            {
                                // EnvDTE line and offset positions are 1-based, so offset 1 is the
                                // first column of sourceLine.
                                p.MoveToLineAndOffset(sourceLine, 1);
                                p.TryToShow(EnvDTE.vsPaneShowHow.vsPaneShowCentered, null);
                                sel.GotoLine(sourceLine, false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ExceptionManager.IsFatalException(ex))
                    ExceptionManager.UnexpectedException(ex);
                dbgLogger.Error("Failed to show source", ex);
            }
        }


        /// <summary>
        /// There is no single primary view inside Visual Studio; every session view is its own
        /// document window created by CreateView.
        /// </summary>
        public override View PrimaryView
        {
            get { return null; }
        }

        public override bool IsConsole
        {
            get { return false; }
        }

        public override View CurrentView
        {
            get { return this.m_currentView; }
            // Selecting a view means activating the document whose EditorPane2 hosts it. The loop
            // is 1-based because EnvDTE collections index from 1. The field is not written here,
            // and if no open document hosts the value nothing happens.
            set
            {
                for (int i = 1; i <= Package.DTE.Documents.Count; i++)
                {
                    EnvDTE.Document doc = Package.DTE.Documents.Item(i);

                    if (doc.ActiveWindow != null && doc.ActiveWindow.Object is EditorPane2)
                    {
                        EditorPane2 pane = (EditorPane2)doc.ActiveWindow.Object;

                        if (pane.MainPresenter == value)
                        {
                            doc.Activate();
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reference comparison makes repeated assignment of the same view a no-op, so
        /// CurrentViewChanged fires once per actual change; null is accepted and clears the current
        /// view.
        /// </summary>
        internal void AssignCurrentView(SessionView view)
        {
            if (view != this.m_currentView)
            {
                this.m_currentView = view;

                if (CurrentViewChanged != null)
                    CurrentViewChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Closing any view other than the current one leaves the current view untouched.
        /// </summary>
        internal void ViewClosed(SessionView view)
        {
            if (view == this.m_currentView)
                this.AssignCurrentView(null);
        }

        /// <summary>
        /// Chooses a view in a fixed order: the suggested presenter, the current view, the only
        /// open view, and then, when stopped at a debugger break, the view whose attached session
        /// profiles the debugged process. A suggested presenter that is not a SessionView yields
        /// null instead of falling through to the later rules.
        /// </summary>
        protected override SessionView FindActivePresenter(View suggestedPresenter)
        {
            if ( suggestedPresenter != null)
                return suggestedPresenter as SessionView;

            if (this.m_currentView != null)
                return this.m_currentView;

            // If only one window is available, use that
            View[] views = this.Views;
            if (views.Length == 1)
                return (SessionView)views[0];

            // The debugger fallback is reached only with zero or several views and no current
            // view; it matches on process id and ignores sessions that are not attached or have no
            // profiled process.
            if (Package.IsStoppedAtDbgBreak)
            {
                int procId = Package.GetCurrentDbgProcessId();
                foreach (View w in this.Views)
                {
                    SessionView session = (SessionView)w;
                    ActiveSession activeSession = session.Session as ActiveSession;
                    if (activeSession != null && activeSession.State == ActiveSessionState.Attached)
                        if (activeSession.ProfiledProcess != null && activeSession.ProfiledProcess.Id == procId)
                            return session;
                }
            }

            return null;
        }

        /// <summary>
        /// Same matching as the debugger fallback in FindActivePresenter, but for an explicit
        /// process id; returns the first attached session for that process, or null.
        /// </summary>
        public SessionView FindPresenterForProcess(int procId)
        {
            View[] views = this.Views;
            foreach (View w in views)
            {
                SessionView session = (SessionView)w;
                ActiveSession activeSession = session.Session as ActiveSession;
                if (activeSession != null && activeSession.State == ActiveSessionState.Attached)
                    if (activeSession.ProfiledProcess != null && activeSession.ProfiledProcess.Id == procId)
                        return session;
            }
            return null;
        }

        /// <summary>
        /// WebSolution and ClrServer starts are redirected through the build pipeline for the
        /// startup project, and the processStartInfo itself is then discarded in favour of one
        /// extracted from that project. Every other type goes straight to the base implementation.
        /// </summary>
        public override void StartProfiler(View presenter, ProfileProcessStartInfo processStartInfo, ProjectStartArgs startInfo)
        {
            if (processStartInfo.ProfilingType == ProfilingType.WebSolution ||
                                processStartInfo.ProfilingType == ProfilingType.ClrServer)
            {
                BeginProfileProject(presenter, processStartInfo.ProfilingType, startInfo, ProjectStartType.Normal);
            } else
                base.StartProfiler(presenter, processStartInfo, startInfo);
        }

        /// <summary>
        /// Creates a new EditorPane2 and registers it as an external document with a fresh
        /// GUID-based ".prfsession" name, so every call opens a separate document window captioned
        /// "Profiler Session". The returned view is the pane's MainPresenter.
        /// </summary>
        public override View CreateView()
        {
            using (Logger.ActiveLogScope logScope = Logger.LogScope(dbgLogger, "CreateView"))
            {
                IVsExternalFilesManager2 VsExternalFilesManager = (Microsoft.VisualStudio.Shell.Interop.IVsExternalFilesManager2)
                    Package.GetService(typeof(Microsoft.VisualStudio.Shell.Interop.SVsExternalFilesManager));

                EditorPane2 pane = new EditorPane2(this, false);
                // Marshal.GetIUnknownForObject adds a COM reference on each call, which is why
                // both pointers obtained here are released once the frame has been set up.
                IntPtr pUnknown = Marshal.GetIUnknownForObject(pane);


                
                IntPtr editorCaption = Marshal.GetIUnknownForObject(pane);
                Guid editorType = Guid.Empty;
                Guid tmpGuid = GuidList.guidEditor;
                int pfOpenNew;
                Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame tmpFrame;
                // AddDocument returns the window frame through tmpFrame, which is then given the
                // pane and shown; the view becomes visible only after Show.
                VsExternalFilesManager.AddDocument(8, Guid.NewGuid().ToString() + ".prfsession", pUnknown, editorCaption, ref editorType, null, ref tmpGuid, "Profiler Session", "", out pfOpenNew, out tmpFrame);
                tmpFrame.SetProperty(-3011, new UnknownWrapper(pane));
                tmpFrame.Show();


                Marshal.Release(pUnknown);
                Marshal.Release(editorCaption);

                return pane.MainPresenter;
            }
        }

        /// <summary>
        /// Refreshes the state of the shell's commands, re-evaluates this package's own UI command
        /// bindings, and reloads the projects tool window if one has been created.
        /// </summary>
        public override void UpdateUI()
        {
            IVsUIShell uiShell = (Microsoft.VisualStudio.Shell.Interop.IVsUIShell)Package.GetService(typeof(Microsoft.VisualStudio.Shell.Interop.SVsUIShell));
            if (uiShell != null)
                uiShell.UpdateCommandUI(0);

            UICommandManager.UpdateCommands();

            if (ProjectsToolWindow.GlobalProjectsControl != null)
                ProjectsToolWindow.GlobalProjectsControl.LoadProjects();
        }

        /// <summary>
        /// FindToolWindow is called with create set to true, so the window is created on first use.
        /// Non-fatal failures are logged and swallowed; fatal ones are rethrown after logging.
        /// UpdateUI runs afterwards in every case that does not rethrow.
        /// </summary>
        public override void ShowProjectsWindow()
        {
            try
            {
                ProjectsToolWindow window = Package.FindToolWindow(typeof(ProjectsToolWindow), 0, true) as ProjectsToolWindow;
                if (window != null)
                {
                    Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame wFrame = window.Frame as Microsoft.VisualStudio.Shell.Interop.IVsWindowFrame;
                    if (wFrame != null)
                    {
                        // The window is given this application before it is shown, so its content
                        // is tied to this instance.
                        window.Application = this;
                        wFrame.Show();
                    }
                }
            } catch (Exception ex )
			{
                dbgLogger.Error("Failed to show projects window", ex);
                if (ExceptionManager.IsFatalException(ex))
                    throw;
			}

            UpdateUI();
        }

        /// <summary>
        /// Runs the shell's property pages command, and only while the package reports a selected
        /// profiler project; the command then acts on the shell's current selection.
        /// </summary>
        public override void ShowPropertyPages(ProfilerProject project)
        {
            if (Package.GetSelectedProfilerProject() != null)
            {
                EnvDTE.DTE dte = Package.DTE;
                dte.ExecuteCommand("View.PropertyPages", "");
            }
        }
        /// <summary>
        /// Options are shown through the shell's own Tools Options dialog, so the dialog is not
        /// treated as modal here.
        /// </summary>
        public override bool IsShowOptionsModal
        {
            get
            {
                return false;
            }
        }
        public override void ShowOptions()
        {
            if (Package.GetSelectedProfilerProject() != null)
            {
                EnvDTE.DTE dte = Package.DTE;
                dte.ExecuteCommand("Tools.Options", "");
            }
        }
        public override void ShowPropertyPages(ActiveSession session)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Returns the chosen folder, or an empty string when the dialog is cancelled or the shell
        /// lacks IVsUIShell2. The dialog writes into an unmanaged buffer of nMaxDirName UTF-16
        /// characters, so the allocation is twice that many bytes. VSBROWSEINFOW is a struct, so
        /// browseInfo[0] is a copy, but both copies point at the same buffer, which lets the result
        /// be read through info.
        /// </summary>
        public override string BrowseFolder( string initialFolder )
        {
            IVsUIShell uiShell = Package.GetService(typeof(Microsoft.VisualStudio.Shell.Interop.SVsUIShell)) as IVsUIShell;
            
            IVsUIShell2 uiShell2 = uiShell as IVsUIShell2;
            if (uiShell2 != null)
            {
                Microsoft.VisualStudio.Shell.Interop.VSBROWSEINFOW[] browseInfo = new Microsoft.VisualStudio.Shell.Interop.VSBROWSEINFOW[1]; 

                Microsoft.VisualStudio.Shell.Interop.VSBROWSEINFOW info = new Microsoft.VisualStudio.Shell.Interop.VSBROWSEINFOW();
                uiShell.GetDialogOwnerHwnd(out info.hwndOwner);
                // The size of the struct must be filled in before the call, or the shell cannot
                // tell which version of the structure it was given.
                info.lStructSize = (uint)Marshal.SizeOf(info);
                info.nMaxDirName = 0x104;
                info.pwzInitialDir = initialFolder ?? "";
                info.pwzDirName = Marshal.AllocCoTaskMem((int)info.nMaxDirName * 2);
                browseInfo[0] = info;
                try
                {
                    // The string is read from the buffer before the finally block frees it, so the
                    // returned value stays valid after FreeCoTaskMem.
                    int retVal = uiShell2.GetDirectoryViaBrowseDlgEx(browseInfo, null, "Open", null, null);

                    if (retVal == NativeMethods.S_OK && info.pwzDirName != IntPtr.Zero)
                    {
                        // Get directory name and release memory
                        string pathDir = Marshal.PtrToStringUni(info.pwzDirName);
                        return pathDir;
                    }
                }
                finally
                {
                    Marshal.FreeCoTaskMem(info.pwzDirName);
                }
            }
            return "";
        }

        /// <summary>
        /// Wraps the shell's dialog owner window in a new IWin32Window on each read; returns null
        /// when the shell service is missing or the call does not return S_OK, in which case
        /// message boxes and dialogs get no owner.
        /// </summary>
        public override IWin32Window TopLevelWindow
        {
            get 
            {
                IntPtr hwnd;
                IVsUIShell uiShell = (IVsUIShell)Package.GetService(typeof(Microsoft.VisualStudio.Shell.Interop.SVsUIShell));
                if (uiShell != null && uiShell.GetDialogOwnerHwnd(out hwnd) == NativeMethods.S_OK)
                    return new Win32Window(hwnd);
                else
                    return null;
            }
        }

        public override DialogResult ShowDialog(IWin32Window topLevelWindow, Form form)
        {
            return form.ShowDialog(topLevelWindow);
        }

        public override DialogResult ShowMessageBox(IWin32Window topLevelWindow, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(topLevelWindow, text, caption, buttons, icon);
        }

        /// <summary>
        /// After the base reset, each open document that hosts an EditorPane2 in its active window
        /// resets its own layout; the 1-based loop follows EnvDTE collection indexing.
        /// </summary>
        public override void ResetLayout()
        {
            base.ResetLayout();

            for (int i = 1; i <= Package.DTE.Documents.Count; i++)
            {
                EnvDTE.Document doc = Package.DTE.Documents.Item(i);

                if (doc.ActiveWindow != null && doc.ActiveWindow.Object is EditorPane2)
                {
                    EditorPane2 pane = (EditorPane2)doc.ActiveWindow.Object;
                    pane.ResetLayout();
                }
            }
        }

        protected override void OnProjectLoaded(ProjectLoadedEventArgs e)
        {
            base.OnProjectLoaded(e);
        }

        protected override void OnProjectUnloaded(ProjectLoadedEventArgs e)
        {
            base.OnProjectUnloaded(e);
        }

        /// <summary>
        /// WebSolution projects cannot be launched directly, so they take the same
        /// build-then-profile path on the startup project as StartAssociatedProfilerProject; all
        /// other projects, including a null project, go to the base implementation.
        /// </summary>
        public override void LaunchFromProject(ProfilerProject project, View view)
        {
            if (project != null && project.StartInfo.ProfilingType == ProfilingType.WebSolution)
            {
                EnvDTE.Project vsProject = Package.GetStartupProject();
                ProjectStartArgs startArgs = new ProjectStartArgs();
                startArgs.Project = project;
                startArgs.Symbols = project.Settings.LoadSymbols != SymbolLoad.None;
                BeginProfileProject(vsProject, null, startArgs, ProjectStartType.Normal);
            } else
                base.LaunchFromProject(project, view);
        }

        internal void ProjectAssignedToWrapper(ProjectWrapper wrapper)
        {
        }

        /// <summary>
        /// Each read creates a new HelpProviderImpl bound to this application; no instance is
        /// cached.
        /// </summary>
        public override HelpProvider HelpProvider
        {
            get { return new HelpProviderImpl(this); }
        }

        #endregion
        
        #region Private class HelpProviderImpl

        /// <summary>
        /// Routes help requests through the Visual Studio help service reached from the owner's
        /// package.
        /// </summary>
        private sealed class HelpProviderImpl : HelpProvider
        {
            private VsProfilerApplication m_owner;

            internal HelpProviderImpl( VsProfilerApplication owner )
            {
                this.m_owner = owner;
            }

            public void ShowHelpContents()
            {
            }

            /// <summary>
            /// The topic id is used as an F1 keyword; when the help service is not available or
            /// does not implement Help2, the request is ignored.
            /// </summary>
            public void ShowHelpTopic(string topicId)
            {
                Microsoft.VisualStudio.VSHelp80.Help2 help2 = m_owner.Package.GetService(typeof(Microsoft.VisualStudio.VSHelp.SVsHelp))
                    as Microsoft.VisualStudio.VSHelp80.Help2;
                if (help2 != null)
                {
                    help2.DisplayTopicFromF1Keyword(topicId);
                }
            }
        }

        #endregion

        #region Private class Win32Window
        
        /// <summary>
        /// Holds a raw window handle so that Windows Forms calls such as ShowDialog and
        /// MessageBox.Show can use a shell-owned window as owner.
        /// </summary>
        private sealed class Win32Window : IWin32Window
        {
            IntPtr hWnd;

            internal Win32Window(IntPtr hWnd)
            {
                this.hWnd = hWnd;
            }

            public IntPtr Handle
            {
                get { return this.hWnd; }
            }
        }

        #endregion

        /// <summary>
        /// Runs the shared initialization once. initialized is set before SharedData.Init is
        /// called, so a failed initialization is never retried and every later call returns the
        /// cached false. Profiling is enabled only when Init succeeds; the delegate passed to Init
        /// reports initialization errors through InitErrorReporter.
        /// </summary>
        internal bool DoInitialize()
        {
            if (!initialized)
			{
				initialized = true;
				canRun = true;
                if (!SharedData.Init( null, false, false, delegate() { InitErrorReporter.Report(null);} ))
					canRun = false;


				if ( canRun )
                    EnableProfiling( true );
			}
			return canRun;
        }

        /// <summary>
        /// Also read by the update handlers, which apply the edition check only after
        /// initialization has run.
        /// </summary>
        private bool initialized = false;
		private bool canRun = false;

		/// <summary>
		/// Shows a warning box owned by the shared instance's top-level window and returns false
		/// outside the Professional edition; callers must stop their command on false.
		/// </summary>
		internal bool ValidateProfessional()
        {
            if ( ProfilerSettings.Edition != ProfilerEdition.Professional )
            {
                MessageBox.Show(VsProfilerApplication.Instance.TopLevelWindow,
                    "This command is only available in the Professional edition of .NET Memory Profiler.", ".NET Memory Profiler",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);

                return false;
            }
            return true;
        }

        /// <summary>
        /// Snapshots are taken only for an attached primary session whose comparison is not being
        /// modified. When the debugger is stopped in the profiled process, the collection kind
        /// PeakWithPurge is reduced to Purge, and the overload that takes DebuggerState.CanBreak is
        /// used; otherwise the base collects normally.
        /// </summary>
        public override void CollectSnapshot(View presenter, string name, SnapshotCollection snapshotCollection)
        {
            SessionView view = this.FindActivePresenter(presenter);
            if (view == null)
                return;

            ActiveSession session = view.Comparison.PrimarySession as ActiveSession;
            if (session == null || session.State != ActiveSessionState.Attached
                || session.Comparison.IsModifying)
                return;

            if (Package.IsStoppedAtDbgBreak && Package.IsDebuggingProcess( session.ProfiledProcess.Id))
            {
                if ( snapshotCollection == SnapshotCollection.PeakWithPurge)
                    snapshotCollection = SnapshotCollection.Purge;

                CollectSnapshot(view, name, snapshotCollection, DebuggerState.CanBreak);
            }
            else
                base.CollectSnapshot(view, name, snapshotCollection);
        }

        /// <summary>
        /// Same preconditions as CollectSnapshot: a view must be found, its primary session must be
        /// attached, and the comparison must not be modifying, with the debugger-aware overload
        /// used only while stopped in the profiled process.
        /// </summary>
        public override void CollectPeakSnapshot(View presenter)
        {
            SessionView view = this.FindActivePresenter(presenter);
            if (view == null)
                return;

            ActiveSession session = view.Comparison.PrimarySession as ActiveSession;
            if (session == null || session.State != ActiveSessionState.Attached
                || session.Comparison.IsModifying)
                return;
            
            if (Package.IsStoppedAtDbgBreak && Package.IsDebuggingProcess( session.ProfiledProcess.Id))
            {
                CollectPeakSnapshot(view, DebuggerState.CanBreak);
            }
            else
                base.CollectPeakSnapshot(view);
        }

        /// <summary>
        /// Starts profiling a Visual Studio project in stages: extract the start info, build the
        /// project asynchronously, optionally run a second build, and finally call
        /// FinishProfileProject from the build callback. A null project, a ProfilerException during
        /// extraction, or an Error start info ends the request before any build is started. Control
        /// returns to the caller as soon as the build has been requested.
        /// </summary>
        internal void BeginProfileProject(EnvDTE.Project project, View presenter,  ProjectStartArgs startSettings, ProjectStartType startType)
        {
            if (project != null)
            {
                MemProfilerVSPackage package = Package;
                EnvDTE.ProjectItem projItem = null;
                // Only a single selected item is passed on; it lets a web project's CurrentPage
                // start action work out the page URL, and with zero or several selected items no
                // item is used.
                if (package.DTE.SelectedItems.Count == 1)
                    projItem = package.DTE.SelectedItems.Item(1).ProjectItem;

                ProfileProcessStartInfo startInfo = null;
                try
                {
                    startInfo = ExtractProcessStartInfo(project, projItem);
                } catch (ProfilerException ex)
				{
                    ShowMessageBox( TopLevelWindow, ex.Message, ".NET Memory Profiler", 
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
				if (startInfo != null && startInfo.ProfilingType != ProfilingType.Error)
                {
                    MemProfilerVSPackage package2 = package;
                    EnvDTE.Project project2 = project;
                    bool selectActiveSolutionConfig = false;
                    // The callback runs when the build completes. A successful build proceeds, a
                    // build that could not start asks the user whether to profile anyway, and a
                    // failed build or any other result shows an error and stops.
                    BuildCallback buildCallback =
                        delegate(BuildProjectResult buildRes)
                        {
                            bool shouldProfile;
                            switch (buildRes)
                            {
                                case BuildProjectResult.Success:
                                    shouldProfile = true;
                                    break;
                                case BuildProjectResult.CouldNotStartBuild:
                                    DialogResult dlgRes = ShowMessageBox(TopLevelWindow,
                                        "Failed to initiate project build, possibly due to a conflict with another Visual Studio package. Do you want to start profiling without building the project?", ".NET Memory Profiler",
                                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                                    shouldProfile = dlgRes == DialogResult.Yes;
                                    break;
                                case BuildProjectResult.BuildFailed:
                                default:
                                    ShowMessageBox(TopLevelWindow,
                                      "Failed to build, cannot start profiling.", ".NET Memory Profiler",
                                      MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                    shouldProfile = false;
                                    break;
                            }

                            if (shouldProfile)
                            {
                                // Windows Store apps need a second BeginBuildProject call, this
                                // time selecting the active solution configuration; profiling
                                // starts only if that call also reports Success, and any other
                                // result is reported as a deploy failure.
                                if ( this.NeedDeploy(startInfo))
                                {
                                    shouldProfile = false;
                                    MemProfilerVSPackage package3 = package;
                                    EnvDTE.Project project3 = project;
                                    bool selectActiveSolutionConfig2 = true;
                                    // The inner callback writes to the outer shouldProfile
                                    // captured by the enclosing lambda, so its final value is
                                    // decided here for the deploy path.
                                    BuildCallback buildCallback2 =
                                        delegate(BuildProjectResult deployRes)
                                        {
                                            if ( deployRes == BuildProjectResult.Success)
                                                shouldProfile = true;
                                            else
                                            {
                                                ShowMessageBox(TopLevelWindow,
                                                    "Failed to deploy, cannot start profiling.", ".NET Memory Profiler",
                                                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                            }

                                            if (shouldProfile)
                                            {
                                                FinishProfileProject(startInfo, startSettings, presenter, startType);
                                            }
                                        };
                                    package3.BeginBuildProject(project3, selectActiveSolutionConfig2, buildCallback2);
                                }
                                else
                                {
                                    FinishProfileProject(startInfo, startSettings, presenter, startType);
                                }
                            }
                        };
                    package2.BeginBuildProject(project2, selectActiveSolutionConfig, buildCallback);
                }
            }
        }

        /// <summary>
        /// True only for Windows Store apps; a null start info never needs the extra build.
        /// </summary>
        private bool NeedDeploy( ProfileProcessStartInfo processStartInfo )
        {
            return processStartInfo != null && processStartInfo.ProfilingType == ProfilingType.WinStoreApp;
        }

        /// <summary>
        /// Both supported types start the same way, by building and profiling the solution's
        /// startup project; every other ProfilingType throws InvalidOperationException.
        /// </summary>
        internal void BeginProfileProject(View presenter, ProfilingType profilingType, ProjectStartArgs startInfo, ProjectStartType startType)
        {
            if (profilingType == ProfilingType.WebSolution)
            {
                this.BeginProfileProject(Package.GetStartupProject(), presenter, startInfo, startType);
                return;
            }
            if (profilingType == ProfilingType.ClrServer)
            {
                this.BeginProfileProject(Package.GetStartupProject(), presenter, startInfo, startType);
                return;
            }
            throw new InvalidOperationException("Cannot only use BeginProfileProject for solution targets");
        }

        /// <summary>
        /// Called from the build callbacks. A ProfilerException from UpdateStartInfo is shown to
        /// the user and turns the call into a false return. A new session view is created when no
        /// presenter was given. For Debug starts, a start-args object is created from the default
        /// symbol setting if none was passed, and its ProcessStarter is set to a DbgProcessStarter.
        /// Returns true once StartProfiler has been called.
        /// </summary>
        private bool FinishProfileProject(ProfileProcessStartInfo processStartInfo, ProjectStartArgs startSettings,
            View presenter, ProjectStartType startType)
        {
            using (Logger.ActiveLogScope logScope = Logger.LogScope(dbgLogger, "FinishProfileProject"))
            {
                ProfileProcessStartInfo startInfo = null;
                try
                {
                    startInfo = UpdateStartInfo(processStartInfo);
                }
                catch (ProfilerException ex)
                {
                    ShowMessageBox(TopLevelWindow, ex.Message, ".NET Memory Profiler",
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                if (startInfo != null && startInfo.ProfilingType != ProfilingType.Error)
                {
                    if (presenter == null)
                        presenter = CreateView();

                    if (startType == ProjectStartType.Debug)
                    {
                        if (startSettings == null)
                        {
                            startSettings = new ProjectStartArgs();
                            startSettings.Symbols = this.DefaultSettings.LoadSymbols != SymbolLoad.None;
                        }
                        startSettings.ProcessStarter = new DbgProcessStarter(this);
                    }

                    StartProfiler(presenter, startInfo, startSettings);
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Classifies the project. Projects with neither a WebSiteType property nor a web
        /// application type GUID are tested for Silverlight, F#, and Windows Store in that order
        /// and otherwise treated as standard projects. Projects with either web marker go to
        /// ExtractWebProject2StartInfo. Returns null when nothing usable is found.
        /// </summary>
        private ProfileProcessStartInfo ExtractProcessStartInfo(EnvDTE.Project project, EnvDTE.ProjectItem projItem)
        {
            MemProfilerVSPackage package = this.Package;
            object websiteType = null;
            if (project.Properties != null)
                websiteType = GetPropertyValue(project.Properties, "WebSiteType");
            bool isWebApplication = IsWebApplication(project);
            if (websiteType == null && !isWebApplication )
            {
                if ( this.IsSilverlightApplication( project ))
                {
                    return this.ExtractSilverlightStartInfo( project );
                } else if ( this.IsFSharpApplication( project ))
                {
                    return this.ExtractFSharpStartInfo( project );
                } else if (this.IsWinStoreApplication(project))
                {
                    // allowUninstalled is true here, so an app folder that does not yet hold an
                    // installed package still yields a start info; UpdateStartInfo resolves it
                    // after the build.
                    return this.ExtractWinStoreStartInfo(project, true);
                }
                else
                {
                    // Standard project type
                    EnvDTE.Properties buildProps = package.GetProjectBuildProperties(project, false);
                    if (buildProps != null)
                        return this.ExtractStdProjectStartInfo(project, buildProps);
                }
            }
            else if (project != null )
            {
                return ExtractWebProject2StartInfo(project, projItem);
            }
           
            return null;
        }

        /// <summary>
        /// Only Windows Store start infos without an app are rewritten: the app is looked up again
        /// in ProgramPath and a new start info is built from it, or a ProfilerException is thrown
        /// when no app can be found there. Every other start info, including null, is returned
        /// unchanged.
        /// </summary>
        private ProfileProcessStartInfo UpdateStartInfo(ProfileProcessStartInfo startInfo)
        {
            if ( startInfo != null && 
                startInfo.ProfilingType == ProfilingType.WinStoreApp && 
                startInfo.WinStoreApp == null )
            {
                WinStoreApp appInfo = WinStoreHelper.GetAppFromFolder( startInfo.ProgramPath );
                if ( appInfo != null )
                    return new ProfileProcessStartInfo( appInfo );
                else
                    throw new ProfilerException( String.Format( ProfilerLocalizer.Culture, 
                        "Failed to launch Windows Store application from folder '{0}'", startInfo.ProgramPath ));
            }

            return startInfo;
        }

        /// <summary>
        /// buildProps is typed object because the F# path passes an object read through reflection;
        /// GetPropertyValue(object, string) handles both that object and an EnvDTE.Properties.
        /// Missing or non-int StartAction and ProjectType values fall back to None and
        /// VsProjectTypeLocal.
        /// </summary>
        private ProfileProcessStartInfo ExtractStdProjectStartInfo(EnvDTE.Project project, object buildProps)
        {
            VsStartAction startAction = VsStartAction.None;
            VsProjectType projectType = VsProjectType.VsProjectTypeLocal;
            bool hostInBrowser = false;

            object oVsStartAction = GetPropertyValue(buildProps, "StartAction");
            if (oVsStartAction is int)
                startAction = (VsStartAction)(int)oVsStartAction;

            object oProjectType = GetPropertyValue(project.Properties, "ProjectType");
            if (oProjectType is int)
                projectType = (VsProjectType)(int)oProjectType;

            // StartProject picks a local or web start by project type, StartExternal runs the
            // configured program, and StartURL picks a browser-hosted app or a URL. Any other
            // action, or StartProject with a type that is neither local nor web, returns null.
            switch (startAction)
            {
                case VsStartAction.StartProject:
                    if (projectType == VsProjectType.VsProjectTypeLocal)
                        return this.ExtractLocalProjectStartInfo(project, buildProps);

                    if (projectType == VsProjectType.VsProjectTypeWeb)
                        return this.ExtractWebProjectStartInfo(project, buildProps);
                    break;
                case VsStartAction.StartExternal:
                    return this.ExtractProgramStartInfo(project, buildProps);

                case VsStartAction.StartURL:
                    object oHostInBrowser = GetPropertyValue(project.Properties, "WPFProjectExtender.HostInBrowser");
                    if (oHostInBrowser != null)
                    {
                        try
                        {
                            // Convert.ChangeType accepts both a boxed bool and strings such as
                            // "True"; a value that cannot be converted is logged and hostInBrowser
                            // stays false.
                            hostInBrowser = (bool)Convert.ChangeType(oHostInBrowser, typeof(bool));
                        }
                        catch (Exception ex)
                        {
                            if (ExceptionManager.IsFatalException(ex))
                                throw;
                            dbgLogger.Error("Failed to retrieve hostInBrowser: " + oHostInBrowser.ToString());
                        }
                    }

                    if (hostInBrowser)
                        return this.ExtractBrowserAppStartInfo(project, buildProps);
                    return this.ExtractUrlStartInfo(project, buildProps);
            }

            return null;
        }

        /// <summary>
        /// Reads the non-public instance field "projectConfig" from the active configuration's
        /// object through reflection and uses it as the build properties. Any non-fatal failure,
        /// including a missing field, is logged and rethrown as a ProfilerException, which
        /// BeginProfileProject shows to the user.
        /// </summary>
        private ProfileProcessStartInfo ExtractFSharpStartInfo(EnvDTE.Project project)
        {
            EnvDTE.Configuration config = MemProfilerVSPackage.GetActiveConfiguration(project);
            try
            {
                object configObj = config.Object;
                Type configType = configObj.GetType();

                FieldInfo fi = configType.GetField("projectConfig", BindingFlags.NonPublic | BindingFlags.Instance);
                object buildProps = fi.GetValue(configObj);
                return this.ExtractStdProjectStartInfo(project, buildProps);
            }
            catch (Exception ex)
            {
                if (ExceptionManager.IsFatalException(ex))
                    throw;
                dbgLogger.Warn("Failed to extract F# project start info.", ex);
                throw new ProfilerException("Failed to extract F# project start info.");
            }
        }

        /// <summary>
        /// Requires a non-empty StartURL; the URL itself becomes the program argument of a
        /// BrowserApplication start.
        /// </summary>
        private ProfileProcessStartInfo ExtractBrowserAppStartInfo(EnvDTE.Project project, object buildProperties)
        {
            string startUrl = GetPropertyValue(buildProperties, "StartURL") as string;
            if (startUrl != null && startUrl.Length > 0)
            {
                return new ProfileProcessStartInfo(ProfilingType.BrowserApplication, startUrl);
            }
            return null;
        }

        /// <summary>
        /// Requires a non-empty StartProgram. Arguments and working directory are copied as read,
        /// so either may be null when the property is absent.
        /// </summary>
        private ProfileProcessStartInfo ExtractProgramStartInfo(EnvDTE.Project project, object buildProperties)
        {
            string startProgram = GetPropertyValue(buildProperties, "StartProgram") as string;
            if (startProgram != null && startProgram.Length > 0)
            {
                return new ProfileProcessStartInfo(ProfilingType.SimpleAssemblyLocal, startProgram)
                {
                    ProgramArguments = GetPropertyValue(buildProperties, "StartArguments") as string,
                    WorkingDirectory = GetPropertyValue(buildProperties, "StartWorkingDirectory") as string
                };
            }
            return null;
        }

        private ProfileProcessStartInfo ExtractWebProjectStartInfo(EnvDTE.Project project, object buildProperties)
        {
            string url = null;
            string startPage = GetPropertyValue(buildProperties, "StartPage") as string;
            string browseURL = GetPropertyValue(project.Properties, "URL") as string;
            if (startPage != null && startPage.Length > 0 && browseURL != null && browseURL.Length > 0)
            {
                url = browseURL + startPage;
            }

            if (url != null)
            {
                return new ProfileProcessStartInfo( ProfilingType.SimpleAssemblyWeb, "ASP.NET") { RequestUrl = url };
            }
            return null;
        }

        /// <summary>
        /// Handles both web sites and web applications. It first settles on a server kind and a
        /// table of DTE property names, then builds the base browse URL, and finally appends a page
        /// or program according to the start action. Returns null when the project has no
        /// properties, when a web site lacks an int WebSiteType, or when the resulting
        /// ProfilingType is Error.
        /// </summary>
        private ProfileProcessStartInfo ExtractWebProject2StartInfo(EnvDTE.Project project, EnvDTE.ProjectItem projItem)
        {
            EnvDTE.Properties props = project.Properties;
            if (props != null)
            {
                VsWebSiteType webSiteType;
                WebSiteProperties webProps;
                bool isWebApplication = IsWebApplication(project);
                if ( !isWebApplication )
                {
                    object oWebSiteType = GetPropertyValue(props, "WebSiteType");
                    if (!(oWebSiteType is int))
                        return null;

                    webSiteType = (VsWebSiteType)(int)oWebSiteType;

                    // A web site of type TargetHttp or FileSystem whose development server command
                    // line mentions IIS Express is treated as an IIS Express site.
                    if ( (webSiteType == VsWebSiteType.TargetHttp || webSiteType == VsWebSiteType.FileSystem) &&
                        this.UseIISExpress(project))
                    {
                        webSiteType = VsWebSiteType.IisExpress;
                    }

                    webProps = WebSiteProps;
                } else
                {
                    // Web applications choose IIS Express or TargetHttp only when
                    // WebApplication.UseIIS is a true bool; a missing or non-bool value falls back
                    // to LocalHttp.
                    object useIis = GetPropertyValue(props, "WebApplication.UseIIS");
                    if (useIis is bool && (bool)useIis )
                    {
                        if (this.UseIISExpress(project))
                            webSiteType = VsWebSiteType.IisExpress;
                        else
                            webSiteType = VsWebSiteType.TargetHttp;
                    }
                    else
                    {
                        webSiteType = VsWebSiteType.LocalHttp;
                    }

                    webProps = WebAppProps;
                }

                ProfileProcessStartInfo startInfo = new ProfileProcessStartInfo();
                string browseUrl="";
                int port = 0;
                
                // The browse URL property name comes from the selected table, "BrowseURL" for web
                // sites and "WebApplication.BrowseURL" for web applications; a missing value
                // becomes "".
                string webSiteBrowseUrl = GetPropertyValue(props, webProps.BrowseUrl) as string ?? "";

                switch (webSiteType)
                {
                    case VsWebSiteType.LocalHttp:
                        object oPort = GetPropertyValue(props, webProps.ServerPort);
                        try
                        {
                            // Convert.ToInt32 turns a null property into 0; a value of an
                            // unconvertible type is ignored through the InvalidCastException
                            // handler, leaving port at 0.
                            port = Convert.ToInt32(oPort);
                        }
                        catch (InvalidCastException)
                        {
                        }

                        browseUrl = "http://<webdev>/";
                        string protocol, host, portStr, resource;
                        if (SplitUrl( webSiteBrowseUrl, out protocol, out host, out portStr, out resource))
                        {
                            if ( resource.Length > 0 && resource[0]=='/')
                                resource = resource.Substring(1);
                            browseUrl += resource;
                        }

                        WebDevVersion webDevVersion = WebDevVersion.WebDevVersion10;
                        object targetFw = GetPropertyValue(props, "TargetFramework");
                        // TargetFramework may arrive boxed as uint or int, so both are checked;
                        // values at or above 0x40000 select WebDevVersion20, and anything else,
                        // including a missing value, keeps WebDevVersion10.
                        if (targetFw is uint)
                        {
                            if ((uint)targetFw >= 0x40000u)
                                webDevVersion = WebDevVersion.WebDevVersion20;
                        } else if ( targetFw is int )
                        {
                            if ((int)targetFw >= 0x40000)
                                webDevVersion = WebDevVersion.WebDevVersion20;
                        }

                        startInfo.ProfilingType = ProfilingType.WebDevServer;
                        startInfo.WebDevVersion = webDevVersion;
                        startInfo.ProgramPath = GetPropertyValue(props, webProps.FullPath) as string;
                        startInfo.VirtualPath = resource;
                        startInfo.WebPort = port;

                        break;
                    case VsWebSiteType.FileSystem:
                    case VsWebSiteType.TargetHttp:
                        startInfo.ProfilingType = ProfilingType.SimpleAssemblyWeb;
                        browseUrl = webSiteBrowseUrl;
                        break;
                    case VsWebSiteType.IisExpress:
                        // Fills in the IIS Express details only when both a port and a site can be
                        // found; otherwise startInfo keeps the type it was constructed with.
                        InitIISExpressStartInfo(props, startInfo);
                        browseUrl = webSiteBrowseUrl;
                        break;
                }

                if (browseUrl.Length > 0)
                {
                    if (browseUrl[browseUrl.Length - 1] != '/')
                        browseUrl = browseUrl + '/';
                }

                object oStartAction = GetPropertyValue(props, webProps.StartAction);
                if (oStartAction != null)
                {
                    VsWebStartAction startAction = (VsWebStartAction)(int)oStartAction;
                    switch (startAction)
                    {
                        case VsWebStartAction.CurrentPage:
                            string relativeUrl = "";
                            // With no selected project item, CurrentPage requests the base URL
                            // alone.
                            if (projItem != null)
                            {
                                relativeUrl = GetPropertyValue(projItem.Properties, "RelativeURL") as string ?? "";
                                // When the item has no RelativeURL, the item's local path is made
                                // relative to the project's. Example: project "C:\Site" becomes
                                // "C:\Site\", and an item "C:\Site\Pages\a.aspx" gives
                                // "Pages\a.aspx". The match is case-insensitive, and an item
                                // outside the project folder leaves the relative URL empty.
                                if ( relativeUrl.Length == 0 )
                                {
                                    string projLocalPath = GetPropertyValue(props, "LocalPath") as string;
                                    string projItemLocalPath = GetPropertyValue(projItem.Properties, "LocalPath") as string;
                                    // This is 2005 only, where projItemLocalPath contains the full path
                                    if ( !String.IsNullOrEmpty(projLocalPath) && !String.IsNullOrEmpty(projItemLocalPath) )
                                    {
                                        if ( !projLocalPath.EndsWith("\\"))
                                            projLocalPath = projLocalPath + "\\";
                                        if ( projItemLocalPath.StartsWith(projLocalPath, StringComparison.OrdinalIgnoreCase))
                                        {
                                            relativeUrl = projItemLocalPath.Substring( projLocalPath.Length );
                                        }
                                    }
                                }
                            }

                            startInfo.RequestUrl = browseUrl + relativeUrl;
                            break;
                        case VsWebStartAction.SpecificPage:
                            string startPage = GetPropertyValue(props, webProps.StartPage) as string;
                            if (startPage != null)
                                startInfo.RequestUrl = browseUrl + startPage;
                            break;
                        // A StartProgram action keeps the request URL unset and records the
                        // external program to run in ConnectStartInfo; without a StartProgram
                        // value nothing is recorded.
                        case VsWebStartAction.StartProgram:
                            string startProgram = GetPropertyValue(props, "StartProgram") as string;
                            if (startProgram == null)
                                break;
                            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                            psi.FileName = startProgram;
                            psi.Arguments = GetPropertyValue(props, "StartArguments") as string;
                            psi.WorkingDirectory = GetPropertyValue(props, "StartWorkingDirectory") as string;
                            startInfo.ConnectStartInfo = psi;
                            break;
                        // BrowseURL uses StartURL as the complete request URL, ignoring the browse
                        // URL built above, and may set it to null.
                        case VsWebStartAction.BrowseURL:
                            string url = GetPropertyValue(props, "StartURL") as string;
                            startInfo.RequestUrl = url;
                            break;
                    }
                }

                if (startInfo.ProfilingType != ProfilingType.Error)
                     return startInfo;
            }
            return null;
        }

        private void InitIISExpressStartInfo( EnvDTE.Properties props, ProfileProcessStartInfo processStartInfo )
        {
            string iisUrl = GetPropertyValue(props, "WebApplication.IISUrl") as string;
            if (String.IsNullOrEmpty(iisUrl) )
                iisUrl = GetPropertyValue(props, "BrowseURL") as string;

            string developmentServerCommandLine = GetPropertyValue(props, "WebApplication.DevelopmentServerCommandLine") as string;
            if (String.IsNullOrEmpty(developmentServerCommandLine))
                developmentServerCommandLine = GetPropertyValue(props, "DevelopmentServerCommandLine") as string;

            int port = 0;
            if (iisUrl != null)
            {
                try
                {
                    Uri uri = new Uri(iisUrl);
                    port = uri.Port;
                }
                catch (Exception ex)
                {
                    if (ExceptionManager.IsFatalException(ex))
                        throw;
                    dbgLogger.Warn("Failed to parse IISUrl", ex);
                }
            }

            if (port != 0 && !String.IsNullOrEmpty(developmentServerCommandLine))
            {
                string site = ExtractIisExpressSite(developmentServerCommandLine);
                if (!String.IsNullOrEmpty(site))
                {
                    processStartInfo.ProfilingType = ProfilingType.IisExpress;
                    processStartInfo.ProgramPath = IisExpressHelper.GetIisExpressPath();
                    processStartInfo.WebPort = port;
                    processStartInfo.Site = site;
                }
            }
        }

        /// <summary>
        /// Returns the value of the first "/site:" switch, matched case-insensitively, or null when
        /// the switch is absent. Example: `/site:"My Site" /x` gives "My Site"; `/site:Web1 /x`
        /// gives "Web1", the unquoted value ending at the next space or quote or at the end of the
        /// string. A quoted value without a closing quote yields null.
        /// </summary>
        private static string ExtractIisExpressSite(string cmdLine)
        {
            string site = null;
            int index = cmdLine.IndexOf("/site:", StringComparison.OrdinalIgnoreCase);
            if (index >= 0)
            {
                index += "/site:".Length;
                if (cmdLine[index] == '"')
                {
                    index++;
                    int index2 = cmdLine.IndexOf('"', index);
                    if (index2 >= 0)
                        site = cmdLine.Substring(index, index2 - index);
                }
                else
                {
                    int offset = cmdLine.IndexOfAny(new char[] { ' ', '\"' }, index);
                    if (offset < 0)
                        offset = cmdLine.Length;
                    site = cmdLine.Substring(index, offset - index);
                }
            }

            return site;
        }

        /// <summary>
        /// Requires a non-empty StartURL and starts a SimpleAssemblyWeb session that requests that
        /// URL.
        /// </summary>
        private ProfileProcessStartInfo ExtractUrlStartInfo(EnvDTE.Project project, object buildProperties)
        {
            string startUrl = GetPropertyValue(buildProperties, "StartURL") as string;
            if (startUrl != null && startUrl.Length > 0)
            {
                return new ProfileProcessStartInfo(ProfilingType.SimpleAssemblyWeb, "ASP.NET") { RequestUrl = startUrl };
            }
            return null;
        }

        /// <summary>
        /// Throws a ProfilerException for class libraries, then combines the project folder, output
        /// path and output file name. Example: "C:\P\", "bin\Debug\", "App.exe" give
        /// "C:\P\bin\Debug\App.exe"; a rooted output path replaces the project folder because of
        /// how Path.Combine works. Any empty part returns null.
        /// </summary>
        private ProfileProcessStartInfo ExtractLocalProjectStartInfo(EnvDTE.Project project, object buildProperties)
        {
            CheckStartLocalProject(project);
            string fullPath = GetPropertyValue(project.Properties, "FullPath") as string;
            string outputPath = GetPropertyValue(buildProperties, "OutputPath") as string;
            string outputFileName = GetPropertyValue(project.Properties, "OutputFileName") as string;
            if (fullPath != null && fullPath.Length > 0 &&
                outputPath != null && outputPath.Length > 0 &&
                outputFileName != null && outputFileName.Length > 0)
            {
                string path = Path.Combine(fullPath, outputPath);
                path = Path.Combine(path, outputFileName);
                return new ProfileProcessStartInfo(ProfilingType.SimpleAssemblyLocal, path)
                {
                    ProgramArguments = GetPropertyValue(buildProperties, "StartArguments") as string,
                    WorkingDirectory = GetPropertyValue(buildProperties, "StartWorkingDirectory") as string
                };
            }
            return null;
        }

        /// <summary>
        /// Only the class library check can throw. Any other failure, such as an OutputType that
        /// Convert.ToInt32 cannot convert, is swallowed, and a missing OutputType is not checked at
        /// all.
        /// </summary>
        private void CheckStartLocalProject(EnvDTE.Project project)
        {
            object outputType = GetPropertyValue(project.Properties, "OutputType");
            if (outputType != null)
            {
                try
                {
                    int outputT = Convert.ToInt32(outputType);
                    if (outputT == (int)ProjectOutputType.Library)
                        throw new ProfilerException("A project with an Output Type of Class Library cannot be profiled directly.");
                }
                catch (ProfilerException)
                {
                    throw;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Looks for the app in the "AppX" folder under the project's output path. An installed app
        /// yields a full start info; otherwise, when allowUninstalled is set, a WinStoreApp start
        /// info carrying only the folder is returned, for UpdateStartInfo to resolve later.
        /// </summary>
        private ProfileProcessStartInfo ExtractWinStoreStartInfo( EnvDTE.Project project, bool allowUninstalled )
        {
            EnvDTE.Properties buildProp = this.Package.GetProjectBuildProperties(project, false);
            string fullPath = GetPropertyValue(project.Properties, "FullPath") as string;
            string outputPath = GetPropertyValue(buildProp, "OutputPath") as string;
            string outputFileName = GetPropertyValue(project.Properties, "OutputFileName") as string;
            if (!String.IsNullOrEmpty(fullPath) && !String.IsNullOrEmpty(outputPath) && !String.IsNullOrEmpty(outputFileName))
            {
                string appFolder = Path.Combine(Path.Combine(fullPath, outputPath), "AppX");
                WinStoreApp appInfo = WinStoreHelper.GetAppFromFolder(appFolder);
                if (appInfo != null)
                {
                    return new ProfileProcessStartInfo(appInfo);
                } else if ( allowUninstalled )
                {
                    return new ProfileProcessStartInfo(ProfilingType.WinStoreApp, appFolder);
                }
            }

            return null;
        }

        /// <summary>
        /// The start action comes from SilverlightProject.DebugStartAction. StartPageUrl produces a
        /// web start whose RequestUrl is the page path combined with the project folder;
        /// StartExternal and StartLocal point ProgramPath at the output .xap file. Any other
        /// action, or a missing value, returns null.
        /// </summary>
        private ProfileProcessStartInfo ExtractSilverlightStartInfo(EnvDTE.Project project)
        {
            MemProfilerVSPackage package = this.Package;
            EnvDTE.Properties buildProps = package.GetProjectBuildProperties(project, false);
            if (buildProps != null)
            {
                VsSilverlightStartAction startAction = VsSilverlightStartAction.None;

                object oVsStartAction = GetPropertyValue(project.Properties, "SilverlightProject.DebugStartAction");
                if (oVsStartAction is int)
                    startAction = (VsSilverlightStartAction)(int)oVsStartAction;

                ProfileProcessStartInfo startInfo = new ProfileProcessStartInfo();
                startInfo.ProfilingType = ProfilingType.Silverlight;

                bool validStartInfo = false;
                switch (startAction)
                {
                    case VsSilverlightStartAction.StartPageUrl:
                        string startPageUrl = GetPropertyValue(project.Properties, "SilverlightProject.StartPageUrl") as string;
                        string fullPath = GetPropertyValue(project.Properties, "FullPath") as string;
                        if (!String.IsNullOrEmpty(startPageUrl) && !String.IsNullOrEmpty(fullPath))
                        {
                            string startPage = Path.Combine(fullPath, startPageUrl);

                            startInfo.SilverlightStartType = SilverlightStartType.Web;
                            startInfo.RequestUrl = startPage;
                            validStartInfo = true;
                        }

                        break;
                    case VsSilverlightStartAction.StartExternal:
                    case VsSilverlightStartAction.StartLocal:
                        string xapFilename = GetPropertyValue(project.Properties, "SilverlightProject.XapFilename") as string;
                        string fullProjPath = GetPropertyValue(project.Properties, "FullPath") as string;
                        string outputPath = GetPropertyValue(buildProps, "OutputPath") as string;
                        if (!String.IsNullOrEmpty(xapFilename) && !String.IsNullOrEmpty(fullProjPath) && !String.IsNullOrEmpty(outputPath))
                        {
                            string xapPath = Path.Combine(Path.Combine(fullProjPath, outputPath), xapFilename);
                            startInfo.SilverlightStartType = startAction == VsSilverlightStartAction.StartExternal ? SilverlightStartType.External : SilverlightStartType.Local;
                            startInfo.ProgramPath = xapPath;
                            validStartInfo = true;
                        }
                        break;
                }
                if (validStartInfo)
                    return startInfo;
            }

            return null;
        }

        /// <summary>
        /// The four type checks share one pattern: look up the project's type GUIDs from the
        /// package and test whether the matching static GUID is among them. ExtractProcessStartInfo
        /// calls them in a fixed order, so the first match decides the project kind.
        /// </summary>
        private bool IsWebApplication(EnvDTE.Project project)
        {
            bool isWebApplication = false;
            Guid[] typeGuids = Package.GetProjectTypeGuids(project);
            if (Array.IndexOf<Guid>(typeGuids, WebApplicationProjectTypeGuid) >= 0)
            {
                isWebApplication = true;
            }
            return isWebApplication;
        }

        private bool IsSilverlightApplication(EnvDTE.Project project)
        {
            bool isSilverlightApplication = false;
            Guid[] typeGuids = Package.GetProjectTypeGuids(project);
            if (Array.IndexOf<Guid>(typeGuids, SilverlightApplicationProjectTypeGuid) >= 0)
            {
                isSilverlightApplication = true;
            }
            return isSilverlightApplication;
        }

        private bool IsWinStoreApplication(EnvDTE.Project project)
        {
            bool isWindowsStoreApplication = false;
            Guid[] typeGuids = Package.GetProjectTypeGuids(project);
            if (Array.IndexOf<Guid>(typeGuids, WinStoreAppProjectTypeGuid) >= 0)
            {
                isWindowsStoreApplication = true;
            }
            return isWindowsStoreApplication;
        }

        private bool IsFSharpApplication(EnvDTE.Project project)
        {
            Guid[] typeGuids = Package.GetProjectTypeGuids(project);
            return Array.IndexOf<Guid>(typeGuids, FSharpApplicationProjectTypeGuid) >= 0;
        }

        /// <summary>
        /// Returns true only when IIS Express is installed and the project's development server
        /// command line contains "IISExpress", compared case-insensitively. Web sites are checked
        /// only for the TargetHttp and FileSystem types, and non-fatal exceptions make the answer
        /// false.
        /// </summary>
        private bool UseIISExpress(EnvDTE.Project project)
        {
            if (IisExpressHelper.IsIisExpressInstalled)
            {
                try
                {
                    string developmentServerCommandLine = null;
                    EnvDTE.Properties props = project.Properties;
                    if (props != null)
                    {
                        if (IsWebApplication(project))
                        {
                            developmentServerCommandLine = GetPropertyValue(props, "WebApplication.DevelopmentServerCommandLine") as string;
                        }
                        else
                        {
                            object webSiteType = GetPropertyValue(props, "WebSiteType");
                            if (webSiteType is int)
                            {
                                VsWebSiteType type = (VsWebSiteType)(int)webSiteType;
                                if (type == VsWebSiteType.TargetHttp || type == VsWebSiteType.FileSystem)
                                {
                                    developmentServerCommandLine = GetPropertyValue(props, "DevelopmentServerCommandLine") as string;
                                }
                            }
                        }

                        if (developmentServerCommandLine != null && developmentServerCommandLine.IndexOf("IISExpress", StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (ExceptionManager.IsFatalException(ex))
                        throw;
                }
            }

            return false;
        }

        static readonly Guid WebApplicationProjectTypeGuid = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
        static readonly Guid SilverlightApplicationProjectTypeGuid = new Guid("{A1591282-1198-4647-A2B1-27E5FF5F6F3B}");
        static readonly Guid FSharpApplicationProjectTypeGuid = new Guid("{F2A71F9B-5D33-465A-A702-920D77279786}");
        static readonly Guid WinStoreAppProjectTypeGuid = new Guid("{BC8A1FFA-BEE3-4634-8014-F334798102B3}");

        /// <summary>
        /// Property names read for web site projects; WebAppProps lists the names for web
        /// application projects, and ExtractWebProject2StartInfo selects one of the two tables.
        /// </summary>
        private static readonly WebSiteProperties WebSiteProps = new WebSiteProperties
        {
            BrowseUrl = "BrowseURL",
            DynamicPort = "EnableVsWebServerDynamicPort",
            ServerPort = "VsWebServerPort",
            FullPath = "FullPath",
            StartAction = "StartAction",
            StartPage = "StartPage"
        };

        private static readonly WebSiteProperties WebAppProps = new WebSiteProperties
        {
            BrowseUrl = "WebApplication.BrowseURL",
            DynamicPort = "WebApplication.AutoAssignPort",
            ServerPort = "WebApplication.DevelopmentServerPort",
            FullPath = "FullPath",
            StartAction = "WebApplication.DebugStartAction",
            StartPage = "WebApplication.StartPageUrl"
        };

        /// <summary>
        /// A table of DTE property names; each field holds the name to look up in the project's
        /// Properties, not the value itself.
        /// </summary>
        private sealed class WebSiteProperties
        {
            internal string BrowseUrl;
            public string DynamicPort;
            public string ServerPort;
            public string FullPath;
            internal string StartAction;
            internal string StartPage;
        }

        /// <summary>
        /// Splits a URL with urlRegEx; the match is anchored only at the start, so trailing text
        /// such as a query string is ignored. On failure every out value is "" and the result is
        /// false, letting callers use resource without a null check.
        /// </summary>
        private static bool SplitUrl(string url, out string protocol, out string host, out string port, out string resource)
        {
            Match m = urlRegEx.Match(url);
            if (m.Success)
            {
                protocol = m.Groups[1].Value;
                host = m.Groups[2].Value;
                port = m.Groups[3].Value;
                resource = m.Groups[4].Value;
                return true;
            }
            else
            {
                protocol = "";
                host = "";
                port = "";
                resource = "";
                return false;
            }
        }

        /// <summary>
        /// Enumerates the collection and reads each item's Name and Value late-bound through
        /// reflection, returning the first item whose name matches exactly. Items whose name cannot
        /// be read are skipped. Any other failure, including a null collection, and any property
        /// not found yield null, so callers cannot tell a missing property from a null value.
        /// </summary>
        private static object GetPropertyValue(EnvDTE.Properties props, string name)
        {
            try
            {
                foreach (object obj in props)
                {
                    string propName = null;
                    try
                    {
                        propName = obj.GetType().InvokeMember("Name", BindingFlags.GetProperty,
                        null, obj, null).ToString();
                    } catch (Exception)
					{
					}

                    if (propName == name)
                        return obj.GetType().InvokeMember("Value", BindingFlags.GetProperty,
                            null, obj, null);
                }
            }
            catch (Exception)
			{
			}
            return null;
        }

        /// <summary>
        /// Calls whose argument has static type object land here. An EnvDTE.Properties is forwarded
        /// to the collection overload; any other object has its public instance property read by
        /// name through reflection. Missing properties, failures and a null obj all return null.
        /// </summary>
        static object GetPropertyValue(object obj, string name)
        {
            if (obj is EnvDTE.Properties)
            {
                return GetPropertyValue(obj as EnvDTE.Properties, name);
            }
            else
            {
                try
                {
                    PropertyInfo prop = obj.GetType().GetProperty(name);
                    if (prop != null)
                        return prop.GetValue(obj, null);
                }
                catch (Exception)
                {
                }
            }
            return null;
        }
    }
}
