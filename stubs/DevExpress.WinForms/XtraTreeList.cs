// Stand-in for DevExpress.XtraTreeList: a tree list of nodes holding one value per column. A plain stand-in:
// it keeps the nodes, columns, focus, selection and options callers set, and raises FocusedNodeChanged /
// SelectionChanged when callers change them; it paints nothing (its handler, painter and view info are empty).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList
{
	public enum HitInfoType { None, Empty, Cell, Button, StateImage, SelectImage, Column, ColumnEdge, ColumnPanel, RowIndicator, Row, RowIndent, HScrollBar, VScrollBar, SummaryFooter, RowFooter, BehindColumn, FixedLeftDiv, FixedRightDiv, Band, Caption, AutoFilterRow }
	public enum TreeListState { Regular, ColumnPressed, ColumnDragging, ColumnSizing, NodePressed, Editing, IncrementalSearch, Design, OuterDragging }
	public enum ShowButtonModeEnum { Default, ShowAlways, ShowForFocusedRow, ShowForFocusedCell, ShowOnlyInEditor }
	[Flags]
	public enum TreeNodeCellState { Dirty = 0, Focused = 1, Selected = 2, FocusedCell = 4, TreeFocused = 8, Even = 16, Odd = 32, FocusedAndTreeFocused = 9 }
	public enum RowIndentItem { None, Middle, One, Left, RightLeft, LeftLeft, Down, RightRight }

	public class TreeListOptionsView
	{
		public bool ShowIndicator { get; set; } = true;
		public bool ShowColumns { get; set; } = true;
		public bool ShowHorzLines { get; set; } = true;
		public bool ShowVertLines { get; set; } = true;
		public bool ShowRoot { get; set; } = true;
		public bool ShowButtons { get; set; } = true;
		public bool ShowPreview { get; set; }
		public bool ShowFocusedFrame { get; set; } = true;
		public bool ShowRowFooterSummary { get; set; }
		public bool ShowAutoFilterRow { get; set; }
		public bool EnableAppearanceEvenRow { get; set; }
		public bool EnableAppearanceOddRow { get; set; }
		public bool AutoWidth { get; set; } = true;
	}
	public class TreeListOptionsBehavior
	{
		public bool Editable { get; set; } = true;
		public bool ReadOnly { get; set; }
		public bool AllowExpandOnDblClick { get; set; } = true;
		public bool AllowIncrementalSearch { get; set; }
		public bool AutoChangeParent { get; set; } = true;
		public bool AutoPopulateColumns { get; set; } = true;
		public bool PopulateServiceColumns { get; set; }
		public bool ResizeNodes { get; set; } = true;
		public bool ShowToolTips { get; set; } = true;
	}
	public class TreeListOptionsSelection
	{
		public bool MultiSelect { get; set; }
		public bool EnableAppearanceFocusedCell { get; set; } = true;
		public bool EnableAppearanceFocusedRow { get; set; } = true;
		public bool InvertSelection { get; set; }
		public bool UseIndicatorForSelection { get; set; }
	}
	public class TreeListOptionsMenu
	{
		public bool EnableColumnMenu { get; set; } = true;
		public bool EnableFooterMenu { get; set; } = true;
	}
	public class TreeListOptionsCustomization
	{
		public bool AllowColumnMoving { get; set; } = true;
		public bool AllowColumnResizing { get; set; } = true;
		public bool AllowSort { get; set; } = true;
		public bool AllowFilter { get; set; } = true;
	}

	public class TreeListAppearanceCollection : BaseAppearanceCollection
	{
		public AppearanceObject Row { get { return Get("Row"); } }
		public AppearanceObject EvenRow { get { return Get("EvenRow"); } }
		public AppearanceObject OddRow { get { return Get("OddRow"); } }
		public AppearanceObject FocusedRow { get { return Get("FocusedRow"); } }
		public AppearanceObject FocusedCell { get { return Get("FocusedCell"); } }
		public AppearanceObject SelectedRow { get { return Get("SelectedRow"); } }
		public AppearanceObject HideSelectionRow { get { return Get("HideSelectionRow"); } }
		public AppearanceObject HeaderPanel { get { return Get("HeaderPanel"); } }
		public AppearanceObject HorzLine { get { return Get("HorzLine"); } }
		public AppearanceObject VertLine { get { return Get("VertLine"); } }
		public AppearanceObject FixedLine { get { return Get("FixedLine"); } }
		public AppearanceObject TreeLine { get { return Get("TreeLine"); } }
		public AppearanceObject Empty { get { return Get("Empty"); } }
		public AppearanceObject Preview { get { return Get("Preview"); } }
		public AppearanceObject GroupButton { get { return Get("GroupButton"); } }
		public AppearanceObject FooterPanel { get { return Get("FooterPanel"); } }
	}

	public class FocusedNodeChangedEventArgs : EventArgs
	{
		public FocusedNodeChangedEventArgs(TreeListNode oldNode, TreeListNode node) { OldNode = oldNode; Node = node; }
		public TreeListNode OldNode { get; private set; }
		public TreeListNode Node { get; private set; }
	}
	public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);

	public class NodeEventArgs : EventArgs
	{
		public NodeEventArgs(TreeListNode node) { Node = node; }
		public TreeListNode Node { get; private set; }
	}
	public delegate void NodeEventHandler(object sender, NodeEventArgs e);

	public class BeforeExpandEventArgs : NodeEventArgs
	{
		public BeforeExpandEventArgs(TreeListNode node) : base(node) { CanExpand = true; }
		public bool CanExpand { get; set; }
	}
	public delegate void BeforeExpandEventHandler(object sender, BeforeExpandEventArgs e);

	public class CustomDrawNodeCellEventArgs : EventArgs
	{
		public CustomDrawNodeCellEventArgs(DevExpress.Utils.Drawing.GraphicsCache cache, Rectangle bounds, AppearanceObject appearance, TreeListNode node, TreeListColumn column, object cellValue, string cellText) { Cache = cache; Bounds = bounds; Appearance = appearance; Node = node; Column = column; CellValue = cellValue; CellText = cellText; }
		public DevExpress.Utils.Drawing.GraphicsCache Cache { get; private set; }
		public Graphics Graphics { get { return Cache.Graphics; } }
		public Rectangle Bounds { get; private set; }
		public AppearanceObject Appearance { get; private set; }
		public TreeListNode Node { get; private set; }
		public TreeListColumn Column { get; private set; }
		public object CellValue { get; private set; }
		public string CellText { get; set; }
		public object EditViewInfo { get; set; }
		public bool Handled { get; set; }
	}
	public delegate void CustomDrawNodeCellEventHandler(object sender, CustomDrawNodeCellEventArgs e);

	public class GetStateImageEventArgs : NodeEventArgs
	{
		public GetStateImageEventArgs(TreeListNode node, int imageIndex) : base(node) { NodeImageIndex = imageIndex; }
		public int NodeImageIndex { get; set; }
	}
	public delegate void GetStateImageEventHandler(object sender, GetStateImageEventArgs e);

	public class GetSelectImageEventArgs : GetStateImageEventArgs
	{
		public GetSelectImageEventArgs(TreeListNode node, int imageIndex, bool focusedNode) : base(node, imageIndex) { FocusedNode = focusedNode; }
		public bool FocusedNode { get; private set; }
	}
	public delegate void GetSelectImageEventHandler(object sender, GetSelectImageEventArgs e);

	public class CompareNodeValuesEventArgs : EventArgs
	{
		public CompareNodeValuesEventArgs(TreeListNode node1, TreeListNode node2, object nodeValue1, object nodeValue2, TreeListColumn column, SortOrder sortOrder) { Node1 = node1; Node2 = node2; NodeValue1 = nodeValue1; NodeValue2 = nodeValue2; Column = column; SortOrder = sortOrder; }
		public TreeListNode Node1 { get; private set; }
		public TreeListNode Node2 { get; private set; }
		public object NodeValue1 { get; private set; }
		public object NodeValue2 { get; private set; }
		public TreeListColumn Column { get; private set; }
		public SortOrder SortOrder { get; private set; }
		public int Result { get; set; }
	}
	public delegate void CompareNodeValuesEventHandler(object sender, CompareNodeValuesEventArgs e);

	public class CalcNodeHeightEventArgs : NodeEventArgs
	{
		public CalcNodeHeightEventArgs(TreeListNode node, int nodeHeight) : base(node) { NodeHeight = nodeHeight; }
		public int NodeHeight { get; set; }
	}
	public delegate void CalcNodeHeightEventHandler(object sender, CalcNodeHeightEventArgs e);





	public class CustomDrawEmptyAreaEventArgs : EventArgs
	{
		public CustomDrawEmptyAreaEventArgs(DevExpress.Utils.Drawing.GraphicsCache cache, Rectangle bounds, AppearanceObject appearance) { Cache = cache; Bounds = bounds; Appearance = appearance; }
		public DevExpress.Utils.Drawing.GraphicsCache Cache { get; private set; }
		public Graphics Graphics { get { return Cache.Graphics; } }
		public Rectangle Bounds { get; private set; }
		public AppearanceObject Appearance { get; private set; }
		public bool Handled { get; set; }
	}
	public delegate void CustomDrawEmptyAreaEventHandler(object sender, CustomDrawEmptyAreaEventArgs e);

	public class TreeListHitInfo
	{
		public TreeListHitInfo() { HitInfoType = HitInfoType.None; }
		public HitInfoType HitInfoType { get; set; }
		public TreeListNode Node { get; set; }
		public TreeListColumn Column { get; set; }
		public Point MousePoint { get; set; }
		public Rectangle Bounds { get; set; }
		public bool InRow { get { return Node != null; } }
		public bool InRowCell { get { return HitInfoType == HitInfoType.Cell; } }
		public bool InColumn { get { return HitInfoType == HitInfoType.Column; } }
		public bool InColumnPanel { get { return HitInfoType == HitInfoType.Column || HitInfoType == HitInfoType.ColumnPanel || HitInfoType == HitInfoType.ColumnEdge; } }
	}

	/// <summary>The selected nodes of a tree list.</summary>
	public class TreeListMultiSelection : IEnumerable
	{
		readonly TreeList owner;
		readonly List<TreeListNode> nodes = new List<TreeListNode>();
		internal TreeListMultiSelection(TreeList owner) { this.owner = owner; }
		public int Count { get { return nodes.Count; } }
		public TreeListNode this[int index] { get { return nodes[index]; } }
		public bool Contains(TreeListNode node) { return nodes.Contains(node); }
		public void Add(TreeListNode node) { if (node != null && !nodes.Contains(node)) { nodes.Add(node); owner.RaiseSelectionChanged(); } }
		public void Add(IEnumerable<TreeListNode> list) { foreach (TreeListNode n in list) if (n != null && !nodes.Contains(n)) nodes.Add(n); owner.RaiseSelectionChanged(); }
		public void Remove(TreeListNode node) { if (nodes.Remove(node)) owner.RaiseSelectionChanged(); }
		public void Set(TreeListNode node) { nodes.Clear(); if (node != null) nodes.Add(node); owner.RaiseSelectionChanged(); }
		public void Set(IEnumerable nodesToSet) { nodes.Clear(); foreach (object n in nodesToSet) if (n is TreeListNode) nodes.Add((TreeListNode)n); owner.RaiseSelectionChanged(); }
		public void Clear() { if (nodes.Count == 0) return; nodes.Clear(); owner.RaiseSelectionChanged(); }
		public IEnumerator GetEnumerator() { return nodes.GetEnumerator(); }
	}

	public class StyleFormatConditionCollection : Collection<DevExpress.XtraTreeList.StyleFormatConditions.StyleFormatCondition>
	{
		public void AddRange(DevExpress.XtraTreeList.StyleFormatConditions.StyleFormatCondition[] conditions) { foreach (var c in conditions) Add(c); }
	}

	/// <summary>The tree list: nodes with one value per column.</summary>
	public class TreeList : Control, ISupportInitialize
	{
		readonly TreeListColumnCollection columns;
		readonly TreeListNodes nodes;
		readonly TreeListMultiSelection selection;
		readonly UserLookAndFeel lookAndFeel;
		TreeListNode focusedNode;
		TreeListColumn focusedColumn;
		int nextId;
		int sortLock;
		public TreeList()
		{
			columns = new TreeListColumnCollection(this);
			nodes = new TreeListNodes(this, null);
			selection = new TreeListMultiSelection(this);
			lookAndFeel = new UserLookAndFeel(this);
		}
		public TreeListColumnCollection Columns { get { return columns; } }
		public TreeListNodes Nodes { get { return nodes; } }
		public TreeListMultiSelection Selection { get { return selection; } }
		public UserLookAndFeel LookAndFeel { get { return lookAndFeel; } }
		public UserLookAndFeel ActiveLookAndFeel { get { return lookAndFeel; } }
		public TreeListOptionsView OptionsView { get; } = new TreeListOptionsView();
		public TreeListOptionsBehavior OptionsBehavior { get; } = new TreeListOptionsBehavior();
		public TreeListOptionsSelection OptionsSelection { get; } = new TreeListOptionsSelection();
		public TreeListOptionsMenu OptionsMenu { get; } = new TreeListOptionsMenu();
		public TreeListOptionsCustomization OptionsCustomization { get; } = new TreeListOptionsCustomization();
		public TreeListAppearanceCollection Appearance { get; } = new TreeListAppearanceCollection();
		public TreeListAppearanceCollection PaintAppearance { get { return Appearance; } }
		public StyleFormatConditionCollection FormatConditions { get; } = new StyleFormatConditionCollection();
		public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();
		public ToolTipController ToolTipController { get; set; }
		public object StateImageList { get; set; }
		public object SelectImageList { get; set; }
		/// <summary>
		/// Never read in this stub, so nodes come only from AppendNode. DevExpress builds the nodes
		/// from the bound data.
		/// </summary>
		public object DataSource { get; set; }
		public string KeyFieldName { get; set; } = "ID";
		public object RootValue { get; set; } = 0;
		public string PreviewFieldName { get; set; }
		public int TreeLevelWidth { get; set; } = 18;
		public int FixedLineWidth { get; set; } = 2;
		public int RowHeight { get; set; } = -1;
		public int LeftCoord { get; set; }
		public int TopVisibleNodeIndex { get; set; }
		public bool HorzScrollVisibility { get; set; }
		public ShowButtonModeEnum ShowButtonMode { get; set; }
		/// <summary>
		/// Always Regular in this stub. In DevExpress it reports the current state, such as Editing
		/// while an in-place editor is open.
		/// </summary>
		public TreeListState State { get { return TreeListState.Regular; } }
		public int SortedColumnCount { get { int n = 0; foreach (TreeListColumn c in columns) if (c.SortOrder != SortOrder.None) n++; return n; } }
		public ReadOnlyCollection<TreeListColumn> VisibleColumns
		{
			get
			{
				List<TreeListColumn> list = new List<TreeListColumn>();
				foreach (TreeListColumn c in columns) if (c.Visible) list.Add(c);
				list.Sort(delegate(TreeListColumn a, TreeListColumn b) { return a.VisibleIndex.CompareTo(b.VisibleIndex); });
				return list.AsReadOnly();
			}
		}
		public event FocusedNodeChangedEventHandler FocusedNodeChanged;
		public event EventHandler SelectionChanged;
		public event CustomDrawNodeCellEventHandler CustomDrawNodeCell;
		public event CustomDrawEmptyAreaEventHandler CustomDrawEmptyArea;
		/// <summary>Paints the empty tree: CustomDrawEmptyArea draws it when handled, else it is filled with the Empty appearance.</summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (RowCount != 0) return;
			using (DevExpress.Utils.Drawing.GraphicsCache cache = new DevExpress.Utils.Drawing.GraphicsCache(e.Graphics))
			{
				CustomDrawEmptyAreaEventArgs args = new CustomDrawEmptyAreaEventArgs(cache, ClientRectangle, new AppearanceObject(Appearance.Empty));
				if (CustomDrawEmptyArea != null) CustomDrawEmptyArea(this, args);
				if (!args.Handled) args.Appearance.FillRectangle(cache, ClientRectangle);
			}
		}
		/// <summary>The number of rows shown (visible nodes under expanded parents).</summary>
		public int RowCount { get { int n = 0; VisitVisible(nodes, delegate(TreeListNode node) { n++; }); return n; } }
		public event GetStateImageEventHandler GetStateImage;
		public event GetSelectImageEventHandler GetSelectImage;
		public event CompareNodeValuesEventHandler CompareNodeValues;
		public event CalcNodeHeightEventHandler CalcNodeHeight;
		public event BeforeExpandEventHandler BeforeExpand;
		public event EventHandler ShownEditor;
		public event CancelEventHandler ShowingEditor;
		public event EventHandler CellValueChanged;
		internal void RaiseSelectionChanged() { if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty); }
		internal int NewId() { return nextId++; }
		internal bool RaiseBeforeExpand(TreeListNode node) { BeforeExpandEventArgs e = new BeforeExpandEventArgs(node); if (BeforeExpand != null) BeforeExpand(this, e); return e.CanExpand; }
		public TreeListNode FocusedNode
		{
			get { return focusedNode; }
			set
			{
				if (focusedNode == value) return;
				TreeListNode old = focusedNode;
				focusedNode = value;
				if (FocusedNodeChanged != null) FocusedNodeChanged(this, new FocusedNodeChangedEventArgs(old, value));
			}
		}
		public TreeListColumn FocusedColumn { get { return focusedColumn; } set { focusedColumn = value; } }
		public int FocusedRowVisibleIndex { get { return focusedNode == null ? -1 : GetVisibleIndexByNode(focusedNode); } }
		public int FocusedColumnVisibleIndex { get { return focusedColumn == null ? -1 : focusedColumn.VisibleIndex; } }
		/// <summary>Adds a node under parentNode (the root when null) with one value per column.</summary>
		public TreeListNode AppendNode(object nodeData, TreeListNode parentNode)
		{
			TreeListNodes owner = parentNode == null ? nodes : parentNode.Nodes;
			TreeListNode node = CreateNode(NewId(), owner, nodeData);
			owner.AddNode(node);
			return node;
		}
		public TreeListNode AppendNode(object nodeData, TreeListNode parentNode, object tag) { TreeListNode n = AppendNode(nodeData, parentNode); n.Tag = tag; return n; }
		public TreeListNode AppendNode(object nodeData, int parentNodeId) { return AppendNode(nodeData, FindNodeByID(parentNodeId)); }
		protected virtual TreeListNode CreateNode(int nodeID, TreeListNodes owner, object tag) { return new TreeListNode(nodeID, owner) { DataArray = tag as object[] }; }
		public void ClearNodes() { nodes.Clear(); selection.Clear(); FocusedNode = null; }
		public TreeListNode FindNodeByID(int id)
		{
			TreeListNode found = null;
			NodesIterator.DoOperation(delegate(TreeListNode n) { if (found == null && n.Id == id) found = n; });
			return found;
		}
		public TreeListNodesIterator NodesIterator { get { return new TreeListNodesIterator(this); } }
		public object GetDataRecordByNode(TreeListNode node) { return node == null ? null : node.Tag; }
		public int GetVisibleIndexByNode(TreeListNode node)
		{
			int i = 0, found = -1;
			VisitVisible(nodes, delegate(TreeListNode n) { if (n == node) found = i; i++; });
			return found;
		}
		static void VisitVisible(TreeListNodes list, Action<TreeListNode> action)
		{
			foreach (TreeListNode n in list)
			{
				if (!n.Visible) continue;
				action(n);
				if (n.Expanded) VisitVisible(n.Nodes, action);
			}
		}
		public bool IsRootNode(TreeListNode node) { return node != null && node.ParentNode == null; }
		/// <summary>
		/// Fills in only MousePoint and leaves HitInfoType at None. DevExpress finds the node,
		/// column and element under the point.
		/// </summary>
		public TreeListHitInfo CalcHitInfo(Point pt) { return new TreeListHitInfo { MousePoint = pt }; }
		public void BeginUnboundLoad() { BeginUpdate(); }
		public void EndUnboundLoad() { EndUpdate(); }
		/// <summary>
		/// Locks nothing in this stub, so changes made between the two calls are not held back.
		/// DevExpress suspends repainting until the matching EndUpdate.
		/// </summary>
		public void BeginUpdate() { }
		public void EndUpdate() { Invalidate(); }
		public void BeginSort() { sortLock++; }
		/// <summary>
		/// Sorting happens only when the outermost EndSort is reached. DevExpress also re-sorts
		/// when a column's SortOrder changes.
		/// </summary>
		public void EndSort() { if (sortLock > 0 && --sortLock == 0) SortNodes(nodes); }
		/// <summary>Sorts each level by the sorted columns (CompareNodeValues decides when handled).</summary>
		void SortNodes(TreeListNodes list)
		{
			List<TreeListColumn> sorted = new List<TreeListColumn>();
			foreach (TreeListColumn c in columns) if (c.SortOrder != SortOrder.None) sorted.Add(c);
			sorted.Sort(delegate(TreeListColumn a, TreeListColumn b) { return a.SortIndex.CompareTo(b.SortIndex); });
			if (sorted.Count == 0) return;
			list.Sort(delegate(TreeListNode a, TreeListNode b)
			{
				foreach (TreeListColumn c in sorted)
				{
					object v1 = a.GetValue(c), v2 = b.GetValue(c);
					int r;
					if (CompareNodeValues != null)
					{
						CompareNodeValuesEventArgs e = new CompareNodeValuesEventArgs(a, b, v1, v2, c, c.SortOrder);
						e.Result = Comparer.Default.Compare(v1, v2);
						CompareNodeValues(this, e);
						r = e.Result;
					}
					else r = Comparer.Default.Compare(v1, v2);
					if (c.SortOrder == SortOrder.Descending) r = -r;
					if (r != 0) return r;
				}
				return 0;
			});
			foreach (TreeListNode n in list) SortNodes(n.Nodes);
		}
		public void ClearSorting() { foreach (TreeListColumn c in columns) c.SortOrder = SortOrder.None; }
		public void ExpandAll() { NodesIterator.DoOperation(delegate(TreeListNode n) { n.Expanded = true; }); }
		public void CollapseAll() { NodesIterator.DoOperation(delegate(TreeListNode n) { n.Expanded = false; }); }
		public void SelectAll() { List<TreeListNode> all = new List<TreeListNode>(); NodesIterator.DoOperation(delegate(TreeListNode n) { all.Add(n); }); selection.Set(all); }
		/// <summary>
		/// Does nothing in this stub. DevExpress widens or narrows the columns to fit their
		/// contents.
		/// </summary>
		public void BestFitColumns() { }
		/// <summary>
		/// Does nothing in this stub. DevExpress saves the open editor's value to the focused cell.
		/// </summary>
		public void PostEditor() { }
		/// <summary>
		/// Does nothing in this stub. DevExpress closes the open in-place editor.
		/// </summary>
		public void CloseEditor() { }
		/// <summary>
		/// Does nothing in this stub, so ShowingEditor and ShownEditor are never raised. DevExpress
		/// opens an editor in the focused cell.
		/// </summary>
		public void ShowEditor() { }
		/// <summary>
		/// Does nothing in this stub. DevExpress reloads the nodes from DataSource.
		/// </summary>
		public void RefreshDataSource() { }
		public void ForceInitialize() { }
		public void LayoutChanged() { Invalidate(); }
		public void InvalidateNode(TreeListNode node) { Invalidate(); }
		public void RefreshNode(TreeListNode node) { Invalidate(); }
		/// <summary>
		/// Does nothing in this stub. DevExpress opens the column customization form.
		/// </summary>
		public void ColumnsCustomization() { }
		public void DestroyCustomization() { }
		public void BeginInit() { }
		public void EndInit() { }
		/// <summary>
		/// Always reports no error in this stub. DevExpress returns any error set for that cell.
		/// </summary>
		public void GetColumnErrorInfo(TreeListColumn column, TreeListNode node, out string errorText, out DevExpress.XtraEditors.DXErrorProvider.ErrorType errorType) { errorText = null; errorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.None; }
		protected virtual DevExpress.XtraTreeList.ViewInfo.TreeListViewInfo CreateViewInfo() { return new DevExpress.XtraTreeList.ViewInfo.TreeListViewInfo(this); }
		protected virtual DevExpress.XtraTreeList.Painter.TreeListPainter CreatePainter() { return new DevExpress.XtraTreeList.Painter.TreeListPainter(); }
	}

	public delegate void TreeListOperationDelegate(TreeListNode node);

	/// <summary>Walks the nodes of a tree list depth-first.</summary>
	public class TreeListNodesIterator
	{
		readonly TreeList treeList;
		public TreeListNodesIterator(TreeList treeList) { this.treeList = treeList; }
		public void DoOperation(Action<TreeListNode> operation) { Walk(treeList.Nodes, operation, false); }
		public void DoOperation(DevExpress.XtraTreeList.Nodes.Operations.TreeListOperation operation) { Walk(treeList.Nodes, operation.Execute, false); }
		static void Walk(TreeListNodes nodes, Action<TreeListNode> operation, bool visibleOnly)
		{
			foreach (TreeListNode n in nodes.ToArray())
			{
				if (visibleOnly && !n.Visible) continue;
				operation(n);
				if (!visibleOnly || n.Expanded) Walk(n.Nodes, operation, visibleOnly);
			}
		}
		/// <summary>The next node shown after this one (its first child when expanded, else the next sibling up the tree).</summary>
		public static TreeListNode GetNextVisible(TreeListNode node)
		{
			if (node == null) return null;
			if (node.Expanded)
				foreach (TreeListNode c in node.Nodes) if (c.Visible) return c;
			for (TreeListNode n = node; n != null; n = n.ParentNode)
			{
				TreeListNodes siblings = n.Owner;
				for (int i = siblings.IndexOf(n) + 1; i < siblings.Count; i++)
					if (siblings[i].Visible) return siblings[i];
			}
			return null;
		}
	}
}

namespace DevExpress.XtraTreeList.Nodes
{
	using DevExpress.XtraTreeList;

	/// <summary>The child nodes of a node (or the root nodes of a tree list).</summary>
	public class TreeListNodes : IEnumerable
	{
		readonly List<TreeListNode> list = new List<TreeListNode>();
		public TreeListNodes(TreeList treeList, TreeListNode parentNode) { TreeList = treeList; ParentNode = parentNode; }
		public TreeList TreeList { get; private set; }
		public TreeListNode ParentNode { get; private set; }
		public int Count { get { return list.Count; } }
		public TreeListNode this[int index] { get { return list[index]; } }
		public TreeListNode FirstNode { get { return list.Count > 0 ? list[0] : null; } }
		public TreeListNode LastNode { get { return list.Count > 0 ? list[list.Count - 1] : null; } }
		public int IndexOf(TreeListNode node) { return list.IndexOf(node); }
		public bool Contains(TreeListNode node) { return list.Contains(node); }
		public TreeListNode Add(object nodeData) { return TreeList.AppendNode(nodeData, ParentNode); }
		internal void AddNode(TreeListNode node) { list.Add(node); }
		public void Remove(TreeListNode node) { list.Remove(node); }
		public void Clear() { list.Clear(); }
		internal void Sort(Comparison<TreeListNode> comparison) { list.Sort(comparison); }
		public TreeListNode[] ToArray() { return list.ToArray(); }
		public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
	}

	public class TreeListNode
	{
		readonly TreeListNodes nodes;
		readonly Dictionary<object, object> values = new Dictionary<object, object>();
		bool expanded;
		public TreeListNode(int id, TreeListNodes owner)
		{
			Id = id;
			Owner = owner;
			nodes = new TreeListNodes(owner == null ? null : owner.TreeList, this);
			Visible = true;
		}
		public int Id { get; private set; }
		public TreeListNodes Owner { get; private set; }
		public TreeListNodes Nodes { get { return nodes; } }
		public TreeList TreeList { get { return Owner == null ? null : Owner.TreeList; } }
		public TreeListNode ParentNode { get { return Owner == null ? null : Owner.ParentNode; } }
		public TreeListNode RootNode { get { TreeListNode n = this; while (n.ParentNode != null) n = n.ParentNode; return n; } }
		public int Level { get { int l = 0; for (TreeListNode p = ParentNode; p != null; p = p.ParentNode) l++; return l; } }
		public bool HasChildren { get { return nodes.Count > 0 || HasChildrenOverride; } set { HasChildrenOverride = value; } }
		bool HasChildrenOverride;
		public object Tag { get; set; }
		internal object[] DataArray;
		public bool Visible { get; set; }
		public bool Checked { get; set; }
		public CheckState CheckState { get; set; }
		public int ImageIndex { get; set; } = -1;
		public int SelectImageIndex { get; set; } = -1;
		public bool Selected
		{
			get { return TreeList != null && TreeList.Selection.Contains(this); }
			set { if (TreeList == null) return; if (value) TreeList.Selection.Add(this); else TreeList.Selection.Remove(this); }
		}
		public bool Focused { get { return TreeList != null && TreeList.FocusedNode == this; } }
		public bool Expanded
		{
			get { return expanded; }
			set
			{
				if (expanded == value || TreeList == null) { expanded = value; return; }
				if (value && !TreeList.RaiseBeforeExpand(this)) return;
				expanded = value;
			}
		}
		public int Index { get { return Owner == null ? -1 : Owner.IndexOf(this); } }
		public TreeListNode FirstNode { get { return nodes.FirstNode; } }
		public TreeListNode LastNode { get { return nodes.LastNode; } }
		public object this[object columnId] { get { return GetValue(columnId); } set { SetValue(columnId, value); } }
		/// <summary>The value of a column (TreeListColumn, its index or field name).</summary>
		public virtual object GetValue(object columnId)
		{
			TreeListColumn column = ResolveColumn(columnId);
			object v;
			if (column != null && values.TryGetValue(column, out v)) return v;
			if (columnId != null && values.TryGetValue(columnId, out v)) return v;
			if (column != null && DataArray != null && column.AbsoluteIndex >= 0 && column.AbsoluteIndex < DataArray.Length) return DataArray[column.AbsoluteIndex];
			return null;
		}
		public virtual void SetValue(object columnId, object value)
		{
			TreeListColumn column = ResolveColumn(columnId);
			values[(object)column ?? columnId] = value;
		}
		TreeListColumn ResolveColumn(object columnId)
		{
			TreeListColumn c = columnId as TreeListColumn;
			if (c != null || TreeList == null) return c;
			if (columnId is int) { int i = (int)columnId; return i >= 0 && i < TreeList.Columns.Count ? TreeList.Columns[i] : null; }
			string s = columnId as string;
			return s == null ? null : TreeList.Columns.ColumnByFieldName(s);
		}
		public virtual string GetDisplayText(object columnId)
		{
			TreeListColumn column = ResolveColumn(columnId);
			object v = GetValue(columnId);
			if (column != null && column.ColumnEdit != null) return column.ColumnEdit.GetDisplayText(v);
			return column != null ? column.Format.GetDisplayText(v) : Convert.ToString(v);
		}
		public void ExpandAll() { Expanded = true; foreach (TreeListNode n in nodes) n.ExpandAll(); }
		public void Collapse() { Expanded = false; }
		public void Expand() { Expanded = true; }
	}
}

namespace DevExpress.XtraTreeList.Nodes.Operations
{
	using DevExpress.XtraTreeList.Nodes;
	public abstract class TreeListOperation
	{
		public abstract void Execute(TreeListNode node);
	}
}

namespace DevExpress.XtraTreeList.Columns
{
	using DevExpress.XtraTreeList;

	public enum FixedStyle { None, Left, Right }

	public class TreeListOptionsColumn
	{
		public bool AllowEdit { get; set; } = true;
		public bool ReadOnly { get; set; }
		public bool AllowFocus { get; set; } = true;
		public bool AllowIncrementalSearch { get; set; } = true;
		public bool AllowMove { get; set; } = true;
		public bool AllowSize { get; set; } = true;
		public bool AllowSort { get; set; } = true;
		public bool AllowMerge { get; set; } = true;
		public bool AllowShowHide { get; set; } = true;
		public bool AllowMoveToCustomizationForm { get; set; } = true;
		public bool FixedWidth { get; set; }
		public bool ShowCaption { get; set; } = true;
		public bool ShowInCustomizationForm { get; set; } = true;
	}

	public class TreeListOptionsColumnFilter
	{
		public bool AllowFilter { get; set; } = true;
		public bool AllowAutoFilter { get; set; } = true;
		public DevExpress.XtraGrid.Columns.AutoFilterCondition AutoFilterCondition { get; set; }
	}

	public class TreeListColumn : Component
	{
		internal TreeList OwnerTree;
		bool visible;
		int visibleIndex = -1;
		public TreeListColumn() { Width = 75; MinWidth = 20; }
		public string Name { get; set; }
		public string Caption { get; set; } = "";
		public string FieldName { get; set; } = "";
		public bool Visible
		{
			get { return visible; }
			set { if (visible == value) return; visible = value; if (value && visibleIndex < 0 && OwnerTree != null) visibleIndex = OwnerTree.VisibleColumns.Count; if (!value) visibleIndex = -1; }
		}
		public int VisibleIndex { get { return visibleIndex; } set { visibleIndex = value; visible = value >= 0; } }
		public int Width { get; set; }
		public int MinWidth { get; set; }
		public int MaxWidth { get; set; }
		public int ImageIndex { get; set; } = -1;
		public StringAlignment ImageAlignment { get; set; }
		/// <summary>
		/// Setting this does not re-sort the nodes here; only TreeList.EndSort does. DevExpress
		/// sorts when it changes.
		/// </summary>
		public SortOrder SortOrder { get; set; }
		public int SortIndex { get; set; } = -1;
		public DevExpress.XtraGrid.ColumnSortMode SortMode { get; set; }
		public DevExpress.XtraGrid.ColumnFilterMode FilterMode { get; set; }
		public FixedStyle Fixed { get; set; }
		public RepositoryItem ColumnEdit { get; set; }
		public FormatInfo Format { get; } = new FormatInfo();
		public FormatInfo DisplayFormat { get { return Format; } }
		public UnboundColumnType UnboundType { get; set; }
		public AppearanceObjectEx AppearanceCell { get; } = new AppearanceObjectEx();
		public AppearanceObjectEx AppearanceHeader { get; } = new AppearanceObjectEx();
		public TreeListOptionsColumn OptionsColumn { get; } = new TreeListOptionsColumn();
		public TreeListOptionsColumnFilter OptionsFilter { get; } = new TreeListOptionsColumnFilter();
		public DevExpress.XtraGrid.Columns.ColumnFilterInfo FilterInfo { get; set; } = DevExpress.XtraGrid.Columns.ColumnFilterInfo.Empty;
		public object Tag { get; set; }
		public string ToolTip { get; set; }
		public bool AllowIncrementalSearch { get { return OptionsColumn.AllowIncrementalSearch; } set { OptionsColumn.AllowIncrementalSearch = value; } }
		public TreeList TreeList { get { return OwnerTree; } }
		public int AbsoluteIndex { get { return OwnerTree == null ? -1 : OwnerTree.Columns.IndexOf(this); } }
		public string GetCaption() { return string.IsNullOrEmpty(Caption) ? FieldName : Caption; }
		/// <summary>
		/// Does nothing in this stub. DevExpress resizes the column to fit its contents.
		/// </summary>
		public void BestFit() { }
		public override string ToString() { return GetCaption(); }
	}

	public class TreeListColumnCollection : Collection<TreeListColumn>
	{
		readonly TreeList owner;
		public TreeListColumnCollection(TreeList owner) { this.owner = owner; }
		public void AddRange(TreeListColumn[] columns) { foreach (TreeListColumn c in columns) Add(c); }
		public TreeListColumn AddField(string fieldName) { TreeListColumn c = new TreeListColumn { FieldName = fieldName }; Add(c); return c; }
		public TreeListColumn AddVisible(string fieldName) { TreeListColumn c = AddField(fieldName); c.Visible = true; return c; }
		public TreeListColumn this[string fieldName] { get { return ColumnByFieldName(fieldName); } }
		public TreeListColumn ColumnByFieldName(string fieldName)
		{
			foreach (TreeListColumn c in this)
				if (c.FieldName == fieldName)
					return c;
			return null;
		}
		public TreeListColumn ColumnByName(string name)
		{
			foreach (TreeListColumn c in this)
				if (c.Name == name)
					return c;
			return null;
		}
		protected override void InsertItem(int index, TreeListColumn item) { base.InsertItem(index, item); item.OwnerTree = owner; }
	}
}

namespace DevExpress.XtraTreeList.StyleFormatConditions
{
	public class StyleFormatCondition
	{
		public StyleFormatCondition() { }
		public StyleFormatCondition(DevExpress.XtraGrid.FormatConditionEnum condition, DevExpress.XtraTreeList.Columns.TreeListColumn column, object tag, object value1) { Condition = condition; Column = column; Tag = tag; Value1 = value1; }
		public AppearanceObjectEx Appearance { get; } = new AppearanceObjectEx();
		public DevExpress.XtraGrid.FormatConditionEnum Condition { get; set; }
		public DevExpress.XtraTreeList.Columns.TreeListColumn Column { get; set; }
		public object Value1 { get; set; }
		public object Value2 { get; set; }
		public bool ApplyToRow { get; set; }
		public string Expression { get; set; }
		public object Tag { get; set; }
	}
}

namespace DevExpress.XtraTreeList.ViewInfo
{
	using DevExpress.XtraEditors.ViewInfo;
	using DevExpress.XtraTreeList.Columns;
	using DevExpress.XtraTreeList.Nodes;
	using DevExpress.Utils.Drawing.Animation;

	public class IndentInfo
	{
		public Rectangle Bounds { get; set; }
		public ArrayList IndentItems { get; } = new ArrayList();
	}
	public class IndicatorInfo
	{
		public Rectangle Bounds { get; set; }
	}
	public class LineInfo
	{
		public LineInfo(Rectangle bounds, AppearanceObject appearance) { Bounds = bounds; Appearance = appearance; }
		public LineInfo(int x, int y, int width, int height, AppearanceObject appearance) : this(new Rectangle(x, y, width, height), appearance) { }
		public Rectangle Bounds { get; private set; }
		public AppearanceObject Appearance { get; private set; }
	}
	public class RowFooterInfo
	{
		public int Level { get; set; }
		public IndentInfo IndentInfo { get; } = new IndentInfo();
		public ArrayList FloatLines { get; } = new ArrayList();
	}
	public class ColumnInfo
	{
		public enum ColumnInfoType { Column, BehindColumn, EmptyColumn }
		public ColumnInfo(TreeListColumn column) { Column = column; Type = ColumnInfoType.Column; }
		public TreeListColumn Column { get; private set; }
		public ColumnInfoType Type { get; set; }
		public Rectangle Bounds { get; set; }
	}
	public class ColumnsInfo
	{
		public ArrayList Columns { get; } = new ArrayList();
	}
	public class RowInfo
	{
		public RowInfo(TreeListNode node) { Node = node; }
		public TreeListNode Node { get; private set; }
		public Rectangle Bounds { get; set; }
		public Rectangle DataBounds { get; set; }
		public int VisibleIndex { get; set; }
		public int Level { get { return Node == null ? 0 : Node.Level; } }
		public bool FillImagesBackground { get; set; }
		public ArrayList Cells { get; } = new ArrayList();
		public ArrayList Lines { get; } = new ArrayList();
		public IndentInfo IndentInfo { get; } = new IndentInfo();
		public IndicatorInfo IndicatorInfo { get; } = new IndicatorInfo();
		public RowFooterInfo LastFooter { get; set; }
		public void SetHeight(int height) { Bounds = new Rectangle(Bounds.X, Bounds.Y, Bounds.Width, height); }
	}
	public class RowsInfo
	{
		public ArrayList Rows { get; } = new ArrayList();
	}
	public class CellInfo
	{
		public CellInfo(ColumnInfo columnInfo, RowInfo rowInfo) { ColumnInfo = columnInfo; RowInfo = rowInfo; Bounds = columnInfo.Bounds; }
		public ColumnInfo ColumnInfo { get; private set; }
		public RowInfo RowInfo { get; private set; }
		public TreeListColumn Column { get { return ColumnInfo.Column; } }
		public DevExpress.XtraEditors.Repository.RepositoryItem Item { get; set; } = new DevExpress.XtraEditors.Repository.RepositoryItem();
		public BaseEditViewInfo EditorViewInfo { get; set; }
		public TreeNodeCellState State { get; set; }
		public AppearanceObject PaintAppearance { get; set; } = new AppearanceObject();
		public Rectangle Bounds { get; set; }
		public void CreateViewInfo() { EditorViewInfo = new BaseEditViewInfo(); }
	}
	public class AutoHeightInfo
	{
		public BaseEditViewInfo ViewInfo { get; set; }
	}
	/// <summary>Sizes of the images and indents of a tree list.</summary>
	public class TreeListResourceInfo
	{
		public Size SelectImageSize { get; set; }
		public Size StateImageSize { get; set; }
		public Size CheckBoxSize { get; set; }
		public int LevelWidth { get; set; } = 18;
	}

	/// <summary>The layout of a tree list: rows, cells and lines. A plain stand-in: it computes and keeps what
	/// callers put in it and lays out nothing on its own.</summary>
	public class TreeListViewInfo
	{
		public TreeListViewInfo(TreeList treeList) { TreeList = treeList; }
		public TreeList TreeList { get; private set; }
		public TreeListAppearanceCollection PaintAppearance { get { return TreeList.PaintAppearance; } }
		public ColumnsInfo ColumnsInfo { get; } = new ColumnsInfo();
		public RowsInfo RowsInfo { get; } = new RowsInfo();
		public TreeListResourceInfo RC { get; } = new TreeListResourceInfo();
		public int CellTextIndent { get; set; } = 2;
		public TreeListColumn FixedRightColumn { get { foreach (TreeListColumn c in TreeList.Columns) if (c.Visible && c.Fixed == FixedStyle.Right) return c; return null; } }
		protected bool IsFixedLeft(ColumnInfo info) { return info.Column != null && info.Column.Fixed == FixedStyle.Left; }
		protected bool IsFixedRight(ColumnInfo info) { return info.Column != null && info.Column.Fixed == FixedStyle.Right; }
		protected bool IsFixed(ColumnInfo info) { return IsFixedLeft(info) || IsFixedRight(info); }
		protected Rectangle UpdateFixedRange(Rectangle bounds, ColumnInfo info) { return bounds; }
		/// <summary>Where a node's data starts: right of its level indent.</summary>
		protected Point GetDataBoundsLocation(TreeListNode node, int top) { return new Point((node == null ? 0 : node.Level + 1) * RC.LevelWidth, top); }
		protected CellInfo CreateCellInfo(ColumnInfo columnInfo, RowInfo rowInfo)
		{
			CellInfo cell = new CellInfo(columnInfo, rowInfo);
			if (columnInfo.Column != null && columnInfo.Column.ColumnEdit != null) cell.Item = columnInfo.Column.ColumnEdit;
			return cell;
		}
		protected TreeNodeCellState CalcRowCellState(CellInfo cell)
		{
			TreeNodeCellState state = CalcRowState(cell.RowInfo);
			if (cell.RowInfo.Node != null && cell.RowInfo.Node.Focused && TreeList.FocusedColumn == cell.Column) state |= TreeNodeCellState.FocusedCell;
			return state;
		}
		protected EditorAnimationInfo GetAnimation(TreeListNode node, TreeListColumn column, BaseEditViewInfo viewInfo) { return null; }
		protected void UpdateAnimatedItem(EditorAnimationInfo info, BaseEditViewInfo viewInfo) { }
		protected bool ShouldAddAnimatedItem(TreeListNode node, TreeListColumn column, BaseEditViewInfo viewInfo) { return false; }
		protected void AddAnimatedItem(TreeListNode node, TreeListColumn column, BaseEditViewInfo viewInfo) { }
		protected void UpdateRowCellPaintAppearance(CellInfo cell)
		{
			AppearanceObject[] mix = GetRowMixAppearancesCore(cell.State, cell.Column == null ? new AppearanceObjectEx() : cell.Column.AppearanceCell, PaintAppearance.Row, null, cell.Item.Appearance, new AppearanceObjectEx(PaintAppearance.SelectedRow));
			AppearanceObject result = new AppearanceObject();
			foreach (AppearanceObject a in mix)
				if (a != null) result.Combine(a);
			cell.PaintAppearance = result;
		}
		protected void UpdateCell(CellInfo cell, TreeListColumn column, TreeListNode node) { if (cell.EditorViewInfo != null) cell.EditorViewInfo.EditValue = node.GetValue(column); }
		protected virtual void CalcRowCellsInfo(RowInfo info, ArrayList reusedList) { }
		protected virtual void CalcRowIndentItems(RowInfo info) { }
		protected virtual void CalcRowInfo(RowInfo info, ArrayList reusedList) { CalcRowIndentItems(info); CalcRowCellsInfo(info, reusedList); }
		protected virtual TreeNodeCellState CalcRowState(RowInfo info)
		{
			TreeNodeCellState state = TreeNodeCellState.Dirty;
			if (info.Node != null && info.Node.Focused) state |= TreeNodeCellState.Focused;
			if (info.Node != null && info.Node.Selected) state |= TreeNodeCellState.Selected;
			return state;
		}
		protected virtual void UpdatePaintAppearance() { }
		/// <summary>The appearances a cell combines, highest priority first: selection, cell, editor, column, row.</summary>
		protected virtual AppearanceObject[] GetRowMixAppearancesCore(TreeNodeCellState state, AppearanceObjectEx cellDef, AppearanceObject rowDef, AppearanceObject colDef, AppearanceObject editorDef, AppearanceObjectEx selDef)
		{
			bool selected = (state & (TreeNodeCellState.Selected | TreeNodeCellState.Focused)) != 0;
			return new AppearanceObject[] { selected ? selDef : null, cellDef, editorDef, colDef, rowDef };
		}
		public virtual void UpdateRowViewInfo(RowInfo info) { }
		public virtual void UpdateRowPaintAppearance(RowInfo info) { }
	}
}

namespace DevExpress.XtraTreeList.Handler
{
	/// <summary>The mouse/keyboard handler of a tree list (kept only).</summary>
	public class TreeListHandler
	{
		public TreeListHandler(TreeList treeList) { TreeList = treeList; }
		public TreeList TreeList { get; private set; }
		protected virtual TreeListControlState CreateState(TreeListState state) { return new TreeListControlState(this); }
	}
	public class TreeListControlState
	{
		public TreeListControlState(TreeListHandler handler) { Handler = handler; }
		public TreeListHandler Handler { get; private set; }
		public TreeList TreeList { get { return Handler.TreeList; } }
		protected bool IsControl { get { return (Control.ModifierKeys & Keys.Control) != 0; } }
		protected bool IsShift { get { return (Control.ModifierKeys & Keys.Shift) != 0; } }
	}
	public class ColumnPressedState : TreeListControlState
	{
		public ColumnPressedState(TreeListHandler handler) : base(handler) { }
		protected virtual void SetSortOrder(DevExpress.XtraTreeList.Columns.TreeListColumn column) { }
	}
}

namespace DevExpress.XtraTreeList.Painter
{
	/// <summary>Paints a tree list (draws nothing here).</summary>
	public class TreeListPainter
	{
		protected virtual void DrawIndents(DevExpress.XtraTreeList.ViewInfo.IndentInfo viewInfo, int level) { }
	}
}
