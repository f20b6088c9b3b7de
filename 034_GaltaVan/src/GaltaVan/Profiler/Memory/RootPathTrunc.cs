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

        AtInstance
    }
}
