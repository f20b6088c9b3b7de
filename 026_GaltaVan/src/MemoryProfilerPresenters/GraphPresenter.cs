/*
 * Presents a memory-profiler reference graph on a canvas and is the host that the canvas asks for
 * item and edge styles, text and captions. Node types from the root graph, and the visibleElements
 * flags, decide which nodes show and how they are coloured. Pinned and hidden node sets add
 * outlines. Long-running work such as expanding nodes or fetching root paths runs through
 * StartOperation. That work is bracketed by BeginOperation and EndOperation, and its result is
 * merged back into collapsedGraph with an undo record. Completion handlers compare the sender with
 * currentOperation, so results from a superseded operation are dropped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;

using GaltaVan.Diagnostics;
using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;
using GaltaVan.UI;

using CollectionHelpers;
using GraphRendering;

namespace MemoryProfilerPresenters
{
    public abstract partial class GraphPresenter<CC> : GraphPresenterBase, IGraphHost, PresenterInterfaces.IKeyedPresenter<CC>
        where CC : IEquatable<CC>
    {
        /// <summary>
        /// Shared logger; CheckPendingRootGraph writes to it when it throws away a pending graph
        /// whose source version has moved on.
        /// </summary>
        private static readonly Logger log = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Visualization.GraphPresenter");

        /// <summary>
        /// Fixed read-only list that the zoom command offers. ZoomLevel compares by fraction, so a
        /// fresh ZoomLevel built from the canvas zoom selects a matching entry. For example, a
        /// canvas zoom of 0.5 selects the third entry, which shows as "50%".
        /// </summary>
        private static readonly ICollection<object> zoomLevels = new ReadOnlyCollection<object>(new object[]
        {
            new ZoomLevel(1d),
            new ZoomLevel(0.75),
            new ZoomLevel(0.5)
        });

        /// <summary>
        /// Background colours used by the style builders; each FillStyle below takes two of them.
        /// extractedTypeBackColor and heldTypeBackColor hold the same value, so fills that use
        /// either one look alike.
        /// </summary>
        private static readonly Color extractedItemBackColor = Color.FromArgb(255, 214, 197);
        private static readonly Color extractedItemRootBackColor = Color.FromArgb(255, 241, 236);
        private static readonly Color extractedTypeBackColor = Color.FromArgb(231, 225, 254);
        private static readonly Color heldTypeBackColor = Color.FromArgb(231, 225, 254);
        private static readonly Color reachableTypeBackColor = Color.FromArgb(255, 245, 159);
        private static readonly Color referrerTypeBackColor = Color.FromArgb(255, 252, 227);
        private static readonly Color rootTypePathBackColor = Color.FromArgb(210, 235, 170);
        private static readonly Color hotTypePathBackColor = Color.FromArgb(242, 249, 232);
        private static readonly Color rootTypeBackColor = Color.FromArgb(242, 242, 249);

        /// <summary>
        /// Named stopwatches shared by every presenter instance; UpdateGraphCache wraps its whole
        /// loop in cacheInitStopwatch and disposes it in a finally block.
        /// </summary>
        private static readonly StopwatchEx cacheInitStopwatch = new StopwatchEx("InitGraphCache");
        private static readonly StopwatchEx applyStopwatch = new StopwatchEx("ApplyGraphChanges");

        /// <summary>
        /// Raised through OnGraphChanged; subscribers receive this presenter as sender.
        /// </summary>
        public event EventHandler<GraphChangedEventArgs> GraphChanged;

        /// <summary>
        /// Registers each graph command on the view's binding collection. Each binding pairs an
        /// execute handler with an update handler that sets enabled, checked or text. COPY and
        /// CopyAll are bound without an update handler. The cast throws if ViewControl is not a
        /// GraphView.
        /// </summary>
        private void InitializeCommands()
        {
            UICommandBindingCollection bindings = ((GraphView)base.ViewControl).GetCommandBindings();
            bindings.Add(new UICommandBinding(GraphCommands.NavigateBack, new ProcessUICommandEventHandler(OnNavigateBack), new UpdateUICommandEventHandler(UpdateNavigateBack)));
            bindings.Add(new UICommandBinding(GraphCommands.NavigateForward, new ProcessUICommandEventHandler(OnNavigateForward), new UpdateUICommandEventHandler(UpdateNavigateForward)));
            bindings.Add(new UICommandBinding(GraphCommands.NavigateHome, new ProcessUICommandEventHandler(OnNavigateHome), new UpdateUICommandEventHandler(UpdateNavigateHome)));
            bindings.Add(new UICommandBinding(GraphCommands.Undo, new ProcessUICommandEventHandler(OnUndo), new UpdateUICommandEventHandler(UpdateUndo)));
            bindings.Add(new UICommandBinding(GraphCommands.Redo, new ProcessUICommandEventHandler(OnRedo), new UpdateUICommandEventHandler(UpdateRedo)));
            bindings.Add(new UICommandBinding(GraphCommands.ResetCollapsed, new ProcessUICommandEventHandler(OnResetCollapsed), new UpdateUICommandEventHandler(EnableResetCollapsed)));
            bindings.Add(new UICommandBinding(GraphCommands.Relayout, new ProcessUICommandEventHandler(OnRelayout), new UpdateUICommandEventHandler(EnableRelayout)));
            bindings.Add(new UICommandBinding(GraphCommands.ShowAll, new ProcessUICommandEventHandler(OnShowAll), new UpdateUICommandEventHandler(UpdateShowAll)));
            bindings.Add(new UICommandBinding(GraphCommands.StopOrResume, new ProcessUICommandEventHandler(OnStopOrResume), new UpdateUICommandEventHandler(UpdateStopOrResume)));
            bindings.Add(new UICommandBinding(GraphCommands.ShowLevelNone, new ProcessUICommandEventHandler(OnShowLevelNone), new UpdateUICommandEventHandler(UpdateShowLevelNone)));
            bindings.Add(new UICommandBinding(GraphCommands.ShowLevel1, new ProcessUICommandEventHandler(OnShowLevel1), new UpdateUICommandEventHandler(UpdateShowLevel1)));
            bindings.Add(new UICommandBinding(GraphCommands.ShowLevel2, new ProcessUICommandEventHandler(OnShowLevel2), new UpdateUICommandEventHandler(UpdateShowLevel2)));
            bindings.Add(new UICommandBinding(GraphCommands.ShowLevel3, new ProcessUICommandEventHandler(OnShowLevel3), new UpdateUICommandEventHandler(UpdateShowLevel3)));
            bindings.Add(new UICommandBinding(GraphCommands.ShowLevel4, new ProcessUICommandEventHandler(OnShowLevel4), new UpdateUICommandEventHandler(UpdateShowLevel4)));
            bindings.Add(new UICommandBinding(GraphCommands.ShowLevel5, new ProcessUICommandEventHandler(OnShowLevel5), new UpdateUICommandEventHandler(UpdateShowLevel5)));
            bindings.Add(new UICommandBinding(GraphCommands.ShowLevelMax, new ProcessUICommandEventHandler(OnShowLevelMax), new UpdateUICommandEventHandler(UpdateShowLevelMax)));
            bindings.Add(new UICommandBinding(GraphCommands.ShowHeld, new ProcessUICommandEventHandler(OnShowHeld), new UpdateUICommandEventHandler(UpdateShowHeld)));
            bindings.Add(new UICommandBinding(GraphCommands.ShowReachable, new ProcessUICommandEventHandler(OnShowReachable), new UpdateUICommandEventHandler(UpdateShowReachable)));
            bindings.Add(new UICommandBinding(GraphCommands.ShowReferrers, new ProcessUICommandEventHandler(OnShowReferrers), new UpdateUICommandEventHandler(UpdateShowReferrers)));
            bindings.Add(new UICommandBinding(GraphCommands.ShowEdgeLabels, new ProcessUICommandEventHandler(OnShowEdgeLabels), new UpdateUICommandEventHandler(UpdateShowEdgeLabels)));
            bindings.Add(new UICommandBinding(GraphCommands.RefreshSubRoot, new ProcessUICommandEventHandler(OnRefreshSubRoot), new UpdateUICommandEventHandler(UpdateRefreshSubRoot)));
            bindings.Add(new UICommandBinding(GraphCommands.ExpandCollapsed, new ProcessUICommandEventHandler(OnExpandCollapsed), new UpdateUICommandEventHandler(UpdateExpandCollapsed)));
            bindings.Add(new UICommandBinding(GraphCommands.HorizontalLayout, new ProcessUICommandEventHandler(OnHorizontalLayout), new UpdateUICommandEventHandler(UpdateHorizontalLayout)));
            bindings.Add(new UICommandBinding(GraphCommands.VerticalLayout, new ProcessUICommandEventHandler(OnVerticalLayout), new UpdateUICommandEventHandler(UpdateVerticalLayout)));
            bindings.Add(new UICommandBinding(GraphCommands.Zoom, new ProcessUICommandEventHandler(OnZoom), new UpdateUICommandEventHandler(UpdateZoom)));
            bindings.Add(new UICommandBinding(UICommand.COPY, new ProcessUICommandEventHandler(OnCopy)));
            bindings.Add(new UICommandBinding(CommonCommands.CopyAll, new ProcessUICommandEventHandler(OnCopyAll)));
            bindings.Add(new UICommandBinding(GraphCommands.Export, new ProcessUICommandEventHandler(OnExport), new UpdateUICommandEventHandler(UpdateExport)));
        }

        /// <summary>
        /// True as soon as one node of the current sub-root is collapsed in collapsedGraph. Returns
        /// false when there is no view or no current sub-root. UpdateExpandCollapsed uses it to
        /// enable the command.
        /// </summary>
        internal bool HasCollapsedNodes()
        {
            GraphPresenterView<CC> view = this.View;
            if (view != null && view.CurrentSubRoot != null)
            {
                foreach (GraphNode<CC> node in view.CurrentSubRoot.Nodes)
                {
                    if (collapsedGraph.IsCollapsed(node))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps each sub-root node to its collapsed representative. The result is true only when
        /// the given node represents at least one of them and at least one sub-root node is
        /// collapsed; these need not be the same sub-root node. The loop stops once both flags are
        /// set. No view or sub-root gives false.
        /// </summary>
        internal bool HasCollapsedGroup(GraphNode<CC> node)
        {
            bool hasCollapsed = false;
            bool containsNode = false;
            GraphPresenterView<CC> view = this.View;
            if (view != null && view.CurrentSubRoot != null)
            {
                foreach (GraphNode<CC> subRootNode in view.CurrentSubRoot.Nodes)
                {
                    if (node == collapsedGraph.GetCollapsedGraphNode(subRootNode))
                        containsNode = true;
                    if (collapsedGraph.IsCollapsed(subRootNode))
                        hasCollapsed = true;
                    if (containsNode && hasCollapsed)
                        break;
                }
            }
            return containsNode && hasCollapsed;
        }

        /// <summary>
        /// Same scan as HasCollapsedGroup, but for an edge: both the edge's from-node and to-node
        /// must appear among the collapsed representatives of the sub-root nodes, and some sub-root
        /// node must be collapsed. The loop exits early once all three flags are true.
        /// </summary>
        internal bool HasCollapsedEdge(GraphEdgeKey<CC> edgeKey)
        {
            bool hasCollapsed = false;
            bool containsTo = false;
            bool containsFrom = false;
            GraphPresenterView<CC> view = this.View;
            if (view != null && view.CurrentSubRoot != null)
            {
                foreach (GraphNode<CC> subRootNode in view.CurrentSubRoot.Nodes)
                {
                    GraphNode<CC> collapsedNode = collapsedGraph.GetCollapsedGraphNode(subRootNode);
                    if (edgeKey.FromNode == collapsedNode)
                        containsFrom = true;
                    if (edgeKey.ToNode == collapsedNode)
                        containsTo = true;
                    if (collapsedGraph.IsCollapsed(subRootNode))
                        hasCollapsed = true;
                    if (containsFrom && containsTo && hasCollapsed)
                        break;
                }
            }
            return containsFrom && containsTo && hasCollapsed;
        }

        /// <summary>
        /// The dictionary serves as a set, so a node reached twice is returned once. The key
        /// collection is returned directly. With no view or sub-root the result is empty, and
        /// ExpandNodes then gets an empty group.
        /// </summary>
        internal ICollection<GraphNode<CC>> CollectCollapsedNodes()
        {
            GraphPresenterView<CC> view = this.View;
            Dictionary<GraphNode<CC>, bool> collapsedNodes = new Dictionary<GraphNode<CC>, bool>();
            if (view != null && view.CurrentSubRoot != null)
            {
                foreach (GraphNode<CC> node in view.CurrentSubRoot.Nodes)
                {
                    if (collapsedGraph.IsCollapsed(node))
                        collapsedNodes[node] = true;
                }
            }
            return collapsedNodes.Keys;
        }

        /// <summary>
        /// Offers the fixed zoom list and selects a ZoomLevel built from the current canvas zoom. A
        /// zoom not in the list, such as 0.6, gives a selected item that matches no entry. The
        /// command is always enabled.
        /// </summary>
        private bool UpdateZoomCommand(ItemsCommandUpdater updater)
        {
            updater.Items = zoomLevels;
            updater.SelectedItem = new ZoomLevel(base.Canvas.GetZoom());
            updater.enable();
            return true;
        }

        /// <summary>
        /// The selected item is either a ZoomLevel picked from the list or text typed by the user,
        /// which is parsed. Text that fails to parse yields null and the zoom is left unchanged.
        /// After zooming, unless suppressZoomFit is set, the view jumps with no animation so that
        /// the content bounds are visible.
        /// </summary>
        private void ApplyZoom(ItemsCommandState state)
        {
            object selectedItem = state.SelectedItem;
            ZoomLevel zoomLevel = selectedItem as ZoomLevel;
            if (zoomLevel == null && selectedItem is string)
                zoomLevel = ZoomLevel.Parse((string)selectedItem);

            if (zoomLevel != null)
            {
                base.Canvas.SetZoom(zoomLevel.Fraction);
                if (!suppressZoomFit)
                    EnsureVisible(GetContentBounds(null), TimeSpan.Zero);
            }
        }

        /// <summary>
        /// Enables the level command and checks it only when it equals collapseLevel; Checked is
        /// never cleared here. A suffix is added when the level is within the requested
        /// collapseLevel but above the graph's computed HotPathLevel, and the maximum has not been
        /// reached. Example: collapseLevel 3, HotPathLevel 1, not stopped gives "Level 2 (pending)"
        /// for level 2 but "Level 1" for level 1. int.MaxValue is shown as "Max".
        /// </summary>
        private void UpdateLevelCommand(CommandUpdater updater, int level)
        {
            updater.Enabled = true;
            if (collapseLevel == level)
                updater.Checked = true;

            string format;
            if (level == 0)
            {
                format = "None";
            }
            else if (rootGraph != null && level <= collapseLevel && level > rootGraph.HotPathLevel && !rootGraph.MaxHotPathLevelReached)
            {
                if (isStopped)
                    format = level < int.MaxValue ? "Level {0} (stopped)" : "Max (stopped)";
                else
                    format = level < int.MaxValue ? "Level {0} (pending)" : "Max (pending)";
            }
            else
            {
                format = level < int.MaxValue ? "Level {0}" : "Max";
            }
            updater.Text = string.Format(CultureSettings.Culture, format, level);
        }

        /// <summary>
        /// A running operation takes precedence and is only cancelled; resuming happens on a later
        /// call once no operation runs and isStopped is set. With neither, the call does nothing.
        /// </summary>
        private void StopOrResume()
        {
            if (currentOperation != null)
            {
                currentOperation.Cancel();
                return;
            }
            if (isStopped)
                Resume();
        }

        /// <summary>
        /// Ignores every change while suppressPropertyChanged is set. Field-name display only
        /// alters item sizes, so all items are invalidated and a size and redraw pass is requested.
        /// Graph reduction changes which items exist, so items are rebuilt and a layout is
        /// requested. The level and contents settings reload the graph through UpdateContents.
        /// Other property names are ignored.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (suppressPropertyChanged)
            {
                return;
            }
            switch (e.PropertyName)
            {
                case "IncludeFieldNames":
                    InvalidateAllItems();
                    base.SetChanges(GraphChangeFlags.ItemSizes | GraphChangeFlags.NeedsRedraw, null, null);
                    break;
                case "ReduceGraph":
                    ItemChanges changes = new ItemChanges();
                    RebuildItems(false, null, changes);
                    base.SetChanges(GraphChangeFlags.Layout, changes, null);
                    break;
                case "IncludeLevel":
                case "IncludeGraphContents":
                    UpdateContents();
                    break;
            }
        }

        /// <summary>
        /// Marks every current node item and edge item so that the canvas asks this host again for
        /// style and text.
        /// </summary>
        private void InvalidateAllItems()
        {
            foreach (GraphItem item in itemLookup.Values)
                InvalidateItem(item);
            foreach (GraphEdgeItem edgeItem in edgeLookup.Values)
                InvalidateEdge(edgeItem);
        }

        /// <summary>
        /// Cleans up any resources being used.
        /// </summary>
        public override void Dispose()
        {
            // Fresh delegates are passed for removal; this relies on delegate equality, which
            // compares target and method. highlightLayer is disposed before base.Dispose runs.
            base.Canvas.RemoveZoomChanged(new EventHandler(OnZoomChanged));
            base.Source.RemoveChanged(new EventHandler(OnSourceChanged));
            ((GraphView)base.ViewControl).RemoveGroupMarkerClicked(new EventHandler<GroupMarkerEventArgs>(OnGroupMarkerClicked));
            highlightLayer.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Looks up rootItemNode without collapsed mapping; null when that node has no item on the
        /// canvas.
        /// </summary>
        protected override GraphItem RootItem
        {
            get { return FindItemForNode(rootItemNode); }
        }

        /// <summary>
        /// Setting an equal key does nothing; only a key that differs under IEquatable&lt;CC&gt; is
        /// stored and triggers OnKeyChanged.
        /// </summary>
        public CC Key
        {
            get { return key; }
            set
            {
                if (!key.Equals(value))
                {
                    key = value;
                    OnKeyChanged();
                }
            }
        }

        public RootGraph<CC> Graph
        {
            get { return rootGraph; }
        }

        public CollapsedRootGraph<CC> CollapsedGraph
        {
            get { return collapsedGraph; }
        }

        /// <summary>
        /// GraphElementType.None until a root graph has been set.
        /// </summary>
        public GraphElementType ContentsFlags
        {
            get
            {
                if (rootGraph == null)
                    return GraphElementType.None;
                return rootGraph.Contents;
            }
        }

        /// <summary>
        /// The getter tests only the Root flag, while the setter adds or removes Root and WeakRoot
        /// together. UpdateContents runs only when the value actually changes.
        /// </summary>
        public bool ShowRoots
        {
            get { return (visibleElements & GraphElementType.Root) != 0; }
            set
            {
                if (value != ShowRoots)
                {
                    if (value)
                        visibleElements |= GraphElementType.Root | GraphElementType.WeakRoot;
                    else
                        visibleElements &= ~(GraphElementType.Root | GraphElementType.WeakRoot);
                    UpdateContents();
                }
            }
        }

        /// <summary>
        /// Toggles the RootPath flag in visibleElements and reloads contents only on a real change.
        /// </summary>
        public bool ShowRootPaths
        {
            get { return (visibleElements & GraphElementType.RootPath) != 0; }
            set
            {
                if (value != ShowRootPaths)
                {
                    if (value)
                        visibleElements |= GraphElementType.RootPath;
                    else
                        visibleElements &= ~GraphElementType.RootPath;
                    UpdateContents();
                }
            }
        }

        /// <summary>
        /// Toggles the Referrer flag; the ShowReferrers command reaches the same flag through
        /// ToggleVisibleElement.
        /// </summary>
        public bool ShowReferrers
        {
            get { return (visibleElements & GraphElementType.Referrer) != 0; }
            set
            {
                if (value != ShowReferrers)
                {
                    if (value)
                        visibleElements |= GraphElementType.Referrer;
                    else
                        visibleElements &= ~GraphElementType.Referrer;
                    UpdateContents();
                }
            }
        }

        /// <summary>
        /// Toggles the Held flag; IsNodeVisible checks Held first, so held nodes stay visible
        /// whatever their root-path level.
        /// </summary>
        public bool ShowHeld
        {
            get { return (visibleElements & GraphElementType.Held) != 0; }
            set
            {
                if (value != ShowHeld)
                {
                    if (value)
                        visibleElements |= GraphElementType.Held;
                    else
                        visibleElements &= ~GraphElementType.Held;
                    UpdateContents();
                }
            }
        }

        public GraphPresenterView<CC> View
        {
            get { return view; }
        }

        /// <summary>
        /// The presenter serves as its own host, so the canvas calls back into GetItemStyle,
        /// GetItemText and the other host members here.
        /// </summary>
        public override IGraphHost Host
        {
            get { return this; }
        }

        /// <summary>
        /// Stores the requested mode. The mode applied to the canvas can differ, because
        /// ApplyDisplayMode upgrades Compact to Full at zoom 1 or above.
        /// </summary>
        public ItemDisplayMode DisplayMode
        {
            get { return displayMode; }
            set
            {
                if (displayMode != value)
                {
                    displayMode = value;
                    ApplyDisplayMode();
                }
            }
        }

        /// <summary>
        /// Kept on overviewLayer, which holds the value even while Full mode leaves that layer off
        /// the canvas.
        /// </summary>
        public LayoutDirection Direction
        {
            get { return overviewLayer.Direction; }
            set { overviewLayer.Direction = value; }
        }

        public GraphActions Actions
        {
            get { return actions; }
        }

        public bool IsStopped
        {
            get { return isStopped; }
        }

        /// <summary>
        /// The node is invalidated and added inside one canvas update batch, so its style is
        /// recomputed with the pinned outline once EndUpdate runs. The finally block keeps
        /// BeginUpdate and EndUpdate balanced if invalidation throws.
        /// </summary>
        public void PinNode(GraphNode<CC> node)
        {
            base.Canvas.BeginUpdate();
            try
            {
                InvalidateNode(node);
                pinnedNodes.Add(node);
            }
            finally
            {
                base.Canvas.EndUpdate((LayoutHint)null);
            }
        }

        /// <summary>
        /// Mirror of PinNode: invalidated inside an update batch so the pinned outline disappears
        /// on the next style request.
        /// </summary>
        public void UnpinNode(GraphNode<CC> node)
        {
            base.Canvas.BeginUpdate();
            try
            {
                InvalidateNode(node);
                pinnedNodes.Remove(node);
            }
            finally
            {
                base.Canvas.EndUpdate((LayoutHint)null);
            }
        }

        /// <summary>
        /// The getter returns a read-only view of the live set. The setter invalidates the old
        /// nodes, clears the set, then adds and invalidates each new node in one update batch.
        /// Assigning null just unpins everything.
        /// </summary>
        public ICollection<GraphNode<CC>> PinnedNodes
        {
            get { return CollectionUtils.AsReadOnly<GraphNode<CC>>(pinnedNodes); }
            set
            {
                base.Canvas.BeginUpdate();
                try
                {
                    foreach (GraphNode<CC> node in pinnedNodes)
                        InvalidateNode(node);
                    pinnedNodes.Clear();
                    if (value != null)
                    {
                        foreach (GraphNode<CC> node in value)
                        {
                            pinnedNodes.Add(node);
                            InvalidateNode(node);
                        }
                    }
                }
                finally
                {
                    base.Canvas.EndUpdate((LayoutHint)null);
                }
            }
        }

        public bool IsPinned(GraphNode<CC> node)
        {
            return pinnedNodes.Contains(node);
        }

        /// <summary>
        /// Adds the node to hiddenNodes inside an update batch. GetItemStyle applies the hidden
        /// outline only when the node is not also pinned.
        /// </summary>
        public void HideNode(GraphNode<CC> node)
        {
            base.Canvas.BeginUpdate();
            try
            {
                InvalidateNode(node);
                hiddenNodes.Add(node);
            }
            finally
            {
                base.Canvas.EndUpdate((LayoutHint)null);
            }
        }

        /// <summary>
        /// Removes the node from the hidden set inside an update batch; unhiding a node that is not
        /// hidden only invalidates it.
        /// </summary>
        public void UnhideNode(GraphNode<CC> node)
        {
            base.Canvas.BeginUpdate();
            try
            {
                InvalidateNode(node);
                hiddenNodes.Remove(node);
            }
            finally
            {
                base.Canvas.EndUpdate((LayoutHint)null);
            }
        }

        /// <summary>
        /// Replaces the hidden set the same way PinnedNodes replaces the pinned set: old nodes are
        /// invalidated, the set is cleared, and new nodes are added and invalidated; null clears
        /// all.
        /// </summary>
        public ICollection<GraphNode<CC>> HiddenNodes
        {
            get { return CollectionUtils.AsReadOnly<GraphNode<CC>>(hiddenNodes); }
            set
            {
                base.Canvas.BeginUpdate();
                try
                {
                    foreach (GraphNode<CC> node in hiddenNodes)
                        InvalidateNode(node);
                    hiddenNodes.Clear();
                    if (value != null)
                    {
                        foreach (GraphNode<CC> node in value)
                        {
                            hiddenNodes.Add(node);
                            InvalidateNode(node);
                        }
                    }
                }
                finally
                {
                    base.Canvas.EndUpdate((LayoutHint)null);
                }
            }
        }

        public bool IsHidden(GraphNode<CC> node)
        {
            return hiddenNodes.Contains(node);
        }

        /// <summary>
        /// Clears the stopped flag, set by FinishOperation after a run without result, and lets
        /// UpdateIfNeeded restart work; a call while not stopped does nothing.
        /// </summary>
        public void Resume()
        {
            if (isStopped)
            {
                isStopped = false;
                UpdateIfNeeded();
            }
        }

        /// <summary>
        /// Rebuilds items without a full reset and invalidates all of them, so existing items also
        /// pick up new styles. The changes are then applied to the canvas.
        /// </summary>
        public void Refresh()
        {
            ItemChanges changes = new ItemChanges();
            RebuildItems(false, null, changes);
            InvalidateAllItems();
            ApplyItemChanges(changes);
        }

        /// <summary>
        /// Group marker positions come from item bounds, and the effective display mode depends on
        /// zoom, so both are recomputed on every zoom change.
        /// </summary>
        private void OnZoomChanged(object sender, EventArgs e)
        {
            UpdateGroupMarkers();
            ApplyDisplayMode();
        }

        /// <summary>
        /// A group marker click expands the root path on the side of the group that was clicked.
        /// </summary>
        private void OnGroupMarkerClicked(object sender, GroupMarkerEventArgs e)
        {
            ExpandGroupRootPath(e.GetGroupIndex(), e.GetSide());
        }

        /// <summary>
        /// A new source version may make a pending graph applicable or stale; afterwards command
        /// states are refreshed.
        /// </summary>
        private void OnSourceChanged(object sender, EventArgs e)
        {
            CheckPendingRootGraph();
            UICommandManager.UpdateCommands();
        }

        /// <summary>
        /// A pending graph is applied only if the source version it was captured for is still
        /// current; versions are compared by reference. Otherwise it is discarded with a log entry.
        /// The field is cleared before SetRootGraph, so re-entrant checks do not apply it twice.
        /// </summary>
        private void CheckPendingRootGraph()
        {
            if (pendingRootGraph != null)
            {
                if (pendingRootGraphVersion == (object)base.Source.Version)
                {
                    RootGraph<CC> graph = pendingRootGraph;
                    pendingRootGraph = null;
                    SetRootGraph(graph);
                    return;
                }
                log.Info("Comparison has changed while animating graph.");
                pendingRootGraph = null;
            }
        }

        /// <summary>
        /// Brackets an operation started from outside; OnOperationEnding supplies the matching
        /// EndOperation.
        /// </summary>
        private void OnOperationStarting(object sender, EventArgs e)
        {
            this.BeginOperation(true);
        }

        private void OnOperationEnding(object sender, EventArgs e)
        {
            EndOperation();
        }

        /// <summary>
        /// One flag per group with only groupIndex set. For example, three groups and index 1 give
        /// [false, true, false]. An index outside the group range throws.
        /// </summary>
        private bool[] CreateGroupMask(int groupIndex)
        {
            bool[] mask = new bool[groups.Length];
            mask[groupIndex] = true;
            return mask;
        }

        /// <summary>
        /// Finds the border item next to the group on the clicked side. Only a node-backed item
        /// starts a root-path retrieval limited to that group. Markers are refreshed right away,
        /// without waiting for the asynchronous result.
        /// </summary>
        private void ExpandGroupRootPath(int groupIndex, MarkerSide side)
        {
            GraphItem borderItem = GetGroupBorderItem(groupIndex, side, true);
            if (borderItem != null)
            {
                GraphNode<CC> node = ((IGraphElement)borderItem).GetData() as GraphNode<CC>;
                if (node != null)
                {
                    RetrieveRootPath(node, CreateGroupMask(groupIndex));
                    UpdateGroupMarkers();
                }
            }
        }

        /// <summary>
        /// BeginOperation runs before the operation starts. The worker delegate builds the sub-root
        /// into the captured variable, which the callback later reads. The view shows the root path
        /// only if the operation produced a result, and EndOperation always runs in the callback to
        /// pair with BeginOperation. OnOperationFinished then checks whether this operation is the
        /// tracked path operation.
        /// </summary>
        public void RetrieveRootPath(GraphNode<CC> node, bool[] groupMask)
        {
            this.BeginOperation(false);
            SubRootGraph<CC> subRoot = null;
            StartOperation(
                new OperationInfo("Retrieving root path instances", true),
                false,
                new AsyncWorkerMethodInvoker(worker =>
                {
                    subRoot = CreateSubRoot(node, worker);
                }),
                new GaltaVan.Threading.AsyncCallback(operation =>
                {
                    if (operation.HasResult)
                        View.ShowRootPath(subRoot, node, groupMask);
                    EndOperation();
                    OnOperationFinished(operation);
                }));
        }

        /// <summary>
        /// Like RetrieveRootPath, but the sub-root comes from the edge. It is shown anchored at the
        /// edge's target node with no group mask.
        /// </summary>
        public void RetrieveEdgeRootPath(GraphEdgeKey<CC> edgeKey)
        {
            this.BeginOperation(false);
            SubRootGraph<CC> subRoot = null;
            StartOperation(
                new OperationInfo("Retrieving root path instances", true),
                false,
                new AsyncWorkerMethodInvoker(worker =>
                {
                    subRoot = GetEdgeSubRoot(edgeKey);
                }),
                new GaltaVan.Threading.AsyncCallback(operation =>
                {
                    if (operation.HasResult)
                        View.ShowRootPath(subRoot, edgeKey.ToNode, null);
                    EndOperation();
                    OnOperationFinished(operation);
                }));
        }

        /// <summary>
        /// Only the tracked path operation clears pathOperation and raises the completion
        /// notification; other operations pass through unchanged.
        /// </summary>
        private void OnOperationFinished(AsyncOp operation)
        {
            if (pathOperation != null && operation == pathOperation)
            {
                pathOperation = null;
                OnPathOperationCompleted();
            }
        }

        public event EventHandler PathOperationCompleted;

        /// <summary>
        /// Detaches this handler when the sender is the tracked path operation, then forwards it.
        /// The cast throws if the sender is not an AsyncOp.
        /// </summary>
        private void OnPathOperationDone(object sender, OperationCompletedEventArgs e)
        {
            if (sender == pathOperation)
            {
                pathOperation.Completed -= new OperationCompletedEventHandler(OnPathOperationDone);
            }
            OnOperationFinished((AsyncOp)sender);
        }

        /// <summary>
        /// Builds the sub-root for a node asynchronously and shows it as the current sub-root
        /// rather than as a root path.
        /// </summary>
        public void RetrieveNodeRootPath(GraphNode<CC> node)
        {
            this.BeginOperation(false);
            SubRootGraph<CC> subRoot = null;
            StartOperation(
                new OperationInfo("Retrieving root path instances", true),
                false,
                new AsyncWorkerMethodInvoker(worker =>
                {
                    subRoot = CreateSubRoot(node, worker);
                }),
                new GaltaVan.Threading.AsyncCallback(operation =>
                {
                    if (operation.HasResult)
                        View.ShowSubRoot(subRoot, node, true);
                    EndOperation();
                    OnOperationFinished(operation);
                }));
        }

        /// <summary>
        /// Runs synchronously; the finally block ends the operation even if the view throws.
        /// </summary>
        public void ShowSubRoot(SubRootGraph<CC> subRoot)
        {
            this.BeginOperation(false);
            try
            {
                View.ShowSubRoot(subRoot, null, true);
            }
            finally
            {
                EndOperation();
            }
        }

        /// <summary>
        /// Computes the edge's sub-root on the calling thread and shows it anchored at the edge's
        /// target node.
        /// </summary>
        public void ShowEdgeSubRoot(GraphEdgeKey<CC> edgeKey)
        {
            this.BeginOperation(false);
            try
            {
                SubRootGraph<CC> subRoot = GetEdgeSubRoot(edgeKey);
                View.ShowSubRoot(subRoot, edgeKey.ToNode, true);
            }
            finally
            {
                EndOperation();
            }
        }

        /// <summary>
        /// At zoom 1 or more the full items are readable, so Compact is treated as Full. For
        /// example, Compact at 0.75 shows overview, highlight and label layers, and at 1.0 only
        /// highlight and label. Layers are swapped only when the effective mode changes, but
        /// commands are updated on every call.
        /// </summary>
        private void ApplyDisplayMode()
        {
            ItemDisplayMode mode = displayMode;
            if (base.Canvas.GetZoom() >= 1d && mode == ItemDisplayMode.Compact)
                mode = ItemDisplayMode.Full;

            if (mode != appliedDisplayMode)
            {
                appliedDisplayMode = mode;
                switch (mode)
                {
                    case ItemDisplayMode.Compact:
                        base.Canvas.SetLayers(new GraphLayer[] { overviewLayer, highlightLayer, labelLayer });
                        break;
                    case ItemDisplayMode.Full:
                        base.Canvas.SetLayers(new GraphLayer[] { highlightLayer, labelLayer });
                        break;
                }
            }
            UICommandManager.UpdateCommands();
        }

        /// <summary>
        /// Markers are built only while roots are shown, and only for groups with more than one
        /// item. Each marker sits at the vertical centre of the group's first item and records
        /// whether a border item exists before and after. A group whose first item has no bounds is
        /// skipped. With roots hidden, an empty array clears the markers.
        /// </summary>
        private void UpdateGroupMarkers()
        {
            List<GroupMarker> markers = new List<GroupMarker>(groups.Length);
            if (ShowRoots)
            {
                for (int groupIndex = 0; groupIndex < groups.Length; groupIndex++)
                {
                    if (groups[groupIndex].GetItems().Count > 1)
                    {
                        GraphItem firstItem = groups[groupIndex].GetItems()[0];
                        RectangleD? bounds = this.GetItemBounds(firstItem);
                        if (bounds.HasValue)
                        {
                            markers.Add(new GroupMarker(
                                groupIndex,
                                bounds.Value.CenterPoint.Y,
                                GetGroupBorderItem(groupIndex, MarkerSide.Before, false) != null,
                                GetGroupBorderItem(groupIndex, MarkerSide.After, false) != null));
                        }
                    }
                }
            }
            ((GraphView)base.ViewControl).SetGroupMarkers(markers.ToArray());
        }

        protected override ItemGroup[] GetItems()
        {
            return groups;
        }

        /// <summary>
        /// A pending graph takes precedence over a normal update, because applying it rebuilds the
        /// graph anyway.
        /// </summary>
        protected override void RefreshCore()
        {
            base.RefreshCore();
            if (pendingRootGraph != null)
            {
                CheckPendingRootGraph();
                return;
            }
            UpdateIfNeeded();
        }

        /// <summary>
        /// After a rebuild the focused item may no longer be on the canvas; focus then falls back
        /// to the root item's node, or null if that has no item. ContainsValue scans every item.
        /// </summary>
        private void EnsureFocusedItem()
        {
            if (focusedItem != null && !itemLookup.ContainsValue(focusedItem))
                focusedItem = FindItemForNode(rootItemNode);
        }

        /// <summary>
        /// A combined node with no members is never visible. The flags are tested in a fixed order,
        /// and the first flag set on both the node and visibleElements decides. Root-path nodes are
        /// visible only up to collapseLevel. For example, a node whose only flag is RootPath at
        /// non-shortest level 2 is hidden at collapseLevel 1, while the same node also marked Held
        /// shows because Held is tested first.
        /// </summary>
        public bool IsNodeVisible(GraphNode<CC> graphNode)
        {
            if (graphNode == null)
                return false;

            GraphElementType visibleElements = this.visibleElements;
            GraphElementType graphNodeType = graphNode.NodeType;

            CombinedGraphNode<CC> combinedNode = graphNode as CombinedGraphNode<CC>;
            if (combinedNode != null && combinedNode.NodesCount == 0)
                return false;

            if ((graphNodeType & GraphElementType.Held) != 0
                && (visibleElements & GraphElementType.Held) != 0)
                return true;

            if ((graphNodeType & GraphElementType.Reachable) != 0
                && (visibleElements & GraphElementType.Reachable) != 0)
                return true;

            if ((graphNodeType & GraphElementType.Referrer) != 0
                && (visibleElements & GraphElementType.Referrer) != 0)
                return true;

            if ((graphNodeType & GraphElementType.Extracted) != 0
                && (visibleElements & GraphElementType.Extracted) != 0)
                return true;

            if ((graphNodeType & GraphElementType.RootPath) != 0
                && (visibleElements & GraphElementType.RootPath) != 0)
                return graphNode.NonShortestRootPathLevel <= collapseLevel;

            if ((graphNodeType & GraphElementType.Root) != 0
                && (visibleElements & GraphElementType.Root) != 0)
                return true;

            if ((graphNodeType & GraphElementType.WeakRoot) != 0
                && (visibleElements & GraphElementType.WeakRoot) != 0)
                return true;

            return false;
        }

        /// <summary>
        /// Empties the canvas and both lookups together so that no item or edge entry refers to a
        /// removed canvas element, then reports the clear.
        /// </summary>
        private void ClearItems()
        {
            ClearCanvas();
            edgeLookup.Clear();
            itemLookup.Clear();
            focusedItem = null;
            OnItemsCleared();
        }

        /// <summary>
        /// Adds outgoing edges of the node. Under RootPathOnly, edges are added only when both the
        /// node and the target are roots; under any other inclusion, all references are added.
        /// Points are reused from the layout cache where possible. Only newly created edge items
        /// are reported in addedEdges.
        /// </summary>
        private void AddReferenceEdges(GraphNode<CC> node, EdgeInclusion inclusion, LayoutCache layoutCache, ICollection<GraphEdgeItem> addedEdges)
        {
            if ((node.NodeType & GraphElementType.Root) != 0 || inclusion != EdgeInclusion.RootPathOnly)
            {
                ICollection<GraphEdge<CC>> edges = ((RootGraphBase<CC>)collapsedGraph).GetReferences(node);
                foreach (GraphEdge<CC> edge in edges)
                {
                    GraphNode<CC> toNode = edge.ToNode;
                    if ((toNode.NodeType & GraphElementType.Root) != 0 || inclusion != EdgeInclusion.RootPathOnly)
                    {
                        bool created;
                        GraphEdgeItem edgeItem = GetOrCreateEdgeItem(edge, layoutCache.GetEdgePoints(edge), out created);
                        if (addedEdges != null && created)
                            addedEdges.Add(edgeItem);
                    }
                }
            }
        }

        /// <summary>
        /// Same filtering as AddReferenceEdges, but over incoming edges from the node's referrers,
        /// testing the source node instead of the target.
        /// </summary>
        private void AddOwnEdges(GraphNode<CC> node, EdgeInclusion inclusion, LayoutCache layoutCache, ICollection<GraphEdgeItem> addedEdges)
        {
            if ((node.NodeType & GraphElementType.Root) != 0 || inclusion != EdgeInclusion.RootPathOnly)
            {
                ICollection<GraphEdge<CC>> edges = ((RootGraphBase<CC>)collapsedGraph).GetReferrers(node);
                foreach (GraphEdge<CC> edge in edges)
                {
                    GraphNode<CC> fromNode = edge.FromNode;
                    if ((fromNode.NodeType & GraphElementType.Root) != 0 || inclusion != EdgeInclusion.RootPathOnly)
                    {
                        bool created;
                        GraphEdgeItem edgeItem = GetOrCreateEdgeItem(edge, layoutCache.GetEdgePoints(edge), out created);
                        if (addedEdges != null && created)
                            addedEdges.Add(edgeItem);
                    }
                }
            }
        }

        /// <summary>
        /// A newly created item is recorded as both added and changed, so the canvas lays it out
        /// and styles it; an existing item is returned unrecorded.
        /// </summary>
        private GraphItem GetOrAddItem(GraphNode<CC> node, PointD? location, ItemChanges changes)
        {
            bool created;
            GraphItem item = GetOrCreateItem(node, location, out created);
            if (created && changes != null)
            {
                changes.GetAddedItems().Add(item);
                changes.GetChangedItems().Add(item);
            }
            return item;
        }

        /// <summary>
        /// With useCollapsedData, the node is first replaced by its collapsed representative, so a
        /// member of a collapsed group finds the group's item. A null node or one without an item
        /// gives null.
        /// </summary>
        internal GraphItem FindItem(GraphNode<CC> graphNode, bool useCollapsedData)
        {
            if (graphNode == null)
                return null;

            if (useCollapsedData)
            {
                graphNode = collapsedGraph.GetCollapsedGraphNode(graphNode);
            }

            GraphItem item;
            if (itemLookup.TryGetValue(graphNode, out item))
            {
                return item;
            }
            return null;
        }

        internal GraphItem FindItemForNode(GraphNode<CC> graphNode)
        {
            return FindItem(graphNode, false);
        }

        /// <summary>
        /// Edge items are keyed by their end items, not by graph nodes; returns null when no such
        /// edge item exists.
        /// </summary>
        internal GraphEdgeItem FindEdgeItem(GraphItem fromItem, GraphItem toItem)
        {
            GraphEdgeItem edgeItem;
            edgeLookup.TryGetValue(new EdgeItemKey<CC>(fromItem, toItem), out edgeItem);
            return edgeItem;
        }

        /// <summary>
        /// Resolves both ends through the plain item lookup; if either end has no item, there is no
        /// edge item.
        /// </summary>
        internal GraphEdgeItem FindEdgeItemByKey(GraphEdgeKey<CC> edgeKey)
        {
            GraphItem fromItem = FindItemForNode(edgeKey.FromNode);
            GraphItem toItem = FindItemForNode(edgeKey.ToNode);
            if (fromItem != null && toItem != null)
            {
                GraphEdgeItem edgeItem;
                edgeLookup.TryGetValue(new EdgeItemKey<CC>(fromItem, toItem), out edgeItem);
                return edgeItem;
            }
            return null;
        }

        /// <summary>
        /// Goes from a root referrer to its root node and then to that node's item; null when there
        /// is no graph, no such root or no item.
        /// </summary>
        internal GraphItem FindRootReferrerItem(RootReferrer referrer)
        {
            if (rootGraph != null)
            {
                RootGraphNode<CC> foundRootNode = rootGraph[referrer];
                GraphItem item;
                if (foundRootNode != null && itemLookup.TryGetValue(foundRootNode, out item))
                    return item;
            }
            return null;
        }

        /// <summary>
        /// A combined node counts as a group only with more than one member. A one-member combined
        /// node falls through to the root or single-node style.
        /// </summary>
        private ItemStyle CreateNodeStyle(GraphNode<CC> node)
        {
            ItemStyle style;
            CombinedGraphNode<CC> combinedNode = node as CombinedGraphNode<CC>;
            if (combinedNode != null && combinedNode.NodesCount > 1)
            {
                if (combinedNode.IsRootNode)
                    style = CreateRootGroupStyle(combinedNode);
                else
                    style = CreateCombinedNodeStyle(combinedNode);
            }
            else if (node.IsRootNode)
            {
                style = CreateRootNodeStyle(node);
            }
            else
            {
                style = CreateSingleNodeStyle(node);
            }
            return style;
        }

        /// <summary>
        /// rootItemNode and plain root nodes get the shared styles as they are. Every other case
        /// clones before setting a fill, so shared styles stay unchanged. Fills follow node flags
        /// with Held first, then Reachable, then Referrer. A pure referrer gets a fill only when it
        /// is not a root path or lies beyond collapseLevel; otherwise it keeps the cloned style's
        /// own fill.
        /// </summary>
        private ItemStyle CreateSingleNodeStyle(GraphNode<CC> node)
        {
            ItemStyle style;
            if (node == rootItemNode)
            {
                style = rootItemStyle;
            }
            else if ((node.NodeType & GraphElementType.Root) != 0)
            {
                if ((node.NodeType & GraphElementType.Reachable) != 0)
                {
                    style = (ItemStyle)rootPathItemStyle.Clone();
                    style.SetFill(new FillStyle(extractedTypeBackColor, reachableTypeBackColor));
                }
                else
                {
                    style = rootPathItemStyle;
                }
            }
            else
            {
                style = (ItemStyle)itemStyle.Clone();
                if ((node.NodeType & GraphElementType.Held) != 0)
                {
                    if ((node.NodeType & GraphElementType.Referrer) != 0)
                        style.SetFill(new FillStyle(extractedItemBackColor, rootTypePathBackColor));
                    else
                        style.SetFill(new FillStyle(extractedItemBackColor, reachableTypeBackColor));
                }
                else if ((node.NodeType & GraphElementType.Reachable) != 0)
                {
                    if ((node.NodeType & GraphElementType.RootPath) != 0)
                        style.SetFill(new FillStyle(heldTypeBackColor, reachableTypeBackColor));
                    else if ((node.NodeType & GraphElementType.Referrer) != 0)
                        style.SetFill(new FillStyle(reachableTypeBackColor, rootTypePathBackColor));
                    else
                        style.SetFill(new FillStyle(reachableTypeBackColor, referrerTypeBackColor));
                }
                else if ((node.NodeType & GraphElementType.Referrer) != 0)
                {
                    if ((node.NodeType & GraphElementType.RootPath) == 0 || node.NonShortestRootPathLevel > collapseLevel)
                        style.SetFill(new FillStyle(rootTypePathBackColor, hotTypePathBackColor));
                }
            }
            return style;
        }

        /// <summary>
        /// Root groups copy the root-path style and draw stacked edges by CollapseDirection: bit 1
        /// adds a 4-unit left stack and bit 2 a 4-unit right stack. For example, value 3 stacks
        /// both sides. The non-root branch matches CreateSingleNodeStyle, except that the reachable
        /// root-path fill also requires NonShortestRootPathLevel within collapseLevel.
        /// </summary>
        private ItemStyle CreateCombinedNodeStyle(CombinedGraphNode<CC> combinedNode)
        {
            ItemStyle style;
            if ((combinedNode.NodeType & GraphElementType.Root) != 0)
            {
                style = new ItemStyle(rootPathItemStyle);
                style.SetLeftStack(((int)combinedNode.CollapseDirection & 1) != 0 ? 4d : 0d);
                style.SetRightStack(((int)combinedNode.CollapseDirection & 2) != 0 ? 4d : 0d);
                if ((combinedNode.NodeType & GraphElementType.Reachable) != 0)
                    style.SetFill(new FillStyle(extractedTypeBackColor, reachableTypeBackColor));
            }
            else
            {
                style = (ItemStyle)combinedItemStyle.Clone();
                if ((combinedNode.NodeType & GraphElementType.Held) != 0)
                {
                    if ((combinedNode.NodeType & GraphElementType.Referrer) != 0)
                        style.SetFill(new FillStyle(extractedItemBackColor, rootTypePathBackColor));
                    else
                        style.SetFill(new FillStyle(extractedItemBackColor, reachableTypeBackColor));
                }
                else if ((combinedNode.NodeType & GraphElementType.Reachable) != 0)
                {
                    if ((combinedNode.NodeType & GraphElementType.RootPath) != 0 && combinedNode.NonShortestRootPathLevel <= collapseLevel)
                        style.SetFill(new FillStyle(heldTypeBackColor, reachableTypeBackColor));
                    else if ((combinedNode.NodeType & GraphElementType.Referrer) != 0)
                        style.SetFill(new FillStyle(reachableTypeBackColor, rootTypePathBackColor));
                    else
                        style.SetFill(new FillStyle(reachableTypeBackColor, referrerTypeBackColor));
                }
                else if ((combinedNode.NodeType & GraphElementType.Referrer) != 0)
                {
                    if ((combinedNode.NodeType & GraphElementType.RootPath) == 0 || combinedNode.NonShortestRootPathLevel > collapseLevel)
                        style.SetFill(new FillStyle(rootTypePathBackColor, hotTypePathBackColor));
                }
            }
            return style;
        }

        /// <summary>
        /// Builds a new style each call, so it can be changed freely. Stacks follow the same
        /// CollapseDirection bits as CreateCombinedNodeStyle. Weak roots get a gray border and dim
        /// text.
        /// </summary>
        private ItemStyle CreateRootGroupStyle(CombinedGraphNode<CC> combinedNode)
        {
            ItemStyle style = new ItemStyle();
            style.SetShape(ItemShape.RoundedRectangle);
            style.SetBorder(new LineStyle(Color.Black));
            style.SetFill(new FillStyle(Color.FromArgb(245, 245, 245)));
            style.SetLeftStack(((int)combinedNode.CollapseDirection & 1) != 0 ? 4d : 0d);
            style.SetRightStack(((int)combinedNode.CollapseDirection & 2) != 0 ? 4d : 0d);
            if ((combinedNode.NodeType & GraphElementType.WeakRoot) != 0)
            {
                style.SetBorder(new LineStyle(Color.Gray));
                style.SetText(new TextStyle(Color.DimGray));
            }
            return style;
        }

        /// <summary>
        /// Same look as a root group but without stack offsets, since a single root has no
        /// collapsed members.
        /// </summary>
        private ItemStyle CreateRootNodeStyle(GraphNode<CC> node)
        {
            ItemStyle style = new ItemStyle();
            style.SetShape(ItemShape.RoundedRectangle);
            style.SetBorder(new LineStyle(Color.Black));
            style.SetFill(new FillStyle(Color.FromArgb(245, 245, 245)));
            if ((node.NodeType & GraphElementType.WeakRoot) != 0)
            {
                style.SetBorder(new LineStyle(Color.Gray));
                style.SetText(new TextStyle(Color.DimGray));
            }
            return style;
        }

        /// <summary>
        /// The base look comes from the edge type: weak-root edges are dark gray, root edges black
        /// and 2 wide, and others gray with an open cap. Hot references then override the colour.
        /// Level 1 is red. Higher levels blend orange toward black with weight 3 over total 3 +
        /// level - 2 in integer math. Level 2 gives pure orange; level 3 gives R = 255*3/4 = 191, G
        /// = 165*3/4 = 123, B = 0.
        /// </summary>
        private EdgeStyle CreateEdgeStyle(GraphItem fromItem, GraphItem toItem, GraphEdgeData<CC> edgeData)
        {
            Color color;
            double width;
            CapShape capShape;
            GraphElementType edgeType = edgeData.EdgeType;
            if ((edgeType & GraphElementType.WeakRoot) != 0)
            {
                color = Color.DarkGray;
                width = 1d;
                capShape = CapShape.Filled;
            }
            else if ((edgeType & GraphElementType.Root) != 0)
            {
                color = Color.Black;
                width = 2d;
                capShape = CapShape.Filled;
            }
            else
            {
                color = Color.Gray;
                width = 1d;
                capShape = CapShape.Open;
            }

            if ((edgeType & GraphElementType.HotReference) != 0)
            {
                if (edgeData.HotReferenceLevel == 1)
                {
                    color = Color.Red;
                }
                else if (edgeData.HotReferenceLevel > 1)
                {
                    int extraLevels = edgeData.HotReferenceLevel - 1;
                    int weight = 3;
                    int total = weight + extraLevels - 1;
                    Color hotColor = Color.Orange;
                    Color coldColor = Color.Black;
                    color = Color.FromArgb(
                        (hotColor.A - coldColor.A) * weight / total + coldColor.A,
                        (hotColor.R - coldColor.R) * weight / total + coldColor.R,
                        (hotColor.G - coldColor.G) * weight / total + coldColor.G,
                        (hotColor.B - coldColor.B) * weight / total + coldColor.B);
                }
            }

            return new EdgeStyle(new EdgeAppearance(
                new LineStyle(color, width),
                (CapStyle)null,
                new CapStyle(capShape, (LineStyle)null, FillStyle.Inherit, null, null)));
        }

        /// <summary>
        /// Virtual so subclasses can change how a single root is labelled; the default is the
        /// root's own text.
        /// </summary>
        protected virtual string GetRootText(RootGraphNode<CC> rootNode, TextContext context)
        {
            return rootNode.Root.Text;
        }

        /// <summary>
        /// Sets the request flag before UpdateIfNeeded so the update pass sees it.
        /// </summary>
        protected void RequestRefresh()
        {
            refreshRequested = true;
            UpdateIfNeeded();
        }

        /// <summary>
        /// Up to date means the last recorded version is the same object as the source's current
        /// version; reference comparison, not value equality.
        /// </summary>
        public override bool IsUpToDate
        {
            get { return updatedVersion == (object)base.Source.Version; }
        }

        protected virtual void OnVersionUpdated(EventArgs e)
        {
            updatedVersion = base.Source.Version;
        }

        /// <summary>
        /// Factory hook; a subclass may return a derived root graph for the key.
        /// </summary>
        protected virtual RootGraph<CC> CreateRootGraph(CC key)
        {
            return new RootGraph<CC>(key);
        }

        /// <summary>
        /// Releasing the comparison lock can change what the graph shows, so items are rebuilt, all
        /// items are invalidated, and the changes are applied; nothing happens if no lock is held.
        /// </summary>
        private void OnComparisonReleased(object sender, EventArgs e)
        {
            if (comparisonLock != null)
            {
                ((IDisposable)comparisonLock).Dispose();
                comparisonLock = null;
                ItemChanges changes = new ItemChanges();
                RebuildItems(false, null, changes);
                InvalidateAllItems();
                ApplyItemChanges(changes);
            }
        }

        /// <summary>
        /// Completions from anything other than currentOperation are stale and ignored. Without a
        /// result, FinishOperation receives null and marks the presenter stopped.
        /// </summary>
        private void OnOperationCompleted(object sender, OperationCompletedEventArgs e)
        {
            if (sender == currentOperation)
            {
                FinishOperation(e.HasResult ? operationResultGraph : null);
            }
        }

        /// <summary>
        /// Applies the operation's own result before finishing, and only when it has one.
        /// </summary>
        private void OnResultOperationCompleted(object sender, OperationCompletedEventArgs e)
        {
            if (sender == currentOperation)
            {
                if (e.HasResult)
                    ApplyOperationResult(e.Operation);
                FinishOperation(e.HasResult ? operationResultGraph : null);
            }
        }

        /// <summary>
        /// Cancels any queued follow-up work before taking the result graph from the event.
        /// </summary>
        private void OnGraphOperationCompleted(object sender, OperationCompletedEventArgs e)
        {
            if (sender == currentOperation)
            {
                CancelPendingOperation();
                RootGraph<CC> resultGraph = GetResultGraph(e);
                FinishOperation(resultGraph);
            }
        }

        /// <summary>
        /// Clears the running state first. A result graph becomes the new root graph. A null result
        /// means the run was cancelled or failed, so the presenter stops and drops any partial
        /// result until Resume is called.
        /// </summary>
        private void FinishOperation(RootGraph<CC> resultGraph)
        {
            currentOperation = null;
            operationRunning = false;
            if (resultGraph != null)
            {
                SetRootGraph(resultGraph);
                return;
            }
            isStopped = true;
            operationResultGraph = null;
        }

        /// <summary>
        /// Returns false while a lock is held and the current graph lacks hot-reference contents.
        /// In every other case it returns true, disposing and clearing the lock if one was held.
        /// </summary>
        private bool TryReleaseComparisonLock()
        {
            if (comparisonLock != null)
            {
                if (rootGraph == null || (rootGraph.Contents & GraphElementType.HotReference) == 0)
                    return false;
                ((IDisposable)comparisonLock).Dispose();
                comparisonLock = null;
            }
            return true;
        }

        /// <summary>
        /// Collapses the graph to the presenter's collapseLevel, then pre-computes edge data so
        /// later drawing finds it cached.
        /// </summary>
        protected virtual void UpdateCollapsedGraph(CollapsedRootGraph<CC> graph, int level, AsyncWorkerBase worker)
        {
            graph.Update(collapseLevel, worker);
            UpdateGraphCache(graph, worker);
        }

        /// <summary>
        /// Copies nothing; raises GraphChanged directly when it has subscribers.
        /// </summary>
        protected virtual void OnGraphChanged(GraphChangedEventArgs e)
        {
            if (GraphChanged != null)
                GraphChanged(this, e);
        }

        /// <summary>
        /// Single nodes are taken as they are, and any other node is treated as a collapsed node
        /// whose members are added. A node of another kind makes the cast throw
        /// InvalidCastException.
        /// </summary>
        internal static ICollection<SingleGraphNode<CC>> ToSingleNodes(ICollection<GraphNode<CC>> nodes)
        {
            HashCollection<SingleGraphNode<CC>> singleNodes = new HashCollection<SingleGraphNode<CC>>();
            foreach (GraphNode<CC> node in nodes)
            {
                SingleGraphNode<CC> singleNode = node as SingleGraphNode<CC>;
                if (singleNode != null)
                {
                    singleNodes.Add(singleNode);
                }
                else
                {
                    CollapsedGraphNode<CC> collapsedNode = (CollapsedGraphNode<CC>)node;
                    singleNodes.AddRange(collapsedNode.Nodes);
                }
            }
            return singleNodes;
        }

        /// <summary>
        /// Splits a budget of maxCount between outgoing and incoming border nodes. Roots are tried
        /// first, then all other types, then any remaining budget is spent outgoing first. Example
        /// with maxCount 5: up to 3 outgoing roots; if 2 are found, up to 3 incoming; if 1 is
        /// found, the remaining 2 become 1 outgoing and 1 incoming of other types. Incoming calls
        /// get the nodes gathered so far as their last argument.
        /// </summary>
        internal void ExpandBorderNodes(GraphItem item, object filter, int maxCount, bool select)
        {
            this.BeginOperation(true);
            try
            {
                HashCollection<GraphNode<CC>> nodes = new HashCollection<GraphNode<CC>>();
                CollapsedGraphNode<CC> collapsedNode = (CollapsedGraphNode<CC>)((IGraphElement)item).GetData();

                int outgoingCount = (maxCount + 1) / 2;
                AddNodes(nodes, collapsedGraph.GetBorderNodes(collapsedNode, BorderNodeType.Outgoing, GraphElementType.Root, outgoingCount, filter, null));
                int incomingCount = Math.Min((maxCount + 1) / 2, maxCount - nodes.Count);
                AddNodes(nodes, collapsedGraph.GetBorderNodes(collapsedNode, BorderNodeType.Incoming, GraphElementType.Root, incomingCount, filter, nodes));

                int remaining = maxCount - nodes.Count;
                if (remaining > 0)
                {
                    GraphElementType otherTypes = GraphElementType.Root | GraphElementType.RootPath | GraphElementType.Held | GraphElementType.Reachable | GraphElementType.Referrer;
                    outgoingCount = Math.Min((remaining + 1) / 2, maxCount - nodes.Count);
                    AddNodes(nodes, collapsedGraph.GetBorderNodes(collapsedNode, BorderNodeType.Outgoing, otherTypes, outgoingCount, filter, null));
                    incomingCount = Math.Min((remaining + 1) / 2, maxCount - nodes.Count);
                    AddNodes(nodes, collapsedGraph.GetBorderNodes(collapsedNode, BorderNodeType.Incoming, otherTypes, incomingCount, filter, nodes));

                    remaining = maxCount - nodes.Count;
                    if (remaining > 0)
                    {
                        AddNodes(nodes, collapsedGraph.GetBorderNodes(collapsedNode, BorderNodeType.Outgoing, otherTypes, remaining, filter, null));
                        remaining = maxCount - nodes.Count;
                        AddNodes(nodes, collapsedGraph.GetBorderNodes(collapsedNode, BorderNodeType.Incoming, otherTypes, remaining, filter, nodes));
                    }
                }
                ExpandNodes(nodes, select);
            }
            finally
            {
                EndOperation();
            }
        }

        /// <summary>
        /// Picks members of a root group whose root type matches, or any type for RootType.Any. For
        /// GC handles the weak flag must also match. It stops once maxCount nodes are taken. A
        /// maxCount of zero or less returns before any operation begins.
        /// </summary>
        internal void ExpandRootNodes(GraphItem item, RootType rootType, bool isWeak, int maxCount, bool select)
        {
            if (maxCount <= 0)
                return;

            this.BeginOperation(true);
            try
            {
                HashCollection<GraphNode<CC>> nodes = new HashCollection<GraphNode<CC>>();
                RootCollapsedGraphNode<CC> rootGroup = (RootCollapsedGraphNode<CC>)((IGraphElement)item).GetData();
                foreach (SingleGraphNode<CC> singleNode in rootGroup.Nodes)
                {
                    RootGraphNode<CC> rootNode = (RootGraphNode<CC>)(object)singleNode;
                    if (rootType == RootType.Any || rootType == rootNode.Root.RootType)
                    {
                        if (rootType != RootType.GCHandle || rootNode.Root.IsWeak == isWeak)
                        {
                            nodes.Add(rootNode);
                            if (nodes.Count >= maxCount)
                                break;
                        }
                    }
                }
                ExpandNodes(nodes, select);
            }
            finally
            {
                EndOperation();
            }
        }

        /// <summary>
        /// A null source is treated as empty, since GetBorderNodes results are passed straight in.
        /// </summary>
        private void AddNodes<T>(ICollection<T> target, ICollection<T> source)
        {
            if (source != null)
            {
                foreach (T item in source)
                    target.Add(item);
            }
        }

        /// <summary>
        /// Wraps the nodes as the only group, so every expansion goes through ExpandNodeGroups.
        /// </summary>
        public void ExpandNodes(ICollection<GraphNode<CC>> nodes, bool select)
        {
            ICollection<GraphNode<CC>>[] nodeGroups = new ICollection<GraphNode<CC>>[1];
            nodeGroups[0] = nodes;
            ExpandNodeGroups(nodeGroups, select);
        }

        /// <summary>
        /// Runs only if any pending operation could be cancelled; otherwise nothing starts and
        /// BeginOperation is not called. Expansion works on a clone, so the live collapsedGraph
        /// stays untouched while the worker runs. The callback merges the clone back.
        /// </summary>
        public void ExpandNodeGroups(ICollection<ICollection<GraphNode<CC>>> nodeGroups, bool select)
        {
            if (CancelPendingOperation())
            {
                this.BeginOperation(true);
                CollapsedRootGraph<CC> expandedGraph = collapsedGraph.Clone(true);
                this.StartOperation<GraphChanges<CC>>(
                    new OperationInfo("Expanding nodes", true),
                    false,
                    new AsyncWorkerMethodInvoker<GraphChanges<CC>>(worker =>
                    {
                        GraphChanges<CC> changes = expandedGraph.ExpandNodes(nodeGroups, select, worker);
                        UpdateGraphCache(expandedGraph, worker);
                        return changes;
                    }),
                    new GaltaVan.Threading.AsyncCallback<GraphChanges<CC>>(operation => OnNodesExpanded(operation, expandedGraph, nodeGroups)));
            }
        }

        /// <summary>
        /// Starts the layout and expand timers. A result is merged into collapsedGraph and recorded
        /// for undo. Each requested node is mapped to its counterpart in the merged graph, and the
        /// first one found becomes the origin for the change animation. EndOperation runs whether
        /// or not there was a result, and the stopwatch is disposed in finally.
        /// </summary>
        private void OnNodesExpanded(AsyncOp<GraphChanges<CC>> operation, CollapsedRootGraph<CC> expandedGraph, ICollection<ICollection<GraphNode<CC>>> nodeGroups)
        {
            GraphCanvas.ActiveLayoutStopwatch = GraphCanvas.LayoutStopwatch.Start();
            GraphCanvas.IsTimingLayout = true;
            StopwatchEx.ActiveStopwatch activeStopwatch = expandStopwatch.Start();
            try
            {
                if (operation.HasResult)
                {
                    GraphChanges<CC> expandChanges = operation.Result;
                    GraphChanges<CC> changes = collapsedGraph.MergeClone(expandedGraph, expandChanges);
                    undoHistory.Add(new RevertableGraphChanges<CC>(changes));

                    GraphNode<CC> originNode = null;
                    List<GraphNode<CC>> expandedNodes = new List<GraphNode<CC>>();
                    foreach (ICollection<GraphNode<CC>> nodeGroup in nodeGroups)
                    {
                        foreach (GraphNode<CC> node in nodeGroup)
                        {
                            GraphNode<CC> matchingNode = collapsedGraph.GetMatchingNode(node);
                            if (matchingNode != null)
                            {
                                if (originNode == null)
                                    originNode = matchingNode;
                                expandedNodes.Add(matchingNode);
                            }
                        }
                    }
                    ApplyGraphChanges(changes, expandedNodes, originNode, true);
                }
                EndOperation();
                OnOperationFinished(operation);
            }
            finally
            {
                activeStopwatch.Dispose();
            }
        }

        /// <summary>
        /// For each visible node, edge data is requested for every outgoing edge and the value is
        /// discarded, so the graph computes and keeps it before drawing needs it. Cancellation is
        /// checked once per visible node. Progress advances once per node, so it reaches
        /// AllNodesCount. A null worker runs without progress or cancellation.
        /// </summary>
        private void UpdateGraphCache(CollapsedRootGraph<CC> graph, AsyncWorkerBase worker)
        {
            ProgressTracker pt = (worker != null) ? worker.ProgressTracker : null;

            StopwatchEx.ActiveStopwatch ast = cacheInitStopwatch.Start();
            try
            {
                if (pt != null)
                {
                    pt.StartWork("Updating graph cache", ProgressType.Definite, true);
                    pt.ExpectedTotalProgress = graph.AllNodesCount;
                }

                foreach (GraphNode<CC> node in graph.AllNodes)
                {
                    if (IsNodeVisible(node))
                    {
                        if (worker != null)
                            worker.CheckCancelled();
                        ICollection<GraphNode<CC>> referencedNodes = ((RootGraphBase<CC>)graph).GetReferenceNodes(node);
                        foreach (GraphNode<CC> referencedNode in referencedNodes)
                        {
                            GraphEdgeKey<CC> edgeKey = new GraphEdgeKey<CC>(node, referencedNode);
                            ((RootGraphBase<CC>)graph).GetEdgeData(edgeKey);
                        }
                    }

                    if (pt != null)
                    {
                        pt.IncreaseProgress();
                    }
                }
            }
            finally
            {
                ast.Dispose();
            }
        }

        /// <summary>
        /// The from-side and to-side nodes become two separate groups of one expansion.
        /// </summary>
        public void ExpandEdgeNodes(GraphEdgeItem edgeItem, IList<GraphNode<CC>> fromNodes, IList<GraphNode<CC>> toNodes, bool select)
        {
            ICollection<GraphNode<CC>>[] nodeGroups = new ICollection<GraphNode<CC>>[2];
            nodeGroups[0] = fromNodes;
            nodeGroups[1] = toNodes;
            ExpandNodeGroups(nodeGroups, select);
        }

        /// <summary>
        /// True if at least one overlay reports itself active; false with no overlays.
        /// </summary>
        public bool HasActiveOverlay
        {
            get
            {
                foreach (GraphOverlay overlay in overlays)
                {
                    if (overlay.IsActive)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Pops the change first and then applies it through ApplyUndo, which only proceeds if
        /// pending work can be cancelled.
        /// </summary>
        public void Undo()
        {
            RevertableGraphChanges<CC> undoChanges = undoHistory.PopUndo();
            ApplyUndo(undoChanges);
        }

        public bool CanUndo
        {
            get { return undoHistory.CanUndo; }
        }

        public void Redo()
        {
            RevertableGraphChanges<CC> redoChanges = undoHistory.PopRedo();
            ApplyRedo(redoChanges);
        }

        public bool CanRedo
        {
            get { return undoHistory.CanRedo; }
        }

        /// <summary>
        /// Reverts the change on collapsedGraph and applies the resulting changes with animation,
        /// without an origin node.
        /// </summary>
        private void ApplyUndo(RevertableGraphChanges<CC> changes)
        {
            if (CancelPendingOperation())
            {
                GraphChanges<CC> graphChanges = collapsedGraph.UndoChanges(changes);
                ApplyGraphChanges(graphChanges, null, null, true);
            }
        }

        /// <summary>
        /// Re-applies a reverted change on collapsedGraph, like ApplyUndo in reverse.
        /// </summary>
        private void ApplyRedo(RevertableGraphChanges<CC> changes)
        {
            if (CancelPendingOperation())
            {
                GraphChanges<CC> graphChanges = collapsedGraph.RedoChanges(changes);
                ApplyGraphChanges(graphChanges, null, null, true);
            }
        }

        /// <summary>
        /// Unions the bounds of the items of pinned and hidden nodes, starting from an empty
        /// rectangle. With a layout, its planned bounds are used, and an item missing from it adds
        /// an empty rectangle; without one, current item bounds are used. Nodes without items are
        /// skipped, and with none the result stays empty.
        /// </summary>
        public override RectangleD GetContentBounds(IItemLayout layout)
        {
            RectangleD bounds = RectangleD.Empty;
            foreach (GraphNode<CC> node in pinnedNodes)
            {
                GraphItem item = FindItemForNode(node);
                if (item != null)
                {
                    if (layout != null)
                    {
                        RectangleD? itemBounds = layout.GetBounds(item);
                        bounds.Union(itemBounds ?? RectangleD.Empty);
                    }
                    else
                    {
                        bounds.Union(item.GetBounds());
                    }
                }
            }
            foreach (GraphNode<CC> node in hiddenNodes)
            {
                GraphItem item = FindItemForNode(node);
                if (item != null)
                {
                    if (layout != null)
                    {
                        RectangleD? itemBounds = layout.GetBounds(item);
                        bounds.Union(itemBounds ?? RectangleD.Empty);
                    }
                    else
                    {
                        bounds.Union(item.GetBounds());
                    }
                }
            }
            return bounds;
        }

        /// <summary>
        /// Adds the node itself, its referenced nodes and its referrers from the collapsed graph
        /// into the shared collection.
        /// </summary>
        private void CollectNeighbourNodes(GraphNode<CC> graphNode, HashCollection<GraphNode<CC>> nodes)
        {
            nodes.Add(graphNode);

            ICollection<GraphNode<CC>> referencedNodes = ((RootGraphBase<CC>)collapsedGraph).GetReferenceNodes(graphNode);
            foreach (GraphNode<CC> referencedNode in referencedNodes)
            {
                nodes.Add(referencedNode);
            }

            ICollection<GraphNode<CC>> referringNodes = ((RootGraphBase<CC>)collapsedGraph).GetReferrerNodes(graphNode);
            foreach (GraphNode<CC> referringNode in referringNodes)
            {
                nodes.Add(referringNode);
            }
        }

        /// <summary>
        /// Builds the style in layers. The node style comes first, then a pinned outline, or a
        /// hidden outline if not pinned. Overlays go from last to first, then style layers from
        /// last to first. Any step returning null keeps the previous style. Shared styles are
        /// copied before an outline is set. Non-node items get null.
        /// </summary>
        public ItemStyle GetItemStyle(GraphItem item)
        {
            GraphNode<CC> node = ((IGraphElement)item).GetData() as GraphNode<CC>;
            if (node == null)
                return null;

            ItemStyle style = CreateNodeStyle(node);
            if (this.IsPinned(node))
            {
                style = style.IsShared() ? new ItemStyle(style) : style;
                style.SetOutline(new LineStyle(base.PinnedBorderColor, base.PinnedBorderWidth));
            }
            else if (IsHidden(node))
            {
                style = style.IsShared() ? new ItemStyle(style) : style;
                style.SetOutline(new LineStyle(base.HiddenBorderColor, base.HiddenBorderWidth));
            }

            for (int overlayIndex = overlays.Count - 1; overlayIndex >= 0; overlayIndex--)
            {
                style = overlays[overlayIndex].GetItemStyle(item, style) ?? style;
            }

            IList<GraphLayer> layers = base.Canvas.GetLayers();
            for (int layerIndex = layers.Count - 1; layerIndex >= 0; layerIndex--)
            {
                IGraphStyleLayer styleLayer = layers[layerIndex] as IGraphStyleLayer;
                if (styleLayer != null)
                    style = styleLayer.GetItemStyle(item, style) ?? style;
            }
            return style;
        }

        /// <summary>
        /// The cast throws if the item carries no graph node.
        /// </summary>
        public FormattedText GetItemText(GraphItem item, TextContext context)
        {
            GraphNode<CC> node = (GraphNode<CC>)((IGraphElement)item).GetData();
            return CreateFormattedText(node, context);
        }

        /// <summary>
        /// Item nodes and one-member combined nodes use node text, root groups use group root text,
        /// larger groups use group text, and single roots use GetRootText; any other node kind
        /// throws. Tooltips wrap the name in bold rich text, then add root-path and type lines,
        /// omitting the type lines for the root item node.
        /// </summary>
        private FormattedText CreateFormattedText(GraphNode<CC> node, TextContext context)
        {
            string text = "";

            ItemGraphNode<CC> itemNode = node as ItemGraphNode<CC>;
            if (itemNode != null)
            {
                text = this.GetNodeText(itemNode, context);
            }
            else
            {
                CombinedGraphNode<CC> combinedNode = node as CombinedGraphNode<CC>;
                if (combinedNode != null)
                {
                    if (combinedNode.IsRootNode)
                    {
                        text = this.GetRootGroupText((RootCollapsedGraphNode<CC>)(object)combinedNode, context);
                    }
                    else if (combinedNode.NodesCount == 1)
                    {
                        text = this.GetNodeText(combinedNode, context);
                    }
                    else
                    {
                        text = GetGroupText(combinedNode, context);
                    }
                }
                else
                {
                    RootGraphNode<CC> rootNode = node as RootGraphNode<CC>;
                    if (rootNode != null)
                    {
                        text = GetRootText(rootNode, context);
                    }
                    else
                    {
                        throw new NotSupportedException("Unexpected node Data" + node);
                    }
                }
            }

            if (context == TextContext.ToolTip)
            {
                RichTextBuilder textBuilder = new RichTextBuilder(TextFormat.Rich);
                textBuilder.AppendMarkup("<b>");
                textBuilder.AppendText(text);
                textBuilder.AppendMarkup("</b>");

                // The shortest-path line takes precedence; the non-shortest line shows only when
                // the node counts at the graph's current collapsed level.
                if (node.IsShortestRootPathNode && node != rootItemNode)
                {
                    textBuilder.AppendText("\r\nShortest root path");
                }
                else if (node.IsNonShortestRootPathNodeAtLevel(collapsedGraph.CollapsedLevel))
                {
                    textBuilder.AppendText(string.Format(CultureSettings.Culture, "\r\nNon-shortest root path, level {0}", node.NonShortestRootPathLevel));
                }

                if (node != rootItemNode)
                {
                    if ((node.NodeType & GraphElementType.Held) != 0)
                    {
                        textBuilder.AppendText("\r\nHeld");
                    }

                    if ((node.NodeType & GraphElementType.Reachable) != 0)
                    {
                        textBuilder.AppendText("\r\nReachable");
                    }

                    // Root-path nodes skip the Referrer line even when the flag is set.
                    if (!node.IsRootPathNode && (node.NodeType & GraphElementType.Referrer) != 0)
                    {
                        textBuilder.AppendText("\r\nReferrer");
                    }
                }

                return new FormattedText(textBuilder.ToString(), TextFormat.Rich);
            }
            return FormattedText.FromPlain(text);
        }

        /// <summary>
        /// A null item gives null; an item whose data is not a graph node passes null on to
        /// GetNodeCaption.
        /// </summary>
        public ItemCaption GetItemCaption(GraphItem item)
        {
            if (item == null)
                return null;
            return GetNodeCaption(((IGraphElement)item).GetData() as GraphNode<CC>);
        }

        /// <summary>
        /// Roots use root or root-group captions. Non-roots use item captions for item nodes and
        /// one-member combined nodes. Larger groups and other kinds get null.
        /// </summary>
        public ItemCaption GetNodeCaption(GraphNode<CC> node)
        {
            if (node.IsRootNode)
            {
                RootGraphNode<CC> rootNode = node as RootGraphNode<CC>;
                if (rootNode != null)
                    return CreateRootCaption(rootNode);
                RootCollapsedGraphNode<CC> rootGroup = node as RootCollapsedGraphNode<CC>;
                if (rootGroup != null)
                    return this.CreateRootGroupCaption(rootGroup);
            }
            else
            {
                ItemGraphNode<CC> itemNode = node as ItemGraphNode<CC>;
                if (itemNode != null)
                    return CreateItemCaption(itemNode);
                CombinedGraphNode<CC> combinedNode = node as CombinedGraphNode<CC>;
                if (combinedNode != null && combinedNode.NodesCount == 1)
                    return CreateItemCaption(combinedNode);
            }
            return null;
        }

        /// <summary>
        /// Uses the same layering as GetItemStyle: the computed edge style, then overlays from last
        /// to first, then style layers from last to first, each step returning null to keep the
        /// previous style.
        /// </summary>
        public EdgeStyle GetEdgeStyle(GraphEdgeItem edgeItem)
        {
            GraphItem fromItem = edgeItem.GetFrom();
            GraphItem toItem = edgeItem.GetTo();
            EdgeStyle style = this.CreateEdgeStyle(fromItem, toItem, (GraphEdgeData<CC>)((IGraphElement)edgeItem).GetData());

            for (int overlayIndex = overlays.Count - 1; overlayIndex >= 0; overlayIndex--)
            {
                style = overlays[overlayIndex].GetEdgeStyle(edgeItem, style) ?? style;
            }

            IList<GraphLayer> layers = base.Canvas.GetLayers();
            for (int layerIndex = layers.Count - 1; layerIndex >= 0; layerIndex--)
            {
                IGraphStyleLayer styleLayer = layers[layerIndex] as IGraphStyleLayer;
                if (styleLayer != null)
                    style = styleLayer.GetEdgeStyle(edgeItem, style) ?? style;
            }
            return style;
        }

        public ItemCaption GetEdgeCaption(GraphEdgeItem edgeItem)
        {
            return CreateEdgeCaption(
                ((IGraphElement)edgeItem.GetFrom()).GetData() as GraphNode<CC>,
                ((IGraphElement)edgeItem.GetTo()).GetData() as GraphNode<CC>);
        }

        /// <summary>
        /// Returns one fixed look for every selection kind, built anew on each call.
        /// </summary>
        SelectionStyle IGraphHost.GetSelectionStyle(SelectionKind kind)
        {
            SelectionStyle style = new SelectionStyle();
            style.SetFill(new FillStyle(Color.LightCyan));
            style.SetBorder(new LineStyle(Color.LightBlue));
            return style;
        }

        public event EventHandler Reset;

        /// <summary>
        /// Runs only after pending work is cancelled and a collapsed graph exists. Navigation and
        /// undo history are cleared together with the collapsed state. Items are then rebuilt and a
        /// layout is requested.
        /// </summary>
        public void ResetCollapsed()
        {
            if (CancelPendingOperation() && collapsedGraph != null)
            {
                ClearNavigation();
                undoHistory.Clear();
                collapsedGraph.ResetCollapsedNodes();

                ItemChanges changes = new ItemChanges();
                RebuildItems(false, null, changes);
                base.SetChanges(GraphChangeFlags.Layout, changes, null);
            }
        }

        protected virtual void OnReset()
        {
            if (Reset != null)
                Reset(this, EventArgs.Empty);
        }

        private void OnUndo(object sender, ProcessUICommandEventArgs e)
        {
            Undo();
        }

        private void UpdateUndo(object sender, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = CanUndo;
        }

        private void OnRedo(object sender, ProcessUICommandEventArgs e)
        {
            Redo();
        }

        private void UpdateRedo(object sender, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = CanRedo;
        }

        private void OnResetCollapsed(object sender, ProcessUICommandEventArgs e)
        {
            ResetCollapsed();
        }

        /// <summary>
        /// Always enabled, even before a graph exists; ResetCollapsed itself checks for a collapsed
        /// graph.
        /// </summary>
        private static void EnableResetCollapsed(object sender, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = true;
        }

        /// <summary>
        /// Requests a layout pass with no item changes, so only positions are recomputed.
        /// </summary>
        private void OnRelayout(object sender, ProcessUICommandEventArgs e)
        {
            base.SetChanges(GraphChangeFlags.Layout, null, null);
        }

        private static void EnableRelayout(object sender, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = true;
        }

        private void OnShowAll(object sender, ProcessUICommandEventArgs e)
        {
            ShowAllNodes();
        }

        private void OnStopOrResume(object sender, ProcessUICommandEventArgs e)
        {
            StopOrResume();
        }

        private void UpdateStopOrResume(object sender, UpdateUICommandEventArgs e)
        {
            UpdateStopCommand(e.CommandUpdater);
        }

        /// <summary>
        /// Each level command collapses to a fixed level; 0 is shown as "None".
        /// </summary>
        private void OnShowLevelNone(object sender, ProcessUICommandEventArgs e)
        {
            CollapseToLevel(0);
        }

        private void UpdateShowLevelNone(object sender, UpdateUICommandEventArgs e)
        {
            UpdateLevelCommand(e.CommandUpdater, 0);
        }

        private void OnShowLevel1(object sender, ProcessUICommandEventArgs e)
        {
            CollapseToLevel(1);
        }

        private void UpdateShowLevel1(object sender, UpdateUICommandEventArgs e)
        {
            UpdateLevelCommand(e.CommandUpdater, 1);
        }

        private void OnShowLevel2(object sender, ProcessUICommandEventArgs e)
        {
            CollapseToLevel(2);
        }

        private void UpdateShowLevel2(object sender, UpdateUICommandEventArgs e)
        {
            UpdateLevelCommand(e.CommandUpdater, 2);
        }

        private void OnShowLevel3(object sender, ProcessUICommandEventArgs e)
        {
            CollapseToLevel(3);
        }

        private void UpdateShowLevel3(object sender, UpdateUICommandEventArgs e)
        {
            UpdateLevelCommand(e.CommandUpdater, 3);
        }

        private void OnShowLevel4(object sender, ProcessUICommandEventArgs e)
        {
            CollapseToLevel(4);
        }

        private void UpdateShowLevel4(object sender, UpdateUICommandEventArgs e)
        {
            UpdateLevelCommand(e.CommandUpdater, 4);
        }

        private void OnShowLevel5(object sender, ProcessUICommandEventArgs e)
        {
            CollapseToLevel(5);
        }

        private void UpdateShowLevel5(object sender, UpdateUICommandEventArgs e)
        {
            UpdateLevelCommand(e.CommandUpdater, 5);
        }

        /// <summary>
        /// int.MaxValue means no level limit and is labelled "Max" by UpdateLevelCommand.
        /// </summary>
        private void OnShowLevelMax(object sender, ProcessUICommandEventArgs e)
        {
            CollapseToLevel(Int32.MaxValue);
        }

        private void UpdateShowLevelMax(object sender, UpdateUICommandEventArgs e)
        {
            UpdateLevelCommand(e.CommandUpdater, Int32.MaxValue);
        }

        private void OnShowHeld(object sender, ProcessUICommandEventArgs e)
        {
            ToggleVisibleElement(GraphElementType.Held);
        }

        /// <summary>
        /// Marks the update as handled so no other binding overrides the checked state of the Held
        /// toggle.
        /// </summary>
        private void UpdateShowHeld(object sender, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = true;
            e.CommandUpdater.Checked = (visibleElements & GraphElementType.Held) != 0;
            e.Handled = true;
        }

        private void OnShowReachable(object sender, ProcessUICommandEventArgs e)
        {
            ToggleVisibleElement(GraphElementType.Reachable);
        }

        private void UpdateShowReachable(object sender, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = true;
            e.CommandUpdater.Checked = (visibleElements & GraphElementType.Reachable) != 0;
            e.Handled = true;
        }

        private void OnShowReferrers(object sender, ProcessUICommandEventArgs e)
        {
            ToggleVisibleElement(GraphElementType.Referrer);
        }

        private void UpdateShowReferrers(object sender, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = true;
            e.CommandUpdater.Checked = (visibleElements & GraphElementType.Referrer) != 0;
            e.Handled = true;
        }

        /// <summary>
        /// Refreshes the view's current sub-root with no node or group mask.
        /// </summary>
        private void OnRefreshSubRoot(object sender, ProcessUICommandEventArgs e)
        {
            this.View.RefreshSubRoot(this.View.CurrentSubRoot, null, null);
        }

        /// <summary>
        /// Only enables; if refreshing is not possible, the updater is left unchanged.
        /// </summary>
        private void UpdateRefreshSubRoot(object sender, UpdateUICommandEventArgs e)
        {
            if (this.View.CanRefreshSubRoot)
            {
                e.CommandUpdater.enable();
            }
        }

        private void OnExpandCollapsed(object sender, ProcessUICommandEventArgs e)
        {
            ExpandNodes(CollectCollapsedNodes(), true);
        }

        /// <summary>
        /// Enabled only while some node of the current sub-root is collapsed.
        /// </summary>
        private void UpdateExpandCollapsed(object sender, UpdateUICommandEventArgs e)
        {
            if (HasCollapsedNodes())
            {
                e.CommandUpdater.enable();
            }
        }

        private void UpdateHorizontalLayout(object sender, UpdateUICommandEventArgs e)
        {
            UpdateDirectionCommand(e.CommandUpdater, LayoutDirection.Horizontal);
            e.Handled = true;
        }

        private void UpdateVerticalLayout(object sender, UpdateUICommandEventArgs e)
        {
            UpdateDirectionCommand(e.CommandUpdater, LayoutDirection.Vertical);
            e.Handled = true;
        }

        /// <summary>
        /// Only item-style command states carry a zoom selection; other states are left unhandled.
        /// </summary>
        private void OnZoom(object sender, ProcessUICommandEventArgs e)
        {
            ItemsCommandState state = e.CommandState as ItemsCommandState;
            if (state != null)
            {
                this.ApplyZoom(state);
                e.Handled = true;
            }
        }

        private void UpdateZoom(object sender, UpdateUICommandEventArgs e)
        {
            ItemsCommandUpdater updater = e.CommandUpdater as ItemsCommandUpdater;
            if (updater != null)
            {
                UpdateZoomCommand(updater);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Copies the canvas to the clipboard with the same argument as OnCopyAll.
        /// </summary>
        private void OnCopy(object sender, ProcessUICommandEventArgs e)
        {
            base.Canvas.CopyToClipboard(false);
            e.Handled = true;
        }

        private void OnCopyAll(object sender, ProcessUICommandEventArgs e)
        {
            base.Canvas.CopyToClipboard(false);
            e.Handled = true;
        }

        /// <summary>
        /// Orders items by the left edge of their current bounds.
        /// </summary>
        private static int CompareLeft(GraphItem x, GraphItem y)
        {
            RectangleD xBounds = x.GetBounds();
            double left = xBounds.Left;
            return left.CompareTo(y.GetBounds().Left);
        }

        private static ItemGroup CreateGroup(List<GraphItem> items)
        {
            return new ItemGroup(items);
        }

        /// <summary>
        /// Key pairing a root referrer with a presenter key; equal only when both parts are equal.
        /// The hash adds both hashes, which wraps on overflow in the default unchecked context.
        /// </summary>
        private struct RootReferrerKey
        {
            private readonly RootReferrer referrer;
            private readonly CC key;

            internal RootReferrerKey(RootReferrer referrer, CC key)
            {
                this.referrer = referrer;
                this.key = key;
            }

            public bool Equals(RootReferrerKey other)
            {
                return this.referrer.Equals(other.referrer) && key.Equals(other.key);
            }

            public override bool Equals(object obj)
            {
                return obj is RootReferrerKey && Equals((RootReferrerKey)obj);
            }

            public override int GetHashCode()
            {
                return referrer.GetHashCode() + key.GetHashCode();
            }
        }

        /// <summary>
        /// Holds layout data for one graph change: node bounds and edge points by key, plus the
        /// node and edge keys whose layout was reused.
        /// </summary>
        private sealed class LayoutCache
        {
            private readonly Dictionary<GraphNode<CC>, RectangleD> nodeBounds;
            private readonly Dictionary<GraphEdgeKey<CC>, PointD[]> edgePoints;
            private readonly HashCollection<GraphNode<CC>> nodes;
            private readonly HashCollection<GraphEdgeKey<CC>> edgeKeys;
            private readonly GraphPresenter<CC> presenter;
            private readonly GraphChanges<CC> changes;
            private readonly ItemChanges itemChanges;

            internal LayoutCache(GraphPresenter<CC> presenter, GraphChanges<CC> changes, ItemChanges itemChanges)
            {
                nodeBounds = new Dictionary<GraphNode<CC>, RectangleD>();
                this.edgePoints = new Dictionary<GraphEdgeKey<CC>, PointD[]>();
                nodes = new HashCollection<GraphNode<CC>>();
                edgeKeys = new HashCollection<GraphEdgeKey<CC>>();
                this.presenter = presenter;
                this.changes = changes;
                this.itemChanges = itemChanges;
            }

            /// <summary>
            /// An existing edge item gives its current points. Otherwise, for an edge extracted by
            /// the current change, the points of the edge between the two origin nodes are reused.
            /// An existing origin edge item is used first, then stored origin points. An edge whose
            /// ends share an origin, or with no change set, gets null and is routed afresh.
            /// </summary>
            internal PointD[] GetEdgePoints(GraphEdge<CC> edge)
            {
                GraphEdgeKey<CC> edgeKey = new GraphEdgeKey<CC>(edge);
                GraphEdgeItem edgeItem = presenter.FindEdgeItemByKey(edgeKey);
                if (edgeItem != null)
                {
                    return edgeItem.GetPoints();
                }

                if (changes != null)
                {
                    GraphNode<CC> fromOrigin = changes.GetExtractedNodeOrigin(edge.FromNode) ?? edge.FromNode;
                    GraphNode<CC> toOrigin = changes.GetExtractedNodeOrigin(edge.ToNode) ?? edge.ToNode;
                    if (fromOrigin == toOrigin || fromOrigin == null || toOrigin == null)
                    {
                        return null;
                    }

                    GraphEdgeKey<CC> originKey = new GraphEdgeKey<CC>(fromOrigin, toOrigin);
                    edgeItem = presenter.FindEdgeItemByKey(originKey);
                    PointD[] points = null;
                    if (edgeItem != null)
                    {
                        edgeKeys.Add(edgeKey);
                        points = edgeItem.GetPoints();
                        return points;
                    }

                    if (this.edgePoints.TryGetValue(originKey, out points))
                    {
                        edgeKeys.Add(edgeKey);
                        edgeKeys.Add(originKey);
                    }
                    return points;
                }
                return null;
            }

            internal ICollection<GraphEdgeKey<CC>> EdgeKeys
            {
                get { return edgeKeys; }
            }

            internal ICollection<GraphNode<CC>> Nodes
            {
                get { return nodes; }
            }

            /// <summary>
            /// Dictionary.Add throws if the node already has bounds, so each node is recorded once
            /// per cache.
            /// </summary>
            internal void AddNodeBounds(GraphNode<CC> node, RectangleD bounds)
            {
                nodeBounds.Add(node, bounds);
            }

            /// <summary>
            /// Also throws on a duplicate edge key.
            /// </summary>
            internal void AddEdgePoints(GraphEdgeKey<CC> edgeKey, PointD[] points)
            {
                this.edgePoints.Add(edgeKey, points);
            }
        }

        /// <summary>
        /// Zoom fraction shown in the zoom list; equality by fraction lets it match canvas zoom
        /// values.
        /// </summary>
        private sealed class ZoomLevel
        {
            private readonly double fraction;

            internal ZoomLevel(double fraction)
            {
                this.fraction = fraction;
            }

            /// <summary>
            /// Removes percent signs and spaces, then parses with the current culture. Only values
            /// above 0 and up to 100 are accepted. For example, "75 %" gives 0.75, while "0", "150"
            /// or non-numeric text gives null.
            /// </summary>
            internal static ZoomLevel Parse(string text)
            {
                if (text != null)
                {
                    string trimmedText = text.Replace("%", "");
                    trimmedText = trimmedText.Trim();
                    double percent;
                    if (double.TryParse(trimmedText, out percent) && percent > 0d && percent <= 100d)
                    {
                        return new ZoomLevel(percent / 100d);
                    }
                }
                return null;
            }

            internal double Fraction
            {
                get { return fraction; }
            }

            /// <summary>
            /// Shows the fraction as a whole-number percentage, for example 0.75 as "75%".
            /// </summary>
            public override string ToString()
            {
                return (fraction * 100d).ToString("N0") + "%";
            }

            /// <summary>
            /// Exact double comparison, so only identical fractions match.
            /// </summary>
            public override bool Equals(object obj)
            {
                ZoomLevel other = obj as ZoomLevel;
                return other != null && other.fraction == fraction;
            }

            public override int GetHashCode()
            {
                return fraction.GetHashCode();
            }
        }
    }
}
