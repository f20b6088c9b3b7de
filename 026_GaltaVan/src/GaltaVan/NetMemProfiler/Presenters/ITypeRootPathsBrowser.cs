namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The browser of the root paths of a type's instances (see TypeRootPathsBrowser), a details
    /// presenter like the call stack browsers.
    /// </summary>
    public interface ITypeRootPathsBrowser : IDetailsPresenter
    {
    }
}
