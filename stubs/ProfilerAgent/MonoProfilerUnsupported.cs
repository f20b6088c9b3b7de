// Stand-in for the native profiler agent (a CLR profiler that the profiled process loads; it is not in the
// tree): the agent's heap walk is handed to Mono's log profiler. What Mono's log profiler can't give is
// refused with these plain messages.
using System;

namespace GaltaVan.ProfilerAgent
{
	public static class MonoProfilerUnsupported
	{
		public const string Attach = "Attaching to a running process is not available: Mono's log profiler is loaded only when the program starts under it. Start the program from the profiler instead.";

		public const string NativeResources = "Native resources (unmanaged memory, handles, native heaps) are not tracked: Mono's log profiler sees only the managed heap.";

		/// <summary>The exception that refuses with one of the messages above.</summary>
		public static NotSupportedException Refuse(string message) => new NotSupportedException(message);
	}
}
