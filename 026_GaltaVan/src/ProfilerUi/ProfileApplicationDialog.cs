/*
 * Runs a multi-page wizard that collects the target to profile and the memory-profiling options
 * for the session. The constructor builds only the pages that fit the given ProfilingType and
 * edition, and adds the non-null ones to `pages`. It then subscribes to each page's events so
 * button states and settings stay current. Navigation is computed rather than stored: GetNextPage
 * and GetPageAfter pick the successor from the current page and the user's choices, MoveNext
 * pushes onto `history`, and MovePrevious pops it. ShowPage swaps the visible page and calls
 * LeavePage and EnterPage, which move data between the working settings and the session rules
 * page. After the dialog returns OK, callers read StartInfo, Settings and DataCollectionRules.
 */
namespace ProfilerUi
{
    using System;
    using System.Collections;
    using System.Resources;
    using System.Windows.Forms;
    using GaltaVan.NetMemProfiler.Wizards;
    using GaltaVan.Profiler;
    using GaltaVan.Profiler.Memory;
    using j;

    /// <summary>
    /// Wizard form whose Start button ends the dialog with DialogResult.OK once the current page
    /// validates. Many page fields stay null because the constructor creates pages only for the
    /// chosen profiling type and edition.
    /// </summary>
    public class ProfileApplicationDialog : BaseDialogForm
    {
        /// <summary>
        /// Type passed to the constructor. Default shows processTypePanel so the user picks the
        /// type; any other value fixes the first page and skips that chooser.
        /// </summary>
        private ProfilingType profilingType;
        /// <summary>
        /// Set through Application. It supplies the default settings and rules when there is no
        /// project, and every IProfilingPage receives it as Options.
        /// </summary>
        private ProfileConfig config;
        private PagesContext context;
        /// <summary>
        /// Page currently shown; null before OnLoad and again after Finish calls ShowPage(null).
        /// </summary>
        private ProfilePage currentPage;
        private bool running;
        /// <summary>
        /// Taken from config.GetProject() or from a page's Project in page_Changed. When non-null,
        /// its settings and rules win over the config defaults.
        /// </summary>
        private ProfilerProject project;
        private Label separatorLabel;
        private DevExpress.XtraEditors.SimpleButton previousButton;
        private DevExpress.XtraEditors.SimpleButton nextButton;
        private DevExpress.XtraEditors.SimpleButton startButton;
        private DevExpress.XtraEditors.SimpleButton cancelButton;
        private System.ComponentModel.Container components;
        /// <summary>
        /// Each page field from here to sessionRulesPage is null when the constructor did not
        /// create it. Code that can run for several profiling types must check before use.
        /// </summary>
        private ProcessTypePanel processTypePanel;
        private ExecutableSettingsPanel executablePanel;
        private RuntimePage runtimePage;
        private AssemblyPage assemblyPage;
        private ServiceSelectionPanel servicePanel;
        private ProfilingLevelPage profilingLevelPage;
        private DisposeTrackingPage disposeTrackingPage;
        private HeapUtilizationPage heapUtilizationPage;
        private DataCollectionPage2 dataCollectionPage;
        private RealTimePage realTimePage;
        private ResourceTrackerPage resourceTrackerPage;
        private AttachToProcessPage attachPage;
        private DumpPage dumpPage;
        private BrowserSettingsPanel browserPanel;
        private DefineSilverlightPage silverlightPage;
        private AppDomainPage appDomainPage;
        private AllocationPage allocationPage;
        private InstanceTrackingPage instanceTrackingPage;
        private AttachApiPage attachApiPage;
        private SessionRulesPage sessionRulesPage;
        /// <summary>
        /// Size restored whenever a page other than attachPage is shown. It is captured in OnLoad
        /// and again after each ScaleControl, so it reflects the current scaling.
        /// </summary>
        private System.Drawing.Size defaultSize;
        /// <summary>
        /// When true, the target-selection pages have no successor, so the wizard can finish right
        /// after the target is chosen.
        /// </summary>
        private bool isLocked = false;
        /// <summary>
        /// Working settings, filled from the project or config defaults and pushed to pages by
        /// ApplySettingsToPages. LeavePage overwrites them from the session rules page.
        /// </summary>
        private SessionSettings sessionSettings = new SessionSettings();
        /// <summary>
        /// Working instance-data rules. The DataCollectionRules getter returns this same object,
        /// and ApplySettingsToPages hands it to dataCollectionPage.Rules.
        /// </summary>
        private DataCollectionRuleCollection dataCollectionRules = new DataCollectionRuleCollection();
        /// <summary>
        /// Every created page, in AddPage order. It is used for event wiring, Running propagation,
        /// scaling and disposal; navigation order comes from GetPageAfter, not from this list.
        /// </summary>
        private System.Collections.Generic.List<ProfilePage> pages = new System.Collections.Generic.List<ProfilePage>();
        /// <summary>
        /// Stack of pages left through MoveNext. The last entry is where Previous returns, and an
        /// empty stack disables the Previous button.
        /// </summary>
        private ArrayList history = new ArrayList();

        /// <summary>
        /// Example: Executable creates executablePanel plus the shared option pages. Default
        /// creates every target page, because each condition also accepts Default. Attach and dump
        /// pages additionally need the Plus edition.
        /// </summary>
        public ProfileApplicationDialog(ProfilingType profilingType)
        {
            this.InitializeComponent();
            this.profilingType = profilingType;
            if (profilingType == ProfilingType.Default)
            {
                this.processTypePanel = new ProcessTypePanel();
            }
            if ((profilingType == ProfilingType.Executable) || (profilingType == ProfilingType.Default))
            {
                this.executablePanel = new ExecutableSettingsPanel();
            }
            if ((profilingType == ProfilingType.JavaExecutable) || (profilingType == ProfilingType.Default))
            {
                this.browserPanel = new BrowserSettingsPanel();
            }
            if (((profilingType == ProfilingType.Process) || (profilingType == ProfilingType.Service)) || ((profilingType == ProfilingType.NETRemoting) || (profilingType == ProfilingType.Default)))
            {
                this.assemblyPage = new AssemblyPage();
            }
            if ((profilingType == ProfilingType.WebApplication) || (profilingType == ProfilingType.Default))
            {
                this.silverlightPage = new DefineSilverlightPage();
            }
            if ((profilingType == ProfilingType.WebService) || (profilingType == ProfilingType.Default))
            {
                this.runtimePage = new RuntimePage();
            }
            if ((profilingType == ProfilingType.WindowsService) || (profilingType == ProfilingType.Default))
            {
                this.servicePanel = new ServiceSelectionPanel();
            }
            // These option pages exist for every profiling type, so Settings, ApplySettingsToPages
            // and Context use them without null checks.
            this.profilingLevelPage = new ProfilingLevelPage();
            this.disposeTrackingPage = new DisposeTrackingPage();
            this.allocationPage = new AllocationPage();
            this.instanceTrackingPage = new InstanceTrackingPage();
            this.heapUtilizationPage = new HeapUtilizationPage();
            this.dataCollectionPage = new DataCollectionPage2();
            this.realTimePage = new RealTimePage();
            this.sessionRulesPage = new SessionRulesPage();
            // Pages built only in the Plus edition. In other editions these fields stay null, and
            // GetPageAfter routes around resourceTrackerPage and appDomainPage.
            if (ProfilerSettings.Edition == ProfilerEdition.PlusEdition)
            {
                this.resourceTrackerPage = new ResourceTrackerPage();
                if ((profilingType == ProfilingType.AttachToProcess) || (profilingType == ProfilingType.Default))
                {
                    this.attachPage = new AttachToProcessPage();
                    this.attachApiPage = new AttachApiPage();
                }
                if ((profilingType == ProfilingType.ArbitraryExecutable) || (profilingType == ProfilingType.Default))
                {
                    this.dumpPage = new DumpPage();
                }
                this.appDomainPage = new AppDomainPage();
            }
            // AddPage skips nulls, so every field can be listed whatever was created.
            this.AddPage(this.processTypePanel);
            this.AddPage(this.executablePanel);
            this.AddPage(this.browserPanel);
            this.AddPage(this.silverlightPage);
            this.AddPage(this.runtimePage);
            this.AddPage(this.assemblyPage);
            this.AddPage(this.servicePanel);
            this.AddPage(this.attachPage);
            this.AddPage(this.dumpPage);
            this.AddPage(this.profilingLevelPage);
            this.AddPage(this.allocationPage);
            this.AddPage(this.instanceTrackingPage);
            this.AddPage(this.attachApiPage);
            this.AddPage(this.disposeTrackingPage);
            this.AddPage(this.heapUtilizationPage);
            this.AddPage(this.appDomainPage);
            this.AddPage(this.dataCollectionPage);
            this.AddPage(this.realTimePage);
            this.AddPage(this.resourceTrackerPage);
            this.AddPage(this.sessionRulesPage);
            // StateChanged only refreshes the buttons. Changed, raised only by IProfilingPage
            // pages, reloads settings from the page's project.
            foreach (ProfilePage page in this.pages)
            {
                page.StateChanged += new EventHandler(this.page_StateChanged);
                IProfilingPage profilingPage = page as IProfilingPage;
                if (profilingPage != null)
                {
                    profilingPage.Changed += new EventHandler(this.page_Changed);
                }
            }
        }

        /// <summary>
        /// Null-tolerant add, so the constructor can list page fields unconditionally.
        /// </summary>
        private void AddPage(ProfilePage page)
        {
            if (page != null)
            {
                this.pages.Add(page);
            }
        }

        /// <summary>
        /// Pages not yet parented to the form are not reached by the form's own scaling, so they
        /// are scaled here by the same factor. Without this, a page first shown after a DPI change
        /// would appear at the wrong size. defaultSize is taken afterwards so later ShowPage
        /// resizes use the scaled size.
        /// </summary>
        protected override void ScaleControl(System.Drawing.SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);
            if (this.pages != null)
            {
                foreach (ProfilePage page in this.pages)
                {
                    if (page.Parent == null)
                    {
                        page.Scale(factor);
                    }
                }
            }
            this.defaultSize = this.Size;
        }

        /// <summary>
        /// Records defaultSize before any page can make the form sizable. With currentPage still
        /// null, GetNextPage returns the first page for profilingType.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.defaultSize = this.Size;
            ProfilePage firstPage = this.GetNextPage();
            this.ShowPage(firstPage);
            this.UpdateButtons();
        }

        /// <summary>
        /// A change relabels the Start button ("Finish" while running) and forwards the value to
        /// every IProfilingPage. Assigning the current value does nothing.
        /// </summary>
        public bool Running
        {
            get
            {
                return this.running;
            }
            set
            {
                if (value != this.running)
                {
                    this.running = value;
                    this.startButton.Text = this.running ? "Finish" : "Start";
                    foreach (ProfilePage page in this.pages)
                    {
                        IProfilingPage profilingPage = page as IProfilingPage;
                        if (profilingPage != null)
                        {
                            profilingPage.Running = this.running;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stored on processTypePanel. Without that panel it reads None and ignores writes, so the
        /// `|=` in ApplySettingsToPages has no effect for fixed profiling types.
        /// </summary>
        internal ProfilerFlags Flags
        {
            get
            {
                if (this.processTypePanel == null)
                {
                    return ProfilerFlags.None;
                }
                return this.processTypePanel.ProfilingTypeFlags;
            }
            set
            {
                if (this.processTypePanel != null)
                {
                    this.processTypePanel.ProfilingTypeFlags = value;
                }
            }
        }

        /// <summary>
        /// Backed by processTypePanel.Description; reads "" and ignores writes when the chooser
        /// panel was not created.
        /// </summary>
        internal string SessionName
        {
            get
            {
                if (this.processTypePanel == null)
                {
                    return "";
                }
                return this.processTypePanel.Description;
            }
            set
            {
                if (this.processTypePanel != null)
                {
                    this.processTypePanel.Description = value;
                }
            }
        }

        /// <summary>
        /// UseDumpFile, DumpOption and HasDumpFile delegate straight to dumpPage. That page exists
        /// only in the Plus edition for ArbitraryExecutable or Default.
        /// </summary>
        public bool UseDumpFile
        {
            get
            {
                return this.dumpPage.UseDumpFile;
            }
            set
            {
                this.dumpPage.UseDumpFile = value;
            }
        }

        public bool DumpOption
        {
            get
            {
                return this.dumpPage.DumpOption;
            }
            set
            {
                this.dumpPage.DumpOption = value;
            }
        }

        public bool HasDumpFile
        {
            get
            {
                return this.dumpPage.HasDumpFile;
            }
        }

        public ProfilerProject Project
        {
            get
            {
                return this.project;
            }
        }

        /// <summary>
        /// Resolves in two steps. Default becomes the chooser's selection, then Process, Service or
        /// NETRemoting is replaced by assemblyPage.ProfilingType. Example: Default with Service
        /// selected returns whatever the assembly page reports. Both pages exist in exactly the
        /// cases where they are read.
        /// </summary>
        public ProfilingType EffectiveProfilingType
        {
            get
            {
                ProfilingType type = this.profilingType;
                if (type == ProfilingType.Default)
                {
                    type = this.processTypePanel.SelectedProcessType;
                }
                if (((type == ProfilingType.Process) || (type == ProfilingType.Service)) || (type == ProfilingType.NETRemoting))
                {
                    type = this.assemblyPage.ProfilingType;
                }
                return type;
            }
        }

        /// <summary>
        /// Builds a new start description on each call, or returns null when the target is
        /// incomplete, such as an empty path or a ProcessId of 0. CanMoveNext depends on this null
        /// to disable Next and Start on target pages.
        /// </summary>
        public ProfileProcessStartInfo StartInfo
        {
            get
            {
                ProfileProcessStartInfo p = new ProfileProcessStartInfo();
                ProfilingType type = this.EffectiveProfilingType;
                p.ProfilingType = type;
                switch (type)
                {
                    case ProfilingType.Executable:
                        if (this.executablePanel.ExecutablePath.Length == 0)
                        {
                            return null;
                        }
                        p.ProgramPath = this.executablePanel.ExecutablePath;
                        p.ProgramArguments = this.executablePanel.Arguments;
                        p.WorkingDirectory = this.executablePanel.WorkingDirectory;
                        return p;

                    case ProfilingType.JavaExecutable:
                        if (this.browserPanel.BrowserPath.Length == 0)
                        {
                            return null;
                        }
                        p.ProgramPath = this.browserPanel.BrowserPath;
                        return p;

                    case ProfilingType.WebApplication:
                        // The Silverlight and runtime pages build their own start info, so `p` and
                        // the ProfilingType set on it are discarded in these two cases.
                        return this.silverlightPage.CreateStartInfo();

                    case ProfilingType.WebService:
                        return this.runtimePage.CreateStartInfo();

                    case ProfilingType.Process:
                    case ProfilingType.Service:
                    case ProfilingType.NETRemoting:
                        // `p` keeps the ProfilingType set above and is filled from the assembly
                        // page's start info through Assign.
                        p.Assign(this.assemblyPage.StartInfo);
                        return p;

                    case ProfilingType.AttachToProcess:
                    {
                        if (this.attachPage.ProcessId == 0)
                        {
                            return null;
                        }
                        p.ProcessId = this.attachPage.ProcessId;
                        p.ProcessName = this.attachPage.ProcessName;
                        p.AttachRuntimeVersion = this.attachPage.AttachRuntimeVersion;
                        AttachUISettings settings = this.attachPage.Settings;
                        // The attach page's settings choose between the API attach path and the
                        // IProfiler path, and whether to use a memory dump.
                        p.AttachType = settings.AttachUsingAPI ? AttachType.API : AttachType.IProfiler;
                        p.UseDumpFile = settings.UseMemoryDump;
                        return p;
                    }
                    case ProfilingType.ArbitraryExecutable:
                        if (this.dumpPage.ProgramPath.Length == 0)
                        {
                            return null;
                        }
                        p.ProgramPath = this.dumpPage.ProgramPath;
                        // An arbitrary executable is always profiled through a dump file.
                        p.UseDumpFile = true;
                        return p;

                    case ProfilingType.WindowsService:
                        if (this.servicePanel.SelectedServiceName.Length == 0)
                        {
                            return null;
                        }
                        p.ServiceName = this.servicePanel.SelectedServiceName;
                        return p;

                    // Profiler needs no target details, so only the type is set.
                    case ProfilingType.Profiler:
                        return p;

                    // ProfilerServer, an unresolved Default and any other value yield null, which
                    // CanMoveNext treats as "cannot proceed".
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Acts only when the reference changes. A project found through config overrides the
        /// config defaults. When the new value is null, the working settings keep their old values
        /// while pages receive null Options and Project.
        /// </summary>
        public ProfileConfig Application
        {
            get
            {
                return this.config;
            }
            set
            {
                if (this.config != value)
                {
                    this.config = value;
                    if (this.config != null)
                    {
                        this.project = this.config.GetProject();
                    }
                    else
                    {
                        this.project = null;
                    }
                    if (this.project != null)
                    {
                        this.sessionSettings.Assign(this.project.Settings);
                        this.dataCollectionRules.Assign(this.project.InstanceDataCollectionRules);
                    }
                    else if (this.config != null)
                    {
                        this.sessionSettings.Assign(this.config.DefaultSettings);
                        this.dataCollectionRules.Assign(this.config.DefaultInstanceDataCollectionRules);
                    }
                    this.ApplySettingsToPages();
                }
            }
        }

        /// <summary>
        /// Forwarded only to the always-created option pages and, when present,
        /// resourceTrackerPage; other pages never receive the context.
        /// </summary>
        public PagesContext Context
        {
            get
            {
                return this.context;
            }
            set
            {
                if (this.context != value)
                {
                    this.context = value;
                    this.profilingLevelPage.Context = value;
                    this.disposeTrackingPage.Context = value;
                    this.heapUtilizationPage.Context = value;
                    this.dataCollectionPage.Context = value;
                    this.realTimePage.Context = value;
                    if (this.resourceTrackerPage != null)
                    {
                        this.resourceTrackerPage.Context = value;
                    }
                }
            }
        }

        /// <summary>
        /// Pushes config, project and the working settings into the pages. The option pages then
        /// show the loaded values, and the rules page shares the live rules collection. Flags are
        /// only OR-ed here, never cleared.
        /// </summary>
        private void ApplySettingsToPages()
        {
            foreach (ProfilePage page in this.pages)
            {
                IProfilingPage profilingPage = page as IProfilingPage;
                if (profilingPage != null)
                {
                    profilingPage.Options = this.config;
                    profilingPage.Project = this.project;
                }
            }
            this.profilingLevelPage.ProfilingLevel = this.sessionSettings.ProfilingLevel;
            if ((this.config != null) && this.config.CanCreateView)
            {
                this.Flags |= ProfilerFlags.CanCreateView;
            }
            if (this.Running)
            {
                this.Flags |= ProfilerFlags.Running;
            }
            this.instanceTrackingPage.InstanceTracking = this.sessionSettings.InstanceTracking;
            if (this.attachApiPage != null)
            {
                this.attachApiPage.InstanceTracking = this.sessionSettings.InstanceTracking;
            }
            if (this.appDomainPage != null)
            {
                this.appDomainPage.AppDomainThreadTracking = this.sessionSettings.AppDomainThreadTracking;
            }
            this.allocationPage.EnableAllocationCallStacks = this.sessionSettings.EnableAllocationCallStacks;
            this.disposeTrackingPage.EnableDisposeTracker = this.sessionSettings.EnableDisposeTracker;
            this.heapUtilizationPage.TrackHeapUtilization = this.sessionSettings.TrackHeapUtilization;
            this.realTimePage.CollectRealTime = this.sessionSettings.CollectRealTime;
            if (this.resourceTrackerPage != null)
            {
                this.resourceTrackerPage.EnableResourceTracker = this.sessionSettings.EnableResourceTracker;
            }
            this.dataCollectionPage.Rules = this.dataCollectionRules;
        }

        /// <summary>
        /// Works on the object returned by sessionSettings.Clone(), so callers can edit the result
        /// without changing the working copy. It then overlays the page choices that apply to the
        /// effective profiling type.
        /// </summary>
        public SessionSettings Settings
        {
            get
            {
                SessionSettings settings = this.sessionSettings.Clone();
                switch (this.EffectiveProfilingType)
                {
                    // Attach and dump sessions turn off allocation stacks, dispose tracking, heap
                    // use, real-time data, AppDomain tracking and resource tracking. Instance
                    // addresses come from the dump page only for ArbitraryExecutable.
                    // InstanceTracking comes from attachApiPage only when attaching through the
                    // API, and is None otherwise.
                    case ProfilingType.AttachToProcess:
                    case ProfilingType.ArbitraryExecutable:
                        settings.EnableAllocationCallStacks = false;
                        settings.EnableDisposeTracker = false;
                        settings.TrackHeapUtilization = false;
                        settings.CollectRealTime = false;
                        settings.AppDomainThreadTracking = AppDomainThreadTracking.None;
                        settings.EnableResourceTracker = false;
                        settings.IncludeInstanceAddress = ((this.EffectiveProfilingType == ProfilingType.ArbitraryExecutable) && (this.dumpPage != null)) ? this.dumpPage.IncludeInstanceAddress : false;
                        if ((this.EffectiveProfilingType == ProfilingType.AttachToProcess) && this.attachPage.Settings.AttachUsingAPI)
                        {
                            settings.InstanceTracking = this.attachApiPage.InstanceTracking;
                            return settings;
                        }
                        settings.InstanceTracking = InstanceTracking.None;
                        return settings;

                    default:
                        // At Custom level every detail page supplies its value. At any other level
                        // only ProfilingLevel is taken, and the remaining fields stay as loaded
                        // from the project, the defaults or the session rules page.
                        if (this.profilingLevelPage.ProfilingLevel == ProfilingLevel.Custom)
                        {
                            settings.ProfilingLevel = this.profilingLevelPage.ProfilingLevel;
                            settings.EnableAllocationCallStacks = this.allocationPage.EnableAllocationCallStacks;
                            settings.InstanceTracking = this.instanceTrackingPage.InstanceTracking;
                            settings.EnableDisposeTracker = this.disposeTrackingPage.EnableDisposeTracker;
                            settings.TrackHeapUtilization = this.heapUtilizationPage.TrackHeapUtilization;
                            settings.CollectRealTime = this.realTimePage.CollectRealTime;
                        }
                        else
                        {
                            settings.ProfilingLevel = this.profilingLevelPage.ProfilingLevel;
                        }
                        // AppDomain and resource tracking are read from their pages whatever the
                        // level, whenever those Plus-edition pages exist.
                        if (this.appDomainPage != null)
                        {
                            settings.AppDomainThreadTracking = this.appDomainPage.AppDomainThreadTracking;
                        }
                        if (this.resourceTrackerPage != null)
                        {
                            settings.EnableResourceTracker = this.resourceTrackerPage.EnableResourceTracker;
                        }
                        break;
                }
                return settings;
            }
        }

        /// <summary>
        /// A null argument leaves that part of the working state unchanged. Pages are always
        /// refreshed afterwards, so they show what was just committed.
        /// </summary>
        private void SetSettings(SessionSettings settings, DataCollectionRuleCollection rules)
        {
            if (settings != null)
            {
                this.sessionSettings.Assign(settings);
            }
            if (rules != null)
            {
                this.dataCollectionRules.Assign(rules);
            }
            this.ApplySettingsToPages();
        }

        /// <summary>
        /// Returns the live working collection, not a clone; callers that change it change the
        /// dialog's state.
        /// </summary>
        public DataCollectionRuleCollection DataCollectionRules
        {
            get
            {
                return this.dataCollectionRules;
            }
        }

        /// <summary>
        /// Showing the current page again does nothing. Order matters: the old page is hidden and
        /// LeavePage runs first, so edits from the session rules page are committed before the next
        /// page's EnterPage reads Settings. A page is added to Controls on first display. Passing
        /// null, as Finish does, only leaves the current page.
        /// </summary>
        private void ShowPage(ProfilePage page)
        {
            if (page != this.currentPage)
            {
                if (this.currentPage != null)
                {
                    this.currentPage.Visible = false;
                    this.LeavePage(this.currentPage);
                }
                this.currentPage = page;
                if (this.currentPage != null)
                {
                    if (this.currentPage.Parent != this)
                    {
                        base.Controls.Add(this.currentPage);
                    }
                    this.EnterPage(this.currentPage);
                    this.currentPage.Visible = true;
                }
                // Only the attach page makes the form resizable and fills it. Every other page, or
                // no page, returns to a fixed border at defaultSize.
                if ((this.currentPage != null) && (this.currentPage == this.attachPage))
                {
                    base.FormBorderStyle = FormBorderStyle.Sizable;
                    base.SizeGripStyle = SizeGripStyle.Show;
                    this.currentPage.Dock = DockStyle.Fill;
                }
                else
                {
                    base.FormBorderStyle = FormBorderStyle.Fixed3D;
                    base.SizeGripStyle = SizeGripStyle.Hide;
                    base.Size = this.defaultSize;
                }
                this.UpdateButtons();
            }
        }

        /// <summary>
        /// Leaving the session rules page by any route (Next, Previous or Finish) copies its
        /// settings and rules into the working state.
        /// </summary>
        private void LeavePage(ProfilePage page)
        {
            if (page == this.sessionRulesPage)
            {
                this.SetSettings(this.sessionRulesPage.Settings, this.sessionRulesPage.Rules);
            }
        }

        /// <summary>
        /// The rules page starts from the effective Settings, which already merges the other pages'
        /// choices, and from a Clone() of the rules. Its edits therefore reach dataCollectionRules
        /// only through LeavePage.
        /// </summary>
        private void EnterPage(ProfilePage page)
        {
            if (page == this.sessionRulesPage)
            {
                SessionSettings sessionSettings = this.Settings;
                DataCollectionRuleCollection instanceRules = this.DataCollectionRules.Clone();
                this.sessionRulesPage.Initialize(sessionSettings, instanceRules);
            }
        }

        /// <summary>
        /// No page counts as valid. Otherwise the page validates its own controls, and a false
        /// result blocks both MoveNext and Finish.
        /// </summary>
        private bool ValidateCurrentPage()
        {
            return ((this.currentPage == null) || this.currentPage.ValidateControls(true));
        }

        /// <summary>
        /// Encodes the wizard's route; null means there is no further page. Example at Custom level
        /// with AllInstances in the Plus edition: level, instance tracking, allocation, dispose
        /// tracking, real time, heap use, AppDomain, resource tracker, data collection, session
        /// rules. Without AllInstances, allocation goes to real time, which then routes as if heap
        /// use had just been left.
        /// </summary>
        private ProfilePage GetPageAfter(ProfilePage page)
        {
            if (page == this.processTypePanel)
            {
                switch (this.processTypePanel.SelectedProcessType)
                {
                    case ProfilingType.Executable:
                        return this.executablePanel;

                    case ProfilingType.JavaExecutable:
                        return this.browserPanel;

                    case ProfilingType.WebApplication:
                        return this.silverlightPage;

                    case ProfilingType.WebService:
                        return this.runtimePage;

                    case ProfilingType.Process:
                    case ProfilingType.Service:
                    case ProfilingType.NETRemoting:
                        return this.assemblyPage;

                    case ProfilingType.WindowsService:
                        return this.servicePanel;

                    case ProfilingType.AttachToProcess:
                        return this.attachPage;

                    case ProfilingType.ArbitraryExecutable:
                        return this.dumpPage;

                    // For Profiler and Default, a locked dialog ends at the chooser; otherwise it
                    // continues with the profiling level page.
                    case ProfilingType.Profiler:
                        if (this.IsLocked)
                        {
                            return null;
                        }
                        return this.profilingLevelPage;

                    case ProfilingType.Default:
                        if (!this.IsLocked)
                        {
                            return this.profilingLevelPage;
                        }
                        return null;
                }
                return null;
            }
            // Every target-definition page except attach and dump leads to the profiling level
            // page, unless the dialog is locked.
            if ((((page == this.executablePanel) || (page == this.assemblyPage)) || (page == this.servicePanel)) || (((page == this.runtimePage) || (page == this.browserPanel)) || (page == this.silverlightPage)))
            {
                if (this.IsLocked)
                {
                    return null;
                }
                return this.profilingLevelPage;
            }
            // An API attach adds the attachApiPage step; both attach routes then skip the level
            // and detail pages and go straight to data collection.
            if (page == this.attachPage)
            {
                if (this.attachPage.Settings.AttachUsingAPI)
                {
                    return this.attachApiPage;
                }
                return this.dataCollectionPage;
            }
            if (page == this.dumpPage)
            {
                return this.dataCollectionPage;
            }
            // Without Custom, the detail pages are skipped. The next page is AppDomain when that
            // page exists and the level compares at or above Standard in enum order, then the
            // resource tracker except for WebApplication, then data collection.
            if (page == this.profilingLevelPage)
            {
                if (this.profilingLevelPage.ProfilingLevel == ProfilingLevel.Custom)
                {
                    return this.instanceTrackingPage;
                }
                if ((this.appDomainPage != null) && (this.profilingLevelPage.ProfilingLevel >= ProfilingLevel.Standard))
                {
                    return this.appDomainPage;
                }
                if ((this.resourceTrackerPage != null) && (this.EffectiveProfilingType != ProfilingType.WebApplication))
                {
                    return this.resourceTrackerPage;
                }
                return this.dataCollectionPage;
            }
            if (page == this.instanceTrackingPage)
            {
                return this.allocationPage;
            }
            if (page == this.attachApiPage)
            {
                return this.dataCollectionPage;
            }
            if (page == this.allocationPage)
            {
                if (this.instanceTrackingPage.InstanceTracking == InstanceTracking.AllInstances)
                {
                    return this.disposeTrackingPage;
                }
                return this.realTimePage;
            }
            if (page == this.disposeTrackingPage)
            {
                return this.realTimePage;
            }
            // Heap use is offered only with AllInstances; otherwise the call recurses to pick
            // whatever would follow the heap page.
            if (page == this.realTimePage)
            {
                if (this.instanceTrackingPage.InstanceTracking == InstanceTracking.AllInstances)
                {
                    return this.heapUtilizationPage;
                }
                return this.GetPageAfter(this.heapUtilizationPage);
            }
            if (page == this.heapUtilizationPage)
            {
                if ((this.appDomainPage != null) && (this.instanceTrackingPage.InstanceTracking == InstanceTracking.AllInstances))
                {
                    return this.appDomainPage;
                }
                if ((this.resourceTrackerPage != null) && (this.EffectiveProfilingType != ProfilingType.WebApplication))
                {
                    return this.resourceTrackerPage;
                }
                return this.dataCollectionPage;
            }
            if (page == this.appDomainPage)
            {
                if (this.resourceTrackerPage != null)
                {
                    return this.resourceTrackerPage;
                }
                return this.dataCollectionPage;
            }
            if (page == this.resourceTrackerPage)
            {
                return this.dataCollectionPage;
            }
            // Attach and dump sessions end at data collection. All other sessions go on to the
            // session rules page, which has no successor and falls through to null.
            if (page == this.dataCollectionPage)
            {
                if ((this.EffectiveProfilingType == ProfilingType.AttachToProcess) || (this.EffectiveProfilingType == ProfilingType.ArbitraryExecutable))
                {
                    return null;
                }
                return this.sessionRulesPage;
            }
            return null;
        }

        /// <summary>
        /// Mid-wizard it defers to GetPageAfter. With no page shown yet, it returns the first page
        /// for the constructor's type; ProfilerServer starts directly at the profiling level page.
        /// </summary>
        private ProfilePage GetNextPage()
        {
            if (this.currentPage != null)
            {
                return this.GetPageAfter(this.currentPage);
            }
            switch (this.profilingType)
            {
                case ProfilingType.Executable:
                    return this.executablePanel;

                case ProfilingType.JavaExecutable:
                    return this.browserPanel;

                case ProfilingType.WebApplication:
                    return this.silverlightPage;

                case ProfilingType.WebService:
                    return this.runtimePage;

                case ProfilingType.Process:
                case ProfilingType.Service:
                case ProfilingType.NETRemoting:
                    return this.assemblyPage;

                case ProfilingType.WindowsService:
                    return this.servicePanel;

                case ProfilingType.AttachToProcess:
                    return this.attachPage;

                case ProfilingType.ArbitraryExecutable:
                    return this.dumpPage;

                case ProfilingType.Profiler:
                case ProfilingType.ProfilerServer:
                    return this.profilingLevelPage;

                case ProfilingType.Default:
                    return this.processTypePanel;
            }
            return null;
        }

        /// <summary>
        /// On the chooser, Start is allowed only when Profiler is selected. On a target page it
        /// needs a lock or a possible Next step, meaning a complete StartInfo. Any other page can
        /// always finish.
        /// </summary>
        private bool CanFinish
        {
            get
            {
                if (this.currentPage == this.processTypePanel)
                {
                    return (this.EffectiveProfilingType == ProfilingType.Profiler);
                }
                return ((((((this.currentPage != this.executablePanel) && (this.currentPage != this.browserPanel)) && ((this.currentPage != this.assemblyPage) && (this.currentPage != this.runtimePage))) && (((this.currentPage != this.attachPage) && (this.currentPage != this.dumpPage)) && ((this.currentPage != this.servicePanel) && (this.currentPage != this.silverlightPage)))) || this.IsLocked) || this.CanMoveNext);
            }
        }

        /// <summary>
        /// False when there is no successor. On target pages it also needs a non-null StartInfo,
        /// which is rebuilt on every call.
        /// </summary>
        private bool CanMoveNext
        {
            get
            {
                if (this.GetNextPage() == null)
                {
                    return false;
                }
                if (((((this.currentPage == this.executablePanel) || (this.currentPage == this.assemblyPage)) || ((this.currentPage == this.attachPage) || (this.currentPage == this.dumpPage))) || ((this.currentPage == this.servicePanel) || (this.currentPage == this.browserPanel))) || (this.currentPage == this.silverlightPage))
                {
                    ProfileProcessStartInfo startInfo = this.StartInfo;
                    if (startInfo == null)
                    {
                        return false;
                    }
                    return true;
                }
                return true;
            }
        }

        /// <summary>
        /// Focus moves off a button before that button is disabled, so focus never stays on a
        /// disabled control. The Next button is only updated while a page is shown.
        /// </summary>
        private void UpdateButtons()
        {
            if (this.currentPage != null)
            {
                bool canMoveNext = this.CanMoveNext;
                if (!canMoveNext && this.nextButton.Focused)
                {
                    this.startButton.Focus();
                }
                this.nextButton.Enabled = canMoveNext;
            }
            bool canMovePrevious = this.history.Count > 0;
            if ((!canMovePrevious && this.previousButton.Focused) && this.nextButton.Enabled)
            {
                this.nextButton.Focus();
            }
            this.previousButton.Enabled = canMovePrevious;
            this.startButton.Enabled = this.CanFinish;
        }

        /// <summary>
        /// A failed validation keeps the user on the page. The current page is pushed before
        /// ShowPage replaces it, so Previous can return to it.
        /// </summary>
        private void MoveNext()
        {
            if (this.ValidateCurrentPage())
            {
                ProfilePage nextPage = this.GetNextPage();
                if (nextPage != null)
                {
                    this.history.Add(this.currentPage);
                    this.ShowPage(nextPage);
                }
            }
        }

        /// <summary>
        /// Goes back without validating the current page. LeavePage still runs, so edits on the
        /// session rules page are kept.
        /// </summary>
        private void MovePrevious()
        {
            if (this.history.Count > 0)
            {
                ProfilePage page = (ProfilePage) this.history[this.history.Count - 1];
                this.history.RemoveAt(this.history.Count - 1);
                this.ShowPage(page);
            }
        }

        /// <summary>
        /// ShowPage(null) triggers LeavePage on the last page, committing its settings before OK.
        /// Setting DialogResult on a modal form closes it.
        /// </summary>
        private void Finish()
        {
            if (this.ValidateCurrentPage())
            {
                this.ShowPage(null);
                base.DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Pages are disposed explicitly because pages never shown were never added to Controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
                foreach (ProfilePage page in this.pages)
                {
                    page.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed button strip. Start is the AcceptButton and Cancel the CancelButton
        /// with DialogResult.Cancel. The bottom padding keeps docked pages, such as a filled attach
        /// page, clear of the buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.separatorLabel = new Label();
            this.previousButton = new DevExpress.XtraEditors.SimpleButton();
            this.nextButton = new DevExpress.XtraEditors.SimpleButton();
            this.startButton = new DevExpress.XtraEditors.SimpleButton();
            this.cancelButton = new DevExpress.XtraEditors.SimpleButton();
            base.SuspendLayout();
            this.separatorLabel.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right);
            this.separatorLabel.BackColor = System.Drawing.SystemColors.Window;
            this.separatorLabel.Location = new System.Drawing.Point(0, 0x174);
            this.separatorLabel.Name = "separatorLabel";
            this.separatorLabel.Size = new System.Drawing.Size(0x200, 1);
            this.separatorLabel.TabIndex = 0;
            this.previousButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.previousButton.Enabled = false;
            this.previousButton.Location = new System.Drawing.Point(0xbc, 0x180);
            this.previousButton.Name = "previousButton";
            this.previousButton.Size = new System.Drawing.Size(0x4b, 0x17);
            this.previousButton.TabIndex = 2;
            this.previousButton.Text = "< Previous";
            this.previousButton.Click += new EventHandler(this.previousButton_Click);
            this.nextButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.nextButton.Location = new System.Drawing.Point(0x108, 0x180);
            this.nextButton.Name = "nextButton";
            this.nextButton.Size = new System.Drawing.Size(0x4b, 0x17);
            this.nextButton.TabIndex = 3;
            this.nextButton.Text = "Next >";
            this.nextButton.Click += new EventHandler(this.nextButton_Click);
            this.startButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.startButton.Location = new System.Drawing.Point(0x15a, 0x180);
            this.startButton.Name = "startButton";
            this.startButton.Size = new System.Drawing.Size(0x4b, 0x17);
            this.startButton.TabIndex = 0;
            this.startButton.Text = "Start";
            this.startButton.Click += new EventHandler(this.startButton_Click);
            this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(0x1aa, 0x180);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(0x4b, 0x17);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = "Cancel";
            base.AcceptButton = this.startButton;
            base.Appearance.BackColor = System.Drawing.SystemColors.Control;
            base.Appearance.Options.UseBackColor = true;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.CancelButton = this.cancelButton;
            base.ClientSize = new System.Drawing.Size(0x200, 0x1a0);
            base.Controls.Add(this.cancelButton);
            base.Controls.Add(this.startButton);
            base.Controls.Add(this.nextButton);
            base.Controls.Add(this.previousButton);
            base.Controls.Add(this.separatorLabel);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "ProfileApplicationDialog";
            base.Padding = new System.Windows.Forms.Padding(0, 0, 0, 0x30);
            base.ShowIcon = false;
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Profile Application";
            this.Load += new EventHandler(this.ProfileApplicationDialog_Load);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Empty; startup work is done in OnLoad.
        /// </summary>
        private void ProfileApplicationDialog_Load(object sender, EventArgs e)
        {
        }

        private void previousButton_Click(object sender, EventArgs e)
        {
            this.MovePrevious();
        }

        private void nextButton_Click(object sender, EventArgs e)
        {
            this.MoveNext();
        }

        private void startButton_Click(object sender, EventArgs e)
        {
            this.Finish();
        }

        /// <summary>
        /// Raised by any page when its state changes, such as an edited path; re-evaluates Next,
        /// Previous and Start.
        /// </summary>
        private void page_StateChanged(object sender, EventArgs e)
        {
            this.UpdateButtons();
        }

        /// <summary>
        /// Adopts the sender's project and reloads the working settings and rules from it, or from
        /// the Application defaults when it has none. All pages, including the sender, are then
        /// refreshed.
        /// </summary>
        private void page_Changed(object sender, EventArgs e)
        {
            IProfilingPage profilingPage = sender as IProfilingPage;
            if (profilingPage != null)
            {
                this.project = profilingPage.Project;
                if (this.project != null)
                {
                    this.sessionSettings.Assign(this.project.Settings);
                    this.dataCollectionRules.Assign(this.project.InstanceDataCollectionRules);
                }
                else
                {
                    this.sessionSettings.Assign(this.Application.DefaultSettings);
                    this.dataCollectionRules.Assign(this.Application.DefaultInstanceDataCollectionRules);
                }
                this.ApplySettingsToPages();
            }
        }

        /// <summary>
        /// Read only by navigation and CanFinish. Set it before showing the dialog; changing it
        /// later takes effect at the next UpdateButtons call.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return this.isLocked;
            }
            set
            {
                this.isLocked = value;
            }
        }
    }
}
