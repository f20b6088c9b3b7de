using System.Threading.Tasks;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;

namespace ProfilerSessions
{
    /// <summary>
    /// The update of a comparison after peak snapshots were collected into its session without one
    /// of them being shown: the comparison is made again of the snapshots it shows.
    /// </summary>
    internal sealed class PeakSnapshotJob
    {
        private readonly ProfilerComparison comparison;

        internal PeakSnapshotJob(ProfilerComparison comparison)
        {
            this.comparison = comparison;
        }

        internal void Run(OpInfoToken token)
        {
            this.RunAsync(token).Wait();
        }

        internal Task RunAsync(OpInfoToken token)
        {
            if (this.comparison == null || this.comparison.PrimarySnapshot == null || this.comparison.PrimarySnapshot.IsEmpty)
                return Task.FromResult(false);
            return this.comparison.CompareSnapshotsAsync(this.comparison.PrimarySnapshot, this.comparison.ComparisonSnapshot, token);
        }
    }
}
