/*
 * Builds, collapses and groups the graph of GC root paths that lead to one instance.
 * BeginBuildRootGraph runs a RootGraphBuilder on the session's async worker to add shortest root
 * paths, and CollapseRootGraph then collapses that graph with unlimited layer width and
 * uncollapsed root nodes. Paths are grouped by PathKey, which compares the managed types along a
 * path and its root node, while RootNodeComparer compares single nodes by the same rules; both
 * rely on AreNodesEquivalent for roots. A show-source-code command on the model's root path
 * request either opens the root path of a single instance or shows a filter of every instance
 * inside a collapsed node.
 */
using System;
using System.Collections.Generic;
using GaltaVan;
using GaltaVan.DG;
using GaltaVan.Threading;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Profiler.Memory.Native;
using GaltaVan.Profiler.Memory.Sql;
using GaltaVan.Profiler.Presenters;
using GaltaVan.UI;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.Presenters;

namespace App.CallStackPresentation
{
    /// <summary>
    /// Shows the GC roots connected to a particular instance as a tree (of graph paths).
    /// </summary>
    sealed class RootGraphPresenter : GraphPresenterBase<TypeInstanceId>
    {
        internal RootGraphPresenter(PresenterContext context, PresenterModel<TypeInstanceId> model)
            : base(context, model)
        {
            // The binding is added once, to the model's request object, at construction.
            RegisterCommandBindings(model);
        }

        private void RegisterCommandBindings(PresenterModel<TypeInstanceId> model)
        {
            RootPathEventArgs<TypeInstanceId> rootPathRequest = model.RootPathRequest;

            // The handler captures rootPathRequest and reads its selection only when the command
            // runs; setting Handled stops other handlers from processing the same command.
            rootPathRequest.CommandBindings.Add(new UICommandBinding(CommandIds.ShowSourceCode, new ProcessUICommandEventHandler(
                delegate(object sender, ProcessUICommandEventArgs e)
                {
                    RequestRootPath(rootPathRequest);
                    e.Handled = true;
                })));
        }

        private void RequestRootPath(RootPathEventArgs<TypeInstanceId> rootPathRequest)
        {
            // With no selected path item the command does nothing.
            RootGraphPathViewItem<TypeInstanceId> commandArg = rootPathRequest.SelectedItem;
            if (commandArg != null)
            {
                GraphNode<TypeInstanceId> node = commandArg.Node;

                // A single instance node opens that instance's own root path directly.
                ItemGraphNode<TypeInstanceId> itemNode = node as ItemGraphNode<TypeInstanceId>;
                if (itemNode != null)
                {
                    Context.RootPath(itemNode.ItemId, true, true);
                    return;
                }

                // A collapsed node stands for many instances, so their ids are gathered and shown
                // as an instance-set filter.
                InstanceCollapsedGraphNode collapsedNode = node as InstanceCollapsedGraphNode;
                if (collapsedNode != null)
                {

                    List<TypeInstanceId> list = new List<TypeInstanceId>();
                    foreach (GraphNodeId nodeId in collapsedNode.Nodes)
                    {
                        ItemGraphNode<TypeInstanceId> itemGraphNode
                            = RootGraph.GetNode(nodeId) as ItemGraphNode<TypeInstanceId>;
                        if (itemGraphNode != null)
                        {
                            list.Add(itemGraphNode.ItemId);
                        }
                    }

                    // With N0 formatting a list of 1234 ids yields "1,234 instances in root path
                    // of instance ...", with the separator chosen by NumberFormats.FormatProvider.
                    string name = string.Format(NumberFormats.FormatProvider,
                        "{0:N0} instances in root path of instance {1}", list.Count, RootInstanceId);

                    InstanceSetFilterDefinition filterDefinition = new InstanceSetFilterDefinition(list, name, Session);
                    Context.ShowFilterArea(filterDefinition, true, true);
                }
            }
        }

        protected override AsyncOp<RootGraph<TypeInstanceId>> BeginBuildRootGraph()
        {
            // The status is cleared before every build attempt, including one that returns early.
            base.ProcessStatus = null;
            // Without a root instance no work is started and null is returned.
            if (RootInstanceId == TypeInstanceId.Empty)
                return null;

            // The builder is created on the calling thread and captured by the delegate that runs
            // on the worker.
            RootGraphBuilder builder = new RootGraphBuilder(Session, RootInstanceId);

            return Session.ExecuteAsync<RootGraph<TypeInstanceId>>(
                delegate(AsyncWorkerBase worker)
                    {
                        builder.AddShortestRootPaths(false, worker);
                        return builder.RootGraph;
                    }
            );
        }

        protected override CollapsedRootGraph<TypeInstanceId> CollapseRootGraph(RootGraph<TypeInstanceId> graph)
        {
            // Int32.MaxValue removes any limit on layer width, root paths taller than 100 are not
            // kept as shortest root paths, and root nodes stay separate.
            CollapseSettings settings = new CollapseSettings()
                                            {
                                                MaxLayerWidth = Int32.MaxValue,
                                                MaxShortestRootPathHeight = 100,
                                                CollapseRootNodes = false
                                            };

            // The cast throws InvalidCastException if the built graph is not an InstanceRootGraph.
            return new CollapsedInstanceRootGraph(Session, (InstanceRootGraph) graph, settings);
        }

        static PathPositionFlags GetSubItemBorders(IList<GraphPresenterBase<TypeInstanceId>.GraphPathEntry> paths,
            GraphNode<TypeInstanceId> node, int level)
        {
            GraphPresenterBase<TypeInstanceId>.GraphPathEntry pathData = paths[level];

            PathPositionFlags borders = PathPositionFlags.None;
            if (pathData.Nodes.Count > 1)
            {
                int index = pathData.Nodes.IndexOf(node);
                if (index >= 0)
                {
                    if (index > 0)
                        borders |= PathPositionFlags.Left;

                    if (index < (pathData.Nodes.Count - 1))
                        borders |= PathPositionFlags.Right;
                }
            }
            return borders;
        }

        /// <summary>
        /// A trailing root node is split off, so the key holds the types of the non-root nodes plus
        /// the root itself; e.g. path [A instance, B instance, root] gives types [A, B], pathLength
        /// 2 and that root.
        /// </summary>
        protected override object CreatePathKey(IList<GraphNode<TypeInstanceId>> path)
        {
            ArgumentChecks.NotNull(path, "path");

            int pathLength = path.Count;

            GraphNode<TypeInstanceId> rootNode = null;
            // An empty path gives a key with no types and a null root.
            if (path.Count > 0)
            {
                GraphNode<TypeInstanceId> lastNode = path[pathLength - 1];
                if (lastNode.IsRootNode)
                {
                    rootNode = lastNode;
                    pathLength--;
                }
            }

            // Calculate items for each tree model item at each level,
            // i.e. for both instance nodes, collapsed nodes and root nodes.
            ManagedType[] types = new ManagedType[pathLength];
            for (int index = 0; index < pathLength; index++)
            {
                GraphNode<TypeInstanceId> node = path[index];
                // A root node is allowed only as the last element; anywhere else the path is
                // rejected.
                if (node.IsRootNode)
                    throw new ArgumentException("Root node found within path", "path");

                // Nodes that are not IInstancesNode give a null type, and two null types compare
                // equal within a key.
                ManagedType type = GetNodeType(node);
                types[index] = type;
            }

            return new PathKey(types, rootNode);
        }

        protected override IEqualityComparer<GraphNode<TypeInstanceId>> CreateNodeComparer()
        {
            // The comparer keeps this presenter to resolve node types through its Session.
            return new RootNodeComparer(this);
        }

        ManagedType GetNodeType(GraphNode<TypeInstanceId> node)
        {
            IInstancesNode instances = node as IInstancesNode;
            if (instances != null)
                return instances.GetSingleType(Session);

            return null;
        }

        sealed class RootNodeComparer :
            EqualityComparer<GraphNode<TypeInstanceId>>
        {
            private readonly RootGraphPresenter m_parent;

            internal RootNodeComparer(RootGraphPresenter parent)
            {
                m_parent = parent;
            }

            public override bool Equals(GraphNode<TypeInstanceId> x, GraphNode<TypeInstanceId> y)
            {
                // A root x only matches a root y that AreNodesEquivalent accepts; a non-root x
                // matches whenever both resolved types are the same reference, including both
                // null.
                if (x.IsRootNode)
                {
                    if (!y.IsRootNode)
                        return false;

                    return AreNodesEquivalent(x, y);
                }
                else
                {
                    ManagedType xType = m_parent.GetNodeType(x);
                    ManagedType yType = m_parent.GetNodeType(y);

                    return xType == yType;
                }
            }

            public override int GetHashCode(GraphNode<TypeInstanceId> obj)
            {
                // The hash must stay equal for nodes that Equals treats as equal, so it uses the
                // same inputs: root kind and flags, plus the root itself only for the four kinds
                // whose equivalence also checks the specific root.
                int hash = 0;
                if (obj.IsRootNode)
                {
                    // A node flagged as root that is not a RootGraphNode hashes to 0.
                    RootGraphNode<TypeInstanceId> rootNode = obj as RootGraphNode<TypeInstanceId>;
                    if (rootNode != null)
                    {
                        RootReferrer root = rootNode.Root;
                        hash += root.RootType.GetHashCode() + root.RootFlags.GetHashCode();
                        switch (root.RootType)
                        {
                            case RootType.HandleTable:
                            case RootType.Pinned:
                            case RootType.RefCount:
                            case RootType.Static:
                                hash += root.GetHashCode();
                                break;
                        }
                    }
                }
                else
                {
                    // A non-root node hashes by its type alone, matching Equals, which compares
                    // types only.
                    ManagedType type = m_parent.GetNodeType(obj);
                    hash += type != null ? type.GetHashCode() : 0;
                }

                return hash;
            }
        }

        /// <summary>
        /// Immutable key for grouping paths; its hash is computed once in the constructor and then
        /// returned unchanged.
        /// </summary>
        sealed class PathKey
        {
            private readonly IList<ManagedType> m_nodeTypes;
            private readonly GraphNode<TypeInstanceId> m_rootNode;
            private int m_hash;

            internal PathKey(ManagedType[] types, GraphNode<TypeInstanceId> rootNode)
            {
                m_nodeTypes = types;
                m_rootNode = rootNode;
                this.CalculateHash(types);
            }

            void CalculateHash(ManagedType[] types)
            {
                m_hash = 0;
                for (int index = 0; index < types.Length; index++)
                {
                    ManagedType type = types[index];
                    // Summing makes the hash independent of order, while Equals still compares the
                    // types position by position, so [A, B] and [B, A] share a hash but are not
                    // equal.
                    m_hash += type != null ? type.GetHashCode() : 0;
                }

                // Root hashing mirrors RootNodeComparer.GetHashCode, so keys with equivalent roots
                // and equal types get equal hashes.
                RootGraphNode<TypeInstanceId> rootGraphNode = m_rootNode as RootGraphNode<TypeInstanceId>;
                if (rootGraphNode != null)
                {
                    RootReferrer root = rootGraphNode.Root;
                    m_hash += root.RootType.GetHashCode() + root.RootFlags.GetHashCode();
                    switch (root.RootType)
                    {
                        case RootType.HandleTable:
                        case RootType.Pinned:
                        case RootType.RefCount:
                        case RootType.Static:
                            m_hash += root.GetHashCode();
                            break;
                    }
                }
            }

            public bool Equals(PathKey other)
            {
                if (other == null)
                    return false;

                // Roots are compared first; two keys without a root both hold null and count as
                // equivalent.
                if (!AreNodesEquivalent(m_rootNode, other.m_rootNode))
                    return false;

                int length = m_nodeTypes.Count;
                if (length != other.m_nodeTypes.Count)
                    return false;

                for (int index = length - 1; index >= 0; index--)
                {
                    if (m_nodeTypes[index] != other.m_nodeTypes[index])
                        return false;
                }

                return true;
            }

            public override bool Equals(object obj)
            {
                // Any object that is not a PathKey, including null, compares unequal.
                return this.Equals(obj as PathKey);
            }

            public override int GetHashCode()
            {
                return m_hash;
            }
        }

        /// <summary>
        /// Returns true if both the supplied nodes are root nodes that are 
        /// considered equivalent, e.g. handle table or pinned handles.
        /// </summary>
        internal static bool AreNodesEquivalent(GraphNode<TypeInstanceId> x, GraphNode<TypeInstanceId> y)
        {
            // The as casts give null for nodes that are not RootGraphNode, which leads to the
            // reference comparison at the end.
            RootGraphNode<TypeInstanceId> xRoot = x as RootGraphNode<TypeInstanceId>;
            RootGraphNode<TypeInstanceId> yRoot = y as RootGraphNode<TypeInstanceId>;

            // Roots of the same kind and flags are equivalent. For handle-table, pinned, ref-count
            // and static roots, the roots themselves must also match. Roots of different kinds or
            // flags are not equivalent. When either node is not a root node, the method falls
            // back to reference equality.
            if (xRoot != null && yRoot != null)
            {
                RootReferrer rootX = xRoot.Root;
                RootReferrer rootY = yRoot.Root;

                if (rootX.RootType == rootY.RootType && rootX.RootFlags == rootY.RootFlags)
                {
                    switch (rootX.RootType)
                    {
                        case RootType.HandleTable:
                        case RootType.Pinned:
                        case RootType.RefCount:
                        case RootType.Static:
                            if (!rootX.Matches(rootY))
                                return false;
                            break;

                        default:
                            break;
                    }
                    return true;
                }
                return false;
            }

            // Two null nodes compare equal here, which PathKey relies on for paths without a root.
            return x == y;
        }
    }
}
