using System.Collections.Generic;
using System.Threading.Tasks;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory
{
    public partial class ProfilerComparison
    {
        /// <summary>
        /// Finds the shortest root paths of the given instances of the primary snapshot, merging
        /// the paths that pass the same types and fields (see ComparisonTypeRootPathsRetriever).
        /// </summary>
        public Task<RetrievedTypeRootPaths> GetShortestTypeRootPathsAsync(IList<TypeInstanceId> instanceIds, bool staticRootsFirst, int wantedDepth, RootPathTrunc wantTruncate, int maxTotalEntries, int maxPathInstances, OpInfoToken opInfo)
        {
            var retriever = new ComparisonTypeRootPathsRetriever(this, this.Version, instanceIds, staticRootsFirst, wantedDepth, wantTruncate, maxTotalEntries, maxPathInstances, opInfo);
            return Task.Run(() => retriever.RetrieveRootPaths(), opInfo.CancellationToken);
        }
    }
}
