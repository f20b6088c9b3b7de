using System.Threading.Tasks;

using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The automatic analysis of the compared snapshots.
    /// </summary>
    public partial class ProfilerComparison
    {
        /// <summary>
        /// Runs the analysers over the comparison in the background, adding the issues found to
        /// <paramref name="analysisResult"/> (a new result when null), which the operation returns.
        /// </summary>
        public AsyncOp<AnalysisResult> AnalyseComparisonAsync(AnalysisSettings settings, IgnoredIssuesCollection[] ignoredIssues, AnalysisResult analysisResult)
        {
            var opInfo = new OpInfo();
            var analyser = new ComparisonAnalyser(this, null, analysisResult, settings, ignoredIssues, opInfo.Token);

            return new AsyncOp<AnalysisResult>(
                Task.Run(() => analyser.Analyse(AnalyserProfilerSessionType.Unmerged), opInfo.CancellationToken),
                opInfo);
        }
    }
}
