/*
 * Combinable bit flags that name machine counter groups; None is the empty set.
 */
using System;

namespace A
{
    [Flags]
    internal enum MachineCounterKinds : int
    {
        None = 0,

        Processor = 1,

        Memory = 2,

        Disk = 4,

        Network = 8,

        System = 16,

        Process = 32,

        Other = 64
    }
}
