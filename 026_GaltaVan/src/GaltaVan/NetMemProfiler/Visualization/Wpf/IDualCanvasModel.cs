/*
 * Model holding a main canvas and an overview canvas.
 */
namespace GaltaVan.NetMemProfiler.Visualization.Wpf
{
    public interface IDualCanvasModel
    {
        AnimatedCanvas Canvas { get; set; }
        AnimatedCanvas OverviewCanvas { get; set; }
    }
}
