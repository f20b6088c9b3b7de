using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The presenter of the "Types/Resources" page of the main window, the page that the main
    /// presenter starts on and falls back to when a session changes.
    /// </summary>
    internal sealed class TypesAndResourcesPresenter : DetailsPresenterBase, ITypesAndResourcesPresenter
    {
        internal TypesAndResourcesPresenter(ProfilerMainPresenter mainPresenter)
            : base(mainPresenter, new TypesAndResourcesViewModel())
        {
        }

        public new TypesAndResourcesViewModel ViewModel => (TypesAndResourcesViewModel)base.ViewModel;
    }
}
