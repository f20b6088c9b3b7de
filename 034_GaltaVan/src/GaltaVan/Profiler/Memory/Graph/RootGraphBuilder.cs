/*
 * Builds the root graph for a single origin instance. The public constructors chain to the
 * internal one, which records the graph's current MaxDepth. AddShortestRootPaths takes the
 * comparison's read lock, returns early if shortest paths are present, and otherwise hands the
 * origin as a one-element array to the base-class overload, which writes the new minimum available
 * referrer depth back. Non-shortest paths for the next level come from a separate builder over the
 * same RootGraph.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using GaltaVan.Diagnostics;
using GaltaVan.Memory;
using GaltaVan.Threading;
using Ref = GaltaVan.Profiler.Memory.RefFiltering;
using C = GaltaVan.Profiler.Memory.ComparisonHelpers;

namespace GaltaVan.Profiler.Memory.Graph
{
    public class RootGraphBuilder : RootGraphBuilderBase
    {
        private static readonly ILogger s_Logger = LoggerManager.GetLogger("GaltaVan.Profiler.Memory.ComparisonHelpers.RootGraphBuilder");
        internal static readonly object s_RootMutex = new object();

        private int minAvailableReferrerDepth;
        private const int CurrentOnlyDepth = int.MaxValue;
        private const GraphElementType HeldReachableReferrerType = GraphElementType.Held | GraphElementType.Reachable | GraphElementType.Referrer;

        public RootGraphBuilder(ProfilerComparison comparison, TypeInstanceId originInstanceId,
            InstanceRootGraph shortestRootPathsGraph)
            : this(comparison, originInstanceId, (ICollection<C.IdMappings>)null, null, shortestRootPathsGraph)
        {
        }

        public RootGraphBuilder(
             ProfilerComparison comparison,
             TypeInstanceId originInstanceId)
            : this(comparison, originInstanceId, null, null, null)
        {

        }

        internal RootGraphBuilder(
              ProfilerComparison comparison,
              TypeInstanceId originInstanceId,
            ICollection<C.IdMappings> roots,
        ICollection<RootReferrer> unknownRootReferrers,
              InstanceRootGraph shortestRootPathsGraph)
            : base(comparison, originInstanceId, roots, unknownRootReferrers, shortestRootPathsGraph)
        {
            // Starts from the graph's current MaxDepth; AddShortestRootPaths replaces it through
            // its out argument.
            this.minAvailableReferrerDepth = this.RootGraph.MaxDepth;
        }

        public void AddNextLevelNonShortestPaths(AsyncWorkerBase worker)
        {
            // Each call creates a fresh builder over the same RootGraph; unlike
            // AddShortestRootPaths, this method takes no read lock and has no early-return check.
            var builder = new C.NonShortestRootPathsBuilder(this.InstanceComparison, this.RootGraph, worker);
            builder.Build();
        }

        public void AddShortestRootPaths(bool includeWeakRoots, AsyncWorkerBase worker)
        {
            this.InstanceComparison.EnterRead();
            try
            {
                // Only add shortest paths if not already added, i.e. this is the first request for a level 1
                if ((this.RootGraph.Contents & GraphContents.ShortestPath) != GraphContents.None)
                {
                    return;
                }

                // Only the origin given to the constructor is searched, and includeWeakRoots is
                // passed through unchanged.
                this.AddShortestRootPaths(new[] { OriginInstanceId }, this.RootGraph, includeWeakRoots, null, 0, worker, out minAvailableReferrerDepth);
            }
            finally
            {
                this.InstanceComparison.LeaveRead();
            }
        }
    }
}
