/*
 * Runs a multi-page wizard dialog that collects what to profile and how, then exposes the result
 * through StartInfo and CurrentSettings. The constructor creates only the pages that the startup
 * type and edition call for and registers the non-null ones in m_Pages. OnLoad picks the first
 * page, and GetNextPage chooses each next page from the current page and the choices made so far.
 * MoveNext pushes the page being left onto m_PreviousPages and MovePrevious pops it. Settings are
 * held in m_ProfileSettings and m_DataCollectionRules, loaded from the project or application
 * defaults, pushed into the pages by UpdateSettings, and read back by CurrentSettings.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.NetMemProfiler.Wizards;

using DevExpress.XtraEditors;

namespace App.Profiling.Ui
{
	/// <summary>
	/// Page fields stay null when the constructor skips them, so any member that reaches a page
	/// outside the current startup path sees null there.
	/// </summary>
	public class ProfileApplicationForm : DialogBase
    {
        /// <summary>
        /// Created only for an Unknown startup type; RootFlags, RootText and the root branch of
        /// GetNextPage depend on whether it exists.
        /// </summary>
        internal RootSelectionPage m_RootSelectionPage;
        internal ExecutablePage m_ExecutablePage;
        internal SpecialProcessPage m_SpecialProcessPage;
        internal AspNetLaunchPage m_AspNetLaunchPage;
        internal ServicePage m_ServicePage;
        internal ProfilingLevelPage m_ProfilingLevelPage;
        internal DisposeTrackerPage m_DisposeTrackerPage;
        internal HeapUtilizationPage m_HeapUtilizationPage;
        internal InstanceCollectionPage m_InstanceCollectionPage;
        internal RealTimePage m_RealTimePage;
        internal UnmanagedResourcesPage m_UnmanagedResourcesPage;
        /// <summary>
        /// Created, together with m_AttachInstanceTrackingPage, only in the Premium edition and
        /// only for a KnownProcess or Unknown startup type.
        /// </summary>
        internal GaltaVan.NetMemProfiler.Wizards.AttachToProcessPage m_AttachToProcessPage;
        internal DumpFilePage m_DumpFilePage;
        internal DotNetProgramPage m_DotNetProgramPage;
        internal DefineSilverlightProfilingPage m_SilverlightPage;
        internal AppDomainTrackingPanel m_AppDomainTrackingPanel;
        internal AllocationStacksDialog m_AllocationStacksDialog;
        /// <summary>
        /// Tracking page on the launch route, reached from the profiling level page when the level
        /// is CLRMemoryManagerFull; its TrackingLevel also steers the later allocation, real-time
        /// and heap pages.
        /// </summary>
        internal InstanceTrackingPage2 m_InstanceTrackingPage;
        /// <summary>
        /// Tracking page on the attach route, reached only when attaching through the API;
        /// CurrentSettings reads it only in that case.
        /// </summary>
        internal InstanceTrackingPage m_AttachInstanceTrackingPage;
        internal SummaryPage m_SummaryPage;
        /// <summary>
        /// Active project, or null when there is none; settings are loaded from it when present and
        /// from the application defaults otherwise.
        /// </summary>
        private ProfilerProject m_Project;

		private System.Windows.Forms.Label line1;
		private DevExpress.XtraEditors.SimpleButton m_PrevButton;
		private DevExpress.XtraEditors.SimpleButton m_NextButton;
		private DevExpress.XtraEditors.SimpleButton m_StartCancelButton;
		private DevExpress.XtraEditors.SimpleButton m_Cancel;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private AppServices.ApplicationBase m_Application;
		private AppServices.HelpSystem m_HelpSystem;
        /// <summary>
        /// Null before OnLoad and again after CloseOK, when SetCurrentPage(null) has run the leave
        /// step for the last page.
        /// </summary>
        private WizardPageBase m_CurrentPage;

        /// <summary>
        /// Holds the non-null pages in AddPage order and is used for event wiring, scaling, pushing
        /// settings and disposal; navigation order comes from GetNextPage, not from this list.
        /// </summary>
        private List<WizardPageBase> m_Pages = new List<WizardPageBase> ();
        /// <summary>
        /// Settings the pages are filled from; CurrentSettings starts from its Clone and overlays
        /// values read from the pages.
        /// </summary>
        private SessionSettings m_ProfileSettings = new SessionSettings ();
        private DataCollectionRuleCollection m_DataCollectionRules = new DataCollectionRuleCollection ();
        /// <summary>
        /// Back stack of visited pages: the last entry is the page that Previous returns to.
        /// </summary>
        private ArrayList m_PreviousPages = new ArrayList ();
        /// <summary>
        /// Backing field for IsRunning; UpdateSettings also reads it to add OverrideCreateSnapshots
        /// to the root flags.
        /// </summary>
        private bool m_IsProfiling;
        private ProfilingType m_StartupType;
        /// <summary>
        /// Size restored whenever a page other than the resizable attach page is shown, so that
        /// resizing on that page does not carry over to the others.
        /// </summary>
        private Size m_FormSize;
        /// <summary>
        /// Backing field for NavigationLocked, which cuts the route short after the source pages.
        /// </summary>
        private bool m_NavigationLocked;

		public ProfileApplicationForm ( ProfilingType startupType )
		{
            
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();


            // Kept for the life of the form; EffectiveProfilingType and the parameterless
            // GetNextPage fall back to the root page only when it is Unknown.
            m_StartupType = startupType;


            if ( startupType == ProfilingType.Unknown )
            {
                m_RootSelectionPage = new RootSelectionPage ();
            }
            // Each source page is created for its own startup type and also for Unknown, because
            // the root page can then route to any of them.
            if ( startupType == ProfilingType.Application  || startupType == ProfilingType.Unknown)
            {
                m_ExecutablePage = new ExecutablePage ();
            }
            if ( startupType == ProfilingType.Windows || startupType == ProfilingType.Unknown)
            {
                m_DotNetProgramPage = new DotNetProgramPage ();
            }
            // The three web types share one launch page; EffectiveProfilingType later asks that
            // page which of the three modes applies.
            if ( startupType == ProfilingType.AspNet || startupType == ProfilingType.IisExpress ||
                 startupType == ProfilingType.WebDevServer || startupType == ProfilingType.Unknown )
            {
                m_AspNetLaunchPage = new AspNetLaunchPage ();
            }
            if ( startupType == ProfilingType.Silverlight || startupType == ProfilingType.Unknown )
            {
                m_SilverlightPage = new DefineSilverlightProfilingPage ();
            }
            if ( startupType == ProfilingType.SpecialProcess || startupType == ProfilingType.Unknown )
            {
                m_SpecialProcessPage = new SpecialProcessPage ();
            }
            if ( startupType == ProfilingType.Service || startupType == ProfilingType.Unknown )
            {
                m_ServicePage = new ServicePage ();
            }

            // These settings pages are created for every startup type, which is why UpdateSettings
            // and CurrentSettings use them without null checks.
            m_ProfilingLevelPage = new ProfilingLevelPage ();
            m_DisposeTrackerPage = new DisposeTrackerPage ();
            m_AllocationStacksDialog = new AllocationStacksDialog ();
            m_InstanceTrackingPage = new InstanceTrackingPage2 ();
            m_HeapUtilizationPage = new HeapUtilizationPage ();
            m_InstanceCollectionPage = new InstanceCollectionPage ();
            m_RealTimePage = new RealTimePage ();
            m_SummaryPage = new SummaryPage ();

            // Unmanaged resources, attach, dump and AppDomain pages exist only in the Premium
            // edition; every later use of the unmanaged and AppDomain pages checks for null.
            if ( ProfilerSettings.Edition == ProfilerEdition.Premium )
            {
                m_UnmanagedResourcesPage = new UnmanagedResourcesPage ();
                if ( startupType == ProfilingType.KnownProcess || startupType == ProfilingType.Unknown )
                {
                    m_AttachToProcessPage = new GaltaVan.NetMemProfiler.Wizards.AttachToProcessPage();
                    m_AttachInstanceTrackingPage = new InstanceTrackingPage();
                }
                if ( startupType == ProfilingType.FromDump || startupType == ProfilingType.Unknown )
                {
                    m_DumpFilePage = new DumpFilePage ();
                }
                m_AppDomainTrackingPanel = new AppDomainTrackingPanel ();
            }

            // AddPage drops null arguments, so every page field can be listed here whether or not
            // it was created.
            this.AddPage ( m_RootSelectionPage );
            this.AddPage ( m_ExecutablePage );
            this.AddPage ( m_DotNetProgramPage );
            this.AddPage ( m_SilverlightPage );
            this.AddPage ( m_SpecialProcessPage );
            this.AddPage ( m_AspNetLaunchPage );
            this.AddPage ( m_ServicePage );
            this.AddPage ( m_AttachToProcessPage );
            this.AddPage ( m_DumpFilePage );
            this.AddPage ( m_ProfilingLevelPage );
            this.AddPage ( m_AllocationStacksDialog );
            this.AddPage ( m_InstanceTrackingPage );
            this.AddPage ( m_AttachInstanceTrackingPage );
            this.AddPage ( m_DisposeTrackerPage );
            this.AddPage ( m_HeapUtilizationPage );
            this.AddPage ( m_AppDomainTrackingPanel );
            this.AddPage ( m_InstanceCollectionPage );
            this.AddPage ( m_RealTimePage );
            this.AddPage ( m_UnmanagedResourcesPage );
            this.AddPage ( m_SummaryPage );

            // StatusChanged from any page re-evaluates the buttons; pages that implement
            // IWizardPage can also report a project switch, which reloads settings.
            foreach ( WizardPageBase page in m_Pages )
            {
                page.StatusChanged += new EventHandler (OnPageChanged);

                IWizardPage wizardPage = page as IWizardPage;
                if ( wizardPage != null )
                {
                    wizardPage.SettingsChanged += new EventHandler (OnProjectChanged);
                }

            }
		}

        /// <summary>
        /// Ignores null so that pages skipped in the constructor never enter m_Pages.
        /// </summary>
        private void AddPage(WizardPageBase page)
        {
            if ( page != null )
            {
                m_Pages.Add ( page );
            }
        }

		/// <summary>
		/// Pages that have not been shown are not yet children of the form and would miss the
		/// form's scaling, so they are scaled here by hand; pages already added scale along with
		/// the form.
		/// </summary>
		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			base.ScaleControl(factor, specified);

            if (m_Pages != null)
            {
                foreach (WizardPageBase page in m_Pages)
                {
                    if (page.Parent == null)
                    {
                        page.Scale(factor);
                    }
                }
            }
            // Records the scaled size so that SetCurrentPage restores the scaled size rather than
            // the designer size.
            m_FormSize = Size;
		}

        /// <summary>
        /// With no current page yet, GetNextPage picks the first page from the startup type; for
        /// example Service starts on the service page and Unknown starts on the root page.
        /// </summary>
        protected override void OnLoad (EventArgs e)
        {
            base.OnLoad (e);
           
            m_FormSize = Size; 

            WizardPageBase firstPage = GetNextPage ();
            SetCurrentPage ( firstPage );
            SetNextPageStatus ();
        }

        /// <summary>
        /// Setting a new value relabels the start button ("Finish" while profiling, "Start"
        /// otherwise) and sets SuppressAutoSelect on every page that implements IWizardPage;
        /// setting the same value again does nothing.
        /// </summary>
        public bool IsRunning
        {
            get 
            { 
                return m_IsProfiling; 
            }
            set
            {
                if ( value != m_IsProfiling )
                {
                    m_IsProfiling = value;

                    m_StartCancelButton.Text = m_IsProfiling ? "Finish" : "Start";
                    
                    foreach (WizardPageBase page in m_Pages )
                    {
                        IWizardPage wizardPage = page as IWizardPage;

                        if ( wizardPage != null )
                        {
                                wizardPage.SuppressAutoSelect = m_IsProfiling;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Without a root page the getter returns the default flags and the setter does nothing, so
        /// the |= calls in UpdateSettings have no effect for a fixed startup type.
        /// </summary>
        internal AppServices.ProfilerFlags RootFlags 
        {
            get 
            { 
                if ( m_RootSelectionPage == null )
                    return default(AppServices.ProfilerFlags);
                else 
                    return m_RootSelectionPage.Flags; 
            }
            set
            {
                if ( m_RootSelectionPage != null )
                    m_RootSelectionPage.Flags = value; 
            }
        }

        /// <summary>
        /// Returns an empty string and ignores writes when there is no root page.
        /// </summary>
        internal string RootText
        {
            get 
            { 
                if ( m_RootSelectionPage == null )
                    return "";
                else 
                    return m_RootSelectionPage.Caption; 
            }
            set 
            {
                if ( m_RootSelectionPage != null )
                    m_RootSelectionPage.Caption = value; 
            }
        }   

        /// <summary>
        /// Forwards to the dump file page, which exists only in Premium for a FromDump or Unknown
        /// startup type; the same holds for ShowDumpDetails and HasDumpFile.
        /// </summary>
        public bool UseDumpFileOnly
        {
            get 
            {
                return m_DumpFilePage.UseDumpFileOnly;
            }
            set
            {
                 m_DumpFilePage.UseDumpFileOnly = value;
            }
        }

        public bool ShowDumpDetails
        {
            get 
            {
                return m_DumpFilePage.ShowDumpDetails;
            }
            set
            {
                 m_DumpFilePage.ShowDumpDetails = value;
            }
        }

        public bool HasDumpFile
        {
            get 
            {
                return m_DumpFilePage.HasDumpFile;
            }
        }

        /// <summary>
        /// Set by the Application setter and by OnProjectChanged; may be null.
        /// </summary>
        public ProfilerProject CurrentProject
        {
            get 
            {
                return m_Project;
            }
        }

        /// <summary>
        /// The type of profiling.
        /// </summary>
        public ProfilingType EffectiveProfilingType
        {
            // Resolves the startup type first through the root page and then, for web types,
            // through the launch page; for example an Unknown startup, with AspNet chosen on the
            // root page and IisExpress as the launch page mode, yields IisExpress.
            get 
            {     
                ProfilingType runType = m_StartupType;
                
                if ( runType == ProfilingType.Unknown )
                {
                    runType = m_RootSelectionPage.ProfilingType;
                }

                if (( runType == ProfilingType.AspNet )||
                    ( runType == ProfilingType.WebDevServer )||
                    ( runType == ProfilingType.IisExpress ))
                {
                    runType = m_AspNetLaunchPage.ProfilingMode;
                }

                return runType;
            }
        }


        /// <summary>
        /// Builds a fresh start description on each read and returns null when the chosen source
        /// lacks its required input, such as an empty program path or process id 0; CanGoNext
        /// relies on that null to disable Next on source pages.
        /// </summary>
        public ProfileProcessStartInfo StartInfo
        {
            get
            {

                ProfileProcessStartInfo info = new ProfileProcessStartInfo();


                ProfilingType runType = this.EffectiveProfilingType;
                info.ProfilingType = runType;

                switch (runType)
                {
                    case ProfilingType.Application:
                        {
                            // An empty path means nothing has been entered yet; returning null
                            // keeps the wizard from moving past this page.
                            if ( m_ExecutablePage.ProgramPath.Length == 0  )
                                return null;
                            info.ProgramPath = m_ExecutablePage.ProgramPath;
                            info.ProgramArguments = m_ExecutablePage.Arguments;
                            info.WorkingDirectory = m_ExecutablePage.WorkingDirectory;
                        }
                        break;
                    case ProfilingType.Windows:
                        {
                            if ( m_DotNetProgramPage.ProgramPath.Length == 0  )
                                return null;
                            info.ProgramPath = m_DotNetProgramPage.ProgramPath;
                        }
                        break;
                    case ProfilingType.Silverlight:
                        // Silverlight and the special process type hand back the page's own start
                        // info, so the ProfilingType set above is not applied to it here.
                        return m_SilverlightPage.CreateStartInfo();
                    case ProfilingType.SpecialProcess:
                        return m_SpecialProcessPage.CreateStartInfo();
                    case ProfilingType.AspNet:
                    case ProfilingType.WebDevServer:
                    case ProfilingType.IisExpress:
                        {
                            // The web launch page supplies every field; no emptiness check happens
                            // in this method.
                            info.Assign (m_AspNetLaunchPage.StartInfo);
                        }
                        break;
                    case ProfilingType.KnownProcess:
                        {
                            // Process id 0 stands for no process selected.
                            if ( m_AttachToProcessPage.ProcessId == 0 )
                                return null;

                            info.ProcessId = m_AttachToProcessPage.ProcessId;
                            info.ProcessName = m_AttachToProcessPage.ProcessName;
                            info.AttachRuntimeVersion = m_AttachToProcessPage.AttachRuntimeVersion;

                            AttachUISettings attachSettings = m_AttachToProcessPage.Settings;
                            
                            // Attach through the profiling API when the page says so, otherwise
                            // through a memory dump of the running process.
                            info.AttachType = attachSettings.AttachUsingAPI ? AttachType.API : AttachType.DumpFile;

                            info.UseDumpFile = attachSettings.UseMemoryDump;
                        }
                        break;
                    case ProfilingType.FromDump:
                        {
                            if ( m_DumpFilePage.DumpFile.Length == 0 )
                                return null;
                            info.ProgramPath = m_DumpFilePage.DumpFile;
                            info.UseDumpFile = true;
                        }
                        break;
                    case ProfilingType.Service:
                        {
                            if ( m_ServicePage.ServiceName.Length == 0 )
                                return null;
                            info.ServiceName = m_ServicePage.ServiceName;
                        }
                        break;
                    // None yields an info that has only ProfilingType set, which lets the
                    // settings-only flow pass.
                    case ProfilingType.None:
                        break;
                    default:
                        return null;
                }

                return info;
            }
        }

        /// <summary>
        /// Assigning a different application reloads the active project and then the settings and
        /// rules, from the project when there is one or from the application defaults otherwise;
        /// assigning null leaves the held settings as they were but still pushes them to the pages.
        /// </summary>
        public AppServices.ApplicationBase Application 
        {
            get
            {
                return m_Application;
            }
            set
            {
                if ( m_Application != value )
                {
                    m_Application = value;

                    if ( m_Application != null )
                    {
                        m_Project = m_Application.GetActiveProject ();
                    }
                    else
                    {
                        m_Project = null;
                    }

                    if (m_Project != null)
                    {
                        m_ProfileSettings.Assign (m_Project.Settings);
                        m_DataCollectionRules.Assign(m_Project.InstanceDataCollectionRules);
                    }
                    else if (m_Application != null )
                    {
                        m_ProfileSettings.Assign (m_Application.DefaultSettings);
                        m_DataCollectionRules.Assign(m_Application.DefaultInstanceDataCollectionRules);
                    }
                    UpdateSettings ();
                }
            }
        }

        /// <summary>
        /// Hands the same help object to each settings page under that page's own property name;
        /// the unmanaged resources page exists only in Premium, hence the null check.
        /// </summary>
        public AppServices.HelpSystem ProfilerHost
        {
            get
            {
                return m_HelpSystem;
            }
            set
            {
                if ( m_HelpSystem != value )
                {
                    m_HelpSystem = value;

                    m_ProfilingLevelPage.Target = value;
                    m_DisposeTrackerPage.HelpService = value;
                    m_HeapUtilizationPage.Session = value;
                    m_InstanceCollectionPage.Session = value;
                    m_RealTimePage.Help = value;

                    if ( m_UnmanagedResourcesPage != null )
                    {
                        m_UnmanagedResourcesPage.Help = value;
                    }
                }
            }
        }
        
        /// <summary>
        /// Pushes the held settings into the page controls; runs after the application or project
        /// changes and after the summary page returns edited values.
        /// </summary>
        private void UpdateSettings ()
        {
            foreach (WizardPageBase page in m_Pages )
            {
                IWizardPage wizardPage = page as IWizardPage ;

                if ( wizardPage != null )
                {
                    wizardPage.Config = m_Application;
                    wizardPage.Project = m_Project;

                }
            }

            m_ProfilingLevelPage.Level = m_ProfileSettings.ProfilingLevel;

            // The |= only ever adds flags and never clears them, so the root flags may carry bits
            // from an earlier call.
            if ( (m_Application != null) && ( m_Application.CanCreateView ) )
            {
                RootFlags |= AppServices.ProfilerFlags.IncludeHandleTrends;
            }

        
            if ( this.IsRunning )
            {
                RootFlags |= AppServices.ProfilerFlags.OverrideCreateSnapshots;
            }

            // The launch-route and attach-route tracking pages both start from the same stored
            // tracking level.
            m_InstanceTrackingPage.TrackingLevel = m_ProfileSettings.InstanceTracking;

            if (m_AttachInstanceTrackingPage != null )
            {
                m_AttachInstanceTrackingPage.TrackingLevel = m_ProfileSettings.InstanceTracking;
            }

            if (m_AppDomainTrackingPanel != null )
            {
                m_AppDomainTrackingPanel.TrackingMode = m_ProfileSettings.AppDomainThreadTracking;
            }

            m_AllocationStacksDialog.CollectStacks = m_ProfileSettings.EnableAllocationCallStacks;

            m_DisposeTrackerPage.DisposeTrackerEnabled = m_ProfileSettings.EnableDisposeTracker;
            m_HeapUtilizationPage.TrackingEnabled = m_ProfileSettings.TrackHeapUtilization;

            m_RealTimePage.RealTimeEnabled = m_ProfileSettings.CollectRealTime;

            if (m_UnmanagedResourcesPage != null )
            {
                m_UnmanagedResourcesPage.UnmanagedTrackerEnabled = m_ProfileSettings.EnableResourceTracker;
            }

            // Passes the held rule collection itself, not a clone, so edits on the instance
            // collection page act on m_DataCollectionRules directly.
            m_InstanceCollectionPage.CollectionRules = m_DataCollectionRules;
        }
        
        /// <summary>
        /// Combines the stored settings with what the pages currently show. For example, a
        /// KnownProcess attach through the API turns off call stacks, dispose tracking, heap
        /// utilization, real time, AppDomain tracking and resource tracking, and takes instance
        /// tracking from the attach tracking page.
        /// </summary>
        public SessionSettings CurrentSettings
        {
            get
            {
                SessionSettings settings = m_ProfileSettings.Clone ();
                ProfilingType profilingType = EffectiveProfilingType;

                // Attach and dump sessions turn off every launch-time option here, whatever the
                // stored settings say.
                if ( ( profilingType == ProfilingType.KnownProcess )||
                     ( profilingType == ProfilingType.FromDump ) )
                {           
                    settings.EnableAllocationCallStacks = false;
                    settings.EnableDisposeTracker = false;
                    settings.TrackHeapUtilization = false;
                    settings.CollectRealTime = false;
                    settings.AppDomainThreadTracking = AppDomainThreadTracking.Disabled;
                    settings.EnableResourceTracker = false;

                    // Only a dump session that has a dump page takes the instance address option
                    // from the user; attach always sets it false.
                    settings.IncludeInstanceAddress = (profilingType == ProfilingType.FromDump && m_DumpFilePage != null) ? m_DumpFilePage.IncludeInstanceAddress : false;

                    if ( (profilingType == ProfilingType.KnownProcess) && m_AttachToProcessPage.Settings.AttachUsingAPI )
                    {
                        settings.InstanceTracking = m_AttachInstanceTrackingPage.TrackingLevel;
                    }
                    else
                    {
                        // A dump attach and a dump file session both end up with no instance
                        // tracking.
                        settings.InstanceTracking = InstanceTracking.None;
                    }
                }
                else
                {
                    // Below the full level only the level is taken from the pages; call stacks,
                    // tracking, dispose, heap and real-time options keep their stored values,
                    // since those pages lie on the full-level route only.
                    if ( m_ProfilingLevelPage.Level != ProfilingLevel.CLRMemoryManagerFull )
                    {
                        settings.ProfilingLevel = m_ProfilingLevelPage.Level;
                    }
                    else
                    {
                        settings.ProfilingLevel = m_ProfilingLevelPage.Level;
                        settings.EnableAllocationCallStacks = m_AllocationStacksDialog.CollectStacks;
                        settings.InstanceTracking = m_InstanceTrackingPage.TrackingLevel;
                        settings.EnableDisposeTracker = m_DisposeTrackerPage.DisposeTrackerEnabled;
                        settings.TrackHeapUtilization = m_HeapUtilizationPage.TrackingEnabled;
                        settings.CollectRealTime = m_RealTimePage.RealTimeEnabled;
                    }
                    
                    // Outside Premium these pages are absent and the stored values are kept.
                    if ( m_AppDomainTrackingPanel != null )
                    {
                        settings.AppDomainThreadTracking = m_AppDomainTrackingPanel.TrackingMode;
                    }

                    if ( m_UnmanagedResourcesPage != null )
                    {
                        settings.EnableResourceTracker = m_UnmanagedResourcesPage.UnmanagedTrackerEnabled;
                    }
                }
                return settings;
            }
        }

        /// <summary>
        /// A null argument leaves the matching held value as it was; UpdateSettings runs in every
        /// case so the pages reflect the result.
        /// </summary>
        private void UpdateFromSettings( SessionSettings settings, DataCollectionRuleCollection dataCollectionRules )
        {
            if (settings != null)
            {
                m_ProfileSettings.Assign(settings);
            }

            if ( dataCollectionRules != null )
            {
                m_DataCollectionRules.Assign(dataCollectionRules);
            }

            UpdateSettings ();
        }
        
        public DataCollectionRuleCollection DataCollectionRules
        {
            get
            {
                return m_DataCollectionRules;
            }
        }

        /// <summary>
        /// Order matters here: the old page is hidden and its leave step runs before the switch, a
        /// page joins Controls on its first display only, and EnterPage runs before Visible so the
        /// summary is filled before it appears. Setting the same page again does nothing.
        /// </summary>
        private void SetCurrentPage ( WizardPageBase page )
        {
            if ( page != m_CurrentPage )
            {
                if ( m_CurrentPage != null )
                {
                    m_CurrentPage.Visible = false;
                    LeavePage ( m_CurrentPage );
                }

                m_CurrentPage = page;

                if ( m_CurrentPage != null )
                {                
                    if (m_CurrentPage.Parent != this)
                    {
                        Controls.Add(m_CurrentPage);
                    }
  
                    EnterPage ( m_CurrentPage );

                    m_CurrentPage.Visible = true;
                }

                // Only the attach page makes the dialog resizable and fills the client area; every
                // other page restores the fixed border and the size saved in m_FormSize.
                if ( ( m_CurrentPage != null ) && ( m_CurrentPage == m_AttachToProcessPage ) )
                {
                    FormBorderStyle = FormBorderStyle.Sizable;
                    SizeGripStyle = SizeGripStyle.Show;
                    m_CurrentPage.Dock = DockStyle.Fill;
                }
                else
                {
                    FormBorderStyle = FormBorderStyle.Fixed3D;
                    SizeGripStyle = SizeGripStyle.Hide;

                    Size = m_FormSize;
                }
                // Button states depend on the new current page, so they are recomputed on every
                // switch.
                SetNextPageStatus ();
            }
        }

        /// <summary>
        /// Leaving the summary page, by Next, Previous or CloseOK, feeds its possibly edited
        /// settings and rules back in, so later pages and CurrentSettings see them.
        /// </summary>
        private void LeavePage ( WizardPageBase page )
        {
            if ( page == m_SummaryPage )
            {
                UpdateFromSettings ( m_SummaryPage.Settings, m_SummaryPage.DataCollectionRules );
            }
        }

        /// <summary>
        /// The summary gets the combined CurrentSettings and a Clone of the rules, so edits stay on
        /// the summary until LeavePage takes them back.
        /// </summary>
        private void EnterPage ( WizardPageBase page )
        {
            if ( page == m_SummaryPage )
            {
                SessionSettings settings = this.CurrentSettings;
                DataCollectionRuleCollection rules = this.DataCollectionRules.Clone ();
                m_SummaryPage.SetSettings ( settings, rules );
            }
        }

        /// <summary>
        /// Raised through SettingsChanged when a page switches project; the settings are reloaded
        /// from the new project or from the application defaults, then pushed to every page.
        /// </summary>
        private void OnProjectChanged (object sender, EventArgs e)
        {
            IWizardPage wizardPage = sender as IWizardPage ;

            if ( wizardPage != null )
            {
                m_Project = wizardPage.Project;

                if ( m_Project != null )
                {
                    m_ProfileSettings.Assign ( m_Project.Settings );
                    m_DataCollectionRules.Assign ( m_Project.InstanceDataCollectionRules );
                }
                else
                {
                    m_ProfileSettings.Assign ( Application.DefaultSettings );
                    m_DataCollectionRules.Assign ( Application.DefaultInstanceDataCollectionRules );
                }

                UpdateSettings ();       
            }
        }

        /// <summary>
        /// Routes from a given page to the next one, or returns null at the end of the route. On
        /// the launch route at full level with AllocationTimes tracking the order is level,
        /// instance tracking, allocation stacks, dispose tracker, real time, heap utilization,
        /// AppDomain panel, unmanaged resources, instance collection and summary; Premium-only
        /// pages drop out when absent.
        /// </summary>
        private WizardPageBase GetNextPage( WizardPageBase page )
        {
            if ( page == m_RootSelectionPage )
            {
                switch ( m_RootSelectionPage.ProfilingType )
                {
                    case ProfilingType.Application:
                        return m_ExecutablePage;
                    case ProfilingType.Windows:
                        return m_DotNetProgramPage;
                    case ProfilingType.Silverlight:
                        return m_SilverlightPage;
                    case ProfilingType.SpecialProcess:
                        return m_SpecialProcessPage;
                    case ProfilingType.AspNet:
                    case ProfilingType.WebDevServer:
                    case ProfilingType.IisExpress:
                        return m_AspNetLaunchPage;
                    case ProfilingType.Service:
                        return m_ServicePage;
                    case ProfilingType.KnownProcess:
                        return m_AttachToProcessPage;
                    case ProfilingType.FromDump:
                        return m_DumpFilePage;
                    // None or Unknown on the root page skips the source pages and goes straight to
                    // the settings, unless navigation is locked.
                    case ProfilingType.None:
                    case ProfilingType.Unknown:
                        if ( NavigationLocked )
                        {
                            return null;
                        }
                        return m_ProfilingLevelPage;
                    default:
                        return null;
                }
            }
            else if ( ( page == m_ExecutablePage ) ||
                      ( page == m_AspNetLaunchPage ) ||
                      ( page == m_ServicePage ) ||
                      ( page == m_SpecialProcessPage ) ||
                      ( page == m_DotNetProgramPage ) ||
                      ( page == m_SilverlightPage ) )
            {
                // A locked wizard ends on the source page, which CanFinish then allows to finish.
                if ( NavigationLocked )
                {
                    return null;
                }
                return m_ProfilingLevelPage;
            }
            else if ( page == m_AttachToProcessPage )
            {
                // An API attach shows the attach tracking page first; a dump-based attach goes
                // straight to instance collection.
                if ( m_AttachToProcessPage.Settings.AttachUsingAPI )
                {
                    return m_AttachInstanceTrackingPage;
                }
                return m_InstanceCollectionPage;
            }
            else if ( page == m_DumpFilePage )
            {
                return m_InstanceCollectionPage;
            }
            else if ( page == m_ProfilingLevelPage )
            {
                // Only the full level opens the detailed chain; lower levels jump to the AppDomain
                // panel, the unmanaged page or instance collection.
                if ( m_ProfilingLevelPage.Level == ProfilingLevel.CLRMemoryManagerFull )
                {
                    return m_InstanceTrackingPage;
                }
                // The comparison relies on the declared order of the ProfilingLevel values: levels
                // at or above CLRMemoryManagerLite see the AppDomain panel when it exists.
                if ( m_AppDomainTrackingPanel != null && m_ProfilingLevelPage.Level >= ProfilingLevel.CLRMemoryManagerLite )
                {
                    return m_AppDomainTrackingPanel;
                }
                // Silverlight sessions never see the unmanaged resources page.
                if ( m_UnmanagedResourcesPage != null && EffectiveProfilingType != ProfilingType.Silverlight )
                {
                    return m_UnmanagedResourcesPage;
                }
                return m_InstanceCollectionPage;
            }
            else if ( page == m_InstanceTrackingPage )
            {
                return m_AllocationStacksDialog;
            }
            else if ( page == m_AttachInstanceTrackingPage )
            {
                return m_InstanceCollectionPage;
            }
            else if ( page == m_AllocationStacksDialog )
            {
                // The dispose tracker page is shown only for AllocationTimes tracking; otherwise
                // the route skips to real time.
                if ( m_InstanceTrackingPage.TrackingLevel == InstanceTracking.AllocationTimes )
                {
                    return m_DisposeTrackerPage;
                }
                return m_RealTimePage;
            }
            else if ( page == m_DisposeTrackerPage )
            {
                return m_RealTimePage;
            }
            else if ( page == m_RealTimePage )
            {
                if ( m_InstanceTrackingPage.TrackingLevel == InstanceTracking.AllocationTimes )
                {
                    return m_HeapUtilizationPage;
                }
                // Without AllocationTimes the heap page is skipped by asking what would follow it,
                // which also skips the AppDomain panel, since that check needs AllocationTimes
                // too.
                return GetNextPage ( m_HeapUtilizationPage );
            }
            else if ( page == m_HeapUtilizationPage )
            {
                if ( m_AppDomainTrackingPanel != null && m_InstanceTrackingPage.TrackingLevel == InstanceTracking.AllocationTimes )
                {
                    return m_AppDomainTrackingPanel;
                }
                if ( m_UnmanagedResourcesPage != null && EffectiveProfilingType != ProfilingType.Silverlight )
                {
                    return m_UnmanagedResourcesPage;
                }
                return m_InstanceCollectionPage;
            }
            else if ( page == m_AppDomainTrackingPanel )
            {
                if ( m_UnmanagedResourcesPage != null )
                {
                    return m_UnmanagedResourcesPage;
                }
                return m_InstanceCollectionPage;
            }
            else if ( page == m_UnmanagedResourcesPage )
            {
                return m_InstanceCollectionPage;
            }
            else if ( page == m_InstanceCollectionPage )
            {
                // Attach and dump sessions end at instance collection without a summary, so Next
                // is disabled there and CanFinish enables Start.
                if ( EffectiveProfilingType == ProfilingType.KnownProcess || EffectiveProfilingType == ProfilingType.FromDump )
                {
                    return null;
                }
                return m_SummaryPage;
            }
            
            return null;
        }

        /// <summary>
        /// With no current page, picks the first page from the startup type; after that, continues
        /// from the current page.
        /// </summary>
        private WizardPageBase GetNextPage()
        {                 
            if ( m_CurrentPage == null )
            {
                switch ( m_StartupType )
                {
                    case ProfilingType.Application:
                        return m_ExecutablePage;
                    case ProfilingType.Windows:
                        return m_DotNetProgramPage;
                    case ProfilingType.Silverlight:
                        return m_SilverlightPage;
                    case ProfilingType.SpecialProcess:
                        return m_SpecialProcessPage;
                    case ProfilingType.AspNet:
                    case ProfilingType.WebDevServer:
                    case ProfilingType.IisExpress:
                        return m_AspNetLaunchPage;
                    case ProfilingType.Service:
                        return m_ServicePage;
                    case ProfilingType.KnownProcess:
                        return m_AttachToProcessPage;
                    case ProfilingType.FromDump:
                        return m_DumpFilePage;
                    case ProfilingType.None:
                    // DefaultSettings and None start directly on the settings pages, with no
                    // source page.
                    case ProfilingType.DefaultSettings:
                        return m_ProfilingLevelPage;
                    case ProfilingType.Unknown:
                        return m_RootSelectionPage;
                    default:
                        return null;
                }
            }
            return GetNextPage ( m_CurrentPage );
        }

        /// <summary>
        /// On the root page Start is enabled only for None. On a source page it is enabled only
        /// when navigation is locked or Next is possible; on any other page it is always enabled.
        /// </summary>
        private bool CanFinish
        {
            get 
            {              
                if ( m_CurrentPage == m_RootSelectionPage )
                {
                    return ( EffectiveProfilingType == ProfilingType.None );
                }

                return ( ( m_CurrentPage != m_ExecutablePage ) &&
                         ( m_CurrentPage != m_DotNetProgramPage ) &&
                         ( m_CurrentPage != m_AspNetLaunchPage ) &&
                         ( m_CurrentPage != m_SpecialProcessPage ) &&
                         ( m_CurrentPage != m_AttachToProcessPage ) &&
                         ( m_CurrentPage != m_DumpFilePage ) &&
                         ( m_CurrentPage != m_ServicePage ) &&
                         ( m_CurrentPage != m_SilverlightPage ) ) ||
                       NavigationLocked || CanGoNext;
            }
        }

        /// <summary>
        /// Next needs a following page and, on a source page, a complete StartInfo; every other
        /// page allows Next whenever a following page exists.
        /// </summary>
        private bool CanGoNext
        {
            get
            {
                if ( GetNextPage () == null )
                {
                    return false;
                }

                if ( ( m_CurrentPage == m_ExecutablePage ) ||
                     ( m_CurrentPage == m_AspNetLaunchPage ) ||
                     ( m_CurrentPage == m_AttachToProcessPage ) ||
                     ( m_CurrentPage == m_DumpFilePage ) ||
                     ( m_CurrentPage == m_ServicePage ) ||
                     ( m_CurrentPage == m_DotNetProgramPage ) ||
                     ( m_CurrentPage == m_SilverlightPage ) )
                {
                    ProfileProcessStartInfo info = StartInfo;
                    return info != null;
                }

                return true;
            }
        }

        private void SetNextPageStatus()
        {
            if ( m_CurrentPage != null )
            {
                bool canGoNext = CanGoNext;

                // Moves focus to the start button before Next is disabled, so focus does not stay
                // on a disabled button.
                if ( !canGoNext && m_NextButton.Focused )
                {
                    m_StartCancelButton.Focus ();
                }

                m_NextButton.Enabled = CanGoNext;
            }

            bool hasPrevious = m_PreviousPages.Count > 0;

            // Likewise moves focus from Previous to Next when Previous is about to be disabled and
            // Next is available.
            if ( !hasPrevious && ( m_PrevButton.Focused ) && ( m_NextButton.Enabled ) )
            {
                m_NextButton.Focus ();
            }
            m_PrevButton.Enabled = hasPrevious;

            m_StartCancelButton.Enabled = CanFinish;
        }

        /// <summary>
        /// Validates the data of the page before continuing.
        /// </summary>
        /// <returns>true if the data was valid.</returns>
		private bool ValidatePage ( )
		{
			// With no page shown there is nothing to check.
			if ( m_CurrentPage == null )
			{
				return true;
			}

			return m_CurrentPage.ValidateControls ( true );
		}

        /// <summary>
        /// Moves only when the current page validates and a next page exists; the page being left
        /// is pushed only in that case, so the back stack never holds a page that was not left.
        /// </summary>
        private void MoveNext()
        {
            if ( ValidatePage () )
            {
                
                WizardPageBase page = GetNextPage ( );
                
                if ( page != null )
                {
                    this.m_PreviousPages.Add ( m_CurrentPage );
                    SetCurrentPage ( page );

                }
            }
        }

        /// <summary>
        /// Pops the last visited page without validating the current one, so going back always
        /// works even with invalid input.
        /// </summary>
        private void MovePrevious()
        {
            if ( m_PreviousPages.Count > 0 )
            {
                WizardPageBase page = (WizardPageBase) m_PreviousPages [ m_PreviousPages.Count - 1] ;
                m_PreviousPages.RemoveAt (  m_PreviousPages.Count - 1 );
                SetCurrentPage ( page );
            }
        }

		/// <summary>
		/// Clearing the current page runs the leave step, which folds summary edits back in, before
		/// DialogResult closes the dialog.
		/// </summary>
		private void CloseOK()
		{
			if ( ValidatePage () )
			{
                 SetCurrentPage ( null );
				DialogResult = DialogResult.OK;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}

                // Pages never shown are not in Controls, so the form's own disposal would not
                // reach them; each registered page is disposed here.
                foreach ( WizardPageBase page in m_Pages )
                {
                    page.Dispose ();
                }
			}

			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.line1 = new System.Windows.Forms.Label();
            this.m_PrevButton = new DevExpress.XtraEditors.SimpleButton();
            this.m_NextButton = new DevExpress.XtraEditors.SimpleButton();
            this.m_StartCancelButton = new DevExpress.XtraEditors.SimpleButton();
            this.m_Cancel = new DevExpress.XtraEditors.SimpleButton();
            this.SuspendLayout();
            // 
            // line1
            // 
            this.line1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.line1.BackColor = System.Drawing.SystemColors.Window;
            this.line1.Location = new System.Drawing.Point(0, 372);
            this.line1.Name = "line1";
            this.line1.Size = new System.Drawing.Size(512, 1);
            this.line1.TabIndex = 0;
            // 
            // m_PrevButton
            // 
            this.m_PrevButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_PrevButton.Enabled = false;
            this.m_PrevButton.Location = new System.Drawing.Point(188, 384);
            this.m_PrevButton.Name = "m_PrevButton";
            this.m_PrevButton.Size = new System.Drawing.Size(75, 23);
            this.m_PrevButton.TabIndex = 2;
            this.m_PrevButton.Text = "< Previous";
            this.m_PrevButton.Click += new System.EventHandler(this.OnPrev);
            // 
            // m_NextButton
            // 
            this.m_NextButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_NextButton.Location = new System.Drawing.Point(264, 384);
            this.m_NextButton.Name = "m_NextButton";
            this.m_NextButton.Size = new System.Drawing.Size(75, 23);
            this.m_NextButton.TabIndex = 3;
            this.m_NextButton.Text = "Next >";
            this.m_NextButton.Click += new System.EventHandler(this.OnNext);
            // 
            // m_StartCancelButton
            // 
            this.m_StartCancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_StartCancelButton.Location = new System.Drawing.Point(346, 384);
            this.m_StartCancelButton.Name = "m_StartCancelButton";
            this.m_StartCancelButton.Size = new System.Drawing.Size(75, 23);
            this.m_StartCancelButton.TabIndex = 0;
            this.m_StartCancelButton.Text = "Start";
            this.m_StartCancelButton.Click += new System.EventHandler(this.On_CloseOK);
            // 
            // m_Cancel
            // 
            this.m_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_Cancel.Location = new System.Drawing.Point(426, 384);
            this.m_Cancel.Name = "m_Cancel";
            this.m_Cancel.Size = new System.Drawing.Size(75, 23);
            this.m_Cancel.TabIndex = 1;
            this.m_Cancel.Text = "Cancel";
            // 
            // ProfileApplicationForm
            // 
            this.AcceptButton = this.m_StartCancelButton;
            this.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.Appearance.Options.UseBackColor = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_Cancel;
            this.ClientSize = new System.Drawing.Size(512, 416);
            this.Controls.Add(this.m_Cancel);
            this.Controls.Add(this.m_StartCancelButton);
            this.Controls.Add(this.m_NextButton);
            this.Controls.Add(this.m_PrevButton);
            this.Controls.Add(this.line1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProfileApplicationForm";
            this.Padding = new System.Windows.Forms.Padding(0, 0, 0, 48);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Profile Application";
            this.Load += new System.EventHandler(this.ProfileApplicationForm_Load);
            this.ResumeLayout(false);

        }
		#endregion

        private void ProfileApplicationForm_Load(object sender, EventArgs e)
        {

        }

        private void OnPrev(object sender, System.EventArgs e)
        {
            MovePrevious();
        }

        private void OnNext(object sender, System.EventArgs e)
        {
            MoveNext();
        }

        private void On_CloseOK(object sender, System.EventArgs e)
        {
            CloseOK();
        }

        /// <summary>
        /// Fired by any page's StatusChanged, so button states follow the user's edits.
        /// </summary>
        private void OnPageChanged(object sender, System.EventArgs e)
        {
            SetNextPageStatus();
        }

        /// <summary>
        /// When true, the root page (for None or Unknown) and the source pages have no next page,
        /// and Start becomes available on the source pages.
        /// </summary>
        public bool NavigationLocked
        {
            get { return m_NavigationLocked; }
            set { m_NavigationLocked = value; }
        }
	}
}
