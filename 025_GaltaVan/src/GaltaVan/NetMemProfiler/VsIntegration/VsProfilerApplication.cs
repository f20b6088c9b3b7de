/*
 * Runs the memory profiler inside Visual Studio. The start and debug commands resolve a startup or
 * selected project and turn its DTE properties into a ProfileProcessStartInfo.
 * BeginProfileProjects then builds each project, and deploys Store apps, before
 * FinishProfileProject hands the start infos to the base application's StartProfilerAsync. Each
 * session view is an EditorPane2 document opened through the external files manager. m_currentView
 * tracks the active one so that snapshot and peak-snapshot requests can find their presenter.
 * Licensing runs lazily in DoInitialize before the first start, and an optional test-runner
 * session publishes its pipe name to the test runner client.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Forms;
using GaltaVan.NetMemProfiler.VsIntegration.NmpTestRunner;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.VSHelp;
using Microsoft.Win32;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.NetMemProfiler.Updates;
using System.IO;
using GaltaVan.Mvvm;
using GaltaVan.Profiler;
using EnvDTE;
using System.Diagnostics;
using GaltaVan.UI;
using GaltaVan.Profiler.Remote;
using System.Reflection;
using GaltaVan.NetMemProfiler.Licensing;
using System.Threading.Tasks;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Diagnostics;
using GaltaVan.Services;
using GaltaVan.Threading;
using System.Threading;
using GaltaVan.Metadata;
using BuildProjectResult = GaltaVan.Profiler.VsIntegration.OutOfProc.BuildProjectResult;
using RemoteAgentConnectionInfo = GaltaVan.NetMemProfiler.Core.Serialization.RemoteAgentConnectionInfo;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
	/// <summary>
	/// One object per package. The constructor records itself in s_instance, so Instance returns
	/// the most recently constructed application.
	/// </summary>
	internal class VsProfilerApplication : ProfilerApplicationImpl
	{
		private static VsProfilerApplication s_instance;
		private MemProfilerVSPackage m_package;
		private ProfilerMainPresenter m_currentView;
		/// <summary>
		/// A hidden form. Reading its Handle in the constructor forces the native window to be
		/// created right away, and hInvokeForm keeps that handle.
		/// </summary>
		private Form m_invokeForm;
		private IntPtr hInvokeForm;

		/// <summary>
		/// Set by the first DoInitialize call whether or not the license check passes. From then on
		/// canRun caches that outcome, and the command state checks start consulting the edition.
		/// </summary>
		private bool initialized;
		private bool canRun;

		internal VsProfilerApplication(MemProfilerVSPackage package)
		{
			m_package = package;
			m_invokeForm = new Form();
			m_invokeForm.Visible = false;
			hInvokeForm = m_invokeForm.Handle;

			// s_instance is assigned before Init, so Instance already returns this object while
			// Init and the command binding setup run.
			s_instance = this;

			// The services and the view model are made before the command bindings that use them.
			Init();
			HelpProvider = new HelpProviderImpl(this);

			InitCommandBindings();

			InitTestRunnerClient();
		}

		private const int MAX_PATH = 260;
		private static Regex urlRegEx = new Regex(@"^(http|https)://([^/:]+)(?:\:(\d+))?((?:/[^:/]+)+)/?",
			RegexOptions.IgnoreCase);

		internal static readonly ILogger StdLogger = LoggerManager.GetLogger("$Standard");
		private static readonly ILogger dbgLogger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.VsIntegration.VsProfilerApplication");
		/// <summary>
		/// Project type GUIDs, each looked up with Array.IndexOf in the project's type GUID list by
		/// the matching Is... helper.
		/// </summary>
		private static readonly Guid WebApplicationProjectTypeGuid = new Guid("{349C5851-65DF-11DA-9384-00065B846F21}");
		private static readonly Guid SilverlightApplicationProjectTypeGuid = new Guid("{A1591282-1198-4647-A2B1-27E5FF5F6F3B}");
		private static readonly Guid FSharpApplicationProjectTypeGuid = new Guid("{F2A71F9B-5D33-465A-A702-920D77279786}");

		/// <summary>
		/// A project counts as a Store app if its type GUIDs contain either entry.
		/// </summary>
		private static readonly Guid[] WinStoreAppProjectTypeGuids = new Guid[] 
			{ new Guid("{BC8A1FFA-BEE3-4634-8014-F334798102B3}") // C#
			, new Guid("{A5A43C5B-DE2A-4C0C-9213-0A381AF9435A}") // VB.NET
			};

		private static readonly Guid AzureProjectTypeGuid = new Guid("{CC5FD16D-436D-48AD-A40C-5A424C6E3E79}");

		/// <summary>
		/// Argument names that ExtractIisExpressArgument looks for as "/name:" in the IIS Express
		/// development server command line.
		/// </summary>
		private const string IisExpressSiteArg = "site";
		private const string IisExpressConfigArg = "config";
		private const string IisExpressAppPoolArg = "apppool";

		/// <summary>
		/// Holds DTE property names, not values. The two static instances map the same roles to the
		/// names used by web site projects and by web application projects.
		/// </summary>
		private class WebSiteProperties
		{
			internal string BrowseUrl;
			public string DynamicPort;
			public string ServerPort;
			public string FullPath;
			internal string StartAction;

			internal string StartPage;
		}

		/// <summary>
		/// Used for web site projects, which ExtractWebProject2StartInfo recognises by their
		/// WebSiteType property.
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

		/// <summary>
		/// Used for projects carrying the web application type GUID. FullPath has the same name in
		/// both sets.
		/// </summary>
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
		/// Accepted by GetValidPageName. The page's extension is lower-cased before the comparison,
		/// so every entry here must be lower case.
		/// </summary>
		internal static readonly string[] ValidPageExtensions = new string[] { ".aspx", ".asp", ".asmx", ".html", ".htm" };

		/// <summary>
		/// Binds six view-model commands: startup project versus selected project, each for a
		/// normal and a debug start, with the web variants passing true to GetSelectedProject. The
		/// project is looked up again on every execute and every state query instead of being
		/// captured once, so each call sees the current selection.
		/// </summary>
		private void InitCommandBindings()
		{
			UICommandBindingCollection commandBindings = UICommandManager.TopLevelCommandBindings;

			ViewModel.StartVsProjectCommandData = new NewCommandData(
				delegate(NewCommandData cd)
				{
					StartProject(m_package.GetStartupProject(), ProjectStartType.Normal);
				},
				delegate(NewCommandData cd)
				{
					return CanStartProject(m_package.GetStartupProject(), ProjectStartType.Normal, cd);
				});

			ViewModel.DebugVsProjectCommandData = new NewCommandData(
				delegate(NewCommandData cd)
				{
					StartProject(m_package.GetStartupProject(), ProjectStartType.Debug);
				},
				delegate(NewCommandData cd)
				{
					return CanStartProject(m_package.GetStartupProject(), ProjectStartType.Debug, cd);
				});

			ViewModel.StartSelectedVsProjectCommandData = new NewCommandData(
				delegate(NewCommandData cd)
				{
					StartProject(m_package.GetSelectedProject(false), ProjectStartType.Normal);
				},
				delegate(NewCommandData cd)
				{
					return CanStartProject(m_package.GetSelectedProject(false), ProjectStartType.Normal, cd);
				});

			ViewModel.DebugSelectedVsProjectCommandData = new NewCommandData(
				delegate(NewCommandData cd)
				{
					StartProject(m_package.GetSelectedProject(false), ProjectStartType.Debug);
				},
				delegate(NewCommandData cd)
				{
					return CanStartProject(m_package.GetSelectedProject(false), ProjectStartType.Debug, cd);
				});

			ViewModel.StartSelectedVsWebProjectCommandData = new NewCommandData(
				delegate(NewCommandData cd)
				{
					StartProject(m_package.GetSelectedProject(true), ProjectStartType.Normal);
				},
				delegate(NewCommandData cd)
				{
					return CanStartProject(m_package.GetSelectedProject(true), ProjectStartType.Normal, cd);
				});

			ViewModel.DebugSelectedVsWebProjectCommandData = new NewCommandData(
				delegate(NewCommandData cd)
				{
					StartProject(m_package.GetSelectedProject(true), ProjectStartType.Debug);
				},
				delegate(NewCommandData cd)
				{
					return CanStartProject(m_package.GetSelectedProject(true), ProjectStartType.Debug, cd);
				});

			// The top-level StartProjectActive command starts the active profiler project rather
			// than a Visual Studio project. Its state comes from
			// UpdateStartAssociatedProfilerProject.
			commandBindings.Add(new UICommandBinding(VsUiCommand.StartProjectActive,
				delegate(object source, ProcessUICommandEventArgs pe)
				{
					StartAssociatedProfilerProject(m_package.GetStartupProject(), ProjectStartType.Normal);
				},
				delegate(object source, UpdateUICommandEventArgs ue)
				{
					UpdateStartAssociatedProfilerProject(m_package.GetStartupProject(), ue);
				}));
		}

		/// <summary>
		/// Wraps a single project in an array. A null project yields false without initializing
		/// anything.
		/// </summary>
		private bool StartProject(Project project, ProjectStartType startType)
		{
			if( project != null )
			{
				return StartProject(new Project[] { project }, startType);
			} else
				return false;
		}

		/// <summary>
		/// Runs the license check first. A debug start additionally needs ValidateProfessional,
		/// which shows a message when it refuses. The result is false only for that refused debug
		/// start.
		/// </summary>
		private bool StartProject(Project[] projects, ProjectStartType startType)
		{
			if (DoInitialize())
			{
				if (startType == ProjectStartType.Debug && !ValidateProfessional())
				{
					return false;
				}

				// The active profiler project's symbol setting overrides the default. Symbols are
				// loaded unless the setting is WhenViewable.
				SymbolLoad symbolLoad = DefaultSettings.LoadSymbols;
				// The project may be null when no profiler project is active. The session settings
				// then carry no project and the default symbol setting applies.
				ProfilerProject project = ActiveProject;
				if (project != null)
				{
					symbolLoad = project.Settings.LoadSymbols;
				}
				

				// Example: a setting of WhenViewable gives LoadSymbols false; every other
				// SymbolLoad value gives true.
				var startSettings = new SessionStartSettings
				{
					LoadSymbols = symbolLoad != SymbolLoad.WhenViewable,
					Project = project
				};

				// BeginProfileProjects is async void, so this returns as soon as the first build
				// is awaited. The build and start outcome is reported only through message boxes.
				BeginProfileProjects(projects, null, startSettings, startType);
			}

			return true;
		}
 
		/// <summary>
		/// Dispatches on the active profiler project's ProfilingType. None and VisualStudioProject
		/// do nothing. VisualStudioSolution builds and starts the startup projects with a normal
		/// start. Every other type is launched by LaunchFromProject.
		/// </summary>
		private void StartAssociatedProfilerProject(Project[] projects, ProjectStartType startType)
		{
			if (DoInitialize())
			{
				if (!ValidateProfessional())
					return;
				var project = ActiveProject;
				if (project != null)
				{
					var symbolLoad = project.Settings.LoadSymbols;
					switch (project.StartInfo.ProfilingType)
					{
						case ProfilingType.None: 
						case ProfilingType.VisualStudioProject:
							return;
						case ProfilingType.VisualStudioSolution:
						{
							BeginProfileProjects( m_package.GetStartupProject(), null, 
									new SessionStartSettings
									{
										Project = project, 
										LoadSymbols = symbolLoad != SymbolLoad.WhenViewable
									}, ProjectStartType.Normal);
							return;
						}
					}
					// Reached only for types that the switch did not return on. A null view is
					// passed to LaunchFromProject.
					LaunchFromProject(project, null);
				}
			}

		}

		/// <summary>
		/// Visible follows whether a solution is loaded, even when the command ends up disabled.
		/// With no project the result is false.
		/// </summary>
		private bool CanStartProject(Project project, ProjectStartType startType, NewCommandData cmdData)
		{
			if (cmdData != null)
				cmdData.Visible = Package.IsSolutionLoaded;
			if (project == null)
				return false;

			return CanStartProject(new Project[]{ project }, startType, cmdData);
		}

		/// <summary>
		/// Before DoInitialize has run, the edition is not checked, so debug commands stay enabled.
		/// On use, StartProject's ValidateProfessional then refuses with a message.
		/// </summary>
		private bool CanStartProject(Project[] project, ProjectStartType startType, NewCommandData cmdData)
		{
			if (cmdData != null)
				cmdData.Visible = Package.IsSolutionLoaded;
			if (initialized)
			{
				bool isProfessional = ProfilerSettings.Edition >= ProfilerEdition.Professional;
				if (startType == ProjectStartType.Debug && !isProfessional)
					return false;
			}

			// Starting is disabled while the package reports a build in progress.
			if (project == null || m_package.IsBuilding)
				return false;
			return true;
		}

		/// <summary>
		/// Only ever sets Enabled to true. A missing project or a running build leaves Enabled as
		/// the caller set it, and hides the command only when no solution is loaded.
		/// </summary>
		private void UpdateStartProject(Project project, ProjectStartType startType, UpdateUICommandEventArgs updateArgs)
		{
			updateArgs.Handled = true;
			if (initialized)
			{
				bool isProfessional = ProfilerSettings.Edition >= ProfilerEdition.Professional;
				if (startType == ProjectStartType.Debug && !isProfessional)
				{
					// A debug start below the Professional edition is hidden rather than disabled.
					updateArgs.CommandUpdater.Visible = false;
					return;
				}
			}

			if (project == null || m_package.IsBuilding)
			{
				if (!Package.IsSolutionLoaded)
				{
					updateArgs.CommandUpdater.Visible = false;
				}
			}
			else
			{
				updateArgs.CommandUpdater.Enabled = true;
			}
		}

		/// <summary>
		/// Below Professional it returns with Enabled untouched. For project or solution profiling
		/// types it needs at least one Visual Studio project. Any other type is enabled whenever an
		/// active profiler project exists. Example: an active project of type Application enables
		/// the command even with no startup project.
		/// </summary>
		private void UpdateStartAssociatedProfilerProject(Project[] vsProjects, UpdateUICommandEventArgs updateArgs)
		{
			updateArgs.Handled = true;
			if (ProfilerSettings.Edition < ProfilerEdition.Professional)
				return;

			bool updateEnabled = false;

			var project = ActiveProject;
			if (project != null)
			{
				if (project.StartInfo.ProfilingType == ProfilingType.VisualStudioProject ||
					project.StartInfo.ProfilingType == ProfilingType.VisualStudioSolution)
				{
					updateEnabled = vsProjects != null && vsProjects.Length > 0;
				}
				else
				{
					updateEnabled = true;
				}
			}

			updateArgs.CommandUpdater.Enabled = updateEnabled;
		}

		/// <summary>
		/// Uses the selected project looked up with true. When that is null the command is hidden.
		/// While a build runs with a project selected, it stays visible and Enabled is left
		/// unchanged.
		/// </summary>
		private void UpdateStartSelectedProject(ProjectStartType startType, UpdateUICommandEventArgs updateArgs)
		{
			Project project = m_package.GetSelectedProject(true);

			updateArgs.Handled = true;
			if (initialized)
			{
				bool isProfessional = ProfilerSettings.Edition >= ProfilerEdition.Professional;
				if (startType == ProjectStartType.Debug && !isProfessional)
				{
					updateArgs.CommandUpdater.Visible = false;
					return;
				}
			}

			if (project == null || m_package.IsBuilding)
			{
				updateArgs.CommandUpdater.Visible = (project != null);
			}
			else
			{
				updateArgs.CommandUpdater.Enabled = true;
			}
		}

		/// <summary>
		/// Visibility follows the edition alone. It returns early with Enabled unchanged when there
		/// is no project, a build is running, no profiler project is active, or its type is None.
		/// Project and solution types defer to UpdateStartProject, and every other type is enabled.
		/// </summary>
		private void CanStartProfilerProject(Project project, UpdateUICommandEventArgs updateArgs)
		{
			updateArgs.Handled = true;
			updateArgs.CommandUpdater.Visible = ProfilerSettings.Edition >= ProfilerEdition.Professional;

			if (project == null || m_package.IsBuilding )
				return;
			if (ActiveProject == null)
				return;

			switch (ActiveProject.StartInfo.ProfilingType)
			{
				case ProfilingType.None:
					return;

				case ProfilingType.VisualStudioSolution:
				case ProfilingType.VisualStudioProject:
					UpdateStartProject(project, ProjectStartType.Normal, updateArgs);
					return;
				default:
					updateArgs.CommandUpdater.Enabled = true;
					return;
			}
		}

		/// <summary>
		/// Raised by AssignCurrentView each time the tracked view actually changes.
		/// </summary>
		public override event EventHandler CurrentViewChanged;

		internal static VsProfilerApplication Instance
		{
			get { return s_instance; }
		}

		internal GaltaVan.NetMemProfiler.VsIntegration.MemProfilerVSPackage  Package
		{
			get { return m_package; }
		}
		
		/// <summary>
		/// The ViewModel property casts base.ViewModel to VsProfilerApplicationViewModel, which
		/// holds because this override supplies the object.
		/// </summary>
		protected override ProfilerApplicationViewModel CreateViewModel()
		{
			return VsProfilerApplicationViewModel.Create();
		}

		internal VsProfilerApplicationViewModel ViewModel
		{
			get { return (VsProfilerApplicationViewModel)base.ViewModel; }
		}

		public override void StartProfilerUI()
		{
		}

		/// <summary>
		/// Project and solution targets need a startup project and no build in progress. All other
		/// profiling types use the base rules.
		/// </summary>
		public override bool CanStartProfiling(IProfilerMainPresenter presenter, ProfilingType profilingType)
		{
			if (profilingType == ProfilingType.VisualStudioProject || profilingType == ProfilingType.VisualStudioSolution)
			{
				return !m_package.IsBuilding && m_package.GetStartupProject() != null;
			}
			return base.CanStartProfiling(presenter, profilingType);
		}

		public override bool CanProfileWinStore
		{
			get
			{
				// Requires a Visual Studio major version of at least 11 in addition to the base
				// condition.
				return Package.DevEnvVersion.Major >= 11 && base.CanProfileWinStore;
			}
		}

        public override bool CanCreateView
        {
            get
            {
                return true;
            }
        }

		public override bool CanShowSource
		{ 
			get 
			{ 
				return true; 
			} 
		}
	
		public override bool IsVisualStudio
		{
			get { return true; }
		}

		/// <summary>
		/// Opens only rooted paths that exist. The document is opened through DTE ItemOperations,
		/// an edit point is moved to column 1 of sourceLine and centred, and then the caret is
		/// moved with GotoLine. A fatal exception is reported through UnexpectedException before
		/// logging. Any other exception is only logged.
		/// </summary>
		public override void ShowSourceDocument(string documentName, int sourceLine)
		{
			try
			{
				if (Path.IsPathRooted(documentName) && File.Exists(documentName))
				{
					DTE dte = m_package.DTE;

					if (dte != null)
					{
						Window win = dte.ItemOperations.OpenFile(documentName, null);

						if (win != null)
						{
							TextSelection txtSel = win.Selection as TextSelection;

							if (txtSel != null)
							{
								EditPoint editPoint = txtSel.Parent.CreateEditPoint(null);

								if (editPoint != null)
								{
									editPoint.MoveToLineAndOffset(sourceLine, 1);
									editPoint.TryToShow(vsPaneShowHow.vsPaneShowCentered, null);

									txtSel.GotoLine(sourceLine, false);
								}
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
				}

				dbgLogger.Error("Failed to show source", ex);
			}
		}
		
		/// <summary>
		/// Sessions live in document windows, so there is no single main presenter and this is
		/// always null.
		/// </summary>
		public override IProfilerMainPresenter PrimaryView
		{
			get { return null; }
		}

		public override bool IsConsole
		{
			get { return false; }
		}

		/// <summary>
		/// The getter returns the tracked view. The setter does not store value. It activates the
		/// document window whose EditorPane2 hosts that presenter, and m_currentView changes only
		/// through AssignCurrentView.
		/// </summary>
		public override IProfilerMainPresenter CurrentView
		{
			get
			{
				return m_currentView;
			}
			set
			{
				try
				{
					var documents = m_package.DTE.Documents;
					if (documents != null)
					{
						// DTE collections are 1-based, so the loop runs from 1 to Count inclusive.
						for (int docIx = 1, docCount = documents.Count; docIx <= docCount; docIx++)
						{
							var doc = documents.Item(docIx);
							if (doc.ActiveWindow != null && doc.ActiveWindow.Object is EditorPane2 && ((EditorPane2)doc.ActiveWindow.Object).MainPresenter == value)
							{
								// Only the first matching document is activated. If no document
								// hosts the presenter, nothing happens.
								SetWaitCursor();
								doc.Activate();
								return;
							}
						}
					}
				}
				catch (Exception e)
				{
					dbgLogger.Error("Failed to set current view.", e);
				}
			}
		}

		/// <summary>
		/// No effect when the view is unchanged. Otherwise the old document model is marked
		/// inactive, the new one active, ViewModel.ActiveDocument follows the new view (null when
		/// view is null), and then CurrentViewChanged is raised.
		/// </summary>
		internal void AssignCurrentView(ProfilerMainPresenter view)
		{
			if (view != m_currentView)
			{
				if (m_currentView != null && m_currentView.DocumentModel != null)
				{
					m_currentView.DocumentModel.Active = false;
				}
				m_currentView = view;
				SessionDocumentViewModel viewModel = m_currentView != null ? m_currentView.DocumentModel : null;

				ViewModel.ActiveDocument = viewModel;

				if (viewModel != null)
				{
					m_currentView.DocumentModel.Active = true;
				}


				if (CurrentViewChanged != null)
				{
					CurrentViewChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Closing a view that is not the current one leaves the tracked view alone.
		/// </summary>
		internal void ViewClosed(ProfilerMainPresenter view)
		{
			if (view == m_currentView)
			{
				AssignCurrentView(null);
			}
		}

		/// <summary>
		/// Tried in order: the suggested presenter, which becomes null if it is not a
		/// ProfilerMainPresenter; the current view; and, when Visual Studio is stopped at a
		/// debugger break, the presenter profiling the debugged process.
		/// </summary>
		protected override ProfilerMainPresenter FindActivePresenter(IProfilerMainPresenter suggestedPresenter)
		{
			if (suggestedPresenter != null)
				return suggestedPresenter as ProfilerMainPresenter;

			if (m_currentView != null)
				return m_currentView;

			if (m_package.IsStoppedAtDbgBreak)
			{
				int procId = m_package.GetCurrentDbgProcessId();
				return FindPresenterForProcess(procId);
			}

			return null;
		}

		/// <summary>
		/// Only running ActiveSessions are searched, and the first match wins. The comparison uses
		/// the Id of the ProcessInfo returned by GetProcessInfo, not ProfiledProcess.Id.
		/// </summary>
		public ProfilerMainPresenter FindPresenterForProcess(int procId)
		{
			foreach (ProfilerMainPresenter viewPresenter in GetAllPresenters())
			{
				ActiveSession session = viewPresenter.Session as ActiveSession;
				if (session != null && session.State == ActiveSessionState.Running)
				{
					foreach (ProfiledProcess p in session.GetProfiledProcesses())
					{
						ProcessInfo procInfo = session.GetProcessInfo(p.Id);
						if (procInfo != null && procInfo.Id == procId)
						{
							return viewPresenter;
						}
					}
				}
			}

			return null;
		}

        /// <summary>
        /// Once a Visual Studio project or solution item has been seen, any further item throws.
        /// When such an item is present, the request goes to the build path and the agent
        /// connection and credentials are not used. All other requests go to the base
        /// implementation.
        /// </summary>
        public override async Task StartProfilerAsync(IProfilerMainPresenter presenter, IEnumerable<ProfileProcessStartInfo> processStartInfos, RemoteAgentConnectionInfo agentConnectionInfo, 
			RemoteProfilingCredentials credentials,
			SessionStartSettings startInfo)
        {
            ProfilingType? projectProfilingType = null;
            foreach (ProfileProcessStartInfo processStartInfo in processStartInfos)
            {
                if( projectProfilingType.HasValue )
                {
                    throw new InvalidOperationException( "Can only specify a single process when profiling Visual Studio target.");
                }

                if (processStartInfo.ProfilingType == ProfilingType.VisualStudioProject || processStartInfo.ProfilingType == ProfilingType.VisualStudioSolution)
                {
                    projectProfilingType = processStartInfo.ProfilingType;
                }
            }
		
            if (projectProfilingType.HasValue)
            {
                // BeginProfileProject builds and starts asynchronously, so this returns before the
                // profiled process starts.
                BeginProfileProject(presenter, projectProfilingType.Value, startInfo, ProjectStartType.Normal);
                return;
            } 

            await base.StartProfilerAsync(presenter, processStartInfos, agentConnectionInfo, credentials, startInfo);
        }
		
		
		/// <summary>
		/// The EditorPane2 is passed both as document data and as project data to AddDocument, so
		/// Visual Studio hosts it as a document window. A fresh GUID name with the ".prfsession"
		/// extension gives every session its own document. The frame gets the editor as its view
		/// helper and is shown with or without focus. The returned presenter belongs to the new
		/// editor.
		/// </summary>
		internal IProfilerMainPresenter CreateView(bool activate)
		{
			using (Logger.LogScope( dbgLogger, "CreateView" ))
			{
				SetWaitCursor();

				var externalFilesManager = (IVsExternalFilesManager2)m_package.GetService(typeof(SVsExternalFilesManager));

				var editor = new EditorPane2( this, false );

				IntPtr docData = Marshal.GetIUnknownForObject(editor);
				// GetIUnknownForObject adds a reference for each pointer; the Release calls after
				// AddDocument balance them.
				IntPtr projData = Marshal.GetIUnknownForObject(editor);


				uint addDocFlags = 8u;

				IVsWindowFrame frame;
				int cookie;

				Guid editorTypeDummy = Guid.Empty;
				Guid editorTypeGuid = GuidList.guidEditor;

				externalFilesManager.AddDocument(
					addDocFlags,
					Guid.NewGuid().ToString() + ".prfsession",
					docData,
					projData,
					ref editorTypeDummy,
					null,
					ref editorTypeGuid,
					"Profiler Session",
					string.Empty,
					out cookie,
					out frame);

				Marshal.Release(projData);
				Marshal.Release(docData);

				if (editor != null)
				{
					frame.SetProperty((int)__VSFPROPID.VSFPROPID_ViewHelper, new UnknownWrapper(editor));
				}

				// InitTestSession passes false, so the test session's document opens without
				// taking focus.
				if (activate)
				{
					frame.Show();
				}
				else
				{
					frame.ShowNoActivate();
				}

				return editor.MainPresenter;
			}
		}

		/// <summary>
		/// Does nothing when the shell service is unavailable.
		/// </summary>
		internal void SetWaitCursor()
		{
			var shell = (IVsUIShell)m_package.GetService(typeof(SVsUIShell));
			if (shell != null)
			{ 
				shell.SetWaitCursor();
			}
		}

		public override IProfilerMainPresenter CreateView()
		{
			return CreateView(true);
		}

		/// <summary>
		/// Refreshes the Visual Studio command state first and then this application's own command
		/// bindings.
		/// </summary>
		public override void UpdateUI()
		{
			var shell = (IVsUIShell)m_package.GetService(typeof(SVsUIShell));
			if (shell != null)
			{
				// An argument of 0 requests a deferred rather than an immediate command UI update.
				shell.UpdateCommandUI(0);
			}
			
			UICommandManager.UpdateCommands();
			
			var view = m_currentView;

			FindActivePresenter(null);
		}

		/// <summary>
		/// FindToolWindow is called with create set to true, so the tool window is created if it
		/// does not exist yet. Fatal exceptions propagate. Other exceptions are logged, after which
		/// UpdateUI still runs.
		/// </summary>
		public override void ShowProjectsWindow()
		{
			try
			{
				var pane = m_package.FindToolWindow(typeof(ProjectsToolWindow), 0, true) as ProjectsToolWindow;
				if (pane != null)
				{
					IVsWindowFrame windowFrame = pane.Frame as IVsWindowFrame;
					if (windowFrame != null)
					{
						windowFrame.Show();
					}
				}
			}
			catch (Exception e)
			{
				dbgLogger.Error("Failed to show projects window", e);
				if (ExceptionManager.IsFatalException(e))
					throw;
			}

			UpdateUI();
		}

		/// <summary>
		/// Returns an empty string when IVsUIShell2 is unavailable or the dialog does not return
		/// S_OK.
		/// </summary>
		public string BrowseFolder(string initialFolder)
		{
			var shell = m_package.GetService(typeof(SVsUIShell)) as IVsUIShell;

			IVsUIShell2 shell2 = shell as IVsUIShell2;

			if (shell2 != null)
			{
				// VSBROWSEINFOW is a struct, so the array passed to the dialog holds a copy. Both
				// copies point to the same unmanaged buffer, so reading browse.pwzDirName
				// afterwards sees the chosen folder.
				VSBROWSEINFOW browse;
				browse = new VSBROWSEINFOW();
				shell.GetDialogOwnerHwnd(out browse.hwndOwner);

				browse.lStructSize = (uint)Marshal.SizeOf(browse);

				browse.nMaxDirName = MAX_PATH;
				browse.pwzInitialDir = initialFolder ?? "";
				// MAX_PATH UTF-16 characters take MAX_PATH * 2 bytes. The string is copied out
				// before the finally block frees the buffer.
				browse.pwzDirName = Marshal.AllocCoTaskMem(MAX_PATH * 2);

				VSNSEBROWSEINFOW[] nseInfo = null;

				try
				{
					String title = "Open";
					int ret = shell2.GetDirectoryViaBrowseDlgEx(new VSBROWSEINFOW[] { browse }, null, title, null, nseInfo);

					if (VSConstants.S_OK == ret)
					{
						if (browse.pwzDirName != IntPtr.Zero)
						{
							return Marshal.PtrToStringUni(browse.pwzDirName);
						}
					}
				}
				finally
				{
					Marshal.FreeCoTaskMem(browse.pwzDirName);
				}
			}
			return String.Empty;
		}

		public DialogResult ShowDialog(IWin32Window topLevelWindow, Form form)
		{
			return form.ShowDialog(topLevelWindow);
		}

		public DialogResult ShowMessageBox(IWin32Window topLevelWindow, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return MessageBox.Show(topLevelWindow, text, caption, buttons, icon);
		}

		/// <summary>
		/// Uses Visual Studio's dialog owner and the main window title as the caption.
		/// </summary>
		internal DialogResult ShowMessageBox(string text, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return ShowMessageBox(TopLevelWindow, text, global::GaltaVan.NetMemProfiler.Application.DependencyConfig.MainWindowTitle, buttons, icon);
		}

		/// <summary>
		/// The window that Visual Studio names as the owner of dialogs.
		/// </summary>
		internal IWin32Window TopLevelWindow
		{
			get
			{
				// When the shell service is missing, the handle stays IntPtr.Zero and the message
				// box has no owner window.
				IntPtr hwndOwner = IntPtr.Zero;
				var shell = m_package.GetService(typeof(SVsUIShell)) as IVsUIShell;
				if (shell != null)
				{
					shell.GetDialogOwnerHwnd(out hwndOwner);
				}
				return new Win32Window(hwndOwner);
			}
		}

		/// <summary>
		/// The options are Visual Studio's own option pages.
		/// </summary>
		public override void ShowOptions()
		{
			m_package.DTE.ExecuteCommand("Tools.Options", "");
		}

		public override void ShowPropertyPages(SessionSettings settings, GaltaVan.Profiler.Memory.DataCollectionRuleCollection collectionRules,
			GaltaVan.Profiler.RealTime.Presenters.RealTimeLayoutsStorage realTimeLayouts)
		{
			// The editor presenter is disposed as soon as the modal dialog returns.
			using (var editor = new GaltaVan.Profiler.Settings.SettingsEditorPresenter(SessionFileManager, RemoteProfilingManager, RealTimeSeriesFactoryManager))
			{
				editor.PagesSet = GaltaVan.Profiler.Settings.PropertyPagesSet.SessionSettings;
				editor.SettingsName = "Session Settings";
				editor.HelpProvider = HelpProvider;
				editor.Settings = settings;
				editor.DataCollectionRules = collectionRules;
				editor.RealTimeLayoutsProvider = LayoutStorageProviderFactory.CreateStorageProvider(realTimeLayouts, true);
				DialogServices.ShowDialog(editor.ViewModel.Caption, editor.ViewModel);
			}
		}

		/// <summary>
		/// Visual Studio opens documents from files, so the source is written to a temporary file
		/// named for its language.
		/// </summary>
		public override void ShowSource(string sourceCode, SyntaxLanguage language)
		{
			// Example: IL gives ".il", FSharp gives ".fs" and every other language gives ".cs".
			// The "N" format writes the GUID as 32 hex digits without hyphens, so each call writes
			// a new file.
			string extension = language == SyntaxLanguage.IL ? ".il" : language == SyntaxLanguage.FSharp ? ".fs" : ".cs";
			string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
			File.WriteAllText(fileName, sourceCode);
			ShowSourceDocument(fileName, 1);
		}

		/// <summary>
		/// Creates and activates the view synchronously and wraps the result in a completed task.
		/// </summary>
		public override Task<IProfilerMainPresenter> CreateSessionPresenterAsync(CancellationToken cancellationToken)
		{
			return Task.FromResult(CreateView(true));
		}

		/// <summary>
		/// After the base reset, the internal layout of every open session document is reset as
		/// well. Failures are logged and stop the loop.
		/// </summary>
		public override void ResetLayout()
		{
			base.ResetLayout();

			// Also reset the internal docking layout of each document window
			try
			{
				EnvDTE.Documents documents = m_package.DTE.Documents;

				if (documents != null)
				{
					for (int docIx = 1, docCount = documents.Count; 
						docIx <= docCount; 
						docIx++)
					{
						var doc = m_package.DTE.Documents.Item(docIx);
						if (doc.ActiveWindow != null && (doc.ActiveWindow.Object is EditorPane2))
						{
							((EditorPane2)doc.ActiveWindow.Object).ResetLayout();
						}
					}
				}
			}
			catch (Exception e)
			{
				dbgLogger.Error("Failed to reset layout.", e);
			}
		}

		protected override void OnProjectLoaded(ProfilerProjectEventArgs e)
		{
			base.OnProjectLoaded(e);
		}

		protected override void OnProjectUnloaded(ProfilerProjectEventArgs e)
		{
			base.OnProjectUnloaded(e);
		}

		/// <summary>
		/// Gives the settings editor and other UI access to Visual Studio help through the package
		/// that owns it.
		/// </summary>
		private sealed class HelpProviderImpl : IHelpProvider
		{
			private VsProfilerApplication m_owner;

			internal HelpProviderImpl(VsProfilerApplication owner)
			{
				this.m_owner = owner;
			}

			public void ShowHelpContents()
			{
			}

			/// <summary>
			/// The topic id is passed as an F1 keyword.
			/// </summary>
			public void ShowHelpTopic(string topicId)
			{
				// If the help service is missing or is not a Help2, nothing is shown.
				var help = m_owner.m_package.GetService(typeof(SVsHelp)) as Microsoft.VisualStudio.VSHelp80.Help2;
				if (help != null)
				{
					help.DisplayTopicFromF1Keyword(topicId); 
				}
			}
		}


		/// <summary>
		/// A solution profiling type is routed to the build-and-start path for the startup
		/// projects, with no presenter, so FinishProfileProject creates a new view. Every other
		/// type uses the base launch.
		/// </summary>
		public override void LaunchFromProject(ProfilerProject project, IProfilerMainPresenter view)
		{
			if (project != null && project.StartInfo.ProfilingType == ProfilingType.VisualStudioSolution)
			{
			    BeginProfileProjects( m_package.GetStartupProject(), null, 
				    new SessionStartSettings 
				    {
					    Project = project, 
					    LoadSymbols = project.Settings.LoadSymbols != SymbolLoad.WhenViewable
				    },
				    ProjectStartType.Normal);
			    
				return;
			}
			base.LaunchFromProject(project, view);
		}

		internal void ProjectAssignedToWrapper(ProjectWrapper wrapper)
		{
		}

		internal bool IsInitialized
		{
			get { return initialized; }
		}

		/// <summary>
		/// The license check runs once. Its callback runs the update check. On success the test
		/// runner client is initialized and ApplicationStarted is reported. A failure is cached in
		/// canRun, so every later start is refused without asking again.
		/// </summary>
		public override bool DoInitialize()
		{
			if (!initialized)
			{
				initialized = true;
				canRun = true;
				if (!new GaltaVan.NetMemProfiler.Application.DependencyConfig(DialogServices).EnsureLicenseValid(false, false,
					delegate()
					{
						UpdateChecker.CheckForUpdates(DialogServices);
					}))
				{
					canRun = false;
				}
				if (canRun)
				{
					InitTestRunnerClient();

				    ApplicationStarted(true);
				}
			}

			return canRun;
		}

		internal bool ValidateProfessional()
		{
			// Only the Individual edition is rejected; every other edition passes.
			if (ProfilerSettings.Edition == ProfilerEdition.Individual)
			{
				DialogServices.ShowMessage("This feature is only available in the Professional and Enterprise edition of .NET Memory Profiler.", ".NET Memory Profiler",
					System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Only the Enterprise edition passes. Any other edition gets a message and false.
		/// </summary>
		internal bool ValidateEnterprise()
		{
			if (ProfilerSettings.Edition != ProfilerEdition.Enterprise)
			{
				DialogServices.ShowMessage("This feature is only available in the Enterprise edition of .NET Memory Profiler.", ".NET Memory Profiler",
					System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns a completed false task when no presenter can be found, the primary session is
		/// not a running ActiveSession, or its comparison is being modified.
		/// </summary>
		public override Task CollectSnapshotAsync(IProfilerMainPresenter presenter, string name, ICollection<ProfiledProcess> snapshotProcesses, SnapshotCollection snapshotCollection, bool isDebugSnapshot)
		{
			ProfilerMainPresenter mainPresenter = FindActivePresenter( presenter );
			if( mainPresenter == null )
				return Task.FromResult( false );

			var activeSession = mainPresenter.Comparison.PrimarySession as ActiveSession;
			if ( activeSession == null || activeSession.State != ActiveSessionState.Running || activeSession.Comparison.IsModifying)
			{
				return Task.FromResult( false );
			}

			bool sapshotAtDbgBreak = IsStoppedAtDbgBreak(activeSession);
			// When a profiled process is the one stopped at a debugger break, a CollectAndFetch
			// request is lowered to Collect. The base does not wait for the snapshot.
			if (sapshotAtDbgBreak && snapshotCollection == SnapshotCollection.CollectAndFetch)
			{
				snapshotCollection = SnapshotCollection.Collect;
			}
			return base.CollectSnapshotAsync( mainPresenter, name, snapshotProcesses, snapshotCollection, isDebugSnapshot );
		}

		/// <summary>
		/// True only when Visual Studio is stopped at a debugger break and the process being
		/// debugged is one of this session's profiled processes. The search stops at the first
		/// match.
		/// </summary>
		private bool IsStoppedAtDbgBreak(ActiveSession session)
		{
			bool snapshotAtDbgBreak = false;
			if (m_package.IsStoppedAtDbgBreak)
			{
				foreach (ProfiledProcess p in session.GetProfiledProcesses())
				{
					ProcessInfo procInfo = session.GetProcessInfo(p.Id);
					if (procInfo != null)
					{
						if (m_package.IsDebuggingProcess(procInfo.Id))
						{
							snapshotAtDbgBreak = true;
							break;
						}
					}
				}
			}
			return snapshotAtDbgBreak;
		}


		public override void CollectPeakSnapshot(IProfilerMainPresenter presenter)
		{
			ProfilerMainPresenter mainPresenter = FindActivePresenter( presenter );
			if( mainPresenter == null )
				return;

			var activeSession = mainPresenter.Comparison.PrimarySession as ActiveSession;
			if (activeSession == null || activeSession.State != ActiveSessionState.Running || activeSession.Comparison.IsModifying)
			{
				return;
			}

			// At a debugger break the peak snapshot is issued without waiting for it.
			if (IsStoppedAtDbgBreak(activeSession))
			{
				// Nothing is collected unless the session already has a pending peak snapshot. The
				// returned task is not awaited.
				if (activeSession.HasPendingPeakSnapshot)
					activeSession.CollectPendingPeakSnapshotAsync();
			}
			else
			{
				base.CollectPeakSnapshot( mainPresenter );
			}
		}

		/// <summary>
		/// For each project a start info is extracted. Extraction errors show a warning and skip
		/// that project, and None types are dropped. Azure emulator projects are refused for debug
		/// starts. The remaining projects are built one after another, and any Store app is then
		/// deployed. Only if every build and deploy succeeds does FinishProfileProject receive all
		/// the start infos. Being async void, the method returns to its caller at the first await.
		/// </summary>
		internal async void BeginProfileProjects( Project[] projects, IProfilerMainPresenter presenter, SessionStartSettings startSettings, ProjectStartType startType)
		{
			if (projects != null)
			{
				var package = m_package;

				bool projectConfigValid = true;

				List<Tuple<Project, ProfileProcessStartInfo>> startInfos = new List<Tuple<Project, ProfileProcessStartInfo>>();
				foreach (Project project in projects)
				{

					ProjectItem projectItem = null;
					// The selected solution item is passed only when exactly one item is selected
					// and one project is being started. ExtractWebProject2StartInfo uses it for
					// the CurrentPage start action.
					if (package.DTE.SelectedItems.Count == 1 && projects.Length == 1)
					{
						projectItem = package.DTE.SelectedItems.Item(1).ProjectItem;
					}

					ProfileProcessStartInfo processStartInfo = null;
					try
					{
						processStartInfo = ExtractProcessStartInfo( project, projectItem);
					}
					catch (ProfilerException ex)
					{
						this.ShowMessageBox(TopLevelWindow, ex.Message, ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					if( processStartInfo != null && processStartInfo.ProfilingType != ProfilingType.None )
					{
						if( processStartInfo.ProfilingType == ProfilingType.AzureComputeEmulator && startType == ProjectStartType.Debug )
						{
							DialogServices.ShowMessage("Debug profiling is not supported for Azure compute emulator projects.", ".NET Memory Profiler",
									System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
						} else
							startInfos.Add(Tuple.Create(project, processStartInfo));
					}
				}

				if (!projectConfigValid)
				{
					BeginProfileSolution(startInfos.Select(t => t.Item2).ToArray(), presenter, startSettings, startType);
				}
				else if (startInfos.Count > 0)
				{
					// Example: two startup projects in the Professional edition show this warning,
					// but both projects are still built and passed on.
					if (ProfilerSettings.Edition != ProfilerEdition.Enterprise && startInfos.Count > 1)
					{
						ShowMessageBox("The solution contains more than one startup project. Only the first started process will be profiled. To profile multiple processes in the same session, you need to use the Enterprise edition of .NET Memory Profiler.",
							MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}

					bool ok = false;
					foreach (var projInfo in startInfos)
					{
						// The first failed build stops the loop. InitializeFailed lets the user
						// continue without a build by answering Yes.
						BuildProjectResult result = await package.BuildProjectAsync(projInfo.Item1, false);
						switch (result)
						{
							case BuildProjectResult.Success:
								ok = true;
								break;
							case BuildProjectResult.InitializeFailed:
								var dialogResult = ShowMessageBox(TopLevelWindow, "Failed to initiate project build, possibly due to a conflict with another Visual Studio package. Do you want to start profiling without building the project?", ".NET Memory Profiler", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
								ok = dialogResult == DialogResult.Yes;
								break;
							case BuildProjectResult.Fail:
							default:
								ShowMessageBox(TopLevelWindow, "Failed to build, cannot start profiling.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
								ok = false;
								break;
						}

						if (!ok)
							break;
					}


					// ok is still true from the build loop here, so projects that need no deploy
					// keep it true and only a failed deploy stops the start.
					if (ok)
					{
						foreach (var projInfo in startInfos)
						{
							Project project = projInfo.Item1;
							ProfileProcessStartInfo processStartInfo = projInfo.Item2;
							if (NeedDeploy(processStartInfo))
							{
								ok = false;
								// Passing true to BuildProjectAsync is the deploy step, run only
								// for start infos that NeedDeploy selects.
								var result = await package.BuildProjectAsync(project, true);
								switch (result)
								{
									case BuildProjectResult.Success:
										ok = true;
										break;
									default:
										ShowMessageBox(TopLevelWindow, "Failed to deploy, cannot start profiling.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
										ok = false;
										break;
								}
							}
							if (!ok)
								break;
						}
					}

					if (ok)
						FinishProfileProject(startInfos.Select(t => t.Item2).ToArray(), startSettings, presenter, startType);
				}
			}

			
		}

		/// <summary>
		/// Builds the whole solution instead of single projects, with the same three outcomes as
		/// the per-project build, and then starts all the given processes.
		/// </summary>
		private async void BeginProfileSolution(ProfileProcessStartInfo[] processStartInfos, IProfilerMainPresenter presenter,
			SessionStartSettings startSettings, ProjectStartType startType)
		{
			BuildProjectResult result = await m_package.BuildSolutionAsync(false);

			bool ok = false;
			switch (result)
			{
				case BuildProjectResult.Success:
					ok = true;
					break;
				case BuildProjectResult.InitializeFailed:
					ok = ShowMessageBox(TopLevelWindow, "Failed to initiate solution build, possibly due to a conflict with another Visual Studio package. Do you want to start profiling without building the solution?", ".NET Memory Profiler", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
					break;
				case BuildProjectResult.Fail:
				default:
					ShowMessageBox(TopLevelWindow, "Failed to build, cannot start profiling.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					ok = false;
					break;
			}

			if (ok)
			{
				FinishProfileProject(processStartInfos, startSettings, presenter, startType);
			}
		}

		/// <summary>
		/// Only Store app start infos require a deploy before starting.
		/// </summary>
		private bool NeedDeploy(ProfileProcessStartInfo processStartInfo)
		{
			if( processStartInfo == null )
				return false;

			if (processStartInfo.ProfilingType == ProfilingType.WinStoreApp)
				return true;
			return false;

		}

		/// <summary>
		/// Both Visual Studio target types start the package's startup projects. Any other
		/// profiling type throws.
		/// </summary>
		internal void BeginProfileProject( 
			IProfilerMainPresenter presenter, 
			ProfilingType profilingType, 
			SessionStartSettings startInfo,
			ProjectStartType startType)
		{
			if (profilingType == ProfilingType.VisualStudioSolution)
			{
				BeginProfileProjects(m_package.GetStartupProject(), presenter, startInfo, startType);
			}
			else if (profilingType == ProfilingType.VisualStudioProject)
			{
				BeginProfileProjects(m_package.GetStartupProject(), presenter, startInfo, startType);
			}
			else
			{
				throw new InvalidOperationException("Cannot only use BeginProfileProject for solution targets");
			}
		}

		private bool FinishProfileProject( ProfileProcessStartInfo processStartInfo, SessionStartSettings startSettings, IProfilerMainPresenter presenter, ProjectStartType startType)
		{
			return FinishProfileProject(new ProfileProcessStartInfo[] { processStartInfo }, startSettings, presenter, startType);
		}

		/// <summary>
		/// Each start info first passes through UpdateStartInfo. Null and None results are dropped,
		/// and a ProfilerException shows a warning and abandons the whole start. If anything
		/// remains, a view is created when none was given, a debug start gets a DbgProcessStarter,
		/// and StartProfilerAsync is started without being awaited. The result is true when a start
		/// was issued.
		/// </summary>
		private bool FinishProfileProject(ProfileProcessStartInfo[] processStartInfos, SessionStartSettings startSettings, IProfilerMainPresenter presenter, ProjectStartType startType)
		{
			using (Logger.LogScope( dbgLogger, "FinishProfileProject" ))
			{
				bool isStdProject = false;

				List<ProfileProcessStartInfo> finalStartInfos = new List<ProfileProcessStartInfo>();

				foreach (var processStartInfo in processStartInfos)
				{
					try
					{
						ProfileProcessStartInfo newInfo = UpdateStartInfo(processStartInfo);

						if (newInfo != null)
						{
							if (newInfo.ProfilingType != ProfilingType.None)
							{
								finalStartInfos.Add(newInfo);
							}
						}
					}
					catch (ProfilerException ex)
					{
						ShowMessageBox(TopLevelWindow, ex.Message, ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						return false;
					}
				}

				if (finalStartInfos.Count > 0)
				{
					if( presenter == null )
						presenter = CreateView();

					if (startType == ProjectStartType.Debug)
					{
						// A debug start needs settings to carry the process starter, so missing
						// settings are created with the default symbol rule.
						if (startSettings == null)
						{
							startSettings = new SessionStartSettings
							{
								LoadSymbols = DefaultSettings.LoadSymbols != SymbolLoad.WhenViewable
							};
						}
						// The debug starter is tied to the presenter's event invoker, which is why
						// a presenter must exist before this point.
						startSettings.ProcessStarter = new DbgProcessStarter(this, presenter.Comparison.EventInvoker);
					}
					else if (isStdProject)
					{
						startSettings.ProcessStarter = new InterceptedTargetsStarter(this);
					}
					StartProfilerAsync( presenter, finalStartInfos, null, null, startSettings).Forget();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Web sites, recognised by a WebSiteType property, and web applications, recognised by the
		/// type GUID, take the web path. Other projects are tested in order for Silverlight, F#,
		/// Store app and Azure, so a project carrying several type GUIDs takes the first match.
		/// Anything else uses the standard build properties, and a project without build properties
		/// yields null.
		/// </summary>
		private ProfileProcessStartInfo ExtractProcessStartInfo(Project project, ProjectItem projItem)
		{
			MemProfilerVSPackage package = m_package;

			EnvDTE.Properties projProps = project.Properties;
			object webSiteType = null;
			if (projProps != null)
			{
				webSiteType = GetPropertyValue(projProps, "WebSiteType");
			}

			bool isWebApplication = IsWebApplication(project);

			if (webSiteType == null && !isWebApplication)
			{
				if (IsSilverlightApplication(project))
				{
					return ExtractSilverlightStartInfo(project);
				}
				else if (IsFSharpApplication(project))
				{
					return ExtractFSharpStartInfo(project);
				}
				else if (IsWinStoreApplication(project))
				{
					return ExtractWinStoreStartInfo(project, true);
				}
				else if (IsAzureProject(project))
				{
					return ExtractAzureProjectStartInfo(project);
				}
				else
				{
					EnvDTE.Properties buildProps = package.GetProjectBuildProperties(project, false);
					if (buildProps != null)
					{
						return ExtractStdProjectStartInfo(project, buildProps);
					}
				}
			}
			else
			{
				return ExtractWebProject2StartInfo(project, projItem);
			}
			return null;
		}

		/// <summary>
		/// A Store app info that has no WinStoreApp yet is resolved from its ProgramPath folder
		/// now, after the deploy build. If no app is found there it throws, and
		/// FinishProfileProject turns that into a warning. Every other info is returned unchanged.
		/// </summary>
		private ProfileProcessStartInfo UpdateStartInfo(ProfileProcessStartInfo startInfo)
		{
			if (startInfo != null)
			{
				switch (startInfo.ProfilingType)
				{
					case ProfilingType.WinStoreApp:
						if (startInfo.WinStoreApp == null)
						{
							var app = WinStoreHelper.Default.GetAppFromFolder(startInfo.ProgramPath);
							if (app != null)
							{
								return new ProfileProcessStartInfo(app);
							}
							else
							{
								throw new ProfilerException(String.Format(GaltaVan.Profiler.Presenters.ProfilerCultureInfo.CurrentCulture,
									"Failed to launch Windows Store application from folder '{0}'", startInfo.ProgramPath));
							}
						}
						break;
				}
			}
			return startInfo;
		}

		/// <summary>
		/// buildProps may be a DTE Properties collection or, for F#, a plain configuration object;
		/// GetPropertyValue reads both. A missing or non-integer StartAction counts as None and
		/// yields null. Project starts use the local output or a web URL depending on ProjectType.
		/// Program starts an external program. URL chooses between a browser-hosted WPF app and an
		/// IIS request.
		/// </summary>
		private ProfileProcessStartInfo ExtractStdProjectStartInfo( Project project, object buildProps )
		{
			VsStartAction startAction = VsStartAction.None;
			VsProjectType projectType = VsProjectType.Local;

			bool hostInBrowser = false;

			object startActionObj = GetPropertyValue(buildProps, "StartAction");
			if (startActionObj is int )
			{
				startAction = (VsStartAction)(int)startActionObj;
			}

			object projectTypeObj = GetPropertyValue(project.Properties, "ProjectType");
			if (projectTypeObj is int )
			{
				projectType = (VsProjectType)(int)projectTypeObj;
			}
			
			switch (startAction)
			{
				case VsStartAction.Project:
					if (projectType == VsProjectType.Local)
					{
						return ExtractLocalProjectStartInfo(project, buildProps);
					}
					else if (projectType == VsProjectType.Web)
					{
						return ExtractWebProjectStartInfo(project, buildProps);
					}
					else
					{
						return null;
					}
					
				case VsStartAction.Program:
					return ExtractProgramStartInfo(project, buildProps);

				case VsStartAction.URL:
					object obj = GetPropertyValue(project.Properties, "WPFProjectExtender.HostInBrowser");
					if (obj != null)
					{
						try
						{
							// Convert.ChangeType accepts a bool, the string "True" or a nonzero
							// number. A conversion failure is logged and leaves hostInBrowser
							// false.
							hostInBrowser = (bool)Convert.ChangeType(obj, typeof(bool));
						}
						catch (Exception ex)
						{
							if (ExceptionManager.IsFatalException(ex))
							{
								throw;
							}

							dbgLogger.Error("Failed to retrieve hostInBrowser: " +
								obj.ToString());
						}
					}

					if (hostInBrowser)
					{
						return ExtractBrowserAppStartInfo(project, buildProps);
					}
					else
					{
						return ExtractUrlStartInfo(project, buildProps);
					}

				default:
					return null;
			}
		}
		
		/// <summary>
		/// The active configuration's Object is read through its non-public projectConfig field,
		/// and that object serves as the build properties read by reflection. Any non-fatal
		/// failure, including a missing field or a null configuration object, becomes a
		/// ProfilerException, which BeginProfileProjects shows as a warning.
		/// </summary>
		private ProfileProcessStartInfo ExtractFSharpStartInfo( Project project )
		{
			var package = m_package;
			EnvDTE.Configuration dteConfig = MemProfilerVSPackage.GetActiveConfiguration(project);
			try
			{
				var obj = dteConfig.Object;
				var configInfo = obj.GetType().GetField("projectConfig", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
			
				return ExtractStdProjectStartInfo(project, configInfo);
			}
			catch( Exception e )
			{
				if (ExceptionManager.IsFatalException(e))
					throw;

				dbgLogger.Warn("Failed to extract F# project start info.", e);
				throw new ProfilerException("Failed to extract F# project start info.");
			}
		}

		/// <summary>
		/// Missing or non-bool flags default to IIS Express on, the express emulator on and the
		/// storage emulator off. UseFullEmulator is the inverse of the express flag. Profile name,
		/// solution-relative project name and project folder must be non-empty, and the output path
		/// must be non-null; otherwise a ProfilerException explains which value is missing.
		/// </summary>
		private ProfileProcessStartInfo ExtractAzureProjectStartInfo(Project project)
		{
			EnvDTE.Properties buildProps = m_package.GetProjectBuildProperties(project, false);
			EnvDTE.Properties projProps = project.Properties;
			
			object useIisExpressObj = GetPropertyValue( projProps, "UseIISExpress");
			bool useIisExpress = useIisExpressObj is bool ? (bool)useIisExpressObj : true;

			object useEmulatorExpressObj = GetPropertyValue( projProps, "UseEmulatorExpress");
			bool useEmulatorExpress = useEmulatorExpressObj is bool ? (bool)useEmulatorExpressObj : true;

			object startStorageObj = GetPropertyValue( projProps, "StartDevelopmentStorage");
			bool startStorageEmulator = startStorageObj is bool ? (bool)startStorageObj : false;

			string configName = project.ConfigurationManager.ActiveConfiguration.ConfigurationName;
			string platformName = project.ConfigurationManager.ActiveConfiguration.PlatformName;

			string serviceConfig = GetPropertyValue( projProps, "LocalProfileName") as string;
			if( string.IsNullOrEmpty(serviceConfig) )
			{
				throw new ProfilerException( "Failed to retrieve profile name from Azure configuration." );
			}

			string projectFolder = GetPropertyValue(projProps, "FullPath") as string;
			string outputPath = GetPropertyValue(buildProps, "OutputPath") as string;

			string projectSlnName = FindProjectSolutionName(project);
			if( string.IsNullOrEmpty(projectSlnName) )
			{
				throw new ProfilerException( "Failed to retrieve Azure project name." );
			}

			if (string.IsNullOrEmpty(projectFolder))
			{
				throw new ProfilerException("Failed to retrieve project folder from Azure configuration.");
			}

			if (outputPath == null)
			{
				throw new ProfilerException("Failed to retrieve project output path from Azure configuration.");
			}
			
			return new AzureComputeEmulatorStartInfo(m_package.DTE.Solution.FullName, projectFolder, projectSlnName, outputPath)
			{
				UseIisExpress = useIisExpress,
				UseFullEmulator = !useEmulatorExpress,
				ServiceConfiguration = serviceConfig,
				Platform = platformName,
				Configuration = configName,
				StartStorageEmulator = startStorageEmulator
			};
		}

		/// <summary>
		/// Walks up through parent hierarchies for as long as the parent is an IVsProject, putting
		/// each root name in front with a backslash. Example: a project named "Web" whose parent is
		/// named "Cloud" gives "Cloud\Web". Any level without a string name yields null.
		/// </summary>
		private string FindProjectSolutionName(Project project)
		{
			var vsProject = m_package.GetVsProject(project);
			String result = "";
			var hier = vsProject as IVsHierarchy;
			while( hier != null )
			{
				object nameObj;
				if( hier.GetProperty((uint)VSConstants.VSITEMID.Root, (int)__VSHPROPID.VSHPROPID_Name, out nameObj) == VSConstants.S_OK
					&& nameObj is string )
				{
					if( string.IsNullOrEmpty(result) )
					{
						result = (string)nameObj;
					} else 
					{ 
						result = (string)nameObj + "\\" + result;
					}
				}
				else
				{
					return null;
				}
				IVsProject nextProj = null;
				object parentObj;
				if (hier.GetProperty((uint)VSConstants.VSITEMID.Root, (int)__VSHPROPID.VSHPROPID_ParentHierarchy, out parentObj) == VSConstants.S_OK)
				{
				    nextProj = parentObj as IVsProject;
				}

				hier = nextProj as IVsHierarchy;
			}
			return result;
		}

		/// <summary>
		/// Compares projects by UniqueName and returns baseName followed by the project's Name, or
		/// null when the project is not in the collection.
		/// </summary>
		private string FindProjectSolutionPath(Projects projects, Project project, string baseName)
		{
			foreach( object project2Obj in projects )
			{
				Project project2 = (Project)project2Obj;
				if (project2.UniqueName == project.UniqueName )
				{
					return baseName + project.Name;
				}
			}
			return null;
		}

		/// <summary>
		/// A browser-hosted WPF app is started from its StartURL. An empty or missing URL yields
		/// null.
		/// </summary>
		private ProfileProcessStartInfo ExtractBrowserAppStartInfo(Project project, object buildProperties)
		{
			string startUrl = GetPropertyValue(buildProperties, "StartURL") as string;
			if (!string.IsNullOrEmpty(startUrl))
			{
				return new ProfileProcessStartInfo(ProfilingType.WpfBrowserApplication, startUrl);
			}
			return null;
		}

		/// <summary>
		/// The external program runs with the project's start arguments and working directory. A
		/// missing program path yields null.
		/// </summary>
		private ProfileProcessStartInfo ExtractProgramStartInfo(Project project, object buildProperties)
		{
			string startProgram = GetPropertyValue(buildProperties, "StartProgram") as string;
			if (!string.IsNullOrEmpty(startProgram))
			{
				var result = new ProfileProcessStartInfo(ProfilingType.Application, startProgram)
				{
					ProgramArguments = GetPropertyValue(buildProperties, "StartArguments") as string,
					WorkingDirectory = GetPropertyValue(buildProperties, "StartWorkingDirectory") as string
				};

				return result;
			}
			return null;
		}

		private ProfileProcessStartInfo ExtractWebProjectStartInfo(Project project, object buildProperties)
		{
			string fullUrl = null;
			string startPage = GetPropertyValue(buildProperties, "StartPage") as string;
			string url = GetPropertyValue(project.Properties, "URL") as string;

			if (startPage != null && startPage.Length > 0 &&
						url != null && url.Length > 0)
			{
				fullUrl = url + startPage;
			}

			if (fullUrl != null)
			{
				return new ProfileProcessStartInfo( ProfilingType.IIS, "ASP.NET")
				{
					RequestUrl = fullUrl
				};
			}
			return null;
		}

		/// <summary>
		/// First settles the site type. A web site takes its WebSiteType, with a local or remote
		/// host switched to IIS Express when the command line names it. A web application takes IIS
		/// Express, then IIS or its express variant, then the file-system development server. That
		/// choice also selects which property-name set is read. The start action then fills in the
		/// request URL, a connect program or nothing.
		/// </summary>
		private ProfileProcessStartInfo ExtractWebProject2StartInfo(Project project, ProjectItem projItem)
		{
			EnvDTE.Properties projProps = project.Properties;
			if (projProps != null)
			{
				var package = m_package;

				VsWebSiteType webSiteType;
				WebSiteProperties webSiteProps;
				if (!IsWebApplication(project))
				{
					object webSiteTypeObj = GetPropertyValue(projProps, "WebSiteType");
					if( !(webSiteTypeObj is int) )
						return null;

					webSiteType = (VsWebSiteType)(int)webSiteTypeObj;

					if (webSiteType == VsWebSiteType.LocalHost || webSiteType == VsWebSiteType.RemoteHost)
					{
						if (UseIISExpress(project))
						{
							webSiteType = VsWebSiteType.IISExpress;
						}
					} 
					webSiteProps = WebSiteProps;
				}
				else
				{
					object useIisObj = GetPropertyValue(projProps, "WebApplication.UseIIS");
					object useIisExpObj = GetPropertyValue(projProps, "WebApplication.UseIISExpress");
					if (useIisExpObj is bool && (bool)useIisExpObj) {
						webSiteType = VsWebSiteType.IISExpress;
					} 
					else if (useIisObj is bool && (bool)useIisObj)
					{
						if (UseIISExpress(project))
						{
							webSiteType = VsWebSiteType.IISExpress;
						}
						else
						{
							webSiteType = VsWebSiteType.LocalHost;
						}
					}
					else
					{
						webSiteType = VsWebSiteType.File;
					}
					webSiteProps = WebAppProps;
				}


				var processStartInfo = new ProfileProcessStartInfo();
				var baseUrl = "";
				int port = 0;

				// Coalescing to "" matters because SplitUrl passes the URL to Regex.Match, which
				// throws on null.
				var browseUrl = GetPropertyValue(projProps, webSiteProps.BrowseUrl) as string ?? "";
				switch( webSiteType )
				{
					case VsWebSiteType.File:
						{
							var serverPortObj = GetPropertyValue(projProps, webSiteProps.ServerPort);
							try
							{
								// A null port converts to 0. A value that cannot be cast also
								// leaves 0.
								port = Convert.ToInt32(serverPortObj);
							}
							catch (InvalidCastException) { }

							baseUrl = "http://<webdev>/";
							String protocol, host, origPort, resource;
							if (SplitUrl(browseUrl, out protocol, out host, out origPort, out resource))
							{
								if (resource.Length > 0 && resource[0] == '/')
									resource = resource.Substring(1);
								baseUrl += resource;
							}

							// Version2 is the default. A TargetFramework value of 0x40000 or more,
							// stored either as uint or as int, selects Version4.
							Profiler.WebDevVersion webDev = Profiler.WebDevVersion.Version2;
							object targetFrameworkObj = GetPropertyValue(projProps, "TargetFramework");
							if (targetFrameworkObj is uint)
							{
								if ((uint)targetFrameworkObj >= 0x000040000)
								{
									webDev = Profiler.WebDevVersion.Version4;
								}
							}
							else if (targetFrameworkObj is int && (int)targetFrameworkObj >= 0x000040000)
							{
								webDev = Profiler.WebDevVersion.Version4;
							}
							processStartInfo.ProfilingType = ProfilingType.WebDevServer;
							processStartInfo.WebDevVersion = webDev;
							processStartInfo.ProgramPath = GetPropertyValue(projProps, webSiteProps.FullPath) as string;
							processStartInfo.VirtualPath = resource;
							processStartInfo.WebPort = port;
							break;
						}
					case VsWebSiteType.RemoteHost:
					case VsWebSiteType.LocalHost:
						{
							processStartInfo.ProfilingType = ProfilingType.IIS;
							// The Enterprise edition may profile every process of the server;
							// other editions only the first managed one.
							processStartInfo.AllowedProcesses = GaltaVan.Profiler.ProfilerSettings.Edition == GaltaVan.Profiler.ProfilerEdition.Enterprise ?
								AllowedProcess.All : AllowedProcess.FirstManaged;

							baseUrl = browseUrl;
							break;
						}
					case VsWebSiteType.IISExpress:
						// May leave ProfilingType at None, in which case this method returns null
						// below.
						InitIISExpressStartInfo(projProps, processStartInfo);
						baseUrl = browseUrl;
						break;
				}


				if (baseUrl.Length > 0 && baseUrl[baseUrl.Length - 1] != '/')
					baseUrl += '/';

				var startActionObj = GetPropertyValue(projProps, webSiteProps.StartAction);

				if (startActionObj != null)
				{
					var startAction = (VsWebStartAction)(int)startActionObj;
					switch (startAction)
					{
						case VsWebStartAction.CurrentPage:
							string pageName = "";
							if (projItem != null)
							{

								// The page comes from the selected item's RelativeURL when that is
								// available. Without a selected item the request targets baseUrl
								// alone.
								pageName = GetPropertyValue(projItem.Properties, "RelativeURL") as string ?? "";

								// RelativeURL is not returned for all file types.
								// Try to calculate it ourselves:
								if (pageName.Length == 0)
								{
									var projLocPath = GetPropertyValue(projProps, "LocalPath") as string;
									var projItemLocPath = GetPropertyValue(projItem.Properties, "LocalPath") as string;

									if (!string.IsNullOrEmpty(projLocPath) && !string.IsNullOrEmpty(projItemLocPath))
									{
										if (!projLocPath.EndsWith("\\"))
											projLocPath += "\\";
										if (projItemLocPath.StartsWith(projLocPath, StringComparison.OrdinalIgnoreCase))
										{
											// Example: a project path "C:\Web" and an item
											// "C:\Web\Pages\Page.aspx.cs" give "Pages\Page.aspx".
											// The trailing backslash added to the project path
											// keeps the prefix test from matching a sibling folder
											// such as "C:\WebOld". The comparison ignores case.
											pageName = GetValidPageName(projItemLocPath.Substring(projLocPath.Length));
										}
									}
								}
							}
							processStartInfo.RequestUrl = baseUrl + pageName;
							break;
						case VsWebStartAction.StartPage:
							{
								var startPage = GetPropertyValue(projProps, webSiteProps.StartPage) as string;
								if (startPage != null)
								{
									processStartInfo.RequestUrl = baseUrl + startPage;
								}
								break;
							}
						case VsWebStartAction.Program:
							{
								var startProgram = GetPropertyValue(projProps, "StartProgram") as string;
								if (startProgram != null)
								{
									// A Program start action launches that program through
									// ConnectStartInfo instead of requesting a URL.
									processStartInfo.ConnectStartInfo = new ProcessStartInfo
									{
										FileName = startProgram,
										Arguments = GetPropertyValue(projProps, "StartArguments") as string,
										WorkingDirectory = GetPropertyValue(projProps, "StartWorkingDirectory") as string
									};
								}
								break;
							}
						case VsWebStartAction.Url:
							processStartInfo.RequestUrl = GetPropertyValue(projProps, "StartURL") as string;
							break;

					}
				}

				// A start info whose type was never set yields null, so the project is skipped.
				if (processStartInfo.ProfilingType != ProfilingType.None)
				{
					return processStartInfo;
				}
			}
			return null;
		}

		private void InitIISExpressStartInfo(EnvDTE.Properties props, ProfileProcessStartInfo processStartInfo)
		{
			string iisUrl = GetPropertyValue(props, "WebApplication.IISUrl") as string;
			if (string.IsNullOrEmpty(iisUrl))
			{
				iisUrl = GetPropertyValue(props, "BrowseURL") as string;
			}
			string cmdLine = GetPropertyValue(props, "WebApplication.DevelopmentServerCommandLine") as string;
			if (string.IsNullOrEmpty(cmdLine))
			{
				cmdLine = GetPropertyValue(props, "DevelopmentServerCommandLine") as string;
			}

			int webPort = 0;
			if (iisUrl != null)
			{
				try
				{
					Uri uri = new Uri(iisUrl);
					webPort = uri.Port;
				}
				catch (Exception ex)
				{
					if (ExceptionManager.IsFatalException(ex))
						throw;
					dbgLogger.Warn("Failed to parse IISUrl", ex);
				}
			}

			bool use64bit = GetUseIISExpress64();
			processStartInfo.RunAs64Bit = use64bit;

			if (webPort != 0 && !string.IsNullOrEmpty(cmdLine) )
			{
				string siteName = ExtractIisExpressArgument(cmdLine, IisExpressSiteArg);
				string iisConfig = ExtractIisExpressArgument(cmdLine, IisExpressConfigArg);
				string appPool = ExtractIisExpressArgument(cmdLine, IisExpressAppPoolArg);

				if (!string.IsNullOrEmpty(siteName))
				{
					processStartInfo.ProfilingType = ProfilingType.IISExpress;
					// The 64-bit IIS Express is installed under the 64-bit Program Files folder.
					processStartInfo.ProgramPath = use64bit
						? Path.Combine(Environment.GetEnvironmentVariable("ProgramW6432") ?? "", "IIS Express\\iisexpress.exe")
						: IISExpressHelper.GetIISExpressPath();
					processStartInfo.WebPort = webPort;
					processStartInfo.IISExpressConfig = iisConfig;
					processStartInfo.IISExpressAppPool = appPool;
					processStartInfo.Site = siteName;
				}
			}

			processStartInfo.AllowedProcesses = GaltaVan.Profiler.ProfilerSettings.Edition == GaltaVan.Profiler.ProfilerEdition.Enterprise ?
				AllowedProcess.All : AllowedProcess.FirstManaged;
		}

		/// <summary>
		/// The user registry root is consulted first and the application root second. The first one
		/// holding an integer value decides, and with neither the 32-bit server is used.
		/// </summary>
		private bool GetUseIISExpress64()
		{
			using( RegistryKey userRoot = Package.UserRegistryRoot )
			{
				bool? use64 = GetUseIISExpress64( userRoot );
				if (use64.HasValue)
					return use64.Value;
			}

			using (RegistryKey defaultRoot = Package.ApplicationRegistryRoot)
			{
				bool? use64 = GetUseIISExpress64(defaultRoot);
				if (use64.HasValue)
					return use64.Value;
			}

			return false;
		}

		/// <summary>
		/// Reads Use64BitIISExpress under the WebProjects key, where any nonzero integer means
		/// true. A missing key or a non-integer value gives null, so the caller moves on to the
		/// next root.
		/// </summary>
		private bool? GetUseIISExpress64(RegistryKey registryRoot)
		{
			if( registryRoot != null )
			{
				using (RegistryKey webKey = registryRoot.OpenSubKey(@"WebProjects"))
				{
					if (webKey != null)
					{
						var use64Obj = webKey.GetValue(@"Use64BitIISExpress");
						if (use64Obj is int)
						{
							return (int)use64Obj != 0;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Searches for "/arg:" ignoring case. Example: in "/site:\"My Site\" /apppool:Clr4",
		/// "site" gives "My Site", read up to the closing quote, and "apppool" gives "Clr4", read
		/// up to the next space, quote or end of string. A missing argument, or an opening quote
		/// with no closing quote, gives "".
		/// </summary>
		private static string ExtractIisExpressArgument(string cmdLine, string arg)
		{
			const string argStart = @"/";
			string argSearch = argStart + arg + ":";

			string argValue = String.Empty;
			int argStartPos = cmdLine.IndexOf(argSearch, StringComparison.OrdinalIgnoreCase);

			if (argStartPos >= 0)
			{
				argStartPos += argSearch.Length;

				if (cmdLine[argStartPos] == '"')
				{
					argStartPos += 1;

					int argEndPos = cmdLine.IndexOf('"', argStartPos);
					if (argEndPos >= 0)
					{
						argValue = cmdLine.Substring(argStartPos, argEndPos - argStartPos);
					}
				}
				else
				{
					int argEndPos = cmdLine.IndexOfAny(new char[] { ' ', '"' }, argStartPos);
					if (argEndPos < 0)
					{
						argEndPos = cmdLine.Length;
					}
					argValue = cmdLine.Substring(argStartPos, argEndPos - argStartPos);
				}
			}

			return argValue;
		}
		
		// Loop to find first valid page extension (e.g. "Page.aspx.cs" --> "Page.aspx")
		private string GetValidPageName(string pageName)
		{
			while (true)
			{
				if (!Path.HasExtension(pageName))
					return "";
				string extList = Path.GetExtension(pageName).ToLower();

				foreach (string startPageExt in ValidPageExtensions)
				{
					if (extList == startPageExt)
					{
						return pageName;
					}
				}
				pageName = pageName.Substring(0, pageName.Length - extList.Length);
			}
		}

		/// <summary>
		/// An IIS request for the configured StartURL. An empty or missing URL yields null.
		/// </summary>
		private ProfileProcessStartInfo ExtractUrlStartInfo(Project project, object buildProperties)
		{
			string startUrl = GetPropertyValue(buildProperties, "StartURL") as string;
			if (startUrl != null && startUrl.Length > 0)
			{
				return new ProfileProcessStartInfo(ProfilingType.IIS, "ASP.NET")
				{
					RequestUrl = startUrl
				};
			}
			return null;
		}

		/// <summary>
		/// Class libraries are refused first. The program path is FullPath, OutputPath and
		/// OutputFileName joined with Path.Combine. Example: "C:\Proj\", "bin\Debug\" and "App.exe"
		/// give "C:\Proj\bin\Debug\App.exe". If any of the three is missing, the result is null.
		/// </summary>
		private ProfileProcessStartInfo ExtractLocalProjectStartInfo(Project project, object buildProperties) 
		{
			CheckStartLocalProject(project);

			string outputFileName = GetPropertyValue(project.Properties, "OutputFileName") as string;
			string fullPath = GetPropertyValue(project.Properties, "FullPath") as string;
			string outputPath = GetPropertyValue(buildProperties, "OutputPath") as string;

			if (fullPath != null && fullPath.Length > 0 &&
					outputPath != null && outputPath.Length > 0 &&
					outputFileName != null && outputFileName.Length > 0)
			{
				string programPath = Path.Combine(fullPath, outputPath);
				programPath = Path.Combine(programPath, outputFileName);

				return new ProfileProcessStartInfo(ProfilingType.Application, programPath)
				{
					ProgramArguments = GetPropertyValue(buildProperties, "StartArguments") as string,
					WorkingDirectory = GetPropertyValue(buildProperties, "StartWorkingDirectory") as string
				};
			}
			return null;
		}

		/// <summary>
		/// Only an OutputType that converts to 2 is refused. Values that do not convert are
		/// ignored.
		/// </summary>
		private void CheckStartLocalProject(Project project)
		{
			object outputTypeObj = GetPropertyValue(project.Properties, "OutputType");
			if (outputTypeObj != null)
			{
				try
				{
					if (Convert.ToInt32(outputTypeObj) == 2)
					{ // Class Library
						throw new ProfilerException("A project with an Output Type of Class Library cannot be profiled directly.");
					}
				}
				catch (ProfilerException)
				{
					// Rethrown here so the general catch below cannot swallow the class-library
					// refusal.
					throw;
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Looks for the package in the AppX folder under the output path. An installed app gives a
		/// full start info. Otherwise, when allowUninstalled is true, the info carries only the
		/// folder, which UpdateStartInfo resolves after the deploy build.
		/// </summary>
		private ProfileProcessStartInfo ExtractWinStoreStartInfo(Project project, bool allowUninstalled)
		{
			EnvDTE.Properties buildProps = m_package.GetProjectBuildProperties(project, false);

			string fullPath = GetPropertyValue(project.Properties, "FullPath") as string;
			string outputPath = GetPropertyValue(buildProps, "OutputPath") as string;
			string outputFilename = GetPropertyValue(project.Properties, "OutputFileName") as string;

			
			if (!String.IsNullOrEmpty(fullPath) && !String.IsNullOrEmpty(outputPath) && !String.IsNullOrEmpty(outputFilename))
			{
				var appxRootPath = Path.Combine(
										Path.Combine(fullPath, outputPath), "AppX");
				var app = WinStoreHelper.Default.GetAppFromFolder(appxRootPath);
				if (app != null)
				{
					return new ProfileProcessStartInfo(app);
				} else if( allowUninstalled )
					return new ProfileProcessStartInfo(ProfilingType.WinStoreApp, appxRootPath);
			}

			return null;
		}

		/// <summary>
		/// SpecificPage combines FullPath with the start page URL using Path.Combine and sends that
		/// as the request. DynamicPage and OutOfBrowser start the .xap package from the output
		/// folder, with a start type matching the action. Other actions, missing values or missing
		/// build properties yield null.
		/// </summary>
		private ProfileProcessStartInfo ExtractSilverlightStartInfo(Project project)
		{
			EnvDTE.Properties buildProps = m_package.GetProjectBuildProperties(project, false);
			if (buildProps != null)
			{
				VsSilverlightStartAction startAction = VsSilverlightStartAction.None;

				object startActionObj = GetPropertyValue(project.Properties, "SilverlightProject.DebugStartAction");
				if (startActionObj is int)
				{
					startAction = (VsSilverlightStartAction)(int)startActionObj;
				}

				var startInfo = new ProfileProcessStartInfo();
				startInfo.ProfilingType = ProfilingType.Silverlight;

				bool ok = false;
				switch (startAction)
				{
					case VsSilverlightStartAction.SpecificPage:
					{
						string startPageUrl = GetPropertyValue(project.Properties, "SilverlightProject.StartPageUrl") as string;
						string fullPath = GetPropertyValue(project.Properties, "FullPath") as string;

						if (!string.IsNullOrEmpty(startPageUrl) && !string.IsNullOrEmpty(fullPath))
						{
							string requestUrl = Path.Combine(fullPath, startPageUrl);
							startInfo.SilverlightStartType = SilverlightStartType.RequestUrl;
							startInfo.RequestUrl = requestUrl;
							ok = true;
						}
						break;
					}
					case VsSilverlightStartAction.DynamicPage:
					case VsSilverlightStartAction.OutOfBrowser:
					{
						string xapName = GetPropertyValue(project.Properties, "SilverlightProject.XapFilename") as string;
						string fullPath = GetPropertyValue(project.Properties, "FullPath") as string;
						string outputPath = GetPropertyValue(buildProps, "OutputPath") as string;
						if (!string.IsNullOrEmpty(xapName) && !string.IsNullOrEmpty(fullPath) && !string.IsNullOrEmpty(outputPath))
						{
							string programPath = Path.Combine(fullPath, Path.Combine(outputPath, xapName));
							startInfo.SilverlightStartType = startAction == VsSilverlightStartAction.DynamicPage ?
								SilverlightStartType.ApplicationPackage : SilverlightStartType.OutOfBrowserApplicationPackage;
							startInfo.ProgramPath = programPath;
							ok = true;
						}
						break;
					}
				}

				if (ok)
				{

				    return startInfo;
				}
			}

			return null;
		}

		/// <summary>
		/// True when the project's type GUID list contains the web application GUID. The other
		/// Is... helpers below test their own GUIDs the same way.
		/// </summary>
		private bool IsWebApplication(Project project)
		{
			var package = m_package;
			bool result = false;
			var projTypeGuids = package.GetProjectTypeGuids(project);
			if (Array.IndexOf(projTypeGuids, WebApplicationProjectTypeGuid) >= 0)
				result = true;

			return result;
		}
		
		
		private bool IsAzureProject(Project project)
		{
			var package = m_package;
			bool result = false;
			var projTypeGuids = package.GetProjectTypeGuids(project);
			if (Array.IndexOf(projTypeGuids, AzureProjectTypeGuid) >= 0)
				result = true;

			return result;
		}

		private bool IsSilverlightApplication(Project project)
		{
			var package = m_package;
			bool result = false;
			var projTypeGuids = package.GetProjectTypeGuids(project);
			if (Array.IndexOf(projTypeGuids, SilverlightApplicationProjectTypeGuid) >= 0)
				result = true;
			return result;
		}

		/// <summary>
		/// Either the C# or the VB.NET Store app GUID is enough.
		/// </summary>
		private bool IsWinStoreApplication(Project project)
		{
			var package = m_package;
			bool result = false;
			var projTypeGuids = package.GetProjectTypeGuids(project);
			foreach (Guid winStoreProjTypeGuid in WinStoreAppProjectTypeGuids)
			{
				if (Array.IndexOf(projTypeGuids, winStoreProjTypeGuid) >= 0)
				{
					result = true;
					break;
				}
			}
			return result;
		}

		private bool IsFSharpApplication(Project project)
		{
			var package = m_package;
			var projTypeGuids = package.GetProjectTypeGuids(project);
			return Array.IndexOf(projTypeGuids, FSharpApplicationProjectTypeGuid) >= 0;
		}

		/// <summary>
		/// Needs IIS Express to be installed, and a development server command line, from the web
		/// application or from a local or remote web site, that contains "IISExpress" in any case.
		/// Non-fatal errors give false.
		/// </summary>
		private bool UseIISExpress(Project project)
		{
			if (IISExpressHelper.IsIISExpressInstalled)
			{
				try
				{
					string cmdLine = null;
					EnvDTE.Properties projProps = project.Properties;
					if (projProps != null)
					{
						if (IsWebApplication(project))
						{
							cmdLine = GetPropertyValue(projProps, "WebApplication.DevelopmentServerCommandLine") as string;
						}
						else
						{
							object webSiteTypeObj = GetPropertyValue(projProps, "WebSiteType");
							if (webSiteTypeObj is int)
							{
								VsWebSiteType webSiteType = (VsWebSiteType)(int)webSiteTypeObj;
								if (webSiteType == VsWebSiteType.LocalHost ||
									webSiteType == VsWebSiteType.RemoteHost)
								{
									cmdLine = GetPropertyValue(projProps, "DevelopmentServerCommandLine") as string;
								}
							}
						}

						if (cmdLine != null && cmdLine.IndexOf("IISExpress", StringComparison.InvariantCultureIgnoreCase) >= 0)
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
		
		/// <summary>
		/// On a failed match every out value is "". A URL without a port gives an empty port with a
		/// successful match.
		/// </summary>
		private static bool SplitUrl(string url, out string protocol, out string host, out string port, out string resource)
		{
			Match match = urlRegEx.Match(url);
			if (match.Success)
			{
				protocol = match.Groups[1].Value;
				host = match.Groups[2].Value;
				port = match.Groups[3].Value;
				resource = match.Groups[4].Value;
				return true;
			}
			protocol = "";
			host = "";
			port = "";
			resource = "";
			return false;
		}
		
		/// <summary>
		/// A string that is not a valid absolute URI counts as not local, and only fatal exceptions
		/// propagate.
		/// </summary>
		private static bool IsLocalHost(string url)
		{
			try
			{
				var uri = new Uri(url);
				return uri.IsLoopback;
			}
			catch (Exception ex)
			{
				if (ExceptionManager.IsFatalException(ex))
					throw;
			}

			return false;
		}

		/// <summary>
		/// Walks the collection and reads Name and Value late-bound instead of indexing by name. A
		/// property whose Name cannot be read is skipped. Any error during enumeration, including a
		/// null collection, gives null, so callers cannot tell a missing property from a null
		/// value.
		/// </summary>
		private static object GetPropertyValue(EnvDTE.Properties props, string name)
		{
			try
			{
				foreach (object prop in props)
				{
					string propName = null;
					try
					{
						propName = prop.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, prop, null).ToString();
					}
					catch (Exception)
					{
					}

					if (propName == name)
					{
						return prop.GetType().InvokeMember("Value", BindingFlags.GetProperty, null, prop, null);
					}
				}
			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// EnvDTE collections are passed to the overload above. Any other object is read through a
		/// public instance property of that name, which is how the F# configuration object is read.
		/// A null object fails inside the try and gives null.
		/// </summary>
		private static object GetPropertyValue(object obj, string name)
		{
			if (obj is EnvDTE.Properties)
			{
				return GetPropertyValue((EnvDTE.Properties)obj, name);
			}

			try
			{
				PropertyInfo propInfo = obj.GetType().GetProperty(name);
				if (propInfo != null)
				{
					return propInfo.GetValue(obj, null);
				}
			}
			catch (Exception)
			{
			}
			return null;
		}

		internal bool RunTestsUnderProfiler
		{
			get { return runTestsUnderProfiler; }
		}
		/// <summary>
		/// Switching the flag on makes sure a running test session exists and publishes the
		/// profiler callback CLSID and that session's pipe name to the test runner. Any call that
		/// does not switch the flag on clears the environment with an empty GUID and string. Errors
		/// are logged and reported in a message box.
		/// </summary>
		internal void SetRunTestsUnderProfiler(bool value)
		{
			try
			{
				ActiveSession runningTestSession = null;
				if (runTestsUnderProfiler != value)
				{
					runTestsUnderProfiler = value;
					if (runTestsUnderProfiler)
					{
						InitTestSession();
						runningTestSession = activeTestSession;

					}
				}

				if (runningTestSession != null)
				{
					NmpTestRunnerClient.UpdateEnvironment(ProfilerSettings.ProfilerCallbackClsId, runningTestSession.ConnectorPipeName);
				}
				else
				{
					NmpTestRunnerClient.UpdateEnvironment(Guid.Empty, string.Empty);
				}
			}
			catch (Exception e)
			{
				dbgLogger.Error("Failed to initialize test runner.", e);
				ShowMessageBox("Failed to initialize profiler test runner. If this problem persists, please contact GaltaVan Software at support@vendor.example.",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// A test session that is still running is reused. Otherwise a background view is created
		/// and a local TestRunner session is started with AutoStop off, waiting without a time
		/// limit for it to start. The StateChanged handler clears everything once the session
		/// stops.
		/// </summary>
		private void InitTestSession()
		{
			using (Logger.LogScope( dbgLogger, "InitTestSession" ))
			{
				ActiveSession activeSession = activeTestSession;
				if (activeSession == null || activeSession.State == ActiveSessionState.Stopped)
				{
					testSessionPresenter = (ProfilerMainPresenter)CreateView(false);

					var profileStartInfo = new ProfileProcessStartInfo( ProfilingType.TestRunner, "Test session");
					ActiveSession session = null;
					try
					{
						using (ProfilerAsyncTask task = testSessionPresenter.TaskScheduler.BeginTask())
						{
							ProfilerProject project = ActiveProject;

							session = CreateLocalSession( project, profileStartInfo, null, null, null, testSessionPresenter.Comparison, true);
							session.SessionCallbacks = testSessionPresenter.CreateSessionCallbacks();
							session.StateChanged += new SessionStateEventHandler(testSession_StateChanged);

							session.AutoStop = false;
							task.WaitForFinished(session.StartAsync(TimeSpan.MaxValue), ErrorAction.Throw);

							activeTestSession = session;
						}
					}
					finally
					{
						// Release runs on both paths. On success activeTestSession was assigned
						// before this point.
						if (session != null)
							session.Release();
					}
				}
			}
		}

		/// <summary>
		/// Failures are only logged, so clearing cannot break the caller.
		/// </summary>
		internal void ClearTestEnvironment()
		{
			try
			{
				NmpTestRunnerClient.UpdateEnvironment(Guid.Empty, string.Empty);
			}
			catch (Exception ex)
			{
				dbgLogger.Error("ClearTestEnvironment failed.", ex);
			}
		}
		private void InitTestRunnerClient()
		{
		}

		/// <summary>
		/// The references are dropped before SetRunTestsUnderProfiler(false), so a later switch-on
		/// starts a new session instead of reusing the stopped one.
		/// </summary>
		private void testSession_StateChanged(object sender, SessionStateEventArgs e)
		{
			if (e.State == ActiveSessionState.Stopped)
			{
				ClearTestEnvironment();
				testSessionPresenter = null;
				activeTestSession = null;
				SetRunTestsUnderProfiler(false);
			}
		}

		private ProfilerMainPresenter testSessionPresenter;
		private ActiveSession activeTestSession;
		private bool runTestsUnderProfiler;
		
		/// <summary>
		/// Wraps a raw window handle so it can serve as a WinForms dialog owner.
		/// </summary>
		private sealed class Win32Window : IWin32Window
		{
			private IntPtr hWnd;

			internal Win32Window(IntPtr hWnd)
			{
				this.hWnd = hWnd;
			}

			public IntPtr Handle
			{
				get { return hWnd; }
			}
		}

		/// <summary>
		/// A process starter that restarts the Azure development fabric with the profiler's
		/// environment and then lets Visual Studio launch the solution without debugging. Attaching
		/// and Store app launches are not supported, and the snapshot and session notifications do
		/// nothing.
		/// </summary>
		class InterceptedTargetsStarter : ICustomProcessStarter
		{
			VsProfilerApplication app;

			internal InterceptedTargetsStarter(VsProfilerApplication app)
			{
				this.app = app;
			}

			public bool AllowDeclarativeAssertions
			{
				get { return true; }
			}

			public  ProcessInfo AttachProcess(ProcessInfo procInfo, ProcessType processType)
			{
				throw new NotSupportedException();
			}

			public void BeginCollectSnapshot(int processId)
			{
			}

			public void EndCollectSnapshot()
			{
			}

			public ProcessInfo LaunchAppPackage(WinStoreApp app, IDictionary<string, string> environment, ProcessInitializer processInitializer)
			{
				throw new NotSupportedException();
			}

			public void SessionConnected(ProcessInfo profiledProcess, long debuggerExchangeEntryPoint)
			{
			}

			public void SessionDisconnected(ProcessInfo profiledProcess)
			{
			}

			public ProcessInfo StartProcess(ProcessStartInfo startInfo, ProcessType processType, ProcessInitializer processInitializer)
			{
				ProcessStartInfo shutdownInfo = new ProcessStartInfo();
				shutdownInfo.UseShellExecute = false;
				shutdownInfo.FileName = @"C:\Program Files\Microsoft SDKs\Windows Azure\Emulator\csrun.exe";
				shutdownInfo.Arguments = "/devfabric:shutdown";
				// The running fabric is shut down and awaited first, so the new one starts with
				// the profiler's environment variables.
				using (System.Diagnostics.Process shutdown = System.Diagnostics.Process.Start(shutdownInfo))
				{
					shutdown.WaitForExit();
				}


				var processStartInfo = new ProcessStartInfo();
				processStartInfo.UseShellExecute = false;
				processStartInfo.FileName = @"C:\Program Files\Microsoft SDKs\Windows Azure\Emulator\csrun.exe";
				processStartInfo.Arguments = "/devfabric:start";
				
				StringDictionary vars = startInfo.EnvironmentVariables;
				foreach (string varKey in vars.Keys)
				{
					// Non-empty values are copied over the inherited environment, and empty ones
					// remove the variable from it.
					if (!string.IsNullOrEmpty(vars[varKey]))
					{
						processStartInfo.EnvironmentVariables[varKey] = vars[varKey];
					}
					else
					{
						processStartInfo.EnvironmentVariables.Remove(varKey);
					}
				}
				// The start process is not waited for.
				using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(processStartInfo))
				{
				}

				// DBGLAUNCH_NoDebug launches the startup projects without the debugger. The
				// starter returns no ProcessInfo.
				app.Package.SolutionBuilderManager.DebugLaunch((uint)__VSDBGLAUNCHFLAGS.DBGLAUNCH_NoDebug);
				return null;
			}
		}

	}


}
