using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;
using Microsoft.Win32;

namespace GaltaVan.Profiler
{
	/// <summary>
	/// Starts the program of a profile start info with the profiler's environment, so that the
	/// profiler's agent loads into it and connects back over the session's pipe. Subclasses start
	/// other hosts (test runners, emulators, the development environment) the same way.
	/// </summary>
	public partial class ProcessStarter
	{
		private static readonly ILogger logger = LoggerManager.GetLogger("GaltaVan.Profiler.ProcessStarter");
		private static readonly OpId OpIdIisEnvironment = new OpId("IisEnvironment");
		private static readonly OpId OpIdIisRestart = new OpId("IisRestart");
		private static readonly string[] IisServices = { "W3SVC", "WAS" };

		private readonly ProfileProcessStartInfo startInfo;
		private readonly List<StartedProcess> startedProcesses = new List<StartedProcess>();

		internal ProcessStarter(ProfileProcessStartInfo startInfo)
		{
			if (startInfo == null)
				throw new ArgumentNullException("startInfo");

			this.startInfo = startInfo;
		}

		/// <summary>
		/// Which IIS steps a start takes: the environment of the IIS services is set only when
		/// the session's pipe is known; the services are always restarted.
		/// </summary>
		[Flags]
		internal enum IisStartOptions
		{
			None = 0,
			SetEnvironment = 1,
			Restart = 2
		}

		internal ProfileProcessStartInfo StartInfo
		{
			get { return this.startInfo; }
		}

		/// <summary>
		/// The host's own starter (e.g. the debugger); null starts processes directly.
		/// </summary>
		internal ICustomProcessStarter CustomStarter { get; set; }

		/// <summary>
		/// The pipe that the agent connects back over; set by the session before the start.
		/// </summary>
		internal string ConnectorPipeName { get; set; }

		/// <summary>
		/// Registers a process about to start and returns its context, which hands out the
		/// profiler's environment and is told when the process has started.
		/// </summary>
		internal StartProcessContext BeginStartProcess(bool expectProcessInfo)
		{
			var startedProcess = this.CreateStartedProcess(expectProcessInfo);
			lock (this.startedProcesses)
				this.startedProcesses.Add(startedProcess);

			return new StartProcessContext(this, startedProcess);
		}

		/// <summary>
		/// Starts what the start info names (StartProcessAsync) and returns the first process that
		/// was started for it; null when the start gives none (e.g. a store app).
		/// </summary>
		internal async Task<ProcessInfo> StartAsync(bool resourceTrackerEnabled, OpInfoToken opInfo)
		{
			await this.StartProcessAsync(resourceTrackerEnabled, opInfo).ConfigureAwait(false);
			lock (this.startedProcesses)
			{
				foreach (StartedProcess startedProcess in this.startedProcesses)
				{
					if (startedProcess.ProcessInfo != null)
						return startedProcess.ProcessInfo;
				}
			}

			return null;
		}

		/// <summary>
		/// The agent of processInfo has connected to the session: the process that this starter
		/// started with that id is told so.
		/// </summary>
		internal void ProcessConnected(ProcessInfo processInfo)
		{
			StartedProcess connected = null;
			lock (this.startedProcesses)
			{
				foreach (StartedProcess startedProcess in this.startedProcesses)
				{
					if (startedProcess.ProcessInfo != null && startedProcess.ProcessInfo.Id == processInfo.Id)
						connected = startedProcess;
				}
			}

			if (connected != null)
				this.NotifyProcessConnected(connected, processInfo);
		}

		internal virtual void CreateStartProgress(OpInfoToken progress)
		{
		}

		internal virtual void CreateStopProgress(OpInfoToken progress)
		{
		}

		/// <summary>
		/// Forgets the processes started; an interactive stop leaves them running.
		/// </summary>
		internal virtual void DisposeStop(bool isInteractive, OpInfoToken progress)
		{
			lock (this.startedProcesses)
				this.startedProcesses.Clear();
		}

		/// <summary>
		/// The variables that make the runtime load the profiler's agent and connect it to the
		/// session's pipe.
		/// </summary>
		internal IDictionary<string, string> GetProfilerEnvironment()
		{
			var environment = new Dictionary<string, string>();
			string clsId = ProfilerSettings.ProfilerCallbackClsId.ToString("B");
			environment.Add("COR_PROFILER", clsId);
			environment.Add("CORECLR_PROFILER", clsId);
			environment.Add("Cor_Enable_Profiling", "1");
			environment.Add("CORECLR_ENABLE_PROFILING", "1");
			if (!string.IsNullOrEmpty(this.ConnectorPipeName))
				environment.Add("NETProfiler_PipeName", this.ConnectorPipeName);

			return environment;
		}

		protected virtual StartedProcess CreateStartedProcess(bool expectProcessInfo)
		{
			return new StartedProcess(this, expectProcessInfo);
		}

		/// <summary>
		/// The started process itself is the primary one; a process that the agent reports
		/// before anything was started is unknown, any other one is a helper.
		/// </summary>
		protected virtual ProcessClassification GetProcessClassification(ProcessInfo processInfo, ProcessInfo startedProcessInfo)
		{
			if (startedProcessInfo == null)
				return ProcessClassification.Unknown;

			return processInfo.Id == startedProcessInfo.Id ? ProcessClassification.Primary : ProcessClassification.Other;
		}

		protected virtual void NotifyProcessConnected(StartedProcess startedProcess, ProcessInfo process)
		{
			startedProcess.IsConnected = true;
		}

		/// <summary>
		/// Starts the program of the start info, as a managed program.
		/// </summary>
		protected virtual Task StartProcessAsync(bool resourceTrackerEnabled, OpInfoToken opInfo)
		{
			var processStartInfo = new ProcessStartInfo(this.startInfo.ProgramPath, this.startInfo.ProgramArguments ?? "");
			this.StartProfilingFromStartInfo(this.startInfo, processStartInfo, resourceTrackerEnabled);
			return Task.FromResult(true);
		}

		/// <summary>
		/// Starts a runner or host given by processStartInfo in the working folder of the
		/// profiled program, so that the program it runs is profiled.
		/// </summary>
		protected ProcessInfo StartProfilingFromStartInfo(ProfileProcessStartInfo profileStartInfo, ProcessStartInfo processStartInfo, bool resourceTrackerEnabled)
		{
			if (string.IsNullOrEmpty(processStartInfo.WorkingDirectory))
			{
				processStartInfo.WorkingDirectory = !string.IsNullOrEmpty(profileStartInfo.WorkingDirectory)
					? profileStartInfo.WorkingDirectory
					: Path.GetDirectoryName(profileStartInfo.ProgramPath);
			}

			logger.Info(string.Format("Starting '{0}' {1} (resource tracker {2})", processStartInfo.FileName, processStartInfo.Arguments, resourceTrackerEnabled));
			return this.StartProcessFromStartInfo(processStartInfo, ProcessType.Managed);
		}

		protected ProcessInfo StartProcessFromStartInfo(ProcessStartInfo processStartInfo, ProcessType processType)
		{
			using (var context = this.BeginStartProcess(true))
				return StartProcessFromStartInfo(processStartInfo, processType, context, this.CustomStarter, null);
		}

		/// <summary>
		/// Starts a process with the profiler's environment of context added to its own, through
		/// customStarter when there is one, and tells context that it has started.
		/// </summary>
		internal static ProcessInfo StartProcessFromStartInfo(ProcessStartInfo processStartInfo, ProcessType processType,
			StartProcessContext context, ICustomProcessStarter customStarter, ProcessInitializer processInitializer)
		{
			processStartInfo.UseShellExecute = false;
			foreach (var variable in context.GetProfilerEnvironment())
				processStartInfo.EnvironmentVariables[variable.Key] = variable.Value;

			ProcessInfo processInfo;
			if (customStarter != null)
			{
				processInfo = customStarter.StartProcess(processStartInfo, processType, processInitializer);
			}
			else
			{
				// Started suspended, so the initializer runs before the program's first line.
				processInfo = ProcessInfo.StartProcess(processStartInfo, true);
				processInitializer?.Invoke(processInfo);
				processInfo.ResumePrimaryThread();
			}

			context.NotifyStarted(processInfo);
			return processInfo;
		}

		/// <summary>
		/// Starts Internet Explorer on url with the profiler's environment of context, so that
		/// the controls it hosts are profiled.
		/// </summary>
		internal static ProcessInfo LaunchIE(string url, bool resourceTrackerEnabled, StartProcessContext context)
		{
			string iePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Internet Explorer", "iexplore.exe");
			var processStartInfo = new ProcessStartInfo(iePath, url ?? "");
			logger.Info(string.Format("Starting '{0}' {1} (resource tracker {2})", iePath, url, resourceTrackerEnabled));
			return StartProcessFromStartInfo(processStartInfo, ProcessType.Managed, context, null, null);
		}

		/// <summary>
		/// A store app gets the profiler's environment through the native agent's package debug
		/// settings, which this program does not hold.
		/// </summary>
		internal static void LaunchWinStoreApp(string appId, string userModelId, IDictionary<string, string> environment, StartProcessContext context)
		{
			throw new ProfilerException("The native profiler agent is not available, so the app '" + userModelId + "' cannot be launched.");
		}

		/// <summary>
		/// Loads the profiler's callback into a process that a host started without it; the
		/// callback is the native agent, which this program does not hold. False when the process
		/// is gone.
		/// </summary>
		internal bool InjectCallback(ProcessInfo processInfo, IDictionary<string, string> environment)
		{
			if (processInfo == null)
				return false;

			throw new ProfilerException("The native profiler agent is not available, so it cannot be loaded into process " + processInfo.Id + ".");
		}

		internal IisStartOptions GetIisStartOptions()
		{
			return (string.IsNullOrEmpty(this.ConnectorPipeName) ? IisStartOptions.None : IisStartOptions.SetEnvironment) | IisStartOptions.Restart;
		}

		internal static void AddIisStartProgress(OpInfoToken progress, IisStartOptions options)
		{
			if ((options & IisStartOptions.SetEnvironment) != 0)
				progress.AddChildOp(OpIdIisEnvironment);
			if ((options & IisStartOptions.Restart) != 0)
				progress.AddChildOp(OpIdIisRestart);
		}

		/// <summary>
		/// Gives the IIS services the profiler's environment and restarts them, so that the
		/// worker processes they start load the agent.
		/// </summary>
		protected void StartIisProfiling()
		{
			IisStartOptions options = this.GetIisStartOptions();
			if ((options & IisStartOptions.SetEnvironment) != 0)
			{
				var values = new List<string>();
				foreach (var variable in this.GetProfilerEnvironment())
					values.Add(variable.Key + "=" + variable.Value);

				foreach (string service in IisServices)
				{
					using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + service, true))
					{
						if (key != null)
							key.SetValue("Environment", values.ToArray(), RegistryValueKind.MultiString);
					}
				}
			}

			if ((options & IisStartOptions.Restart) != 0)
			{
				var resetInfo = new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, "iisreset.exe"), "/restart");
				resetInfo.UseShellExecute = false;
				resetInfo.CreateNoWindow = true;
				using (Process process = Process.Start(resetInfo))
				{
					process.WaitForExit();
					if (process.ExitCode != 0)
						throw new ProfilerException("Failed to restart IIS.");
				}
			}
		}

		private void RemoveStartedProcess(StartedProcess startedProcess)
		{
			lock (this.startedProcesses)
				this.startedProcesses.Remove(startedProcess);
		}

		/// <summary>
		/// A process that this starter has begun to start.
		/// </summary>
		public class StartedProcess
		{
			protected internal StartedProcess(ProcessStarter processStarter, bool expectProcessInfo)
			{
				this.ProcessStarter = processStarter;
				this.ExpectProcessInfo = expectProcessInfo;
			}

			internal ProcessStarter ProcessStarter { get; }

			internal bool ExpectProcessInfo { get; }

			internal ProcessInfo ProcessInfo { get; set; }

			internal bool IsStarted { get; set; }

			internal bool IsConnected { get; set; }
		}

		/// <summary>
		/// One start in progress. Disposing it before the start was reported forgets the
		/// process.
		/// </summary>
		public sealed class StartProcessContext : IDisposable
		{
			private readonly ProcessStarter processStarter;

			internal StartProcessContext(ProcessStarter processStarter, StartedProcess startedProcess)
			{
				this.processStarter = processStarter;
				this.StartedProcess = startedProcess;
			}

			internal StartedProcess StartedProcess { get; }

			internal IDictionary<string, string> GetProfilerEnvironment()
			{
				return this.processStarter.GetProfilerEnvironment();
			}

			/// <summary>
			/// processInfo is null where the start gives no process (a store app).
			/// </summary>
			internal void NotifyStarted(ProcessInfo processInfo)
			{
				this.StartedProcess.ProcessInfo = processInfo;
				this.StartedProcess.IsStarted = true;
			}

			/// <summary>
			/// Gives up the start: the process is forgotten.
			/// </summary>
			internal void Abort()
			{
				this.processStarter.RemoveStartedProcess(this.StartedProcess);
			}

			public void Dispose()
			{
				if (!this.StartedProcess.IsStarted)
					this.processStarter.RemoveStartedProcess(this.StartedProcess);
			}
		}
	}
}
