using System;
using GaltaVan.NetMemProfiler;

namespace NetMemProfilerConsole
{
	internal class Program
	{
		public Program()
		{
		}

		/// <summary>
		/// Main returns the profiler's exit code, so scripts calling this console can test success
		/// or failure.
		/// </summary>
		[STAThread]
		private static int Main(string[] args)
		{
			// Under Mono, the programs of a local session run under Mono's log profiler (stubs/ProfilerAgent).
			GaltaVan.ProfilerAgent.MonoProcessStarter.UseUnderMono();
			// Passing true starts the standalone profiler in console mode rather than its window.
			return StandaloneProfilerApplication.Start(args, true);
		}
	}
}
