/*
 * Memory sharing kinds: Private 0, PotentiallyShared 1, Shared 2.
 */
using System;

namespace GaltaVan.Profiler.Memory
{
	public enum MemoryShare
	{
		Private,

		PotentiallyShared,

		Shared
	}
}
