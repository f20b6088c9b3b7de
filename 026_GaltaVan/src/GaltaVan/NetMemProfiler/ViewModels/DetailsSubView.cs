/*
 * Picks which details sub-view is shown: types, filters or resources.
 */
namespace GaltaVan.NetMemProfiler.ViewModels
{
    public enum DetailsSubView
    {
        Types,
        Filters,
        Resources
    }
}
