/*
 * Extends the DevExpress WPF grid with per-name layout files, a bindable selection and
 * visible-items list, single-row master/detail expansion, attached-property-driven column
 * summaries and data-bar ranges kept in step with column totals. Layout work runs in a fixed
 * order: nothing loads until the Loaded event; after that, a LayoutName change saves the layout
 * that was loaded and queues a load of the new name at DataBind priority. Selection passes both
 * ways through GridSelectionList, which either snapshots a list pushed in from a binding or reads
 * the grid's own selection lazily. Grids sharing a GridGroupKey are kept in a static
 * weak-reference registry so their AutoAdjust values can be reported and set as one group value.
 */
using DevExpress.Data;
using DevExpress.Data.Helpers;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Serialization;
using DevExpress.Xpf.Grid;
using GaltaVan.Profiler;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Reflection;
using System.Data;
using GaltaVan.IO;
using GaltaVan;
using GaltaVan.Collections;
using GaltaVan.Mvvm;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Mvvm;
using System.Threading.Tasks;
using DevExpress.Xpf.Data;
using DevExpress.Data.Selection;

namespace GaltaVan.NetMemProfiler.WpfControls
{
    public class GridControlEx : GridControl, IDisposable
    {
        const uint LayoutMagic = 0x6ec7e09a;
        const Int32 LayoutFileVersion = 1283;
        /// <summary>
        /// Shared zero-length array used as the selection source when SelectedItemChanged reports
        /// no new item, so no new array is made for each empty selection.
        /// </summary>
        static readonly Object[] EmptyArray = new Object[0];
        /// <summary>
        /// Receives an error when a layout file fails to save or load, and a warning when a user
        /// layout file can't be deleted.
        /// </summary>
        private static readonly ILogger dbgLogger = LoggerManager.GetLogger("-GaltaVan.NetMemProfiler.WpfControls.ProfilerGridControl");

        /// <summary>
        /// Holds every grid that currently has a non-empty GridGroupKey. Weak references mean the
        /// registry does not keep a grid alive; dead entries are pruned by CleanupGridControls and
        /// RemoveGridControl, while AllGridControls only skips them.
        /// </summary>
        static List<WeakReference> s_allGridControls = new List<WeakReference>();

        static StopwatchEx sw = new StopwatchEx("UpdateChangedLayout");

        /// <summary>
        /// While non-empty, SaveLayout(string) returns without writing; every path through
        /// LoadLayout(string) sets it back to null.
        /// </summary>
        private string pendingLoadLayoutName;
        /// <summary>
        /// Name of the layout currently applied to this grid, and the file that automatic saves
        /// (version bump, row collapse, SaveAllLayouts, layout switch) write to; null or empty
        /// means there is nothing to save.
        /// </summary>
        private string loadedLayoutName;
        /// <summary>
        /// Set by BeginSerialization and read by OnDeserializeAllowProperty, so filter-related
        /// properties are restored only during a load that asked for LayoutDataKind.Filter.
        /// </summary>
        private LayoutDataKind activeIncludeLayoutData;

        /// <summary>
        /// Read in the MasterRowExpanding handler: when true, expanding a row first collapses the
        /// row recorded in oldExpandedRow.
        /// </summary>
        public static readonly DependencyProperty OnlyExpandSingleRowProperty =
            DependencyProperty.Register("OnlyExpandSingleRow", typeof(bool), typeof(GridControlEx));

        /// <summary>
        /// Setting this property runs SetExpandedRow, which expands the matching row and collapses
        /// all others; UpdateExpandedRow writes the property back after user expand/collapse, and
        /// isExpanding stops the two from feeding each other.
        /// </summary>
        public static readonly DependencyProperty ExpandedRowProperty =
            DependencyProperty.Register("ExpandedRow", typeof(object), typeof(GridControlEx),
                new FrameworkPropertyMetadata((d, e) => ((GridControlEx)d).SetExpandedRow(e.NewValue))
        );

        /// <summary>
        /// Defaults to true; UpdateFormattingValues reads it to choose between data-bar ranges
        /// taken from column totals and clearing the ranges.
        /// </summary>
        public static readonly DependencyProperty UseTotalsConditionalFormattingProperty =
    DependencyProperty.Register("UseTotalsConditionalFormatting", typeof(bool), typeof(GridControlEx), new PropertyMetadata(true));

        /// <summary>
        /// Executed with a null parameter at the end of every RefreshLayout call, whether or not a
        /// layout was reloaded.
        /// </summary>
        public ICommand RefreshLayoutCommand
        {
            get { return (ICommand)GetValue(RefreshLayoutCommandProperty); }
            set { SetValue(RefreshLayoutCommandProperty, value); }
        }

        protected override void OnCustomShouldSerializeProperty(CustomShouldSerializePropertyEventArgs e)
        {
            base.OnCustomShouldSerializeProperty(e);
        }

        /// <summary>
        /// Row handle of the master row last expanded, or -1 when none is expanded or when more
        /// than one is.
        /// </summary>
        int oldExpandedRow = -1;
        /// <summary>
        /// True while this class itself expands or collapses master rows, so the expand/collapse
        /// handlers ignore the events those calls raise.
        /// </summary>
        bool isExpanding;

        /// <summary>
        /// A new LayoutName goes to UpdateChangedLayout, which saves the previously loaded layout
        /// under its old name before queuing a load of the new one.
        /// </summary>
        public static readonly DependencyProperty LayoutNameProperty =
    DependencyProperty.Register("LayoutName", typeof(string), typeof(GridControlEx),
        new PropertyMetadata(null, (d, e) =>
        {
            ((GridControlEx)d).UpdateChangedLayout((string)e.NewValue);
        }));

        /// <summary>
        /// Only an increase saves: going from 3 to 4 writes the current layout to the
        /// loadedLayoutName file when AutoUpdateLayout is on, while going from 4 to 3 writes
        /// nothing.
        /// </summary>
        public static readonly DependencyProperty LayoutVersionProperty = DependencyProperty.Register(
     "LayoutVersion", typeof(Int32), typeof(GridControlEx),
     new PropertyMetadata(0, (d, e) =>
     {
         if ((Int32)e.NewValue > (Int32)e.OldValue)
         {
             GridControlEx gc = (GridControlEx)d;
             if (!string.IsNullOrEmpty(gc.loadedLayoutName) &&
                 gc.AutoUpdateLayout)
                 gc.SaveLayout(gc.loadedLayoutName, gc.DefaultIncludeLayoutData);
         }
     }));

        /// <summary>
        /// Passes the old name: UpdateChangedDetailsLayout saves the detail grid under that old
        /// name and reads the new name from the property itself.
        /// </summary>
        public static readonly DependencyProperty DetailsLayoutNameProperty =
    DependencyProperty.Register("DetailsLayoutName", typeof(string), typeof(GridControlEx),
        new PropertyMetadata(null, (d, e) =>
        {
            ((GridControlEx)d).UpdateChangedDetailsLayout((string)e.OldValue);
        }));

        /// <summary>
        /// Unlike LayoutVersion, changing DetailsLayoutVersion triggers no save.
        /// </summary>
        public static readonly DependencyProperty DetailsLayoutVersionProperty = DependencyProperty.Register(
"DetailsLayoutVersion", typeof(Int32), typeof(GridControlEx),
new PropertyMetadata(0, (d, e) =>
{
}));

        public static readonly DependencyProperty RefreshLayoutCommandProperty =
            DependencyProperty.Register("RefreshLayoutCommand", typeof(ICommand), typeof(GridControlEx), new PropertyMetadata());

        /// <summary>
        /// Turning this on reloads LayoutName through UpdateChangedLayout; turning it off forgets
        /// loadedLayoutName, so later automatic saves have no target and the file on disk keeps its
        /// last saved state.
        /// </summary>
        public static readonly DependencyProperty AutoUpdateLayoutProperty =
            DependencyProperty.Register("AutoUpdateLayout", typeof(bool), typeof(GridControlEx),
                new PropertyMetadata(true, (s, e) =>
                {
                    GridControlEx gridControl = (GridControlEx)s;
                    if ((bool)e.NewValue)
                    {
                        // loadedLayoutName was cleared when the flag went off, so
                        // UpdateChangedLayout saves nothing here and only queues the load.
                        gridControl.UpdateChangedLayout(gridControl.LayoutName);
                    }
                    else
                    {
                        gridControl.loadedLayoutName = null;
                    }
                })
            );

        public bool AutoUpdateLayout
        {
            get { return (bool)GetValue(AutoUpdateLayoutProperty); }
            set { SetValue(AutoUpdateLayoutProperty, value); }
        }

        public string GridGroupKey
        {
            get { return (string)GetValue(GridGroupKeyProperty); }
            set { SetValue(GridGroupKeyProperty, value); }
        }

        /// <summary>
        /// Replacing the selection invalidates the old GridSelectionList and pushes the new value
        /// to the grid. A plain IList is wrapped in a GridSelectionList and reassigned, which
        /// re-enters this callback with the wrapper.
        /// </summary>
        static readonly DependencyProperty SelectionProperty =
            DependencyProperty.Register("Selection", typeof(IList), typeof(GridControlEx),
            new FrameworkPropertyMetadata(null, (s, e) =>
            {
                if (e.OldValue is GridSelectionList oldValue)
                    oldValue.Invalidate();
                ((GridControlEx)s).UpdateSelection((IList)e.NewValue, false);
            })
        );

        /// <summary>
        /// Replaced by a new GridVisibleItemsList whenever the source, filter or sort changes or an
        /// async operation ends, so bindings always see a new reference.
        /// </summary>
        static readonly DependencyProperty BindableVisibleItemsProperty =
            DependencyProperty.Register("BindableVisibleItems", typeof(IList), typeof(GridControlEx),
            new FrameworkPropertyMetadata(null)
        );

        /// <summary>
        /// Copies the attached name onto the column's Name. An empty name hits the debug break and
        /// leaves Name as it was.
        /// </summary>
        public static readonly DependencyProperty ColumnNameProperty =
             DependencyProperty.RegisterAttached("ColumnName", typeof(string), typeof(GridControlEx),
                 new PropertyMetadata(null, (s, e) =>
                 {
                     if (s is BaseColumn col)
                     {
                         string name = (string)e.NewValue;
                         if (String.IsNullOrEmpty(name))
                         {
                             GaltaVan.Diagnostics.Debug.BreakFunc();
                             return;
                         }
                         col.Name = name;
                     }
                 }));

        /// <summary>
        /// Moving a grid to another key removes it from the registry under the old key, adds it
        /// under the new one, then recomputes the per-group AutoAdjust values; an empty key leaves
        /// the grid unregistered.
        /// </summary>
        public static readonly DependencyProperty GridGroupKeyProperty =
            DependencyProperty.Register("GridGroupKey", typeof(string), typeof(GridControlEx),
            new PropertyMetadata(null, (s, e) =>
            {
                if (!string.IsNullOrEmpty((string)e.OldValue))
                    RemoveGridControl((GridControlEx)s);
                if (!string.IsNullOrEmpty((string)e.NewValue))
                    AddGridControl((GridControlEx)s, (string)e.NewValue);
                UpdateAutoAdjustAll();
            }));

        /// <summary>
        /// Raised by LoadLayout(string) only after a layout file was restored without error.
        /// </summary>
        public static readonly RoutedEvent LayoutLoadedEvent =
    EventManager.RegisterRoutedEvent("LayoutLoaded", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(GridControlEx));

        public event RoutedEventHandler LayoutLoaded
        {
            add { AddHandler(LayoutLoadedEvent, value); }
            remove { RemoveHandler(LayoutLoadedEvent, value); }
        }

        public ICommand ResetItemsCommand
        {
            get { return (ICommand)GetValue(ResetItemsCommandProperty); }
            set { SetValue(ResetItemsCommandProperty, value); }
        }

        public static readonly DependencyProperty ResetItemsCommandProperty =
    DependencyProperty.Register("ResetItemsCommand", typeof(ICommand), typeof(GridControlEx), new PropertyMetadata());

        /// <summary>
        /// Leaves out LayoutDataKind.Filter, so automatic loads clear search text, MRU filters and
        /// filter criteria, and OnDeserializeAllowProperty rejects the filter properties stored in
        /// the file.
        /// </summary>
        public LayoutDataKind DefaultIncludeLayoutData
        {
            get
            {
                return LayoutDataKind.Layout | LayoutDataKind.Formatting;
            }
        }

        public int MaxSelectedItems
        {
            get { return (int)GetValue(MaxSelectedItemsProperty); }
            set { SetValue(MaxSelectedItemsProperty, value); }
        }

        /// <summary>
        /// Defaults to int.MaxValue. It caps how many items a pushed-in selection list keeps, and
        /// UpdateSelection compares ExpectedCount with it to set SelectionLimited.
        /// </summary>
        public static readonly DependencyProperty MaxSelectedItemsProperty =
    DependencyProperty.Register("MaxSelectedItems", typeof(int), typeof(GridControlEx), new PropertyMetadata(int.MaxValue));

        public bool UseTotalsConditionalFormatting
        {
            get { return (bool)GetValue(UseTotalsConditionalFormattingProperty); }
            set { SetValue(UseTotalsConditionalFormattingProperty, value); }
        }

        /// <summary>
        /// Nullable: null means this grid leaves its view's AutoWidth alone and SetAutoAdjustAll
        /// skips it. A change applies the value to the view, recomputes the group values and raises
        /// AutoAdjustChanged.
        /// </summary>
        public static readonly DependencyProperty AutoAdjustProperty =
            DependencyProperty.Register(
                "AutoAdjust", typeof(bool?), typeof(GridControlEx), new PropertyMetadata(true,
                    (s, e) =>
                    {
                        GridControlEx col = (GridControlEx)s;
                        col.UpdateAutoAdjust();
                        col.AutoAdjustChanged?.Invoke(col, EventArgs.Empty);
                    }));

        public bool? AutoAdjust
        {
            get { return (bool?)GetValue(AutoAdjustProperty); }
            set { SetValue(AutoAdjustProperty, value); }
        }

        public event EventHandler AutoAdjustChanged;

        /// <summary>
        /// A null AutoAdjust skips the view but still recomputes the group values.
        /// </summary>
        void UpdateAutoAdjust()
        {
            if (AutoAdjust.HasValue)
                UpdateAutoAdjust(View, AutoAdjust.Value);
            UpdateAutoAdjustAll();
        }

        /// <summary>
        /// Per group key: true or false when all registered grids in the group agree, null when
        /// they differ or when the first grid seen has a null AutoAdjust.
        /// </summary>
        static Dictionary<string, bool?> autoAdjustAll = new Dictionary<string, bool?>();
        /// <summary>
        /// Guards against re-entry: setting AutoAdjust on members inside SetAutoAdjustAll runs
        /// UpdateAutoAdjustAll through the property callback and through AutoAdjustChanged, and
        /// both calls return at once.
        /// </summary>
        static bool updatingAutoAdjustAll;

        public static event EventHandler AutoAdjustAllChanged;

        /// <summary>
        /// An unknown key yields null; a null key makes the dictionary lookup throw
        /// ArgumentNullException.
        /// </summary>
        public static bool? GetAutoAdjustAll(string gridGroupKey)
        {
            autoAdjustAll.TryGetValue(gridGroupKey, out var value);
            return value;
        }

        /// <summary>
        /// A null value is ignored. Only members whose AutoAdjust is non-null are changed, the
        /// group entry is then stored directly, and because the guard flag is set
        /// AutoAdjustAllChanged is not raised from here.
        /// </summary>
        public static void SetAutoAdjustAll(string gridGroupKey, bool? value)
        {
            if (value.HasValue)
            {
                updatingAutoAdjustAll = true;
                try
                {
                    foreach (GridControlEx col in AllGridControls)
                    {
                        if (col.GridGroupKey == gridGroupKey)
                        {
                            if (col.AutoAdjust.HasValue)
                                col.AutoAdjust = value;
                        }
                    }
                    autoAdjustAll[gridGroupKey] = value;
                }
                finally
                {
                    updatingAutoAdjustAll = false;
                }
            }
        }

        /// <summary>
        /// Rebuilds the group values from scratch. Example: grids in group A with true and true
        /// give A = true; true then false gives A = null, and once null it stays null for the rest
        /// of the pass. AutoAdjustAllChanged fires only when the new dictionary differs from the
        /// stored one.
        /// </summary>
        static void UpdateAutoAdjustAll()
        {
            if (updatingAutoAdjustAll)
                return;
            updatingAutoAdjustAll = true;
            try
            {
                Dictionary<string, bool?> newAll = new Dictionary<string, bool?>();
                foreach (GridControlEx col in AllGridControls)
                {
                    string key = col.GridGroupKey;
                    if (!string.IsNullOrEmpty(key))
                    {
                        if (!newAll.TryGetValue(key, out var value))
                        {
                            newAll.Add(key, col.AutoAdjust);
                        }
                        else if (value != null)
                        {
                            if (value != col.AutoAdjust)
                                newAll[key] = null;
                        }
                    }
                }

                if (!ArrayUtilities.DictionaryEquals(autoAdjustAll, newAll))
                {
                    autoAdjustAll = newAll;
                    AutoAdjustAllChanged?.Invoke(null, EventArgs.Empty);
                }
            }
            finally
            {
                updatingAutoAdjustAll = false;
            }
        }

        /// <summary>
        /// Maps the flag onto AutoWidth for TableView or TreeListView; any other view type is left
        /// unchanged.
        /// </summary>
        static void UpdateAutoAdjust(DataViewBase view, bool autoAdjust)
        {
            if (view is TableView tableView)
                tableView.AutoWidth = autoAdjust;
            else if (view is TreeListView treeListView)
                treeListView.AutoWidth = autoAdjust;
        }

        /// <summary>
        /// Upper bound on how many items the selection and visible-items lists build.
        /// </summary>
        internal int MaxMvvmListItems
        {
            get { return 10000; }
        }

        /// <summary>
        /// Set from FocusedViewChanged: true when focus is on this grid's own view, false when it
        /// moves to another view such as a detail.
        /// </summary>
        public bool IsMasterActive
        {
            get { return (bool)GetValue(IsMasterActiveProperty); }
            set { SetValue(IsMasterActiveProperty, value); }
        }

        /// <summary>
        /// When false, UpdateColumnSummaries removes every total and group summary instead of
        /// reconciling them.
        /// </summary>
        public bool AllowSummaries
        {
            get { return (bool)GetValue(AllowSummariesProperty); }
            set { SetValue(AllowSummariesProperty, value); }
        }

        public static readonly DependencyProperty IsMasterActiveProperty =
    DependencyProperty.Register("IsMasterActive", typeof(bool), typeof(GridControlEx), new PropertyMetadata(true));

        public static readonly DependencyProperty AllowSummariesProperty =
DependencyProperty.Register("AllowSummaries", typeof(bool), typeof(GridControlEx), new PropertyMetadata(true));


        public static readonly DependencyProperty InitialSortOrderProperty =
            DependencyProperty.RegisterAttached(
            "InitialSortOrder", typeof(ColumnSortOrder), typeof(GridControlEx), new PropertyMetadata(ColumnSortOrder.Descending));

        /// <summary>
        /// Set to true on a column or band only while GridControlBandsLayoutEx is moving it, so
        /// code watching that element can tell a drag move from other changes.
        /// </summary>
        internal static readonly DependencyProperty InMovingProperty = DependencyProperty.RegisterAttached(
    "InMoving", typeof(bool), typeof(GridControlEx), new PropertyMetadata(false));

        /// <summary>
        /// The Columns and Bands change handlers move a column into the band whose Name equals this
        /// value.
        /// </summary>
        public static readonly DependencyProperty ColumnBandNameProperty = DependencyProperty.RegisterAttached(
    "ColumnBandName", typeof(string), typeof(GridControlEx), new PropertyMetadata(null));

        public static string GetColumnBandName(DependencyObject obj)
        {
            return (string)obj.GetValue(ColumnBandNameProperty);
        }

        public static void SetColumnBandName(DependencyObject obj, string value)
        {
            obj.SetValue(ColumnBandNameProperty, value);
        }

        internal static bool GetInMoving(DependencyObject obj)
        {
            return (bool)obj.GetValue(InMovingProperty);
        }

        internal static void SetInMoving(DependencyObject obj, bool value)
        {
            obj.SetValue(InMovingProperty, value);
        }

        /// <summary>
        /// A change on a GridColumn that is attached to a GridControlEx view reruns
        /// UpdateColumnSummaries. Null leaves that column's summaries as they are;
        /// SummaryItemType.None removes them.
        /// </summary>
        public static readonly DependencyProperty ColumnSummaryProperty = DependencyProperty.RegisterAttached(
"ColumnSummary", typeof(SummaryItemType?), typeof(GridControlEx), new PropertyMetadata(null,
(s, e) =>
{
    if (s is GridColumn col && col.View != null)
    {
        if (col.View.DataControl is GridControlEx grid)
            grid.UpdateColumnSummaries();
    }
}));

        /// <summary>
        /// -1 means no order assigned; MoveBandTo numbers every sibling band from 0 upward after a
        /// drag.
        /// </summary>
        public static readonly DependencyProperty ColumnOrderProperty = DependencyProperty.RegisterAttached(
"ColumnOrder", typeof(int), typeof(GridControlEx), new PropertyMetadata(-1));

        /// <summary>
        /// Effective visibility is LayoutVisible AND available; an unavailable column is also taken
        /// out of the column chooser, so the user can't bring it back.
        /// </summary>
        public static readonly DependencyProperty ColumnAvailableProperty = DependencyProperty.RegisterAttached(
"ColumnAvailable", typeof(bool), typeof(GridControlEx), new PropertyMetadata(true,
(s, e) =>
{
    if (s is GridControlBandEx band)
    {
        band.Visible = band.LayoutVisible && (bool)e.NewValue;
    }
    else if (s is GridColumnEx col)
    {
        col.Visible = col.LayoutVisible && (bool)e.NewValue;
        col.ShowInColumnChooser = (bool)e.NewValue;
    }
}));


        public static readonly DependencyProperty ColumnTypeProperty = DependencyProperty.RegisterAttached(
"ColumnType", typeof(GridColumnType), typeof(GridControlEx), new PropertyMetadata(GridColumnType.Other));

        /// <summary>
        /// True while this class changes the grid's selection, so the SelectionChanged and
        /// SelectedItemChanged handlers don't rebuild Selection from the change they caused.
        /// </summary>
        private bool updatingSelection;
        private bool isLoaded;
        /// <summary>
        /// Backing value for SelectionLimited; only UpdateSelection writes it.
        /// </summary>
        private bool selectionLimited;

        public bool SelectionLimited
        {
            get { return (bool)GetValue(SelectionLimitedProperty); }
            set { SetValue(SelectionLimitedProperty, value); }
        }

        /// <summary>
        /// Reverts any outside set: if a binding writes true while the field is false, the callback
        /// writes false back. UpdateSelection sets the field first, so only its writes stick.
        /// </summary>
        public static readonly DependencyProperty SelectionLimitedProperty
            = DependencyProperty.Register("SelectionLimited", typeof(bool), typeof(GridControlEx),
                new PropertyMetadata(false, (d, e) =>
                {
                    GridControlEx gridControl = (GridControlEx)d;
                    if ((bool)e.NewValue != gridControl.selectionLimited)
                        gridControl.SelectionLimited = gridControl.selectionLimited;
                }));

        /// <summary>
        /// Pushes a bound selection into the grid. A plain list is wrapped and reassigned; an
        /// invalidated list is rebuilt from the grid. Otherwise, with an AsyncListWrapper source
        /// only loaded rows in the visible window are selected or unselected; with any other source
        /// (unless onlyAsync) the grid selection is cleared and rebuilt from every visible row. A
        /// null selection clears the grid.
        /// </summary>
        internal void UpdateSelection(IList selection, bool onlyAsync)
        {
            GridSelectionList gridSelection = selection as GridSelectionList;
            if (selection != null && gridSelection == null)
            {
                gridSelection = new GridSelectionList(selection, MaxSelectedItems);
                Selection = gridSelection;
                return;

            }

            if (gridSelection != null && gridSelection.IsInvalid)
            {
                InitSelection();
                return;
            }

            // The selection counts as limited once ExpectedCount reaches MaxSelectedItems; for
            // example with a cap of 5000 and 6000 grid rows selected, ExpectedCount is 6000 and
            // SelectionLimited becomes true.
            bool isLimitedSelection = gridSelection != null && gridSelection.ExpectedCount >= MaxSelectedItems;

            // allSelected means the list was read from the grid's own selection, so there is
            // nothing to push back.
            if ((gridSelection == null || !gridSelection.allSelected) && View is IGridViewEx gridView)
            {
                updatingSelection = true;
                // BeginSelection/EndSelection batch the per-row changes; the finally block ends
                // the batch and clears the flag even if a row lookup throws.
                BeginSelection();
                try
                {
                    if (selection != null)
                    {                        
                        var itemsMap = gridSelection.hashedItems;                        

                        AsyncListWrapper asyncWrapper = this.DataController?.ListSource as AsyncListWrapper;
                        if(asyncWrapper != null)
                        {
                            // Only rows between TopRowIndex and BottomRowIndex are synced here;
                            // rows outside that window keep their current selection state.
                            int lastIndex = gridView.BottomRowIndex;
                            for (int i = View.TopRowIndex; i <= lastIndex; i++)
                            {
                                int handle = GetRowHandleByVisibleIndex(i);

                                if(asyncWrapper.IsRowLoaded(handle))
                                {
                                    var item = GetRow(handle);

                                    if (itemsMap.Contains(item))
                                        SelectItem(handle);
                                    else
                                        UnselectItem(handle);
                                }
                            }
                        }
                        else if(!onlyAsync)
                        {
                            // Clears first so rows absent from the item set end up unselected; the
                            // loop index i serves as the handle for GetRow and SelectItem.
                            gridView.DataProviderBase.Selection.Clear();
                            for (int i = 0; i < this.VisibleRowCount; i++)
                            {
                                object row = GetRow(i);

                                // A row still loading can't be matched, so the list stays marked
                                // as not fully applied and a later call pushes it again.
                                if (!(row is NotLoadedObject))
                                {
                                    if (itemsMap.Contains(row))
                                        SelectItem(i);
                                }
                                else
                                    gridSelection.allSelected = false;
                            }
                        }                        
                    }
                    else
                    {
                        gridView.DataProviderBase.Selection.Clear();
                    }
                }
                finally
                {
                    EndSelection();
                    updatingSelection = false;
                }
            }

            // The field is written before the property so the SelectionLimited callback accepts
            // the new value.
            if (isLimitedSelection != selectionLimited)
            {
                selectionLimited = isLimitedSelection;
                SelectionLimited = isLimitedSelection;
            }
        }

        /// <summary>
        /// Clears the grid selection and selects each visible row whose item satisfies the
        /// predicate; a null predicate only clears. Each row is cast to T, so a row that is not a T
        /// makes the cast throw.
        /// </summary>
        public void SelectItems<T>(Predicate<T> predicate)
        {
            if (View is IGridViewEx gridView)
            {
                updatingSelection = true;
                BeginSelection();
                try
                {
                    gridView.DataProviderBase.Selection.Clear();

                    if(predicate != null)
                    {
                        for (int i = 0; i < this.VisibleRowCount; i++)
                        {
                            if (predicate((T)GetRow(i)))
                                SelectItem(i);
                        }
                    }                    
                }
                finally
                {
                    EndSelection();
                    updatingSelection = false;
                }
            }
        }

        /// <summary>
        /// True between AsyncOperationStarted and AsyncOperationCompleted; grid selection events
        /// during that time don't rebuild Selection.
        /// </summary>
        bool asyncInProgress;
        IList asyncSelection;

        /// <summary>
        /// When true, total summaries are added as SummaryItemType.Custom whatever type
        /// ColumnSummary names.
        /// </summary>
        public bool AlwaysCustomTotalSummaries
        {
            get { return (bool)GetValue(AlwaysCustomTotalSummariesProperty); }
            set { SetValue(AlwaysCustomTotalSummariesProperty, value); }
        }

        public static readonly DependencyProperty AlwaysCustomTotalSummariesProperty =
            DependencyProperty.Register("AlwaysCustomTotalSummaries", typeof(bool), typeof(GridControlEx), new PropertyMetadata(false));

        /// <summary>
        /// When true, group summaries are added as SummaryItemType.Custom whatever type
        /// ColumnSummary names.
        /// </summary>
        public bool AlwaysCustomGroupSummaries
        {
            get { return (bool)GetValue(AlwaysCustomGroupSummariesProperty); }
            set { SetValue(AlwaysCustomGroupSummariesProperty, value); }
        }

        public static readonly DependencyProperty AlwaysCustomGroupSummariesProperty =
            DependencyProperty.Register("AlwaysCustomGroupSummaries", typeof(bool), typeof(GridControlEx), new PropertyMetadata(false));


        /// <summary>
        /// Starts true and is cleared after the first scroll-to-top that follows a sort or an async
        /// completion, so only that first one scrolls.
        /// </summary>
        internal bool moveToTopOnSort = true;

        public GridControlEx(DevExpress.Xpf.Grid.Native.IDataControlOriginationElement originationElement)
            : base(originationElement)
        {
            Init();
        }

        public GridControlEx()
        {
            Init();
        }

        /// <summary>
        /// Shared by both constructors: wires grid, collection and lifetime events and the command
        /// bindings below.
        /// </summary>
        private void Init()
        {
            this.MasterRowExpanding += ProfilerGridControl_MasterRowExpanding;
            this.MasterRowExpanded += ProfilerGridControl_MasterRowExpanded;
            this.MasterRowCollapsed += ProfilerGridControl_MasterRowCollapsed;
            this.MasterRowCollapsing += GridControlEx_MasterRowCollapsing;
            this.EndSorting += ProfilerGridControl_EndSorting;
            this.AsyncOperationStarted += GridControlEx_AsyncOperationStarted;
            this.AsyncOperationCompleted += GridControlEx_AsyncOperationCompleted;
            this.SelectionChanged += ProfilerGridControl_SelectionChanged;
            this.SelectedItemChanged += GridControlEx_SelectedItemChanged;
            this.CurrentItemChanged += GridControlEx_CurrentItemChanged;
            Columns.CollectionChanged += Columns_CollectionChanged;
            Bands.CollectionChanged += Bands_CollectionChanged;
            this.SortInfo.CollectionChanged += SortInfo_CollectionChanged;
            this.ItemsSourceChanged += new ItemsSourceChangedEventHandler(GridControlEx_ItemsSourceChanged);
            this.ContextMenuOpening += new ContextMenuEventHandler(GridControlEx_ContextMenuOpening);

            this.CommandBindings.Add(new CommandBinding(ProfilerCommands.Export,
                (s, e) =>
                {

                }));

            this.CommandBindings.Add(new CommandBinding(ProfilerCommands.CopyAll,
                (s, e) =>
                {
                    // Copies the whole visible range, from row 0 to VisibleRowCount - 1.
                    CopyRangeToClipboard(0, VisibleRowCount - 1);
                }));

            this.CommandBindings.Add(new CommandBinding(ProfilerCommands.ColumnChooser,
                (s, e) =>
                {
                    View.ShowColumnChooser();
                }));

            this.CommandBindings.Add(new CommandBinding(ProfilerCommands.CopyValue,
                (s, e) =>
                {
                    // The parameter is expected to be the cell menu info; the text comes from the
                    // owning data control so it matches what the cell displays. Empty text is not
                    // copied, and any clipboard exception, such as the clipboard being held by
                    // another process, is swallowed.
                    GridCellMenuInfo menuInfo = e.Parameter as GridCellMenuInfo;
                    if (menuInfo != null && menuInfo.Row != null && menuInfo.Row.RowHandle != null)
                    {
                        // Can't call menuInfo.GetCellDisplayText ourselves, since MenuInfo.GetCellDisplayText
                        // always returns the original value (from here).
                        string txtToCopy = ((GridControl)menuInfo.DataControl).GetCellDisplayText(menuInfo.Row.RowHandle.Value, (GridColumn)menuInfo.Column);
                        if (!string.IsNullOrEmpty(txtToCopy))
                        {
                            try
                            {
                                Clipboard.SetText(txtToCopy);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }));

            // The Loaded handler unsubscribes itself, so layout loading and AutoAdjust setup run
            // once per grid.
            this.Loaded += GridControlEx_Loaded;
            this.FilterChanged += GridControlEx_FilterChanged;
            this.Unloaded += GridControlEx_Unloaded;
        }

        private void GridControlEx_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Yields only grids still alive; collected entries are skipped but stay in the list until
        /// a cleanup pass.
        /// </summary>
        public static IEnumerable<GridControlEx> AllGridControls
        {
            get
            {
                foreach (WeakReference wr in s_allGridControls)
                {
                    if (wr.Target is GridControlEx col)
                        yield return col;
                }
            }
        }

        /// <summary>
        /// Prunes dead entries, then adopts the group's shared AutoAdjust when the group agrees on
        /// a value, even if this grid's own value was null. The recompute that this set triggers
        /// runs before the grid joins the registry; the GridGroupKey callback recomputes again
        /// afterwards.
        /// </summary>
        static void AddGridControl(GridControlEx gridControl, string groupKey)
        {
            CleanupGridControls();
            bool? adjust = GetAutoAdjustAll(groupKey);
            if (adjust != null)
                gridControl.AutoAdjust = adjust.Value;
            gridControl.AutoAdjustChanged += gridControl_AutoAdjustChanged;
            s_allGridControls.Add(new WeakReference(gridControl));
        }

        /// <summary>
        /// Scans backwards so RemoveAt doesn't shift unvisited entries; removes every entry for
        /// this grid plus any dead ones.
        /// </summary>
        static void RemoveGridControl(GridControlEx gridControl)
        {
            gridControl.AutoAdjustChanged -= gridControl_AutoAdjustChanged;
            for (int i = s_allGridControls.Count - 1; i >= 0; i--)
            {
                GridControlEx existing = s_allGridControls[i].Target as GridControlEx;
                if (existing == null || existing == gridControl)
                {
                    s_allGridControls.RemoveAt(i);
                }
            }
        }

        private static void gridControl_AutoAdjustChanged(object sender, EventArgs e)
        {
            UpdateAutoAdjustAll();
        }

        /// <summary>
        /// Backward scan for the same reason as in RemoveGridControl.
        /// </summary>
        static void CleanupGridControls()
        {
            for (int i = s_allGridControls.Count - 1; i >= 0; i--)
            {
                if (!s_allGridControls[i].IsAlive)
                    s_allGridControls.RemoveAt(i);
            }
        }

        /// <summary>
        /// Reloads LayoutName from disk without saving first, so changes made since the last save
        /// are replaced by the file contents.
        /// </summary>
        public void RefreshLayout()
        {
            if (!string.IsNullOrEmpty(this.LayoutName) && this.AutoUpdateLayout)
                LoadLayout(LayoutName, DefaultIncludeLayoutData);
            RefreshLayoutCommand?.Execute(null);
        }

        /// <summary>
        /// Cleanup runs after the loop, since removing entries while AllGridControls is being
        /// enumerated would break the enumeration.
        /// </summary>
        public static void RefreshAllLayouts()
        {
            foreach (GridControlEx col in AllGridControls)
            {
                col.RefreshLayout();
            }
            CleanupGridControls();
        }

        /// <summary>
        /// Grids with no loaded layout name pass null to SaveLayout, which returns without writing.
        /// </summary>
        public static void SaveAllLayouts()
        {
            foreach (GridControlEx col in AllGridControls)
            {
                if (col.AutoUpdateLayout)
                    col.SaveLayout(col.loadedLayoutName, col.DefaultIncludeLayoutData);
            }
            CleanupGridControls();
        }

        private void GridControlEx_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
        }

        private void GridControlEx_ItemsSourceChanged(object sender, ItemsSourceChangedEventArgs e)
        {
            UpdateVisibleItems();
        }

        private void GridControlEx_FilterChanged(object sender, RoutedEventArgs e)
        {
            UpdateVisibleItems();
        }

        /// <summary>
        /// Data-bar ranges depend on the totals of the current rows, so they are reapplied for a
        /// TableView each time the visible rows change.
        /// </summary>
        private void UpdateVisibleItems()
        {
            this.BindableVisibleItems = new GridVisibleItemsList(this);

            if (this.View is TableView tableView)
            {
                UpdateFormattingValues(tableView.FormatConditions);
            }
        }

        bool updatingFormattingValues;

        /// <summary>
        /// For each included data-bar condition: with totals formatting on and a GridColumnEx that
        /// has a TotalValue or UseSummaryAsTotalValue, MaxValue becomes the total and MinValue
        /// becomes 0; with totals formatting off, or a GridColumnEx lacking both, both are cleared.
        /// Columns that aren't GridColumnEx are left alone. The guard stops re-entry.
        /// </summary>
        void UpdateFormattingValues(FormatConditionCollection formatConditions)
        {
            if (updatingFormattingValues)
                return;

            updatingFormattingValues = true;

            DevExpress.Mvvm.ILockable columnsLock = Columns;

            // BeginUpdate on Columns is started lazily at the first real change, so a pass that
            // changes nothing causes no update cycle.
            bool updating = false;
            try
            {
                bool useTotalsFormatting = this.UseTotalsConditionalFormatting;
                // Iterates a copy of the conditions collection.
                foreach (FormatConditionBase aFormatCondition in formatConditions.ToArray())
                {
                    if (TableViewEx.GetIncludeCondition(aFormatCondition))
                    {
                        if (aFormatCondition is DataBarFormatCondition dbFC)
                        {
                            bool resetFormatCondition = !useTotalsFormatting;
                            if (useTotalsFormatting)
                            {
                                if (Columns[aFormatCondition.FieldName] is GridColumnEx col)
                                {
                                    var totalValue = col.TotalValue;
                                    if (totalValue != null || col.UseSummaryAsTotalValue)
                                    {
                                        if (totalValue is IConvertible convertValue)
                                        {
                                            // Converts the total to the field type, or to its
                                            // underlying type when nullable, so the Equals check
                                            // below compares like with like: a boxed int 1234 does
                                            // not equal a boxed long 1234, so without this a long
                                            // column would be reset on every pass.
                                            Type nullableType = Nullable.GetUnderlyingType(col.FieldType);
                                            if (nullableType != null)
                                            {
                                                totalValue = convertValue.ToType(nullableType, CultureInfo.InvariantCulture);
                                            }
                                            else
                                                totalValue = convertValue.ToType(col.FieldType, CultureInfo.InvariantCulture);
                                        }
                                        if (totalValue == null)
                                        {
                                            // No total value for the column. 
                                            // We set the range to 0, to prevent odd coloring of visible rows.
                                            if (!decimal.Zero.Equals(dbFC.MaxValue))
                                                dbFC.MaxValue = decimal.Zero;
                                        }
                                        else
                                        {
                                            if (!object.Equals(totalValue, dbFC.MaxValue))
                                            {
                                                if (!updating)
                                                {
                                                    updating = true;
                                                    columnsLock?.BeginUpdate();
                                                }
                                                dbFC.MaxValue = totalValue;
                                            }
                                        }

                                        if (!decimal.Zero.Equals(dbFC.MinValue))
                                        {
                                            if (!updating)
                                            {
                                                updating = true;
                                                columnsLock?.BeginUpdate();
                                            }
                                            // We use 0 as the min value, so that only negatived value will be colored.
                                            // This is to prevent odd coloring, when a filter results in most values 
                                            // being color intensely.
                                            dbFC.MinValue = decimal.Zero;
                                        }
                                    }
                                    else
                                        resetFormatCondition = true;
                                }
                            }

                            if (resetFormatCondition)
                            {
                                if (dbFC.MinValue != null)
                                {
                                    if (!updating)
                                    {
                                        updating = true;
                                        columnsLock?.BeginUpdate();
                                    }
                                    dbFC.MinValue = null;
                                }
                                if (dbFC.MaxValue != null)
                                {
                                    if (!updating)
                                    {
                                        updating = true;
                                        columnsLock?.BeginUpdate();
                                    }
                                    dbFC.MaxValue = null;
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // EndUpdate is paired only with a BeginUpdate that actually ran; the guard flag is
                // cleared even if a step throws.
                if (columnsLock != null && updating)
                    columnsLock.EndUpdate();

                updatingFormattingValues = false;
            }
        }

        private void GridControlEx_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {

        }


        /// <summary>
        /// When sorting changes during an async operation over an AsyncListWrapper source,
        /// ResetItemsCommand is executed so the owner can supply the items again; group summary
        /// sorting is then rebuilt.
        /// </summary>
        void SortInfo_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsAsyncOperationInProgress && this.DataController?.ListSource is AsyncListWrapper && this.ResetItemsCommand != null)
            {
                this.ResetItemsCommand.Execute(null);
            }

            UpdateGroupSummaryItems();
        }

        /// <summary>
        /// Builds one GridGroupSummarySortInfo per grouped column for each sort field that has a
        /// group summary: sorting descending on field X with a group summary on X and two grouped
        /// columns gives two entries. The existing list is rewritten, inside a data update, only if
        /// it differs by position.
        /// </summary>
        private void UpdateGroupSummaryItems()
        {
            List<GridGroupSummarySortInfo> newSortInfo = new List<GridGroupSummarySortInfo>();
            foreach (GridSortInfo sortInfoItem in this.SortInfo)
            {
                GridSummaryItem groupSummaryItem = this.FindGroupSummaryItem(sortInfoItem.FieldName);
                if (groupSummaryItem != null)
                {
                    // Casts the view to GridViewBase to read its grouped columns.
                    foreach (GridColumn col in ((GridViewBase)View).GroupedColumns)
                    {
                        var item = new GridGroupSummarySortInfo(groupSummaryItem, col.FieldName, sortInfoItem.SortOrder);
                        newSortInfo.Add(item);
                    }

                }
            }

            bool updated = false;

            if (newSortInfo.Count == this.GroupSummarySortInfo.Count)
            {
                updated = true;
                for (int i = 0; i < newSortInfo.Count; i++)
                {
                    var newInfo = newSortInfo[i];
                    var oldInfo = this.GroupSummarySortInfo[i];

                    if (newInfo.SummaryItem != oldInfo.SummaryItem || newInfo.FieldName != oldInfo.FieldName || newInfo.SortOrder != oldInfo.SortOrder)
                    {
                        updated = false;
                        break;
                    }
                }
            }

            if (!updated)
            {
                this.BeginDataUpdate();
                try
                {
                    this.GroupSummarySortInfo.Clear();
                    this.GroupSummarySortInfo.AddRange(newSortInfo.ToArray());
                }
                finally
                {
                    this.EndDataUpdate();
                }
            }
        }

        /// <summary>
        /// Returns the first group summary item for the field, or null when there is none.
        /// </summary>
        private GridSummaryItem FindGroupSummaryItem(string fieldName)
        {
            foreach (GridSummaryItem item in this.GroupSummary)
            {
                if (item.FieldName == fieldName)
                    return item;
            }

            return null;
        }


        /// <summary>
        /// Each change re-scans all columns and moves any column tagged with an existing band's
        /// name into that band. A name with no matching band yet is skipped and retried when the
        /// Bands collection changes, so columns and bands can be added in either order.
        /// </summary>
        void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (GridColumn col in this.Columns)
            {
                string bandName = GridControlEx.GetColumnBandName(col);
                if (!String.IsNullOrEmpty(bandName))
                {
                    GridControlBand band = this.GetBand(bandName);
                    if (band != null && col.ParentBand != band)
                        band.Columns.Add(col);
                }
            }
        }

        public bool OnlyExpandSingleRow
        {
            get { return (bool)GetValue(OnlyExpandSingleRowProperty); }
            set { SetValue(OnlyExpandSingleRowProperty, value); }
        }

        public object ExpandedRow
        {
            get
            {
                return GetValue(ExpandedRowProperty);
            }
            set
            {
                SetValue(ExpandedRowProperty, value);
            }
        }

        public IList Selection
        {
            get { return (IList)GetValue(SelectionProperty); }
            set { SetValue(SelectionProperty, value); }
        }

        public IList BindableVisibleItems
        {
            get { return (IList)GetValue(BindableVisibleItemsProperty); }
            set { SetValue(BindableVisibleItemsProperty, value); }
        }

        public string LayoutName
        {
            get { return (string)GetValue(LayoutNameProperty); }
            set { SetValue(LayoutNameProperty, value); }
        }

        public int LayoutVersion
        {
            get { return (int)GetValue(LayoutVersionProperty); }
            set { SetValue(LayoutVersionProperty, value); }
        }

        public string DetailsLayoutName
        {
            get { return (string)GetValue(DetailsLayoutNameProperty); }
            set { SetValue(DetailsLayoutNameProperty, value); }
        }

        public int DetailsLayoutVersion
        {
            get { return (int)GetValue(DetailsLayoutVersionProperty); }
            set { SetValue(DetailsLayoutVersionProperty, value); }
        }

        /// <summary>
        /// Occurs when a tool tip is about to be shown.
        /// </summary>
        public event DynamicToolTipEventHandler GetToolTip
        {
            add { AddHandler(GetToolTipEvent, value); }
            remove { RemoveHandler(GetToolTipEvent, value); }
        }

        /// <summary>
        /// Shares the routed event of DynamicToolTipControl, so handlers attached through
        /// GetToolTip receive that same event.
        /// </summary>
        private static readonly RoutedEvent GetToolTipEvent =
    DynamicToolTipControl.GetToolTipEvent.AddOwner(typeof(GridControlEx));

        public static string GetColumnName(DependencyObject obj)
        {
            return (string)obj.GetValue(ColumnNameProperty);
        }

        public static void SetColumnName(DependencyObject obj, string value)
        {
            obj.SetValue(ColumnNameProperty, value);
        }

        public static ColumnSortOrder GetInitialSortOrder(DependencyObject obj)
        {
            return (ColumnSortOrder)obj.GetValue(InitialSortOrderProperty);
        }

        public static void SetInitialSortOrder(DependencyObject obj, ColumnSortOrder value)
        {
            obj.SetValue(InitialSortOrderProperty, value);
        }

        public static int GetColumnOrder(DependencyObject obj)
        {
            return (int)obj.GetValue(ColumnOrderProperty);
        }

        public static void SetColumnOrder(DependencyObject obj, int value)
        {
            obj.SetValue(ColumnOrderProperty, value);
        }

        /// <summary>
        /// Gets or sets a summary type (or SummaryItemType.Custom) to apply to the column.
        /// Set to SummaryItemType.None disable any column summaries.
        /// </summary>
        public static SummaryItemType? GetColumnSummary(DependencyObject obj)
        {
            return (SummaryItemType?)obj.GetValue(ColumnSummaryProperty);
        }

        /// <summary>
        /// Gets or sets a summary type (or SummaryItemType.Custom) to apply to the column.
        /// Set to SummaryItemType.None disable any column summaries.
        /// </summary>
        public static void SetColumnSummary(DependencyObject obj, SummaryItemType? value)
        {
            obj.SetValue(ColumnSummaryProperty, value);
        }

        public static GridColumnType GetColumnType(DependencyObject obj)
        {
            return (GridColumnType)obj.GetValue(ColumnTypeProperty);
        }

        public static void SetColumnType(DependencyObject obj, GridColumnType value)
        {
            obj.SetValue(ColumnTypeProperty, value);
        }

        public static bool GetColumnAvailable(DependencyObject obj)
        {
            return (bool)obj.GetValue(ColumnAvailableProperty);
        }

        public static void SetColumnAvailable(DependencyObject obj, bool value)
        {
            obj.SetValue(ColumnAvailableProperty, value);
        }

        /// <summary>
        /// Marks the grid loaded, which is what allows SaveLayout(string) to write, then loads
        /// LayoutName; UpdateChangedLayout skips loading while the grid is still initializing, so
        /// this is where the first load happens.
        /// </summary>
        private void GridControlEx_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= GridControlEx_Loaded;
            // Subscribed here rather than in Init, on the view the grid has once it is loaded.
            this.View.FocusedViewChanged += View_FocusedViewChanged;

            isLoaded = true;

            if (!string.IsNullOrEmpty(this.LayoutName) && this.AutoUpdateLayout)
                this.LoadLayout(this.LayoutName, DefaultIncludeLayoutData);

            this.UpdateAutoAdjust();
        }

        /// <summary>
        /// True only while the newly focused view is this grid's own view.
        /// </summary>
        private void View_FocusedViewChanged(object sender, FocusedViewChangedEventArgs e)
        {
            IsMasterActive = (e.NewView == View);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Factory overrides make the grid build TableViewEx, the extended bands layout and
        /// GridDataProviderEx in place of the DevExpress defaults.
        /// </summary>
        protected override DevExpress.Xpf.Grid.DataViewBase CreateDefaultView()
        {
            return new TableViewEx();
        }

        protected override DevExpress.Xpf.Grid.BandsLayoutBase CreateBandsLayout()
        {
            return new GridControlBandsLayoutEx(this);
        }

        protected override DevExpress.Xpf.Data.DataProviderBase CreateDataProvider()
        {
            return new GridDataProviderEx(this);
        }

        /// <summary>
        /// Reflection handle for the non-public Owner property of BandBase; MoveBandTo uses it to
        /// reach the collection that holds the moved band and its siblings.
        /// </summary>
        internal static PropertyInfo BandOwnerInfo = typeof(BandBase).GetProperty("Owner", BindingFlags.Instance | BindingFlags.NonPublic);

        class GridControlBandsLayoutEx : DevExpress.Xpf.Grid.GridControlBandsLayout
        {
            private readonly DevExpress.Xpf.Grid.GridControl Grid;
            public GridControlBandsLayoutEx(DevExpress.Xpf.Grid.GridControl grid)
            {
                this.Grid = grid;
            }

            /// <summary>
            /// Flags the column as moving for the duration of the base move.
            /// </summary>
            protected override void MoveColumnTo(BaseColumn source, BaseColumn target, DevExpress.Xpf.Grid.Native.BandedViewDropPlace dropPlace, HeaderPresenterType moveFrom, bool useLegacyColumnVisibleIndexes)
            {
                GridControlEx.SetInMoving(source, true);
                base.MoveColumnTo(source, target, dropPlace, moveFrom, useLegacyColumnVisibleIndexes);
                GridControlEx.SetInMoving(source, false);
            }

            /// <summary>
            /// After the base move, renumbers ColumnOrder for every sibling band. Bands are sorted
            /// by existing ColumnOrder when both are set, else by collection position; then visible
            /// bands are put in VisibleIndex order. Example: sorted [A,B,C], visible by
            /// VisibleIndex [C,A]: A sits before C, so it is moved after C, giving [B,C,A] and
            /// ColumnOrder B=0, C=1, A=2.
            /// </summary>
            protected override void MoveBandTo(BandBase source, BandBase target, DevExpress.Xpf.Grid.Native.BandedViewDropPlace dropPlace, HeaderPresenterType moveFrom, bool useLegacyColumnVisibleIndexes)
            {
                GridControlEx.SetInMoving(source, true);
                base.MoveBandTo(source, target, dropPlace, moveFrom, useLegacyColumnVisibleIndexes);
                GridControlEx.SetInMoving(source, false);

                // Inlined from base class, to update the column order as well.
                var owner = GridControlEx.BandOwnerInfo.GetValue(target, null) as IBandsOwner;
                DevExpress.Xpf.Grid.BandBase[] origBands = new DevExpress.Xpf.Grid.BandBase[owner.BandsCore.Count];
                owner.BandsCore.CopyTo(origBands, 0);

                // Visible bands in the on-screen order that the base move just produced.
                var visibleBands = origBands.Where(b => b.Visible).OrderBy(b => b.VisibleIndex).ToList();

                List<DevExpress.Xpf.Grid.BandBase> sortedBands = origBands.ToList();
                sortedBands.Sort((x, y) => {
                    int xColumnOrder = GetColumnOrder(x);
                    int yColumnOrder = GetColumnOrder(y);

                    if(xColumnOrder >= 0 && yColumnOrder >= 0)
                        return xColumnOrder.CompareTo(yColumnOrder);

                    int xIndex = owner.BandsCore.IndexOf(x);
                    int yIndex = owner.BandsCore.IndexOf(y);

                    return xIndex.CompareTo(yIndex);
                });
                if(visibleBands.Count > 0)
                {
                    int prevIndex = sortedBands.IndexOf(visibleBands[0]);
                    for(int i = 1; i < visibleBands.Count; i++)
                    {
                        int newIndex = sortedBands.IndexOf(visibleBands[i]);
                        // Removing at newIndex (left of prevIndex) shifts the previous visible
                        // band to prevIndex - 1, so inserting at prevIndex places this band right
                        // after it; prevIndex then points at this band.
                        if(newIndex < prevIndex)
                        {                            
                            sortedBands.RemoveAt(newIndex);
                            sortedBands.Insert(prevIndex, visibleBands[i]);
                        }
                        else
                            prevIndex = newIndex;
                    }
                }

                // Hidden bands keep their relative positions among the renumbered ones.
                for (int i = 0; i < sortedBands.Count; i++)
                {
                    GridControlEx.SetColumnOrder(sortedBands[i], i);
                }
            }
        };

        /// <summary>
        /// Same pass as Columns_CollectionChanged, so a column that named a band before the band
        /// existed is placed as soon as the band arrives.
        /// </summary>
        private void Bands_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (GridColumn col in this.Columns)
            {
                string bandName = GridControlEx.GetColumnBandName(col);
                if (!String.IsNullOrEmpty(bandName))
                {
                    GridControlBand band = this.GetBand(bandName);
                    if (band != null && col.ParentBand != band)
                        band.Columns.Add(col);
                }
            }
        }

        protected override void OnDefaultSortingChanged()
        {
            base.OnDefaultSortingChanged();
        }

        /// <summary>
        /// Saves the loaded layout under its own name (only when the grid has columns and
        /// AutoUpdateLayout is on), forgets it, then queues a load of the new name at DataBind
        /// priority. The queued action loads only if newLayout still equals LayoutName, so quick
        /// changes A to B to C load only C.
        /// </summary>
        void UpdateChangedLayout(string newLayout)
        {
            // Returns before touching loadedLayoutName; the Loaded handler loads LayoutName
            // afterwards.
            if (IsLoading)
            {
                // We're initializing, so postpone any layout loading until the grid is fully loaded.
                return;
            }

            if (!string.IsNullOrEmpty(loadedLayoutName))
            {
                // A grid without columns would write an empty layout over the file, so the save is
                // skipped then.
                if (this.Columns.Count > 0 && AutoUpdateLayout)
                {
                    // Save the previous layout.
                    SaveLayout(loadedLayoutName, DefaultIncludeLayoutData);
                }

                loadedLayoutName = null;
            }

            if (AutoUpdateLayout)
            {
                this.Dispatcher.BeginInvoke(new Action(() => 
                {
                    if (!string.IsNullOrEmpty(newLayout) && 
                        newLayout == this.LayoutName && 
                        this.AutoUpdateLayout)
                    {
                        LoadLayout(newLayout, this.DefaultIncludeLayoutData);
                    }
                }), DispatcherPriority.DataBind);
            }
        }

        /// <summary>
        /// The detail grid exists only when DetailDescriptor is a DataControlDetailDescriptor whose
        /// control is a GridControlEx; otherwise null.
        /// </summary>
        GridControlEx GetDetailGrid()
        {
            return (DetailDescriptor as DataControlDetailDescriptor)?.DataControl as GridControlEx;
        }

        /// <summary>
        /// Needs a detail grid that already has columns: the detail layout is saved under the old
        /// name and the current DetailsLayoutName is loaded into it. The detail grid's own loaded
        /// state still gates the save.
        /// </summary>
        void UpdateChangedDetailsLayout(string oldLayout)
        {
            if (IsLoading || !AutoUpdateLayout)
            {
                // We're initializing, so postpone any layout loading until the grid is fully loaded.
                return;
            }

            GridControlEx detailGrid = GetDetailGrid();

            if (detailGrid != null && detailGrid.Columns.Count > 0)
            {
                if (!string.IsNullOrEmpty(oldLayout))
                {
                    // Save the previous layout.
                    detailGrid.SaveLayout(oldLayout, DefaultIncludeLayoutData);
                }

                if (!string.IsNullOrEmpty(DetailsLayoutName))
                {
                    // Load the new layout.
                    detailGrid.LoadLayout(DetailsLayoutName, DefaultIncludeLayoutData);
                }

            }
        }

        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
        }

        protected override void OnItemsSourceChanged(object oldValue, object newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
        }

        /// <summary>
        /// Writes to a caller-supplied stream, but only when ValidateFolderPath returns non-null
        /// for the local Layout folder; otherwise the stream is left untouched. Unlike
        /// SaveLayout(string), there is no loaded or pending check.
        /// </summary>
        internal void SaveLayout(Stream s, LayoutDataKind includeData)
        {
            UpdateColumnNames();

            if (FileUtilities.ValidateFolderPath(Path.Combine(ProfilerFolders.LocalApplicationDataFolder, "Layout"), true) != null)
            {
                this.BeginSerialization(includeData, false);
                try
                {
                    base.SaveLayoutToStream(s);
                }
                finally
                {
                    this.EndSerialization();
                }
            }
        }

        /// <summary>
        /// True from OnDeserializeStart until just before the base OnDeserializeEnd runs.
        /// </summary>
        internal bool IsDeserializing { get; private set; }

        protected override void OnDeserializeStart(StartDeserializingEventArgs e)
        {
            IsDeserializing = true;
            base.OnDeserializeStart(e);
        }

        /// <summary>
        /// A restored layout can set a column or band visible that is marked unavailable, so
        /// visibility is recomputed as LayoutVisible AND ColumnAvailable for each band, the columns
        /// inside it, and the grid's Columns. This runs before the base end handler, so that
        /// handler sees the final visibility.
        /// </summary>
        protected override void OnDeserializeEnd(EndDeserializingEventArgs e)
        {
            foreach (GridControlBand band in Bands)
            {
                GridControlBandEx bandEx = band as GridControlBandEx;
                if (bandEx != null)
                {
                    bandEx.Visible = bandEx.LayoutVisible && GetColumnAvailable(band);
                }

                foreach (GridColumn col in band.Columns)
                {
                    GridColumnEx colEx = col as GridColumnEx;
                    if (colEx != null)
                    {
                        colEx.Visible = colEx.LayoutVisible && GetColumnAvailable(col);
                    }
                }
            }

            foreach (GridColumn col in Columns)
            {
                GridColumnEx colEx = col as GridColumnEx;
                if (colEx != null)
                {
                    colEx.Visible = colEx.LayoutVisible && GetColumnAvailable(col);
                }
            }

            IsDeserializing = false;

            base.OnDeserializeEnd(e);
        }

        /// <summary>
        /// The search string, MRU filters, filter string and filter-enabled flag are restored only
        /// when the active load included LayoutDataKind.Filter; every other property is left to the
        /// base decision.
        /// </summary>
        protected override bool OnDeserializeAllowProperty(AllowPropertyEventArgs e)
        {
            switch (e.Property.Name)
            {
                case nameof(View.SearchString):
                    return (this.activeIncludeLayoutData & LayoutDataKind.Filter) != 0;

                case nameof(MRUFilters):
                case nameof(FilterString):
                case nameof(IsFilterEnabled):
                    return (this.activeIncludeLayoutData & LayoutDataKind.Filter) != 0;

                default:
                    return base.OnDeserializeAllowProperty(e);
            }
        }

        /// <summary>
        /// Silently does nothing before Loaded, for an empty name, or while a load is pending.
        /// Otherwise fills missing names and writes "&lt;name&gt;.gridlayout" in the local Layout
        /// folder through SafeWriteFile, without clearing filters. A write failure is logged; fatal
        /// exceptions are first passed to ExceptionManager.UnexpectedException.
        /// </summary>
        internal void SaveLayout(string layoutName, LayoutDataKind includeData)
        {
            if (!isLoaded)
                return;

            if (string.IsNullOrEmpty(layoutName))
                return;

            if (!string.IsNullOrEmpty(pendingLoadLayoutName))
            {
                return;
            }

            UpdateColumnNames();

            string f = Path.Combine(ProfilerFolders.LocalApplicationDataFolder, "Layout");
            f = FileUtilities.ValidateFolderPath(f, true);

            if (f != null)
            {
                string savePath = Path.Combine(f, layoutName + ".gridlayout");
                try
                {
                    FileUtilities.SafeWriteFile(savePath,
                        s =>
                        {
                            try
                            {
                                this.BeginSerialization(includeData, false);
                                base.SaveLayoutToStream(s);
                            }
                            finally
                            {
                                this.EndSerialization();
                            }
                        });
                }
                catch (Exception x)
                {
                    if (ExceptionManager.IsFatalException(x))
                        ExceptionManager.UnexpectedException(x);
                    dbgLogger.Error("Failed to save layout to file '" + savePath + "'");
                }
            }
        }


        /// <summary>
        /// Gives every band and column a name before serialization: an unnamed third band becomes
        /// "band2", and an unnamed column takes its FieldName.
        /// </summary>
        internal void UpdateColumnNames()
        {
            // Fix names for bands...
            for (int i = 0; i < Bands.Count; i++)
            {
                GridControlBand band = Bands[i];
                if (string.IsNullOrEmpty(band.Name))
                    band.Name = "band" + i;
            }

            foreach (GridColumn col in this.Columns)
            {
                if (string.IsNullOrEmpty(col.Name))
                    col.Name = col.FieldName;
            }
        }

        /// <summary>
        /// Stream counterpart of LoadLayoutFromPath; with reset set and no Filter flag, the current
        /// filter state is cleared before restoring.
        /// </summary>
        internal void LoadLayout(Stream s, LayoutDataKind includeData, bool reset)
        {
            this.BeginSerialization(includeData, reset);
            try
            {
                RestoreLayoutFromStream(s);
            }
            finally
            {
                this.EndSerialization();
            }
        }

        /// <summary>
        /// Deletes the user's copy so the following load falls back to the internal application
        /// copy; a delete failure is only logged, and the load then reads the user file that
        /// remains.
        /// </summary>
        internal void ResetLayout(string layoutName, LayoutDataKind includeData)
        {
            try
            {
                string f = Path.Combine(Path.Combine(ProfilerFolders.LocalApplicationDataFolder, "Layout"), layoutName + ".gridlayout");

                if (System.IO.File.Exists(f))
                    System.IO.File.Delete(f);
            }
            catch (Exception x)
            {
                dbgLogger.Warn("Failed to delete user layout file.", x);
            }

            this.LoadLayout(layoutName, includeData);
        }

        /// <summary>
        /// An empty name just records itself and returns. Otherwise tries the user layout file,
        /// then the internal application file; a non-fatal failure of the user file is ignored, a
        /// failure of the internal one is logged. loadedLayoutName is set even when both fail, so
        /// the next save creates the user file; LayoutLoaded is raised only on success.
        /// </summary>
        internal void LoadLayout(string layoutName, LayoutDataKind includeData)
        {
            if (string.IsNullOrEmpty(layoutName))
            {
                pendingLoadLayoutName = null;
                loadedLayoutName = layoutName;
                return;
            }

            FrameworkElement masterGrid = this.GetMasterGrid();

            if (!(masterGrid?.IsLoaded ?? this.IsLoaded))
            {
                pendingLoadLayoutName = null;
                loadedLayoutName = null;
            }
            else
            {
                pendingLoadLayoutName = null;
                loadedLayoutName = null;
            }

            // Returning here leaves loadedLayoutName null, so no later automatic save writes this
            // column-less grid over the file.
            if (Columns.Count == 0)
            {
                // This grid doesn't have any columns, so any saved layout in the local user profile
                // hasn't been saved from the grid by us (maybe it has been saved by an older version?).
                return;
            }

            UpdateColumnNames();

            string loadPath = Path.Combine(Path.Combine(ProfilerFolders.LocalApplicationDataFolder, "Layout"), layoutName + ".gridlayout");
            bool loadedLayout = false;
            if (System.IO.File.Exists(loadPath))
            {
                try
                {
                    LoadLayoutFromPath(loadPath, includeData, true);
                    loadedLayout = true;
                }
                catch (Exception x)
                {
                    // Fatal exceptions are rethrown; any other failure falls through to the
                    // internal copy.
                    if (ExceptionManager.IsFatalException(x))
                        throw;
                }
            }

            if (!loadedLayout)
            {

                loadPath = Path.Combine(Path.Combine(ProfilerFolders.InternalApplicationDataFolder, "Layout"), layoutName + ".gridlayout");
                try
                {
                    LoadLayoutFromPath(loadPath, includeData, true);
                    loadedLayout = true;
                }
                catch (Exception x)
                {
                    if (ExceptionManager.IsFatalException(x))
                        ExceptionManager.UnexpectedException(x);

                    dbgLogger.Error("Failed to load layout from file '" + loadPath + "'");
                }
            }

            loadedLayoutName = layoutName;
            if (loadedLayout)
            {
                RaiseEvent(new RoutedEventArgs(LayoutLoadedEvent));
            }
        }

        /// <summary>
        /// Every property passes except MRUFilters and the search string, which pass only when
        /// includeData contains LayoutDataKind.Filter.
        /// </summary>
        private bool AllowLayoutData(string property, LayoutDataKind includeData, bool reset)
        {
            return (property != nameof(MRUFilters) && property != nameof(View.SearchString)) || (includeData & LayoutDataKind.Filter) != 0;
        }

        /// <summary>
        /// Always called with reset true from LoadLayout, so filter state is cleared first when
        /// Filter isn't requested; the path is also written to the console.
        /// </summary>
        private void LoadLayoutFromPath(string loadPath, LayoutDataKind includeData, bool reset)
        {
            this.BeginSerialization(includeData, reset);
            try
            {
                System.Console.WriteLine("Restore layout '" + loadPath + "'");
                base.RestoreLayoutFromXml(loadPath);
            }
            finally
            {
                this.EndSerialization();
            }
        }

        /// <summary>
        /// On a reset without Filter, clears the search text, MRU filters and filter criteria, so
        /// no filter from the previous layout outlives the switch; then records the flags for
        /// OnDeserializeAllowProperty.
        /// </summary>
        private void BeginSerialization(LayoutDataKind includeData, bool reset)
        {
            // We cannot serialize/deserialize filters directly through the layout xml, so we use the filter-settings
            // instead.

            if (reset && (includeData & LayoutDataKind.Filter) == 0)
            {
                this.View.SearchString = string.Empty;
                this.ClearMRUFilter();
                this.FilterCriteria = null;
            }

            this.activeIncludeLayoutData = includeData;
        }

        private void EndSerialization()
        {
        }

        /// <summary>
        /// Returns the first band with that exact Name, or null when none matches.
        /// </summary>
        GridControlBand GetBand(string name)
        {
            foreach (GridControlBand b in this.Bands)
            {
                if (b.Name == name)
                    return b;
            }
            return null;
        }

        /// <summary>
        /// In single-select mode, a new current item replaces Selection with a one-item list, or an
        /// empty one when there is no item. allSelected marks it as already matching the grid, so
        /// UpdateSelection pushes nothing back.
        /// </summary>
        private void GridControlEx_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            if (!updatingSelection && !asyncInProgress && this.SelectionMode == MultiSelectMode.None)
            {
                if (View is IGridViewEx gridView)
                    gridView.HasPendingSelection = false;

                this.Selection = new GridSelectionList(e.NewItem != null ? new object[] { e.NewItem } : EmptyArray, MaxSelectedItems)
                {
                    allSelected = true
                };
            }
        }

        /// <summary>
        /// Rebuilds Selection as a lazy view of the grid's selection, unless this class caused the
        /// change or an async operation is running.
        /// </summary>
        private void ProfilerGridControl_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            if (!updatingSelection && !asyncInProgress)
            {
                InitSelection();
            }
        }

        private void InitSelection()
        {
            this.Selection = new GridSelectionList(this);
        }

        /// <summary>
        /// The scroll to the top is deferred to Render priority and happens only for the first
        /// sort, and only when no async operation is running.
        /// </summary>
        private void ProfilerGridControl_EndSorting(object sender, RoutedEventArgs e)
        {
            if (moveToTopOnSort && !IsAsyncOperationInProgress)
            {
                this.Dispatcher.BeginInvoke(new Action(() => this.View.TopRowIndex = 0), DispatcherPriority.Render);
                moveToTopOnSort = false;
            }

            UpdateVisibleItems();
        }

        private void GridControlEx_AsyncOperationStarted(object sender, RoutedEventArgs e)
        {
            asyncInProgress = true;
        }

        /// <summary>
        /// The flags are captured now because they are reset before the queued action runs. The
        /// deferred UpdateSelection with onlyAsync re-applies the bound selection to the visible
        /// rows now loaded and skips the full rebuild.
        /// </summary>
        private void GridControlEx_AsyncOperationCompleted(object sender, RoutedEventArgs e)
        {
            bool moveToTop = moveToTopOnSort;
            bool updateSelection = !updatingSelection;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (moveToTop)
                    View.TopRowIndex = 0;
                if (updateSelection)
                {
                    this.UpdateSelection(this.Selection, true);
                }
            }), DispatcherPriority.Render);
            moveToTopOnSort = false;
            asyncSelection = null;
            asyncInProgress = false;

            UpdateVisibleItems();
        }

        /// <summary>
        /// Re-reads which single row is expanded unless this class is the one expanding rows.
        /// </summary>
        private void ProfilerGridControl_MasterRowExpanded(object sender, RowEventArgs e)
        {
            if (isExpanding)
            {
                // Already processing row collapse...
                return;
            }

            // This event will fire when a new row is expanded, even if the row is still being loaded asynchronously
            UpdateExpandedRow();
        }
        /// <summary>
        /// Saves the detail grid's layout while the detail still exists, before the collapse
        /// removes it.
        /// </summary>
        private void GridControlEx_MasterRowCollapsing(object sender, DevExpress.Xpf.Grid.RowAllowEventArgs e)
        {
            GridControlEx gridControl = this.GetDetail(e.RowHandle, null) as GridControlEx;
            if (gridControl != null && 
                gridControl.AutoUpdateLayout && 
                !string.IsNullOrEmpty(gridControl.loadedLayoutName))
            {
                gridControl.SaveLayout(gridControl.loadedLayoutName, gridControl.DefaultIncludeLayoutData);
            }
        }

        private void ProfilerGridControl_MasterRowCollapsed(object sender, RowEventArgs e)
        {
            if (isExpanding)
            {
                // Already processing row collapse...
                return;
            }

            UpdateExpandedRow();
        }

        /// <summary>
        /// With OnlyExpandSingleRow, expanding row 7 while row 3 is recorded collapses row 3 first;
        /// isExpanding makes the Collapsed handler ignore that collapse. The expanding handle is
        /// recorded either way.
        /// </summary>
        private void ProfilerGridControl_MasterRowExpanding(object sender, RowEventArgs e)
        {
            if (isExpanding)
            {
                // Already processing row expand...
                return;
            }

            isExpanding = true;
            if (OnlyExpandSingleRow)
            {
                if (this.oldExpandedRow >= 0 && e.RowHandle != this.oldExpandedRow)
                {
                    this.CollapseMasterRow(this.oldExpandedRow, null);
                }
            }
            isExpanding = false;

            this.oldExpandedRow = e.RowHandle;
        }

        /// <summary>
        /// Walks visible data rows, collapsing every expanded row whose item differs and expanding
        /// the one whose item is the same reference. A null or unmatched row collapses all and
        /// leaves oldExpandedRow at -1; group rows are skipped.
        /// </summary>
        private void SetExpandedRow(object row)
        {
            isExpanding = true;
            try
            {
                int expandRowHandle = -1;
                for (int i = 0; i < VisibleRowCount; i++)
                {
                    int rh = GetRowHandleByVisibleIndex(i);

                    if (IsGroupRowHandle(rh))
                        continue;

                    if (GetRow(rh) == row)
                    {
                        expandRowHandle = rh;
                    }
                    else if (IsMasterRowExpanded(rh, null))
                    {
                        SetMasterRowExpanded(rh, false, null);
                    }
                }

                if (expandRowHandle >= 0 && !IsMasterRowExpanded(expandRowHandle, null))
                {
                    SetMasterRowExpanded(expandRowHandle, true, null);
                }
                this.oldExpandedRow = expandRowHandle;
            }
            finally
            {
                isExpanding = false;
            }
        }

        /// <summary>
        /// Exactly one expanded data row gives that row; zero or more than one give null and -1.
        /// Writing ExpandedRow runs SetExpandedRow through the callback when the value changes, and
        /// a null value there collapses every expanded row.
        /// </summary>
        private void UpdateExpandedRow()
        {
            // Get the single expanded row, which may be loading
            object expandedRow = null;
            int oldExpandedRow = -1;
            for (int i = 0; i < VisibleRowCount; i++)
            {
                int rh = GetRowHandleByVisibleIndex(i);

                if (IsGroupRowHandle(rh))
                    continue;

                if (IsMasterRowExpanded(rh, null))
                {
                    if (expandedRow == null)
                    {
                        expandedRow = GetRow(rh);
                        oldExpandedRow = rh;
                    }
                    else
                    {
                        // Too many expanded rows, no need to continue
                        expandedRow = null;
                        oldExpandedRow = -1;
                        break;
                    }
                }
            }

            this.oldExpandedRow = oldExpandedRow;
            this.ExpandedRow = expandedRow;
        }

        /// <summary>
        /// All changes share one GridDataUpdater; its BeginUpdate is called only before a real
        /// change. The first-summary-column flag is refreshed afterwards in every case.
        /// </summary>
        internal void UpdateColumnSummaries()
        {
            using (var updater = new GridDataUpdater(this))
            {
                if (AllowSummaries)
                {
                    UpdateColumnSummaries(this.TotalSummary, this.AlwaysCustomTotalSummaries, updater);
                    UpdateColumnSummaries(this.GroupSummary, this.AlwaysCustomGroupSummaries, updater);
                }
                else
                {
                    if (this.TotalSummary.Count > 0)
                    {
                        updater.BeginUpdate();
                        this.TotalSummary.Clear();
                    }

                    if (this.GroupSummary.Count > 0)
                    {
                        updater.BeginUpdate();
                        this.GroupSummary.Clear();
                    }
                }

                UpdateFirstSummaryColumn();
            }
        }

        /// <summary>
        /// Keeps an item only if its column exists, is visible, sits in a visible band (or none)
        /// and its ColumnSummary type (Custom when alwaysCustom) matches; items for columns with a
        /// null ColumnSummary are left as they are. Mismatched, None, hidden and duplicate items
        /// are removed, and missing ones are added. Example: a column set to Sum but holding a
        /// Count item loses it and gains a Sum item.
        /// </summary>
        private void UpdateColumnSummaries(GridSummaryItemCollection summaryCollection, bool alwaysCustom, GridDataUpdater updater)
        {
            HashSet<GridColumn> addedCols = new HashSet<GridColumn>();
            List<GridSummaryItem> removedItems = new List<GridSummaryItem>();
            foreach (GridSummaryItem summaryItem in summaryCollection)
            {
                GridColumn col = this.Columns[summaryItem.FieldName];
                if (col != null)
                {
                    if (col.Visible)
                    {
                        if (col.ParentBand == null || col.ParentBand.Visible)
                        {
                            var type = GridControlEx.GetColumnSummary(col);
                            if (!type.HasValue)
                                continue;

                            if (type != SummaryItemType.None)
                            {
                                SummaryItemType summaryType2 = alwaysCustom ? SummaryItemType.Custom : type.Value;
                                if (addedCols.Contains(col))
                                {
                                    // Remove duplicate descriptions, since we can only handle single summaries for each field.
                                    removedItems.Add(summaryItem);
                                }
                                else if (summaryType2 == summaryItem.SummaryType)
                                {
                                    // The column has already been decorated with the proper type, so we do not need to update it.
                                    addedCols.Add(col);
                                }
                                else
                                {
                                    // Change the type of the column decoration.
                                    removedItems.Add(summaryItem);
                                }
                            }
                            else
                                removedItems.Add(summaryItem);
                        }
                        else
                            removedItems.Add(summaryItem);
                    }
                    else
                        removedItems.Add(summaryItem);
                }
                else
                    removedItems.Add(summaryItem);
            }

            if (removedItems.Count > 0)
                updater.BeginUpdate();
            foreach (GridSummaryItem summaryItem in removedItems)
            {
                summaryCollection.Remove(summaryItem);
            }

            foreach (GridColumn col in this.Columns)
            {
                if (col.Visible)
                {
                    if (col.ParentBand == null || col.ParentBand.Visible)
                    {
                        if (!addedCols.Contains(col))
                        {
                            var type = GridControlEx.GetColumnSummary(col);
                            if (type.HasValue)
                            {
                                if (type != SummaryItemType.None)
                                {
                                    var type2 = alwaysCustom ? SummaryItemType.Custom : type.Value;
                                    updater.BeginUpdate();
                                    var summaryItem = summaryCollection.Add(type2, col.FieldName);
                                    // N0 shows whole numbers with group separators, so 1234567.8
                                    // shows as 1,234,568 under an English culture.
                                    summaryItem.DisplayFormat = "{0:N0}";
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the smallest VisibleIndex among visible columns with a total summary and flags
        /// only that column; with no summaries the index stays int.MaxValue, so no column is
        /// flagged.
        /// </summary>
        internal void UpdateFirstSummaryColumn()
        {
            int firstColumnIndex = int.MaxValue;
            foreach (GridSummaryItem summaryItem in this.TotalSummary)
            {
                GridColumn col = this.Columns[summaryItem.FieldName];
                if (col != null && col.Visible)
                    firstColumnIndex = Math.Min(firstColumnIndex, col.VisibleIndex);
            }

            foreach (GridColumn col in this.Columns)
            {
                var colEx = col as GridColumnEx;
                if (colEx != null)
                {
                    if (col.VisibleIndex == firstColumnIndex)
                    {
                        // Only single column per grid, so no need to use a property,
                        // where the change is retrevied from the colelction of GridSummaryItems.
                        // According to the DevExpress Documentation:
                        //  http://documentation.devexpress.com/WPF/CustomDocument6158.aspx
                        //  Change Binding Properties at Runtime
                        // Binding properties cannot be changed at runtime. If you need to do this, you need to rebuild the corresponding binding.
                        // So we cannot use a IsFirstSummaryColumn binding...If we could, we would be able to use the ResTotalSummaryLeftMarginConverter
                        // on our own values.

                        colEx.IsFirstSummaryColumn = true;
                    }
                    else
                    {
                        colEx.ClearValue(GridColumnEx.IsFirstSummaryColumnPropertyKey);
                    }
                }
            }
        }

        /// <summary>
        /// Turns a group row handle into a GridGroupItem pairing the group level's sort field with
        /// the data row the handle maps to; level n takes SortInfo[n]. Returns null for non-group
        /// handles or negative results, and throws when that data row is still loading.
        /// </summary>
        internal GridGroupItem GetGroupRow(int rowHandle)
        {
            if (this.IsGroupRowHandle(rowHandle))
            {
                int dataRowHandle = GetDataRowHandleByGroupRowHandle(rowHandle);
                int rowLevel = GetRowLevelByRowHandle(rowHandle);
                if (dataRowHandle >= 0 && rowLevel >= 0)
                {
                    if (GetRow(dataRowHandle) is NotLoadedObject)
                    {
                        throw new InvalidOperationException("Async data is not available, use CreateItemsAsync instead.");
                    }

                    GridSortInfo si = this.SortInfo[rowLevel];

                    return new GridGroupItem(
                        si.FieldName,
                        GetRow(dataRowHandle)
                        );
                }
            }

            return null;
        }

        /// <summary>
        /// Same as GetGroupRow, but waits for the data row to load instead of throwing.
        /// </summary>
        internal async Task<GridGroupItem> GetGroupRowAsync(int rowHandle)
        {
            if (this.IsGroupRowHandle(rowHandle))
            {
                int dataRowHandle = GetDataRowHandleByGroupRowHandle(rowHandle);
                int rowLevel = GetRowLevelByRowHandle(rowHandle);
                if (dataRowHandle >= 0 && rowLevel >= 0)
                {
                    await GetRowAsync(this.DataController, dataRowHandle);

                    GridSortInfo si = this.SortInfo[rowLevel];

                    return new GridGroupItem(
                        si.FieldName,
                        GetRow(dataRowHandle)
                        );
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a completed task when the row is already available. Otherwise requests it with a
        /// callback that completes the task; if that request hands back a loaded row at once, the
        /// task completes right away.
        /// </summary>
        private static Task<object> GetRowAsync(DataController dataController, int rowHandle)
        {
            var rowCompletion = new TaskCompletionSource<object>();
            object row = dataController.GetRow(rowHandle);
            if(row is NotLoadedObject)
            {
                object asyncRow = dataController.GetRow(rowHandle, r => rowCompletion.SetResult(r), false);
                if(!(asyncRow is NotLoadedObject))
                {
                    rowCompletion.SetResult(asyncRow);
                }
            }
            else
                rowCompletion.SetResult(row);

            return rowCompletion.Task;
        }        

        /// <summary>
        /// Lazy: the selected handles are read when enumeration starts, and each row is cast to T
        /// as it is reached.
        /// </summary>
        internal IEnumerable<T> EnumSelectedItems<T>()
        {
            foreach (var rh in GetSelectedRowHandles())
            {
                yield return(T)GetRow(rh);
            }
        }        

        /// <summary>
        /// Removes this grid from the AutoAdjust group registry and detaches its AutoAdjustChanged
        /// handler.
        /// </summary>
        public void Dispose()
        {
            RemoveGridControl(this);
        }

        /// <summary>
        /// Pairs a weakly held grid with a group key, so the pair does not keep the grid alive.
        /// </summary>
        struct GroupedGridControl
        {
            private readonly WeakReference wrGridControl;
            internal readonly string GroupKey;

            internal GroupedGridControl(GridControlEx gridControl, string groupKey)
            {
                this.wrGridControl = new WeakReference(gridControl);
                this.GroupKey = groupKey;
            }

            internal GridControlEx GridControl
            {
                get { return wrGridControl.Target as GridControlEx; }
            }

            internal bool IsAlive
            {
                get { return wrGridControl.IsAlive; }
            }
        }

        /// <summary>
        /// Has two modes. Built from a list, it holds a capped snapshot plus a hash set used for
        /// membership tests. Built from a grid, it reads the grid's selection when the base list
        /// asks for items and starts with allSelected set.
        /// </summary>
        class GridSelectionList : MvvmList
        {
            readonly GridControlEx grid;
            object[] items;
            internal readonly HashSet<object> hashedItems;
            internal bool allSelected;

            internal GridSelectionList(GridControlEx grid)
            {
                this.grid = grid;
                allSelected = true;
            }

            /// <summary>
            /// Copies at most nMaxItems items: 25 items with a cap of 10 give a 10-slot array, and
            /// the loop stops at i = 10. A duplicate item fills two slots but one hash-set entry; a
            /// null list gives an empty array.
            /// </summary>
            internal GridSelectionList(IList items, int nMaxItems)
            {                
                hashedItems = new HashSet<object>();

                if (items != null)
                {
                    this.items = new object[Math.Min(items.Count, nMaxItems)];
                    int i = 0;
                    foreach (var item in items)
                    {
                        this.items[i++] = item;
                        hashedItems.Add(item);
                        if (i >= nMaxItems)
                            break;
                    }
                }
                else
                    this.items = ArrayUtilities<object>.Empty;
                allSelected = false;
            }

            /// <summary>
            /// Returns explicit items as they are. In server mode it walks the selected handles:
            /// group rows become GridGroupItem, and loaded data rows are taken up to
            /// MaxMvvmListItems. Unloaded rows mark the result incomplete, and only a complete
            /// result is cached, so a later call retries. Otherwise SelectedItems is copied and
            /// cached; with no grid the result is null.
            /// </summary>
            protected override object[] CreateItems(out bool allAvailable)
            {
                if (items != null)
                {
                    // Explicitly initialized, e.g. through UpdateSelection.
                    allAvailable = true;
                    return items;
                }

                if (grid != null)
                {
                    var controller = grid.DataController;
                    if (controller != null && controller.IsServerMode)
                    {
                        allAvailable = true;
                        var eventHandles = grid.GetSelectedRowHandles();

                        int nMaxItems = grid.MaxMvvmListItems;

                        List<object> asyncItems = new List<object>();

                        for (int i = 0; i < eventHandles.Length; i++)
                        {
                            var rh = eventHandles[i];
                            if (grid.IsGroupRowHandle(rh))
                            {
                                GridGroupItem group = grid.GetGroupRow(rh);
                                if(group != null)
                                {
                                    asyncItems.Add(group);
                                }
                                else
                                    throw new InvalidOperationException("Failed to retrieve group row info.");
                            }
                            else
                            {
                                var row = grid.GetRow(eventHandles[i]);
                                if (!(row is NotLoadedObject))
                                {
                                    asyncItems.Add(row);
                                    if (asyncItems.Count >= nMaxItems)
                                        break;
                                }
                                else
                                    allAvailable = false;
                            }
                        }                        

                        var rows = asyncItems.ToArray();

                        if(allAvailable)
                            this.items = rows;
                        return rows;
                    }
                    else
                    {
                        this.items = new object[grid.SelectedItems.Count];
                        grid.SelectedItems.CopyTo(this.items, 0);
                        allAvailable = true;
                        return items;
                    }
                }
                else
                {
                    allAvailable = true;
                    return null;
                }
            }

            /// <summary>
            /// Records the result slot reserved for a row whose load is still pending.
            /// </summary>
            private struct PendingRow
            {
                internal int RowHandle;
                internal Task<object> RowTask;
                internal int Index;
            }

            /// <summary>
            /// Async version of CreateItems: each unloaded row gets a null placeholder at its slot,
            /// all loads are awaited together, then each slot is refilled by reading the row again.
            /// Cancellation is checked before the scan, after it and after the wait; in server mode
            /// the result is not cached.
            /// </summary>
            protected override async Task<object[]> CreateItemsAsync()
            {
                if (items != null)
                {
                    // Explicitly initialized, e.g. through UpdateSelection.
                    return items;
                }

                CheckCancelled();

                if (grid != null)
                {
                    var controller = grid.DataController;

                    if (controller != null && controller.IsServerMode)
                    {
                        var eventHandles = grid.GetSelectedRowHandles();

                        int nMaxItems = grid.MaxMvvmListItems;

                        var asyncItems = new List<object>();
                        
                        var asyncListWrapper = controller?.ListSource as AsyncListWrapper;
 
                        var pendingRows = new List<PendingRow>();

                        for (int i = 0; i < eventHandles.Length; i++)
                        {
                            var rh = eventHandles[i];
                            if (grid.IsGroupRowHandle(rh))
                            {
                                GridGroupItem group = await grid.GetGroupRowAsync(rh);
                                if(group != null)
                                {
                                    asyncItems.Add(group);
                                }
                                else
                                    throw new InvalidOperationException("Failed to retrieve group row info.");
                            }                            
                            else
                            {
                                bool isRowLoaded = asyncListWrapper == null || asyncListWrapper.IsRowLoaded(rh);

                                if(isRowLoaded)
                                {
                                    var row = grid.GetRow(rh);      
                                    asyncItems.Add(row);
                                }
                                else
                                {
                                    Task<object> rowTask = grid.GetRowAsync(rh);
                                    pendingRows.Add(new PendingRow { Index = asyncItems.Count, RowHandle = rh, RowTask = rowTask });
                                    asyncItems.Add(null);
                                }                                
                            }

                            // Checked after every entry, so group rows and pending placeholders
                            // count toward the cap.
                            if (asyncItems.Count >= nMaxItems)
                                break;
                        }

                        CheckCancelled();

                        await Task.WhenAll(pendingRows.Select(pair => pair.RowTask));

                        CheckCancelled();

                        // pendingRows is filled only when asyncListWrapper is non-null (a null
                        // wrapper makes every row count as loaded), so the wrapper is set whenever
                        // this loop runs.
                        foreach (var pair in pendingRows)
                        {
                            var row = pair.RowTask.Result;
                            bool isRowLoaded = asyncListWrapper.IsRowLoaded(pair.RowHandle);
                            row = grid.GetRow(pair.RowHandle);
                            asyncItems[pair.Index] = row;
                        }

                        return asyncItems.ToArray();
                    }
                    else
                    {
                        this.items = new object[grid.SelectedItems.Count];
                        grid.SelectedItems.CopyTo(this.items, 0);
                        return items;
                    }
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// Grid-backed lists report the selected count capped at MaxMvvmListItems: 25,000
            /// selected rows report 10,000, and a missing selection controller reports 0. Snapshot
            /// lists defer to the base count.
            /// </summary>
            public override int ExpectedCount
            {
                get 
                {
                    if(grid != null)
                    {
                        var selectionController = this.grid.DataController?.Selection;
                        return selectionController != null ? Math.Min(grid.MaxMvvmListItems, selectionController.Count) : 0;
                    }
                    else
                        return base.ExpectedCount;
                }
            }
        }

        /// <summary>
        /// Snapshot of the grid's visible rows, capped at MaxMvvmListItems and built fresh each
        /// time UpdateVisibleItems runs.
        /// </summary>
        class GridVisibleItemsList : MvvmList
        {
            GridControlEx grid;

            internal GridVisibleItemsList(GridControlEx grid)
            {
                this.grid = grid;
            }

            protected override object[] CreateItems(out bool allAvailable)
            {
                int nRows = this.grid.VisibleRowCount;

                var controller = grid.DataController;

                int nMaxItems = grid.MaxMvvmListItems;

                int rowCount = this.grid.VisibleRowCount;
                int startRow = 0;
                if (rowCount > nMaxItems)
                {

                    // With more rows than the cap, the window starts half a cap above the top row:
                    // 50,000 rows with TopRowIndex 30,000 start at 25,000 and take up to 10,000
                    // rows; TopRowIndex 2,000 starts at 0.
                    startRow = Math.Max(0, grid.View.TopRowIndex - nMaxItems / 2);
                }

                List<object> rows = new List<object>(Math.Min(nMaxItems, rowCount - startRow));

                var asyncWrapper = controller?.ListSource as AsyncListWrapper;

                // Since we want a synchronized snapshot of the visible data, we return all unavailable
                // as not available
                allAvailable = true;

                for (int i = startRow; i < rowCount; i++)
                {
                    // Unloaded rows are skipped and mark the snapshot incomplete; they don't count
                    // toward the cap, so the window can reach further down. The loop index serves
                    // as the row handle.
                    if(asyncWrapper != null && !asyncWrapper.IsRowLoaded(i))
                    {
                        allAvailable = false;
                    }
                    else
                    { 
                        var row = grid.GetRow(i);
                        if (!(row is NotLoadedObject))
                        {
                            rows.Add(row);
                            if (rows.Count >= nMaxItems)
                                break;
                        }
                        else
                            allAvailable = false;
                    }
                }

                return rows.ToArray();
            }

            /// <summary>
            /// Loads every row in the window one after another, waiting for each, so rows still
            /// loading are included rather than skipped.
            /// </summary>
            protected override async Task<object[]> CreateItemsAsync()
            {
                int nRows = this.grid.VisibleRowCount;

                var controller = grid.DataController;

                int nMaxItems = grid.MaxMvvmListItems;

                int rowCount = this.grid.VisibleRowCount;
                int startRow = 0;
                if (rowCount > nMaxItems)
                {

                    startRow = Math.Max(0, grid.View.TopRowIndex - nMaxItems / 2);
                }

                List<object> rows = new List<object>(Math.Min(nMaxItems, rowCount - startRow));

                for (int i = startRow; i < rowCount; i++)
                {
                    var row = await this.grid.GetRowAsync(i);

                    rows.Add(row);
                    if (rows.Count >= nMaxItems)
                        break;
                }

                return rows.ToArray();
            }
        }
    }


}
