namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// The "Types/Resources" page of the main window (one of ProfilerMainViewModel's pages).
    /// </summary>
    public class TypesAndResourcesViewModel : ProfilerViewModelBase
    {
        public TypesAndResourcesViewModel()
        {
            this.Header = "Types/Resources";
        }
    }
}
