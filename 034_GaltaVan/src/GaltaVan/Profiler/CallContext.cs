/*
 * Call context kinds, stored in one byte, Unknown 0 to OtherUnmanaged 4.
 */
namespace GaltaVan.Profiler
{
	public enum CallContext : byte
    {
        Unknown,

        Standard,

        UnmanagedInterop,

        InternalCall,

		OtherUnmanaged
    }
}
