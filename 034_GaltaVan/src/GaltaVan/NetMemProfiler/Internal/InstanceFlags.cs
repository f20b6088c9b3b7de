/*
 * Bit flags for instances; every member is a distinct single bit, so members can be combined with
 * bitwise OR.
 */
using System;

namespace GaltaVan.NetMemProfiler.Internal
{
    [Flags]
    internal enum InstanceFlags
    {
		None = 0,
		
		Flag1 = 1,
		
		Flag2 = 2,
		
		Flag4 = 4,
		
		Flag8 = 8,
		
		Flag16 = 0x10,
		
		Flag32 = 0x20,
		
		Flag64 = 0x40
	}
}
