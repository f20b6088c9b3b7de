/*
 * Runs the main profiler window. It owns a ProfilerComparison and the page and details presenters,
 * listens to comparison, session and application events, and keeps the view model's commands, tab
 * pages, status line and field sets in step with them. Each comparison change goes through
 * ComparisonChanged, which cancels stale work, rewires the session, restarts the analysis and
 * passes the change to every registered DetailsPresenterBase. Analysis and filter comparisons run
 * as async operations; a result that arrives while filters are being compared is held in
 * m_pendingResult and applied when that operation finishes. Starting, stopping, saving and
 * snapshot comparison run as ProfilerTaskScheduler tasks, and details navigation is kept in a
 * back/forward list with a current index.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using Debug = System.Diagnostics.Debug;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DevExpress.Mvvm;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.IO;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.RealTime.Presenters;
using GaltaVan.NetMemProfiler.ResourceTracker;
using GaltaVan.NetMemProfiler.ResourceTracker.Presenters;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Memory.Filters;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Represents the MVP-presenter for the main view of the profiler.
    /// Defines the standard profiler user interface.
    /// </summary>
    public class ProfilerMainPresenter : ScreenPresenter, IProfilerMainPresenter, ISnapshotNavigator, IDisposable
    {
        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        public const string ApplicationName = ".NET Memory Profiler";

        /// <summary>Constant indicating span of view name caption</summary>
        private const int MaxCaptionLength = 50;

        /// <summary>
        /// Static logger shared by all instances. StartProfilerAsync uses it for its log scope and
        /// StartAttachProfilingAsync uses it to record attach failures.
        /// </summary>
        private static readonly ILogger dbgLogger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.StdProfilerMainView");

        private static readonly object s_syncRoot = new object();

        /// <summary>Indicates whether first session is handled</summary>
        private static bool isFirstSession = true;

        /// <summary>
        /// Static settings store shared by all instances. Only the
        /// "ResourceTrackerSymbolsInitialized" flag is read and written here, in
        /// PromptResourceTrackerSymbols, so the symbol prompt is remembered across windows.
        /// </summary>
        private static ProfilerSettingsProvider settings = new ProfilerRegistrySettingsProvider(false);

        /// <summary>
        /// Static stopwatch that times how long UpdateAnalysisResultAsync spends notifying
        /// presenters of a new analysis result.
        /// </summary>
        private static readonly StopwatchEx UpdateAnalysisResultStopwatch = new StopwatchEx("UpdateAnalysisResult");

        private static readonly StopwatchEx BgUpdateAnalysisResultStopwatch = new StopwatchEx("BgUpdateAnalysisResult");

        /// <summary>
        /// Registers the default value false for the symbols flag, so the indexer in
        /// PromptResourceTrackerSymbols finds a bool before the user has ever answered the prompt.
        /// </summary>
        static ProfilerMainPresenter()
        {
            // The entry must exist before any presenter is built, because
            // PromptResourceTrackerSymbols reads it with "as bool?" and treats anything other than
            // true as "not yet initialized".
            settings.InitSettings(new[] { new ProfilerSettingsProvider.SettingsEntry("ResourceTrackerSymbolsInitialized", false) });
        }

        /// <summary>
        /// The concrete application, not just the ProfilerApplication interface, because the
        /// constructor and Dispose use members such as GetSettingsProvider, AddPresenter and
        /// RemoveView.
        /// </summary>
        private readonly ProfilerApplicationImpl m_application;

        /// <summary>
        /// Presenter-wide display and analysis options. Its PropertyChanged event is the trigger
        /// for rerunning the analysis in presenterSettings_PropertyChanged.
        /// </summary>
        private readonly ProfilerPresenterSettings m_presenterSettings;

        // Hold a direct reference to EventInvoker to avoid having to retrieve it
        // through m_comparison/m_session
        private readonly EventInvoker eventInvoker;

        /// <summary>
        /// The scheduler whose tasks drive HasActiveTask, which nearly every command's CanExecute
        /// checks. The constructor requires that it shares the comparison's EventInvoker.
        /// </summary>
        private readonly ProfilerTaskScheduler m_taskScheduler;

        /// <summary>
        /// The comparison whose session, process, snapshots and version this presenter mirrors.
        /// Dispose sets it to null after disposing it.
        /// </summary>
        private ProfilerComparison m_comparison;

        private ReadOnlyCollection<ComparedTypeInfo> m_comparedFilteredTypes = ArrayUtilities<ComparedTypeInfo>.EmptyCollection;

        /// <summary>
        /// Last seen primary snapshot. ComparisonChanged compares it with the comparison's current
        /// value to decide whether the compared snapshots changed.
        /// </summary>
        private ProcessSnapshotHeader m_selectedSnapshot = ProcessSnapshotHeader.Empty;
        /// <summary>
        /// Last seen comparison snapshot, used the same way as m_selectedSnapshot.
        /// </summary>
        private ProcessSnapshotHeader m_comparisonSnapshot = ProcessSnapshotHeader.Empty;
        /// <summary>
        /// Every details presenter that receives the session, process, snapshot, version, analysis
        /// and filter notifications. AddDetailsPresenter does not add duplicates.
        /// </summary>
        private List<DetailsPresenterBase> m_allDetailsPresenters = new List<DetailsPresenterBase>();
        /// <summary>
        /// True once a page has been activated through NotifyViewActivated. While it is false,
        /// UpdateMainTabPages may pick the page itself. A session change resets it.
        /// </summary>
        private bool viewUserActivated;

        /// <summary>
        /// Cached union of session, project and default filters. Null means GetActiveFilters must
        /// rebuild it. A session change or UpdateActiveFilters clears it.
        /// </summary>
        private ReadOnlyCollection<TypeInstancesFilterDefinition>? m_activeFilters;

        /// <summary>
        /// Last seen comparison version. It is an object, so != in ComparisonChanged compares
        /// references: any newly assigned version object counts as a change.
        /// </summary>
        private object? m_comparisonVersion;
        /// <summary>
        /// Last seen primary process. ComparisonChanged compares it with the comparison's process
        /// and notifies presenters when it differs.
        /// </summary>
        private ProfiledProcess? m_process;
        /// <summary>
        /// Backing field of Session. Its setter moves the event subscriptions from the old session
        /// to the new one.
        /// </summary>
        private ProfilerSession? m_session;
        /// <summary>
        /// Last seen DualSessions flag. A change means the available field sets must be recomputed.
        /// </summary>
        private bool m_dualSessions;
        /// <summary>
        /// The result being shown or filled. It may be an unfinished result that an analysis
        /// operation is still adding to incrementally.
        /// </summary>
        private AnalysisResult? m_analysisResult;

        /// <summary>
        /// A result that arrived while a filters operation was running. FinishFiltersAsyncOp
        /// applies it once that operation ends; a later result replaces an earlier one still
        /// waiting.
        /// </summary>
        private AnalysisResult? m_pendingResult;

        // Used to ensure that the UI is only updated once while an async analysis task is active.
        private bool m_incrementResultsUpdated;
        /// <summary>
        /// Set when further incremental results arrive after the first UI update.
        /// UpdateAnalysisResult and analysis completion clear it.
        /// </summary>
        private bool m_hasIncrementalAnalysisResults;

        // Presenters
        //
        private SessionDocumentViewModel? documentModel;
        /// <summary>
        /// The view model cast from the base class's ViewModel. All commands, pages and the status
        /// line live on it.
        /// </summary>
        private ProfilerMainViewModel mainViewModel;
        /// <summary>
        /// Shows which snapshots are being compared. DoCompareSnapshots tells it about each new
        /// comparison before the work starts.
        /// </summary>
        private SnapshotSelector snapshotSelector;
        private StartProfilingPresenter? m_startProfilingPresenter;
        private TasksPresenter? m_tasksPresenter;
        private TypesAndResourcesPresenter? m_typesAndResourcesPresenter;
        private TypeAndResourceDetailsPresenter? typeAndResourceDetailsPresenter;
        private TypeDetailsPresenter? m_typeDetailsPresenter;
        private ResourceDetailsPresenter? m_resourceDetailsView;
        private TypeAndResourceInstanceDetailsPresenter? typeAndResourceInstanceDetailsPresenter;
        private TypeInstanceDetailsPresenter? m_typeInstanceDetailsPresenter;
        private ResourceInstanceDetailsPresenter? m_resourceInstanceDetailsPresenter;
        private CallStacksAndMethodsPresenter? m_callStacksPresenter;
        private GridInstanceDetailsToolTipPresenter? gridInstanceDetailsToolTipPresenter;
        private NativeMemoryPresenter? m_nativeMemoryView;
        private GaltaVan.Profiler.RealTime.Presenters.RealTimePresenter? realTimePresenter2;

        /// <summary>
        /// The primary session when it is an ActiveSession, with StateChanged and
        /// RuntimeVersionMismatch hooked. UpdateActiveSession keeps it current. IsProfiling and the
        /// start and stop commands read it.
        /// </summary>
        private ActiveSession? m_activeSession;

        /// <summary>
        /// Set while PrepareClose runs; IsClosing reports it.
        /// </summary>
        private bool m_closing;
        /// <summary>
        /// Status message for the running analysis. Every update disposes it and, if an operation
        /// is still active, creates a new one.
        /// </summary>
        private ActiveStatusMessage? m_analysisMessage;
        /// <summary>
        /// The analysis operation in progress, or null. While it is non-null, CheckPendingAnalysis
        /// does not start a queued duplicates analysis.
        /// </summary>
        private AsyncOp<AnalysisResult>? m_analysisOperation;
        private bool m_activeStatusAllowCancel;
        /// <summary>
        /// Text of the status tracker's top message, or "" when there is none. A non-empty value
        /// makes CreateProfilerStatus hide the counts.
        /// </summary>
        private string m_activeStatusMessage = "";
        /// <summary>
        /// The operation attached to the top status message. The cancel-analysis command cancels
        /// it.
        /// </summary>
        private OpInfo? activeStatusOp;
        /// <summary>
        /// The filters or result-apply operation in progress. While it is non-null,
        /// UpdateAnalysisResult parks new results in m_pendingResult.
        /// </summary>
        private AsyncOp? m_filtersAsyncOp;
        /// <summary>
        /// Status message for m_filtersAsyncOp, managed the same way as m_analysisMessage.
        /// </summary>
        private ActiveStatusMessage? m_filtersMessage;

        /// <summary>
        /// Handles clicks on issue links. It is passed to the grid tooltip presenter and used by
        /// the LinkClick command.
        /// </summary>
        private IAnalysisIssueLinkHandler issueLinkHandler;

        /// <summary>
        /// Dialog service given to the constructor. DialogServices prefers the view model's service
        /// and falls back to this one; some dialogs call this field directly.
        /// </summary>
        private IDialogServices dialogService;

        /// <summary>
        /// Formats names in C# syntax; the second constructor argument is passed as true.
        /// </summary>
        private Metadata.NameProvider nameProvider = new Metadata.NameProvider(SyntaxLanguage.CSharp, true);

        /// <summary>
        /// The details presenter that was last activated. Used to spot real page switches and to
        /// decide which presenter's state changes enter the history.
        /// </summary>
        private IDetailsPresenter? m_activeView;

        /// <summary>
        /// Set while this class switches views itself (back, forward or a page choice), so
        /// NotifyViewActivated and Presenter_BeforeStateKeyChange add no history entries.
        /// </summary>
        private bool activatingView;

        /// <summary>
        /// Navigation history. Entries after detailsHistoryIndex are forward entries and are
        /// dropped when navigation branches.
        /// </summary>
        private List<DetailsEntry> detailsHistory = new List<DetailsEntry>();

        /// <summary>
        /// Index of the current entry in detailsHistory. ClearDetailsHistory sets it to 0 even
        /// though the list is then empty.
        /// </summary>
        private int detailsHistoryIndex = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProfilerMainPresenter"/> class.
        /// </summary>
        /// <param name="application">The profiler application.</param>
        /// <param name="comparison">The current profiling comparison.</param>
        /// <param name="taskScheduler">The task scheduler.</param>
        /// <param name="dialogService">The dialog service.</param>
        public ProfilerMainPresenter(ProfilerApplicationImpl application, ProfilerComparison? comparison, ProfilerTaskScheduler taskScheduler, IDialogServices dialogService)
            : base(null, ProfilerMainViewModel.Create())
        {
            // Fields are assigned before any event is hooked, because the handlers read them.
            m_application = application;
            // Without a comparison, one is created on the scheduler's EventInvoker, or on a new
            // one when no scheduler was given. This way the equality check below passes for
            // comparisons created here.
            m_comparison = comparison ?? application.CreateComparison(taskScheduler != null ? taskScheduler.EventInvoker : new EventInvoker());

            // Cached once, so the comparison can be set to null in Dispose while EventInvoker and
            // SyncContext still work.
            eventInvoker = m_comparison.EventInvoker;

            this.dialogService = dialogService;

            FieldCaptions = new FieldCaptions();

            m_taskScheduler = taskScheduler;
            // Events from the comparison and the scheduler must arrive through the same invoker. A
            // comparison passed in from outside on another invoker is rejected.
            if (taskScheduler != null && taskScheduler.EventInvoker != m_comparison.EventInvoker)
            {
                throw new InvalidOperationException("EventInvoker of the ProfilerComparison and TaskScheduler must be the same.");
            }

            // Settings are loaded from the application's "SessionPresenter" provider and raise
            // their changes through this presenter's invoker.
            m_presenterSettings = new ProfilerPresenterSettings(eventInvoker, m_application.GetSettingsProvider( "SessionPresenter"));

            // The comparison gets the same scheduler that this presenter uses for its tasks.
            m_comparison.SetTaskScheduler(m_taskScheduler);
            // Each finished task refreshes the UI, so commands that test HasActiveTask are
            // evaluated again.
            m_taskScheduler.TaskFinished += TaskSchedulerTaskFinished;

            // All three comparison events lead to ComparisonChanged. Only the compared-snapshots
            // event forces the snapshot notifications.
            m_comparison.ComparedSnapshotsChanged += comparison_ComparedSnapshotsChanged;
            m_comparison.PrimarySessionChanged += comparison_SessionChanged;
            m_comparison.VersionChanged += comparison_VersionChanged;

            // Application-level events. Dispose removes each of these subscriptions.
            m_application.DefaultSettings.SettingsChanged += application_DefaultSettingsChanged;
            m_application.Preferences.PreferencesChanged += application_PreferencesChanged;
            m_application.StatusMessageTracker.MessagesChanged += StatusMessageTracker_MessagesChanged;

            m_application.IgnoredIssuesChanged += application_IgnoredIssuesChanged;
            m_application.FiltersChanged += application_FiltersChanged;

            mainViewModel = (ProfilerMainViewModel)base.ViewModel;
            // The view model shares the same settings object, so toggles made in the view and here
            // act on one instance.
            mainViewModel.Settings = PresenterSettings;

            // The document view model is created before the first-session flag is changed.
            documentModel = new SessionDocumentViewModel(this);

            // Only the first presenter created in the process sees true, because the static flag
            // is cleared right after it is read.
            documentModel.IsFirstSession = isFirstSession;
            isFirstSession = false;

            snapshotSelector = new SnapshotSelector(this, mainViewModel.SnapshotSelector);

            // A read-only wrapper over the same list, so it shows later history changes without
            // being rebuilt.
            DetailsHistory = new ReadOnlyCollection<DetailsEntry>(detailsHistory);

            // Registers with the application; Dispose calls RemoveView to undo this.
            m_application.AddPresenter(this);

            // Issue links are handled by StdIssueLinkHandler, which gets this presenter.
            issueLinkHandler = new StdIssueLinkHandler(this);

            // Every page presenter gets this presenter as its owner. They are created before
            // InitCommandBindings and InitMainTabPages, which dereference them.
            m_startProfilingPresenter = new StartProfilingPresenter(this);

            // The tasks presenter's view model is also exposed directly as the main view model's
            // TasksView.
            m_tasksPresenter = new TasksPresenter(this);
            mainViewModel.TasksView = m_tasksPresenter.ViewModel;

            m_typesAndResourcesPresenter = new TypesAndResourcesPresenter(this);
            m_typeDetailsPresenter = new TypeDetailsPresenter(this);
            m_resourceDetailsView = new ResourceDetailsPresenter(this);
            // The combined details page wraps the type and resource details presenters that were
            // just created.
            typeAndResourceDetailsPresenter = new TypeAndResourceDetailsPresenter(this, m_typeDetailsPresenter, m_resourceDetailsView);

            m_typeInstanceDetailsPresenter = new TypeInstanceDetailsPresenter(this);
            m_resourceInstanceDetailsPresenter = new ResourceInstanceDetailsPresenter(this);
            // The combined instance page wraps the type and resource instance presenters in the
            // same way.
            typeAndResourceInstanceDetailsPresenter = new TypeAndResourceInstanceDetailsPresenter(this, m_typeInstanceDetailsPresenter, m_resourceInstanceDetailsPresenter);

            m_callStacksPresenter = new CallStacksAndMethodsPresenter(this, Application.DecompilerService);
            gridInstanceDetailsToolTipPresenter = new GridInstanceDetailsToolTipPresenter(this, issueLinkHandler);
            m_nativeMemoryView = new NativeMemoryPresenter(this);
            // The real-time page gets the application's series factory manager.
            realTimePresenter2 = new GaltaVan.Profiler.RealTime.Presenters.RealTimePresenter(this, m_application.RealTimeSeriesFactoryManager);

            // The types page counts as active from the start, so the first activation of another
            // page is treated as a switch.
            m_activeView = m_typesAndResourcesPresenter;

            // Starts with an empty history and raises DetailsHistoryChanged.
            ClearDetailsHistory();

            // A session that is already active gets callbacks routed to this presenter, so leak
            // reports and background-work notices reach it.
            if (Comparison.PrimarySession is ActiveSession activeSession2)
            {
                activeSession2.SessionCallbacks = new SessionCallbacks(this);
            }
            // Needs gridInstanceDetailsToolTipPresenter and m_callStacksPresenter, which are
            // dereferenced with !, so it must run after they are created.
            InitCommandBindings();
            // Fills the page list in a fixed order. UpdateMainTabPages uses that order when it
            // falls back to the first available page.
            InitMainTabPages();

            // Only an existing comparison is loaded right away, with the snapshot notifications
            // forced on.
            if (comparison != null)
            {
                ComparisonChanged(true);
            }

            // Copied before the PropertyChanged subscription below, so this first assignment
            // neither writes back to preferences nor restarts the analysis.
            m_presenterSettings.AutoDetectDuplicates = m_application.Preferences.AutoDetectDuplicates;

            // Changes to OnlyNewIssues, IgnoreRuntimeIssues or AutoDetectDuplicates rerun the
            // analysis; any change refreshes the field captions.
            m_presenterSettings.PropertyChanged += presenterSettings_PropertyChanged;

            // Activation of any top-level page passes through NotifyViewActivated, which tracks
            // the active view and records history.
            m_typesAndResourcesPresenter.Activated += presenter_Activated;

            typeAndResourceDetailsPresenter.Activated += presenter_Activated;
            // The combined pages also report state-key changes, so switching type or instance
            // within a page adds a history entry.
            typeAndResourceDetailsPresenter.BeforeStateKeyChange += Presenter_BeforeStateKeyChange;

            typeAndResourceInstanceDetailsPresenter.Activated += presenter_Activated;
            typeAndResourceInstanceDetailsPresenter.BeforeStateKeyChange += Presenter_BeforeStateKeyChange;

            // The resource instance presenter is hooked directly, so its own activation also
            // updates m_activeView.
            m_resourceInstanceDetailsPresenter.Activated += presenter_Activated;

            m_callStacksPresenter.Activated += presenter_Activated;
            m_nativeMemoryView.Activated += presenter_Activated;
            realTimePresenter2.Activated += presenter_Activated;

            // Captions depend on ShowPerSec, ShowUtilPercent and whether the resource tracker is
            // enabled.
            UpdateFieldCaptions();

            Application.UpdateUI();

            // The start page is shown first.
            m_startProfilingPresenter.Activate();
        }

        /// <summary>
        /// Occurs when the session of the main view has changed.
        /// </summary>
        public event EventHandler SessionChanged;

        /// <summary>
        /// Occurs when the compared snapshots have changed.
        /// </summary>
        public event EventHandler ComparedSnapshotsChanged;

        /// <summary>
        /// Occurs when the analysis result has changed.
        /// </summary>
        public event EventHandler AnalysisResultChanged;

        /// <summary>
        /// Occurs when the available field sets have changed.
        /// </summary>
        public event EventHandler AvailableFieldSetsChanged;

        /// <summary>
        /// Occurs when the active status message has changed.
        /// </summary>
        public event EventHandler ActiveStatusMessageChanged;

        /// <summary>
        /// Occurs when the active details view has changed.
        /// </summary>
        public event EventHandler DetailsChanged;

        /// <summary>
        /// Gets the current session history.
        /// </summary>
        public IReadOnlyList<DetailsEntry> DetailsHistory { get; }

        private void Presenter_BeforeStateKeyChange(object? sender, EventArgs e)
        {
            // Only the visible presenter's changes are recorded, and none while back/forward or
            // code is switching views. The cast requires the sender to implement
            // INavigatableDetailsPresenter.
            if (sender == m_activeView && !activatingView)
            {
                INavigatableDetailsPresenter live = (INavigatableDetailsPresenter)sender;
                // The entry captures the presenter before its key changes. With updatePrevState
                // true, the previous last entry first saves its current state.
                AddDetailsEntry(new DetailsEntry(live), true);
            }
        }

        private void TaskSchedulerTaskFinished(object sender, EventArgs e)
        {
            // Re-evaluates the UI after each task, since nearly every CanExecute depends on
            // HasActiveTask.
            m_application.UpdateUI();
        }

        /// <summary>
        /// Gets the dialog services of the profiler presenter.
        /// </summary>
        public IDialogServices DialogServices =>
            ViewModel.DialogServices ?? dialogService;

        /// <summary>
        /// Activates the sessions.
        /// </summary>
        public override void Activate()
        {
            // The base activation runs first, then this view becomes the application's current
            // view.
            base.Activate();

            Application.CurrentView = this;
        }

        private void FieldSetsCommandData_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only FieldSet values are applied. A null or other selection leaves
            // PresenterSettings.FieldSet as it was.
            if (mainViewModel.FieldSetsCommandData.SelectedItem is FieldSet fieldSet)
            {
                PresenterSettings.FieldSet = fieldSet;
            }
        }

        /// <summary>
        /// Each command data pairs an execute action with a CanExecute lambda that may also set
        /// IsChecked or Visible. Almost every lambda returns false while HasActiveTask is true.
        /// </summary>
        private void InitCommandBindings()
        {
            // Save is enabled only when the current session reports changes. Execution is
            // fire-and-forget through Forget().
            mainViewModel.SaveCommandData = new NewCommandData(
                cd => SaveSessionAsync().Forget(),
                cd => !HasActiveTask && Session != null && Session.IsModified);

            // Save As only needs something savable: at least one snapshot or real-time data.
            mainViewModel.SaveAsCommandData = new NewCommandData(
                cd => SaveSessionAsAsync(true).Forget(),
                cd => !HasActiveTask && CanSaveSession());

            // The toggles only flip a PresenterSettings flag. Any follow-up, such as an analysis
            // rerun, happens in presenterSettings_PropertyChanged.
            mainViewModel.ShowPerSecCommandData = new CheckCommandData(
                cmd =>
                {
                    PresenterSettings.ShowPerSec = !PresenterSettings.ShowPerSec;
                },
                cmd =>
                {
                    cmd.IsChecked = PresenterSettings.ShowPerSec;
                    return !HasActiveTask;
                });

            mainViewModel.IgnoreFrameworkIssuesCommandData = new CheckCommandData(
                cmd =>
                {
                    PresenterSettings.IgnoreRuntimeIssues = !PresenterSettings.IgnoreRuntimeIssues;
                },
                cmd =>
                {
                    cmd.IsChecked = PresenterSettings.IgnoreRuntimeIssues;
                    return !HasActiveTask;
                });

            mainViewModel.OnlyNewIssuesCommandData = new CheckCommandData(
                cmd =>
                {
                    PresenterSettings.OnlyNewIssues = !PresenterSettings.OnlyNewIssues;
                },
                cmd =>
                {
                    // Shown as checked only when the comparison has new and removed data.
                    // AnalysisSettings applies the same AND, so the option has no effect
                    // otherwise.
                    cmd.IsChecked = PresenterSettings.OnlyNewIssues && Comparison.HasNewAndRemovedData;
                    return !HasActiveTask && Comparison.HasNewAndRemovedData;
                });

            mainViewModel.ShowPercentCommandData = new CheckCommandData(
                cmd =>
                {
                    PresenterSettings.ShowUtilPercent = !PresenterSettings.ShowUtilPercent;
                },
                cmd =>
                {
                    cmd.IsChecked = PresenterSettings.ShowUtilPercent;
                    return !HasActiveTask;
                });

            mainViewModel.ShowConditionalFormattingCommandData = new CheckCommandData(
                cd =>
                {
                    PresenterSettings.ShowConditionalFormatting = !PresenterSettings.ShowConditionalFormatting;
                },
                cd =>
                {
                    cd.IsChecked = PresenterSettings.ShowConditionalFormatting;
                    return !HasActiveTask;
                });

            mainViewModel.UseTotalsConditionalFormattingCommandData = new CheckCommandData(
                cd =>
                {
                    PresenterSettings.UseTotalsConditionalFormatting = !PresenterSettings.UseTotalsConditionalFormatting;
                },
                cd =>
                {
                    cd.IsChecked = PresenterSettings.UseTotalsConditionalFormatting;
                    return !HasActiveTask;
                });

            // The execute action is empty. Selecting a field set changes SelectedItem, and the
            // PropertyChanged handler attached below applies it.
            mainViewModel.FieldSetsCommandData = new ListCommandData(
                cmd =>
                {
                },
                cmd =>
                {
                    return !HasActiveTask;
                }
                );
            // This handler is the only path from the field-set list to PresenterSettings.FieldSet.
            mainViewModel.FieldSetsCommandData.PropertyChanged += FieldSetsCommandData_PropertyChanged;

            // Toggles peak tracking in the active session's settings, or in the application
            // defaults when no active session exists.
            mainViewModel.TrackPeakSnapshotCommandData = new CheckCommandData(
                cmdData =>
                {
                    SessionSettings? settings = null;
                    if (m_activeSession != null)
                    {
                        settings = m_activeSession.Settings;
                    }
                    else
                    {
                        settings = m_application.DefaultSettings;
                    }
                    settings.TrackPeakMemory = !settings.TrackPeakMemory;
                },
                cmdData =>
                {
                    // Enabled only in the Professional edition or higher. For an active session
                    // its settings apply unless it is attached; with no session at all the
                    // defaults apply. A loaded non-active session leaves settings null.
                    if (ProfilerSettings.Edition >= ProfilerEdition.Professional)
                    {
                        SessionSettings? settings = null;
                        if (m_activeSession != null)
                        {
                            if(!m_activeSession.IsAttached)
                                settings = m_activeSession.Settings;
                        }
                        else if( m_session == null)
                        {
                            settings = m_application.DefaultSettings;
                        }

                        // Peak tracking is offered only with instance tracking off. For example,
                        // an attached session or InstanceTracking other than None ends below:
                        // unchecked and disabled.
                        if (settings != null && settings.InstanceTracking == InstanceTracking.None)
                        {
                            cmdData.IsChecked = settings.TrackPeakMemory;

                            return !HasActiveTask;
                        }
                    }

                    cmdData.IsChecked = false;

                    return false;
                    });

            // Starts again from an existing, non-import active session. A new session is built
            // from its project, processes, settings, layouts and rules, remote or local, and then
            // StartProfilerAsync runs.
            mainViewModel.StartProfilerCommandData = new NewCommandData(
                async cmdData =>
                {
                    // Does nothing while the current session is in any state other than Idle or
                    // Stopped.
                    if (IsProfiling)
                    {
                        return;
                    }

                    ActiveSession? session = m_activeSession;

                    if (session == null || session.StartInfo.ProfilingType == ProfilingType.MemoryDumpImport)
                    {
                        return;
                    }

                    // Creating the session runs as a scheduler task, so HasActiveTask disables
                    // other commands in the meantime.
                    using (ProfilerAsyncTask asyncTask = TaskScheduler.BeginTask())
                    {
                        if (session.RemoteAgentConnectionInfo != null)
                        {
                            OpInfo opInfo = new OpInfo();
                            Task<ActiveSession> remoteSessionTask = Application.CreateRemoteSessionAsync(
                                 session.RemoteAgentConnectionInfo, session.CredentialsProvider,
                                 session.Project, session.StartProcesses, session.Settings, session.RealTimeLayouts,
                                 session.InstanceDataCollectionRules,
                                 session.Comparison, null, opInfo.Token);

                            // Waits synchronously for the remote session. Errors are shown to the
                            // user through ErrorAction.ShowMessage.
                            asyncTask.WaitForFinished(new AsyncOp(remoteSessionTask, null), ErrorAction.ShowMessage);
                            session = remoteSessionTask.Result;
                        } else
                        { 
                        // Local sessions are created synchronously with the same configuration
                        // plus LoadSymbols.
                        session = Application.CreateLocalSession(session.Project, session.StartProcesses, session.Settings, session.RealTimeLayouts,
                            session.InstanceDataCollectionRules, session.Comparison, session.LoadSymbols, null);
                        }
                    }

                    try
                    {
                        // StartProfilerAsync works on Comparison.PrimarySession, not on the local
                        // session variable.
                        await StartProfilerAsync();
                    }
                    finally
                    {
                        // The newly created session is released after the start attempt, whether
                        // it succeeded or threw.
                        if (session != null)
                        {
                            session.Release();
                        }
                    }
                },
                cmdData =>
                {
                    // The command is visible only when starting again is possible: an active,
                    // non-import session that is not profiling.
                    if (cmdData != null)
                    {
                        ActiveSession? session = m_activeSession;
                        if (session != null
                            && !IsProfiling && session.StartInfo.ProfilingType != ProfilingType.MemoryDumpImport)
                        {
                            cmdData.Visible = true;
                            return !HasActiveTask;
                        }
                        cmdData.Visible = false;
                    }
                    return false;
                });

            // Stop issues ProfilerStop.Stop, which offers a save prompt with Cancel, without
            // blocking the caller.
            mainViewModel.StopProfilerCommandData = new NewCommandData(
                cmdData =>
                {
                    if (IsProfiling)
                    {
                        StopProfilerAsync(ProfilerStop.Stop).Forget();
                    }
                },
                cmdData =>
                {
                    // Visibility is the opposite of the start command: hidden exactly when Start
                    // is shown, otherwise visible and enabled only while profiling.
                    if (cmdData != null)
                    {
                        ActiveSession? session = m_activeSession;
                        if (session != null
                            && !IsProfiling && session.StartInfo.ProfilingType != ProfilingType.MemoryDumpImport)
                        {
                            cmdData.Visible = false;
                            return false;
                        }
                        cmdData.Visible = true;

                        return IsProfiling && !HasActiveTask;
                    }
                    return false;
                }
                );

            // Opens the failed leak-assertion dialog; visible and enabled only when the primary
            // process has memory leaks.
            mainViewModel.ShowMemLeakCommandData = new NewCommandData(
                cmdData =>
                {
                    ShowFailedMemLeakAssertions();
                },
                cmdData =>
                {
                    if (cmdData != null)
                        cmdData.Visible = HasMemoryLeaks;

                    return HasMemoryLeaks;
                }
            );

            // Bound directly to the routed ShowDetails command.
            mainViewModel.ShowDetailsCommandData = new NewCommandData(ProfilerCommands.ShowDetails);

            // Cancels the operation behind the top status message.
            mainViewModel.CancelAnalysisCommandData = new NewCommandData(_ =>
                {
                    if (activeStatusOp != null)
                    {
                        // When that operation is the analysis, queued duplicate analyses are also
                        // dropped, so CheckPendingAnalysis does not start them after the cancel.
                        if (activeStatusOp == m_analysisOperation?.OpInfo)
                        {
                            pendingAnalyses.Clear();
                        }
                        activeStatusOp.Cancel();
                    }
                }, cmdData =>
                {
                    if (activeStatusOp != null)
                    {
                        cmdData.Visible = true;
                        return !HasActiveTask;
                    }
                    else
                    {
                        if (cmdData != null)
                            cmdData.Visible = false;

                        return false;
                    }
                });

            // The three duplicate options act like radio buttons: each sets one
            // DuplicateAnalysisLevel, and the checked one is the level that matches.
            mainViewModel.NoAutoDetectTrivialDuplicatesCommandData = new CheckCommandData(
                state =>
                {
                    // Setting the level raises PropertyChanged. The handler stores the level in
                    // preferences and reruns the analysis, keeping the result.
                    m_presenterSettings.AutoDetectDuplicates = DuplicateAnalysisLevel.None;
                },
                state =>
                {
                    state.IsChecked = (m_presenterSettings.AutoDetectDuplicates == DuplicateAnalysisLevel.None);
                    return !HasActiveTask;
                });

            mainViewModel.OnlyDetectTrivialDuplicatesCommandData = new CheckCommandData(
                state =>
                {
                    m_presenterSettings.AutoDetectDuplicates = DuplicateAnalysisLevel.OnlyTrivial;
                },
                state =>
                {
                    state.IsChecked = (m_presenterSettings.AutoDetectDuplicates == DuplicateAnalysisLevel.OnlyTrivial);
                    return !HasActiveTask;
                });

            mainViewModel.AutoDetectAllDuplicatesCommandData = new CheckCommandData(
                state =>
                {
                    m_presenterSettings.AutoDetectDuplicates = DuplicateAnalysisLevel.All;
                },
                state =>
                {
                    state.IsChecked = (m_presenterSettings.AutoDetectDuplicates == DuplicateAnalysisLevel.All);
                    return !HasActiveTask;
                });

            // Queues a full duplicates analysis with null types. It is enabled only when the
            // comparison has potential duplicates.
            mainViewModel.DetectDuplicatesCommand = new DelegateCommand(
                () => AnalyseFullDuplicates(null),
                () => !HasActiveTask && Comparison.HasAnyPotentialDuplicates);

            // Opens the snapshot rename dialog; it needs a session with at least one snapshot.
            mainViewModel.ManageSnapshotsCommand = new DelegateCommand(
                () => ManageSnapshots(), () => !HasActiveTask && (Session?.HasAnySnapshot ?? false));

            var commandMappings = mainViewModel.CommandMappings;
            // The tag is passed on as IssueLinkTag. A tag of another type reaches the handler as
            // null.
            commandMappings.Add<object>(ProfilerCommands.LinkClick,
                (tag) =>
                {
                    issueLinkHandler.HandleIssueLinkClick(tag as IssueLinkTag);
                }, (tag) => !HasActiveTask);

            // Instance rows' dynamic tooltips (DynamicToolTipControl's default command).
            commandMappings.Add(new CommandMapping(GaltaVan.NetMemProfiler.WpfControls.DynamicToolTipControl.GetToolTipCommand,
                gridInstanceDetailsToolTipPresenter!.DynamicToolTipCommand));

            // Back and forward map to the standard navigation commands, gated by the history index
            // and by HasActiveTask.
            commandMappings.Add(NavigationCommands.BrowseBack,
                DetailsBack, () => !HasActiveTask && HasBackEntry);

            commandMappings.Add(NavigationCommands.BrowseForward,
                DetailsForward, () => !HasActiveTask && HasForwardEntry);

            // Peak snapshot collection is left to the application, which also decides CanExecute.
            commandMappings.Add(ProfilerCommands.CollectPeakSnapshot,
                () => CollectPeakSnapshot(), () => Application.CanCollectPeakSnapshot(this));
            // Reset is allowed only while a running active session tracks peak memory and already
            // has a peak snapshot.
            commandMappings.Add(ProfilerCommands.ResetPeakSnapshot,
                                                        () => ResetPeakSnapshot(), () => CanResetPeakSnapshot && !HasActiveTask);
            commandMappings.Add(ProfilerCommands.ManageFilters, () => Application.ManageFilters(Session));
            // Viewing tasks requires an active (live) session.
            commandMappings.Add(ProfilerCommands.ViewTasks,
                () => m_tasksPresenter.Activate(),
                () => Session is ActiveSession);
            // The command parameter holds the FunctionVisibilityLevel. Its item is checked when it
            // equals the current setting.
            commandMappings.Add<CheckCommandData>(ProfilerCommands.FramesVisibilityLevel,
                cd =>
                {
                    PresenterSettings.FramesVisibilityLevel = (FunctionVisibilityLevel)cd.CommandParameter;
                },
                cd =>
                {
                    cd.IsChecked = (FunctionVisibilityLevel)cd.CommandParameter == PresenterSettings.FramesVisibilityLevel;
                    return true;
                });
            // Same pattern, but applied to the call-stacks presenter's top-function visibility.
            commandMappings.Add<CheckCommandData>(ProfilerCommands.TopFunctionVisibilityLevel,
                cd => m_callStacksPresenter!.Settings.TopFunctionVisibility = (FunctionVisibilityLevel)cd.CommandParameter,
                cd =>
                {
                    cd.IsChecked = (FunctionVisibilityLevel)cd.CommandParameter == m_callStacksPresenter!.Settings.TopFunctionVisibility;
                    return true;
                });

            // The application's and the view's own commands for the profiler commands that the menus raise.
            commandMappings.Add(new CommandMapping(ProfilerCommands.SaveProject, Application.ViewModel.SaveProjectCommand));
            // The project and layout commands are taken from the application's view model.
            commandMappings.Add(new CommandMapping(ProfilerCommands.SaveProjectAs, Application.ViewModel.SaveProjectAsCommand));
            commandMappings.Add(new CommandMapping(ProfilerCommands.ResetLayout, Application.ViewModel.ResetLayoutCommand));
            // The routed command reuses the command data's Command, so menus and buttons share one
            // execute and CanExecute path, including its Visible updates.
            commandMappings.Add(ProfilerCommands.Stop, () => mainViewModel.StopProfilerCommandData.Command.Execute(mainViewModel.StopProfilerCommandData),
                () => mainViewModel.StopProfilerCommandData.Command.CanExecute(mainViewModel.StopProfilerCommandData));
            commandMappings.Add(ProfilerCommands.ShowMemLeaks, () => mainViewModel.ShowMemLeakCommandData.Command.Execute(mainViewModel.ShowMemLeakCommandData),
                () => mainViewModel.ShowMemLeakCommandData.Command.CanExecute(mainViewModel.ShowMemLeakCommandData));
            commandMappings.Add(ProfilerCommands.ShowPerSec, () => mainViewModel.ShowPerSecCommandData.Command.Execute(mainViewModel.ShowPerSecCommandData),
                () => mainViewModel.ShowPerSecCommandData.Command.CanExecute(mainViewModel.ShowPerSecCommandData));
            commandMappings.Add(ProfilerCommands.ShowPercent, () => mainViewModel.ShowPercentCommandData.Command.Execute(mainViewModel.ShowPercentCommandData),
                () => mainViewModel.ShowPercentCommandData.Command.CanExecute(mainViewModel.ShowPercentCommandData));
            // Flips AssociateMemory directly; there is no checked state here.
            commandMappings.Add(ProfilerCommands.AssociateMemory, () => PresenterSettings.AssociateMemory = !PresenterSettings.AssociateMemory,
                () => !HasActiveTask);
            // Setting SelectedItem makes FieldSetsCommandData_PropertyChanged apply the field set.
            // Only FieldSet parameters are accepted.
            commandMappings.Add<object>(ProfilerCommands.FieldSets, fieldSet => mainViewModel.FieldSetsCommandData.SelectedItem = fieldSet,
                fieldSet => fieldSet is FieldSet && !HasActiveTask);
            commandMappings.Add<object>(ProfilerCommands.GotoFunction, function =>
                {
                    // As the call stack page's own go-to-function: the methods tree is shown, then goes to the function.
                    ((IDetailsPresenter)m_callStacksPresenter!).Activate();
                    m_callStacksPresenter.ActiveSubView = CallStacksAndMethodsSubView.Methods;
                    m_callStacksPresenter.GotoFunction((FunctionBase)function);
                },
                function => function is FunctionBase && !HasActiveTask);
            // Profiling this type is offered only when the application supports it and allows
            // starting this profiling type now.
            commandMappings.Add(ProfilerCommands.ProfileSilverlight,
                () => Application.StartProfilingWizardAsync(this, ProfilingType.Silverlight).Forget(),
                () => m_application.CanProfileSilverlight && Application.CanStartProfiling(this, ProfilingType.Silverlight));
        }


        // Init the all the shell main tab pages shown in main view
        private void InitMainTabPages()
        {
            // The order here is the fallback order in UpdateMainTabPages, which picks the first
            // available page.
            var pages = mainViewModel.Pages;
            pages.Add(m_startProfilingPresenter!.ViewModel);
            pages.Add(m_typesAndResourcesPresenter!.ViewModel);
            pages.Add(typeAndResourceDetailsPresenter!.ViewModel);
            pages.Add(typeAndResourceInstanceDetailsPresenter!.ViewModel);
            pages.Add(m_callStacksPresenter!.ViewModel);
            pages.Add(m_nativeMemoryView!.ViewModel);
            pages.Add(realTimePresenter2!.ViewModel);

            // Named slots let the view bind to each page directly, apart from the ordered list.
            mainViewModel.Start = m_startProfilingPresenter!.ViewModel;
            mainViewModel.TypesAndResources = m_typesAndResourcesPresenter.ViewModel;
            mainViewModel.TypeAndResourceDetails = typeAndResourceDetailsPresenter.ViewModel;
            mainViewModel.InstanceDetails = typeAndResourceInstanceDetailsPresenter.ViewModel;
            mainViewModel.CallStacksAndMethods = m_callStacksPresenter.ViewModel;
            mainViewModel.NativeMemory = m_nativeMemoryView.ViewModel;
            mainViewModel.RealTime = realTimePresenter2!.ViewModel;

            // Sets each page's availability and picks the initial page.
            UpdateMainTabPages();
        }

        private void UpdateMainTabPages()
        {
            // Real-time data is collected per session; before a session exists, the default
            // settings decide.
            bool collectRealTime;
            if (Session != null)
            {
                collectRealTime = Session.CollectRealTime;
            }
            else
            {
                collectRealTime = Application.DefaultSettings.CollectRealTime;
            }
            var pages = mainViewModel.Pages;
            var selectedPage = mainViewModel.SelectedPage;

            // With a session, every data page is available except that call stacks need comparison
            // call stacks and real time needs real-time collection. Without one, all are
            // unavailable; the start page's Available is left alone.
            if (Session != null)
            {
                TypesAndResourcesPresenter.ViewModel.Available = true;
                typeAndResourceDetailsPresenter.ViewModel.Available = true;
                typeAndResourceInstanceDetailsPresenter.ViewModel.Available = true;
                m_callStacksPresenter.ViewModel.Available = Comparison.HasComparisonCallStacks;
                m_nativeMemoryView.ViewModel.Available = true;
                realTimePresenter2.ViewModel.Available = collectRealTime;
            }
            else
            {
                TypesAndResourcesPresenter.ViewModel.Available = false;
                typeAndResourceDetailsPresenter.ViewModel.Available = false;
                typeAndResourceInstanceDetailsPresenter.ViewModel.Available = false;
                m_callStacksPresenter.ViewModel.Available = false;
                m_nativeMemoryView.ViewModel.Available = false;
                realTimePresenter2.ViewModel.Available = false;

            }

            // Setting SelectedPage can activate a page, and NotifyViewActivated then sets
            // viewUserActivated to true. The original value is saved and restored, so this
            // automatic choice is not taken for a user action.
            bool tmpUserActivated = viewUserActivated;
            // The page is chosen automatically only until the user activates one; only the
            // existence of a first snapshot header matters.
            if (!viewUserActivated && Session != null)
            {
                var headers = Session.SessionFile.GetSnapshotHeaders();
                bool hasSnapshots = false;
                foreach (var header in headers)
                {
                    hasSnapshots = true;
                    break;
                }

                // Example: no snapshots but real-time data goes to the real-time page; any
                // snapshot goes to the types page; otherwise the current page stays.
                if (!hasSnapshots && collectRealTime && Session.HasRealTimeData)
                {
                    selectedPage = realTimePresenter2.ViewModel;
                }
                else if (hasSnapshots)
                {
                    selectedPage = TypesAndResourcesPresenter.ViewModel;
                }
            }

            // A null or unavailable choice falls back to the first available page in Pages order,
            // so the start page whenever it is available.
            if (selectedPage == null || !selectedPage.Available)
            {
                foreach (var p in pages)
                {
                    if (p.Available)
                    {
                        selectedPage = p;
                        break;
                    }
                }
            }

            // Marks the switch as made by code, so no history entry is added.
            activatingView = true;
            mainViewModel.SelectedPage = selectedPage;
            activatingView = false;

            viewUserActivated = tmpUserActivated;
        }


        /// <summary>
        /// Show the "Manage Snapshots" dialog
        /// </summary>
        private void ManageSnapshots()
        {
            // Nothing happens when the session has no snapshot headers. The headers come from
            // GetSnapshotHeaders(false).
            var headers = Session?.SessionFile?.GetSnapshotHeaders(false);
            if (headers != null && headers.Length > 0)
            {
                var saveSessionModel = SaveSessionViewModel.Create(headers);
                var primarySnapshot = Comparison.PrimarySnapshot?.Snapshot;
                if (primarySnapshot != null)
                {
                    // The row whose header is the primary snapshot is marked active.
                    var item = saveSessionModel.SnapshotItems.FirstOrDefault(i => i.Header == primarySnapshot);

                    if (item != null)
                    {
                        item.IsActive = true;
                    }
                }
                // The dialog returns the command that closed it. Only OK copies the edited names
                // and comments back onto the headers.
                if (ViewModel.DialogService.ShowDialog(saveSessionModel.DefaultCommands, "Manage snapshots", "ManageSnapshotsView", saveSessionModel)
                    == saveSessionModel.OkCommand)
                {
                    foreach (var saveSelection in saveSessionModel.GetSnapShotSaveSelections())
                    {
                        saveSelection.SnapshotHeader.Name = saveSelection.Name;
                        saveSelection.SnapshotHeader.Comment = saveSelection.Comment;
                    }
                }
            }
        }

        /// <summary>
        /// Places a page at an index: an existing page is moved and a new one inserted. It returns
        /// the next index, so calls can be chained. Example: pages [A, B] and AddPage(pages, B, 0)
        /// gives [B, A] and returns 1.
        /// </summary>
        private static int AddPage(ObservableCollection<ProfilerViewModelBase> pages, ProfilerViewModelBase page, int index)
        {
            int pageIndex = pages.IndexOf(page);
            if (pageIndex >= 0)
            {
                if (pageIndex != index)
                {
                    pages.Move(pageIndex, index);
                }
            }
            else
            {
                pages.Insert(index, page);
            }

            index++;
            return index;
        }

        /// <summary>
        /// Gets the view.
        /// </summary>
        /// <value>The view.</value>
        public ProfilerMainViewModel ViewModel => mainViewModel;

        /// <summary>
        /// Gets the document model.
        /// </summary>
        /// <value>The document model.</value>
        public SessionDocumentViewModel? DocumentModel => documentModel;

        /// <summary>
        /// Gets the field captions.
        /// </summary>
        /// <value>The field captions.</value>
        public FieldCaptions FieldCaptions { get; private set;}

        internal void CollectPeakSnapshot()
        {
            // Handled entirely by the application, with this view as the target.
            Application.CollectPeakSnapshot(this);
        }

        private bool HasPendingPeakSnapshot
        {
            get
            {
                // True only for a running active session that tracks peak memory, has a peak
                // snapshot and reports one pending.
                ActiveSession? session = Session as ActiveSession;
                return session != null
                       && session.Settings.TrackPeakMemory
                       && session.PeakSnapshot != null && session.HasPendingPeakSnapshot
                       && session.State == ActiveSessionState.Running;
            }
        }

        private bool CanResetPeakSnapshot
        {
            get
            {
                // An expired trial never allows a reset.
                if (ProfilerSettings.Edition == ProfilerEdition.TrialExpired)
                    return false;

                ActiveSession? session = Session as ActiveSession;
                return session != null
                       && session.Settings.TrackPeakMemory
                       && session.PeakSnapshot != null
                       && session.State == ActiveSessionState.Running;
            }
        }

        private bool HasPeakSnapshot
        {
            get
            {
                var session = Session as ActiveSession;
                return session != null && session.PeakSnapshot != null;
            }
        }

        private void ResetPeakSnapshot()
        {
            // Quietly does nothing unless the primary session is a running ActiveSession.
            ActiveSession? session = Comparison.PrimarySession as ActiveSession;
            if (session == null || session.State != ActiveSessionState.Running)
            {
                return;
            }

            session.ResetPeakSnapshot();
        }

        private void presenter_Activated(object? sender, EventArgs e)
        {
            // Each page's Activated event ends here; the sender is cast to IDetailsPresenter.
            NotifyViewActivated((IDetailsPresenter)sender!);
        }

        internal void AddDetailsPresenter(DetailsPresenterBase presenter)
        {
            // Registration ignores duplicates, so a presenter gets each notification once from the
            // loops in this class.
            if (!m_allDetailsPresenters.Contains(presenter))
            {
                m_allDetailsPresenters.Add(presenter);
            }
        }

        internal void RemoveDetailsPresenter(DetailsPresenterBase presenter)
        {
            // After removal the presenter gets no further notifications.
            m_allDetailsPresenters.Remove(presenter);
        }

        /// <summary>
        /// Gets the session.
        /// </summary>
        /// <value>The session.</value>
        public ProfilerSession? Session
        {
            get => m_session;
            private set
            {
                // Only an actual change rewires events. Setting the same session again does not
                // even refresh the filters.
                if (m_session != value)
                {
                    if (m_session != null)
                    {
                        // The old session's handlers are removed first, so it can no longer call
                        // into this presenter.
                        m_session.BeforeSave -= PrimarySession_BeforeSave;
                    }

                    if (m_session is ActiveSession activeSessionOld)
                    {
                        activeSessionOld.PeakSnapshotCollected -= activeSession_PeakSnapshotCollected;
                    }

                    // Drops any wait for first real-time data under the lock. The update handler
                    // may run on another thread, since it posts its work to the UI thread.
                    lock (pendingRealTimeDataMonitor)
                    {
                        if (pendingRealTimeData != null)
                        {
                            pendingRealTimeData.RealTimeDataUpdated -= PendingRealTimeData_RealTimeDataUpdated;
                            pendingRealTimeData = null;
                        }
                    }

                    m_session = value;

                    if (m_session != null)
                    {
                        // Real-time layout changes are committed before each save of the new
                        // session.
                        m_session.BeforeSave += PrimarySession_BeforeSave;
                    }

                    if (m_session is ActiveSession activeSession)
                    {
                        activeSession.PeakSnapshotCollected += activeSession_PeakSnapshotCollected;

                        // A session that collects real time but has no data yet is watched until
                        // data appears, because the real-time page's availability depends on it.
                        if (activeSession.CollectRealTime)
                        {
                            SessionRealTimeData realTimeData = activeSession.RealTimeData;
                            if (!realTimeData.HasRealTimeData)
                            {
                                lock (pendingRealTimeDataMonitor)
                                {
                                    pendingRealTimeData = realTimeData;
                                    pendingRealTimeData.RealTimeDataUpdated += PendingRealTimeData_RealTimeDataUpdated;
                                }
                            }
                        }
                    }

                    // The active filters include the new session's filters and its projects'
                    // filters, so they are gathered and compared again.
                    UpdateActiveFilters();
                }
            }
        }

        /// <summary>
        /// Guards pendingRealTimeData across the session setter and the data-update handler.
        /// </summary>
        private object pendingRealTimeDataMonitor = new object();
        /// <summary>
        /// The real-time data whose first values are awaited, or null when nothing is awaited.
        /// </summary>
        private SessionRealTimeData? pendingRealTimeData;
        private void PendingRealTimeData_RealTimeDataUpdated(object? sender, EventArgs e)
        {
            bool updateUI = false;
            // Fires once: on the first update that has data, the handler unsubscribes and the tabs
            // are refreshed.
            if (((SessionRealTimeData)sender!).HasRealTimeData)
            {
                lock (pendingRealTimeDataMonitor)
                {
                    // Ignores a late event from data that a session change has already replaced.
                    if (sender == pendingRealTimeData)
                    {
                        pendingRealTimeData.RealTimeDataUpdated -= PendingRealTimeData_RealTimeDataUpdated;
                        pendingRealTimeData = null;
                        updateUI = true;
                    }
                }
            }

            // The tab update runs outside the lock, posted to the UI thread because pages are
            // view-model state.
            if (updateUI)
            {
                // Update on UI thread
                SyncContext.BeginInvokeAlways(new Action(UpdateMainTabPages));
            }
        }

        /// <summary>
        /// Gets the currently viewed process.
        /// </summary>
        /// <value>The currently active process.</value>
        public ProfiledProcess? Process
        {
            get => m_process;

            private set
            {
                // Only stores the value; ComparisonChanged sends the process notifications.
                if (m_process != value)
                {
                    m_process = value;
                }
            }
        }

        /// <summary>
        /// Compares the comparison's current state with the cached fields, applies each difference,
        /// and notifies presenters and listeners in a fixed order. snapshotsChanged forces the
        /// snapshot notifications even when the headers are unchanged.
        /// </summary>
        private void ComparisonChanged(bool snapshotsChanged)
        {
            // Any filters operation belongs to the old state and is cancelled before anything
            // else.
            CancelFiltersOp();

            // Returns while the comparison is missing, disposed or mid-modification. The cached
            // fields stay as they were, so the next call still sees every difference.
            if (m_comparison == null
                || m_comparison.IsDisposed
                || m_comparison.IsModifying)
            {
                return;
            }

            ProfiledProcess? process = m_comparison.PrimaryProcess;
            ProfilerSession? session = m_comparison.PrimarySession;
            ProcessSnapshotHeader? selectedSnapshot = m_comparison.PrimarySnapshot;
            ProcessSnapshotHeader? comparisonSnapshot = m_comparison.ComparisonSnapshot;
            // The version is compared by reference, so any new version object counts as a change.
            bool comparisonVersionChanged = m_comparison.Version != m_comparisonVersion;
            m_comparisonVersion = m_comparison.Version;

            // Comparison changed
            ProfilerSession? oldSession = m_session;

            // These flags are computed before Session and Process are assigned below, since the
            // assignments change the fields they compare against.
            var sessionChanged = session != m_session;
            var processChanged = (process != m_process);
            var dualSessionsChanged = m_comparison.DualSessions != m_dualSessions;
            m_dualSessions = m_comparison.DualSessions;
            bool analysisResultChanged = false;

            // Snapshot headers that differ from the cached ones force the snapshot notifications,
            // whatever the argument said.
            if (selectedSnapshot != m_selectedSnapshot || comparisonSnapshot != m_comparisonSnapshot)
            {
                snapshotsChanged = true;
            }

            // A new version makes every part of the old analysis stale: queued duplicate analyses,
            // the running operation, the result, any parked result and the status message.
            if (comparisonVersionChanged)
            {
                pendingAnalyses.Clear();

                if (m_analysisOperation != null)
                {
                    // The operation is cancelled before its handlers are removed;
                    // analysisOperation_Completed ignores cancelled results.
                    m_analysisOperation.Cancel();
                    m_analysisOperation.PendingChanged -= analysisOperation_PendingChanged;
                    m_analysisOperation = null;
                    analysisResultChanged = true;
                }

                // So a version change always clears the result and, when a primary snapshot
                // exists, starts a new analysis below.
                analysisResultChanged = true;

                if (analysisResultChanged)
                {
                    if (m_analysisResult != null)
                    {
                        m_analysisResult.IncrementalResultsAvailable -= activeAnalysisResult_IncrementalResultsAvailable;
                    }

                    m_analysisResult = null;
                    m_pendingResult = null;

                    if (m_analysisMessage != null)
                    {
                        m_analysisMessage.Dispose();
                    }
                    m_analysisMessage = null;
                }
            }

            if (sessionChanged)
            {
                // A new session lets UpdateMainTabPages choose the page again. Assigning Session
                // rewires the session events and refreshes the active filters.
                viewUserActivated = false;
                Session = session;
            }

            if (processChanged)
            {
                Process = process;
            }

            // The cached headers are updated after the change test above, so the next call
            // compares against these.
            m_selectedSnapshot = selectedSnapshot;
            m_comparisonSnapshot = comparisonSnapshot;

            // Suspend events and invokes during the update
            EventInvoker.Suspend();
            // The Resume call in the finally block runs even when a presenter throws.
            try
            {
                // m_activeSession is updated before the presenters hear of the session change, so
                // IsProfiling and the session commands already match the new session.
                if (sessionChanged)
                {
                    // Updates m_activeSession.
                    UpdateActiveSession();

                    // Presenters are notified in this order: session, process, snapshots, version,
                    // then analysis result.
                    foreach (DetailsPresenterBase presenter in m_allDetailsPresenters)
                    {
                        presenter.SessionChanged();
                        presenter.SessionChanged(oldSession);
                    }
                }

                if (processChanged)
                {
                    foreach (DetailsPresenterBase presenter in m_allDetailsPresenters)
                    {
                        presenter.ProcessChanged();
                    }
                }

                if (snapshotsChanged)
                {
                    foreach (DetailsPresenterBase presenter in m_allDetailsPresenters)
                    {
                        presenter.ComparedSnapshotsChanged();
                    }
                }

                if (comparisonVersionChanged)
                {
                    foreach (DetailsPresenterBase presenter in m_allDetailsPresenters)
                    {
                        presenter.ComparisonVersionChanged();
                    }
                }

                if (analysisResultChanged)
                {
                    foreach (DetailsPresenterBase presenter in m_allDetailsPresenters)
                    {
                        presenter.AnalysisResultsChanged();
                    }

                    // A new analysis starts only when a primary snapshot is selected; otherwise
                    // the result stays null.
                    if (m_comparison.PrimarySnapshot != ProcessSnapshotHeader.Empty)
                    {
                        // Create a new analysis result
                        m_analysisMessage = m_application.StatusMessageTracker.AddMessage("Analyzing compared snapshots...", StatusVisibility.General | StatusVisibility.OperationActive);
                        // Issues ignored by the session's projects are passed to the analysis.
                        IgnoredIssuesCollection[] ignoredIssues = AnalysisPresenterCommon.RetrieveSessionProjectIgnoredIssues(m_session);
                        m_analysisResult = new AnalysisResult(Comparison);
                        // Reset so the first incremental batch of this result updates the UI once.
                        m_incrementResultsUpdated = false;
                        m_analysisResult.IncrementalResultsAvailable += activeAnalysisResult_IncrementalResultsAvailable;

                        // Settings come from the presenter settings. OnlyNewIssues applies only
                        // when the comparison has new and removed data.
                        var settings = new AnalysisSettings
                        {
                            OnlyNewIssues = m_presenterSettings.OnlyNewIssues && Comparison.HasNewAndRemovedData,
                            IgnoreRuntimeIssues = m_presenterSettings.IgnoreRuntimeIssues,
                            DuplicatesLevel = m_presenterSettings.AutoDetectDuplicates
                        };

                        // The analysis runs only over compared filters that are not empty.
                        m_analysisOperation = Comparison.AnalyseComparisonAsync(settings, ignoredIssues, m_analysisResult, GetAvailableComparedFilters());

                        // The completion callback is registered before the event handlers;
                        // analysisOperation_Completed checks for cancellation itself.
                        m_analysisOperation.GetResult(
                            res => analysisOperation_Completed(res));

                        m_analysisOperation.PendingChanged += analysisOperation_PendingChanged;
                        m_analysisOperation.ProgressChanged += analysisOperation_ProgressChanged;
                        // Replaces the plain message added above with one built from the
                        // operation's current progress.
                        UpdateAnalysisMessage(m_analysisOperation.CurrentProgress);
                    }
                }

                if (sessionChanged)
                {
                    OnSessionChanged(EventArgs.Empty);
                }

                if (snapshotsChanged)
                {
                    // The snapshot event goes through the suspended invoker.
                    EventInvoker.RaiseEvent(ComparedSnapshotsChanged, this, EventArgs.Empty);
               }

                if (sessionChanged || snapshotsChanged)
                {
                    // Presenters that depend on the field set are told after a session or snapshot
                    // change.
                    m_presenterSettings.NotifyFieldSetChanged();
                }

                if (analysisResultChanged)
                {
                    OnAnalysisResultChanged(EventArgs.Empty);
                }

                if (snapshotsChanged)
                {
                    // Snapshot changes can change HasUnreachableInstances and so the field sets
                    // offered.
                    UpdateAvailableFieldSets();
                }
            }
            finally
            {
                // Resuming in finally ensures an exception cannot leave the invoker suspended.
                EventInvoker.Resume();
            }

            // Runs after Resume, because page availability reads the session and comparison state
            // that was just applied.
            UpdateMainTabPages();

            if (snapshotsChanged)
            {
                // Status counts are refreshed only when the compared snapshots changed.
                UpdateStatusInformation();
            }

            if (dualSessionsChanged)
            {
                // Dual-session mode offers a single field set, so the list is rebuilt when the
                // mode flips.
                UpdateAvailableFieldSets();
            }

            if (sessionChanged)
            {
                // A new session brings the start page forward unless the real-time page is shown.
                InitSessionStartPage();

                // A session without a compared snapshot gets an initial comparison of its latest
                // snapshots, queued on the scheduler.
                if (m_comparison.PrimarySession != null && m_comparison.PrimarySnapshot == ProcessSnapshotHeader.Empty)
                {
                    m_taskScheduler.QueueSessionAction(PerformInitialComparison);
                }
            }
        }

        private void InitSessionStartPage()
        {
            // The start page replaces any other page except the real-time page, and only while the
            // start page is available.
            var page = ViewModel.SelectedPage;
            var startPageView = m_startProfilingPresenter!.ViewModel;

            if (startPageView.Available && page != startPageView && page != realTimePresenter2?.ViewModel)
            {
                // User hasn't seen the page if view isn't activated.
                page = startPageView;
                viewUserActivated = false;
            }
            ViewModel.SelectedPage = page;
        }

        private void UpdateFiltersOp(AsyncOp filtersOp)
        {
            // Only one filters operation is tracked; the previous one is cancelled and its message
            // removed.
            CancelFiltersOp();

            // A null operation leaves nothing tracked.
            m_filtersAsyncOp = filtersOp;
            if (m_filtersAsyncOp != null)
            {
                // Handlers are attached to this operation only; CancelFiltersOp removes them.
                m_filtersAsyncOp.PendingChanged += filtersOperation_PendingChanged;

                m_filtersAsyncOp.ProgressChanged += filtersOperation_ProgressChanged;

                m_filtersAsyncOp.GetResult(res =>
                    {
                        // A cancelled operation, or one that already finished from inside its
                        // task (m_filtersAsyncOp is then null or newer), does not finish again,
                        // so it leaves a newer m_filtersAsyncOp and its pending result untouched.
                        if (!res.IsCanceled && m_filtersAsyncOp == filtersOp)
                        {
                            FinishFiltersAsyncOp();
                        }
                    });
            }
        }

        private void CancelFiltersOp()
        {
            if (m_filtersAsyncOp != null)
            {
                // Handlers are removed before Cancel, so events raised by the cancellation do not
                // rebuild the status message.
                m_filtersAsyncOp.PendingChanged -= filtersOperation_PendingChanged;

                m_filtersAsyncOp.ProgressChanged -= filtersOperation_ProgressChanged;

                m_filtersAsyncOp.Cancel();
                m_filtersAsyncOp = null;
            }
            // The filters message is cleared even when no operation was running.
            UpdateFiltersMessage(null);
        }

        private void filtersOperation_ProgressChanged(object? source, OpProgressChangedEventArgs e)
        {
            // Progress from a replaced operation is ignored.
            if (source == m_filtersAsyncOp)
            {
                UpdateFiltersMessage(e.Progress);
            }
        }

        private void analysisOperation_ProgressChanged(object? source, OpProgressChangedEventArgs e)
        {
            // Ignores operations that are no longer current, including one that finished and was
            // set to null.
            if (source == m_analysisOperation)
            {
                UpdateAnalysisMessage(e.Progress);
            }
        }

        private void activeAnalysisResult_IncrementalResultsAvailable(object sender, EventArgs e)
        {
            // Handles incremental results only from the current result while its operation is
            // running and still has a pending result.
            if (sender == m_analysisResult
                && m_analysisOperation != null
                && m_analysisOperation.HasPendingResult)
            {
                // The first batch goes to the UI at once. Later batches only set a flag;
                // UpdateAnalysisResult or completion clears it.
                if (!m_incrementResultsUpdated)
                {
                    UpdateAnalysisResult(m_analysisResult);
                    m_incrementResultsUpdated = true;
                }
                else
                {
                    m_hasIncrementalAnalysisResults = true;
                }
            }
        }

        private void analysisOperation_Completed(AsyncResult<AnalysisResult> e)
        {
            // A cancelled operation is ignored completely. Whoever cancelled it has already reset
            // the fields, and may have started a newer operation.
            if (!e.IsCanceled)
            {
                // Only PendingChanged is removed. ProgressChanged stays attached, but its handler
                // ignores this operation once m_analysisOperation is null.
                m_analysisOperation!.PendingChanged -= analysisOperation_PendingChanged;
                m_analysisOperation = null;

                if (m_analysisResult != null)
                {
                    m_analysisResult.IncrementalResultsAvailable -= activeAnalysisResult_IncrementalResultsAvailable;
                }

                // With m_analysisOperation now null, this removes the analysis message without
                // creating a new one.
                UpdateAnalysisMessage(null);

                if (m_hasIncrementalAnalysisResults)
                {
                    m_hasIncrementalAnalysisResults = false;
                }

                // The final result replaces the incremental one and is applied. Then the next
                // queued duplicates analysis, if any, is started.
                if (e.HasResult)
                {
                    m_analysisResult = e.Result;
                    UpdateAnalysisResult(m_analysisResult);
                    CheckPendingAnalysis();
                }
                else
                {
                    // Without a result the queue is dropped. Only an error also discards the
                    // result objects.
                    pendingAnalyses.Clear();
                    if (e.Error != null)
                    {
                        m_analysisResult = null;
                        m_pendingResult = null;
                    }
                }
            }
        }

        private void UpdateAnalysisResult(AnalysisResult? result)
        {
            // Whatever incremental results were flagged are covered by this update.
            m_hasIncrementalAnalysisResults = false;
            // Example: a result arriving while filters are compared is parked; when that operation
            // finishes, FinishFiltersAsyncOp calls this method again and applies it.
            if (m_filtersAsyncOp != null)
            {
                // Filters are currently calculated, set the pending result
                // until filters are done.
                m_pendingResult = result;
            }
            else
            {
                // Clears any leftover message before starting the read task.
                CancelFiltersOp();

                // The result is applied as a read task, and that task is tracked as the filters
                // operation, so later results queue behind it.
                AsyncOp op = Comparison.ExecuteReadTask(
                    opInfo => UpdateAnalysisResultAsync(result, opInfo));
                UpdateFiltersOp(op);
            }
        }

        private async Task UpdateAnalysisResultAsync(AnalysisResult? result, OpInfoToken opInfo)
        {
            // The comparison takes the result first. If the operation was cancelled meanwhile,
            // CheckCancelled throws and no presenter is notified of a stale result.
            await Comparison.SetActiveAnalysisResultAsync(result, true, opInfo);
            opInfo.CheckCancelled();

            using (var swUpdate = UpdateAnalysisResultStopwatch.Start())
            {
                // Presenters get the analysis change first and then a filters change, since
                // compared filters go with the active result.
                foreach (DetailsPresenterBase presenter in m_allDetailsPresenters)
                {
                    presenter.AnalysisResultsChanged();
                }

                OnAnalysisResultChanged(EventArgs.Empty);

                foreach (DetailsPresenterBase presenter in m_allDetailsPresenters)
                {
                    presenter.ActiveFiltersChanged();
                }
            }
        }

        private void FinishFiltersAsyncOp()
        {
            // Clears the operation before applying the parked result, because UpdateAnalysisResult
            // starts a new operation only when none is tracked.
            m_filtersAsyncOp = null;
            UpdateFiltersMessage(null);

            // The parked result is taken and cleared in one step, so it is applied exactly once.
            AnalysisResult? result = m_pendingResult;
            m_pendingResult = null;
            if (result != null)
            {
                UpdateAnalysisResult(result);
            }
        }

        private void analysisOperation_PendingChanged(object? sender, EventArgs e)
        {
            // The message is rebuilt when the operation starts or stops waiting for other
            // background work.
            UpdateAnalysisMessage(null);
        }

        private void filtersOperation_PendingChanged(object? sender, EventArgs e)
        {
            UpdateFiltersMessage(null);
        }

        /// <summary>
        /// Always disposes the previous message, and adds a new one only while an analysis
        /// operation exists. Passing null therefore clears the message once the operation ends.
        /// </summary>
        private void UpdateAnalysisMessage(OpProgress? progress)
        {
            if (m_analysisMessage != null)
            {
                m_analysisMessage.Dispose();
            }
            m_analysisMessage = null;

            if (m_analysisOperation != null)
            {
                OpInfo? cancelOp = null;
                string message;
                // Three wordings: waiting for other work, the child step's text when it has one,
                // or the plain text.
                if (m_analysisOperation.IsPending)
                {
                    message = "Analyzing compared snapshots... (Waiting for other background calculations)";
                }
                else if (progress?.ChildProgress is { Message: { Length: > 0 } } childProgress)
                {
                    // Cancel is offered only when the progress has a non-empty child message and
                    // allows cancelling.
                    if (progress.AllowCancel)
                    {
                        cancelOp = m_analysisOperation.OpInfo;
                    }
                    message = "Analyzing compared snapshots... (" + childProgress.Message + ")";
                }
                else
                {
                    message = "Analyzing compared snapshots...";
                }

                // Analysis messages are shown in the general status area, marked as an active
                // operation.
                m_analysisMessage = m_application.StatusMessageTracker.AddMessage(message, StatusVisibility.General | StatusVisibility.OperationActive,
                    cancelOp);
            }
        }

        /// <summary>
        /// Same scheme as UpdateAnalysisMessage, but for the filters operation, with "Updating
        /// filters..." texts.
        /// </summary>
        private void UpdateFiltersMessage(OpProgress? progress)
        {
            if (m_filtersMessage != null)
            {
                m_filtersMessage.Dispose();
            }
            m_filtersMessage = null;

            if (m_filtersAsyncOp != null)
            {
                OpInfo? cancelOp = null;
                string message;
                if (m_filtersAsyncOp.IsPending)
                {
                    message = "Updating filters... (Waiting for other background calculations)";
                }
                else if (progress?.ChildProgress is { Message: { Length: > 0 } } childProgress)
                {
                    if (progress.AllowCancel)
                    {
                        cancelOp = m_filtersAsyncOp.OpInfo;
                    }
                    message = "Updating filters... (" + childProgress.Message + ")";
                }
                else
                {
                    message = "Updating filters...";
                }

                // Filters messages use Filtering visibility rather than General.
                m_filtersMessage = m_application.StatusMessageTracker.AddMessage(message, StatusVisibility.Filtering | StatusVisibility.OperationActive,
                    cancelOp);
            }
        }

        private static IList<ProfilerProject> RetrieveSessionProjects(ProfilerSession session)
        {
            // Below the Professional edition no project filters apply, so an empty list is
            // returned.
            if (ProfilerSettings.Edition >= ProfilerEdition.Professional)
            {
                List<ProfilerProject> projects = new List<ProfilerProject>();

                // Collects every loaded project that contains the session; a session can belong to
                // several.
                foreach (ProfilerProject project in ProfilerApplication.Current.GetLoadedProjects())
                {
                    if (project.Contains(session))
                    {
                        projects.Add(project);
                    }
                }

                return projects;
            }

            return ArrayUtilities<ProfilerProject>.Empty;
        }

        /// <summary>
        /// Restarts the analysis. removeIssues strips ignored issues from the current result when
        /// no analysis is running. keepResults reuses the result object only when no analysis was
        /// running. settings overrides the presenter-derived settings.
        /// </summary>
        private void UpdateCurrentAnalysis(bool removeIssues, bool keepResults, AnalysisSettings? settings)
        {
            if (m_analysisResult != null)
            {
                // Remove ignored issues if no analysis operation is active, otherwise issues will be removed when operation is done
                if (removeIssues && m_analysisOperation == null)
                {
                    // Filters the existing result in place and notifies at once, without waiting
                    // for the rerun below.
                    m_analysisResult.RemoveIgnoredIssues(m_presenterSettings.IgnoreRuntimeIssues);

                    foreach (DetailsPresenterBase presenter in m_allDetailsPresenters)
                    {
                        presenter.AnalysisResultsChanged();
                    }

                    OnAnalysisResultChanged(EventArgs.Empty);
                }

                // The old result stops feeding incremental updates whether or not it is kept.
                m_analysisResult.IncrementalResultsAvailable -= activeAnalysisResult_IncrementalResultsAvailable;

                // Example: AutoDetectDuplicates with no analysis running keeps the result, so the
                // duplicates analysis adds to it; with an analysis running a new result is
                // created.
                if (!keepResults || m_analysisOperation != null)
                {
                    m_analysisResult = null;
                }
            }

            if (m_analysisOperation != null)
            {
                // Handlers are removed before Cancel; the cancelled completion is then ignored by
                // analysisOperation_Completed.
                m_analysisOperation.PendingChanged -= analysisOperation_PendingChanged;
                m_analysisOperation.ProgressChanged -= analysisOperation_ProgressChanged;
                m_analysisOperation.Cancel();
                m_analysisOperation = null;
            }

            // Clears the status message, since m_analysisOperation is null at this point.
            UpdateAnalysisMessage(null);

            if (m_comparison.PrimarySnapshot != ProcessSnapshotHeader.Empty)
            {
                // Create a new analysis result
                m_analysisMessage = m_application.StatusMessageTracker.AddMessage("Analyzing compared snapshots...", StatusVisibility.General | StatusVisibility.OperationActive);
                IgnoredIssuesCollection[] ignoredIssues = AnalysisPresenterCommon.RetrieveSessionProjectIgnoredIssues(m_session);

                // A kept result keeps its incremental-update flags; a new result starts with both
                // cleared.
                if (m_analysisResult == null)
                {
                    m_analysisResult = new AnalysisResult(Comparison);
                    m_incrementResultsUpdated = false;
                    m_hasIncrementalAnalysisResults = false;
                }
                m_analysisResult.IncrementalResultsAvailable += activeAnalysisResult_IncrementalResultsAvailable;
                
                // CheckPendingAnalysis passes its own settings with a duplicate level and type
                // list; every other caller uses the presenter settings.
                if (settings == null)
                {
                    settings = new AnalysisSettings
                    {
                        OnlyNewIssues = m_presenterSettings.OnlyNewIssues && Comparison.HasNewAndRemovedData,
                        IgnoreRuntimeIssues = m_presenterSettings.IgnoreRuntimeIssues,
                        DuplicatesLevel = m_presenterSettings.AutoDetectDuplicates
                    };
                }

                var asyncOp = Comparison.AnalyseComparisonAsync(settings, ignoredIssues, m_analysisResult, GetAvailableComparedFilters());
                // The operation becomes current before its handlers are attached, so their source
                // checks match it.
                m_analysisOperation = asyncOp;

                asyncOp.PendingChanged += analysisOperation_PendingChanged;
                asyncOp.ProgressChanged += analysisOperation_ProgressChanged;
                asyncOp.GetResult(
                    res => analysisOperation_Completed(res));
                // Replaces the plain message added above with one that reflects the current
                // progress.
                UpdateAnalysisMessage(asyncOp.CurrentProgress);
            }
        }

        /// <summary>
        /// Create the status information for the current profiling session.
        /// </summary>
        /// <returns></returns>
        public ProfilerStatus CreateProfilerStatus()
        {
            // While a status message is shown, the status carries only the message and zero
            // counts.
            if (!string.IsNullOrEmpty(ActiveStatusMessage))
            {
                return new ProfilerStatus(false, 0, 0, 0, 0, 0, null, ActiveStatusMessage, ActiveStatusAllowCancel);
            }
            else
            {
                // Counts are shown only for a settled comparison with a primary snapshot.
                var comparisonData = Comparison != null && !Comparison.IsModifying && Comparison.PrimarySnapshot != ProcessSnapshotHeader.Empty;

                long? peakBytesCount = null;

                var activeSession = Comparison != null ? Comparison.PrimarySession as ActiveSession : null;
                if (activeSession != null)
                {
                    // The peak value is reported only when the active session tracks peak memory
                    // and has a peak snapshot; otherwise it stays null.
                    PeakSnapshotInfo? peakSnapshot = activeSession.Settings.TrackPeakMemory ? activeSession.PeakSnapshot : null;
                    if (peakSnapshot != null)
                    {
                        peakBytesCount = peakSnapshot.TotalBytesCount;
                    }
                }


                if (comparisonData)
                {
                    // Deltas are primary minus comparison. Example: 1200 live instances against
                    // 1000 gives +200. The first argument reports whether a class filter is in
                    // use.
                    return new ProfilerStatus(PresenterSettings.ClassFilterSetting != ClassFilter.None && PresenterSettings.UseClassFilter,
                        Comparison.LiveInstancesCount, Comparison.LiveInstancesCount - Comparison.ComparisonLiveInstancesCount,
                        Comparison.LiveBytesCount, Comparison.LiveBytesCount - Comparison.ComparisonLiveBytesCount, Comparison.InstanceDataSize, peakBytesCount, ActiveStatusMessage, ActiveStatusAllowCancel);
                }
                else
                {
                    return new ProfilerStatus(PresenterSettings.ClassFilterSetting != ClassFilter.None && PresenterSettings.UseClassFilter,
                        0, 0, 0, 0, 0, peakBytesCount, ActiveStatusMessage, ActiveStatusAllowCancel);
                }
            }
        }

        private void UpdateStatusInformation()
        {
            // Skipped while the comparison is being modified, because the counts would be in flux.
            if (Comparison != null && !Comparison.IsModifying)
            {
                mainViewModel.Status.Update(CreateProfilerStatus());
                OnActiveStatusMessageChanged(EventArgs.Empty);
            }
        }

        private void activeSession_PeakSnapshotCollected(object? sender, EventArgs e)
        {
            // A new peak snapshot changes the peak byte count in the status line.
            UpdateStatusInformation();
        }

        private void application_DefaultSettingsChanged(object? sender, EventArgs e)
        {
            // Without a session, the field sets depend on the default settings, so they are
            // recomputed; then presenters hear of the settings change.
            UpdateAvailableFieldSets();

            foreach (DetailsPresenterBase presenter in m_allDetailsPresenters)
            {
                presenter.SettingsChanged();
            }
        }

        private void application_PreferencesChanged(object? sender, EventArgs e)
        {
            // Presenters hear about preference changes through the scheduler's session-action
            // queue, when one is needed.
            TaskScheduler.QueueSessionActionIfNecessary(() =>
            {
                foreach (DetailsPresenterBase presenter in m_allDetailsPresenters)
                {
                    presenter.PreferencesChanged();
                }
            });
        }

        private void UpdateAvailableFieldSets()
        {
            // Looks up the current field set's position in the new list; -1 means it is no longer
            // offered.
            FieldSet[] availableFieldSets = GetAvailableFieldSets();

            int oldFieldSetIndex = -1;
            bool isSingleFieldSet = PresenterSettings.IsSingleFieldSet;

            for (int i = 0; i < availableFieldSets.Length; i++)
            {
                if (availableFieldSets[i] == PresenterSettings.FieldSet)
                {
                    oldFieldSetIndex = i;
                    break;
                }
            }

            // Listeners hear about the new set list before the selection is adjusted.
            OnAvailableFieldSetsChanged(EventArgs.Empty);

            bool singleFieldSetChanged = availableFieldSets.Length == 1;

            // Example: current Dispose with [Standard, HeapUtilization] available selects
            // Standard. Going from one set to several also reselects the first, even if the
            // current one is still listed.
            if (oldFieldSetIndex < 0 || singleFieldSetChanged != isSingleFieldSet)
            {
                // No longer available, select first available field set
                PresenterSettings.SetFieldSet(availableFieldSets[0], singleFieldSetChanged);
            }

            FieldSet fieldSet = PresenterSettings.FieldSet;
            var vm = mainViewModel;
            // The list holds FieldSetItem wrappers while SelectedItem is set to the FieldSet value
            // itself.
            vm.FieldSetsCommandData.Items = Array.ConvertAll(availableFieldSets, f => new FieldSetItem(f));
            vm.FieldSetsCommandData.SelectedItem = fieldSet;
        }

        private void comparison_SessionChanged(object? sender, EventArgs e)
        {
            // A new session means different session and project filters, so the cache is dropped
            // before the comparison update.
            m_activeFilters = null;
            ComparisonChanged(false);
        }

        private void comparison_ComparedSnapshotsChanged(object? sender, EventArgs e)
        {
            // The only entry point that forces the snapshot notifications.
            ComparisonChanged(true);
        }

        private void comparison_VersionChanged(object? sender, EventArgs e)
        {
            // A version change alone does not force the snapshot notifications; ComparisonChanged
            // still detects header changes itself.
            ComparisonChanged(false);
        }

        private void StatusMessageTracker_MessagesChanged(object? sender, EventArgs e)
        {
            ActiveStatusMessage? topMessage = m_application.StatusMessageTracker.TopMessage;
            // The top message drives both the status text and the operation the cancel command
            // acts on.
            m_activeStatusMessage = topMessage != null ? topMessage.Message : "";
            activeStatusOp = topMessage?.ActiveOp;

            // The status is rebuilt from the new message text: counts are hidden while a message
            // is shown.
            mainViewModel.Status.Update(CreateProfilerStatus());
            OnActiveStatusMessageChanged(EventArgs.Empty);
        }

        private void application_IgnoredIssuesChanged(object? sender, EventArgs e)
        {
            // Ignored issues changed: ignored issues are removed from the current result and a new
            // analysis is started, on the invoker's thread when required.
            EventInvoker.BeginInvokeIfRequired(
                    () => UpdateCurrentAnalysis(true, false, null));
        }

        private void application_FiltersChanged(object? sender, EventArgs e)
        {
            // Filter definitions changed: active filters are gathered and compared again on the
            // invoker's thread.
            EventInvoker.BeginInvokeIfRequired(() => UpdateActiveFilters());
        }

        private async Task CompareFiltersAsync(List<TypeInstancesFilterDefinition> missingFilters, OpInfoToken opInfo)
        {
            // Compares only the filters that had no compared result; CheckCancelled then stops a
            // replaced operation before it notifies anyone.
            await Comparison.CompareFiltersAsync(missingFilters, opInfo);

            opInfo.CheckCancelled();

            foreach (DetailsPresenterBase presenter in m_allDetailsPresenters)
            {
                presenter.ActiveFiltersChanged();
            }

            // Completes the operation from inside its task and applies any result parked while
            // filters were compared.
            FinishFiltersAsyncOp();
        }


        /// <summary>
        /// Updates the active type instance filters, and makes sure filters have been compared.
        /// </summary>
        public void UpdateActiveFilters()
        {
            // Starts from scratch: cancels any filters operation and drops the cached filter set.
            CancelFiltersOp();

            m_activeFilters = null;
            List<TypeInstancesFilterDefinition>? missingFilters = new List<TypeInstancesFilterDefinition>();

            ReadOnlyCollection<TypeInstancesFilterDefinition> filters = GetActiveFilters();

            foreach (var filter in filters)
            {
                // A filter with no compared result yet must be compared before presenters can show
                // it.
                if (Comparison.GetComparedFilter(filter) == null)
                {
                    missingFilters.Add(filter);
                }
            }

            // The comparison gets the full active set before the missing ones are compared.
            Comparison.ActiveTypeInstancesFilters = filters;

            // Missing filters are compared in a read task tracked as the filters operation.
            // Otherwise presenters are told at once.
            if (missingFilters.Count > 0)
            {
                // Compare filters and update
                var op = Comparison.ExecuteReadTask(opInfo => CompareFiltersAsync(missingFilters, opInfo));
                UpdateFiltersOp(op);
            }
            else
            {
                foreach (DetailsPresenterBase presenter in m_allDetailsPresenters)
                {
                    presenter.ActiveFiltersChanged();
                }
            }
        }

        /// <summary>
        /// Gets the profiler application.
        /// </summary>
        public ProfilerApplication Application =>
            m_application;

        /// <summary>
        /// Gets the display name of the current project or session.
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Falls back to "" when there is no primary session.
                if (Comparison.PrimarySession != null)
                {
                    return Comparison.PrimarySession.DisplayName;
                }

                return "";
            }
        }

        /// <summary>
        /// Gets whether the resource tracker is enabled for the current profiling.
        /// </summary>
        internal bool ResourceTrackerEnabled
        {
            get
            {
                // Precedence: the viewed process, then the session, then the defaults. An attached
                // session always reports false.
                bool enableResourceTracker = false;
                if (Process != null)
                {
                    enableResourceTracker = Process.ResourceTrackerEnabled;
                }
                else if (Session != null)
                {
                    enableResourceTracker = Session.ResourceTrackerEnabled;
                }
                else
                {
                    enableResourceTracker = Application.DefaultSettings.EnableResourceTracker;
                }

                return enableResourceTracker && !IsAttached;
            }
        }

        /// <summary>
        /// Gets whether the main view is currently attached to some profiled processes.
        /// </summary>
        public bool IsAttached =>
            Session != null && Session.IsAttached;

        /// <summary>
        /// Gets the task scheduler.
        /// </summary>
        public ProfilerTaskScheduler TaskScheduler =>
            m_taskScheduler;

        /// <summary>
        /// Gets the currently selected field set.
        /// </summary>
        public FieldSet SelectedFieldSet =>
            (ViewModel.FieldSetsCommandData.SelectedItem as FieldSet?).GetValueOrDefault();

        /// <summary>
        /// Determines if there is an active operation that temporarily disables the functionality of the window, e.g. taking a snapshot.
        /// </summary>
        public bool HasActiveTask =>
            m_taskScheduler.HasActiveTask;

        /// <summary>
        /// Gets the current session comparison.
        /// </summary>
        public ProfilerComparison Comparison =>
           m_comparison;

        private void PrimarySession_BeforeSave(object? sender, EventArgs e)
        {
            // Real-time layout edits are committed so the saved session includes them.
            realTimePresenter2?.CommitLayoutChanges();
        }


        /// <summary>
        /// Gets the current analysis result object for the profiling comparison.
        /// </summary>
        public AnalysisResult? AnalysisResult =>
            m_analysisResult;

        /// <summary>
        /// Gets the current presenter settings.
        /// </summary>
        public ProfilerPresenterSettings PresenterSettings =>
            m_presenterSettings;

        /// <summary>
        /// Gets the name provider for C# expressions.
        /// </summary>
        public Metadata.NameProvider NameProvider =>
            nameProvider;

        /// <summary>
        /// Gets whether dispose tracker is currently enabled.
        /// </summary>
        public bool DisposeTrackerEnabled
        {
            get
            {
                // The session's own setting wins; the defaults apply only when no session exists.
                if (Comparison.PrimarySession != null)
                {
                    return Comparison.PrimarySession.DisposeTrackerEnabled;
                }
                else
                {
                    return Application.DefaultSettings.EnableDisposeTracker;
                }
            }
        }

        /// <summary>
        /// Whether the profiler has detected memory leaks.
        /// </summary>
        public bool HasMemoryLeaks =>
            Comparison.PrimaryProcess != null && Comparison.PrimaryProcess.HasMemoryLeaks;

        /// <summary>
        /// Gets the currently available field sets.
        /// </summary>
        /// <returns>The available field sets.</returns>
        public FieldSet[] GetAvailableFieldSets()
        {
            // Attached or dual-session views get a single-element array. Otherwise the list always
            // starts with Standard, followed by Dispose, HeapUtilization and LeakAssertion when
            // they apply.
            ProfilerSession? primarySession = m_comparison.PrimarySession;

            if (primarySession != null && primarySession.IsAttached)
            {
                return new FieldSet[1]; // Only the normal field set is available if the session is only attached to some process.
            } else if (Comparison.DualSessions)
            {
                return new FieldSet[1];
            }
            var memLeaks = false;
            var heapUtil = false;
            var disposeTracker = false;
            // Unreachable instances come from the comparison, so even without a session they add
            // the HeapUtilization set.
            var unreachableInstances = m_comparison.HasUnreachableInstances;
            var resourceTracker = false;
            if (primarySession != null)
            {
                // Memory leaks count only for a real session; defaults never enable the
                // LeakAssertion set.
                memLeaks = primarySession.HasMemoryLeaks;
                heapUtil = primarySession.TrackHeapUtilization;
                disposeTracker = primarySession.DisposeTrackerEnabled;
                resourceTracker = primarySession.ResourceTrackerEnabled;
            }
            else
            {
                SessionSettings settings = m_application.DefaultSettings;
                heapUtil = settings.TrackHeapUtilization;
                disposeTracker = settings.EnableDisposeTracker;
                resourceTracker = settings.EnableResourceTracker;
            }

            // The array is sized from the same conditions used to fill it, so nextIndex ends
            // exactly at its length.
            int fieldSetCount = 1;
            if (memLeaks)
                fieldSetCount++;
            if (heapUtil || unreachableInstances)
                fieldSetCount++;
            if (disposeTracker)
                fieldSetCount++;

            FieldSet[] availableFieldSets = new FieldSet[fieldSetCount];
            int nextIndex = 0;
            availableFieldSets[nextIndex++] = FieldSet.Standard;

            // Example: dispose tracking plus memory leaks gives [Standard, Dispose,
            // LeakAssertion].
            if (disposeTracker)
                availableFieldSets[nextIndex++] = FieldSet.Dispose;

            // Heap utilization or unreachable instances enables extra context
            if (heapUtil || unreachableInstances)
                availableFieldSets[nextIndex++] = FieldSet.HeapUtilization;

            if (memLeaks)
                availableFieldSets[nextIndex++] = FieldSet.LeakAssertion;

            return availableFieldSets;
        }

        /// <summary>
        /// Gets the currently active filters.
        /// </summary>
        /// <returns>The active filters.</returns>
        public ReadOnlyCollection<TypeInstancesFilterDefinition> GetActiveFilters()
        {
            // Built only when the cache is null. The HashSet removes duplicates, so a filter that
            // is both a session filter and a default filter appears once.
            if (m_activeFilters == null)
            {
                HashSet<TypeInstancesFilterDefinition>? hashSet = new HashSet<TypeInstancesFilterDefinition>();

                if (Session != null)
                {
                    hashSet.UnionWith(Session.Filters);

                    // Project filters are included only in editions where RetrieveSessionProjects
                    // returns projects.
                    foreach (ProfilerProject project in RetrieveSessionProjects(Session))
                    {
                        hashSet.UnionWith(project.Filters);
                    }
                }

                hashSet.UnionWith(Application.DefaultFilters);

                // The cached copy stays until a session change or UpdateActiveFilters clears it.
                m_activeFilters = hashSet.AsReadOnlyCopy();
            }
            return m_activeFilters;
        }

        /// <summary>
        /// Gets the currently available filters.
        /// </summary>
        /// <returns>The available filters.</returns>
        public ComparedFilterInfo[] GetAvailableComparedFilters()
        {
            List<ComparedFilterInfo>? filters = new List<ComparedFilterInfo>();

            List<TypeInstancesFilterDefinition>? missingFilters = new List<TypeInstancesFilterDefinition>();

            ReadOnlyCollection<TypeInstancesFilterDefinition> activeFilters = GetActiveFilters();

            foreach (TypeInstancesFilterDefinition filter in activeFilters)
            {
                // Active filters without a compared result, or with an empty one, are left out.
                ComparedFilterInfo comparedFilter = Comparison.GetComparedFilter(filter);

                if (comparedFilter != null && !comparedFilter.IsEmpty)
                {
                    filters.Add(comparedFilter);
                }
            }

            return filters.ToArray();
        }

        /// <summary>
        /// Whether the memory leak field set is available.
        /// </summary>
        public bool HasMemoryLeakFieldSet
        {
            get
            {
                // Offered only with a session that has memory leaks and is neither attached nor in
                // dual-session mode.
                ProfilerSession? primarySession = m_comparison.PrimarySession;

                if (primarySession == null)
                {
                    return false;
                }
                else
                {
                    return HasMemoryLeaks && !primarySession.IsAttached && !Comparison.DualSessions;
                }
            }
        }

        /// <summary>
        /// Whether the dispose field set is available.
        /// </summary>
        public bool HasDisposeFieldSet
        {
            get
            {
                ProfilerSession? primarySession = m_comparison.PrimarySession;
                // Dispose tracking must be on, and the session must be neither attached nor dual.
                // No session counts as not attached.
                bool isAttachedSession = primarySession != null ? primarySession.IsAttached : false;
                return DisposeTrackerEnabled && !isAttachedSession && !Comparison.DualSessions;
            }
        }

        /// <summary>
        /// Gets the <see cref="EventInvoker"/> used as the EventInvoker of the current session etc.
        /// </summary>
        public EventInvoker EventInvoker =>
            eventInvoker;

        /// <summary>
        /// Gets the <see cref="SynchronizationContext"/> used as the EventInvoker of the current session etc.
        /// </summary>
        public ISyncContextEx SyncContext =>
            eventInvoker.SyncContext;

        /// <summary>
        /// Raises the <see cref="AnalysisResultChanged"/> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
        protected virtual void OnAnalysisResultChanged(EventArgs e)
        {
            // The event always receives EventArgs.Empty, whatever e holds, and is raised through
            // the shared EventInvoker.
            EventInvoker.RaiseEvent(AnalysisResultChanged, this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="AvailableFieldSetsChanged"/> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
        protected virtual void OnAvailableFieldSetsChanged(EventArgs e)
        {
            EventInvoker.RaiseEvent(AvailableFieldSetsChanged, this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the ActiveStatusMessageChanged event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
        protected virtual void OnActiveStatusMessageChanged(EventArgs e)
        {
            EventInvoker.RaiseEvent(ActiveStatusMessageChanged, this, EventArgs.Empty);
        }

        /// <summary>
        /// Prepares closing of the main view.
        /// </summary>
        /// <param name="checkModified">Checks if the main view should be saved before closing.</param>
        /// <returns>Whether closing should continue.</returns>
        public bool PrepareClose(bool checkModified)
        {
            bool ok;
            // Closing is refused while a task is active; the user is told which session is busy.
            if (HasActiveTask)
            {
                string message;
                ProfilerSession? session = Session;
                if (session != null)
                {
                    message = string.Format(ProfilerCultureInfo.CurrentCulture,
                        "An operation is being performed on the .NET Memory Profiler session '{0}'. This operation needs to be finished before you can close the window.",
                        session.DisplayName);
                }
                else
                {
                    message = "An operation is being performed on the .NET Memory Profiler session. This operation needs to be finished before you can close the window.";
                }

                DialogServices.ShowMessage(message, ApplicationName,
                    MessageButton.OK, MessageIcon.Warning);

                return false;
            }

            // IsClosing reports true while the stop and save prompts below run.
            m_closing = true;

            try
            {
                // Stops synchronously with ExecuteStopAction, which offers a save prompt with
                // Cancel.
                ok = StopProfiler(ProfilerStop.ExecuteStopAction);
                // Pending invoker actions must all run before closing; if they can't, closing is
                // refused.
                if (ok && !EventInvoker.InvokePendingActions())
                {
                    ok = false;
                }

                if (ok && checkModified)
                {
                    ProfilerSession? session = Session;
                    if (session != null && session.IsModified)
                    {
                        // Cancel aborts the close, Yes saves synchronously and aborts if the save
                        // fails, and No closes without saving.
                        var result =
                            DialogServices.ShowMessage(string.Format(
                                ProfilerCultureInfo.CurrentCulture,
                                "The .NET Memory Profiler session '{0}' has been modified. Do you want to save it?",
                                session.DisplayName),
                                ApplicationName,
                                MessageButton.YesNoCancel,
                                MessageIcon.Warning);

                        if (result == MessageResult.Cancel)
                        {
                            ok = false;
                        }
                        else if (result == MessageResult.Yes)
                        {
                            if (!SaveSessionAsync(false).GetSyncResult())
                                ok = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An unexpected error is reported and the window still closes.
                ExceptionManager.UnexpectedException(ex);

                ok = true;
            }

            if (ok)
                m_closing = false;

            return ok;
        }

        /// <summary>
        /// Whether the view is currently prepared to close.
        /// </summary>
        public bool IsClosing =>
             m_closing;

        /// <summary>
        /// Determines whether it's possible to show source of methods.
        /// </summary>
        public bool CanShowSource =>
            m_application.CanShowSource;

        /// <summary>
        /// Shows the specified method in the defined source code editor.
        /// </summary>
        /// <param name="documentName">The name of the document to show.</param>
        /// <param name="sourceLine">The line in the document to show.</param>
        public void ShowSourceDocument(string documentName, int sourceLine)
        {
            // Passes the document and line straight to the application's source viewer.
            m_application.ShowSourceDocument(documentName, sourceLine);
        }

        /// <summary>
        /// Shows the specified source code in the defined source code editor.
        /// </summary>
        /// <param name="sourceCode">The source code to show.</param>
        public void ShowSource(string sourceCode)
        {
            // Shows the given text with C# syntax.
            m_application.ShowSource(sourceCode, SyntaxLanguage.CSharp);
        }

        /// <summary>
        /// Disposes the view.
        /// </summary>
        public virtual void Dispose()
        {
            // Teardown order: scheduler hook, analysis, live session and comparison, references,
            // application hooks, status message, command mappings, then each child presenter.
            m_taskScheduler.TaskFinished -= TaskSchedulerTaskFinished;

            if (m_analysisOperation != null)
            {
                // Cancelled without removing handlers; analysisOperation_Completed ignores a
                // cancelled result.
                m_analysisOperation.Cancel();
                m_analysisOperation = null;
            }

            if (m_comparison != null)
            {
                try
                {
                    // Runs as a scheduler task, so HasActiveTask is true while the session stops
                    // and the comparison is disposed.
                    using (TaskScheduler.BeginTask())
                    {
                        // Only a session that is neither Idle nor Stopped is quick-stopped.
                        if (m_comparison.PrimarySession is ActiveSession activeSession
                            && activeSession.State != ActiveSessionState.Idle
                            && activeSession.State != ActiveSessionState.Stopped)
                        {
                            activeSession.QuickStop(true);
                        }

                        // The session is detached before the comparison is disposed. Any failure
                        // is reported and teardown continues.
                        m_comparison.PrimarySession = null;
                        m_comparison.Dispose();
                    }
                }
                catch (Exception e)
                {
                    ExceptionManager.UnexpectedException(e);
                }
            }

            m_comparison = null;
            m_session = null;
            m_activeSession = null;

            if (m_application != null)
            {
                m_application.Preferences.PreferencesChanged -= application_PreferencesChanged;
                m_application.DefaultSettings.SettingsChanged -= application_DefaultSettingsChanged;
                m_application.StatusMessageTracker.MessagesChanged -= StatusMessageTracker_MessagesChanged;

                m_application.IgnoredIssuesChanged -= application_IgnoredIssuesChanged;
                m_application.FiltersChanged -= application_FiltersChanged;

                // Undoes the AddPresenter registration made in the constructor.
                m_application.RemoveView(this);
            }
            if (m_analysisMessage != null)
            {
                m_analysisMessage.Dispose();
                m_analysisMessage = null;
            }

            // Clearing the mappings drops command delegates that capture this presenter.
            ViewModel.CommandMappings.Clear();
            snapshotSelector!.Dispose();
            m_startProfilingPresenter!.Dispose();
            m_callStacksPresenter!.Dispose();
            gridInstanceDetailsToolTipPresenter!.Dispose();
            m_typesAndResourcesPresenter!.Dispose();
            m_typeDetailsPresenter!.Dispose();
            m_resourceDetailsView!.Dispose();
            m_typeInstanceDetailsPresenter!.Dispose();
            m_resourceInstanceDetailsPresenter!.Dispose();
            m_nativeMemoryView!.Dispose();
            realTimePresenter2!.Dispose();
            m_tasksPresenter!.Dispose();
        }

        /// <summary>
        /// The interface members return the same presenters as the internal members, typed as
        /// interfaces.
        /// </summary>
        ITypesAndResourcesPresenter IProfilerMainPresenter.TypesAndResourcesPresenter =>
            m_typesAndResourcesPresenter!;

        internal TypesAndResourcesPresenter TypesAndResourcesPresenter =>
            m_typesAndResourcesPresenter!;

        internal StartProfilingPresenter StartProfilingPresenter =>
            m_startProfilingPresenter!;

        ITasksPresenter IProfilerMainPresenter.TasksPresenter =>
            m_tasksPresenter!;

        internal TasksPresenter TasksPresenter =>
            m_tasksPresenter!;

        ITypeDetailsPresenter IProfilerMainPresenter.TypeDetailsPresenter =>
            m_typeDetailsPresenter!;

        internal TypeDetailsPresenter TypeDetailsPresenter =>
            m_typeDetailsPresenter!;

        /// <summary>
        /// Gets the defined <see cref="IResourceDetailsPresenter"/> of the main view.
        /// </summary>
        public IResourceDetailsPresenter ResourceDetailsPresenter =>
            m_resourceDetailsView!;

        /// <summary>
        /// Gets the defined <see cref="ITypeInstanceDetailsPresenter"/> of the main view.
        /// </summary>
        public ITypeInstanceDetailsPresenter TypeInstanceDetailsPresenter =>
            m_typeInstanceDetailsPresenter!;

        /// <summary>
        /// Gets the defined <see cref="IResourceInstanceDetailsPresenter"/> of the main view.
        /// </summary>
        public IResourceInstanceDetailsPresenter ResourceInstanceDetailsPresenter =>
            m_resourceInstanceDetailsPresenter!;

        /// <summary>
        /// Gets the defined <see cref="ICallStacksAndMethodsPresenter"/> of the main view.
        /// </summary>
        public ICallStacksAndMethodsPresenter CallStacksAndMethodsPresenter =>
            m_callStacksPresenter!;

        /// <summary>
        /// Gets the defined <see cref="INativeMemoryPresenter"/> of the main view.
        /// </summary>
        public INativeMemoryPresenter NativeMemoryPresenter =>
            m_nativeMemoryView!;

        /// <summary>
        /// Gets the defined  <see cref="IRealTimePresenter"/> of the main view.
        /// </summary>
        public IRealTimePresenter RealTimePresenter =>
            realTimePresenter2!;

        /// <summary>
        /// Gets whether some profiling is currently collected.
        /// </summary>
        public bool IsProfiling
        {
            get
            {
                ActiveSession? session = m_activeSession;
                // Any state other than Idle or Stopped counts as profiling, so states in between
                // start and stop count as well.
                return session != null
                    && session.State != ActiveSessionState.Idle && session.State != ActiveSessionState.Stopped;
            }
        }

        /// <summary>
        /// Gets the currently active status message.
        /// </summary>
        public string ActiveStatusMessage =>
            m_activeStatusMessage;

        /// <summary>
        /// Gets whether the active status operation can be cancelled.
        /// </summary>
        public bool ActiveStatusAllowCancel =>
            m_activeStatusAllowCancel;

        /// <summary>
        /// Gets the operation associated with the active status message.
        /// </summary>
        public OpInfo? ActiveStatusOp =>
            activeStatusOp;

        #region NewSession functionality

        /// <summary>
        /// Creates a new session.
        /// </summary>
        public void NewSession()
        {
            // Clearing the primary session runs as a scheduler task. The comparison's session
            // event then runs ComparisonChanged, which empties the pages.
            using (m_taskScheduler.BeginTask())
            {
                Comparison.PrimarySession = null;
            }
        }

        /// <summary>
        /// Starts the profiling.
        /// </summary>
        public async Task<bool> StartProfilerAsync()
        {
            // The whole start runs in a log scope on the class logger.
            using (Logger.LogScope(dbgLogger, "StartProfiler"))
            {
                // Requires the primary session to be an Idle ActiveSession; null, other session
                // types and other states all throw.
                ActiveSession? session = Comparison.PrimarySession as ActiveSession;

                if (session == null || session.State != ActiveSessionState.Idle)
                {
                    Debug.Assert(false,
                                 "Unexpected session type passed to StartProfiler().",
                                 $"Expected null or {nameof(ActiveSession)}, was {session?.GetType().FullName ?? "'null'"}");
                    throw new InvalidOperationException("Cannot start profiler.");
                }

                // Callbacks must not be installed yet; this method installs them for the session
                // it starts.
                if (session.SessionCallbacks != null)
                {
                    Debug.Assert(false, "SessionCallbacks isn't null, this indicates a bug.");
                    throw new InvalidOperationException("SessionCallbacks should only be assigned by the ProfilerMainView.");
                }

                session.SessionCallbacks = new SessionCallbacks(this);

                bool ok = true;
                var startInfos = session.StartProcesses;

                bool isAttachSessionStart = false;
                bool isImportStart = false;
                bool acquiredIis = false;
                bool importStarted = false;
                try
                {
                    // Local sessions check each process. The ref flag keeps the ASP profiling lock
                    // from being taken twice across start infos.
                    foreach (var info in startInfos)
                    {
                        if (!session.IsRemote)
                        {
                            if (!CheckCanProfileProcess(info, ref acquiredIis))
                            {
                                ok = false;
                                break;
                            }
                        }

                        if (info.ProfilingType == ProfilingType.Attach)
                        {
                            isAttachSessionStart = true;
                        } else if (info.ProfilingType == ProfilingType.MemoryDumpImport)
                        {
                            isImportStart = true;
                        }
                    }

                    // This check runs after the loop, so a lock taken there is still released by
                    // the finally block, since the session remains Idle.
                    if ((isAttachSessionStart | isImportStart) && startInfos.Count > 1)
                    {
                        throw new InvalidOperationException("Can only specify a single process when attaching or importing memory dump.");
                    }

                    if (ok)
                    {
                        // The start history is saved only when exactly one process is started.
                        if (startInfos.Count == 1)
                        {
                            SaveStartHistory(session.StartInfo);
                        }

                        if (isAttachSessionStart)
                        {
                            // Only one start info is allowed for attach sessions
                            return await StartAttachProfilingAsync(session);
                        }
                        else if (isImportStart)
                        {
                            // An import starts with an infinite timeout (-1 ms). importStarted is
                            // set before the wait, so the finally block no longer releases the
                            // lock itself.
                            using (var asyncTask = TaskScheduler.BeginTask())
                            {
                                var asyncOp = session.StartAsync(TimeSpan.FromMilliseconds(-1));
                                importStarted = true;
                                await asyncTask.WaitForFinishedAsync(asyncOp, WaitBehavior.AlwaysEnableCancel, ErrorAction.ShowMessage);
                            }

                            //  Collect initial snapshot of the imported process
                            if (session.State == ActiveSessionState.Running)
                            {
                                // After a successful import, a full-GC snapshot is collected right
                                // away.
                                await Application.CollectSnapshotAsync(this, SnapshotCollection.FullGC);
                            }

                            // The return value reflects whether the session actually reached
                            // Running.
                            return session.State == ActiveSessionState.Running;
                        } else
                        { 
                           // May ask about symbol folders before a normal start; the answer is
                           // stored only when confirmed.
                           PromptResourceTrackerSymbols(session);

                            using (var asyncTask = TaskScheduler.BeginTask())
                            {
                                var asyncOp = session.StartAsync(TimeSpan.FromMilliseconds(-1));
                                // Normal starts always show a Cancel button; imports always enable
                                // it.
                                await asyncTask.WaitForFinishedAsync(asyncOp, WaitBehavior.AlwaysShowCancel, ErrorAction.ShowMessage);
                            }

                            return session.State == ActiveSessionState.Running;
                        }
                    }
                }
                finally
                {
                    // The IIS lock is released when starting failed before an import took
                    // ownership. For a session that started it is released when that session
                    // stops, in ReleaseAspProfilingOnStop, even when this view no longer shows it.
                    if (acquiredIis && !importStarted)
                    {
                        // Subscribes before reading the state, so a stop between the check and the
                        // subscription can't be missed. A session that is already Idle or Stopped
                        // is unsubscribed and the lock released at once.
                        session.StateChanged += ReleaseAspProfilingOnStop;
                        if (session.State == ActiveSessionState.Idle || session.State == ActiveSessionState.Stopped)
                        {
                            session.StateChanged -= ReleaseAspProfilingOnStop;
                            IisExpressHelper.ReleaseAspProfiling();
                        }
                    }
                }

                // Reached only when a process check failed.
                return false;
            }
        }

        /// <summary>
        /// Releases the ASP profiling lock that a started IIS or full-emulator Azure session holds,
        /// once that session has stopped.
        /// </summary>
        private static void ReleaseAspProfilingOnStop(object? sender, SessionStateEventArgs e)
        {
            // The handler is static, so the session holds no reference to this presenter. It
            // removes itself on the first Stopped state, so the lock is released once per handler.
            if (e.State == ActiveSessionState.Stopped)
            {
                ((ActiveSession)sender!).StateChanged -= ReleaseAspProfilingOnStop;
                IisExpressHelper.ReleaseAspProfiling();
            }
        }

        private bool CheckCanProfileProcess(ProfileProcessStartInfo startInfo, ref bool acquiredIis)
        {
            // Application-wide checks run first; failing them ends the check without any dialog.
            if (!Application.CheckCanProfileProcess(startInfo))
            {
                return false;
            }

            switch (startInfo.ProfilingType)
            {
                // Requires an AzureComputeEmulatorStartInfo and the Enterprise edition. The full
                // emulator without IIS Express also needs the ASP profiling lock.
                case ProfilingType.AzureComputeEmulator:
                {
                    AzureComputeEmulatorStartInfo? azureStartInfo = startInfo as AzureComputeEmulatorStartInfo;
                    if (azureStartInfo == null)
                    {
                        throw new InvalidOperationException($"{nameof(ProfilingType.AzureComputeEmulator)} requires a AzureComputeEmulatorStartInfo.");
                    }
                    if (ProfilerSettings.Edition != ProfilerEdition.Enterprise)
                    {
                        DialogServices.ShowMessage(
                            $"Azure compute emulator profiling is only available in the {ProfilerEdition.Enterprise} edition of .NET Memory Profiler.",
                            ApplicationName,
                            MessageButton.OK,
                            MessageIcon.Warning);
                        return false;
                    }

                    // Example: the lock is acquired and then the user answers No. The method
                    // returns false with acquiredIis true, and StartProfilerAsync's finally
                    // releases the lock because the session is still Idle.
                    if (azureStartInfo.UseFullEmulator && !azureStartInfo.UseIisExpress && !acquiredIis)
                    {
                        // Local Azure compute emulator requires IIS restart.
                        if (IisExpressHelper.AcquireAspProfiling())
                        {
                            acquiredIis = true;
                            OptionalDialogResult2 answer = DialogServices.ShowOptionalMessage("RestartAzureIIS",
                                $"Profiling the Azure compute emulator using IIS will stop and restart the emulator, the World Wide Web Publishing Service (W3SVC) and other related services. Are you sure you want to continue?"
                                ,
                                ApplicationName,
                                MessageButton.YesNo,
                                MessageIcon.Warning,
                                MessageResult.Yes);
                            // A hidden optional message (the user chose not to be asked again)
                            // counts as Yes.
                            return answer.IsHidden || answer.DialogResult == MessageBoxResult.Yes;
                        }
                        else
                        {
                            DialogServices.ShowMessage($"Cannot profile Azure compute emulator since IIS is already being profiled.",
                                ApplicationName,
                                MessageButton.OK,
                                MessageIcon.Warning);
                            return false;
                        }
                    }
                    else
                    {
                        // Ask for confirmation that the emulator will be restarted.
                        OptionalDialogResult2 answer = DialogServices.ShowOptionalMessage("RestartAzure",
                            $"Profiling the Azure compute emulator will stop and restart the emulator. Are you sure you want to continue?"
                            ,
                            ApplicationName,
                            MessageButton.YesNo,
                            MessageIcon.Warning,
                            MessageResult.Yes);
                        // The plain emulator case needs no lock, only the restart confirmation.
                        return answer.IsHidden || answer.DialogResult == MessageBoxResult.Yes;
                    }
                }
                case ProfilingType.IIS:
                {
                    // Once an earlier start info took the lock, further ProfilingType.IIS entries
                    // pass without a prompt.
                    if (!acquiredIis)
                    {
                        // ASP.NET (or ASP.NET Core with IIS) requires IIS restart.
                        if (IisExpressHelper.AcquireAspProfiling())
                        {
                            acquiredIis = true;
                            OptionalDialogResult2 answer = DialogServices.ShowOptionalMessage("RestartIIS",
                                "Profiling ASP.NET will stop and restart the World Wide Web Publishing Service (W3SVC) and other related services. Are you sure you want to continue?"
                                ,
                                ApplicationName,
                                MessageButton.YesNo,
                                MessageIcon.Warning,
                                MessageResult.Yes);
                            return answer.IsHidden || answer.DialogResult == MessageBoxResult.Yes;
                        }
                        else
                        {
                            // The lock is held elsewhere, so this start is refused.
                            DialogServices.ShowMessage("Cannot profile ASP.NET because it is already being profiled.",
                                ApplicationName,
                                MessageButton.OK,
                                MessageIcon.Warning);
                            return false;
                        }
                    }
                    break;
                }
                case ProfilingType.Service:
                {
#pragma warning disable CS0612 // Type or member is obsolete
                    string serviceName = startInfo.ServiceName;
#pragma warning restore CS0612 // Type or member is obsolete

                    // The optional-message key includes the service name, so "don't ask again"
                    // applies per service.
                    OptionalDialogResult2 answer =
                        DialogServices.ShowOptionalMessage("RestartService" + serviceName,
                            FormattedText.FromPlain($"Profiling service \"{serviceName}\" will stop and restart the service and all dependent services. Are you sure you want to continue?")
                        , ApplicationName,
                            MessageButton.YesNo,
                            MessageIcon.Warning,
                            MessageResult.Yes);
                    return answer.IsHidden || answer.DialogResult == MessageBoxResult.Yes;
                }
                case ProfilingType.None:
                {
                    // Shouldn't reach this place
                    DialogServices.ShowMessage(
                        "No process to profile has been selected, cannot start profiling.",
                        MessageButton.OK, MessageIcon.Warning);
                    return false;
                }
                case ProfilingType.Application:
                {
                    break;
                }
            }

            // Application and every unlisted profiling type pass without a prompt.
            return true;
        }

        /// <summary>
        /// Creates a session callback that forwards all callbacks to this presenter.
        /// </summary>
        /// <returns>The created callback.</returns>
        public ISessionCallbacks CreateSessionCallbacks() =>
            new SessionCallbacks(this);

        private void PromptResourceTrackerSymbols(ActiveSession session)
        {
            // Check if new symbols should be used.
            if (session.ResourceTrackerEnabled)
            {
                // Prompts only when the resource tracker is on, the flag isn't set, no symbol
                // store or extra symbol folders are set up, and native stack walks are enabled.
                bool? resourceTrackerSymbolsInitialized = settings["ResourceTrackerSymbolsInitialized"] as bool?;
                if (resourceTrackerSymbolsInitialized != true
                    && !ProfilerFolders.UseMicrosoftSymbolStore
                    && ProfilerFolders.GetAdditionaSymbolFolders().Length == 0
                    && session.Settings.CallStacksSettings.PerformNativeStackWalk)
                {
                    InitializeSymbolStoreViewModel model = InitializeSymbolStoreViewModel.Create(Application);
                    // The dialog result is stored only when it is true, so declining or closing
                    // the dialog prompts again on the next start.
                    resourceTrackerSymbolsInitialized = dialogService.ShowDialog(model);
                    if (resourceTrackerSymbolsInitialized == true)
                    {
                        settings["ResourceTrackerSymbolsInitialized"] = true;
                    }
                }
            }
        }

        private void SaveStartHistory(ProfileProcessStartInfo startInfo)
        {
            // Records the start info in the histories its profiling type uses, and sometimes in
            // the preferences.
            switch (startInfo.ProfilingType)
            {
                case ProfilingType.WebDevServer:
                    // Web dev URLs are saved only for RequestUrl with a non-empty URL, in a
                    // history keyed by the virtual path's base URL.
                    if (startInfo.ConnectAction == ProfilerConnectAction.RequestUrl
                        && startInfo.RequestUrl.Length > 0)
                    {
                        ProfilerHistories.GetWebDevUrlsHistory(
                            AspViewModel.ExtractBaseUrl(startInfo.VirtualPath)).AddString(startInfo.RequestUrl);
                    }

                    ProfilerHistories.WebDevFoldersHistory.AddString(startInfo.ProgramPath);
                    ProfilerHistories.LastVirtualPath = startInfo.VirtualPath;
                    ProfilerHistories.LastProfiledAspType = ProfilingType.WebDevServer;
                    ProfilerHistories.LastProfiledWebDevVersion = startInfo.WebDevVersion;
                    break;
                case ProfilingType.IIS:
                    // ASP.NET URLs go to one shared history; the last ASP type and the .NET Core
                    // flag are recorded too.
                    if (startInfo.ConnectAction == ProfilerConnectAction.RequestUrl
                        && startInfo.RequestUrl.Length > 0)
                    {
                        ProfilerHistories.AspUrlsHistory.AddString(startInfo.RequestUrl);
                    }

                    ProfilerHistories.LastProfiledAspType = ProfilingType.IIS;
                    ProfilerHistories.LastProfileAsNetCore = startInfo.IsDotNetCore;
                    break;
                case ProfilingType.IISExpress:
                    // IIS Express URLs are keyed by site and need a site name. A null RunAs64Bit
                    // is stored as false.
                    if (startInfo.ConnectAction == ProfilerConnectAction.RequestUrl
                        && startInfo.RequestUrl.Length > 0 && !string.IsNullOrEmpty(startInfo.Site))
                    {
                        ProfilerHistories.GetWebDevUrlsHistory(startInfo.Site)
                            .AddString(startInfo.RequestUrl);
                    }

                    ProfilerHistories.LastProfiledAspType = ProfilingType.IISExpress;
                    ProfilerHistories.LastProfiledIISExpressSite = startInfo.Site;
                    ProfilerHistories.LastIISExpressRunAs64Bit = startInfo.RunAs64Bit ?? false;
                    ProfilerHistories.LastIISProfileAsNetCore = startInfo.IsDotNetCore;
                    ProfilerHistories.IisExpressConfigHistory.AddString(startInfo.IISExpressConfig);
                    break;
                case ProfilingType.WpfBrowserApplication:
                    // The folder is only a hint; an invalid path is ignored and the start info is
                    // still recorded.
                    try
                    {
                        ProfilerHistories.LastProfiledWpfBrowserAppFolder = System.IO.Path.GetDirectoryName(startInfo.ProgramPath);
                    }
                    catch
                    {
                    }

                    ProfilerHistories.AddRecentStartInfo(startInfo, true);
                    break;
                case ProfilingType.Application:
                    // Application and unit-test starts also update the defaults used for the next
                    // start.
                    ProfilerHistories.AddRecentStartInfo(startInfo, true);
                    m_application.Preferences.DefaultAllowedExecutableProcesses = startInfo.AllowedProcesses;
                    break;
                case ProfilingType.UnitTest:
                    ProfilerHistories.AddRecentStartInfo(startInfo, true);
                    m_application.Preferences.DefaultUnitTestFramework = startInfo.TestFramework;
                    break;
                case ProfilingType.Service:
                    // Service starts update only the allowed processes and are not added to the
                    // recent start list.
                    m_application.Preferences.DefaultAllowedServiceProcesses = startInfo.AllowedProcesses;
                    break;
                default:
                    ProfilerHistories.AddRecentStartInfo(startInfo, true);
                    break;
            }
        }

        /// <summary>
        /// Attaches once and retries only after a concurrent-GC refusal that the user agrees to.
        /// Example: first try fails with ProcessHasConcurrentGC, the user accepts, AttachType
        /// becomes ApiAttachOnly and the loop runs again.
        /// </summary>
        private async Task<bool> StartAttachProfilingAsync(ActiveSession session)
        {
            var startInfo = session.StartInfo;
            bool profilingStarted = false;
            do
            {
                try
                {
                    using (ProfilerAsyncTask asyncTask = TaskScheduler.BeginTask())
                    {
                        AsyncOp asyncOp = session.StartAsync(TimeSpan.FromMilliseconds(-1));
                        // ErrorAction.Throw surfaces attach failures as exceptions for the catch
                        // blocks below.
                        await asyncTask.WaitForFinishedAsync(asyncOp, ErrorAction.Throw);
                    }

                    profilingStarted = true;
                }
                catch (ProfilerAttachException ex)
                {
                    if (ex.Error == ApiAttachError.ProcessHasConcurrentGC)
                    {
                        string processName = "";
                        try
                        {
                            // The process name only labels the dialog; failure to find it is
                            // logged and an empty name is used.
                            processName = ProcessInfo.FromProcessId(startInfo.ProcessId).ProcessName;
                        }
                        catch (Exception e)
                        {
                            if (ExceptionManager.IsFatalException(e)) throw;

                            dbgLogger.Warn("Failed to retrieve process from id " + startInfo.ProcessId.ToString(), e);
                        }

                        ConcurrentGcAttachViewModel model = ConcurrentGcAttachViewModel.Create();
                        model.ProcessName = processName;
                        model.ProcessId = startInfo.ProcessId;
                        if (dialogService.ShowDialog(model) == true)
                        {
                            startInfo.AttachType = AttachType.ApiAttachOnly;
                            // continue jumps to the while(true) test and retries. Every other
                            // outcome reaches the break below.
                            continue;
                        }
                    }
                    else
                    {
                        // Other attach errors are shown, and the loop ends with profilingStarted
                        // false.
                        DialogServices.ShowMessage("Attach failed. " + ex.Message,
                            ApplicationName, MessageButton.OK,
                            MessageIcon.Warning);
                    }
                }
                catch (Exception ex)
                {
                    // Fatal exceptions are rethrown; all others are logged and shown.
                    if( ExceptionManager.IsFatalException(ex))
                        throw;

                    dbgLogger.Warn("Failed to attach to process", ex);
                    DialogServices.ShowMessage("Attach failed. " + ex.Message, ApplicationName,
                        MessageButton.OK, MessageIcon.Warning);
                }

                break;
            } while (true);

            return profilingStarted;
        }




        private void UpdateActiveSession()
        {
            // Handlers move from the old active session to the new one, which may be null.
            if (m_activeSession != null)
            {
                m_activeSession.StateChanged -= session_StateChanged;
                m_activeSession.RuntimeVersionMismatch -= activeSession_RuntimeVersionMismatch;
            }

            m_activeSession = Comparison.PrimarySession as ActiveSession;
            if (m_activeSession != null)
            {
                m_activeSession.StateChanged += session_StateChanged;
                m_activeSession.RuntimeVersionMismatch += activeSession_RuntimeVersionMismatch;
            }

            // The four inner details presenters depend on the old session, so the types page is
            // activated instead.
            if (m_activeView == m_resourceDetailsView
                || m_activeView == m_typeDetailsPresenter
                || m_activeView == m_resourceInstanceDetailsPresenter
                || m_activeView == m_typeInstanceDetailsPresenter)
            {
                // Details presenter won't be available afterwards, use types and resources presenter instead
                m_typesAndResourcesPresenter!.Activate();
            }

            // History entries refer to the old session's data and are discarded.
            ClearDetailsHistory();
        }

        /// <summary>
        /// Raises the SessionChanged event.
        /// </summary>
        /// <param name="e">Event arguments of the event.</param>
        protected void OnSessionChanged(EventArgs e)
        {
            // Raised directly, not through EventInvoker, so it fires even while the invoker is
            // suspended in ComparisonChanged.
            if (SessionChanged != null)
                SessionChanged(this, e);
        }

        private void session_StateChanged(object? sender, SessionStateEventArgs e)
        {
            ActiveSession? session = Session as ActiveSession;

            // Only the current session's transition to Stopped is handled; other sessions and
            // states just refresh the UI.
            if (session == sender && e.State == ActiveSessionState.Stopped)
            {
                foreach (ProfileProcessStartInfo info in session.StartProcesses)
                {
                    // Release ASP.NET profiling as early as possible since other profilers
                    // can't be started as long as ASP.NET are profiled
                    if (info.ProfilingType == ProfilingType.IIS)
                    {
                        IisExpressHelper.ReleaseAspProfiling();
                        break;
                    }
                }

                // Stops caused by an attach or a remote end do not get the stop dialog; all others
                // queue HandleStopped.
                if (session.StopReason != ProfilerStopReason.Attach && session.StopReason != ProfilerStopReason.Remote)
                {
                    TaskScheduler.QueueSessionAction(() => HandleStopped(session));
                }
            }

            Application.UpdateUI();
        }

        private void activeSession_RuntimeVersionMismatch(object? sender, RuntimeVersionMismatchEventArgs e)
        {
            // Dialog settings start from the stored folder settings; Microsoft symbol store use
            // defaults to allowed when never set.
            DataAccessLibrarySettings dataSettings = new DataAccessLibrarySettings();
            dataSettings.AllowMicrosoftSymbolStore = ProfilerFolders.AllowDacMicrosoftSymbolStore ?? true;
            dataSettings.SymbolStoreCacheFolder = ProfilerFolders.SymbolStoreCacheFolder;

            foreach (var file in ProfilerFolders.SpecifiedDataAccessFiles)
            {
                dataSettings.SetSpecifiedFile(file.Key, file.Value);
            }

            // Prompt for new version
            var model = CorDacLibraryNotFoundViewModel.Create(dataSettings,
                e.RuntimeInfo, e.LibraryName, e.DownloadFailed);

            // Only on confirmation are the chosen settings handed back to the session through
            // e.Settings and saved for later.
            if (DialogServices.ShowDialog(model) == true)
            {
                dataSettings = model.Settings;
                e.Settings = dataSettings;

                ProfilerFolders.AllowDacMicrosoftSymbolStore = dataSettings.AllowMicrosoftSymbolStore;

                ProfilerFolders.SymbolStoreCacheFolder = dataSettings.SymbolStoreCacheFolder;

                foreach (var file in dataSettings.SpecifiedFiles)
                {
                    ProfilerFolders.SetSpecifiedDataAccessFile(file.Key, file.Value);
                }
            }
        }

        private void presenterSettings_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Switches on the property name and runs through the scheduler's queue when needed.
            TaskScheduler.QueueSessionActionIfNecessary(() =>
            {
                switch (e.PropertyName)
                {
                    case "OnlyNewIssues":
                        // OnlyNewIssues changes what is analysed, so the result is discarded and
                        // computed again.
                        UpdateCurrentAnalysis(false, false, null);
                        break;
                    case "IgnoreRuntimeIssues":
                        // Example: turning IgnoreRuntimeIssues on strips runtime issues from the
                        // current result at once; turning it off only reruns the analysis.
                        UpdateCurrentAnalysis(m_presenterSettings.IgnoreRuntimeIssues, false, null);
                        break;
                    case "AutoDetectDuplicates":
                        // The duplicate level is saved to preferences; the result is kept so
                        // duplicate data is added to it.
                        m_application.Preferences.AutoDetectDuplicates = m_presenterSettings.AutoDetectDuplicates;
                        UpdateCurrentAnalysis(false, true, null);
                        break;
                }

                // Captions are refreshed for every property change, including ones not listed
                // above.
                UpdateFieldCaptions();
            });
        }

        private void UpdateFieldCaptions()
        {
            // The null check is needed because the handler can run before FieldCaptions is set.
            FieldCaptions?.UpdateCaptions(m_presenterSettings.ShowPerSec, m_presenterSettings.ShowUtilPercent, ResourceTrackerEnabled);
        }

        private void mainView_StatusCancelClick(object? sender, EventArgs e)
        {
            if (m_analysisOperation != null)
            {
                m_analysisOperation.Stop();
            }
        }

        /// <summary>
        /// Starts the initial comparison between the profiled processes.
        /// </summary>
        public void PerformInitialComparison()
        {
            // First get all snapshots in the file,
            if (m_comparison.PrimarySession != null && m_comparison.PrimarySnapshot == ProcessSnapshotHeader.Empty)
            {
                // Picks snapshots for a session that has none selected yet: walking from newest to
                // oldest, the first non-TypeOnly snapshot gives the selected process snapshot.
                SnapshotHeader[] snapshots = m_comparison.PrimarySession.SessionFile.GetSnapshotHeaders();

                ProcessSnapshotHeader selectedSnapshot = ProcessSnapshotHeader.Empty;
                ProcessSnapshotHeader comparisonSnapshot = ProcessSnapshotHeader.Empty;

                // Try compare first full snapshot from last with process snapshot from previous header
                // If can't compare them, try next from previous full snapshot.
                // If no valid result can be found, fall back to normal result
                for (int i = snapshots.Length - 1; i >= 0; i--)
                {
                    SnapshotHeader snapshot = snapshots[i];
                    // TypeOnly snapshots are skipped while picking a pair.
                    if (snapshot.SnapshotGC != SnapshotCollection.TypeOnly)
                    {
                        if (selectedSnapshot == ProcessSnapshotHeader.Empty)
                        {
                            if (snapshot.Processes.Count > 0)
                            {
                                selectedSnapshot = snapshot.Processes[0];
                            }
                        }
                        else
                        {
                            // The comparison snapshot is the next older non-TypeOnly snapshot
                            // containing the same process id. Example: [S1 full, S2 TypeOnly, S3
                            // full] selects S3 and compares with S1.
                            var p = snapshot.Processes.FirstOrDefault(process => process.ProcessId == selectedSnapshot.ProcessId);
                            if (p != null)
                            {
                                comparisonSnapshot = p;
                                break;
                            }
                        }
                    }
                }

                // Without a full snapshot, the newest snapshot's first process is used even if it
                // is TypeOnly, with no comparison snapshot.
                if (selectedSnapshot == ProcessSnapshotHeader.Empty && snapshots.Length > 0)
                {
                    SnapshotHeader snapshot = snapshots[snapshots.Length - 1];
                    if (snapshot.Processes.Count > 0)
                    {
                        selectedSnapshot = snapshot.Processes[0];
                    }
                }

                // Starts the comparison without waiting; the result may still be Empty when the
                // file has no snapshots.
                BeginCompareSnapshots(selectedSnapshot, comparisonSnapshot, null, null, null);
            }
        }

        /// <summary>
        /// Runs as a queued session action after an unexpected stop. As an async void method it has
        /// no task to carry exceptions, so everything is caught below.
        /// </summary>
        async void HandleStopped(object? state)
        {
            try
            {
                ActiveSession session = (ActiveSession)state!;

                string? message = null;

                // Only these stop reasons show their stop message; other reasons just notify
                // presenters.
                switch (session.StopReason)
                {
                    case ProfilerStopReason.ApplicationNotFound:
                    case ProfilerStopReason.ProcessManagerProcessNotFound:
                    case ProfilerStopReason.AttachAlreadyRunning:
                    case ProfilerStopReason.SessionTimedOut:
                    case ProfilerStopReason.AspNetNotLoaded:
                    case ProfilerStopReason.ServiceFailed:
                        message = session.StopMessage;
                        break;
                }

                if (!string.IsNullOrEmpty(message))
                {
                    // A save is offered only when the session wasn't saved, its end action is
                    // AskUser and there is something to save. Otherwise the message is shown for
                    // information only.
                    if (session.SavedSessionFile == null
                        && session.Settings.SessionEndAction == SessionEndAction.AskUser
                        && CanSaveSession())
                    {
                        message += "\nDo you want to save profiler session?";

                        var result = DialogServices.ShowMessage(message, GetSessionCaption(),
                            MessageButton.YesNo, MessageIcon.Warning);

                        if (result == MessageResult.Yes)
                        {
                            await SaveSessionAsAsync(session.Settings.SelectSaveSnapShots);
                        }
                        else
                        {
                            // Declining clears the modified flag, so closing does not ask again.
                            session.ClearModified();
                        }
                    }
                    else
                    {
                        DialogServices.ShowMessage(message, ApplicationName, MessageButton.OK,
                            MessageIcon.Information);
                    }
                }

                // Presenters hear of the new session state after any save.
                NotifySessionStateChanged();
                Application.UpdateUI();
            }
            catch (Exception ex)
            {
                ExceptionManager.UnexpectedException(ex);
                Application.UpdateUI();
            }
        }

        private string GetSessionCaption()
        {
            ProfilerSession? session = Session;

            if (session != null)
            {
                // Example: a 60-character display name makes the caption longer than 50, so it is
                // cut to 50 characters plus "...", 53 in all.
                string caption = $"{session.DisplayName} - {ApplicationName}";

                if( caption.Length > MaxCaptionLength)
                {
                    caption = caption.Substring(0, MaxCaptionLength) + "...";
                }

                return caption;
            }

            return ApplicationName;
        }

        private void NotifySessionStateChanged()
        {
            // Passes the session state change to every registered details presenter.
            foreach (DetailsPresenterBase presenter in m_allDetailsPresenters)
            {
                presenter.SessionStateChanged();
            }
        }

        /// <summary>
        /// Determines if the session can be saved as a profiler session file.
        /// </summary>
        public bool CanSaveSession()
        {
            ProfilerSession? session = Comparison.PrimarySession;

            if (session != null)
            {
                // A session is savable with at least one snapshot or with real-time data.
                if (session.SessionFile.GetSnapshotHeaders().Length  > 0
                    || session.HasRealTimeData)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Saves the session to the specified file.
        /// </summary>
        /// <param name="wantedFileName">The name of the file to save the session to.</param>
        /// <param name="selectSnapshots">If multiple snapshots are available, the user is given the chance to select which should be saved.</param>
        /// <returns>Returns true if the session has been saved.</returns>
        public Task<bool> SaveSessionAsAsync(string? wantedFileName, bool selectSnapshots)
        {
            // Defaults to an asynchronous save.
            return SaveSessionAsAsync(wantedFileName, selectSnapshots, true);
        }

        private void ApplySnapshotNames(SnapShotSaveSelection[]? snapShotSaveSelection)
        {
            if (snapShotSaveSelection != null)
            {
                foreach (var saveSelection in snapShotSaveSelection)
                {
                    // Only non-empty names are applied; comments are not copied here, unlike in
                    // ManageSnapshots.
                    if (saveSelection.SnapshotHeader != null && !string.IsNullOrEmpty(saveSelection.Name))
                    {
                        saveSelection.SnapshotHeader.Name = saveSelection.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Saves the session to the specified file.
        /// </summary>
        /// <param name="wantedFileName">The name of the file to save the session to.</param>
        /// <param name="selectSnapshots">If multiple snapshots are available, the user is given the chance to select which should be saved.</param>
        /// <param name="allowAsync">Whether the save operation is allowed to be asynchronous.</param>
        /// <returns>Returns true if the session has been saved.</returns>
        public async Task<bool> SaveSessionAsAsync(string? wantedFileName, bool selectSnapshots, bool allowAsync)
        {
            // Nothing to save counts as success, so callers such as PrepareClose can continue.
            if (!CanSaveSession())
            {
                return true;
            }

            // Non-null here because CanSaveSession returned true.
            ProfilerSession session = Comparison.PrimarySession;

            SnapShotSaveSelection[]? snapShotSaveSelection = null;

            bool save = false;
            // With selection on, the user picks snapshots; cancelling the dialog cancels the whole
            // save.
            if (selectSnapshots)
            {
                SnapshotHeader[] headers = session.SessionFile.GetSnapshotHeaders(false);

                if (headers.Length > 0)
                {
                    SaveSessionViewModel saveSessionModel = SaveSessionViewModel.Create(headers);
                    if (DialogServices.ShowDialog(saveSessionModel) == true)
                    {
                        snapShotSaveSelection = saveSessionModel.GetSnapShotSaveSelections();
                    }
                    else
                    {
                        return false;
                    }

                    save = snapShotSaveSelection.Length > 0;
                }
            } else
            {
                save = session.SessionFile.GetSnapshotHeaders(false).Length > 0;
            }

            // Example: all snapshots deselected in a session that doesn't collect real time gives
            // a message and false.
            if (!save && !session.CollectRealTime)
            {
                DialogServices.ShowMessage("There are no snapshots to save.",
                    ApplicationName, MessageButton.OK, MessageIcon.Information);
                return false;
            }

            if (string.IsNullOrEmpty(wantedFileName))
            {
                FileDialogSettings fileSettings = new FileDialogSettings
                {
                    Filter = "Profiler session files (*.prfsession)|*.prfsession"
                };
                // A missing file name opens a save dialog limited to .prfsession files.
                wantedFileName = DialogServices.ShowFileSaveDialog("", true, fileSettings);
            }

            if (wantedFileName != null && wantedFileName.Length > 0)
            {
                try
                {
                    using (ProfilerAsyncTask asyncTask = TaskScheduler.BeginTask())
                    {
                        // Names are applied inside the task, just before the save starts.
                        ApplySnapshotNames(snapShotSaveSelection);

                        var saveOp = session.SaveAsync(wantedFileName, snapShotSaveSelection, true);
                        // allowAsync chooses between awaiting the save and blocking until it
                        // finishes.
                        if (allowAsync)
                        {
                            await asyncTask.WaitForFinishedAsync(saveOp, ErrorAction.Throw);
                        }
                        else
                        {
                            asyncTask.WaitForFinished(saveOp, ErrorAction.Throw);
                        }
                    }

                    // Successful saves are added to the sessions history; failure to get the
                    // folder is ignored.
                    ProfilerHistories.SessionsHistory.AddString(wantedFileName);
                    try
                    {
                        ProfilerHistories.LastSessionFileFolder = System.IO.Path.GetDirectoryName(wantedFileName);
                    }
                    catch
                    {
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    // Save errors are shown, and the method returns false.
                    DialogServices.ShowMessage(
                        string.Format("Failed to save session file.\r\n{0}", ex.Message), ApplicationName,
                        MessageButton.OK, MessageIcon.Error);
                }
            }

            return false;
        }

        /// <summary>
        /// Saves the session to the specified file.
        /// </summary>
        /// <param name="selectSnapshots">If multiple snapshots are available, the user is given the chance to select which should be saved.</param>
        /// <returns>Returns true if the session has been saved.</returns>
        public Task<bool> SaveSessionAsAsync(bool selectSnapshots)
        {
            return SaveSessionAsAsync(null, selectSnapshots);
        }

        /// <summary>
        /// Saves the session to the specified file.
        /// </summary>
        /// <param name="wantedFileName">The name of the file to save the session to.</param>
        /// <param name="selectSnapshots">If multiple snapshots are available, the user is given the chance to select which should be saved.</param>
        /// <returns>Returns true if the session has been saved.</returns>
        public bool SaveSessionAs(string? wantedFileName, bool selectSnapshots )
        {
            // Blocks on the synchronous path.
            return SaveSessionAsAsync(wantedFileName, selectSnapshots, false).GetSyncResult();
        }

        /// <summary>
        /// Saves the session to the specified file.
        /// </summary>
        /// <param name="selectSnapshots">If multiple snapshots are available, the user is given the chance to select which should be saved.</param>
        /// <returns>Returns true if the session has been saved.</returns>
        public bool SaveSessionAs(bool selectSnapshots )
        {
            return SaveSessionAsAsync(null, selectSnapshots, false).GetSyncResult();
        }

        /// <summary>
        /// Saves the session. If the session has not been saved, a dialog will be shown asking for a file to save the session to.
        /// </summary>
        /// <returns>Returns true if the session has been saved.</returns>
        public Task<bool> SaveSessionAsync()
        {
            return SaveSessionAsync(true);
        }

        /// <summary>
        /// Saves the session. If the session has not been saved, a dialog will be shown asking for a file to save the session to.
        /// </summary>
        /// <returns>Returns true if the session has been saved.</returns>
        public bool SaveSession()
        {
            return SaveSessionAsAsync(false).GetSyncResult();
        }

        private Task<bool> SaveSessionAsync(bool allowAsync)
        {
            ProfilerSession? session = Comparison.PrimarySession;
            if (session != null)
            {
                // Quick save writes in place; otherwise SaveSessionAsAsync runs without snapshot
                // selection.
                bool canQuickSaveProject = session.CanQuickSave;

                if (!canQuickSaveProject)
                {
                    string? filePath = null;

                    // Target file: an active session's saved file first, then a non-temporary
                    // session file, otherwise null so that a file dialog opens.
                    ActiveSession? activeSession = session as ActiveSession;
                    if (activeSession != null && activeSession.SavedSessionFile != null)
                    {
                        filePath = activeSession.SavedSessionFile.FilePath;
                    }
                    else if (!session.SessionFile.IsTemporaryFile)
                    {
                        filePath = session.SessionFile.FilePath;
                    }

                    return SaveSessionAsAsync(filePath, false, allowAsync);
                }
                else
                {
                    try
                    {
                        // Quick save failures that aren't fatal are shown, and false is returned.
                        session.QuickSave();

                        return Task.FromResult(true);
                    }
                    catch (Exception ex)
                    {
                        if (ExceptionManager.IsFatalException(ex))
                            throw;

                        DialogServices.ShowMessage(
                            string.Format("Failed to save session file.\r\n{0}", ex.Message), ApplicationName,
                            MessageButton.OK, MessageIcon.Error);
                    }
                }
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Stops the currently profiled session, and optionally saves it.
        /// </summary>
        /// <param name="stopReason">The reason the stop was initiated, and how it will be handled.</param>
        /// <returns>Returns true if the session was stopped or false if it was canceled.</returns>
        public Task<bool> StopProfilerAsync(ProfilerStop stopReason)
        {
            return StopProfilerAsync(stopReason, true);
        }

        /// <summary>
        /// Stops the currently profiled session, and optionally saves it.
        /// </summary>
        /// <param name="stopReason">The reason the stop was initiated, and how it will be handled.</param>
        /// <returns>Returns true if the session was stopped or false if it was canceled.</returns>
        public bool StopProfiler(ProfilerStop stopReason)
        {
            return StopProfilerAsync(stopReason, false).GetSyncResult();
        }

        /// <summary>
        /// Stops the currently profiled session, and optionally saves it.
        /// </summary>
        /// <param name="stopReason">The reason the stop was initiated.</param>
        /// <param name="allowAsync">Whether the save operation is allowed to be asynchronous.</param>
        /// <returns>Returns true if the session was stopped or false if it was canceled.</returns>
        async Task<bool> StopProfilerAsync(ProfilerStop stopReason, bool allowAsync)
        {
            // Attach and QuickAttach stops offer only Yes/No; all other stop reasons also offer
            // Cancel.
            bool offerSave = true;
            switch (stopReason)
            {
                case ProfilerStop.Attach:
                case ProfilerStop.QuickAttach:
                    offerSave = false;
                    break;
            }

            var session = Comparison.PrimarySession as ActiveSession;
            // A missing or already stopped active session counts as stopped.
            if (session == null || session.State == ActiveSessionState.Stopped)
            {
                return true;
            }

            using (ProfilerAsyncTask asyncTask = TaskScheduler.BeginTask())
            {
                bool isRunning = session.State == ActiveSessionState.Running;
                bool saveSession = true;
                bool saveAs = false;
                // The user is asked only for a running session with AskUser as end action and
                // something to save.
                if (isRunning && session.Settings.SessionEndAction == SessionEndAction.AskUser && CanSaveSession())
                {
                    var result = DialogServices.ShowMessage("Do you want to save profiler session?", GetSessionCaption(),
                                                        offerSave ? MessageButton.YesNoCancel : MessageButton.YesNo,
                                                        MessageIcon.Information);
                    if (result == MessageResult.Yes)
                    {
                        saveAs = true;
                        saveSession = true;
                    }
                    else
                    {
                        // No stops without saving; Cancel returns false without stopping.
                        saveSession = result != MessageResult.Cancel;
                    }
                }

                if (saveSession)
                {
                    QueryTerminate();

                    // A peak snapshot is collected on stop only for a running session, when saving
                    // as or when the reason is neither QuickAttach nor ExecuteStopAction.
                    session.CollectPeakOnStop = isRunning && (saveAs || (stopReason != ProfilerStop.QuickAttach && stopReason != ProfilerStop.ExecuteStopAction));

                    var stopOp = session.StopAsync();
                    WaitBehavior waitBehavior = WaitBehavior.AlwaysShowCancel;
                    // The synchronous stop paths also wait synchronously.
                    if( !allowAsync)
                        waitBehavior |= WaitBehavior.SynchronousWait;

                    await asyncTask.WaitForFinishedAsync(stopOp, waitBehavior, ErrorAction.ShowMessage);
                    if (saveAs)
                    {
                        // The session is saved after it has stopped. Example: a user stop answered
                        // Yes stops first, then opens Save As.
                        await SaveSessionAsAsync(null, session.Settings.SelectSaveSnapShots, allowAsync);
                    }
                    else
                    {
                        // Stopping without a save clears the modified flag.
                        session.ClearModified();
                    }
                }
                else
                {
                    return false;
                }
                // Presenters hear of the new state while still inside the task.
                NotifySessionStateChanged();
            }

            return true;
        }

        /// <summary>
        /// Collects a profiling snapshot for the current profiling session.
        /// </summary>
        public Task CollectSnapshotAsync(SnapshotCollection snapshotGC)
        {
            // Collection is left to the application, with this view as the target.
            return m_application.CollectSnapshotAsync(this, snapshotGC);
        }

        /// <summary>
        /// Collects a profiling snapshot for the current profiling session.
        /// </summary>
        /// <param name="name">The snapshot name.</param>
        /// <param name="snapshotGC">The snapshot GC setting.</param>
        public Task CollectSnapshotAsync(string name, SnapshotCollection snapshotGC)
        {
            return m_application.CollectSnapshotAsync(this, name, snapshotGC);
        }

        /// <summary>
        /// The most recent comparison request. IsComparing is true while it is set.
        /// </summary>
        private OpInfo? activeCompareOp;
        
        /// <summary>
        /// Determines whether a profiling snapshot comparison is currently being calculated
        /// </summary>
        public bool IsComparing =>
            activeCompareOp != null;

        /// <summary>
        /// Compare the specified snapshots and updates the presenters.
        /// </summary>
        /// <param name="selectedSnapshot">The selected (newer) snapshot.</param>
        /// <param name="comparisonSnapshot">The comparison (older, optional) snapshot.</param>
        /// <param name="runtime">The runtime to require or null if no runtime is required.</param>
        /// <param name="appDomain">The application domain to require or null if no application domain is required.</param>
        /// <param name="comparisonFilter">The filter to use for comparison or null if no filter is required.</param>
        public void BeginCompareSnapshots(ProcessSnapshotHeader selectedSnapshot, ProcessSnapshotHeader? comparisonSnapshot
            , ManagedRuntime? runtime, ManagedAppDomain? appDomain, TypeInstancesFilterDefinition? comparisonFilter)
        {
            CompareSnapshotsAsync(selectedSnapshot, comparisonSnapshot, runtime, appDomain, comparisonFilter).Forget();
        }


        /// <summary>
        /// Compare the specified snapshots and updates the presenters.
        /// </summary>
        /// <param name="selectedSnapshot">The selected (newer) snapshot.</param>
        /// <param name="comparisonSnapshot">The comparison (older, optional) snapshot.</param>
        /// <param name="runtime">The runtime to require or null if no runtime is required.</param>
        /// <param name="appDomain">The application domain to require or null if no application domain is required.</param>
        /// <param name="comparisonFilter">The filter to use for comparison or null if no filter is required.</param>
        public Task CompareSnapshotsAsync(ProcessSnapshotHeader selectedSnapshot, ProcessSnapshotHeader? comparisonSnapshot
            , ManagedRuntime? runtime, ManagedAppDomain? appDomain, TypeInstancesFilterDefinition? comparisonFilter)
        {
            // Each request gets its own OpInfo, which becomes activeCompareOp at once.
            OpInfo opInfo = new OpInfo();
            if (activeCompareOp != null)
            {
                // Cancel previous and queue comparison that is scheduled as a seperate ui-task to UI will remain responsive
                activeCompareOp.Cancel();
                activeCompareOp = opInfo;
                TaskCompletionSource<bool> completionsSource = new TaskCompletionSource<bool>();
                TaskScheduler.QueueSessionAction(async () =>
                    {
                        if (opInfo.IsCancelled)
                        {
                            completionsSource.SetResult(false);
                            return;
                        }

                        await DoCompareSnapshots(selectedSnapshot, comparisonSnapshot, runtime, appDomain, comparisonFilter, opInfo);
                        completionsSource.SetResult(true);
                    });
                return completionsSource.Task;
            }
            else
            {
                // With nothing running, the comparison starts at once and its task is returned.
                activeCompareOp = opInfo;
                return DoCompareSnapshots(selectedSnapshot, comparisonSnapshot, runtime, appDomain, comparisonFilter, opInfo);
            }
        }

        async Task DoCompareSnapshots(ProcessSnapshotHeader selectedSnapshot, ProcessSnapshotHeader? comparisonSnapshot
            , ManagedRuntime? runtime, ManagedAppDomain? appDomain, TypeInstancesFilterDefinition? comparisonFilter, OpInfo opInfo)
        {
            try
            {
                using (ProfilerAsyncTask asyncTask = TaskScheduler.BeginTask())
                {
                    // The selector is told about the new snapshots before the comparison work
                    // starts.
                    snapshotSelector.BeginCompareSnapshots(selectedSnapshot, comparisonSnapshot, runtime, appDomain);

                    // The comparison update is wrapped with this request's OpInfo, so cancelling
                    // it cancels the work.
                    AsyncOp op = new AsyncOp(
                        Comparison.UpdateComparisonAsync(selectedSnapshot, comparisonSnapshot,
                                runtime, appDomain, null, comparisonFilter,
                                opInfo.Token),
                        opInfo);

                    // Waits showing Cancel and a limited UI; errors are shown as messages.
                    await asyncTask.WaitForFinishedAsync(op,
                        WaitBehavior.AlwaysShowCancel | WaitBehavior.AllowLimitedUi,
                        ErrorAction.ShowMessage);

                    // Cleared only if no newer request has replaced this one.
                    if (opInfo == activeCompareOp)
                    {
                        activeCompareOp = null;
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                ExceptionManager.UnexpectedException(ex);
            }
        }

        private bool QueryTerminate()
        {
            return true;
        }

        /// <summary>
        /// async void, queued by the session callbacks. With AskUser, leak reports stay paused
        /// until the dialog is handled. Reports resume unless the user stopped the session.
        /// </summary>
        async void HandleMemoryLeaks(ProfiledProcess process, MemoryLeak[] memoryLeaks)
        {
            try
            {
                // Leak reports from non-active sessions are ignored.
                var session = process.Session as ActiveSession;
                if (session == null)
                    return;

                DispatcherOperation? showMainWindowOp = null;
                bool resumeReports = true;

                if (session.Settings.MemLeakAction == MemoryLeakAction.AskUser)
                {
                    // With AskUser, a leak dialog is built with assertion details for the process.
                    var model = NewLeakAssertionsWindowViewModel.Create();
                    model.ShowStartUI = false;
                    LeakAssertionsPresenter leakAssertionsPresenter = new LeakAssertionsPresenter(this, model.Assertions);
                    leakAssertionsPresenter.Process = process;
                    leakAssertionsPresenter.SetMemoryLeaks(memoryLeaks);
                    model.Init(process, memoryLeaks);

                    // Bring the main window to the front
                    showMainWindowOp =
                        Dispatcher.CurrentDispatcher.BeginInvoke(
                            new Action(() => { Application.CurrentView = this; }), DispatcherPriority.Render);

                    // The modal dialog returns after the user chose whether to collect a snapshot
                    // or stop the session.
                    DialogServices.ShowDialog(model);

                    if (model.CollectFullSnapshot)
                    {
                        await CollectSnapshotAsync(SnapshotCollection.FullGC);
                    }

                    if (model.StopSession)
                    {
                        // Stopping uses the Attach reason, so the save prompt has no Cancel.
                        // Reports are then not resumed.
                        await StopProfilerAsync(ProfilerStop.Attach);
                        resumeReports = false;
                    }
                }

                if (resumeReports)
                {
                    session.ResumeMemoryLeaksReports(process);
                }

                // Leaks can add the LeakAssertion field set, so listeners are told.
                OnAvailableFieldSetsChanged(EventArgs.Empty);

                // Make sure main window is shown since no window is kept open afterwards.
                if (showMainWindowOp != null)
                {
                    // Waits for the bring-to-front operation that was posted before the dialog.
                    await showMainWindowOp;
                }
            }
            catch (Exception ex)
            {
                // Task exceptions are unwrapped before they are reported.
                ExceptionManager.UnexpectedException(ExceptionManager.GetTaskException(ex));
            }
        }

        /// <summary>
        /// Displays all connected memory leak assertions in a modal dialog.
        /// </summary>
        public void ShowFailedMemLeakAssertions()
        {
            // Does nothing without a primary process or leaks.
            ProfiledProcess? process = Comparison.PrimaryProcess;
            if (process != null)
            {
                MemoryLeak[] memoryLeaks = process.GetAllMemoryLeaks();

                if (memoryLeaks.Length > 0)
                {
                    LeakAssertionsWindowPresenter lawPresenter = new LeakAssertionsWindowPresenter(this);
                    ProcessSnapshotHeader selectedSnapshot = Comparison.PrimarySnapshot;
                    // In dual-session mode there is no comparison snapshot, so no title message
                    // and no comparison leaks are passed.
                    ProcessSnapshotHeader? comparisonSnapshot = Comparison.DualSessions ? null : Comparison.ComparisonSnapshot;
                    string? msg = null;
                    if (comparisonSnapshot != null)
                    {
                        // Example title: "Failed memory assertions for selected snapshots (between
                        // Snapshot #2 and Snapshot #1)".
                        msg = string.Format(ProfilerCultureInfo.CurrentCulture,
                                "Failed memory assertions for selected snapshots (between {0} and {1})",
                                selectedSnapshot.Snapshot.Name, comparisonSnapshot.Snapshot.Name);
                    }

                    lawPresenter.Init(process, memoryLeaks,
                        comparisonSnapshot != null ? Comparison.GetMemoryLeaks() : null, msg);
                    DialogServices.ShowDialog(lawPresenter.ViewModel);
                }
            }
        }
        #endregion

        #region Link navigation functionality

        /// <summary>
        /// Displays the previous details presenter as defined in the <see cref="DetailsHistory"/>.
        /// </summary>
        public void DetailsBack()
        {
            // Example: history [A, B, C] with index 2 saves C's current state, moves to 1 and
            // restores B.
            if (detailsHistoryIndex > 0)
            {
                DetailsHistory[detailsHistoryIndex].UpdateState();
                DetailsEntry entry = DetailsHistory[--detailsHistoryIndex];

                WriteDetailsHistory();

                if (entry != null)
                {
                    // activatingView stops the activation from adding a history entry.
                    activatingView = true;
                    entry.Presenter.ApplyPresenterState(entry.State);
                    entry.Presenter.Activate();
                    activatingView = false;
                }
            }
        }

        /// <summary>
        /// Displays the next details presenter as defined in the <see cref="DetailsHistory"/>.
        /// </summary>
        public void DetailsForward()
        {
            // Moves the index forward as a side effect; null means there is no forward entry.
            DetailsEntry? entry = GetDetailsForwardEntry();

            WriteDetailsHistory();

            if (entry != null)
            {
                // The state is restored and the presenter shown without adding history.
                activatingView = true;
                entry.Presenter.ApplyPresenterState(entry.State);
                entry.Presenter.Activate();
                activatingView = false;
            }
        }

        /// <summary>
        /// Occurs when the <see cref="DetailsHistory"/> has changed.
        /// </summary>
        public event EventHandler DetailsHistoryChanged;

        private void UpdateHistoryViewState(IDetailsPresenter presenter)
        {
            // Any forward entries are dropped first.
            RemoveForwardHistory();

            // Only when the current entry is the last one and belongs to this presenter is its
            // state refreshed.
            if (detailsHistoryIndex >= 0 && detailsHistoryIndex == detailsHistory.Count - 1)
            {
                // The presenter is the current state, make sure it's updated.
                DetailsEntry entry = detailsHistory[detailsHistoryIndex];
                if (entry.Presenter == presenter)
                {
                    entry.UpdateState();
                }
            }

            WriteDetailsHistory();
        }

        private void AddDetailsEntryCore(DetailsEntry entry, bool updatePrevState)
        {
            // Handle branching of the history.
            RemoveForwardHistory();

            int count = detailsHistory.Count;
            if (count > 0)
            {
                DetailsEntry lastEntry = detailsHistory[count - 1];

                // Save state recursively
                if (updatePrevState)
                {
                    // The previous entry saves its latest state before the new one is added.
                    lastEntry.UpdateState();
                }
            }

            detailsHistory.Add(entry);

            // Cleanup can remove earlier entries, so the index is set afterwards to the last
            // entry.
            CleanupHistory();

            detailsHistoryIndex = detailsHistory.Count - 1;

            WriteDetailsHistory();
        }

        void CleanupHistory()
        {
            // Scans all but the last entry and removes empty states and entries with the same key
            // as the previous kept entry. Example: keys [A, A, B, C] give [A, B, C].
            if (detailsHistory.Count > 1)
            {
                DetailsEntry? prevEntry = null;

                for (int i = 0; i < detailsHistory.Count - 1; i++)
                {
                    DetailsEntry entry = detailsHistory[i];

                    // Remove duplicate or empty entries
                    DetailsPresenterState? state = entry.State;
                    DetailsPresenterState? prevState = prevEntry?.State;

                    // The last entry is never removed, even when its state is empty or matches.
                    if ((state != null && state.IsEmpty) || (prevState != null && object.Equals(prevState?.Key, state?.Key)))
                    {
                        detailsHistory.RemoveAt(i);

                        // Removing an entry at or before the index moves the index back one.
                        if (detailsHistoryIndex >= i)
                        {
                            detailsHistoryIndex--;
                        }
                        i--;
                    }
                    else
                    {
                        prevEntry = entry;
                    }
                }
            }
        }

        private void RemoveForwardHistory()
        {
            // Example: 5 entries and index 1 removes entries 2 to 4, leaving index 1.
            if (detailsHistoryIndex < detailsHistory.Count - 1)
            {
                detailsHistory.RemoveRange(detailsHistoryIndex + 1, detailsHistory.Count - detailsHistoryIndex - 1);
                detailsHistoryIndex = detailsHistory.Count - 1;
            }
        }

        /// <summary>
        /// Adds the specified details entry to the history.
        /// </summary>
        /// <param name="entry">The entry to add.</param>
        /// <param name="updatePrevState">Whether the current view state should be saved as the new state for the previously active presenter.</param>
        private void AddDetailsEntry(DetailsEntry entry, bool updatePrevState)
        {
            // After the entry is added, listeners and the UI are refreshed so back and forward
            // commands update.
            AddDetailsEntryCore(entry, updatePrevState);

            DetailsHistoryChanged?.Invoke(this, EventArgs.Empty);
            Application.UpdateUI();
        }

        /// <summary>
        /// Determines whether there is a previous details entry in the history.
        /// </summary>
        public bool HasBackEntry => detailsHistoryIndex > 0;

        private DetailsEntry? GetDetailsForwardEntry()
        {
            if (detailsHistoryIndex + 1 < detailsHistory.Count)
            {
                // Advances detailsHistoryIndex before returning the entry.
                return detailsHistory[++detailsHistoryIndex];
            }
            return null;
        }

        /// <summary>
        /// Determines whether there is a next details entry in the history.
        /// </summary>
        public bool HasForwardEntry => detailsHistoryIndex < detailsHistory.Count - 1;

        /// <summary>
        /// Clears the details history.
        /// </summary>
        internal void ClearDetailsHistory()
        {
            // After clearing, index 0 makes both HasBackEntry and HasForwardEntry false. The next
            // add sets the index to 0 again.
            detailsHistory.Clear();
            detailsHistoryIndex = 0;
            WriteDetailsHistory();
            DetailsHistoryChanged?.Invoke(this, EventArgs.Empty);
        }

        private void WriteDetailsHistory()
        {
        }
        #endregion

        #region ISnapshotNavigator Members
        /// <summary>
        /// Displays the specified type instance in the details view.
        /// </summary>
        /// <param name="instanceId">The instance to show causes determined from.</param>
        /// <param name="switchView">Whether the active view should be switched to the <see cref="TypeInstanceSummaryPresenter"/>.</param>
        /// <param name="addToHistory">Whether the displaying should be added to the <see cref="DetailsHistory"/> list.</param>
        public void ShowTypeInstanceDetails(TypeInstanceId instanceId, bool switchView, bool addToHistory)
        {
            ShowTypeInstanceDetails(instanceId, null, switchView, addToHistory);
        }

        /// <summary>
        /// Displays the specified type instance in the details view.
        /// </summary>
        /// <param name="instanceId">The instance to show causes determined from.</param>
        /// <param name="navigationInstances">A collection of instance ids to use in <see cref="DetailsHistory"/> entries using <see cref="InstanceNavigationType.Instance"/>.</param>
        /// <param name="switchView">Whether the active view should be switched to the <see cref="TypeInstanceSummaryPresenter"/>.</param>
        /// <param name="addToHistory">Whether the displaying should be added to the <see cref="DetailsHistory"/> list.</param>
        public void ShowTypeInstanceDetails(TypeInstanceId instanceId, TypeInstanceIdCollection? navigationInstances, bool switchView, bool addToHistory)
        {
            // The instance is looked up in the comparison before it is selected.
            m_typeInstanceDetailsPresenter!.SetSelectedInstance(Comparison.GetTypeInstance(instanceId), navigationInstances);
            if (switchView)
            {
                m_typeInstanceDetailsPresenter.Activate();
            }
        }

        /// <summary>
        ///  Raises the DetailsChanged event
        /// </summary>
        /// <param name="e">Event arguments of the event.</param>
        protected virtual void OnDetailsChanged(EventArgs e)
        {
            // Raised directly, not through EventInvoker.
            if (DetailsChanged != null)
                DetailsChanged(this, e);
        }

        /// <summary>
        /// Displays the specified resource instance in the details view.
        /// </summary>
        /// <param name="instanceId">The instance to show causes determined from.</param>
        /// <param name="switchView">Whether the active view should be switched to the instance details view.</param>
        /// <param name="addToHistory">Whether the displaying should be added to the <see cref="DetailsHistory"/> list.</param>
        public void ShowResourceInstanceDetails(ResourceInstanceId instanceId, bool switchView, bool addToHistory)
        {
            ShowResourceInstanceDetails(instanceId, null, switchView, addToHistory);
        }

        /// <summary>
        /// Displays the specified resource instance in the details view.
        /// </summary>
        /// <param name="instanceId">The instance to show causes determined from.</param>
        /// <param name="navigationInstances">A collection of instance ids to use in <see cref="DetailsHistory"/> entries using <see cref="InstanceNavigationType.Instance"/>.</param>
        /// <param name="switchView">Whether the active view should be switched to the <see cref="TypeInstanceSummaryPresenter"/>.</param>
        /// <param name="addToHistory">Whether the displaying should be added to the <see cref="DetailsHistory"/> list.</param>
        public void ShowResourceInstanceDetails(ResourceInstanceId instanceId, ResourceInstanceIdCollection? navigationInstances, bool switchView, bool addToHistory)
        {
            // The instance is resolved through the comparison before it is selected.
            m_resourceInstanceDetailsPresenter!.SetSelectedInstance(Comparison.GetResourceInstance(instanceId), navigationInstances);
            if (switchView)
            {
                // Tab page will remain unchanged if view is not currently available
                activatingView = true;
                m_resourceInstanceDetailsPresenter.Activate();
                activatingView = false;
            }
        }

        /// <summary>
        /// Displays the specified type in the details view.
        /// </summary>
        /// <param name="type">The type to show details for.</param>
        /// <param name="navigationTypes">A collection of types to use in <see cref="DetailsHistory"/> entries using <see cref="InstanceNavigationType.Type"/>.</param>
        /// <param name="switchView">Whether the active view should be switched to the <see cref="TypeSummaryPresenter"/>.</param>
        /// <param name="addToHistory">Whether the displaying should be added to the <see cref="DetailsHistory"/> list.</param>
        public void ShowTypeDetails(ManagedType type, ICollection<ManagedType>? navigationTypes, bool switchView, bool addToHistory)
        {
            // Selects the type and its navigation list; the page is shown only when switchView is
            // set.
            m_typeDetailsPresenter!.SetSelectedType(type, navigationTypes);
            if (switchView)
            {
                m_typeDetailsPresenter.Activate();
            }
        }

        /// <summary>
        /// Displays the specified type in the details view.
        /// </summary>
        /// <param name="type">The type to show details for.</param>
        /// <param name="switchView">Whether the active view should be switched to the <see cref="TypeSummaryPresenter"/>.</param>
        /// <param name="addToHistory">Whether the displaying should be added to the <see cref="DetailsHistory"/> list.</param>
        public void ShowTypeDetails(ManagedType type, bool switchView, bool addToHistory)
        {
            ShowTypeDetails(type, null, switchView, addToHistory);
        }

        /// <summary>
        /// Displays the specified filter in the details view.
        /// </summary>
        /// <param name="filter">The filter to show for.</param>
        /// <param name="navigationFilters">A collection of filters to use in <see cref="DetailsHistory"/> entries using <see cref="InstanceNavigationType.Filter"/>.</param>
        /// <param name="switchView">Whether the active view should be switched to the details view.</param>
        /// <param name="addToHistory">Whether the displaying should be added to the <see cref="DetailsHistory"/> list.</param>
        /// <returns>The operation that selects the filter, if any.</returns>
        public AsyncOp? ShowFilterDetails(TypeInstancesFilterDefinition filter, ICollection<TypeInstancesFilterDefinition>? navigationFilters, bool switchView,
            bool addToHistory)
        {
            // A null filter throws before anything is selected.
            ArgumentChecker.NotNull(filter, "filter");

            // Selecting a filter may start an async operation, which is returned to the caller.
            AsyncOp? asyncOp = m_typeDetailsPresenter!.SetSelectedFilter(filter, navigationFilters);

            if (switchView)
            {
                // Tab page will remain unchanged if view is not currently available
                m_typeDetailsPresenter.Activate();
            }

            return asyncOp;
        }

        /// <summary>
        /// Displays the specified filter in the details view.
        /// </summary>
        /// <param name="filter">The filter to show for.</param>
        /// <param name="switchView">Whether the active view should be switched to the details view.</param>
        /// <param name="addToHistory">Whether the displaying should be added to the <see cref="DetailsHistory"/> list.</param>
        /// <returns>The operation that selects the filter, if any.</returns>
        public AsyncOp? ShowFilterDetails(TypeInstancesFilterDefinition filter, bool switchView, bool addToHistory)
        {
            return ShowFilterDetails(filter, null, switchView, addToHistory);
        }

        /// <summary>
        /// Displays the specified resource in the details view.
        /// </summary>
        /// <param name="resource">The resource to show details for.</param>
        /// <param name="navigationResources">A collection of resources to use in <see cref="DetailsHistory"/> entries using <see cref="InstanceNavigationType.Resource"/>.</param>
        /// <param name="switchView">Whether the active view should be switched to the <see cref="ResourceDetailsView"/>.</param>
        /// <param name="addToHistory">Whether the displaying should be added to the <see cref="DetailsHistory"/> list.</param>
        public void ShowResourceDetails(UnmanagedResource resource, UnmanagedResourceCollection? navigationResources, bool switchView, bool addToHistory)
        {
            // The resource is mapped to its compared form before it is selected.
            m_resourceDetailsView!.SetSelectedResource(Comparison.GetComparedResource(resource), navigationResources);
            if (switchView)
            {
                m_resourceDetailsView.Activate();
            }
        }

        /// <summary>
        /// Displays the specified resource in the details view.
        /// </summary>
        /// <param name="resource">The resource to show details for.</param>
        /// <param name="switchView">Whether the active view should be switched to the <see cref="ResourceDetailsView"/>.</param>
        /// <param name="addToHistory">Whether the displaying should be added to the <see cref="DetailsHistory"/> list.</param>
        public void ShowResourceDetails(UnmanagedResource resource, bool switchView, bool addToHistory)
        {
            ShowResourceDetails(resource, null, switchView, addToHistory);
        }

        /// <summary>
        /// Displays the leak assertion that applies to the specified type instance.
        /// </summary>
        /// <param name="instanceId">The instance id to show.</param>
        public void ShowMemoryLeakInformation(TypeInstanceId instanceId)
        {
            // Shows a dialog only when the process, the instance and at least one leak for it all
            // exist.
            ProfiledProcess? process = Comparison?.PrimaryProcess;

            if (process != null)
            {
                TypeInstance? instance = Comparison!.GetTypeInstance(instanceId);
                if (instance != null)
                {
                    MemoryLeak[] memLeaks = process.GetMemoryLeaksForInstance(instanceId);

                    if (memLeaks.Length > 0)
                    {
                        InstanceAssertionsWindowViewModel model = InstanceAssertionsWindowViewModel.Create();
                        model.Init(NameProvider, process, instance);

                        LeakAssertionsPresenter memLeakPresenter = new LeakAssertionsPresenter(this, model.Assertions);
                        memLeakPresenter.Process = Process;

                        memLeakPresenter.SetMemoryLeaks(memLeaks);

                        DialogServices.ShowDialog(model);
                    }
                }
            }
        }

        /// <summary>
        /// Displays the specified memory assertions in a modal dialog.
        /// </summary>
        /// <param name="memoryAssertions">The memory assertions to show.</param>
        public void ShowMemoryAssertions(IReadOnlyList<MemoryLeak> memoryAssertions)
        {
            // Uses the viewed process, the comparison's memory leaks and the given assertions.
            if (Comparison != null && Comparison.PrimarySession != null)
            {
                LeakAssertionsWindowPresenter lawPresenter = new LeakAssertionsWindowPresenter(this);
                lawPresenter.Init(Process, Comparison.GetMemoryLeaks(), memoryAssertions, "Failed maximum allocations assertions");
                DialogServices.ShowDialog(lawPresenter.ViewModel);
            }
        }

        /// <summary>
        /// Display a dialog that allows the user to edit the specified ignored issue.
        /// </summary>
        /// <param name="issue">The issue to edit.</param>
        public void EditIgnoredIssue(FoundAnalysisIssue issue)
        {
            IgnoreAnalysisIssueViewModel model = IgnoreAnalysisIssueViewModel.Create();
            // The presenter is disposed after the dialog. On confirmation the default ignored
            // issues are saved and the application is notified.
            using (IgnoreAnalysisIssuePresenter presenter = new IgnoreAnalysisIssuePresenter(this, model, Comparison, issue, m_application.Preferences))
            {
                if (DialogServices.ShowDialog("Ignore Analysis Issue", model) == true)
                {
                    m_application.SaveDefaultIgnoredIssues();
                    m_application.NotifyIgnoredIssuesChanged();
                }
            }
        }

        /// <summary>
        /// Saves the specified filter to the current project or to the <see cref="ProfilerApplication.DefaultFilters">default filters</see>.
        /// </summary>
        /// <param name="filter">The filter to save.</param>
        public void SaveFilter(TypeInstancesFilterDefinition filter)
        {
            ProfilerApplication application = Application;
            // On confirmation the application is notified that filters changed.
            using (SaveFilterPresenter presenter = new SaveFilterPresenter(application, Comparison, filter, application.Preferences))
            {
                if (dialogService.ShowDialog(presenter.ViewModel) == true)
                {
                    application.NotifyFiltersChanged();
                }
            }
        }

        /// <summary>
        /// Queues a full duplicates analysis of the specified types.
        /// </summary>
        /// <param name="types">The types to analyse.</param>
        public void AnalyseFullDuplicates(IEnumerable<ManagedType>? types)
        {
            // A stack, so the newest request runs first. CheckPendingAnalysis starts it at once if
            // no analysis is running.
            pendingAnalyses.Push(new PendingAnalysis { Level = DuplicateAnalysisLevel.All, Types = ArrayUtilities.ToArray(types) });
            CheckPendingAnalysis();
        }

        /// <summary>
        /// One queued duplicates request: the level and, optionally, the types to analyse.
        /// </summary>
        class PendingAnalysis
        {
            internal DuplicateAnalysisLevel Level;
            internal ManagedType[]? Types;
        }

        /// <summary>
        /// Emptied on a version change, on a cancel of the analysis and when an analysis finishes
        /// without a result.
        /// </summary>
        Stack<PendingAnalysis> pendingAnalyses = new Stack<PendingAnalysis>();

        private void CheckPendingAnalysis()
        {
            // Example: two requests queued during an analysis run one after another, the later one
            // first, each started when the previous one completes.
            if (m_analysisOperation == null && pendingAnalyses.Count > 0)
            {
                PendingAnalysis pending = pendingAnalyses.Pop();
                AnalysisSettings settings = new AnalysisSettings
                {
                    OnlyNewIssues = m_presenterSettings.OnlyNewIssues && Comparison.HasNewAndRemovedData,
                    IgnoreRuntimeIssues = m_presenterSettings.IgnoreRuntimeIssues,
                    DuplicatesLevel = pending.Level,
                    DuplicateTypes = pending.Types
                };

                // Reruns the analysis, keeping results, with this request's level and types.
                UpdateCurrentAnalysis(false, true, settings);
            }
        }
        #endregion

        #region Private details view switch management
        private void NotifyViewActivated(IDetailsPresenter? view)
        {
            // A different view marks the page as chosen by the user, even when the switch was made
            // by code.
            if (view != m_activeView)
            {
                viewUserActivated = true;

                // Unless the switch was made by code, the old view's entry is updated and the new
                // view is added as a new entry.
                if (!activatingView)
                {
                    if (m_activeView != null)
                    {
                        // Store string representation of currently active presenter
                        UpdateHistoryViewState(m_activeView);
                    }

                    if (view != null)
                    {
                        AddDetailsEntry(new DetailsEntry(view), false);
                    }
                }
            }

            // DetailsChanged is raised for every activation, including a repeat activation of the
            // same view.
            OnDetailsChanged(EventArgs.Empty);

            m_activeView = view;
        }
        #endregion Private

        internal void HandleLinkClick(object linkTag)
        {
            // Three link kinds are handled; any other tag is ignored.
            if (linkTag is ManagedType type)
            {
                ShowTypeDetails(type, true, true);
            }
            else if (linkTag is HeldInstancesLink heldInstancesLink)
            {
                // A held-instances link whose instance no longer exists is ignored.
                TypeInstance? instance = Comparison.GetTypeInstance(heldInstancesLink.InstanceId);
                if (instance != null)
                {
                    HeldInstancesFilterDefinition heldFilter = new HeldInstancesFilterDefinition(instance);
                    ShowFilterDetails(heldFilter, true, true);
                }
            }
            else if (linkTag is FilterHeldInstancesLink filterHeldInstancesLink)
            {
                FilterHeldInstancesFilterDefinition filterHeldFilter = new FilterHeldInstancesFilterDefinition(filterHeldInstancesLink.Filter);
                ShowFilterDetails(filterHeldFilter, true, true);
            }
        }

        /// <summary>
        /// Forwards session callbacks to the owner; leak reports are queued as session actions on
        /// its scheduler.
        /// </summary>
        private class SessionCallbacks : ISessionCallbacks
        {
            /// <summary>
            /// The presenter that receives all forwarded callbacks.
            /// </summary>
            private ProfilerMainPresenter m_owner;

            internal SessionCallbacks(ProfilerMainPresenter owner)
            {
                m_owner = owner;
            }

            public void MemoryLeaksDetected(ProfiledProcess process, MemoryLeak[] memoryLeaks)
            {
                // Queued, so the leak dialog runs as a scheduler session action rather than inside
                // the callback.
                m_owner.TaskScheduler.QueueSessionAction(() => m_owner.HandleMemoryLeaks(process, memoryLeaks));
            }

            public void BackgroundWorkBegin(AsyncOp asyncOperation, ManualResetEvent? continueEvent)
            {
                // Background work notices go straight to the scheduler.
                m_owner.TaskScheduler.BackgroundWorkBegin(asyncOperation, continueEvent);
            }

            public void StartUIRequested()
            {
            }
        }
    }
}
