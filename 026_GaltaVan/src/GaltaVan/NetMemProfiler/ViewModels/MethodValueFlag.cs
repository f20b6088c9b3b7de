using System;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// Which method values the call stacks and methods view shows, and how: inclusive and/or
    /// exclusive figures, which counts (bytes, invocations), how they are sorted and written.
    /// </summary>
    [Flags]
    public enum MethodValueFlag
    {
        None = 0,
        Inclusive = 0x1,
        Exclusive = 0x2,
        Combined = Inclusive | Exclusive,
        SortExclusive = 0x4,
        Callers = 0x8,
        Bytes = 0x10,
        Invocations = 0x20,
        All = Bytes | Invocations,
        Unique = 0x40,
        Percent = 0x80,
        Count = 0x100,
    }
}
