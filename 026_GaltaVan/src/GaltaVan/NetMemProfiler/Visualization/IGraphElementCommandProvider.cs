/*
 * Set on a graph presenter, it yields the commands for a given visual graph element.
 */
using System.Collections.Generic;
using GaltaVan.Mvvm;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public interface IGraphElementCommandProvider
    {
        GraphPresenterBase GraphPresenter { get; set; }

        ICollection<NewCommandData> GetCommands(VisualGraphElement graphElement);
    }
}
