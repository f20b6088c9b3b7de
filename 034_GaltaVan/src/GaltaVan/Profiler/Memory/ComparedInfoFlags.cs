using System;

namespace GaltaVan.Profiler.Memory
{
	/// <summary>
	/// The kinds of data a CompactComparedInfo holds; the combination decides which representation
	/// CompactComparedInfo.CreateInfo builds.
	/// </summary>
	[Flags]
	internal enum ComparedInfoFlags
	{
		None = 0,
		Instance = 1,
		InstanceStates = 2,
		Generation = 4,
		Alloc = 8,
		Disposal = 16,
		Collected = 32
	}
}
