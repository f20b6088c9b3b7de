/*
 * Turns the shortest root paths of one selected instance into a list of path view items. The root
 * graph is not computed here: RetrieveShortestRootPathsGraphAsync gives the base class a pending
 * task, and a later AssignRootGraph call completes it once a graph for the matching origin
 * instance arrives. When view items are built, each path step first gets type and instance texts
 * at once; texts that name the referencing field are computed in a background read operation and
 * written into the same view items afterwards. A new entry or a new graph request cancels that
 * background work. A node comparer and RootPathKey let paths be compared by their sequence of
 * types and by root kind instead of by exact instance.
 */
namespace GaltaVan.NetMemProfiler.Presenters
{
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using GaltaVan.Diagnostics;
    using GaltaVan.Metadata.Managed;
    using GaltaVan.NetMemProfiler.ViewModels;
    using GaltaVan.NetMemProfiler.Visualization;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.Graph;
    using GaltaVan.Profiler.Memory.Presenters;
    using GaltaVan.Profiler.Presenters;
    using GaltaVan.Threading;

    #endregion

    internal class InstanceRootGraphListPresenter : RootGraphListPresenter<TypeInstanceId>
    {
        /// <summary>
        /// Built lazily in GetRootPathViewItems over the current collapsed graph and dropped by
        /// ClearHelper whenever a new root graph is requested, so it is not reused with a later
        /// graph.
        /// </summary>
        private InstanceGraphPresenterHelper m_helper;
        /// <summary>
        /// Non-null only while a root graph request waits for AssignRootGraph;
        /// IsWaitingForRootGraph reports exactly this.
        /// </summary>
        private TaskCompletionSource<RootGraph<TypeInstanceId>> retrieveRootGraphCompletionSource;

        internal InstanceRootGraphListPresenter(ProfilerMainPresenter mainPresenter,
            RootGraphListViewModel<TypeInstanceId> viewModel)
            :base(mainPresenter, viewModel)
        {
            InitCommandBindings(viewModel);
        }

        private void InitCommandBindings(RootGraphListViewModel<TypeInstanceId> viewModel)
        {
            // Activating a path item in the view routes to HandleShowDetails with that item.
            viewModel.ActivatedCommand = new DevExpress.Mvvm.DelegateCommand<RootGraphPathViewItem<TypeInstanceId>>(this.HandleShowDetails);
        }

        private void NavigateLeft(RootGraphPathViewItem<TypeInstanceId> item)
        {
        }

        private void NavigateRight(RootGraphPathViewItem<TypeInstanceId> item)
        {
        }


        /// <summary>
        /// Null selections are ignored. A single-instance node opens that instance's details; a
        /// collapsed node instead opens a filter over the instances it stands for.
        /// </summary>
        private void HandleShowDetails(RootGraphPathViewItem<TypeInstanceId> selectedItem)
        {
            if (selectedItem != null)
            {
                GraphNode<TypeInstanceId> node = selectedItem.Node;
                if (node is ItemGraphNode<TypeInstanceId> itemNode)
                    MainPresenter.ShowTypeInstanceDetails(itemNode.ItemId, true, true);
                else if (node is InstanceCollapsedGraphNode collapsedInstanceNode)
                {
                    var instances = new List<TypeInstanceId>();
                    foreach (var nodeId in collapsedInstanceNode.Nodes)
                    {
                        // Member nodes that are not item nodes are skipped, so the instance count
                        // in the filter text can be lower than the number of collapsed members.
                        if (CollapsedRootGraph.GetNode(nodeId) is ItemGraphNode<TypeInstanceId> childNode)
                        {
                            instances.Add(childNode.ItemId);
                        }
                    }

                    // The count uses N0 grouping, so 1234 members give "1,234 instances in root
                    // path of instance ..." under a culture with comma grouping.
                    string filterText =
                        string.Format(ProfilerCultureInfo.CurrentCulture, "{0:N0} instances in root path of instance {1}", instances.Count, OriginItem);
                    var filterDefinition = new InstanceSetFilterDefinition(instances, filterText, PrimarySnapshot);
                    MainPresenter.ShowFilterDetails(filterDefinition, true, true);
                }
            }
        }

        protected override void UpdateEntry(MergedRootGraphPath<TypeInstanceId> entry)
        {
            // Cancels any field-text operation first so texts computed for the previous entry are
            // not written into its view items.
            CancelAsyncOps();
            base.UpdateEntry(entry);
        }

        protected void ClearHelper()
        {
            this.m_helper = null;
        }

        /// <summary>
        /// Resets the helper, since it was built for the old graph, and hands out a task that only
        /// AssignRootGraph completes.
        /// </summary>
        protected override Task<RootGraph<TypeInstanceId>> RetrieveShortestRootPathsGraphAsync(OpInfoToken opInfo)
        {
            CancelAsyncOps();
            ClearHelper();
            // The previous request is detached and cancelled so its awaiters do not wait forever
            // and a late AssignRootGraph cannot complete it.
            var prevRootTask = retrieveRootGraphCompletionSource;
            retrieveRootGraphCompletionSource = null;

            if (prevRootTask != null)
                prevRootTask.TrySetCanceled();

            // With no origin instance there is nothing to wait for; the base class gets an already
            // completed task with a null graph.
            if (OriginItem == TypeInstanceId.Empty)
            {
                return Task.FromResult<RootGraph<TypeInstanceId>>(null);
            }
            else
            {
                retrieveRootGraphCompletionSource = new TaskCompletionSource<RootGraph<TypeInstanceId>>();
                return retrieveRootGraphCompletionSource.Task;
            }
        }

        protected override CollapsedRootGraph<TypeInstanceId> CreateCollapsedRootGraph(
            RootGraph<TypeInstanceId> rootGraph)
        {
            // Layer width is left unlimited, shortest-path height is capped at 100, and root nodes
            // are collapsed together. The cast requires the assigned graph to be an
            // InstanceRootGraph.
            return new CollapsedInstanceRootGraph(this.Comparison, (InstanceRootGraph)rootGraph,
                new GaltaVan.Profiler.Memory.Graph.CollapseSettings { MaxLayerWidth = int.MaxValue,
                    MaxShortestRootPathHeight = 100, CollapseRootNodes = true});
        }

        /// <summary>
        /// Builds one view item for each path step after the first, using quick texts, then starts
        /// one background pass that fills in field texts for the non-root steps.
        /// </summary>
        protected override IList<RootGraphPathViewItem<TypeInstanceId>> GetRootPathViewItems(MergedRootGraphPath<TypeInstanceId> path, IList<SortedGraphLayer> layers)
        {
            CancelAsyncOps();
            CollapsedRootGraph<TypeInstanceId> rootGraph = this.CollapsedRootGraph;

            if (m_helper == null)
                m_helper = new InstanceGraphPresenterHelper(Comparison, rootGraph);

            var pendingItems = new List<PendingFieldItem>();
            var viewItems = new List<RootGraphPathViewItem<TypeInstanceId>>();

            if (path != null)
            {
                var graphItems = path.Items;

                // Item 0 gets no view item; it only serves as the predecessor of item 1, and each
                // step's node becomes the predecessor of the next. A non-null path is expected to
                // have at least one item.
                GraphNode<TypeInstanceId> prevNode = graphItems[0].Node;
                for (int i = 1; i < graphItems.Count; i++)
                {
                    MergedRootGraphPathItem<TypeInstanceId> item = graphItems[i];

                    GraphNode<TypeInstanceId> node = item.Node;

                    RootPathItemTexts texts;
                    bool hasFieldTexts = false;
                    if (!node.IsRootNode)
                    {
                        // Quick texts leave out the field, so the helper is not consulted here;
                        // hasFieldTexts queues the step for the background pass.
                        texts = GetItemTexts(node, prevNode, item.MergedNodes.Count, false);
                        hasFieldTexts = true;
                    }
                    else
                    {
                        var nameProvider = this.NameProvider;
                        if (node is RootGraphNode<TypeInstanceId> rootNode)
                        {
                            // The merged count is passed only when more than one node was merged
                            // into this step.
                            if (item.MergedNodes.Count > 1)
                            {
                                texts = PresentersCommon.GetRootPathItemTexts(nameProvider, rootNode.Root, Comparison, true,
                                    item.MergedNodes.Count);
                            }
                            else
                            {
                                texts = PresentersCommon.GetRootPathItemTexts(nameProvider, rootNode.Root, Comparison, true);
                            }
                        }
                        else
                        {
                            // A root node that is not a single RootGraphNode is taken as a
                            // collapsed root node; its root labels are joined with "; " and shown
                            // in parentheses, e.g. "(A; B)".
                            string label = InstanceGraphPresenter.GetCombinedRootNodeLabel((RootCollapsedGraphNode<TypeInstanceId>) node, "; ");

                            texts = new RootPathItemTexts("", "(" + label + ")", "");
                        }
                    }

                    // Layer i lines up with path item i, so navigation reflects the node's
                    // position among its siblings on the same layer.
                    var navigation = GetNavigationAtLayer(layers, node, i);

                    var viewItem = new RootGraphPathViewItem<TypeInstanceId>(node, texts, navigation, i, NavigateLeftCommand, NavigateRightCommand);
                    viewItems.Add(viewItem);

                    // Root steps are never queued, so their texts set above are final.
                    if (hasFieldTexts)
                    {
                        pendingItems.Add(new PendingFieldItem {
                            node = node, prevNode = prevNode, viewItem = viewItem, nMergedItems = item.MergedNodes.Count
                        });
                    }

                    prevNode = node;
                }
            }

            if (pendingItems.Count > 0)
            {
                UpdatePendingFields(pendingItems);
            }

            return viewItems;
        }

        internal bool IsWaitingForRootGraph
        {
            get { return retrieveRootGraphCompletionSource != null; }
        }

        /// <summary>
        /// A graph is accepted only while a request is pending and only if its origin is an
        /// InstanceGraphNode for the instance currently shown; any other graph is ignored and the
        /// request stays pending.
        /// </summary>
        internal void AssignRootGraph(RootGraph<TypeInstanceId> rootGraph)
        {
            var tmpCompletionSource = this.retrieveRootGraphCompletionSource;
            if (tmpCompletionSource != null)
            {
                if (rootGraph.OriginItem is InstanceGraphNode originNode
                        && this.OriginItem == originNode.SingleInstance)
                {
                    // The pending source is cleared and the graph frozen before the result is set,
                    // since continuations of the task may run inline during TrySetResult and would
                    // otherwise still see a pending request.
                    this.retrieveRootGraphCompletionSource = null;
                    rootGraph.Freeze();
                    tmpCompletionSource.TrySetResult(rootGraph);
                }
            }
        }

        /// <summary>
        /// The type comes from the collapsed node's single type, which can be null, or from the
        /// instance itself. The field name comes from the helper only when includeField is set, so
        /// the quick pass never needs the helper.
        /// </summary>
        private RootPathItemTexts GetItemTexts(GraphNode<TypeInstanceId> node, GraphNode<TypeInstanceId> prevNode, int nMergedItems, bool includeField, OpInfoToken opInfo = default)
        {
            var nameProvider = this.NameProvider;
            TypeInstanceId instanceId = TypeInstanceId.Empty;

            ManagedType type = null;
            var collapsedNode = node as InstanceCollapsedGraphNode;
            if (collapsedNode != null)
            {
                type = collapsedNode.GetSingleType(Comparison);
            }
            else
            {
                instanceId = ((ItemGraphNode<TypeInstanceId>)node).ItemId;
                type = Comparison.GetTypeInstance(instanceId).ManagedType;
            }

            int? refCount = null;
            // refCount is filled in by the helper; it stays null whenever the field lookup is
            // skipped.
            StructuredField commonField = includeField ? m_helper.GetCommonReferenceField(node, prevNode, false, out refCount, opInfo) : null;
            string fieldName = "";
            bool useBrackets = false;
            if (commonField != null)
            {
                useBrackets = commonField.IsArray;
                fieldName = nameProvider.GetFullName(commonField);
                // A field "m_items" reached by 3 references becomes "m_items (3 references)"; with
                // a single reference only the field name is kept.
                if (refCount > 1)
                {
                    fieldName = string.Format(ProfilerCultureInfo.CurrentCulture, "{0} ({1:N0} references)",
                        fieldName, refCount);
                }
            }
            else if (refCount.HasValue)
            {
                // Without a common field but with a known count, the text is just "(3
                // references)", with no leading space.
                fieldName += string.Format(ProfilerCultureInfo.CurrentCulture, "({0:N0} references)",
                    refCount);
            }
            string itemName;
            // With 5 merged nodes and a non-array field "m_list" the name becomes "(5
            // instances).m_list"; for an array field the dot is left out and the field text
            // follows directly.
            if (nMergedItems > 1)
            {
                if (fieldName.Length > 0)
                {
                    itemName = string.Format(ProfilerCultureInfo.CurrentCulture, useBrackets ? "({0:N0} instances){1}" : "({0:N0} instances).{1}",
                        nMergedItems, fieldName);
                }
                else
                {
                    itemName = string.Format(ProfilerCultureInfo.CurrentCulture, "({0:N0} instances)",
                        nMergedItems);
                }
            }
            else if (fieldName.Length > 0)
            {
                // For a single item the instance id is formatted first, e.g. "<id>.m_list". For a
                // collapsed node instanceId is still Empty at this point.
                itemName = string.Format(ProfilerCultureInfo.CurrentCulture, useBrackets ? "{0}{1}" : "{0}.{1}",
                    instanceId, fieldName);
            }
            else
            {
                itemName = string.Format(ProfilerCultureInfo.CurrentCulture, "{0}",
                    instanceId);
            }

            // A null type means the node has no single type, so the type column shows how many
            // types were collapsed, e.g. "(3 types)".
            if (type != null)
            {
                return new RootPathItemTexts(nameProvider.GetNamespace(type), nameProvider.GetNestedName(type),
                    itemName);
            }
            else
            {
                var multiTypeNumDescr = string.Format(ProfilerCultureInfo.CurrentCulture, "({0:N0} types)", collapsedNode.GetCollapsedTypes(Comparison).Count);
                return new RootPathItemTexts("", multiTypeNumDescr, itemName);
            }
        }

        /// <summary>
        /// Cancels and forgets the running field-text operation, if any.
        /// </summary>
        private void CancelAsyncOps()
        {
            if (this.pendingFieldsOp != null)
            {
                this.pendingFieldsOp.Cancel();
                this.pendingFieldsOp = null;
            }
        }

        /// <summary>
        /// The field-text operation currently running; null when none is pending.
        /// </summary>
        private AsyncOp pendingFieldsOp;

        /// <summary>
        /// Captures one queued step: the nodes needed to recompute its texts with the field, and
        /// the view item that receives the result.
        /// </summary>
        private class PendingFieldItem
        {
            internal RootGraphPathViewItem<TypeInstanceId> viewItem;

            internal GraphNode<TypeInstanceId> node;

            internal GraphNode<TypeInstanceId> prevNode;

            internal int nMergedItems;
        }

        /// <summary>
        /// Runs on the thread pool under a read lock and checks for cancellation before each item.
        /// itemTexts is filled in the same order as pendingItems, so index i of both lists refers
        /// to the same step.
        /// </summary>
        private async void UpdatePendingFields(List<PendingFieldItem> pendingItems)
        {
            var itemTexts = new List<RootPathItemTexts>();

            var op = Comparison.ExecuteReadTask(async (opInfo) =>
            {
                await Task.Run(() =>
                {
                    using (Comparison.EnterRead())
                    {
                        foreach (PendingFieldItem pendingItem in pendingItems)
                        {
                            opInfo.CheckCancelled();
                            itemTexts.Add(
                                GetItemTexts(pendingItem.node, pendingItem.prevNode, pendingItem.nMergedItems, true, opInfo));
                        }
                    }
                });
            });

            // Stored so that the next CancelAsyncOps, from a new entry or graph request, can stop
            // this operation.
            this.pendingFieldsOp = op;

            var result = await op.GetResultAsync();
            // A cancelled operation leaves pendingFieldsOp untouched, because by then it may
            // already hold a newer operation.
            if (!result.IsCanceled)
            {
                this.pendingFieldsOp = null;

                // Texts are applied only when the operation produced a result; view items keep
                // their quick texts otherwise.
                if (result.HasResult)
                {
                    for (int i = 0; i < pendingItems.Count; i++)
                    {
                        var viewItem = pendingItems[i].viewItem;
                        viewItem.FieldTexts = itemTexts[i];
                    }
                }
            }
        }

        /// <summary>
        /// In a layer of 3 nodes, the node at index 0 gets Right, index 1 gets Left and Right,
        /// index 2 gets Left. A layer with a single node, or a node not found in its layer, gets
        /// None.
        /// </summary>
        private static RootPathItemNavigation GetNavigationAtLayer(IList<SortedGraphLayer> layers, GraphNode<TypeInstanceId> node, int i)
        {
            var layer = layers[i];
            RootPathItemNavigation navigation = RootPathItemNavigation.None;
            if (layer.Nodes.Count > 1)
            {
                int index = layer.Nodes.IndexOf(node);
                if (index >= 0)
                {
                    if (index > 0)
                        navigation |= RootPathItemNavigation.Left;
                    if (index < layer.Nodes.Count - 1)
                        navigation |= RootPathItemNavigation.Right;
                }
            }

            return navigation;
        }

        /// <summary>
        /// Root nodes are equal when RootsMatch holds; other nodes are equal when GetNodeType
        /// yields the same type, so different instances of one type compare equal, and two nodes
        /// whose type lookup gives null also compare equal.
        /// </summary>
        private class NodeComparer : EqualityComparer<GraphNode<TypeInstanceId>>
        {
            private InstanceRootGraphListPresenter m_owner;

            internal NodeComparer(InstanceRootGraphListPresenter owner)
            {
                this.m_owner = owner;
            }

            public override bool Equals(GraphNode<TypeInstanceId> x, GraphNode<TypeInstanceId> y)
            {
                if (x.IsRootNode)
                {
                    if (!y.IsRootNode)
                        return false;
                    return RootsMatch(x, y);
                }
                else
                {
                    ManagedType xManagedType = this.m_owner.GetNodeType(x);
                    ManagedType yManagedType = this.m_owner.GetNodeType(y);
                    return xManagedType == yManagedType;
                }
            }

            /// <summary>
            /// Mirrors Equals: root type and flags, plus the root's own hash only for the kinds
            /// whose Equals also calls Matches. Root nodes that are not RootGraphNode hash to 0.
            /// </summary>
            public override int GetHashCode(GraphNode<TypeInstanceId> obj)
            {
                int hashCode = 0;
                if (obj.IsRootNode)
                {
                    if (obj is RootGraphNode<TypeInstanceId> rootNode)
                    {
                        RootReferrer root = rootNode.Root;
                        hashCode += root.RootType.GetHashCode() + root.RootFlags.GetHashCode();

                        switch (root.RootType)
                        {
                            case RootType.Other:
                            case RootType.Finalizer:
                            case RootType.GCHandle:
                                hashCode += root.GetHashCode();
                                break;
                        }
                    }
                }
                else
                {
                    ManagedType managedType = this.m_owner.GetNodeType(obj);
                    hashCode += managedType != null ? managedType.GetHashCode() : 0;
                }
                return hashCode;
            }
        }

        /// <summary>
        /// Null for nodes that are not instance nodes, and whatever GetSingleType returns for the
        /// rest.
        /// </summary>
        private ManagedType GetNodeType(GraphNode<TypeInstanceId> node)
        {
            if (node is IInstancesNode instanceNode)
                return instanceNode.GetSingleType(this.Comparison);

            return null;
        }

        protected override IEqualityComparer<GraphNode<TypeInstanceId>> CreateNodeComparer()
        {
            return new NodeComparer(this);
        }

        /// <summary>
        /// Two RootGraphNodes match on root type and flags; Other, Finalizer and GCHandle roots
        /// must also satisfy Matches. Any other pair matches only when it is the same node object.
        /// </summary>
        internal static bool RootsMatch(GraphNode<TypeInstanceId> node, GraphNode<TypeInstanceId> otherNode)
        {
            if (node is RootGraphNode<TypeInstanceId> rootNode && otherNode is RootGraphNode<TypeInstanceId> otherRootNode)
            {
                RootReferrer root = rootNode.Root;
                RootReferrer otherRoot = otherRootNode.Root;

                if (root.RootType == otherRoot.RootType && root.RootFlags == otherRoot.RootFlags)
                {
                    switch (root.RootType)
                    {
                        case RootType.Other:
                        case RootType.Finalizer:
                        case RootType.GCHandle:
                            if (!root.Matches(otherRoot))
                                return false;
                            break;

                    }
                    return true;
                }
                return false;
            }
            return node == otherNode;
        }

        /// <summary>
        /// Keys a root path by its ordered node types and its root node. The hash is an
        /// order-independent sum, so paths with the same types in a different order share a hash,
        /// and Equals then tells them apart by position.
        /// </summary>
        private sealed class RootPathKey : IEquatable<RootPathKey>
        {
            private IList<ManagedType> m_types;
            private GraphNode<TypeInstanceId> m_rootNode;
            private int m_hashCode;

            internal RootPathKey(ManagedType[] types, GraphNode<TypeInstanceId> rootNode)
            {
                this.m_types = types;
                this.m_rootNode = rootNode;
                InitHashCode(types);
            }

            private void InitHashCode(ManagedType[] types)
            {
                m_hashCode = 0;
                for (int i = 0; i < types.Length; i++)
                {
                    var type = types[i];
                    this.m_hashCode += type != null ? type.GetHashCode() : 0;
                }

                if (this.m_rootNode is RootGraphNode<TypeInstanceId> rootNode)
                {
                    RootReferrer root = rootNode.Root;
                    this.m_hashCode += root.RootType.GetHashCode() + root.RootFlags.GetHashCode();

                    switch (root.RootType)
                    {
                        case RootType.Other:
                        case RootType.Finalizer:
                        case RootType.GCHandle:
                            this.m_hashCode += root.GetHashCode();
                            break;
                    }
                }
            }

            public bool Equals(RootPathKey other)
            {
                if (other == null)
                    return false;

                if (!InstanceRootGraphListPresenter.RootsMatch(this.m_rootNode, other.m_rootNode))
                    return false;

                var count = this.m_types.Count;
                if (count != other.m_types.Count)
                    return false;
                for (int i = count - 1; i >= 0; i--)
                {
                    if (m_types[i] != other.m_types[i])
                        return false;
                }

                return true;
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as RootPathKey);
            }

            public override int GetHashCode()
            {
                return this.m_hashCode;
            }
        }

        /// <summary>
        /// A path [instance of A, instance of B, root] gives the types [A, B] plus that root node.
        /// A root anywhere other than the last position throws. An empty path gives an empty key
        /// with a null root, and such keys match each other because RootsMatch then falls back to
        /// comparing the nodes themselves.
        /// </summary>
        protected override object CreateRootPathKey(IList<GraphNode<TypeInstanceId>> path)
        {
            ArgumentChecker.NotNull(path, nameof(path));

            int count = path.Count;
            GraphNode<TypeInstanceId> rootNode = null;
            if (path.Count > 0)
            {
                GraphNode<TypeInstanceId> lastNode = path[count - 1];
                if (lastNode.IsRootNode)
                {
                    rootNode = lastNode;
                    count--; // Don't include root in path
                }
            }

            var key = new ManagedType[count];

            for (int i = 0; i < count; i++)
            {
                GraphNode<TypeInstanceId> node = path[i];
                if (node.IsRootNode)
                    throw new System.ArgumentException("Root node found within path", "path");

                ManagedType type = GetNodeType(node);
                key[i] = type;
            }

            return new RootPathKey(key, rootNode);
        }
    }
}
