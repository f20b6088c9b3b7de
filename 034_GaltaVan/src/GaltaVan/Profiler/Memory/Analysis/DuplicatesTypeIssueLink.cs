using System;
using System.Collections.Generic;
using System.Linq;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Link to a type with sets of duplicate instances, for the issue IssueId. The duplicated size
    /// of the sets is known once their sizes have been calculated (HasAdditionalInstancesCount).
    /// </summary>
    public class DuplicatesTypeIssueLink : TypeIssueLink
    {
        private readonly AnalysisIssueId issueId;
        private readonly DuplicateInstancesSet[] sets;
        private readonly ExtendedSize? duplicatesSize;

        public DuplicatesTypeIssueLink(AnalysisIssueId issueId, ManagedType type, IEnumerable<DuplicateInstancesSet> sets, ExtendedSize? duplicatesSize)
            : base(type)
        {
            this.issueId = issueId;
            this.sets = sets.ToArray();
            this.duplicatesSize = duplicatesSize;
        }

        public AnalysisIssueId IssueId
        {
            get { return this.issueId; }
        }

        public IList<DuplicateInstancesSet> Sets
        {
            get { return this.sets; }
        }

        public bool HasAdditionalInstancesCount
        {
            get { return this.duplicatesSize.HasValue; }
        }

        public long DuplicatedBytesCount
        {
            get { return this.duplicatesSize.HasValue ? this.duplicatesSize.Value.BytesCount : 0; }
        }

        /// <summary>
        /// The instances of all the sets.
        /// </summary>
        public int TotalInstancesCount
        {
            get { return this.sets.Sum(set => set.Instances.Count); }
        }

        public override bool Equals(IssueLink other)
        {
            DuplicatesTypeIssueLink link = other as DuplicatesTypeIssueLink;
            return base.Equals(other) && link.issueId == this.issueId && link.sets.SequenceEqual(this.sets);
        }
    }
}
