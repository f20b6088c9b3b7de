namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The presenter of the types and resources overview page.
    /// </summary>
    public interface ITypesAndResourcesPresenter : IDetailsPresenter
    {
    }
}
