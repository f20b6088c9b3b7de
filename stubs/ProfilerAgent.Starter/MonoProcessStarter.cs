// Stand-in for the native profiler agent (a CLR profiler that the profiled process loads; it is not in the
// tree), its part in the profiler's own process: the host's process starter (the seam that the Visual Studio
// debugger's starter uses). It starts each program of a local session under mono with Mono's log profiler (heap
// shots on demand over its command port, GC events and roots, allocations with their call stacks) and plays
// the agent's part for it (MonoAgent), which connects to the session's connector pipe. What Mono's profiler
// can't give is refused with a plain message: attaching to a running process, a Windows Store app.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;

namespace GaltaVan.ProfilerAgent
{
	public sealed class MonoProcessStarter : ICustomProcessStarter
	{
		/// <summary>The variable in which the session's process starter names the session's connector pipe.</summary>
		public const string ConnectorPipeVariable = "NETProfiler_PipeName";

		/// <summary>The mono runtime that starts the programs; found on the PATH by default.</summary>
		public string MonoPath { get; set; } = "mono";

		/// <summary>How long the agent waits for the session's connector pipe.</summary>
		public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(30);

		/// <summary>How long a snapshot waits for the log profiler's heap shot.</summary>
		public TimeSpan HeapShotTimeout { get; set; } = TimeSpan.FromMinutes(2);

		/// <summary>
		/// Makes a new starter the host's process starter of the local sessions (ActiveSession.HostProcessStarter)
		/// when this program runs on Mono; elsewhere it leaves the sessions as they are.
		/// </summary>
		public static void UseUnderMono()
		{
			if (Type.GetType("Mono.Runtime") != null)
				ActiveSession.HostProcessStarter = new MonoProcessStarter();
		}

		public bool AllowDeclarativeAssertions => false;

		/// <summary>
		/// Starts the program of <paramref name="startInfo"/> under mono with the log profiler; when the start info
		/// names a session's connector pipe, an agent serves the session for it.
		/// </summary>
		public ProcessInfo StartProcess(ProcessStartInfo startInfo, ProcessType processType, ProcessInitializer processInitializer)
		{
			string pipeName = startInfo.EnvironmentVariables[ConnectorPipeVariable];
			string programName = Path.GetFileName(startInfo.FileName);
			// Allocations are logged with their call stacks and the GC's moves from the start (the log profiler takes
			// its options as the program starts, before the agent learns the session's settings): the moves keep an
			// object's identity from one snapshot to the next, and the call stacks go to the sessions that collect them.
			var profiled = new MonoProfiledProcess(new MonoLogProfiler { MonoPath = this.MonoPath, Allocations = true });
			ProcessInfo processInfo;
			try
			{
				profiled.Configure(startInfo);
				profiled.SetProcess(Process.Start(startInfo));
				processInfo = ProcessInfo.FromProcessId(profiled.Process.Id);
			}
			catch
			{
				profiled.Kill();
				profiled.Dispose();
				throw;
			}

			processInitializer?.Invoke(processInfo);
			if (!string.IsNullOrEmpty(pipeName))
				new MonoAgent(profiled, programName, pipeName, this.ConnectTimeout, this.HeapShotTimeout).Start();
			return processInfo;
		}

		public ProcessInfo AttachProcess(ProcessInfo procInfo, ProcessType processType)
		{
			throw MonoProfilerUnsupported.Refuse(MonoProfilerUnsupported.Attach);
		}

		public ProcessInfo LaunchAppPackage(WinStoreApp app, IDictionary<string, string> environment, ProcessInitializer processInitializer)
		{
			throw new NotSupportedException("A Windows Store app can't be started: Mono's log profiler runs programs that mono starts.");
		}

		/// <summary>The process runs on while the log profiler walks its heap, so nothing is held.</summary>
		public void BeginCollectSnapshot(int processId)
		{
		}

		public void EndCollectSnapshot()
		{
		}
	}
}
