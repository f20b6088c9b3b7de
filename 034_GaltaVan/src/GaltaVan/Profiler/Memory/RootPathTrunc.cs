namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Where a root path was shortened, if it was.
    /// </summary>
    public enum RootPathTrunc
    {
        None, 

        Middle, 

        AtRoot, 

        AtInstance,

        // Paths cut short by their depth, their count or a reference cycle, or cut before their
        // root referrer (read by the type root paths view).
        DepthExceeded,

        PathExceeded,

        BreakCycles,

        RefererExceeded
    }
}
