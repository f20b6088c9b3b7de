using System;
using System.Xml.Serialization;

namespace GaltaVan.Profiler.Memory
{
	/// <summary>
	/// Specifies how allocation instances should be grouped
	/// </summary>
	public enum IncludeAllocations
	{
		/// <summary>
		/// Only group data for actual type instances. Member instance sizes are not included
		/// </summary>
		Direct = 0x00,

		/// <summary>
		/// Check type instances and only index on type level. Member instance sizes are included
		/// </summary>
		Indirect = 0x1,

		/// <summary>
		/// Index on a specific type instance. Member instance sizes are included
		/// </summary>
		Child = 0x2
	}

}
