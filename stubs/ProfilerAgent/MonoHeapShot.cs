// Stand-in for the native profiler agent (a CLR profiler that the profiled process loads; it is not in the
// tree): the agent's heap walk is handed to Mono's log profiler. One heap shot of the log (heap start .. heap end).
using System.Collections.Generic;

namespace GaltaVan.ProfilerAgent
{
	public sealed class MonoHeapShot
	{
		/// <summary>The time of the heap start event, in ns on the log's clock (see MonoLogReader.StartupTimeNs).</summary>
		public long Time { get; set; }

		/// <summary>The time of the heap end event, in ns on the log's clock.</summary>
		public long EndTime { get; set; }

		public IList<MonoHeapObject> Objects { get; set; } = new List<MonoHeapObject>();

		public IList<MonoHeapRoot> Roots { get; set; } = new List<MonoHeapRoot>();
	}
}
