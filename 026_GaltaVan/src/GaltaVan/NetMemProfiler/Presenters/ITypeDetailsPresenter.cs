namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The presenter of the type details page.
    /// </summary>
    public interface ITypeDetailsPresenter : IDetailsPresenter
    {
        TypeCallStacksBrowser CallStacksBrowser { get; }
    }
}
