using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security;
using System.Text;
using System.Windows.Forms;

using System.Runtime.InteropServices;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using System.Runtime.CompilerServices;


using GaltaVan.NetMemProfiler.VsIntegration;
using EnvDTE;
using EnvDTE80;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.VsIntegration;
using GaltaVan.Profiler.VsIntegration.OutOfProc;
using GaltaVan.NetMemProfiler.Controls;
using GaltaVan.Collections;
using GaltaVan.Threading;

using TPL = System.Threading.Tasks;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
    #region Package Members

    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    ///
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides the implementation of the
    /// IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell. These attributes tell the pkgdef creation
    /// utility what data to put into .pkgdef file.
    /// </summary>
    [ProvideMenuResource(1001, 1)]
    [ProvideLoadKey("Standard", "4.6", ".NET Memory Profiler", "GaltaVan Software AB", 91)]
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [InstalledProductRegistration("#100",
    "#102", "4.6", IconResourceID = 400)] // Info on this package for Help/About
    [ProvideToolWindow(typeof(GaltaVan.NetMemProfiler.VsIntegration.ProjectsToolWindow), Style = VsDockStyle.Tabbed, Window = "3AE79031-E1BC-11D0-8F78-00A0C9110057")]
    [ProvideOptionPage(typeof(GaltaVan.NetMemProfiler.VsIntegration.CallStackSettingsDialogPage), ".NET Memory Profiler", "Call Stacks",
        100, 93, false)]
    [ProvideOptionPage(typeof(GaltaVan.NetMemProfiler.VsIntegration.DebugSymbolLocationDialogPage), ".NET Memory Profiler", "Symbol File Locations",
        100, 92, false)]
    [ProvideOptionPage(typeof(GaltaVan.NetMemProfiler.VsIntegration.GeneralOptionsDialogPage), ".NET Memory Profiler", "General (session)",
        100, 201, false)]
    [ProvideOptionPage(typeof(GaltaVan.NetMemProfiler.VsIntegration.ProfilingLevelOptionsDialogPage), ".NET Memory Profiler", "Profiling Level",
        100, 96, false)]
    [ProvideOptionPage(typeof(GaltaVan.NetMemProfiler.VsIntegration.InstanceTrackingOptionsDialogPage), ".NET Memory Profiler", "Instance Tracking",
        100, 95, false)]

    [ProvideObject(typeof(GaltaVan.NetMemProfiler.VsIntegration.DebugSymbolLocationDialogPage))]

    [ProvideObject(typeof(GaltaVan.NetMemProfiler.VsIntegration.CallStackSettingsDialogPage))]

    [ProvideObject(typeof(GaltaVan.NetMemProfiler.VsIntegration.GeneralOptionsDialogPage))]

    [ProvideObject(typeof(GaltaVan.NetMemProfiler.VsIntegration.ProfilingLevelOptionsDialogPage))]

    [ProvideObject(typeof(GaltaVan.NetMemProfiler.VsIntegration.InstanceTrackingOptionsDialogPage))]

    [ProvideObject(typeof(GaltaVan.NetMemProfiler.VsIntegration.LaunchOptionsDialogPage))]
    [ProvideObject(typeof(GaltaVan.NetMemProfiler.VsIntegration.SnapshotOptionsDialogPage))]
    [ProvideObject(typeof(GaltaVan.NetMemProfiler.VsIntegration.SessionFileOptionsDialogPage))]
    [ProvideObject(typeof(GaltaVan.NetMemProfiler.VsIntegration.RealTimeOptionsDialogPage))]
    [ProvideObject(typeof(GaltaVan.NetMemProfiler.VsIntegration.MemLeakOptionsDialogPage))]
    [ProvideObject(typeof(GaltaVan.NetMemProfiler.VsIntegration.InstanceDataCollectionOptionsDialogPage))]
    [ProvideObject(typeof(GaltaVan.NetMemProfiler.VsIntegration.ProjectProperties))]

    [ProvideAutoLoad("F1536EF8-92EC-443C-9ED7-FDADF150DA82")]
    [ProvideService(typeof(IProfilerService))]

    [ProvideEditorLogicalView("1C42B1DD-B7C3-4FC4-A89C-3620B89F7A35", "{BD32B2F9-9A5B-4B52-81F2-679E3EFF2BF4}")]
    [ProvideEditorExtension("1C42B1DD-B7C3-4FC4-A89C-3620B89F7A35", ".prfsession", 100,
        NameResourceID = 106,
        ProjectGuid = "{A2FE74E1-B743-11d0-AE1A-00A0C90FFFC3}",
        TemplateDir = "Templates",
        DefaultName = ".NET Memory Profiler Session"
        )]
    [ProvideEditorExtension("3020F44A-8468-4FE3-9645-23CE6D4CB399", ".prfproj", 1000,
            NameResourceID = 106,
            DefaultName = ".NET Memory Profiler Project"
            )]
    [ComVisible(true)]
    [Guid("EC0E1DAD-7A4C-4CCE-AB78-9A9F56FE4B43")]
    public partial class MemProfilerVSPackage : Package, IOleCommandTarget, IVsSolutionEvents,
        IVsPersistSolutionOpts
    {
        // Set by the constructor and returned by Instance, so the most recently constructed
        // package is the one exposed. It stays null until a package object has been created.
        private static MemProfilerVSPackage instance;
        // Assigned in Initialize. Several members below (IsStoppedAtDbgBreak, IsDebuggingProcess,
        // the launch methods and the build methods) dereference it without a null check, so they
        // depend on Initialize having succeeded.
        private EnvDTE.DTE dte;
        private EnvDTE.Events dteEvents;
        // Null until HookBuildEvents has attached both build handlers. A non-null value is also
        // the test that keeps the handlers from being attached a second time.
        private EnvDTE.BuildEvents dteBuildEvents;
        // Read only by GetSelectedObjects. When it is null, every selection-based lookup returns
        // an empty result instead of failing.
        private IVsMonitorSelection monitorSelection;
        private IVsSolution m_vsSolution;
        // Cookie returned when this package subscribes to solution events in Initialize.
        private uint m_solutionEventsCookie;
        private IVsSolutionBuildManager2 m_solutionBuildManager;
        private SessionEditorFactory editorFactory;
        private ProjectEditorFactory projectFactory;
        // Task source for the one build that is currently pending. BuildSolutionAsync and
        // BuildProjectAsync create it and return its Task, and the DTE build-event handlers
        // complete it and set the field back to null. Starting another build replaces the
        // reference, so only the newest caller's task is completed by the events.
        private TPL.TaskCompletionSource<BuildProjectResult> pendingBuildCompletionSource;
        // The project whose plain build is pending. OnBuildProjConfigDone matches its UniqueName
        // against the reported project name, and OnBuildDone clears it when a build or rebuild
        // action finishes.
        private EnvDTE.Project pendingProfileProject;
        // The project whose deploy is pending. It is completed only by a deploy action in
        // OnBuildDone, or failed early by OnBuildProjConfigDone.
        private EnvDTE.Project pendingDeployProfileProject;
        // True while a whole-solution build started by BuildSolutionAsync is pending. While it is
        // set, each failing project configuration only sets buildFailed, and the result is
        // reported once, when the build finishes.
        private bool pendingProfileSolution;
        // True from the start of a build until it completes or fails. QueryStatus disables the
        // launcher, attach and import commands while it is set, and IsBuilding exposes it to other
        // code.
        private bool building;
        // Failure flag for the current build. It is reset when a build starts and read in
        // OnBuildDone to choose between Success and Fail.
        private bool buildFailed;
        private VsProfilerApplication m_application;
        // Starts as an empty Version, whose Major is 0. It stays that way if the DTE version
        // string cannot be parsed, and then the test-runner toggle in Exec takes its warning
        // branch.
        private Version devEnvVersion = new Version();
        // Map from command ids in the package's own command set to the profiler's commands.
        // AssociateCommands fills it, and both QueryStatus and Exec consult it before their own
        // switch statements.
        private AssociatedCommands associatedCommands = new AssociatedCommands(GuidList.guidMemProfilerVSPackageCmdSet, null, null);

        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require
        /// any Visual Studio service because at this point the package object is created but
        /// not sited yet inside Visual Studio environment. The place to do all the other
        /// initialization is the Initialize method.
        /// </summary>
        public MemProfilerVSPackage()
        {
            // Assigned before anything that can throw, so Instance refers to this object even when
            // the rest of the constructor fails and rethrows.
            instance = this;
            try
            {
                // Must run before logging is set up, because the next call reads
                // ProfilerFolders.LogPath, which this call establishes from the executing
                // assembly.
                ProfilerFolders.Init( null, Assembly.GetExecutingAssembly() );

                ProfilerApplicationImpl.InitLogging( false, false, ProfilerFolders.LogPath );

                dbgLogger.Info( "MemProfilerVSPackage ctor" );

                // Turns off domain-wide handling in the exception manager and wires its
                // UnhandledException event to the dialog handler in this class. The logger set on
                // the next line receives whatever the manager reports.
                ExceptionManager.HandleDomainExceptions = false;
                ExceptionManager.UnhandledException += new System.Threading.ThreadExceptionEventHandler(ExceptionManager_UnhandledException);
                ExceptionManager.ExceptionLogger = dbgLogger;

                // We want to ensure that the unmanaged dlls have been properly
                // initialized. We cannot rely on default initialization, since we
                // sometimes need to run external tools that runs without the
                // path environment variables set
                NativeLibraries.Init();
                dbgLogger.Info( "MemProfilerVSPackage ctor finished" );
            }
            catch( Exception e )
            {
                // Lets the exception manager report the failure, then rethrows so the shell sees
                // that the package could not be created.
                ExceptionManager.UnexpectedException( e );
                throw;
            }
        }

        #region Statics
        // A static initializer, so it runs before the first instance is constructed and the logger
        // is ready when the constructor body starts logging.
        private static readonly ILogger dbgLogger = LoggerManager.GetLogger( "GaltaVan.NetMemProfiler.VsIntegration.MemProfilerVSPackage" );

        // Passed as the process-language GUID in every debug-target structure this class builds,
        // for launching, attaching and app-package launches alike.
        private static readonly Guid GuidCSharp = new Guid("{694DD9B6-B865-4C5B-AD85-86356E9C88DC}");
        private static readonly Guid GuidFSharp = new Guid("{AB4F38C9-B6E6-43BA-BE3B-58080B2CCCE3}");
        private static readonly Guid GuidCSharpDebugLanguage = new Guid("{3F5162F8-07C6-11D3-9053-00C04FA302A1}");

        // Two pairs of debugger engines. GetDbgEngineGuid returns one of the two non-wrapper
        // engines for the standard-engine launch action and one of the two wrapper engines for any
        // other action, choosing within each pair by managed or Silverlight process type.
        private static readonly Guid GuidComPlusDbgEngineWrapper = new Guid("{0623A076-76B1-42DB-8423-AF3CD3309504}");
        private static readonly Guid GuidSilverlightDbgEngineWrapper = new Guid("{FADAE9B7-3CD3-4E46-B61D-7EC7D665ED00}");
        private static readonly Guid GuidComPlusDbgEngine = new Guid("{449EC4CC-30D2-4032-9256-EE18EB41B62B}");
        private static readonly Guid GuidSilverlightDbgEngine = new Guid("{032F4B8C-7045-4B24-ACCF-D08C9DA108FE}");
        #endregion

        // Looks up a non-public static method of ProfilerApplicationCore by its literal name and
        // invokes it with no arguments only when the lookup finds it. Any exception is swallowed,
        // so package initialization goes on either way. Initialize calls this before it creates
        // the profiler application.
        private static void InitializeProfiler()
        {
            try
            {
                System.Reflection.MethodInfo m = typeof( ProfilerApplicationCore ).GetMethod( "WfLoY6JZ65iVx0tPFdOg",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static );
                if( m != null )
                {
                    m.Invoke( null, null );
                }
            }
            catch( Exception )
            {
                // Inaccesible due to protection level. Ignore.
            }
        }

        // Needs m_application and its ViewModel, so Initialize calls it only after the application
        // has been created. Some bindings go directly into the map and others go through the
        // AssociateCommand helper; both write to the same associatedCommands instance.
        private void AssociateCommands()
        {
            AssociatedCommands cmds = this.associatedCommands;
            VsProfilerApplicationViewModel vm = m_application.ViewModel;

            // The snapshot commands are bound to shared ProfilerCommands objects, while the
            // session, start and debug commands below come from the application's view model.
            cmds.AssociateCommand( (int) PkgCmdIDList.cmdidCollectSnapshot, ProfilerCommands.CollectSnapshot);
            cmds.AssociateCommand( (int)PkgCmdIDList.cmdidCollectGen0Snapshot, ProfilerCommands.CollectGen0Snapshot);
            cmds.AssociateCommand( (int)PkgCmdIDList.cmdidCollectPeakSnapshot, ProfilerCommands.CollectPeakSnapshot);

            cmds.AssociateCommand( (int)PkgCmdIDList.cmdidStartNewSession, vm.NewSessionCommand );
            cmds.AssociateCommand( (int)PkgCmdIDList.cmdidClearSession, vm.ClearSessionCommand );

            // The start and debug commands bind the view model's command-data members rather than
            // plain commands. Exec initializes the application before running any mapped command.
            cmds.AssociateCommand( (int)PkgCmdIDList.cmdidStartVsProject, vm.StartVsProjectCommandData );
            cmds.AssociateCommand( (int)PkgCmdIDList.cmdidDebugVsProject, vm.DebugVsProjectCommandData );
            cmds.AssociateCommand( (int)PkgCmdIDList.cmdidStartSelectedVsProject, vm.StartSelectedVsProjectCommandData );
            cmds.AssociateCommand( (int)PkgCmdIDList.cmdidDebugSelectedVsProject, vm.DebugSelectedVsProjectCommandData );
            cmds.AssociateCommand( (int)PkgCmdIDList.cmdidStartSelectedVsWebProject, vm.StartSelectedVsWebProjectCommandData );
            cmds.AssociateCommand( (int)PkgCmdIDList.cmdidDebugSelectedVsWebProject, vm.DebugSelectedVsWebProjectCommandData );

            // The duplicate detection commands belong to each session view: its EditorPane2 answers
            // them.

            this.AssociateCommand(PkgCmdIDList.cmdidCopyAll, ProfilerCommands.CopyAll);
            this.AssociateCommand(PkgCmdIDList.cmdidColumnChooser, ProfilerCommands.ColumnChooser);

            this.AssociateCommand(PkgCmdIDList.cmdidResetLayout, vm.ResetLayoutCommand);

            this.AssociateCommand(PkgCmdIDList.cmdidShowIgnoredIssues, vm.ShowIgnoredIssuesCommand);
            cmds.AssociateCommand( (int)PkgCmdIDList.cmdidSettings, vm.OptionsCommand );
        }

        // Casts the uint id to int the same way QueryStatus and Exec do when they build a
        // CommandID. That shared cast is what lets lookups find the commands stored here.
        private void AssociateCommand(uint cmdId, System.Windows.Input.ICommand cmd)
        {
            this.associatedCommands.AssociateCommand((int)cmdId, cmd);
        }

        // Shows the exception in a modal window on whatever thread raised the event, and blocks
        // that thread until the window is closed.
        private void ExceptionManager_UnhandledException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            new ExceptionWindow( e.Exception, null ).ShowDialog();
        }

        #region IOleCommandTarget Members

        /// <summary>
        /// The status command is used to set wether or not a menuitem should be shown
        /// or not shown.
        /// </summary>
        int IOleCommandTarget.QueryStatus(ref Guid guidCmdGroup, uint cmds,
            OLECMD[] prgCmds, IntPtr pCmdText)
        {
            dbgLogger.Debug("Entering QueryStatus");
            // m_application is null before Initialize has created it, or after Initialize failed.
            // In that case the query returns S_FALSE and leaves prgCmds untouched.
            if (this.m_application == null)
            {
                dbgLogger.Error("m_application is null in QueryStatus");
                return VSConstants.S_FALSE;
            }

            // Only single-command queries are handled. A batch of several commands gets
            // E_UNEXPECTED and no flags.
            if (cmds != 1)
            {
                //Command Set Contains multiple commands. Only one expected
                dbgLogger.Error("Multiple commands");
                return VSConstants.E_UNEXPECTED;
            }

            if (prgCmds == null)
            {
                dbgLogger.Error("NULL argument");
                return VSConstants.E_UNEXPECTED;
            }

            dbgLogger.Debug(string.Format(
                            "Query command: cmdGroup={0}, cmdId={1}",
                            guidCmdGroup, prgCmds[0].cmdID));
            try
            {
                int hr = VSConstants.S_OK;
                OLECMDF olecmdf = (OLECMDF)0;
                /// check which command should be shown and
                /// set the corresponding flags
                uint cmdId = prgCmds[0].cmdID;
                // The unchecked cast matches how ids were stored in associatedCommands, so the
                // lookup below uses the same key form.
                CommandID cmdID = new CommandID(guidCmdGroup, unchecked((int)cmdId));

                GaltaVan.Mvvm.NewCommandData cmdData;
                // A null result means the command is not in the map. A non-null result carries its
                // can-execute state together with the command data, the flags are computed from
                // those, and the switch below is skipped entirely, so mapped commands take
                // precedence over any case with the same id.
                bool? queryAssociatedCmd = associatedCommands.UpdateCommand(cmdID, out cmdData);
                if (queryAssociatedCmd != null)
                {
                    olecmdf = UpdateCommandFlags(queryAssociatedCmd.Value, cmdData);
                    prgCmds[0].cmdf = (uint)olecmdf;
                    return VSConstants.S_OK;
                }

                if (guidCmdGroup == GuidList.guidMemProfilerVSPackageCmdSet)
                {
                    // Compares the edition enum by its numeric value. Editions below Professional
                    // get several commands hidden, not merely disabled.
                    bool canConfigure = (int)ProfilerSettings.Edition >= (int)ProfilerEdition.Professional;
                    bool isWin2000 = ProfilerSettings.IsWin2000;
                    switch (cmdId)
                    {
                        case PkgCmdIDList.cmdidLauncher:
                        case PkgCmdIDList.cmdidAspLauncher:
                        case PkgCmdIDList.cmdidServiceLauncher:
                        {
                            // Launcher commands are always reported as supported, but they are
                            // enabled only while no build is pending, so a profiling wizard cannot
                            // be started in the middle of a build.
                            olecmdf |= OLECMDF.OLECMDF_SUPPORTED;
                            if( !this.building )
                            {
                                olecmdf |= OLECMDF.OLECMDF_ENABLED;
                            }
                            hr = VSConstants.S_OK;
                            break;
                        }
                        case PkgCmdIDList.cmdidStartNewSession:
                        {
                            olecmdf |= OLECMDF.OLECMDF_SUPPORTED;
                            if( !this.building )
                            {
                                olecmdf |= OLECMDF.OLECMDF_ENABLED;
                            }
                            hr = VSConstants.S_OK;
                            break;
                        }
                        case PkgCmdIDList.cmdidWpfBrowserLauncher:
                        {
                            olecmdf |= OLECMDF.OLECMDF_SUPPORTED;
                            // Looks for the WPF presentation host on every status query. An empty
                            // result leaves the command visible but disabled.
                            if( !this.building && (WpfBrowserHelper.RetrieveWpfPresentationHost().Length > 0 ) )
                            {
                                olecmdf |= OLECMDF.OLECMDF_ENABLED;
                            }
                            hr = VSConstants.S_OK;
                            break;
                        }
                        case PkgCmdIDList.cmdidSilverlight:
                        {
                            olecmdf |= OLECMDF.OLECMDF_SUPPORTED;
                            if( !this.building && m_application.CanProfileSilverlight )
                            {
                                olecmdf |= OLECMDF.OLECMDF_ENABLED;
                            }
                            hr = VSConstants.S_OK;
                            break;
                        }
                        case PkgCmdIDList.cmdidWinStore:
                        {
                            olecmdf |= OLECMDF.OLECMDF_SUPPORTED;
                            if( !this.building && m_application.CanProfileWinStore )
                            {
                                olecmdf |= OLECMDF.OLECMDF_ENABLED;
                            }
                            hr = VSConstants.S_OK;
                            break;
                        }
                        case PkgCmdIDList.cmdidAttachToProcess:
                        {
                            olecmdf |= OLECMDF.OLECMDF_SUPPORTED;
                            // Three outcomes: hidden below Professional; visible but disabled
                            // while building or on Windows 2000; enabled otherwise.
                            if( !canConfigure )
                            {
                                olecmdf |= OLECMDF.OLECMDF_INVISIBLE;
                            }
                            else if( this.building )
                            {
                                // Do nothing
                            }
                            else if( (cmdId == PkgCmdIDList.cmdidAttachToProcess)
                                && isWin2000 )
                            {
                                // Do nothing
                            }
                            else
                            {
                                olecmdf |= OLECMDF.OLECMDF_ENABLED;
                            }
                            hr = VSConstants.S_OK;
                            break;
                        }

                        case PkgCmdIDList.cmdidTestRunner:
                        {
                            olecmdf |= OLECMDF.OLECMDF_SUPPORTED;

                            // Before the application is initialized, the command stays enabled
                            // whatever the edition; Exec then initializes and checks the edition.
                            // After initialization it is enabled only for Enterprise. The latched
                            // state mirrors whether tests currently run under the profiler, and
                            // building has no effect on it.
                            if( !m_application.IsInitialized || ProfilerSettings.Edition == ProfilerEdition.Enterprise )
                            {
                                olecmdf |= OLECMDF.OLECMDF_ENABLED;
                            }
                            if( m_application.RunTestsUnderProfiler )
                            {
                                olecmdf |= OLECMDF.OLECMDF_LATCHED;
                            }
                            hr = VSConstants.S_OK;
                            break;
                        }
                        case PkgCmdIDList.cmdidImportMemoryDump:
                        {
                            olecmdf |= OLECMDF.OLECMDF_SUPPORTED;

                            // Hidden below Professional, disabled while building, otherwise
                            // enabled, which is the same pattern as the attach command without the
                            // Windows 2000 check.
                            if( !canConfigure )
                            {
                                olecmdf |= OLECMDF.OLECMDF_INVISIBLE;
                            }
                            else if( this.building )
                            {
                                // Do nothing
                            }
                            else
                            {
                                olecmdf |= OLECMDF.OLECMDF_ENABLED;
                            }

                            hr = VSConstants.S_OK;
                            break;
                        }
                        case PkgCmdIDList.cmdidOpenProject:
                        case PkgCmdIDList.cmdidNewProject:
                        {
                            olecmdf |= OLECMDF.OLECMDF_SUPPORTED;

                            if( !canConfigure )
                            {
                                olecmdf |= OLECMDF.OLECMDF_INVISIBLE;
                            }
                            else
                            {
                                olecmdf |= OLECMDF.OLECMDF_ENABLED;
                            }

                            hr = VSConstants.S_OK;
                            break;
                        }
                        case (PkgCmdIDList.cmdidSaveProject):
                        {
                            olecmdf |= OLECMDF.OLECMDF_SUPPORTED;

                            if( !canConfigure )
                            {
                                olecmdf |= OLECMDF.OLECMDF_INVISIBLE;
                            }
                            else
                            {
                                // Enabled only when exactly one object is selected in the
                                // Properties window, that object wraps a profiler project, and the
                                // project has unsaved changes. hr keeps its initial S_OK.
                                ProfilerProject project = this.GetSelectedProfilerProject();
                                if( project != null && project.IsModified )
                                {
                                    olecmdf |= OLECMDF.OLECMDF_ENABLED;
                                }
                            }
                            break;
                        }
                        case (PkgCmdIDList.cmdidSaveProjectAs):
                        {
                            olecmdf |= OLECMDF.OLECMDF_SUPPORTED;

                            if( !canConfigure )
                            {
                                olecmdf |= OLECMDF.OLECMDF_INVISIBLE;
                            }
                            else if( this.GetSelectedProfilerProject() != null )
                            {
                                olecmdf |= OLECMDF.OLECMDF_ENABLED;
                            }
                            break;
                        }
                        case PkgCmdIDList.IDC_START_PROJECT_ACTICE:
                        {
                            // Starting the active profiler project is the UICommand that the
                            // application binds at the top level.
                            using( GaltaVan.UI.CommandUpdater updater = GaltaVan.UI.UICommandManager.UpdateCommand( VsUiCommand.StartProjectActive, null, null ) )
                            {
                                // Assigns the flags instead of combining them, so this case's
                                // status comes entirely from the UI command updater plus the
                                // invisible flag. The using block disposes the updater before the
                                // flags are written out.
                                olecmdf = UpdateCommandFlags( updater.Enabled, null );
                                if( !updater.Visible )
                                {
                                    olecmdf |= OLECMDF.OLECMDF_INVISIBLE;
                                }
                            }
                            break;
                        }
                        case (PkgCmdIDList.cmdidShowProjectsWindow):
                        {
                            olecmdf |= OLECMDF.OLECMDF_SUPPORTED;

                            if( !canConfigure )
                            {
                                olecmdf |= OLECMDF.OLECMDF_INVISIBLE;
                            }
                            else
                            {
                                olecmdf |= OLECMDF.OLECMDF_ENABLED;
                            }
                            break;
                        }
                        default:
                        {
                            // An id in the package's own group that no case handles returns a
                            // failure HRESULT with no flags set.
                            hr = unchecked((int)0x80040100);
                            break;
                        }
                    }
                }
                else
                {
                    // A group GUID other than the package's command set gets a different failure
                    // HRESULT. This branch is reached only when the command was not found in
                    // associatedCommands.
                    hr = unchecked((int)0x80040104);
                }

                // Written for every path through the switch, so the failure branches report zero
                // flags.
                prgCmds[0].cmdf = (uint)olecmdf;
                return hr;
            }
            catch (Exception ex)
            {
                // Fatal exceptions propagate. Any other exception is logged, the command's flags
                // are cleared so the shell sees none set, and the call still reports S_OK.
                if (ExceptionManager.IsFatalException(ex))
                {
                    throw;
                }
                dbgLogger.Warn("Exception caught in QueryStatus", ex);
                prgCmds[0].cmdf = 0;
                return VSConstants.S_OK;
            }
        }

        // Evaluates CanExecute with the command data's own parameter, then builds the flags
        // through the static overload.
        private OLECMDF UpdateCommandFlags( GaltaVan.Mvvm.NewCommandData cmdData)
        {
            bool canExecute = cmdData.Command.CanExecute(cmdData.CommandParameter);
            return UpdateCommandFlags(canExecute, cmdData);
        }

        // Worked example: canExecute true, visible data that is a CheckCommandData with IsChecked
        // true gives SUPPORTED|ENABLED|LATCHED. canExecute false with null data gives SUPPORTED
        // only. With null data the invisible and latched checks are both skipped, which is how the
        // start-active-project case calls it.
        internal static OLECMDF UpdateCommandFlags( bool canExecute, GaltaVan.Mvvm.NewCommandData cmdData )
        {
            OLECMDF olecmdf = OLECMDF.OLECMDF_SUPPORTED;

            if( canExecute )
            {
                olecmdf |= OLECMDF.OLECMDF_ENABLED;
            }

            if (cmdData != null)
            {
                if (!cmdData.Visible)
                {
                    olecmdf |= OLECMDF.OLECMDF_INVISIBLE;
                }

            }

            // The as cast yields null both for null data and for data that is not a check command,
            // so only check commands can be latched.
            GaltaVan.Mvvm.CheckCommandData checkCommand = cmdData as GaltaVan.Mvvm.CheckCommandData;
            if (checkCommand != null)
            {
                if (checkCommand.IsChecked)
                {
                    olecmdf |= OLECMDF.OLECMDF_LATCHED;
                }
            }

            return olecmdf;
        }

        /// <summary>
        /// This executes a command in response to one of the menu items.
        /// </summary>
        int IOleCommandTarget.Exec(ref Guid guidCmdGroup, uint cmdID, uint nCmdexecopt,
            IntPtr pvaIn, IntPtr pvaOut)
        {
            // The log scope wraps the whole call and is disposed on every return path, including
            // the early returns below.
            using( var scope = Logger.LogScope(dbgLogger, string.Format("Exec( cmdGroup={0}, cmdId={1})", guidCmdGroup, cmdID)) )
            {
                // As in QueryStatus, nothing runs until Initialize has created the application.
                if (this.m_application == null)
                {
                    dbgLogger.Error("m_application is null in Exec");
                    return VSConstants.S_FALSE;
                }

                int retval = VSConstants.S_OK;
                try
                {
                    CommandID cmdID2 = new CommandID(guidCmdGroup, unchecked((int)cmdID));
                    // The application is initialized lazily, and only for commands found in the
                    // map. If initialization fails, the command is not executed and a failure
                    // HRESULT is returned.
                    if (this.associatedCommands.Contains(cmdID2))
                    {
                        // Only initialize the application if it's one of the ViewModels commands
                        if( !m_application.DoInitialize() )
                        {
                            return unchecked((int)0x80040100);
                        }
                    }
                    // Returns true when the map held and ran the command. Otherwise control falls
                    // through to the package's own switch.
                    if( this.associatedCommands.ExecuteCommand(cmdID2) )
                    {
                        return VSConstants.S_OK;
                    }
                    else if (guidCmdGroup == GuidList.guidMemProfilerVSPackageCmdSet)
                    {
                        switch (cmdID)
                        {
                            // Each launcher initializes the application first and quietly breaks,
                            // leaving retval at S_OK, when that fails. The wizard task is not
                            // awaited, so Exec returns before the wizard has finished.
                            case PkgCmdIDList.cmdidLauncher:
                            {
                                if( !m_application.DoInitialize() )
                                {
                                    break;
                                }
                                m_application.StartProfilingWizardAsync(null, ProfilingType.Application, "Profile Application").Forget();
                                break;
                            }
                            case PkgCmdIDList.cmdidAspLauncher:
                            {
                                if( !m_application.DoInitialize() )
                                {
                                    break;
                                }
                                m_application.StartProfilingWizardAsync(null, ProfilingType.IIS, "Profile ASP.NET").Forget();
                                break;
                            }
                            case PkgCmdIDList.cmdidServiceLauncher:
                            {
                                if( !m_application.DoInitialize() )
                                {
                                    break;
                                }
                                m_application.StartProfilingWizardAsync(null, ProfilingType.Service, "Profile Windows Service").Forget();
                                break;
                            }
                            case PkgCmdIDList.cmdidWpfBrowserLauncher:
                            {
                                if (!m_application.DoInitialize())
                                {
                                    break;
                                }
                                // Checks for the presentation host again because QueryStatus may
                                // have run while the host was still present. If the host is gone
                                // nothing happens and S_OK is still returned.
                                if( WpfBrowserHelper.RetrieveWpfPresentationHost().Length > 0 )
                                {
                                    m_application.StartProfilingWizardAsync(null, ProfilingType.WpfBrowserApplication, "Profile WPF Browser Application").Forget();
                                }
                                break;
                            }
                            case PkgCmdIDList.cmdidTestRunner:
                            {
                                // Requires both initialization and the Enterprise check. For shell
                                // major version 11 or above, this flips the flag that QueryStatus
                                // shows as latched; for older shells it only shows a warning and
                                // leaves the flag unchanged.
                                if( !m_application.DoInitialize() || !m_application.ValidateEnterprise() )
                                {
                                    break;
                                }
                                if( this.DevEnvVersion.Major >= 11 )
                                {
                                    m_application.SetRunTestsUnderProfiler( !m_application.RunTestsUnderProfiler );
                                }
                                else
                                {
                                    m_application.DialogServices.ShowMessage(
                                        "Tests cannot be run under the profiler in Visual Studio 2010.", ".NET Memory Profiler",
                                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning
                                        );
                                }
                                break;
                            }
                            case PkgCmdIDList.cmdidStartNewSession:
                            {
                                if( !m_application.DoInitialize() )
                                {
                                    break;
                                }
                                m_application.StartProfilingWizardAsync(null, ProfilingType.None).Forget();
                                break;
                            }
                            case PkgCmdIDList.cmdidSilverlight:
                            {
                                // When Silverlight profiling is unavailable this case does nothing
                                // at all. The Windows Store case below shows a message in the same
                                // situation instead.
                                if (!m_application.DoInitialize() || !m_application.CanProfileSilverlight)
                                {
                                    break;
                                }
                                m_application.StartProfilingWizardAsync(null, ProfilingType.Silverlight, "Profile Silverlight Application").Forget();
                                break;
                            }
                            case PkgCmdIDList.cmdidWinStore:
                            {
                                if (!m_application.DoInitialize())
                                {
                                    break;
                                }
                                if( m_application.CanProfileWinStore )
                                {
                                    m_application.StartProfilingWizardAsync(null, ProfilingType.WinStoreApp, "Profile Windows App").Forget();
                                }
                                else
                                {
                                    m_application.DialogServices.ShowMessage( "Windows Store app profiling is not available.", ".NET Memory Profiler",
                                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information );
                                }
                                break;
                            }
                            case PkgCmdIDList.cmdidAttachToProcess:
                            {
                                // Attach, dump import and the open and new project commands all
                                // follow the same gate: initialize first, then require
                                // Professional, and break silently if either step fails.
                                if (!m_application.DoInitialize() || !m_application.ValidateProfessional())
                                {
                                    break;
                                }
                                m_application.StartProfilingWizardAsync(null, ProfilingType.Attach).Forget();
                                break;
                            }
                            case PkgCmdIDList.cmdidImportMemoryDump:
                            {
                                if (!m_application.DoInitialize() || !m_application.ValidateProfessional())
                                {
                                    break;
                                }
                                m_application.StartProfilingWizardAsync(null, ProfilingType.MemoryDumpImport).Forget();
                                break;
                            }
                            case PkgCmdIDList.cmdidOpenProject:
                            {
                                if (!m_application.DoInitialize() || !m_application.ValidateProfessional())
                                {
                                    break;
                                }
                                m_application.BrowseAndOpenProject();
                                break;
                            }
                            case PkgCmdIDList.cmdidNewProject:
                            {
                                if (!m_application.DoInitialize() || !m_application.ValidateProfessional())
                                {
                                    break;
                                }
                                m_application.RunProjectWizard();
                                break;
                            }
                            case PkgCmdIDList.cmdidSaveProject:
                            {
                                // Validates the edition without initializing the application, then
                                // saves to the project's existing FilePath. Having no selected
                                // profiler project is not an error.
                                if (!m_application.ValidateProfessional())
                                {
                                    break;
                                }
                                ProfilerProject project = this.GetSelectedProfilerProject();
                                if( project == null )
                                {
                                    break;
                                }
                                project.Save(project.FilePath);
                                break;
                            }
                            case PkgCmdIDList.cmdidSaveProjectAs:
                            {
                                if (!m_application.ValidateProfessional())
                                {
                                    break;
                                }
                                ProfilerProject project = this.GetSelectedProfilerProject();
                                if( project == null )
                                {
                                    break;
                                }
                                m_application.SaveProjectAs(project);
                                break;
                            }
                            case PkgCmdIDList.IDC_START_PROJECT_ACTICE:
                            {
                                // Runs through the UI command manager with no initialization or
                                // edition check here, matching the status query above, which also
                                // comes only from that manager.
                                GaltaVan.UI.UICommandManager.InvokeCommand( VsUiCommand.StartProjectActive, null, null, null );
                                break;
                            }
                            case PkgCmdIDList.cmdidShowProjectsWindow:
                            {
                                if (!m_application.ValidateProfessional())
                                {
                                    break;
                                }
                                m_application.ShowProjectsWindow();
                                break;
                            }
                            default:
                            {
                                retval = unchecked((int)0x80040100);
                                break;
                            }
                        }
                    }
                    else
                    {
                        retval = unchecked((int)0x80040104);
                    }
                }
                catch( Exception ex )
                {
                    // Logs with the invariant culture. ExceptionManager.UnexpectedException
                    // decides whether the exception is rethrown; when it is not, the shell
                    // receives E_FAIL.
                    dbgLogger.Error( string.Format( CultureInfo.InvariantCulture,
                        "Failed to execute command '{0}:{1}'", guidCmdGroup, cmdID ),
                        ex );

                    if( ExceptionManager.UnexpectedException( ex ) )
                    {
                        throw;
                    }
                    retval = VSConstants.E_FAIL;
                }

                return retval;
            }
        }
        #endregion


        #region IVsSolutionEvents Members
        int IVsSolutionEvents.OnAfterCloseSolution(Object pUnkReserved)
        {
            if (m_application != null)
            {
                // Every profiler project the application has loaded is unloaded when the solution
                // closes, because the list of projects belongs to the solution's user options.
                ProfilerProject[] projects = m_application.GetLoadedProjects();
                foreach (ProfilerProject project in projects)
                {
                    m_application.UnloadProject(project);
                }
            }
            return 0;
        }

        int IVsSolutionEvents.OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy)
        {
            return 0;
        }

        int IVsSolutionEvents.OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded)
        {
            return 0;
        }

        int IVsSolutionEvents.OnAfterOpenSolution(Object pUnkReserved, int fNewSolution)
        {
            return 0;
        }

        int IVsSolutionEvents.OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved)
        {
            return 0;
        }

        int IVsSolutionEvents.OnBeforeCloseSolution(Object pUnkReserved)
        {
            return 0;
        }

        int IVsSolutionEvents.OnBeforeUnloadProject(IVsHierarchy pRealHierarchy, IVsHierarchy pStubHierarchy)
        {
            return 0;
        }

        int IVsSolutionEvents.OnQueryCloseProject(IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel)
        {
            return 0;
        }

        // Prompts to end active sessions first and offers to save projects only when the user
        // agreed to that. Refusing either prompt sets pfCancel to 1, which vetoes the close. The
        // method returns 0 in every case.
        int IVsSolutionEvents.OnQueryCloseSolution(Object pUnkReserved, ref int pfCancel)
        {
            pfCancel = 0;
            if( this.m_application != null )
            {
                // We must check for stopping sessions
                if( !m_application.PromptEndActiveSessions() )
                {
                    pfCancel = 1;
                }
                else if( !m_application.PromptSaveProjects())
                {
                    pfCancel = 1;
                }
            }
            return 0;
        }

        int IVsSolutionEvents.OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int pfCancel)
        {
            return 0;
        }

        #endregion

        #region DTE hooks
        // True only while the debugger is stopped in break mode.
        internal bool IsStoppedAtDbgBreak
        {
            get
            {
                return this.dte.Debugger.CurrentMode == dbgDebugMode.dbgBreakMode;
            }
        }

        // Only break and run modes are checked. In design mode it returns false without looking at
        // the process list.
        internal bool IsDebuggingProcess(int processId)
        {
            EnvDTE.Debugger dbgEng = this.dte.Debugger;
            if (dbgEng.CurrentMode == dbgDebugMode.dbgBreakMode
                || dbgEng.CurrentMode == dbgDebugMode.dbgRunMode)
            {
                foreach (EnvDTE.Process process in dbgEng.DebuggedProcesses)
                {
                    if (process.ProcessID == processId)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        // Returns 0 both when the debugger is not in break mode and when the current process is
        // not a Process2.
        internal int GetCurrentDbgProcessId()
        {
            EnvDTE.Debugger dbgEng = this.dte.Debugger;
            if( dbgEng.CurrentMode == dbgDebugMode.dbgBreakMode )
            {
                EnvDTE80.Process2 p = dbgEng.CurrentProcess as EnvDTE80.Process2;
                if( p != null )
                {
                    return p.ProcessID;
                }
            }

            return 0;
        }

        // Picks a launch action from the target's PE header, then chooses an engine for that
        // action. For the host action the target is swapped: with FileName C:\app\My.exe and
        // Arguments -x, the arguments become "C:\app\My.exe" -x with the path quoted, and the
        // executable becomes the generated C:\app\My.nmphost.exe. The host files go into
        // temporaryFiles for the caller.
        internal unsafe StartedProcessInfo LaunchDebugger(
                ProcessStartInfo startInfo, ProcessType processType, string options )
        {
            IVsDebugger2 debugger = (IVsDebugger2)this.GetService( typeof( SVsShellDebugger ));

            DbgLaunchInfo dbgLaunchInfo = this.GetLaunchAction(startInfo.FileName, true);

            Guid debugEngineGuid = this.GetDbgEngineGuid(
                processType,
                dbgLaunchInfo.Action
                );

            string filePath = startInfo.FileName;
            string args = startInfo.Arguments ?? "";

            string[] temporaryFiles = null;
            if (dbgLaunchInfo.Action == DbgLaunchAction.UseProfilerDbgEngineWithHost)
            {
                args = "\"" + filePath + "\" " + args;
                filePath = this.CreateHostExe(filePath, dbgLaunchInfo.AssemblyDetails, out temporaryFiles);
            }

            string workingDir = startInfo.WorkingDirectory;
            // An empty working directory falls back to the folder of the file actually launched.
            // That is also the original executable's folder, because the host is generated next to
            // it.
            if (string.IsNullOrEmpty(workingDir))
            {
                workingDir = Path.GetDirectoryName(filePath);
            }
            Guid[] debugEngineGuids = new Guid[] { debugEngineGuid };
            // Pins the one-element engine array so that the raw pointer stored in pDebugEngines
            // stays valid while the debugger reads the structure.
            fixed (Guid* debugEnginePtr = &debugEngineGuids[0])
            {
                VsDebugTargetInfo2 dbgInfo = new VsDebugTargetInfo2();

                dbgInfo.bstrArg = args;
                dbgInfo.bstrCurDir = workingDir;
                // The environment is passed as a NUL-separated block built by
                // CreateEnvironmentData.
                dbgInfo.bstrEnv = MemProfilerVSPackage.CreateEnvironmentData( startInfo.EnvironmentVariables );
                dbgInfo.bstrExe = filePath;
                dbgInfo.bstrOptions = options;
                dbgInfo.bstrPortName = null;
                dbgInfo.bstrRemoteMachine = null;
                dbgInfo.cbSize = (uint)Marshal.SizeOf(dbgInfo);

                dbgInfo.dlo = (uint)DEBUG_LAUNCH_OPERATION.DLO_CreateProcess;
                dbgInfo.dwDebugEngineCount = (uint)debugEngineGuids.Length;
                dbgInfo.dwProcessId = 0;

                dbgInfo.dwReserved = 0;

                // Output is sent to the Output window only for Windows-subsystem executables.
                dbgInfo.fSendToOutputWindow = dbgLaunchInfo.AssemblyDetails.SubSystem == PESubSystem.Windows;
                dbgInfo.guidLaunchDebugEngine = debugEngineGuid;
                dbgInfo.guidPortSupplier = Guid.Empty;
                dbgInfo.guidProcessLanguage = GuidCSharp;
                dbgInfo.hStdError = IntPtr.Zero;
                dbgInfo.hStdInput = IntPtr.Zero;
                dbgInfo.LaunchFlags = 0;
                dbgInfo.pDebugEngines = new IntPtr(debugEnginePtr);
                dbgInfo.pUnknown = null;

                // StructureToPtr copies the structure into unmanaged memory and allocates native
                // strings for its string fields. DestroyStructure frees those strings and must run
                // before FreeHGlobal releases the block itself.
                IntPtr dbgInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(dbgInfo));
                Marshal.StructureToPtr(dbgInfo, dbgInfoPtr, false);
                ProcessInfo procInfo = null;
                // Starts as a failing HRESULT, so if the launch call is never reached, the error
                // branch below still runs.
                int hr = unchecked((int)0x80004005);

                try
                {
                    // Ensure that no other processes are being debugged.
                    // Works around a strange Exit code -1 issue that was
                    // caused by debugging a process when any other process
                    // was already being debugged.
                    Dictionary<int, bool> oldDebuggedProcesses = new Dictionary<int, bool>();
                    foreach (EnvDTE.Process debuggedProcess in this.dte.Debugger.DebuggedProcesses)
                    {
                        oldDebuggedProcesses[debuggedProcess.ProcessID] = true;
                    }

                    hr = debugger.LaunchDebugTargets2(1, dbgInfoPtr); // This will start at main breakpoint
                    if (hr == VSConstants.S_OK)
                    {

                        Processes debuggedProcesses = this.dte.Debugger.DebuggedProcesses;
                        int newProcessId = 0;
                        bool foundNewProcessId = false;
                        foreach (EnvDTE.Process debuggedProcess in debuggedProcesses)
                        {
                            if (!oldDebuggedProcesses.ContainsKey(debuggedProcess.ProcessID))
                            {
                                if (!foundNewProcessId)
                                {
                                    foundNewProcessId = true;
                                    newProcessId = debuggedProcess.ProcessID;
                                }
                                else
                                {
                                    throw new ProfilerException("Multiple started processes found.");
                                }
                            }
                        }

                        if (foundNewProcessId)
                        {
                            // Any exception from the process search is logged by the catch below,
                            // which leaves procInfo null even though hr is already S_OK.
                            procInfo = ProcessInfo.FromProcessId(newProcessId);
                        }
                        else
                        {
                            throw new ProfilerException("Failed to identify started process.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    dbgLogger.Error("Failed to launch debug target", ex);
                }

                if (hr != VSConstants.S_OK)
                {
                    string msg;
                    IVsUIShell ui = (IVsUIShell)GetService(typeof(IVsUIShell));
                    ui.GetErrorInfo(out msg);
                }


                Marshal.DestroyStructure(dbgInfoPtr, typeof(VsDebugTargetInfo2));
                Marshal.FreeHGlobal(dbgInfoPtr);

                // A null procInfo covers both a failed launch and an unidentified process. The
                // unmanaged block has already been freed at this point, so only the exception
                // remains.
                if (procInfo == null)
                {
                    throw new ProfilerException("Failed to launch debug target.");
                }

                // Carries the launch action so the caller can tell whether a host executable was
                // used. TemporaryFiles is null unless the host action created files.
                return new StartedProcessInfo()
                {
                    LaunchAction = dbgLaunchInfo.Action,
                    ProcessInfo = procInfo,
                    TemporaryFiles = temporaryFiles
                };
            }
        }

        // Launches an app package by its package moniker and user-model id through the newer
        // debugger interface. The launch action is computed with hosting disallowed, so the result
        // is never the host action, and the engine is chosen for a managed process.
        internal unsafe StartedProcessInfo LaunchAppPackage( GaltaVan.Profiler.WinStoreApp app, System.Collections.Specialized.StringDictionary environment )
        {
            try
            {
                IVsDebugger4 debugger = (IVsDebugger4)this.GetService( typeof( SVsShellDebugger ) );

                DbgLaunchInfo dbgLaunchInfo = this.GetLaunchAction( app.ExecutablePath, false );

                Guid debugEngineGuid = this.GetDbgEngineGuid(
                    ProcessType.Managed,
                    dbgLaunchInfo.Action
                    );

                // Pinned for the same reason as in LaunchDebugger: pDebugEngines points into this
                // array while the launch call runs.
                Guid[] debugEngineGuids = new Guid[] { debugEngineGuid };
                fixed( Guid* debugEnginePtr = &debugEngineGuids[0] )
                {
                    VsDebugTargetInfo4 dbgInfo = new VsDebugTargetInfo4();

                    dbgInfo.dlo = (uint)_DEBUG_LAUNCH_OPERATION4.DLO_AppPackageDebug;
                    dbgInfo.bstrExe = app.ExecutablePath;
                    dbgInfo.bstrArg = "";
                    dbgInfo.bstrCurDir = Path.GetDirectoryName( app.ExecutablePath );
                    dbgInfo.AppPackageLaunchInfo = new VsAppPackageLaunchInfo
                    {
                        AppPlatform = VsAppPackagePlatform.APPPLAT_WindowsAppx,
                        AppUserModelID = app.UserModelId,
                        PackageMoniker = app.Package.Id
                    };
                    dbgInfo.bstrEnv = MemProfilerVSPackage.CreateEnvironmentData( environment );
                    dbgInfo.bstrOptions = null;
                    dbgInfo.bstrPortName = null;
                    dbgInfo.bstrRemoteMachine = null;

                    dbgInfo.dwDebugEngineCount = (uint)debugEngineGuids.Length;
                    dbgInfo.dwProcessId = 0;

                    dbgInfo.fSendToOutputWindow = false;
                    dbgInfo.guidLaunchDebugEngine = debugEngineGuid;
                    dbgInfo.guidPortSupplier = Guid.Empty;
                    dbgInfo.guidProcessLanguage = GuidCSharp;
                    // The served interop has no flag to create the app package suspended, so it is
                    // launched with none.
                    dbgInfo.LaunchFlags = 0;
                    dbgInfo.pDebugEngines = new IntPtr( debugEnginePtr );
                    dbgInfo.pUnknown = null;

                    IntPtr dbgInfoPtr = Marshal.AllocHGlobal( Marshal.SizeOf( dbgInfo ) );
                    Marshal.StructureToPtr( dbgInfo, dbgInfoPtr, false );
                    ProcessInfo procInfo = null;
                    int hr = unchecked((int)0x80004005);

                    try
                    {
                        // Ensure that no other processes are being debugged.
                        // Works around a strange Exit code -1 issue that was
                        // caused by debugging a process when any other process
                        // was already being debugged.
                        Dictionary<int, bool> oldDebuggedProcesses = new Dictionary<int, bool>();
                        foreach( EnvDTE.Process debuggedProcess in this.dte.Debugger.DebuggedProcesses )
                        {
                            oldDebuggedProcesses[debuggedProcess.ProcessID] = true;
                        }

                        VsDebugTargetProcessInfo[] dbgProcessInfo = new VsDebugTargetProcessInfo[1];
                        var dbgInfos = new VsDebugTargetInfo4[] { dbgInfo };
                        debugger.LaunchDebugTargets4( 1, dbgInfos, dbgProcessInfo );
                        hr = VSConstants.S_OK;
                        {

                            Processes debuggedProcesses = this.dte.Debugger.DebuggedProcesses;
                            int newProcessId = 0;
                            bool foundNewProcessId = false;
                            foreach( EnvDTE.Process debuggedProcess in debuggedProcesses )
                            {
                                if( !oldDebuggedProcesses.ContainsKey( debuggedProcess.ProcessID ) )
                                {
                                    if( !foundNewProcessId )
                                    {
                                        foundNewProcessId = true;
                                        newProcessId = debuggedProcess.ProcessID;
                                    }
                                    else
                                    {
                                        throw new ProfilerException( "Multiple started processes found." );
                                    }
                                }
                            }

                            if( foundNewProcessId )
                            {
                                // When no new process id appears, this is never assigned and the
                                // result below is still returned, with a null ProcessInfo.
                                procInfo = ProcessInfo.FromProcessId( newProcessId );
                                hr = VSConstants.S_OK;
                            }
                        }
                        
                        if( hr != VSConstants.S_OK )
                        {
                            string msg;
                            IVsUIShell ui = (IVsUIShell)GetService( typeof( IVsUIShell ) );
                            ui.GetErrorInfo( out msg );
                        }

                        Marshal.DestroyStructure( dbgInfoPtr, typeof( VsDebugTargetInfo4 ) );
                        Marshal.FreeHGlobal( dbgInfoPtr );

                        // Returns an empty array of temporary files rather than null, because
                        // nothing is generated for an app package.
                        return new StartedProcessInfo()
                        {
                            LaunchAction = dbgLaunchInfo.Action,
                            ProcessInfo = procInfo,
                            TemporaryFiles = ArrayUtilities<string>.Empty
                        };
                    }
                    catch (Exception ex)
                    {
                        // Exceptions caught at either level are only logged. Control then reaches
                        // the final throw, so every failure surfaces to the caller as a
                        // ProfilerException.
                        dbgLogger.Error("Failed to launch debug target", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                dbgLogger.Error("Failed to launch debug target", ex);
            }
            throw new ProfilerException( "Failed to launch Windows Store application for debugging." );
        }

        internal unsafe StartedProcessInfo AttachDebugger(ProcessInfo procInfo, ProcessType processType)
        {
            IVsDebugger2 debugger = (IVsDebugger2)this.GetService( typeof( SVsShellDebugger ) );

            // A 64-bit target gets the standard engine and anything else gets the wrapper engine.
            // This mirrors the launch actions that GetLaunchAction chooses for 64-bit and 32-bit
            // targets.
            DbgLaunchAction launchAction = DbgLaunchAction.UseProfilerDbgEngine;
            if( procInfo.Is64Bit )
            {
                launchAction = DbgLaunchAction.UseStdDbgEngine;
            }

            Guid debugEngineGuid = this.GetDbgEngineGuid(
                processType,
                launchAction
                );

            Guid[] debugEngineGuids = new Guid[] { debugEngineGuid };
            fixed (Guid* debugEnginePtr = &debugEngineGuids[0])
            {
                VsDebugTargetInfo2 dbgInfo = new VsDebugTargetInfo2();

                dbgInfo.bstrArg = null;
                dbgInfo.bstrCurDir = null;
                dbgInfo.bstrEnv = null;
                uint procId = (uint)procInfo.Id;

                // Builds the executable field as a NUL character followed by the process id in
                // lowercase hexadecimal. For example, process 4660 becomes NUL followed by "1234".
                // The same id is also set numerically in dwProcessId.
                dbgInfo.bstrExe = '\0' + procId.ToString( "x", CultureInfo.InvariantCulture );
                dbgInfo.bstrOptions = null;
                dbgInfo.bstrPortName = null;
                dbgInfo.bstrRemoteMachine = null;
                dbgInfo.cbSize = (uint)Marshal.SizeOf(dbgInfo);
                // Attaches to the running process instead of creating a new one, so there are no
                // arguments, working directory or environment to pass.
                dbgInfo.dlo = (uint)DEBUG_LAUNCH_OPERATION.DLO_AlreadyRunning;
                dbgInfo.dwDebugEngineCount = (uint)debugEngineGuids.Length;
                dbgInfo.dwProcessId = procId;
                dbgInfo.dwReserved = 0;
                dbgInfo.fSendToOutputWindow = true;
                dbgInfo.guidLaunchDebugEngine = debugEngineGuid;
                dbgInfo.guidPortSupplier = Guid.Empty;
                dbgInfo.guidProcessLanguage = GuidCSharp;
                dbgInfo.hStdError = IntPtr.Zero;
                dbgInfo.hStdInput = IntPtr.Zero;
                dbgInfo.LaunchFlags = 0;
                dbgInfo.pDebugEngines = new IntPtr( debugEnginePtr );
                dbgInfo.pUnknown = null;

                IntPtr dbgInfoPtr = Marshal.AllocHGlobal( Marshal.SizeOf( dbgInfo ) );
                Marshal.StructureToPtr( dbgInfo, dbgInfoPtr, false );
                int hr = unchecked((int)0x80004005);

                try
                {
                    hr = debugger.LaunchDebugTargets2(1, dbgInfoPtr); // This will start at main breakpoint
                    if (hr == VSConstants.S_OK)
                    {
                        Processes debuggedProcesses = this.dte.Debugger.DebuggedProcesses;
                        if (debuggedProcesses.Count == 1)
                        {
                            foreach (EnvDTE.Process debuggedProcess in debuggedProcesses)
                            {
                                int procId2 = debuggedProcess.ProcessID;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    dbgLogger.Error("Failed to launch debug target", ex);
                }

                if (hr != VSConstants.S_OK)
                {
                    string msg;
                    IVsUIShell ui = (IVsUIShell)GetService(typeof(IVsUIShell));
                    ui.GetErrorInfo(out msg);
                }

                // Cleanup runs before the failure check, so the unmanaged block is freed whether
                // or not the attach succeeded.
                Marshal.DestroyStructure(dbgInfoPtr, typeof( VsDebugTargetInfo2 ) );
                Marshal.FreeHGlobal(dbgInfoPtr);

                if (hr != VSConstants.S_OK)
                {
                    throw new ProfilerException("Failed to launch debug target.");
                }

                // Nothing is generated when attaching, so TemporaryFiles is null.
                return new StartedProcessInfo()
                {
                    LaunchAction = DbgLaunchAction.UseProfilerDbgEngine,
                    ProcessInfo = procInfo,
                    TemporaryFiles = null
                };
            }
        }

        // Maps a process type and launch action to an engine GUID. Example: (Managed,
        // UseProfilerDbgEngineWithHost) falls into the non-standard branch and returns the managed
        // wrapper engine. Any process type other than Managed or Silverlight throws
        // ArgumentException in either branch.
        private Guid GetDbgEngineGuid( ProcessType processType, DbgLaunchAction launchAction )
        {
            Guid debugEngineGuid;
            if( launchAction == DbgLaunchAction.UseStdDbgEngine )
            {
                switch( processType )
                {
                    case ProcessType.Silverlight:
                        debugEngineGuid = GuidSilverlightDbgEngine;
                        break;
                    case ProcessType.Managed:
                        debugEngineGuid = GuidComPlusDbgEngine;
                        break;
                    default:
                        throw new ArgumentException( "Invalid processType", "processType" );
                }
            }
            else
            {
                switch( processType )
                {
                    case ProcessType.Silverlight:
                        debugEngineGuid = GuidSilverlightDbgEngineWrapper;
                        break;
                    case ProcessType.Managed:
                        debugEngineGuid = GuidComPlusDbgEngineWrapper;
                        break;
                    default:
                        throw new ArgumentException( "Invalid processType", "processType" );
                }
            }
            return debugEngineGuid;
        }

        // Produces a host executable next to exePath by running a helper tool, then copies any
        // .config and .manifest files to names matching the host. Example: C:\app\My.exe gives
        // C:\app\My.nmphost.exe, plus My.nmphost.exe.config when My.exe.config exists. Each path
        // is returned through temporaryFiles.
        private string CreateHostExe( string exePath, AssemblyDetails asmDetails, out string[] temporaryFiles )
        {
            try
            {
                List<string> tempFiles = new List<string>();;
                string dir = Path.GetDirectoryName(exePath);
                string assemblyName = Path.GetFileNameWithoutExtension(exePath);
                // Converts the assembly's CodeBase URI to a local path, so the helper tools are
                // looked up in the folder this package was loaded from.
                string baseDir = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase, UriKind.Absolute).LocalPath);

                string hostProgram;
                // The FrameworkVersion.Fx20 case gets the V2 helper tool; every other framework
                // version gets the default tool.
                if ( asmDetails.FrameworkVersion == FrameworkVersion.Fx20 )
                {
                    hostProgram = "NmpHostCreatorV2.exe";
                }
                else
                {
                    hostProgram = "NmpHostCreator.exe";
                }

                string args = "\"" + exePath + "\"";
                // The helper receives the quoted executable path, followed by " console" for
                // console-subsystem targets.
                if( asmDetails.SubSystem == PESubSystem.Console )
                {
                    args += " console";
                }

                string hostExePath = Path.Combine(dir, assemblyName + ".nmphost.exe");
                // The output path is registered with the temporary file manager before the tool
                // runs, so a crash after this point leaves the file for CleanupLeftOverFiles to
                // remove at the next Initialize.
                TemporaryFileManager.AddTemporaryFile(hostExePath);
                tempFiles.Add(hostExePath);

                ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(baseDir, hostProgram), args);
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;

                // WaitForExit blocks the calling thread until the tool ends. A non-zero exit code
                // becomes a ProfilerException, which the first catch below rethrows unchanged.
                using (System.Diagnostics.Process toolProcess = System.Diagnostics.Process.Start(startInfo))
                {
                    // Wait for host executable creator to end before continuing
                    toolProcess.WaitForExit();
                    if (toolProcess.ExitCode != 0)
                    {
                        dbgLogger.Warn( "Failed to create NmpHost executable." );
                        throw new ProfilerException( "Failed to create NmpHost executable.");
                    }
                }

                if (File.Exists(exePath + ".config"))
                {
                    string targetConfigPath = Path.Combine(dir, assemblyName + ".nmphost.exe.config");
                    TemporaryFileManager.AddTemporaryFile(targetConfigPath);
                    // File.Copy is called without overwrite, so an existing target throws. Because
                    // it is not a ProfilerException, the final catch wraps it as "Failed to create
                    // NmpHost executable."
                    File.Copy(exePath + ".config", targetConfigPath);
                    tempFiles.Add(targetConfigPath);
                }

                if( File.Exists( exePath + ".manifest"))
                {
                    string targetManifestPath = Path.Combine(dir, assemblyName + ".nmphost.exe.manifest");
                    TemporaryFileManager.AddTemporaryFile(targetManifestPath);
                    File.Copy(exePath + ".manifest", targetManifestPath);
                    tempFiles.Add(targetManifestPath);
                }

                temporaryFiles = tempFiles.ToArray();

                // Returns the computed path; the method does not check that the tool actually
                // wrote a file there.
                return hostExePath;

            }
            catch( ProfilerException )
            {
                throw;
            }
            catch (Exception ex)
            {
                if (ExceptionManager.IsFatalException(ex))
                {
                    throw;
                }
                throw new ProfilerException("Failed to create NmpHost executable.", ex);
            }
        }

        // Sorts the keys case-insensitively and writes each pair as key=value followed by NUL,
        // then a final NUL. StringDictionary stores keys in lowercase, so {"PATH"="C:\x", "A"="1"}
        // gives a=1 NUL path=C:\x NUL NUL. An empty dictionary gives a single NUL.
        private static string CreateEnvironmentData( System.Collections.Specialized.StringDictionary environment )
        {
            string[] keysArray = ArrayUtilities.ToArray<string>( environment.Keys );
            string[] valuesArray = ArrayUtilities.ToArray<string>( environment.Values );

            // Passing the values as the items array keeps each value paired with its key while the
            // keys are sorted.
            Array.Sort<string, string>( keysArray, valuesArray, new KeyComparer() );

            StringBuilder sb = new StringBuilder();
            for( int i=0; i< keysArray.Length; ++i )
            {
                sb.Append(keysArray[i] );
                sb.Append( '=' );
                sb.Append(valuesArray[i]);
                sb.Append( '\0' );
            }

            sb.Append( '\0' );

            return sb.ToString();
        }

        // Ordinal comparison that ignores case for two non-null strings. If either side is null it
        // falls back to Comparer.Default, which orders null before any string.
        private class KeyComparer : IComparer<string>
        {
            #region IComparer<string> Members

            public int Compare( string x, string y )
            {
                if( x != null && y != null )
                {
                    return string.Compare( x, y, StringComparison.OrdinalIgnoreCase );
                }
                else
                {
                    return Comparer.Default.Compare( x, y );
                }
            }

            #endregion
        }

        // Reads the PE header of filePath. The result is the standard engine unless a case below
        // changes it, and that default also applies when the header cannot be read.
        private DbgLaunchInfo GetLaunchAction(string filePath, bool allowHost)
        {
            dbgLogger.Info("GetLaunchAction for " + filePath);
            AssemblyDetails details = AssemblyDetails.FromFile(filePath, true);
            if (details != null )
            {
                dbgLogger.Info(details.CPUVersion.ToString()); 
            }
            else
            {
                dbgLogger.Warn("Failed to retrieve AssemblyDetails");
            }
            DbgLaunchAction launchAction = DbgLaunchAction.UseStdDbgEngine;

            if ( details != null)
            {
                switch (details.CPUVersion)
                {
                    // AnyCPU on a 64-bit OS uses the host only when the caller allows hosting and
                    // the AnyCPUAs32bit preference is set; otherwise it uses the standard engine.
                    // AnyCPU on a 32-bit OS uses the profiler engine. This reads
                    // m_application.Preferences, so the application must already exist.
                    case CPUVersion.AnyCPU:
                        if (ProcessInfo.Is64BitOS)
                        {
                            bool useHost = false;
                            if (allowHost && m_application.Preferences.AnyCPUAs32bit)
                            {
                                useHost = true;
                            }

                            if (useHost)
                            {
                                launchAction = DbgLaunchAction.UseProfilerDbgEngineWithHost;
                            }
                            else
                            {
                                launchAction = DbgLaunchAction.UseStdDbgEngine;
                            }
                        }
                        else
                        {
                            launchAction = DbgLaunchAction.UseProfilerDbgEngine;
                        }
                        break;

                    // x86 images always get the profiler engine. Other CPU kinds fall to the
                    // default and keep the standard engine.
                    case CPUVersion.x86:
                        {
                            launchAction = DbgLaunchAction.UseProfilerDbgEngine;
                            break;
                        }
                    default:
                        {
                            // Leave action as default
                            break;
                        }
                }
            }

            dbgLogger.Info(launchAction.ToString());
            return new DbgLaunchInfo()
            {
                Action = launchAction,
                AssemblyDetails = details
            };
        }
        
        // Pairs the chosen action with the header details. AssemblyDetails is null when the header
        // could not be read.
        private class DbgLaunchInfo
        {
            internal DbgLaunchAction Action;
            internal AssemblyDetails AssemblyDetails;
        }
        #endregion

        // IVsAccess implementation handed to the native debugger engine through InitVsAccess. It
        // lets native code create COM objects through the shell, ask for an instance to be shown,
        // and report when a debugged process breaks or continues.
        private class VsAccess : IVsAccess
        {
            private MemProfilerVSPackage m_package;

            internal VsAccess( MemProfilerVSPackage package )
            {
                m_package = package;
            }

            #region IVsAccess Members

            /// <summary>
            /// Creates the object through the shell's local registry service. A failing HRESULT
            /// becomes an exception through ThrowOnFailure, and a missing service throws a plain
            /// COMException.
            /// </summary>
            public void CoCreateInstance(Guid clsId, ref Guid pIid, out IntPtr ppUnknown)
            {
                ILocalRegistry registry = (ILocalRegistry)m_package.GetService(typeof(SLocalRegistry));
                if (registry != null)
                {
                    ErrorHandler.ThrowOnFailure(registry.CreateInstance(clsId, null, ref pIid, 1, out ppUnknown));
                }
                else
                {
                    throw new COMException();
                }
            }

            /// <summary>
            /// Always throws a COMException, so a native caller receives a failure HRESULT.
            /// </summary>
            public string GetLocalRegistryRoot()
            {
                throw new COMException();
            }

            /// <summary>
            /// Always throws a COMException, and the out parameters are never set.
            /// </summary>
            public void GetProcInfo(uint procId, out IntPtr pHandle, out long pFnDebuggerExchangeEntryPoint)
            {
                throw new COMException();
            }

            /// <summary>
            /// async void: it runs synchronously up to the first await, and whatever runs after
            /// that cannot report back to the native caller. It goes through the profiler view for
            /// the process, its active session and the session's process. A hidden debug snapshot
            /// is collected when none exists, when it is not the comparison's primary snapshot, or
            /// when the instance is not found in the comparison.
            /// </summary>
            public async void ShowInstanceInfo(IntPtr hWnd, uint procId, uint instanceNo)
            {
                var presenter = m_package.m_application.FindPresenterForProcess((int) procId);
                if (presenter != null)
                {
                    var cmp = presenter.Comparison;

                    var session = presenter.Session as ActiveSession;
                    if (session != null)
                    {
                        var instanceId = new TypeInstanceId(instanceNo);

                        var process = session.GetProcessFromOsPid((int) procId);
                        if (process != null)
                        {
                            var procSnapshot = m_package.m_application.GetDebugSnapshot(session, (int) procId);
                            if (procSnapshot == null || cmp.PrimarySnapshot != procSnapshot || cmp.GetTypeInstance(instanceId) == null)
                            {
                                // Create a snapshot from the specified process so the comparison viewer is updated with the
                                // newest snapshot. 

                                // We need to collect a snapshot that will not be visible, so we cannot use the normal
                                // CollectSnapshot method here, since it will display the snapshot collection progress
                                // bar.
                                await this.m_package.m_application.CollectSnapshotAsync(presenter, null, new[] { process },
                                    SnapshotCollection.SessionDebugSnapshot, true);
                            }
                            // Checked again after the possible collection because a collection may
                            // still leave the session without a debug snapshot. In that case
                            // nothing is shown.
                            if (session.HasDebugSnapshot((int)procId))
                            {
                                if (cmp.GetTypeInstance(instanceId) != null)
                                {
                                    presenter.ShowTypeInstanceDetails(instanceId, true, true);
                                    this.m_package.m_application.CurrentView = presenter;
                                }
                                else
                                {
                                    // The instance is still missing after a fresh snapshot, so the
                                    // user gets a message instead of the details view.
                                    this.m_package.m_application.ShowMessageBox(
                                            "The instance to visualize cannot be found, probably because it is a temporary instance.",
                                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Registers one interface, identified by a fixed GUID, with the shell's local
            /// registry. The hard cast throws if the registry service does not implement the newer
            /// interface, and Initialize logs such a failure and carries on.
            /// </summary>
            public void RegisterProxies()
            {
                ILocalRegistry4 localRegistry = (ILocalRegistry4)m_package.GetService(typeof(SLocalRegistry));

                if (localRegistry != null)
                {
                    {
                        Guid guid = new Guid("{8FD7745D-D893-4333-9FCD-68187901DC7A}");
                        ErrorHandler.ThrowOnFailure(localRegistry.RegisterInterface(ref guid));
                    }
                }
            }

            public void OnBreak(uint procId)
            {
                // Do nothing - that is the profiled process that breaks
            }

            /// <summary>
            /// Invalidates the debug snapshot for that process id in every presenter that has an
            /// active session, so a snapshot taken while the process was stopped is not kept after
            /// it resumes.
            /// </summary>
            public void OnContinue(uint procId)
            {
                // Invalidate any snapshots associated with the profiled process.
                foreach (GaltaVan.NetMemProfiler.Presenters.ProfilerMainPresenter presenter in this.m_package.m_application.GetAllPresenters())
                {
                    ActiveSession session = presenter.Session as ActiveSession;
                    if (session != null)
                        session.InvalidateDebugSnapshot((int)procId);
                }
            }

            public void OnContinueForEval(uint procId)
            {
                // Do nothing - that is the profiled process that breaks
            }
            #endregion
        }

        // False when there is no DTE, no solution, or a solution without projects.
        internal bool IsSolutionLoaded
        {
            get { return this.dte != null && this.dte.Solution != null && this.dte.Solution.Projects.Count > 0; }
        }

        internal IVsSolution VsSolution
        {
            get
            {
                return this.m_vsSolution;
            }
        }

        // Resolves each startup-project unique name with LocateProject and drops names it cannot
        // find. Returns an empty array, never null, when any step yields nothing or when
        // StartupProjects is not an object array.
        internal EnvDTE.Project[] GetStartupProject()
        {
            if (this.dte != null)
            {
                Solution solution = this.dte.Solution;
                if (solution != null)
                {
                    SolutionBuild solutionBuild = solution.SolutionBuild;
                    if (solutionBuild != null)
                    {
                        object[] startupProjectNames = solutionBuild.StartupProjects as object[];
                        if (startupProjectNames != null)
                        {
                            List<EnvDTE.Project> projects = new List<EnvDTE.Project>();
                            foreach (object startupProjectName in startupProjectNames)
                            {
                                string startupProjectNameString = startupProjectName as string;
                                if (!string.IsNullOrEmpty(startupProjectNameString))
                                {
                                    EnvDTE.Project startupProject = LocateProject(solution.Projects, startupProjectNameString);
                                    if (startupProject != null)
                                    {
                                        projects.Add(startupProject);
                                    }
                                }
                            }

                            return projects.ToArray();
                        }
                    }
                }
            }

            return ArrayUtilities<EnvDTE.Project>.Empty;
        }

        // Checks only the direct items' sub-projects, so the search reaches one level into a
        // solution folder but not deeper.
        private EnvDTE.Project LocateProject(ProjectItems projItems, string projectName)
        {
            foreach (ProjectItem item in projItems)
            {
                EnvDTE.Project project = item.SubProject;
                if (project != null)
                {
                    if (project.UniqueName == projectName)
                    {
                        return project;
                    }
                }
            }

            return null;
        }

        // A project's own name is compared before its items are searched. Fatal exceptions are
        // reported to the exception manager and rethrown, while non-fatal ones only skip that
        // project.
        private EnvDTE.Project LocateProject(Projects projects, string projectName)
        {
            foreach (EnvDTE.Project project in projects)
            {
                try
                {
                    // Projects whose Properties is null, such as solution folders, are not matched
                    // themselves, but their direct sub-projects are searched. A project that throws
                    // a non-fatal exception is skipped, and the search continues.
                    if( project.Properties != null && project.UniqueName == projectName )
                    {
                        return project;
                    }

                    EnvDTE.Project subProject = LocateProject(project.ProjectItems, projectName);
                    if (subProject != null)
                    {
                        return subProject;
                    }
                }
                catch (Exception ex)
                {
                    if (ExceptionManager.IsFatalException(ex))
                    {
                        ExceptionManager.UnexpectedException(ex);
                        throw;
                    }
                }
            }

            return null;
        }

        // Requires exactly one selected item. A selected project is returned directly. A project
        // item counts only when allowItem is true and its lowercased extension appears in
        // ValidPageExtensions; for example, Default.ASPX is tested as ".aspx" and yields its
        // containing project.
        internal EnvDTE.Project GetSelectedProject(bool allowItem)
        {
            if (this.dte == null)
            {
                return null;
            }
            EnvDTE.Project selectedProject = null;
            SelectedItems selectedItems = this.dte.SelectedItems;
            if (selectedItems != null && selectedItems.Count == 1)
            {
                SelectedItem selectedItem = selectedItems.Item(1);
                if (selectedItem.Project != null)
                {
                    selectedProject = selectedItem.Project;
                }
                else if( allowItem && selectedItem.ProjectItem != null )
                {
                    try
                    {
                        ProjectItem projItem = selectedItem.ProjectItem;

                        var ext = Path.GetExtension(projItem.Name).ToLowerInvariant();
                        if( Array.IndexOf( VsProfilerApplication.ValidPageExtensions, ext ) >= 0 )
                        {
                            selectedProject = projItem.ContainingProject;
                        }
                    }
                    catch( Exception ex )
                    {
                        if( ExceptionManager.IsFatalException( ex ) )
                        {
                          throw;
                        }
                        // A non-fatal error while reading the item is logged, and the method
                        // returns null as if nothing usable were selected.
                        dbgLogger.Warn( "Failed to retrieve project from projItem" );
                    }
                }
            }

            return selectedProject;
        }
        
        // Returns null when the solution lookup fails or the hierarchy is not an IVsProject. Fatal
        // exceptions are reported but not rethrown, and are then logged like any other.
        internal IVsProject GetVsProject( EnvDTE.Project project)
        {
            try
            {
                IVsHierarchy hier;
                if (m_vsSolution.GetProjectOfUniqueName(project.UniqueName, out hier) == VSConstants.S_OK)
                {
                    return hier as IVsProject;
                }
            }
            catch (Exception ex)
            {
                if (ExceptionManager.IsFatalException(ex))
                {
                    ExceptionManager.UnexpectedException(ex);
                }
                dbgLogger.Error("Exception occured while retrieving VsProject from Project", ex);
            }

            return null;
        }
        
        // Reads the properties of the project's active configuration. The project name is fetched
        // separately only to label the log scope, and becomes "<unknown>" when reading it throws.
        internal EnvDTE.Properties GetProjectBuildProperties(EnvDTE.Project project, bool throwOnError)
        {
            string projName = "<unknown>";
            try
            {
                projName = project.Name;
            }
            catch (Exception ex)
            {
                if( ExceptionManager.IsFatalException( ex ))
                {
                    throw;
                }
                // Ignore     
            }
            using (var scope = Logger.LogScope(dbgLogger, "GetProjectBuildProperties(" + projName + ")"))
            {
                EnvDTE.Properties buildProperties = null;
                try
                {
                    ConfigurationManager cfgMgr = project.ConfigurationManager;
                    if (cfgMgr == null)
                    {
                        // With throwOnError set, this ProfilerException is caught by the catch
                        // below, which calls ThrowOrLog again. The caller therefore gets "Failed
                        // to retrieve ProjectBuildProperties" with this message as the inner
                        // exception.
                        ThrowOrLog("No configuration manager available for VS Project", throwOnError);
                        return null;
                    }
                    Configuration cfg = cfgMgr.ActiveConfiguration;
                    if (cfg == null)
                    {
                        ThrowOrLog("No active configuration available for VS Project", throwOnError);
                        return null;
                    }
                    buildProperties = cfg.Properties;
                    // Without throwOnError, a null properties object is logged and null is
                    // returned.
                    if (buildProperties == null )
                    {
                        ThrowOrLog("No build properties available in active configuration", throwOnError);
                    }
                }
                catch (Exception ex)
                {
                    if (ExceptionManager.IsFatalException(ex))
                    {
                        throw;
                    }
                    ThrowOrLog("Failed to retrieve ProjectBuildProperties", throwOnError, ex);
                }
                return buildProperties;
            }
        }

        // Every non-fatal failure becomes a ProfilerException with a message for the user. A null
        // configuration manager fails at the second step, because reading ActiveConfiguration from
        // null throws and is reported as the active-configuration message. A null active
        // configuration is returned as is.
        internal static EnvDTE.Configuration GetActiveConfiguration(EnvDTE.Project project )
        {
            ConfigurationManager cfgMgr;
            try
            {
                cfgMgr = project.ConfigurationManager;
            }
            catch (Exception ex)
            {
                if (ExceptionManager.IsFatalException(ex))
                {
                    throw;
                }
                throw new ProfilerException("Failed to start profiling. Configuration manager cannot be retrieved.", ex);
            }

            EnvDTE.Configuration cfg;
            try
            {
                cfg = cfgMgr.ActiveConfiguration;
            }
            catch (Exception ex)
            {
                if (ExceptionManager.IsFatalException(ex))
                {
                    throw;
                }
                throw new ProfilerException("Failed to start profiling. Active project configuration cannot be retrieved.", ex);
            }

            return cfg;
        }

        // Throws a ProfilerException when throwOnError is set; otherwise logs the message and
        // returns, leaving the caller to return its fallback value.
        private static void ThrowOrLog(string msg, bool throwOnError, Exception innerException = null)
        {
            if (throwOnError)
            {
                throw new ProfilerException(msg, innerException);
            }
            else
            {
                dbgLogger.Error(msg, innerException);
            }
        }

        // Tries the named configuration and platform first, and falls back to the active
        // configuration when that lookup throws or returns null. A missing configuration manager
        // is only logged and gives null, whatever throwOnError says.
        internal EnvDTE.Properties GetProjectBuildProperties(EnvDTE.Project project, string configName, string platformName, bool throwOnError)
        {
            string projName = "<unknown>";
            try
            {
                projName = project.Name;
            }
            catch (Exception ex)
            {
                if (ExceptionManager.IsFatalException(ex))
                {
                    throw;
                }
                // Ignore     
            }

            using (var scope = Logger.LogScope(dbgLogger, "GetProjectBuildProperties(" + projName + ")"))
            {
                EnvDTE.Properties buildProperties = null;
                try
                {
                    ConfigurationManager cfgMgr = project.ConfigurationManager;
                    if (cfgMgr == null)
                    {
                        dbgLogger.Error("No configuration manager available for VS Project");
                        return null;
                    }

                    Configuration cfg = null;
                    try
                    {
                        cfg = cfgMgr.Item(configName, platformName);
                    }
                    catch( Exception ex)
                    {
                        dbgLogger.Warn("Failed to get config based on name and platform", ex);
                    }

                    if (cfg == null)
                    {
                        cfg = cfgMgr.ActiveConfiguration;
                    }

                    if (cfg == null)
                    {
                        ThrowOrLog("No active configuration available for VS Project", throwOnError);
                        return null;
                    }
                    buildProperties = cfg.Properties;
                    if (buildProperties == null)
                    {
                        ThrowOrLog("No build properties available in active configuration", throwOnError);
                    }
                }
                catch (Exception ex)
                {
                    if (ExceptionManager.IsFatalException(ex))
                    {
                        throw;
                    }
                    ThrowOrLog("Failed to retrieve ProjectBuildProperties", throwOnError, ex);
                }
                return buildProperties;
            }
        }

        // Asks the build manager for the hierarchy's active project configuration. Returns null
        // when the project is not a hierarchy or the call does not return S_OK.
        internal IVsProjectCfg GetProjectConfiguration( IVsProject project)
        {
            IVsHierarchy hierarchy = project as IVsHierarchy;
            if( hierarchy != null )
            {
                IVsProjectCfg[] cfgArray = new IVsProjectCfg[1];
                if( this.m_solutionBuildManager.FindActiveProjectCfg( IntPtr.Zero, IntPtr.Zero, hierarchy, cfgArray ) == VSConstants.S_OK )
                {
                    return cfgArray[0];
                }
            }

            return null;
        }

        // Splits the semicolon-separated GUID list. "{A};{B}" gives two GUIDs. When the lookup
        // fails the string stays empty, Split returns one empty string, new Guid("") throws, and
        // the catch returns an empty array. The same happens when the hierarchy does not implement
        // IVsAggregatableProject.
        internal Guid[] GetProjectTypeGuids( EnvDTE.Project proj)
        {
            try
            {
                string projectTypeGuidsString = "";
                IVsHierarchy hier;
                if (m_vsSolution.GetProjectOfUniqueName(proj.UniqueName, out hier) == VSConstants.S_OK)
                {
                    IVsAggregatableProject aggregatableProject = (IVsAggregatableProject)hier;
                    aggregatableProject.GetAggregateProjectTypeGuids(out projectTypeGuidsString);
                }

                return Array.ConvertAll<string, Guid>( projectTypeGuidsString.Split(';'), delegate ( string s ) { return new Guid( s ); } );
            }
            catch( Exception ex)
            {
                if( ExceptionManager.IsFatalException( ex ) )
                {
                    ExceptionManager.UnexpectedException( ex );
                }
                dbgLogger.Error( "Exception occured while retrieving ProjectTypeGuids", ex );
            }
            return new Guid[0];
        }

        /// <summary>
        /// Attaches the build event handlers on first use. The events object is kept in a field,
        /// so that its handlers stay attached; false when the events cannot be had.
        /// </summary>
        private bool HookBuildEvents()
        {
            if (this.dteBuildEvents == null)
            {
                try
                {
                    EnvDTE.BuildEvents buildEvents = this.dte.Events.BuildEvents;
                    buildEvents.OnBuildDone += dteBuildEvents_OnBuildDone;
                    buildEvents.OnBuildProjConfigDone += BuildEvents_OnBuildProjConfigDone;
                    this.dteBuildEvents = buildEvents;
                }
                catch (Exception ex)
                {
                    // Fatal exceptions propagate. Any other failure is logged and reported as
                    // false, which makes both build methods return InitializeFailed.
                    if (ExceptionManager.IsFatalException(ex))
                        throw;

                    dbgLogger.Error("Failed to hook build events", ex);
                    return false;
                }
            }
            return true;
        }

        // The completion source and flags are set before Build is called so the event handlers
        // find them. Build(false) does not wait for the build, so the returned task completes
        // later in OnBuildDone, with Fail if any project configuration reported a failure along
        // the way.
        internal TPL.Task<BuildProjectResult> BuildSolutionAsync( bool deploy )
        {
            if( !HookBuildEvents() )
            {
                return TPL.Task.FromResult(BuildProjectResult.InitializeFailed);
            }

            SolutionBuild solutionBuild = this.dte.Solution.SolutionBuild;

            pendingBuildCompletionSource = new TPL.TaskCompletionSource<BuildProjectResult>();
            this.building = true;
            this.buildFailed = false;
            this.pendingProfileSolution = true;
            try
            {
                solutionBuild.Build(false);
                return pendingBuildCompletionSource.Task;
            }
            catch (Exception)
            {
                // When starting the build throws, all pending state is cleared and an already
                // completed Fail task is returned.
                this.pendingBuildCompletionSource = null;
                this.building = false;
                this.buildFailed = true;
                this.pendingProfileSolution = false;
            }
            return TPL.Task.FromResult( BuildProjectResult.Fail  );
        }

        // GetActiveConfiguration sits outside the try blocks, so its ProfilerException reaches the
        // caller. With Debug and platform Any CPU the first attempt uses "Debug|Any CPU". If that
        // throws, the loop retries once with just "Debug"; if that also throws, the outer catch
        // swallows the exception and a Fail task is returned.
        internal TPL.Task<BuildProjectResult> BuildProjectAsync(EnvDTE.Project project, bool deploy)
        {
            if( !HookBuildEvents() )
            {
                return TPL.Task.FromResult( BuildProjectResult.InitializeFailed );
            }

            // Now must start the build
            SolutionBuild2 solutionBuild = this.dte.Solution.SolutionBuild as SolutionBuild2;

            Configuration cfg = GetActiveConfiguration(project);

            string platformName = null;
            try
            {
                // A platform name that cannot be read is treated as absent, so only the name
                // without a platform is tried.
                platformName = cfg.PlatformName;
            }
            catch (Exception)
            {
                // Ignore; 
            }

            try
            {
                string baseConfigName = cfg.ConfigurationName;
                while (true)
                {
                    try
                    {
                        string configName = baseConfigName;
                        if (!string.IsNullOrEmpty(platformName))
                        {
                            configName = configName + "|" + platformName;
                        }
                        pendingBuildCompletionSource = new TPL.TaskCompletionSource<BuildProjectResult>();
                        this.building = true;
                        this.buildFailed = false;
                        // A deploy records the project as the pending deploy and is completed by
                        // the deploy action; a plain build is completed by the build action. Both
                        // return the same new task.
                        if (deploy)
                        {
                            pendingDeployProfileProject = project;
                            solutionBuild.DeployProject(configName, project.UniqueName, false);
                        }
                        else
                        {
                            pendingProfileProject = project;
                            solutionBuild.BuildProject(configName, project.UniqueName, false);
                        }
                        return pendingBuildCompletionSource.Task;
                    }
                    catch (Exception ex)
                    {
                        // Clears every piece of pending state after a failed attempt, so a retry
                        // starts from a clean slate.
                        this.pendingBuildCompletionSource = null;
                        this.pendingProfileProject = null;
                        this.pendingDeployProfileProject = null;
                        this.building = false;
                        this.buildFailed = true;
                        if( !string.IsNullOrEmpty( platformName ) )
                        {
                            dbgLogger.Warn( "Failed to BuildProject with platform", ex );
                        }
                        else
                        {
                            dbgLogger.Warn("Failed to BuildProject without platform", ex);
                            throw;
                        }
                    }


                    if( string.IsNullOrEmpty( platformName ) )
                    {
                        break;
                    }
                    platformName = null;
                }
            }
            catch (Exception)
            {
                // Ignore
            }

            return TPL.Task.FromResult( BuildProjectResult.Fail );
        }

        // A deploy raises a build action first, which finds nothing pending here because only
        // pendingDeployProfileProject is set, and then a deploy action, which completes the task
        // with Success. A plain build or rebuild completes the pending project or solution task
        // from buildFailed.
        private void dteBuildEvents_OnBuildDone(vsBuildScope Scope, vsBuildAction Action)
        {
            TPL.TaskCompletionSource<BuildProjectResult> completionSource = this.pendingBuildCompletionSource;
            // We might get multiple notifications when deploying solutions or projects, one to actually build
            // the files, and one to deploy them. With just rebuild/build we'll see one event.
            if (Action == vsBuildAction.vsBuildActionBuild || Action == vsBuildAction.vsBuildActionRebuildAll)
            {
                if (this.pendingProfileSolution || this.pendingProfileProject != null)
                {
                    this.pendingProfileProject = null;
                    this.pendingProfileSolution = false;
                    this.pendingBuildCompletionSource = null;
                    this.building = false;
                    if (completionSource != null)
                    {
                        // TrySetResult means a task already failed by OnBuildProjConfigDone is not
                        // completed twice. Usually it never gets here anyway, because that handler
                        // has already cleared the pending project.
                        completionSource.TrySetResult(buildFailed ? BuildProjectResult.Fail : BuildProjectResult.Success);
                    }
                }
            }
            else
            {
                if (this.pendingDeployProfileProject != null
                    && Action == vsBuildAction.vsBuildActionDeploy)
                {

                    this.pendingDeployProfileProject = null;
                    this.building = false;
                    if (completionSource != null)
                    {
                        completionSource.TrySetResult(BuildProjectResult.Success);
                    }
                }
            }
        }

        // Project is the project's unique name, matched against the pending project or deploy. A
        // failing project completes the task with Fail at once. Success does nothing here and
        // leaves the result to OnBuildDone. During a solution build, a failure only sets
        // buildFailed.
        private void BuildEvents_OnBuildProjConfigDone(string Project, string ProjectConfig, string Platform, string SolutionConfig, bool Success)
        {
            try
            {
                TPL.TaskCompletionSource<BuildProjectResult> completionSource = this.pendingBuildCompletionSource;
                if (this.pendingProfileProject != null && this.pendingProfileProject.UniqueName == Project)
                {
                    if (!Success)
                    {
                        this.pendingProfileProject = null;
                        this.pendingBuildCompletionSource = null;
                        this.building = false;
                        this.buildFailed = true;
                        if (completionSource != null)
                        {
                            completionSource.TrySetResult(BuildProjectResult.Fail);
                        }
                    }
                }
                else if (this.pendingDeployProfileProject != null && this.pendingDeployProfileProject.UniqueName == Project)
                {
                    if (!Success)
                    {
                        this.pendingDeployProfileProject = null;
                        this.pendingBuildCompletionSource = null;
                        this.building = false;
                        if (completionSource != null)
                        {
                            completionSource.TrySetResult(BuildProjectResult.Fail);
                        }
                    }
                }
                else if (this.pendingProfileSolution)
                {
                    if (!Success)
                    {
                        this.buildFailed = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Ensure that nothing more pending is left
                this.pendingProfileProject = null;
                this.pendingDeployProfileProject = null;
                this.pendingBuildCompletionSource = null;
                this.building = false;

                if (ExceptionManager.IsFatalException(ex))
                {
                    ExceptionManager.UnexpectedException(ex);
                }
                else
                {
                    dbgLogger.Error("BuildEvents_OnBuildProjConfigDone failed", ex);
                    string msg;
                    if (ex is ProfilerException)
                    {
                        msg = ex.Message;
                    }
                    else
                    {
                        msg = "Failed to start selected project after build. " + ex.Message;
                    }

                    MessageBox.Show(m_application.TopLevelWindow, msg, ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    ExceptionManager.UnexpectedException(ex);
                }
            }
        }
        #region Constructor

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override void Initialize()
        {
            dbgLogger.Info( "Entering Initialize()" );
            try
            {
                // The base class must be initialized first, because every GetService call below
                // goes through the site it sets up.
                base.Initialize();

                // Host files registered by a launch of an earlier run that crashed are deleted
                // now, before this run launches anything.
                TemporaryFileManager.CleanupLeftOverFiles();

                try
                {
                    // The proxy registers its interface, then a COM pointer to it is handed to the
                    // native engine. Release balances the reference that GetComInterfaceForObject
                    // added. Any non-fatal failure is only logged, so the package loads without
                    // this link to the native engine.
                    IVsAccess proxy = new VsAccess( this );
                    proxy.RegisterProxies();

                    IntPtr iVsAccessPtr = Marshal.GetComInterfaceForObject( proxy, typeof( IVsAccess ) );

                    InitVsAccess( iVsAccessPtr );
                    Marshal.Release( iVsAccessPtr );
                }
                catch( Exception ex )
                {
                    if( ExceptionManager.IsFatalException( ex ) )
                    {
                        throw;
                    }
                    dbgLogger.Error( "Failed to initialize VSAccess", ex );
                }

                // InitDevEnvVersion needs the DTE, so it runs right after the DTE is fetched. A
                // missing solution or DTE service throws, and the outer catch turns that into an
                // error window, leaving m_application null so later command queries return
                // S_FALSE.
                this.dte = (EnvDTE.DTE)this.GetService( typeof( EnvDTE.DTE ) );
                InitDevEnvVersion();
                this.m_vsSolution = this.GetService( typeof( SVsSolution ) ) as IVsSolution;
                this.m_solutionBuildManager = this.GetService( typeof( SVsSolutionBuildManager ) ) as IVsSolutionBuildManager2;
                if( this.m_vsSolution == null )
                {
                    dbgLogger.Error( "Failed retrieve IVsSolution" );
                    dbgLogger.Error( "vsSolution is null" );
                    throw new ProfilerException( "Failed to retrieve IVsSolution service." );
                }
                if( this.dte != null )
                {
                    dbgLogger.Info( "DTE retrieved" );
                    this.dteEvents = this.dte.Events;
                    this.monitorSelection = (IVsMonitorSelection)this.GetService( typeof( IVsMonitorSelection ) );
                }
                else
                {
                    dbgLogger.Error( "dte is null!" );
                    throw new ProfilerException( "Failed to retrieve DTE service.");
                }
                // Subscribes this object to solution events; the close and query-close handlers
                // above depend on this subscription.
                this.m_vsSolution.AdviseSolutionEvents(this, out m_solutionEventsCookie);

                dbgLogger.Info( "Initializing Look and feel." );

                {
                    // Sets process-wide DevExpress defaults, so every DevExpress control created
                    // afterwards in the shell uses this theme and tooltip style.
                    DevExpress.LookAndFeel.UserLookAndFeel.Default.UseWindowsXPTheme = true;
                    DevExpress.LookAndFeel.UserLookAndFeel.Default.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Style3D;

                    DevExpress.Utils.ToolTipController.DefaultController.ToolTipType = DevExpress.Utils.ToolTipType.Standard;
                }
                dbgLogger.Info( "Look and feel Initialized." );

                InitializeProfiler();
                // The program's view locator, as the standalone start sets it, so the dialogs also
                // find the views marked ViewFor. One assembly: the views and the package build into one.
                DevExpress.Mvvm.UI.ViewLocator.Default = new GaltaVan.Mvvm.ViewFromViewModelLocator( typeof( GaltaVan.NetMemProfiler.Views.ProfilerMainViewControl ).Assembly );
                dbgLogger.Info( "Creating VsProfilerApplication" );
                // The application needs the package and its services, and the editor factories,
                // the profiler service and the command map all need the application, so this order
                // cannot change.
                m_application = new VsProfilerApplication( this );

                this.editorFactory = new SessionEditorFactory( this.m_application );

                dbgLogger.Info( "Registering session editor factory" );
                this.RegisterEditorFactory( this.editorFactory );

                this.projectFactory = new ProjectEditorFactory( this.m_application );
                this.RegisterEditorFactory( this.projectFactory );

                // Other extensions create and stop sessions through the profiler service.
                ((IServiceContainer)this).AddService( typeof( IProfilerService ), new ProfilerService( this.m_application, this.m_application.SessionFileManager ), true );

                // Runs after the application exists, because the map binds commands of its view
                // model.
                AssociateCommands();

                InterceptCommands();

                {
                    var dummy = Environment.GetEnvironmentVariables( EnvironmentVariableTarget.Machine );
                    dummy = Environment.GetEnvironmentVariables( EnvironmentVariableTarget.Process );
                    dummy = Environment.GetEnvironmentVariables( EnvironmentVariableTarget.User );

                }

                dbgLogger.Info( "Leaving initialize()" );
            }
            catch( Exception ex )
            {
                {
                    // The exception is shown instead of rethrown, so the shell still treats the
                    // package as loaded even though members set after the failing step stay unset.
                    var form = new ExceptionWindow( ex, null );
                    form.ErrorMessage = ".NET Memory Profiler has failed to initialize Visual Studio integration, possibly due to a conflict with another Visual Studio package. We are very sorry for the inconvenience.\r\n\r\nIf this problem persists, reinstall .NET Memory Profiler without Visual Studio integration and report this issue to GaltaVan Software AB.";
                    form.ShowDialog();
                }
            }
        }

        private void InterceptCommands()
        {
        }

        // Keeps the leading run of digits and dots. "11.0 extra" gives 11.0. "abc" gives an empty
        // prefix and "11." gives "11."; both make the Version constructor throw, and the default
        // of 0.0 is kept.
        private void InitDevEnvVersion()
        {
            if (this.dte != null)
            {
                // Must parse versio string since it has special version number suffix like " (VS2005 PRE V2 C# Version 8.0.50215.44)"
                string version = this.dte.Version;
                int i;
                for (i = 0; i < version.Length; ++i)
                {
                    char c = version[i];
                    if (!Char.IsDigit(c) && c != '.')
                    {
                        break;
                    }
                }
                try
                {
                    this.devEnvVersion = new Version(version.Substring(0, i));
                }
                catch
                {
                    // Retain default value
                }
            }
        }
        #endregion

        #region Default implementation
        /// <summary>
        /// Overriden Package Implementation
        /// </summary>
        #region Package Members

        protected override object GetAutomationObject(string propName)
        {
            // Returns null for every property name, so this package exposes no automation objects.
            return null;
        }

        protected override int QueryClose(out bool canClose)
        {
            // You can close whenever you like. 
            canClose = true;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Visual Studio closes the package on shutdown: the user's defaults are kept here, as the
        /// standalone profiler keeps them when its main window closes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Saves user state only on an explicit dispose and only if the application was
            // created, then lets the base class release the package.
            if( disposing && m_application != null )
            {
                m_application.SaveUserState();
            }
            base.Dispose(disposing);
        }

        #endregion
        #endregion

        // Native entry point that receives the IVsAccess pointer in Initialize; the returned int
        // is ignored there. SuppressUnmanagedCodeSecurity skips the stack walk for unmanaged-code
        // permission on each call.
        [DllImport( "ProfilerDbgEngine", EntryPoint = "InitVsAccess" ), SuppressUnmanagedCodeSecurity()]
        private static extern int InitVsAccess( IntPtr pVsAccess );

        public bool IsBuilding
        {
            get
            {
                return this.building;
            }
        }

        internal IVsSolutionBuildManager2 SolutionBuilderManager
        {
            get
            {
                return this.m_solutionBuildManager;
            }
        }

        // Static access to the package set by the constructor; null until a package has been
        // constructed.
        public static MemProfilerVSPackage Instance
        {
            get
            {
                return instance;
            }
        }

        // Makes the protected base GetService callable from other classes in the assembly, such as
        // the nested VsAccess class.
        internal object GetService( Type serviceType )
        {
            return base.GetService( serviceType );
        }
        public EnvDTE.DTE DTE
        {
            get
            {
                return this.dte;
            }
        }

        public Version DevEnvVersion
        {
            get
            {
                return this.devEnvVersion;
            }
        }

        // Returns the profiler project only when exactly one object is selected in the Properties
        // window and that object is a ProjectProperties; otherwise null.
        public GaltaVan.Profiler.ProfilerProject GetSelectedProfilerProject()
        {
            object[] objs = this.GetSelectedObjects();
            if( objs.Length == 1 )
            {
                ProjectProperties props = objs[0] as ProjectProperties;
                if( props != null )
                {
                    return props.Project;
                }
            }
            return null;
        }

        // Same single-selection rule as GetSelectedProfilerProject, but for a profiler view's
        // properties object.
        public GaltaVan.NetMemProfiler.Presenters.ProfilerMainPresenter GetSelectedView()
        {
            object[] objs = this.GetSelectedObjects();
            if( objs.Length == 1 )
            {
                ProfilerMainViewProperties props = objs[0] as ProfilerMainViewProperties;
                if( props != null )
                {
                    return props.View;
                }
            }
            return null;
        }

        // Reads the shell's current selection container and returns the selected objects. Returns
        // an empty array, never null, when there is no selection service, no container, or a
        // failed count or fetch. The raw COM pointers are released in finally even when
        // GetCurrentSelection throws.
        private object[] GetSelectedObjects()
        {
            object[] objs = null;
            if( this.monitorSelection != null )
            {
                IntPtr ppHier = IntPtr.Zero;
                uint selectionItemId = VSConstants.VSITEMID_ROOT;
                IVsMultiItemSelect multiSelect = null;
                IntPtr ppSC = IntPtr.Zero;
                try
                {
                    ErrorHandler.ThrowOnFailure( this.monitorSelection.GetCurrentSelection( out ppHier, out selectionItemId, out multiSelect, out ppSC ) );

                    ISelectionContainer selectionContainer = null;
                    if( ppSC != IntPtr.Zero )
                    {
                        selectionContainer = (ISelectionContainer)Marshal.GetObjectForIUnknown( ppSC );
                    }

                    uint selCount;
                    // A zero return is S_OK. The array is sized from the count and fetched in a
                    // second call, and any failure discards it.
                    if( selectionContainer != null && selectionContainer.CountObjects( (uint)Microsoft.VisualStudio.Shell.Interop.Constants.GETOBJS_SELECTED, out selCount ) == 0 )
                    {
                        objs = new Object[selCount];
                        if( selectionContainer.GetObjects( (uint)Microsoft.VisualStudio.Shell.Interop.Constants.GETOBJS_SELECTED, selCount, objs ) != 0 )
                        {
                            objs = null;
                        }

                    }
                }
                finally 
                {
                    if( ppHier != IntPtr.Zero )
                    {
                        Marshal.Release( ppHier );
                    }

                    if( ppSC != IntPtr.Zero )
                    {
                        Marshal.Release( ppSC );
                    }
                }
            }
            if( objs == null )
            {
                return new object[0];
            }
            else
            {
                return objs;
            }
        }

        #region IVsPersistSolutionOpts Members

        // Only Professional and higher editions load the stored data. The shell then calls
        // ReadUserOptions with the same key.
        int IVsPersistSolutionOpts.LoadUserOptions(IVsSolutionPersistence pPersistence, uint grfLoadOpts)                
        {
            if (ProfilerSettings.Edition >= ProfilerEdition.Professional)
            {
                pPersistence.LoadPackageUserOpts( this, SolutionProjectOptsKey );
            }
            return 0;
        }

        // Reads an int32 version, an int32 project count and that many length-prefixed UTF-8
        // paths. From version 0x110 on, one more path names the active project, where an empty
        // string means none. A project that fails with IOException is logged and skipped; any
        // other error stops the rest of the read.
        int IVsPersistSolutionOpts.ReadUserOptions(IStream pOptionsStream, string pszKey)
        {
            dbgLogger.Info( "Entering ReadUserOptions" );

            if( m_application == null )
            {
                dbgLogger.Error( "m_application is null in ReadUserOptions" );
                return VSConstants.S_FALSE;
            }

            if (ProfilerSettings.Edition >= ProfilerEdition.Professional)
            {
                try
                {
                    // Wraps the COM stream so BinaryReader can use it; both are disposed when the
                    // block ends.
                    using (var stream = new Microsoft.Internal.VisualStudio.Shell.DataStreamFromComStream(pOptionsStream))
                    using (BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.UTF8))
                    {
                        int dataVersionNo = reader.ReadInt32();

                        int projectCount = reader.ReadInt32();
                        for (int i = 0; i < projectCount; i++)
                        {
                            string projectFilePath = reader.ReadString();
                            try
                            {
                                m_application.LoadProject(projectFilePath);
                            }
                            catch (IOException ex)
                            {
                                dbgLogger.Warn(string.Format(CultureInfo.CurrentCulture, "Failed to load project '{0}'.", projectFilePath), ex);
                            }
                        }

                        if (dataVersionNo >= 0x110)
                        {
                            string activeProjectPath = reader.ReadString();
                            if (activeProjectPath.Length > 0)
                            {
                                try
                                {
                                    // The active project is loaded through LoadProject again and
                                    // then set as ActiveProject, even if it was already among the
                                    // paths read above.
                                    var project = m_application.LoadProject(activeProjectPath);
                                    m_application.ActiveProject = project;
                                }
                                catch (IOException ex)
                                {
                                    dbgLogger.Warn(string.Format(CultureInfo.CurrentCulture, "Failed to load active project '{0}'.", activeProjectPath), ex);
                                }

                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (ExceptionManager.IsFatalException(ex))
                    {
                        ExceptionManager.UnexpectedException(ex);
                        throw;
                    }
                    dbgLogger.Error("Failed to read user options.", ex);
                }
            }
            return 0;
        }

        // Mirrors LoadUserOptions: below Professional nothing is saved under the key.
        int IVsPersistSolutionOpts.SaveUserOptions(IVsSolutionPersistence pPersistence)
        {
            if (ProfilerSettings.Edition >= ProfilerEdition.Professional)
            {
                pPersistence.SavePackageUserOpts( this, SolutionProjectOptsKey );
            }
            return 0;
        }

        // Shared by load and save, so the shell hands the stored stream back to ReadUserOptions
        // under the same name.
        private const string SolutionProjectOptsKey = "NETMemProfilerProjects";
        int IVsPersistSolutionOpts.WriteUserOptions(IStream pOptionsStream, string pszKey)
        {
            dbgLogger.Info( "Entering WriteUserOptions" );

            if( m_application == null )
            {
                dbgLogger.Error( "m_application is null in WriteUserOptions" );
                return VSConstants.S_FALSE;
            }

            if (ProfilerSettings.Edition >= ProfilerEdition.Professional)
            {
                try
                {
                    using (var stream = new Microsoft.Internal.VisualStudio.Shell.DataStreamFromComStream(pOptionsStream))
                    using (BinaryWriter writer = new BinaryWriter(stream, System.Text.Encoding.UTF8))
                    {
                        // Use a version that is larger than 0x100 to avoid any conflict
                        // with the .NET Memory Profiler prior to V5 that didn't have
                        // projects and wrote the byte 0x01 at the beginning of the data.
                        writer.Write(0x110);

                        // Projects whose FilePath is empty are skipped in both passes, so the
                        // count written first matches the number of strings that follow. Example:
                        // paths "a.prfproj", "" and "b.prfproj" write a count of 2 and then the
                        // two non-empty paths.
                        var projects = m_application.GetLoadedProjects();
                        int projectCount = 0;
                        for (int i = 0; i < projects.Length; ++i)
                        {
                            if (projects[i].FilePath.Length > 0)
                            {
                                ++projectCount;
                            }
                        }

                        writer.Write(projectCount);

                        for (int i = 0; i < projects.Length; ++i)
                        {
                            var projectFilePath = projects[i].FilePath;
                            if (projectFilePath.Length > 0)
                            {
                                writer.Write(projectFilePath);
                            }
                        }

                        // Written last because readers from version 0x110 on expect it after the
                        // list. An empty string stands for no active project, and a project with
                        // an empty FilePath looks the same.
                        writer.Write(m_application.ActiveProject != null ? m_application.ActiveProject.FilePath : "");
                    }
                }
                catch (Exception ex)
                {
                    // Fatal exceptions propagate; anything else is logged without the exception,
                    // and 0 is still returned.
                    if (ExceptionManager.IsFatalException(ex))
                    {
                        throw;
                    }
                    dbgLogger.Error("Failed to write solution options.");
                }
            }
            return 0;
        }

        #endregion
    }
    #endregion
}
