/*
 * Parameter direction bits. InOut sets both of them: 4096 | 8192 = 12288.
 */
namespace GaltaVan.Metadata.Native
{
	using System;

	[Flags]
	public enum RefFlags
	{
		In = 4096,
		Out = 8192,
		InOut = Out | In
	}
}
