using System;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Link to a type with undisposed instances. UndisposedInfoType is the type the disposable
    /// information comes from (a base type when inherited); SortField is the field the call
    /// stacks browser is sorted by when the link is opened.
    /// </summary>
    public class UndisposedTypeIssueLink : TypeIssueLink
    {
        private readonly ManagedType undisposedInfoType;
        private readonly string sortField;

        public UndisposedTypeIssueLink(ManagedType type, ManagedType undisposedInfoType, string sortField)
            : base(type)
        {
            this.undisposedInfoType = undisposedInfoType;
            this.sortField = sortField;
        }

        public ManagedType UndisposedInfoType
        {
            get { return this.undisposedInfoType; }
        }

        public string SortField
        {
            get { return this.sortField; }
        }

        public override bool Equals(IssueLink other)
        {
            UndisposedTypeIssueLink link = other as UndisposedTypeIssueLink;
            return base.Equals(other) && link.undisposedInfoType == this.undisposedInfoType && link.sortField == this.sortField;
        }
    }
}
