/*
 * Included and Excluded are separate bits and can combine; None sets neither.
 */
using System;

namespace NetMemProfiler.Core.Internal
{
    [Flags]
    internal enum InstanceInclusion : int
    {
        None = 0,
        Included = None | 1,
        Excluded = None | 2
    }
}
