namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// A browser presenter of entries of type T whose list can be sorted (see
    /// SortableProfilerBrowser).
    /// </summary>
    public interface ISortableProfilerBrowser<T>
    {
    }
}
