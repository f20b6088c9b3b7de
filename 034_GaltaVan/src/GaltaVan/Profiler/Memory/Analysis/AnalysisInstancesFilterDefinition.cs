using System;
using System.Collections.Generic;
using GaltaVan.IO;
using GaltaVan.Metadata.Managed;
using GaltaVan.Serialization;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Base of the filter definitions that select the instances having one of a set of analysis
    /// issues in the comparison's active analysis result, of one type or of all types.
    /// </summary>
    public abstract class AnalysisInstancesFilterDefinition : TypeInstancesFilterDefinition
    {
        private AnalysisIssueId[] issueIds;

        private PersistableType type;

        /// <summary>
        /// Single-issue form; the filter name comes from GetTitle.
        /// </summary>
        protected AnalysisInstancesFilterDefinition(AnalysisIssue issue, PersistableType type)
            : this(GetTitle(issue, type), new[] { issue.IssueId }, type)
        {
        }

        protected AnalysisInstancesFilterDefinition(string name, AnalysisIssueId[] issueIds, PersistableType type)
            : base(name)
        {
            this.issueIds = issueIds;
            this.type = type;
        }

        /// <summary>
        /// This constructor sets neither field; ReadCore is the only other place that assigns them.
        /// </summary>
        internal AnalysisInstancesFilterDefinition(HierarchicalReader reader)
            : base(reader)
        {
        }

        /// <summary>
        /// The name of the filter of <paramref name="issue"/>: its title, and the type when there is one.
        /// </summary>
        internal static string GetTitle(AnalysisIssue issue, PersistableType type)
        {
            // For example, "Title (TypeName)", or just "Title" when type is null.
            return type != null ? string.Format("{0} ({1})", issue.Title, type.ToString()) : issue.Title;
        }

        internal AnalysisIssueId[] GetIssueIds()
        {
            // Returns a copy, so callers cannot change the filter's issue set.
            return (AnalysisIssueId[])this.issueIds.Clone();
        }

        public PersistableType Type
        {
            get { return this.type; }
        }

        public override bool IsSingleType
        {
            get { return this.type != null; }
        }

        public override bool RequiresAnalysisResult
        {
            get { return true; }
        }

        public override bool NeedAnalysisUpdate(ICollection<AnalysisIssueId> changedIssues)
        {
            // A null set means the changed issues are unknown, so an update is always needed.
            // Otherwise an update is needed only if one of this filter's ids changed.
            return changedIssues == null || Array.Exists(this.issueIds, changedIssues.Contains);
        }

        public override ITypeInstancesFilter CreateFilter(ProfilerComparison comparison, OpInfoToken opInfo)
        {
            // A null type gives a filter over all types.
            return new Filter(this, comparison, this.type != null ? this.type.GetType(comparison) : null);
        }

        protected override bool EqualsNoBase(TypeInstancesFilterDefinition other)
        {
            var definition = (AnalysisInstancesFilterDefinition)other;
            // Issue ids are compared element by element in order, so the same ids in a different
            // order are not equal.
            return Equals(this.type, definition.type) && ((System.Collections.IStructuralEquatable)this.issueIds).Equals(definition.issueIds, EqualityComparer<AnalysisIssueId>.Default);
        }

        protected override int GetHashCodeNoBase()
        {
            // Order-sensitive like EqualsNoBase. For example, with no type and ids a, b:
            // (0*31+ha)*31+hb, wrapping on overflow.
            int hash = this.type != null ? this.type.GetHashCode() : 0;
            foreach (AnalysisIssueId issueId in this.issueIds)
                hash = hash * 31 + issueId.GetHashCode();
            return hash;
        }

        internal override void WriteCore(HierarchicalWriter writer)
        {
            // Written as "a;b". An empty TypeName stands for all types; ReadCore reverses both.
            writer.Write("IssueIds", string.Join(";", Array.ConvertAll(this.issueIds, id => id.ToString())));
            writer.Write("TypeName", this.type != null ? this.type.TypeName : string.Empty);
        }

        internal override void ReadCore(HierarchicalReader reader)
        {
            // RemoveEmptyEntries makes an empty string read back as no ids, and "a;;b" as two.
            this.issueIds = Array.ConvertAll(reader.ReadString("IssueIds").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries), id => new AnalysisIssueId(id));
            string typeName = reader.ReadString("TypeName");
            // A null or empty name restores the all-types form.
            this.type = string.IsNullOrEmpty(typeName) ? null : new PersistableType(typeName);
        }

        private class Filter : TypeInstancesFilter
        {
            private readonly AnalysisIssueId[] issueIds;

            private readonly ManagedType type;

            private readonly AnalysisResult result;

            internal Filter(AnalysisInstancesFilterDefinition definition, ProfilerComparison comparison, ManagedType type)
                : base(comparison, definition)
            {
                this.issueIds = definition.issueIds;
                this.type = type;
                // The active result is taken once, when the filter is created; a later change of
                // the comparison's result is not seen by this filter.
                this.result = comparison.ActiveAnalysisResult;
            }

            public override bool IsInstanceIncluded(TypeInstanceId instanceId, ManagedType type, CallStack callStack, int generation)
            {
                // Without a result nothing is included. With a single type, instances of any other
                // type are rejected before their issues are looked up.
                if (this.result == null || (this.type != null && type != this.type))
                    return false;

                foreach (FoundAnalysisIssue issue in this.result.GetInstanceIssues(instanceId))
                {
                    // One matching issue among this filter's ids is enough.
                    if (Array.IndexOf(this.issueIds, issue.Issue.IssueId) >= 0)
                        return true;
                }
                return false;
            }

            public override bool IsAnyInstanceIncluded
            {
                // Without a result no instance can match, as IsInstanceIncluded shows.
                get { return this.result != null; }
            }

            public override bool AppendInstancesHash(HashBuilder hashBuilder)
            {
                return false;
            }
        }
    }
}
