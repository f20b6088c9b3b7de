namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The presenter of the native memory page.
    /// </summary>
    public interface INativeMemoryPresenter : IDetailsPresenter
    {
    }
}
