using System.Collections.Generic;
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
        private readonly ComparisonIgnoredIssues ignoredIssues = new ComparisonIgnoredIssues();
        private readonly TypeInspectorEngine typeInspector = new TypeInspectorEngine();

        /// <summary>
        /// The ignored issues that the comparison applies before those of its session.
        /// </summary>
        internal ComparisonIgnoredIssues ComparisonIgnoredIssues
        {
            get { return this.ignoredIssues; }
        }

        /// <summary>
        /// The instances of the primary snapshot, with their roots.
        /// </summary>
        internal InstanceSnapshot PrimaryInstances
        {
            get { return this.primarySnapshot.Instances; }
        }

        internal TypeInspectorEngine TypeInspector
        {
            get { return this.typeInspector; }
        }

        /// <summary>
        /// An instance is large when both generation bits of its state are set (generation 3).
        /// </summary>
        internal bool IsLargeInstance(InstanceState state)
        {
            return TypeInstanceFilterSelector.GetGeneration(state) == 3;
        }

        /// <summary>
        /// True when the instance is in the primary snapshot and its runtime is included by the
        /// execution context filter: the instances that the analysers look at.
        /// </summary>
        internal bool IsAnalysedInstance(TypeInstanceId instanceId)
        {
            TypeInstance instance = this.GetTypeInstance(instanceId);
            return instance != null && this.ExecutionContextFilter.IsIncluded(instance.Runtime);
        }

        /// <summary>
        /// Runs the analysers over the comparison in the background, adding the issues found to
        /// <paramref name="analysisResult"/> (a new result when null), which the operation returns;
        /// stopped early, it returns <paramref name="analysisResult"/> as filled so far.
        /// <paramref name="comparedFilters"/> are the active filters that the analysers work on.
        /// </summary>
        public AsyncOp<AnalysisResult> AnalyseComparisonAsync(AnalysisSettings settings, IgnoredIssuesCollection[] ignoredIssues, AnalysisResult analysisResult, IList<ComparedFilterInfo> comparedFilters = null)
        {
            var opInfo = new OpInfo();
            var analyser = new ComparisonAnalyser(this, comparedFilters, analysisResult, settings, ignoredIssues, opInfo.Token);

            return new AsyncOp<AnalysisResult>(
                Task.Run(() => analyser.Analyse(AnalyserProfilerSessionType.Unmerged), opInfo.CancellationToken),
                opInfo, analysisResult);
        }
    }
}
