using System.Windows.Forms;

using GaltaVan.Rendering.Services.Visualization;

namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// Creates graph views inside a given container.
    /// </summary>
    public interface IGraphViewProvider
    {
        IDualGraphView CreateDualGraphView( ContainerControl container );
    }    
}
