/*
 * Flags for installed IIS Express builds; both together give 0x03.
 */
using System;

namespace GaltaVan.Profiler
{
	[Flags]
	public enum InstalledIisExpress
	{
		None = 0,
		
		IisExpress32 = 0x1,

		IisExpress64 = 0x02
	}
}
