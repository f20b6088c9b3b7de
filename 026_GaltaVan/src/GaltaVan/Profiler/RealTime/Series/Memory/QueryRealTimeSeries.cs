/*
 * Reads a double from an equatable item passed by reference.
 */
using System;

namespace GaltaVan.Profiler.RealTime.Series.Memory
{
    delegate double GetValueFromItemFunc<TItem>(ref TItem item)
        where TItem : IEquatable<TItem>;
}
