/*
 * A DevExpress grid group summary item that shows double-valued summaries through NumberFormatting
 * with the shared culture formatter when the settings report a memory-size view, and otherwise
 * uses the base display format.
 */
using System;
using DevExpress.XtraGrid;
using DevExpress.Data;
using DevExpress.XtraGrid.Columns;
using SharedPresentation.u;

namespace SharedPresentation {
    public class FormattedGroupSummaryItem : GridGroupSummaryItem {
        private CallStackViewSettings settings;

        internal FormattedGroupSummaryItem(CallStackViewSettings settings, SummaryItemType summaryType, string fieldName, GridColumn showInGroupColumn, string displayFormat)
            : base(summaryType, fieldName, showInGroupColumn, displayFormat) {
            this.settings = settings;
        }

        public override string GetDisplayText(object value, bool removeFormatting) {
            // Only a boxed double takes the custom path; other numeric types such as int or
            // decimal fall through to the base display format even in memory-size mode.
            if (settings.IsMemorySize() && value is Double) {
                return NumberFormatting.ToString(new Double?((double)value), Culture.Formatter);
            }

            return base.GetDisplayText(value, removeFormatting);
        }
    }
}
