// Stand-in for DevExpress.XtraGrid: the grid control, its views, columns, bands, summaries, format conditions,
// registrators and painters. A plain stand-in: views keep the columns, options and selection callers set and
// read the rows of the grid's DataSource through a data controller; they paint nothing and raise their events
// only when callers change focus or selection through them.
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
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Registrator;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid
{
	public enum ColumnSortMode { Default, Value, DisplayText, Custom }
	public enum ColumnFilterMode { Value, DisplayText }
	public enum FormatConditionEnum { None, Equal, NotEqual, Between, NotBetween, Less, Greater, GreaterOrEqual, LessOrEqual, Expression }

	/// <summary>The grid: holds the DataSource, the views and the repository items; shows its main view's rows in
	/// no painted form (a stand-in).</summary>
	public class GridControl : Control, ISupportInitialize
	{
		public const int InvalidRowHandle = int.MinValue;
		public const int NewItemRowHandle = int.MinValue + 1;
		public const int AutoFilterRowHandle = int.MinValue + 2;
		readonly UserLookAndFeel lookAndFeel;
		readonly ViewCollection views;
		readonly InfoCollection availableViews = new InfoCollection();
		object dataSource;
		BaseView mainView;
		public GridControl()
		{
			lookAndFeel = new UserLookAndFeel(this);
			views = new ViewCollection(this);
			RegisterAvailableViewsCore(availableViews);
		}
		protected virtual void RegisterAvailableViewsCore(InfoCollection collection)
		{
			collection.Add(new GridInfoRegistrator());
			collection.Add(new BandedGridInfoRegistrator());
		}
		public InfoCollection AvailableViews { get { return availableViews; } }
		public UserLookAndFeel LookAndFeel { get { return lookAndFeel; } }
		public object DataSource { get { return dataSource; } set { dataSource = value; foreach (BaseView v in views) v.OnDataSourceChanged(); } }
		public string DataMember { get; set; }
		/// <summary>Whether a disabled grid is painted greyed out.</summary>
		public bool UseDisabledStatePainter { get; set; } = true;
		public BaseView MainView
		{
			get { return mainView; }
			set { mainView = value; if (value != null) { value.SetGridControl(this); if (!views.Contains(value)) views.Add(value); } }
		}
		/// <summary>
		/// The getter always gives the main view and the setter ignores its value. In DevExpress
		/// this is the view that has focus, which can be a detail view, and setting it moves focus
		/// there.
		/// </summary>
		public BaseView FocusedView { get { return mainView; } set { } }
		public ViewCollection ViewCollection { get { return views; } }
		public ViewCollection Views { get { return views; } }
		public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();
		public ToolTipController ToolTipController { get; set; }
		public event ViewFocusEventHandler FocusedViewChanged;
		public event KeyEventHandler ProcessGridKey;
		/// <summary>Creates a view of a registered kind by its name ("GridView", "BandedGridView", ...).</summary>
		public virtual BaseView CreateView(string name)
		{
			BaseInfoRegistrator r = availableViews[name];
			return r == null ? null : r.CreateView(this);
		}
		/// <summary>
		/// BeginUpdate and EndUpdate do nothing in this stub. In DevExpress they hold off
		/// repainting until the matching EndUpdate.
		/// </summary>
		public void BeginUpdate() { }
		public void EndUpdate() { }
		public void RefreshDataSource() { foreach (BaseView v in views) v.RefreshData(); }
		/// <summary>
		/// This does nothing here. In DevExpress it completes the grid's pending initialization at
		/// once, such as creating the views' columns for the bound data.
		/// </summary>
		public void ForceInitialize() { }
		public void BeginInit() { }
		public void EndInit() { }
		protected override void Dispose(bool disposing)
		{
			if (disposing)
				foreach (BaseView v in views.ToArray())
					v.Dispose();
			base.Dispose(disposing);
		}
	}

	public class GridLevelNode
	{
		public Collection<GridLevelNode> Nodes { get; } = new Collection<GridLevelNode>();
	}
	public class GridLevelTree : GridLevelNode { }

	public class ViewCollection : Collection<BaseView>
	{
		readonly GridControl owner;
		internal ViewCollection(GridControl owner) { this.owner = owner; }
		public void AddRange(BaseView[] views) { foreach (BaseView v in views) Add(v); }
		protected override void InsertItem(int index, BaseView item) { base.InsertItem(index, item); item.SetGridControl(owner); }
		public BaseView[] ToArray() { BaseView[] a = new BaseView[Count]; CopyTo(a, 0); return a; }
	}

	public class StyleFormatCondition
	{
		public StyleFormatCondition() { }
		public StyleFormatCondition(FormatConditionEnum condition, GridColumn column, object tag, object value1) { Condition = condition; Column = column; Tag = tag; Value1 = value1; }
		public StyleFormatCondition(FormatConditionEnum condition, GridColumn column, object tag, object value1, object value2, bool applyToRow) : this(condition, column, tag, value1) { Value2 = value2; ApplyToRow = applyToRow; }
		public AppearanceObject Appearance { get; } = new AppearanceObjectEx();
		public FormatConditionEnum Condition { get; set; }
		public GridColumn Column { get; set; }
		public object Value1 { get; set; }
		public object Value2 { get; set; }
		public bool ApplyToRow { get; set; }
		public string Expression { get; set; }
		public object Tag { get; set; }
		public bool Enabled { get; set; } = true;
	}

	public class StyleFormatConditionCollection : Collection<StyleFormatCondition>
	{
		public void AddRange(StyleFormatCondition[] conditions) { foreach (StyleFormatCondition c in conditions) Add(c); }
		public StyleFormatCondition this[object tag]
		{
			get
			{
				foreach (StyleFormatCondition c in this)
					if (Equals(c.Tag, tag))
						return c;
				return null;
			}
		}
	}

	public class GridSummaryItem
	{
		public GridSummaryItem() { }
		public GridSummaryItem(SummaryItemType summaryType, string fieldName, string displayFormat) { SummaryType = summaryType; FieldName = fieldName; DisplayFormat = displayFormat; }
		public SummaryItemType SummaryType { get; set; }
		public string FieldName { get; set; }
		public string DisplayFormat { get; set; }
		public object Tag { get; set; }
		public object SummaryValue { get; set; }
		public virtual string GetDisplayText(object value, bool isFooter) { return string.Format(string.IsNullOrEmpty(DisplayFormat) ? "{0}" : DisplayFormat, value); }
	}

	public class GridGroupSummaryItem : GridSummaryItem
	{
		public GridGroupSummaryItem() { }
		public GridGroupSummaryItem(SummaryItemType summaryType, string fieldName, GridColumn showInGroupColumnFooter, string displayFormat) : base(summaryType, fieldName, displayFormat) { ShowInGroupColumnFooter = showInGroupColumnFooter; }
		public GridColumn ShowInGroupColumnFooter { get; set; }
	}

	public class GridGroupSummaryItemCollection : Collection<GridSummaryItem>
	{
		public void AddRange(GridSummaryItem[] items) { foreach (GridSummaryItem i in items) Add(i); }
		public GridGroupSummaryItem Add(SummaryItemType type, string fieldName, GridColumn column, string displayFormat) { GridGroupSummaryItem i = new GridGroupSummaryItem(type, fieldName, column, displayFormat); Add(i); return i; }
	}

	public class GridColumnSummaryItem : GridSummaryItem
	{
		public GridColumnSummaryItem() { }
		public GridColumnSummaryItem(SummaryItemType summaryType, string fieldName, string displayFormat) : base(summaryType, fieldName, displayFormat) { }
	}

	public class GridColumnSummaryItemCollection : Collection<GridColumnSummaryItem>
	{
		public void AddRange(GridColumnSummaryItem[] items) { foreach (GridColumnSummaryItem i in items) Add(i); }
	}
}

namespace DevExpress.XtraGrid.Columns
{
	public enum FixedStyle { None, Left, Right }
	public enum AutoFilterCondition { Default, Like, Equals, Contains, BeginsWith, EndsWith, DoesNotContain, DoesNotEqual, Greater, GreaterOrEqual, Less, LessOrEqual }

	public class OptionsColumn
	{
		public bool AllowEdit { get; set; } = true;
		public bool ReadOnly { get; set; }
		public bool AllowFocus { get; set; } = true;
		public bool AllowIncrementalSearch { get; set; } = true;
		public bool AllowMove { get; set; } = true;
		public bool AllowSize { get; set; } = true;
		public DevExpress.Utils.DefaultBoolean AllowSort { get; set; } = DevExpress.Utils.DefaultBoolean.Default;
		public DevExpress.Utils.DefaultBoolean AllowGroup { get; set; } = DevExpress.Utils.DefaultBoolean.Default;
		public DevExpress.Utils.DefaultBoolean AllowMerge { get; set; } = DevExpress.Utils.DefaultBoolean.Default;
		public bool AllowShowHide { get; set; } = true;
		public bool AllowMoveToCustomizationForm { get; set; } = true;
		public bool FixedWidth { get; set; }
		public bool ShowCaption { get; set; } = true;
		public bool ShowInCustomizationForm { get; set; } = true;
		public bool TabStop { get; set; } = true;
		public bool ImmediateUpdateRowPosition { get; set; }
	}

	public class OptionsColumnFilter
	{
		public bool AllowFilter { get; set; } = true;
		public bool AllowAutoFilter { get; set; } = true;
		public AutoFilterCondition AutoFilterCondition { get; set; }
	}

	public class ColumnFilterInfo
	{
		public static readonly ColumnFilterInfo Empty = new ColumnFilterInfo();
		public ColumnFilterInfo() { }
		public ColumnFilterInfo(string filterString) { FilterString = filterString; }
		public ColumnFilterInfo(object value) { Value = value; }
		public ColumnFilterInfo(GridColumn column, object value) { Value = value; FilterString = column == null ? null : "[" + column.FieldName + "] = " + Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture); }
		public ColumnFilterInfo(string filterString, string displayText) { FilterString = filterString; DisplayText = displayText; }
		public string FilterString { get; set; }
		public string DisplayText { get; set; }
		public object Value { get; set; }
		public bool IsEmpty { get { return string.IsNullOrEmpty(FilterString) && Value == null; } }
	}

	public class GridColumn : Component
	{
		string caption = "", fieldName = "";
		int visibleIndex = -1;
		bool visible;
		internal ColumnView OwnerView;
		public GridColumn() { Width = 75; MinWidth = 20; }
		public string Name { get; set; }
		public string Caption { get { return caption; } set { caption = value ?? ""; } }
		public string CustomizationCaption { get; set; }
		public string FieldName { get { return fieldName; } set { fieldName = value ?? ""; } }
		public bool Visible
		{
			get { return visible; }
			set { if (visible == value) return; visible = value; if (value && visibleIndex < 0 && OwnerView != null) visibleIndex = OwnerView.VisibleColumns.Count; if (!value) visibleIndex = -1; }
		}
		public int VisibleIndex { get { return visibleIndex; } set { visibleIndex = value; visible = value >= 0; } }
		public int Width { get; set; }
		public int MinWidth { get; set; }
		public int MaxWidth { get; set; }
		public int ImageIndex { get; set; } = -1;
		public StringAlignment ImageAlignment { get; set; }
		public ColumnSortMode SortMode { get; set; }
		public ColumnSortOrder SortOrder { get; set; }
		public int SortIndex { get; set; } = -1;
		public int GroupIndex { get; set; } = -1;
		public ColumnFilterMode FilterMode { get; set; }
		public FixedStyle Fixed { get; set; }
		public RepositoryItem ColumnEdit { get; set; }
		public FormatInfo DisplayFormat { get; } = new FormatInfo();
		public FormatInfo GroupFormat { get; } = new FormatInfo();
		public UnboundColumnType UnboundType { get; set; }
		public AppearanceObjectEx AppearanceCell { get; } = new AppearanceObjectEx();
		public AppearanceObjectEx AppearanceHeader { get; } = new AppearanceObjectEx();
		public OptionsColumn OptionsColumn { get; } = new OptionsColumn();
		public OptionsColumnFilter OptionsFilter { get; } = new OptionsColumnFilter();
		public ColumnFilterInfo FilterInfo { get; set; } = ColumnFilterInfo.Empty;
		public object Tag { get; set; }
		public string ToolTip { get; set; }
		public Type ColumnType { get; set; }
		public GridColumnSummaryItemCollection Summary { get; } = new GridColumnSummaryItemCollection();
		public GridColumnSummaryItem SummaryItem { get; } = new GridColumnSummaryItem();
		public ColumnView View { get { return OwnerView; } }
		public int AbsoluteIndex { get { return OwnerView == null ? -1 : OwnerView.Columns.IndexOf(this); } }
		public int VisibleWidth { get { return visible ? Width : 0; } }
		public bool IsVisible { get { return visible; } }
		public string GetTextCaption() { return caption.Length > 0 ? caption : fieldName; }
		public string GetCaption() { return GetTextCaption(); }
		public void BestFit() { }
		public void ClearFilter() { FilterInfo = ColumnFilterInfo.Empty; }
		public override string ToString() { return GetTextCaption(); }
	}

	public class GridColumnCollection : Collection<GridColumn>
	{
		readonly ColumnView view;
		public GridColumnCollection(ColumnView view) { this.view = view; }
		public void AddRange(GridColumn[] columns) { foreach (GridColumn c in columns) Add(c); }
		public GridColumn AddField(string fieldName) { GridColumn c = new GridColumn { FieldName = fieldName }; Add(c); return c; }
		public GridColumn AddVisible(string fieldName) { GridColumn c = AddField(fieldName); c.Visible = true; return c; }
		public GridColumn AddVisible(string fieldName, string caption) { GridColumn c = AddVisible(fieldName); c.Caption = caption; return c; }
		public GridColumn this[string fieldName] { get { return ColumnByFieldName(fieldName); } }
		public GridColumn ColumnByFieldName(string fieldName)
		{
			foreach (GridColumn c in this)
				if (c.FieldName == fieldName)
					return c;
			return null;
		}
		public GridColumn ColumnByName(string name)
		{
			foreach (GridColumn c in this)
				if (c.Name == name)
					return c;
			return null;
		}
		protected override void InsertItem(int index, GridColumn item) { base.InsertItem(index, item); item.OwnerView = view; }
		protected override void RemoveItem(int index) { this[index].OwnerView = null; base.RemoveItem(index); }
	}

	public class GridColumnSortInfo
	{
		public GridColumnSortInfo(GridColumn column, ColumnSortOrder sortOrder) { Column = column; SortOrder = sortOrder; }
		public GridColumn Column { get; private set; }
		public ColumnSortOrder SortOrder { get; set; }
	}

	/// <summary>The sort columns of a view; sets each column's SortOrder/SortIndex and tells the view.</summary>
	public class GridColumnSortInfoCollection : CollectionBase
	{
		readonly ColumnView view;
		int updateCount;
		public GridColumnSortInfoCollection(ColumnView view) { this.view = view; }
		public int GroupCount { get; private set; }
		public GridColumnSortInfo this[int index] { get { return (GridColumnSortInfo)List[index]; } }
		public GridColumnSortInfo this[GridColumn column]
		{
			get
			{
				foreach (GridColumnSortInfo i in List)
					if (i.Column == column)
						return i;
				return null;
			}
		}
		public int Add(GridColumnSortInfo info) { return List.Add(info); }
		public GridColumnSortInfo Add(GridColumn column, ColumnSortOrder order) { GridColumnSortInfo i = new GridColumnSortInfo(column, order); List.Add(i); return i; }
		public void AddRange(GridColumnSortInfo[] infos) { updateCount++; try { foreach (GridColumnSortInfo i in infos) List.Add(i); } finally { updateCount--; } Changed(); }
		public void ClearAndAddRange(GridColumnSortInfo[] infos) { ClearAndAddRange(infos, 0); }
		/// <summary>
		/// GroupCount is only stored: no column's GroupIndex is set, so nothing becomes grouped. In
		/// DevExpress the first groupCount entries become the group columns.
		/// </summary>
		public void ClearAndAddRange(GridColumnSortInfo[] infos, int groupCount) { updateCount++; try { Clear(); GroupCount = groupCount; foreach (GridColumnSortInfo i in infos) List.Add(i); } finally { updateCount--; } Changed(); }
		public void Insert(int index, GridColumnSortInfo info) { List.Insert(index, info); }
		public void Remove(GridColumnSortInfo info) { List.Remove(info); }
		public void Remove(GridColumn column) { GridColumnSortInfo i = this[column]; if (i != null) List.Remove(i); }
		public int IndexOf(GridColumnSortInfo info) { return List.IndexOf(info); }
		public bool Contains(GridColumn column) { return this[column] != null; }
		static void Unsort(object info) { GridColumnSortInfo i = (GridColumnSortInfo)info; i.Column.SortOrder = ColumnSortOrder.None; i.Column.SortIndex = -1; }
		protected override void OnInsertComplete(int index, object value) { Changed(); }
		protected override void OnRemoveComplete(int index, object value) { Unsort(value); Changed(); }
		protected override void OnClear() { foreach (object i in List) Unsort(i); }
		protected override void OnClearComplete() { Changed(); }
		void Changed()
		{
			if (updateCount > 0)
				return;
			for (int n = 0; n < Count; n++)
			{
				this[n].Column.SortOrder = this[n].SortOrder;
				this[n].Column.SortIndex = n;
			}
			if (view != null)
				view.RaiseSortInfoChanged();
		}
	}
}

namespace DevExpress.XtraGrid.Views.Base
{
	using DevExpress.XtraGrid.Views.Grid;

	public enum ShowFilterPanelMode { Default, ShowAlways, Never }

	public class GridColumnReadOnlyCollection : ReadOnlyCollection<GridColumn>
	{
		public GridColumnReadOnlyCollection(IList<GridColumn> list) : base(list) { }
		public GridColumn this[string fieldName] { get { foreach (GridColumn c in this) if (c.FieldName == fieldName) return c; return null; } }
	}

	public class ViewColumnFilterInfo
	{
		public ViewColumnFilterInfo(GridColumn column, ColumnFilterInfo filter) { Column = column; Filter = filter; }
		public GridColumn Column { get; private set; }
		public ColumnFilterInfo Filter { get; private set; }
	}

	public class ViewFilter : Collection<ViewColumnFilterInfo>
	{
		public void AddRange(ViewColumnFilterInfo[] infos) { foreach (ViewColumnFilterInfo i in infos) Add(i); }
		public void Add(GridColumn column, ColumnFilterInfo filter) { Add(new ViewColumnFilterInfo(column, filter)); }
		public ViewColumnFilterInfo this[GridColumn column]
		{
			get
			{
				foreach (ViewColumnFilterInfo i in this)
					if (i.Column == column)
						return i;
				return null;
			}
		}
		public string FilterString { get; set; }
	}

	public class ViewFocusEventArgs : EventArgs
	{
		public ViewFocusEventArgs(BaseView view, BaseView previousView) { View = view; PreviousView = previousView; }
		public BaseView View { get; private set; }
		public BaseView PreviousView { get; private set; }
	}
	public delegate void ViewFocusEventHandler(object sender, ViewFocusEventArgs e);

	public class CustomColumnDisplayTextEventArgs : EventArgs
	{
		public CustomColumnDisplayTextEventArgs(int listSourceRowIndex, GridColumn column, object value, string displayText) { ListSourceRowIndex = listSourceRowIndex; Column = column; Value = value; DisplayText = displayText; }
		public int ListSourceRowIndex { get; private set; }
		public int RowHandle { get { return ListSourceRowIndex; } }
		public int GroupRowHandle { get; set; }
		public GridColumn Column { get; private set; }
		public object Value { get; private set; }
		public string DisplayText { get; set; }
	}
	public delegate void CustomColumnDisplayTextEventHandler(object sender, CustomColumnDisplayTextEventArgs e);

	public class CustomColumnSortEventArgs : EventArgs
	{
		public CustomColumnSortEventArgs(GridColumn column, object value1, object value2, ColumnSortOrder sortOrder, int listSourceRowIndex1, int listSourceRowIndex2) { Column = column; Value1 = value1; Value2 = value2; SortOrder = sortOrder; ListSourceRowIndex1 = listSourceRowIndex1; ListSourceRowIndex2 = listSourceRowIndex2; }
		public GridColumn Column { get; private set; }
		public object Value1 { get; private set; }
		public object Value2 { get; private set; }
		public ColumnSortOrder SortOrder { get; private set; }
		public int ListSourceRowIndex1 { get; private set; }
		public int ListSourceRowIndex2 { get; private set; }
		public object RowObject1 { get; set; }
		public object RowObject2 { get; set; }
		public int Result { get; set; }
		public bool Handled { get; set; }
	}
	public delegate void CustomColumnSortEventHandler(object sender, CustomColumnSortEventArgs e);

	public class CustomDrawEventArgs : EventArgs
	{
		public CustomDrawEventArgs(DevExpress.Utils.Drawing.GraphicsCache cache, Rectangle bounds, AppearanceObject appearance) { Cache = cache; Bounds = bounds; Appearance = appearance; }
		public DevExpress.Utils.Drawing.GraphicsCache Cache { get; private set; }
		public Graphics Graphics { get { return Cache.Graphics; } }
		public Rectangle Bounds { get; private set; }
		public AppearanceObject Appearance { get; private set; }
		public bool Handled { get; set; }
	}
	public delegate void CustomDrawEventHandler(object sender, CustomDrawEventArgs e);

	public class RowCellCustomDrawEventArgs : CustomDrawEventArgs
	{
		public RowCellCustomDrawEventArgs(DevExpress.Utils.Drawing.GraphicsCache cache, Rectangle bounds, AppearanceObject appearance, int rowHandle, GridColumn column, object cellValue, string displayText) : base(cache, bounds, appearance) { RowHandle = rowHandle; Column = column; CellValue = cellValue; DisplayText = displayText; }
		public int RowHandle { get; private set; }
		public GridColumn Column { get; private set; }
		public object CellValue { get; private set; }
		public string DisplayText { get; set; }
	}
	public delegate void RowCellCustomDrawEventHandler(object sender, RowCellCustomDrawEventArgs e);

	public class RowObjectCustomDrawEventArgs : CustomDrawEventArgs
	{
		public RowObjectCustomDrawEventArgs(DevExpress.Utils.Drawing.GraphicsCache cache, int rowHandle, object painter, object info, AppearanceObject appearance) : base(cache, Rectangle.Empty, appearance) { RowHandle = rowHandle; Painter = painter; Info = info; }
		public int RowHandle { get; private set; }
		public object Painter { get; private set; }
		public object Info { get; private set; }
	}
	public delegate void RowObjectCustomDrawEventHandler(object sender, RowObjectCustomDrawEventArgs e);

	public class CustomDrawObjectEventArgs : CustomDrawEventArgs
	{
		public CustomDrawObjectEventArgs(DevExpress.Utils.Drawing.GraphicsCache cache, object painter, object info, AppearanceObject appearance) : base(cache, Rectangle.Empty, appearance) { Painter = painter; Info = info; }
		public object Painter { get; private set; }
		public object Info { get; private set; }
	}
	public delegate void CustomDrawObjectEventHandler(object sender, CustomDrawObjectEventArgs e);

	public class FooterCellCustomDrawEventArgs : CustomDrawObjectEventArgs
	{
		public FooterCellCustomDrawEventArgs(DevExpress.Utils.Drawing.GraphicsCache cache, int rowHandle, GridColumn column, object painter, object info, AppearanceObject appearance) : base(cache, painter, info, appearance) { RowHandle = rowHandle; Column = column; }
		public int RowHandle { get; private set; }
		public GridColumn Column { get; private set; }
	}
	public delegate void FooterCellCustomDrawEventHandler(object sender, FooterCellCustomDrawEventArgs e);

	public class ColumnHeaderCustomDrawEventArgs : CustomDrawObjectEventArgs
	{
		public ColumnHeaderCustomDrawEventArgs(DevExpress.Utils.Drawing.GraphicsCache cache, GridColumn column, object painter, object info) : base(cache, painter, info, null) { Column = column; }
		public GridColumn Column { get; private set; }
	}
	public delegate void ColumnHeaderCustomDrawEventHandler(object sender, ColumnHeaderCustomDrawEventArgs e);

	public class CellToolTipInfo
	{
		public CellToolTipInfo(int rowHandle, GridColumn column, object obj) { RowHandle = rowHandle; Column = column; Object = obj; }
		public int RowHandle { get; private set; }
		public GridColumn Column { get; private set; }
		public object Object { get; private set; }
		public override bool Equals(object obj) { CellToolTipInfo o = obj as CellToolTipInfo; return o != null && o.RowHandle == RowHandle && o.Column == Column && Equals(o.Object, Object); }
		public override int GetHashCode() { return RowHandle; }
	}

	public class FocusedRowChangedEventArgs : EventArgs
	{
		public FocusedRowChangedEventArgs(int prevFocusedRowHandle, int focusedRowHandle) { PrevFocusedRowHandle = prevFocusedRowHandle; FocusedRowHandle = focusedRowHandle; }
		public int PrevFocusedRowHandle { get; private set; }
		public int FocusedRowHandle { get; private set; }
	}
	public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);



	public class CustomFilterDisplayTextEventArgs : EventArgs
	{
		public object Value { get; set; }
		public bool Handled { get; set; }
	}
	public delegate void CustomFilterDisplayTextEventHandler(object sender, CustomFilterDisplayTextEventArgs e);

	/// <summary>Where a dragged column or band would be dropped.</summary>
	public class PositionInfo
	{
		public Rectangle Bounds { get; set; }
		public bool Valid { get; set; }
		public int Index { get; set; }
		public int RowIndex { get; set; }
		public bool InHeader { get; set; }
	}

	public class DragObjectStartEventArgs : EventArgs
	{
		public DragObjectStartEventArgs(object dragObject) { DragObject = dragObject; Allow = true; }
		public object DragObject { get; private set; }
		public bool Allow { get; set; }
	}
	public delegate void DragObjectStartEventHandler(object sender, DragObjectStartEventArgs e);

	public class DragObjectOverEventArgs : EventArgs
	{
		public DragObjectOverEventArgs(object dragObject, PositionInfo dropInfo) { DragObject = dragObject; DropInfo = dropInfo; }
		public object DragObject { get; private set; }
		public PositionInfo DropInfo { get; set; }
		public bool CanDrop { get; set; } = true;
	}
	public delegate void DragObjectOverEventHandler(object sender, DragObjectOverEventArgs e);

	public class DragObjectDropEventArgs : EventArgs
	{
		public DragObjectDropEventArgs(object dragObject, PositionInfo dropInfo) { DragObject = dragObject; DropInfo = dropInfo; }
		public object DragObject { get; private set; }
		public PositionInfo DropInfo { get; private set; }
		public bool Canceled { get { return DropInfo == null || !DropInfo.Valid; } }
	}
	public delegate void DragObjectDropEventHandler(object sender, DragObjectDropEventArgs e);

	public class ViewOptionsBase { }

	/// <summary>Base of the views: knows its grid control and reads the rows of its data source.</summary>
	public class BaseView : Component, ISupportInitialize
	{
		GridControl gridControl;
		BaseGridController dataController;
		int updateCount;
		public BaseView() { }
		public GridControl GridControl { get { return gridControl; } set { SetGridControl(value); } }
		internal void SetGridControl(GridControl grid)
		{
			if (gridControl == grid) return;
			gridControl = grid;
			OnDataSourceChanged();
		}
		public string Name { get; set; }
		public object Tag { get; set; }
		public string ViewCaption { get; set; }
		public bool IsLoading { get { return false; } }
		public bool IsDisposing { get; private set; }
		public BaseView ParentView { get; internal set; }
		public object DataSource { get { return gridControl == null ? null : gridControl.DataSource; } }
		public BaseAppearanceCollection Appearance { get; } = new GridViewAppearances();
		public BaseAppearanceCollection PaintAppearance { get { return Appearance; } }
		public string PaintStyleName { get; set; }
		/// <summary>
		/// No in-place editor ever opens here. IsEditing is always false and ActiveEditor always
		/// null. ShowEditor, CloseEditor and PostEditor do nothing, and PostEditor always reports
		/// true. In DevExpress, ShowEditor opens the focused cell's editor.
		/// </summary>
		public bool IsEditing { get { return false; } }
		public object ActiveEditor { get { return null; } }
		public ToolTipController ToolTipController { get { return gridControl == null ? null : gridControl.ToolTipController; } }
		/// <summary>The controller that lists the rows; created through CreateDataController.</summary>
		protected internal BaseGridController DataController
		{
			get
			{
				if (dataController == null)
				{
					dataController = CreateDataController();
					dataController.DataSource = DataSource;
				}
				return dataController;
			}
		}
		protected virtual BaseGridController CreateDataController() { return new GridDataController(); }
		internal virtual void OnDataSourceChanged() { if (dataController != null) dataController.DataSource = DataSource; }
		public virtual void RefreshData() { DataController.DataSource = DataSource; }
		/// <summary>
		/// This does nothing here. In DevExpress it recalculates the view's layout and repaints it.
		/// </summary>
		public void LayoutChanged() { }
		public void Invalidate() { if (gridControl != null) gridControl.Invalidate(); }
		public virtual void BeginUpdate() { updateCount++; }
		public virtual void EndUpdate() { if (updateCount > 0) updateCount--; }
		public void CancelUpdate() { if (updateCount > 0) updateCount--; }
		public virtual void BeginDataUpdate() { BeginUpdate(); }
		public virtual void EndDataUpdate() { EndUpdate(); RefreshData(); }
		public bool IsLockUpdate { get { return updateCount > 0; } }
		public void BeginInit() { }
		public void EndInit() { }
		public bool PostEditor() { return true; }
		public void CloseEditor() { }
		public void ShowEditor() { }
		public void Focus() { if (gridControl != null) gridControl.Focus(); }
		/// <summary>
		/// These six methods leave the file, stream or registry key untouched. In DevExpress they
		/// save and restore the view's columns, sorting, filtering and other settings.
		/// </summary>
		public void SaveLayoutToXml(string path) { }
		public void RestoreLayoutFromXml(string path) { }
		public void SaveLayoutToStream(System.IO.Stream stream) { }
		public void RestoreLayoutFromStream(System.IO.Stream stream) { }
		public void SaveLayoutToRegistry(string path) { }
		public void RestoreLayoutFromRegistry(string path) { }
		public event EventHandler Layout;
		public event MouseEventHandler MouseDown;
		public event MouseEventHandler MouseUp;
		public event MouseEventHandler MouseMove;
		public event EventHandler Click;
		public event EventHandler DoubleClick;
		public event KeyEventHandler KeyDown;
		public event KeyEventHandler KeyUp;
		public event KeyPressEventHandler KeyPress;
		public event EventHandler GotFocus;
		public event EventHandler LostFocus;
		public event EventHandler ShownEditor;
		public event CancelEventHandler ShowingEditor;
		public event CustomDrawEventHandler CustomDrawEmptyForeground;
		protected override void Dispose(bool disposing) { IsDisposing = true; base.Dispose(disposing); }
	}

	public class GridViewAppearances : BaseAppearanceCollection
	{
		public AppearanceObject Row { get { return Get("Row"); } }
		public AppearanceObject EvenRow { get { return Get("EvenRow"); } }
		public AppearanceObject OddRow { get { return Get("OddRow"); } }
		public AppearanceObject FocusedRow { get { return Get("FocusedRow"); } }
		public AppearanceObject FocusedCell { get { return Get("FocusedCell"); } }
		public AppearanceObject SelectedRow { get { return Get("SelectedRow"); } }
		public AppearanceObject HideSelectionRow { get { return Get("HideSelectionRow"); } }
		public AppearanceObject GroupRow { get { return Get("GroupRow"); } }
		public AppearanceObject GroupPanel { get { return Get("GroupPanel"); } }
		public AppearanceObject GroupFooter { get { return Get("GroupFooter"); } }
		public AppearanceObject HeaderPanel { get { return Get("HeaderPanel"); } }
		public AppearanceObject BandPanel { get { return Get("BandPanel"); } }
		public AppearanceObject FooterPanel { get { return Get("FooterPanel"); } }
		public AppearanceObject Empty { get { return Get("Empty"); } }
		public AppearanceObject VertLine { get { return Get("VertLine"); } }
		public AppearanceObject HorzLine { get { return Get("HorzLine"); } }
		public AppearanceObject FilterPanel { get { return Get("FilterPanel"); } }
		public AppearanceObject Preview { get { return Get("Preview"); } }
		public AppearanceObject TopNewRow { get { return Get("TopNewRow"); } }
		public AppearanceObject ViewCaption { get { return Get("ViewCaption"); } }
	}

	/// <summary>A view of columns over rows: columns, sorting, filter, focus and selection as callers set them.</summary>
	public class ColumnView : BaseView
	{
		readonly GridColumnCollection columns;
		readonly GridColumnSortInfoCollection sortInfo;
		readonly List<int> selectedRows = new List<int>();
		int focusedRowHandle = GridControl.InvalidRowHandle;
		GridColumn focusedColumn;
		int selectionLock;
		bool activeFilterEnabled = true;
		public ColumnView()
		{
			columns = CreateColumnCollection();
			sortInfo = new GridColumnSortInfoCollection(this);
		}
		protected virtual GridColumnCollection CreateColumnCollection() { return new GridColumnCollection(this); }
		public GridColumnCollection Columns { get { return columns; } }
		public GridColumnSortInfoCollection SortInfo { get { return sortInfo; } }
		public StyleFormatConditionCollection FormatConditions { get; } = new StyleFormatConditionCollection();
		public ViewFilter ActiveFilter { get; } = new ViewFilter();
		public bool ActiveFilterEnabled
		{
			get { return activeFilterEnabled; }
			set { if (activeFilterEnabled == value) return; activeFilterEnabled = value; OnActiveFilterEnabledChanged(); }
		}
		public GridColumnReadOnlyCollection VisibleColumns
		{
			get
			{
				List<GridColumn> list = new List<GridColumn>();
				foreach (GridColumn c in columns)
					if (c.Visible)
						list.Add(c);
				list.Sort(delegate(GridColumn a, GridColumn b) { return a.VisibleIndex.CompareTo(b.VisibleIndex); });
				return new GridColumnReadOnlyCollection(list);
			}
		}
		public GridColumnReadOnlyCollection SortedColumns
		{
			get { List<GridColumn> list = new List<GridColumn>(); foreach (GridColumnSortInfo i in sortInfo) list.Add(i.Column); return new GridColumnReadOnlyCollection(list); }
		}
		public event CustomColumnDisplayTextEventHandler CustomColumnDisplayText;
		public event CustomColumnSortEventHandler CustomColumnSort;
		public event SelectionChangedEventHandler SelectionChanged;
		public event FocusedRowChangedEventHandler FocusedRowChanged;
		public event EventHandler ColumnFilterChanged;
		public event EventHandler EndSorting;
		public event CustomFilterDisplayTextEventHandler CustomFilterDisplayText;
		public event CustomSummaryEventHandler CustomSummaryCalculate;
		public event CustomDrawObjectEventHandler CustomDrawFilterPanel;
		public event EventHandler SortingChanged;
		/// <summary>The text a cell shows: the column's display format, then CustomColumnDisplayText.</summary>
		public virtual string GetRowCellDisplayText(int rowHandle, GridColumn column)
		{
			object value = GetRowCellValue(rowHandle, column);
			string text = column.ColumnEdit != null ? column.ColumnEdit.GetDisplayText(value) : column.DisplayFormat.GetDisplayText(value);
			if (CustomColumnDisplayText != null)
			{
				CustomColumnDisplayTextEventArgs e = new CustomColumnDisplayTextEventArgs(GetDataSourceRowIndex(rowHandle), column, value, text);
				CustomColumnDisplayText(this, e);
				text = e.DisplayText;
			}
			return text;
		}
		public string GetRowCellDisplayText(int rowHandle, string fieldName) { GridColumn c = columns.ColumnByFieldName(fieldName); return c == null ? "" : GetRowCellDisplayText(rowHandle, c); }
		public virtual object GetRow(int rowHandle) { return DataController.GetRow(rowHandle); }
		public object GetFocusedRow() { return GetRow(focusedRowHandle); }
		public object GetRowCellValue(int rowHandle, GridColumn column) { return column == null ? null : DataController.GetRowValue(rowHandle, column.FieldName); }
		public object GetRowCellValue(int rowHandle, string fieldName) { return DataController.GetRowValue(rowHandle, fieldName); }
		public object GetFocusedRowCellValue(GridColumn column) { return GetRowCellValue(focusedRowHandle, column); }
		public object GetFocusedRowCellValue(string fieldName) { return GetRowCellValue(focusedRowHandle, fieldName); }
		public virtual int RowCount { get { return DataController.VisibleCount; } }
		public int DataRowCount { get { return DataController.VisibleCount; } }
		/// <summary>
		/// Row handles are taken as data source indexes unchanged, so this and the handle and
		/// visible-index conversions below are identities apart from range checks. In DevExpress
		/// they differ once rows are sorted, filtered or grouped.
		/// </summary>
		public int GetDataSourceRowIndex(int rowHandle) { return rowHandle; }
		public int GetRowHandle(int dataSourceIndex) { return dataSourceIndex >= 0 && dataSourceIndex < RowCount ? dataSourceIndex : GridControl.InvalidRowHandle; }
		public int GetVisibleIndex(int rowHandle) { return IsValidRowHandle(rowHandle) ? rowHandle : -1; }
		public int GetVisibleRowHandle(int visibleIndex) { return GetRowHandle(visibleIndex); }
		public bool IsValidRowHandle(int rowHandle) { return rowHandle >= 0 && rowHandle < RowCount; }
		public bool IsGroupRow(int rowHandle) { return rowHandle < 0 && rowHandle != GridControl.InvalidRowHandle && rowHandle > GridControl.AutoFilterRowHandle; }
		public virtual int FocusedRowHandle
		{
			get { return focusedRowHandle; }
			set
			{
				if (focusedRowHandle == value) return;
				int prev = focusedRowHandle;
				focusedRowHandle = value;
				if (FocusedRowChanged != null) FocusedRowChanged(this, new FocusedRowChangedEventArgs(prev, value));
			}
		}
		public GridColumn FocusedColumn { get { return focusedColumn; } set { focusedColumn = value; } }
		public object FocusedValue { get { return GetFocusedRowCellValue(focusedColumn); } }
		/// <summary>
		/// This is only stored and scrolls nothing. In DevExpress setting it scrolls the view to
		/// that row.
		/// </summary>
		public int TopRowIndex { get; set; }
		public void MoveNext() { if (focusedRowHandle + 1 < RowCount) FocusedRowHandle = focusedRowHandle + 1; }
		/// <summary>
		/// Neither overload scrolls here. In DevExpress they scroll the view until the row is
		/// shown.
		/// </summary>
		public void MakeRowVisible(int rowHandle) { }
		public void MakeRowVisible(int rowHandle, bool invalidate) { }
		// selection
		public int SelectedRowsCount { get { return selectedRows.Count; } }
		public int[] GetSelectedRows() { return selectedRows.ToArray(); }
		public bool IsRowSelected(int rowHandle) { return selectedRows.Contains(rowHandle); }
		public void SelectRow(int rowHandle)
		{
			if (selectedRows.Contains(rowHandle)) return;
			selectedRows.Add(rowHandle);
			RaiseSelectionChanged(new SelectionChangedEventArgs(CollectionChangeAction.Add, rowHandle));
		}
		public void SelectRows(int startRowHandle, int endRowHandle)
		{
			BeginSelection();
			try
			{
				for (int i = Math.Min(startRowHandle, endRowHandle); i <= Math.Max(startRowHandle, endRowHandle); i++)
					if (!selectedRows.Contains(i)) selectedRows.Add(i);
			}
			finally { EndSelection(); }
		}
		public void SelectRange(int startRowHandle, int endRowHandle) { SelectRows(startRowHandle, endRowHandle); }
		public void SelectAll() { SelectRows(0, RowCount - 1); }
		public void ClearSelection()
		{
			if (selectedRows.Count == 0) return;
			selectedRows.Clear();
			RaiseSelectionChanged(new SelectionChangedEventArgs());
		}
		public void BeginSelection() { selectionLock++; }
		public void EndSelection() { if (selectionLock > 0 && --selectionLock == 0) RaiseSelectionChanged(new SelectionChangedEventArgs()); }
		protected void RaiseSelectionChanged(SelectionChangedEventArgs e) { if (selectionLock == 0 && SelectionChanged != null) SelectionChanged(this, e); }
		// sorting and filtering
		internal void RaiseSortInfoChanged()
		{
			OnColumnSortInfoCollectionChanged(new CollectionChangeEventArgs(CollectionChangeAction.Refresh, null));
			if (SortingChanged != null) SortingChanged(this, EventArgs.Empty);
		}
		protected virtual void OnColumnSortInfoCollectionChanged(CollectionChangeEventArgs e) { }
		public void ClearSorting() { sortInfo.Clear(); }
		public virtual void ClearColumnsFilter()
		{
			foreach (GridColumn c in columns)
				c.FilterInfo = ColumnFilterInfo.Empty;
			ActiveFilter.Clear();
			OnActiveFilterChanged();
		}
		protected virtual void OnActiveFilterEnabledChanged() { }
		protected virtual void OnActiveFilterChanged() { if (ColumnFilterChanged != null) ColumnFilterChanged(this, EventArgs.Empty); }
		/// <summary>
		/// These do nothing here. In DevExpress they open and close the Customization Form.
		/// </summary>
		public void ShowCustomization() { }
		public void HideCustomization() { }
		/// <summary>
		/// This does nothing here, and neither does GridColumn.BestFit. In DevExpress they resize
		/// columns to fit their content.
		/// </summary>
		public void BestFitColumns() { }
		/// <summary>
		/// This copies nothing here, and copyEvents is ignored. In DevExpress it copies the other
		/// view's settings, and its event handlers too when copyEvents is true.
		/// </summary>
		public void Assign(BaseView view, bool copyEvents) { }
		public OptionsLayoutGrid OptionsLayout { get; } = new OptionsLayoutGrid();
	}

	public class OptionsLayoutGrid
	{
		public OptionsLayoutColumns Columns { get; } = new OptionsLayoutColumns();
		public bool StoreAllOptions { get; set; }
		public bool StoreAppearance { get; set; }
	}
	public class OptionsLayoutColumns
	{
		public bool AddNewColumns { get; set; } = true;
		public bool StoreAllOptions { get; set; }
		public bool StoreAppearance { get; set; }
	}
}
