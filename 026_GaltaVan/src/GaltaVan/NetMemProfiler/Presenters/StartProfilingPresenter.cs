/*
 * Keeps the start page's view model in step with the current session. While there is no session,
 * or an active one without snapshots, it rebuilds the commands, start and production items,
 * guides, recent sessions, edition title and panel visibility; otherwise it only marks the page
 * unavailable. Session and comparison version changes rerun that refresh, and edition changes
 * queue the title update onto a synchronization context. The edition handler is attached in the
 * constructor and removed in Dispose.
 */
using System;
using System.Collections.Generic;
using DevExpress.Mvvm;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Presenters;
using GaltaVan.NetMemProfiler.Guides;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Presenters
{
	using UI;

	class StartProfilingPresenter : DetailsPresenterBase
	{
		/// <summary>
		/// Caps only the real session entries, since the Browse entry is added afterwards, so the
		/// list holds at most four items.
		/// </summary>
		private const int MaxRecentSessionFiles = 3;

		/// <summary>
		/// Records that a session was present at an earlier panel update, so returning to no
		/// session calls Activate once rather than on every refresh.
		/// </summary>
		private bool m_hasSession;

		internal StartProfilingPresenter(ProfilerMainPresenter mainPresenter)
			: base(mainPresenter, null)
		{
			// Subscribes to a static event, which keeps this presenter reachable until Dispose
			// removes the handler.
			ProfilerSettings.EditionChanged += this.ProfilerSettings_EditionChanged;

			UpdateViewModel();
		}

		internal StartViewModel ViewModel
		{
			// The cast requires whatever is stored in the base ViewModel to be a StartViewModel.
			get { return (StartViewModel)base.ViewModel; }
			private set { base.ViewModel = value; }
		}

		internal void UpdateViewModel()
		{
			// The page counts as empty when there is no session, or when the session is an active
			// one with zero snapshot headers. Any other session, such as an active one holding
			// snapshots, leaves it false.
			bool empty = false;
			if (this.Session != null)
			{
				if (this.Session is ActiveSession activeSession && activeSession.SessionFile.GetSnapshotHeaders().Length == 0)
					empty = true;
			}
			else
				empty = true;

			// The view model is created once and reused, so later refreshes update the same
			// instance.
			if (this.ViewModel == null)
			{
				this.ViewModel = new StartViewModel();
			}

			// When the page is not empty, the earlier contents stay in place and only Available
			// becomes false.
			if (empty)
			{
				// Creates new command objects on every refresh, replacing the earlier ones.
				this.InitCommands();

				this.UpdateStartItems();
				UpdateGuides();

				UpdateRecentSessions();

				UpdateEditionUI();

				UpdatePanels();
			}

			this.ViewModel.Available = empty;
		}

		private void InitCommands()
		{
			// Starts the wizard without awaiting it, and unexpected exceptions from the task go to
			// ExceptionManager. Whether a type can start is asked of the application each time.
			ViewModel.StartCommand = new DelegateCommand<ProfilingType>(
				profilingType =>
				{
					Application.StartProfilingWizardAsync(MainPresenter, profilingType).Forget(ExceptionManager.UnexpectedException);
				},
				(profilingType) => Application.CanStartProfiling(MainPresenter, profilingType));

			ViewModel.SessionCommand = new DelegateCommand<string>(
				 (path) =>
				 {
					 // A null or empty path comes from the Browse entry, so it opens a file
					 // browser instead of a session file.
					 if (string.IsNullOrEmpty(path))
					 {
						 Application.BrowseAndOpenSessionAsync(MainPresenter)
								.Forget(ExceptionManager.UnexpectedException);
					 }
					 else
					 {
						 Application.OpenSessionAsync(MainPresenter, path).Forget(ExceptionManager.UnexpectedException);
					 }
				 },
				 (path) => Application.CanCreateSession(MainPresenter));

			ViewModel.GuideCommand = new DelegateCommand<IProfilerGuide>(
				(guide) => Application.StartGuidedProfilingAsync(MainPresenter, guide)
					.Forget(ExceptionManager.UnexpectedException),
				(guide) => Application.CanCreateSession(MainPresenter));

			ViewModel.LearnMoreNmpCoreCommand = new DelegateCommand (
				() => ProfilerApplication.Current.HelpProvider.ShowHelpTopic("GaltaVan.NetMemProfiler.NmpCore")

			);
		}

		private void UpdateGuides()
		{
			ViewModel.ProfilerGuides = ProfilerGuidesManager.GetRegisteredGuides();
		}

		private void UpdateStartItems()
		{
			List<StartProfilingItem> startItems = new List<StartProfilingItem>();
			// The startup-project item is added only inside Visual Studio, and when present it
			// comes first.
			if (Application.IsVisualStudio)
			{
				startItems.Add(
					new StartProfilingItem
					{
						ProfilingType = ProfilingType.StartupSolutionTarget,
						Text = "Profile Visual Studio startup project",
						Image = WpfResources.GetSingleThemedBitmap("Toolbar24/VisualStudioProject24.png")
					});
			}

			startItems.Add(
				new StartProfilingItem
				{
					ProfilingType = ProfilingType.Application,
					Text = "Profile application",
					Image = WpfResources.GetThemedBitmap("Toolbar24/ProfileApplication.png")
				});
			startItems.Add(
				new StartProfilingItem
				{
					ProfilingType = ProfilingType.IIS,
					Text = "Profile ASP.NET",
					Image = WpfResources.GetSingleThemedBitmap("Toolbar24/ProfileASP.png")
				});
			startItems.Add(
				new StartProfilingItem
				{
					ProfilingType = ProfilingType.WinStoreApp,
					Text = "Profile Windows app",
					Image = WpfResources.GetSingleThemedBitmap("Toolbar24/Store24.png")
				});
			startItems.Add(
				new StartProfilingItem
				{
					ProfilingType = ProfilingType.Service,
					Text = "Profile Windows service",
					Image = WpfResources.GetSingleThemedBitmap("Toolbar24/ProfileService.png")
				});

			ViewModel.StartItems = startItems.ToArray();

			// The production items are always attach and memory dump import; UpdateEditionUI only
			// changes their section title.
			ViewModel.ProductionItems = new StartProfilingItem[]
			{
				new StartProfilingItem
				{
					ProfilingType = ProfilingType.Attach,
					Text = "Attach to running process",
					Image = WpfResources.GetSingleThemedBitmap("Toolbar24/AttachTo.png")
				},
				new StartProfilingItem
				{
					ProfilingType = ProfilingType.MemoryDumpImport,
					Text = "Import memory dump",
					Image = WpfResources.GetSingleThemedBitmap("Toolbar24/ImportMemoryDump.png")
				},
			};
		}

		private void UpdateRecentSessions()
		{
			string[] sessionFilePaths = ProfilerHistories.SessionsHistory.GetStrings(false);
			List<RecentSessionFile> recentProjects = new List<RecentSessionFile>();
			foreach (var path in sessionFilePaths)
			{
				// A path that makes GetFileNameWithoutExtension throw is skipped, and fatal
				// exceptions still propagate. A path with an empty file name is also skipped, so
				// it does not count toward the cap.
				try
				{
					string presentationName = System.IO.Path.GetFileNameWithoutExtension(path);
					if (presentationName.Length > 0)
					{
						recentProjects.Add(new RecentSessionFile(presentationName, path));
					}

					if (recentProjects.Count >= MaxRecentSessionFiles)
						break;
				}
				catch (Exception ex) when (!ExceptionManager.IsFatalException(ex))
				{
					// Ignore invalid filename
				}
			}

			// Always appended last, with an empty path that SessionCommand treats as a request to
			// browse.
			recentProjects.Add(new RecentSessionFile("Browse...", string.Empty));

			ViewModel.SessionFiles = recentProjects.ToArray();
		}

		/// <summary>
		/// Uses the comparison's synchronization context when a comparison exists, and the current
		/// context otherwise, to queue the title update rather than run it here.
		/// </summary>
		private void ProfilerSettings_EditionChanged(object sender, EventArgs e)
		{
			ISyncContextEx syncContext;

			if (Comparison == null)
				syncContext = SyncContextEx.Current;
			else
				syncContext = Comparison.EventInvoker.SyncContext;

			syncContext.BeginInvokeAlways(this.UpdateEditionUI);
		}

		private void UpdateEditionUI()
		{
			// The queued update checks the view model first and does nothing while it is null.
			if (this.ViewModel != null)
			{
				if (ProfilerSettings.Edition == ProfilerEdition.Standard)
				{
					this.ViewModel.ProductionCodeTitle = "Production code profiling (Professional edition only)";
				}
				else
				{
					this.ViewModel.ProductionCodeTitle = "Production code profiling";
				}
			}
		}

		/// <summary>
		/// The base handling runs first, and the page is then recomputed for the new session.
		/// </summary>
		protected internal override void SessionChanged()
		{
			base.SessionChanged();
			UpdateViewModel();
		}

		protected internal override void ComparisonVersionChanged()
		{
			base.ComparisonVersionChanged();
			UpdateViewModel();
		}


		/// <summary>
		/// Panels follow the session. With no session, the startup panel shows. An active session
		/// that is not stopped shows the active panel. A stopped session shows the startup panel
		/// when no view can be created, and both panels hide when one can.
		/// </summary>
		private void UpdatePanels()
		{
			if (this.Session == null)
			{
				this.ViewModel.StartupPanelVisible = true;
				this.ViewModel.ActivePanelVisible = false;

				// Activation happens only on the change from having a session to having none, and
				// the flag is cleared so it runs once.
				if (this.m_hasSession)
				{
					this.m_hasSession = false;
					this.Activate();
				}
			}
			else
			{
				this.m_hasSession = true;

				if (this.Session is ActiveSession activeSession && activeSession.SessionFile.GetSnapshotHeaders().Length == 0)
				{
					if (activeSession.State != ActiveSessionState.Stopped)
					{
						this.ViewModel.StartupPanelVisible = false;
						this.ViewModel.ActivePanelVisible = true;

						// The page waits for a unit test only when there is exactly one start
						// process and its profiling type is UnitTest.
						bool waitingForUnitTest = activeSession.StartProcesses.Count == 1 && activeSession.StartProcesses[0].ProfilingType == ProfilingType.UnitTest;

						this.ViewModel.WaitingForUnitTest = waitingForUnitTest;
					}
					else if (!this.Application.CanCreateView)
					{
						this.ViewModel.ActivePanelVisible = false;
						this.ViewModel.StartupPanelVisible = true;

						// With no real-time data, the start page is activated in place of a view.
						if (!activeSession.HasRealTimeData)
						{
							this.Activate();
						}
					}
					else
					{
						this.ViewModel.ActivePanelVisible = false;
						this.ViewModel.StartupPanelVisible = false;
					}
				}
				else
				{
					this.ViewModel.ActivePanelVisible = false;
					this.ViewModel.StartupPanelVisible = false;
				}
			}

			if (this.ViewModel.ActivePanelVisible)
				UpdateRecentSessions();
		}
		/// <summary>
		/// The static event handler is removed before the base disposal runs.
		/// </summary>
		public override void Dispose()
		{
			ProfilerSettings.EditionChanged -= this.ProfilerSettings_EditionChanged;
			base.Dispose();
		}
	}
}
