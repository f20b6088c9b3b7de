
/*
 * Graph view that also places an overview, set through OverviewPlacement.
 */
namespace GaltaVan.NetMemProfiler.Visualization
{
    using Controls;
    using GaltaVan.Presenters;
    using GaltaVan.UI;

    public interface IDualGraphView : IGraphView
    {
        GraphOverviewPlacement OverviewPlacement { get; set; }
    }

}
