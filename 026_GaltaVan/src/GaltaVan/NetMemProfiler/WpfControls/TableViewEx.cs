/*
 * Extends the DevExpress TableView with dependency properties for keyboard expansion, row
 * activation, custom filter text and switchable conditional formats, and keeps a persistent
 * per-column order. Conditional formats are snapshotted into allConditions and re-synchronized
 * with FormatConditions by UpdateIncludedConditions. That update is deferred through the
 * dispatcher when the collection changes. Column layout changes are likewise coalesced into one
 * dispatcher callback that refreshes GridControlEx summaries and raises ColumnLayoutChanged. Enter
 * and a left double-click route the row object to OnActivated, which runs ActivatedCommand. The
 * view installs SelectionStrategyRowEx and GridTableViewBehaviorEx so that GridControlEx selection
 * limits apply.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core.Serialization;
using DevExpress.Xpf.Data;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Native;

namespace GaltaVan.NetMemProfiler.WpfControls
{
    public partial class TableViewEx : TableView, IGridViewEx
    {
        /// <summary>
        /// All the static readonly property fields declared below are assigned here, so they exist
        /// before any instance is created.
        /// </summary>
        static TableViewEx()
        {
            CustomFilterTextCommandProperty = DependencyProperty.Register("CustomFilterTextCommand", typeof(DelegateCommand<GaltaVan.NetMemProfiler.Mvvm.CustomFilterCommandParameter>),
           typeof(TableViewEx), new PropertyMetadata(null));

            FocusedGroupRowProperty = DependencyProperty.Register("FocusedGroupRow", typeof(GaltaVan.NetMemProfiler.Mvvm.GridGroupItem),
          typeof(TableViewEx), new PropertyMetadata(null));

            ActivatedCommandProperty = DependencyProperty.Register("ActivatedCommand", typeof(ICommand), typeof(TableViewEx),
            new PropertyMetadata(null));
            ActivateOnEnterProperty = DependencyProperty.Register("ActivateOnEnter", typeof(bool), typeof(TableViewEx),
            new PropertyMetadata(false));
            ArrowKeysExpandProperty = DependencyProperty.Register("ArrowKeysExpand", typeof(bool), typeof(TableViewEx),
            new PropertyMetadata(false));
            PlusMinusExpandProperty = DependencyProperty.Register("PlusMinusExpand", typeof(bool), typeof(TableViewEx),
            new PropertyMetadata(false));

            // Attached property, default true. Set on the view it enables or disables all
            // conditional formats, and set on a single FormatConditionBase it includes or excludes
            // that condition. The change callback reacts only when the target is a TableViewEx. A
            // change on an individual condition is picked up at the next UpdateIncludedConditions
            // run.
            IncludeConditionProperty =
            DependencyProperty.RegisterAttached("IncludeCondition", typeof(bool), typeof(TableViewEx), new PropertyMetadata(true,
                (s, e) =>
                {
                    TableViewEx view = s as TableViewEx;
                    if (view != null)
                    {
                        // Batching the inserts, moves and removes lets the grid refresh once. The
                        // finally block ends the batch even if the update throws.
                        view.DataControl.BeginDataUpdate();
                        try
                        {
                            view.UpdateIncludedConditions();
                        }
                        finally
                        {
                            view.DataControl.EndDataUpdate();
                        }
                    }
                }));

            // Each scroll of the top row asks the GridControlEx to reapply its current selection,
            // so a capped selection can follow the viewport. The default stays 0.
            TopRowIndexProperty.OverrideMetadata(typeof(TableViewEx), new PropertyMetadata(0, (s, e) =>
            {
                TableViewEx view = (TableViewEx)s;

                GridControlEx grid = view.DataControl as GridControlEx;
                if (grid != null)
                    grid.UpdateSelection(grid.Selection, true);
            }));
        }

        /// <summary>
        /// Both constructors call Init, so event hooks exist however the view is created.
        /// </summary>
        public TableViewEx(MasterNodeContainer masterRootNode,
            MasterRowsContainer masterRootDataItem,
            DataControlDetailDescriptor detailDescriptor) : base(masterRootNode, masterRootDataItem, detailDescriptor)
        {
            this.Init();
        }

        public TableViewEx()
        {
            this.Init();
        }

        /// <summary>
        /// The same accessors serve both the view itself and each condition object in
        /// UpdateIncludedConditions.
        /// </summary>
        public static bool GetIncludeCondition(System.Windows.DependencyObject obj) {
            return (bool)obj.GetValue(IncludeConditionProperty);
        }

        public static void SetIncludeCondition(System.Windows.DependencyObject obj, bool value) {
            obj.SetValue(IncludeConditionProperty, value);
        }

        public static readonly DependencyProperty CustomFilterTextCommandProperty;
        public static readonly DependencyProperty FocusedGroupRowProperty;
        public static readonly DependencyProperty ActivatedCommandProperty;
        public static readonly DependencyProperty ActivateOnEnterProperty;
        public static readonly DependencyProperty ArrowKeysExpandProperty;
        public static readonly DependencyProperty PlusMinusExpandProperty;
        public static readonly DependencyProperty IncludeConditionProperty;
        #region ColumnLayoutChanged

        /// <summary>
        /// Raised only from the dispatcher callback queued in InvokeColumnLayoutChanged, after
        /// summaries have been refreshed.
        /// </summary>
        internal event EventHandler ColumnLayoutChanged;

        #endregion // ColumnLayoutChanged

        #region BottomRowIndex

        /// <summary>
        ///   Gets the index of a grid's bottom row, taking into account partial rows.
        /// </summary>
        /// <value>The index of a grid's bottom row.</value>
        public int BottomRowIndex
        {
            get
            {
                // The scroll offset plus the viewport height is truncated to an integer. Example:
                // offset 40 and height 25.3 give 65. If that value is not a valid handle, the last
                // visible row index is used, which is -1 for an empty grid.
                var scroll = this.GetScrollInfo();
                if (scroll != null)
                {
                    var result = (int)(scroll.ViewportHeight + scroll.VerticalOffset);
                    if (this.Grid.IsValidRowHandle(result))
                        return result;
                }
                return this.DataControl.VisibleRowCount - 1;
            }
        }

        #endregion // BottomRowIndex

        protected override bool OnDeserializeAllowProperty(AllowPropertyEventArgs e)
        {
            // The column chooser state is never restored from a saved layout; every other property
            // is decided by the base.
            if (e.Property.Name == "ColumnChooserState") return false;
            return base.OnDeserializeAllowProperty(e);
        }

        private void Init()
        {
            // Subscribes the handlers that drive condition syncing, hit info, filter display text
            // and double-click activation.
            this.FormatConditions.CollectionChanged += this.FormatConditions_CollectionChanged;
            this.ContextMenuOpening += this.TableViewEx_ContextMenuOpening;
            this.CustomFilterDisplayText += this.TableViewEx_CustomFilterDisplayText;
            this.RowDoubleClick += TableViewEx_RowDoubleClick;
        }

        private void FormatConditions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Changes made by UpdateIncludedConditions itself are ignored; otherwise they would
            // schedule another pass.
            if (this.updatingConditionalFormatting)
                return;

            // Several collection changes within one dispatcher turn queue a single update.
            // conditionsChanged forces that update to take a fresh snapshot.
            if (!this.hasPendingConditionsUpdate)
            {
                this.hasPendingConditionsUpdate = true;
                conditionsChanged = true;
                this.Dispatcher.BeginInvoke(new Action(UpdateIncludedConditions));
            }


        }

        protected override void OnFocusedRowHandleChangedCore(int oldRowHandle)
        {
            // The base updates focus first, then FocusedGroupRow is recalculated from the new
            // FocusedRowHandle.
            base.OnFocusedRowHandleChangedCore(oldRowHandle);

            var grid = this.DataControl as GaltaVan.NetMemProfiler.WpfControls.GridControlEx;
            if (grid != null)
            {
                this.FocusedGroupRow = grid.GetGroupRow(this.FocusedRowHandle);
            }
        }

        protected override SelectionStrategyBase CreateSelectionStrategy()
        {
            var gridView = this as TableView;
            var grid = ((DataViewBase)gridView).DataControl as GridControl;
            // The custom strategy is used only for a plain grid without master-detail, and only
            // when selection or navigation works by rows. Every other combination keeps the base
            // strategy.
            if (grid != null && grid.OwnerDetailDescriptor == null
                && grid.DetailDescriptor == null)
            {
                if (grid.SelectionMode == MultiSelectMode.Row ||
                    grid.SelectionMode == MultiSelectMode.MultipleRow ||
                    gridView.NavigationStyle == GridViewNavigationStyle.Row)
                {
                    return new SelectionStrategyRowEx(this);
                }
            }

            return base.CreateSelectionStrategy();
        }

        private void TableViewEx_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Hit info is computed for the element the menu opened on, before the menu is shown.
            CalcHitInfo(e.OriginalSource as DependencyObject);
        }

        /// <summary>
        /// Re-entry guard, also read by FormatConditions_CollectionChanged.
        /// </summary>
        bool updatingConditionalFormatting;

        /// <summary>
        /// The full list of known conditions, including those currently removed, so excluded ones
        /// can be reinserted later. Its order defines the target order in FormatConditions.
        /// </summary>
        FormatConditionBase[] allConditions;

        bool hasPendingConditionsUpdate;
        bool conditionsChanged;

        /// <summary>
        /// Walks the snapshot: included conditions are placed at consecutive positions in snapshot
        /// order, and excluded ones are removed. Example: snapshot [A, B, C] with B excluded leaves
        /// [A, C]. Re-including B finds it at index -1 and inserts it at position 1, giving [A, B,
        /// C].
        /// </summary>
        internal void UpdateIncludedConditions()
        {
            if (this.updatingConditionalFormatting)
                return;

            // The pending flag is cleared first, so collection changes after this call schedule a
            // new pass.
            this.hasPendingConditionsUpdate = false;
            this.updatingConditionalFormatting = true;

            try
            {
                // The snapshot is retaken only on first use or after an outside change. If
                // FormatConditions is null and no snapshot exists, nothing happens.
                if (this.allConditions == null || this.conditionsChanged)
                {
                    if(this.FormatConditions!=null)
                    {
                        this.allConditions = this.FormatConditions.ToArray();
                        this.conditionsChanged = false;
                    }
                }

                if (this.allConditions == null)
                    return;

                int index = 0;

                FormatConditionCollection conditions = this.FormatConditions;
                // When the view-level switch is false, every condition is removed, but the
                // snapshot keeps them for later.
                bool condsEnabled = GetIncludeCondition(this);
                for (int i = 0; i < this.allConditions.Length; i++)
                {
                    FormatConditionBase condition = this.allConditions[i];

                    if (condsEnabled && GetIncludeCondition(condition))
                    {
                        int currIndex = conditions.IndexOf(condition);
                        // A condition already in the right place is left untouched, which avoids
                        // needless collection notifications.
                        if (currIndex != index)
                        {
                            if (currIndex < 0)
                                conditions.Insert(index, condition);
                            else
                                conditions.Move(currIndex, index);
                        }
                        index++;
                    }
                    else
                    {
                        conditions.Remove(condition);
                    }
                }
            }
            finally
            {
                this.updatingConditionalFormatting = false;
            }
        }

        protected override DataViewBehavior CreateViewBehavior()
        {
            // Supplies the custom behavior in place of the default table behavior.
            return new GridTableViewBehaviorEx(this);
        }

        /// <summary>
        /// Read by HandleKeyDown: the numeric keypad plus and minus keys expand and collapse the
        /// focused group or master row.
        /// </summary>
        public bool PlusMinusExpand
        {
            get { return (bool)this.GetValue(PlusMinusExpandProperty); }
            set { this.SetValue(PlusMinusExpandProperty, value); }
        }

        /// <summary>
        /// Read by HandleKeyDown: Right expands and Left collapses the focused group or master row.
        /// </summary>
        public bool ArrowKeysExpand
        {
            get { return (bool)this.GetValue(ArrowKeysExpandProperty); }
            set { this.SetValue(ArrowKeysExpandProperty, value); }
        }

        /// <summary>
        /// When true, Enter on a focused data row sends that row to OnActivated.
        /// </summary>
        public bool ActivateOnEnter
        {
            get { return (bool)this.GetValue(ActivateOnEnterProperty); }
            set { this.SetValue(ActivateOnEnterProperty, value); }
        }

        /// <summary>
        /// Receives the row object when it is activated by Enter or by a left double-click.
        /// </summary>
        public ICommand ActivatedCommand
        {
            get { return (ICommand)this.GetValue(ActivatedCommandProperty); }
            set { this.SetValue(ActivatedCommandProperty, value); }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Handling applies to the focused view, which may be a nested detail view. Nothing
            // happens when that view is not a TableViewEx.
            HandleKeyDown(this.FocusedView as TableViewEx, e);
        }

        private static void HandleKeyDown(TableViewEx view, KeyEventArgs e)
        {
            if (view == null)
                return;

            var grid = view.DataControl as GridControlEx;
            if (grid != null)
            {
                var rowHandle = view.FocusedRowHandle;

                // Group row handles control group expansion. Non-negative handles are data rows
                // and control master-detail expansion, but only when the grid has a
                // DetailDescriptor.
                if (grid.IsGroupRowHandle(rowHandle))
                {
                    if (view.ArrowKeysExpand)
                    {
                        // Left & right expansion
                        if (e.Key == Key.Left)
                        {
                            grid.CollapseGroupRow(rowHandle);
                        }
                        else if (e.Key == Key.Right)
                        {
                            grid.ExpandGroupRow(rowHandle);
                        }
                    }

                    if (view.PlusMinusExpand)
                    {
                        if (e.Key == Key.Subtract)
                        {
                            grid.CollapseGroupRow(rowHandle);
                        }
                        else if(e.Key == Key.Add)
                        {
                            grid.ExpandGroupRow(rowHandle);
                        }
                    }
                }
                else if(rowHandle >= 0 && grid.DetailDescriptor != null)
                {
                    if (view.ArrowKeysExpand)
                    {
                        if (e.Key == Key.Left)
                        {
                            grid.CollapseMasterRow(view.FocusedRowHandle);
                        }
                        else if (e.Key == Key.Right)
                        {
                            grid.ExpandMasterRow(view.FocusedRowHandle);
                        }
                    }

                    if (view.PlusMinusExpand)
                    {
                        if (e.Key == Key.Subtract)
                        {
                            grid.CollapseMasterRow(view.FocusedRowHandle);
                        }
                        else if (e.Key == Key.Add)
                        {
                            grid.ExpandMasterRow(view.FocusedRowHandle);
                        }
                    }
                }

                // Activation applies only to data rows. Group rows, with negative handles, never
                // activate.
                if (rowHandle >= 0 && view.ActivateOnEnter)
                {
                    if (e.Key == Key.Enter || e.Key == Key.Return)
                    {
                        // Get the current row
                        if (rowHandle >= 0)
                        {
                            object row = grid.GetRow(rowHandle);
                            if (row != null)
                            {
                                view.OnActivated(row);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The command runs only when it is set and CanExecute accepts the row. Being virtual,
        /// subclasses can replace how activation is handled.
        /// </summary>
        protected virtual void OnActivated(object row)
        {
            if (row != null)
            {
                if (ActivatedCommand != null && ActivatedCommand.CanExecute(row))
                {
                    ActivatedCommand.Execute(row);
                }
            }
        }

        private void OnColumnLayoutChanged(EventArgs e)
        {
            if (this.ColumnLayoutChanged != null)
                this.ColumnLayoutChanged(this, e);
        }

        /// <summary>
        /// Exposes the protected base formatter so NamesSource can render filter values as the
        /// column shows them.
        /// </summary>
        internal string GetColumnDisplayText(
                 object value, ColumnBase column, int? rowHandle = null)
        {
            return base.GetColumnDisplayText(value, column, rowHandle);
        }

        /// <summary>
        /// Strips a "0x" or "&amp;h" prefix, ignoring case, and reports hexadecimal parsing.
        /// Example: "0x1F" becomes "1F" with HexNumber, while "42" is left as is with Integer.
        /// </summary>
        static NumberStyles CheckHex(ref string text)
        {
            NumberStyles result = NumberStyles.Integer;
            if (text.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase) || text.StartsWith("&h", StringComparison.InvariantCultureIgnoreCase))
            {
                text = text.Substring(2);
                result = NumberStyles.HexNumber;
            }
            return result;
        }

        protected override object GetAutoFilterValue(ColumnBase column, CriteriaOperator op)
        {
            return base.GetAutoFilterValue(column, op);
        }

        #region Column Ordering

        /// <summary>
        /// True only while UpdateVisibleColumns rewrites column orders and visible indices.
        /// </summary>
        internal bool updatingOrder;

        /// <summary>
        /// Every assignment of visible columns schedules a layout change with a full summary
        /// refresh.
        /// </summary>
        protected override bool OnVisibleColumnsAssigned(bool changed)
        {
            this.InvokeColumnLayoutChanged(true);
            return base.OnVisibleColumnsAssigned(changed);
        }

        /// <summary>
        /// Calls are coalesced into one dispatcher callback, and the last updateSummaries value
        /// written before it runs wins. For example, a true call followed by a false call yields
        /// only UpdateFirstSummaryColumn. The callback copies and resets both flags before doing
        /// work, so calls made during it schedule a new pass.
        /// </summary>
        void InvokeColumnLayoutChanged(bool updateSummaries = false)
        {
            this.updateSummaries = updateSummaries;
            if (!this.pendingLayoutChange)
            {
                pendingLayoutChange = true;
                this.Dispatcher.BeginInvoke(new Action(
                    delegate
                    {
                        bool updateSummaries = this.updateSummaries;
                        this.pendingLayoutChange = false;
                        this.updateSummaries = false;

                        var grid = this.DataControl as GaltaVan.NetMemProfiler.WpfControls.GridControlEx;
                        if (grid != null)
                        {
                            if (updateSummaries)
                                grid.UpdateColumnSummaries();
                            else
                                grid.UpdateFirstSummaryColumn();
                        }

                        this.OnColumnLayoutChanged(EventArgs.Empty);
                    }));
            }
        }

        protected override void SetVisibleColumns(IList<ColumnBase> visibleColumns)
        {
            // After the base assigns visible columns, the stored order of all columns is rebuilt
            // so that hidden columns keep their place among the visible ones.
            base.SetVisibleColumns(visibleColumns);

            var columns = new List<ColumnBase>(this.Columns);
            // Columns that both have a stored order (non-negative) compare by it; otherwise their
            // position in Columns decides.
            columns.Sort((x, y) => {
                int xOrder = GridControlEx.GetColumnOrder(x);
                int yOrder = GridControlEx.GetColumnOrder(y);
                if (xOrder >= 0 && yOrder >= 0)
                    return xOrder.CompareTo(yOrder);
                int xIndex = this.Columns.IndexOf(x);
                int yIndex = this.Columns.IndexOf(y);
                return xIndex.CompareTo(yIndex);
            });

            // Each visible column found before its visible predecessor is moved just after it, so
            // visible columns follow the given order. Example: [A, B, C, D] with visible [C, A]
            // becomes [B, C, A, D].
            if (visibleColumns.Count > 0)
            {
                int visibleIndex = columns.IndexOf(visibleColumns[0]);
                for (int i = 1; i < visibleColumns.Count; i++)
                {
                    int moveIndex = columns.IndexOf(visibleColumns[i]);
                    if (moveIndex < visibleIndex)
                    {
                        columns.RemoveAt(moveIndex);
                        columns.Insert(visibleIndex, visibleColumns[i]);
                    }
                    else
                    {
                        visibleIndex = moveIndex;
                    }
                }
            }

            // Orders are rewritten as 0 to n-1, so they stay unique and dense after every layout.
            for (int i = 0; i < columns.Count; i++)
            {
                GridControlEx.SetColumnOrder(columns[i], i);
            }
        }

        protected override void OnColumnHeaderClick(ColumnBase column, bool isShift, bool isCtrl)
        {
            this.DataControl.BeginDataUpdate();

            try
            {
                // Reimplementation of base-method where sorting cycle does not include no-sorting state.
                if (column.ActualAllowSorting && column.SortOrder == ColumnSortOrder.None)
                {
                    if (!isCtrl)
                        this.SortInfo.ClearSorting();
                    // Without Ctrl, existing sorting is cleared and this column becomes the only
                    // sort. With Ctrl, it is added to the current sorts. Either way it starts from
                    // the GridControlEx initial sort order.
                    column.SortOrder = GridControlEx.GetInitialSortOrder(column);
                }
                else
                    base.OnColumnHeaderClick(column, isShift, isCtrl);
            }
            finally
            {
                this.DataControl.EndDataUpdate();
            }

            // When auto-scrolling on sort is off, the GridControlEx flag is set so the grid can
            // move to the top after the sort.
            if (!this.AutoScrollOnSorting)
            {
                var grid = this.DataControl as GaltaVan.NetMemProfiler.WpfControls.GridControlEx;
                if (grid != null)
                    grid.moveToTopOnSort = true;
            }
        }

        protected override void OnSelectionChanged(DevExpress.Data.SelectionChangedEventArgs e)
        {
            // This is a workaround to make the initial selection a pending
            // selection. Otherwise selection strategy initially performs the
            // initial selection immediately, which affects builtin
            // multiselection mode when isSelected=false.
            ((IGridViewEx)this).HasPendingSelection = true;
            base.OnSelectionChanged(e);
            ((IGridViewEx)this).HasPendingSelection = false;
        }

        /// <summary>
        /// Gives IGridViewEx users access to the protected data provider.
        /// </summary>
        DataProviderBase IGridViewEx.DataProviderBase
        {
            get { return this.DataProviderBase; }
        }

        /// <summary>
        /// Sorts columns by stored order when both have distinct non-negative orders. Otherwise
        /// they sort by VisibleIndex with hidden columns (negative index) last, and ties go to
        /// visible columns first, then list position. Visible indices are then reassigned
        /// consecutively.
        /// </summary>
        internal void UpdateVisibleColumns<T>(IList<T> columns) where T : BaseColumn
        {
            var sorted = columns.ToArray();
            Array.Sort(sorted, (c1, c2) =>
            {
                int order1 = GridControlEx.GetColumnOrder(c1);
                int order2 = GridControlEx.GetColumnOrder(c2);
                if (order1 == order2 || order1 < 0 || order2 < 0)
                {
                    int visibleIndex1 = c1.VisibleIndex;
                    int visibleIndex2 = c2.VisibleIndex;
                    if (visibleIndex1 == visibleIndex2)
                    {
                        if (c1.Visible != c2.Visible)
                            return c1.Visible ? -1 : 1;
                        return columns.IndexOf(c1).CompareTo(columns.IndexOf(c2));
                    }
                    if (visibleIndex1 < 0)
                        return 1;
                    if (visibleIndex2 < 0)
                        return -1;
                    return visibleIndex1.CompareTo(visibleIndex2);
                }
                return order1.CompareTo(order2);
            });
            try
            {
                this.updatingOrder = true;
                // Locking the column collection batches the many VisibleIndex changes into one
                // update when the collection supports it.
                var lockable = this.Columns as ILockable;
                if (lockable != null)
                    lockable.BeginUpdate();
                try
                {
                    int nextVisibleIndex = 0;
                    bool first = true;
                    for (int i = 0; i < sorted.Length; i++)
                    {
                        var column = sorted[i];
                        // Visible columns get their sorted position as stored order. Hidden
                        // columns keep their stored order but take the current visible index.
                        // Example: sorted [A visible, B hidden, C visible] gives A order 0 index
                        // 0, B index 0, and C order 2 index 1.
                        if (column.Visible)
                        {
                            GridControlEx.SetColumnOrder(column, i);
                            if (!first)
                                nextVisibleIndex++;
                            first = false;
                        }
                        column.VisibleIndex = nextVisibleIndex;
                    }
                }
                finally
                {
                    if (lockable != null)
                        lockable.EndUpdate();
                }
            }
            finally
            {
                this.updatingOrder = false;
            }

        }

        #endregion // Column Ordering
        /// <summary>
        /// Set while a layout-change callback is queued, so further calls do not queue another.
        /// </summary>
        bool pendingLayoutChange;

        /// <summary>
        /// Whether the queued callback should refresh all summaries rather than only the first
        /// summary column.
        /// </summary>
        bool updateSummaries;

        System.Windows.Controls.Primitives.IScrollInfo scrollInfo;

        /// <summary>
        /// Executed by the CustomFilterDisplayText handler to produce the filter panel text.
        /// </summary>
        public DelegateCommand<GaltaVan.NetMemProfiler.Mvvm.CustomFilterCommandParameter> CustomFilterTextCommand
        {
            get
            {
                return (DelegateCommand<GaltaVan.NetMemProfiler.Mvvm.CustomFilterCommandParameter>)GetValue(CustomFilterTextCommandProperty);
            }

            set
            {
                this.SetValue(CustomFilterTextCommandProperty, value);
            }
        }

        /// <summary>
        /// Updated after every focus change from the GridControlEx group row for the focused
        /// handle.
        /// </summary>
        public GaltaVan.NetMemProfiler.Mvvm.GridGroupItem FocusedGroupRow
        {
            get { return (GaltaVan.NetMemProfiler.Mvvm.GridGroupItem)GetValue(FocusedGroupRowProperty); }
            set { this.SetValue(FocusedGroupRowProperty, value); }
        }

        private void TableViewEx_CustomFilterDisplayText(object sender, CustomFilterDisplayTextEventArgs e)
        {
            // The command is executed directly with the current FilterCriteria and a NamesSource.
            // If it leaves FilterText null or empty, the default display text stays.
            if (this.CustomFilterTextCommand != null)
            {
                NamesSource namesSource = new NamesSource(this);
                var param = new GaltaVan.NetMemProfiler.Mvvm.CustomFilterCommandParameter(this.DataControl.FilterCriteria, namesSource);
                CustomFilterTextCommand.Execute(param);

                if (!string.IsNullOrEmpty(param.FilterText))
                    e.Value = param.FilterText;
            }
        }

        private void TableViewEx_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only a left-button double-click inside a row activates it. The row is read from the
            // data control that raised the event.
            if (e.ChangedButton == MouseButton.Left)
            {
                var data = e.Source?.DataControl;
                if (data != null)
                {
                    var hitInfo = e.HitInfo as TableViewHitInfo;
                    if (hitInfo != null && hitInfo.InRow)
                    {
                        var row = data.GetRow(hitInfo.RowHandle);
                        if (row != null)
                        {
                            this.OnActivated(row);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// True only while OnSelectionChanged runs the base handler.
        /// </summary>
        bool IGridViewEx.HasPendingSelection { get; set; }

        /// <summary>
        /// Turns filter criteria operands into display names and value text for the custom filter
        /// text. It looks up columns by property name and casts DataControl to GridControlEx, which
        /// throws if the grid is of another type.
        /// </summary>
        public class NamesSource : IDisplayCriteriaGeneratorNamesSource
        {
            public NamesSource(TableViewEx view)
            {
                this.View = view;
            }

            TableViewEx View { get; set; }

            /// <summary>
            /// A null property or a column filtered by display text gives plain ToString text.
            /// Otherwise the value is formatted as the column would display it. A null value gives
            /// an empty string.
            /// </summary>
            public string GetValueScreenText(OperandProperty property, object value)
            {
                if (property == null)
                    return this.GetValueString(value);

                var column = ((GridControlEx)this.View.DataControl).Columns[property.PropertyName];
                if (column != null && column.ColumnFilterMode != ColumnFilterMode.DisplayText)
                    return this.View.GetColumnDisplayText(value, column);
                return this.GetValueString(value);
            }

            private string GetValueString(object value)
            {
                if (value == null)
                    return string.Empty;
                return value.ToString();
            }

            private string ReplaceEscapeSequences(string input)
            {
                input = input.Replace("\n", " ");
                input = input.Replace("\t", " ");
                input = input.Replace("\r", " "); // replacing with space because this will cause a invalid output with the TextHighlighter's HighlightWord for data like "Abc\r\nSomething" 
                // After line breaks and tabs become spaces, runs of two or more whitespace
                // characters collapse to one. Example: "Total\r\nSize" becomes "Total Size".
                input = Regex.Replace(input, @"\s{2,}", " ");
                return input;
            }

            public string GetDisplayPropertyName(OperandProperty property)
            {
                var column = ((GridControlEx)this.View.DataControl).Columns[property.PropertyName];
                // The column chooser caption is used only when it is a non-empty string; otherwise
                // the raw property name is used, also when no column matches.
                string columnHeader = column?.ActualColumnChooserHeaderCaption as string;
                if (string.IsNullOrEmpty(columnHeader))
                    columnHeader = property.PropertyName;

                return ReplaceEscapeSequences(columnHeader);
            }
        }
    }
}
