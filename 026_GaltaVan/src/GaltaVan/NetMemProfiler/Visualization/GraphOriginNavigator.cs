/*
 * Keeps a navigator view model, holding a count and a 1-based position, in step with the origin
 * nodes of the presenter's collapsed root graph. On each layout change it collects the nodes
 * marked IsOrigin and sorts them into rows by target centre point, top to bottom and then left to
 * right. It then publishes their count and the position of the current selection. Selecting a node
 * in the graph updates the position, and changing the position selects and shows the matching
 * node. The updatingSelection flag keeps these two directions from triggering each other.
 * originNodesGraph records which collapsed graph the cached ids came from, so the ids are not used
 * after the presenter switches graphs.
 */
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.UI;
using System;
using System.Linq;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public class GraphOriginNavigator<T> : IDisposable where T: IEquatable<T>
    {
        readonly GraphPresenter<T> graphPresenter;
        readonly NavigatorViewModel navigatorModel;
        CollapsedRootGraph<T> originNodesGraph;
        /// <summary>
        /// Origin ids in sorted order; index i corresponds to navigator position i + 1. Null until
        /// the first layout change.
        /// </summary>
        GraphNodeId[] originNodeIds;
        /// <summary>
        /// True while this class itself changes the selection or the position, so its own handlers
        /// ignore the resulting events.
        /// </summary>
        bool updatingSelection;

        /// <summary>
        /// The navigator view model is hidden when there is at most one node.
        /// </summary>
        bool hideEmptyNavigator = true;

        public GraphOriginNavigator(GraphPresenter<T> graphPresenter,  NavigatorViewModel navigatorModel)
        {
            this.graphPresenter = graphPresenter;
            this.navigatorModel = navigatorModel;
            graphPresenter.LayoutChanged += GraphPresenter_LayoutChanged;
            graphPresenter.SelectionChanged += GraphPresenter_SelectionChanged;
            navigatorModel.PositionChanged += NavigatorModel_PositionChanged;

            // The first visibility comes from whatever Count the view model already holds.
            UpdateVisibility();
        }

        public bool HideEmptyNavigator
        {
            get => hideEmptyNavigator;
            set
            {
                if(hideEmptyNavigator != value)
                {
                    hideEmptyNavigator = value;
                    UpdateVisibility();
                }
            }
        }

        public void Dispose()
        {
            graphPresenter.LayoutChanged -= GraphPresenter_LayoutChanged;
            graphPresenter.SelectionChanged -= GraphPresenter_SelectionChanged;
            navigatorModel.PositionChanged -= NavigatorModel_PositionChanged;
        }

        /// <summary>
        /// Nodes without a visual node or target bounds sort after the positioned ones. Centres
        /// whose Y values differ by more than 15 are ordered by Y; otherwise they count as one row
        /// and are ordered by X. Example: (300, 100) and (50, 110) differ by 10 in Y, so the second
        /// sorts first by X; (50, 120) differs by 20, so Y decides.
        /// </summary>
        int CompareNodes(VisualGraph graph, GraphNodeId n1, GraphNodeId n2)
        {
            var vn1 = graph.GetVisualNode(n1);
            var vn2 = graph.GetVisualNode(n2);

            var p1 = vn1 == null ? default(PointD?) : this.graphPresenter.GetTargetNodeBounds(vn1)?.CenterPoint;
            var p2 = vn2 == null ? default(PointD?) : this.graphPresenter.GetTargetNodeBounds(vn2)?.CenterPoint;

            if (p1 == null)
                return p2 == null ? 0 : 1;

            if (p2 == null)
                return -1;

            // The null checks above make these values non-null; `?? default` only unwraps them.
            if (Math.Abs((p1 ?? default).Y - (p2 ?? default).Y) > 15)
                return (p1 ?? default).Y.CompareTo((p2 ?? default).Y);

            return (p1 ?? default).X.CompareTo((p2 ?? default).X);
        }

        /// <summary>
        /// Returns null if the cached ids belong to a different graph or there are none. Returns -1
        /// unless the primary selection is exactly one origin node; otherwise returns its
        /// zero-based index.
        /// </summary>
        int? GetSelectionIndex(CollapsedRootGraph<T> collapsedGraph, GraphSelection selection)
        {
            // If originNodeIds is null, `?.Length > 0` is false.
            if (this.originNodesGraph == this.graphPresenter.CollapsedRootGraph && this.originNodeIds?.Length > 0)
            {
                int selectionIndex = -1;
                var nodes = selection.Primary;
                if (nodes.Count == 1)
                {
                    var onlyNode = nodes.Single();
                    selectionIndex = Array.IndexOf(this.originNodeIds, onlyNode);
                }
                return selectionIndex;
            }

            return null;
        }

        void GraphPresenter_LayoutChanged(object sender, EventArgs e)
        {
            // The first origin node is selected automatically only when nothing is selected.
            this.UpdateOriginNodes(
                this.graphPresenter.VisualGraph,
                this.graphPresenter.CollapsedRootGraph,
                !this.graphPresenter.FullSelection.HasSelection);
        }

        void GraphPresenter_SelectionChanged(object sender, EventArgs e)
        {
            if(!this.updatingSelection)
            {
                var selectionIndex = GetSelectionIndex(this.graphPresenter.CollapsedRootGraph, this.graphPresenter.FullSelection);
                // An index of 0 or more becomes a 1-based position, and -1 clears the position. A
                // null index, meaning stale or no ids, leaves the position unchanged because both
                // tests fail.
                if(selectionIndex >= 0)
                {
                    this.navigatorModel.Position = selectionIndex + 1;
                }
                else if (selectionIndex.HasValue)
                {
                    this.navigatorModel.Position = null;
                }
            }

        }

        void NavigatorModel_PositionChanged(object sender, EventArgs e)
        {
            if(!this.updatingSelection && graphPresenter.CollapsedRootGraph == originNodesGraph)
            {
                // A null Position gives a null index, which fails the range check below.
                var index = this.navigatorModel.Position - 1;
                if(index >= 0 && index  < this.originNodeIds.Length)
                {
                    var selection = new GraphSelection(new[]{originNodeIds[index.Value]}, BoundsAlignment.TopCenter);
                    // The flag stops the SelectionChanged raised by this change from writing the
                    // position back. The finally block ensures EndModify runs and the flag resets
                    // even if SetVisibleSelection throws.
                    this.updatingSelection = true;
                    graphPresenter.BeginModify(true);
                    try
                    {
                        graphPresenter.SetVisibleSelection(selection);
                    }
                    finally
                    {
                        graphPresenter.EndModify();
                        updatingSelection = false;
                    }
                }
            }
        }

        void UpdateOriginNodes(VisualGraph visualGraph, CollapsedRootGraph<T> collapsedGraph, bool resetSelection)
        {
            var npm = this.navigatorModel;

            // The graph is recorded first so that GetSelectionIndex below sees the new ids as
            // current.
            originNodesGraph = collapsedGraph;
            originNodeIds = collapsedGraph.AllItemNodes.Where(n => n.IsOrigin)
                .Select(n => n.Id)
                .ToArray();
            Array.Sort(originNodeIds, (n1, n2) => CompareNodes(visualGraph, n1, n2));

            try
            {
                this.updatingSelection = true;
                int? position;
                if (resetSelection && this.originNodeIds.Length > 0)
                {
                    // Positions are 1-based, so selecting the first sorted node gives position 1.
                    // The flag makes GraphPresenter_SelectionChanged ignore this assignment.
                    this.graphPresenter.FullSelection = new GraphSelection(new[] { this.originNodeIds[0] }, BoundsAlignment.TopCenter);
                    position = 1;
                }
                else
                {
                    var selectionIndex = GetSelectionIndex(collapsedGraph, this.graphPresenter.FullSelection);

                    // 1-based
                    position = selectionIndex >= 0 ? selectionIndex + 1 : null;
                }

                npm.SetCountAndPosition(
                    originNodeIds.Length,
                    position);

                // Runs after SetCountAndPosition because it reads the updated Count.
                UpdateVisibility();
            }
            finally
            {
                this.updatingSelection = false;
            }
        }

        void UpdateVisibility()
        {
            // With hiding on, a single origin node hides the navigator, while two or more show it.
            if (hideEmptyNavigator)
                navigatorModel.Visible = navigatorModel.Count > 1;
            else
                navigatorModel.Visible = true;
        }
    }
}
