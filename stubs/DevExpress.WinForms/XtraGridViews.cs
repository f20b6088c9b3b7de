// Stand-in for DevExpress.XtraGrid.Views.Grid / .BandedGrid and the grid's registrators, view infos, painters
// and customization forms. A plain stand-in: the views keep options, bands and grouping as callers set them;
// painters and view infos draw and measure nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraGrid.Views.Grid.Customization;
using DevExpress.XtraGrid.Views.Base.ViewInfo;

namespace DevExpress.XtraGrid.Views.Grid
{
	public enum DrawFocusRectStyle { None, CellFocus, RowFocus, RowFullFocus }
	public enum GroupFooterShowMode { Hidden, VisibleIfExpanded, VisibleAlways }
	public enum NewItemRowPosition { None, Top, Bottom }
	public enum GridMultiSelectMode { RowSelect, CellSelect, CheckBoxRowSelect }
	public enum GridMenuType { User, Summary, Column, Group, Row }

	public class GridOptionsView
	{
		public bool ShowGroupPanel { get; set; } = true;
		public bool ShowIndicator { get; set; } = true;
		public bool ShowAutoFilterRow { get; set; }
		public bool ShowColumnHeaders { get; set; } = true;
		public bool ShowColumns { get; set; } = true;
		public bool ShowDetailButtons { get; set; } = true;
		public bool ShowFooter { get; set; }
		public bool ShowGroupExpandCollapseButtons { get; set; } = true;
		public bool ShowHorzLines { get; set; } = true;
		public bool ShowVertLines { get; set; } = true;
		public bool ColumnAutoWidth { get; set; } = true;
		public bool EnableAppearanceEvenRow { get; set; }
		public bool EnableAppearanceOddRow { get; set; }
		public bool ShowPreview { get; set; }
		public GroupFooterShowMode GroupFooterShowMode { get; set; }
		public NewItemRowPosition NewItemRowPosition { get; set; }
		public ShowFilterPanelMode ShowFilterPanelMode { get; set; }
	}
	public class GridOptionsBehavior
	{
		public bool Editable { get; set; } = true;
		public bool ReadOnly { get; set; }
		public bool AllowIncrementalSearch { get; set; }
		public bool AutoPopulateColumns { get; set; } = true;
		public bool KeepFocusedRowOnUpdate { get; set; } = true;
		public bool AllowExpandOnDblClick { get; set; } = true;
		public bool ImmediateUpdateRowPosition { get; set; } = true;
	}
	public class GridOptionsSelection
	{
		public bool MultiSelect { get; set; }
		public GridMultiSelectMode MultiSelectMode { get; set; }
		public bool EnableAppearanceFocusedCell { get; set; } = true;
		public bool EnableAppearanceFocusedRow { get; set; } = true;
		public bool InvertSelection { get; set; }
		public bool UseIndicatorForSelection { get; set; } = true;
	}
	public class GridOptionsCustomization
	{
		public bool AllowColumnMoving { get; set; } = true;
		public bool AllowColumnResizing { get; set; } = true;
		public bool AllowFilter { get; set; } = true;
		public bool AllowGroup { get; set; } = true;
		public bool AllowSort { get; set; } = true;
	}
	public class GridOptionsMenu
	{
		public bool EnableColumnMenu { get; set; } = true;
		public bool EnableFooterMenu { get; set; } = true;
		public bool EnableGroupPanelMenu { get; set; } = true;
	}
	public class GridOptionsFilter
	{
		public bool AllowFilterEditor { get; set; } = true;
		public bool AllowMRUFilterList { get; set; } = true;
		public bool AllowColumnMRUFilterList { get; set; } = true;
	}
	public class GridOptionsNavigation
	{
		public bool EnterMoveNextColumn { get; set; }
	}
	public class GridOptionsHint
	{
	}
	public class GridOptionsPrint
	{
		public bool AutoWidth { get; set; } = true;
	}
	public class GridOptionsDetail
	{
	}

	public class CustomRowCellEditEventArgs : EventArgs
	{
		public CustomRowCellEditEventArgs(int rowHandle, GridColumn column, RepositoryItem repositoryItem) { RowHandle = rowHandle; Column = column; RepositoryItem = repositoryItem; }
		public int RowHandle { get; private set; }
		public GridColumn Column { get; private set; }
		public RepositoryItem RepositoryItem { get; set; }
		public object CellValue { get; set; }
	}
	public delegate void CustomRowCellEditEventHandler(object sender, CustomRowCellEditEventArgs e);

	public class RowStyleEventArgs : EventArgs
	{
		public RowStyleEventArgs(int rowHandle, AppearanceObject appearance, GridRowCellState state) { RowHandle = rowHandle; Appearance = appearance; State = state; }
		public int RowHandle { get; private set; }
		public AppearanceObject Appearance { get; private set; }
		public GridRowCellState State { get; private set; }
	}
	public delegate void RowStyleEventHandler(object sender, RowStyleEventArgs e);


	[Flags]
	public enum GridRowCellState { Default = 0, Dirty = 1, Focused = 2, Selected = 4, FocusedCell = 8, GridFocused = 16, Hot = 32, Pressed = 64, Even = 128, Odd = 256, FocusedAndGridFocused = 18 }

	public class RowHeightEventArgs : EventArgs
	{
		public RowHeightEventArgs(int rowHandle, int rowHeight) { RowHandle = rowHandle; RowHeight = rowHeight; }
		public int RowHandle { get; private set; }
		public int RowHeight { get; set; }
	}
	public delegate void RowHeightEventHandler(object sender, RowHeightEventArgs e);

	public class GroupLevelStyleEventArgs : EventArgs
	{
		public GroupLevelStyleEventArgs(int level, AppearanceObject levelAppearance) { Level = level; LevelAppearance = levelAppearance; }
		public int Level { get; private set; }
		public AppearanceObject LevelAppearance { get; private set; }
	}
	public delegate void GroupLevelStyleEventHandler(object sender, GroupLevelStyleEventArgs e);

	public class PopupMenuShowingEventArgs : EventArgs
	{
		public PopupMenuShowingEventArgs(GridMenuType menuType, DevExpress.XtraGrid.Menu.GridViewMenu menu, GridHitInfo hitInfo) { MenuType = menuType; Menu = menu; HitInfo = hitInfo; Allow = true; }
		public GridMenuType MenuType { get; private set; }
		public DevExpress.XtraGrid.Menu.GridViewMenu Menu { get; set; }
		public GridHitInfo HitInfo { get; private set; }
		public Point Point { get; set; }
		public bool Allow { get; set; }
	}
	public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);

	public class GridMenuEventArgs : PopupMenuShowingEventArgs
	{
		public GridMenuEventArgs(GridMenuType menuType, DevExpress.XtraGrid.Menu.GridViewMenu menu, GridHitInfo hitInfo) : base(menuType, menu, hitInfo) { }
	}
	public delegate void GridMenuEventHandler(object sender, GridMenuEventArgs e);

	public class GridMenuItemClickEventArgs : EventArgs
	{
		public GridMenuItemClickEventArgs(GridColumn column, GridMenuType menuType, DevExpress.Utils.Menu.DXMenuItem item) { Column = column; MenuType = menuType; DXMenuItem = item; }
		public GridColumn Column { get; private set; }
		public GridMenuType MenuType { get; private set; }
		public DevExpress.Utils.Menu.DXMenuItem DXMenuItem { get; private set; }
		public GridSummaryItem SummaryItem { get; set; }
		public SummaryItemType SummaryType { get; set; }
		public bool Handled { get; set; }
	}
	public delegate void GridMenuItemClickEventHandler(object sender, GridMenuItemClickEventArgs e);

	/// <summary>A table of rows and columns with grouping and summaries, as callers configure it.</summary>
	public class GridView : ColumnView
	{
		GridViewInfo viewInfo;
		public GridView() { }
		public GridView(GridControl grid) { GridControl = grid; }
		public GridOptionsView OptionsView { get; } = new GridOptionsView();
		public GridOptionsBehavior OptionsBehavior { get; } = new GridOptionsBehavior();
		public GridOptionsSelection OptionsSelection { get; } = new GridOptionsSelection();
		public GridOptionsCustomization OptionsCustomization { get; } = new GridOptionsCustomization();
		public GridOptionsMenu OptionsMenu { get; } = new GridOptionsMenu();
		public GridOptionsFilter OptionsFilter { get; } = new GridOptionsFilter();
		public new GridViewAppearances Appearance { get { return (GridViewAppearances)base.Appearance; } }
		/// <summary>
		/// In DevExpress, PaintAppearance holds the appearance actually used for painting, which
		/// can differ from Appearance. This stub returns the same Appearance object.
		/// </summary>
		public new GridViewAppearances PaintAppearance { get { return (GridViewAppearances)base.Appearance; } }
		public GridGroupSummaryItemCollection GroupSummary { get; } = new GridGroupSummaryItemCollection();
		public GroupSummarySortInfoCollection GroupSummarySortInfo { get; } = new GroupSummarySortInfoCollection();
		public DrawFocusRectStyle FocusRectStyle { get; set; }
		public object Images { get; set; }
		public GroupFooterShowMode GroupFooterShowMode { get { return OptionsView.GroupFooterShowMode; } set { OptionsView.GroupFooterShowMode = value; } }
		public string GroupFormat { get; set; } = "{0}: [#image]{1} {2}";
		public string PreviewFieldName { get; set; }
		public int RowHeight { get; set; } = -1;
		public int ColumnPanelRowHeight { get; set; } = -1;
		public int FooterPanelHeight { get; set; } = -1;
		public int FixedLineWidth { get; set; } = 2;
		public ScrollVisibility HorzScrollVisibility { get; set; }
		public int GroupCount { get { int n = 0; foreach (GridColumn c in Columns) if (c.GroupIndex >= 0) n++; return n; } }
		public ReadOnlyCollection<GridColumn> GroupedColumns
		{
			get
			{
				List<GridColumn> list = new List<GridColumn>();
				foreach (GridColumn c in Columns) if (c.GroupIndex >= 0) list.Add(c);
				list.Sort(delegate(GridColumn a, GridColumn b) { return a.GroupIndex.CompareTo(b.GroupIndex); });
				return list.AsReadOnly();
			}
		}
		public bool IsCustomizationFormVisible { get; private set; }
		public Rectangle CustomizationFormBounds { get; set; }
		public CustomizationForm CustomizationForm { get; private set; }
		public event CustomRowCellEditEventHandler CustomRowCellEdit;
		public event RowStyleEventHandler RowStyle;
		public event RowCellCustomDrawEventHandler CustomDrawCell;
		public event RowObjectCustomDrawEventHandler CustomDrawGroupRow;
		public event FooterCellCustomDrawEventHandler CustomDrawFooterCell;
		public event ColumnHeaderCustomDrawEventHandler CustomDrawColumnHeader;
		public event RowHeightEventHandler CalcRowHeight;
		public event GroupLevelStyleEventHandler GroupLevelStyle;
		public event PopupMenuShowingEventHandler PopupMenuShowing;
		public event GridMenuEventHandler ShowGridMenu;
		public event GridMenuItemClickEventHandler GridMenuItemClick;
		public event DragObjectStartEventHandler DragObjectStart;
		public event DragObjectOverEventHandler DragObjectOver;
		public event DragObjectDropEventHandler DragObjectDrop;
		public event EventHandler ShowCustomizationForm;
		protected GridViewInfo ViewInfo { get { return viewInfo ?? (viewInfo = CreateViewInfo()); } }
		protected virtual GridViewInfo CreateViewInfo() { return new GridViewInfo(this); }
		public BaseViewInfo GetViewInfo() { return ViewInfo; }
		/// <summary>
		/// This stub only records the point, so HitTest stays None and IsValid is false. DevExpress
		/// works out which grid element lies under the point.
		/// </summary>
		public GridHitInfo CalcHitInfo(Point pt) { return new GridHitInfo { HitPoint = pt }; }
		public GridHitInfo CalcHitInfo(int x, int y) { return CalcHitInfo(new Point(x, y)); }
		/// <summary>
		/// Always 0 in this stub. DevExpress returns the real indent of the column.
		/// </summary>
		public int GetColumnIndent(GridColumn column) { return 0; }
		protected virtual int GetColumnMinWidth(GridColumn column) { return column.MinWidth; }
		/// <summary>
		/// The expand and collapse methods below do nothing in this stub, unlike DevExpress, which
		/// changes the expanded state of the group rows.
		/// </summary>
		public void ExpandAllGroups() { }
		public void ExpandGroupRow(int rowHandle) { }
		public void CollapseGroupRow(int rowHandle) { }
		/// <summary>
		/// Always 0 here, whatever the row. DevExpress returns how deep the row is nested among the
		/// group levels.
		/// </summary>
		public int GetRowLevel(int rowHandle) { return 0; }
		/// <summary>
		/// Both overloads return null in this stub. DevExpress returns the value the group row was
		/// formed by.
		/// </summary>
		public object GetGroupRowValue(int rowHandle) { return null; }
		public object GetGroupRowValue(int rowHandle, GridColumn column) { return null; }
		/// <summary>
		/// Both overloads return an empty string here. DevExpress formats the group summaries of
		/// the row.
		/// </summary>
		public string GetGroupSummaryDisplayText(int rowHandle) { return ""; }
		public string GetGroupSummaryDisplayText(int rowHandle, GridGroupSummaryItem item) { return ""; }
		public int GetNextVisibleRow(int rowHandle) { return rowHandle + 1; }
		public int GetDataRowHandleByGroupRowHandle(int groupRowHandle) { return IsGroupRow(groupRowHandle) ? GridControl.InvalidRowHandle : groupRowHandle; }
		/// <summary>
		/// The master-detail members below report no details and do nothing in this stub.
		/// DevExpress checks and opens the row's detail views.
		/// </summary>
		public bool CanExpandMasterRow(int rowHandle) { return false; }
		public bool CanCollapseMasterRowEx(int rowHandle, int relationIndex) { return false; }
		public void ExpandMasterRow(int rowHandle) { }
		public void CollapseMasterRow(int rowHandle) { }
		public int GetColumnLeftCoord(GridColumn column)
		{
			int x = 0;
			foreach (GridColumn c in VisibleColumns) { if (c == column) return x; x += c.Width; }
			return -1;
		}
		protected virtual CustomizationForm CreateCustomizationForm() { return new CustomizationForm(this); }
		public new void ShowCustomization()
		{
			if (CustomizationForm == null)
				CustomizationForm = CreateCustomizationForm();
			IsCustomizationFormVisible = true;
			if (ShowCustomizationForm != null) ShowCustomizationForm(this, EventArgs.Empty);
			CustomizationForm.ShowCustomization(CustomizationFormBounds.Location);
		}
		public new void HideCustomization()
		{
			if (CustomizationForm == null) return;
			IsCustomizationFormVisible = false;
			CustomizationForm.Hide();
		}
		public void ColumnsCustomization() { ShowCustomization(); }
		public void ColumnsCustomization(Point location) { CustomizationFormBounds = new Rectangle(location, CustomizationFormBounds.Size); ShowCustomization(); }
		public void DestroyCustomization() { HideCustomization(); if (CustomizationForm != null) { CustomizationForm.Dispose(); CustomizationForm = null; } }
		/// <summary>
		/// This does nothing in this stub. DevExpress puts the selected rows on the clipboard.
		/// </summary>
		public void CopyToClipboard() { }
		public void UpdateSummary() { }
	}

	public enum ScrollVisibility { Never, Always, Auto }

	public class GroupSummarySortInfo
	{
		public GroupSummarySortInfo(GridSummaryItem item, GridColumn groupColumn, ColumnSortOrder sortOrder) { SummaryItem = item; GroupColumn = groupColumn; SortOrder = sortOrder; }
		public GridSummaryItem SummaryItem { get; private set; }
		public GridColumn GroupColumn { get; private set; }
		public ColumnSortOrder SortOrder { get; set; }
	}
	public class GroupSummarySortInfoCollection : Collection<GroupSummarySortInfo>
	{
		public GroupSummarySortInfo Add(GridSummaryItem item, ColumnSortOrder sortOrder, GridColumn groupColumn) { GroupSummarySortInfo i = new GroupSummarySortInfo(item, groupColumn, sortOrder); Add(i); return i; }
		public GroupSummarySortInfo Add(GridSummaryItem item, ColumnSortOrder sortOrder) { return Add(item, sortOrder, null); }
	}

}

namespace DevExpress.XtraGrid.Views.Grid.Customization
{
	/// <summary>The column chooser window of a view (an empty tool window here).</summary>
	public class CustomizationForm : Form
	{
		public CustomizationForm(DevExpress.XtraGrid.Views.Grid.GridView view) { View = view; FormBorderStyle = FormBorderStyle.SizableToolWindow; ShowInTaskbar = false; Text = "Customization"; }
		public DevExpress.XtraGrid.Views.Grid.GridView View { get; private set; }
		public Control ControlOwner { get { return View.GridControl; } }
		public virtual void ShowCustomization(Point location)
		{
			StartPosition = FormStartPosition.Manual;
			Location = location;
			Show(ControlOwner == null ? null : ControlOwner.FindForm());
		}
	}
}

namespace DevExpress.XtraGrid.Views.Base.ViewInfo
{
	public class BaseViewInfo
	{
		public BaseViewInfo(BaseView view) { View = view; }
		public BaseView View { get; private set; }
		public Rectangle Bounds { get; set; }
		/// <summary>
		/// Always true in this stub. DevExpress reports whether the layout has been calculated.
		/// </summary>
		public bool IsReady { get { return true; } }
	}
	public class BaseHitInfo
	{
		public Point HitPoint { get; set; }
	}
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
	using DevExpress.XtraGrid.Views.Grid;
	public enum GridHitTest { None, Column, ColumnEdge, ColumnFilterButton, ColumnPanel, RowCell, RowIndicator, RowGroupButton, Row, RowPreview, RowEdge, GroupPanel, GroupPanelColumn, Footer, CellButton, EmptyRow, FilterPanel, FilterPanelCloseButton, HScrollBar, VScrollBar, Band, BandEdge, BandPanel, MasterTabPageHeader, ViewCaption, FixedLeftDiv, FixedRightDiv, RowFooter, ColumnButton, GroupPanelColumnFilterButton }

	/// <summary>What lies at a point of the grid (nothing, in this stand-in that lays out nothing).</summary>
	public class GridHitInfo : DevExpress.XtraGrid.Views.Base.ViewInfo.BaseHitInfo
	{
		public GridHitInfo() { RowHandle = GridControl.InvalidRowHandle; }
		public GridHitTest HitTest { get; set; }
		public int RowHandle { get; set; }
		public GridColumn Column { get; set; }
		public DevExpress.XtraGrid.Views.BandedGrid.GridBand Band { get; set; }
		public BaseView View { get; set; }
		public bool IsValid { get { return HitTest != GridHitTest.None; } }
		public bool InRow { get { return HitTest == GridHitTest.Row || HitTest == GridHitTest.RowCell || HitTest == GridHitTest.RowIndicator || HitTest == GridHitTest.RowGroupButton; } }
		public bool InRowCell { get { return HitTest == GridHitTest.RowCell; } }
		public bool InColumn { get { return HitTest == GridHitTest.Column || HitTest == GridHitTest.ColumnEdge || HitTest == GridHitTest.ColumnFilterButton; } }
		public bool InColumnPanel { get { return InColumn || HitTest == GridHitTest.ColumnPanel; } }
	}

	[Flags]
	public enum GridRowInfoState { None = 0, Focused = 1, Selected = 2, Hot = 4, Pressed = 8, Dirty = 16 }

	public class GridCellInfo
	{
		public GridCellInfo(GridRowInfo rowInfo, GridColumn column) { RowInfo = rowInfo; Column = column; }
		public GridRowInfo RowInfo { get; private set; }
		public GridColumn Column { get; private set; }
		public int RowHandle { get { return RowInfo == null ? GridControl.InvalidRowHandle : RowInfo.RowHandle; } }
		public Rectangle Bounds { get; set; }
		public object CellValue { get; set; }
		public AppearanceObject Appearance { get; } = new AppearanceObject();
	}

	public class GridRowInfo
	{
		public int RowHandle { get; set; }
		public Rectangle Bounds { get; set; }
		public Rectangle DataBounds { get; set; }
		public int Level { get; set; }
		public bool IsGroupRow { get; set; }
		public GridRowInfoState RowState { get; set; }
		public GridViewInfo ViewInfo { get; set; }
		public AppearanceObject Appearance { get; } = new AppearanceObject();
	}

	public class GridGroupRowInfo : GridRowInfo
	{
		public bool GroupExpanded { get; set; }
		public Rectangle ButtonBounds { get; set; }
		public Rectangle TextBounds { get; set; }
		public GridColumn Column { get; set; }
		public object EditValue { get; set; }
		public string DisplayText { get; set; }
		public AppearanceObject AppearanceGroupButton { get; } = new AppearanceObject();
		public object EditorInfo { get; set; }
		public object CreateEditorInfo() { return EditorInfo; }
		public object CreatePainter() { return null; }
	}

	/// <summary>The layout of a grid view (empty: the stand-in lays out nothing).</summary>
	public class GridViewInfo : DevExpress.XtraGrid.Views.Base.ViewInfo.BaseViewInfo
	{
		public GridViewInfo(GridView view) : base(view) { }
		public new GridView View { get { return (GridView)base.View; } }
		public List<GridRowInfo> RowsInfo { get; } = new List<GridRowInfo>();
		public GridRowInfo GetGridRowInfo(int rowHandle)
		{
			foreach (GridRowInfo r in RowsInfo)
				if (r.RowHandle == rowHandle)
					return r;
			return null;
		}
		public GridHitInfo CalcHitInfo(Point pt) { return View.CalcHitInfo(pt); }
		public int GetColumnLeftCoord(GridColumn column) { return View.GetColumnLeftCoord(column); }
		public GridCellInfo GetGridCellInfo(int rowHandle, GridColumn column)
		{
			GridRowInfo row = GetGridRowInfo(rowHandle);
			return row == null ? null : new GridCellInfo(row, column);
		}
		public DevExpress.XtraGrid.Drawing.GridColumnsInfo ColumnsInfo { get; } = new DevExpress.XtraGrid.Drawing.GridColumnsInfo();
		public DevExpress.XtraGrid.Drawing.GridColumnInfoArgs CalcColumnHitInfo(Point pt, DevExpress.XtraGrid.Drawing.GridColumnsInfo columns)
		{
			foreach (DevExpress.XtraGrid.Drawing.GridColumnInfoArgs c in columns)
				if (c.Bounds.Contains(pt))
					return c;
			return null;
		}
	}
}

namespace DevExpress.XtraGrid.Views.Grid.Drawing
{
	/// <summary>Paints the elements of a grid view (draws nothing here).</summary>
	public class GridElementsPainter
	{
		public GridElementsPainter(BaseView view) { View = view; }
		public BaseView View { get; private set; }
		DevExpress.XtraGrid.Drawing.GridGroupRowPainter groupRow;
		public DevExpress.XtraGrid.Drawing.GridGroupRowPainter GroupRow { get { return groupRow ?? (groupRow = CreateGroupRowPainter()); } }
		protected virtual DevExpress.XtraGrid.Drawing.GridGroupRowPainter CreateGroupRowPainter() { return new DevExpress.XtraGrid.Drawing.GridGroupRowPainter(this); }
		public DevExpress.Utils.Drawing.OpenCloseButtonObjectPainter OpenCloseButton { get; } = new DevExpress.Utils.Drawing.OpenCloseButtonObjectPainter();
	}
	public class GridPainter
	{
		public GridPainter(DevExpress.XtraGrid.Views.Grid.GridView view) { View = view; }
		public DevExpress.XtraGrid.Views.Grid.GridView View { get; private set; }
	}
}

namespace DevExpress.XtraGrid.Drawing
{
	public class GridGroupRowPainter
	{
		public GridGroupRowPainter(DevExpress.XtraGrid.Views.Grid.Drawing.GridElementsPainter elementsPainter) { ElementsPainter = elementsPainter; }
		public DevExpress.XtraGrid.Views.Grid.Drawing.GridElementsPainter ElementsPainter { get; private set; }
		/// <summary>
		/// This method and DrawGroupRowBackground below have empty bodies in this stub, so nothing
		/// is painted. DevExpress draws the group row.
		/// </summary>
		public virtual void DrawObject(object info) { }
		/// <summary>Fills a group row with its appearance's back color.</summary>
		public void DrawGroupRowBackground(DevExpress.XtraGrid.Views.Grid.ViewInfo.GridGroupRowInfo info) { }
		public Rectangle GetGroupClientBounds(DevExpress.XtraGrid.Views.Grid.ViewInfo.GridGroupRowInfo info) { return info.DataBounds; }
	}

	public class GridColumnInfoArgs
	{
		public GridColumnInfoArgs(GridColumn column) { Column = column; }
		public GridColumn Column { get; private set; }
		public Rectangle Bounds { get; set; }
		public string Caption { get; set; }
	}

	public class GridColumnsInfo : Collection<GridColumnInfoArgs>
	{
		public GridColumnInfoArgs this[GridColumn column] { get { foreach (GridColumnInfoArgs c in this) if (c.Column == column) return c; return null; } }
	}

	public class GridFilterPanelInfoArgs
	{
		public Rectangle Bounds { get; set; }
		public Rectangle TextBounds { get; set; }
		public string DisplayText { get; set; }
		public AppearanceObject Appearance { get; } = new AppearanceObject();
	}
}

namespace DevExpress.XtraGrid.Registrator
{
	public class ViewPaintStyle
	{
		public virtual string Name { get { return "Default"; } }
		public virtual DevExpress.XtraGrid.Views.Grid.Drawing.GridElementsPainter CreateElementsPainter(BaseView view) { return new DevExpress.XtraGrid.Views.Grid.Drawing.GridElementsPainter(view); }
	}
	public class PaintStyleCollection : Collection<ViewPaintStyle>
	{
		public ViewPaintStyle this[string name]
		{
			get
			{
				foreach (ViewPaintStyle s in this)
					if (s.Name == name)
						return s;
				return null;
			}
		}
	}
	/// <summary>Registers a kind of view and its paint styles with the grid.</summary>
	public class BaseInfoRegistrator
	{
		readonly PaintStyleCollection paintStyles = new PaintStyleCollection();
		bool registered;
		public PaintStyleCollection PaintStyles
		{
			get
			{
				if (!registered) { registered = true; RegisterViewPaintStyles(); }
				return paintStyles;
			}
		}
		protected virtual void RegisterViewPaintStyles() { paintStyles.Add(new ViewPaintStyle()); }
		public virtual string ViewName { get { return "BaseView"; } }
		public virtual BaseView CreateView(GridControl grid) { return null; }
	}
	public class GridInfoRegistrator : BaseInfoRegistrator
	{
		public override string ViewName { get { return "GridView"; } }
		public override BaseView CreateView(GridControl grid) { return new DevExpress.XtraGrid.Views.Grid.GridView(grid); }
	}
	public class GridPaintStyle : ViewPaintStyle { }
	public class BandedGridPaintStyle : GridPaintStyle
	{
		public override DevExpress.XtraGrid.Views.Grid.Drawing.GridElementsPainter CreateElementsPainter(BaseView view) { return new DevExpress.XtraGrid.Views.BandedGrid.Drawing.BandedGridElementsPainter(view); }
	}
	public class BandedGridInfoRegistrator : GridInfoRegistrator
	{
		public override string ViewName { get { return "BandedGridView"; } }
		protected override void RegisterViewPaintStyles() { PaintStyles.Add(new BandedGridPaintStyle()); }
		public override BaseView CreateView(GridControl grid) { DevExpress.XtraGrid.Views.BandedGrid.BandedGridView v = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridView(); v.GridControl = grid; return v; }
	}
	public class InfoCollection : Collection<BaseInfoRegistrator>
	{
		public BaseInfoRegistrator this[string viewName]
		{
			get
			{
				foreach (BaseInfoRegistrator r in this)
					if (r.ViewName == viewName)
						return r;
				return null;
			}
		}
	}
}

namespace DevExpress.XtraGrid.Views.BandedGrid
{
	using DevExpress.XtraGrid.Views.Grid;

	public class BandedGridColumn : GridColumn
	{
		public GridBand OwnerBand { get; set; }
		public int RowIndex { get; set; }
		public int RowCount { get; set; } = 1;
		public int ColIndex { get { return OwnerBand == null ? -1 : OwnerBand.Columns.IndexOf(this); } }
		public new BandedGridView View { get { return base.View as BandedGridView; } }
	}

	public class BandedGridColumnCollection : GridColumnCollection
	{
		public BandedGridColumnCollection(ColumnView view) : base(view) { }
		public new BandedGridColumn this[int index] { get { return (BandedGridColumn)base[index]; } }
		public new BandedGridColumn this[string fieldName] { get { return (BandedGridColumn)base[fieldName]; } }
		public void AddRange(BandedGridColumn[] columns) { foreach (BandedGridColumn c in columns) Add(c); }
	}

	/// <summary>The columns shown under one band; adding a column makes it the band's.</summary>
	public class GridBandColumnCollection : Collection<BandedGridColumn>
	{
		readonly GridBand band;
		internal GridBandColumnCollection(GridBand band) { this.band = band; }
		public void AddRange(BandedGridColumn[] columns) { foreach (BandedGridColumn c in columns) Add(c); }
		/// <summary>Moves (or adds) a column to the given position of the band.</summary>
		public void MoveTo(int newIndex, BandedGridColumn column)
		{
			if (column.OwnerBand != null && column.OwnerBand != band) column.OwnerBand.Columns.Remove(column);
			Remove(column);
			Insert(Math.Max(0, Math.Min(newIndex, Count)), column);
		}
		protected override void InsertItem(int index, BandedGridColumn item) { base.InsertItem(index, item); item.OwnerBand = band; }
		protected override void RemoveItem(int index) { if (this[index].OwnerBand == band) this[index].OwnerBand = null; base.RemoveItem(index); }
	}

	public class OptionsBand
	{
		public bool ShowCaption { get; set; } = true;
		public bool AllowMove { get; set; } = true;
		public bool AllowSize { get; set; } = true;
		public bool FixedWidth { get; set; }
		public bool ShowInCustomizationForm { get; set; } = true;
	}

	public class GridBand : Component
	{
		readonly GridBandColumnCollection columns;
		readonly GridBandCollection children;
		public GridBand() { columns = new GridBandColumnCollection(this); children = new GridBandCollection(null, this); Width = 75; }
		public string Name { get; set; }
		public string Caption { get; set; }
		public string CustomizationCaption { get; set; }
		public int Width { get; set; }
		public int MinWidth { get; set; }
		public bool Visible { get; set; } = true;
		public int VisibleIndex { get; set; }
		public int RowCount { get; set; } = 1;
		public int ImageIndex { get; set; } = -1;
		public object Tag { get; set; }
		public string ToolTip { get; set; }
		public FixedStyle Fixed { get; set; }
		public GridBandColumnCollection Columns { get { return columns; } }
		public GridBandCollection Children { get { return children; } }
		public bool HasChildren { get { return children.Count > 0; } }
		public GridBand ParentBand { get; internal set; }
		public GridBandCollection Collection { get; internal set; }
		public int VisibleWidth { get { if (!Visible) return 0; if (children.Count == 0) return Width; int w = 0; foreach (GridBand b in children) w += b.VisibleWidth; return w; } }
		public BandedGridView View { get; internal set; }
		public OptionsBand OptionsBand { get; } = new OptionsBand();
		public AppearanceObjectEx AppearanceHeader { get; } = new AppearanceObjectEx();
		public int Index { get { return ParentBand != null ? ParentBand.Children.IndexOf(this) : View != null ? View.Bands.IndexOf(this) : -1; } }
		public string GetTextCaption() { return Caption ?? ""; }
		public override string ToString() { return GetTextCaption(); }
	}

	public class GridBandCollection : Collection<GridBand>
	{
		readonly BandedGridView view;
		readonly GridBand parent;
		public GridBandCollection(BandedGridView view, GridBand parent) { this.view = view; this.parent = parent; }
		public void AddRange(GridBand[] bands) { foreach (GridBand b in bands) Add(b); }
		public GridBand this[string name]
		{
			get
			{
				foreach (GridBand b in this)
					if (b.Name == name || b.Caption == name)
						return b;
				return null;
			}
		}
		protected override void InsertItem(int index, GridBand item) { base.InsertItem(index, item); item.Collection = this; item.ParentBand = parent; item.View = view ?? (parent == null ? null : parent.View); }
		/// <summary>Moves a band to the given position among its siblings.</summary>
		public void MoveTo(int newIndex, GridBand band)
		{
			if (band.Collection != null && band.Collection != this) band.Collection.Remove(band);
			Remove(band);
			Insert(Math.Max(0, Math.Min(newIndex, Count)), band);
		}
	}

	/// <summary>A grid view whose column headers stand under bands.</summary>
	public class BandedGridView : GridView
	{
		readonly GridBandCollection bands;
		public BandedGridView() { bands = new GridBandCollection(this, null); }
		public BandedGridView(GridControl grid) : this() { GridControl = grid; }
		protected override GridColumnCollection CreateColumnCollection() { return new BandedGridColumnCollection(this); }
		public new BandedGridColumnCollection Columns { get { return (BandedGridColumnCollection)base.Columns; } }
		public GridBandCollection Bands { get { return bands; } }
		public OptionsBand OptionsBand { get; } = new OptionsBand();
		protected override GridViewInfo CreateViewInfo() { return new DevExpress.XtraGrid.Views.BandedGrid.ViewInfo.BandedGridViewInfo(this); }
		protected new DevExpress.XtraGrid.Views.BandedGrid.ViewInfo.BandedGridViewInfo ViewInfo { get { return (DevExpress.XtraGrid.Views.BandedGrid.ViewInfo.BandedGridViewInfo)base.ViewInfo; } }
		protected override CustomizationForm CreateCustomizationForm() { return new DevExpress.XtraGrid.Views.BandedGrid.Customization.BandedCustomizationForm(this); }
		public new DevExpress.XtraGrid.Views.BandedGrid.ViewInfo.BandedGridHitInfo CalcHitInfo(Point pt) { return new DevExpress.XtraGrid.Views.BandedGrid.ViewInfo.BandedGridHitInfo { HitPoint = pt }; }
		public new DevExpress.XtraGrid.Views.BandedGrid.ViewInfo.BandedGridHitInfo CalcHitInfo(int x, int y) { return CalcHitInfo(new Point(x, y)); }
	}

	public class AdvBandedGridView : BandedGridView { }
}

namespace DevExpress.XtraGrid.Views.BandedGrid.ViewInfo
{
	public class BandedGridViewInfo : DevExpress.XtraGrid.Views.Grid.ViewInfo.GridViewInfo
	{
		public BandedGridViewInfo(BandedGridView view) : base(view) { }
		public new BandedGridView View { get { return (BandedGridView)base.View; } }
	}
	public class BandedGridHitInfo : DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo { }
}

namespace DevExpress.XtraGrid.Views.BandedGrid.Drawing
{
	public class BandedGridElementsPainter : DevExpress.XtraGrid.Views.Grid.Drawing.GridElementsPainter
	{
		public BandedGridElementsPainter(BaseView view) : base(view) { }
	}
	public class BandedGridWindowsXPElementsPainter : BandedGridElementsPainter
	{
		public BandedGridWindowsXPElementsPainter(BaseView view) : base(view) { }
	}
}

namespace DevExpress.XtraGrid.Views.BandedGrid.Customization
{
	public class BandedCustomizationForm : DevExpress.XtraGrid.Views.Grid.Customization.CustomizationForm
	{
		public BandedCustomizationForm(BandedGridView view) : base(view) { }
	}
}

namespace DevExpress.XtraGrid.Menu
{
	/// <summary>The context menu of a grid view: the items callers add.</summary>
	public class GridViewMenu : DevExpress.Utils.Menu.DXPopupMenu
	{
		public GridViewMenu(DevExpress.XtraGrid.Views.Grid.GridView view) { View = view; }
		public DevExpress.XtraGrid.Views.Grid.GridView View { get; private set; }
	}
}

namespace DevExpress.XtraGrid.Localization
{
	/// <summary>Identifies the captions of the grid's own menu items (kept as the items' tags).</summary>
	public enum GridStringId
	{
		MenuColumnSortAscending, MenuColumnSortDescending, MenuColumnClearSorting, MenuColumnGroup, MenuColumnUnGroup,
		MenuColumnColumnCustomization, MenuColumnBestFit, MenuColumnBestFitAllColumns, MenuColumnFilter, MenuColumnFilterEditor,
		MenuColumnClearFilter, MenuColumnGroupBox, MenuColumnRemoveColumn, MenuGroupPanelFullExpand, MenuGroupPanelFullCollapse,
		MenuGroupPanelClearGrouping, MenuFooterSum, MenuFooterMin, MenuFooterMax, MenuFooterCount, MenuFooterAverage, MenuFooterNone,
		MenuColumnAutoFilterRowShow, MenuColumnAutoFilterRowHide, MenuColumnFindFilterShow, MenuColumnFindFilterHide
	}
}
