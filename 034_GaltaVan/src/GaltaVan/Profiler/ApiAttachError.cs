/*
 * Result codes for attaching to a process, implicitly numbered from None at zero.
 */
namespace GaltaVan.Profiler
{
	using System.Runtime.CompilerServices;

	public enum ApiAttachError
	{
		None,
		ProfilerAlreadyAttached,
		ProcessHasConcurrentGC,
		ProcessNotFound,
		RuntimeNotFound,
		Timeout,
		Other
	}
}
