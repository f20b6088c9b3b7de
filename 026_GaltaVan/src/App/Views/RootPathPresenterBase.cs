/*
 * Base presenter that asynchronously retrieves root paths for the id in Id and shows the paths of
 * the selected entry in the retrieve list. BeginRetrieveEntries clears the cached graphs and
 * chains a path step onto the operation from BeginRetrieveRootGraph. EndRetrieveEntries copies the
 * RootPathsResult of that step into the presenter's fields, and UpdateEntry later reads them to
 * build path items. NodeListKey maps a sequence of graph nodes to the nodes recorded for it;
 * AddNodeForPath fills that map and GetNodesForPath reads it.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Threading;
using GaltaVan.Collections;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory;

namespace App.Views
{
    internal abstract partial class RootPathPresenterBase<TId> : ProfilerBrowser<RootPathItem<TId>>
        where TId : IEquatable<TId>
    {
        /// <summary>
        /// Keeps the view and its retrieve list for later updates and subscribes to RootPathChanged
        /// on that list.
        /// </summary>
        internal RootPathPresenterBase(StdProfilerMainView host, InstanceSetModel<TId> view)
            : base(host, view, view.ProfilerGrid)
        {
            m_retrieveEntriesView = view;
            m_retrieveList = view.RetrieveList;
            m_retrieveList.RootPathChanged += new EventHandler<RootPathChangedArgs>(OnRootPathChanged);
        }

        #region Presenter Implementation
        /// <summary>
        /// Setting an equal id does nothing. Any other id clears the current entries and starts a
        /// new retrieve.
        /// </summary>
        public TId Id
        {
            get { return m_retrieveId; }
            set
            {
                if (!EqualityComparer<TId>.Default.Equals(m_retrieveId, value))
                {
                    m_retrieveId = value;
                    RetrieveAndUpdateEntries();
                }
            }
        }

        public RootGraph<TId> RootGraph
        {
            get { return m_rootGraph; }
        }

        public CollapsedRootGraph<TId> CollapsedRootGraph
        {
            get { return m_collapsedRootGraph; }
        }

        protected override bool UseAsyncRetrieve
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Clearing the id after the base reset means any later non-default id starts a new
        /// retrieve, while assigning the default id does nothing.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            m_retrieveId = default(TId);
        }
        #endregion

        #region Retrieve Implementation

        /// <summary>
        /// The graph fields are nulled before starting, so nothing reads the previous id's results
        /// while the new retrieve runs. A null operation from BeginRetrieveRootGraph is passed on
        /// as null; otherwise RetrievePaths runs as a continuation with the shown progress text.
        /// </summary>
        protected override AsyncOp BeginRetrieveEntries()
        {
            RetrieveState state = new RetrieveState();
            state.Presenter = this;
            m_roots = null;
            m_rootGraph = null;
            m_collapsedRootGraph = null;
            m_nodesByPath = null;
            state.Operation = BeginRetrieveRootGraph();
            if (state.Operation == null)
                return null;
            else
                return state.Operation.ContinueWith<RootPathsResult>(
                    new OperationInfo("Retrieving root paths..."),
                    new AsyncWorkerMethodInvoker<RootPathsResult>(state.RetrievePaths));
        }

        protected override IList<RootPathItem<TId>> EndRetrieveEntries(OperationCompletedEventArgs e)
        {
            // Only a completed operation carrying a non-null RootPathsResult updates the fields.
            // Any other outcome returns null and leaves the graph fields as BeginRetrieveEntries
            // cleared them.
            OperationCompletedEventArgs<RootPathsResult> resultArgs = e as OperationCompletedEventArgs<RootPathsResult>;
            if ((resultArgs != null) && (resultArgs.HasResult))
            {
                RootPathsResult result = resultArgs.Result;
                if (result != null)
                {
                    m_roots = ((RootGraphBase<TId>)result.RootGraph).OriginItem;
                    m_rootGraph = result.RootGraph;
                    m_collapsedRootGraph = result.CollapsedRootGraph;
                    m_entries = result.Entries;
                    m_nodesByPath = result.NodesByPath;
                    return R.ArrayHelper.ToArray<RootPathItem<TId>>(m_entries);
                }
            }
            return null;
        }

        protected override void UpdateEntry(RootPathItem<TId> retrieveEntry)
        {
            // Cleared first so that an early return or a null entry leaves no stale path items; a
            // null entry assigns an empty list, which clears the shown paths.
            m_pathItems = null;

            if (m_retrieveList == null)
                return;

            IList<RootGraphPathViewItem<TId>> pathItems;

            if (retrieveEntry != null)
            {
                m_pathItems = GetPathItems(retrieveEntry);
                pathItems = GetOrigReferrers(retrieveEntry, m_pathItems);
            }
            else
            {
                pathItems = ArrayUtilities<RootGraphPathViewItem<TId>>.Empty;
            }

            m_retrieveList.AssignPaths(pathItems, m_pathStack);
        }

        /// <summary>
        /// Wraps the caller's list in a key used only for the lookup, and returns null when no
        /// nodes were recorded for the path. It needs m_nodesByPath, which is set only once
        /// EndRetrieveEntries has a result.
        /// </summary>
        private IList<GraphNode<TId>> GetNodesForPath(IList<GraphNode<TId>> path)
        {
            NodeListKey key = default(NodeListKey);
            key.SetNodes(path);
            IList<GraphNode<TId>> nodes;
            m_nodesByPath.TryGetValue(key, out nodes);
            return nodes;
        }

        private void AddNodeForPath(RootGraphBase<TId> rootGraph, IList<GraphNode<TId>> path, GraphNode<TId> node, Dictionary<NodeListKey, IList<GraphNode<TId>>> nodesByPath)
        {
            IList<GraphNode<TId>> nodes;
            NodeListKey key = default(NodeListKey);
            key.SetNodes(path);
            // The lookup key holds the caller's list directly, while a stored key is built through
            // the constructor from R.ArrayHelper.ToArray of the path. A node already in the list
            // is not added twice.
            if (!nodesByPath.TryGetValue(key, out nodes))
            {
                nodes = new List<GraphNode<TId>>();
                nodesByPath.Add(new NodeListKey(path), nodes);
            }

            if (!nodes.Contains(node))
            {
                nodes.Add(node);
            }
        }

        #endregion

        #region Nested Types

        private struct NodeListKey
        {
            private IList<GraphNode<TId>> m_nodes;
            private int m_hashCode;

            internal NodeListKey(IList<GraphNode<TId>> nodes)
            {
                m_nodes = R.ArrayHelper.ToArray<GraphNode<TId>>(nodes);
                m_hashCode = 0;
                ComputeHashCode();
            }

            internal void SetNodes(IList<GraphNode<TId>> nodes)
            {
                m_nodes = nodes;
                ComputeHashCode();
            }

            /// <summary>
            /// Sums the node hashes, so order does not change the hash; a null list hashes to 0.
            /// </summary>
            private void ComputeHashCode()
            {
                m_hashCode = 0;
                if (m_nodes != null)
                {
                    for (int i = 0; i < m_nodes.Count; i++)
                    {
                        m_hashCode += m_nodes[i].GetHashCode();
                    }
                }
            }

            /// <summary>
            /// The same list reference, including both null, is equal. Otherwise both lists must be
            /// non-null, with the same count and the same node instances at each position.
            /// </summary>
            public bool Equals(NodeListKey other)
            {
                if (m_nodes == other.m_nodes)
                    return true;

                if (m_nodes != null && other.m_nodes != null)
                {
                    int count = m_nodes.Count;
                    if (count == other.m_nodes.Count)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            if ((object)m_nodes[i] != (object)other.m_nodes[i])
                                return false;
                        }
                        return true;
                    }
                }
                return false;
            }

            public override bool Equals(object obj)
            {
                return obj is NodeListKey && Equals((NodeListKey)obj);
            }

            public override int GetHashCode()
            {
                return m_hashCode;
            }
        }

        /// <summary>
        /// Carries everything the path step computes back to EndRetrieveEntries, which assigns each
        /// field to the presenter.
        /// </summary>
        private sealed class RootPathsResult
        {
            internal RootGraph<TId> RootGraph;
            internal CollapsedRootGraph<TId> CollapsedRootGraph;
            internal ICollection<RootPathItem<TId>> Entries;
            internal Dictionary<NodeListKey, IList<GraphNode<TId>>> NodesByPath;
        }

        protected sealed class PathEntry
        {
            internal IList<GraphNode<TId>> Nodes;

            internal PathEntry(IList<GraphNode<TId>> nodes)
            {
                Nodes = nodes;
            }
        }

        private sealed partial class RetrieveState
        {
            internal RootPathPresenterBase<TId> Presenter;
            internal AsyncOp Operation;
        }

        #endregion
    }
}
