/*
 * Builds, collapses and labels the shortest paths from a chosen type instance to its GC roots, and
 * defines when paths and nodes count as equal. CreateRootGraphOperation starts an asynchronous
 * build for the current target, CollapseRootGraph folds the finished graph, and
 * CreatePathViewItems turns each requested path into labelled view items with navigation flags.
 * The collapse helper is shared state: it is cleared whenever a build starts and recreated against
 * the current collapsed graph on the next path request. Non-root nodes compare by managed type;
 * root nodes compare by root kind and flags, and for some kinds also by referrer.
 */
using System;
using System.Collections.Generic;
using GaltaVan.NetMemProfiler.Application;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Diagnostics;
using GaltaVan.UI.Plots;
using GaltaVan.Collections.Generic;
using GaltaVan.Indexing;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Threading;
using GaltaVan.UI;
using GaltaVan;
using GaltaVan.NetMemProfiler.Data;

namespace MemoryProfilerPresenters
{
	internal sealed class RootGraphPresenter2 : RootGraphPresenterBase<TypeInstanceId>
	{
		/// <summary>
		/// Built lazily from the collapsed graph and reset when a new build begins, so
		/// referring-field lookups never use a helper made for an earlier graph.
		/// </summary>
		private PathCollapseHelper collapseHelper;

		internal RootGraphPresenter2(PresenterContext context, ViewModel<TypeInstanceId> viewModel) : base(context, viewModel)
		{
			// Registers the clear-search-path command at construction, so it works before any
			// graph has been built.
			InitializeCommandBindings(viewModel);
		}

		private void InitializeCommandBindings(ViewModel<TypeInstanceId> viewModel)
		{
			var view = viewModel.View;
			view.CommandBindings.Add(new UICommandBinding(CommonPresenterCommands.EditSearchPathClearSearchPath,
				delegate(object sender, ProcessUICommandEventArgs e)
				{
					this.ClearSearchPath(view);
					e.Handled = true;
				}));
		}

		protected override AsyncOp<RootGraph<TypeInstanceId>> CreateRootGraphOperation()
		{
			// Cleared before the early return as well, so a helper tied to the previous graph is
			// dropped even when no new graph is built.
			collapseHelper = null;
			if (TargetNodeId == TypeInstanceId.Empty)
			{
				// With no target instance selected, the method returns null instead of an
				// operation.
				return null;
			}

			RootGraphBuilder builder = new RootGraphBuilder(ProfilerComparison, TargetNodeId);
			// The builder is created on the calling thread but filled inside the worker delegate.
			// The worker is passed to AddShortestRootPaths, and the finished RootGraph becomes the
			// operation's result.
			return ProfilerComparison.ExecuteAsync<RootGraph<TypeInstanceId>>(
				new AsyncWorkerMethodInvoker<RootGraph<TypeInstanceId>>(delegate(AsyncWorkerBase worker)
				{
					builder.AddShortestRootPaths(false, worker);
					return builder.RootGraph;
				}));
		}

		protected override CollapsedRootGraph<TypeInstanceId> CollapseRootGraph(RootGraph<TypeInstanceId> rootGraph)
		{
			ProfilerComparison comparison = ProfilerComparison;
			// The cast expects the graph made by the instance builder; any other RootGraph subtype
			// throws InvalidCastException here.
			InstanceRootGraph instanceGraph = (InstanceRootGraph)rootGraph;

			CollapseSettings settings = new CollapseSettings();
			// Layer width is left unbounded, shortest-root-path height is capped at 100, and root
			// nodes are not collapsed.
			settings.MaxLayerWidth = int.MaxValue;
			settings.MaxShortestRootPathHeight = 100;
			settings.CollapseRootNodes = false;

			return new CollapsedInstanceRootGraph(comparison, instanceGraph, settings);
		}

		protected override IList<RootGraphPathViewItem<TypeInstanceId>> CreatePathViewItems(GraphPathRequest<TypeInstanceId> rootPath, IList<PathEntry> parentGraphs)
		{
			CollapsedRootGraph<TypeInstanceId> graph = Graph;
			// Created on first use after each build, because CreateRootGraphOperation sets it back
			// to null.
			if (collapseHelper == null)
			{
				collapseHelper = new PathCollapseHelper(ProfilerComparison, graph);
			}

			List<RootGraphPathViewItem<TypeInstanceId>> pathItems = new List<RootGraphPathViewItem<TypeInstanceId>>();

			// A null path yields an empty list.
			if (rootPath != null)
			{
				IList<PathNodeEntry<TypeInstanceId>> entries = rootPath.Entries;
				// The first entry only seeds previousNode, and items are made from index 1 on. An
				// entry list of n nodes therefore gives n-1 items, each labelled with the field
				// through which it refers to the node before it.
				GraphNode<TypeInstanceId> previousNode = entries[0].Node;

				for (int i = 1; i < entries.Count; i++)
				{
					PathNodeEntry<TypeInstanceId> entry = entries[i];
					GraphNode<TypeInstanceId> currentNode = entry.Node;
					TypeLabel nodeItem = null;

					if (!currentNode.IsRootNode)
					{
						InstanceCollapsedGraphNode collapsedNode = currentNode as InstanceCollapsedGraphNode;
						if (collapsedNode != null)
						{
							ManagedType singleType = null;
							// The node is named only when exactly one type was collapsed into it.
							// With two or more types, singleType stays null and the label falls
							// back to a type count.
							if (collapsedNode.CollapsedTypes.Count == 1)
							{
								foreach (ManagedType type in collapsedNode.CollapsedTypes.Keys)
								{
									singleType = type;
									break;
								}
							}

							int? referenceCount;
							// Looks up the field linking currentNode and previousNode.
							// referenceCount may carry a count even when no single field is found.
							StructuredField field = collapseHelper.GetReferringField(currentNode, previousNode, false, out referenceCount);
							string fieldText = "";
							if (field != null)
							{
								fieldText = field.GetFullName(SyntaxLanguage.CSharp);
								// referenceCount is nullable, so a null count fails this test;
								// only counts above one add the extra-references note.
								if (referenceCount > 1)
								{
									fieldText += string.Format(CultureSettings.Culture, "{0} (+{1:N0} references)", field, referenceCount - 1);
								}
							}
							else if (referenceCount.HasValue)
							{
								// When there is no field but the count is known, a count of 5
								// gives "(5 references)".
								fieldText += string.Format(CultureSettings.Culture, "({0:N0} references)", referenceCount);
							}

							int instanceCount = entry.MergedNodes.Count;
							string detailText;
							if (fieldText.Length > 0)
							{
								// For example, 3 merged instances with field text F give "(3
								// instances).F".
								detailText = string.Format(CultureSettings.Culture, "({0:N0} instances).{1}", instanceCount, fieldText);
							}
							else
							{
								detailText = string.Format(CultureSettings.Culture, "({0:N0} instances)", instanceCount);
							}

							if (singleType != null)
							{
								nodeItem = new TypeLabel(singleType.Namespace, singleType.NestedName, detailText);
							}
							else
							{
								// For example, four collapsed types give "(4 types)" with an empty
								// namespace.
								string typesText = string.Format(CultureSettings.Culture, "({0:N0} types)", collapsedNode.CollapsedTypes.Count);
								nodeItem = new TypeLabel("", typesText, detailText);
							}
						}
						else
						{
							// Any non-root node that is not a collapsed node is treated as an item
							// node; the cast throws for anything else.
							ItemGraphNode<TypeInstanceId> itemNode = (ItemGraphNode<TypeInstanceId>)currentNode;
							TypeInstanceId instanceId = itemNode.NodeId;
							TypeInstance instance = ProfilerComparison.GetTypeInstance(instanceId);
							ManagedType instanceType = instance.ManagedType;

							int? referenceCount;
							StructuredField field = collapseHelper.GetReferringField(currentNode, previousNode, false, out referenceCount);
							string fieldText = "";
							if (field != null)
							{
								fieldText = field.GetFullName(SyntaxLanguage.CSharp);
								if (referenceCount > 1)
								{
									fieldText += string.Format(CultureSettings.Culture, "{0:N0} (+{1:N0} references)", field, referenceCount - 1);
								}
							}
							else if (referenceCount.HasValue)
							{
								fieldText += string.Format(CultureSettings.Culture, "({0:N0} references)", referenceCount);
							}

							int instanceCount = entry.MergedNodes.Count;
							string detailText;
							// Several merged instances are shown by count, and a single instance
							// by its id. For example, instance id X with field text F gives "X.F".
							if (instanceCount > 1)
							{
								if (fieldText.Length > 0)
								{
									detailText = string.Format(CultureSettings.Culture, "({0:N0} instances).{1}", instanceCount, fieldText);
								}
								else
								{
									detailText = string.Format(CultureSettings.Culture, "({0:N0} instances)", instanceCount);
								}
							}
							else if (fieldText.Length > 0)
							{
								detailText = string.Format(CultureSettings.Culture, "{0}.{1}", instanceId, fieldText);
							}
							else
							{
								detailText = string.Format(CultureSettings.Culture, "{0}", instanceId);
							}

							nodeItem = new TypeLabel(instanceType.Namespace, instanceType.NestedName, detailText);
						}
					}
					else
					{
						RootGraphNode<TypeInstanceId> rootNode = (RootGraphNode<TypeInstanceId>)currentNode;
						// A root entry standing for several merged roots gets a merged label that
						// carries the count; a lone root gets a plain root label.
						if (entry.MergedNodes.Count > 1)
						{
							nodeItem = RootLabelFormatter.CreateMergedRootLabel(rootNode.Root, ProfilerComparison, true, entry.MergedNodes.Count);
						}
						else
						{
							nodeItem = RootLabelFormatter.CreateRootLabel(rootNode.Root, ProfilerComparison, true);
						}
					}

					// Flags are read from parentGraphs at the same index i, so parentGraphs needs
					// at least as many entries as the path.
					RootGraphPathViewItem<TypeInstanceId> pathItem = new RootGraphPathViewItem<TypeInstanceId>(currentNode, nodeItem, GetPathNodeFlags(parentGraphs, currentNode, i));
					pathItems.Add(pathItem);
					// Advanced after each item so the next iteration finds the field referring to
					// this node.
					previousNode = currentNode;
				}
			}

			return pathItems;
		}

		/// <summary>
		/// Tells whether alternative nodes exist before or after this node at the same path
		/// position. With three nodes at the position and this node at index 1, both HasPrevious
		/// and HasNext are set; at index 0, only HasNext is set. When the position holds a single
		/// node, or the node is not found there, the result is None.
		/// </summary>
		private static PathNodeFlags GetPathNodeFlags(IList<PathEntry> parentGraphs, GraphNode<TypeInstanceId> node, int index)
		{
			PathEntry entry = parentGraphs[index];
			PathNodeFlags flags = PathNodeFlags.None;
			if (entry.Nodes.Count > 1)
			{
				int nodeIndex = entry.Nodes.IndexOf(node);
				if (nodeIndex >= 0)
				{
					if (nodeIndex > 0)
					{
						flags |= PathNodeFlags.HasPrevious;
					}
					if (nodeIndex < entry.Nodes.Count - 1)
					{
						flags |= PathNodeFlags.HasNext;
					}
				}
			}
			return flags;
		}

		/// <summary>
		/// Builds a key that identifies a path by the managed types of its non-root nodes plus an
		/// optional trailing root. A four-node path ending in a root gives three types and that
		/// root node. An empty path gives no types and a null root.
		/// </summary>
		protected override object CreatePathKey(IList<GraphNode<TypeInstanceId>> path)
		{
			ArgumentCheck.RequireNonNull(path, "path");

			int pathCount = path.Count;

			GraphNode<TypeInstanceId> rootNode = null;

			if (path.Count > 0)
			{
				GraphNode<TypeInstanceId> lastNode = path[pathCount - 1];
				if (lastNode.IsRootNode)
				{
					rootNode = lastNode;
					pathCount--;
				}
			}

			ManagedType[] types = new ManagedType[pathCount];

			// We skip the last node here if it's a root node. 
			for (int i = 0; i < pathCount; i++)
			{
				GraphNode<TypeInstanceId> node = path[i];
				if (node.IsRootNode)
				{
					// Only the last position may hold a root; a root anywhere earlier is rejected.
					throw new ArgumentException("Root node found within path", "path");
				}
				else
				{
					// Collapsed nodes with several types give null here, so such positions compare
					// equal to each other inside the key.
					ManagedType type = GetManagedType(node);
					types[i] = type;
				}
			}

			return new PathKey(types, rootNode);
		}

		protected override IEqualityComparer<GraphNode<TypeInstanceId>> CreateNodeComparer()
		{
			return new NodeEqualityComparer(this);
		}

		/// <summary>
		/// Item nodes resolve through their type instance, and collapsed nodes yield a type only
		/// when exactly one type was collapsed. Every other case returns null.
		/// </summary>
		private ManagedType GetManagedType(GraphNode<TypeInstanceId> node)
		{
			ManagedType managedType = null;
			ItemGraphNode<TypeInstanceId> itemNode = node as ItemGraphNode<TypeInstanceId>;
			if (itemNode != null)
			{
				TypeInstance instance = ProfilerComparison.GetTypeInstance(itemNode.NodeId);
				managedType = instance.ManagedType;
			}
			else
			{
				InstanceCollapsedGraphNode collapsedNode = node as InstanceCollapsedGraphNode;
				if (collapsedNode != null && collapsedNode.CollapsedTypes.Count == 1)
				{
					foreach (ManagedType type in collapsedNode.CollapsedTypes.Keys)
					{
						managedType = type;
						break;
					}
				}
			}
			return managedType;
		}

		/// <summary>
		/// Two root nodes are equivalent when root type and flags match; for finalization, handle,
		/// static and thread roots the referrers must also match. Non-roots compare by reference.
		/// </summary>
		internal static bool AreEquivalentNodes(GraphNode<TypeInstanceId> a, GraphNode<TypeInstanceId> b)
		{
			RootGraphNode<TypeInstanceId> aRoot = a as RootGraphNode<TypeInstanceId>;
			RootGraphNode<TypeInstanceId> bRoot = b as RootGraphNode<TypeInstanceId>;
			// If only one side is a root, the call falls to the final reference test, so a root
			// never matches a non-root. Two null nodes count as equivalent.
			if ((aRoot != null) && (bRoot != null))
			{
				RootReferrer aRef = aRoot.Root;
				RootReferrer bRef = bRoot.Root;
				if (aRef.RootType == bRef.RootType && aRef.RootFlags == bRef.RootFlags)
				{
					switch (aRef.RootType)
					{
						case RootType.Finalization:
						case RootType.Handle:
						case RootType.Static:
						case RootType.Thread:
							// For these four root kinds the referrers must also pass Matches;
							// other kinds are equal on root type and flags alone.
							if (!aRef.Matches(bRef)) return false;
							break;
						default:
							break;
					}
					return true;
				}
				return false;
			}
			return a == b;
		}

        #region Nested type: NodeEqualityComparer

        private sealed class NodeEqualityComparer : EqualityComparer<GraphNode<TypeInstanceId>>
        {
            private readonly RootGraphPresenter2 _outer;

            internal NodeEqualityComparer(RootGraphPresenter2 outer)
            {
                _outer = outer;
            }

            public override bool Equals(GraphNode<TypeInstanceId> x, GraphNode<TypeInstanceId> y)
            {
                // Roots are equal only to roots, and are compared through AreEquivalentNodes.
                // Non-roots are equal when GetManagedType returns the same type, including when
                // both return null.
                if (x.IsRootNode)
                {
                    if (!y.IsRootNode)
                    {
                        return false;
                    }
                    return RootGraphPresenter2.AreEquivalentNodes(x, y);
                }

                ManagedType xType = _outer.GetManagedType(x);
                ManagedType yType = _outer.GetManagedType(y);

                return xType == yType;
            }

            public override int GetHashCode(GraphNode<TypeInstanceId> obj)
            {
                int hash = 0;
                // Mirrors Equals. Roots hash by root type plus flags, adding the referrer's own
                // hash for the same four kinds that AreEquivalentNodes checks with Matches.
                // Non-roots hash by managed type, with null counting as zero.
                if (obj.IsRootNode)
                {
                    RootGraphNode<TypeInstanceId> rootNode = obj as RootGraphNode<TypeInstanceId>;
                    if (rootNode != null)
                    {
                        RootReferrer r = rootNode.Root;

                        hash = r.RootType.GetHashCode() + r.RootFlags.GetHashCode();

                        switch (r.RootType)
                        {
                            case RootType.Finalization:
                            case RootType.Static:
                            case RootType.Thread:
                            case RootType.Handle:
                                hash += r.GetHashCode();
                                break;
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    ManagedType type = _outer.GetManagedType(obj);
                    hash += (type != null) ? type.GetHashCode() : 0;
                }
                return hash;
            }
        }

        #endregion


        #region Nested type: PathKey

        /// <summary>
        /// A class that encapsulates and defines path equality.
        /// </summary>
        private sealed class PathKey
        {
            private readonly ManagedType[] _path;
            private readonly GraphNode<TypeInstanceId> _root;

            /// <summary>
            /// Computed once in the constructor from the readonly fields, which never change
            /// afterwards.
            /// </summary>
            private int _hashCode;

            internal PathKey(ManagedType[] path, GraphNode<TypeInstanceId> root)
            {
                _path = path;
                _root = root;

                ComputeHashCode(path);
            }

            private void ComputeHashCode(ManagedType[] path)
            {
                // Summing the type hashes makes the hash independent of order, while Equals
                // compares position by position; equal keys still get equal sums. For example,
                // [A,B] and [B,A] share a hash but are not equal.
                _hashCode = 0;
                for (int i = 0; i < path.Length; i++)
                {
                    ManagedType type = path[i];
                    _hashCode += (type != null) ? type.GetHashCode() : 0;
                }
                RootGraphNode<TypeInstanceId> rootNode = _root as RootGraphNode<TypeInstanceId>;
                if (rootNode != null)
                {
                    RootReferrer r = rootNode.Root;

                    _hashCode += r.RootType.GetHashCode() + r.RootFlags.GetHashCode();

                    switch (r.RootType)
                    {
                        case RootType.Finalization:
                        case RootType.Static:
                        case RootType.Thread:
                        case RootType.Handle:
                            _hashCode += r.GetHashCode();
                            break;
                        default:
                            break;
                    }
                }
            }

            public bool Equals(PathKey other)
            {
                if (other == null)
                {
                    return false;
                }
                // Roots are compared first. Two keys without a root both hold null and pass
                // through the reference test in AreEquivalentNodes.
                if (!AreEquivalentNodes(_root, other._root))
                {
                    return false;
                }
                int len = _path.Length;
                if (len != other._path.Length)
                {
                    return false;
                }
                // The lengths are known to match here, so the walk from the end compares the types
                // nearest the root first.
                for (int i = len - 1; i >= 0; i--)
                {
                    if (_path[i] != other._path[i])
                    {
                        return false;
                    }
                }
                return true;
            }

            public override bool Equals(object obj)
            {
                // Any object that is not a PathKey becomes null and compares unequal.
                return Equals(obj as PathKey);
            }

            public override int GetHashCode()
            {
                return _hashCode;
            }
        }

        #endregion
    }
}
