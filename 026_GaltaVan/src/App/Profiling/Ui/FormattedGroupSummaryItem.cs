/*
 * Grid group summary item that lets profiler settings take over how double summary values are
 * rendered, and otherwise falls back to the base display format.
 */
using DevExpress.Data;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using AppServices;

namespace App.Profiling.Ui {
    public class FormattedGroupSummaryItem : GridGroupSummaryItem {

        private ProfilerSettings2 settings;

        /// <summary>
        /// settings must be non-null, because GetDisplayText dereferences it on every call without
        /// a check.
        /// </summary>
        internal FormattedGroupSummaryItem(ProfilerSettings2 settings, SummaryItemType summaryType, string fieldName, GridColumn showInColumn, string displayFormat) : base(summaryType, fieldName, showInColumn, displayFormat) {
            this.settings = settings;
        }

        public override string GetDisplayText(object value, bool formatInvariant) {
            // Only double values go to NumberFormatter.wA, and only while settings.vF() is true;
            // anything else keeps the grid's formatting.
            if (this.settings.vF() && value is double) {
                return NumberFormatter.wA(new double?((double)value), CultureHelper.FormatCulture);
            }
            return base.GetDisplayText(value, formatInvariant);
        }
    }
}
