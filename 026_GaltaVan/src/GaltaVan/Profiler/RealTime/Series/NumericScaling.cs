/*
 * How numbers are scaled: normal, prefixed, bytes or time.
 */
using System;

namespace GaltaVan.Profiler.RealTime.Series
{
    public enum NumericScaling
    {
        Normal,
        Prefixed,
        Byte,
        Time
    }
}
