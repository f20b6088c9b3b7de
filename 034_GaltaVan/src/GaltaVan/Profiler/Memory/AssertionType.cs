/*
 * Kinds of assertion, numbered explicitly from NoNewInstances at 0 to MaxAllocatedBytes at 9, with
 * Unknown at -1.
 */
namespace GaltaVan.Profiler.Memory
{
    public enum AssertionType
    {
        Unknown = -1,

        NoNewInstances = 0,

        AllowNewInstances = 1,

        NoInstances = 2,

        AllowInstances = 3,

        MaxInstances = 4,

        MaxBytes = 5,

        MaxNewInstances = 6,

        MaxNewBytes = 7,

        MaxAllocations = 8,

        MaxAllocatedBytes = 9
    }
}
