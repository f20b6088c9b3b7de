namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// A details presenter that keeps a history of its own states, which the user can return to.
    /// </summary>
    public interface INavigatableDetailsPresenter : IDetailsPresenter
    {
    }
}
