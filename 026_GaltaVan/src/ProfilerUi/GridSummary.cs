/*
 * Supplies two pieces for a DevExpress grid: a row key pairing an owner with a label, and a group
 * summary item whose text depends on a call stack record. The summary item checks the record on
 * each display call, so its output follows the record's current setting.
 */
using System;

using DevExpress.Data;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;


namespace ProfilerUi
{
    /// <summary>
    /// Two rows are equal when both Label and Owner match, so instances can act as set or
    /// dictionary keys, while ToString shows only Label.
    /// </summary>
    internal sealed class IssueRow : IEquatable<IssueRow>
    {
        internal readonly CommandMode Owner;
        internal readonly String Label;

        internal IssueRow(CommandMode owner, String label)
        {
            this.Owner = owner;
            this.Label = label;
        }

        public override String ToString()
        {
            return this.Label;
        }

        public Boolean Equals(IssueRow other)
        {
            return other != null
                && other.Label == this.Label
                && other.Owner == this.Owner;
        }

        public override Boolean Equals(Object other)
        {
            return this.Equals(other as IssueRow);
        }

        public override Int32 GetHashCode()
        {
            // Summing both hashes stays consistent with Equals, since equal rows give equal sums.
            return this.Label.GetHashCode() + this.Owner.GetHashCode();
        }
    }

    public class AnalysisSummaryItem : GridGroupSummaryItem
    {
        private CallStackRecord _callStackRecord;

        internal AnalysisSummaryItem(
            CallStackRecord callStackRecord,
            SummaryItemType summaryType, 
            String fieldName, 
            GridColumn showInGroupColumn, 
            String format)
            : base(summaryType, fieldName, showInGroupColumn, format)
        {
            _callStackRecord = callStackRecord;
        }

        public override string GetDisplayText(Object parameter, Boolean displayGroupRow)
        {
            // Only a boxed Double becomes a memory size; other numeric types fall through to the
            // base format even when size display is on.
            if (_callStackRecord.ShowAsMemorySize() && parameter is Double)
            {
                return FieldFormatter.FormatSize(new Double?((Double)parameter), CultureHelper.FormatCulture);
            }

            return base.GetDisplayText(parameter, displayGroupRow);
        }
    }
}
