/*
 * Exposes the grid view's options as CLR wrappers over WPF dependency properties, covering
 * summaries, printing, the search panel, clipboard behaviour and error tracking. It also provides
 * the clipboard copy entry points, the conversion of cell values for export, and the start of row
 * loading animations. Each obsolete public copy or selection method forwards to an internal Core
 * method. The Core methods go through a lazily created RowsClipboardController that is reused for
 * later copies. Export-side clipboard options are created on first use from ClipboardCopyOptions,
 * ClipboardMode and ActualClipboardCopyWithHeaders. Export values are turned into display text for
 * lookup columns, enum values and columns whose edit settings carry a display text converter.
 */
using DevExpress.Utils;
using DevExpress.Utils.Serializing;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.DataSources;
using DevExpress.Xpf.Core.Serialization;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid.Native;
using DevExpress.Xpf.Printing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Data.Filtering;
using System.Windows.Markup;
namespace DevExpress.Xpf.Grid {
    public abstract partial class DataViewBase : Control, ILogicalOwner, IColumnOwnerBase, IConvertClonePropertyValue, IPrintableControl, INotifyPropertyChanged {
        /// <summary>
        /// Declared to satisfy INotifyPropertyChanged; nothing in this part of the class raises it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setter is private, so only this class can assign the commands object; outside code
        /// can only read it.
        /// </summary>
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseCommands")]
        public DataViewCommandsBase Commands { get; private set; }

        /// <summary>
        /// Like the other option properties below, this is a plain CLR wrapper: the value lives in
        /// the dependency property, so bindings, styles and animations that set it never pass
        /// through this setter, and logic added to the setter would not run for them.
        /// </summary>
        [Category("Options View")]
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseSummariesIgnoreNullValues")]
        public bool SummariesIgnoreNullValues {
            get { return (bool)GetValue(SummariesIgnoreNullValuesProperty); }
            set { SetValue(SummariesIgnoreNullValuesProperty, value); }
        }
        [Category("Options Behavior")]
        public bool EnterMoveNextColumn {
            get { return (bool)GetValue(EnterMoveNextColumnProperty); }
            set { SetValue(EnterMoveNextColumnProperty, value); }
        }
        [CloneDetailMode(CloneDetailMode.Skip)]
        [Browsable(false)]
        public IComparer<ColumnBase> ColumnChooserColumnsSortOrderComparer {
            get { return (IComparer<ColumnBase>)GetValue(ColumnChooserColumnsSortOrderComparerProperty); }
            set { SetValue(ColumnChooserColumnsSortOrderComparerProperty, value); }
        }
        /// <summary>
        /// Besides controlling display, this also gates printing: ShouldPrintFixedTotalSummary is
        /// true only when both this flag and PrintFixedTotalSummary are true.
        /// </summary>
        [Category("Options View")]
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseShowFixedTotalSummary")]
        [XtraSerializableProperty]
        public bool ShowFixedTotalSummary {
            get { return (bool)GetValue(ShowFixedTotalSummaryProperty); }
            set { SetValue(ShowFixedTotalSummaryProperty, value); }
        }
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseEnableImmediatePosting")]
        [Category("Options Copy")]
        public bool EnableImmediatePosting {
            get { return (bool)GetValue(EnableImmediatePostingProperty); }
            set { SetValue(EnableImmediatePostingProperty, value); }
        }
        [Category("Options Behavior")]
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseAllowLeaveInvalidEditor")]
        public bool AllowLeaveInvalidEditor {
            get { return (bool)GetValue(AllowLeaveInvalidEditorProperty); }
            set { SetValue(AllowLeaveInvalidEditorProperty, value); }
        }
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseTotalSummaryElementStyle")]
        [Category("Appearance ")]
        public Style TotalSummaryElementStyle {
            get { return (Style)GetValue(TotalSummaryElementStyleProperty); }
            set { SetValue(TotalSummaryElementStyleProperty, value); }
        }
        [Category("Appearance ")]
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseFixedTotalSummaryElementStyle")]
        public Style FixedTotalSummaryElementStyle {
            get { return (Style)GetValue(FixedTotalSummaryElementStyleProperty); }
            set { SetValue(FixedTotalSummaryElementStyleProperty, value); }
        }
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBasePrintHeaderTemplate")]
        [Category("Appearance Print")]
        public DataTemplate PrintHeaderTemplate {
            get { return (DataTemplate)GetValue(PrintHeaderTemplateProperty); }
            set { SetValue(PrintHeaderTemplateProperty, value); }
        }
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBasePrintCellStyle")]
        [Category("Appearance Print")]
        public Style PrintCellStyle {
            get { return (Style)GetValue(PrintCellStyleProperty); }
            set { SetValue(PrintCellStyleProperty, value); }
        }
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBasePrintRowIndentStyle")]
        [Category("Appearance Print")]
        public Style PrintRowIndentStyle {
            get { return (Style)GetValue(PrintRowIndentStyleProperty); }
            set { SetValue(PrintRowIndentStyleProperty, value); }
        }
        /// <summary>
        /// Marked XtraSerializableProperty, so its value is saved and restored with the layout
        /// together with the other print flags marked the same way.
        /// </summary>
        [XtraSerializableProperty]
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBasePrintSelectedRowsOnly")]
        [Category("Options Print")]
        public bool PrintSelectedRowsOnly {
            get { return (bool)GetValue(PrintSelectedRowsOnlyProperty); }
            set { SetValue(PrintSelectedRowsOnlyProperty, value); }
        }
        /// <summary>
        /// Setting this alone is not enough to print the total summary; ShouldPrintTotalSummary
        /// also requires ShowTotalSummary to be true.
        /// </summary>
        [Category("Options Print")]
        [XtraSerializableProperty]
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBasePrintTotalSummary")]
        public bool PrintTotalSummary {
            get { return (bool)GetValue(PrintTotalSummaryProperty); }
            set { SetValue(PrintTotalSummaryProperty, value); }
        }
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBasePrintFixedTotalSummary")]
        [Category("Options Print")]
        [XtraSerializableProperty]
        public bool PrintFixedTotalSummary {
            get { return (bool)GetValue(PrintFixedTotalSummaryProperty); }
            set { SetValue(PrintFixedTotalSummaryProperty, value); }
        }
        [Category("Appearance Print")]
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBasePrintTotalSummaryStyle")]
        public Style PrintTotalSummaryStyle {
            get { return (Style)GetValue(PrintTotalSummaryStyleProperty); }
            set { SetValue(PrintTotalSummaryStyleProperty, value); }
        }
        [Category("Appearance Print")]
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBasePrintFixedTotalSummaryStyle")]
        public Style PrintFixedTotalSummaryStyle {
            get { return (Style)GetValue(PrintFixedTotalSummaryStyleProperty); }
            set { SetValue(PrintFixedTotalSummaryStyleProperty, value); }
        }
        [Category("Appearance Print")]
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBasePrintFooterTemplate")]
        public DataTemplate PrintFooterTemplate {
            get { return (DataTemplate)GetValue(PrintFooterTemplateProperty); }
            set { SetValue(PrintFooterTemplateProperty, value); }
        }
        [Category("Appearance Print")]
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBasePrintFixedFooterTemplate")]
        public DataTemplate PrintFixedFooterTemplate {
            get { return (DataTemplate)GetValue(PrintFixedFooterTemplateProperty); }
            set { SetValue(PrintFixedFooterTemplateProperty, value); }
        }
        /// <summary>
        /// Internal access to the helper field, so other grid classes can use it without exposing
        /// it publicly.
        /// </summary>
        internal FixedSummariesHelper FixedSummariesHelper { get { return fixedSummariesHelper; } }
        /// <summary>
        /// Getter-only; callers can add or remove items in the returned list, but cannot replace
        /// the list instance, which stays the one held in the field.
        /// </summary>
        [Category("Layout")]
        public IList<GridTotalSummaryData> FixedSummariesLeft { get { return fixedSummariesLeft; } }
        [Category("Layout")]
        public IList<GridTotalSummaryData> FixedSummariesRight { get { return fixedSummariesRight; } }
        /// <summary>
        /// Base views never force the column name into total summary text; a derived view overrides
        /// this to return true when it needs that.
        /// </summary>
        protected internal virtual bool ForceShowTotalSummaryColumnName { get { return false; } }

        /// <summary>
        /// Returns null when the view is not attached to a DataControl; otherwise it returns the
        /// control's SelectedItems collection itself rather than a copy made here.
        /// </summary>
        [Browsable(false)]
        [Obsolete("Use the DataControlBase.SelectedItems property instead")]
        public IList SelectedRows {
            get { return DataControl != null ? DataControl.SelectedItems : null; }
        }
        [CloneDetailMode(CloneDetailMode.Skip)]
        [Category("Options Selection")]
        [Obsolete("Use the DataControlBase.SelectedItems property instead")]
        public IList SelectedRowsSource {
            get { return (IList)GetValue(SelectedRowsSourceProperty); }
            set { SetValue(SelectedRowsSourceProperty, value); }
        }
        /// <summary>
        /// Virtual, but the internal copy path calls GetSelectedRowHandlesCore directly, so
        /// overriding this method does not change which rows CopySelectedRowsToClipboardCore
        /// copies.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("Use the DataControlBase.GetSelectedRowHandles method instead")]
        public virtual int[] GetSelectedRowHandles() {
            return GetSelectedRowHandlesCore();
        }
        /// <summary>
        /// The selection strategy decides which row handles count as selected; this method adds no
        /// filtering or sorting of its own.
        /// </summary>
        internal int[] GetSelectedRowHandlesCore() {
            return SelectionStrategy.GetSelectedRows();
        }

        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseShowSearchPanelCloseButton")]
        [CloneDetailMode(CloneDetailMode.Skip)]
        [Category("Search Panel")]
        [XtraSerializableProperty]
        public bool ShowSearchPanelCloseButton {
            get { return (bool)GetValue(ShowSearchPanelCloseButtonProperty); }
            set { SetValue(ShowSearchPanelCloseButtonProperty, value); }
        }
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseSearchPanelFindFilter")]
        [CloneDetailMode(CloneDetailMode.Skip)]
        [XtraSerializableProperty]
        [Category("Search Panel")]
        public FilterCondition SearchPanelFindFilter {
            get { return (FilterCondition)GetValue(SearchPanelFindFilterProperty); }
            set { SetValue(SearchPanelFindFilterProperty, value); }
        }
        /// <summary>
        /// Like the other search panel options, it is skipped when cloning detail views and saved
        /// with the layout.
        /// </summary>
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseSearchString")]
        [Category("Search Panel")]
        [XtraSerializableProperty]
        [GridUIProperty]
        [CloneDetailMode(CloneDetailMode.Skip)]
        public string SearchString {
            get { return (string)GetValue(SearchStringProperty); }
            set { SetValue(SearchStringProperty, value); }
        }
        [XtraSerializableProperty]
        [CloneDetailMode(CloneDetailMode.Skip)]
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseSearchPanelHighlightResults")]
        [Category("Search Panel")]
        public bool SearchPanelHighlightResults {
            get { return (bool)GetValue(SearchPanelHighlightResultsProperty); }
            set { SetValue(SearchPanelHighlightResultsProperty, value); }
        }
        [CloneDetailMode(CloneDetailMode.Skip)]
        [Category("Search Panel")]
        [XtraSerializableProperty]
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseShowSearchPanelFindButton")]
        public bool ShowSearchPanelFindButton {
            get { return (bool)GetValue(ShowSearchPanelFindButtonProperty); }
            set { SetValue(ShowSearchPanelFindButtonProperty, value); }
        }
        [Category("Search Panel")]
        [CloneDetailMode(CloneDetailMode.Skip)]
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseSearchPanelFindMode")]
        [XtraSerializableProperty]
        public FindMode SearchPanelFindMode {
            get { return (FindMode)GetValue(SearchPanelFindModeProperty); }
            set { SetValue(SearchPanelFindModeProperty, value); }
        }
        [Category("Search Panel")]
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseShowSearchPanelMRUButton")]
        [CloneDetailMode(CloneDetailMode.Skip)]
        [XtraSerializableProperty]
        public bool ShowSearchPanelMRUButton {
            get { return (bool)GetValue(ShowSearchPanelMRUButtonProperty); }
            set { SetValue(ShowSearchPanelMRUButtonProperty, value); }
        }
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseSearchPanelAllowFilter")]
        [Category("Search Panel")]
        [XtraSerializableProperty]
        [CloneDetailMode(CloneDetailMode.Skip)]
        public bool SearchPanelAllowFilter {
            get { return (bool)GetValue(SearchPanelAllowFilterProperty); }
            set { SetValue(SearchPanelAllowFilterProperty, value); }
        }
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseSearchPanelCriteriaOperatorType")]
        [XtraSerializableProperty]
        [CloneDetailMode(CloneDetailMode.Skip)]
        [Category("Search Panel")]
        public CriteriaOperatorType SearchPanelCriteriaOperatorType {
            get { return (CriteriaOperatorType)GetValue(SearchPanelCriteriaOperatorTypeProperty); }
            set { SetValue(SearchPanelCriteriaOperatorTypeProperty, value); }
        }
        [CloneDetailMode(CloneDetailMode.Skip)]
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseSearchColumns")]
        [XtraSerializableProperty]
        [Category("Search Panel")]
        public string SearchColumns {
            get { return (string)GetValue(SearchColumnsProperty); }
            set { SetValue(SearchColumnsProperty, value); }
        }
        [Category("Search Panel")]
        [CloneDetailMode(CloneDetailMode.Skip)]
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseSearchPanelClearOnClose")]
        [XtraSerializableProperty]
        public bool SearchPanelClearOnClose {
            get { return (bool)GetValue(SearchPanelClearOnCloseProperty); }
            set { SetValue(SearchPanelClearOnCloseProperty, value); }
        }
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseShowSearchPanelMode")]
        [CloneDetailMode(CloneDetailMode.Skip)]
        [Category("Search Panel")]
        [XtraSerializableProperty]
        public ShowSearchPanelMode ShowSearchPanelMode {
            get { return (ShowSearchPanelMode)GetValue(ShowSearchPanelModeProperty); }
            set { SetValue(ShowSearchPanelModeProperty, value); }
        }
        /// <summary>
        /// Read-only to outside code: the private setter writes through the property key, so only
        /// this class can change it, while bindings and readers still see every update.
        /// </summary>
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseActualShowSearchPanel")]
        [XtraResetProperty(ResetPropertyMode.None)]
        [XtraSerializableProperty]
        public bool ActualShowSearchPanel {
            get { return (bool)GetValue(ActualShowSearchPanelProperty); }
            private set { SetValue(ActualShowSearchPanelPropertyKey, value); }
        }
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseSearchDelay")]
        [CloneDetailMode(CloneDetailMode.Skip)]
        [Category("Search Panel")]
        [XtraSerializableProperty]
        public int SearchDelay {
            get { return (int)GetValue(SearchDelayProperty); }
            set { SetValue(SearchDelayProperty, value); }
        }
        /// <summary>
        /// Nullable: null is a third state besides true and false, and it is a valid value to bind
        /// or assign.
        /// </summary>
        [Category("Search Panel")]
        [CloneDetailMode(CloneDetailMode.Skip)]
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseSearchPanelImmediateMRUPopup")]
        [XtraSerializableProperty]
        public bool? SearchPanelImmediateMRUPopup {
            get { return (bool?)GetValue(SearchPanelImmediateMRUPopupProperty); }
            set { SetValue(SearchPanelImmediateMRUPopupProperty, value); }
        }
        [Category("Search Panel")]
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseSearchPanelHorizontalAlignment")]
        [XtraSerializableProperty]
        [CloneDetailMode(CloneDetailMode.Skip)]
        public HorizontalAlignment SearchPanelHorizontalAlignment {
            get { return (HorizontalAlignment)GetValue(SearchPanelHorizontalAlignmentProperty); }
            set { SetValue(SearchPanelHorizontalAlignmentProperty, value); }
        }
        /// <summary>
        /// Tells the XAML designer serializer never to write SearchPanelImmediateMRUPopup, whatever
        /// its value, including true or false.
        /// </summary>
        [Browsable(false)]
        public bool ShouldSerializeSearchPanelImmediateMRUPopup(XamlDesignerSerializationManager manager) {
            return false;
        }

        [Category("Options Behavior")]
        public NavigatorButtonType DataNavigatorButtons {
            get { return (NavigatorButtonType)GetValue(DataNavigatorButtonsProperty); }
            set { SetValue(DataNavigatorButtonsProperty, value); }
        }
        [Category("Options Filter")]
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseFilterRowDelay")]
        public int FilterRowDelay {
            get { return (int)GetValue(FilterRowDelayProperty); }
            set { SetValue(FilterRowDelayProperty, value); }
        }
        [Category("Options Copy")]
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseClipboardCopyOptions")]
        public ClipboardCopyOptions ClipboardCopyOptions {
            get { return (ClipboardCopyOptions)GetValue(ClipboardCopyOptionsProperty); }
            set { SetValue(ClipboardCopyOptionsProperty, value); }
        }
        [Category("Conditional Formatting")]
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseClipboardMode")]
        public ClipboardMode ClipboardMode {
            get { return (ClipboardMode)GetValue(ClipboardModeProperty); }
            set { SetValue(ClipboardModeProperty, value); }
        }
        /// <summary>
        /// Read-only outside the class; it is updated only through HasErrorsPropertyKey by the
        /// private setter.
        /// </summary>
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseHasErrors")]
        public bool HasErrors {
            get { return (bool)GetValue(HasErrorsProperty); }
            private set { SetValue(HasErrorsPropertyKey, value); }
        }
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseErrorsWatchMode")]
        public ErrorsWatchMode ErrorsWatchMode {
            get { return (ErrorsWatchMode)GetValue(ErrorsWatchModeProperty); }
            set { SetValue(ErrorsWatchModeProperty, value); }
        }

        /// <summary>
        /// Created on first access and reused afterwards; every copy method below goes through this
        /// getter, so no controller exists until the first copy is requested.
        /// </summary>
        protected internal RowsClipboardController ClipboardController {
            get {
                if(clipboardController == null)
                    clipboardController = CreateClipboardController();
                return clipboardController;
            }
        }
        [Obsolete("Use the DataControlBase.CopySelectedItemsToClipboard method instead")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void CopySelectedRowsToClipboard() {
            CopySelectedRowsToClipboardCore();
        }
        /// <summary>
        /// The selected handles come from the same Core method the obsolete GetSelectedRowHandles
        /// uses; the cast passes the int array to the overload that takes plain row handles.
        /// </summary>
        internal void CopySelectedRowsToClipboardCore() {
            ClipboardController.CopyRowsToClipboard((IEnumerable<int>)GetSelectedRowHandlesCore());
        }
        [Browsable(false)]
        [Obsolete("Use the DataControlBase.CopyCurrentItemToClipboard method instead")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void CopyFocusedRowToClipboard() {
            CopyFocusedRowToClipboardCore();
        }
        /// <summary>
        /// When the focused handle is invalid, the list stays empty and the controller is still
        /// called, with no rows.
        /// </summary>
        internal void CopyFocusedRowToClipboardCore() {
            List<int> rows = new List<int>();
            if(!IsInvalidFocusedRowHandle)
                rows.Add(FocusedRowHandle);
            ClipboardController.CopyRowsToClipboard(rows);
        }
        [Obsolete("Use the DataControlBase.CopyRowsToClipboard method instead")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public void CopyRowsToClipboard(IEnumerable<int> rows) {
            CopyRowsToClipboardCore(rows);
        }
        /// <summary>
        /// Row handles are passed through unchanged; this method does not check, order or remove
        /// duplicates.
        /// </summary>
        internal void CopyRowsToClipboardCore(IEnumerable<int> rows) {
            ClipboardController.CopyRowsToClipboard(rows);
        }
        [Obsolete("Use the DataControlBase.CopyRangeToClipboard method instead")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void CopyRangeToClipboard(int startRowHandle, int endRowHandle) {
            CopyRangeToClipboardCore(startRowHandle, endRowHandle);
        }
        /// <summary>
        /// Both handles go straight to the controller; this method does not check that start comes
        /// before end or that either handle is valid.
        /// </summary>
        internal void CopyRangeToClipboardCore(int startRowHandle, int endRowHandle) {
            ClipboardController.CopyRangeToClipboard(startRowHandle, endRowHandle);
        }
        /// <summary>
        /// Header text is built by the same routine as row text, passing int.MinValue in place of a
        /// real row handle.
        /// </summary>
        protected internal virtual void GetHeadersText(StringBuilder sb) {
            GetDataRowText(sb, int.MinValue);
        }
        /// <summary>
        /// Each pair names a data control and a row handle inside it, so rows from several controls
        /// can be copied in a single operation.
        /// </summary>
        internal void CopyAllRowsToClipboardCore(IEnumerable<KeyValuePair<DataControlBase, int>> rows) {
            ClipboardController.CopyRowsToClipboard(rows);
        }

        /// <summary>
        /// Maps a plain bool onto DefaultBoolean; the result is only ever True or False, never
        /// Default.
        /// </summary>
        static DefaultBoolean ToDefaultBoolean(bool value) {
            return value ? DefaultBoolean.True : DefaultBoolean.False;
        }
        /// <summary>
        /// Writes every export flag explicitly from the view's options. For example, with
        /// ClipboardCopyOptions set to Csv | Txt, AllowCsvFormat and AllowTxtFormat become True and
        /// the Excel, Html and Rtf flags become False. Any ClipboardMode other than Formatted maps
        /// to PlainText. Column headers follow ActualClipboardCopyWithHeaders.
        /// </summary>
        protected void SetActualClipboardOptions(DevExpress.Export.ClipboardOptions options) {
            ClipboardCopyOptions copyOptions = ClipboardCopyOptions;
            options.AllowCsvFormat = ToDefaultBoolean(copyOptions.HasFlag(ClipboardCopyOptions.Csv));
            options.AllowExcelFormat = ToDefaultBoolean(copyOptions.HasFlag(ClipboardCopyOptions.Excel));
            options.AllowHtmlFormat = ToDefaultBoolean(copyOptions.HasFlag(ClipboardCopyOptions.Html));
            options.AllowRtfFormat = ToDefaultBoolean(copyOptions.HasFlag(ClipboardCopyOptions.Rtf));
            options.AllowTxtFormat = ToDefaultBoolean(copyOptions.HasFlag(ClipboardCopyOptions.Txt));
            options.ClipboardMode = ClipboardMode == ClipboardMode.Formatted
                ? DevExpress.Export.ClipboardMode.Formatted
                : DevExpress.Export.ClipboardMode.PlainText;
            options.CopyColumnHeaders = ToDefaultBoolean(ActualClipboardCopyWithHeaders);
        }
        /// <summary>
        /// Built and filled once, on first access. Nothing in this getter refreshes the cached
        /// object, so later changes to ClipboardCopyOptions or ClipboardMode reach it only if
        /// SetActualClipboardOptions is applied to it again.
        /// </summary>
        protected internal DevExpress.Export.ClipboardOptions OptionsClipboard {
            get {
                if(_optionsClipboard == null)
                    _optionsClipboard = CreateOptionsClipboard();
                return _optionsClipboard;
            }
        }
        DevExpress.Export.ClipboardOptions CreateOptionsClipboard() {
            DevExpress.Export.ClipboardOptions options = new DevExpress.Export.ClipboardOptions(true);
            SetActualClipboardOptions(options);
            return options;
        }
        /// <summary>
        /// The base view reports that it did not put data-aware clipboard data; derived views
        /// override this to do so and return true.
        /// </summary>
        protected internal virtual bool SetDataAwareClipboardData() {
            return false;
        }

        /// <summary>
        /// Printing a summary requires that it is also shown: for example, ShowTotalSummary false
        /// with PrintTotalSummary true gives false.
        /// </summary>
        internal bool ShouldPrintTotalSummary { get { return ShowTotalSummary && PrintTotalSummary; } }
        internal bool ShouldPrintFixedTotalSummary { get { return ShowFixedTotalSummary && PrintFixedTotalSummary; } }

        /// <summary>
        /// Returns the raw cell value unless the column is in lookup mode, the value is an enum, or
        /// the column's edit settings have a display text converter; in those cases the cell's
        /// display text, looked up by FieldName, is exported instead. A null cell value is not an
        /// Enum, so it falls to the other two checks.
        /// </summary>
        protected internal virtual object GetExportValue(int rowHandle, ColumnBase column) {
            object value = DataControl.GetCellValueCore(rowHandle, column);
            if(IsInLookUpMode(column) || value is Enum || column.ActualEditSettings.DisplayTextConverter != null)
                return DataControl.GetCellDisplayText(rowHandle, column.FieldName);
            return value;
        }
        /// <summary>
        /// Works on a data item instead of a row handle. Enum items are formatted at once. For
        /// lookup columns, the value is first taken from the item through the lookup settings and
        /// then formatted. A column with only a converter formats the item itself. For any other
        /// item, column.ActualEditSettings is read, so it must not be null here.
        /// </summary>
        protected internal virtual object GetExportValueFromItem(object item, ColumnBase column) {
            if(item is Enum)
                return GetColumnDisplayText(item, column, null);
            if(IsInLookUpMode(column) || column.ActualEditSettings.DisplayTextConverter != null) {
                LookUpEditSettingsBase lookUpSettings = column.ActualEditSettings as LookUpEditSettingsBase;
                object value = lookUpSettings != null ? lookUpSettings.GetValueFromItem(item) : item;
                return GetColumnDisplayText(value, column, null);
            }
            return item;
        }
        /// <summary>
        /// Checks the column's own EditSettings, not ActualEditSettings; a null or non-lookup
        /// settings object yields false without calling the helper.
        /// </summary>
        internal static bool IsInLookUpMode(ColumnBase column) {
            LookUpEditSettingsBase settings = column.EditSettings as LookUpEditSettingsBase;
            return settings != null && DevExpress.Xpf.Editors.Native.LookUpEditHelper.IsInLookUpMode(settings);
        }
        /// <summary>
        /// Event handlers customise the row animation by setting AnimationTimeline, PropertyPath
        /// and AddedEffect on the event arguments. Those values are copied into the helper only
        /// after the event has been raised, so the copy must stay after
        /// RaiseEventInOriginationView. Values that no handler set are copied as the arguments hold
        /// them.
        /// </summary>
        protected internal void RaiseRowAnimationBegin(LoadingAnimationHelper loadingAnimationHelper, bool isGroupRow) {
            RowAnimationBeginEventArgs e = new RowAnimationBeginEventArgs(this) { RoutedEvent = RowAnimationBeginEvent, IsGroupRow = isGroupRow };
            RaiseEventInOriginationView(e);
            loadingAnimationHelper.CustomAnimation = e.AnimationTimeline;
            loadingAnimationHelper.CustomPropertyPath = e.PropertyPath;
            loadingAnimationHelper.AddedEffect = e.AddedEffect;
        }
    }
}
