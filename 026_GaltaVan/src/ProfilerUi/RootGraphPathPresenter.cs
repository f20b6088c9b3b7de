/*
 * Shows the shortest root paths of the selected object instance as lists of path items, built on a
 * RootPathPresenter base. BuildRootGraphAsync computes the root graph on a background worker,
 * CollapseRootGraph condenses it, and CreatePathItems turns each path group's steps into display
 * items with type names, field text and instance counts. Paths are grouped through CreatePathKey
 * and the node comparer. Non-root nodes count as equal when they resolve to the same managed type,
 * and root nodes count as equal when their root kind and flags agree. A cached NodeTypeView is
 * dropped on each rebuild and recreated lazily for the new collapsed graph.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

using GaltaVan;
using GaltaVan.UI;
using GaltaVan.Metadata;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

using GaltaVan.Metadata.Managed;

using GaltaVan.NetMemProfiler.Presenters;

using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;

namespace ProfilerUi
{
    /// <summary>
    /// Presents the shortest root paths of a type instance.
    /// </summary>
    internal sealed class RootGraphPathPresenter :
        RootPathPresenter<TypeInstanceId>
    {
        /// <summary>
        /// Creates a root path presenter for the specified main presenter and item source.
        /// </summary>
        /// <param name="presenter">The main presenter.</param>
        /// <param name="source">The item source.</param>
        internal RootGraphPathPresenter(
            IMainPresenter presenter,
            IItemSource<TypeInstanceId> source ) :
            base( presenter, source )
        {
            // Commands are bound once, against the source's view as it is at construction.
            BindCommands( source );
        }

        /// <summary>
        /// Routes ShowDetailsCommand from the view to ShowDetails and marks the command event
        /// handled.
        /// </summary>
        private void BindCommands( IItemSource<TypeInstanceId> source )
        {
            var view = source.View;
            view.UICommandBindings.Add( new UICommandBinding( ProfilerCommands.ShowDetailsCommand,
                delegate( object sender, ProcessUICommandEventArgs e )
                {
                    ShowDetails( view );
                    e.Handled = true;
                } ) );
        }

        protected override AsyncOp<RootGraph<TypeInstanceId>> BuildRootGraphAsync()
        {
            // Cleared first so CreatePathItems builds a new NodeTypeView for the graph about to be
            // produced, instead of reusing one from the previous selection.
            _nodeTypeView = null;
            // With no selected instance there is nothing to build, so null is returned instead of
            // an operation.
            if ( SelectedKey == TypeInstanceId.Empty )
                return null;

            // The builder is created on the calling thread; only the path search runs inside the
            // delegate, which is passed the worker.
            RootGraphBuilder builder = new RootGraphBuilder( DataSource, SelectedKey );

            return DataSource.ExecuteAsync<RootGraph<TypeInstanceId>>(
                delegate( AsyncWorkerBase worker )
                {
                    builder.AddShortestRootPaths( false, worker );
                    return builder.RootGraph;
                } );
        }

        protected override CollapsedRootGraph<TypeInstanceId> CollapseRootGraph( RootGraph<TypeInstanceId> rootGraph )
        {
            // Layer width is left unbounded, shortest root paths are capped at a height of 100,
            // and root nodes are not collapsed.
            CollapseSettings settings = new CollapseSettings();
            settings.MaxLayerWidth = int.MaxValue;
            settings.MaxShortestRootPathHeight = 100;
            settings.CollapseRootNodes = false;

            // The cast requires the built graph to be an InstanceRootGraph; any other RootGraph
            // throws InvalidCastException.
            return new CollapsedInstanceRootGraph( DataSource, (InstanceRootGraph) rootGraph, settings );
        }

        /// <summary>
        /// Two root nodes are equivalent when their root type and flags agree, and for unknown,
        /// control-event, current-thread-stack and stack roots the referrers must also match. If
        /// either node is not a RootGraphNode, only reference identity counts, so two nulls are
        /// equal; PathKey relies on this for paths without a root.
        /// </summary>
        internal static bool AreNodesEquivalent( GraphNode<TypeInstanceId> node1, GraphNode<TypeInstanceId> node2 )
        {
            RootGraphNode<TypeInstanceId> rn1 = node1 as RootGraphNode<TypeInstanceId>;
            RootGraphNode<TypeInstanceId> rn2 = node2 as RootGraphNode<TypeInstanceId>;
            if ( rn1 != null && rn2 != null )
            {
                RootReferrer rootref1 = rn1.Root;
                RootReferrer rootref2 = rn2.Root;

                if ( rootref1.RootType == rootref2.RootType &&
                    rootref1.RootFlags == rootref2.RootFlags )
                {
                    switch ( rootref1.RootType )
                    {
                        case RootType.UnknownRoot:
                        case RootType.ControlEvent:
                        case RootType.CurrentThreadStackRoot:
                        case RootType.StackRoot:
                            if ( !rootref1.Matches( rootref2 ) )
                                return false;
                            break;
                        default:
                            break;
                    }

                    return true;
                }

                return false;
            }
            else
            {
                return ( node1 == node2 );
            }
        }

        /// <summary>
        /// Returns the single managed type of a node that implements IInstancesNode, or null for
        /// any other kind of node.
        /// </summary>
        private ManagedType GetGraphNodeType( GraphNode<TypeInstanceId> node )
        {
            IInstancesNode inode = node as IInstancesNode;
            if ( inode != null )
                return inode.GetSingleType( DataSource );

            return null;
        }


        /// <summary>
        /// Equality used to merge path nodes: root nodes go through AreNodesEquivalent, and other
        /// nodes compare the types from GetGraphNodeType.
        /// </summary>
        private sealed class GraphNodeComparer :
            EqualityComparer<GraphNode<TypeInstanceId>>
        {

            internal GraphNodeComparer( RootGraphPathPresenter presenter )
            {
                _presenter = presenter;
            }

            public override bool Equals( GraphNode<TypeInstanceId> node1, GraphNode<TypeInstanceId> node2 )
            {
                if ( node1.IsRootNode )
                {
                    if ( !node2.IsRootNode )
                        return false;

                    return RootGraphPathPresenter.AreNodesEquivalent( node1, node2 );
                }
                else
                {
                    ManagedType node1Type = _presenter.GetGraphNodeType( node1 );
                    ManagedType node2Type = _presenter.GetGraphNodeType( node2 );
                    // The object casts force a reference comparison and bypass any equality
                    // operator ManagedType defines. Two nodes without a single type both yield
                    // null and so compare equal.
                    return (object) node1Type == (object) node2Type;
                }
            }

            /// <summary>
            /// Built from the same fields Equals compares: root type plus flags, then the
            /// referrer's own hash for the four matched root kinds. Non-root nodes use the type's
            /// hash, or 0 when there is no type.
            /// </summary>
            public override int GetHashCode( GraphNode<TypeInstanceId> node )
            {
                int hash = 0;
                if ( node.IsRootNode )
                {
                    RootGraphNode<TypeInstanceId> rn2 = node as RootGraphNode<TypeInstanceId>;
                    if ( rn2 != null )
                    {
                        RootReferrer rootref = rn2.Root;
                        hash += rootref.RootType.GetHashCode() + rootref.RootFlags.GetHashCode();
                        switch ( rootref.RootType )
                        {
                            case RootType.UnknownRoot:
                            case RootType.ControlEvent:
                            case RootType.CurrentThreadStackRoot:
                            case RootType.StackRoot:
                                hash += rootref.GetHashCode();
                                break;
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    ManagedType nodeType = _presenter.GetGraphNodeType( node );
                    hash += nodeType != null ? nodeType.GetHashCode() : 0;
                }

                return hash;
            }

            RootGraphPathPresenter _presenter;
        }

        protected override IList<RootGraphPathViewItem<TypeInstanceId>> CreatePathItems(
            RootPathGroup<TypeInstanceId> group,
            IList<RootPathPresenter<TypeInstanceId>.PathViewItem> items )
        {
            // The view is tied to the current collapsed graph and is reused across groups until
            // the next rebuild clears it.
            CollapsedRootGraph<TypeInstanceId> collapsedRootGraph = CollapsedGraph;
            if ( _nodeTypeView == null )
                _nodeTypeView = new NodeTypeView( DataSource, collapsedRootGraph );

            NameProvider nameProvider = NameProvider;

            List<RootGraphPathViewItem<TypeInstanceId>> pathItems = new List<RootGraphPathViewItem<TypeInstanceId>>();

            // A null group yields an empty item list.
            if ( group != null )
            {
                IList<PathStep<TypeInstanceId>> steps = group.Steps;
                // The first step only seeds prevNode and produces no item. Each later step i is
                // described relative to step i - 1, and a matching entry items[i] must exist for
                // CreateItemFlags.
                GraphNode<TypeInstanceId> prevNode = steps[0].Node;
                int? prevInstances;

                for ( int i = 1; i < steps.Count; i++ )
                {
                    PathStep<TypeInstanceId> step = steps[i];
                    GraphNode<TypeInstanceId> node = step.Node;
                    RootPathItemInfo itemInfo;

                    if ( node.IsRootNode )
                    {
                        RootGraphNode<TypeInstanceId> rootNode2 = ( (RootGraphNode<TypeInstanceId>) node );
                        // The instance count is passed only when the step covers more than one
                        // instance.
                        if ( step.Instances.Count > 1 )
                        {
                            itemInfo = NameFormatter.CreatePath( nameProvider, rootNode2.Root,
                                DataSource, true, step.Instances.Count );
                        }
                        else
                        {
                            itemInfo = NameFormatter.CreatePath( nameProvider, rootNode2.Root,
                                DataSource, true );
                        }
                    }
                    else
                    {

                        // Collapsed nodes always show an instance count, while item nodes below
                        // show the instance id when there is only one.
                        InstanceCollapsedGraphNode instancesNode = node as InstanceCollapsedGraphNode;
                        if ( instancesNode != null )
                        {
                            ManagedType type = instancesNode.GetSingleType( DataSource );
                            // prevInstances receives a count along with the field. Because it is a
                            // nullable int, the > 1 test below is false when no count is given.
                            StructuredField typeOnlyField = _nodeTypeView.GetInstanceField(
                                node,
                                prevNode,
                                false,
                                out prevInstances );

                            string typeOnlyString = "";
                            if ( typeOnlyField != null )
                            {
                                typeOnlyString = nameProvider.GetFullName( typeOnlyField );
                                if ( prevInstances > 1 )
                                    typeOnlyString += String.Format( CultureHelper.FormatCulture, "{0} (+{1:N0} references)", typeOnlyField, prevInstances - 1 );
                            }
                            else if ( prevInstances != null )
                                typeOnlyString += String.Format( CultureHelper.FormatCulture, "({0:N0} references)", prevInstances );

                            // With no field, a count of 4 and 12 instances, the text is (4
                            // references) and the description becomes (12 instances).(4
                            // references).
                            string description = typeOnlyString;
                            int instanceCount = step.Instances.Count;
                            if ( typeOnlyString.Length > 0 )
                                description = String.Format( CultureHelper.FormatCulture, "({0:N0} instances).{1}", instanceCount, typeOnlyString );
                            else
                                description = String.Format( CultureHelper.FormatCulture, "({0:N0} instances)", instanceCount );

                            // When the collapsed node has no single type, the name slot shows how
                            // many types were merged into it and the namespace is left empty.
                            if ( type != null )
                            {
                                itemInfo = new RootPathItemInfo( nameProvider.GetNamespace( type ),
                                    nameProvider.GetNestedName( type ),
                                    description );
                            }
                            else
                            {
                                String desc2 = String.Format( CultureHelper.FormatCulture, "({0:N0} types)",
                                                              instancesNode.GetCollapsedTypes( DataSource ).Count );
                                itemInfo = new RootPathItemInfo( String.Empty,
                                                         desc2,
                                                         description );
                            }
                        }
                        else
                        {
                            // Any node that is neither a root nor a collapsed node must be an
                            // ItemGraphNode; other kinds throw InvalidCastException here.
                            ItemGraphNode<TypeInstanceId> itemNode = (ItemGraphNode<TypeInstanceId>) node;
                            TypeInstanceId id = itemNode.ItemId;
                            TypeInstance instance = DataSource.GetTypeInstance( id );
                            ManagedType type = instance.ManagedType;

                            StructuredField typeOnlyField = _nodeTypeView.GetInstanceField(
                                node,
                                prevNode,
                                false,
                                out prevInstances );

                            string typeOnlyString = "";
                            if ( typeOnlyField != null )
                            {
                                typeOnlyString = nameProvider.GetFullName( typeOnlyField );
                                if ( prevInstances > 1 )
                                    typeOnlyString += String.Format( CultureHelper.FormatCulture, "{0:N0} (+{1:N0} references)", typeOnlyField, prevInstances - 1 );
                            }
                            else if ( prevInstances != null )
                                typeOnlyString += String.Format( CultureHelper.FormatCulture, "({0:N0} references)", prevInstances );

                            string description = typeOnlyString;
                            int instanceCount = step.Instances.Count;
                            if ( instanceCount > 1 )
                            {
                                if ( typeOnlyString.Length > 0 )
                                    description = String.Format( CultureHelper.FormatCulture, "({0:N0} instances).{1}", instanceCount, typeOnlyString );
                                else
                                    description = String.Format( CultureHelper.FormatCulture, "({0:N0} instances)", instanceCount );
                            }
                            else
                            {
                                // A single instance is identified by its id rather than a count;
                                // for example, the id is followed by .(2 references) when only a
                                // count is reported.
                                if ( typeOnlyString.Length > 0 )
                                    description = String.Format( CultureHelper.FormatCulture, "{0}.{1}", id, typeOnlyString );
                                else
                                    description = String.Format( CultureHelper.FormatCulture, "{0}", id );
                            }

                            itemInfo = new RootPathItemInfo( nameProvider.GetNamespace( type ),
                                nameProvider.GetNestedName( type ),
                                description );
                        }
                    }

                    Direction flags = CreateItemFlags( items, node, i );

                    pathItems.Add( new RootGraphPathViewItem<TypeInstanceId>( node, itemInfo, flags ) );

                    // Moves the reference point forward so the next step's field is resolved
                    // against this node.
                    prevNode = node;
                }
            }

            return pathItems;
        }

        /// <summary>
        /// Sets navigation flags only when the item at index i holds several nodes. With three
        /// nodes, the first gets CanGoDown, the middle gets both and the last gets CanGoUp. A node
        /// missing from the list, or an item with a single node, gets None.
        /// </summary>
        private static Direction CreateItemFlags( IList<RootPathPresenter<TypeInstanceId>.PathViewItem> items, GraphNode<TypeInstanceId> node, int i )
        {
            RootPathPresenter<TypeInstanceId>.PathViewItem item = items[i];
            Direction flags = Direction.None;

            if ( item.Nodes.Count > 1 )
            {
                int nodeIndex = item.Nodes.IndexOf( node );
                if ( nodeIndex >= 0 )
                {
                    if ( nodeIndex > 0 )
                        flags |= Direction.CanGoUp;

                    if ( nodeIndex < item.Nodes.Count - 1 )
                        flags |= Direction.CanGoDown;
                }
            }

            return flags;
        }

        /// <summary>
        /// Builds a grouping key from a path whose last node may be a root. For example, [A, B,
        /// root] becomes the types of A and B plus that root, while [A, B] gets a null root. A root
        /// node anywhere before the end is rejected with ArgumentException, and an empty path gives
        /// an empty type array with no root.
        /// </summary>
        protected override object CreatePathKey( IList<GraphNode<TypeInstanceId>> path )
        {
            ArgumentChecks.CheckArgNotNull( path, "path" );

            int pathCount = path.Count;
            GraphNode<TypeInstanceId> rootNode = null;

            if ( path.Count > 0 )
            {
                GraphNode<TypeInstanceId> rn = path[pathCount - 1];
                if ( rn.IsRootNode )
                {
                    rootNode = rn;
                    pathCount--;
                }
            }

            ManagedType[] pathItemTypes = new ManagedType[pathCount];
            for ( int i = 0; i < pathCount; i++ )
            {
                GraphNode<TypeInstanceId> node = path[i];
                if ( node.IsRootNode )
                    throw new ArgumentException( "Root node found within path", "path" );

                ManagedType type = GetGraphNodeType( node );
                pathItemTypes[i] = type;
            }

            return new PathKey( pathItemTypes, rootNode );
        }

        /// <summary>
        /// The comparer keeps this presenter so it can resolve node types against the current
        /// DataSource.
        /// </summary>
        protected override IEqualityComparer<GraphNode<TypeInstanceId>> CreateNodeComparer()
        {
            return new GraphNodeComparer( this );
        }

        /// <summary>
        /// Key for grouping paths: equal keys need equivalent roots and the same types in the same
        /// order.
        /// </summary>
        private sealed class PathKey
        {
            internal PathKey( ManagedType[] pathTypes, GraphNode<TypeInstanceId> rootNode )
            {
                _pathTypes = pathTypes;
                _rootNode = rootNode;

                BuildHashCode( pathTypes );
            }

            /// <summary>
            /// The hash is a plain sum and so ignores order: [A, B] and [B, A] hash alike, but
            /// Equals tells them apart. The root's contribution follows the same rules as
            /// GraphNodeComparer.GetHashCode.
            /// </summary>
            private void BuildHashCode( ManagedType[] pathTypes )
            {
                _hashCode = 0;
                for ( int i = 0; i < pathTypes.Length; i++ )
                {
                    ManagedType typeId = pathTypes[i];
                    _hashCode += typeId != null ? typeId.GetHashCode() : 0;
                }

                RootGraphNode<TypeInstanceId> rootNode = _rootNode as RootGraphNode<TypeInstanceId>;
                if ( rootNode != null )
                {
                    RootReferrer rootref = rootNode.Root;
                    _hashCode += rootref.RootType.GetHashCode() + rootref.RootFlags.GetHashCode();
                    switch ( rootref.RootType )
                    {
                        case RootType.UnknownRoot:
                        case RootType.ControlEvent:
                        case RootType.CurrentThreadStackRoot:
                        case RootType.StackRoot:
                            _hashCode += rootref.GetHashCode();
                            break;
                        default:
                            break;
                    }
                }
            }


            /// <summary>
            /// Checks root equivalence and length first, then compares types from the last position
            /// back to the first.
            /// </summary>
            public bool Equals( PathKey other )
            {
                if ( other == null )
                    return false;

                if ( !AreNodesEquivalent( _rootNode, other._rootNode ) )
                    return false;

                int typeCount = _pathTypes.Length;
                if ( typeCount != other._pathTypes.Length )
                    return false;

                for ( int i = typeCount - 1; i >= 0; i-- )
                {
                    if ( _pathTypes[i] != other._pathTypes[i] )
                        return false;
                }

                return true;
            }


            public override bool Equals( object obj )
            {
                return Equals( obj as PathKey );
            }

            public override int GetHashCode()
            {
                return _hashCode;
            }

            private ManagedType[] _pathTypes;
            private GraphNode<TypeInstanceId> _rootNode;
            private int _hashCode;
        }

        /// <summary>
        /// Built lazily in CreatePathItems and cleared by BuildRootGraphAsync.
        /// </summary>
        private NodeTypeView _nodeTypeView;

    }
}
