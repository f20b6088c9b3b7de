namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// The "Types/Resources" page of the main window (one of ProfilerMainViewModel's pages).
    /// </summary>
    public class TypesAndResourcesViewModel : ProfilerViewModelBase
    {
        public TypesAndResourcesViewModel(TypesAndResourcesListViewModel listViewModel)
        {
            this.Header = "Types/Resources";
            this.ListViewModel = listViewModel;
        }

        /// <summary>
        /// The data context of the page's list.
        /// </summary>
        public TypesAndResourcesListViewModel ListViewModel { get; private set; }
    }
}
