using System;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Details link of the undisposed instances issues; SortField is the field the call stacks
    /// browser is sorted by once the details are shown.
    /// </summary>
    public class UndisposedDetailsLink : IssueDetailsLink
    {
        private readonly string sortField;

        public UndisposedDetailsLink(TypeInstancesFilterDefinition filterDefinition, string sortField)
            : base(filterDefinition)
        {
            this.sortField = sortField;
        }

        public string SortField
        {
            get { return this.sortField; }
        }

        public override bool Equals(IssueLink other)
        {
            return base.Equals(other) && ((UndisposedDetailsLink)other).sortField == this.sortField;
        }
    }
}
