/*
 * Three independent bits, 1, 2 and 4, that can be combined for a filter definition.
 */
namespace GaltaVan.Profiler.Memory
{
	using System;
	using System.Runtime.CompilerServices;

	[Flags]
	public enum FilterDefinitionFlags
	{
		SessionSpecific = 1 << 0,
		SnapshotSpecific = 1 << 1,
		Persistable = 1 << 2,
	}
}
