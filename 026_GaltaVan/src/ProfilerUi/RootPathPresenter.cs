/*
 * Lists the root paths of a root graph as selectable path groups and lets the user step between
 * sibling paths. Retrieval runs as an async operation. BeginRetrieveEntries gets the root graph,
 * freezes and collapses it, groups the enumerated root paths by a key from GetPathGroupKey, and
 * records, for each path prefix, the distinct nodes that follow it. EndRetrieveEntries stores
 * these results on the presenter. UpdateEntry turns the selected group into per-step alternative
 * lists for the path view. Step navigation in the view swaps one step for a neighbouring
 * alternative and selects the first group that starts with the new prefix.
 */
using ProfilerUi;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using GaltaVan.Threading;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory.Core;
using GaltaVan.Profiler.Memory.Graph;

using GaltaVan.NetMemProfiler.Presenters;

using Helpers;
using GaltaVan.Collections;





namespace ProfilerUi
{
    internal abstract partial class RootPathPresenter<TKey> : ProfilerBrowser<RootPathGroup<TKey>> where TKey : IEquatable<TKey>
    {
        /// <summary>
        /// Subscribes to the path view's StepNavigated here, so each navigation in the view reaches
        /// OnPathStepNavigated.
        /// </summary>
        internal RootPathPresenter(IMainPresenter presenter, RootPathModel<TKey> model) : base(presenter, model, model.EntrySource)
        {
            rootPathModel = model;
            pathView = model.PathView;
            pathView.StepNavigated += OnPathStepNavigated;
        }


        public TKey SelectedKey
        {
            get { return selectedKey; }
            set
            {
                // Retrieval only restarts when the key really changes, using the default equality
                // comparer for TKey.
                if (!EqualityComparer<TKey>.Default.Equals(selectedKey, value))
                {
                    selectedKey = value;
                    RetrieveAndUpdateEntries();
                }
            }
        }


        public RootGraph<TKey> RootGraph
        {
            get { return rootGraph; }
        }


        public CollapsedRootGraph<TKey> CollapsedGraph
        {
            get { return collapsedGraph; }
        }


        /// <summary>
        /// Has an effect only after UpdateEntry has built pathItems for the selected entry;
        /// otherwise navigation is ignored.
        /// </summary>
        private void OnPathStepNavigated(object sender, SelectionEventArgs e)
        {
            if (pathItems != null)
            {
                RootPathGroup<TKey> entry = SelectedEntry;
                // The view's step index is shifted by one before indexing pathItems and the
                // entry's steps, so StepIndex 2 changes the step at index 3.
                int stepIndex = e.StepIndex + 1;

                if (stepIndex < pathItems.Count && stepIndex < entry.Steps.Count)
                {
                    PathViewItem item = pathItems[stepIndex];
                    GraphNode<TKey> node = entry.Steps[stepIndex].Node;
                    // If the current node is not among the step's alternatives, nothing changes.
                    int nodeIndex = item.Alternatives.IndexOf(node);
                    if (nodeIndex >= 0)
                    {
                        // Up moves to the previous alternative and any other direction to the
                        // next. With nodeIndex 0 and Up, newIndex is -1 and the bounds check
                        // rejects it, so there is no wrap-around.
                        int newIndex = e.Direction == Direction.Up ? nodeIndex - 1 : nodeIndex + 1;
                        if (newIndex >= 0 && newIndex < item.Alternatives.Count)
                        {

                            // The prefix keeps every step before stepIndex from the current entry
                            // and replaces only the last node with the chosen alternative.
                            GraphNode<TKey>[] nodes = new GraphNode<TKey>[stepIndex + 1];
                            for (int i = 0; i < stepIndex; i++)
                            {
                                nodes[i] = entry.Steps[i].Node;
                            }
                            nodes[stepIndex] = item.Alternatives[newIndex];

                            int entryIndex = FindEntryIndex(nodes);

                            if (entryIndex >= 0)
                            {
                                // UpdateEntry passes isNavigating to SetPathItems, so any update
                                // that runs during this assignment is reported to the view as
                                // coming from navigation.
                                isNavigating = true;
                                SelectedIndex = entryIndex;
                                isNavigating = false;
                            }

                        }
                    }
                }

            }
        }

        /// <summary>
        /// Linear search that returns the index of the first group whose leading steps match nodes
        /// element by element under !=. Returns -1 when there are no groups or no match.
        /// </summary>
        private int FindEntryIndex(IList<GraphNode<TKey>> nodes)
        {
            if (pathGroups != null)
            {
                EnsureEntries();
                for (int index = 0; index < pathGroups.Count; index++)
                {
                    RootPathGroup<TKey> group = pathGroups[index];
                    // A group with fewer steps than the prefix cannot start with it.
                    if (group.Steps.Count >= nodes.Count)
                    {
                        bool isMatch = true;
                        for (int i = 0; i < nodes.Count; i++)
                        {

                            if (group.Steps[i].Node != nodes[i])
                            {
                                isMatch = false;
                                break;
                            }
                        }
                        if (isMatch)
                        {
                            return index;
                        }
                    }
                }
            }
            return -1;
        }


        /// <summary>
        /// Makes the base class use the BeginRetrieveEntries/EndRetrieveEntries pair rather than a
        /// synchronous retrieval.
        /// </summary>
        protected override bool UseAsyncRetrieve
        {
            get { return true; }
        }


        public override void Reset()
        {
            base.Reset();
            // Clears the key after the base reset, so setting the default key later does not start
            // a retrieval.
            selectedKey = default(TKey);
        }

        protected override AsyncOp BeginRetrieveEntries()
        {
            // Cached graph state is cleared before the new operation starts, so nothing from the
            // previous retrieval stays visible while it runs.
            originItem = null;
            rootGraph = null;
            collapsedGraph = null;
            pathAlternatives = null;
            AsyncOp<RootGraph<TKey>> rootGraphOp = BeginRetrieveRootGraph();
            if (rootGraphOp == null)
                return null;
            else
            {
                // The continuation runs with a worker. It returns null when the root graph
                // operation produced no result or a null graph, and EndRetrieveEntries then yields
                // no entries.
                return rootGraphOp.ContinueWith<RetrieveResult>(new OperationInfo("Retrieving root paths..."), worker =>
                {
                    if (rootGraphOp.HasResult)
                    {
                        RootGraph<TKey> result = rootGraphOp.Result;

                        if (result != null)
                        {
                            RootGraph<TKey> graph = result;

                            worker.ProgressTracker.StartWork("Collapsing root graph...", default(ProgressType), false);

                            // The graph is frozen before the collapsed graph is built from it.
                            graph.Freeze();
                            CollapsedRootGraph<TKey> collapsed = CreateCollapsedGraph(graph);
                            collapsed.Update(0, GraphElementType.StackFrame, worker);

                            // groupsByKey merges paths that share a group key, and groups keeps
                            // the groups in first-seen order for the entry list.
                            Dictionary<object, RootPathGroup<TKey>> groupsByKey = new Dictionary<object, RootPathGroup<TKey>>();
                            List<RootPathGroup<TKey>> groups = new List<RootPathGroup<TKey>>();
                            // Maps each path prefix to the distinct nodes that follow it in any
                            // indexed group; BuildPathItems reads this map later.
                            Dictionary<PathKey, IList<GraphNode<TKey>>> alternatives = new Dictionary<PathKey, IList<GraphNode<TKey>>>();
                            foreach (RootGraphPath<TKey> path in collapsed.EnumRootPaths())
                            {
                                // Checked on every path, so cancellation takes effect between
                                // paths.
                                worker.CheckCancelled();
                                object groupKey = GetPathGroupKey(path.Nodes);


                                RootPathGroup<TKey> group;

                                // Only the path that creates a group is indexed for alternatives;
                                // later paths with the same key are merged with AddPath.
                                if (!groupsByKey.TryGetValue(groupKey, out group))
                                {
                                    group = new RootPathGroup<TKey>(path);
                                    groupsByKey.Add(groupKey, group);
                                    groups.Add(group);
                                    IndexPathGroup(collapsed, group, alternatives);
                                }
                                else
                                {
                                    group.AddPath(path);
                                }
                            }


                            return new RetrieveResult
                            {
                                RootGraph = graph,
                                CollapsedGraph = collapsed,
                                PathGroups = groups,
                                PathAlternatives = alternatives
                            };
                        }

                    }

                    return null;
                });
            }
        }

        /// <summary>
        /// Stores results only when the args carry a typed RetrieveResult with a non-null value;
        /// otherwise the fields stay as BeginRetrieveEntries cleared them.
        /// </summary>
        protected override IList<RootPathGroup<TKey>> EndRetrieveEntries(OperationCompletedEventArgs args)
        {
            OperationCompletedEventArgs<RetrieveResult> resultArgs = args as OperationCompletedEventArgs<RetrieveResult>;
            if (resultArgs != null && resultArgs.HasResult)
            {
                RetrieveResult result = resultArgs.Result;
                if (result != null)
                {
                    originItem = result.RootGraph.OriginItem;
                    rootGraph = result.RootGraph;
                    collapsedGraph = result.CollapsedGraph;


                    pathGroups = result.PathGroups;
                    pathAlternatives = result.PathAlternatives;


                    return CollectionHelpers.CopyToList(pathGroups);
                }
            }

            return null;
        }


        protected override void UpdateEntry(RootPathGroup<TKey> entry)
        {
            // pathItems is cleared first, so step navigation stays inert until items for the new
            // entry exist.
            pathItems = null;

            if (pathView == null)
                return;

            IList<RootGraphPathViewItem<TKey>> viewItems;
            if (entry != null)
            {
                pathItems = BuildPathItems(entry);
                viewItems = CreatePathViewItems(entry, pathItems);
            }
            else
            {
                // A null entry clears the view with an empty list.
                viewItems = ArrayUtilities<RootGraphPathViewItem<TKey>>.Empty;
            }

            pathView.SetPathItems(viewItems, isNavigating);
        }

        /// <summary>
        /// For steps A, B, C the items hold the alternatives recorded after [], [A] and [A, B].
        /// Each item is the set of nodes that could occupy that step given the steps before it.
        /// </summary>
        protected IList<PathViewItem> BuildPathItems(RootPathGroup<TKey> group)
        {
            List<GraphNode<TKey>> prefix = new List<GraphNode<TKey>>();


            int index = 0;
            PathViewItem[] items = new PathViewItem[group.Steps.Count];
            foreach (PathStep<TKey> step in group.Steps)
            {
                IList<GraphNode<TKey>> alternatives = GetAlternatives(prefix);
                items[index++] = new PathViewItem(alternatives);

                GraphNode<TKey> node = step.Node;
                prefix.Add(node);
            }

            return items;
        }

        private partial struct PathKey
        {
            /// <summary>
            /// Stores the result of CopyToList as its list, while SetNodes keeps the caller's list.
            /// Keys added to the dictionary use this constructor, because the prefix lists passed
            /// in keep growing after the call.
            /// </summary>
            internal PathKey(IList<GraphNode<TKey>> nodes)
            {
                this.nodes = CollectionHelpers.CopyToList(nodes);
                // A struct constructor must assign every field before calling an instance method,
                // hence the assignment before ComputeHashCode.
                hashCode = 0;
                ComputeHashCode();
            }

            internal void SetNodes(IList<GraphNode<TKey>> nodes)
            {
                this.nodes = nodes;
                ComputeHashCode();
            }

            /// <summary>
            /// The hash is the sum of the node hashes, so [A, B] and [B, A] hash alike but stay
            /// distinct because Equals compares order. A null or empty list hashes to 0.
            /// </summary>
            private void ComputeHashCode()
            {
                hashCode = 0;
                if (nodes != null)
                {
                    for (int i = 0; i < nodes.Count; i++)
                    {
                        hashCode += nodes[i].GetHashCode();
                    }
                }
            }

            /// <summary>
            /// Two keys are equal when they share the same list or have the same count with
            /// identical nodes in order. A null list is only equal to another null list.
            /// </summary>
            public bool Equals(PathKey other)
            {
                if (nodes == other.nodes)
                    return true;
                if (nodes != null && other.nodes != null)
                {
                    int count = nodes.Count;
                    if (count == other.nodes.Count)
                    {
                        for (int i = 0; i < count; i++)
                        {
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
                return obj is PathKey && Equals((PathKey)obj);
            }

            public override int GetHashCode()
            {
                return hashCode;
            }


        }


        /// <summary>
        /// Looks the prefix up without building a stored key, so the prefix list is not copied on
        /// each call. Returns null when the prefix was never indexed.
        /// </summary>
        private IList<GraphNode<TKey>> GetAlternatives(IList<GraphNode<TKey>> prefix)
        {
            PathKey key = new PathKey();
            key.SetNodes(prefix);

            IList<GraphNode<TKey>> alternatives;
            pathAlternatives.TryGetValue(key, out alternatives);
            return alternatives;
        }

        private void RegisterPathNode(RootGraphBase<TKey> graph, IList<GraphNode<TKey>> prefix, GraphNode<TKey> node, Dictionary<PathKey, IList<GraphNode<TKey>>> alternativesByPrefix)
        {
            IList<GraphNode<TKey>> alternatives;
            PathKey key = new PathKey();
            key.SetNodes(prefix);
            // The lookup key wraps the live prefix; only on a miss is a separate key built with
            // the constructor and added.
            if (!alternativesByPrefix.TryGetValue(key, out alternatives))
            {
                alternatives = new List<GraphNode<TKey>>();
                alternativesByPrefix.Add(new PathKey(prefix), alternatives);
            }

            // Keeps each node once per prefix, in first-registered order, which sets the Up and
            // Down order during navigation.
            if (!alternatives.Contains(node))
            {
                alternatives.Add(node);
            }
        }

        /// <summary>
        /// For steps A, B, C this registers A under [], B under [A] and C under [A, B].
        /// </summary>
        private void IndexPathGroup(RootGraphBase<TKey> graph, RootPathGroup<TKey> group, Dictionary<PathKey, IList<GraphNode<TKey>>> alternativesByPrefix)
        {
            List<GraphNode<TKey>> prefix = new List<GraphNode<TKey>>();

            foreach (PathStep<TKey> step in group.Steps)
            {
                GraphNode<TKey> node = step.Node;

                RegisterPathNode(graph, prefix, node, alternativesByPrefix);


                prefix.Add(node);
            }

        }


        private sealed partial class RetrieveResult
        {
            public RetrieveResult()
            {
            }
        }

        protected sealed partial class PathViewItem
        {
            internal PathViewItem(IList<GraphNode<TKey>> alternatives)
            {
                Alternatives = alternatives;
            }
        }
    }
}
