namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The presenter of the real-time page.
    /// </summary>
    public interface IRealTimePresenter : IDetailsPresenter
    {
    }
}
