/*
 * Storage item for a collection of ignored issues. On request it builds a fresh list of item
 * wrappers, one per stored ignored issue, and can leave out runtime issues.
 */
using System.Collections.Generic;

using GaltaVan;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Storage;

using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Presenters;

namespace GaltaVan.NetMemProfiler.Presenters
{
    internal class IgnoredIssuesStorageItem : StorableStorageItem<IgnoredIssue>
    {
        /// <summary>
        /// Passes true for the base's clone flag, the parameter called cloneStorage in the
        /// single-type storage item.
        /// </summary>
        internal IgnoredIssuesStorageItem(string name, 
            ProfilerStorageType storageType, IgnoredIssuesCollection collection)
            : base(name, storageType, collection, true)
        { }

        /// <summary>
        /// Every call creates new IgnoredIssueItem wrappers, so each one does its own issue lookup.
        /// For example, with three stored issues of which one is runtime, false returns two items
        /// and true returns three.
        /// </summary>
        internal IList<StorableItem<IgnoredIssue>> GetIgnoreIssueItems(bool includeRuntimeIssues)
        {
            List<StorableItem<IgnoredIssue>> ignoredIssues = new List<StorableItem<IgnoredIssue>>();

            foreach (IgnoredIssue ignoredIssue in this.Storage.Collection)
            {
                if (includeRuntimeIssues || !ignoredIssue.IsRuntimeIssue)
                    ignoredIssues.Add(new IgnoredIssueItem(this, ignoredIssue));
            }

            return ignoredIssues;
        }
    }
}
