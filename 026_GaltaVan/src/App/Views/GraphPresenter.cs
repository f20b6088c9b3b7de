/*
 * Presents a memory-profiler reference graph as styled node and edge elements, and handles the
 * commands that change what is shown. Nodes and edges of the collapsed graph are mapped to
 * GraphElement and EdgeElement entries in nodeMap and edgeMap. A node is visible when its type
 * flags match the localInclude flag set, subject to hotPathLevel, and the same flags decide its
 * style and text. Expanding nodes, root path queries and root graph builds run as async operations
 * whose completion handlers first check that they belong to the current operation, and StopLayout
 * must succeed before expansion, undo, redo or a view reset proceeds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;

using GaltaVan.Diagnostics;
using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.UI;

using Nmp = GaltaVan.Profiler.Memory;
using Ssw = GaltaVan.Diagnostics.StopwatchEx;
using Threading = GaltaVan.Threading;

namespace App.Views
{

    public abstract partial class GraphPresenter<GT> : GraphPresenter2, IStyleProvider, IGraphPresenter<GT>
        where GT : IEquatable<GT>
    {

        /// <summary>
        /// Raised by OnGraphChanged, which checks for subscribers first.
        /// </summary>
        public event EventHandler<GraphChangedEventArgs> Changed;

        /// <summary>
        /// Fills a hot-path level menu command. The updater is always enabled and is checked only
        /// for the active hotPathLevel. The label marks levels that are requested but not yet
        /// reached by the root graph. Example: hotPathLevel 3, rootGraph.HotPathLevel 1, max not
        /// reached and no cancelled operation gives 'Level 1', 'Level 2 (pending)' and 'Level 3
        /// (pending)'; after a cancellation the last two read '(stopped)'. Int32.MaxValue is
        /// labelled 'Max' instead of a number.
        /// </summary>
        private void UpdateHotPathCommand(CommandUpdater updater, int level)
        {
            // NOTE: Assumes that command for current graph level is always enabled
            updater.Enabled = true;
            // Checked is only ever set here, never cleared.
            if (this.hotPathLevel == level)
            {
                updater.Checked = true;
            }

            string s;
            // Level 0 means no hot path, so it never gets a pending or stopped suffix.
            if (level == 0)
                s = "None";
            else if (this.rootGraph != null
                && level <= this.hotPathLevel
                && level > this.rootGraph.HotPathLevel
                && !this.rootGraph.MaxHotPathLevelReached)
            {
                // cancelledOperation is set by FinishRootGraph when a root graph build ended
                // without a result; Stop clears it again.
                if (this.cancelledOperation)
                    s = level < Int32.MaxValue ? "Level {0} (stopped)" : "Max (stopped)";
                else
                    s = level < Int32.MaxValue ? "Level {0} (pending)" : "Max (pending)";
            }
            else
                s = level < Int32.MaxValue ? "Level {0}" : "Max";

            // Only the numbered texts have a {0} placeholder; string.Format ignores the unused
            // argument for 'None' and 'Max'.
            updater.Text = string.Format(FormatSettings.Culture, s, level);
        }

        /// <summary>
        /// Cancel command body. A running operation is cancelled. With none running, a previously
        /// cancelled root graph build goes through Stop, which clears cancelledOperation and calls
        /// ScheduleUpdate.
        /// </summary>
        private void StopCurrentOperation()
        {
            if (this.currentOperation != null)
            {
                this.currentOperation.Cancel();
            }
            else
            {
                if (this.cancelledOperation)
                {
                    this.Stop();
                }
            }
        }

        /// <summary>
        /// Reacts to presenter option changes. While suppressPropertyChanges is set, every
        /// notification is ignored, and property names not listed in the switch have no effect
        /// here.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.suppressPropertyChanges)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "IncludeFieldNames":
                    {
                        // We have to clear those edges that should be re-inserted.
                        this.ResetElements();
                        // Only the edge label and edge style refresh kinds are requested, with no
                        // change set, so no layout is asked for.
                        this.SetGraphChanged(RefreshKind.EdgeLabels | RefreshKind.EdgeStyles, null, null);
                    }
                    break;
                case "ReduceGraph":
                    {
                        // Reducing the graph changes which elements exist, so the elements are
                        // rebuilt into a fresh change set and a layout refresh is requested with
                        // it.
                        ElementSet gc = new ElementSet();
                        this.BuildElements(false, null, gc);
                        this.SetGraphChanged(RefreshKind.Layout, gc, null);
                    }
                    break;
                case "IncludeLevel":
                case "IncludeGraphContents":
                    {
                        // Both content options go through UpdateContents, the same path the local
                        // content properties use.
                        this.UpdateContents();
                    }
                    break;
            }
        }

        /// <summary>
        /// Calls ResetNode on every node and ResetEdge on every edge currently in nodeMap and
        /// edgeMap, nodes first.
        /// </summary>
        private void ResetElements()
        {
            foreach (GraphElement node in this.nodeMap.Values)
            {
                this.ResetNode(node);
            }

            foreach (EdgeElement gve in this.edgeMap.Values)
            {
                this.ResetEdge(gve);
            }
        }

        /// <summary>
        /// The root element is the one mapped to nullRoot; it is null when nullRoot has no entry in
        /// nodeMap.
        /// </summary>
        protected override GraphElement RootElement
        {
            get { return this.GetElement(this.nullRoot); }
        }

        public GT RootKey
        {
            get { return this.rootKey; }
            // Assigning a key equal to the current one by GT's Equals does nothing; any other key
            // is stored and the root view refreshed.
            set
            {
                if (!this.rootKey.Equals(value))
                {
                    this.rootKey = value;
                    this.RefreshRootView();
                }
            }
        }

        public RootGraph<GT> RootGraph
        {
            get { return this.rootGraph; }
        }

        public CollapsedRootGraph<GT> CollapsedRootGraph
        {
            get { return this.graph; }
        }

        public Nmp.GraphElementType SelectedTypes
        {
            get
            {
                // No flags (0) are reported until a root graph exists.
                return this.rootGraph == null ? 0 : this.rootGraph.Contents;
            }
        }

        # region Local contents state properties

        /// <summary>
        /// Read-only view of the ShortestRootPath bit of localInclude; unlike the three properties
        /// below it has no setter.
        /// </summary>
        public bool IncludeLevelOnHeld
        {
            get { return (this.localInclude & Nmp.GraphElementType.ShortestRootPath) != 0; }
        }

        /// <summary>
        /// Backed by the NonShortestRootPath bit of localInclude. The setter flips just that bit
        /// and calls UpdateContents only when the value actually changes, so assigning the current
        /// value costs nothing.
        /// </summary>
        public bool ComparisonSnapshot
        {
            get { return (this.localInclude & Nmp.GraphElementType.NonShortestRootPath) != 0; }
            set
            {
                if (value != this.ComparisonSnapshot)
                {
                    if (value)
                        this.localInclude |= Nmp.GraphElementType.NonShortestRootPath;
                    else
                        this.localInclude &= ~Nmp.GraphElementType.NonShortestRootPath;

                    this.UpdateContents();
                }
            }
        }

        /// <summary>
        /// Backed by the Referrer bit of localInclude, the same bit OnIncludeReferrersCommand
        /// toggles; the setter works like ComparisonSnapshot's.
        /// </summary>
        public bool HasNewAndRemovedData
        {
            get { return (this.localInclude & Nmp.GraphElementType.Referrer) != 0; }
            set
            {
                if (value != this.HasNewAndRemovedData)
                {
                    if (value)
                        this.localInclude |= Nmp.GraphElementType.Referrer;
                    else
                        this.localInclude &= ~Nmp.GraphElementType.Referrer;

                    this.UpdateContents();
                }
            }
        }

        /// <summary>
        /// Backed by the StronglyHeldByRoot bit of localInclude, the same bit OnIncludeHeldCommand
        /// toggles; IsNodeVisible tests this bit first.
        /// </summary>
        public bool IsPeakComparison
        {
            get { return (this.localInclude & Nmp.GraphElementType.StronglyHeldByRoot) != 0; }
            set
            {
                if (value != this.IsPeakComparison)
                {
                    if (value)
                        this.localInclude |= Nmp.GraphElementType.StronglyHeldByRoot;
                    else
                        this.localInclude &= ~Nmp.GraphElementType.StronglyHeldByRoot;

                    this.UpdateContents();
                }
            }
        }

        #endregion Local contents state properties

        /// <summary>
        /// Exposes graphListener under this name.
        /// </summary>
        public SelectionState<GT> GraphManager
        {
            get { return this.graphListener; }
        }

        /// <summary>
        /// This presenter is its own IStyleProvider.
        /// </summary>
        public override IStyleProvider AsPresenter
        {
            get { return this; }
        }

        /// <summary>
        /// Changing the layout object refreshes node formats; assigning the same reference does
        /// nothing.
        /// </summary>
        public GraphLayout Presenter
        {
            get { return this.graphPresenter; }
            set
            {
                if (this.graphPresenter != value)
                {
                    this.graphPresenter = value;
                    this.RefreshNodeFormats();
                }
            }
        }

        /// <summary>
        /// Pass-through to the viewer's DisplayMode; no refresh is triggered here.
        /// </summary>
        public NodeDisplayMode DrawMode
        {
            get { return this.viewer.DisplayMode; }
            set { this.viewer.DisplayMode = value; }
        }

        public ViewZoom Zoom
        {
            get { return this.zoom; }
        }

        /// <summary>
        /// Returns cancelledOperation, the flag FinishRootGraph sets when a root graph build
        /// produced no result and Stop clears.
        /// </summary>
        public bool HasFullInstanceTracking
        {
            get { return this.cancelledOperation; }
        }

        /// <summary>
        /// Returns expandedNodes through ArrayHelper.ReadOnly; IsNodeExpanded tests membership on
        /// the set directly.
        /// </summary>
        public ICollection<GraphNode<GT>> ExpandedNodes
        {
            get
            {
                return ArrayHelper.ReadOnly<GraphNode<GT>>(this.expandedNodes);
            }
        }

        public bool IsNodeExpanded(GraphNode<GT> node)
        {
            return this.expandedNodes.Contains(node);
        }

        public ICollection<GraphNode<GT>> CollapsedNodes
        {
            get
            {
                return ArrayHelper.ReadOnly<GraphNode<GT>>(this.collapsedNodes);
            }
        }

        public bool IsNodeCollapsed(GraphNode<GT> node)
        {
            return this.collapsedNodes.Contains(node);
        }

        /// <summary>
        /// Does nothing unless a root graph build was cancelled; otherwise it clears the flag and
        /// schedules an update, so a second call has no effect.
        /// </summary>
        public void Stop()
        {
            if (this.cancelledOperation)
            {
                this.cancelledOperation = false;
                this.ScheduleUpdate();
            }
        }

        /// <summary>
        /// Rebuilds elements into a new change set, resets every mapped node and edge, then applies
        /// the collected changes. ClearRootGraph runs the same three steps in the same order.
        /// </summary>
        public void RebuildAll()
        {
            ElementSet gc = new ElementSet();
            this.BuildElements(false, null, gc);
            this.ResetElements();
            this.ApplyGraphChanges(gc);
        }

        private void ic_ColorChanged(object sender, EventArgs e)
        {
            this.UpdateStyles();
            this.RefreshNodeFormats();
        }

        /// <summary>
        /// Turns a level request from a node into a root path query for that level alone.
        /// </summary>
        private void OnNodeLevelRequested(object sender, NodeEventArgs e)
        {
            this.SetLevelLink(e.GetLevel(), e.GetOrigin());
        }

        /// <summary>
        /// Recomputes this presenter's commands, then has UICommandManager refresh command states.
        /// </summary>
        private void OnGraphCommandsChanged(object sender, EventArgs e)
        {
            this.RefreshCommands();
            UICommandManager.UpdateCommands();
        }

        /// <summary>
        /// OnBeginUpdate and OnEndUpdate pair an outside update notification with a batch on this
        /// presenter; BeginBatch gets true, as in the expansion methods.
        /// </summary>
        private void OnBeginUpdate(object sender, EventArgs e)
        {
            base.BeginBatch(true);
        }

        private void OnEndUpdate(object sender, EventArgs e)
        {
            this.EndBatch();
        }

        #region Edge inclusion

        /// <summary>
        /// Builds one include flag per decoration list, with only the requested level set. Example:
        /// three decoration lists and level 1 give {false, true, false}. level must run from 0 to
        /// decorations.Length - 1, otherwise the indexing throws IndexOutOfRangeException.
        /// </summary>
        private bool[] CreateLevelIncludes(int level)
        {
            bool[] result = new bool[this.decorations.Length];
            result[level] = true;
            return result;
        }

        /// <summary>
        /// Finds the element for a level and origin and, when its data is a GraphNode, starts a
        /// root path query restricted to that level. UpdateStyles runs right after the query is
        /// started, not when it completes. Nothing happens when there is no element or the data is
        /// not a GraphNode.
        /// </summary>
        private void SetLevelLink(int level, NavigationOrigin origin)
        {
            GraphElement element = this.GetLevelElement(level, origin, true);
            if (element != null)
            {
                GraphNode<GT> link = ((NodeElement)element).GetData() as GraphNode<GT>;
                if (link != null)
                {
                    this.ShowRootPaths(link, this.CreateLevelIncludes(level));
                    this.UpdateStyles();
                }
            }
        }

        /// <summary>
        /// Starts an async root path query for one node. The worker carries the node, the per-level
        /// include flags and this presenter as owner. A batch is opened with BeginBatch(false)
        /// before OperationCore runs, and updater.Run and updater.Complete serve as the work and
        /// completion callbacks.
        /// </summary>
        public void ShowRootPaths(GraphNode<GT> node, bool[] includes)
        {
            RootPathWorker updater = new RootPathWorker();
            updater.Node = node;
            updater.Includes = includes;
            updater.Owner = this;
            base.BeginBatch(false);
            updater.Result = null;
            this.OperationCore(new Threading.OperationInfo("Retrieving root path instances", true), false,
                new Threading.AsyncWorkerMethodInvoker(updater.Run),
                new Threading.AsyncCallback(updater.Complete));
        }

        /// <summary>
        /// Same pattern as ShowRootPaths, but the worker is keyed by an edge and takes no level
        /// flags.
        /// </summary>
        public void ShowEdgeRootPaths(GraphEdgeKey<GT> edgeKey)
        {
            EdgeRootPathWorker updater = new EdgeRootPathWorker();
            updater.EdgeKey = edgeKey;
            updater.Owner = this;
            base.BeginBatch(false);
            updater.Result = null;
            this.OperationCore(new Threading.OperationInfo("Retrieving root path instances", true), false,
                new Threading.AsyncWorkerMethodInvoker(updater.Run),
                new Threading.AsyncCallback(updater.Complete));
        }

        /// <summary>
        /// Clears currentOperation only when op is that same operation, so the completion of an
        /// older, replaced operation leaves the current one alone. Only a match triggers
        /// NotifyAsyncOperationPending.
        /// </summary>
        private void CompleteOperationCore(Threading.AsyncOp op)
        {
            if (this.currentOperation != null && object.ReferenceEquals(op, this.currentOperation))
            {
                this.currentOperation = null;
                this.NotifyAsyncOperationPending();
            }
        }

        /// <summary>
        /// True whenever no layout operation is running, whatever currentOperation holds; IsBusy
        /// also counts currentOperation.
        /// </summary>
        public bool IsIdle2
        {
            get
            {
                return this.layoutOperation == null;
            }
        }

        /// <summary>
        /// Busy while a layout or a current async operation exists; rootGraphOperation is not
        /// considered.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return this.layoutOperation != null || this.currentOperation != null;
            }
        }

        public event EventHandler IdleChanged;

        /// <summary>
        /// Raises IdleChanged only when neither a layout nor a root graph operation is running and
        /// there is a subscriber. currentOperation is not tested; CompleteOperationCore calls this
        /// right after clearing it.
        /// </summary>
        private void NotifyAsyncOperationPending()
        {
            if (this.layoutOperation == null && this.rootGraphOperation == null
                && this.IdleChanged != null)
            {
                this.IdleChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gate used before changing the graph. While a layout runs it returns false and leaves
        /// everything as it is. Otherwise any current async operation is cancelled, waited for and
        /// cleared before it returns true. ExpandNodeGroups, UndoChanges, RedoChanges and ResetView
        /// skip their work on false.
        /// </summary>
        private bool StopLayout()
        {
            if (this.layoutOperation != null)
            {
                // We should not run out instance retrieval while doing layout.
                return false;
            }
            else if (this.currentOperation != null)
            {
                // Kept in a local so the same operation can be cancelled, waited on and then
                // passed to CompleteOperationCore, which nulls currentOperation.
                Threading.AsyncOp op = this.currentOperation;
                op.Cancel();
                op.Wait();
                this.CompleteOperationCore(op);
            }

            return true;
        }

        /// <summary>
        /// Completion handler for operations. It unsubscribes itself only from the current
        /// operation, then hands every sender to CompleteOperationCore, which ignores any that are
        /// not current. sender must be a Threading.AsyncOp, or the cast throws.
        /// </summary>
        private void op_Completed(object sender, Threading.OperationCompletedEventArgs e)
        {
            if (object.ReferenceEquals(sender, this.currentOperation))
            {
                this.currentOperation.Completed -= this.op_Completed;
            }

            this.CompleteOperationCore((Threading.AsyncOp)sender);
        }

        #endregion

        /// <summary>
        /// Same async pattern as ShowRootPaths, with a NodeRootPathWorker that takes only the node.
        /// </summary>
        public void ShowNodeInstances(GraphNode<GT> node)
        {
            NodeRootPathWorker updater = new NodeRootPathWorker();
            updater.Node = node;
            updater.Owner = this;
            base.BeginBatch(false);
            updater.Result = null;
            this.OperationCore(new Threading.OperationInfo("Retrieving root path instances", true), false,
                new Threading.AsyncWorkerMethodInvoker(updater.Run),
                new Threading.AsyncCallback(updater.Complete));
        }

        /// <summary>
        /// Hands the base class the decoration lists; the same array's length sizes
        /// CreateLevelIncludes.
        /// </summary>
        protected override ElementList[] GetDecorations()
        {
            return this.decorations;
        }

        /// <summary>
        /// Decides whether a node is shown by matching its type flags against localInclude. Null
        /// nodes and combined nodes with no members are hidden. The flag pairs are tested in a
        /// fixed order, and the first pair set on both sides decides. The NonShortestRootPath pair
        /// also requires the node's level to be within hotPathLevel. Example: with hotPathLevel 2
        /// and both flags included, a level 3 node flagged NonShortestRootPath and ShortestRootPath
        /// is hidden, because the NonShortestRootPath test comes first.
        /// </summary>
        public bool IsNodeVisible(GraphNode<GT> node)
        {
            if (node == null)
                return false;

            // Read into a local once, so every test below uses the same flag values.
            Nmp.GraphElementType localInclude = this.localInclude;
            Nmp.GraphElementType nt = node.NodeType;

            CombinedGraphNode<GT> combinedNode = node as CombinedGraphNode<GT>;
            if (combinedNode != null && combinedNode.NodesCount == 0)
            {
                return false;
            }

            if ((nt & Nmp.GraphElementType.StronglyHeldByRoot) != 0
                && (localInclude & Nmp.GraphElementType.StronglyHeldByRoot) != 0)
            {
                return true;
            }
            else if ((nt & Nmp.GraphElementType.ReachableFromRoot) != 0
                && (localInclude & Nmp.GraphElementType.ReachableFromRoot) != 0)
            {
                return true;
            }
            else if ((nt & Nmp.GraphElementType.Referrer) != 0
                && (localInclude & Nmp.GraphElementType.Referrer) != 0)
            {
                return true;
            }
            else if ((nt & Nmp.GraphElementType.WeaklyHeldByRoot) != 0
                && (localInclude & Nmp.GraphElementType.WeaklyHeldByRoot) != 0)
            {
                return true;
            }
            else if ((nt & Nmp.GraphElementType.NonShortestRootPath) != 0
                && (localInclude & Nmp.GraphElementType.NonShortestRootPath) != 0)
            {
                // With hotPathLevel at Int32.MaxValue, from the Max command, every level passes.
                return node.NonShortestRootPathLevel <= this.hotPathLevel;
            }
            else if ((nt & Nmp.GraphElementType.ShortestRootPath) != 0
                && (localInclude & Nmp.GraphElementType.ShortestRootPath) != 0)
            {
                return true;
            }
            else if ((nt & Nmp.GraphElementType.CurrentCustomState) != 0
                && (localInclude & Nmp.GraphElementType.CurrentCustomState) != 0)
            {
                return true;
            }

            // A node with no matching pair is hidden.
            return false;
        }

        /// <summary>
        /// InitializeState runs first. Then every node and edge mapping is dropped along with
        /// base.Changed, and the layout state is reset.
        /// </summary>
        private void ClearElements()
        {
            this.InitializeState();
            this.edgeMap.Clear();
            this.nodeMap.Clear();
            base.Changed = null;
            this.ResetLayoutState();
        }

        /// <summary>
        /// Adds edge elements for a node's outgoing references. With scope ShortestPathOnly, both
        /// the node and each target must carry ShortestRootPath; any other scope takes every
        /// reference. GetOrCreateEdge reuses existing elements and gets points from the layout
        /// context. Only newly created elements go into edges, which may be null.
        /// </summary>
        private void AddReferenceEdges(GraphNode<GT> node, RootPathScope scope,
            EdgeLayoutContext context, ICollection<EdgeElement> edges)
        {
            if ((node.NodeType & Nmp.GraphElementType.ShortestRootPath) != 0 || scope != RootPathScope.ShortestPathOnly)
            {
                ICollection<GraphEdge<GT>> references = this.graph.GetReferences(node);
                foreach (GraphEdge<GT> edge in references)
                {
                    GraphNode<GT> target = edge.ToNode;
                    if ((target.NodeType & Nmp.GraphElementType.ShortestRootPath) != 0 || scope != RootPathScope.ShortestPathOnly)
                    {
                        bool added;
                        EdgeElement element = this.GetOrCreateEdge(edge, context.GetEdgePoints(edge), out added);
                        if (edges != null && added)
                        {
                            edges.Add(element);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of AddReferenceEdges for incoming edges: referrers come from the collapsed graph,
        /// and the source node, not the target, must pass the ShortestPathOnly test.
        /// </summary>
        private void AddReferrerEdges(GraphNode<GT> node, RootPathScope scope,
            EdgeLayoutContext context, ICollection<EdgeElement> edges)
        {
            if ((node.NodeType & Nmp.GraphElementType.ShortestRootPath) != 0 || scope != RootPathScope.ShortestPathOnly)
            {
                ICollection<GraphEdge<GT>> references = this.graph.GetReferrers(node);
                foreach (GraphEdge<GT> edge in references)
                {
                    GraphNode<GT> source = edge.FromNode;
                    if ((source.NodeType & Nmp.GraphElementType.ShortestRootPath) != 0 || scope != RootPathScope.ShortestPathOnly)
                    {
                        bool added;
                        EdgeElement element = this.GetOrCreateEdge(edge, context.GetEdgePoints(edge), out added);
                        if (edges != null && added)
                        {
                            edges.Add(element);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or creates the element for a node at an optional location. When changes is given, a
        /// new element goes into both its added and its changed sets; an existing element leaves
        /// changes untouched.
        /// </summary>
        private GraphElement AddNodeElement(GraphNode<GT> node, PointD? location, ElementSet changes)
        {
            bool created;
            GraphElement element = this.GetOrCreateNode(node, location, out created);
            if (created && changes != null)
            {
                changes.GetAdded().Add(element);
                changes.GetChanged().Add(element);
            }

            return element;
        }

        /// <summary>
        /// Looks up a node's element. With collapsed true, the node is first replaced by
        /// graph.GetCollapsedGraphNode(node). A null or unmapped node gives null.
        /// </summary>
        internal GraphElement FindElement(GraphNode<GT> node, bool collapsed)
        {
            if (node == null)
            {
                return null;
            }

            if (collapsed)
            {
                node = this.graph.GetCollapsedGraphNode(node);
            }

            GraphElement element;
            if (this.nodeMap.TryGetValue(node, out element))
            {
                return element;
            }

            return null;
        }

        internal GraphElement GetElement(GraphNode<GT> node)
        {
            return this.FindElement(node, false);
        }

        /// <summary>
        /// Looks up an edge by its endpoint elements; null when no such edge is mapped.
        /// </summary>
        internal EdgeElement FindEdge(GraphElement fromElement, GraphElement toElement)
        {
            EdgeElement result;
            this.edgeMap.TryGetValue(new EdgePairKey<GT>(fromElement, toElement), out result);
            return result;
        }

        /// <summary>
        /// Resolves both endpoints of the key to elements first. If either node has no element,
        /// null is returned without an edge lookup.
        /// </summary>
        internal EdgeElement FindEdgeElement(GraphEdgeKey<GT> edgeKey)
        {
            GraphElement fromNode = this.GetElement(edgeKey.FromNode);
            GraphElement toNode = this.GetElement(edgeKey.ToNode);

            if (fromNode != null && toNode != null)
            {
                EdgeElement result;
                this.edgeMap.TryGetValue(new EdgePairKey<GT>(fromNode, toNode), out result);
                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Resolves a root referrer through the root graph's indexer and then to its element. The
        /// result is null when there is no root graph, when the referrer has no node, or when that
        /// node has no element.
        /// </summary>
        internal GraphElement FindReferrerElement(RootReferrer referrer)
        {
            if (this.rootGraph != null)
            {
                RootGraphNode<GT> referrerNode = this.rootGraph[referrer];
                GraphElement result;

                if (referrerNode != null
                    && this.nodeMap.TryGetValue(referrerNode, out result))
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Picks a style by node kind. Combined nodes with more than one member use the group or
        /// collapsed style. Every other node, a combined node with exactly one member included,
        /// uses the root or single style. Whether the node is a root node is checked inside each
        /// branch.
        /// </summary>
        private ElementStyle GetNodeStyle(GraphNode<GT> node)
        {
            ElementStyle style;

            CombinedGraphNode<GT> combNode = node as CombinedGraphNode<GT>;
            if (combNode != null && combNode.NodesCount > 1)
            {
                if (node.IsRootNode)
                {
                    style = this.GetRootGroupStyle(combNode);
                }
                else
                {
                    style = this.GetCollapsedNodeStyle(combNode);
                }
            }
            else
            {
                if (node.IsRootNode)
                    style = this.GetRootNodeStyle(node);
                else
                    style = this.GetSingleNodeStyle(node);
            }

            return style;
        }

        /// <summary>
        /// Style for a single node. nullRoot has its own style. Shortest root path nodes use
        /// rootPathStyle, cloned for a two-colour fill when they are also reachable. All other
        /// nodes clone nodeStyle and choose a fill from their flags in the order Held, Reachable,
        /// Referrer. Cloning before SetFill keeps the shared base styles unchanged.
        /// </summary>
        private ElementStyle GetSingleNodeStyle(GraphNode<GT> node)
        {
            ElementStyle style;

            // Reference comparison: only the nullRoot instance itself gets nullRootStyle.
            if (node == this.nullRoot)
                style = this.nullRootStyle;
            else if ((node.NodeType & Nmp.GraphElementType.ShortestRootPath) != 0)
            {
                if ((node.NodeType & Nmp.GraphElementType.ReachableFromRoot) != 0)
                {
                    style = (ElementStyle)this.rootPathStyle.Clone();
                    style.SetFill(new ColorScheme(rootPathColor, reachableColor));
                }
                else
                    style = this.rootPathStyle;
            }
            else
            {
                style = (ElementStyle)this.nodeStyle.Clone();

                // Held wins over Reachable: a node with both flags gets the held colour, paired
                // with the referrer colour if it is also a referrer.
                if ((node.NodeType & Nmp.GraphElementType.StronglyHeldByRoot) != 0)
                {
                    if ((node.NodeType & Nmp.GraphElementType.Referrer) != 0)
                        style.SetFill(new ColorScheme(heldColor, referrerColor));
                    else
                        style.SetFill(new ColorScheme(heldColor, reachableColor));
                }
                else if ((node.NodeType & Nmp.GraphElementType.ReachableFromRoot) != 0)
                {
                    // Unlike GetCollapsedNodeStyle, a reachable non-shortest root path node gets
                    // this fill whatever its level is relative to hotPathLevel.
                    if ((node.NodeType & Nmp.GraphElementType.NonShortestRootPath) != 0)
                    {
                        style.SetFill(new ColorScheme(nonShortestRootPathColor, reachableColor));
                    }
                    else if ((node.NodeType & Nmp.GraphElementType.Referrer) != 0)
                    {
                        style.SetFill(new ColorScheme(reachableColor, referrerColor));
                    }
                    else
                        style.SetFill(new ColorScheme(reachableColor, reachableLightColor));
                }
                else if ((node.NodeType & Nmp.GraphElementType.Referrer) != 0)
                {
                    // A referrer that is a non-shortest root path node within the hot path level
                    // gets no referrer fill and keeps nodeStyle's fill. Example: with hotPathLevel
                    // 2, levels 1 and 2 keep the base fill and level 3 gets the referrer colours.
                    if (((node.NodeType & Nmp.GraphElementType.NonShortestRootPath) == 0)
                        || (node.NonShortestRootPathLevel > this.hotPathLevel))
                    {
                        style.SetFill(new ColorScheme(referrerColor, referrerLightColor));
                    }
                }
            }

            return style;
        }

        /// <summary>
        /// Style for a collapsed group. Shortest root path groups start from rootPathStyle and show
        /// their collapse direction as borders: an outer border of width 4 when collapsed toward
        /// children, an inner one toward parents, 0 otherwise. Other groups clone
        /// collapsedNodeStyle and pick a fill in the same flag order as GetSingleNodeStyle, except
        /// that the non-shortest fill needs the level within hotPathLevel.
        /// </summary>
        private ElementStyle GetCollapsedNodeStyle(CombinedGraphNode<GT> node)
        {
            GraphNode<GT> graphNode = (GraphNode<GT>)node;
            ElementStyle result;
            if ((graphNode.NodeType & Nmp.GraphElementType.ShortestRootPath) != 0)
            {
                result = new ElementStyle(this.rootPathStyle);
                result.SetOuterBorder((node.CollapseDirection & Nmp.RefTreeDirection.Children) != 0 ? 4 : 0);
                result.SetInnerBorder((node.CollapseDirection & Nmp.RefTreeDirection.Parents) != 0 ? 4 : 0);
                if ((graphNode.NodeType & Nmp.GraphElementType.ReachableFromRoot) != 0)
                    result.SetFill(new ColorScheme(rootPathColor, reachableColor));
            }
            else
            {
                result = (ElementStyle)this.collapsedNodeStyle.Clone();

                if ((graphNode.NodeType & Nmp.GraphElementType.StronglyHeldByRoot) != 0)
                {
                    if ((graphNode.NodeType & Nmp.GraphElementType.Referrer) != 0)
                        result.SetFill(new ColorScheme(heldColor, referrerColor));
                    else
                        result.SetFill(new ColorScheme(heldColor, reachableColor));
                }
                else if ((graphNode.NodeType & Nmp.GraphElementType.ReachableFromRoot) != 0)
                {
                    // A non-shortest group beyond hotPathLevel falls through to the referrer or
                    // the plain reachable fill.
                    if ((graphNode.NodeType & Nmp.GraphElementType.NonShortestRootPath) != 0 && graphNode.NonShortestRootPathLevel <= this.hotPathLevel)
                    {
                        result.SetFill(new ColorScheme(nonShortestRootPathColor, reachableColor));
                    }
                    else if ((graphNode.NodeType & Nmp.GraphElementType.Referrer) != 0)
                    {
                        result.SetFill(new ColorScheme(reachableColor, referrerColor));
                    }
                    else
                        result.SetFill(new ColorScheme(reachableColor, reachableLightColor));
                }
                else if ((graphNode.NodeType & Nmp.GraphElementType.Referrer) != 0)
                {
                    if (((graphNode.NodeType & Nmp.GraphElementType.NonShortestRootPath) == 0)
                        || (graphNode.NonShortestRootPathLevel > this.hotPathLevel))
                    {
                        result.SetFill(new ColorScheme(referrerColor, referrerLightColor));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Fresh style on every call for a combined root node: rounded rectangle, black text,
        /// near-white fill (245, 245, 245), and the same collapse-direction border widths as
        /// collapsed shortest path groups.
        /// </summary>
        private ElementStyle GetRootGroupStyle(CombinedGraphNode<GT> node)
        {
            ElementStyle result = new ElementStyle();
            result.SetShape(NodeShape.RoundedRectangle);
            result.SetText(new SingleColor(Color.Black));
            result.SetFill(new ColorScheme(Color.FromArgb(245, 245, 245)));
            result.SetOuterBorder((node.CollapseDirection & Nmp.RefTreeDirection.Children) != 0 ? 4 : 0);
            result.SetInnerBorder((node.CollapseDirection & Nmp.RefTreeDirection.Parents) != 0 ? 4 : 0);

            return result;
        }

        /// <summary>
        /// Same shape, text and fill as GetRootGroupStyle, but with no border settings.
        /// </summary>
        private ElementStyle GetRootNodeStyle(GraphNode<GT> node)
        {
            ElementStyle result = new ElementStyle();
            result.SetShape(NodeShape.RoundedRectangle);
            result.SetText(new SingleColor(Color.Black));
            result.SetFill(new ColorScheme(Color.FromArgb(245, 245, 245)));

            return result;
        }

        /// <summary>
        /// Builds an edge look from the edge's type flags. CurrentCustomState edges are dark gray
        /// with a filled arrow. Otherwise, shortest root path edges are black, width 2.0 and
        /// filled, and the rest are gray with an open arrow. Instance edges are then recoloured by
        /// hot reference level, keeping their width and arrow.
        /// </summary>
        private EdgeVisual GetEdgeVisual(GraphElement source, GraphElement target, GraphEdgeData<GT> values)
        {
            Color defaultColor;
            double defaultPenWidth;
            ArrowKind arrowKind;

            Nmp.GraphElementType edgeType = values.EdgeType;
            if ((edgeType & Nmp.GraphElementType.CurrentCustomState) != 0)
            {
                defaultColor = Color.DarkGray;
                defaultPenWidth = 1.0;
                arrowKind = ArrowKind.Filled;
            }
            else if ((edgeType & Nmp.GraphElementType.ShortestRootPath) != 0)
            {
                defaultColor = Color.Black;
                defaultPenWidth = 2.0;
                arrowKind = ArrowKind.Filled;
            }
            else
            {
                defaultColor = Color.Gray;
                defaultPenWidth = 1.0;
                arrowKind = ArrowKind.Open;
            }

            // Level 1 is red. Levels above 1 blend from orange toward black, with an orange share
            // of 3 / (HotReferenceLevel + 1): level 2 is pure orange, level 3 is 3/4 orange and
            // level 5 is half orange. Level 0 or below keeps the base colour.
            if ((edgeType & Nmp.GraphElementType.Instance) != 0)
            {
                if (values.HotReferenceLevel == 1)
                {
                    defaultColor = Color.Red;
                }
                else if (values.HotReferenceLevel > 1)
                {
                    int maxColorLevel = values.HotReferenceLevel - 1;
                    int color_nom = 3;
                    int color_den = color_nom + maxColorLevel - 1;

                    Color orangeColor = Color.Orange;
                    Color blackColor = Color.Black;

                    // Integer arithmetic per channel. Example for level 3 with Orange (A 255, R
                    // 255, G 165, B 0) and Black (255, 0, 0, 0): alpha stays 255, red is 255*3/4 =
                    // 191, green is 165*3/4 = 123 and blue is 0.
                    defaultColor =
                        Color.FromArgb(
                            (orangeColor.A - blackColor.A) * color_nom / color_den + blackColor.A,
                            (orangeColor.R - blackColor.R) * color_nom / color_den + blackColor.R,
                            (orangeColor.G - blackColor.G) * color_nom / color_den + blackColor.G,
                            (orangeColor.B - blackColor.B) * color_nom / color_den + blackColor.B);
                }
            }

            // Only the stroke colour, the width and the arrow kind vary; the remaining parts are
            // null or ColorScheme.Empty.
            return new EdgeVisual(new EdgeLook(new SingleColor(defaultColor, defaultPenWidth),
                null,
                new EdgeArrowStyle(arrowKind, null, ColorScheme.Empty, null, null)));
        }

        /// <summary>
        /// The base returns the root's Text for every TextFormat; derived presenters can override
        /// it.
        /// </summary>
        protected virtual string GetRootLabel(RootGraphNode<GT> node, TextFormat type)
        {
            return node.Root.Text;
        }

        /// <summary>
        /// The refresh flag is set before ScheduleUpdate runs, so the scheduled update sees it.
        /// </summary>
        protected void RequestRefresh()
        {
            this.refreshPending = true;
            this.ScheduleUpdate();
        }

        /// <summary>
        /// Overridable factory for the root graph built from a key.
        /// </summary>
        protected virtual RootGraph<GT> CreateRootGraph(GT items)
        {
            return new RootGraph<GT>(items);
        }

        #region Async graph construction methods

        /// <summary>
        /// Event handler that drops the root graph subscription. Only when a subscription exists is
        /// it disposed and the elements rebuilt, reset and applied, as in RebuildAll; otherwise
        /// nothing happens.
        /// </summary>
        private void ClearRootGraph(object sender, EventArgs e)
        {
            if (this.rootGraphSubscription != null)
            {
                ((IDisposable)this.rootGraphSubscription).Dispose();
                this.rootGraphSubscription = null;

                ElementSet gc = new ElementSet();
                this.BuildElements(false, null, gc);
                this.ResetElements();
                this.ApplyGraphChanges(gc);
            }
        }

        /// <summary>
        /// Events from a root graph operation that is no longer current are ignored. A result
        /// finishes with pendingRoot; no result finishes with null, which records the build as
        /// cancelled.
        /// </summary>
        private void OnRootGraphOperationCompleted(object sender, Threading.OperationCompletedEventArgs e)
        {
            if (object.ReferenceEquals(sender, this.rootGraphOperation))
            {
                this.FinishRootGraph(e.HasResult ? this.pendingRoot : null);
            }
        }

        /// <summary>
        /// Like OnRootGraphOperationCompleted, but a successful operation first passes through
        /// UpdateRootGraph before pendingRoot is installed.
        /// </summary>
        private void OnRootGraphInitSucceeded(object sender, Threading.OperationCompletedEventArgs e)
        {
            if (object.ReferenceEquals(sender, this.rootGraphOperation))
            {
                if (e.HasResult)
                {
                    this.UpdateRootGraph(e.Operation);
                }
                this.FinishRootGraph(e.HasResult ? this.pendingRoot : null);
            }
        }

        /// <summary>
        /// For a build that is still current, StopLayout runs first, which cancels any current
        /// async operation unless a layout is running. The result from GetRootGraphResult is then
        /// installed, or recorded as cancelled when null.
        /// </summary>
        private void OnRootGraphBuilt(object sender, Threading.OperationCompletedEventArgs e)
        {
            if (object.ReferenceEquals(sender, this.rootGraphOperation))
            {
                this.StopLayout();

                RootGraph<GT> result = this.GetRootGraphResult(e);

                this.FinishRootGraph(result);
            }
        }

        /// <summary>
        /// Common end of the root graph operations. It clears the operation and the pending flag,
        /// then either installs the new root graph or sets cancelledOperation and drops
        /// pendingRoot. cancelledOperation then drives the '(stopped)' labels and
        /// HasFullInstanceTracking until Stop clears it.
        /// </summary>
        private void FinishRootGraph(RootGraph<GT> result)
        {
            this.rootGraphOperation = null;
            this.rootGraphPending = false;

            if (result != null)
            {
                this.SetRootGraph(result);
            }
            else
            {
                this.cancelledOperation = true;
                this.pendingRoot = null;
            }
        }

        /// <summary>
        /// Returns true when no subscription is active, or after disposing one. The subscription is
        /// kept, and false returned, while there is no root graph or the root graph's contents lack
        /// the Instance flag.
        /// </summary>
        private bool CancelCurrentAsyncRootGraphOperation()
        {
            if (this.rootGraphSubscription != null)
            {
                if (this.rootGraph == null
                    || (this.rootGraph.Contents & Nmp.GraphElementType.Instance) == 0)
                {
                    return false;
                }

                ((IDisposable)this.rootGraphSubscription).Dispose();
                this.rootGraphSubscription = null;
            }

            return true;
        }

        /// <summary>
        /// Overridable update step run by CollapsedUpdateWorker. The collapsed graph is updated to
        /// the current hotPathLevel, then FillGraphCache walks it with the same worker for progress
        /// and cancellation.
        /// </summary>
        protected virtual void UpdateCollapsedGraph(CollapsedRootGraph<GT> graph, int level, Threading.AsyncWorkerBase worker)
        {
            graph.Update(this.hotPathLevel, worker);
            this.FillGraphCache(graph, worker);
        }

        /// <summary>
        /// Raises Changed with the given arguments when it has subscribers.
        /// </summary>
        protected virtual void OnGraphChanged(GraphChangedEventArgs e)
        {
            if (this.Changed != null)
            {
                this.Changed(this, e);
            }
        }

        #endregion

        /// <summary>
        /// Expands a mixed collection into single nodes. SingleGraphNode items are kept, and
        /// collapsed nodes contribute their member nodes. Any other node kind fails the cast with
        /// InvalidCastException.
        /// </summary>
        internal static ICollection<SingleGraphNode<GT>> FlattenNodes(ICollection<GraphNode<GT>> items)
        {
            NodeList<SingleGraphNode<GT>> singleNodes = new NodeList<SingleGraphNode<GT>>();
            foreach (GraphNode<GT> item in items)
            {
                SingleGraphNode<GT> singleNode = item as SingleGraphNode<GT>;
                if (singleNode != null)
                {
                    singleNodes.AddItem(singleNode);
                }
                else
                {
                    CollapsedGraphNode<GT> collapsedNode = (CollapsedGraphNode<GT>)item;
                    singleNodes.AddItems(collapsedNode.Nodes);
                }
            }
            return singleNodes;
        }

        /// <summary>
        /// Expands up to nodeLimit border nodes of a collapsed node, in passes. Half the limit,
        /// rounded up, goes first to shortest root path referents and then to shortest root path
        /// reference sources. Any budget left is split the same way over a wider set of types, and
        /// a last pass gives what remains to referents and then sources. The whole run sits in one
        /// batch, closed in finally.
        /// </summary>
        internal void ExpandBorderNodes(GraphElement element, object extraInfo, int nodeLimit, bool highlight)
        {
            base.BeginBatch(true);

            try
            {
                NodeList<GraphNode<GT>> nodes = new NodeList<GraphNode<GT>>();

                CollapsedGraphNode<GT> collapsedNode = (CollapsedGraphNode<GT>)((NodeElement)element).GetData();
                // Rounded up for odd limits: nodeLimit 7 gives 4.
                int halfLimit = ((nodeLimit + 1) / 2);
                // The ReferenceSources calls below pass the nodes gathered so far as their last
                // argument, while the Referents calls pass null.
                this.AddNodes<GraphNode<GT>>(nodes, this.graph.GetBorderNodes(collapsedNode, Nmp.BorderNodeType.Referents, Nmp.GraphElementType.ShortestRootPath, halfLimit, extraInfo, null));

                // The cap is also bounded by what is left of the limit. Example: nodeLimit 10 with
                // 7 referents found gives min(5, 3) = 3.
                int cellMax = Math.Min((nodeLimit + 1) / 2, nodeLimit - nodes.Count);
                this.AddNodes<GraphNode<GT>>(nodes, this.graph.GetBorderNodes(collapsedNode, Nmp.BorderNodeType.ReferenceSources, Nmp.GraphElementType.ShortestRootPath, cellMax, extraInfo, nodes));

                // remaining is the part of the limit still unused after the shortest root path
                // passes.
                int remaining = nodeLimit - nodes.Count;
                if (remaining > 0)
                {
                    // The wider pass admits referrer, reachable, held, non-shortest and shortest
                    // root path nodes.
                    Nmp.GraphElementType referencedType = Nmp.GraphElementType.Referrer | Nmp.GraphElementType.ReachableFromRoot | Nmp.GraphElementType.StronglyHeldByRoot | Nmp.GraphElementType.NonShortestRootPath | Nmp.GraphElementType.ShortestRootPath;

                    // Example: nodeLimit 10 with 4 nodes found leaves remaining 6, so this pass
                    // asks for min(3, 6) = 3 referents.
                    halfLimit = Math.Min((remaining + 1) / 2, nodeLimit - nodes.Count);
                    this.AddNodes<GraphNode<GT>>(nodes, this.graph.GetBorderNodes(collapsedNode, Nmp.BorderNodeType.Referents, referencedType, halfLimit, extraInfo, null));

                    cellMax = Math.Min((remaining + 1) / 2, nodeLimit - nodes.Count);
                    this.AddNodes<GraphNode<GT>>(nodes, this.graph.GetBorderNodes(collapsedNode, Nmp.BorderNodeType.ReferenceSources, referencedType, cellMax, extraInfo, nodes));

                    remaining = nodeLimit - nodes.Count;
                    // A final pass gives everything left first to referents and then, after
                    // recounting, to reference sources.
                    if (remaining > 0)
                    {
                        this.AddNodes<GraphNode<GT>>(nodes, this.graph.GetBorderNodes(collapsedNode, Nmp.BorderNodeType.Referents, referencedType, remaining, extraInfo, null));
                        remaining = nodeLimit - nodes.Count;

                        this.AddNodes<GraphNode<GT>>(nodes, this.graph.GetBorderNodes(collapsedNode, Nmp.BorderNodeType.ReferenceSources, referencedType, remaining, extraInfo, nodes));
                    }
                }

                // All gathered nodes are expanded together as one group.
                this.ExpandNodes(nodes, highlight);
            }
            finally
            {
                this.EndBatch();
            }
        }

        /// <summary>
        /// Expands member roots of a collapsed root node. It keeps roots of the requested type, or
        /// of any type with AllTypes, and for CustomRoot only those whose weak flag matches
        /// weakRefs. Collection stops once nodeLimit nodes are taken.
        /// </summary>
        internal void ExpandRootNodes(GraphElement element, Nmp.RootType rootType, bool weakRefs, int nodeLimit, bool highlight)
        {
            // A non-positive limit returns before BeginBatch, so there is no batch to end.
            if (nodeLimit <= 0)
                return;

            base.BeginBatch(true);

            try
            {
                NodeList<GraphNode<GT>> nodes = new NodeList<GraphNode<GT>>();

                // element must be a NodeElement holding a RootCollapsedGraphNode, or the cast
                // throws InvalidCastException.
                RootCollapsedGraphNode<GT> collapsedNode = (RootCollapsedGraphNode<GT>)((NodeElement)element).GetData();

                foreach (RootGraphNode<GT> node in collapsedNode.Nodes)
                {
                    if (rootType == Nmp.RootType.AllTypes || rootType == node.Root.RootType)
                    {
                        if (rootType != Nmp.RootType.CustomRoot || node.Root.IsWeak == weakRefs)
                        {
                            nodes.AddItem(node);
                            // The count is checked right after each add, so at most nodeLimit
                            // nodes are taken.
                            if (nodes.Count >= nodeLimit)
                            {
                                break;
                            }
                        }
                    }
                }
                this.ExpandNodes(nodes, highlight);
            }
            finally
            {
                this.EndBatch();
            }
        }

        /// <summary>
        /// Appends every item of icollection to nodes; a null source adds nothing.
        /// </summary>
        private void AddNodes<TItem>(ICollection<TItem> nodes, ICollection<TItem> icollection)
        {
            if (icollection != null)
            {
                foreach (TItem item in icollection)
                {
                    nodes.Add(item);
                }
            }
        }

        /// <summary>
        /// Wraps one node collection as a single group for ExpandNodeGroups.
        /// </summary>
        public void ExpandNodes(ICollection<GraphNode<GT>> nodes, bool highlight)
        {
            ICollection<GraphNode<GT>>[] exsAdd = new ICollection<GraphNode<GT>>[1];
            exsAdd[0] = nodes;

            this.ExpandNodeGroups(exsAdd, highlight);
        }

        /// <summary>
        /// Builds an expand request from the node groups and starts an async expansion on a clone
        /// of the collapsed graph, but only when StopLayout allows. If a layout is running, the
        /// request is dropped and nothing is expanded.
        /// </summary>
        public void ExpandNodeGroups(ICollection<ICollection<GraphNode<GT>>> exsAdd, bool highlight)
        {
            ExpandOperation updater;
            ExpandRequest updater2 = new ExpandRequest();
            updater2.NodeLists = exsAdd;
            updater2.Highlight = highlight;
            updater2.Owner = this;

            // By this point StopLayout has cancelled and cleared any current async operation.
            if (this.StopLayout())
            {
                updater = new ExpandOperation();
                updater.Request = updater2;

                base.BeginBatch(true);
                // Make copy since we need the cache until operation is completed
                updater.Graph = this.graph.Clone(true);

                this.OperationResult(new Threading.OperationInfo("Expanding nodes", true), false,
                    new Threading.AsyncWorkerMethodInvoker<GraphChanges<GT>>(updater.Run),
                    new Threading.AsyncCallback<GraphChanges<GT>>(updater.Complete));
            }
        }

        /// <summary>
        /// One instance per closed GT type; times each FillGraphCache pass.
        /// </summary>
        static Ssw initGraphCacheStopwatch = new Ssw("InitGraphCache");

        /// <summary>
        /// Walks every node of the graph and, for each visible node, requests the edge data of each
        /// of its reference edges; the results are not kept here. Progress advances once per node,
        /// visible or not, so it matches an expected total of AllNodesCount. Cancellation is
        /// checked only at visible nodes and only when a worker is given.
        /// </summary>
        private void FillGraphCache(CollapsedRootGraph<GT> graph, Threading.AsyncWorkerBase worker)
        {
            // Without a worker there is no tracker, and each progress call below is guarded by
            // that.
            Threading.ProgressTracker tracker = worker != null ? worker.ProgressTracker : null;

            using (Ssw.ActiveStopwatch act = initGraphCacheStopwatch.Start())
            {
                if (tracker != null)
                {
                    tracker.StartWork("Updating graph cache", Threading.ProgressType.Time, true);
                    tracker.ExpectedTotalProgress = graph.AllNodesCount;
                }

                foreach (GraphNode<GT> node in graph.AllNodes)
                {
                    // Visibility uses localInclude and hotPathLevel as they stand during the walk.
                    if (this.IsNodeVisible(node))
                    {
                        if (worker != null)
                        {
                            worker.CheckCancelled();
                        }

                        ICollection<GraphNode<GT>> children = graph.GetReferenceNodes(node);
                        foreach (GraphNode<GT> child in children)
                        {
                            GraphEdgeKey<GT> key = new GraphEdgeKey<GT>(node, child);
                            graph.GetEdgeData(key);
                        }
                    }

                    if (tracker != null)
                    {
                        tracker.IncreaseProgress();
                    }
                }
            }
        }

        /// <summary>
        /// Expands two groups, referents and referrers, in one request.
        /// </summary>
        public void ExpandEdgeNodes(EdgeElement edge, IList<GraphNode<GT>> addedReferents, IList<GraphNode<GT>> addedReferrents, bool highlight)
        {
            ICollection<GraphNode<GT>>[] exsAdd = new ICollection<GraphNode<GT>>[2];
            exsAdd[0] = addedReferents;
            exsAdd[1] = addedReferrents;

            this.ExpandNodeGroups(exsAdd, highlight);
        }

        /// <summary>
        /// True as soon as one change item is enabled; false for an empty list.
        /// </summary>
        public bool HasChangedItems
        {
            get
            {
                foreach (GraphChangeItem item in this.changeItems)
                {
                    if (item.IsEnabled)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Undo and Redo take their change set from undoManager and leave applying it to
        /// UndoChanges and RedoChanges.
        /// </summary>
        public void Undo()
        {
            RevertableGraphChanges<GT> changes = this.undoManager.PopUndoChanges();
            this.UndoChanges(changes);
        }

        public void Redo()
        {
            RevertableGraphChanges<GT> changes = this.undoManager.PopRedoChanges();
            this.RedoChanges(changes);
        }

        public bool CanUndo
        {
            get
            {
                return this.undoManager.CanUndo;
            }
        }

        /// <summary>
        /// Reverts the change set on the collapsed graph when StopLayout allows, then applies the
        /// resulting element changes.
        /// </summary>
        private void UndoChanges(RevertableGraphChanges<GT> changes)
        {
            if (this.StopLayout())
            {
                GraphChanges<GT> results = this.graph.UndoChanges(changes);

                this.ApplyGraphChanges(results, null, null, true);
            }
        }

        private void RedoChanges(RevertableGraphChanges<GT> changes)
        {
            if (this.StopLayout())
            {
                GraphChanges<GT> results = this.graph.RedoChanges(changes);

                this.ApplyGraphChanges(results, null, null, true);
            }
        }

        /// <summary>
        /// Bounding area of all expanded and collapsed nodes that still have elements, starting
        /// from RectangleD.Empty. With a canvas, the canvas bounds are used, and an element the
        /// canvas has no bounds for contributes RectangleD.Empty. Without a canvas, each element's
        /// own bounds are used.
        /// </summary>
        public override RectangleD GetNodeBounds(ViewCanvas canvas)
        {
            RectangleD area = RectangleD.Empty;

            foreach (GraphNode<GT> node in this.expandedNodes)
            {
                GraphElement element = this.GetElement(node);
                if (element != null)
                {
                    if (canvas != null)
                    {
                        RectangleD? bounds = canvas.GetElementBounds(element);
                        area.Union(bounds ?? RectangleD.Empty);
                    }
                    else
                    {
                        area.Union(element.GetBounds());
                    }
                }
            }

            foreach (GraphNode<GT> node in this.collapsedNodes)
            {
                GraphElement element = this.GetElement(node);
                if (element != null)
                {
                    if (canvas != null)
                    {
                        RectangleD? bounds = canvas.GetElementBounds(element);
                        area.Union(bounds ?? RectangleD.Empty);
                    }
                    else
                    {
                        area.Union(element.GetBounds());
                    }
                }
            }

            return area;
        }

        /// <summary>
        /// Collects a node with its direct reference targets and its direct referrers from the
        /// collapsed graph; only one step is taken in each direction.
        /// </summary>
        private void AddShortestRootNodes(GraphNode<GT> node, NodeList<GraphNode<GT>> graphNodes)
        {
            graphNodes.AddItem(node);

            ICollection<GraphNode<GT>> refs = this.graph.GetReferenceNodes(node);
            foreach (GraphNode<GT> next in refs)
            {
                graphNodes.AddItem(next);
            }

            ICollection<GraphNode<GT>> refers = this.graph.GetReferrerNodes(node);
            foreach (GraphNode<GT> prev in refers)
            {
                graphNodes.AddItem(prev);
            }
        }

        /// <summary>
        /// element must be a NodeElement whose data is a GraphNode&lt;GT&gt;, or the cast throws.
        /// </summary>
        public FormattedText GetFormattedText(GraphElement element, TextFormat type)
        {
            GraphNode<GT> node = (GraphNode<GT>)((NodeElement)element).GetData();
            return this.FormatNodeText(node, type);
        }

        /// <summary>
        /// Picks the text by node kind: ItemText for item nodes, RootGroupText for combined root
        /// nodes, ItemText for single-member combined nodes, CollapsedText for other combined nodes
        /// and GetRootLabel for root nodes. Any other kind throws NotSupportedException. Tooltips
        /// wrap the text in HTML with status lines; every other format returns plain text.
        /// </summary>
        private FormattedText FormatNodeText(GraphNode<GT> node, TextFormat type)
        {
            string result = "";
            ItemGraphNode<GT> itemNode = node as ItemGraphNode<GT>;

            if (itemNode != null)
            {
                result = this.ItemText(itemNode, type);
            }
            else
            {
                CombinedGraphNode<GT> collapsedNode = node as CombinedGraphNode<GT>;
                if (collapsedNode != null)
                {
                    // A combined root node is cast to RootCollapsedGraphNode; any other combined
                    // root kind throws InvalidCastException.
                    if (node.IsRootNode)
                    {
                        result = this.RootGroupText((RootCollapsedGraphNode<GT>)node, type);
                    }
                    else if (collapsedNode.NodesCount == 1)
                    {
                        result = this.ItemText(collapsedNode, type);
                    }
                    else
                    {
                        result = this.CollapsedText(collapsedNode, type);
                    }
                }
                else
                {
                    RootGraphNode<GT> rootNode = node as RootGraphNode<GT>;
                    if (rootNode != null)
                    {
                        result = this.GetRootLabel(rootNode, type);
                    }
                    else
                    {
                        // The message joins the fixed text with the node's ToString result.
                        throw new NotSupportedException("Unexpected node Data" + node);
                    }
                }

            }

            if (type == TextFormat.ToolTip)
            {
                // Only the bold tags are written with AppendRaw; the node text and the status
                // lines go through Append.
                HtmlBuilder s2 = new HtmlBuilder(GaltaVan.Presenters.TextFormat.Html);

                s2.AppendRaw("<b>");
                s2.Append(result);
                s2.AppendRaw("</b>");

                // At most one path line is added: shortest root path, never for nullRoot, or else
                // non-shortest root path at the graph's collapsed level, with the node's level.
                // Example: a level 2 node gets 'Non-shortest root path, level 2'.
                if (node.IsShortestRootPathNode
                    && node != this.nullRoot)
                {
                    s2.Append("\r\nShortest root path");
                }
                else if (node.IsNonShortestRootPathNodeAtLevel(this.graph.CollapsedLevel))
                {
                    s2.Append(string.Format(FormatSettings.Culture, "\r\nNon-shortest root path, level {0}", node.NonShortestRootPathLevel));
                }

                // nullRoot gets no status lines. Held and Reachable can both appear, while
                // Referrer appears only for nodes that are not root path nodes.
                if (node != this.nullRoot)
                {
                    if ((node.NodeType & Nmp.GraphElementType.StronglyHeldByRoot) != 0)
                    {
                        s2.Append("\r\nHeld");
                    }
                    if ((node.NodeType & Nmp.GraphElementType.ReachableFromRoot) != 0)
                    {
                        s2.Append("\r\nReachable");
                    }
                    if (!node.IsRootPathNode
                        && (node.NodeType & Nmp.GraphElementType.Referrer) != 0)
                    {
                        s2.Append("\r\nReferrer");
                    }
                }
                return new FormattedText(s2.ToString(), GaltaVan.Presenters.TextFormat.Html);

            }
            else
            {
                return FormattedText.FromPlain(result);
            }
        }

        /// <summary>
        /// A null element gives null. Otherwise the element must be a NodeElement, and data that is
        /// not a GraphNode&lt;GT&gt; reaches GetDetails as null.
        /// </summary>
        public NodeInfo GetNodeDetails(GraphElement element)
        {
            if (element == null)
            {
                return null;
            }

            return this.GetDetails(((NodeElement)element).GetData() as GraphNode<GT>);
        }

        /// <summary>
        /// Chooses details by node kind: root nodes and combined root nodes get root details, item
        /// nodes and single-member combined nodes get item details. Anything else, such as a
        /// combined non-root node with several members, yields null.
        /// </summary>
        public NodeInfo GetDetails(GraphNode<GT> node)
        {
            if (node.IsRootNode)
            {
                RootGraphNode<GT> rootNode = node as RootGraphNode<GT>;
                if (rootNode != null)
                {
                    return this.GetRootDetails(rootNode);
                }
                else
                {
                    RootCollapsedGraphNode<GT> rootNode2 = node as RootCollapsedGraphNode<GT>;
                    if (rootNode2 != null)
                    {
                        return this.GetRootGroupDetails(rootNode2);
                    }
                }
            }
            else
            {
                ItemGraphNode<GT> itemNode = node as ItemGraphNode<GT>;
                if (itemNode != null)
                {
                    return this.GetItemDetails(itemNode);
                }
                else
                {
                    CombinedGraphNode<GT> collapsedNode = node as CombinedGraphNode<GT>;
                    if (collapsedNode != null && collapsedNode.NodesCount == 1)
                    {
                        // The details are requested for the collapsed node that holds the single member.
                        return this.GetItemDetails(collapsedNode);
                    }
                }
            }

            return null;

        }

        /// <summary>
        /// Details of the reference from the edge's source node to its target node; both endpoints
        /// must be NodeElements.
        /// </summary>
        public NodeInfo GetEdgeDetails(EdgeElement edge)
        {
            return this.GetReferenceDetails(((NodeElement)edge.GetSource()).GetData() as GraphNode<GT>, ((NodeElement)edge.GetTarget()).GetData() as GraphNode<GT>);
        }

        /// <summary>
        /// Explicit IStyleProvider member: returns a new default style with a light cyan background
        /// and a light blue border on every call, whatever the context.
        /// </summary>
        DefaultStyle IStyleProvider.GetDefaultStyle(StyleContext context)
        {
            DefaultStyle result = new DefaultStyle();
            result.SetBackground(new ColorScheme(Color.LightCyan));
            result.SetBorder(new SingleColor(Color.LightBlue));
            return result;
        }

        #region Graph data events

        /// <summary>
        /// Raised by OnViewChanged.
        /// </summary>
        public event EventHandler ViewChanged;

        /// <summary>
        /// Returns the view to its starting state when StopLayout allows and a collapsed graph
        /// exists. It clears the dirty state, the undo and redo history and the collapsed nodes,
        /// rebuilds the elements and requests a layout refresh.
        /// </summary>
        public void ResetView()
        {
            if (this.StopLayout()
                && this.graph != null)
            {
                this.ResetDirty();
                this.undoManager.ClearUndoAndRedoChanges();
                this.graph.ResetCollapsedNodes();
                ElementSet gc = new ElementSet();
                this.BuildElements(false, null, gc);
                this.SetGraphChanged(RefreshKind.Layout, gc, null);
            }
        }

        protected virtual void OnViewChanged()
        {
            if (this.ViewChanged != null)
            {
                this.ViewChanged(this, EventArgs.Empty);
            }
        }

        #endregion Graph data events

        #region Update command methods

        private void OnUndoCommand(object sender, ProcessUICommandEventArgs e)
        {
            this.Undo();
        }

        /// <summary>
        /// Enabled state follows UndoAvailable.
        /// </summary>
        private void OnUpdateUndoCommand(object sender, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = this.UndoAvailable;
        }

        private void OnRedoCommand(object sender, ProcessUICommandEventArgs e)
        {
            this.Redo();
        }

        private void OnUpdateRedoCommand(object sender, UpdateUICommandEventArgs e)
        {
            // The redo command's enabled state follows the undo manager's redo history.
            e.CommandUpdater.Enabled = this.undoManager.CanRedo;
        }

        private void OnResetViewCommand(object sender, ProcessUICommandEventArgs e)
        {
            this.ResetView();
        }

        /// <summary>
        /// Always enabled; ResetView itself returns early without a graph or while a layout runs.
        /// </summary>
        private static void OnUpdateResetViewCommand(object sender, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = true;
        }

        /// <summary>
        /// Requests a relayout without any element changes.
        /// </summary>
        private void OnRelayoutCommand(object sender, ProcessUICommandEventArgs e)
        {
            this.SetGraphChanged(RefreshKind.Layout, null, null);
        }

        private static void OnUpdateRelayoutCommand(object sender, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = true;
        }

        private void OnSaveImageCommand(object sender, ProcessUICommandEventArgs e)
        {
            this.SaveGraphImage();
        }

        /// <summary>
        /// Enables its command only while some change item is enabled.
        /// </summary>
        private void UpdateNodes(object sender, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = this.HasChangedItems;
        }

        /// <summary>
        /// Cancel command; StopCurrentOperation chooses between cancelling and clearing a stopped
        /// state.
        /// </summary>
        private void hc_ProcessCommand(object sender, ProcessUICommandEventArgs e)
        {
            this.StopCurrentOperation();
        }

        private void hc_UpdateCommand(object sender, UpdateUICommandEventArgs e)
        {
            this.UpdateCancelCommand(e.CommandUpdater);
        }

        /// <summary>
        /// Hot-path level commands 0 to 5 and Max each set one level. Max is Int32.MaxValue, at
        /// which IsNodeVisible admits every non-shortest level.
        /// </summary>
        private void OnHotPathLevel0Command(object sender, ProcessUICommandEventArgs e)
        {
            this.SetHotPathLevel(0);
        }

        /// <summary>
        /// Each update handler labels its own level through UpdateHotPathCommand.
        /// </summary>
        private void OnUpdateHotPathLevel0Command(object sender, UpdateUICommandEventArgs e)
        {
            this.UpdateHotPathCommand(e.CommandUpdater, 0);
        }

        private void OnHotPathLevel1Command(object sender, ProcessUICommandEventArgs e)
        {
            this.SetHotPathLevel(1);
        }

        private void OnUpdateHotPathLevel1Command(object sender, UpdateUICommandEventArgs e)
        {
            this.UpdateHotPathCommand(e.CommandUpdater, 1);
        }

        private void OnHotPathLevel2Command(object sender, ProcessUICommandEventArgs e)
        {
            this.SetHotPathLevel(2);
        }

        private void OnUpdateHotPathLevel2Command(object sender, UpdateUICommandEventArgs e)
        {
            this.UpdateHotPathCommand(e.CommandUpdater, 2);
        }

        private void OnHotPathLevel3Command(object sender, ProcessUICommandEventArgs e)
        {
            this.SetHotPathLevel(3);
        }

        private void OnUpdateHotPathLevel3Command(object sender, UpdateUICommandEventArgs e)
        {
            this.UpdateHotPathCommand(e.CommandUpdater, 3);
        }

        private void OnHotPathLevel4Command(object sender, ProcessUICommandEventArgs e)
        {
            this.SetHotPathLevel(4);
        }

        private void OnUpdateHotPathLevel4Command(object sender, UpdateUICommandEventArgs e)
        {
            this.UpdateHotPathCommand(e.CommandUpdater, 4);
        }

        private void OnHotPathLevel5Command(object sender, ProcessUICommandEventArgs e)
        {
            this.SetHotPathLevel(5);
        }

        private void OnUpdateHotPathLevel5Command(object sender, UpdateUICommandEventArgs e)
        {
            this.UpdateHotPathCommand(e.CommandUpdater, 5);
        }

        private void OnHotPathLevelMaxCommand(object sender, ProcessUICommandEventArgs e)
        {
            this.SetHotPathLevel(Int32.MaxValue);
        }

        private void OnUpdateHotPathLevelMaxCommand(object sender, UpdateUICommandEventArgs e)
        {
            this.UpdateHotPathCommand(e.CommandUpdater, Int32.MaxValue);
        }

        /// <summary>
        /// Each include command flips one localInclude flag through ToggleLocalContentState. Its
        /// update handler always enables the command, sets the check mark from the same flag and
        /// marks the event handled.
        /// </summary>
        private void OnIncludeHeldCommand(object sender, ProcessUICommandEventArgs e)
        {
            this.ToggleLocalContentState(Nmp.GraphElementType.StronglyHeldByRoot);
        }

        private void OnUpdateIncludeHeldCommand(object sender, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = true;
            e.CommandUpdater.Checked = (this.localInclude & Nmp.GraphElementType.StronglyHeldByRoot) != 0;
            e.Handled = true;
        }

        private void OnIncludeReachableCommand(object sender, ProcessUICommandEventArgs e)
        {
            this.ToggleLocalContentState(Nmp.GraphElementType.ReachableFromRoot);
        }

        private void OnUpdateIncludeReachableCommand(object sender, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = true;
            e.CommandUpdater.Checked = (this.localInclude & Nmp.GraphElementType.ReachableFromRoot) != 0;
            e.Handled = true;
        }

        private void OnIncludeReferrersCommand(object sender, ProcessUICommandEventArgs e)
        {
            this.ToggleLocalContentState(Nmp.GraphElementType.Referrer);
        }

        private void OnUpdateIncludeReferrersCommand(object sender, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = true;
            e.CommandUpdater.Checked = (this.localInclude & Nmp.GraphElementType.Referrer) != 0;
            e.Handled = true;
        }

        /// <summary>
        /// Expands the current selection with highlighting.
        /// </summary>
        private void OnExpandSelectedCommand(object sender, ProcessUICommandEventArgs e)
        {
            this.ExpandNodes(this.GetSelectedNodes(), true);
        }

        /// <summary>
        /// Enables the command only when there is a selection; otherwise the updater is left as it
        /// was.
        /// </summary>
        private void OnUpdateExpandSelectedCommand(object sender, UpdateUICommandEventArgs e)
        {
            if (this.HasSelection())
            {
                e.CommandUpdater.enable();
            }
        }

        /// <summary>
        /// Display mode updates mark the event handled after UpdateDisplayModeCommand.
        /// </summary>
        private void OnUpdateNormalDisplayCommand(object sender, UpdateUICommandEventArgs e)
        {
            this.UpdateDisplayModeCommand(e.CommandUpdater, NodeDisplayMode.Normal);
            e.Handled = true;
        }

        private void OnUpdateDetailedDisplayCommand(object sender, UpdateUICommandEventArgs e)
        {
            this.UpdateDisplayModeCommand(e.CommandUpdater, NodeDisplayMode.Detailed);
            e.Handled = true;
        }

        /// <summary>
        /// Only an ItemsCommandState is processed; any other state leaves the event unhandled.
        /// </summary>
        private void OnItemsCommand(object sender, ProcessUICommandEventArgs e)
        {
            ItemsCommandState state = e.CommandState as ItemsCommandState;
            if (state != null)
            {
                this.ProcessItemsCommand(state);
                e.Handled = true;
            }
        }

        private void OnUpdateItemsCommand(object sender, UpdateUICommandEventArgs e)
        {
            ItemsCommandUpdater c =
                e.CommandUpdater as ItemsCommandUpdater;
            if (c != null)
            {
                this.UpdateItemsCommand(c);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Comparison that orders elements left to right by the left edge of their bounds. Example:
        /// left edges 40 and 10 give a positive result, so the second element sorts first.
        /// </summary>
        private static int CompareNodeX(GraphElement x, GraphElement y)
        {
            double lnx = x.GetBounds().Left;
            return lnx.CompareTo(y.GetBounds().Left);
        }

        private static ElementList CreateElementList(List<GraphElement> elements)
        {
            return new ElementList(elements);
        }

        #endregion

        /// <summary>
        /// Sets up the shared statics once per closed GT type: the logger, zoom choices of 100%,
        /// 75% and 50%, the fill colours and the ApplyGraphChanges stopwatch.
        /// </summary>
        static GraphPresenter()
        {
            logger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Visualization.GraphPresenter");
            zoomLevels = new ReadOnlyCollection<object>(new object[]
            {
                new Percentage(1.0),
                new Percentage(0.75),
                new Percentage(0.5)
            });
            heldColor = Color.FromArgb(255, 214, 197);
            heldLightColor = Color.FromArgb(255, 241, 236);
            rootPathColor = Color.FromArgb(231, 225, 254);
            // The non-shortest root path colour has the same RGB values as the root path colour.
            nonShortestRootPathColor = Color.FromArgb(231, 225, 254);
            reachableColor = Color.FromArgb(255, 245, 159);
            reachableLightColor = Color.FromArgb(255, 252, 227);
            referrerColor = Color.FromArgb(210, 235, 170);
            referrerLightColor = Color.FromArgb(242, 249, 232);
            rootLightColor = Color.FromArgb(242, 242, 249);
            applyGraphChangesStopwatch = new Ssw("ApplyGraphChanges");
        }

        private partial struct ReferrerKey
        {
            internal ReferrerKey(RootReferrer referrer, GT item)
            {
                this.referrer = referrer;
                this.item = item;
            }

            /// <summary>
            /// Equal when both the referrer and the item are equal by their own Equals.
            /// </summary>
            public bool Equals(ReferrerKey other)
            {
                return this.referrer.Equals(other.referrer) && this.item.Equals(other.item);
            }

            public override bool Equals(object obj)
            {
                return obj is ReferrerKey && this.Equals((ReferrerKey)obj);
            }

            public override int GetHashCode()
            {
                // The sum wraps on overflow in the default unchecked context; equal keys hash
                // alike because Equals compares both parts.
                return this.referrer.GetHashCode() + this.item.GetHashCode();
            }
        }

        private sealed partial class EdgeLayoutContext
        {
            /// <summary>
            /// Holds layout data for one change: node bounds and edge points recorded from earlier
            /// layout, plus lists of extracted nodes and reused edge keys. changes may be null, and
            /// then GetEdgePoints checks only existing edge elements.
            /// </summary>
            internal EdgeLayoutContext(GraphPresenter<GT> owner, GraphChanges<GT> changes, ElementSet elements)
            {
                this.nodeBounds = new Dictionary<GraphNode<GT>, RectangleD>();
                this.edgePoints = new Dictionary<GraphEdgeKey<GT>, PointD[]>();
                this.extractedNodes = new NodeList<GraphNode<GT>>();
                this.reusedEdges = new NodeList<GraphEdgeKey<GT>>();
                this.owner = owner;
                this.changes = changes;
                this.elements = elements;
            }

            /// <summary>
            /// Finds points for an edge in three steps. An existing element for the edge wins.
            /// Otherwise, with a change set, both ends are mapped to their reported origin nodes,
            /// and an element between the origins supplies its points. Failing that, points
            /// recorded through AddEdgePoints for the origin pair are used. Null means no earlier
            /// points were found.
            /// </summary>
            internal PointD[] GetEdgePoints(GraphEdge<GT> edge)
            {
                GraphEdgeKey<GT> key = new GraphEdgeKey<GT>(edge);
                EdgeElement element = this.owner.FindEdgeElement(key);
                if (element != null)
                {
                    return element.GetPoints();
                }

                if (this.changes != null)
                {
                    // When no origin is reported, the edge's own end node is used.
                    GraphNode<GT> fromNode = (GraphNode<GT>)(this.changes.GetExtractedNodeOrigin(edge.FromNode) ?? edge.FromNode);
                    GraphNode<GT> toNode = (GraphNode<GT>)(this.changes.GetExtractedNodeOrigin(edge.ToNode) ?? edge.ToNode);
                    // Example: when both ends report the same origin, the pair would be a self
                    // edge, so null is returned.
                    if (fromNode == toNode || fromNode == null || toNode == null)
                    {
                        return null;
                    }

                    GraphEdgeKey<GT> originKey = new GraphEdgeKey<GT>(fromNode, toNode);
                    element = this.owner.FindEdgeElement(originKey);
                    PointD[] points = null;
                    if (element != null)
                    {
                        // Using an origin edge's points puts the new edge's key in ReusedEdges.
                        this.reusedEdges.AddItem(key);
                        points = element.GetPoints();
                        return points;
                    }

                    // Points recorded for the origin pair are the fallback; only when they are
                    // found are both the edge key and the origin key listed in ReusedEdges.
                    if (this.edgePoints.TryGetValue(originKey, out points))
                    {
                        this.reusedEdges.AddItem(key);
                        this.reusedEdges.AddItem(originKey);
                    }

                    return points;
                }

                return null;
            }

            internal ICollection<GraphEdgeKey<GT>> ReusedEdges
            {
                get { return this.reusedEdges; }
            }

            internal ICollection<GraphNode<GT>> ExtractedNodes
            {
                get { return this.extractedNodes; }
            }

            /// <summary>
            /// Dictionary.Add: recording the same node twice throws ArgumentException.
            /// </summary>
            internal void AddNodeBounds(GraphNode<GT> node, RectangleD bounds)
            {
                this.nodeBounds.Add(node, bounds);
            }

            /// <summary>
            /// Dictionary.Add: recording the same edge key twice throws ArgumentException.
            /// </summary>
            internal void AddEdgePoints(GraphEdgeKey<GT> key, PointD[] points)
            {
                this.edgePoints.Add(key, points);
            }
        }

        private sealed partial class Percentage
        {
            /// <summary>
            /// Stores a fraction; 1.0 stands for 100% in Parse and in the zoom list.
            /// </summary>
            internal Percentage(double value)
            {
                this.value = value;
            }

            /// <summary>
            /// Parses text such as '75 %': percent signs are removed, whitespace is trimmed and the
            /// number is parsed with the current culture. Values must be above 0 and at most 100
            /// and are stored as fractions, so '75 %' gives 0.75. Null text, unparsable text, '0'
            /// and '150' give null.
            /// </summary>
            internal static Percentage Parse(string text)
            {
                if (text != null)
                {
                    string s = text.Replace("%", "");
                    s = s.Trim();
                    double value;
                    if (double.TryParse(s, out value) && value > 0.0 && value <= 100.0)
                    {
                        return new Percentage(value / 100.0);
                    }
                }

                return null;
            }

            internal double Value
            {
                get { return this.value; }
            }

            /// <summary>
            /// Shown rounded to a whole percentage: 0.75 gives '75%' and 0.333 gives '33%'.
            /// </summary>
            public override string ToString()
            {
                return (this.value * 100.0).ToString("N0") + "%";
            }

            /// <summary>
            /// Exact double equality on the stored fraction, consistent with GetHashCode, which
            /// hashes the same value.
            /// </summary>
            public override bool Equals(object obj)
            {
                Percentage other = obj as Percentage;
                return other != null && other.value == this.value;
            }

            public override int GetHashCode()
            {
                return this.value.GetHashCode();
            }
        }

        private sealed partial class RootPathWorker
        {
        }

        private sealed partial class EdgeRootPathWorker
        {
        }

        private sealed partial class NodeRootPathWorker
        {
        }

        private sealed partial class CollapsedUpdateWorker
        {
            /// <summary>
            /// Runs the overridable collapsed graph update for Graph with Owner's current
            /// hotPathLevel on the given worker.
            /// </summary>
            public void Run(Threading.AsyncWorkerBase worker)
            {
                this.Owner.UpdateCollapsedGraph(this.Graph, this.Owner.hotPathLevel, worker);
            }
        }

        private sealed partial class ExpandRequest
        {
        }

        private sealed partial class ExpandOperation
        {
        }
    }
}
