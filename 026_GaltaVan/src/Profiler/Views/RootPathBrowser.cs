/*
 * Shows the root paths of a memory graph as a list of entries, and lets the user step sideways
 * between alternative nodes at a level of the selected path. Retrieval runs in two asynchronous
 * stages. First BeginRetrieveRootGraph yields a root graph. Then RetrieveWorker collapses it,
 * groups its root paths into entries by GetPathKey and records, for each path prefix it sees,
 * which nodes follow that prefix. EndRetrieveEntries stores these results in the browser's fields.
 * When an entry is selected, UpdateEntry turns the prefix table into one row of candidate nodes
 * per path level, and OnNavigateRequested uses those rows to select the entry whose path starts
 * with the changed prefix.
 */
namespace Profiler.Views {
    using System;
    using System.Collections.Generic;

    using GaltaVan.Collections;
    using GaltaVan.NetMemProfiler.Presenters;
    using GaltaVan.Profiler.Memory.Graph;
    using GaltaVan.Threading;

    internal abstract partial class RootPathBrowser<TKey> : ProfilerBrowser<EntrySelection<TKey>> where TKey : IEquatable<TKey> {
        internal RootPathBrowser( MainPresenter mainPresenter, RootPathModel<TKey> model ) : base( mainPresenter, model, model.Options ) {
            _model = model;
            _pathView = model.PathView;
            _pathView.NavigateRequested += new EventHandler<PathSelectionArgs>( OnNavigateRequested );
        }

        public TKey SelectedKey {
            get {
                return _selectedKey;
            }
            set {
                // Assigning an equal key does not trigger a new retrieval; a null key is compared
                // without calling into it.
                if( !EqualityComparer<TKey>.Default.Equals( _selectedKey, value ) ) {
                    _selectedKey = value;
                    RetrieveAndUpdateEntries();
                }
            }
        }

        public RootGraph<TKey> RootGraph {
            get {
                return _rootGraph;
            }
        }

        public CollapsedRootGraph<TKey> CollapsedGraphView {
            get {
                return _collapsedGraph;
            }
        }

        /// <summary>
        /// Moves the selection to the previous or next candidate at one level of the current path.
        /// The view's node index is one less than the row index. For example, NodeIndex 1 addresses
        /// row 2: with current path A,B,C and row 2 holding X,C,Y, Next builds the prefix A,B,Y and
        /// selects the first entry that begins with it. Nothing happens when rows are not built, an
        /// index is out of range, the current node is missing from its row, or the step would leave
        /// the row.
        /// </summary>
        private void OnNavigateRequested( object sender, PathSelectionArgs e ) {
            if( _pathRows != null ) {
                EntrySelection<TKey> entry = SelectedEntry;
                int rowIndex = e.NodeIndex + 1;
                if( rowIndex < _pathRows.Count && rowIndex < entry.PathNodes.Count ) {
                    PathNodeRow row = _pathRows[rowIndex];
                    GraphNode<TKey> currentNode = entry.PathNodes[rowIndex].Node;
                    int currentIndex = row.Nodes.IndexOf( currentNode );
                    if( currentIndex >= 0 ) {
                        int newIndex = e.Direction == NavigationDirection.Previous ? currentIndex - 1 : currentIndex + 1;
                        if( newIndex >= 0 && newIndex < row.Nodes.Count ) {
                            GraphNode<TKey>[] path = new GraphNode<TKey>[rowIndex + 1];
                            for( int nodeIndex = 0; nodeIndex < rowIndex; nodeIndex++ ) {
                                path[nodeIndex] = entry.PathNodes[nodeIndex].Node;
                            }
                            path[rowIndex] = row.Nodes[newIndex];

                            int entryIndex = this.FindEntryIndex( path );
                            if( entryIndex >= 0 ) {
                                // _isNavigating is raised only around the SelectedIndex
                                // assignment, so that UpdateEntry, if it runs as a result, passes
                                // true to SetPath.
                                _isNavigating = true;
                                this.SelectedIndex = entryIndex;
                                _isNavigating = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the index of the first entry whose path starts with the given nodes, compared by
        /// reference, or -1 when there are no entries or none matches. An entry with a shorter path
        /// can never match.
        /// </summary>
        private int FindEntryIndex( IList<GraphNode<TKey>> path ) {
            if( _entries != null ) {
                PrepareEntries();
                for( int entryIndex = 0; entryIndex < _entries.Count; entryIndex++ ) {
                    EntrySelection<TKey> entry = _entries[entryIndex];
                    if( entry.PathNodes.Count >= path.Count ) {
                        bool isMatch = true;
                        for( int nodeIndex = 0; nodeIndex < path.Count; nodeIndex++ ) {
                            if( !ReferenceEquals( entry.PathNodes[nodeIndex].Node, path[nodeIndex] ) ) {
                                isMatch = false;
                                break;
                            }
                        }
                        if( isMatch ) {
                            return entryIndex;
                        }
                    }
                }
            }
            return -1;
        }

        protected override bool UseAsyncRetrieve {
            get {
                return true;
            }
        }

        /// <summary>
        /// The key is cleared through the field, not the property, so a reset does not start a new
        /// retrieval.
        /// </summary>
        public override void Reset() {
            base.Reset();
            _selectedKey = default( TKey );
        }

        /// <summary>
        /// Clears the graph results of any previous retrieval, then chains
        /// RetrieveWorker.RetrieveRootGraph to run after the root graph operation. A null root
        /// graph operation means there is nothing to retrieve, and null is returned.
        /// </summary>
        protected override AsyncOp BeginRetrieveEntries() {
            RetrieveWorker worker = new RetrieveWorker();
            worker.Browser = this;
            _originItem = null;
            _rootGraph = null;
            _collapsedGraph = null;
            _nodeChildren = null;
            worker.RootGraphOp = BeginRetrieveRootGraph();
            if( worker.RootGraphOp == null ) {
                return null;
            }

            return worker.RootGraphOp.ContinueWith<RetrieveResult>(
                new OperationInfo( "Retrieving root paths..." ),
                new AsyncWorkerMethodInvoker<RetrieveResult>( worker.RetrieveRootGraph ) );
        }

        /// <summary>
        /// On completion, a worker result supplies the graph, collapsed graph, entries and prefix
        /// table, and a list made by CollectionHelpers.Lists.Copy is returned. With no result, the
        /// graph fields cleared by BeginRetrieveEntries stay null and null is returned.
        /// </summary>
        protected override IList<EntrySelection<TKey>> EndRetrieveEntries( OperationCompletedEventArgs e ) {
            OperationCompletedEventArgs<RetrieveResult> resultArgs = e as OperationCompletedEventArgs<RetrieveResult>;
            if( resultArgs != null && resultArgs.HasResult ) {
                RetrieveResult result = resultArgs.Result;
                if( result != null ) {
                    _originItem = result.Graph.OriginItem;
                    _rootGraph = result.Graph;
                    _collapsedGraph = result.CollapsedGraph;
                    _entries = result.Entries;
                    _nodeChildren = result.NodeChildren;
                    return CollectionHelpers.Lists.Copy<EntrySelection<TKey>>( _entries );
                }
            }
            return null;
        }

        protected override void UpdateEntry( EntrySelection<TKey> entry ) {
            // Stale rows are dropped first, so navigation has nothing to act on when there is no
            // view or no entry.
            _pathRows = null;
            if( _pathView == null ) {
                return;
            }

            IList<RootGraphPathViewItem<TKey>> viewItems;
            if( entry != null ) {
                _pathRows = this.BuildPathRows( entry );
                viewItems = CreatePathViewItems( entry, _pathRows );
            } else {
                viewItems = ArrayUtilities<RootGraphPathViewItem<TKey>>.Empty;
            }

            _pathView.SetPath( viewItems, _isNavigating );
        }

        /// <summary>
        /// Row i holds the nodes recorded after the first i nodes of the entry's path, and each row
        /// is built before its own node joins the prefix. For path A,B,C the rows are the children
        /// of the empty prefix, of A, and of A,B. A prefix absent from the table gives a row whose
        /// Nodes is null.
        /// </summary>
        protected IList<PathNodeRow> BuildPathRows( EntrySelection<TKey> entry ) {
            List<GraphNode<TKey>> parentNodes = new List<GraphNode<TKey>>();
            int rowIndex = 0;
            PathNodeRow[] rows = new PathNodeRow[entry.PathNodes.Count];
            foreach( EntryGroup<TKey> group in entry.PathNodes ) {
                IList<GraphNode<TKey>> childNodes = this.GetChildNodes( parentNodes );
                rows[rowIndex++] = new PathNodeRow( childNodes );
                parentNodes.Add( group.Node );
            }
            return rows;
        }

        /// <summary>
        /// The lookup key refers to the caller's list directly, which is enough because this key is
        /// used for one lookup and never stored.
        /// </summary>
        private IList<GraphNode<TKey>> GetChildNodes( IList<GraphNode<TKey>> parentNodes ) {
            NodePathKey key = default( NodePathKey );
            key.SetNodes( parentNodes );

            IList<GraphNode<TKey>> childNodes;
            _nodeChildren.TryGetValue( key, out childNodes );
            return childNodes;
        }

        /// <summary>
        /// Adds node to the candidate list for the prefix only once, keeping first-seen order. The
        /// stored key is built by the constructor through CollectionHelpers.Lists.Copy instead of
        /// reusing the lookup key. The lookup key's list is the caller's parentNodes, which grows
        /// after this call.
        /// </summary>
        private void AddChildNode( RootGraphBase<TKey> graph, IList<GraphNode<TKey>> parentNodes, GraphNode<TKey> node, Dictionary<NodePathKey, IList<GraphNode<TKey>>> nodeChildren ) {
            IList<GraphNode<TKey>> childNodes;
            NodePathKey key = default( NodePathKey );
            key.SetNodes( parentNodes );
            if( !nodeChildren.TryGetValue( key, out childNodes ) ) {
                childNodes = new List<GraphNode<TKey>>();
                nodeChildren.Add( new NodePathKey( parentNodes ), childNodes );
            }

            if( !childNodes.Contains( node ) ) {
                childNodes.Add( node );
            }
        }

        /// <summary>
        /// Registers each node under the prefix that precedes it: for A,B,C, A goes under the empty
        /// prefix, B under A, and C under A,B.
        /// </summary>
        private void AddEntryNodes( RootGraphBase<TKey> graph, EntrySelection<TKey> entry, Dictionary<NodePathKey, IList<GraphNode<TKey>>> nodeChildren ) {
            List<GraphNode<TKey>> parentNodes = new List<GraphNode<TKey>>();
            foreach( EntryGroup<TKey> group in entry.PathNodes ) {
                GraphNode<TKey> node = group.Node;
                AddChildNode( graph, parentNodes, node, nodeChildren );
                parentNodes.Add( node );
            }
        }

        /// <summary>
        /// Equality needs the same count and the same node instances in the same order. The hash is
        /// the sum of the node hashes, fixed when the constructor or SetNodes runs. It therefore
        /// does not follow later changes to the list, and reorderings of one prefix share a hash.
        /// </summary>
        private struct NodePathKey {
            private IList<GraphNode<TKey>> _nodes;
            private int _hashCode;

            internal NodePathKey( IList<GraphNode<TKey>> nodes ) {
                _nodes = CollectionHelpers.Lists.Copy<GraphNode<TKey>>( nodes );
                _hashCode = 0;
                ComputeHashCode();
            }

            internal void SetNodes( IList<GraphNode<TKey>> nodes ) {
                _nodes = nodes;
                ComputeHashCode();
            }

            private void ComputeHashCode() {
                _hashCode = 0;
                if( _nodes != null ) {
                    for( int nodeIndex = 0; nodeIndex < _nodes.Count; nodeIndex++ ) {
                        _hashCode += _nodes[nodeIndex].GetHashCode();
                    }
                }
            }

            public bool Equals( NodePathKey other ) {
                // Two keys over the same list instance, or both over null, are equal without
                // comparing elements. A null list never equals a non-null one.
                if( ReferenceEquals( _nodes, other._nodes ) ) {
                    return true;
                }

                if( _nodes != null && other._nodes != null ) {
                    int count = _nodes.Count;
                    if( count == other._nodes.Count ) {
                        for( int nodeIndex = 0; nodeIndex < count; nodeIndex++ ) {
                            if( !ReferenceEquals( _nodes[nodeIndex], other._nodes[nodeIndex] ) ) {
                                return false;
                            }
                        }
                        return true;
                    }
                }
                return false;
            }

            public override bool Equals( object obj ) {
                return obj is NodePathKey && Equals( (NodePathKey)obj );
            }

            public override int GetHashCode() {
                return _hashCode;
            }
        }

        private sealed class RetrieveResult {
            public RootGraph<TKey> Graph;
            public CollapsedRootGraph<TKey> CollapsedGraph;
            public List<EntrySelection<TKey>> Entries;
            public Dictionary<NodePathKey, IList<GraphNode<TKey>>> NodeChildren;
        }

        protected sealed class PathNodeRow {
            internal PathNodeRow( IList<GraphNode<TKey>> nodes ) {
                Nodes = nodes;
            }

            internal readonly IList<GraphNode<TKey>> Nodes;
        }

        private sealed class RetrieveWorker {
            public RootPathBrowser<TKey> Browser;
            public AsyncOp<RootGraph<TKey>> RootGraphOp;

            /// <summary>
            /// Returns null when the root graph operation produced no graph. Root paths of the
            /// collapsed graph are grouped by GetPathKey. The first path with a key creates an
            /// entry, in enumeration order, and registers its nodes in the prefix table. Later
            /// paths with that key are only added to that entry, so their nodes add no candidates.
            /// </summary>
            public RetrieveResult RetrieveRootGraph( AsyncWorkerBase worker ) {
                if( RootGraphOp.HasResult ) {
                    RootGraph<TKey> rootGraph = RootGraphOp.Result;
                    if( rootGraph != null ) {
                        worker.ProgressTracker.StartWork( "Collapsing root graph...", default( ProgressType ), false );
                        rootGraph.Freeze();

                        CollapsedRootGraph<TKey> collapsedGraph = Browser.CreateCollapsedGraph( rootGraph );
                        collapsedGraph.Update( 0, GraphElementType.Node, worker );

                        Dictionary<object, EntrySelection<TKey>> entriesByPath = new Dictionary<object, EntrySelection<TKey>>();
                        List<EntrySelection<TKey>> entries = new List<EntrySelection<TKey>>();
                        Dictionary<NodePathKey, IList<GraphNode<TKey>>> nodeChildren = new Dictionary<NodePathKey, IList<GraphNode<TKey>>>();

                        foreach( RootGraphPath<TKey> path in collapsedGraph.EnumRootPaths() ) {
                            // Cancellation is checked once per path, so a long enumeration can be
                            // abandoned between paths.
                            worker.CheckCancelled();
                            object pathKey = Browser.GetPathKey( path.Nodes );

                            EntrySelection<TKey> entry;
                            if( !entriesByPath.TryGetValue( pathKey, out entry ) ) {
                                entry = new EntrySelection<TKey>( path );
                                entriesByPath.Add( pathKey, entry );
                                entries.Add( entry );
                                Browser.AddEntryNodes( collapsedGraph, entry, nodeChildren );
                            } else {
                                entry.AddPath( path );
                            }
                        }

                        RetrieveResult result = new RetrieveResult();
                        result.Graph = rootGraph;
                        result.CollapsedGraph = collapsedGraph;
                        result.Entries = entries;
                        result.NodeChildren = nodeChildren;
                        return result;
                    }
                }
                return null;
            }
        }
    }
}
