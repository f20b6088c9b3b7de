// The link lists of found analysis issues (no file held them), written from their caller, the
// duplicate instances analyser.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory.Analysis
{
    public partial class AnalysisIssue
    {
        /// <summary>
        /// The links with the repeats (equal links) merged into one; <paramref name="linkCount"/>
        /// is the number of links left.
        /// </summary>
        internal static ReadOnlyCollection<IssueLink> MergeDuplicateSets(IList<IssueLink> links, out int linkCount)
        {
            List<IssueLink> merged = new List<IssueLink>(links.Count);
            foreach (IssueLink link in links)
            {
                bool found = false;
                foreach (IssueLink mergedLink in merged)
                {
                    if (mergedLink.Equals(link))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                    merged.Add(link);
            }

            linkCount = merged.Count;
            return merged.AsReadOnly();
        }

        /// <summary>
        /// The link that opens <paramref name="filter"/>, the issue's view of
        /// <paramref name="baseFilter"/>.
        /// </summary>
        internal static IssueLink CreateFilterLink(ITypeInstancesFilter baseFilter, TypeInstancesFilterDefinition filter)
        {
            return new IssueDetailsLink(filter);
        }

        /// <summary>
        /// One link to each type that the issue data is found on.
        /// </summary>
        internal static ReadOnlyCollection<IssueLink> CreateTypeIssueLinks(IList<IssueData> issueData, out int linkCount)
        {
            List<IssueLink> links = new List<IssueLink>();
            HashSet<ManagedType> types = new HashSet<ManagedType>();
            foreach (IssueData data in issueData)
            {
                FilterAnalysisIssueData filterData = data as FilterAnalysisIssueData;
                InstanceIssueData instanceData = data as InstanceIssueData;
                ManagedType type = filterData != null ? filterData.Type : instanceData != null ? instanceData.Type : null;
                if (type != null && types.Add(type))
                    links.Add(new TypeIssueLink(type));
            }

            linkCount = links.Count;
            return links.AsReadOnly();
        }
    }
}
