/*
 * Builds a root graph in a profiler comparison, either for one origin instance or, when the origin
 * id is Empty, for a set of origin referrers. Every public constructor funnels into the last
 * internal one, passing null for the values it does not supply, and the base class does the setup.
 * maxDepth starts from the graph's MaxDepth. AddShortestRootPaths fills in shortest paths under
 * the snapshot read lock, and AddNextLevelNonShortestPaths hands the graph to an
 * ItemMergeOperation.
 */
using A;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Threading;
using System;
using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory.Graph
{
    public class RootGraphBuilder : RootGraphBuilderBase
    {
        private static readonly ILogger logger = LoggerManager.GetLogger("-GaltaVan.Profiler.Memory.ComparisonHelpers.RootGraphBuilder");

        private const int AllDistances = int.MaxValue;

        private const GraphElementType FocusPathEdgeTypes = GraphElementType.Held | GraphElementType.Reachable | GraphElementType.Referrer;

        internal static readonly object LockObj = new object();
        /// <summary>
        /// Starts as RootGraph.MaxDepth and is overwritten by the out parameter of
        /// AddShortestPaths.
        /// </summary>
        private int maxDepth;

        #region Constructors
        /// <summary>
        /// Passes the existing shortest-paths graph on and uses its roots as this builder's
        /// included roots.
        /// </summary>
        public RootGraphBuilder(ProfilerComparison comparison,
          TypeInstanceId originInstanceId,
           InstanceRootGraph shortestRootPathsGraph
           )
          : this(comparison,
                     originInstanceId,
                     (ICollection<InstanceReference>?)null,
                     (ICollection<RootReferrer>?)null,
                     shortestRootPathsGraph,
                     shortestRootPathsGraph.IncludedRoots)
        { }

        public RootGraphBuilder(ProfilerComparison comparison,
          TypeInstanceId originInstanceId,
          InstanceGraphRoots includedRoots)
          : this(comparison,
                     originInstanceId,
                       (ICollection<InstanceReference>?)null,
                       (ICollection<RootReferrer>?)null,
                       (InstanceRootGraph?)null,
                     includedRoots)
        { }


        /// <summary>
        /// Converts the resource instance id to a TypeInstanceId before delegating.
        /// </summary>
        public RootGraphBuilder(ProfilerComparison comparison,
          ResourceInstanceId originInstanceId,
          InstanceGraphRoots includedRoots
          )
            : this(comparison,
                     TypeInstanceId.FromInstanceId(originInstanceId),
                       (ICollection<InstanceReference>?)null,
                       (ICollection<RootReferrer>?)null,
                       (InstanceRootGraph?)null,
                     includedRoots)
        { }


        /// <summary>
        /// The Empty origin id marks a build with several origins, and AddShortestRootPaths then
        /// starts from originReferrers instead of a single instance.
        /// </summary>
        public RootGraphBuilder(ProfilerComparison comparison,
          IEnumerable<TypeInstanceId> originReferrers,
          InstanceGraphRoots includedRoots)
            : this(comparison,
                     TypeInstanceId.Empty,
                       originReferrers,
                       (ICollection<InstanceReference>?)null,
                       (ICollection<RootReferrer>?)null,
                       (InstanceRootGraph?)null,
                     includedRoots)
        { }

        internal RootGraphBuilder(ProfilerComparison comparison,
          TypeInstanceId originInstanceId,
          ICollection<InstanceReference>? originItemReferrers,
          ICollection<RootReferrer>? originRootReferrers,
          InstanceRootGraph? shortestRootPathsGraph,
          InstanceGraphRoots includedRoots
          )
          : this(comparison,
                     originInstanceId,
                       null,
                       originItemReferrers,
                       originRootReferrers,
                       shortestRootPathsGraph,
                     includedRoots)
        { }

        internal RootGraphBuilder(ProfilerComparison comparison,
          TypeInstanceId originInstanceId,
          IEnumerable<TypeInstanceId>? originReferrers,
          ICollection<InstanceReference>? originItemReferrers,
          ICollection<RootReferrer>? originRootReferrers,
          InstanceRootGraph? shortestRootPathsGraph,
          InstanceGraphRoots includedRoots
          )
          : base(comparison,
                     originInstanceId,
                     originReferrers,
                     originItemReferrers,
                     originRootReferrers,
                     shortestRootPathsGraph,
                     includedRoots
                     )
        {
            this.maxDepth = this.RootGraph.MaxDepth;
        }
        #endregion Constructors

        #region Public methods

        /// <summary>
        /// The operation receives the snapshot lock and the graph and does the work itself. This
        /// method takes no lock.
        /// </summary>
        public void AddNextLevelNonShortestPaths(OpInfoToken opInfo)
        {
            var op = new ItemMergeOperation(snapshotLock: this.SnapshotsLock,
                this.RootGraph, opInfo);

            op.Execute();
        }


        /// <summary>
        /// Returns early when the graph already has ShortestPath contents, so a repeated call adds
        /// nothing. The read lock is held for the whole build. With an Empty origin id the search
        /// starts from OriginReferrers as the first layer, and otherwise from the single origin
        /// instance. The starting depth is 0, and maxDepth receives the out value.
        /// </summary>
        public void AddShortestRootPaths(bool includeWeakRoots, OpInfoToken opInfo)
        {
            using (var lockInfo = this.SnapshotsLock.EnterRead())
            {
                if ((this.RootGraph.Contents & GraphElementType.ShortestPath) != 0)
                    return;

                if (this.OriginInstanceId == TypeInstanceId.Empty)
                {
                    AddShortestPaths(this.OriginReferrers, // previousLayer
                        this.RootGraph,
                        includeWeakRoots,
                        null,
                        0,
                        opInfo,
                        out this.maxDepth);
                }
                else
                {
                    AddShortestPaths(new TypeInstanceId[] { this.OriginInstanceId }, // previousLayer
                        this.RootGraph,
                        includeWeakRoots,
                        null,
                        0,
                        opInfo,
                        out this.maxDepth);
                }
            }
        }
        #endregion Public methods
    }
}
