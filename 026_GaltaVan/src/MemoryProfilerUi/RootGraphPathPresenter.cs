/*
 * Shows the shortest paths from one selected instance to GC roots. BuildRootGraphAsync runs a
 * RootGraphBuilder on a worker, and CollapseRootGraph groups the result with fixed settings.
 * CreatePathViewItems then turns each node of a chosen path into a display item with namespace,
 * name, field and count text plus navigation flags. CreatePathKey, AreNodesEquivalent and
 * GraphNodeComparer decide when two paths or nodes are the same. Non-root nodes compare by their
 * single managed type. Root nodes compare by root kind and flags, and for some kinds by the root
 * itself. Field l holds a qG that is cleared on each rebuild and recreated on demand.
 */
namespace MemoryProfilerUi
{
    using System;
    using System.Collections.Generic;
	using DevExpress.XtraTreeList.Nodes;
	using DevExpress.XtraTreeList;
	using DevExpress.Utils;
    internal sealed class RootGraphPathPresenter : bY<GaltaVan.Profiler.Memory.TypeInstanceId>
    {
        internal RootGraphPathPresenter(ParentPresenter parent, EW<GaltaVan.Profiler.Memory.TypeInstanceId> view) :
            base(parent, view)
        {
            // Command bindings are attached once, while the presenter is being built.
            this.BindCommands(view);
        }
        
        /// <summary>
        /// Adds a binding for CommandIds.r to the view's K target. The handler calls OG with that
        /// same target and sets Handled so the command goes no further.
        /// </summary>
        private void BindCommands(EW<GaltaVan.Profiler.Memory.TypeInstanceId> view)
        {
            var commandTarget = view.K;
            commandTarget.h.Add(new GaltaVan.UI.UICommandBinding(CommandIds.r, new GaltaVan.UI.ProcessUICommandEventHandler((sender, e) =>
            {
                this.OG(commandTarget);
                e.Handled = true;
            })));
        }
        
        /// <summary>
        /// Clears l first so the next CreatePathViewItems call builds a fresh qG for the new
        /// collapsed graph. When W is the empty id, it returns null and starts no async work.
        /// </summary>
        protected override GaltaVan.Threading.AsyncOp<GaltaVan.Profiler.Memory.Graph.RootGraph<GaltaVan.Profiler.Memory.TypeInstanceId>> BuildRootGraphAsync()
        {
            this.l = null;
            if (this.W == GaltaVan.Profiler.Memory.TypeInstanceId.Empty)
            {
                return null;
            }
            // The builder is created on the calling thread. Only AddShortestRootPaths and the read
            // of RootGraph run inside the worker delegate.
            GaltaVan.Profiler.Memory.Graph.RootGraphBuilder builder = new GaltaVan.Profiler.Memory.Graph.RootGraphBuilder(base.c, this.W);
            return base.c.ExecuteAsync<GaltaVan.Profiler.Memory.Graph.RootGraph<GaltaVan.Profiler.Memory.TypeInstanceId>>(new GaltaVan.Threading.AsyncWorkerMethodInvoker<GaltaVan.Profiler.Memory.Graph.RootGraph<GaltaVan.Profiler.Memory.TypeInstanceId>>(worker =>
            {
                builder.AddShortestRootPaths(false, worker);
                return builder.RootGraph;
            }));
        }
        
        /// <summary>
        /// The cast assumes the graph came from BuildRootGraphAsync as an InstanceRootGraph; any
        /// other graph throws InvalidCastException.
        /// </summary>
        protected override GaltaVan.Profiler.Memory.Graph.CollapsedRootGraph<GaltaVan.Profiler.Memory.TypeInstanceId> CollapseRootGraph(GaltaVan.Profiler.Memory.Graph.RootGraph<GaltaVan.Profiler.Memory.TypeInstanceId> rootGraph)
        {
            GaltaVan.Profiler.Memory.Graph.InstanceRootGraph graph = (GaltaVan.Profiler.Memory.Graph.InstanceRootGraph)rootGraph;
            GaltaVan.Profiler.Memory.Graph.CollapseSettings collapseSettings = new GaltaVan.Profiler.Memory.Graph.CollapseSettings();
            // Layer width is effectively unlimited (int.MaxValue), path height is capped at 100
            // and root nodes stay uncollapsed, so each distinct root stays visible.
            collapseSettings.MaxLayerWidth = 2147483647;
            collapseSettings.MaxShortestRootPathHeight = 100;
            collapseSettings.CollapseRootNodes = false;
            return new GaltaVan.Profiler.Memory.Graph.CollapsedInstanceRootGraph(base.c, graph, collapseSettings);
        }

        /// <summary>
        /// Node 0 of the path only seeds previousNode and produces no item, so a path of N nodes
        /// gives N-1 items, and layers is indexed with the same i as the path. A null path gives an
        /// empty list. A non-null path must have at least one node, or pathNodes[0] throws.
        /// </summary>
        protected override IList<GaltaVan.NetMemProfiler.Presenters.RootGraphPathViewItem<GaltaVan.Profiler.Memory.TypeInstanceId>> CreatePathViewItems(EY<GaltaVan.Profiler.Memory.TypeInstanceId> path, IList<bY<GaltaVan.Profiler.Memory.TypeInstanceId>.YLb> layers)
        {
            GaltaVan.Profiler.Memory.Graph.CollapsedRootGraph<GaltaVan.Profiler.Memory.TypeInstanceId> collapsedGraph = this.K;
            // l is built once per collapsed graph, here on first use after BuildRootGraphAsync
            // cleared it.
            if (this.l == null) 
            {
                this.l = new qG(base.c, collapsedGraph);
            }
            GaltaVan.Metadata.NameProvider nameProvider = this.C;
            List<GaltaVan.NetMemProfiler.Presenters.RootGraphPathViewItem<GaltaVan.Profiler.Memory.TypeInstanceId>> list = new List<GaltaVan.NetMemProfiler.Presenters.RootGraphPathViewItem<GaltaVan.Profiler.Memory.TypeInstanceId>>();
            if (path != null)
            {
                IList<EG<GaltaVan.Profiler.Memory.TypeInstanceId>> pathNodes = path.h;
                GaltaVan.Profiler.Memory.Graph.GraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> previousNode = pathNodes[0].x;
                for (int i = 1; i < pathNodes.Count; i++)
                {
                    EG<GaltaVan.Profiler.Memory.TypeInstanceId> pathNode = pathNodes[i];
                    GaltaVan.Profiler.Memory.Graph.GraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> node = pathNode.x;
                    Xu data = null;
                    // There are three cases: collapsed instance nodes, single item nodes, and root
                    // nodes. Each fills data with a namespace, a name and a detail text.
                    if (!node.IsRootNode)
                    {
                        GaltaVan.Profiler.Memory.Graph.InstanceCollapsedGraphNode instanceCollapsedGraphNode = node as GaltaVan.Profiler.Memory.Graph.InstanceCollapsedGraphNode;
                        if (instanceCollapsedGraphNode != null)
                        {
                            // singleType is null when the collapsed node spans more than one type.
                            // That case is handled at the end of this branch.
                            GaltaVan.Metadata.Managed.ManagedType singleType = instanceCollapsedGraphNode.GetSingleType(base.c);
                            int? collapsedReferences;
                            // Looks up the field that links this node to the previous one.
                            // collapsedReferences receives a count of merged references, or null.
                            GaltaVan.Metadata.Managed.StructuredField field = this.l.y(node, previousNode, false, out collapsedReferences);
                            string text = "";
                            if (field != null)
                            {
                                text = nameProvider.GetFullName(field);
                                int? num = collapsedReferences;
                                // The suffix is added only when more than one reference was
                                // merged, and it shows the extra count, the total minus one.
                                // Example: collapsedReferences 3 gives "(+2 references)".
                                if (num.GetValueOrDefault() > 1 && num.HasValue)
                                {
                                    text += string.Format(Localization.C, "{0} (+{1:N0} references)", new object[]
                                    {
                                        field,
                                        collapsedReferences - 1
                                    });
                                }
                            }
                            else if (collapsedReferences.HasValue)
                            {
                                // With no field but a known count, only the count is shown.
                                // Example: 5 gives "(5 references)".
                                text += string.Format(Localization.C, "({0:N0} references)", new object[]
                                {
                                    collapsedReferences
                                });
                            }
                            string text2 = text;
                            int count = pathNode.g.Count;
                            // A collapsed node always shows its instance count. Example: 12
                            // instances with field text F gives "(12 instances).F", and 12 with no
                            // text gives "(12 instances)".
                            if (text.Length > 0)
                            {
                                text2 = string.Format(Localization.C, "({0:N0} instances).{1}", new object[]
                                {
                                    count,
                                    text
                                });
                            }
                            else
                            {
                                text2 = string.Format(Localization.C, "({0:N0} instances)", new object[]
                                {
                                    count
                                });
                            }
                            // A single type shows its namespace and nested name. Several types
                            // leave the namespace empty and show a type count instead, such as "(3
                            // types)".
                            if (singleType != null)
                            {
                                data = new Xu(nameProvider.GetNamespace(singleType), nameProvider.GetNestedName(singleType), text2);
                            }
                            else
                            {
                                string typeCountText = string.Format(Localization.C, "({0:N0} types)", new object[]
                                {
                                    instanceCollapsedGraphNode.GetCollapsedTypes(base.c).Count
                                });
                                data = new Xu("", typeCountText, text2);
                            }
                        }
                        else
                        {
                            // A non-root node that is not collapsed must be an ItemGraphNode, or
                            // this cast throws.
                            GaltaVan.Profiler.Memory.Graph.ItemGraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> itemGraphNode = (GaltaVan.Profiler.Memory.Graph.ItemGraphNode<GaltaVan.Profiler.Memory.TypeInstanceId>)node;
                            GaltaVan.Profiler.Memory.TypeInstanceId itemId = itemGraphNode.ItemId;
                            GaltaVan.Profiler.Memory.TypeInstance typeInstance = base.c.GetTypeInstance(itemId);
                            GaltaVan.Metadata.Managed.ManagedType managedType = typeInstance.ManagedType;
                            int? collapsedReferences2;
                            GaltaVan.Metadata.Managed.StructuredField itemField = this.l.y(node, previousNode, false, out collapsedReferences2);
                            string text3 = "";
                            if (itemField != null)
                            {
                                text3 = nameProvider.GetFullName(itemField);
                                int? num2 = collapsedReferences2;
                                if (num2.GetValueOrDefault() > 1 && num2.HasValue)
                                {
                                    text3 += string.Format(Localization.C, "{0:N0} (+{1:N0} references)", new object[]
                                    {
                                        itemField,
                                        collapsedReferences2 - 1
                                    });
                                }
                            }
                            else if (collapsedReferences2.HasValue)
                            {
                                text3 += string.Format(Localization.C, "({0:N0} references)", new object[]
                                {
                                    collapsedReferences2
                                });
                            }
                            string text4 = text3;
                            int count2 = pathNode.g.Count;
                            // Several instances show the count, as in the collapsed case. A single
                            // instance shows its item id instead, as "id.F" with field text or
                            // just the id without it.
                            if (count2 > 1)
                            {
                                if (text3.Length > 0)
                                {
                                    text4 = string.Format(Localization.C, "({0:N0} instances).{1}", new object[]
                                    {
                                        count2,
                                        text3
                                    });
                                }
                                else
                                {
                                    text4 = string.Format(Localization.C, "({0:N0} instances)", new object[]
                                    {
                                        count2
                                    });
                                }
                            }
                            else if (text3.Length > 0)
                            {
                                text4 = string.Format(Localization.C, "{0}.{1}", new object[]
                                {
                                    itemId,
                                    text3
                                });
                            }
                            else
                            {
                                text4 = string.Format(Localization.C, "{0}", new object[]
                                {
                                    itemId
                                });
                            }
                            data = new Xu(nameProvider.GetNamespace(managedType), nameProvider.GetNestedName(managedType), text4);
                        }
                    }
                    else
                    {
                        // A root node must be a RootGraphNode. With more than one instance, the
                        // count is passed to InstanceFormatter.k; otherwise InstanceFormatter.p
                        // formats the single root.
                        GaltaVan.Profiler.Memory.Graph.RootGraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> rootGraphNode = (GaltaVan.Profiler.Memory.Graph.RootGraphNode<GaltaVan.Profiler.Memory.TypeInstanceId>)node;
                        if (pathNode.g.Count > 1)
                        {
                            data = InstanceFormatter.k(nameProvider, rootGraphNode.Root, base.c, true, pathNode.g.Count);
                        }
                        else
                        {
                            data = InstanceFormatter.p(nameProvider, rootGraphNode.Root, base.c, true);
                        }
                    }
                    // The flags come from the layer at the same index i as this node.
                    Eb flags = RootGraphPathPresenter.GetNavigationFlags(layers, node, i);
                    list.Add(new GaltaVan.NetMemProfiler.Presenters.RootGraphPathViewItem<GaltaVan.Profiler.Memory.TypeInstanceId>(node, data, flags));
                    // Advancing previousNode makes the next field lookup run from this node.
                    previousNode = node;
                }
            }
            return list;
        }
        
        /// <summary>
        /// Starts from Eb.H and adds flags only when the layer holds more than one node and
        /// contains this node. Y is added when the node is not first, and j when it is not last.
        /// Example: in a layer of 3 nodes, index 1 gives H|Y|j, index 0 gives H|j, and a node not
        /// found gives H.
        /// </summary>
        private static Eb GetNavigationFlags(IList<bY<GaltaVan.Profiler.Memory.TypeInstanceId>.YLb> layers, GaltaVan.Profiler.Memory.Graph.GraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> node, int index)
        {
            bY<GaltaVan.Profiler.Memory.TypeInstanceId>.YLb layer = layers[index];
            Eb result = Eb.H;
            if (layer.N.Count > 1)
            {
                int num = layer.N.IndexOf(node);
                if (num >= 0)
                {
                    if (num > 0)
                    {
                        result |= Eb.Y;
                    }
                    if (num < layer.N.Count - 1)
                    {
                        result |= Eb.j;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds an equality key from the node types. A trailing root node is stored apart and
        /// left out of the types, and a root anywhere else throws ArgumentException. Example:
        /// [A-node, B-node, root] gives types [A, B] plus that root. An empty path gives no types
        /// and a null root.
        /// </summary>
        protected override object CreatePathKey(IList<GaltaVan.Profiler.Memory.Graph.GraphNode<GaltaVan.Profiler.Memory.TypeInstanceId>> path)
        {
            ArgumentCheck.jA(path, "path");
            int count = path.Count;
            GaltaVan.Profiler.Memory.Graph.GraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> rootNode = null;
            if (path.Count > 0)
            {
                GaltaVan.Profiler.Memory.Graph.GraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> lastNode = path[count - 1];
                if (lastNode.IsRootNode)
                {
                    rootNode = lastNode;
                    count--;
                }
            }
            GaltaVan.Metadata.Managed.ManagedType[] types = new GaltaVan.Metadata.Managed.ManagedType[count];
            for (int i = 0; i < count; i++)
            {
                GaltaVan.Profiler.Memory.Graph.GraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> node = path[i];
                if (node.IsRootNode)
                {
                    throw new ArgumentException("Root node found within path", "path");
                }
                // Entries may be null for nodes that are not IInstancesNode or that span several
                // types. Such entries compare equal to each other.
                GaltaVan.Metadata.Managed.ManagedType managedType = this.GetNodeType(node);
                types[i] = managedType;
            }
            return new RootGraphPathPresenter.PathKey(types, rootNode);
        }
        
        protected override IEqualityComparer<GaltaVan.Profiler.Memory.Graph.GraphNode<GaltaVan.Profiler.Memory.TypeInstanceId>> CreateNodeComparer()
        {
            return new RootGraphPathPresenter.GraphNodeComparer(this);
        }
        
        /// <summary>
        /// Returns null for nodes that are not IInstancesNode, and otherwise whatever GetSingleType
        /// gives.
        /// </summary>
        private GaltaVan.Metadata.Managed.ManagedType GetNodeType(GaltaVan.Profiler.Memory.Graph.GraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> node)
        {
            GaltaVan.Profiler.Memory.Graph.IInstancesNode instancesNode = node as GaltaVan.Profiler.Memory.Graph.IInstancesNode;
            if (instancesNode != null)
            {
                return instancesNode.GetSingleType(base.c);
            }
            return null;
        }
        
        /// <summary>
        /// Two root nodes match when their kinds and flags are equal. For Local, Static,
        /// FinalizableObject and Handle roots, Matches must also succeed. Other kinds match on kind
        /// and flags alone. In every other case the nodes are compared by reference, so two nulls
        /// are equal, which lets PathKeys without a root match.
        /// </summary>
        internal static bool AreNodesEquivalent(GaltaVan.Profiler.Memory.Graph.GraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> first, GaltaVan.Profiler.Memory.Graph.GraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> second)
        {
            GaltaVan.Profiler.Memory.Graph.RootGraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> rootGraphNode = first as GaltaVan.Profiler.Memory.Graph.RootGraphNode<GaltaVan.Profiler.Memory.TypeInstanceId>;
            GaltaVan.Profiler.Memory.Graph.RootGraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> rootGraphNode2 = second as GaltaVan.Profiler.Memory.Graph.RootGraphNode<GaltaVan.Profiler.Memory.TypeInstanceId>;
            if (rootGraphNode != null && rootGraphNode2 != null)
            {
                GaltaVan.Profiler.Memory.RootReferrer root = rootGraphNode.Root;
                GaltaVan.Profiler.Memory.RootReferrer root2 = rootGraphNode2.Root;
                if (root.RootType == root2.RootType && root.RootFlags == root2.RootFlags)
                {
                    switch (root.RootType)
                    {
                        case GaltaVan.Profiler.Memory.RootType.Local:
                        case GaltaVan.Profiler.Memory.RootType.Static:
                        case GaltaVan.Profiler.Memory.RootType.FinalizableObject:
                        case GaltaVan.Profiler.Memory.RootType.Handle:
                            {
                                if (!root.Matches(root2))
                                {
                                    return false;
                                }
                                break;
                            }
                    }
                    return true;
                }
                return false;
            }
            return first == second;
        }
        
        private sealed class GraphNodeComparer : EqualityComparer<GaltaVan.Profiler.Memory.Graph.GraphNode<GaltaVan.Profiler.Memory.TypeInstanceId>>
        {
            private readonly RootGraphPathPresenter presenter;

            internal GraphNodeComparer(RootGraphPathPresenter presenter)
            {
                this.presenter = presenter;
            }

            /// <summary>
            /// A root never equals a non-root. Non-root nodes compare only by single type, so
            /// different instances of the same type count as equal.
            /// </summary>
            public override bool Equals(GaltaVan.Profiler.Memory.Graph.GraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> first, GaltaVan.Profiler.Memory.Graph.GraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> second)
            {
                if (first.IsRootNode)
                {
                    if (!second.IsRootNode)
                    {
                        return false;
                    }
                    return RootGraphPathPresenter.AreNodesEquivalent(first, second);
                }
                else
                {
                    GaltaVan.Metadata.Managed.ManagedType firstType = this.presenter.GetNodeType(first);
                    GaltaVan.Metadata.Managed.ManagedType managedType = this.presenter.GetNodeType(second);
                    return firstType == managedType;
                }
            }
            
            /// <summary>
            /// Mirrors Equals: a root adds its kind and flag hashes, plus the root's own hash for
            /// the same four kinds that AreNodesEquivalent checks with Matches. A non-root adds its
            /// type hash, or 0. Keep these kinds in step with AreNodesEquivalent, or equal nodes
            /// could hash differently.
            /// </summary>
            public override int GetHashCode(GaltaVan.Profiler.Memory.Graph.GraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> node)
            {
                int num = 0;
                GaltaVan.Profiler.Memory.Graph.RootGraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> rootGraphNode;
                GaltaVan.Profiler.Memory.RootReferrer root;
                if (node.IsRootNode)
                {
                    rootGraphNode = (node as GaltaVan.Profiler.Memory.Graph.RootGraphNode<GaltaVan.Profiler.Memory.TypeInstanceId>);
                    if (rootGraphNode != null)
                    {
                        root = rootGraphNode.Root;
                        num += root.RootType.GetHashCode() + root.RootFlags.GetHashCode();
                        switch (root.RootType)
                        {
                            case GaltaVan.Profiler.Memory.RootType.Local:
                            case GaltaVan.Profiler.Memory.RootType.Static:
                            case GaltaVan.Profiler.Memory.RootType.FinalizableObject:
                            case GaltaVan.Profiler.Memory.RootType.Handle:
                                {
                                    num += root.GetHashCode();
                                    break;
                                }
                        }
                    }
                    return num;
                }
                GaltaVan.Metadata.Managed.ManagedType managedType = this.presenter.GetNodeType(node);
                num += ((managedType == null) ? 0 : managedType.GetHashCode());
                return num;
            }
        }

        /// <summary>
        /// An immutable key for a path. The hash is computed once from the types and the root, and
        /// Equals compares the root first and then the types position by position.
        /// </summary>
        private sealed class PathKey
        {
            private readonly IList<GaltaVan.Metadata.Managed.ManagedType> types;
            private readonly GaltaVan.Profiler.Memory.Graph.GraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> rootNode;
            private int hashCode;
            
            internal PathKey(GaltaVan.Metadata.Managed.ManagedType[] types, GaltaVan.Profiler.Memory.Graph.GraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> rootNode)
            {
                this.types = types;
                this.rootNode = rootNode;
                this.ComputeHashCode(types);
            }

            /// <summary>
            /// Summing the type hashes ignores order. Example: [A, B] and [B, A] hash the same but
            /// are not equal, because Equals compares positions.
            /// </summary>
            private void ComputeHashCode(GaltaVan.Metadata.Managed.ManagedType[] pathTypes)
            {
                this.hashCode = 0;
                for (int i = 0; i < pathTypes.Length; i++)
                {
                    GaltaVan.Metadata.Managed.ManagedType managedType = pathTypes[i];
                    this.hashCode += ((managedType == null) ? 0 : managedType.GetHashCode());
                }
                GaltaVan.Profiler.Memory.Graph.RootGraphNode<GaltaVan.Profiler.Memory.TypeInstanceId> rootGraphNode = this.rootNode as GaltaVan.Profiler.Memory.Graph.RootGraphNode<GaltaVan.Profiler.Memory.TypeInstanceId>;
                if (rootGraphNode != null)
                {
                    GaltaVan.Profiler.Memory.RootReferrer root = rootGraphNode.Root;
                    this.hashCode += root.RootType.GetHashCode() + root.RootFlags.GetHashCode();
                    switch (root.RootType)
                    {
                        case GaltaVan.Profiler.Memory.RootType.Local:
                        case GaltaVan.Profiler.Memory.RootType.Static:
                        case GaltaVan.Profiler.Memory.RootType.FinalizableObject:
                        case GaltaVan.Profiler.Memory.RootType.Handle:
                            {
                                this.hashCode += root.GetHashCode();
                                break;
                            }
                    }
                }
            }

            /// <summary>
            /// A null other is never equal. Roots are compared first with AreNodesEquivalent, then
            /// the counts, then the types from the last one back.
            /// </summary>
            public bool Equals(RootGraphPathPresenter.PathKey other)
            {
                if (other == null)
                {
                    return false;
                }
                if (!RootGraphPathPresenter.AreNodesEquivalent(this.rootNode, other.rootNode))
                {
                    return false;
                }
                int num = this.types.Count;
                if (num != other.types.Count)
                {
                    return false;
                }
                for (int i = num - 1;  i >= 0;  i--)
                {
                    if (this.types[i] != other.types[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            
            /// <summary>
            /// Any object that is not a PathKey becomes null and compares unequal.
            /// </summary>
            public override bool Equals(object obj)
            {
                return this.Equals(obj as RootGraphPathPresenter.PathKey);
            }
            
            public override int GetHashCode()
            {
                return this.hashCode;
            }
        }
    }
}
