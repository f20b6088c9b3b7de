/*
 * Grows an instance root graph by one level of non-shortest root paths while holding the
 * comparison's read lock. Execute derives the new level from the item nodes' stored levels,
 * collects the instances of the previous level, then links each one's referrers into the graph
 * with non-shortest edges and finally flags the graph as holding non-shortest paths.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory.Graph
{
    /// <summary>
    /// Adds the next level of non-shortest root paths to a root graph: the referrers of the
    /// instances added by the previous level (of all the graph's instances at the first level),
    /// with their edges. Instances already in the graph only gain the edge.
    /// </summary>
    internal sealed class ItemMergeOperation
    {
        private readonly ProfilerComparison snapshotLock;
        private readonly InstanceRootGraph graph;
        private readonly OpInfoToken opInfo;

        internal ItemMergeOperation(ProfilerComparison snapshotLock, InstanceRootGraph graph, OpInfoToken opInfo)
        {
            this.snapshotLock = snapshotLock;
            this.graph = graph;
            this.opInfo = opInfo;
        }

        internal void Execute()
        {
            using (this.snapshotLock.EnterRead())
            {
                // The new level is one past the highest set level, e.g. levels 1 and 2 give 3;
                // int.MaxValue means unset and is skipped, which also avoids overflow on the +1.
                int level = 1;
                foreach (ItemGraphNode<TypeInstanceId> node in this.graph.ItemNodes)
                {
                    if (node.NonShortestRootPathLevel != int.MaxValue)
                        level = Math.Max(level, node.NonShortestRootPathLevel + 1);
                }

                // Ids are copied first because adding referrers below changes the item node
                // collection being enumerated.
                var previousLevel = new List<TypeInstanceId>();
                foreach (ItemGraphNode<TypeInstanceId> node in this.graph.ItemNodes)
                {
                    if (level == 1 || node.NonShortestRootPathLevel == level - 1)
                        previousLevel.Add(node.ItemId);
                }

                foreach (TypeInstanceId instanceId in previousLevel)
                {
                    // Cancellation is checked once per instance, and only when an op token was
                    // given.
                    if (this.opInfo != null)
                        this.opInfo.CancellationToken.ThrowIfCancellationRequested();

                    foreach (TypeInstanceId referrerId in RootGraphBuilderBase.GetReferrers(this.snapshotLock, instanceId))
                    {
                        ItemGraphNode<TypeInstanceId> referrer = this.graph[referrerId];
                        // Only a new referrer gets this level; an existing node keeps its flags
                        // and level.
                        if (referrer == null)
                            this.graph.AddNodeIfNotExists(referrerId, GraphElementType.NonShortestPath, int.MaxValue, int.MaxValue, level, out referrer);
                        // An edge that already exists is left as it is.
                        this.graph.AddHeldBackReference(referrer, this.graph[instanceId], this.graph.CreateData(GraphElementType.NonShortestPath));
                    }
                }

                this.graph.SetContents(GraphElementType.NonShortestPath);
            }
        }
    }
}
