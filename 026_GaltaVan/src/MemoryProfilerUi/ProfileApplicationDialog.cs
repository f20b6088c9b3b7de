/*
 * Runs a multi-page wizard that collects a profiling target and session settings, then hands them
 * to the caller as a start description and a settings object. The constructor creates only the
 * pages that the requested profiling type and the product edition need, and every later step
 * checks the optional pages for null. Navigation is driven by NextPage, which picks the next page
 * from the current page and the choices made so far, while a history list lets the Previous button
 * go back. Settings loaded from the host application or a selected project are pushed into the
 * pages by ProjectContextChanged, and EffectiveSettings reads them back out. The summary page is
 * filled on entry and written back on exit, so finishing goes through ChangeActivePage(null).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.NetMemProfiler.Wizards;

namespace MemoryProfilerUi
{
    public class ProfileApplicationDialog : DialogBaseForm
	{
		#region Constructor

        /// <summary>
        /// Pages are only created when the requested type can reach them. Unspecified creates every
        /// target page plus the type chooser, while a fixed type such as Service creates only its
        /// own target page and the shared option pages.
        /// </summary>
        public ProfileApplicationDialog(ProfilingType profilingType)
		{
			//
			// Required for Windows Form Designer support
			//
            InitializeComponent();

            this.profilingType = profilingType;

            if (profilingType == ProfilingType.Unspecified)
            {
                // The type chooser exists only when no type was given, so ProfilingFlags and
                // TargetPath fall back to defaults whenever it is null.
                profileTypePage = new ProfileTypePage();
            }

            if (profilingType == ProfilingType.Application ||
                profilingType == ProfilingType.Unspecified)
            {
                executablePage = new ExecutableLaunchPanel();
            }

            if (profilingType == ProfilingType.BrowserApplication ||
                profilingType == ProfilingType.Unspecified)
            {
                browserPage = new BrowserLaunchPanel();
            }

            if (profilingType == ProfilingType.AspNet ||
                profilingType == ProfilingType.IisExpress ||
                profilingType == ProfilingType.AspNetDevelopmentServer ||
                profilingType == ProfilingType.Unspecified)
            {
                processPage = new ProcessSelectionPage();
            }

            if (profilingType == ProfilingType.Silverlight ||
                profilingType == ProfilingType.Unspecified)
            {
                silverlightPage = new DefineSilverlightProfilingPage();
            }

            if (profilingType == ProfilingType.CustomLaunch ||
                profilingType == ProfilingType.Unspecified)
            {
                launchPage = new LaunchPage();
            }

            if (profilingType == ProfilingType.Service ||
                profilingType == ProfilingType.Unspecified)
            {
                servicePage = new ServiceSelectionPage();
            }

            // These option and summary pages are created for every profiling type, so later code
            // uses them without null checks.
            sessionOptionsPage = new SessionOptionsPage();
            disposePage = new DisposeOptionsPage();
            allocationPage = new AllocationPage();
            instanceTrackingPage = new InstanceTrackingPage();
            utilizationPage = new UtilizationPage();
			dataCollectionPage = new DataCollectionPage();
            realTimePage = new RealTimePage();
            summaryPage = new SummaryPage();

            // The resource, attach, instance options, dump file and thread tracking pages exist
            // only in the Professional edition. In other editions they stay null, which NextPage
            // and EffectiveSettings check before routing to them or reading them.
            if (ProfilerSettings.Edition == ProfilerEdition.Professional)
            {
                resourcePage = new ResourcePage();

                if (profilingType == ProfilingType.Attach ||
                    profilingType == ProfilingType.Unspecified)
                {
                    attachPage = new AttachToProcessPage();
                    instanceOptionsPage = new InstanceOptionsPage();
                }

                if (profilingType == ProfilingType.ImportDump ||
                    profilingType == ProfilingType.Unspecified)
                {
                    dumpFilePage = new DumpFilePage();
                }

                threadTrackingPage = new ThreadTrackingPage();
            }

			// AddPage skips null pages, so wizardPages holds only the pages created above, in this
			// order. The order affects event wiring, scaling and disposal, but not navigation,
			// which NextPage decides.
			this.AddPage(profileTypePage);
			this.AddPage(executablePage);
			this.AddPage(browserPage);
			this.AddPage(silverlightPage);
			this.AddPage(launchPage);
			this.AddPage(processPage);
			this.AddPage(servicePage);
			this.AddPage(attachPage);
            this.AddPage(dumpFilePage);
            this.AddPage(sessionOptionsPage);
			this.AddPage(allocationPage);
			this.AddPage(instanceTrackingPage);
            this.AddPage(instanceOptionsPage);
            this.AddPage(disposePage);
            this.AddPage(utilizationPage);
            this.AddPage(threadTrackingPage);
            this.AddPage(dataCollectionPage);
            this.AddPage(realTimePage);
            this.AddPage(resourcePage);
            this.AddPage(summaryPage);

            IProjectPanel p;
            // Every page reports completion changes so the buttons can be refreshed. Pages that
            // also implement IProjectPanel report project selection changes, which reload the
            // settings.
            foreach (ProfilePage pg in wizardPages)
            {
                pg.Complete += new EventHandler(PageCompleteChanged);

                p = pg as IProjectPanel;
                if (p != null)
                {
                    p.SettingsChanged += new EventHandler(PageSelectionChanged);
                }
            }
		}
		
		/// <summary>
		/// Adds a page to the managed list, ignoring null so that callers can pass pages the
		/// constructor did not create.
		/// </summary>
		void AddPage(ProfilePage page)
		{
			if (page != null)
			{
				wizardPages.Add(page);
			}
		}

        /// <summary>
        /// Pages are added to the form only when first shown, so pages without a parent miss the
        /// form's own scaling and are scaled here one by one. The size is recorded afterwards so
        /// that returning from the resizable attach page restores the scaled size.
        /// </summary>
        protected override void ScaleControl(System.Drawing.SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);

            // scale wizard pages separately
            if (wizardPages != null)
            {
                foreach (ProfilePage pageBase in wizardPages)
                {
                    if (pageBase.Parent == null)
                    {
                        pageBase.Scale(factor);
                    }
                }
            }

            dialogSize = base.Size;
        }

        /// <summary>
        /// Records the starting size and shows the first page. NextActivePage sees no active page
        /// yet, so it picks the start page from the profiling type given to the constructor.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            dialogSize = base.Size;

            ProfilePage activePage = NextActivePage();
            ChangeActivePage(activePage);
            UpdateButtons();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Switching to the running state relabels the finish button from "Start" to "Finish" and
        /// tells every project panel to auto-select recent entries. Assigning the current value
        /// does nothing.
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
                    finishButton.Text = this.running ? "Finish" : "Start";

                    IProjectPanel panel;
                    foreach (ProfilePage page in wizardPages)
                    {
                        panel = page as IProjectPanel;
                        if (panel != null)
                        {
                            panel.AutoSelectRecent = this.running;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads and writes the flags held by the type chooser. Without that page the getter
        /// returns 0 and the setter does nothing, so flag bits set through this property are
        /// dropped for fixed profiling types.
        /// </summary>
        internal s.ProfilingFlags ProfilingFlags
        {
            get
            {
                if (profileTypePage == null)
                {
                    return 0;
                }

                return profileTypePage.Flags;
            }
            set
            {
                if (profileTypePage != null)
                {
                    profileTypePage.Flags = value;
                }
            }
        }

        /// <summary>
        /// Mirrors the type chooser's target path. An empty string is returned when the chooser was
        /// not created.
        /// </summary>
        internal String TargetPath
        {
            get
            {
                if (profileTypePage == null)
                {
                    return "";
                }

                return profileTypePage.TargetPath;
            }
            set
            {
                if (profileTypePage != null)
                {
                    profileTypePage.TargetPath = value;
                }
            }
        }

        /// <summary>
        /// These dump-related properties go straight to the dump file page, which exists only in
        /// the Professional edition for the ImportDump or Unspecified types.
        /// </summary>
        public bool DumpFileEnabled
        {
            get
            {
                return dumpFilePage.DumpFileEnabled;
            }
            set
            {
                dumpFilePage.DumpFileEnabled = value;
            }
        }

        public bool DumpDetailed
        {
            get
            {
                return dumpFilePage.DumpDetailed;
            }
            set
            {
                dumpFilePage.DumpDetailed = value;
            }
        }

        public bool DumpReady
        {
            get
            {
                return dumpFilePage.DumpReady;
            }
        }
		
        /// <summary>
        /// The project loaded from the host application or picked in a project panel. It is null
        /// when neither has supplied one.
        /// </summary>
        public ProfilerProject CurrentProject
        {
            get
            {
                return projectInfo;
            }
        }

        /// <summary>
        /// Resolves the type the user is actually profiling. The constructor's type is used unless
        /// it is Unspecified, in which case the chooser's selection is used. Any of the three web
        /// server types is then refined by the process page, which may report a different one of
        /// them.
        /// </summary>
        public ProfilingType EffectiveProfilingType
        {
            get
            {
                ProfilingType retVal = this.profilingType;
                if (retVal == ProfilingType.Unspecified)
                {
                    retVal = profileTypePage.SelectedProfilingType;
                }

                if (retVal == ProfilingType.AspNet ||
                    retVal == ProfilingType.IisExpress ||
                    retVal == ProfilingType.AspNetDevelopmentServer)
                {
                    retVal = processPage.SelectedProfilingType;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Builds the launch or attach description for the effective type. A null result means the
        /// target is not yet fully specified; for example, Application with an empty executable
        /// path returns null, which makes CanMoveNext false and disables Next on the target page.
        /// </summary>
        public ProfileProcessStartInfo ProcessStartInfo
        {
            get
            {
                ProfileProcessStartInfo retVal = 
                    new ProfileProcessStartInfo();

                ProfilingType profilingType =
                    this.EffectiveProfilingType;
                retVal.ProfilingType = profilingType;

                switch (profilingType)
                {
                    case ProfilingType.Application:

                        if (executablePage.ExecutablePath.Length == 0)
                        {
                            return null;
                        }

                        retVal.ProgramPath = executablePage.ExecutablePath;
                        retVal.ProgramArguments = executablePage.Arguments;
                        retVal.WorkingDirectory = executablePage.WorkingDirectory;

                        break;
                    case ProfilingType.BrowserApplication:
                        if (browserPage.BrowserPath.Length == 0)
                        {
                            return null;
                        }
                        retVal.ProgramPath = browserPage.BrowserPath;
                        break;
                    case ProfilingType.Silverlight:
                        // Silverlight and custom launch pages build their own start info, so
                        // nothing set on retVal above is used for those types.
                        return silverlightPage.CreateStartInfo();
                    case ProfilingType.CustomLaunch:
                        return launchPage.CreateStartInfo();
                    case ProfilingType.AspNet:
                    case ProfilingType.IisExpress:
                    case ProfilingType.AspNetDevelopmentServer:
                        // The web server types copy the process page's settings wholesale instead
                        // of setting single fields.
                        retVal.Assign(processPage.Settings);
                        break;
                    case ProfilingType.Attach:

                        // A process id of 0 means no process has been selected on the attach page.
                        if (attachPage.ProcessId == 0)
                        {
                            return null;
                        }

                        retVal.ProcessId = attachPage.ProcessId;
                        retVal.ProcessName = attachPage.ProcessName;
                        retVal.AttachRuntimeVersion = attachPage.AttachRuntimeVersion;
                        AttachUISettings attachSettings = 
                            attachPage.Settings;

                        // The attach page's settings choose between the API attach mode and the
                        // injected mode, and also choose whether a memory dump is used.
                        if (attachSettings.AttachUsingAPI)
                        {
                            retVal.AttachType = AttachType.API;
                        }
                        else
                        {
                            retVal.AttachType = AttachType.Injected;
                        }

                        retVal.UseDumpFile = attachSettings.UseMemoryDump;

                        break;

                    case ProfilingType.ImportDump:
                        if (dumpFilePage.TargetPath.Length == 0)
                        {
                            return null;
                        }
                        retVal.ProgramPath = dumpFilePage.TargetPath;
                        retVal.UseDumpFile = true;
                        break;

                    case ProfilingType.Service:
                        if (servicePage.ServiceName.Length == 0)
                        {
                            return null;
                        }
                        retVal.ServiceName = servicePage.ServiceName;
                        break;

                    // NoTarget needs no program details, so it returns the start info carrying
                    // only the profiling type.
                    case ProfilingType.NoTarget:
                        break;

                    // Any other type, including Unspecified and ModifySettings, yields no start
                    // info.
                    default:
                        return null;
                }

                return retVal;
            }
        }
		
        /// <summary>
        /// Setting a different host loads its active profile and copies the settings from that
        /// profile, or from the host's defaults if it has none. If both host and profile are null,
        /// the previous settings stay in place. ProjectContextChanged then pushes the result into
        /// the pages.
        /// </summary>
        public s.ApplicationHost TargetApplication
        {
            get
            {
                return profilerApplication;
            }
            set
            {
                if (profilerApplication != value)
                {
                    profilerApplication = value;
                    if (profilerApplication != null)
                    {
                        projectInfo = profilerApplication.GetActiveProfile();
                    }
                    else
                    {
                        projectInfo = null;
                    }

                    if (projectInfo != null)
                    {
                        profilingSettings.Assign(projectInfo.Settings);
                        instanceDataCollectionRules.Assign(projectInfo.InstanceDataCollectionRules);
                    }
                    else if (profilerApplication != null)
                    {
                        profilingSettings.Assign(profilerApplication.DefaultSettings);
                        instanceDataCollectionRules.Assign(profilerApplication.DefaultInstanceDataCollectionRules);
                    }

                    ProjectContextChanged();
                }
            }
        }

        /// <summary>
        /// Passes a new event sink to each page that takes one. The resource page is skipped when
        /// it was not created.
        /// </summary>
        public s.ProfileEventSink EventSink
        {
            get
            {
                return eventSink;
            }
            set
            {
                if (eventSink != value)
                {
                    eventSink = value;
                    sessionOptionsPage.EventSink = value;
                    disposePage.EventSink = value;
                    utilizationPage.EventSink = value;
                    dataCollectionPage.EventSink = value;
                    realTimePage.EventSink = value;
                    if (resourcePage != null)
                    {
                        resourcePage.EventSink = value;
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the current host, project and stored settings into the pages. It runs whenever
        /// the host, selected project or summary settings change, so the pages always start from
        /// the stored settings rather than from earlier edits.
        /// </summary>
        private void ProjectContextChanged()
        {
            IProjectPanel panel;
            foreach (ProfilePage page in wizardPages)
            {
                panel = page as IProjectPanel;
                if (panel != null)
                {
                    panel.Options = profilerApplication;
                    panel.Project = projectInfo;
                }
            }

            sessionOptionsPage.ProfilingLevel = profilingSettings.ProfilingLevel;

            if (profilerApplication != null && profilerApplication.CanCreateView)
            {
                // ProfilingFlags is read and written back through the property, so these bits are
                // added to the chooser's existing flags and are lost when no chooser exists.
                ProfilingFlags |= s.ProfilingFlags.CanCreateView;
            }

            if (Running)
            {
                ProfilingFlags |= s.ProfilingFlags.ProfilingActive;
            }

            instanceTrackingPage.InstanceTrackingType = profilingSettings.InstanceTracking;

            if (instanceOptionsPage != null)
            {
                instanceOptionsPage.InstanceTrackingType = profilingSettings.InstanceTracking;
            }

            if (threadTrackingPage != null)
            {
                threadTrackingPage.AppDomainThreadTracking = profilingSettings.AppDomainThreadTracking;
            }

            allocationPage.CollectCallStacks = profilingSettings.EnableAllocationCallStacks;
            disposePage.MonitorDispose = profilingSettings.EnableDisposeTracker;
            utilizationPage.TrackHeapUtilization = profilingSettings.TrackHeapUtilization;
            realTimePage.CollectRealTime = profilingSettings.CollectRealTime;

            if (resourcePage != null)
            {
                resourcePage.EnableResourceTracker = profilingSettings.EnableResourceTracker;
            }

            // The page is handed the stored rule collection itself, not a copy.
            dataCollectionPage.DataCollectionRules = instanceDataCollectionRules;
        }

        /// <summary>
        /// The SessionSettings for this dialog, combined from the settings of the
        /// individual pages.
        /// </summary>
        public SessionSettings EffectiveSettings
        {
            // Starts from a clone of the stored settings, so reading this property never changes
            // them.
            get
            {
                SessionSettings retVal = profilingSettings.Clone();

                switch (this.EffectiveProfilingType)
                {
                    // Attach and dump import turn off every live-tracking feature. Instance
                    // addresses are kept only for ImportDump when the dump page says so, and
                    // instance tracking comes from the instance options page only when attaching
                    // through the API; otherwise it is None.
                    case ProfilingType.Attach:
                    case ProfilingType.ImportDump:

                        retVal.EnableAllocationCallStacks = false;
                        retVal.EnableDisposeTracker = false;
                        retVal.TrackHeapUtilization = false;
                        retVal.CollectRealTime = false;
                        retVal.AppDomainThreadTracking = 
                            AppDomainThreadTracking.None;
                        retVal.EnableResourceTracker = false;
                        retVal.IncludeInstanceAddress = 
                            (this.EffectiveProfilingType == ProfilingType.ImportDump && 
                            dumpFilePage != null) ? 
                            dumpFilePage.IncludeInstanceAddress : false;

                        if (this.EffectiveProfilingType == ProfilingType.Attach && 
                            attachPage.Settings.AttachUsingAPI)
                        {
                            retVal.InstanceTracking = instanceOptionsPage.InstanceTrackingType;
                        }
                        else
                        {
                            retVal.InstanceTracking = InstanceTracking.None;
                        }
                        
                        break;
                    default:
                        // For a preset level only the level is taken and the other fields keep
                        // their stored values. For Custom the level and each detailed page's
                        // choice are copied, e.g. Custom with Objects tracking and dispose
                        // monitoring on sets InstanceTracking to Objects and EnableDisposeTracker
                        // to true.
                        if (sessionOptionsPage.ProfilingLevel != ProfilingLevel.Custom)
                        {
                            retVal.ProfilingLevel = sessionOptionsPage.ProfilingLevel;
                        }
                        else
                        {
                            retVal.ProfilingLevel = sessionOptionsPage.ProfilingLevel;
                            retVal.EnableAllocationCallStacks = 
                                allocationPage.CollectCallStacks;

                            retVal.InstanceTracking = 
                                this.instanceTrackingPage.InstanceTrackingType;

                            retVal.EnableDisposeTracker =
                                this.disposePage.MonitorDispose;

                            retVal.TrackHeapUtilization = 
                                utilizationPage.TrackHeapUtilization;

                            retVal.CollectRealTime = 
                                this.realTimePage.CollectRealTime;
                        }

                        // Thread tracking and resource tracking come from their pages whenever
                        // those pages exist, whatever the level.
                        if (this.threadTrackingPage != null)
                        {
                            retVal.AppDomainThreadTracking =
                                this.threadTrackingPage.AppDomainThreadTracking;
                        }

                        if (resourcePage != null )
                        {
                            retVal.EnableResourceTracker = resourcePage.EnableResourceTracker;
                        }

                        break;
                }

                return retVal;
            }
        }

        /// <summary>
        /// Copies in new settings and rules, leaving the current value for any argument that is
        /// null, then refreshes the pages from them.
        /// </summary>
        private void SetSettings(SessionSettings profilingSettings,
                DataCollectionRuleCollection instanceDataCollectionRules)
        {
            if (profilingSettings != null)
            {
                this.profilingSettings.Assign(profilingSettings);
            }

            if (instanceDataCollectionRules != null)
            {
                this.instanceDataCollectionRules.Assign(instanceDataCollectionRules);
            }

            ProjectContextChanged();
        }

        /// <summary>
        /// The stored rules themselves; OpeningActivePage clones them before giving them to the
        /// summary page.
        /// </summary>
        public DataCollectionRuleCollection DataCollectionRules
        {
            get
            {
                return this.instanceDataCollectionRules;
            }
        }

        /// <summary>
        /// When set, target pages end the wizard: NextPage returns null after them, and CanFinish
        /// lets Finish proceed without a complete start description.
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

        #endregion

		#region Methods

        /// <summary>
        /// Switches pages in a fixed order: hide and close the old page, add the new one to the
        /// form on first use, prepare it, then show it. Opening a page before it is visible lets
        /// the summary page load its values first. Passing null closes the current page without
        /// opening another.
        /// </summary>
        private void ChangeActivePage(ProfilePage newPage)
        {
            if (newPage != activePage)
            {
                if (activePage != null)
                {
                    activePage.Visible = false;
                    FinishingActivePage(activePage);
                }
                activePage = newPage;

                if (activePage != null)
                {
                    if (activePage.Parent != this)
                    {
                        base.Controls.Add(activePage);
                    }
                    OpeningActivePage(activePage);
                    activePage.Visible = true;
                }

                // Only the attach page makes the dialog resizable and fills it. Leaving it
                // restores the fixed border and the size saved at load or scaling.
                if (activePage != null && activePage == attachPage)
                {
                    base.FormBorderStyle = FormBorderStyle.Sizable;
                    base.SizeGripStyle = SizeGripStyle.Show;
                    activePage.Dock = DockStyle.Fill;
                }
                else
                {
                    base.FormBorderStyle = FormBorderStyle.Fixed3D;
                    base.SizeGripStyle = SizeGripStyle.Hide;
                    base.Size = this.dialogSize;
                }

                UpdateButtons();
            }
        }

        /// <summary>
        /// Leaving the summary page commits its edited settings and rules back as the stored
        /// values, which also refreshes the other pages.
        /// </summary>
        private void FinishingActivePage(ProfilePage currentPage)
        {
            if (currentPage == this.summaryPage)
            {
                this.SetSettings(
                    this.summaryPage.Settings,
                    this.summaryPage.InstanceDataCollectionRules);
            }
        }

        /// <summary>
        /// Entering the summary page gives it the combined effective settings and a cloned rule
        /// set, so its edits stay separate until FinishingActivePage commits them.
        /// </summary>
        private void OpeningActivePage(ProfilePage currentPage)
        {
            if (currentPage == this.summaryPage)
            {
                SessionSettings settings = this.EffectiveSettings;
                DataCollectionRuleCollection rules = 
                    this.DataCollectionRules.Clone();
                this.summaryPage.LoadSettings(settings, rules);
            }
        }

        /// <summary>
        /// With no active page there is nothing to validate, so completion is allowed. Otherwise
        /// the page's own validation decides.
        /// </summary>
        private bool CanCompletePage()
        {
            return (activePage == null) || (activePage.ValidateControls(true));
        }

        /// <summary>
        /// Returns the page that follows currentPage, or null when the wizard should end there. A
        /// Custom-level launch with Objects tracking in the Professional edition runs: session
        /// options, instance tracking, allocation, dispose, real time, utilization, thread
        /// tracking, resource, data collection, summary.
        /// </summary>
        private ProfilePage NextPage(ProfilePage currentPage)
        {
            if (currentPage == profileTypePage)
            {
                switch (profileTypePage.SelectedProfilingType)
                {
                    case ProfilingType.Application:
                        return executablePage;
                    case ProfilingType.BrowserApplication:
                        return browserPage;
                    case ProfilingType.Silverlight:
                        return silverlightPage;
                    case ProfilingType.CustomLaunch:
                        return launchPage;
                    case ProfilingType.AspNet:
                    case ProfilingType.IisExpress:
                    case ProfilingType.AspNetDevelopmentServer:
                        return processPage;
                    case ProfilingType.Service:
                        return servicePage;
                    case ProfilingType.Attach:
                        return attachPage;
                    case ProfilingType.ImportDump:
                        return dumpFilePage;
                    // With no target, the chooser leads straight to session options unless the
                    // wizard is locked, in which case it ends.
                    case ProfilingType.NoTarget:
                    case ProfilingType.Unspecified:
                        if (this.IsLocked)
                        {
                            return null;
                        }
                        else
                        {
                            return sessionOptionsPage;
                        }
                    default:
                        return null;
                }
            }
            else if (currentPage == executablePage || currentPage == processPage ||
                        currentPage == servicePage || currentPage == launchPage ||
                        currentPage == browserPage || currentPage == silverlightPage)
            {
                if (this.IsLocked)
                {
                    return null;
                }
                else
                {
                    return sessionOptionsPage;
                }
            }
            else if (currentPage == attachPage)
            {
                // Attaching through the API adds the instance options page. Either way, attach
                // skips the session option pages and goes to data collection.
                if (attachPage.Settings.AttachUsingAPI)
                {
                    return this.instanceOptionsPage;
                }
                else
                {
                    return this.dataCollectionPage;
                }
            }
            else if (currentPage == this.dumpFilePage)
            {
                return this.dataCollectionPage;
            }
            else if (currentPage == sessionOptionsPage)
            {
                // Custom opens the detailed pages. Otherwise High or above goes to thread tracking
                // if present, then resource tracking (skipped for Silverlight), then data
                // collection. The >= test relies on the enum's numeric order of levels.
                if (sessionOptionsPage.ProfilingLevel == ProfilingLevel.Custom)
                {
                    return this.instanceTrackingPage;
                }
                else if (this.threadTrackingPage != null &&
                    sessionOptionsPage.ProfilingLevel >= ProfilingLevel.High)
                {
                    return this.threadTrackingPage;
                }
                else if (this.resourcePage != null &&
                    EffectiveProfilingType != ProfilingType.Silverlight)
                {
                    return this.resourcePage;
                }
                else
                {
                    return this.dataCollectionPage;
                }
            }
            else if (currentPage == this.instanceTrackingPage)
            {
                return this.allocationPage;
            }
            else if (currentPage == this.instanceOptionsPage)
            {
                return this.dataCollectionPage;
            }
            else if (currentPage == this.allocationPage)
            {
                // The dispose page only applies when tracking individual objects, so other
                // tracking modes skip it.
                if (instanceTrackingPage.InstanceTrackingType == InstanceTracking.Objects)
                {
                    return this.disposePage;
                }
                else
                {
                    return this.realTimePage;
                }
            }
            else if (currentPage == this.disposePage)
            {
                return this.realTimePage;
            }
            else if (currentPage == this.realTimePage)
            {
                if (instanceTrackingPage.InstanceTrackingType == InstanceTracking.Objects)
                {
                    return this.utilizationPage;
                }
                else
                {
                    // Without object tracking the utilization page is skipped by asking what would
                    // follow it, which reuses its routing for thread, resource and data
                    // collection.
                    return this.NextPage(utilizationPage);
                }
            }
            else if (currentPage == this.utilizationPage)
            {
                if (this.threadTrackingPage != null &&
                    instanceTrackingPage.InstanceTrackingType == InstanceTracking.Objects)
                {
                    return this.threadTrackingPage;
                }
                else if (this.resourcePage != null && 
                    EffectiveProfilingType != ProfilingType.Silverlight)
                {
                    return this.resourcePage;
                }
                else
                {
                    return this.dataCollectionPage;
                }
            }
            else if (currentPage == this.threadTrackingPage)
            {
                // Thread tracking goes to the resource page whenever it exists, without a
                // Silverlight check.
                if (this.resourcePage != null)
                {
                    return this.resourcePage;
                }
                else
                {
                    return this.dataCollectionPage;
                }
            }
            else if (currentPage == this.resourcePage)
            {
                return dataCollectionPage;
            }
            else if (currentPage == dataCollectionPage)
            {
                // Attach and dump import end at data collection with no summary page. All other
                // types show the summary.
                if (EffectiveProfilingType == ProfilingType.Attach ||
                    EffectiveProfilingType == ProfilingType.ImportDump)
                {
                    return null;
                }
                else
                {
                    return this.summaryPage;
                }
            }
            else
            {
                // The summary page and any unknown page have no successor, which ends the wizard
                // there.
                return null;
            }
        }

        /// <summary>
        /// Before any page is shown, picks the start page from the constructor's type:
        /// ModifySettings and NoTarget start at session options and Unspecified at the type
        /// chooser. After that, it defers to NextPage.
        /// </summary>
        private ProfilePage NextActivePage()
        {
            if (activePage == null)
            {
                switch (this.profilingType)
                {
                    case ProfilingType.Application:
                        return executablePage;
                    case ProfilingType.BrowserApplication:
                        return browserPage;
                    case ProfilingType.Silverlight:
                        return silverlightPage;
                    case ProfilingType.CustomLaunch:
                        return launchPage;
                    case ProfilingType.AspNet:
                    case ProfilingType.IisExpress:
                    case ProfilingType.AspNetDevelopmentServer:
                        return processPage;
                    case ProfilingType.Service:
                        return servicePage;
                    case ProfilingType.Attach:
                        return attachPage;
                    case ProfilingType.ImportDump:
                        return dumpFilePage;
                    case ProfilingType.NoTarget:
                    case ProfilingType.ModifySettings:
                        return sessionOptionsPage;
                    case ProfilingType.Unspecified:
                        return profileTypePage;
                    default:
                        return null;
                }
            }
            return NextPage(activePage);
        }

        /// <summary>
        /// Decides whether Finish is enabled. On the type chooser only NoTarget can finish. On
        /// target pages finishing needs a lock or a valid target with a following page. On every
        /// other page Finish is always allowed.
        /// </summary>
        private bool CanFinish
        {
            get
            {
                if (activePage == profileTypePage)
                {
                    return EffectiveProfilingType == ProfilingType.NoTarget;
                }

                if (activePage != executablePage &&
                    activePage != browserPage &&
                    activePage != processPage &&
                    activePage != launchPage &&
                    activePage != attachPage &&
                    activePage != dumpFilePage &&
                    activePage != servicePage &&
                    activePage != silverlightPage)
                {
                    return true;
                }

                return this.IsLocked || CanMoveNext;
            }
        }

        /// <summary>
        /// Next is allowed only when a following page exists. On target pages the start description
        /// must also be complete, which is checked by building it.
        /// </summary>
        private bool CanMoveNext
        {
            get
            {
                if (NextActivePage() == null)
                {
                    return false;
                }
                else if (activePage == executablePage ||
                    activePage == processPage ||
                    activePage == launchPage ||
                    activePage == attachPage ||
                    activePage == dumpFilePage ||
                    activePage == servicePage ||
                    activePage == browserPage ||
                    activePage == silverlightPage)
                {
                    ProfileProcessStartInfo startInfo = this.ProcessStartInfo;
                    return startInfo != null;
                }
                else
                {
                    return true;
                }
            }
        }
		
        /// <summary>
        /// Focus is moved before a button is disabled, so the keyboard focus never stays on a
        /// disabled Next or Previous button.
        /// </summary>
        private void UpdateButtons()
        {
            if (activePage != null)
            {
                bool canMoveNext = CanMoveNext;
                if (!canMoveNext)
                {
                    if (nextButton.Focused)
                    {
                        finishButton.Focus();
                    }
                }
                nextButton.Enabled = CanMoveNext;
            }

            // The Previous button is enabled only when there is history to go back to.
            bool hasHistory = this.pageHistory.Count > 0;
            if (!hasHistory)
            {
                if (moveBackButton.Focused)
                {
                    if (this.nextButton.Enabled)
                    {
                        nextButton.Focus();
                    }
                }
            }
            moveBackButton.Enabled = hasHistory;

            finishButton.Enabled = CanFinish;
        }

        /// <summary>
        /// Moves forward only if the current page validates and a following page exists, recording
        /// the page being left so PopPage can return to it.
        /// </summary>
        private void PushPage()
        {
            if (CanCompletePage())
            {
                ProfilePage desiredPage = NextActivePage();

                if (desiredPage != null)
                {
                    this.pageHistory.Add(activePage);
                    ChangeActivePage(desiredPage);
                }
            }
        }

        /// <summary>
        /// Returns to the most recently left page. The history entry is removed first, so repeated
        /// presses walk back one page at a time until the list is empty.
        /// </summary>
        private void PopPage()
        {
            if (pageHistory.Count > 0)
            {
                ProfilePage newPage = (ProfilePage)pageHistory[pageHistory.Count - 1];
                pageHistory.RemoveAt(pageHistory.Count - 1);
                ChangeActivePage(newPage);
            }
        }

        /// <summary>
        /// Closing the current page through ChangeActivePage(null) lets the summary page commit its
        /// settings before the OK result closes the dialog. Validation failure keeps the dialog
        /// open on the same page.
        /// </summary>
        private void MoveFinish()
        {
            if (CanCompletePage())
            {
                ChangeActivePage(null);
                DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Pages are disposed explicitly because pages never shown were never added to the form and
        /// would not be disposed with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                foreach (ProfilePage page in wizardPages)
                {
                    page.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The bottom padding keeps docked pages clear of the button row, and the finish button
        /// starts as "Start" until Running is set.
        /// </summary>
        private void InitializeComponent()
        {
            this.wizardBotLine = new System.Windows.Forms.Label();
            this.moveBackButton = new DevExpress.XtraEditors.SimpleButton();
            this.nextButton = new DevExpress.XtraEditors.SimpleButton();
            this.finishButton = new DevExpress.XtraEditors.SimpleButton();
            this.cancelButton = new DevExpress.XtraEditors.SimpleButton();
            this.SuspendLayout();
            // 
            // wizardBotLine
            // 
            this.wizardBotLine.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.wizardBotLine.BackColor = System.Drawing.SystemColors.Window;
            this.wizardBotLine.Location = new System.Drawing.Point(0, 372);
            this.wizardBotLine.Name = "wizardBotLine";
            this.wizardBotLine.Size = new System.Drawing.Size(512, 1);
            this.wizardBotLine.TabIndex = 0;
            // 
            // moveBackButton
            // 
            this.moveBackButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.moveBackButton.Enabled = false;
            this.moveBackButton.Location = new System.Drawing.Point(188, 384);
            this.moveBackButton.Name = "moveBackButton";
            this.moveBackButton.Size = new System.Drawing.Size(75, 23);
            this.moveBackButton.TabIndex = 2;
            this.moveBackButton.Text = "< Previous";
            this.moveBackButton.Click += new System.EventHandler(this.moveBackButton_Click);
            // 
            // nextButton
            // 
            this.nextButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.nextButton.Location = new System.Drawing.Point(264, 384);
            this.nextButton.Name = "nextButton";
            this.nextButton.Size = new System.Drawing.Size(75, 23);
            this.nextButton.TabIndex = 3;
            this.nextButton.Text = "Next >";
            this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
            // 
            // finishButton
            // 
            this.finishButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.finishButton.Location = new System.Drawing.Point(346, 384);
            this.finishButton.Name = "finishButton";
            this.finishButton.Size = new System.Drawing.Size(75, 23);
            this.finishButton.TabIndex = 0;
            this.finishButton.Text = "Start";
            this.finishButton.Click += new System.EventHandler(this.finishButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(426, 384);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = "Cancel";
            // 
            // ProfileApplicationDialog
            // 
            this.AcceptButton = this.finishButton;
            this.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.Appearance.Options.UseBackColor = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(512, 416);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.finishButton);
            this.Controls.Add(this.nextButton);
            this.Controls.Add(this.moveBackButton);
            this.Controls.Add(this.wizardBotLine);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProfileApplicationDialog";
            this.Padding = new System.Windows.Forms.Padding(0, 0, 0, 48);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Profile Application";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Previous steps back through the history; Next and Finish validate the current page
        /// first.
        /// </summary>
        private void moveBackButton_Click(object sender, EventArgs e)
        {
            PopPage();
        }

        private void nextButton_Click(object sender, EventArgs e)
        {
            PushPage();
        }

        private void finishButton_Click(object sender, EventArgs e)
        {
            MoveFinish();
        }

        /// <summary>
        /// Any page's completion change can alter which buttons apply, so all three are recomputed.
        /// </summary>
        private void PageCompleteChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        /// <summary>
        /// A project panel selected a different project. Its settings are loaded, or the host's
        /// defaults if no project is selected, and pushed back into all pages.
        /// </summary>
        private void PageSelectionChanged(object sender, EventArgs e)
        {
            IProjectPanel panel = sender as IProjectPanel;
            if (panel != null)
            {
                projectInfo = panel.Project;
                if (projectInfo != null)
                {
                    profilingSettings.Assign(projectInfo.Settings);
                    instanceDataCollectionRules.Assign(projectInfo.InstanceDataCollectionRules);
                }
                else
                {
                    profilingSettings.Assign(TargetApplication.DefaultSettings);
                    instanceDataCollectionRules.Assign(TargetApplication.DefaultInstanceDataCollectionRules);
                }

                ProjectContextChanged();
            }
        }
        #endregion

		#region Controls
		private System.ComponentModel.Container components;
		private System.Windows.Forms.Label wizardBotLine;
		private DevExpress.XtraEditors.SimpleButton moveBackButton;
		private DevExpress.XtraEditors.SimpleButton nextButton;
		private DevExpress.XtraEditors.SimpleButton finishButton;
        private DevExpress.XtraEditors.SimpleButton cancelButton;
		#endregion

		#region Fields
        /// <summary>
        /// The type given to the constructor; it stays Unspecified when the user picks the type on
        /// the chooser page.
        /// </summary>
        private ProfilingType profilingType;
        private s.ApplicationHost profilerApplication;
        private s.ProfileEventSink eventSink;
        /// <summary>
        /// The page currently shown, or null before loading and after finishing.
        /// </summary>
        private ProfilePage activePage;
        private bool running;
        private ProfilerProject projectInfo;
        private ProfileTypePage profileTypePage;
        private ExecutableLaunchPanel executablePage;
        private LaunchPage launchPage;
        private ProcessSelectionPage processPage;
        private ServiceSelectionPage servicePage;
        private SessionOptionsPage sessionOptionsPage;
        private DisposeOptionsPage disposePage;
        private UtilizationPage utilizationPage;
        private DataCollectionPage dataCollectionPage;
        private RealTimePage realTimePage;
        private ResourcePage resourcePage;
        private AttachToProcessPage attachPage;
        private DumpFilePage dumpFilePage;
        private BrowserLaunchPanel browserPage;
        private DefineSilverlightProfilingPage silverlightPage;
        private ThreadTrackingPage threadTrackingPage;
        private AllocationPage allocationPage;
        private InstanceTrackingPage instanceTrackingPage;
        private InstanceOptionsPage instanceOptionsPage;
        private SummaryPage summaryPage;
        /// <summary>
        /// Dialog size after load and scaling, restored whenever a page other than the attach page
        /// is shown.
        /// </summary>
        private Size dialogSize;
        private bool isLocked;
        /// <summary>
        /// Stored settings and rules that pages are filled from. They are changed only by Assign,
        /// so the rule collection handed to the data collection page stays the same object.
        /// </summary>
        private SessionSettings profilingSettings = new SessionSettings();
        private DataCollectionRuleCollection instanceDataCollectionRules =
            new DataCollectionRuleCollection();
        /// <summary>
        /// Holds only the pages that were created, in the order they were added.
        /// </summary>
        private List<ProfilePage> wizardPages = new List<ProfilePage>();
        /// <summary>
        /// Pages left by moving forward, most recent last; PopPage removes from the end.
        /// </summary>
        private ArrayList pageHistory = new ArrayList();
        #endregion
    }
}
