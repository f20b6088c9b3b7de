/*
 * Mutable value-type record; assigning it copies all six fields, so edits to a copy never reach
 * the original.
 */
using System;

namespace NetMemProfiler.Core.Internal
{
    internal struct SampleRecord
    {
        internal uint Id;
        internal uint Flags;
        internal uint Count;
        internal long StartTime;
        internal long EndTime;
        internal uint Size;
    }
}
