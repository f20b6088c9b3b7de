// Stand-in for the native profiler agent (a CLR profiler that the profiled process loads; it is not in the
// tree): the agent's heap walk is handed to Mono's log profiler. One object of a heap shot.
using System.Collections.Generic;

namespace GaltaVan.ProfilerAgent
{
	public sealed class MonoHeapObject
	{
		/// <summary>The object's address at the time of the heap shot.</summary>
		public long Address { get; set; }

		/// <summary>The full class name as Mono writes it (e.g. "System.Collections.Generic.List`1&lt;Item&gt;", "Item[]").</summary>
		public string ClassName { get; set; }

		/// <summary>The size in bytes, rounded up to the heap's 8-byte alignment.</summary>
		public long Size { get; set; }

		/// <summary>The GC generation (Mono's SGen: 0 nursery, 1 major heap).</summary>
		public int Generation { get; set; }

		/// <summary>The addresses of the objects that this one references (at heap shot time).</summary>
		public IList<long> References { get; set; } = new List<long>();

		/// <summary>The method names of the allocation's call stack, innermost first; null if unknown.</summary>
		public IList<string> AllocationStack { get; set; }
	}
}
