using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Profiler.RealTime.Series.Memory;
using GaltaVan.ProfilerAgent;
using GaltaVan.Threading;
using ProfilerSessions;
using Xunit;

namespace GaltaVan.Tests.ProfilerSessions
{
	/// <summary>
	/// The local session (ManagedProfilingSession) profiles a program of the test's own under the native agent's
	/// stand-in (Mono's log profiler, started through the host's process starter): the session starts, its
	/// snapshots show what the program allocated between them, its real-time data follows the program's GCs, and it
	/// stops with the program. A start that fails ends the session as its own code says. The test starts at the
	/// session, below the licence checks.
	/// </summary>
	public class ManagedProfilingSessionTests : IDisposable
	{
		/// <summary>
		/// The folder comes as the first argument. Each step adds 100 items and writes "grownN"
		/// with the total, then waits for "grow(N+1)", or for "end" to return 0. Step 1 runs
		/// without waiting.
		/// </summary>
		const string GrowingProgram = @"
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
class Item { public byte[] Data = new byte[16]; }
static class Program
{
	static readonly List<Item> items = new List<Item>();
	static int Main(string[] args)
	{
		string folder = args[0];
		for (int step = 1; ; step++)
		{
			for (int i = 0; i < 100; i++)
				items.Add(new Item());
			File.WriteAllText(Path.Combine(folder, ""grown"" + step), items.Count.ToString());
			while (!File.Exists(Path.Combine(folder, ""grow"" + (step + 1))))
			{
				if (File.Exists(Path.Combine(folder, ""end"")))
					return 0;
				Thread.Sleep(20);
			}
		}
	}
}";

		/// <summary>
		/// Each pass allocates 1000 arrays of 1000 bytes until "end" appears. The GetHashCode call
		/// is there because an array creation alone is not a valid C# statement.
		/// </summary>
		const string AllocatingProgram = @"
using System.IO;
using System.Threading;
static class Program
{
	static void Main(string[] args)
	{
		while (!File.Exists(Path.Combine(args[0], ""end"")))
		{
			for (int i = 0; i < 1000; i++)
				new byte[1000].GetHashCode();
			Thread.Sleep(20);
		}
	}
}";

		/// <summary>
		/// xUnit makes a new instance for each test, so every test gets its own folder and process
		/// list.
		/// </summary>
		readonly string folder = Path.Combine(Path.GetTempPath(), "ManagedProfilingSessionTests-" + Guid.NewGuid().ToString("N"));
		readonly List<Process> started = new List<Process>();

		public ManagedProfilingSessionTests()
		{
			Directory.CreateDirectory(this.folder);
		}

		public void Dispose()
		{
			// "end" lets both programs return by themselves. Only those still running after 5
			// seconds are killed, and the folder is deleted after that.
			File.WriteAllText(Path.Combine(this.folder, "end"), "");
			foreach (Process process in this.started)
			{
				if (!process.WaitForExit(5000))
					process.Kill();
			}
			Directory.Delete(this.folder, true);
		}

		[Fact]
		public void TwoSnapshotsOfAGrowingListShowItsNewInstancesAndTheSessionStopsWithTheProgram()
		{
			ManagedProfilingSession session = this.CreateSession(this.Compile(), new MonoProcessStarter());
			var op = new OpInfo();

			session.StartAsync(TimeSpan.FromSeconds(30), op.Token).Wait();
			Assert.Equal(ActiveSessionState.Running, session.State);
			ProfiledProcess process = Assert.Single(session.GetProfiledProcesses());
			Assert.Equal("Growing.exe", process.Header.ProcessName);
			int pid = process.Header.OsPid;

			// The snapshot must come after step 1 has written its 100 items.
			this.WaitForFile("grown1");
			int first = session.CollectSnapshotAsync(null, null, SnapshotCollection.FullGC, op.Token).Result;
			File.WriteAllText(Path.Combine(this.folder, "grow2"), "");
			this.WaitForFile("grown2");
			int second = session.CollectSnapshotAsync(null, null, SnapshotCollection.FullGC, op.Token).Result;

			Assert.Equal(new[] { first, second }, session.SessionFile.GetSnapshotHeaders().Select(h => h.SnapShotNumber));
			ProfilerComparison comparison = session.Comparison;
			// The later snapshot is the primary one and the earlier one is compared against it.
			Assert.Equal(second, comparison.PrimarySnapshot.Snapshot.SnapShotNumber);
			Assert.Equal(first, comparison.ComparisonSnapshot.Snapshot.SnapShotNumber);
			ComparedTypeInfo items = comparison.GetComparedTypes().Single(t => t.TypeInfo.FullName == "Item");
			// Step 2 adds 100 to the first snapshot's 100, and the list keeps them all: 100 new,
			// none removed, 200 live.
			Assert.Equal(100, items.NewLiveInstancesCount);
			Assert.Equal(0, items.RemovedLiveInstancesCount);
			Assert.Equal(200, comparison.PrimarySnapshot.Instances.GetInstances(items.TypeInfo).Count);
			// The new instances' allocation call stacks, innermost frame first, from the log.
			Assert.All(comparison.PrimarySnapshot.Instances.GetInstances(items.TypeInfo), item =>
				Assert.Equal(new[] { "Program.Main (string[])" }, item.CallStack.GetCallStackFrames()
					.Select(f => ((ManagedMethod)f.Function).DeclaringType.FullName + "." + ((ManagedMethod)f.Function).Name)));

			session.StopAsync(op.Token).Wait();
			Assert.Equal(ActiveSessionState.Stopped, session.State);
			Assert.Equal(ProfilerStopReason.Normal, session.StopReason);
			// GetProcessById throws ArgumentException when no process has that id, so stopping
			// ended the program.
			Assert.Throws<ArgumentException>(() => Process.GetProcessById(pid).Dispose());
			// Pairs with the AddRef in CreateSession.
			session.Release();
		}

		[Fact]
		public void AProgramThatEndsAfterASnapshotStopsTheSession()
		{
			ManagedProfilingSession session = this.CreateSession(this.Compile(), new MonoProcessStarter());
			var op = new OpInfo();
			var stopped = new ManualResetEventSlim();
			session.StateChanged += (sender, e) =>
			{
				if (session.State == ActiveSessionState.Stopped)
					stopped.Set();
			};
			session.StartAsync(TimeSpan.FromSeconds(30), op.Token).Wait();
			this.WaitForFile("grown1");
			session.CollectSnapshotAsync(null, null, SnapshotCollection.FullGC, op.Token).Wait();

			File.WriteAllText(Path.Combine(this.folder, "end"), "");

			Assert.True(stopped.Wait(TimeSpan.FromSeconds(60)), "The session went on after its program ended.");
			// A program that ends on its own gives ApplicationTerminated, where StopAsync gave
			// Normal.
			Assert.Equal(ProfilerStopReason.ApplicationTerminated, session.StopReason);
			session.Release();
		}

		[Fact]
		public void TheRealTimeDataOfALiveSessionFollowsTheGcsOfItsAllocatingProgram()
		{
			ManagedProfilingSession session = this.CreateSession(this.Compile(AllocatingProgram, "Allocating"), new MonoProcessStarter(), true);
			var op = new OpInfo();
			int updates = 0;
			session.RealTimeData.RealTimeDataUpdated += (sender, e) => updates++;

			session.StartAsync(TimeSpan.FromSeconds(30), op.Token).Wait();
			ProfiledProcess process = Assert.Single(session.GetProfiledProcesses());
			// As the real-time graph reads it: the process' source takes in the new data, its series are updated.
			var source = new RealTimeProcessSource(process, ManagedExecutionContextFilter.Empty, null);
			double[] gen0Gcs = new double[0];
			var watch = Stopwatch.StartNew();
			// Waits for at least two gen 0 samples with a rising count, which means GCs happened
			// while the session ran. The limit is 30 seconds.
			while (gen0Gcs.Length < 2 || gen0Gcs.Last() <= gen0Gcs.First())
			{
				Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "No GCs came with the real-time data.");
				Thread.Sleep(200);
				source.Update();
				IReadOnlyList<RealTimeSeries> series = source.RuntimeGcSeriesProvider.CreateDataSeries(RealTimePlotType.Gen0Gcs, true);
				// The list stays empty until data has arrived.
				if (series.Count > 0)
					gen0Gcs = Values(series);
			}

			Assert.True(updates > 1);
			Assert.True(Values(source.SummaryDeltaSeriesProvider.CreateDataSeries(RealTimePlotType.TotalBytes)).Last() > 0);
			var allocations = (TimedRealTimeSeries<TimeValue>)Assert.Single(source.SummaryDeltaSeriesProvider.CreateDataSeries(RealTimePlotType.AllocsPerSec));
			allocations.Update(false);
			// A single pass allocates 1000 arrays, so at least one sample must reach 1000.
			Assert.Contains(allocations, sample => sample.Value.Y >= 1000);
			session.StopAsync(op.Token).Wait();
			Assert.Equal(ActiveSessionState.Stopped, session.State);
			session.Release();
		}

		static double[] Values(IReadOnlyList<RealTimeSeries> series)
		{
			var values = (TimedRealTimeSeries<double>)Assert.Single(series);
			values.Update(false);
			return values.Select(value => value.Value).ToArray();
		}

		[Fact]
		public void AProgramThatDoesNotExistFailsTheStartAndQuickStopsTheSession()
		{
			ManagedProfilingSession session = this.CreateSession(Path.Combine(this.folder, "Missing.exe"), new MonoProcessStarter());

			// Wait wraps the start's error in an AggregateException.
			AggregateException error = Assert.Throws<AggregateException>(() => session.StartAsync(TimeSpan.FromSeconds(30), new OpInfo().Token).Wait());

			Assert.IsType<Win32Exception>(error.InnerException);
			Assert.Equal(ActiveSessionState.Stopped, session.State);
			// A failed start ends the session Quick, with no profiled process left behind.
			Assert.Equal(ProfilerStopReason.Quick, session.StopReason);
			Assert.Empty(session.GetProfiledProcesses());
			session.Release();
		}

		[Fact]
		public void AProcessThatNeverConnectsTimesTheStartOutAndIsEnded()
		{
			var starter = new PlainMonoStarter();
			ManagedProfilingSession session = this.CreateSession(this.Compile(), starter);

			// With no agent nothing ever connects, so the 1-second start limit runs out.
			AggregateException error = Assert.Throws<AggregateException>(() => session.StartAsync(TimeSpan.FromSeconds(1), new OpInfo().Token).Wait());

			Assert.IsType<TimeoutException>(error.InnerException);
			Assert.Equal(ActiveSessionState.Stopped, session.State);
			Assert.Equal(ProfilerStopReason.Quick, session.StopReason);
			// The timed-out start must also end the process it started.
			Assert.True(starter.Process.WaitForExit(5000));
			session.Release();
		}

		ManagedProfilingSession CreateSession(string program, ICustomProcessStarter starter, bool collectRealTime = false)
		{
			var startInfo = new ProfileProcessStartInfo(ProfilingType.Application, null)
			{
				ProgramPath = program,
				ProgramArguments = "\"" + this.folder + "\"",
				WorkingDirectory = this.folder
			};
			var settings = new SessionSettings { CollectRealTime = collectRealTime, SessionEndAction = SessionEndAction.DiscardSession };
			var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
			var session = new ManagedProfilingSession(comparison, null, new[] { startInfo }, settings, null, false, null, null, null);
			// Every process started goes into this.started, so Dispose can end it even when the
			// test fails.
			session.CustomProcessStarter = new RecordingStarter(starter, this.started);
			session.AddRef();
			return session;
		}

		void WaitForFile(string name)
		{
			var watch = Stopwatch.StartNew();
			while (!File.Exists(Path.Combine(this.folder, name)))
			{
				Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), name + " was not written.");
				Thread.Sleep(20);
			}
		}

		string Compile(string code = GrowingProgram, string name = "Growing")
		{
			string source = Path.Combine(this.folder, name + ".cs");
			string program = Path.Combine(this.folder, name + ".exe");
			File.WriteAllText(source, code);
			using (Process mcs = Process.Start(new ProcessStartInfo("mcs", $"-out:\"{program}\" \"{source}\"")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			}))
			{
				string output = mcs.StandardOutput.ReadToEnd() + mcs.StandardError.ReadToEnd();
				mcs.WaitForExit();
				Assert.True(mcs.ExitCode == 0, output);
			}
			return program;
		}

		/// <summary>Hands the starts to another starter and keeps the processes started, to end them after the test.</summary>
		sealed class RecordingStarter : ICustomProcessStarter
		{
			readonly ICustomProcessStarter starter;
			readonly List<Process> started;

			public RecordingStarter(ICustomProcessStarter starter, List<Process> started)
			{
				this.starter = starter;
				this.started = started;
			}

			public bool AllowDeclarativeAssertions => false;

			public ProcessInfo StartProcess(ProcessStartInfo startInfo, ProcessType processType, ProcessInitializer processInitializer)
			{
				ProcessInfo processInfo = this.starter.StartProcess(startInfo, processType, processInitializer);
				this.started.Add(Process.GetProcessById(processInfo.Id));
				return processInfo;
			}

			public ProcessInfo AttachProcess(ProcessInfo procInfo, ProcessType processType) => this.starter.AttachProcess(procInfo, processType);

			public ProcessInfo LaunchAppPackage(WinStoreApp app, IDictionary<string, string> environment, ProcessInitializer processInitializer)
				=> this.starter.LaunchAppPackage(app, environment, processInitializer);

			public void BeginCollectSnapshot(int processId) => this.starter.BeginCollectSnapshot(processId);

			public void EndCollectSnapshot() => this.starter.EndCollectSnapshot();
		}

		/// <summary>Starts the program under mono with no agent, so that nothing connects to the session.</summary>
		sealed class PlainMonoStarter : ICustomProcessStarter
		{
			public Process Process { get; private set; }

			public bool AllowDeclarativeAssertions => false;

			public ProcessInfo StartProcess(ProcessStartInfo startInfo, ProcessType processType, ProcessInitializer processInitializer)
			{
				// The arguments are built from FileName before FileName is replaced by mono.
				startInfo.Arguments = "\"" + startInfo.FileName + "\" " + startInfo.Arguments;
				startInfo.FileName = "mono";
				this.Process = Process.Start(startInfo);
				return ProcessInfo.FromProcessId(this.Process.Id);
			}

			public ProcessInfo AttachProcess(ProcessInfo procInfo, ProcessType processType) => throw new NotSupportedException();

			public ProcessInfo LaunchAppPackage(WinStoreApp app, IDictionary<string, string> environment, ProcessInitializer processInitializer)
				=> throw new NotSupportedException();

			public void BeginCollectSnapshot(int processId)
			{
			}

			public void EndCollectSnapshot()
			{
			}
		}
	}
}
