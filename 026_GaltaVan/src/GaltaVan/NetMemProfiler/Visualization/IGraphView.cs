/*
 * Graph view contract exposing the graph provider, the main and overview animated canvases, the
 * enabled state, the NoSelectionMessage text, the element panel button view and command bindings.
 */
using System;
using System.Windows.Forms;


namespace GaltaVan.NetMemProfiler.Visualization
{
    using Controls;
    using GaltaVan.Presenters;
    using GaltaVan.UI;

    public interface IGraphView
    {
        IVisualGraphProvider GraphProvider { get; }
        AnimatedCanvas Canvas { get; }
        AnimatedCanvas OverviewCanvas { get; }

        Boolean Enabled { get; set; }
        String NoSelectionMessage { get; set; }
     
        IGraphElementPanelButtonView GraphElementPanelButtonView { get; }

        UICommandBindingCollection CommandBindings { get; }
    }    
}
