using System;
using GaltaVan.NetMemProfiler;

namespace NetMemProfiler
{
	internal static class Program
	{
		/// <summary>
		/// Starts the standalone profiler with its window; the profiler's exit code is returned.
		/// </summary>
		[STAThread]
		private static int Main(string[] args)
		{
			// Under Mono, the programs of a local session run under Mono's log profiler (stubs/ProfilerAgent).
			GaltaVan.ProfilerAgent.MonoProcessStarter.UseUnderMono();
			return StandaloneProfilerApplication.Start(args, false);
		}
	}
}
