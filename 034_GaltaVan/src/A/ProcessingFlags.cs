/*
 * ALL is 0, so test it by equality; ANDing any value with ALL always yields zero.
 */
using System;

namespace A
{
    [Flags]
    internal enum ProcessingFlags
    {
        ALL = 0,
        PROCESS_NATIVE_PERFORMANCE_COUNTER_DATA = 0x0001,
        PROCESS_NATIVE_METHOD_DEGRADATION = 0x0002
    } ;
}
