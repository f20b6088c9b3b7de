// The issue data of AnalysisResult (no file held it), written from its caller, the duplicate
// instances analyser: the data an analyser keeps per issue and type, and the type issues.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory.Analysis
{
    public sealed partial class AnalysisResult
    {
        /// <summary>
        /// The issue data per issue kind, one for each managed type.
        /// </summary>
        private readonly Dictionary<AnalysisIssueId, Dictionary<ManagedType, IssueData>> issueDataMap =
            new Dictionary<AnalysisIssueId, Dictionary<ManagedType, IssueData>>();

        internal IssueData FindIssueData(AnalysisIssueId issueId, ManagedType type)
        {
            lock (this.syncRoot)
            {
                Dictionary<ManagedType, IssueData> typeData;
                IssueData data;
                if (type != null && this.issueDataMap.TryGetValue(issueId, out typeData) && typeData.TryGetValue(type, out data))
                    return data;
                return null;
            }
        }

        /// <summary>
        /// Adds (or replaces) the issue data of its type.
        /// </summary>
        internal void AddIssueData(AnalysisIssueId issueId, InstanceIssueData data)
        {
            lock (this.syncRoot)
            {
                this.SetIssueData(issueId, data.Type, data);
            }
        }

        internal void RemoveIssueData(AnalysisIssueId issueId, ManagedType type)
        {
            lock (this.syncRoot)
            {
                Dictionary<ManagedType, IssueData> typeData;
                if (this.issueDataMap.TryGetValue(issueId, out typeData) && typeData.Remove(type))
                    this.hasNewResults = true;
            }
        }

        /// <summary>
        /// Drops all the issue data of a kind, so that it can be found anew.
        /// </summary>
        internal void InvalidateIssueData(AnalysisIssueId issueId)
        {
            lock (this.syncRoot)
            {
                if (this.issueDataMap.Remove(issueId))
                    this.hasNewResults = true;
            }
        }

        internal IEnumerable<IssueData> FetchAllIssueData(AnalysisIssueId issueId)
        {
            lock (this.syncRoot)
            {
                Dictionary<ManagedType, IssueData> typeData;
                if (this.issueDataMap.TryGetValue(issueId, out typeData))
                    return new List<IssueData>(typeData.Values);
                return new IssueData[0];
            }
        }

        /// <summary>
        /// Adds (or replaces) a type issue found on <paramref name="type"/>; false when the issue
        /// is ignored for the type.
        /// </summary>
        internal bool AddIssue(AnalysisIssueId issueId, ManagedType type, CombinedIssueSource issueSource, IssueLink[] links, int count, object data)
        {
            lock (this.syncRoot)
            {
                if (this.IsIssueIgnored(issueId, type))
                    return false;

                this.SetIssueData(issueId, type, new FilterAnalysisIssueData(type, issueSource, links, count, data));
                return true;
            }
        }

        /// <summary>
        /// Holds the result while an analyser changes issue data it has added, so that nobody reads
        /// it half changed; the change is announced when the returned object is disposed.
        /// </summary>
        internal IDisposable BeginMerging()
        {
            return new MergeScope(this);
        }

        /// <summary>
        /// Whether issue data of the kind holds any instance or type; called under the lock.
        /// </summary>
        private bool HasIssueData(AnalysisIssueId issueId)
        {
            Dictionary<ManagedType, IssueData> typeData;
            if (!this.issueDataMap.TryGetValue(issueId, out typeData))
                return false;

            foreach (IssueData data in typeData.Values)
            {
                InstanceIssueData instanceData = data as InstanceIssueData;
                if (instanceData == null || instanceData.InstanceCount > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds the instance issues that issue data holds for <paramref name="instance"/>; called
        /// under the lock.
        /// </summary>
        private void AddIssueDataInstanceIssues(TypeInstance instance, List<FoundAnalysisIssue> result)
        {
            foreach (var issuePair in this.issueDataMap)
            {
                IssueData data;
                issuePair.Value.TryGetValue(instance.ManagedType, out data);
                InstanceIssueData instanceData = data as InstanceIssueData;
                if (instanceData == null || !instanceData.ContainsInstance(instance.InstanceId))
                    continue;

                foreach (InstanceIssueItem item in instanceData.InstanceItems)
                {
                    if (item.InstanceId != instance.InstanceId)
                        continue;

                    result.Add(new FoundAnalysisIssue(IssueDetailsLevel.Instance, null, AnalysisIssueManager.GetIssue(issuePair.Key),
                        instanceData.Source, item.Links != null ? new ReadOnlyCollection<IssueLink>(item.Links) : null, 1, item.Data));
                }
            }
        }

        /// <summary>
        /// Removes from the issue data the instances that the ignore rules now ignore; called under
        /// the lock.
        /// </summary>
        private void RemoveIgnoredIssueData()
        {
            foreach (var issuePair in this.issueDataMap)
            {
                AnalysisIssueId issueId = issuePair.Key;
                foreach (IssueData data in issuePair.Value.Values)
                {
                    InstanceIssueData instanceData = data as InstanceIssueData;
                    if (instanceData != null)
                        instanceData.RemoveInstances(item => this.IsIgnored(issueId, this.comparison.GetTypeInstance(item.InstanceId)));
                }
            }
        }

        private void SetIssueData(AnalysisIssueId issueId, ManagedType type, IssueData data)
        {
            Dictionary<ManagedType, IssueData> typeData;
            if (!this.issueDataMap.TryGetValue(issueId, out typeData))
            {
                typeData = new Dictionary<ManagedType, IssueData>();
                this.issueDataMap.Add(issueId, typeData);
            }

            typeData[type] = data;
            this.hasNewResults = true;
        }

        private sealed class MergeScope : IDisposable
        {
            private AnalysisResult result;

            internal MergeScope(AnalysisResult result)
            {
                this.result = result;
                Monitor.Enter(result.syncRoot);
            }

            public void Dispose()
            {
                if (this.result != null)
                {
                    this.result.hasNewResults = true;
                    Monitor.Exit(this.result.syncRoot);
                    this.result = null;
                }
            }
        }
    }
}
