/*
 * Declares a filter over call stacks: Accepts returns a yes-or-no verdict for one CallStack, and
 * Reset takes no input and returns nothing.
 */
using System.Diagnostics.Contracts;

namespace GaltaVan.Profiler
{
    using GaltaVan.Diagnostics;
    using GaltaVan.IO;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.Buffers;
    using GaltaVan.Profiler.Metadata;
    using System.Collections.Concurrent;
    using System.Runtime.CompilerServices;


    internal interface ICallStackFilter
    {
        bool Accepts(CallStack callStack);
        void Reset();
    }
}
