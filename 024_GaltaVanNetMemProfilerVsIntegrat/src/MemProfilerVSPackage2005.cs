/*
 * Runs a .NET memory profiler as a Visual Studio package: the attributes register its option
 * pages, editors, tool window and menus, and the class connects shell commands, builds, solution
 * events and the debugger to a VsProfilerApplication. The constructor maps command ids to
 * UICommand objects. Initialize then obtains the DTE and solution services, registers for solution
 * events, and creates the application and editor factories; Exec and QueryStatus need that
 * application before they do any work. BeginBuildProject and the two build event handlers share
 * the pending-build fields and the building flag, which QueryStatus also reads to disable launch
 * commands. LaunchDebugger and AttachDebugger choose a debug engine from the target's CPU and
 * process type, sometimes through a generated host executable, and pass a marshalled
 * VsDebugTargetInfo2 to the shell debugger. In the professional edition, open profiler project
 * paths are also saved and restored with the solution's user options.
 */
namespace GaltaVan.NetMemProfiler.VsIntegration {
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Collections.Generic;
	using System.Collections.Specialized;
    using System.Diagnostics;
	using System.Globalization;
    using System.IO;
	using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using System.Reflection;
    using System.Text;
    using System.Security;
	using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.OLE.Interop;
	using Microsoft.VisualStudio.Shell;
	using Microsoft.VisualStudio.Shell.Interop;
    using DevExpress.XtraBars;
    using DevExpress.Utils;
	using EnvDTE;
    using EnvDTE80;
	using GaltaVan.Diagnostics;
    using GaltaVan.UI;
    using GaltaVan.Profiler;
    using GaltaVan.Profiler.VsAccess;
    using GaltaVan.Profiler.Memory;
    using System.Threading;
    using GaltaVan.Profiler.Controls;
    using GaltaVan.Profiler.Controls.Widgets;
    using System.Collections;

    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true)]
    // Package installation registration for Help->About.
    [InstalledProductRegistration(false, "#100", "#102", "4.6", IconResourceID = 400)]
    [ProvideMenuResource(1001, 1)]
    // Tell the shell to expose our options pages
    [ProvideObject(typeof(GeneralOptionsDialogPage))]
    [ProvideOptionPage(typeof(GeneralOptionsDialogPage), ".NET Memory Profiler", 
        "General (session)", 100, 201, false)]
    [ProvideObject(typeof(SnapshotOptionsDialogPage))]
		[ProvideOptionPage(typeof(SnapshotOptionsDialogPage), ".NET Memory Profiler", 
		"Snapshots (session)", 100, 202, false)]
		[ProvideOptionPage(typeof(SessionFileOptionsDialogPage), ".NET Memory Profiler", "Session File (session)", 
            100, 203, false)]
    [ProvideOptionPage(typeof(RealTimeOptionsDialogPage), ".NET Memory Profiler", 
        "Real-time (session)", 100, 204, false)]
    [ProvideObject(typeof(MemLeakOptionsDialogPage))]
    [ProvideOptionPage(typeof(MemLeakOptionsDialogPage), ".NET Memory Profiler", 
        "Memory Leak (session)", 100, 205, false)]
    [ProvideObject(typeof(InstanceDataCollectionOptionsDialogPage))]
		[ProvideOptionPage(typeof(InstanceDataCollectionOptionsDialogPage), ".NET Memory Profiler", 
		"Instance Data Collection (session)", 100, 206, false)]
    [ProvideOptionPage(typeof(PreferencesOptionsDialogPage), ".NET Memory Profiler", 
        "Preferences", 100, 209, false)]
    [ProvideObject(typeof(DebugSymbolLocationDialogPage))]
    [ProvideOptionPage(typeof(DebugSymbolLocationDialogPage), ".NET Memory Profiler", 
        "Symbol File Locations", 100, 92, false)]
    [ProvideObject(typeof(CallStackSettingsDialogPage))]
    [ProvideOptionPage(typeof(CallStackSettingsDialogPage), ".NET Memory Profiler", 
        "Call Stacks", 100, 93, false)]
	[ProvideObject(typeof(InstanceTrackingOptionsDialogPage))]
    [ProvideOptionPage(typeof(InstanceTrackingOptionsDialogPage), ".NET Memory Profiler", 
        "Instance Tracking", 100, 95, false)]
	[ProvideObject(typeof(ProfilingLevelOptionsDialogPage))]
		[ProvideOptionPage(typeof(ProfilingLevelOptionsDialogPage), ".NET Memory Profiler", 
		"Profiling Level", 100, 96, false)]
    [ProvideObject(typeof(ProjectProperties))]
    // Tell the shell to auto load this package when solution exists
    [ProvideAutoLoad("F1536EF8-92EC-443C-9ED7-FDADF150DA82")]
    // Editor Factory
	[ProvideEditorExtension("1C42B1DD-B7C3-4FC4-A89C-3620B89F7A35", ".prfsession", 100,
	    ProjectGuid="{A2FE74E1-B743-11d0-AE1A-00A0C90FFFC3}",
	    TemplateDir = "Templates",
	    NameResourceID = 106,
	    DefaultName = ".NET Memory Profiler Session")]
	[ProvideEditorLogicalView("1C42B1DD-B7C3-4FC4-A89C-3620B89F7A35", 
	    "{BD32B2F9-9A5B-4B52-81F2-679E3EFF2BF4}")]

    [ProvideEditorExtension("3020F44A-8468-4FE3-9645-23CE6D4CB399", ".prfproj", 1000,
        NameResourceID = 106,
        DefaultName = ".NET Memory Profiler Project")]
    // Provide Integration/Load key
    [ProvideLoadKey("Standard", "4.6", ".NET Memory Profiler", 
        "GaltaVan Software AB", 91)]
	[ProvideObject(typeof(LaunchOptionsDialogPage))]
    [ProvideObject(typeof(RealTimeOptionsDialogPage))]
	[ProvideObject(typeof(SessionFileOptionsDialogPage))]
    [ProvideToolWindow(typeof(ProjectsToolWindow), Style=VsDockStyle.Linked, 
        Window="3AE79031-E1BC-11D0-8F78-00A0C9110057")]
	[Guid("EC0E1DAD-7A4C-4CCE-AB78-9A9F56FE4B43")]
	[ComVisible(true)]
    public partial class MemProfilerVSPackage : Package, 
        IOleCommandTarget, 
        IVsSolutionEvents, 
        IVsPersistSolutionOpts
	{
        // Shared by every package instance and by the nested VsAccess helper for all diagnostic
        // output. Many failure paths in this class log here and carry on instead of throwing.
        private static readonly ILogger dbgLogger = LoggerManager.GetLogger(
            "GaltaVan.NetMemProfiler.VsIntegration.MemProfilerVSPackage");

	    // Automation root obtained in Initialize and null until then; GetStartupProject,
	    // GetSelectedProject and IsSolutionLoaded return null or false while it is null instead of
	    // touching it.
	    private EnvDTE.DTE dte;
        private Events dteEvents;
        private BuildEvents dteBuildEvents;
        // Used by GetSelectedObjects to read the current shell selection; while it is null that
        // method returns an empty array.
        private IVsMonitorSelection monitorSelection;
        private IVsSolution m_vsSolution;
        // Cookie returned by AdviseSolutionEvents in Initialize, identifying this package's
        // IVsSolutionEvents registration with the solution service.
        private uint m_solutionEventsCookie;
        private IVsSolutionBuildManager2 m_solutionBuildManager;
        // Starts as the parameterless Version, which is 0.0, and is replaced by InitDevEnvVersion
        // only when the DTE version text parses.
        private Version devEnvVersion = new Version();
        // Maps command ids in the package command set to the UICommand objects that Exec runs and
        // QueryStatus asks about; it is filled once, from the constructor.
        private Dictionary<CommandID, UICommand> m_associatedCommands = new Dictionary<CommandID, UICommand>();

        // Both factories are created in Initialize only after m_application exists, because each
        // one takes the application in its constructor.
        private SessionEditorFactory editorFactory;
        private ProjectEditorFactory projectFactory;

        // State of the single build in flight. BeginBuildProject sets the callback, one of the two
        // project fields and building; the build event handlers clear all of them before they
        // invoke the saved callback.
        private BuildCallback pendingBuildCallback;
        private EnvDTE.Project pendingProfileProject;
        private EnvDTE.Project pendingDeployProfileProject;
        // True from the moment BeginBuildProject submits a build or deploy until a handler or a
        // failed request resets it; QueryStatus disables the launch commands while it is set.
        private bool building = false;
        // Created near the end of Initialize; it stays null if Initialize failed earlier, which is
        // why Exec, QueryStatus and the user-option readers and writers check it first.
        private VsProfilerApplication m_application;

        // Passed as guidProcessLanguage by both LaunchDebugger and AttachDebugger.
        private static readonly Guid GuidCSharp = new Guid("694DD9B6-B865-4C5B-AD85-86356E9C88DC");
        private static readonly Guid GuidFSharp = new Guid("AB4F38C9-B6E6-43BA-BE3B-58080B2CCCE3");
        private static readonly Guid GuidCSharpDebugLanguage = new Guid("3F5162F8-07C6-11D3-9053-00C04FA302A1");
        // GetDbgEngineGuid chooses among the four engine ids below: the Wrapper pair for the
        // profiler launch actions and the plain pair for UseStdDbgEngine.
        private static readonly Guid GuidComPlusDbgEngineWrapper = new Guid("{0623A076-76B1-42DB-8423-AF3CD3309504}");
        private static readonly Guid GuidSilverlightDbgEngineWrapper = new Guid("{FADAE9B7-3CD3-4E46-B61D-7EC7D665ED00}");
        private static readonly Guid GuidComPlusDbgEngine = new Guid("{449EC4CC-30D2-4032-9256-EE18EB41B62B}");
        private static readonly Guid GuidSilverlightDbgEngine = new Guid("{032F4B8C-7045-4B24-ACCF-D08C9DA108FE}");

        #region VsAccess

        // Receives the IVsAccess COM pointer built in Initialize; the int it returns is not
        // examined by the caller.
        [DllImport("ProfilerDbgEngine")]
        [SuppressUnmanagedCodeSecurity]
        private static extern int InitVsAccess(IntPtr pVsAccess);

        // Looks up a non-public static method on ProfilerApplicationCore by reflection and invokes
        // it with no arguments when it exists. A missing method, or any exception it throws, is
        // silently ignored. Initialize calls this just before creating VsProfilerApplication.
        private static void InitializeProfiler() {
            try
            {
                var ci = typeof(GaltaVan.Profiler.ProfilerApplicationCore).GetMethod("WfLoY6JZ65iVx0tPFdOg", BindingFlags.Static | BindingFlags.NonPublic);

                if (ci != null)
                    ci.Invoke(null, null);
            }
            catch (Exception)
            {
            }
        }

        // COM-callable object handed to native code. It forwards instance-visualization requests
        // and debugger continue notifications to the package's profiler application, and fails
        // with a COM error for the members it does not support.
        private sealed class VsAccess : IVsAccess
        {
            /// <summary>
            /// Owning package. Its m_application must already be set before ShowInstanceInfo or
            /// OnContinue run, since neither of them checks it for null.
            /// </summary>
            private MemProfilerVSPackage m_package;

            internal VsAccess(MemProfilerVSPackage package)
            {
                m_package = package;
            }

            #region IVsAccess Members

            /// <summary>
            /// Creates a COM object through the shell's SLocalRegistry service. If that service is
            /// missing, a bare COMException is thrown. A failing HRESULT from CreateInstance is
            /// turned into an exception by ThrowOnFailure.
            /// </summary>
            public void CoCreateInstance(Guid clsId, ref Guid pIid, out IntPtr ppUnknown)
            {
                ILocalRegistry localRegistry =
                    (ILocalRegistry) m_package.GetService(typeof (SLocalRegistry));
                if (localRegistry != null)
                { 
                    // A local copy, so the ref argument handed to CreateInstance cannot alter the
                    // caller's pIid.
                    Guid iid = pIid;
                    int result = localRegistry.CreateInstance(clsId, null, ref iid, 1, out ppUnknown);
                    ErrorHandler.ThrowOnFailure(result);
                }
                else
                    throw new COMException();
            }


            /// <summary>
            /// Not supported: every call throws a COMException, which the COM caller receives as a
            /// failure HRESULT.
            /// </summary>
            public string GetLocalRegistryRoot()
            {
                throw new COMException();
            }

            /// <summary>
            /// Both out values are cleared first, so the caller sees zeros, and then the call fails
            /// with E_NOTIMPL.
            /// </summary>
            public void GetProcInfo(uint procId, out IntPtr pHandle, out long pFnDebuggerExchangeEntryPoint)
            {
                pHandle = IntPtr.Zero;
                pFnDebuggerExchangeEntryPoint = 0;
                ErrorHandler.ThrowOnFailure(VSConstants.E_NOTIMPL);
            }

            /// <summary>
            /// Shows the heap instance numbered instanceNo in the profiler view for process procId.
            /// If the session has no debug snapshot, or the current comparison lacks that instance,
            /// a debug snapshot is taken first and the lookup is repeated. For example, when no
            /// debug snapshot exists yet, one is collected; a found instance is then selected and
            /// its presenter becomes the current view, while an instance that is still absent
            /// produces an informational message. Nothing happens if no presenter matches the
            /// process or its snapshots are not an ActiveSession.
            /// </summary>
            public void ShowInstanceInfo(IntPtr hWnd, uint procId, uint instanceNo)
            {
                IProfilerPresenter presenter = m_package.m_application.FindPresenterForProcess((int)procId);
                if (presenter != null)
                {
                    ProfilerComparison comparison = presenter.View;
                    ActiveSession activeSession = presenter.Snapshots as ActiveSession;
                    if (activeSession != null)
                    {
                        var typeInstanceId = new TypeInstanceId(instanceNo);

                        if (!activeSession.HasDebugSnapshot || comparison.GetTypeInstance(typeInstanceId) == null)
                        {
                            m_package.m_application.PerformAction(presenter, SnapshotCollection.DebugSnapshot);
                        }

                        // Checked again after PerformAction; if there is still no debug snapshot,
                        // nothing is shown and no message appears.
                        if (activeSession.HasDebugSnapshot)
                        {
                            if (comparison.GetTypeInstance(typeInstanceId) != null)
                            {
                                presenter.ShowInstance(typeInstanceId, true, true);
                                m_package.m_application.CurrentView = presenter;
                            } else
                                m_package.m_application.ShowMessage("The instance to visualize cannot be found, probably because it is a temporary instance.", 
                                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                    }
                }
			}

            /// <summary>
            /// Every call ends in an exception, because ThrowOnFailure converts E_NOTIMPL into one,
            /// so callers must be prepared for it.
            /// </summary>
            public void RegisterProxies()
            {
                ErrorHandler.ThrowOnFailure(VSConstants.E_NOTIMPL);
            }

            #endregion

            #region IVsAccess2 Members

            /// <summary>
            /// A break notification needs no action here; debug snapshots are discarded only in
            /// OnContinue.
            /// </summary>
            public void OnBreak(uint procId)
            {
            }

            /// <summary>
            /// Once the debugged process resumes, its heap can change, so each active session
            /// invalidates its debug snapshot for that process id. ShowInstanceInfo takes a new
            /// snapshot whenever none is present or the instance cannot be found.
            /// </summary>
            public void OnContinue(uint procId)
            {
                ActiveSession[] activeSessions = m_package.m_application.GetActiveSessions();
                foreach (var session in activeSessions)
                {
                    session.InvalidateDebugSnapshot((int) procId);
                }
            }

            /// <summary>
            /// Unlike OnContinue, this notification leaves the sessions' debug snapshots untouched.
            /// </summary>
            public void OnContinueForEval(uint procId)
            {
            }

            #endregion
        }

        #endregion // VsAccess

        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require 
        /// any Visual Studio service because at this point the package object is created but 
        /// not sited yet inside Visual Studio environment. The place to do all the other 
        /// initialization is the Initialize method.
        /// </summary>
        public MemProfilerVSPackage()
        {
            // Runs before the package is sited, so only process-wide setup happens here: profiler
            // folders based on this assembly, UI services, exception routing, native libraries and
            // the command map. Any failure is reported through ExceptionManager and then rethrown,
            // so creation of the package fails.
            try{
                ProfilerFolders.Init(null, Assembly.GetExecutingAssembly());

                ProfilerUI.Initialize(false, false, null);

                dbgLogger.Info("MemProfilerVSPackage ctor");

                // If we let the exception manager handle domain exceptions the all exceptions
                // reaching the AppDomain will be handles, causing the execution to be 
                // terminated immediately after we've displayed the error dialog.
                ExceptionManager.HandleDomainExceptions = false;
                // Exceptions that reach ExceptionManager unhandled are then shown by
                // ExceptionManager_UnhandledException in an ExceptionDialog.
                ExceptionManager.UnhandledException +=
                    ExceptionManager_UnhandledException;
                ExceptionManager.ExceptionLogger = dbgLogger;
                
                NativeLibraries.Init();

                dbgLogger.Info("MemProfilerVSPackage ctor finished");

                // Must run only once per instance, because AssociateCommand uses Dictionary.Add,
                // which throws on a repeated command id.
                AssociateCommands();
            } catch (Exception x) {
                ExceptionManager.UnexpectedException(x);
                throw;
            }
        }

        // Binds numeric ids of the package command set to UICommand objects. Each id may appear
        // only once in this list. Ids not listed here fall through to the explicit switch
        // statements in Exec and QueryStatus.
        private void AssociateCommands()
        {
            AssociateCommand(
                8198,
                DevExpressCommands.AboutCommand);
            AssociateCommand(
                8199,
                DevExpressCommands.GeneralSettings);
            AssociateCommand(
                8321,
                DevExpressCommands.HelpOnlineRegister);

            // Launch commands
            AssociateCommand(
                8192,
                VsUiCommand.StartProject);
            AssociateCommand(
                8326,
                VsUiCommand.DebugProject);

            AssociateCommand(8448,
                VsUiCommand.StartSelectedProject);
            AssociateCommand(8327,
                VsUiCommand.DebugSelectedProject);

            AssociateCommand(8449,
                VsUiCommand.StartSelectedWebProject);
            AssociateCommand(8328,
                VsUiCommand.DebugSelectedWebProject);
            
            AssociateCommand(
                8305,
                VsUiCommand.StartProjectActive);

            AssociateCommand(
                8329,
                DevExpressCommands.DebugSelectedProjectRealTime);

            AssociateCommand(
                8336,
                DevExpressCommands.DebugSelectedProjectLeak);

            AssociateCommand(
                8340,
                DevExpressCommands.ReanalyzeHeapMin);

            AssociateCommand(
                8339,
                DevExpressCommands.ReanalyzeHeapFull);

            AssociateCommand(
                8338,
                DevExpressCommands.ReanalyzeHeapBin);
        }

        // Keys use the package command-set GUID, matching the CommandID that Exec and QueryStatus
        // build from the incoming cmdID.
        private void AssociateCommand(uint cmdId, UICommand cmd)
        {
            m_associatedCommands.Add(new CommandID(
                GuidList.guidMemProfilerVSPackageCmdSet, (int) cmdId), cmd);
        }

        // Returns the UICommand mapped to cmdId, or null when there is none; a null result sends
        // Exec and QueryStatus on to their switch statements.
        internal UICommand GetAssociatedCommand(CommandID cmdId)
        {
            UICommand nameKeyValue;
            m_associatedCommands.TryGetValue(
                cmdId, out nameKeyValue);
            return nameKeyValue;
        }

        public EnvDTE.DTE DTE
        {
            get { return dte; }
        }

        // The parsed DTE version; it is 0.0 if Initialize has not run or the version text could
        // not be parsed.
        public Version DevEnvVersion
        {
            get { return devEnvVersion; }
        }

        public bool IsBuilding
        {
            get { return building; }
        }

        #region Project support

        // Looks one level into a project's items for a sub-project whose UniqueName equals
        // projectName. It does not descend into the items of those sub-projects, and it returns
        // null when nothing matches.
        private EnvDTE.Project LocateProject(EnvDTE.ProjectItems projItems, string projectName)
        {
            foreach (EnvDTE.ProjectItem projItem in projItems) {
                EnvDTE.Project subProject = projItem.SubProject;
                if (subProject != null && subProject.UniqueName == projectName)
                    return subProject;
            }

            return null;
        }

        // Searches the given projects for projectName. Each project is matched first by its own
        // UniqueName, but only when it exposes Properties, and then among its items' sub-projects,
        // which finds projects nested one level below it. A non-fatal exception from one project
        // is swallowed and the search moves on; a fatal one is reported and rethrown. Returns null
        // when nothing matches.
        private EnvDTE.Project LocateProject(EnvDTE.Projects projects, string projectName)
        {
            foreach (EnvDTE.Project project in projects) {
                try {
                    if (project.Properties != null) {
                        if (project.UniqueName == projectName)
                            return project;
                    }

                    EnvDTE.Project subProject = LocateProject(project.ProjectItems, projectName);
                    if (subProject != null)
                        return subProject;
                }
                catch (Exception x) {
                    if (ExceptionManager.IsFatalException(x)) {
                        ExceptionManager.UnexpectedException(x);
                        throw;
                    }
                }
            }

            return null;
        }

        // True only with a DTE, an open solution, and at least one project in that solution.
        internal bool IsSolutionLoaded
        {
            get
            {
                return dte != null && dte.Solution != null && dte.Solution.Projects.Count > 0;
            }
        }

        // Returns the solution's first startup project, located by the unique name that
        // SolutionBuild.StartupProjects reports. Any missing link in the chain yields null,
        // including an empty list or a first entry that is not a string.
        internal EnvDTE.Project GetStartupProject()
        {
            if (dte == null)
                return null;

            EnvDTE.Solution solution = dte.Solution;
            if (solution == null)
                return null;

            EnvDTE.SolutionBuild solutionBuild = solution.SolutionBuild;
            if (solutionBuild == null)
                return null;

            object[] startupProjects = solutionBuild.StartupProjects as object[];
            if (startupProjects == null || startupProjects.Length == 0)
                return null;

            string startupProjectName = startupProjects[0] as string;
            if (startupProjectName == null)
                return null;

            return LocateProject(solution.Projects, startupProjectName);
        }

        // Returns a project only when exactly one item is selected. A selected project node is
        // used directly. Otherwise, if allowItem is set, a selected file whose lower-cased
        // extension appears in VsProfilerApplication.ValidPageExtensions yields its containing
        // project; for example, an item named Default.ASPX is looked up as .aspx. Non-fatal
        // failures while reading the item are logged as warnings and give null.
        internal EnvDTE.Project GetSelectedProject(bool allowItem)
        {
            if (dte == null)
                return null;

            EnvDTE.Project project = null;
            if (dte.SelectedItems.Count == 1) {
                // DTE collections are 1-based, so Item(1) is the single selected item.
                EnvDTE.SelectedItem selectedItem = dte.SelectedItems.Item(1);
                if (selectedItem.Project != null)
                    project = selectedItem.Project;
                else if (allowItem && selectedItem.ProjectItem != null) {
                    try {
                        EnvDTE.ProjectItem projItem = selectedItem.ProjectItem;
                        string extension = Path.GetExtension(projItem.Name).ToLowerInvariant();
                        // Array.IndexOf returns -1 for an extension that is not listed, which
                        // leaves project null.
                        int index = Array.IndexOf<string>(VsProfilerApplication.ValidPageExtensions, extension);
                        if (index >= 0)
                            project = projItem.ContainingProject;
                    }
                    catch (Exception x) {
                        if (ExceptionManager.IsFatalException(x))
                            throw;

                        dbgLogger.Warn("Failed to retrieve project from projItem");
                    }
                }
            }

            return project;
        }

        // Returns the profiler project behind a single selected ProjectProperties object; any
        // other selection, including several objects, gives null.
        public ProfilerProject GetSelectedProfilerProject()
        {
            object[] selectedObjects = GetSelectedObjects();
            if (selectedObjects.Length == 1) {
                ProjectProperties properties = selectedObjects[0] as ProjectProperties;
                if (properties != null)
                    return properties.Project;
            }

            return null;
        }

        // Same pattern as GetSelectedProfilerProject, but returns the view behind a single
        // selected ProfilerMainViewProperties object.
        public IProfilerPresenter GetSelectedView()
        {
            object[] selectedObjects = GetSelectedObjects();
            if (selectedObjects.Length == 1) {
                ProfilerMainViewProperties properties = selectedObjects[0] as ProfilerMainViewProperties;
                if (properties != null)
                    return properties.View;
            }

            return null;
        }

        // Reads the objects currently selected in the shell's selection container. The hierarchy
        // and container pointers that GetCurrentSelection returns carry references, and these are
        // released in the finally block even when a call throws. The result is never null: an
        // absent monitor, a missing container, or a failing CountObjects or GetObjects all give an
        // empty array.
        private object[] GetSelectedObjects()
        {
            const uint GETOBJS_SELECTED = 2;

            object[] selectedObjects = null;
            if (monitorSelection != null) {
                IntPtr pHierarchy = IntPtr.Zero;
                uint itemId;
                IVsMultiItemSelect multiItemSelect;
                IntPtr pSelectionContainer = IntPtr.Zero;
                try {
                    ErrorHandler.ThrowOnFailure(monitorSelection.GetCurrentSelection(
                        out pHierarchy, out itemId, out multiItemSelect, out pSelectionContainer));

                    ISelectionContainer selectionContainer = null;
                    if (pSelectionContainer != IntPtr.Zero)
                        selectionContainer = (ISelectionContainer) Marshal.GetObjectForIUnknown(pSelectionContainer);

                    uint count;
                    if (selectionContainer != null && 
                        selectionContainer.CountObjects(GETOBJS_SELECTED, out count) == VSConstants.S_OK) {
                        // The array is sized from CountObjects so that GetObjects can fill exactly
                        // count entries.
                        selectedObjects = new object[count];
                        if (selectionContainer.GetObjects(GETOBJS_SELECTED, count, selectedObjects) != VSConstants.S_OK)
                            selectedObjects = null;
                    }
                }
                finally {
                    if (pHierarchy != IntPtr.Zero)
                        Marshal.Release(pHierarchy);
                    if (pSelectionContainer != IntPtr.Zero)
                        Marshal.Release(pSelectionContainer);
                }
            }

            if (selectedObjects == null)
                return new object[0];

            return selectedObjects;
        }

        // Returns the Properties of the project's active configuration. With throwOnError true,
        // each problem raises ProfilerException; with false, it is logged and null is returned.
        // Fatal exceptions always propagate.
        internal EnvDTE.Properties GetProjectBuildProperties(EnvDTE.Project project, bool throwOnError)
        {
            // The name is read separately so the log scope still gets a label when the project
            // object fails; in that case the placeholder label is used.
            string projectName = "<unknown>";
            try {
                projectName = project.Name;
            }
            catch (Exception x) {
                if (ExceptionManager.IsFatalException(x))
                    throw;
            }

            using (Logger.LogScope(dbgLogger, "GetProjectBuildProperties(" + projectName + ")")) {
                EnvDTE.Properties buildProperties = null;
                try {
                    EnvDTE.ConfigurationManager configManager = project.ConfigurationManager;
                    if (configManager == null) {
                        ThrowOrLog("No configuration manager available for VS Project", throwOnError);
                        return null;
                    }

                    EnvDTE.Configuration activeConfig = configManager.ActiveConfiguration;
                    if (activeConfig == null) {
                        ThrowOrLog("No active configuration available for VS Project", throwOnError);
                        return null;
                    }

                    // A null Properties is reported through ThrowOrLog, but without throwing the
                    // method still returns that null.
                    buildProperties = activeConfig.Properties;
                    if (buildProperties == null)
                        ThrowOrLog("No build properties available in active configuration", throwOnError);
                }
                catch (Exception x) {
                    if (ExceptionManager.IsFatalException(x))
                        throw;

                    ThrowOrLog("Failed to retrieve ProjectBuildProperties", throwOnError, x);
                }

                return buildProperties;
            }
        }

        // Unlike GetProjectBuildProperties, this never swallows errors. A non-fatal failure
        // reading either link becomes a ProfilerException whose message says which step failed,
        // and a fatal one propagates unchanged. A null ActiveConfiguration is returned as it is.
        internal static EnvDTE.Configuration GetActiveConfiguration(EnvDTE.Project project)
        {
            EnvDTE.ConfigurationManager configManager;
            try {
                configManager = project.ConfigurationManager;
            }
            catch (Exception x) {
                if (ExceptionManager.IsFatalException(x))
                    throw;

                string msg = "Failed to start profiling. Configuration manager cannot be retrieved.";
                throw new ProfilerException(msg, x);
            }

            try {
                return configManager.ActiveConfiguration;
            }
            catch (Exception x) {
                if (ExceptionManager.IsFatalException(x))
                    throw;

                string msg = "Failed to start profiling. Active project configuration cannot be retrieved.";
                throw new ProfilerException(msg, x);
            }
        }

        // Used by GetProjectBuildProperties to either throw a ProfilerException wrapping
        // innerException, or log at error level and return so that the caller can give null.
        private static void ThrowOrLog(string msg, bool throwOnError, Exception innerException = null)
        {
            if (throwOnError)
                throw new ProfilerException(msg, innerException);

            dbgLogger.Error(msg, innerException);
        }

        // Returns a project's aggregate project type GUIDs: it looks up the project's hierarchy by
        // unique name and splits the semicolon-separated list, so two GUIDs joined by ";" give a
        // two-element array. Any failure is logged and an empty array is returned; fatal ones are
        // also reported to ExceptionManager first.
        internal Guid[] GetProjectTypeGuids(EnvDTE.Project proj)
        {
            try {
                string projectTypeGuids = "";
                IVsHierarchy hierarchy = null;
                int hr = m_vsSolution.GetProjectOfUniqueName(proj.UniqueName, out hierarchy);
                if (hr == VSConstants.S_OK) {
                    IVsAggregatableProject aggregatableProject = hierarchy as IVsAggregatableProject;
                    hr = aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuids);
                }

                string[] guidStrings = projectTypeGuids.Split(';');
                return Array.ConvertAll<string, Guid>(guidStrings, s => new Guid(s));
            }
            catch (Exception x) {
                if (ExceptionManager.IsFatalException(x))
                    ExceptionManager.UnexpectedException(x);

                dbgLogger.Error("Exception occured while retrieving ProjectTypeGuids", x);
            }

            return new Guid[0];
        }

        // Starts an asynchronous build or deploy of one project in its active configuration and
        // reports the outcome through callback. The callback gets NotBuilt at once when
        // HookBuildEvents returns false, Failed at once when the request cannot be started, and
        // otherwise a later result from the build event handlers.
        internal void BeginBuildProject(EnvDTE.Project project, bool deploy, BuildCallback callback)
        {
            if (!HookBuildEvents()) {
                callback(BuildProjectResult.NotBuilt);
                return;
            }

            EnvDTE.SolutionBuild solutionBuild = dte.Solution.SolutionBuild;
            SolutionBuild2 solutionBuild2 = solutionBuild as SolutionBuild2;
            // Called outside the try blocks, so a configuration that cannot be retrieved reaches
            // the caller as a ProfilerException rather than through callback.
            EnvDTE.Configuration activeConfig = GetActiveConfiguration(project);

            // A platform name that cannot be read is treated as absent, so only the configuration
            // name is used.
            string platformName = null;
            try {
                platformName = activeConfig.PlatformName;
            }
            catch (Exception) {
            }

            try {
                string configName = activeConfig.ConfigurationName;
                string platform = platformName;
                // Runs at most twice. Example: configuration Debug with platform x86 first
                // requests "Debug|x86"; if that throws, platform is cleared and "Debug" alone is
                // tried; a second failure is rethrown to the outer catch, which reports Failed.
                while (true) {
                    try {
                        string solutionConfig = configName;
                        if (!string.IsNullOrEmpty(platform))
                            solutionConfig = solutionConfig + "|" + platform;

                        // The pending state is set before the request so that the build event
                        // handlers find it whenever their events arrive.
                        pendingBuildCallback = callback;
                        building = true;
                        if (deploy) {
                            pendingDeployProfileProject = project;
                            // The final false argument tells DTE not to wait for completion, so
                            // the outcome is learned only through the build events.
                            solutionBuild2.DeployProject(solutionConfig, project.UniqueName, false);
                        }
                        else {
                            pendingProfileProject = project;
                            // As with deploy, the call does not wait, and completion is reported
                            // through the build events.
                            solutionBuild2.BuildProject(solutionConfig, project.UniqueName, false);
                        }
                        return;
                    }
                    catch (Exception x) {
                        // The pending state is undone so that a request that failed to start
                        // leaves no build marked as running.
                        pendingBuildCallback = null;
                        pendingProfileProject = null;
                        pendingDeployProfileProject = null;
                        building = false;

                        if (string.IsNullOrEmpty(platform)) {
                            dbgLogger.Warn("Failed to BuildProject without platform", x);
                            throw;
                        }

                        dbgLogger.Warn("Failed to BuildProject with platform", x);
                    }

                    // Retry without platform
                    platform = null;
                }
            }
            catch (Exception) {
                callback(BuildProjectResult.Failed);
            }
        }

        #endregion

        #region Package Members

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override void Initialize()
        {
            // Connects the sited package to Visual Studio in a fixed order: the native callback
            // object, the DTE and solution services, registration for solution events, the
            // DevExpress look and feel, and finally the profiler application and the two editor
            // factories that depend on it. A missing DTE or solution service aborts with
            // ProfilerException. Any exception ends in an ExceptionDialog instead of propagating,
            // and m_application stays null if the failure came before it was created.
            dbgLogger.Info("Entering Initialize()");

            try {
                base.Initialize();

				// IVsAccess interface is used to support calling back from the VS process
                VsAccess vsAccess = null;
                try {
                    vsAccess = new VsAccess(this);
                    vsAccess.RegisterProxies();
                    // Creates a COM-callable pointer for the IVsAccess interface; the package's
                    // own reference is released once the native side has received it.
                    IntPtr vsAccessPtr = Marshal.GetComInterfaceForObject(vsAccess, typeof (IVsAccess));
                    InitVsAccess(vsAccessPtr);
                    Marshal.Release(vsAccessPtr);
                }
                catch (Exception x) {
                    if (ExceptionManager.IsFatalException(x))
                        throw;

                    // Continue without IVsAccess support
                    dbgLogger.Error("Failed to initialize VSAccess", x);
                }

                // InitDevEnvVersion reads dte, so it must come after this assignment.
                dte = (EnvDTE.DTE) GetService(typeof (EnvDTE.DTE));
				InitDevEnvVersion();

                m_vsSolution = GetService(typeof (SVsSolution)) as IVsSolution;
                m_solutionBuildManager = GetService(typeof (SVsSolutionBuildManager)) as IVsSolutionBuildManager2;

                if (m_vsSolution == null) {
                    dbgLogger.Error("Failed retrieve IVsSolution");
                    dbgLogger.Error("vsSolution is null");
                    throw new ProfilerException("Failed to retrieve IVsSolution service.");
                }

                if (dte != null) {
                    dbgLogger.Info("DTE retrieved");

                    dteEvents = dte.Events;
					
                    monitorSelection = (IVsMonitorSelection) GetService(typeof (IVsMonitorSelection));
                }
                else {
                    dbgLogger.Error("dte is null!");
                    throw new ProfilerException("Failed to retrieve DTE service.");
                }

                // Register for solution events
                m_vsSolution.AdviseSolutionEvents(this, out m_solutionEventsCookie);

                dbgLogger.Info("Initializing Look and feel.");

                // Global DevExpress defaults for the controls the profiler shows inside Visual
                // Studio: 3D style with the XP theme, standard tooltips, and no message filter in
                // the command UI provider.
                DevExpress.LookAndFeel.UserLookAndFeel.Default.UseWindowsXPTheme = true;
                DevExpress.XtraBars.BarAndDockingController.Default.LookAndFeel.UseDefaultLookAndFeel = false;
                DevExpress.XtraBars.BarAndDockingController.Default.LookAndFeel.UseWindowsXPTheme = true;

                DevExpress.LookAndFeel.UserLookAndFeel.Default.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Style3D;
                DevExpress.Utils.ToolTipController.DefaultController.ToolTipType = ToolTipType.Standard;
                DevExpressCommandUIProvider.Current.CanUseMessageFilter = false;

                // Several of these properties are assigned again on the bar and docking
                // controller; for each property, the last assignment is the one in effect.
                BarAndDockingController.Default.LookAndFeel.UseWindowsXPTheme =
                    DevExpress.LookAndFeel.UserLookAndFeel.Default.UseWindowsXPTheme;

                BarAndDockingController.Default.LookAndFeel.Style =
                    DevExpress.LookAndFeel.LookAndFeelStyle.Style3D;
                BarAndDockingController.Default.LookAndFeel.UseDefaultLookAndFeel = false;
                
                BarAndDockingController.Default.PropertiesBar.AllowLinkLighting = false;
                BarAndDockingController.Default.PropertiesBar.ScaleIcons = false;

                dbgLogger.Info("Look and feel Initialized.");

                // Runs before VsProfilerApplication is created.
                InitializeProfiler();
                dbgLogger.Info("Creating VsProfilerApplication");
                // Both editor factories below receive this instance, so it must exist before they
                // are created and registered.
                m_application = new  VsProfilerApplication(this);

                editorFactory = new SessionEditorFactory(m_application);
                dbgLogger.Info("Registering session editor factory");
                RegisterEditorFactory(editorFactory);

                projectFactory = new ProjectEditorFactory(m_application);
                RegisterEditorFactory(projectFactory);

                dbgLogger.Info("Leaving initialize()");
            }
            catch (Exception x) {
                // The failure is shown to the user and not rethrown, so the shell continues with
                // the package only partly initialized.
                using (ExceptionDialog dlg = new ExceptionDialog(x)) {
                    dlg.LogMessage = ".NET Memory Profiler has failed to initialize Visual Studio integration, possibly due to a conflict with another Visual Studio package. We are very sorry for the inconvenience.\r\n\r\nIf this problem persists, reinstall .NET Memory Profiler without Visual Studio integration and report this issue to GaltaVan Software AB.";
                    dlg.ShowDialog();
                }
            }
        }

		// Keeps the leading run of digits and dots from dte.Version and parses it into
		// devEnvVersion. Example: "1.2 extra" stops at the space and yields 1.2. If that prefix is
		// empty or not a valid version, the constructor throws, the exception is swallowed, and
		// devEnvVersion keeps its earlier value.
		private void InitDevEnvVersion() {
            if (dte != null) {
                string version = dte.Version;
                int i = 0;
                for (; i < version.Length; i++) {
                    char c = version[i];
                    if (!char.IsDigit(c) && c != '.')
                        break;
                }

                try {
                    devEnvVersion = new Version(version.Substring(0, i));
                }
                catch {
                }
            }
		}

        // No automation object is exposed, whatever property name is asked for.
        protected override object GetAutomationObject(string propName)
        {
            return null;
        }

        // The package never vetoes shutdown here; unsaved profiler work can cancel a close only in
        // OnQueryCloseSolution.
        protected override int QueryClose(out bool canClose)
        {
            canClose = true;
            return VSConstants.S_OK;
        }

        #endregion

        #region Service support

        // Makes the package's service lookup available to other code in the assembly.
        internal object GetService(Type serviceType) {
			return base.GetService(serviceType);
        }

        #endregion

        #region Exception Handling

        // Registered in the constructor; it only shows the unhandled exception to the user and
        // returns.
        private void ExceptionManager_UnhandledException(object sender,
                                                         System.Threading.ThreadExceptionEventArgs e)
        {
            using (ExceptionDialog dlg = new ExceptionDialog(e.Exception))
            {
                dlg.ShowDialog();
            }
        }

        #endregion
	
        #region IOleCommandTarget Members
	
        // Runs a menu command. A command found in the associated-command map is invoked through
        // UICommandManager. Otherwise, ids in the package command set go through the switch, where
        // most launch commands first require DoInitialize and the project commands require
        // ValidateProfessional. Returns S_OK for a handled id, even when a precondition stopped
        // it; OLECMDERR_E_NOTSUPPORTED for an unknown id; OLECMDERR_E_UNKNOWNGROUP for other
        // groups; and E_FAIL after a logged exception that UnexpectedException does not ask to
        // rethrow.
        int IOleCommandTarget.Exec(ref Guid guidCmdGroup, uint cmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut) 
		{		
            using (Logger.LogScope(dbgLogger,
                string.Format("Exec( cmdGroup={0}, cmdId={1})", guidCmdGroup, cmdID))) {

                // Initialize failed before creating the application, so S_FALSE is returned
                // without looking at the command.
                if (m_application == null) {
                    dbgLogger.Error("m_application is null in Exec");
                    return VSConstants.S_FALSE;
                }

                int hr = 0;
                try {
                    CommandID cmdId = new CommandID(GuidList.guidMemProfilerVSPackageCmdSet, (int) cmdID);
                    UICommand cmd = GetAssociatedCommand(cmdId);

                    if (cmd != null)
                        UICommandManager.InvokeCommand(cmd, null, null, null);
                    else if (guidCmdGroup == GuidList.guidMemProfilerVSPackageCmdSet) {
                        switch (cmdID) {
                        case 8198:
                            UICommandManager.InvokeCommand(DevExpressCommands.AboutCommand, null, null, null);
                            break;
                        case 8194:
                            if (m_application.DoInitialize())
                                m_application.ProfileApplication(null);
                            break;
                        case 8195:
                            if (m_application.DoInitialize())
                                m_application.ProfileAspNetApplication(null);
                            break;
                        case 8196:
                            if (m_application.DoInitialize())
                                m_application.ProfileWindowsService(null);
                            break;
                        case 8310:
                            // Runs only when a WPF presentation host is found, which is the same
                            // test QueryStatus uses to enable this command.
                            if (m_application.DoInitialize() && m_application.RetrieveWpfPresentationHost().Length > 0)
                                m_application.ProfileWpfBrowserApplication(null);
                            break;
                        case 8297:
                            if (m_application.DoInitialize() && m_application.ValidateProfessional())
                                m_application.AttachToProcess(null);
                            break;
                        case 8308:
                            if (m_application.DoInitialize() && m_application.ValidateProfessional())
                                m_application.ImportMemoryDump(null, true);
                            break;
                        case 8294:
                            if (m_application.DoInitialize() && m_application.ValidateProfessional())
                                m_application.OpenProject();
                            break;
                        case 8293:
                            if (m_application.DoInitialize() && m_application.ValidateProfessional())
                                m_application.NewProject();
                            break;
                        case 8295:
                            // Save and Properties act on the profiler project selected in the
                            // shell; without such a selection they do nothing.
                            if (m_application.ValidateProfessional()) {
                                ProfilerProject project = GetSelectedProfilerProject();
                                if (project != null)
                                    m_application.SaveProject(project);
                            }
                            break;
                        case 8296:
                            if (m_application.ValidateProfessional()) {
                                ProfilerProject project = GetSelectedProfilerProject();
                                if (project != null)
                                    m_application.ShowProjectProperties(project);
                            }
                            break;
                        case 8292:
                            if (m_application.ValidateProfessional())
                                m_application.ShowProjectsWindow();
                            break;
                        case 8324:
                            if (m_application.DoInitialize())
                                m_application.OpenSession(null);
                            break;
                        case 8320:
                            if (m_application.DoInitialize() && m_application.CanProfileSilverlight)
                                m_application.ProfileSilverlightApplication(null);
                            break;
                        case 8337:
                            // Unlike the other gated commands, this one tells the user when
                            // Windows Store profiling is unavailable instead of silently doing
                            // nothing.
                            if (m_application.DoInitialize()) {
                                if (m_application.CanProfileWinStore)
                                    m_application.ProfileWinStoreApplication(null);
                                else
                                    MessageBox.Show(m_application.TopLevelWindow, 
                                        "Windows Store app profiling is not available.", ".NET Memory Profiler",
                                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            }
                            break;
                        default:
                            hr = VSConstants.OLECMDERR_E_NOTSUPPORTED;
                            break;
                        }
                    }
                    else
                        hr = VSConstants.OLECMDERR_E_UNKNOWNGROUP;
                }
                catch (Exception x) {
                    dbgLogger.Error(String.Format(CultureInfo.InvariantCulture,
                        "Failed to execute command '{0}:{1}'", guidCmdGroup, cmdID), x);

                    if (ExceptionManager.UnexpectedException(x))
                        throw;

                    hr = VSConstants.E_FAIL;
                }

                return hr;
            }
		}
		
        // Reports the supported, enabled and visible state of one command. For an associated
        // command, the UICommand updater decides: if it updated, the command is supported, enabled
        // when the updater says so, and hidden when not visible; if it did not update, the command
        // is only hidden. Package-group ids are decided by the switch, while unknown ids and
        // groups return error codes with zero flags. An exception yields zero flags with S_OK.
        int IOleCommandTarget.QueryStatus(ref Guid guidCmdGroup, uint cmds, OLECMD[] prgCmds, IntPtr pCmdText) 
		{
            dbgLogger.Debug("Entering QueryStatus");

            if (m_application == null)
            {
                dbgLogger.Error("m_application is null in QueryStatus");
                return VSConstants.S_FALSE;
            }

            if (cmds != 1) { // we are dependent on getting one command at a time
                dbgLogger.Error("Multiple commands");
                return VSConstants.E_UNEXPECTED;
            }

            if (prgCmds == null) { // nothing here to handle any commands
                dbgLogger.Error("NULL argument");
                return VSConstants.E_UNEXPECTED;
            }
            dbgLogger.Debug(String.Format("Query command: cmdGroup={0}, cmdId={1}", 
				guidCmdGroup, prgCmds[0].cmdID));

			// Zero means no flags; each case below adds SUPPORTED first and then possibly ENABLED
			// or INVISIBLE.
			OLECMDF result = 0;
			int rc = 0;
			try {
                uint cmdID = prgCmds[0].cmdID;
                CommandID cmdId = new CommandID(GuidList.guidMemProfilerVSPackageCmdSet, (int)cmdID);
                UICommand cmd = GetAssociatedCommand(cmdId);

                if (cmd != null) {
                    CommandUpdater cmdUpdater = UICommandManager.UpdateCommand(cmd, null, null);
                    if (cmdUpdater.IsUpdated) {
                        result = OLECMDF.OLECMDF_SUPPORTED;
                        if (cmdUpdater.Enabled)
                            result |= OLECMDF.OLECMDF_ENABLED;
                        if (!cmdUpdater.Visible)
                            result |= OLECMDF.OLECMDF_INVISIBLE;
                    }
                    else
                        result |= OLECMDF.OLECMDF_INVISIBLE;
                }
				else if (guidCmdGroup == GuidList.guidMemProfilerVSPackageCmdSet) {
                    // The edition and OS checks are read once per query and shared by the cases
                    // below.
                    bool professional = ProfilerSettings.Edition == ProfilerEdition.Professional;
                    bool legacyOS = ProfilerSettings.IsWin2000;

                    switch (cmdID) {
				    // The launch and open-session commands are disabled only while a build started
				    // by BeginBuildProject is running.
				    case 8194:
				    case 8195:
				    case 8196:
				    case 8324:
				        result = OLECMDF.OLECMDF_SUPPORTED;
				        if (!building)
				            result |= OLECMDF.OLECMDF_ENABLED;
				        break;
				    case 8310:
				        result = OLECMDF.OLECMDF_SUPPORTED;
				        if (!building && m_application.RetrieveWpfPresentationHost().Length > 0)
				            result |= OLECMDF.OLECMDF_ENABLED;
				        break;
				    case 8320:
				        result = OLECMDF.OLECMDF_SUPPORTED;
				        if (!building && m_application.CanProfileSilverlight)
				            result |= OLECMDF.OLECMDF_ENABLED;
				        break;
				    case 8337:
				        result = OLECMDF.OLECMDF_SUPPORTED;
				        if (!building && m_application.CanProfileWinStore)
				            result |= OLECMDF.OLECMDF_ENABLED;
				        break;
				    // Attach (8297) and memory dump import (8308) are hidden outside the
				    // professional edition and disabled while a build runs; only 8297 is also
				    // disabled on a legacy OS. Example: professional edition, not building, legacy
				    // OS gives SUPPORTED alone for 8297 and SUPPORTED with ENABLED for 8308.
				    case 8297:
				    case 8308:
				        result = OLECMDF.OLECMDF_SUPPORTED;
                        if (!professional) {
                            result |= OLECMDF.OLECMDF_INVISIBLE;
                        }
                        else {
                            if (building || 
                                (cmdID != 8308 && legacyOS))
                                break;

                            result |= OLECMDF.OLECMDF_ENABLED;
                        }
				        break;
				    case 8292:
				    case 8293:
				    case 8294:
					    result = OLECMDF.OLECMDF_SUPPORTED;
                        if (!professional) {
                            result |= OLECMDF.OLECMDF_INVISIBLE;
                        } else {
						    result |= OLECMDF.OLECMDF_ENABLED;
                        }
					    break;
				    // Save is enabled only for a selected profiler project that has unsaved
				    // changes.
				    case 8295:
					    result = OLECMDF.OLECMDF_SUPPORTED;
                        if (!professional) {
                            result |= OLECMDF.OLECMDF_INVISIBLE;
                        } else {
					        ProfilerProject project = GetSelectedProfilerProject();
					        if (project == null || !project.IsModified)
						        break;

						    result |= OLECMDF.OLECMDF_ENABLED;
                        }
					    break;
				    case 8296:
					    result = OLECMDF.OLECMDF_SUPPORTED;
                        if (!professional) {
                            result |= OLECMDF.OLECMDF_INVISIBLE;
                        } else {
					        ProfilerProject project = GetSelectedProfilerProject();
					        if (project == null)
						        break;
						    result |= OLECMDF.OLECMDF_ENABLED;
                        }
					    break;
				    default:
					    rc = VSConstants.OLECMDERR_E_NOTSUPPORTED;
					    break;
				    }

			    }
			    else
				    rc = VSConstants.OLECMDERR_E_UNKNOWNGROUP;

                // Written after every path through the switch, so unknown ids and groups leave
                // cmdf at zero.
                prgCmds[0].cmdf = (uint)result;

            }
			catch( Exception x ) {
                if (ExceptionManager.IsFatalException(x))
                    throw;

                dbgLogger.Warn("Exception caught in QueryStatus", x);

				// This command is a "dynamic" one. Just say it is it is not supported for any 
				// exception, instead of reporting error
				prgCmds[0].cmdf = 0;
				rc = VSConstants.S_OK;
			}
			return rc;
		}
	
        #endregion

        // Completes a pending build or deploy once the whole build finishes. A pending profile
        // build needs a Build or RebuildAll action, and a pending deploy needs a Deploy action;
        // any other action leaves the state untouched. The callback is copied before the fields
        // are cleared, and it is invoked with Success after building has been reset.
        private void dteBuildEvents_OnBuildDone(vsBuildScope Scope, vsBuildAction Action)
        {
            BuildCallback callback = pendingBuildCallback;
            if (pendingProfileProject != null &&
                (Action == vsBuildAction.vsBuildActionBuild ||
                 Action == vsBuildAction.vsBuildActionRebuildAll)) {
                pendingProfileProject = null;
                pendingBuildCallback = null;
                building = false;

                if (callback != null)
                    callback(BuildProjectResult.Success);
            }
            else if (pendingDeployProfileProject != null && Action == vsBuildAction.vsBuildActionDeploy) {
                pendingDeployProfileProject = null;
                pendingBuildCallback = null;
                building = false;

                if (callback != null)
                    callback(BuildProjectResult.Success);
            }
        }

        // Watches each project configuration result for the pending project and reports Failed as
        // soon as that project's build or deploy fails, clearing the pending state so that
        // OnBuildDone cannot also report success. Successful results are ignored here. Any
        // exception clears the state; non-fatal ones are logged, shown in a warning box, and then
        // passed to UnexpectedException.
        private void BuildEvents_OnBuildProjConfigDone(string Project, 
            string ProjectConfig, string Platform, string SolutionConfig, bool Success)
        {
            try {
                BuildCallback callback = pendingBuildCallback;
                // Project is the unique name supplied by the build event, compared with the
                // pending project's UniqueName.
                if (pendingProfileProject != null && pendingProfileProject.UniqueName == Project) {
                    if (!Success) {
                        pendingProfileProject = null;
                        pendingBuildCallback = null;
                        building = false;

                        if (callback != null)
                            callback(BuildProjectResult.Failed);
                    }
                }
                else if (pendingDeployProfileProject != null && pendingDeployProfileProject.UniqueName == Project) {
                    if (!Success) {
                        pendingDeployProfileProject = null;
                        pendingBuildCallback = null;
                        building = false;

                        if (callback != null)
                            callback(BuildProjectResult.Failed);
                    }
                }
            }
            catch (Exception x) {
                pendingProfileProject = null;
                pendingDeployProfileProject = null;
                pendingBuildCallback = null;
                building = false;
                if (ExceptionManager.IsFatalException(x))
                    ExceptionManager.UnexpectedException(x);
                else {
                    dbgLogger.Error("BuildEvents_OnBuildProjConfigDone failed", x);
                    string msg;
                    if (x is ProfilerException)
                        msg = ((ProfilerException) x).Message;
                    else
                        msg = "Failed to start selected project after build. " + x.Message;
                    MessageBox.Show(m_application.TopLevelWindow, msg,
                        ".NET Memory Profiler",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    ExceptionManager.UnexpectedException(x);
                }
            }
        }

        #region IVsPersistSolutionOpts Members

        // Only the professional edition stores profiler projects with the solution; the
        // persistence service then hands back the stream saved under this key through
        // ReadUserOptions.
        int IVsPersistSolutionOpts.LoadUserOptions(IVsSolutionPersistence pPersistence, uint grfLoadOpts)
        {
            if (ProfilerSettings.Edition == ProfilerEdition.Professional)
            {
                pPersistence.LoadPackageUserOpts(
                    this, "NETMemProfilerProjects");
            }
            return VSConstants.S_OK;
        }

        // Reads the stream written by WriteUserOptions: an int format version, an int count, that
        // many length-prefixed UTF-8 project paths, and, from Version272 on, the active project
        // path. Example: version Version272, count 2, paths A and B, then B loads A and B, loads B
        // again as the active path, and makes the returned project active. A project that fails
        // with IOException is logged and skipped; any other non-fatal error abandons the rest of
        // the stream.
        int IVsPersistSolutionOpts.ReadUserOptions(IStream pOptionsStream, string pszKey)
        {
            dbgLogger.Info("Entering ReadUserOptions");

            if (m_application == null)
            {
                dbgLogger.Error("m_application is null in ReadUserOptions");
                return VSConstants.S_FALSE;
            }

            if (ProfilerSettings.Edition == ProfilerEdition.Professional)
            {
                try
                {
                    using (Stream stream = new DataStreamFromComStream(pOptionsStream))
                    {
                        using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8))
                        {
                            int version = reader.ReadInt32();
                            int count = reader.ReadInt32();
                            for (int i = 0; i < count; i++)
                            {
                                string projectPath = reader.ReadString();

                                try {
                                    m_application.LoadProject(projectPath);
                                }
                                catch (IOException x) {
                                    dbgLogger.Warn(string.Format(CultureInfo.CurrentCulture, "Failed to load project '{0}'.", projectPath), 
                                        x);
                                }
                            }

                            // Older streams end after the project list, so the active path is read
                            // only for newer versions.
                            if (version >= (int)ProfilerSessionVersion.Version272)
                            {
                                string activeProjectPath = reader.ReadString();

                                if (activeProjectPath.Length > 0)
                                {
                                    try
                                    {
                                        var project = m_application.LoadProject(activeProjectPath);
                                        m_application.ActiveProject = project;
                                    }
                                    catch (IOException x)
                                    {
                                        dbgLogger.Warn(string.Format(CultureInfo.CurrentCulture, "Failed to load active project '{0}'.", activeProjectPath),
                                            x);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception x)
                {
                    if (ExceptionManager.IsFatalException(x))
                    {
                        ExceptionManager.UnexpectedException(x);
                        throw;   
                    }

                    dbgLogger.Error("Failed to read user options.", x);
                }
            }
            return VSConstants.S_OK;
        }

        // Mirrors LoadUserOptions: only in the professional edition does the persistence service
        // call WriteUserOptions under the same key.
        int IVsPersistSolutionOpts.SaveUserOptions(IVsSolutionPersistence pPersistence)
        {
            if (ProfilerSettings.Edition == ProfilerEdition.Professional)
            {
                pPersistence.SavePackageUserOpts(
                    this, "NETMemProfilerProjects");
            }
            return VSConstants.S_OK;
        }

        // Writes the format that ReadUserOptions reads back, always tagged with Version272.
        int IVsPersistSolutionOpts.WriteUserOptions(IStream pOptionsStream, string pszKey)
        {
            dbgLogger.Info("Entering WriteUserOptions");

            if (m_application == null)
            {
                dbgLogger.Error("m_application is null in WriteUserOptions");
                return VSConstants.S_FALSE;
            }

            if (ProfilerSettings.Edition == ProfilerEdition.Professional)
            {
                try {
                    using (Stream stream = new DataStreamFromComStream(pOptionsStream)) {
                        using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8)) {
                            writer.Write((int)ProfilerSessionVersion.Version272);

                            ProfilerProject[] projects = m_application.OpenProjects;
                            // Paths are counted first because the count precedes them in the
                            // stream. Projects with an empty FilePath are skipped in both passes,
                            // so the count matches the strings written. Example: with three open
                            // projects, one of which has never been saved to a file, the stream
                            // holds count 2 followed by the two saved paths.
                            int pathCount = 0;
                            for (int i = 0; i < projects.Length; i++) {
                                if (projects[i].FilePath.Length >0)
                                    pathCount++;
                            }
                            writer.Write(pathCount);
                            for (int i = 0; i < projects.Length; i++) {
                                string path = projects[i].FilePath;
                                if (path.Length > 0)
                                    writer.Write(path);
                            }
                            // An empty string marks that there is no active project;
                            // ReadUserOptions skips loading when the path has zero length.
                            writer.Write(m_application.ActiveProject != null ? m_application.ActiveProject.FilePath : "");
                        }
                    }
                }
				catch( Exception x ) {
                    if (ExceptionManager.IsFatalException(x))
                        throw;

                    dbgLogger.Error("Failed to write solution options.");
				}
			}
            return VSConstants.S_OK;
        }

        #endregion

        #region IVsSolutionEvents Members

        // Closes every profiler project the application has open once the solution has closed.
        int IVsSolutionEvents.OnAfterCloseSolution(object pUnkReserved)
        {
            if (m_application != null)
            {
                ProfilerProject[] projects = m_application.OpenProjects;
                foreach (ProfilerProject pr in projects)
                    m_application.CloseProject(pr);
            }
            return VSConstants.S_OK;
        }

        // This and the other solution events below need no action and simply return S_OK.
        int IVsSolutionEvents.OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy)
        {
            return VSConstants.S_OK;
        }

        int IVsSolutionEvents.OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded)
        {
            return VSConstants.S_OK;
        }

        int IVsSolutionEvents.OnAfterOpenSolution(object pUnkReserved, int fNewSolution)
        {
            return VSConstants.S_OK;
        }

        int IVsSolutionEvents.OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved)
        {
            return VSConstants.S_OK;
        }

        int IVsSolutionEvents.OnBeforeCloseSolution(object pUnkReserved)
        {
            return VSConstants.S_OK;
        }

        int IVsSolutionEvents.OnBeforeUnloadProject(IVsHierarchy pRealHierarchy, IVsHierarchy pStubHierarchy)
        {
            return VSConstants.S_OK;
        }

        int IVsSolutionEvents.OnQueryCloseProject(IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel)
        {
            return VSConstants.S_OK;
        }

        // Lets the profiler veto closing the solution: pfCancel becomes 1 when ValidateSave fails,
        // and ValidateCloseSessions is consulted only after ValidateSave has passed.
        int IVsSolutionEvents.OnQueryCloseSolution(object pUnkReserved, ref int pfCancel)
        {
            pfCancel = 0;
            if (m_application != null) {
                if (!m_application.ValidateSave())
                    pfCancel = 1;
                else if (!m_application.ValidateCloseSessions())
                    pfCancel = 1;
            }

            return VSConstants.S_OK;
        }

        int IVsSolutionEvents.OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int pfCancel)
        {
            return VSConstants.S_OK;
        }

        #endregion

        #region Profiling support

        // True when the DTE debugger is in break mode; dte must already be set by Initialize.
        internal bool IsStoppedAtDbgBreak
        {
            get
            {
                EnvDTE.Debugger dbg = dte.Debugger;
                return dbg.CurrentMode == dbgDebugMode.dbgBreakMode;
            }
        }

        // True if processId is among the debugger's local processes while it is in break or run
        // mode; in any other mode the list is not examined.
        internal bool IsDebuggingProcess(int processId)
        {
            EnvDTE.Debugger dbg = dte.Debugger;
            if (dbg.CurrentMode == dbgDebugMode.dbgBreakMode ||
                dbg.CurrentMode == dbgDebugMode.dbgRunMode) 
            {
                foreach (EnvDTE.Process proc in dbg.LocalProcesses)
                {
                    if (proc.ProcessID == processId)
                        return true;
                }
            }

            return false;
        }

        // Returns the current debugged process id when stopped at a break and that process is a
        // Process2, otherwise 0.
        internal int GetCurrentDbgProcessId()
        {
            EnvDTE.Debugger dbg = dte.Debugger;
            if (dbg.CurrentMode == dbgDebugMode.dbgBreakMode) {
                Process2 proc = dbg.CurrentProcess as Process2;
                if (proc != null)
                    return proc.ProcessID;
            }

            return 0;
        }

        // Starts the program in startInfo under the Visual Studio debugger, with an engine chosen
        // from the executable's details, and returns the new process together with the launch
        // action and any temporary files. For UseProfilerDbgEngineWithHost a generated host
        // executable is started instead and receives the original path as its first argument. The
        // new process is found by comparing the debugger's processes before and after the launch,
        // and any failure ends in ProfilerException.
        internal StartedProcessInfo LaunchDebugger(ProcessStartInfo startInfo, 
            GaltaVan.Diagnostics.ProcessType processType, string options)
        {
            var dbgService = (IVsDebugger2) GetService(typeof(SVsShellDebugger));

            DbgLaunchInfo dbgLaunchInfo = GetLaunchAction(startInfo.FileName, true);
            var dbgEngineGuid = GetDbgEngineGuid(processType, dbgLaunchInfo.Action);
            string exePath = startInfo.FileName;
            string exeArgs = startInfo.Arguments ?? "";
            string[] tempPaths = null;
            // Example: for C:\app\run.exe with arguments -v, the debugger starts
            // C:\app\run.nmphost.exe with arguments "C:\app\run.exe" -v.
            if (dbgLaunchInfo.Action == DbgLaunchAction.UseProfilerDbgEngineWithHost) {
                exeArgs = "\"" + exePath + "\" " + exeArgs;
                exePath = CreateHostExe(exePath, dbgLaunchInfo.AssemblyDetails, out tempPaths);
            }

            string workingDir = startInfo.WorkingDirectory;
            // Defaults to the folder of the executable actually started; the host is created next
            // to the original, so this is the same folder.
            if (string.IsNullOrEmpty(workingDir))
                workingDir = Path.GetDirectoryName(exePath);

            Guid[] engines = new Guid[] { dbgEngineGuid };
            unsafe
            {
                // The engines array is pinned so that the raw pointer stored in pDebugEngines
                // stays valid for as long as LaunchDebugTargets2 runs inside this block.
                fixed (Guid* rgEngines = &engines[0]) {
                    VsDebugTargetInfo2 info = new VsDebugTargetInfo2();

                    info.bstrArg = exeArgs; // Commandline args
                    info.bstrCurDir = workingDir; // Working directory
                    // Built by CreateEnvironmentData as a sorted, NUL-separated block.
                    info.bstrEnv = CreateEnvironmentData(startInfo.EnvironmentVariables);
                    info.bstrExe = exePath;
                    info.bstrOptions = options;
                    info.bstrPortName = null;
                    info.bstrRemoteMachine = null;

                    // Pass this structure to the VS debugger
                    info.cbSize = (uint)Marshal.SizeOf(info);
                    info.dlo = (uint)DEBUG_LAUNCH_OPERATION.DLO_CreateProcess;
                    info.dwDebugEngineCount = (uint)engines.Length;
                    info.dwProcessId = 0;
                    info.dwReserved = 0;
                    // 0 when the assembly's PE subsystem is known; 1 when the details are missing
                    // or the subsystem is Unknown.
                    info.fSendToOutputWindow = (dbgLaunchInfo.AssemblyDetails != null && 
                        dbgLaunchInfo.AssemblyDetails.SubSystem != PESubSystem.Unknown) ? 0 : 1;
                    info.guidLaunchDebugEngine = dbgEngineGuid;
                    info.guidPortSupplier = Guid.Empty; // use default
                    info.guidProcessLanguage = GuidCSharp;

                    info.hStdError = 0;
                    info.hStdInput = 0;
                    info.LaunchFlags = 0;
                    info.pDebugEngines = new IntPtr(rgEngines);
                    info.pUnknown = null;

                    // The structure is marshalled into unmanaged memory because
                    // LaunchDebugTargets2 takes a raw pointer; DestroyStructure and FreeHGlobal
                    // below release the marshalled strings and the block itself.
                    IntPtr pDebugTargetInfo = Marshal.AllocHGlobal(Marshal.SizeOf(info));
                    Marshal.StructureToPtr(info, pDebugTargetInfo, false);

                    ProcessInfo procInfo = null;
                    int hr = VSConstants.E_FAIL;

                    try {
                        // Remember the processes already being debugged, so that the
                        // started process can be identified
                        Dictionary<int, bool> existingProcesses = new Dictionary<int, bool>();
                        foreach (EnvDTE.Process proc in dte.Debugger.DebuggedProcesses)
                            existingProcesses[proc.ProcessID] = true;

                        // Launch the process
                        hr = dbgService.LaunchDebugTargets2(1, pDebugTargetInfo);
                        if (hr == VSConstants.S_OK) {
                            int startedProcessId = 0;
                            bool found = false;
                            // Example: if processes 100 and 200 were being debugged before the
                            // launch and 100, 200 and 340 after it, the started id is 340. Two new
                            // ids, or none, raise ProfilerException, which the catch logs, leaving
                            // procInfo null.
                            foreach (EnvDTE.Process proc in dte.Debugger.DebuggedProcesses) {
                                if (!existingProcesses.ContainsKey(proc.ProcessID)) {
                                    if (found)
                                        throw new ProfilerException("Multiple started processes found.");

                                    found = true;
                                    startedProcessId = proc.ProcessID;
                                }
                            }

                            if (!found)
                                throw new ProfilerException("Failed to identify started process.");

                            procInfo = ProcessInfo.FromProcessId(startedProcessId);
                        }
                    }
                    catch (Exception x) {
                        dbgLogger.Error("Failed to launch debug target", x);
                    }

                    if (hr != VSConstants.S_OK) {
                        IVsUIShell uiShell = (IVsUIShell)GetService(typeof(IVsUIShell));
                        string error;
                        uiShell.GetErrorInfo(out error);
                    }
                    Marshal.DestroyStructure(pDebugTargetInfo, typeof(VsDebugTargetInfo2));
                    Marshal.FreeHGlobal(pDebugTargetInfo);

                    // This single check covers every failure above: a failed HRESULT, an
                    // exception, or a process that could not be identified.
                    if (procInfo == null)
                        throw new ProfilerException("Failed to launch debug target.");

                    return new StartedProcessInfo
                    {
                        LaunchAction = dbgLaunchInfo.Action,
                        ProcessInfo = procInfo,
                        TemporaryFiles = tempPaths
                    };
                }
            }
        }

        // App packages cannot be launched through this package; every call throws
        // NotSupportedException.
        internal StartedProcessInfo LaunchAppPackage(WinStoreApp app, StringDictionary environment)
        {
            throw new NotSupportedException("Cannot launch an AppPackage from VS2008/VS2010");
        }

        // Attaches the debugger to a process that is already running: 64-bit processes get the
        // standard engine and all others the profiler engine. Unlike LaunchDebugger nothing is
        // started, so no environment, working directory or temporary files are involved, and only
        // the HRESULT decides success.
        internal StartedProcessInfo AttachDebugger(ProcessInfo procInfo, 
            GaltaVan.Diagnostics.ProcessType processType)
        {
            var dbgService = (IVsDebugger2) GetService(typeof(SVsShellDebugger));

            DbgLaunchAction dbgLaunchAction = DbgLaunchAction.UseProfilerDbgEngine;
            if (procInfo.Is64Bit)
                dbgLaunchAction = DbgLaunchAction.UseStdDbgEngine;

            var dbgEngineGuid = GetDbgEngineGuid(processType, dbgLaunchAction);
            Guid[] engines = new Guid[] { dbgEngineGuid };
            unsafe
            {
                fixed (Guid* rgEngines = &engines[0])
                {
                    VsDebugTargetInfo2 info = new VsDebugTargetInfo2();

                    info.bstrArg = null; // Commandline args
                    info.bstrCurDir = null; // Working directory
                    info.bstrEnv = null;
                    // Example: process id 255 gives a leading NUL character followed by "ff".
                    info.bstrExe = "\0" + ((uint)procInfo.Id).ToString("x", CultureInfo.InvariantCulture); // Process Name + Id
                    info.bstrOptions = null;
                    info.bstrPortName = null;
                    info.bstrRemoteMachine = null;

                    // Pass this structure to the VS debugger
                    info.cbSize = (uint)Marshal.SizeOf(info);
                    info.dlo = (uint)DEBUG_LAUNCH_OPERATION.DLO_AlreadyRunning;
                    info.dwDebugEngineCount = (uint)engines.Length;
                    info.dwProcessId = (uint)procInfo.Id;
                    info.dwReserved = 0;
                    info.fSendToOutputWindow = 1;
                    info.guidLaunchDebugEngine = dbgEngineGuid;
                    info.guidPortSupplier = Guid.Empty; // use default
                    info.guidProcessLanguage = GuidCSharp;

                    info.hStdError = 0;
                    info.hStdInput = 0;
                    info.LaunchFlags = 0;
                    info.pDebugEngines = new IntPtr(rgEngines);
                    info.pUnknown = null;

                    IntPtr pDebugTargetInfo = Marshal.AllocHGlobal(Marshal.SizeOf(info));
                    Marshal.StructureToPtr(info, pDebugTargetInfo, false);

                    int hr = VSConstants.E_FAIL;

                    try {
                        // Attach to the process
                        hr = dbgService.LaunchDebugTargets2(1, pDebugTargetInfo);
                    }
                    catch (Exception x) {
                        dbgLogger.Error("Failed to launch debug target", x);
                    }

                    if (hr != VSConstants.S_OK) {
                        IVsUIShell uiShell = (IVsUIShell)GetService(typeof(IVsUIShell));
                        string error;
                        uiShell.GetErrorInfo(out error);
                    }
                    Marshal.DestroyStructure(pDebugTargetInfo, typeof(VsDebugTargetInfo2));
                    Marshal.FreeHGlobal(pDebugTargetInfo);

                    if (hr != VSConstants.S_OK)
                        throw new ProfilerException("Failed to launch debug target.");

                    return new StartedProcessInfo
                    {
                        LaunchAction = DbgLaunchAction.UseProfilerDbgEngine,
                        ProcessInfo = procInfo,
                        TemporaryFiles = null
                    };
                }
            }
        }

        // Maps a process type and launch action to a debug engine id. UseStdDbgEngine picks the
        // plain COM+ or Silverlight engine, and both profiler actions pick the matching Wrapper
        // engine. Example: Silverlight with UseProfilerDbgEngineWithHost gives
        // GuidSilverlightDbgEngineWrapper. Any other process type throws ArgumentException.
        private static Guid GetDbgEngineGuid(GaltaVan.Diagnostics.ProcessType processType, DbgLaunchAction launchAction)
        {
            Guid dbgEngineGuid;
            if (launchAction == DbgLaunchAction.UseStdDbgEngine)
            {
                switch (processType)
                {
                    case GaltaVan.Diagnostics.ProcessType.Clr:
                        dbgEngineGuid = GuidComPlusDbgEngine;
                        break;
                    case GaltaVan.Diagnostics.ProcessType.Silverlight:
                        dbgEngineGuid = GuidSilverlightDbgEngine;
                        break;
                    default:
                        throw new ArgumentException("Invalid processType", "processType");
                }
            }
            else {
                switch (processType) {
                    case GaltaVan.Diagnostics.ProcessType.Clr:
                        dbgEngineGuid = GuidComPlusDbgEngineWrapper;
                        break;
                    case GaltaVan.Diagnostics.ProcessType.Silverlight:
                        dbgEngineGuid = GuidSilverlightDbgEngineWrapper;
                        break;
                    default:
                        throw new ArgumentException("Invalid processType", "processType");
                }
            }

            return dbgEngineGuid;
        }

        // Result of GetLaunchAction: the chosen action plus the assembly details it was based on,
        // which are null when they could not be read.
        private sealed class DbgLaunchInfo
        {
            internal DbgLaunchAction Action;
            internal AssemblyDetails AssemblyDetails;
        }

        // Runs a helper tool from this assembly's folder to build <name>.nmphost.exe beside the
        // target executable, and copies the target's .config and .manifest files to matching host
        // names. Every created path is registered with TemporaryFileManager and returned in
        // temporaryFiles. Example: C:\app\run.exe with a config file yields run.nmphost.exe and
        // run.nmphost.exe.config in C:\app. A non-zero tool exit code, or any non-fatal error,
        // becomes a ProfilerException.
        private string CreateHostExe(string exePath, AssemblyDetails asmDetails, out string[] temporaryFiles)
        {
            try {
                List<string> tempFiles = new List<string>();
                string exeDir = Path.GetDirectoryName(exePath);
                string exeName = Path.GetFileNameWithoutExtension(exePath);

                Uri uri = new Uri(Assembly.GetExecutingAssembly().CodeBase, UriKind.Absolute);
                string installDir = Path.GetDirectoryName(uri.LocalPath);
                string tool;
                // Assemblies whose FrameworkVersion is ClrVersion.Version20 use the V2 variant of
                // the tool; all others use the default one.
                if (asmDetails.FrameworkVersion == ClrVersion.Version20)
                    tool = "NmpHostCreatorV2.exe";
                else
                    tool = "NmpHostCreator.exe";

                string toolArgs = "\"" + exePath + "\"";
                // For console-subsystem executables, the tool gets the extra console argument.
                if (asmDetails.SubSystem == PESubSystem.Console)
                    toolArgs += " console";

                string hostExePath = Path.Combine(exeDir,  exeName + ".nmphost.exe");
                // Registered before the tool runs, so the host path is tracked as temporary even
                // if creating it fails partway.
                TemporaryFileManager.AddTemporaryFile(hostExePath);
                tempFiles.Add(hostExePath);

                ProcessStartInfo startInfo = new ProcessStartInfo(
                    Path.Combine(installDir, tool), toolArgs);
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(startInfo)) {
                    // Blocks until the tool exits; its exit code is the only success signal that
                    // is checked.
                    proc.WaitForExit();
                    if (proc.ExitCode != 0) {
                        dbgLogger.Warn("Failed to create NmpHost executable.");
                        throw new ProfilerException("Failed to create NmpHost executable.");
                    }
                }

                if (File.Exists(exePath + ".config")) {
                    string hostConfigPath = Path.Combine(exeDir, exeName + ".nmphost.exe.config");
                    TemporaryFileManager.AddTemporaryFile(hostConfigPath);
                    // File.Copy without overwrite throws if the host config already exists, and
                    // the general catch turns that into a ProfilerException.
                    File.Copy(exePath + ".config", hostConfigPath);
                    tempFiles.Add(hostConfigPath);
                }

                if (File.Exists(exePath + ".manifest")) {
                    string hostManifestPath = Path.Combine(exeDir, exeName + ".nmphost.exe.manifest");
                    TemporaryFileManager.AddTemporaryFile(hostManifestPath);
                    File.Copy(exePath + ".manifest", hostManifestPath);
                    tempFiles.Add(hostManifestPath);
                }

                temporaryFiles = tempFiles.ToArray();

                return hostExePath;
            } catch (ProfilerException) {
                // A ProfilerException passes through unchanged, so its message is not wrapped a
                // second time.
                throw;
            } catch (Exception x) {
                if (ExceptionManager.IsFatalException(x))
                    throw;

                throw new ProfilerException("Failed to create NmpHost executable.", x);
            }
        }

        // Builds the environment block passed to the debugger. Array.Sort with two arrays reorders
        // the values along with their keys, case-insensitively by name. Each entry is written as
        // name=value followed by NUL, with one more NUL at the end. Example: b=2 and a=1 become
        // "a=1\0b=2\0\0".
        private static string CreateEnvironmentData(StringDictionary environment)
        {
            string[] keys = environment.Keys.ToArray<string>();
            string[] values = environment.Values.ToArray<string>();
            Array.Sort<string, string>(keys, values, new KeyComparer());

            StringBuilder envData = new StringBuilder();
            for (int i = 0; i < keys.Length; i++) {
                envData.Append(keys[i]);
                envData.Append('=');
                envData.Append(values[i]);
                envData.Append('\0');
            }

            envData.Append('\0');
            
            return envData.ToString();
        }

        // Compares names ordinally, ignoring case; when either name is null, Comparer.Default
        // decides, and it orders null before any other value.
        private sealed class KeyComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                if (x != null && y != null)
                    return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);

                return Comparer.Default.Compare(x, y);
            }
        }

        // Chooses how to launch filePath from its PE details. x86 images, and AnyCPU images on a
        // 32-bit OS, use the profiler engine. AnyCPU on a 64-bit OS uses the host only when
        // allowHost is set and DefaultOptions.AnyCPUAs32bit is on, and otherwise the standard
        // engine. Every other CPU type, and unreadable details, also get the standard engine.
        // Example: AnyCPU on a 64-bit OS with the option off gives UseStdDbgEngine.
        private DbgLaunchInfo GetLaunchAction(string filePath, bool allowHost)
        {
            dbgLogger.Info("GetLaunchAction for " + filePath);

            AssemblyDetails asmDetails = AssemblyDetails.FromFile(filePath, true);
            if(asmDetails != null)
            {
                dbgLogger.Info(asmDetails.CPUVersion.ToString());
            }
            else
            {
                dbgLogger.Warn("Failed to retrieve AssemblyDetails"); 
            }
            DbgLaunchAction dbgLaunchAction = DbgLaunchAction.UseStdDbgEngine;
            if (asmDetails != null) {
                switch (asmDetails.CPUVersion) {
                    case CPUVersion.AnyCPU:
                        if (ProcessInfo.Is64BitOS) {
                            // Need to transform AnyCPU to x86 in this case, to avoid
                            // launching as x64
                            bool useHost = false;
                            if (allowHost) {
                                if (m_application.DefaultOptions.AnyCPUAs32bit)
                                    useHost = true;
                            }
                            if (useHost)
                                dbgLaunchAction = DbgLaunchAction.UseProfilerDbgEngineWithHost;
                            else
                                dbgLaunchAction = DbgLaunchAction.UseStdDbgEngine;
                        } else
                            dbgLaunchAction = DbgLaunchAction.UseProfilerDbgEngine;
                        break;
                    case CPUVersion.X86:
                        dbgLaunchAction = DbgLaunchAction.UseProfilerDbgEngine;
                        break;
                    default:
                        break;
                }
            }

            dbgLogger.Info(dbgLaunchAction.ToString());

            return new DbgLaunchInfo() { 
                Action = dbgLaunchAction,
                AssemblyDetails = asmDetails
            };
        }

        #endregion
	}
}
