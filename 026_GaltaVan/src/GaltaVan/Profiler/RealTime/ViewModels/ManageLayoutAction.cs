/*
 * Layout management action: save, delete, or retrieve layouts.
 */
namespace GaltaVan.Profiler.RealTime.ViewModels
{
    public enum ManageLayoutAction
    {
        SaveLayout,
        DeleteLayout,
        RetrieveLayouts
    }
}
