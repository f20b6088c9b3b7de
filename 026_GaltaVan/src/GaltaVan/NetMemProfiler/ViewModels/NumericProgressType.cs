/*
 * Kind of numeric progress to show: none, summary or custom.
 */
namespace GaltaVan.NetMemProfiler.ViewModels
{
    public enum NumericProgressType
    {
        None,
        Summary,
        Custom
    }
}
