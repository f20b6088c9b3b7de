/*
 * Extends the grid library's tree list view so that which nodes are expanded, the focused node and
 * the top row can be pushed in from bindings and read back out as live snapshots. Assigning a
 * plain collection to ExpandedNodes, or an outside TreeViewState to ViewState, restores that state
 * on the tree. Afterwards a dispatcher callback swaps in the lazily computed
 * ExpandedNodesCollection or ActiveTreeViewState, and the change callbacks recognise those types
 * and skip them. A user expanding or collapsing a node also publishes fresh snapshots, unless a
 * restore is under way (updatingExpand). The view also adds arrow-key expand and collapse,
 * activation by Enter or double-click through ActivatedCommand, bulk expansion by predicate, an
 * initial sort order on header clicks, and column reordering.
 */
using DevExpress.Data;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Data;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Native;
using DevExpress.Xpf.Grid.TreeList;
using GaltaVan.Collections;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
namespace GaltaVan.NetMemProfiler.WpfControls
{
    /// <summary>
    /// Several members cast DataProviderBase to TreeListDataProviderEx, which holds because
    /// CreateDataProvider below always returns that type.
    /// </summary>
    public class TreeListViewEx : TreeListView, IGridViewEx
    {

		/// <summary>
		/// Hooks the expand and collapse events so user changes refresh the bound snapshots,
		/// double-click for activation, and the grid menu so its open and close can be raised as
		/// routed events.
		/// </summary>
		public TreeListViewEx()
		{
			this.NodeExpanded += View_NodeExpandedOrCollapsed;
			this.NodeCollapsed += View_NodeExpandedOrCollapsed;
            this.RowDoubleClick += TreeListViewEx_RowDoubleClick;
            this.ShowGridMenu += this.TreeListViewEx_ShowGridMenu;
		}

        /// <summary>
        /// Set to true only while base selection handling runs in OnSelectionChanged, so code
        /// reached during that call can tell a selection change is in progress.
        /// </summary>
        bool IGridViewEx.HasPendingSelection { get; set; }
        /// <summary>
        /// Snapshot of the tree's current state published back through ViewState; each part is
        /// computed on first read and then cached, so it reflects the tree as it was at that first
        /// read.
        /// </summary>
        private class ActiveTreeViewState : TreeViewState
        {
            private readonly TreeListViewEx treeListView;
            private ExpandedNodesCollection expandedNodes;
            private object[] selectedNodes;
            private object topNode;
            private bool hasTopNode;

            /// <summary>
            /// The base constructor gets nulls because every property it would supply is overridden
            /// here and computed from the view.
            /// </summary>
            internal ActiveTreeViewState(TreeListViewEx treeListView)
                : base(null, null, null)
            {
                this.treeListView = treeListView;
            }

            /// <summary>
            /// Expanded nodes are reported by key value (useKeyField true), so SetViewState can
            /// look them up with GetNodeByKeyValue when the state is applied later.
            /// </summary>
            public override IList ExpandedNodes
            {
                get
                {
                    if (expandedNodes == null)
                    {
                        expandedNodes = new ExpandedNodesCollection(this.treeListView, true);
                    }

                    return expandedNodes;
                }
            }

            public override IList SelectedNodes
            {
                get
                {
                    // Holds at most one entry: the key value of the focused node, or the node
                    // content when no key column can be resolved; with no focused node it is an
                    // empty array, which SetViewState treats as nothing to select.
                    if (selectedNodes == null)
                    {
                        TreeListNode focusedNode = this.treeListView.FocusedNode;
                        if (focusedNode != null)
                        {

                            var keyDescriptor = this.treeListView.GetKeyDescriptor();
                            this.selectedNodes = new object[] { TreeListViewEx.GetValue(focusedNode, keyDescriptor) };
                        }
                        else
                        {
                            selectedNodes = ArrayUtilities<object>.Empty;
                        }

                    }

                    return this.selectedNodes;
                }
            }

            

            public override object TopNode
            {
                get
                {
                    // hasTopNode is set even when no node is found, so a null result is also
                    // cached and the lookup is not repeated.
                    if (!hasTopNode)
                    {
                        // The top row index is passed as a row handle to GetNodeByRowHandle; a
                        // negative index leaves topNode null.
                        var topRowIndex = this.treeListView.TopRowIndex;
                        if (topRowIndex >= 0)
                        {
                            var topNode = treeListView.GetNodeByRowHandle(topRowIndex);
                            if (topNode != null)
                            {
                                var keyDescriptor = this.treeListView.GetKeyDescriptor();
                                this.topNode = TreeListViewEx.GetValue(topNode, keyDescriptor);
                            }
                        }

                        hasTopNode = true;
                    }

                    return this.topNode;
                }
            }
        }

        /// <summary>
        /// Lazily built list of expanded nodes; the items come from CreateItems, which walks the
        /// live tree.
        /// </summary>
        private class ExpandedNodesCollection : MvvmList
        {
            private TreeListViewEx treeListView;
            /// <summary>
            /// When true, items are key-column values taken through GetKeyDescriptor; when false,
            /// items are the nodes' row content.
            /// </summary>
            private bool useKeyField;

            internal ExpandedNodesCollection(TreeListViewEx treeListView, bool useKeyField)
            {
                this.treeListView = treeListView;
                this.useKeyField = useKeyField;
            }

            #region Overrides of MvvmList

            /// <summary>
            /// Walks the tree depth-first from the root nodes and reports everything as available
            /// in one pass.
            /// </summary>
            protected override object[] CreateItems(out bool allAvailable)
            {
                allAvailable = true;
                // If useKeyField is true but no key column resolves, the descriptor is null and
                // AppendExpandedNodes falls back to node content.
                var keyDescriptor = useKeyField ? this.treeListView.GetKeyDescriptor() : null;

                List<object> expandedNodes = new List<object>();

                this.AppendExpandedNodes(this.treeListView.Nodes, expandedNodes, keyDescriptor);

                return expandedNodes.ToArray();
            }

            #endregion

            private void AppendExpandedNodes(TreeListNodeCollection nodes, List<object> expandedNodes, PropertyDescriptor keyDescriptor)
            {
                foreach (TreeListNode node in nodes)
                {
                    // Only descends into expanded nodes, since children of a collapsed node are
                    // hidden; for example root A expanded with child B expanded under collapsed
                    // root C yields [A, B] and nothing under C.
                    if (node.IsExpanded)
                    {
                        var value = keyDescriptor != null ? TreeListViewEx.GetValue(node, keyDescriptor) : node.Content;
                        expandedNodes.Add(value);
                        AppendExpandedNodes(node.Nodes, expandedNodes, keyDescriptor);
                    }
                }
            }
        }



        #region Dependency Properties
		/// <summary>
		/// Two-way by default so the bound value receives the snapshots this view publishes; the
		/// callback ignores null and the view's own ExpandedNodesCollection, and applies any other
		/// collection by matching node content rather than key values.
		/// </summary>
		public static readonly DependencyProperty ExpandedNodesProperty = DependencyProperty.Register(nameof(ExpandedNodes), typeof(ICollection), typeof(TreeListViewEx), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (s, e) =>
                {
                    if (e.NewValue != null && !(e.NewValue is ExpandedNodesCollection))
                    {
                        ((TreeListViewEx)s).SetExpandedNodes((ICollection)e.NewValue, false);
                    }
                })
        );

		/// <summary>
		/// Outside TreeViewState values are applied to the tree; null and the view's own
		/// ActiveTreeViewState are ignored, so publishing a snapshot does not re-apply it.
		/// </summary>
		public static readonly DependencyProperty ViewStateProperty =
            DependencyProperty.Register("ViewState", typeof(TreeViewState), typeof(TreeListViewEx),
           new PropertyMetadata(null, (s, e) =>
           {
               if (e.NewValue != null && !(e.NewValue is ActiveTreeViewState))
               {
                   ((TreeListViewEx)s).SetViewState((TreeViewState)e.NewValue);
               }
           }));

        /// <summary>
        /// Receives the row object when a row is activated by Enter or a left double-click; see
        /// OnActivated.
        /// </summary>
        public static readonly DependencyProperty ActivatedCommandProperty =
                    DependencyProperty.Register("ActivatedCommand", typeof(ICommand), typeof(TreeListViewEx),
                    new PropertyMetadata(null));

        public static readonly DependencyProperty ActivateOnEnterProperty =
            DependencyProperty.Register("ActivateOnEnter", typeof(bool), typeof(TreeListViewEx), new PropertyMetadata(false));

        public static readonly DependencyProperty ArrowKeysExpandProperty =
                            DependencyProperty.Register("ArrowKeysExpand", typeof(bool), typeof(TreeListViewEx),
                                                     new PropertyMetadata(false));

        /// <summary>
        /// Attached to row controls; when the value changes on a RowControl whose data context is
        /// tree row data with a node, it forces that node's expand button on or off.
        /// </summary>
        public static readonly DependencyProperty IsRowExpandButtonVisibleProperty = DependencyProperty.RegisterAttached(
            "IsRowExpandButtonVisible", typeof(bool), typeof(TreeListViewEx), new PropertyMetadata(false, OnIsRowExpandButtonVisibleChanged));

        /// <summary>
        /// Any other target object, or row data without a node, leaves the change with no effect on
        /// the tree.
        /// </summary>
        private static void OnIsRowExpandButtonVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool b = (bool)e.NewValue;
            if (d is RowControl rc && rc.DataContext is TreeListRowData rd)
            {
                var node = rd.Node;
                if (node == null)
                    return;
                if (b)
                {
                    node.IsExpandButtonVisible = DevExpress.Utils.DefaultBoolean.True;
                }
                else
                {
                    node.IsExpandButtonVisible = DevExpress.Utils.DefaultBoolean.False;
                }
            }
        }

        /// <summary>
        /// Defaults to -1.
        /// </summary>
        public static readonly DependencyProperty FixedVisibleLevelProperty =
            DependencyProperty.Register(nameof(FixedVisibleLevel), typeof(int), typeof(TreeListViewEx), new PropertyMetadata(-1));

        public int FixedVisibleLevel
        {
            get { return (int)GetValue(FixedVisibleLevelProperty); }
            set { SetValue(FixedVisibleLevelProperty, value); }
        }
        #endregion

        /// <summary>
        /// Runs for each menu shown; the handlers added here unsubscribe themselves, so each menu
        /// instance raises each routed event once.
        /// </summary>
        private void TreeListViewEx_ShowGridMenu(object sender, GridMenuEventArgs e)
        {
            e.MenuInfo.Menu.Opened += Menu_Opening;
            e.MenuInfo.Menu.Closed += Menu_Closed;
        }

        /// <summary>
        /// Raised on this view so elements up the tree can react to the grid menu closing through
        /// PopupMenuEx.PopupClosed.
        /// </summary>
        void Menu_Closed(object sender, EventArgs e)
        {
            ((BarPopupBase)sender).Closed -= Menu_Closed;
            this.RaiseEvent(new RoutedEventArgs(PopupMenuEx.PopupClosed));
        }

        /// <summary>
        /// Hooked to the menu's Opened event, and raises PopupMenuEx.PopupOpening once the menu has
        /// opened.
        /// </summary>
        void Menu_Opening(object sender, EventArgs e)
        {
            ((BarPopupBase)sender).Opened -= Menu_Opening;
            this.RaiseEvent(new RoutedEventArgs(PopupMenuEx.PopupOpening));
        }

        #region Public Properties

        /// <summary>
        /// Either a collection assigned by a binding, which triggers a restore, or the live
        /// ExpandedNodesCollection this view assigns after a restore or a user expand or collapse.
        /// </summary>
        public ICollection ExpandedNodes
        {
            get { return (ICollection)GetValue(ExpandedNodesProperty); }
            set { SetValue(ExpandedNodesProperty, value); }
        }

        /// <summary>
        /// Same pattern as ExpandedNodes: outside values are applied, and the view replaces them
        /// with an ActiveTreeViewState snapshot.
        /// </summary>
        public TreeViewState ViewState
        {
            get { return (TreeViewState)GetValue(ViewStateProperty); }
            set { SetValue(ViewStateProperty, value); }
        }

        public bool ArrowKeysExpand
        {
            get { return (bool)GetValue(ArrowKeysExpandProperty); }
            set { SetValue(ArrowKeysExpandProperty, value); }
        }

        public bool ActivateOnEnter
        {
            get { return (bool)GetValue(ActivateOnEnterProperty); }
            set { SetValue(ActivateOnEnterProperty, value); }
        }

        public ICommand ActivatedCommand
        {
            get { return (ICommand)GetValue(ActivatedCommandProperty); }
            set { SetValue(ActivatedCommandProperty, value); }
        }
               
        /// <summary>
        /// With no visible rows this is -1; with 10 visible rows it is 9.
        /// </summary>
        public int BottomRowIndex => this.DataControl.VisibleRowCount - 1;

        public static bool GetIsRowExpandButtonVisible(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsRowExpandButtonVisibleProperty);
        }

        public static void SetIsRowExpandButtonVisible(DependencyObject obj, bool value)
        {
            obj.SetValue(IsRowExpandButtonVisibleProperty, value);
        }

        #endregion

        /// <summary>
        /// Runs after base handling, so the base behaviour for a key is kept and this only adds to
        /// it; everything requires a focused node.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            if (this.FocusedNode != null)
            {
                // Left collapses an expanded node and Right expands a collapsed node that has
                // children; the key is marked handled only when the state changed, so in other
                // cases the default arrow navigation still applies.
                if (this.ArrowKeysExpand)
                {
                    if (e.Key == Key.Left)
                    {
                        if (this.FocusedNode.IsExpanded)
                        {
                            this.FocusedNode.IsExpanded = false;
                            e.Handled = true;
                        }
                    }
                    else if (e.Key == Key.Right)
                    {
                        if (!this.FocusedNode.IsExpanded && this.FocusedNode.HasChildren)
                        {
                            this.FocusedNode.IsExpanded = true;
                            e.Handled = true;
                        }
                    }
                }

                // Enter activates the focused row's content but does not mark the key handled.
                if (this.ActivateOnEnter)
                {
                    if (e.Key == Key.Enter || e.Key == Key.Return)
                    {
                        var row = this.FocusedNode?.Content;
                        if (row != null)
                        {
                            this.OnActivated(row);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expands every node the predicate accepts, descending only below accepted nodes; for a
        /// rejected node its whole subtree is skipped even if deeper nodes would match.
        /// </summary>
        public void ExpandNodes(Predicate<TreeListNode> nodePredicate)
        {
            // Updates are batched and focus is saved so expanding many nodes does not move the
            // focused row; both are undone in the finally block.
            TreeListDataProviderEx provider = (TreeListDataProviderEx)this.DataProviderBase;
            provider.Controller.BeginUpdateCore();
            provider.Controller.SaveFocusState();
            // Search panel navigation buttons are hidden during the bulk expansion and shown again
            // afterwards, but only if they were on to begin with.
            var hideButtons = this.ShowSearchPanelNavigationButtons;
            if (hideButtons)
            {
                this.ShowSearchPanelNavigationButtons = false;
            }
            try
            {
                ProcessNodesAction(this.Nodes, node =>
                {
                    if (!nodePredicate(node))
                    {
                        return false;
                    }

                    node.IsExpanded = true;
                    return true;
                });
            }
            finally
            {
                if (hideButtons)
                {
                    this.ShowSearchPanelNavigationButtons = true;
                }
                provider.Controller.RestoreFocusState();
                provider.Controller.EndUpdateCore();
            }

        }

        /// <summary>
        /// Applies the action to each root node and its descendants in depth-first order.
        /// </summary>
        private static void ProcessNodesAction(TreeListNodeCollection nodes, Func<TreeListNode, bool> action)
        {
            foreach (TreeListNode node in nodes)
            {
                ProcessNodeAction(node, action);
            }
        }

        /// <summary>
        /// The action's return value decides whether the walk continues into this node's children.
        /// </summary>
        private static void ProcessNodeAction(TreeListNode node, Func<TreeListNode, bool> action)
        {
            if (!action(node))
            {
                return;
            }

            foreach (TreeListNode childNode in node.Nodes)
            {
                ProcessNodeAction(childNode, action);
            }
        }
               

        /// <summary>
        /// Does nothing for a null row or when no command is bound, and only executes when
        /// CanExecute returns true for that row.
        /// </summary>
        protected virtual void OnActivated(object row)
        {
            if (row != null && this.ActivatedCommand != null)
            {
                if (this.ActivatedCommand.CanExecute(row))
                {
                    this.ActivatedCommand.Execute(row);
                }
            }
        }

        /// <summary>
        /// Sort descriptions of the owning control, whether a grid or a tree list control; null for
        /// any other owner, in which case the header click is handled without batching.
        /// </summary>
        private SortInfoCollectionBase SortInfo
        {
            get
            {
                var gridControl = this.DataControl as GridControl;
                if (gridControl != null)
                {
                    return gridControl.SortInfo;
                }

                var tlControl = this.DataControl as TreeListControl;
                return tlControl?.SortInfo;
            }
        }

		/// <summary>
		/// For a sortable column that is not yet sorted, the base click is followed by replacing
		/// its sort direction with GridControlEx.GetInitialSortOrder; wrapping both in BeginUpdate
		/// and EndUpdate applies the final sort once.
		/// </summary>
		protected override void OnColumnHeaderClick(ColumnBase column, bool isShift, bool isCtrl)
		{
            if (column.ActualAllowSorting && column.SortOrder == ColumnSortOrder.None)
            {
                var si = this.SortInfo;
                si?.BeginUpdate();
                try
                {
                    base.OnColumnHeaderClick(column, isShift, isCtrl);
                    // Already sorted or unsortable columns go straight to the base handler below,
                    // so only the first click on a column uses the initial order.
                    column.SortOrder = GridControlEx.GetInitialSortOrder(column);
                }
                finally
                {
                    si?.EndUpdate();
                }
            }
            else
            {
                base.OnColumnHeaderClick(column, isShift, isCtrl);
            }


            // When automatic scrolling on sorting is off and the owner is a GridControlEx, its
            // moveToTopOnSort flag is set after every header click.
            if (!this.AutoScrollOnSorting)
            {
                var gridControl = this.DataControl as GridControlEx;
                if (gridControl != null)
                {
                    gridControl.moveToTopOnSort = true;
                }
            }
		}

        /// <summary>
        /// Supplies the extended view behavior in place of the default one.
        /// </summary>
        protected override DataViewBehavior CreateViewBehavior()
        {
            return new TreeListViewBehaviorEx(this);
        }

        /// <summary>
        /// Must return TreeListDataProviderEx, because ExpandNodes, SetExpandedNodes and
        /// CollapseNonExpanded cast DataProviderBase to that type.
        /// </summary>
        protected override TreeListDataProvider CreateDataProvider()
        {
            return new TreeListDataProviderEx(this);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            var ov = this as IGridViewEx;
            ov.HasPendingSelection = true;
            base.OnSelectionChanged(e);
            ov.HasPendingSelection = false;
        }

        protected override void OnDataReset()
        {
            base.OnDataReset();
        }

        /// <summary>
        /// True while SetExpandedNodes runs, so the expand and collapse events it triggers do not
        /// publish new snapshots mid-restore.
        /// </summary>
        bool updatingExpand;

        /// <summary>
        /// Applies an outside state in order: expanded nodes first, so target nodes exist and are
        /// visible, then the focused row, then the top row.
        /// </summary>
        private void SetViewState(TreeViewState viewState)
        {
            if (viewState != null)
            {
                try
                {
                    this.SetExpandedNodes(viewState.ExpandedNodes, true);

                    // Selected and top entries are treated as key values when a key field name is
                    // set, and as row content otherwise.
                    var hasKeyField = !string.IsNullOrEmpty(this.KeyFieldName);

                    if (viewState.SelectedNodes != null)
                    {

                        // Only the first selected entry is used, and it is applied by making its
                        // row the control's current item.
                        if (viewState.SelectedNodes.Count > 0)
                        {
                            object key = viewState.SelectedNodes[0];
                            var node = hasKeyField ? this.GetNodeByKeyValue(key) : GetNodeByContent(key);
                            if (node != null)
                            {
                                this.DataControl.CurrentItem = node.Content;
                            }
                        }
                    }

                    // Entries that match no node are ignored, so a stale state still restores
                    // whatever parts it can.
                    if (viewState.TopNode != null)
                    {
                        var node = hasKeyField ? this.GetNodeByKeyValue(viewState.TopNode) : GetNodeByContent(viewState.TopNode);

                        if (node != null)
                            this.TopRowIndex = node.RowHandle;
                    }

                }
                finally
                {
                    // Deferred through the dispatcher, the supplied state is replaced by a live
                    // snapshot only if ViewState still holds it, so a newer assignment made in the
                    // meantime is not overwritten.
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        if (this.ViewState == viewState)
                        {
                            this.ViewState = new ActiveTreeViewState(this);
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// After the base sets visible columns, rewrites every grid column's stored order so that
        /// visible columns keep their requested relative order.
        /// </summary>
        protected override void SetVisibleColumns(IList<ColumnBase> visibleColumns)
        {
            base.SetVisibleColumns(visibleColumns);

            var grid = this.DataControl as GridControl;
            if (grid != null)
            {
                // Columns are sorted by stored order when both have one (zero or more); otherwise
                // by their position in the Columns collection.
                List<ColumnBase> sortedColumns = new List<ColumnBase>(grid.Columns);
                sortedColumns.Sort((x, y) =>
                {
                    var xOrder = GridControlEx.GetColumnOrder(x);
                    var yOrder = GridControlEx.GetColumnOrder(y);
                    if (xOrder >= 0 && yOrder >= 0)
                    {
                        return xOrder.CompareTo(yOrder);
                    }

                    // Just compare the column indexes
                    var xIndex = grid.Columns.IndexOf(x);
                    var yIndex = grid.Columns.IndexOf(y);
                    return xIndex.CompareTo(yIndex);
                });

                // Walks the visible columns and moves any column found before the previous visible
                // one to just after it; for example sorted [A, B, C] with visible [C, A] gives
                // lastIndex 2 for C, then A at 0 is removed and inserted at 2, giving [B, C, A].
                if (visibleColumns.Count > 0)
                {
                    var lastIndex = sortedColumns.IndexOf(visibleColumns[0]);
                    for (int i = 1; i < visibleColumns.Count; ++i)
                    {
                        var currIndex = sortedColumns.IndexOf(visibleColumns[i]);
                        if (currIndex < lastIndex)
                        {
                            // The current column is placed before the last visible column,
                            // which is not supported by the DevExpress code, so ensure that
                            // the last column is always sorted before the current column.

                            sortedColumns.RemoveAt(currIndex);
                            sortedColumns.Insert(lastIndex, visibleColumns[i]);
                        }
                        else
                        {
                            lastIndex = currIndex;
                        }
                    }
                }

                // The resulting positions are written back as the new column orders, so B, C, A
                // above get 0, 1 and 2.
                for (int i = 0; i < sortedColumns.Count; ++i)
                {
                    GridControlEx.SetColumnOrder(sortedColumns[i], i);
                }
            }
        }

        /// <summary>
        /// Exposes the protected base UpdateRows to other code in the assembly.
        /// </summary>
        internal void UpdateRows()
        {
            base.UpdateRows();
        }

        private void TreeListViewEx_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only a left-button double-click that lands on a row activates; clicks on headers or
            // empty space fall through.
            if (e.ChangedButton == MouseButton.Left && e.HitInfo is TreeListViewHitInfo view && view.InRow)
            {
                var rowObj = this.DataControl.GetRow(view.RowHandle);
                if (rowObj != null)
                {
                    this.OnActivated(rowObj);
                }
            }
        }

        /// <summary>
        /// Expands every node matched by the collection and collapses all others; with useKeyField
        /// the items are key values, otherwise row content.
        /// </summary>
        private void SetExpandedNodes(ICollection collection, bool useKeyField)
        {

            this.updatingExpand = true;
            TreeListDataProviderEx provider = (TreeListDataProviderEx)this.DataProviderBase;
            try
            {
                // Set of wanted values used for the final collapse step; a null collection leaves
                // it empty, so every node is collapsed.
                HashSet<object> nodeKeys = new HashSet<object>();
                if (collection != null)
                {
                    foreach (var item in collection)
                    {
                        nodeKeys.Add(item);
                    }

                    // Maps each wanted value to whether its node has been found yet; duplicates
                    // collapse into one entry.
                    var nodes = new Dictionary<object, bool>();
                    foreach (var item in collection)
                    {
                        nodes[item] = false;
                    }

                    // Falls back to matching by content when no key field name is set, even if
                    // keys were requested.
                    var hasKeyField = useKeyField && !string.IsNullOrEmpty(this.KeyFieldName);

                    bool expanded;
                    bool allFound;
                    // Repeats passes while a pass expanded something and some values are still
                    // missing, because expanding a parent can make its children findable; for
                    // example with A and its unloaded child A1, a pass that finds and expands A
                    // but not A1 is followed by a pass that finds A1. The loop stops once all are
                    // found or a pass expands nothing new.
                    do
                    {
                        expanded = false;
                        allFound = true;

                        provider.Controller.BeginUpdateCore();
                        provider.Controller.SaveFocusState();
                        try
                        {
                            // Iterates over a copy because found entries are updated in the
                            // dictionary during the loop.
                            foreach (var kvp in nodes.ToArray())
                            {
                                if (!kvp.Value)
                                {
                                    var node = hasKeyField ? this.GetNodeByKeyValue(kvp.Key) : GetNodeByContent(kvp.Key);
                                    if (node != null)
                                    {
                                        nodes[kvp.Key] = true;
                                        if (node != null && !node.IsExpanded)
                                        {
                                            node.IsExpanded = true;
                                            // Expansion is counted only if the node reports
                                            // expanded afterwards, so a node that refuses to
                                            // expand does not keep the loop running.
                                            if (node.IsExpanded)
                                            {
                                                expanded = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        allFound = false;
                                    }
                                }
                            }
                        }
                        finally
                        {
                            provider.Controller.RestoreFocusState();
                            provider.Controller.EndUpdateCore();
                        }

                    } while (expanded && !allFound);
                }

                // Collapses anything not listed, including nodes that were expanded before this
                // call; the key descriptor matches how the values were given.
                this.CollapseNonExpanded(nodeKeys, useKeyField ? this.GetKeyDescriptor() : null);

            }
            finally
            {
                // As in SetViewState, the supplied collection is replaced by a live content-based
                // snapshot later, and only if it is still the bound value.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (this.ExpandedNodes == collection)
                    {
                        this.ExpandedNodes = new ExpandedNodesCollection(this, false);
                    }
                }));

                this.updatingExpand = false;
            }
        }

        /// <summary>
        /// Runs the recursive collapse inside one batched update.
        /// </summary>
        private void CollapseNonExpanded(HashSet<object> expandedNodes, PropertyDescriptor keyDescriptor)
        {
            TreeListDataProviderEx provider = (TreeListDataProviderEx)this.DataProviderBase;
            provider.Controller.BeginUpdateCore();
            try
            {
                this.CollapseNonExpanded(this.Nodes, expandedNodes, keyDescriptor);
            }
            finally
            {
                provider.Controller.EndUpdateCore();
            }
        }

        /// <summary>
        /// Visits every node, including those under collapsed parents, so stale expansion deep in
        /// the tree is also cleared.
        /// </summary>
        private void CollapseNonExpanded(TreeListNodeCollection nodes, HashSet<object> expandedNodes, PropertyDescriptor keyDescriptor)
        {
            foreach (TreeListNode node in nodes)
            {
                var value = keyDescriptor != null ? GetValue(node, keyDescriptor) : node.Content;
                if (!expandedNodes.Contains(value))
                {
                    node.IsExpanded = false;
                }
                this.CollapseNonExpanded(node.Nodes, expandedNodes, keyDescriptor);
            }
        }

        /// <summary>
        /// A user expand or collapse publishes fresh lazy snapshots to both bindable properties;
        /// both property callbacks ignore these types.
        /// </summary>
        private void View_NodeExpandedOrCollapsed(object sender, TreeListNodeEventArgs e)
        {
            if (!updatingExpand)
            {
                this.ExpandedNodes = new ExpandedNodesCollection(this, false);
                this.ViewState = new ActiveTreeViewState(this);
            }
        }

        /// <summary>
        /// Returns the descriptor for the key column, or null when no key field name is set, no
        /// data provider exists or no such column is found; callers then fall back to node content.
        /// </summary>
        PropertyDescriptor GetKeyDescriptor()
        {
            PropertyDescriptor keyDescriptor = null;            
            if (!string.IsNullOrEmpty(this.KeyFieldName) && this.DataProviderBase != null)
            {
                var ci = this.DataProviderBase.Columns[this.KeyFieldName];
                if (ci != null)
                    keyDescriptor = ci.PropertyDescriptor;
            }

            return keyDescriptor;
        }

        /// <summary>
        /// Reads a node's value through a descriptor; with a null descriptor it returns the row
        /// content itself.
        /// </summary>
        private static object GetValue(TreeListNode node, PropertyDescriptor descriptor)
        {
            // Unbound, display-text and search-display-text descriptors read from the tree node,
            // while all others read from the row content.
            object component = descriptor is TreeListUnboundPropertyDescriptor || descriptor is TreeListDisplayTextPropertyDescriptor || descriptor is TreeListSearchDisplayTextPropertyDescriptor ? node : node.Content;
            return descriptor == null ? component : descriptor.GetValue(component);
        }


        /// <summary>
        /// Gives IGridViewEx access to the view's otherwise protected data provider.
        /// </summary>
        DataProviderBase IGridViewEx.DataProviderBase => this.DataProviderBase;
    }
}
