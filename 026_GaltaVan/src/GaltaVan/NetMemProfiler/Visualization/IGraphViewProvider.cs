/*
 * Factory that creates a dual graph view inside a given container control.
 */
using System.Windows.Forms;


namespace GaltaVan.NetMemProfiler.Visualization
{
    public interface IGraphViewProvider
    {
        IDualGraphView CreateDualGraphView( ContainerControl container );
    }    
}
