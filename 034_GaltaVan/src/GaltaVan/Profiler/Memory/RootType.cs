/*
 * Root kinds with explicit values 0 to 6 and None at -1.
 */
using System;

namespace GaltaVan.Profiler.Memory
{
    public enum RootType
    {
        None = -1,

        StaticField = 0,

        Argument = 1,

        Local = 2,

        Method = 3,

        Finalizer = 4,

        GCHandle = 5,

        Other = 6
    }
}
