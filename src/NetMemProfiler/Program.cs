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
			return StandaloneProfilerApplication.Start(args, false);
		}
	}
}
