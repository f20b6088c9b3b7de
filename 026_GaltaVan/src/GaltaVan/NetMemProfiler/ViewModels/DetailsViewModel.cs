namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// The view model of a details page of the main window (types and resources, instances,
    /// native memory, ...).
    /// </summary>
    public class DetailsViewModel : ProfilerViewModelBase
    {
        public DetailsViewModel()
        {
        }
    }
}
