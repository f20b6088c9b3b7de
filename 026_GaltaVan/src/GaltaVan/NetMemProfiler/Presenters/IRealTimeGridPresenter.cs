namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The presenter of the real-time page's types and resources grid.
    /// </summary>
    public interface IRealTimeGridPresenter : IDetailsPresenter
    {
    }
}
