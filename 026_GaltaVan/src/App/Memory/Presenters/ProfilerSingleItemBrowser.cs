/*
 * Builds and shows the root paths that lead to one profiled item. An async operation gets a root
 * graph and collapses it. It then groups the collapsed graph's root paths into entries by a path
 * key, and records for every partial path the distinct nodes that follow it. When an entry is
 * shown, UpdateEntry turns that record into per-position alternative lists for the path view. When
 * the view asks to step to the previous or next alternative at a position, the presenter selects
 * the first entry that matches the new prefix. The fields set in EndRetrieveEntries (entries,
 * pathNodeMap, the graphs) are what the later UI handlers read.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using GaltaVan.Collections;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;
using GaltaVan.UI;

#endregion

namespace App.Memory.Presenters
{
    /// <summary>
    /// Provides a browser for an item in the profiler that displays the root paths
    /// leading to the item.
    /// </summary>
    /// <typeparam name="T">The type of the profiler identifiers this view is working with.</typeparam>
    internal abstract partial class RootPathPresenterBase<T> : ProfilerBrowser<PathEntry<T>>
        where T : IEquatable<T>
    {
        /// <summary>
        /// The base gets model.EntriesView as its entry list, while the path view is kept
        /// separately and its selection-change event is routed to OnPathSelectionChanged.
        /// </summary>
        internal RootPathPresenterBase(
            MainPresenter mainPresenter,
            BrowserModel<T> model)
            : base(mainPresenter, model, model.EntriesView)
        {
            viewModel = model;
            view = model.PathView;
            view.PathSelectionChanged += OnPathSelectionChanged;
        }

        /// <summary>
        /// Gets/sets the id of the entry that the browser displays.
        /// </summary>
        public T CurrentKey
        {
            get { return currentKey; }
            set
            {
                // Assigning the key that is already current (by the default comparer for T) does
                // nothing, so a refresh only starts when the key actually changes.
                if (!EqualityComparer<T>.Default.Equals(currentKey, value))
                {
                    currentKey = value;
                    RetrieveAndUpdateEntries();
                }
            }
        }

        /// <summary>
        /// Gets the root graph.
        /// </summary>
        public RootGraph<T> RootGraph
        {
            get { return rootGraph; }
        }

        /// <summary>
        /// Gets the collapsed root graph.
        /// </summary>
        public CollapsedRootGraph<T> CollapsedGraph
        {
            get { return collapsedGraph; }
        }

        /// <summary>
        /// Steps one position of the shown path to a neighbouring alternative node and selects an
        /// entry that follows that changed path. e.PathIndex is shifted by one, so view index 0
        /// addresses path position 1; for example, PathIndex 1 works on Items[2] and pathItems[2].
        /// </summary>
        private void OnPathSelectionChanged(
            object sender,
            SelectionEventArgs e)
        {
            // pathItems is only filled by UpdateEntry for a non-null entry; until then there is
            // nothing to navigate.
            if (pathItems != null)
            {
                PathEntry<T> entry = SelectedEntry;
                int pathNodeIndex = e.PathIndex + 1;
                // Both lists are bounds-checked, since the selected entry and the stored
                // alternatives are separate lists.
                if (pathNodeIndex < pathItems.Count &&
                    pathNodeIndex < entry.Items.Count)
                {
                    PathItem pathItem = pathItems[pathNodeIndex];

                    var curPathSelectNode = entry.Items[pathNodeIndex];

                    GraphNode<T> curNode = curPathSelectNode.GraphNode;
                    // The current node must appear among the recorded alternatives at this
                    // position; if it is absent, the request is ignored.
                    int nodeIndex = pathItem.nodes.IndexOf(curNode);

                    if (nodeIndex >= 0)
                    {
                        // Previous moves one step back and any other direction one step forward.
                        // With alternatives [A,B,C] and current B (index 1), Previous gives A and
                        // Next gives C; Previous at A gives -1, which the range check rejects, so
                        // nothing changes.
                        int newIndex = e.Direction == NavigationDirection.Previous ? nodeIndex - 1 : nodeIndex + 1;

                        if (newIndex >= 0 && newIndex < pathItem.nodes.Count)
                        {
                            // The filter is the selected entry's nodes before this position plus
                            // the new alternative; for pathNodeIndex 2 it is [Items[0], Items[1],
                            // alternative].
                            GraphNode<T>[] newFilter = new GraphNode<T>[pathNodeIndex + 1];
                            for (int i = 0; i < pathNodeIndex; i++)
                                newFilter[i] = entry.Items[i].GraphNode;

                            newFilter[pathNodeIndex] = pathItem.nodes[newIndex];

                            // The first entry in list order whose path starts with the filter
                            // wins; -1 leaves the selection untouched.
                            int entryIndex = FindEntryIndex(newFilter);
                            if (entryIndex >= 0)
                            {
                                // While this flag is set, UpdateEntry passes true to SetPathData,
                                // so the view can tell that the change came from its own
                                // navigation. It is cleared right after.
                                isSelectionSyncing = true;
                                SelectedIndex = entryIndex;
                                isSelectionSyncing = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans entries linearly for the first one whose leading nodes equal newFilter position by
        /// position. Nodes are compared with the != operator, and entries shorter than the filter
        /// are skipped. It returns -1 when entries is null (before any retrieval completes) or when
        /// nothing matches.
        /// </summary>
        private int FindEntryIndex(IList<GraphNode<T>> newFilter)
        {
            if (entries != null)
            {
                this.CreateNodeComparer();
                for (int i = 0; i < entries.Count; i++)
                {
                    PathEntry<T> entryItem = entries[i];

                    if (entryItem.Items.Count >= newFilter.Count)
                    {
                        bool match = true;
                        for (int j = 0; j < newFilter.Count; j++)
                        {
                            if (entryItem.Items[j].GraphNode != newFilter[j])
                            {
                                match = false;
                                break;
                            }
                        }

                        if (match)
                            return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Gets a flag indicating if the browser should be updated in
        /// an asynchronous way.
        /// </summary>
        protected override bool UseAsyncRetrieve
        {
            // Returning true tells the base to use the BeginRetrieveEntries/EndRetrieveEntries
            // pair as an async operation.
            get { return true; }
        }

        /// <summary>
        /// Resets the instance to its initial state.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            // Clearing the key means that assigning the previous key again counts as a change in
            // the setter and triggers a new retrieval.
            currentKey = default(T);
        }

        /// <summary>
        /// Starts a new operation for updating the browser.
        /// </summary>
        /// <returns>The async operation, if required.</returns>
        protected override AsyncOp BeginRetrieveEntries()
        {
            // Earlier results are dropped before the new operation starts, so no stale graph is
            // exposed while it runs; the fields are filled again only in EndRetrieveEntries.
            originItem = null;
            rootGraph = null;
            collapsedGraph = null;
            pathNodeMap = null;

            // A null root-graph operation means there is nothing to retrieve, so no async work is
            // returned.
            var getRootGraphOp = RetrieveAndUpdateRootGraph();
            if (getRootGraphOp == null)
                return null;

            // The continuation runs after the root-graph operation, on a worker used for progress
            // reporting and cancellation checks.
            return getRootGraphOp.ContinueWith<PathResult>(
                new OperationInfo("Retrieving root paths..."),
                delegate(AsyncWorkerBase worker)
                {
                    if (getRootGraphOp.HasResult)
                    {
                        RootGraph<T> resultGraph = getRootGraphOp.Result;
                        if (resultGraph != null)
                        {
                            RootGraph<T> curRootGraph = resultGraph;

                            worker.ProgressTracker.StartWork("Collapsing root graph...", ProgressType.GenericSteps, false);
                            CollapsedRootGraph<T> curCollapsedRootGraph =
                                CreateVistaCollapsedRootPaths(curRootGraph);
                            // The collapsed graph is computed before its root paths are enumerated
                            // below.
                            curCollapsedRootGraph.Update(0, worker);

                            Dictionary<object, PathEntry<T>> pathsDictionary =
                                new Dictionary<object, PathEntry<T>>();
                            List<PathEntry<T>> pathsList =
                                new List<PathEntry<T>>();

                            // Maps each partial path (the nodes before a position) to the distinct
                            // nodes seen next, for every entry created in the loop.
                            var itemPathMap =
                                new Dictionary<NodePathKey, IList<GraphNode<T>>>();
                            
                            // Paths with equal keys from CreatePathKey are merged into one
                            // PathEntry through AddPath. Only the first path for a key creates the
                            // entry, adds it to the list and feeds PopulatePathMap. The list keeps
                            // the order in which keys first appear.
                            foreach (RootGraphPath<T> path in curCollapsedRootGraph
                                                                  .EnumRootPaths())
                            {
                                // Cancellation is checked once per path, so a long enumeration can
                                // be stopped between paths.
                                worker.CheckCancelled();
                                object referrerKey =
                                    CreatePathKey(
                                        path.Nodes);

                                PathEntry<T> item;

                                if (!pathsDictionary.TryGetValue(
                                    referrerKey,
                                    out item))
                                {
                                    item = new PathEntry<T>(
                                            path);

                                    pathsDictionary.Add(
                                        referrerKey,
                                        item);

                                    pathsList.Add(item);

                                    PopulatePathMap(curCollapsedRootGraph, item, itemPathMap);
                                }
                                else
                                {
                                    item.AddPath(path);
                                }
                            }
                            PathResult result = new PathResult();
                            result.rootGraph = curRootGraph;
                            result.collapsedGraph = curCollapsedRootGraph;
                            result.paths = pathsList;
                            result.pathMap = itemPathMap;

                            return result;
                        }
                    }

                    // Reached when the root-graph operation has no result or produced a null
                    // graph; EndRetrieveEntries then returns null.
                    return null;
                });
        }

        /// <summary>
        /// Updates the browser entries with the data from the profiler engine.
        /// </summary>
        /// <param name="args">The OperationCompletedEventArgs provided by the async op, if the browser is updated in an asynchronous way.</param>
        /// <returns>The list of resulting items.</returns>
        protected override IList<PathEntry<T>> EndRetrieveEntries(
            OperationCompletedEventArgs args)
        {
            // Only a typed PathResult completion carries data; any other argument type, or a
            // missing result, gives null.
            var getPathsResult = args as OperationCompletedEventArgs<PathResult>;
            if (getPathsResult != null && getPathsResult.HasResult)
            {
                PathResult result = getPathsResult.Result;
                if (result != null)
                {
                    // This is the only place where the results are stored in the fields, so the
                    // UI-side handlers see a complete, consistent set from a single operation.
                    originItem = result.rootGraph.OriginItem;
                    rootGraph = result.rootGraph;
                    collapsedGraph = result.collapsedGraph;
                    entries = result.paths;
                    pathNodeMap = result.pathMap;
                    // The caller gets an array built from entries, while the field keeps the list
                    // that FindEntryIndex searches.
                    return CollectionCopier.ToArray(entries);
                }
            }

            return null;
        }

        /// <summary>
        /// Updates the browser with the specified entry.
        /// </summary>
        /// <param name="entry">
        /// The entry to use when updating the browser. May be null.</param>
        protected override void UpdateEntry(PathEntry<T> entry)
        {
            // pathItems is cleared even when there is no view, so navigation never uses
            // alternatives that belong to a previously shown entry.
            pathItems = null;

            if (view == null)
                return;

            IList<RootGraphPathViewItem<T>> paths;
            if (entry != null)
            {
                // The alternatives are built first because CreateRootViewPathItems receives them
                // together with the entry.
                pathItems = BuildPathItems(entry);

                paths = CreateRootViewPathItems(entry, pathItems);
            }
            else
                paths = ArrayUtilities<RootGraphPathViewItem<T>>.Empty;

            view.SetPathData(
                paths,
                isSelectionSyncing);
        }

        /// <summary>
        /// Creates the list of alternative nodes for each node of the path.
        /// </summary>
        protected IList<PathItem> BuildPathItems(PathEntry<T> entry)
        {
            // For each position i, looks up the alternatives keyed by the nodes before i: a path
            // [A,B,C] looks up [], [A] and [A,B]. The prefix list grows only after each lookup. A
            // prefix missing from pathNodeMap yields a null alternatives list for that position.
            List<GraphNode<T>> pathNodes = new List<GraphNode<T>>();
            int index = 0;
            PathItem[] items = new PathItem[entry.Items.Count];

            foreach (PathNodeEntry<T> nodeEntry in entry.Items)
            {
                IList<GraphNode<T>> alternativeNodes = GetAlternativeNodes(pathNodes);
                items[index++] = new PathItem(alternativeNodes);
                GraphNode<T> node = nodeEntry.GraphNode;
                pathNodes.Add(node);
            }

            return items;
        }

        /// <summary>
        /// The lookup key points straight at the caller's list through SetNodes. This is only fine
        /// because the key is used once and not stored. pathNodeMap must already be set by
        /// EndRetrieveEntries.
        /// </summary>
        private IList<GraphNode<T>> GetAlternativeNodes(IList<GraphNode<T>> pathNodes)
        {
            NodePathKey key = default(NodePathKey);
            key.SetNodes(pathNodes);

            IList<GraphNode<T>> nodes;
            pathNodeMap.TryGetValue(key, out nodes);
            return nodes;
        }

        /// <summary>
        /// Looks the prefix up with a temporary key over the live list. On a miss, it stores a key
        /// made by the constructor, which holds an array built from the list rather than the list
        /// itself. That matters because the caller keeps appending to pathNodes, which would
        /// otherwise change the stored key's hash and equality.
        /// </summary>
        private void AddPathNode(
            RootGraphBase<T> graph,
            IList<GraphNode<T>> pathNodes,
            GraphNode<T> node,
            Dictionary<NodePathKey, IList<GraphNode<T>>> pathMap)
        {
            IList<GraphNode<T>> nodes;
            NodePathKey key = default(NodePathKey);
            key.SetNodes(pathNodes);

            if (!pathMap.TryGetValue(key, out nodes))
            {
                nodes = new List<GraphNode<T>>();
                pathMap.Add(new NodePathKey(pathNodes), nodes);
            }

            // The Contains check keeps each alternative list free of duplicates, in order of first
            // appearance.
            if (!nodes.Contains(node))
                nodes.Add(node);
        }

        /// <summary>
        /// Records each node of the entry under the prefix that precedes it: for [A,B,C], A goes
        /// under [], B under [A] and C under [A,B].
        /// </summary>
        private void PopulatePathMap(
            RootGraphBase<T> graph,
            PathEntry<T> entry,
            Dictionary<NodePathKey, IList<GraphNode<T>>> pathMap)
        {
            List<GraphNode<T>> pathNodes = new List<GraphNode<T>>();

            foreach (PathNodeEntry<T> nodeEntry in entry.Items)
            {
                GraphNode<T> node = nodeEntry.GraphNode;
                AddPathNode(graph, pathNodes, node, pathMap);
                pathNodes.Add(node);
            }
        }

        /// <summary>
        /// Carries everything computed on the worker to EndRetrieveEntries, so the presenter's
        /// fields change only when the operation completes.
        /// </summary>
        private sealed class PathResult
        {
            /// <summary>
            /// The root graph of the object.
            /// </summary>
            internal RootGraph<T> rootGraph;

            /// <summary>
            /// The collapsed graph corresponding to the root graph.
            /// </summary>
            internal CollapsedRootGraph<T> collapsedGraph;

            /// <summary>
            /// All paths leading to the roots of the graph.
            /// </summary>
            internal IList<PathEntry<T>> paths;

            /// <summary>
            /// The alternative nodes for each partial path.
            /// </summary>
            internal Dictionary<NodePathKey, IList<GraphNode<T>>> pathMap;
        }

        /// <summary>
        /// Holds the alternative nodes at a position in a path.
        /// </summary>
        protected sealed class PathItem
        {
            internal PathItem(IList<GraphNode<T>> nodes)
            {
                this.nodes = nodes;
            }

            /// <summary>
            /// The distinct nodes recorded after a given prefix; this can be null when no prefix
            /// was recorded.
            /// </summary>
            internal IList<GraphNode<T>> nodes;
        }

        private BrowserModel<T> viewModel;
        /// <summary>
        /// True only while OnPathSelectionChanged assigns SelectedIndex.
        /// </summary>
        private bool isSelectionSyncing;

        private IList<PathItem> pathItems;
        private T currentKey;
        private IList<PathEntry<T>> entries;

        /// <summary>
        /// The root graph for the object.
        /// </summary>
        private RootGraph<T> rootGraph;

        /// <summary>
        /// The collapsed form of the root graph for the object.
        /// </summary>
        private CollapsedRootGraph<T> collapsedGraph;

        /// <summary>
        /// A dictionary with the alternative nodes of each partial path.
        /// </summary>
        private Dictionary<NodePathKey, IList<GraphNode<T>>>
            pathNodeMap;

        /// <summary>
        /// Dictionary key for a partial path. Its hash is the sum of the node hashes, so it does
        /// not depend on order, but Equals compares position by position, so [A,B] and [B,A]
        /// collide without being equal. Because the struct does not implement IEquatable of itself,
        /// Dictionary's default comparer calls the boxed Equals(object) override.
        /// </summary>
        private struct NodePathKey
        {
            internal NodePathKey(IList<GraphNode<T>> pathNodes)
            {
                nodes = CollectionCopier.ToArray(pathNodes);
                hash = 0;
                UpdateHashCode();
            }

            internal void SetNodes(IList<GraphNode<T>> pathNodes)
            {
                nodes = pathNodes;

                UpdateHashCode();
            }

            private void UpdateHashCode()
            {
                hash = 0;
                if (nodes != null)
                {
                    for (int i = 0; i < nodes.Count; i++)
                    {
                        hash += nodes[i].GetHashCode();
                    }
                }
            }

            public bool Equals(NodePathKey other)
            {
                // Two keys over the same list, or two default keys whose nodes are both null, are
                // equal at once.
                if (nodes == other.nodes)
                    return true;
                if (nodes != null && other.nodes != null)
                {
                    int count = nodes.Count;
                    if (count == other.nodes.Count)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            // Nodes are compared with the != operator, as in FindEntryIndex.
                            if (nodes[i] != other.nodes[i])
                                return false;
                        }
                        return true;
                    }
                }

                return false;
            }

            public override bool Equals(object obj)
            {
                return (obj is NodePathKey) && Equals((NodePathKey)obj);
            }

            public override int GetHashCode()
            {
                return hash;
            }

            /// <summary>
            /// Either the caller's list (via SetNodes) or an array built by the constructor.
            /// </summary>
            private IList<GraphNode<T>> nodes;
            private int hash;
        }
    }

    /// <summary>
    /// Provides a browser that displays the root paths of a type instance.
    /// </summary>
    internal sealed class TypeInstancePathPresenter
        : RootPathPresenterBase<TypeInstanceId>
    {
        internal TypeInstancePathPresenter(
            MainPresenter mainPresenter,
            BrowserModel<TypeInstanceId> model)
            : base(mainPresenter, model)
        {
            // Registers the view-type command on the path view; NavigateToIdentifier handles it,
            // and the command is marked handled.
            InitBrowserView(model);
        }

        private void InitBrowserView(
            BrowserModel<TypeInstanceId> model)
        {
            var commandSource = model.PathView;
            commandSource.Commands.Add(
                new UICommandBinding(
                    CommandIds.ViewType,
                    new ProcessUICommandEventHandler(
                        delegate(object sender, ProcessUICommandEventArgs e)
                        {
                            NavigateToIdentifier(commandSource);
                            e.Handled = true;
                        })));
        }

        /// <summary>
        /// Reports whether the node has a neighbour before or after it among the alternatives at
        /// index. For [A,B,C], A gives Next, B gives Previous|Next and C gives Previous. A single
        /// alternative, or a node that is not found, gives None.
        /// </summary>
        private static NavigationDirection GetNavigationDirection(
            IList<PathItem> pathItems,
            GraphNode<TypeInstanceId> node,
            int index)
        {
            PathItem pathItem = pathItems[index];
            NavigationDirection direction = NavigationDirection.None;
            if (pathItem.nodes.Count > 1)
            {
                int nodeIndex = pathItem.nodes.IndexOf(node);
                if (nodeIndex >= 0)
                {
                    if (nodeIndex > 0)
                        direction |= NavigationDirection.Previous;
                    if (nodeIndex < pathItem.nodes.Count - 1)
                        direction |= NavigationDirection.Next;
                }
            }

            return direction;
        }

        /// <summary>
        /// Builds the key used to merge root paths. A trailing root node is split off, and each
        /// remaining node is replaced by its type. For [x, y, root] the key holds [type(x),
        /// type(y)] and the root; an empty path gives no types and a null root. A root node at any
        /// other position throws.
        /// </summary>
        protected override object CreatePathKey(
            IList<GraphNode<TypeInstanceId>> path)
        {
            ArgumentGuard.NotNull(
                path,
                "path");

            int pathLength = path.Count;

            GraphNode<TypeInstanceId> root = null;
            if (path.Count > 0)
            {
                GraphNode<TypeInstanceId> lastNode = path[pathLength - 1];
                if (lastNode.IsRootNode)
                {
                    root = lastNode;
                    pathLength--;
                }
            }

            ManagedType[] relativeTypes = new ManagedType[pathLength];

            for (int i = 0; i < pathLength; i++)
            {
                GraphNode<TypeInstanceId> node = path[i];
                if (node.IsRootNode)
                    throw new ArgumentException(
                        "Root node found within path",
                        "path");

                ManagedType type = GetNodeType(node);
                relativeTypes[i] = type;
            }

            return new PathCacheKey(relativeTypes, root);
        }

        protected override IEqualityComparer<GraphNode<TypeInstanceId>>
            CreateNodeComparer()
        {
            // Compares non-root nodes by their type and root nodes through AreRootNodesEqual.
            return new NodeComparer(this);
        }

        /// <summary>
        /// Two RootGraphNodes are equal when their RootType and RootFlags match. For stack-local,
        /// stack-pinned, finalizer-queue and handle roots the referrers must also Match, so two
        /// handle roots with equal flags but different referrers differ. Roots of other types are
        /// equal on type and flags alone.
        /// </summary>
        internal static bool AreRootNodesEqual(
            GraphNode<TypeInstanceId> x,
            GraphNode<TypeInstanceId> y)
        {
            var xRoot = x as RootGraphNode<TypeInstanceId>;
            var yRoot = y as RootGraphNode<TypeInstanceId>;
            if (xRoot != null && yRoot != null)
            {
                RootReferrer xRootRef = xRoot.Root;
                RootReferrer yRootRef = yRoot.Root;

                if (xRootRef.RootType == yRootRef.RootType &&
                    xRootRef.RootFlags == yRootRef.RootFlags)
                {
                    switch (xRootRef.RootType)
                    {
                        case RootType.StackLocal:
                        case RootType.StackPinned:
                        case RootType.FinalizerQueue:
                        case RootType.Handle:
                            if (!xRootRef.Matches(yRootRef))
                                return false;
                            break;
                    }

                    return true;
                }

                // Returns false when the root type or flags differ.
                return false;
            }

            // When either node is not a RootGraphNode, including null, only the same reference
            // counts as equal, so two null roots are equal.
            return x == y;
        }

        private sealed class NodeComparer
            : EqualityComparer<GraphNode<TypeInstanceId>>
        {
            internal NodeComparer(TypeInstancePathPresenter owner)
            {
                this.owner = owner;
            }

            private readonly TypeInstancePathPresenter owner;

            public override bool Equals(
                GraphNode<TypeInstanceId> x,
                GraphNode<TypeInstanceId> y)
            {
                // A root node never equals a non-root y.
                if (x.IsRootNode)
                {
                    if (!y.IsRootNode)
                        return false;

                    return AreRootNodesEqual(x, y);
                }

                ManagedType xType = owner.GetNodeType(x);
                ManagedType yType = owner.GetNodeType(y);

                return xType == yType;
            }

            public override int GetHashCode(GraphNode<TypeInstanceId> obj)
            {
                // Follows the same split as Equals: roots hash by type plus flags, adding the
                // referrer's own hash for the four matched root types, and other nodes hash by
                // their type, with 0 for a null type.
                int hashCode = 0;
                if (obj.IsRootNode)
                {
                    var r = obj as RootGraphNode<TypeInstanceId>;
                    if (r != null)
                    {
                        RootReferrer rootReferer = r.Root;
                        hashCode +=
                            rootReferer.RootType.GetHashCode() + 
                            rootReferer.RootFlags.GetHashCode();

                        switch (rootReferer.RootType)
                        {
                            case RootType.StackLocal:
                            case RootType.StackPinned:
                            case RootType.FinalizerQueue:
                            case RootType.Handle:
                                hashCode += rootReferer.GetHashCode();
                                break;
                        }
                    }
                }
                else
                {
                    ManagedType type = owner.GetNodeType(obj);
                    hashCode += type != null ? type.GetHashCode() : 0;
                }
                return hashCode;
            }
        }

        /// <summary>
        /// Reference-type key for the merge dictionary in BeginRetrieveEntries. Two keys are equal
        /// when their roots pass AreRootNodesEqual and their type lists match position by position.
        /// The hash, like NodePathKey's, is an order-independent sum.
        /// </summary>
        private sealed class PathCacheKey
        {
            internal PathCacheKey(ManagedType[] relativeTypes, GraphNode<TypeInstanceId> rootNode)
            {
                pathTypes = relativeTypes;
                leafNode = rootNode;
                UpdateHashCode(relativeTypes);
            }

            private readonly IList<ManagedType> pathTypes;
            /// <summary>
            /// Despite its name, this holds the path's root node, or null when the path did not end
            /// in one.
            /// </summary>
            private readonly GraphNode<TypeInstanceId> leafNode;
            private int hash;

            private void UpdateHashCode(ManagedType[] relativeTypes)
            {
                hash = 0;

                for (int i = 0; i < relativeTypes.Length; i++)
                {
                    ManagedType type = relativeTypes[i];
                    hash += type != null ? type.GetHashCode() : 0;
                }

                // The root is hashed the same way as in NodeComparer.GetHashCode.
                var rootNode = leafNode as RootGraphNode<TypeInstanceId>;
                if (rootNode != null)
                {
                    RootReferrer rootReferer = rootNode.Root;
                    hash +=
                        rootReferer.RootType.GetHashCode() +
                        rootReferer.RootFlags.GetHashCode();

                    switch (rootReferer.RootType)
                    {
                        case RootType.StackLocal:
                        case RootType.StackPinned:
                        case RootType.FinalizerQueue:
                        case RootType.Handle:
                            hash += rootReferer.GetHashCode();
                            break;
                    }
                }
            }

            public bool Equals(PathCacheKey other)
            {
                if (other == null)
                    return false;

                if (!AreRootNodesEqual(leafNode, other.leafNode))
                    return false;

                int count = pathTypes.Count;
                if (count != other.pathTypes.Count)
                    return false;

                // The types closer to the root are more interesting, so start with the last element.
                for (int i = count - 1; i >= 0; i--)
                {
                    // Types are compared with the != operator.
                    if (pathTypes[i] != other.pathTypes[i])
                        return false;
                }

                return true;
            }

            public override bool Equals(object obj)
            {
                // Any object that is not a PathCacheKey becomes null here and so compares unequal.
                return Equals(obj as PathCacheKey);
            }

            public override int GetHashCode()
            {
                return hash;
            }
        }
    }
}
