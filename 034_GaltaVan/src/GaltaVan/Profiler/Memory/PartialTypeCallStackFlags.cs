
/*
 * Bit values for instance and allocation counts kept per partial type call stack; AllocationCounts
 * ORs the four allocation-count bits, 4 | 8 | 16 | 32 = 60.
 */
namespace GaltaVan.Profiler.Memory
{
    public enum PartialTypeCallStackFlags
    {
        None = 0,

        UndisposedInstances = 1,

        FinalizedInstances = 2,

        Gen0AllocsCount = 4,

        Gen1AllocsCount = 8,

        Gen2AllocsCount = 16,

        LargeAllocsCount = 32, 

        CollectedInstances = 64,

        AllocationCounts = Gen0AllocsCount | Gen1AllocsCount | Gen2AllocsCount | LargeAllocsCount,

        All = 0x0803F,
    }
}
