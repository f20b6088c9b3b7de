// The main body of AnalysisResult (no file held it), written from its callers: ComparisonAnalyser,
// IssueAnalyser, the main presenter, TypeInstanceDetailsPresenter and the types list.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using GaltaVan.Metadata.Managed;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory.Analysis
{
    public sealed partial class AnalysisResult
    {
        private readonly ProfilerComparison comparison;

        private readonly object syncRoot = new object();

        /// <summary>
        /// The instances found per instance issue, grouped by their managed type.
        /// </summary>
        private readonly Dictionary<AnalysisIssueId, Dictionary<ManagedType, IssueGroupedInstances>> instanceIssues =
            new Dictionary<AnalysisIssueId, Dictionary<ManagedType, IssueGroupedInstances>>();

        private readonly HashSet<KeyValuePair<Type, ProfiledProcess>> finishedAnalysers =
            new HashSet<KeyValuePair<Type, ProfiledProcess>>();

        private IgnoredIssuesCollection[] ignoredIssues;

        private IgnoredIssuesEvaluator ignoredEvaluator;

        private IssueSource issueSource;

        private bool onlyNewIssues;

        /// <summary>
        /// Set when issues were added since IncrementalResultsAvailable was last raised.
        /// </summary>
        private bool hasNewResults;

        public AnalysisResult(ProfilerComparison comparison)
        {
            if (comparison == null)
                throw new ArgumentNullException("comparison");

            this.comparison = comparison;
        }

        /// <summary>
        /// Raised through the comparison's EventInvoker while an analysis runs, when issues were
        /// added since the last time.
        /// </summary>
        public event EventHandler IncrementalResultsAvailable;

        public ProfilerComparison Comparison
        {
            get { return this.comparison; }
        }

        internal void SetOnlyNewIssues(bool onlyNew)
        {
            this.onlyNewIssues = onlyNew;
        }

        internal void SetIgnoredIssues(IgnoredIssuesCollection[] ignored, bool ignoreRuntimeIssues)
        {
            lock (this.syncRoot)
            {
                this.ignoredIssues = ignored;
                this.ignoredEvaluator = new IgnoredIssuesEvaluator(this.comparison, ignored, ignoreRuntimeIssues);
            }
        }

        internal bool IsAnalyserFinished(Type analyserType, ProfiledProcess process)
        {
            lock (this.syncRoot)
            {
                return this.finishedAnalysers.Contains(new KeyValuePair<Type, ProfiledProcess>(analyserType, process));
            }
        }

        internal void CompleteAnalyser(Type analyserType, ProfiledProcess process)
        {
            lock (this.syncRoot)
            {
                this.finishedAnalysers.Add(new KeyValuePair<Type, ProfiledProcess>(analyserType, process));
            }
        }

        /// <summary>
        /// Ends a run: the issues added since the last notification are announced.
        /// </summary>
        internal void OnAnalysisEnded()
        {
            this.OnProgress(this.comparison.EventInvoker);
        }

        internal void OnProgress(EventInvoker eventInvoker)
        {
            lock (this.syncRoot)
            {
                if (!this.hasNewResults)
                    return;

                this.hasNewResults = false;
            }

            eventInvoker.RaiseEvent(this.IncrementalResultsAvailable, this, EventArgs.Empty);
        }

        /// <summary>
        /// True when the issue is ignored for all sources, or, with a ManagedType or instance id
        /// as <paramref name="scope"/>, for that type or instance.
        /// </summary>
        internal bool IsIssueIgnored(AnalysisIssueId issueId, object scope)
        {
            lock (this.syncRoot)
            {
                if (scope is TypeInstanceId)
                    return this.IsIgnored(issueId, this.comparison.GetTypeInstance((TypeInstanceId)scope));

                return this.IsIgnored(issueId, scope as ManagedType, default(CallStackId));
            }
        }

        /// <summary>
        /// Adds an instance issue; false when the issue is ignored for the instance, when only new
        /// instances are analysed and it is not new, or when the type's list is full.
        /// </summary>
        internal bool AddInstanceIssue(AnalysisIssueId issueId, TypeInstanceId instanceId, params IssueLink[] links)
        {
            return this.AddInstanceIssue(issueId, instanceId, null, links, 0, null);
        }

        /// <summary>
        /// Adds an instance issue with a link to each of the instances that cause it (such as the
        /// delegates that root it), as AddInstanceIssue does.
        /// </summary>
        internal bool Add(AnalysisIssueId issueId, TypeInstanceId instanceId, IEnumerable<TypeInstanceId> causes)
        {
            var links = new List<IssueLink>();
            foreach (TypeInstanceId cause in causes)
                links.Add(new InstanceIssueLink(cause, true));
            return this.AddInstanceIssue(issueId, instanceId, links.ToArray());
        }

        /// <summary>
        /// Adds an instance issue with its source, links, count and tag, as AddInstanceIssue does.
        /// </summary>
        internal bool AddInstanceIssue(AnalysisIssueId issueId, TypeInstanceId instanceId, CombinedIssueSource issueSource, IssueLink[] links, int count, object tag)
        {
            TypeInstance instance = this.comparison.GetTypeInstance(instanceId);
            if (instance == null || (this.onlyNewIssues && !instance.IsNew))
                return false;

            lock (this.syncRoot)
            {
                if (this.IsIgnored(issueId, instance))
                    return false;

                Dictionary<ManagedType, IssueGroupedInstances> typeLists;
                if (!this.instanceIssues.TryGetValue(issueId, out typeLists))
                {
                    typeLists = new Dictionary<ManagedType, IssueGroupedInstances>();
                    this.instanceIssues.Add(issueId, typeLists);
                }

                IssueGroupedInstances instances;
                if (!typeLists.TryGetValue(instance.ManagedType, out instances))
                {
                    instances = new IssueGroupedInstances(instance.ManagedType);
                    typeLists.Add(instance.ManagedType, instances);
                }

                if (!instances.TryAdd(instanceId, issueSource, links, count, tag))
                    return false;

                this.hasNewResults = true;
                return true;
            }
        }

        /// <summary>
        /// Whether an instance issue of the kind has been found.
        /// </summary>
        internal bool HasInstanceIssue(AnalysisIssueId issueId)
        {
            lock (this.syncRoot)
            {
                Dictionary<ManagedType, IssueGroupedInstances> typeLists;
                return (this.instanceIssues.TryGetValue(issueId, out typeLists) && typeLists.Values.Any(instances => instances.Count > 0))
                    || this.HasIssueData(issueId);
            }
        }

        /// <summary>
        /// Removes the issues that the ignore rules (read again) now ignore.
        /// </summary>
        public void RemoveIgnoredIssues(bool ignoreRuntimeIssues)
        {
            lock (this.syncRoot)
            {
                if (this.ignoredIssues == null)
                    return;

                this.ignoredEvaluator = new IgnoredIssuesEvaluator(this.comparison, this.ignoredIssues, ignoreRuntimeIssues);

                foreach (var issuePair in this.instanceIssues)
                {
                    AnalysisIssueId issueId = issuePair.Key;
                    foreach (IssueGroupedInstances instances in issuePair.Value.Values)
                    {
                        instances.RemoveWhere(entry => this.IsIgnored(issueId, this.comparison.GetTypeInstance(entry.TypeInstanceId)));
                    }
                }

                this.RemoveIgnoredIssueData();
            }
        }

        /// <summary>
        /// The instance issues found on <paramref name="instanceId"/>.
        /// </summary>
        public FoundAnalysisIssue[] GetInstanceIssues(TypeInstanceId instanceId)
        {
            TypeInstance instance = this.comparison.GetTypeInstance(instanceId);
            var result = new List<FoundAnalysisIssue>();
            if (instance == null)
                return result.ToArray();

            lock (this.syncRoot)
            {
                foreach (var issuePair in this.instanceIssues)
                {
                    IssueGroupedInstances instances;
                    if (!issuePair.Value.TryGetValue(instance.ManagedType, out instances))
                        continue;

                    foreach (InstanceEntry entry in instances.Instances)
                    {
                        if (entry.TypeInstanceId != instanceId)
                            continue;

                        result.Add(new FoundAnalysisIssue(
                            IssueDetailsLevel.Instance,
                            null,
                            AnalysisIssueManager.GetIssue(issuePair.Key),
                            entry.Source,
                            entry.LinkList != null ? new ReadOnlyCollection<IssueLink>(entry.LinkList) : null,
                            1,
                            entry.Info));
                    }
                }

                this.AddIssueDataInstanceIssues(instance, result);
            }

            return result.ToArray();
        }

        /// <summary>
        /// The issues found on <paramref name="type"/>: each instance issue with the count of the
        /// type's instances that have it, and each issue kept as issue data for the type.
        /// </summary>
        public FoundAnalysisIssue[] GetTypeIssues(ManagedType type)
        {
            var result = new List<FoundAnalysisIssue>();
            lock (this.syncRoot)
            {
                foreach (var issuePair in this.instanceIssues)
                {
                    IssueGroupedInstances instances;
                    if (issuePair.Value.TryGetValue(type, out instances) && instances.Count > 0)
                        result.Add(new FoundAnalysisIssue(IssueDetailsLevel.Type, null, AnalysisIssueManager.GetIssue(issuePair.Key), null, null, instances.Count, null));
                }

                foreach (var issuePair in this.issueDataMap)
                {
                    IssueData data;
                    if (!issuePair.Value.TryGetValue(type, out data))
                        continue;

                    AnalysisIssue issue = AnalysisIssueManager.GetIssue(issuePair.Key);
                    FilterAnalysisIssueData typeData = data as FilterAnalysisIssueData;
                    InstanceIssueData instanceData = data as InstanceIssueData;
                    if (typeData != null)
                        result.Add(new FoundAnalysisIssue(IssueDetailsLevel.Type, null, issue, typeData.Source,
                            typeData.Links != null ? new ReadOnlyCollection<IssueLink>(typeData.Links) : null, typeData.Count, typeData.Data));
                    else if (instanceData != null && instanceData.InstanceCount > 0)
                        result.Add(new FoundAnalysisIssue(IssueDetailsLevel.Type, null, issue, instanceData.Source, null, instanceData.InstanceCount, null));
                }
            }

            return result.ToArray();
        }

        private bool IsIgnored(AnalysisIssueId issueId, TypeInstance instance)
        {
            if (instance == null || this.ignoredEvaluator == null)
                return false;

            if (this.issueSource == null)
                this.issueSource = new IssueSource(this.comparison.PrimaryProcess, this.comparison);

            // The instance itself, so that rules for instances and root paths can match it.
            this.issueSource.Init(instance);
            return this.ignoredEvaluator.IsIgnored(issueId, this.issueSource);
        }

        private bool IsIgnored(AnalysisIssueId issueId, ManagedType type, CallStackId callStackId)
        {
            if (this.ignoredEvaluator == null)
                return false;

            if (this.issueSource == null)
                this.issueSource = new IssueSource(this.comparison.PrimaryProcess, this.comparison);

            this.issueSource.Init(type, callStackId);
            return this.ignoredEvaluator.IsIgnored(issueId, this.issueSource);
        }

        /// <summary>
        /// An instance of a result list, with the links and data of its issue.
        /// </summary>
        private struct InstanceEntry
        {
            internal TypeInstanceId TypeInstanceId;
            internal CombinedIssueSource Source;
            internal IssueLink[] LinkList;
            internal object Info;
        }

        /// <summary>
        /// The instances of one type that have one issue.
        /// </summary>
        private abstract class InstanceStore
        {
            internal abstract ManagedType OwnerType { get; }

            internal abstract IEnumerable<InstanceEntry> Instances { get; }

            internal abstract IEnumerable<TypeInstanceId> InstanceIds { get; }

            internal abstract int Count { get; }

            internal abstract bool IsFull { get; }

            internal abstract bool Contains(TypeInstanceId instance);

            internal abstract void RemoveWhere(Predicate<InstanceEntry> predicate);
        }
    }
}
