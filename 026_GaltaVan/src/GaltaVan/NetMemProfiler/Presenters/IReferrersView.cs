/*
 * Referrer tree contract: base nodes are replaced in one call, expansion and selection changes are
 * reported through events, and GetViewState and ApplyViewState capture and restore the view's
 * state.
 */
using System;
using System.Collections.Generic;

using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.Presenters
{
    internal interface IReferrersView : IProfilerView, IUICommandProvider
    {
        ReferrersPresenterSettings Settings { get; set; }
        void SetBaseNodes(IList<ReferrersNode> baseNodes, bool keepState);
        ReferrersNode SelectedNode { get; }
        ReferrersNode[] GetExpandedNodes();
        ReferersViewState GetViewState();
        void ApplyViewState(ReferersViewState state);

        event EventHandler ExpandedNodesChanged;
        event EventHandler SelectionChanged;
    }
}
