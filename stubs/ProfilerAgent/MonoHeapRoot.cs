// Stand-in for the native profiler agent (a CLR profiler that the profiled process loads; it is not in the
// tree): the agent's heap walk is handed to Mono's log profiler. One GC root of a heap shot.
namespace GaltaVan.ProfilerAgent
{
	public sealed class MonoHeapRoot
	{
		/// <summary>The address of the object that the root holds.</summary>
		public long Object { get; set; }

		/// <summary>
		/// The root's source as Mono names it (MonoGCRootSource): "External", "Stack", "FinalizerQueue", "Static",
		/// "ThreadStatic", "ContextStatic", "GCHandle", "JIT", "Threading", "Domain", "Reflection", "Marshal",
		/// "ThreadPool", "Debugger", "Handle", "Ephemeron", "ToggleRef"; "Unknown" when no registered root holds
		/// the root's address.
		/// </summary>
		public string Kind { get; set; }

		/// <summary>The description of the registered root (e.g. "Static Fields", "Thread Stack"); null if unknown.</summary>
		public string Description { get; set; }

		/// <summary>The address of the root slot.</summary>
		public long Address { get; set; }
	}
}
