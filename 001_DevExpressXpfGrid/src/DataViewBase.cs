/*
 * Holds a grid view's option properties for summaries, printing, search panel, clipboard and error
 * tracking. It also routes copy requests to a clipboard controller, turns cell values into export
 * values, and raises the row-animation event. Each property reads and writes a dependency property
 * value, and the read-only ones write through a property key. The copy methods collect row handles
 * from the selection, the focused row, a range or a caller's list, and pass them to a controller
 * that is created on first use. Clipboard options are also built once, on first use, from
 * ClipboardCopyOptions, ClipboardMode and ActualClipboardCopyWithHeaders as they stand at that
 * moment.
 */
namespace DevExpress.Xpf.Grid {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using DevExpress.Data.Filtering;
    using DevExpress.Export;
    using DevExpress.Utils;
    using DevExpress.Utils.Serializing;
    using DevExpress.Xpf.Core;
    using DevExpress.Xpf.Core.Serialization;
    using DevExpress.Xpf.Editors;
    using DevExpress.Xpf.Editors.Native;
    using DevExpress.Xpf.Editors.Settings;
    using DevExpress.Xpf.Grid.Native;

    public abstract partial class DataViewBase : Control, ILogicalOwner, IInputElement, IColumnOwnerBase, DevExpress.Xpf.Grid.Native.IConvertClonePropertyValue, DevExpress.Xpf.Printing.IPrintableControl, DevExpress.Xpf.Printing.IRightToLeftSupport, INotifyPropertyChanged {
        /// <summary>
        /// Handlers are combined into and removed from one multicast delegate field. Removing a
        /// handler that was never added leaves the field unchanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged {
            add { aps += value; }
            remove { aps -= value; }
        }

        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseCommands")]
        public DataViewCommandsBase Commands { get; private set; }

        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseSummariesIgnoreNullValues"), Category("Options View")]
        public bool SummariesIgnoreNullValues
        {
            // Like every getter here, this one casts the stored dependency property value straight
            // to the property type. A value-type property whose stored value is null or of another
            // type throws on read.
            get { return (bool)GetValue(SummariesIgnoreNullValuesProperty); }
            set { SetValue(SummariesIgnoreNullValuesProperty, value); }
        }
        [Category("Options Behavior")]
        public bool EnterMoveNextColumn
        {
            get { return (bool)GetValue(EnterMoveNextColumnProperty); }
            set { SetValue(EnterMoveNextColumnProperty, value); }
        }
        [Browsable(false), CloneDetailMode(CloneDetailMode.Skip)]
        public IComparer<ColumnBase> ColumnChooserColumnsSortOrderComparer
        {
            // A reference cast, so a null comparer reads back as null without an exception.
            get { return (IComparer<ColumnBase>)GetValue(ColumnChooserColumnsSortOrderComparerProperty); }
            set { SetValue(ColumnChooserColumnsSortOrderComparerProperty, value); }
        }
        [Category("Options View"), DevExpressXpfGridCoreLocalizedDescription("DataViewBaseShowFixedTotalSummary"), XtraSerializableProperty]
        public bool ShowFixedTotalSummary
        {
            get { return (bool)GetValue(ShowFixedTotalSummaryProperty); }
            set { SetValue(ShowFixedTotalSummaryProperty, value); }
        }
        [Category("Options Copy"), DevExpressXpfGridCoreLocalizedDescription("DataViewBaseEnableImmediatePosting")]
        public bool EnableImmediatePosting
        {
            get { return (bool)GetValue(EnableImmediatePostingProperty); }
            set { SetValue(EnableImmediatePostingProperty, value); }
        }
        [Category("Options Behavior"), DevExpressXpfGridCoreLocalizedDescription("DataViewBaseAllowLeaveInvalidEditor")]
        public bool AllowLeaveInvalidEditor
        {
            get { return (bool)GetValue(AllowLeaveInvalidEditorProperty); }
            set { SetValue(AllowLeaveInvalidEditorProperty, value); }
        }
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBaseTotalSummaryElementStyle"), Category("Appearance ")]
        public Style TotalSummaryElementStyle
        {
            get { return (Style)GetValue(TotalSummaryElementStyleProperty); }
            set { SetValue(TotalSummaryElementStyleProperty, value); }
        }
        [Category("Appearance "), DevExpressXpfGridCoreLocalizedDescription("DataViewBaseFixedTotalSummaryElementStyle")]
        public Style FixedTotalSummaryElementStyle
        {
            get { return (Style)GetValue(FixedTotalSummaryElementStyleProperty); }
            set { SetValue(FixedTotalSummaryElementStyleProperty, value); }
        }
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBasePrintHeaderTemplate"), Category("Appearance Print")]
        public DataTemplate PrintHeaderTemplate
        {
            get { return (DataTemplate)GetValue(PrintHeaderTemplateProperty); }
            set { SetValue(PrintHeaderTemplateProperty, value); }
        }
        [Category("Appearance Print"), DevExpressXpfGridCoreLocalizedDescription("DataViewBasePrintCellStyle")]
        public Style PrintCellStyle
        {
            get { return (Style)GetValue(PrintCellStyleProperty); }
            set { SetValue(PrintCellStyleProperty, value); }
        }
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBasePrintRowIndentStyle"), Category("Appearance Print")]
        public Style PrintRowIndentStyle
        {
            get { return (Style)GetValue(PrintRowIndentStyleProperty); }
            set { SetValue(PrintRowIndentStyleProperty, value); }
        }
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBasePrintSelectedRowsOnly"), Category("Options Print"), XtraSerializableProperty]
        public bool PrintSelectedRowsOnly
        {
            get { return (bool)GetValue(PrintSelectedRowsOnlyProperty); }
            set { SetValue(PrintSelectedRowsOnlyProperty, value); }
        }
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBasePrintTotalSummary"), XtraSerializableProperty, Category("Options Print")]
        public bool PrintTotalSummary
        {
            get { return (bool)GetValue(PrintTotalSummaryProperty); }
            set { SetValue(PrintTotalSummaryProperty, value); }
        }
        [Category("Options Print"), XtraSerializableProperty, DevExpressXpfGridCoreLocalizedDescription("DataViewBasePrintFixedTotalSummary")]
        public bool PrintFixedTotalSummary
        {
            get { return (bool)GetValue(PrintFixedTotalSummaryProperty); }
            set { SetValue(PrintFixedTotalSummaryProperty, value); }
        }
        [Category("Appearance Print"), DevExpressXpfGridCoreLocalizedDescription("DataViewBasePrintTotalSummaryStyle")]
        public Style PrintTotalSummaryStyle
        {
            get { return (Style)GetValue(PrintTotalSummaryStyleProperty); }
            set { SetValue(PrintTotalSummaryStyleProperty, value); }
        }
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBasePrintFixedTotalSummaryStyle"), Category("Appearance Print")]
        public Style PrintFixedTotalSummaryStyle
        {
            get { return (Style)GetValue(PrintFixedTotalSummaryStyleProperty); }
            set { SetValue(PrintFixedTotalSummaryStyleProperty, value); }
        }
        [DevExpressXpfGridCoreLocalizedDescription("DataViewBasePrintFooterTemplate"), Category("Appearance Print")]
        public DataTemplate PrintFooterTemplate
        {
            get { return (DataTemplate)GetValue(PrintFooterTemplateProperty); }
            set { SetValue(PrintFooterTemplateProperty, value); }
        }
        [Category("Appearance Print"), DevExpressXpfGridCoreLocalizedDescription("DataViewBasePrintFixedFooterTemplate")]
        public DataTemplate PrintFixedFooterTemplate
        {
            get { return (DataTemplate)GetValue(PrintFixedFooterTemplateProperty); }
            set { SetValue(PrintFixedFooterTemplateProperty, value); }
        }

        internal FixedSummariesHelper FixedSummariesHelper {
            // Returns the helper field as it is; the getter never creates it.
            get { return fixedSummariesHelper; }
        }
        [Category("Layout")]
        public IList<GridTotalSummaryData> FixedSummariesLeft { get { return fixedSummariesLeft; } }
        [Category("Layout")]
        public IList<GridTotalSummaryData> FixedSummariesRight { get { return fixedSummariesRight; } }

        /// <summary>
        /// The base view returns false; a derived view overrides this to return true.
        /// </summary>
        protected internal virtual bool ForceShowTotalSummaryColumnName { get { return false; } }
        [
        Obsolete("Use the DataControlBase.SelectedItems property instead"),
        Browsable(false),
        ]
        public IList SelectedRows { get { return DataControl != null ? DataControl.SelectedItems : null; } }
        [
        Obsolete("Use the DataControlBase.SelectedItems property instead"),
        CloneDetailMode(CloneDetailMode.Skip), Category("Options Selection")]
        public IList SelectedRowsSource
        {
            get { return (IList)GetValue(SelectedRowsSourceProperty); }
            set { SetValue(SelectedRowsSourceProperty, value); }
        }
        [Obsolete("Use the DataControlBase.GetSelectedRowHandles method instead"), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual int[] GetSelectedRowHandles() {
            // The public method is virtual, but internal callers use GetSelectedRowHandlesCore, so
            // an override here does not change what the copy methods receive.
            return GetSelectedRowHandlesCore();
        }
        internal int[] GetSelectedRowHandlesCore() {
            // The selection strategy is the only source of selected handles; every selection-based
            // copy below reads from it.
            return SelectionStrategy.GetSelectedRows();
        }
        [
        CloneDetailMode(CloneDetailMode.Skip), Category("Search Panel"), XtraSerializableProperty,
        DevExpressXpfGridCoreLocalizedDescription("DataViewBaseShowSearchPanelCloseButton")
        ]
        public bool ShowSearchPanelCloseButton
        {
            get { return (bool)GetValue(ShowSearchPanelCloseButtonProperty); }
            set { SetValue(ShowSearchPanelCloseButtonProperty, value); }
        }

        [
        CloneDetailMode(CloneDetailMode.Skip), Category("Search Panel"), XtraSerializableProperty,
        DevExpressXpfGridCoreLocalizedDescription("DataViewBaseSearchPanelFindFilter")
        ]
        public FilterCondition SearchPanelFindFilter
        {
            get { return (FilterCondition)GetValue(SearchPanelFindFilterProperty); }
            set { SetValue(SearchPanelFindFilterProperty, value); }
        }
        [
        GridUIProperty, CloneDetailMode(CloneDetailMode.Skip), Category("Search Panel"),
        XtraSerializableProperty,
        DevExpressXpfGridCoreLocalizedDescription("DataViewBaseSearchString")]
        public string SearchString
        {
            // A reference-type property, so an unset or cleared search reads back as null with no
            // cast failure.
            get { return (string)GetValue(SearchStringProperty); }
            set { SetValue(SearchStringProperty, value); }
        }

        [
        CloneDetailMode(CloneDetailMode.Skip), Category("Search Panel"), XtraSerializableProperty,
        DevExpressXpfGridCoreLocalizedDescription("DataViewBaseSearchPanelHighlightResults")
        ]
        public bool SearchPanelHighlightResults
        {
            get { return (bool)GetValue(SearchPanelHighlightResultsProperty); }
            set { SetValue(SearchPanelHighlightResultsProperty, value); }
        }

        [
        CloneDetailMode(CloneDetailMode.Skip), Category("Search Panel"), XtraSerializableProperty,
        DevExpressXpfGridCoreLocalizedDescription("DataViewBaseShowSearchPanelFindButton")
        ]
        public bool ShowSearchPanelFindButton
        {
            get { return (bool)GetValue(ShowSearchPanelFindButtonProperty); }
            set { SetValue(ShowSearchPanelFindButtonProperty, value); }
        }

        [
        CloneDetailMode(CloneDetailMode.Skip), Category("Search Panel"), XtraSerializableProperty,
        DevExpressXpfGridCoreLocalizedDescription("DataViewBaseSearchPanelFindMode")
        ]
        public FindMode SearchPanelFindMode
        {
            get { return (FindMode)GetValue(SearchPanelFindModeProperty); }
            set { SetValue(SearchPanelFindModeProperty, value); }
        }

        [
        CloneDetailMode(CloneDetailMode.Skip), Category("Search Panel"), XtraSerializableProperty,
        DevExpressXpfGridCoreLocalizedDescription("DataViewBaseShowSearchPanelMRUButton")
        ]
        public bool ShowSearchPanelMRUButton
        {
            get { return (bool)GetValue(ShowSearchPanelMRUButtonProperty); }
            set { SetValue(ShowSearchPanelMRUButtonProperty, value); }
        }

        [
        CloneDetailMode(CloneDetailMode.Skip), Category("Search Panel"), XtraSerializableProperty,
        DevExpressXpfGridCoreLocalizedDescription("DataViewBaseSearchPanelAllowFilter")
        ]
        public bool SearchPanelAllowFilter
        {
            get { return (bool)GetValue(SearchPanelAllowFilterProperty); }
            set { SetValue(SearchPanelAllowFilterProperty, value); }
        }
        [
        CloneDetailMode(CloneDetailMode.Skip), Category("Search Panel"), XtraSerializableProperty,
        DevExpressXpfGridCoreLocalizedDescription("DataViewBaseSearchPanelCriteriaOperatorType")
        ]
        public CriteriaOperatorType SearchPanelCriteriaOperatorType
        {
            get { return (CriteriaOperatorType)GetValue(SearchPanelCriteriaOperatorTypeProperty); }
            set { SetValue(SearchPanelCriteriaOperatorTypeProperty, value); }
        }

        [
        CloneDetailMode(CloneDetailMode.Skip), Category("Search Panel"), XtraSerializableProperty,
       DevExpressXpfGridCoreLocalizedDescription("DataViewBaseSearchColumns")
        ]
        public string SearchColumns
        {
            get { return (string)GetValue(SearchColumnsProperty); }
            set { SetValue(SearchColumnsProperty, value); }
        }
        [
        CloneDetailMode(CloneDetailMode.Skip), Category("Search Panel"), XtraSerializableProperty,
        DevExpressXpfGridCoreLocalizedDescription("DataViewBaseSearchPanelClearOnClose")
        ]
        public bool SearchPanelClearOnClose
        {
            get { return (bool)GetValue(SearchPanelClearOnCloseProperty); }
            set { SetValue(SearchPanelClearOnCloseProperty, value); }
        }

        [
        CloneDetailMode(CloneDetailMode.Skip), Category("Search Panel"), XtraSerializableProperty,
         DevExpressXpfGridCoreLocalizedDescription("DataViewBaseShowSearchPanelMode")
        ]
        public ShowSearchPanelMode ShowSearchPanelMode
        {
            get { return (ShowSearchPanelMode)GetValue(ShowSearchPanelModeProperty); }
            set { SetValue(ShowSearchPanelModeProperty, value); }
        }
        [
        XtraSerializableProperty,
        XtraResetProperty(ResetPropertyMode.Value),
        DevExpressXpfGridCoreLocalizedDescription("DataViewBaseActualShowSearchPanel")
        ]
        public bool ActualShowSearchPanel
        {
            // Public code can only read this value. The private setter writes through
            // ActualShowSearchPanelPropertyKey, so the property is a read-only dependency
            // property.
            get { return (bool)GetValue(ActualShowSearchPanelProperty); }
            private set { SetValue(ActualShowSearchPanelPropertyKey, value); }
        }

        [
        CloneDetailMode(CloneDetailMode.Skip), Category("Search Panel"), XtraSerializableProperty,
        DevExpressXpfGridCoreLocalizedDescription("DataViewBaseSearchDelay")
        ]
        public int SearchDelay
        {
            get { return (int)GetValue(SearchDelayProperty); }
            set { SetValue(SearchDelayProperty, value); }
        }
        [
        CloneDetailMode(CloneDetailMode.Skip), Category("Search Panel"), XtraSerializableProperty,
        DevExpressXpfGridCoreLocalizedDescription("DataViewBaseSearchPanelImmediateMRUPopup")
        ]
        public bool? SearchPanelImmediateMRUPopup
        {
            // A nullable bool, so three states are kept: true, false, and null for "not set".
            get { return (bool?)GetValue(SearchPanelImmediateMRUPopupProperty); }
            set { SetValue(SearchPanelImmediateMRUPopupProperty, value); }
        }

        [
        CloneDetailMode(CloneDetailMode.Skip), Category("Search Panel"), XtraSerializableProperty,
        DevExpressXpfGridCoreLocalizedDescription("DataViewBaseSearchPanelHorizontalAlignment")
        ]
        public HorizontalAlignment SearchPanelHorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(SearchPanelHorizontalAlignmentProperty); }
            set { SetValue(SearchPanelHorizontalAlignmentProperty, value); }
        }

        [Browsable(false)]
        public bool ShouldSerializeSearchPanelImmediateMRUPopup(System.Windows.Markup.XamlDesignerSerializationManager manager) { return false; }

        [
        Category("Options Behavior")
        ]
        public NavigatorButtonType DataNavigatorButtons
        {
            get { return (NavigatorButtonType)GetValue(DataNavigatorButtonsProperty); }
            set { SetValue(DataNavigatorButtonsProperty, value); }
        }

        [
        Category("Options Filter"),
        DevExpressXpfGridCoreLocalizedDescription("DataViewBaseFilterRowDelay")
        ]
        public int FilterRowDelay
        {
            // Stored as a plain int; nothing in this getter checks for negative delays.
            get { return (int)GetValue(FilterRowDelayProperty); }
            set { SetValue(FilterRowDelayProperty, value); }
        }
        [
        Category("Options Copy"),
        DevExpressXpfGridCoreLocalizedDescription("DataViewBaseClipboardCopyOptions")
        ]
        public ClipboardCopyOptions ClipboardCopyOptions
        {
            get { return (ClipboardCopyOptions)GetValue(ClipboardCopyOptionsProperty); }
            set { SetValue(ClipboardCopyOptionsProperty, value); }
        }
        [Category("Conditional Formatting"),
        DevExpressXpfGridCoreLocalizedDescription("DataViewBaseClipboardMode"),
        ]
        public ClipboardMode ClipboardMode
        {
            get { return (ClipboardMode)GetValue(ClipboardModeProperty); }
            set { SetValue(ClipboardModeProperty, value); }
        }
        [
        DevExpressXpfGridCoreLocalizedDescription("DataViewBaseHasErrors")
        ]
        public bool HasErrors
        {
            get { return (bool)GetValue(HasErrorsProperty); }
            // Like ActualShowSearchPanel, this is writable only through HasErrorsPropertyKey from
            // inside the class.
            private set { SetValue(HasErrorsPropertyKey, value); }
        }
        [
        DevExpressXpfGridCoreLocalizedDescription("DataViewBaseErrorsWatchMode")
        ]
        public ErrorsWatchMode ErrorsWatchMode
        {
            get { return (ErrorsWatchMode)GetValue(ErrorsWatchModeProperty); }
            set { SetValue(ErrorsWatchModeProperty, value); }
        }

        protected internal RowsClipboardController ClipboardController {
            // Created lazily through CreateClipboardController on first access and reused
            // afterwards. Every copy method below reaches the controller only through this getter,
            // so none of them sees a null controller.
            get {
                if (clipboardController == null) {
                    clipboardController = CreateClipboardController();
                }
                return clipboardController;
            }
        }
        [
        Obsolete("Use the DataControlBase.CopySelectedItemsToClipboard method instead"),
        Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void CopySelectedRowsToClipboard() {
            CopySelectedRowsToClipboardCore();
        }
        internal void CopySelectedRowsToClipboardCore() {
            // Takes the handles from the selection strategy at call time, so the copy reflects the
            // selection at the moment of the call.
            ClipboardController.CopyRowsToClipboard(GetSelectedRowHandlesCore());
        }
        [
        Obsolete("Use the DataControlBase.CopyCurrentItemToClipboard method instead"),
        Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void CopyFocusedRowToClipboard() {
            CopyFocusedRowToClipboardCore();
        }
        internal void CopyFocusedRowToClipboardCore() {
            // If the focused handle is invalid, the list stays empty and the controller is still
            // called, with zero rows, instead of the method returning early.
            var rows = new List<int>();
            if (!IsInvalidFocusedRowHandle) {
                rows.Add(FocusedRowHandle);
            }
            ClipboardController.CopyRowsToClipboard(rows);
        }
        [Obsolete("Use the DataControlBase.CopyRowsToClipboard method instead"), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void CopyRowsToClipboard(IEnumerable<int> rows) {
            CopyRowsToClipboardCore(rows);
        }
        internal void CopyRowsToClipboardCore(IEnumerable<int> rows) {
            // The caller's sequence goes to the controller unchanged; this method neither orders
            // nor removes duplicates.
            ClipboardController.CopyRowsToClipboard(rows);
        }
        [
        Obsolete("Use the DataControlBase.CopyRangeToClipboard method instead"),
        Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public void CopyRangeToClipboard(int startRowHandle, int endRowHandle) {
            CopyRangeToClipboardCore(startRowHandle, endRowHandle);
        }
        internal void CopyRangeToClipboardCore(int startRowHandle, int endRowHandle) {
            // Both handles are passed exactly as given; this method does not check their order or
            // range.
            ClipboardController.CopyRangeToClipboard(startRowHandle, endRowHandle);
        }
        protected internal virtual void GetHeadersText(System.Text.StringBuilder sb) {
            // Header text comes from the same routine that writes a data row's text, called with
            // int.MinValue as the row handle.
            GetDataRowText(sb, int.MinValue);
        }
        internal void CopyAllRowsToClipboardCore(IEnumerable<KeyValuePair<DataControlBase, int>> rows) {
            // Each handle arrives paired with a DataControlBase, and the controller's overload for
            // such pairs is used instead of the plain-handle one.
            ClipboardController.CopyRowsToClipboard(rows);
        }

        protected void SetActualClipboardOptions(ClipboardOptions options) {
            // Each format flag becomes DefaultBoolean.True or False and never Default. For
            // example, ClipboardCopyOptions of Csv | Txt sets AllowCsvFormat and AllowTxtFormat to
            // True and the Excel, Html and Rtf options to False.
            options.AllowCsvFormat = ClipboardCopyOptions.HasFlag(ClipboardCopyOptions.Csv) ? DefaultBoolean.True : DefaultBoolean.False;
            options.AllowExcelFormat = ClipboardCopyOptions.HasFlag(ClipboardCopyOptions.Excel) ? DefaultBoolean.True : DefaultBoolean.False;
            options.AllowHtmlFormat = ClipboardCopyOptions.HasFlag(ClipboardCopyOptions.Html) ? DefaultBoolean.True : DefaultBoolean.False;
            options.AllowRtfFormat = ClipboardCopyOptions.HasFlag(ClipboardCopyOptions.Rtf) ? DefaultBoolean.True : DefaultBoolean.False;
            options.AllowTxtFormat = ClipboardCopyOptions.HasFlag(ClipboardCopyOptions.Txt) ? DefaultBoolean.True : DefaultBoolean.False;
            // Only ClipboardMode.Formatted maps to the export Formatted mode; any other value
            // becomes PlainText.
            options.ClipboardMode = ClipboardMode == DevExpress.Xpf.Grid.ClipboardMode.Formatted ? DevExpress.Export.ClipboardMode.Formatted : DevExpress.Export.ClipboardMode.PlainText;
            // Header copying follows ActualClipboardCopyWithHeaders, not a property set directly
            // on this view.
            options.CopyColumnHeaders = ActualClipboardCopyWithHeaders ? DefaultBoolean.True : DefaultBoolean.False;
        }
        protected internal ClipboardOptions OptionsClipboard {
            get {
                // Built once and cached. Later changes to ClipboardCopyOptions or ClipboardMode
                // reach these options only if SetActualClipboardOptions is called on them again;
                // this getter never refreshes them.
                if (_optionsClipboard == null) {
                    _optionsClipboard = CreateOptionsClipboard();
                }
                return _optionsClipboard;
            }
        }
        ClipboardOptions CreateOptionsClipboard() {
            // The constructor argument is passed as written; the flags are then overwritten from
            // the view's current properties before the options are cached.
            var options = new ClipboardOptions(true);
            SetActualClipboardOptions(options);
            return options;
        }
        protected internal virtual bool SetDataAwareClipboardData() {
            // The base view returns false; a derived view can override this method.
            return false;
        }

        /// <summary>
        /// Printing the total summary needs both flags. With ShowTotalSummary false,
        /// PrintTotalSummary true prints nothing.
        /// </summary>
        internal bool ShouldPrintTotalSummary { get { return ShowTotalSummary && PrintTotalSummary; } }
        /// <summary>
        /// Same rule for the fixed total summary: it must be shown and also enabled for printing.
        /// </summary>
        internal bool ShouldPrintFixedTotalSummary { get { return ShowFixedTotalSummary && PrintFixedTotalSummary; } }

        protected internal virtual object GetExportValue(int rowHandle, ColumnBase column) {
            // The raw cell value is read first in every case, even when display text is returned
            // instead of it.
            object cellValue = DataControl.GetCellValueCore(rowHandle, column);
            // Display text replaces the raw value for three kinds of column: lookup columns, enum
            // values, and columns with a display text converter. For example, an enum cell exports
            // as its display text string, while a plain number in an ordinary column exports as
            // the number itself. ActualEditSettings is dereferenced here, so it must not be null.
            if (IsInLookUpMode(column) || cellValue is Enum || column.ActualEditSettings.DisplayTextConverter != null)
                return DataControl.GetCellDisplayText(rowHandle, column.FieldName);
            return cellValue;
        }

        /// <summary>
        /// Export value for an item that is not tied to a row handle. An enum item is turned into
        /// the column's display text before any lookup check is made. For lookup or converter
        /// columns the value is first taken from the item through the lookup edit settings (a
        /// converter column without them uses the item itself) and then formatted as display text.
        /// Any other item is returned unchanged.
        /// </summary>
        protected internal virtual object GetExportValueFromItem(object item, ColumnBase column) {
            if (item is Enum)
                return GetColumnDisplayText(item, column);
            if (IsInLookUpMode(column) || column.ActualEditSettings.DisplayTextConverter != null)
            {
                // The cast runs only after the type test, so a converter column whose settings are
                // not lookup settings never reaches GetValueFromItem.
                var value = column.ActualEditSettings is LookUpEditSettingsBase ? ((LookUpEditSettingsBase)column.ActualEditSettings).GetValueFromItem(item) : item;
                return GetColumnDisplayText(value, column);
            }
            return item;
        }
        internal static bool IsInLookUpMode(ColumnBase column) {
            // Checks the column's EditSettings, not ActualEditSettings. A column without lookup
            // edit settings is never in lookup mode, and the helper is consulted only when the
            // type test succeeds.
            return (column.EditSettings is LookUpEditSettingsBase) && LookUpEditHelper.IsInLookUpMode((LookUpEditSettingsBase)column.EditSettings);
        }
        protected internal void RaiseRowAnimationBegin(LoadingAnimationHelper loadingAnimationHelper, bool isGroupRow) {
            // The event args carry this view as the source, the routed event and whether the row
            // is a group row.
            var args = new RowAnimationBeginEventArgs(this) { RoutedEvent = RowAnimationBeginEvent, IsGroupRow = isGroupRow };
            // The event is raised in the view it originates from, so handlers on that view receive
            // it.
            RaiseEventInOriginationView(args);
            // Handlers must set the animation values synchronously while the event is raised.
            // These three assignments read them right after it returns and always overwrite the
            // helper's previous values, even when no handler set anything.
            loadingAnimationHelper.CustomAnimation = args.AnimationTimeline;
            loadingAnimationHelper.CustomPropertyPath = args.PropertyPath;
            loadingAnimationHelper.AddedEffect = args.AddedEffect;
        }
    }
}
