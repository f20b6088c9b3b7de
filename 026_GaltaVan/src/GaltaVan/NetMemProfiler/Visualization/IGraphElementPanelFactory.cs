/*
 * Disposable factory, set on a graph presenter, that builds the panel pages for a visual graph
 * element.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Mvvm;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public interface IGraphElementPanelFactory : IDisposable
    {
        GraphPresenterBase GraphPresenter { get; set; }

        ICollection<GraphElementPanelPage> GetPanelPages(VisualGraphElement graphElement);
    }
}
