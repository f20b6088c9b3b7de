// Stand-in for smaller DevExpress WinForms namespaces that the project's files import: the list-box view info
// (item bounds through the wrapped ListBox) and one plain type for each namespace whose types the project's
// files only name in using directives, so that those directives resolve.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraEditors.ViewInfo
{
	/// <summary>Finds the items of a list box by point or index through its ListBox.</summary>
	public class BaseListBoxViewInfo
	{
		readonly BaseListBoxControl owner;
		public BaseListBoxViewInfo(BaseListBoxControl owner) { this.owner = owner; }
		public class ItemInfo
		{
			public ItemInfo(int index, object item, Rectangle bounds) { Index = index; Item = item; Bounds = bounds; }
			public int Index { get; private set; }
			public object Item { get; private set; }
			public Rectangle Bounds { get; private set; }
			public string Text { get { return Convert.ToString(Item); } }
		}
		public ItemInfo GetItemInfoByPoint(Point pt)
		{
			int index = owner.IndexFromPoint(pt);
			return index < 0 ? null : GetItemByIndex(index);
		}
		public ItemInfo GetItemByIndex(int index)
		{
			if (index < 0 || index >= owner.ItemCount) return null;
			return new ItemInfo(index, owner.GetItemValue(index), owner.GetItemRectangle(index));
		}
		public void UpdateObjectState(MouseButtons buttons, Point pt) { }
	}

	/// <summary>The layout of an in-place editor (kept only).</summary>
	public class BaseEditViewInfo
	{
		public Rectangle Bounds { get; set; }
		public object EditValue { get; set; }
		public DevExpress.Utils.AppearanceObject PaintAppearance { get; set; } = new DevExpress.Utils.AppearanceObject();
		public bool AllowTextToolTip { get; set; }
		public DetailLevel DetailLevel { get; set; }
		public DevExpress.LookAndFeel.UserLookAndFeel LookAndFeel { get; set; }
		public string ErrorIconText { get; set; }
		public bool ShowErrorIcon { get; set; }
		public Image ErrorIcon { get; set; }
	}
	public enum DetailLevel { Minimum, Full }
}

namespace DevExpress.XtraEditors.Drawing
{
	public class BaseEditPainter { }
}

namespace DevExpress.XtraGrid.Filter
{
	public class FilterCustomDialog : Form { }
}

namespace DevExpress.XtraGrid.Repository
{
	public class RepositoryItemGridLookUpEdit : DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit { }
}

namespace DevExpress.XtraGrid.Scrolling
{
	public class ScrollInfo { }
}

namespace DevExpress.XtraGrid.Selection
{
	public class SelectionController { }
}

namespace DevExpress.XtraGrid.Views.Layout
{
	public class LayoutView : DevExpress.XtraGrid.Views.Base.ColumnView { }
}

namespace DevExpress.XtraTab.ViewInfo
{
	public class BaseTabControlViewInfo { }
}

namespace DevExpress.XtraTreeList.Data
{
	public class TreeListData { }
}

namespace DevExpress.XtraTreeList.Draggers
{
	public class TreeListDragger { }
}

namespace DevExpress.XtraTreeList.Registrator
{
	public class TreeListRegistrator { }
}

namespace DevExpress.Utils.Design
{
	public class DXDesignTimeHelper { }
}

namespace DevExpress.Utils.Frames
{
	public class NotePanel : Panel { }
}

namespace DevExpress.Utils.Drawing.Animation
{
	/// <summary>The animation state of an in-place editor (kept only; nothing animates).</summary>
	public class EditorAnimationInfo
	{
	}
}

namespace DevExpress.XtraCharts
{
	public class ChartControl : Control { }
}

namespace DevExpress.XtraCharts.Designer
{
	public class ChartDesigner { }
}

namespace DevExpress.XtraNavBar
{
	public class NavBarControl : Control { }
}

namespace DevExpress.XtraLayout
{
	public class LayoutControl : Control { }
}

namespace DevExpress.XtraLayout.Utils
{
	public enum LayoutVisibility { Always, Never, OnlyInCustomization, OnlyInRuntime }
}

namespace DevExpress.XtraPrinting.BarCode
{
	public interface IBarCodeData { }
}

namespace DevExpress.Accessibility
{
	public class BaseAccessible { }
}

namespace DevExpress.AccessibleNames
{
	public static class AccessibleNameProvider { }
}
