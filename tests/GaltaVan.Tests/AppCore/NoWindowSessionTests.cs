using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.ProfilerAgent;
using GaltaVan.Threading;
using ProfilerSessions;
using Xunit;

namespace GaltaVan.Tests.AppCore
{
	/// <summary>
	/// A session that the profiler runs without its window (console or /noui): the launch session answers its leak
	/// reports and its requests for the window, offers to save it when it stops, and stops it on Ctrl+C. The sessions
	/// are local ones under the native agent's stand-in; the tests start below the licence check, where the launch
	/// session takes the session it has created (ActiveSession).
	/// </summary>
	public class NoWindowSessionTests : IDisposable
	{
		/// <summary>
		/// Fills a static array of 100 objects, then polls every 20 ms until a file named "end"
		/// appears in the folder given as its first argument.
		/// </summary>
		const string WaitingProgram = @"
using System.IO;
using System.Threading;
static class Program
{
	static readonly object[] items = new object[100];
	static void Main(string[] args)
	{
		for (int i = 0; i < items.Length; i++)
			items[i] = new object();
		while (!File.Exists(Path.Combine(args[0], ""end"")))
			Thread.Sleep(20);
	}
}";

		/// <summary>
		/// A new folder for each test, since xUnit creates one instance of the class per test.
		/// </summary>
		readonly string folder = Path.Combine(Path.GetTempPath(), "NoWindowSessionTests-" + Guid.NewGuid().ToString("N"));
		readonly SessionFileManager fileManager = new SessionFileManager();
		readonly Callbacks callbacks = new Callbacks();
		readonly OutOfProcServiceLaunchSession launch;
		ManagedProfilingSession session;
		Process program;

		public NoWindowSessionTests()
		{
			Directory.CreateDirectory(this.folder);
			this.launch = new OutOfProcServiceLaunchSession(this.fileManager, this.callbacks, new Args(new[] { "/noui" }), LoggerManager.GetLogger("test"), false);
		}

		public void Dispose()
		{
			// Written first so that the profiled program can leave its loop and exit.
			File.WriteAllText(Path.Combine(this.folder, "end"), "");
			// The session actions still running (a leak's reports resuming) end before the session is released.
			this.launch.Scheduler.EventInvoker.AwaitPendingActionsAsync().Wait(TimeSpan.FromSeconds(30));
			this.launch.Dispose();
			// The program gets 5 seconds to exit before it is killed.
			if (this.program != null && !this.program.WaitForExit(5000))
				this.program.Kill();
			// Deleted last, since the compiled program lies in the folder and must have ended
			// first.
			Directory.Delete(this.folder, true);
		}

		[Fact]
		public void AFailedLeakAssertionIsShownAndTheAnswerStartsTheWindow()
		{
			// Asking the user sends the leaks to ShowLeakAssertions, and the answer set below asks
			// for the window.
			this.Start(new SessionSettings { MemLeakAction = MemoryLeakAction.AskUser });
			this.callbacks.LeakAnswer = new LeakAssertionOptions { StartUI = true };
			ProfiledProcess process = this.session.GetProfiledProcesses().Single();
			var leaks = new[] { new MemoryLeak("No new instances", "System.Object", null, null) };

			// The window starts afterwards, asynchronously, so the wait below allows up to 30
			// seconds.
			Assert.False(this.session.HandleMemoryLeaks(process, leaks));

			Assert.True(this.callbacks.UIStarted.Wait(TimeSpan.FromSeconds(30)));
			// Tuple equality compares the array by reference, so the very array passed in must
			// reach the callback.
			Assert.Equal(Tuple.Create(process, leaks), this.callbacks.ShownLeaks);
		}

		[Fact]
		public void ASessionThatPerformsTheLeakActionsStartsTheWindowWithoutAsking()
		{
			// Performing the actions with StartUI on and no full snapshot starts the window
			// without any question.
			this.Start(new SessionSettings { MemLeakAction = MemoryLeakAction.PerformActions, MemLeakStartUI = true, MemLeakCollectFullSnapshot = false });

			this.session.HandleMemoryLeaks(this.session.GetProfiledProcesses().Single(), new[] { new MemoryLeak("No new instances", "System.Object", null, null) });

			Assert.True(this.callbacks.UIStarted.Wait(TimeSpan.FromSeconds(30)));
			// Null means the leaks were never shown to the user.
			Assert.Null(this.callbacks.ShownLeaks);
		}

		[Fact]
		public void SavingTheStoppedSessionAsksWhichSnapshotsToSaveAndSavesThem()
		{
			this.Start(new SessionSettings { SessionEndAction = SessionEndAction.AskUser, SelectSaveSnapShots = true });
			this.CollectSnapshots(2);
			string file = Path.Combine(this.folder, "Run.prfsession");
			this.callbacks.SessionFile = file;
			// Keeps only the second snapshot of the two offered.
			this.callbacks.Selection = headers => new[] { new SnapShotSaveSelection(headers[1], "Second", false) };

			this.session.StopAsync(new OpInfo().Token).Wait();

			// The save and shutdown follow the stop asynchronously.
			Assert.True(this.callbacks.ShutDown.Wait(TimeSpan.FromSeconds(30)));
			Assert.Equal(this.session.SessionFile.GetSnapshotHeaders(), this.callbacks.OfferedSnapshots);
			Assert.Equal(file, this.session.SavedSessionFile.FilePath);
			// The saved file holds one snapshot, the second one.
			SnapshotHeader saved = Assert.Single(new SessionFileManager().LoadSession(new SessionFileHeader(file)).SessionFile.GetSnapshotHeaders());
			Assert.Equal(this.callbacks.OfferedSnapshots[1].SnapShotNumber, saved.SnapShotNumber);
			// A save with a selection gives no information message.
			Assert.Empty(this.callbacks.Information);
		}

		[Fact]
		public void ASaveThatFailsIsShownAsAnError()
		{
			this.Start(new SessionSettings { SessionEndAction = SessionEndAction.AskUser, SelectSaveSnapShots = true });
			this.CollectSnapshots(1);
			string notAFolder = Path.Combine(this.folder, "file");
			File.WriteAllText(notAFolder, "");
			// The session file would be created under an ordinary file, so saving fails.
			this.callbacks.SessionFile = Path.Combine(notAFolder, "Run.prfsession");
			this.callbacks.Selection = headers => new[] { new SnapShotSaveSelection(headers[0], "First", false) };

			this.session.StopAsync(new OpInfo().Token).Wait();

			Assert.True(this.callbacks.ShutDown.Wait(TimeSpan.FromSeconds(30)));
			Assert.StartsWith("Failed to save session file: ", Assert.Single(this.callbacks.Errors));
		}

		[Fact]
		public void ASelectionOfNoSnapshotsIsToldThatThereIsNothingToSave()
		{
			this.Start(new SessionSettings { SessionEndAction = SessionEndAction.AskUser, SelectSaveSnapShots = true });
			this.CollectSnapshots(1);
			this.callbacks.SessionFile = Path.Combine(this.folder, "Run.prfsession");
			// An empty selection is answered with a message, not an error.
			this.callbacks.Selection = headers => new SnapShotSaveSelection[0];

			this.session.StopAsync(new OpInfo().Token).Wait();

			Assert.True(this.callbacks.ShutDown.Wait(TimeSpan.FromSeconds(30)));
			Assert.Equal(new[] { "There are no snapshots to save." }, this.callbacks.Information);
			Assert.Null(this.session.SavedSessionFile);
		}

		[Fact]
		public void CtrlCStopsTheRunningSessions()
		{
			this.Start(new SessionSettings { SessionEndAction = SessionEndAction.DiscardSession });

			// True means Ctrl+C is handled; the stop follows asynchronously, hence the wait.
			Assert.True(this.launch.StopAllSessions(false));

			Assert.True(SpinWait.SpinUntil(() => this.session.State == ActiveSessionState.Stopped, TimeSpan.FromSeconds(30)));
			Assert.Equal(ProfilerStopReason.Normal, this.session.StopReason);
		}

		[Fact]
		public void ClosingTheConsoleQuickStopsTheSessionsBeforeTheNextHandlerEndsTheProcess()
		{
			this.Start(new SessionSettings { SessionEndAction = SessionEndAction.DiscardSession });

			// False lets the next handler end the process, so the quick stop has already finished
			// when the call returns.
			Assert.False(this.launch.StopAllSessions(true));

			Assert.Equal((ActiveSessionState.Stopped, ProfilerStopReason.Quick), (this.session.State, this.session.StopReason));
		}

		/// <summary>
		/// Starts the waiting program in a local session that the launch session has taken, as a start without the
		/// window does once the licence has been checked.
		/// </summary>
		void Start(SessionSettings settings)
		{
			// Real-time collection is off for every start.
			settings.CollectRealTime = false;
			var startInfo = new ProfileProcessStartInfo(ProfilingType.Application, null)
			{
				ProgramPath = this.Compile(),
				ProgramArguments = "\"" + this.folder + "\"",
				WorkingDirectory = this.folder
			};
			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			this.session = new ManagedProfilingSession(comparison, null, new[] { startInfo }, settings, null, false, this.fileManager, null, null);
			this.session.CustomProcessStarter = new MonoProcessStarter();
			this.session.AddRef();
			// With the session handed to it, the launch session answers the session's leak
			// reports, window requests and save questions through the callbacks.
			this.launch.ActiveSession = this.session;
			this.session.StartAsync(TimeSpan.FromSeconds(30), new OpInfo().Token).Wait();
			// Kept so that Dispose can wait for the program or kill it.
			this.program = Process.GetProcessById(this.session.GetProfiledProcesses().Single().Header.OsPid);
		}

		void CollectSnapshots(int count)
		{
			// Each snapshot is awaited before the next starts.
			for (int i = 0; i < count; i++)
				this.session.CollectSnapshotAsync(null, null, SnapshotCollection.FullGC, new OpInfo().Token).Wait();
		}

		string Compile()
		{
			string source = Path.Combine(this.folder, "Waiting.cs");
			string program = Path.Combine(this.folder, "Waiting.exe");
			File.WriteAllText(source, WaitingProgram);
			// mcs must be on the path; its output is captured for the assertion message.
			using (Process mcs = Process.Start(new ProcessStartInfo("mcs", $"-out:\"{program}\" \"{source}\"") { UseShellExecute = false, RedirectStandardOutput = true }))
			{
				// Read to the end before waiting, so a full output pipe cannot block mcs.
				string output = mcs.StandardOutput.ReadToEnd();
				mcs.WaitForExit();
				Assert.True(mcs.ExitCode == 0, output);
			}
			return program;
		}

		/// <summary>
		/// Waits for every operation without a time limit and ignores the cancel behaviour, timeout
		/// and continue event; errors are not shown.
		/// </summary>
		private sealed class Waiter : IAsyncOpWaiter
		{
			public void WaitForOperations(IEnumerable<AsyncOp> operations, WaitBehavior cancelBehavior, TimeSpan timeOut, ManualResetEvent continueEvent)
			{
				foreach (AsyncOp op in operations)
					op.Wait();
			}

			public void ShowOperationError(Exception error)
			{
			}
		}

		/// <summary>
		/// Records what the launch session shows and answers with the values the test sets.
		/// </summary>
		private sealed class Callbacks : ILaunchSessionCallbacks
		{
			public readonly ManualResetEventSlim ShutDown = new ManualResetEventSlim();
			public readonly ManualResetEventSlim UIStarted = new ManualResetEventSlim();
			public readonly List<string> Information = new List<string>();
			public readonly List<string> Errors = new List<string>();
			public LeakAssertionOptions LeakAnswer;
			public Tuple<ProfiledProcess, MemoryLeak[]> ShownLeaks;
			public Func<SnapshotHeader[], SnapShotSaveSelection[]> Selection;
			public SnapshotHeader[] OfferedSnapshots;
			public string SessionFile;

			public IAsyncOpWaiter AsyncOpWaiter { get; } = new Waiter();
			public void Shutdown() => this.ShutDown.Set();
			public string BrowseSessionFile() => this.SessionFile;
			/// <summary>
			/// Every question about saving is answered yes.
			/// </summary>
			public bool AskSaveSession(string message) => true;
			public SnapShotSaveSelection[] SelectSnapshotsToSave(ActiveSession session, SnapshotHeader[] snapshots)
			{
				this.OfferedSnapshots = snapshots;
				return this.Selection(snapshots);
			}
			public void ShowArgumentError(string message) { }
			/// <summary>
			/// Questions take their default answer.
			/// </summary>
			public LaunchMessageResult AskQuestion(string message, string consoleMessage, LaunchMessageButtons buttons, LaunchMessageResult defaultResult) => defaultResult;
			public void ShowError(string message) => this.Errors.Add(message);
			public void ShowInformation(string message) => this.Information.Add(message);
			public bool StartSession() => true;
			public void StartUI() => this.UIStarted.Set();
			public LeakAssertionOptions ShowLeakAssertions(ProfiledProcess process, MemoryLeak[] leaks)
			{
				this.ShownLeaks = Tuple.Create(process, leaks);
				return this.LeakAnswer;
			}
		}
	}
}
