/*
 * Runs a profiling-setup wizard. It builds page view models for the chosen start type, wires them
 * into a dialog view model, and routes the Next, Previous and Finish commands through a page-flow
 * graph. Settings live in working copies that are loaded from the application's active project or
 * its defaults. UpdateSettingsPages pushes them into the pages, and the Settings property reads
 * page values back per profiling type. The summary page gets clones when it is entered, and its
 * edits are assigned back when it is left. Start shows the first page, and Previous pops a stack
 * of visited pages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using GaltaVan.NetMemProfiler.Wizards.ViewModels;
using GaltaVan.Profiler.Settings;
using GaltaVan.Profiler;
using GaltaVan.Profiler.RealTime.Presenters;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using GaltaVan.Profiler.Remote.Client;
using System.Windows;
using GaltaVan.Profiler.Remote;
using GaltaVan.Profiler.Memory;
using GaltaVan.Collections;
using RemoteAgentConnectionInfo = GaltaVan.NetMemProfiler.Core.Serialization.RemoteAgentConnectionInfo;

namespace GaltaVan.NetMemProfiler.Wizards.Presenters
{
	/// <summary>
	/// Owns the page view models it creates, and Dispose disposes every page that was added.
	/// </summary>
	public class ProfilerWizardPresenter : IDisposable
	{
		/// <summary>
		/// Working copy of the session settings, overwritten through Assign from the project, the
		/// defaults or the summary page. The Settings property hands out an adjusted clone rather
		/// than this object.
		/// </summary>
		GaltaVan.Profiler.SessionSettings m_settings = new GaltaVan.Profiler.SessionSettings();

		/// <summary>
		/// Working rules, loaded by Assign. The data-collection page and the DataCollectionRules
		/// property receive this same instance, not a clone.
		/// </summary>
		DataCollectionRuleCollection m_dataCollectionRules = new DataCollectionRuleCollection( true );

		/// <summary>
		/// Loaded from the project or the application defaults in the Application setter, cloned
		/// for the summary page, and reassigned from it on leave.
		/// </summary>
		public RealTimeLayoutsStorage RealTimeLayouts { get; } = new RealTimeLayoutsStorage();

		/// <summary>
		/// Stack of pages left through Next. Previous pops the last entry, and a non-empty stack
		/// enables the Previous button.
		/// </summary>
		private List<WizardPageViewModel> shownPages = new List<WizardPageViewModel>();
		/// <summary>
		/// Non-null pages in AddPage order. A page's index here is what goes into
		/// SelectedPageIndex.
		/// </summary>
		private ObservableCollection<WizardPageViewModel> pages = new ObservableCollection<WizardPageViewModel>();

		/// <summary>
		/// Fixed at construction. It decides which target pages exist and which page comes first,
		/// and it is the resolved type unless it is None.
		/// </summary>
		private ProfilingType m_initialProfilingType;
		private IHelpProvider m_helpProvider;
		
		/// <summary>
		/// Only the target pages needed for initialProfilingType are created; None creates
		/// all of them. Pages not created stay null, and every page-flow branch must handle that.
		/// </summary>
		public ProfilerWizardPresenter( ProfilerApplicationCore application, ProfilingType initialProfilingType)
		{
			// Must come first, because UpdateFinishText and AddPage write into the view model. At
			// this point m_isProject is false, so the label starts as "Start".
			viewModel = ViewModelSource.Create<ProfilerWizardViewModel>();
			UpdateFinishText();

			m_initialProfilingType = initialProfilingType;

			Caption = GetDefaultCaptionName( initialProfilingType );

			// The type selection page exists only for None. Otherwise it stays null, and
			// AllowedProfilingTypes and SelectProcessTypeLabel become no-ops.
			if ( initialProfilingType == ProfilingType.None )
			{
				selectProfilingTypePage = ViewModelSource.Create<SelectProfilingTypeViewModel>();
			}

			// The remote profiling manager is handed to every target page factory below.
			var app = application.RemoteProfilingManager;

			if ( initialProfilingType == ProfilingType.None || initialProfilingType == ProfilingType.Application )
			{
				selectExecutablePage = SelectExecutablePageViewModel.Create( app );
			}

			if ( initialProfilingType == ProfilingType.None || initialProfilingType == ProfilingType.UnitTest )
			{
				unitTestPage = DefineUnitTestProfilingViewModel.Create( app );
			}

			if (initialProfilingType == ProfilingType.None || initialProfilingType == ProfilingType.WpfBrowserApplication)
			{
				selectBrowserAppPage = SelectBrowserAppViewModel.Create( app );
			}

			if ( initialProfilingType == ProfilingType.IIS || initialProfilingType == ProfilingType.WebDevServer ||
				initialProfilingType == ProfilingType.IISExpress || initialProfilingType == ProfilingType.None )
			{
				aspProfilingPage = DefineAspProfilingViewModel.Create( app );
			}

			if ( initialProfilingType == ProfilingType.Silverlight || initialProfilingType == ProfilingType.None )
			{
				selectSilverlightPage = DefineSilverlightViewModel.Create( app );
				selectSilverlightPage.SetParentViewModel( viewModel );
			}

			if (initialProfilingType == ProfilingType.WinStoreApp || initialProfilingType == ProfilingType.None)
			{												
				selectWinStoreAppPage = SelectWinStoreAppViewModel.Create( app, new WinStoreHelper( ProfilerFolders.ExecutablePath ) );
			}

			if ( initialProfilingType == ProfilingType.Service || initialProfilingType == ProfilingType.None )
			{
				servicePage = SelectServiceViewModel.Create( app );
			}
					

			// These settings pages are created for every profiling type, so the flow code uses
			// them without null checks.
			profilingLevelPage = ViewModelSource.Create<ProfilingLevelViewModel>();
			disposeTrackerPage = ViewModelSource.Create<DefineDisposeTrackerViewModel>();
			callStacksPage = ViewModelSource.Create<DecideOnCallStacksViewModel>();
			instanceTrackingPage = ViewModelSource.Create<DefineInstanceTrackingViewModel>();
			heapUtilizationPage = ViewModelSource.Create<DefineHeapUtilizationViewModel>();
			instanceCollectPage = ViewModelSource.Create<DefineInstanceDataCollectionViewModel>();
			realTimePage = ViewModelSource.Create<DefineRealTimeViewModel>();
			summaryPage = ViewModelSource.Create<SummaryViewModel>();


			// Only editions above Standard get the resources, app domain, attach and dump-import
			// pages. Below that these fields stay null, and the flow and settings code that checks
			// for null skips them.
			if ( ProfilerSettings.Edition > ProfilerEdition.Standard )
			{
				resourcePage = ViewModelSource.Create<DefineResourcesViewModel>();

				if ( initialProfilingType == ProfilingType.Attach || initialProfilingType == ProfilingType.None )
				{
					attachToProcessPage = AttachToProcessViewModel.Create( app );
					attachInstanceTrackingPage = ViewModelSource.Create<DefineAttachInstanceTrackingViewModel>();
				}

				if ( initialProfilingType == ProfilingType.MemoryDumpImport || initialProfilingType == ProfilingType.None )
				{
					importDumpPage = ImportDumpViewModel.Create( app );
				}

				appDomainPage = ViewModelSource.Create<DecideOnAppDomainViewModel>();
			}
			

			// AddPage drops null pages, so indexes shift with the type. For example, with
			// Application the executable page is index 0 and the profiling level page is index 1.
			AddPage( selectProfilingTypePage );
			AddPage( selectExecutablePage );
			AddPage( unitTestPage );
			AddPage( selectBrowserAppPage );
			AddPage( selectSilverlightPage );
			AddPage( selectWinStoreAppPage );
			AddPage( aspProfilingPage );
			AddPage( servicePage );			
			AddPage( attachToProcessPage );
			AddPage( importDumpPage );
			AddPage( profilingLevelPage );
			AddPage( callStacksPage );
			AddPage( instanceTrackingPage );
			AddPage( attachInstanceTrackingPage );
			AddPage( disposeTrackerPage );
			AddPage( heapUtilizationPage );
			AddPage( appDomainPage );
			AddPage( instanceCollectPage );
			AddPage( realTimePage );
			AddPage( resourcePage );
			AddPage( summaryPage );

			// propertiesProvider is still null here. The PropertiesProvider setter pushes a later
			// value to every page. Any page's SettingsChanged refreshes the buttons, because page
			// input can change the next page.
			foreach (var page in pages)
			{
				page.PropertiesProvider = propertiesProvider;
				page.SettingsChanged += page_PropertyChanged;
				var pageWithProject = page as ProcessSelectionWizardPageViewModel;
				if (pageWithProject != null)
				{
					pageWithProject.AssociatedProjectChanged += projectPage_AssociatedProjectChanged;
				}
			}

			// The view model gets its own copy of the list, in the same order, so indexes from
			// pages match it. Dispose clears both.
			viewModel.Pages = new ObservableCollection<WizardPageViewModel>( pages );

			viewModel.NextCommand = new DevExpress.Mvvm.DelegateCommand( Next );
			viewModel.PreviousCommand = new DevExpress.Mvvm.DelegateCommand( Previous );
			viewModel.FinishCommand = new DevExpress.Mvvm.DelegateCommand( Finish );

			// Assigned last, because its setter loads the settings and writes them into the
			// settings pages created above. It acts only when the value differs from the current
			// null field.
			this.Application = application;
		}

		/// <summary>
		/// The three ASP.NET variants share one caption. Any type not listed, such as None or
		/// UnitTest, gets the generic caption.
		/// </summary>
		private static string GetDefaultCaptionName( ProfilingType profilingType )
		{
			switch ( profilingType )
			{
				case ProfilingType.Application:
					return "Profile Application";
				case ProfilingType.Attach:
					return "Attach to Process";
				case ProfilingType.IIS:
				case ProfilingType.WebDevServer:
				case ProfilingType.IISExpress:
					return "Profile ASP.NET";
				case ProfilingType.MemoryDumpImport:
					return "Import Memory Dump";
				case ProfilingType.StartupSolutionTarget:
					return "Profile Visual Studio StartUp Project";
				case ProfilingType.Service:
					return "Profile Windows Service";
				case ProfilingType.Silverlight:
					return "Profile Silverlight Application";
				case ProfilingType.TestRunner:
					return "Profile Visual Studio Test Runner";
				case ProfilingType.WinStoreApp:
					return "Profile Windows App";
				case ProfilingType.WpfBrowserApplication:
					return "Profile WPF Browser Application";
				default:
					return "Start Profiling";
			}
		}

		/// <summary>
		/// Recomputes the Next, Previous and Finish states after a page reports a settings change.
		/// </summary>
		void page_PropertyChanged(object sender, EventArgs e)
		{
			UpdateButtons();
		}

		/// <summary>
		/// Skips pages that were not created, and makes each added page a child of the wizard view
		/// model.
		/// </summary>
		private void AddPage( GaltaVan.NetMemProfiler.Wizards.ViewModels.WizardPageViewModel page )
		{
			if ( page != null )
			{
				pages.Add( page );
				page.SetParentViewModel( viewModel );
			}
		}

		private bool m_isProject;

		/// <summary>
		/// A change relabels Finish ("Finish" for a project, "Start" otherwise) and is pushed to
		/// every process selection page. Setting the same value does nothing.
		/// </summary>
		public bool IsProject
		{
			get { return m_isProject; }
			set
			{
				if (value != m_isProject)
				{
					m_isProject = value;
					UpdateFinishText();
					foreach (var page in pages)
					{
						var pageWithProject = page as ProcessSelectionWizardPageViewModel;
						if (pageWithProject != null)
						{
							pageWithProject.IsProject = m_isProject;
						}
					}
				}
			}
		}

		private void UpdateFinishText()
		{
			viewModel.FinishText = m_isProject ? "Finish" : "Start";
		}

		/// <summary>
		/// Reads 0 and ignores writes when there is no type selection page. UpdateSettingsPages ORs
		/// flags into it and never clears any.
		/// </summary>
		internal AllowedProfilingType AllowedProfilingTypes
		{
			get { return selectProfilingTypePage != null ? selectProfilingTypePage.AllowedTypes : 0; }
			set
			{
				if ( selectProfilingTypePage != null )
					selectProfilingTypePage.AllowedTypes = value;
			}
		}

		internal string SelectProcessTypeLabel
		{
			get { return selectProfilingTypePage != null ? selectProfilingTypePage.SelectionLabel : ""; }
			set
			{
				if (selectProfilingTypePage != null)
					selectProfilingTypePage.SelectionLabel = value;
			}
		}

		/// <summary>
		/// These forward to the import dump page, which exists only for MemoryDumpImport or None on
		/// editions above Standard. Callers must use them only when that page was created.
		/// </summary>
		public bool AllowAddDumpFile
		{
			get { return importDumpPage.AllowAddSnapshot; }
			set { importDumpPage.AllowAddSnapshot = value; }
		}

		public bool AllowNew
		{
			get { return importDumpPage.AllowNew; }
			set { importDumpPage.AllowNew = value; }
		}

		public bool ImportAsNew
		{
			get { return importDumpPage.ImportAsNew; }
		}

		private ProfilerProject associatedProject;

		/// <summary>
		/// Set from the active project when Application is assigned, and replaced whenever a
		/// process selection page reports a project change.
		/// </summary>
		public ProfilerProject AssociatedProject
		{
			get { return associatedProject; }
		}

		/// <summary>
		/// ASP.NET variants are always resolved by the ASP.NET page, so an initial IIS type can
		/// come back as WebDevServer or IISExpress, or the reverse.
		/// </summary>
		public ProfilingType SelectedProfilingType
		{
			get
			{
				// With None (unspecified), the type page exists because the constructor created it for
				// that case.
				var profilingType = m_initialProfilingType;
				if ( profilingType == ProfilingType.None )
					profilingType = selectProfilingTypePage.ProfilingType;
				if ( profilingType == ProfilingType.IIS || profilingType == ProfilingType.WebDevServer ||
					profilingType == ProfilingType.IISExpress )
				{
					profilingType = aspProfilingPage.ProfilingType;
				}

				return profilingType;
			}
		}


		/// <summary>
		/// Null when the resolved type has no process selection page, for example the solution
		/// targets, or when that page has no agent connection.
		/// </summary>
		public RemoteAgentConnectionInfo ConnectionInfo
		{
			get
			{
				var page = GetProcessSelectionPage();
				return page != null ? page.AgentConnection?.ConnectionInfo : null;
			}
		}

		/// <summary>
		/// Null when the resolved type maps to no process selection page.
		/// </summary>
		public RemoteProfilingCredentials Credentials
		{
			get
			{
				var page = GetProcessSelectionPage();
				return page != null ? page.Credentials : null;
			}
		}


		/// <summary>
		/// Solution targets need no target page, so their start info carries only the type and
		/// null. Every other type asks its selection page, or yields null if none maps.
		/// </summary>
		public ProfileProcessStartInfo CreateStartInfo()
		{
			ProfilingType profilingType = this.SelectedProfilingType;
			switch ( profilingType )
			{

				case ProfilingType.SelectedSolutionTarget:
				case ProfilingType.StartupSolutionTarget:
					return new ProfileProcessStartInfo( this.SelectedProfilingType, null );
			}
			var page = GetProcessSelectionPage();
			return page != null ? page.CreateStartInfo() : null;
		}

		private ProfilerApplicationCore m_application;

		public ProfilerApplicationCore Application
		{
			get { return m_application; }

			// A project's settings, rules and layouts take priority over the application defaults.
			// A null application clears the project but keeps the current working values. Help is
			// set before the pages are refreshed.
			private set
			{
				if (m_application != value)
				{
					m_application = value;
					if ( m_application != null )
					{
						associatedProject = m_application.ActiveProject;
					}
					else
					{
						associatedProject = null;
					}

					if ( associatedProject != null )
					{
						m_settings.Assign( associatedProject.Settings );
						m_dataCollectionRules.Assign( associatedProject.InstanceDataCollectionRules );
						RealTimeLayouts.Assign( associatedProject.RealTimeLayouts );
					}
					else if (m_application != null)
					{
						m_settings.Assign( m_application.DefaultSettings );
						m_dataCollectionRules.Assign( m_application.DefaultInstanceDataCollectionRules );
						RealTimeLayouts.Assign( m_application.DefaultRealTimeLayouts );
					}

					// The pages' Help buttons show their topics through the host's help.
					HelpProvider = m_application?.HelpProvider;
					UpdateSettingsPages();
				}
			}
		}

		public IHelpProvider HelpProvider
		{
			get
			{
				return m_helpProvider;
			}
			// Pushes the provider to every page in the list. Setting the same provider does
			// nothing.
			set
			{
				if (m_helpProvider != value)
				{
					m_helpProvider = value;
					foreach (var page in pages)
					{
						page.HelpProvider = value;
					}
				}
			}
		}

		/// <summary>
		/// Maps the resolved type to the page that holds its target. Solution targets, None and
		/// unlisted types give null, so callers must check for it.
		/// </summary>
		private ProcessSelectionWizardPageViewModel GetProcessSelectionPage()
		{
			switch ( this.SelectedProfilingType )
			{

				case ProfilingType.Application:
					return selectExecutablePage;
				case ProfilingType.UnitTest:
					return unitTestPage;
				case ProfilingType.Attach:
					return attachToProcessPage;
				case ProfilingType.IIS:
				case ProfilingType.WebDevServer:
				case ProfilingType.IISExpress:
					return aspProfilingPage;
				case ProfilingType.WinStoreApp:
					return selectWinStoreAppPage;
				case ProfilingType.Service:
					return servicePage;
				case ProfilingType.Silverlight:
					return selectSilverlightPage;
				case ProfilingType.WpfBrowserApplication:
					return selectBrowserAppPage;
				case ProfilingType.MemoryDumpImport:
					return importDumpPage;
				default:
					return null;
			}
		}

		/// <summary>
		/// True while UpdateSettingsPages runs. Any AssociatedProjectChanged raised while pages
		/// receive Application and AssociatedProject is then ignored, instead of reloading settings
		/// and calling UpdateSettingsPages again.
		/// </summary>
		bool updating = false;
	
		private void UpdateSettingsPages()
		{
			updating = true;
			// The finally block clears the guard even if a page setter throws.
			try
			{
				foreach (var page in pages)
				{
                    var processSelectionPage = page as ProcessSelectionWizardPageViewModel;

                    if ( processSelectionPage != null )
                    {
                        processSelectionPage.Application = this.m_application;
                        processSelectionPage.AssociatedProject = associatedProject;
                    }
                }
				
				profilingLevelPage.ProfilingLevel = m_settings.ProfilingLevel;
				// ApiAttach is allowed only when the application can create a view. Flags are only
				// ever added here.
				if ( m_application != null && m_application.CanCreateView )
				{
					this.AllowedProfilingTypes |= AllowedProfilingType.ApiAttach;
				}
				if (IsProject)
				{
					this.AllowedProfilingTypes |= AllowedProfilingType.None;
				}

				// Both tracking pages start from the same working value. The attach variant exists
				// only together with the attach page.
				instanceTrackingPage.InstanceTracking = m_settings.InstanceTracking;
				if ( attachInstanceTrackingPage != null )
					attachInstanceTrackingPage.InstanceTracking = m_settings.InstanceTracking;

				if ( appDomainPage != null )
				{
					appDomainPage.AppDomainThreadTracking = m_settings.AppDomainThreadTracking;
				}
				callStacksPage.EnableCallStacks = m_settings.EnableAllocationCallStacks;
				disposeTrackerPage.EnableDisposeTracker = m_settings.EnableDisposeTracker;
				heapUtilizationPage.EnableHeapUtilization = m_settings.TrackHeapUtilization;
				realTimePage.EnableRealTime = m_settings.CollectRealTime;
				if ( resourcePage != null )
				{
					resourcePage.EnableResourceTracker = m_settings.EnableResourceTracker;
				}

				// The page gets the working instance itself, so the rules it shows are the ones
				// DataCollectionRules returns.
				instanceCollectPage.Rules = m_dataCollectionRules;
			}
			finally
			{
				updating = false;
			}
		}

		/// <summary>
		/// Builds a clone of the working settings with page values merged in; the working copy is
		/// not changed. For Attach, real-time comes from the working copy, and instance tracking is
		/// kept only for API attach. MemoryDumpImport also turns real-time off and may include
		/// instance addresses.
		/// </summary>
		public SessionSettings Settings
		{
			get {
				SessionSettings settings = m_settings.Clone();
				var profilingType = SelectedProfilingType;
				if ( profilingType == ProfilingType.MemoryDumpImport || profilingType == ProfilingType.Attach  )
				{
					settings.EnableAllocationCallStacks = false;
					settings.EnableDisposeTracker = false;
					settings.TrackHeapUtilization = false;
					if ( profilingType == ProfilingType.MemoryDumpImport )
						settings.CollectRealTime = false;
					settings.AppDomainThreadTracking = AppDomainThreadTracking.None;
					settings.EnableResourceTracker = false;
					settings.IncludeInstanceAddress = this.SelectedProfilingType == ProfilingType.MemoryDumpImport && this.importDumpPage != null &&
						this.importDumpPage.IncludeInstanceAddresses;
					// With API attach, tracking comes from the attach tracking page. Every other
					// attach or import gets InstanceTracking.None.
					if ( this.SelectedProfilingType == ProfilingType.Attach && this.attachToProcessPage.Settings.AttachUsingAPI )
					{
						settings.InstanceTracking = this.attachInstanceTrackingPage.InstanceTracking;
					}
					else
					{
						settings.InstanceTracking = InstanceTracking.None;
					}
				}
				else
				{
					// Below Custom, only the level is copied. The call stack, instance tracking,
					// dispose, heap and real-time pages are ignored even if they hold values.
					if (profilingLevelPage.ProfilingLevel != ProfilingLevel.Custom)
				    {
                        settings.ProfilingLevel = profilingLevelPage.ProfilingLevel;
                    }
					else
				    {
                        settings.ProfilingLevel = profilingLevelPage.ProfilingLevel;
                        settings.EnableAllocationCallStacks = callStacksPage.EnableCallStacks;
                        settings.InstanceTracking = instanceTrackingPage.InstanceTracking;
                        settings.EnableDisposeTracker = disposeTrackerPage.EnableDisposeTracker;
                        settings.TrackHeapUtilization = heapUtilizationPage.EnableHeapUtilization;
                        settings.CollectRealTime = realTimePage.EnableRealTime;
					}

					// Below the edition that creates these pages, the cloned working values stay
					// as they are.
					if ( appDomainPage != null )
					{
						settings.AppDomainThreadTracking = appDomainPage.AppDomainThreadTracking;
					}

					if ( resourcePage != null )
					{
						settings.EnableResourceTracker = resourcePage.EnableResourceTracker;
					}
				}

				return settings;
			}
		}

		/// <summary>
		/// A null argument leaves that part of the working state unchanged. The pages are then
		/// refreshed from the result.
		/// </summary>
		private void AssignSettings(SessionSettings settings, DataCollectionRuleCollection collectionRules, RealTimeLayoutsStorage realTimeLayouts )
		{
			if ( settings != null )
				m_settings.Assign( settings );

			if ( collectionRules != null )
				m_dataCollectionRules.Assign( collectionRules );

			if ( realTimeLayouts != null )
				this.RealTimeLayouts.Assign( realTimeLayouts );

			UpdateSettingsPages();
		}

		/// <summary>
		/// Returns the working instance, not a copy. OnBeforeShowPage clones it before the summary
		/// page sees it.
		/// </summary>
		public DataCollectionRuleCollection DataCollectionRules
		{
			get { return m_dataCollectionRules; }
		}

		/// <summary>
		/// The leave hook runs before currPage changes and the show hook after, so summary edits
		/// are stored before the next page is entered. Null hides every page by setting the index
		/// to -1. The same page does nothing.
		/// </summary>
		private void ShowPage( WizardPageViewModel page )
		{
			if ( page != currPage )
			{
				if ( currPage != null )
				{
					currPage.Active = false;
					OnLeavePage( currPage );
				}

				currPage = page;

				if ( currPage != null )
				{
					OnBeforeShowPage( currPage );
					currPage.Active = true;
					viewModel.SelectedPageIndex = pages.IndexOf( currPage );
				}
				else
				{
					viewModel.SelectedPageIndex = -1;
				}

				UpdateButtons();
			}
		}

		/// <summary>
		/// Leaving the summary by Previous or by Finish, which shows null, copies its edits back
		/// into the working state and refreshes the pages.
		/// </summary>
		private void OnLeavePage( WizardPageViewModel page )
		{
			if ( page == summaryPage )
			{
				AssignSettings( summaryPage.Settings, summaryPage.CollectionRules, summaryPage.RealTimeLayouts );
			}
		}

		/// <summary>
		/// The summary gets a fresh Settings clone plus cloned rules and layouts, so its edits stay
		/// separate until the page is left.
		/// </summary>
		private void OnBeforeShowPage( WizardPageViewModel page )
		{
			if ( page == summaryPage )
			{
				var settings = this.Settings;
				var collectionRules = this.DataCollectionRules.Clone();
				var realTimeLayouts = this.RealTimeLayouts.Clone();
				summaryPage.UpdateSettings( settings, collectionRules, realTimeLayouts );
			}
		}

		/// <summary>
		/// No current page counts as valid.
		/// </summary>
		private bool ValidateCurrentPage()
		{
			if ( currPage == null )
				return true;

			return currPage.Validate();
		}

		/// <summary>
		/// The flow graph, where null means Next is disabled. Example, above Standard with
		/// Application, Custom and Full tracking: executable, level, instance tracking, call
		/// stacks, dispose, real-time, heap, app domain, resources, data collection, summary.
		/// </summary>
		private WizardPageViewModel GetNextPage( WizardPageViewModel page )
		{
			if ( page == selectProfilingTypePage )
			{
				switch ( selectProfilingTypePage.ProfilingType )
				{

					case ProfilingType.Application:
						return selectExecutablePage;
					case ProfilingType.UnitTest:
						return unitTestPage;
					case ProfilingType.WpfBrowserApplication:
						return selectBrowserAppPage;
					case ProfilingType.Silverlight:
						return selectSilverlightPage;
					case ProfilingType.WinStoreApp:
						return selectWinStoreAppPage;
					case ProfilingType.IIS:
					case ProfilingType.WebDevServer:
					case ProfilingType.IISExpress:
						return aspProfilingPage;
					case ProfilingType.Service:
						return servicePage;
					case ProfilingType.Attach:
						return attachToProcessPage;
					case ProfilingType.SelectedSolutionTarget:
						// With OnlyStartInfo the wizard ends after choosing the target, without
						// the settings pages.
						return OnlyStartInfo ? null : profilingLevelPage;
					case ProfilingType.None:
						return OnlyStartInfo ? null : profilingLevelPage;
					default:
						return null;
				}
			}
			else if ( page == selectExecutablePage || page == unitTestPage || page == aspProfilingPage ||
				page == servicePage || page == selectWinStoreAppPage || page == selectBrowserAppPage ||  
				page == selectSilverlightPage )
			{
				return OnlyStartInfo ? null : profilingLevelPage;
			}
			else if ( page == attachToProcessPage )
			{
				// API attach passes through the attach tracking page. Other attaches go straight
				// to data collection.
				if ( attachToProcessPage.Settings.AttachUsingAPI )
					return attachInstanceTrackingPage;
				else
					return instanceCollectPage;
			}
			else if ( page == importDumpPage )
			{
				return instanceCollectPage;
			}
			else if ( page == profilingLevelPage )
			{
				// Custom goes through the detailed pages. Any other level jumps to the app domain
				// page (Medium and above), then resources, then data collection. Pages that were
				// not created are skipped.
				if ( profilingLevelPage.ProfilingLevel == ProfilingLevel.Custom )
					return instanceTrackingPage;
				else if ( appDomainPage != null && profilingLevelPage.ProfilingLevel >= ProfilingLevel.Medium )
					return appDomainPage;
				else if ( resourcePage != null && SelectedProfilingType != ProfilingType.Silverlight)
					return resourcePage;
				else
					return instanceCollectPage;
			}
			else if ( page == instanceTrackingPage )
			{
				return callStacksPage;
			}
			else if ( page == attachInstanceTrackingPage )
			{
				return instanceCollectPage;
			}
			else if ( page == callStacksPage )
			{
				// The dispose page is shown only with Full tracking. Otherwise the walk goes on to
				// the real-time page.
				if ( instanceTrackingPage.InstanceTracking == InstanceTracking.Full )
					return disposeTrackerPage;
				else
					return realTimePage;
			}
			else if ( page == disposeTrackerPage )
				return realTimePage;
			else if ( page == realTimePage )
			{
				// The heap utilization page is shown only with Full tracking. Otherwise the
				// walk continues from it as if it had been shown.
				if ( instanceTrackingPage.InstanceTracking == InstanceTracking.Full )
					return heapUtilizationPage;
				else
					return GetNextPage( heapUtilizationPage );
			}
			else if ( page == heapUtilizationPage )
			{
				// After heap utilization, the app domain page is reached only with Full
				// tracking.
				if ( appDomainPage != null && instanceTrackingPage.InstanceTracking == InstanceTracking.Full )
					return appDomainPage;
				else if ( resourcePage != null && SelectedProfilingType != ProfilingType.Silverlight )
					return resourcePage;
				else
					return instanceCollectPage;
			}
			else if ( page == appDomainPage )
			{
				if ( resourcePage != null )
					return resourcePage;
				else
					return instanceCollectPage;
			}
			else if ( page == resourcePage )
			{
				return instanceCollectPage;
			}
			else if ( page == instanceCollectPage )
			{
				// Attach and dump import end at data collection, with no summary page.
				if ( SelectedProfilingType == ProfilingType.Attach ||
					SelectedProfilingType == ProfilingType.MemoryDumpImport)
				{
					return null;
				}
				else
					return summaryPage;
			}

			return null;
		}

		/// <summary>
		/// With no current page, the start page follows the initial type. For example, None
		/// begins at the type selection page and StartupSolutionTarget goes straight to the level page.
		/// </summary>
		private WizardPageViewModel GetNextPage()
		{
			if ( currPage == null )
			{
				switch ( m_initialProfilingType )
				{
					
					case ProfilingType.Application:
						return selectExecutablePage;
					case ProfilingType.UnitTest:
						return unitTestPage;
					case ProfilingType.WpfBrowserApplication:
						return selectBrowserAppPage;
					case ProfilingType.Silverlight:
						return selectSilverlightPage;
					case ProfilingType.WinStoreApp:
						return selectWinStoreAppPage;
					case ProfilingType.IIS:
					case ProfilingType.WebDevServer:
					case ProfilingType.IISExpress:
						return aspProfilingPage;
					case ProfilingType.Service:
						return servicePage;
					case ProfilingType.Attach:
						return attachToProcessPage;
					case ProfilingType.MemoryDumpImport:
						return importDumpPage;
					case ProfilingType.StartupSolutionTarget:
					case ProfilingType.SelectedSolutionTarget:
						return profilingLevelPage;
					case ProfilingType.None:
						return selectProfilingTypePage;
					default:
						return null;
				}
			}
			else
			{
				// Once a page is shown, the flow follows the graph from that page.
				return GetNextPage( currPage );
			}
		}

		/// <summary>
		/// Controls Finish. On a target selection page, Finish is enabled only when that page is
		/// the last one (OnlyStartInfo) or when a next page exists. On the type page, only
		/// SelectedSolutionTarget can finish at once. Later pages can always finish.
		/// </summary>
		private bool HasFullStartInfo
		{
			get
			{
				if ( currPage == selectProfilingTypePage )
				{
					return SelectedProfilingType == ProfilingType.SelectedSolutionTarget;
				}
				else if ( currPage == selectExecutablePage || currPage == unitTestPage || currPage == selectBrowserAppPage ||
					currPage == aspProfilingPage || currPage == selectWinStoreAppPage || currPage == attachToProcessPage ||
                    currPage == importDumpPage ||
                    currPage == servicePage || currPage == selectSilverlightPage )
				{
					return OnlyStartInfo || NextEnabled;
				}
				else
				{
					return true;
				}
			}
		}

		/// <summary>
		/// Recomputed on every read, so it reflects the current page's input.
		/// </summary>
		private bool NextEnabled
		{
			get
			{
				return GetNextPage() != null;
			}
		}

		/// <summary>
		/// The Next state is refreshed only while a page is shown. Previous follows the stack, and
		/// Finish follows HasFullStartInfo.
		/// </summary>
		private void UpdateButtons()
		{
			if ( currPage != null )
			{
				var nextEnabled = NextEnabled;

				viewModel.NextEnabled = NextEnabled;
			}

			var previousEnabled = shownPages.Count > 0;

			viewModel.PreviousEnabled = previousEnabled;
			viewModel.FinishEnabled = this.HasFullStartInfo;
		}

		private void Next()
		{
			// An invalid page blocks the move. The current page is pushed before the switch so
			// that Previous returns to it.
			if ( ValidateCurrentPage() )
			{
				var nextPage = GetNextPage();

				if ( nextPage != null )
				{
					shownPages.Add( currPage );
					ShowPage( nextPage );
				}
			}
		}

		private void Previous()
		{
			// Going back skips validation and drops the popped page from the stack.
			if ( shownPages.Count > 0 )
			{
				var previousPage = shownPages[shownPages.Count - 1];
				shownPages.RemoveAt( shownPages.Count - 1 );

				ShowPage( previousPage );
			}
		}

		private void Finish()
		{
			// Showing null runs the leave hook, so summary edits are kept, before the dialog
			// result is set to true.
			if ( ValidateCurrentPage() )
			{
				ShowPage( null );

				viewModel.DialogResult = true;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			// Disposes every added page, then empties both page lists and clears the selection.
			foreach (var page in pages)
			{
				page.Dispose();
			}
			pages.Clear();
			viewModel.SelectedPageIndex = -1;
			viewModel.Pages.Clear();
		}

		#endregion

		void projectPage_AssociatedProjectChanged(object sender, EventArgs e)
		{
			// Ignored during UpdateSettingsPages. Otherwise settings and rules, but not real-time
			// layouts, are reloaded from the new project or the application defaults.
			if (updating)
				return;

			var pageWithProject = sender as ProcessSelectionWizardPageViewModel;
			if (pageWithProject != null)
			{
				associatedProject = pageWithProject.AssociatedProject;
				if ( associatedProject != null )
				{
					m_settings.Assign( associatedProject.Settings );
					m_dataCollectionRules.Assign( associatedProject.InstanceDataCollectionRules );
				}
				else
				{
					m_settings.Assign( this.Application.DefaultSettings );
					m_dataCollectionRules.Assign( this.Application.DefaultInstanceDataCollectionRules );
				}

				UpdateSettingsPages();
			}
		}

		/// <summary>
		/// When true, the target selection pages end the flow, and Finish is enabled on them.
		/// </summary>
		public bool OnlyStartInfo { get; set; }

		public string Caption
		{
			get => viewModel.Caption;
			set => viewModel.Caption = value;
		}

		private ProfilerWizardViewModel viewModel;
		internal GaltaVan.Mvvm.IDialogViewModel ViewModel
		{
			get { return viewModel; }
		}

		/// <summary>
		/// Null before Start and after Finish.
		/// </summary>
		private WizardPageViewModel currPage;

		/// <summary>
		/// Each page field may stay null, depending on the initial type and the edition. AddPage
		/// and the flow code skip null pages.
		/// </summary>
		private SelectProfilingTypeViewModel selectProfilingTypePage;
		private SelectExecutablePageViewModel selectExecutablePage;
		private SelectBrowserAppViewModel selectBrowserAppPage;
		private DefineUnitTestProfilingViewModel unitTestPage;
		private DefineAspProfilingViewModel aspProfilingPage;
		private DefineSilverlightViewModel selectSilverlightPage;
		private SelectWinStoreAppViewModel selectWinStoreAppPage;
		private SelectServiceViewModel servicePage;
		private ProfilingLevelViewModel profilingLevelPage;
		private DefineDisposeTrackerViewModel disposeTrackerPage;
		private DecideOnCallStacksViewModel callStacksPage;
		private DefineInstanceTrackingViewModel instanceTrackingPage;
		private DefineHeapUtilizationViewModel heapUtilizationPage;
		private DefineInstanceDataCollectionViewModel instanceCollectPage;
		private DefineRealTimeViewModel realTimePage;
		private SummaryViewModel summaryPage;

		private DefineResourcesViewModel resourcePage;

		private AttachToProcessViewModel attachToProcessPage;
		private DefineAttachInstanceTrackingViewModel attachInstanceTrackingPage;
		private ImportDumpViewModel importDumpPage;

		private DecideOnAppDomainViewModel appDomainPage;

        private Collections.IPropertiesProvider propertiesProvider;
		internal Collections.IPropertiesProvider PropertiesProvider
		{
			get => propertiesProvider;
			// Pushes the provider to every added page. Setting the same provider does nothing.
			set
			{
				if (propertiesProvider != value)
				{
					propertiesProvider = value;
					foreach (var page in pages)
					{
						page.PropertiesProvider = value;
					}
				}
			}
		}

		/// <summary>
		/// Shows the start page chosen by the initial type. UpdateButtons is called explicitly
		/// because ShowPage refreshes buttons only when the page changes, and a null first page
		/// changes nothing.
		/// </summary>
		internal void Start()
		{
			var firstPage = this.GetNextPage();
			this.ShowPage(firstPage);
			UpdateButtons();
		}
	}
}
