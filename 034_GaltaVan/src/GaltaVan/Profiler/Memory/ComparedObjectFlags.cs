namespace GaltaVan.Profiler.Memory
{
    using System;

    /// <summary>
    /// State of a compared object (an allocator) when it is created: Added when it is new in the
    /// comparison, IsRecursive while only recursive calls have reached it.
    /// </summary>
    [Flags]
    public enum ComparedObjectFlags
    {
        None = 0,
        Added = 1 << 0,
        IsRecursive = 1 << 1,
    }
}
