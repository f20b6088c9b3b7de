/*
 * Builds a graph of shortest reference paths from GC roots to one origin instance, using the
 * reference data of a profiler comparison. BuildForward walks outward from the origin with a
 * ReferenceWalker that records a depth for each instance it reaches. Each referrer that the
 * reference tables report as referenced becomes the start of a path: AddItemToShortestPath gives
 * it a rooted node, attaches its root referrers, then goes breadth first through field references
 * to instances of strictly lower recorded depth, adding nodes and edges labelled with the field.
 * The graph and the work queue are fields shared by all these calls.
 */
using System;
using System.Collections.Generic;

using GaltaVan;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Class responsible for building a root graph. Not normally used outside GaltaVan.Profiler.Memory for NetMemProfiler .NET libraries.
    /// </summary>
    public class RootGraphBuilder
    {        
        // Logger
        private static readonly ILogger logger = LoggerManager.GetLogger("GaltaVan.Profiler.Memory.ComparisonHelpers.RootGraphRetriever");
        
        internal static readonly object SyncRoot = new object();
        /// <summary>
        /// Source of the reference tables used both to decide which referrers start a path and to
        /// list the root referrers of a node.
        /// </summary>
        private ProfilerComparison comparison;
        private object snapshotsLock;
        /// <summary>
        /// Optional worker for cancellation; CheckCancelled does nothing when it is null.
        /// </summary>
        private AsyncWorkerBase asyncWorkerBase;

        private ProfilerSession session;
        /// <summary>
        /// Gives the type accessor of an instance, which supplies both its field references and the
        /// raw bytes used to label edges.
        /// </summary>
        private SnapInstanceMap snapInstanceMap;
        private NonRootedInstanceMap nonRootedInstanceMap;
        private TypeInstanceId originInstanceId;
        /// <summary>
        /// Referrer-to-referenced pairs that the walk must not follow; null means no pair is
        /// excluded.
        /// </summary>
        private ICollection<InstanceReference> ignoredRoots;
        private ICollection<RootReferrer> ignoredRootReferrers;
        /// <summary>
        /// Filter applied when a referrer's field references are read, so only references it passes
        /// can become edges.
        /// </summary>
        private ReferencesFilter origFilter;
        /// <summary>
        /// One queue shared by every AddItemToShortestPath call; each call clears it first, so
        /// calls must not overlap.
        /// </summary>
        private Queue<TypeInstanceId> queue;
        /// <summary>
        /// Largest recorded depth of any instance added as the start of a path.
        /// </summary>
        private int maxBuiltDepth;
        /// <summary>
        /// The graph being filled; RootGraph returns this same object, and
        /// AddNextLevelNonShortestPaths passes it on.
        /// </summary>
        private InstanceRootGraph shortestRootPaths;
        private List<RelatedInstancesNode> relatedInstancesNodes;

        private const GraphElementType InitGraphElementType = GraphElementType.Held | GraphElementType.Reachable | GraphElementType.Referrer;
        /// <summary>
        /// Marks an unknown distance. A depth equal to it is not incremented, since adding one
        /// would wrap to int.MinValue in unchecked arithmetic.
        /// </summary>
        private const int MaxLevel = int.MaxValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="RootGraphBuilder"/> class.
        /// </summary>
        /// <param name="comparison">The comparison.</param>
        /// <param name="originInstanceId">The origin managed type to find references for.</param>
        /// <param name="shortestRootPathsGraph">Previously found shortestRootPathsGraph.</param>
        public RootGraphBuilder(ProfilerComparison comparison, TypeInstanceId originInstanceId, InstanceRootGraph shortestRootPathsGraph)
            :this(comparison, originInstanceId, null, null, shortestRootPathsGraph)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RootGraphBuilder"/> class.
        /// </summary>
        /// <param name="comparison">The comparison.</param>
        /// <param name="originInstanceId">The origin managed type to find references for.</param>
        public RootGraphBuilder(ProfilerComparison comparison, TypeInstanceId originInstanceId)
            : this(comparison, originInstanceId, null, null, null)
        {
        }

        /// <summary>
        /// Walks references from the origin and reports each pair, with the depth dictionary, to
        /// the callback built in BuildForward.
        /// </summary>
        private ReferenceWalker walker;

        private struct DepthStackItem
        {
            internal TypeInstanceId InstanceId;
            internal int ReferrerDepth;

            internal DepthStackItem(TypeInstanceId instanceId, int referrerDepth)
            {
                InstanceId = instanceId;
                ReferrerDepth = referrerDepth;
            }
        }

        /// <summary>
        /// Gets the built root graph.
        /// </summary>
        public RootGraph<TypeInstanceId> RootGraph
        {
            get { return this.shortestRootPaths; }
        }

        /// <summary>
        /// Adds the next level of non-shortest root paths to the root graph.
        /// </summary>
        /// <param name="worker">The worker used to check for cancellation.</param>
        public void AddNextLevelNonShortestPaths(AsyncWorkerBase worker)
        {
            // The builder receives the graph object itself together with the worker, so whatever
            // it adds goes into the graph that RootGraph returns.
            var builder = new NonShortestPathsBuilder(this.comparison, this.shortestRootPaths, worker);
            builder.Build();
        }

        /// <summary>
        /// Gets the related instances nodes found while building the graph.
        /// </summary>
        /// <returns>The related instances nodes, or <c>null</c> if there are none.</returns>
        public RelatedInstancesNode[] GetRelatedInstancesNodes()
        {
            // Returns null rather than an empty array when no list was created, so callers must
            // check for null. ToArray gives a separate array that later changes to the list do not
            // reach.
            if (this.relatedInstancesNodes == null)
            {
                return null;
            }

            return this.relatedInstancesNodes.ToArray();
        }

        private void BuildForward(bool keepNonRootedRefs)
        {
            // For each reference the walk meets, stops at pairs listed in ignoredRoots and
            // otherwise lets the walk continue.
            ReferenceWalkerAction FollowReferenceCallback(TypeInstanceId referrerInstanceId, TypeInstanceId referencedInstanceId, Dictionary<TypeInstanceId, int> instanceDepths)
            {
                if (this.ignoredRoots != null)
                {
                    if (this.ignoredRoots.Contains(new InstanceReference(referrerInstanceId, referencedInstanceId)))
                    {
                        return ReferenceWalkerAction.NoFollowReference;
                    }
                }

                // A referrer that the reference tables report as referenced, given the ignored
                // root referrers, starts a path. The path back toward the origin is built at once
                // from the depth dictionary the walker passes in.
                if (this.comparison.ReferenceTables.AreReferenced(referrerInstanceId, this.ignoredRootReferrers))
                {
                    this.AddItemToShortestPath(referrerInstanceId, instanceDepths, keepNonRootedRefs);
                }

                return ReferenceWalkerAction.Follow;
            }

            var callback = new ReferenceWalkerWithDepthCallback(FollowReferenceCallback);
            // The ShortestPath calculated states are cleared only after the walk, once all nodes
            // and edges from this pass have been added.
            this.walker.Walk(this.originInstanceId, true, callback);
            this.shortestRootPaths.ClearCalculatedStates(GraphElementType.ShortestPath);
        }
        
        private delegate ReferenceWalkerAction FollowReferenceCallbackDelegate(TypeInstanceId referrerInstanceId, Dictionary<TypeInstanceId, int> instanceDepths);

        /// <summary>
        /// Builds the part of the path that leads from one starting instance down to the origin.
        /// For example, a start at depth 3 gets a rooted node at distance 3, its roots at 4, then
        /// edges to referenced instances at depth 2, from those to depth 1, and so on down to the
        /// origin.
        /// </summary>
        private void AddItemToShortestPath( TypeInstanceId itemInstanceId, Dictionary<TypeInstanceId, int> instanceDepths, bool keepNonRootedRefs)
        {
            Queue<TypeInstanceId> queue = this.queue;

            // Ids left behind by an earlier call that stopped partway would otherwise be expanded
            // here.
            queue.Clear(); // Just in case
            queue.Enqueue( itemInstanceId );

            // Create a new node for the instance
            int itemDepth1 = instanceDepths[itemInstanceId];

            ItemGraphNode<TypeInstanceId> originNode;
            // The dictionary lookup just above throws KeyNotFoundException if the start has no
            // recorded depth. Its node is flagged ShortestPath and Root before its root referrers
            // are attached.
            shortestRootPaths.GetInstanceNode(itemInstanceId, GraphElementType.ShortestPath | GraphElementType.Root, itemDepth1, out originNode);
            AddReferrers(originNode, keepNonRootedRefs);

            this.maxBuiltDepth = Math.Max( itemDepth1, this.maxBuiltDepth );

            while (queue.Count > 0)
            {
                TypeInstanceId refererInstanceId = queue.Dequeue();
                // Only referenced instances whose depth is strictly below this one are followed,
                // so the depth falls at every step and the loop ends.
                int enqueud = instanceDepths[refererInstanceId];

                // The node is always present here, because an id is enqueued only after
                // GetInstanceNode has added it.
                ItemGraphNode<TypeInstanceId> referrerNode = this.shortestRootPaths[refererInstanceId];
                
                var referrerTypeAccessor = this.snapInstanceMap.GetTypeInstanceAccessor(refererInstanceId);
                FieldReferences fieldReferences = referrerTypeAccessor.GetFieldReferences(this.origFilter);

                using (IEnumerator<FieldReference> enumerator = fieldReferences.GetReferencesEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        FieldReference field = enumerator.Current;
                        if (instanceDepths.TryGetValue(field.InstanceId, out int referencedDepth))
                        {
                            // For a referrer at depth 3, a field reaching an instance at depth 2
                            // is followed, while fields reaching depth 3, depth 5 or an instance
                            // absent from the dictionary are skipped.
                            if (referencedDepth < enqueud)
                            {
                                ItemGraphNode<TypeInstanceId> referencedNode;
                                // Only a newly created node is enqueued, so an instance already in
                                // the graph is not expanded again, though the edge to it is still
                                // set below.
                                if (this.shortestRootPaths.GetInstanceNode(field.InstanceId, GraphElementType.ShortestPath, referencedDepth, out referencedNode) == GraphUpdateResult.New)
                                {
                                    queue.Enqueue(field.InstanceId);
                                }

                                // Weak root referrers of the referenced node are attached only
                                // when non-rooted references are kept.
                                if( keepNonRootedRefs )
                                {
                                    AddWeakRootReferrers(referencedNode);
                                }

                                // The edge records the referrer field that holds the reference,
                                // with a references count of 1.
                                GraphEdgeData<TypeInstanceId> edgeData = GetStructuredField(GraphElementType.ShortestPath, ref referrerTypeAccessor, field.FieldIndex);

                                // Ensure edge is added
                                this.shortestRootPaths.SetReference(referrerNode, referencedNode, edgeData);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decodes the field index against the referrer's type info and raw bytes, then wraps the
        /// result in edge data whose common field starts with a count of 1.
        /// </summary>
        private GraphEdgeData<TypeInstanceId> GetStructuredField(GraphElementType type, ref TypeInstanceAccessor referrerTypeAccessor, int fieldRef)
        {
            StructuredField field = FieldReference.CreateStructuredField(fieldRef, this.session.GetTypeInfo(referrerTypeAccessor.TypeId), this.session, referrerTypeAccessor.ReadBytes(), true);
            var edgeData =  this.shortestRootPaths.GetInstanceEdgeData(type, field);
            return edgeData;
        }

        /// <summary>
        /// Adds a root node for each root referrer of the item and an edge from that root to the
        /// item. Weak roots are skipped unless obsoleteParam is true; the caller passes its
        /// keepNonRootedRefs value.
        /// </summary>
        private void AddReferrers(ItemGraphNode<TypeInstanceId> itemNode, bool obsoleteParam)
        {
            uint nodeId = itemNode.NodeId.ToValue();

            _ = this.comparison.InstanceReferences;
            var rootReferrers = this.comparison.ReferenceTables.GetRootReferrers(nodeId);

            // Roots sit one step beyond the item: an item at distance 3 gives root nodes at 4.
            int itemDepth = itemNode.ShortestDistance;
            if (itemDepth < MaxLevel)
                // Only for real shortest depth
                itemDepth++;

             foreach( RootReferrer rootReferrer in rootReferrers )
            {
                GraphElementType edgeType;
                if ( (rootReferrer.RootFlags & RootFlags.WeakRef) != 0 )
                {
                    if (!obsoleteParam) continue;
                    
                    edgeType = GraphElementType.Weak;
                }
                else
                {
                    edgeType = GraphElementType.ShortestPath;
                }

                // Find/Add node for referring root
                RootGraphNode<TypeInstanceId> rootedNode;
                // Finds the node for this root, or adds one at the computed distance.
                shortestRootPaths.GetRootNode(rootReferrer,  itemDepth, out rootedNode);

                // Add edge root => item
                this.shortestRootPaths.SetReference(rootedNode, itemNode, shortestRootPaths.GetInstanceEdgeData(edgeType));
           }
        }

        /// <summary>
        /// Adds only weak root referrers, and only to nodes already on a shortest path. A node that
        /// is not yet rooted is then also flagged Root and Weak, and each weak root edge carries
        /// both ShortestPath and Weak.
        /// </summary>
        private void AddWeakRootReferrers(ItemGraphNode<TypeInstanceId> itemNode)
        {
            if ((itemNode.NodeType & GraphElementType.ShortestPath) == 0)
            {
                return;
            }

            uint nodeId = itemNode.NodeId.ToValue();

            _ = this.comparison.InstanceReferences;
            var rootReferrers = this.comparison.ReferenceTables.GetRootReferrers(nodeId);

            int itemDepth = itemNode.ShortestDistance;
            if (itemDepth < MaxLevel)
                itemDepth++;

            foreach (RootReferrer rootReferrer in rootReferrers)
            {
                if ((rootReferrer.RootFlags & RootFlags.WeakRef) != 0)
                {
                    if (!itemNode.IsRootedNode)
                    {
                        itemNode.NodeType |= GraphElementType.Root | GraphElementType.Weak;
                    }

                    // Find/Add node for referring root
                    RootGraphNode<TypeInstanceId> rootedNode;
                    shortestRootPaths.GetRootNode(rootReferrer, itemDepth, out rootedNode);

                    // Add edge root => item
                    GraphElementType edgeType = GraphElementType.ShortestPath | GraphElementType.Weak;
                    this.shortestRootPaths.SetReference(rootedNode, itemNode, shortestRootPaths.GetInstanceEdgeData(edgeType));
                }
            }
        }

        /// <summary>
        /// Sets the flag on existing nodes for the given ids only when the graph's contents lack
        /// it; ids with no node are skipped.
        /// </summary>
        private void MarkNodes(GraphElementType elementType, ICollection<TypeInstanceId> instanceIds, GraphElementType otherElementType)
        {
            if ((this.shortestRootPaths.Contents & elementType) == 0)
            {
                foreach (TypeInstanceId instanceId in instanceIds)
                {
                    ItemGraphNode<TypeInstanceId> node = this.shortestRootPaths[instanceId];
                    if (node != null)
                    {
                        node.NodeType |= elementType;
                    }
                }
            }
        }

        /// <summary>
        /// Throws through the worker when cancellation was requested; with no worker it returns at
        /// once.
        /// </summary>
        private void CheckCancelled()
        {
            if (this.asyncWorkerBase != null)
            {
                this.asyncWorkerBase.CheckCancelled();
            }
        }
    }
}
