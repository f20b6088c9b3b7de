/*
 * Presents root paths for single instances and groups them by shape rather than by object. A path
 * key keeps the managed type of each non-root node plus the final root node, and the node comparer
 * treats two ordinary nodes as equal when they map to the same ManagedType object. Root nodes are
 * compared through AreSameNode, which checks root type and flags and, for some root types, the
 * root referrer itself. The hash codes in the comparer and in PathKey follow that same rule, so
 * equal items hash alike.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.UI;

namespace App.Views
{
    internal sealed partial class InstanceRootPathPresenter : RootPathPresenterBase<TypeInstanceId>
    {
        internal InstanceRootPathPresenter(StdProfilerMainView host, InstanceSetModel<TypeInstanceId> view)
            : base(host, view)
        {
            RegisterCommands(view);
        }

        private void RegisterCommands(InstanceSetModel<TypeInstanceId> view)
        {
            var retrieveList = view.RetrieveList;
            retrieveList.CommandBindings.Add(new UICommandBinding(ItemCommands.ShowInstance,
                new ProcessUICommandEventHandler(delegate(object sender, ProcessUICommandEventArgs e)
                {
                    ShowSelectedInstance(retrieveList);
                    e.Handled = true;
                })));
        }

        /// <summary>
        /// Yields HasPrevious when the node is not the first of the entry's nodes and HasNext when
        /// it is not the last. An entry with one node, or a node not in the list, gives None. For
        /// example, with three nodes, index 0 gives HasNext, index 1 gives both flags and index 2
        /// gives HasPrevious.
        /// </summary>
        private static PathNodeFlags GetPathNodeFlags(IList<PathEntry> entries, GraphNode<TypeInstanceId> node, int index)
        {
            PathEntry entry = entries[index];
            PathNodeFlags flags = PathNodeFlags.None;
            if (entry.Nodes.Count > 1)
            {
                int nodeIndex = entry.Nodes.IndexOf(node);
                if (nodeIndex >= 0)
                {
                    if (nodeIndex > 0)
                        flags |= PathNodeFlags.HasPrevious;
                    if (nodeIndex < entry.Nodes.Count - 1)
                        flags |= PathNodeFlags.HasNext;
                }
            }
            return flags;
        }

        /// <summary>
        /// Only the last node may be a root: it is split off into the key's root slot and the rest
        /// become types. So [A, B, root] gives types [type of A, type of B] plus that root, while
        /// an empty path gives no types and a null root. A root anywhere else throws
        /// ArgumentException.
        /// </summary>
        protected override object CreatePathKey(IList<GraphNode<TypeInstanceId>> path)
        {
            ArgumentChecks.NotNull(path, "path");
            int count = path.Count;
            GraphNode<TypeInstanceId> rootNode = null;
            if (path.Count > 0)
            {
                GraphNode<TypeInstanceId> lastNode = path[count - 1];
                if (lastNode.IsRootNode)
                {
                    rootNode = lastNode;
                    count--;
                }
            }

            ManagedType[] types = new ManagedType[count];
            for (int i = 0; i < count; i++)
            {
                GraphNode<TypeInstanceId> node = path[i];
                if (node.IsRootNode)
                    throw new ArgumentException("Root node found within path", "path");

                ManagedType type = GetNodeType(node);
                types[i] = type;
            }
            return new PathKey(types, rootNode);
        }

        protected override IEqualityComparer<GraphNode<TypeInstanceId>> CreateNodeComparer()
        {
            return new PathEqualityComparer(this);
        }

        /// <summary>
        /// Two root nodes match when root type and flags agree and, where HasRootIdentity holds,
        /// their referrers match. Any other pair, including a root against a non-root, matches only
        /// by reference, so two nulls also match; PathKey relies on this for keys without a root.
        /// </summary>
        internal static bool AreSameNode(GraphNode<TypeInstanceId> first, GraphNode<TypeInstanceId> second)
        {
            RootGraphNode<TypeInstanceId> firstRootNode = first as RootGraphNode<TypeInstanceId>;
            RootGraphNode<TypeInstanceId> secondRootNode = second as RootGraphNode<TypeInstanceId>;
            if (firstRootNode != null && secondRootNode != null)
            {
                RootReferrer firstRoot = firstRootNode.Root;
                RootReferrer secondRoot = secondRootNode.Root;
                if (firstRoot.RootType != secondRoot.RootType || firstRoot.RootFlags != secondRoot.RootFlags)
                    return false;

                if (HasRootIdentity(firstRoot.RootType) && !firstRoot.Matches(secondRoot))
                    return false;

                return true;
            }
            return (object)first == (object)second;
        }

        /// <summary>
        /// Uses the numeric enum value, 0 through 3 inclusive, to choose which root types are
        /// compared by referrer as well as by type and flags.
        /// </summary>
        private static bool HasRootIdentity(RootType rootType)
        {
            int value = (int)rootType;
            return value >= 0 && value <= 3;
        }

        private sealed class PathEqualityComparer : EqualityComparer<GraphNode<TypeInstanceId>>
        {
            private InstanceRootPathPresenter m_presenter;

            internal PathEqualityComparer(InstanceRootPathPresenter presenter)
            {
                m_presenter = presenter;
            }

            /// <summary>
            /// A root x equals only a root y that passes AreSameNode; otherwise the nodes are equal
            /// when GetNodeType returns the very same ManagedType instance for both.
            /// </summary>
            public override bool Equals(GraphNode<TypeInstanceId> x, GraphNode<TypeInstanceId> y)
            {
                if (x.IsRootNode)
                {
                    if (!y.IsRootNode)
                        return false;
                    return AreSameNode(x, y);
                }

                ManagedType xType = m_presenter.GetNodeType(x);
                ManagedType yType = m_presenter.GetNodeType(y);
                return (object)xType == (object)yType;
            }

            /// <summary>
            /// Hashes from the same fields Equals uses: a root adds its referrer's hash only when
            /// HasRootIdentity holds, and a node whose type is null contributes 0.
            /// </summary>
            public override int GetHashCode(GraphNode<TypeInstanceId> node)
            {
                int hashCode = 0;
                if (node.IsRootNode)
                {
                    RootGraphNode<TypeInstanceId> rootNode = node as RootGraphNode<TypeInstanceId>;
                    if (rootNode != null)
                    {
                        RootReferrer root = rootNode.Root;
                        hashCode += root.RootType.GetHashCode() + root.RootFlags.GetHashCode();
                        if (HasRootIdentity(root.RootType))
                            hashCode += root.GetHashCode();
                    }
                    return hashCode;
                }

                ManagedType type = m_presenter.GetNodeType(node);
                hashCode += type != null ? type.GetHashCode() : 0;
                return hashCode;
            }
        }

        private sealed class PathKey
        {
            private IList<ManagedType> m_types;
            private GraphNode<TypeInstanceId> m_rootNode;
            private int m_hashCode;

            internal PathKey(ManagedType[] types, GraphNode<TypeInstanceId> rootNode)
            {
                m_types = types;
                m_rootNode = rootNode;
                ComputeHashCode(types);
            }

            /// <summary>
            /// The sum of type hashes ignores order, so [A, B] and [B, A] share a hash and are told
            /// apart only by Equals; the root part mirrors PathEqualityComparer.GetHashCode.
            /// </summary>
            private void ComputeHashCode(ManagedType[] types)
            {
                m_hashCode = 0;
                for (int i = 0; i < types.Length; i++)
                {
                    ManagedType type = types[i];
                    m_hashCode += type != null ? type.GetHashCode() : 0;
                }

                RootGraphNode<TypeInstanceId> rootNode = m_rootNode as RootGraphNode<TypeInstanceId>;
                if (rootNode != null)
                {
                    RootReferrer root = rootNode.Root;
                    m_hashCode += root.RootType.GetHashCode() + root.RootFlags.GetHashCode();
                    if (HasRootIdentity(root.RootType))
                        m_hashCode += root.GetHashCode();
                }
            }

            /// <summary>
            /// Compares the root first, then the count, then each type by reference from the last
            /// position back to the first.
            /// </summary>
            public bool Equals(PathKey other)
            {
                if (other == null)
                    return false;

                if (!AreSameNode(m_rootNode, other.m_rootNode))
                    return false;

                int count = m_types.Count;
                if (count != other.m_types.Count)
                    return false;

                for (int i = count - 1; i >= 0; i--)
                {
                    if ((object)m_types[i] != (object)other.m_types[i])
                        return false;
                }
                return true;
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as PathKey);
            }

            public override int GetHashCode()
            {
                return m_hashCode;
            }
        }
    }
}
