// Stand-in for DevExpress.XtraBars (bar manager, bars, bar items, popup menus, docking and ribbon). A plain
// stand-in: it keeps the bars, items, links and dock panels callers set up; items raise ItemClick when
// callers click them (PerformClick), popup menus show as a ContextMenuStrip, dock panels are Panels docked
// in their form; nothing is painted or laid out on its own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
	public enum BarItemVisibility { Always, Never, OnlyInCustomizing, OnlyInRuntime }
	public enum BarButtonStyle { Default, Check, DropDown, CheckDropDown }
	public enum BarItemPaintStyle { Standard, Caption, CaptionInMenu, CaptionGlyph }
	public enum BarDockStyle { None, Left, Top, Right, Bottom, Standalone }
	[Flags]
	public enum BarCanDockStyle { None = 0, Floating = 1, Left = 2, Top = 4, Right = 8, Bottom = 16, Standalone = 32, All = 63 }
	public enum BarStaticItemSize { None, Content, Spring }
	[Flags]
	public enum BarOptionFlags { None = 0, AllowQuickCustomization = 1, AllowDelete = 2, AllowRename = 4, DisableClose = 8, DisableCustomization = 16, DrawDragBorder = 32, DrawSizeGrip = 64, MultiLine = 128, UseWholeRow = 256, Hidden = 512, RotateWhenVertical = 1024, AllowCollapse = 2048, DisableDragging = 4096 }
	[Flags]
	public enum BarLinkUserDefines { None = 0, Caption = 1, Glyph = 2, PaintStyle = 4, Width = 8, KeyTip = 16, AllowHtmlString = 32 }

	public class BarShortcut
	{
		public static readonly BarShortcut Empty = new BarShortcut(Keys.None);
		public BarShortcut(Keys key) { Key = key; }
		public BarShortcut(Shortcut shortcut) { Key = (Keys)shortcut; }
		public Keys Key { get; private set; }
		public override string ToString() { return Key == Keys.None ? "" : new KeysConverter().ConvertToString(Key); }
	}

	public class ItemClickEventArgs : EventArgs
	{
		public ItemClickEventArgs(BarItem item, BarItemLink link) { Item = item; Link = link; }
		public BarItem Item { get; private set; }
		public BarItemLink Link { get; private set; }
	}
	public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

	public class QueryShowPopupMenuEventArgs : CancelEventArgs
	{
		public QueryShowPopupMenuEventArgs(PopupMenu menu, Control control, Point position) { Menu = menu; Control = control; Position = position; }
		public PopupMenu Menu { get; private set; }
		public Control Control { get; private set; }
		public Point Position { get; private set; }
	}
	public delegate void QueryShowPopupMenuEventHandler(object sender, QueryShowPopupMenuEventArgs e);

	/// <summary>A command of a bar or menu: caption, image, state; ItemClick is raised when it is clicked.</summary>
	public class BarItem : Component
	{
		BarManager manager;
		public BarItem() { Visibility = BarItemVisibility.Always; Enabled = true; ImageIndex = -1; LargeImageIndex = -1; ItemShortcut = BarShortcut.Empty; }
		public string Name { get; set; }
		public string Caption { get; set; }
		public string Description { get; set; }
		public string Hint { get; set; }
		public int Id { get; set; }
		public int ImageIndex { get; set; }
		public int LargeImageIndex { get; set; }
		public Image Glyph { get; set; }
		public bool Enabled { get; set; }
		public BarItemVisibility Visibility { get; set; }
		public BarShortcut ItemShortcut { get; set; }
		public BarItemPaintStyle PaintStyle { get; set; }
		public object Tag { get; set; }
		public object SuperTip { get; set; }
		public AppearanceObject Appearance { get; } = new AppearanceObject();
		public object Images { get { return manager == null ? null : manager.Images; } }
		public BarManager Manager
		{
			get { return manager; }
			set { if (manager == value) return; if (manager != null) manager.Items.Remove(this); manager = value; if (value != null && !value.Items.Contains(this)) value.Items.Add(this); }
		}
		internal void SetManager(BarManager m) { manager = m; }
		public event ItemClickEventHandler ItemClick;
		public event ItemClickEventHandler ItemPress;
		public void PerformClick() { PerformClick(null); }
		public virtual void PerformClick(BarItemLink link)
		{
			if (!Enabled)
				return;
			ItemClickEventArgs e = new ItemClickEventArgs(this, link);
			if (ItemPress != null) ItemPress(this, e);
			OnClick(e);
			if (ItemClick != null) ItemClick(this, e);
			if (manager != null) manager.RaiseItemClick(e);
		}
		protected virtual void OnClick(ItemClickEventArgs e) { }
		/// <summary>
		/// Does nothing in this stub, while in DevExpress it redraws the item's links.
		/// </summary>
		public void Refresh() { }
		public override string ToString() { return Caption ?? Name ?? base.ToString(); }
	}

	public class BarButtonItem : BarItem
	{
		public BarButtonItem() { }
		public BarButtonItem(BarManager manager, string caption) { Manager = manager; Caption = caption; }
		public BarButtonItem(BarManager manager, string caption, int imageIndex) : this(manager, caption) { ImageIndex = imageIndex; }
		public BarButtonStyle ButtonStyle { get; set; }
		public bool Down { get; set; }
		public int GroupIndex { get; set; }
		public bool AllowAllUp { get; set; }
		public object DropDownControl { get; set; }
		protected override void OnClick(ItemClickEventArgs e)
		{
			if (ButtonStyle == BarButtonStyle.Check || ButtonStyle == BarButtonStyle.CheckDropDown)
			{
				Down = !Down || (GroupIndex != 0 && !AllowAllUp);
			}
		}
	}

	public class BarCheckItem : BarItem
	{
		bool isChecked;
		public BarCheckItem() { }
		public BarCheckItem(BarManager manager) { Manager = manager; }
		public BarCheckItem(BarManager manager, bool check) : this(manager) { isChecked = check; }
		public int GroupIndex { get; set; }
		public bool Checked
		{
			get { return isChecked; }
			set { if (isChecked == value) return; isChecked = value; if (CheckedChanged != null) CheckedChanged(this, new ItemClickEventArgs(this, null)); }
		}
		public CheckBoxVisibility CheckBoxVisibility { get; set; }
		public event ItemClickEventHandler CheckedChanged;
		protected override void OnClick(ItemClickEventArgs e) { Checked = !Checked || GroupIndex != 0; }
	}

	public enum CheckBoxVisibility { None, BeforeText, AfterText }

	public class BarStaticItem : BarItem
	{
		public BarStaticItem() { }
		public StringAlignment TextAlignment { get; set; }
		public bool AutoSize2 { get; set; }
		public BarStaticItemSize AutoSize { get; set; }
		public int Width { get; set; }
		public int LeftIndent { get; set; }
		public int RightIndent { get; set; }
		public bool AllowHtmlText { get; set; }
	}

	public class BarEditItem : BarItem
	{
		object editValue;
		public BarEditItem() { }
		public BarEditItem(BarManager manager, RepositoryItem edit) { Manager = manager; Edit = edit; }
		public RepositoryItem Edit { get; set; }
		public int Width { get; set; }
		public int EditHeight { get; set; }
		public object EditValue
		{
			get { return editValue; }
			set { if (Equals(editValue, value)) return; editValue = value; if (EditValueChanged != null) EditValueChanged(this, EventArgs.Empty); }
		}
		public event EventHandler EditValueChanged;
		public event EventHandler ShownEditor;
		public event EventHandler HiddenEditor;
	}


	public class BarListItem : BarItem
	{
		public StringCollection Strings { get; } = new StringCollection();
		public int DataIndex { get; set; } = -1;
		public int ItemIndex { get { return DataIndex; } set { DataIndex = value; } }
	}

	public class StringCollection : System.Collections.Specialized.StringCollection { }

	/// <summary>An item that holds links to other items (a submenu, a group).</summary>
	public class BarLinkContainerItem : BarItem
	{
		readonly BarItemLinkCollection itemLinks = new BarItemLinkCollection();
		readonly LinksInfo linksPersistInfo;
		public BarLinkContainerItem() { linksPersistInfo = new LinksInfo(itemLinks); }
		public BarItemLinkCollection ItemLinks { get { return itemLinks; } }
		public LinksInfo LinksPersistInfo { get { return linksPersistInfo; } }
		public BarItemLink AddItem(BarItem item) { return itemLinks.Add(item); }
		public void AddItems(BarItem[] items) { foreach (BarItem i in items) itemLinks.Add(i); }
		public BarItemLink InsertItem(BarItemLink before, BarItem item) { return itemLinks.Insert(before, item); }
		public void ClearLinks() { itemLinks.Clear(); }
	}

	public class BarSubItem : BarLinkContainerItem
	{
		public BarSubItem() { }
		public BarSubItem(BarManager manager, string caption) { Manager = manager; Caption = caption; }
		public event EventHandler Popup;
		public event EventHandler CloseUp;
		public void RaisePopup() { opened = true; if (Popup != null) Popup(this, EventArgs.Empty); }
		public void RaiseCloseUp() { opened = false; if (CloseUp != null) CloseUp(this, EventArgs.Empty); }
		internal bool opened;
	}

	public class BarItemLink : IDisposable
	{
		internal BarItemLink(BarItem item) { Item = item; Visible = true; }
		internal BarItemLinkCollection Owner;
		public BarManager Manager { get { return Item.Manager; } }
		/// <summary>Takes the link out of its bar or menu.</summary>
		public void Dispose() { if (Owner != null) Owner.Remove(this); Owner = null; }
		public BarItem Item { get; private set; }
		public bool BeginGroup { get; set; }
		public bool Visible { get; set; }
		public string Caption { get { return UserCaption ?? Item.Caption; } set { UserCaption = value; } }
		public string UserCaption { get; set; }
		public int Width { get; set; }
		public BarItemPaintStyle PaintStyle { get; set; }
		public BarLinkUserDefines UserDefine { get; set; }
		public object Data { get; set; }
		public bool Enabled { get { return Item.Enabled; } }
		public void Focus() { }
	}

	public class BarSubItemLink : BarItemLink
	{
		internal BarSubItemLink(BarSubItem item) : base(item) { }
		public new BarSubItem Item { get { return (BarSubItem)base.Item; } }
		/// <summary>True while the sub menu is shown (between its Popup and CloseUp).</summary>
		public bool Opened { get { return Item.opened; } }
	}

	public class BarItemLinkCollection : IEnumerable
	{
		readonly List<BarItemLink> links = new List<BarItemLink>();
		public int Count { get { return links.Count; } }
		public BarItemLink this[int index] { get { return links[index]; } }
		public BarItemLink Add(BarItem item) { BarItemLink l = item is BarSubItem ? new BarSubItemLink((BarSubItem)item) : new BarItemLink(item); l.Owner = this; links.Add(l); return l; }
		public BarItemLink Add(BarItem item, bool beginGroup) { BarItemLink l = Add(item); l.BeginGroup = beginGroup; return l; }
		public BarItemLink Insert(BarItemLink before, BarItem item) { BarItemLink l = new BarItemLink(item) { Owner = this }; int i = links.IndexOf(before); links.Insert(i < 0 ? links.Count : i, l); return l; }
		public BarItemLink Insert(int index, BarItem item) { BarItemLink l = new BarItemLink(item) { Owner = this }; links.Insert(index, l); return l; }
		public void Remove(BarItemLink link) { links.Remove(link); }
		public void Remove(BarItem item) { links.RemoveAll(delegate(BarItemLink l) { return l.Item == item; }); }
		public void RemoveAt(int index) { links.RemoveAt(index); }
		public void Clear() { links.Clear(); }
		public bool Contains(BarItem item) { return links.Exists(delegate(BarItemLink l) { return l.Item == item; }); }
		public IEnumerator GetEnumerator() { return links.GetEnumerator(); }
	}

	public class LinkPersistInfo
	{
		public LinkPersistInfo(BarItem item) : this(item, false) { }
		public LinkPersistInfo(BarItem item, bool beginGroup) { Item = item; BeginGroup = beginGroup; Visible = true; }
		public LinkPersistInfo(BarLinkUserDefines userDefine, BarItem item, bool beginGroup) : this(item, beginGroup) { UserDefine = userDefine; }
		public LinkPersistInfo(BarLinkUserDefines userDefine, BarItem item, string caption, bool beginGroup) : this(userDefine, item, beginGroup) { UserCaption = caption; }
		public LinkPersistInfo(BarLinkUserDefines userDefine, BarItem item, string caption, bool beginGroup, bool visible, bool mostRecentlyUsed, int width)
			: this(userDefine, item, caption, beginGroup) { Visible = visible; UserWidth = width; }
		public LinkPersistInfo(BarLinkUserDefines userDefine, BarItem item, string caption, bool beginGroup, bool visible, bool mostRecentlyUsed, int width, Image glyph, BarItemPaintStyle paintStyle)
			: this(userDefine, item, caption, beginGroup) { Visible = visible; UserWidth = width; UserGlyph = glyph; UserPaintStyle = paintStyle; }
		public LinkPersistInfo(BarLinkUserDefines userDefine, BarItem item, string caption, bool beginGroup, bool visible, bool mostRecentlyUsed, int width, Image glyph, BarItemPaintStyle paintStyle, string keyTip, string dropDownKeyTip)
			: this(userDefine, item, caption, beginGroup, visible, mostRecentlyUsed, width, glyph, paintStyle) { }
		public LinkPersistInfo(BarLinkUserDefines userDefine, BarItem item, bool beginGroup, BarItemPaintStyle paintStyle) : this(userDefine, item, beginGroup) { UserPaintStyle = paintStyle; }
		public LinkPersistInfo(BarLinkUserDefines userDefine, BarItem item, string caption, bool beginGroup, BarItemPaintStyle paintStyle) : this(userDefine, item, caption, beginGroup) { UserPaintStyle = paintStyle; }
		public LinkPersistInfo(BarLinkUserDefines userDefine, BarItem item, int width) : this(userDefine, item, false) { UserWidth = width; }
		public BarItem Item { get; private set; }
		public bool BeginGroup { get; set; }
		public bool Visible { get; set; }
		public BarLinkUserDefines UserDefine { get; set; }
		public string UserCaption { get; set; }
		public int UserWidth { get; set; }
		public Image UserGlyph { get; set; }
		public BarItemPaintStyle UserPaintStyle { get; set; }
	}

	/// <summary>The persisted links of a bar or menu; each added info becomes a link in ItemLinks.</summary>
	public class LinksInfo : Collection<LinkPersistInfo>
	{
		readonly BarItemLinkCollection links;
		internal LinksInfo(BarItemLinkCollection links) { this.links = links; }
		public void AddRange(LinkPersistInfo[] infos) { foreach (LinkPersistInfo i in infos) Add(i); }
		protected override void InsertItem(int index, LinkPersistInfo item)
		{
			base.InsertItem(index, item);
			if (item.Item == null) return;
			BarItemLink l = links.Add(item.Item, item.BeginGroup);
			l.Visible = item.Visible;
			l.UserDefine = item.UserDefine;
			if ((item.UserDefine & BarLinkUserDefines.Caption) != 0) l.UserCaption = item.UserCaption;
			if ((item.UserDefine & BarLinkUserDefines.Width) != 0) l.Width = item.UserWidth;
			if ((item.UserDefine & BarLinkUserDefines.PaintStyle) != 0) l.PaintStyle = item.UserPaintStyle;
		}
		protected override void ClearItems() { base.ClearItems(); links.Clear(); }
	}

	public class OptionsBar
	{
		public bool AllowQuickCustomization { get; set; } = true;
		public bool AllowDelete { get; set; }
		public bool AllowRename { get; set; }
		public bool DisableClose { get; set; }
		public bool DisableCustomization { get; set; }
		public bool DrawDragBorder { get; set; } = true;
		public bool DrawSizeGrip { get; set; }
		public bool MultiLine { get; set; }
		public bool UseWholeRow { get; set; }
		public bool Hidden { get; set; }
	}

	/// <summary>A toolbar, main menu or status bar of a BarManager.</summary>
	public class Bar
	{
		readonly BarItemLinkCollection itemLinks = new BarItemLinkCollection();
		readonly LinksInfo linksPersistInfo;
		BarManager manager;
		public Bar() { linksPersistInfo = new LinksInfo(itemLinks); Visible = true; }
		public Bar(BarManager manager) : this() { Manager = manager; }
		public Bar(BarManager manager, string name) : this(manager) { BarName = name; Text = name; }
		public Bar(BarManager manager, string name, BarDockStyle dockStyle, BarOptionFlags options, Rectangle floatRect, object standaloneDockControl, Point dockLocation, int offset, BarCanDockStyle canDockStyle) : this(manager, name)
		{
			DockStyle = dockStyle;
			FloatLocation = floatRect.Location;
			FloatSize = floatRect.Size;
			StandaloneBarDockControl = standaloneDockControl as Control;
			DockCol = dockLocation.X;
			DockRow = dockLocation.Y;
			Offset = offset;
			CanDockStyle = canDockStyle;
			OptionsBar.AllowQuickCustomization = (options & BarOptionFlags.AllowQuickCustomization) != 0;
			OptionsBar.AllowDelete = (options & BarOptionFlags.AllowDelete) != 0;
			OptionsBar.AllowRename = (options & BarOptionFlags.AllowRename) != 0;
			OptionsBar.DisableClose = (options & BarOptionFlags.DisableClose) != 0;
			OptionsBar.DisableCustomization = (options & BarOptionFlags.DisableCustomization) != 0;
			OptionsBar.DrawDragBorder = (options & BarOptionFlags.DrawDragBorder) != 0;
			OptionsBar.DrawSizeGrip = (options & BarOptionFlags.DrawSizeGrip) != 0;
			OptionsBar.MultiLine = (options & BarOptionFlags.MultiLine) != 0;
			OptionsBar.UseWholeRow = (options & BarOptionFlags.UseWholeRow) != 0;
			OptionsBar.Hidden = (options & BarOptionFlags.Hidden) != 0;
		}
		public event EventHandler Disposed;
		/// <summary>Takes the bar out of its manager and raises Disposed.</summary>
		public void Dispose()
		{
			if (manager != null) manager.Bars.Remove(this);
			manager = null;
			if (Disposed != null) Disposed(this, EventArgs.Empty);
		}
		public BarManager Manager { get { return manager; } set { manager = value; if (value != null && !value.Bars.Contains(this)) value.Bars.Add(this); } }
		public string BarName { get; set; }
		public string Text { get; set; }
		public int DockCol { get; set; }
		public int DockRow { get; set; }
		public BarDockStyle DockStyle { get; set; }
		public BarCanDockStyle CanDockStyle { get; set; } = BarCanDockStyle.All;
		public Point FloatLocation { get; set; }
		public Size FloatSize { get; set; }
		public int Offset { get; set; }
		public bool Visible { get; set; }
		public bool IsMainMenu { get { return manager != null && manager.MainMenu == this; } }
		public Control StandaloneBarDockControl { get; set; }
		public OptionsBar OptionsBar { get; } = new OptionsBar();
		public AppearanceObject Appearance { get; } = new AppearanceObject();
		public BarItemLinkCollection ItemLinks { get { return itemLinks; } }
		public LinksInfo LinksPersistInfo { get { return linksPersistInfo; } }
		public BarItemLink AddItem(BarItem item) { return itemLinks.Add(item); }
		public void AddItems(BarItem[] items) { foreach (BarItem i in items) itemLinks.Add(i); }
		public BarItemLink InsertItem(BarItemLink before, BarItem item) { return itemLinks.Insert(before, item); }
		public void ClearLinks() { itemLinks.Clear(); }
		/// <summary>
		/// Does nothing in this stub, so DockRow and DockCol never move the bar as they do in
		/// DevExpress.
		/// </summary>
		public void ApplyDockRowCol() { }
		public void Reset() { }
	}

	public class Bars : Collection<Bar>
	{
		readonly BarManager manager;
		internal Bars(BarManager manager) { this.manager = manager; }
		public void AddRange(Bar[] bars) { foreach (Bar b in bars) Add(b); }
		public Bar this[string name] { get { foreach (Bar b in this) if (b.BarName == name) return b; return null; } }
		protected override void InsertItem(int index, Bar item) { base.InsertItem(index, item); if (item.Manager != manager) item.Manager = manager; }
	}

	public class BarItems : Collection<BarItem>
	{
		readonly BarManager manager;
		internal BarItems(BarManager manager) { this.manager = manager; }
		public void AddRange(BarItem[] items) { foreach (BarItem i in items) Add(i); }
		public BarItem this[string name] { get { foreach (BarItem i in this) if (i.Name == name) return i; return null; } }
		protected override void InsertItem(int index, BarItem item) { base.InsertItem(index, item); item.SetManager(manager); }
	}

	public class BarDockControl : Control
	{
		public BarDockControl() { }
		public BarManager Manager { get; set; }
		public BarDockStyle DockStyle { get; set; }
	}

	public class StandaloneBarDockControl : BarDockControl
	{
		public bool AutoSize2 { get; set; }
	}

	public class BarDockControls : Collection<BarDockControl>
	{
		public void AddRange(BarDockControl[] controls) { foreach (BarDockControl c in controls) Add(c); }
	}

	public class BarManagerProperties
	{
		public bool AllowLinkLighting { get; set; } = true;
		public bool ScaleIcons { get; set; } = true;
	}

	public class BarManagerAppearances
	{
		public AppearanceObject Bar { get; } = new AppearanceObject();
		public AppearanceObject MainMenu { get; } = new AppearanceObject();
		public AppearanceObject StatusBar { get; } = new AppearanceObject();
	}

	public class DockManagerAppearances
	{
		public AppearanceObject Panel { get; } = new AppearanceObject();
		public AppearanceObject PanelCaption { get; } = new AppearanceObject();
		public AppearanceObject PanelCaptionActive { get; } = new AppearanceObject();
		public AppearanceObject Tabs { get; } = new AppearanceObject();
	}

	/// <summary>Look-and-feel and appearances shared by bar and dock managers (kept only).</summary>
	public class BarAndDockingController : Component, ISupportInitialize
	{
		static BarAndDockingController defaultController;
		readonly UserLookAndFeel lookAndFeel;
		public BarAndDockingController() { lookAndFeel = new UserLookAndFeel(this); }
		public BarAndDockingController(IContainer container) : this() { if (container != null) container.Add(this); }
		public static BarAndDockingController Default { get { return defaultController ?? (defaultController = new BarAndDockingController()); } }
		public UserLookAndFeel LookAndFeel { get { return lookAndFeel; } }
		public BarManagerProperties PropertiesBar { get; } = new BarManagerProperties();
		public DockManagerAppearances AppearancesDocking { get; } = new DockManagerAppearances();
		public string PaintStyleName { get; set; }
		public void BeginInit() { }
		public void EndInit() { }
	}

	public class DefaultBarAndDockingController : Component
	{
		public DefaultBarAndDockingController() { }
		public DefaultBarAndDockingController(IContainer container) { if (container != null) container.Add(this); }
		public BarAndDockingController Controller { get { return BarAndDockingController.Default; } }
	}

	/// <summary>Holds the bars and items of a form; its popup menus open on the controls they are set for.</summary>
	public class BarManager : Component, ISupportInitialize
	{
		readonly Bars bars;
		readonly BarItems items;
		readonly Dictionary<Control, PopupMenu> contextMenus = new Dictionary<Control, PopupMenu>();
		public BarManager() { bars = new Bars(this); items = new BarItems(this); }
		public BarManager(IContainer container) : this() { if (container != null) container.Add(this); }
		public Bars Bars { get { return bars; } }
		public BarItems Items { get { return items; } }
		public BarDockControls DockControls { get; } = new BarDockControls();
		public Control Form { get; set; }
		public object Images { get; set; }
		public object LargeImages { get; set; }
		public int MaxItemId { get; set; }
		public Bar MainMenu { get; set; }
		public Bar StatusBar { get; set; }
		public BarAndDockingController Controller { get; set; }
		public DevExpress.XtraBars.Docking.DockManager DockManager { get; set; }
		public ToolTipController ToolTipController { get; set; }
		public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();
		public bool AllowCustomization { get; set; } = true;
		public bool AllowQuickCustomization { get; set; } = true;
		public bool AllowShowToolbarsPopup { get; set; } = true;
		public bool AllowMoveBarOnToolbar { get; set; } = true;
		public bool ShowFullMenus { get; set; }
		public bool AutoSaveInRegistry { get; set; }
		public bool CloseButtonAffectAllTabs { get; set; } = true;
		public bool DockingEnabled { get; set; } = true;
		public event ItemClickEventHandler ItemClick;
		public event ItemClickEventHandler ItemPress;
		public event QueryShowPopupMenuEventHandler QueryShowPopupMenu;
		internal void RaiseItemClick(ItemClickEventArgs e) { if (ItemClick != null) ItemClick(this, e); }
		internal bool RaiseQueryShowPopupMenu(PopupMenu menu, Control control, Point position)
		{
			QueryShowPopupMenuEventArgs e = new QueryShowPopupMenuEventArgs(menu, control, position);
			if (QueryShowPopupMenu != null) QueryShowPopupMenu(this, e);
			return !e.Cancel;
		}
		/// <summary>Shows the menu when the control is right-clicked.</summary>
		public void SetPopupContextMenu(Control control, PopupMenu menu)
		{
			if (control == null) return;
			if (contextMenus.ContainsKey(control))
				control.MouseUp -= OnContextControlMouseUp;
			contextMenus.Remove(control);
			if (menu == null) return;
			contextMenus[control] = menu;
			control.MouseUp += OnContextControlMouseUp;
		}
		public PopupMenu GetPopupContextMenu(Control control) { PopupMenu m; return control != null && contextMenus.TryGetValue(control, out m) ? m : null; }
		void OnContextControlMouseUp(object sender, MouseEventArgs e)
		{
			Control control = (Control)sender;
			PopupMenu menu = GetPopupContextMenu(control);
			if (e.Button == MouseButtons.Right && menu != null && RaiseQueryShowPopupMenu(menu, control, e.Location))
				menu.ShowPopup(control.PointToScreen(e.Location));
		}
		public void BeginInit() { }
		public void EndInit() { }
		public void BeginUpdate() { }
		public void EndUpdate() { }
		public void ForceInitialize() { }
		/// <summary>
		/// Writes nothing in this stub, unlike DevExpress, which saves the bars' layout to the
		/// given XML file.
		/// </summary>
		public void SaveLayoutToXml(string path) { }
		/// <summary>
		/// Reads nothing in this stub, unlike DevExpress, which restores the bars' layout from the
		/// given XML file.
		/// </summary>
		public void RestoreLayoutFromXml(string path) { }
		/// <summary>
		/// Writes nothing to the stream in this stub, unlike DevExpress, which saves the layout
		/// into it.
		/// </summary>
		public void SaveLayoutToStream(System.IO.Stream stream) { }
		/// <summary>
		/// Reads nothing from the stream in this stub, unlike DevExpress, which restores the layout
		/// from it.
		/// </summary>
		public void RestoreLayoutFromStream(System.IO.Stream stream) { }
	}

	public class PopupMenuBase : Component
	{
		readonly BarItemLinkCollection itemLinks = new BarItemLinkCollection();
		readonly LinksInfo linksPersistInfo;
		ContextMenuStrip shown;
		public PopupMenuBase() { linksPersistInfo = new LinksInfo(itemLinks); }
		public BarManager Manager { get; set; }
		public string Name { get; set; }
		public BarItemLinkCollection ItemLinks { get { return itemLinks; } }
		public LinksInfo LinksPersistInfo { get { return linksPersistInfo; } }
		public bool Opened { get { return shown != null && shown.Visible; } }
		public event CancelEventHandler BeforePopup;
		public event EventHandler Popup;
		public event EventHandler CloseUp;
		public BarItemLink AddItem(BarItem item) { return itemLinks.Add(item); }
		public void AddItems(BarItem[] items) { foreach (BarItem i in items) itemLinks.Add(i); }
		public BarItemLink InsertItem(BarItemLink before, BarItem item) { return itemLinks.Insert(before, item); }
		public void ClearLinks() { itemLinks.Clear(); }
		/// <summary>Shows the linked items as a ContextMenuStrip at a screen point.</summary>
		public void ShowPopup(Point screenPoint)
		{
			CancelEventArgs e = new CancelEventArgs();
			if (BeforePopup != null) BeforePopup(this, e);
			if (e.Cancel) return;
			HidePopup();
			shown = new ContextMenuStrip();
			Fill(shown.Items, itemLinks);
			shown.Closed += delegate { if (CloseUp != null) CloseUp(this, EventArgs.Empty); };
			if (Popup != null) Popup(this, EventArgs.Empty);
			shown.Show(screenPoint);
		}
		public void ShowPopup(BarManager manager, Point screenPoint) { Manager = manager; ShowPopup(screenPoint); }
		public void HidePopup() { if (shown != null) { shown.Close(); shown.Dispose(); shown = null; } }
		static void Fill(ToolStripItemCollection target, BarItemLinkCollection links)
		{
			foreach (BarItemLink link in links)
			{
				BarItem item = link.Item;
				if (!link.Visible || item.Visibility == BarItemVisibility.Never || item.Visibility == BarItemVisibility.OnlyInCustomizing)
					continue;
				if (link.BeginGroup && target.Count > 0)
					target.Add(new ToolStripSeparator());
				ToolStripMenuItem mi = new ToolStripMenuItem(link.Caption) { Enabled = item.Enabled };
				BarCheckItem check = item as BarCheckItem;
				BarButtonItem button = item as BarButtonItem;
				mi.Checked = check != null ? check.Checked : button != null && button.Down;
				BarSubItem sub = item as BarSubItem;
				if (sub != null)
				{
					// Popup is raised while the menu is being built, and CloseUp is never raised
					// for the sub item. In DevExpress, Popup fires when the sub menu actually
					// opens.
					sub.RaisePopup();
					Fill(mi.DropDownItems, sub.ItemLinks);
				}
				else
				{
					BarItemLink l = link;
					mi.Click += delegate { l.Item.PerformClick(l); };
				}
				target.Add(mi);
			}
		}
		protected override void Dispose(bool disposing) { if (disposing) HidePopup(); base.Dispose(disposing); }
	}

	public class PopupMenu : PopupMenuBase
	{
		public PopupMenu() { }
		public PopupMenu(IContainer container) { if (container != null) container.Add(this); }
		public PopupMenu(BarManager manager) { Manager = manager; }
		public object Ribbon { get; set; }
		public bool ShowCaption { get; set; }
	}
}

namespace DevExpress.XtraBars.Docking
{
	using DevExpress.XtraBars;

	public enum DockingStyle { Float, Top, Bottom, Left, Right, Fill }
	public enum DockVisibility { Visible, Hidden, AutoHide }

	public class ControlContainer : Panel
	{
		public ControlContainer() { Dock = DockStyle.Fill; }
	}

	public class AutoHideContainer : Panel
	{
		public DockStyle Position { get; set; }
	}

	public class DockPanelOptions
	{
		public bool ShowCloseButton { get; set; } = true;
		public bool ShowMaximizeButton { get; set; } = true;
		public bool ShowAutoHideButton { get; set; } = true;
		public bool AllowDockTop { get; set; } = true;
		public bool AllowDockBottom { get; set; } = true;
		public bool AllowDockFill { get; set; } = true;
		public bool FloatOnDblClick { get; set; } = true;
	}

	public class DockingOptions
	{
		public bool ShowCloseButton { get; set; } = true;
		public bool ShowAutoHideButton { get; set; } = true;
		public bool ShowMaximizeButton { get; set; } = true;
		public bool FloatOnDblClick { get; set; } = true;
	}

	/// <summary>The layout of a dock panel: its size while docked.</summary>
	public class DockLayout
	{
		readonly DockPanel panel;
		internal DockLayout(DockPanel panel) { this.panel = panel; }
		public Size Size { get { return panel.Size; } set { panel.Size = value; } }
	}

	/// <summary>A dock panel: a Panel docked on its form's side, holding a ControlContainer (or child panels as tabs).</summary>
	public class DockPanel : Panel
	{
		DockingStyle dock = DockingStyle.Float;
		DockVisibility visibility = DockVisibility.Visible;
		ControlContainer container;
		public DockPanel() { ID = Guid.NewGuid(); }
		public DockPanel(bool createControlContainer, DockingStyle dock, DockManager manager) : this()
		{
			if (createControlContainer) { container = new ControlContainer(); Controls.Add(container); }
			DockManager = manager;
			Dock = dock;
		}
		public Guid ID { get; set; }
		public DockManager DockManager { get; internal set; }
		/// <summary>The panel's layout: its docked size.</summary>
		public DockLayout DockLayout { get { return new DockLayout(this); } }
		public new DockingStyle Dock
		{
			get { return dock; }
			set
			{
				dock = value;
				base.Dock = value == DockingStyle.Top ? DockStyle.Top : value == DockingStyle.Bottom ? DockStyle.Bottom : value == DockingStyle.Left ? DockStyle.Left : value == DockingStyle.Right ? DockStyle.Right : value == DockingStyle.Fill ? DockStyle.Fill : DockStyle.None;
			}
		}
		public ControlContainer ControlContainer
		{
			get
			{
				if (container == null) foreach (Control c in Controls) if (c is ControlContainer) container = (ControlContainer)c;
				return container;
			}
		}
		public DockVisibility Visibility
		{
			get { return visibility; }
			set
			{
				if (visibility == value) return;
				visibility = value;
				Visible = value == DockVisibility.Visible;
			}
		}
		public Size FloatSize { get; set; }
		public Point FloatLocation { get; set; }
		public bool FloatVertical { get; set; }
		public Size OriginalSize { get; set; }
		public DockingStyle SavedDock { get; set; }
		public int SavedIndex { get; set; } = -1;
		public bool SavedTabbed { get; set; }
		public bool Tabbed { get; set; }
		public string Hint { get; set; }
		public Image Image { get; set; }
		public int ImageIndex { get; set; } = -1;
		public DockPanelOptions Options { get; } = new DockPanelOptions();
		public AppearanceObject Appearance { get; } = new AppearanceObject();
		public DockPanel ParentPanel { get { return Parent as DockPanel; } }
		public int Count { get { int n = 0; foreach (Control c in Controls) if (c is DockPanel) n++; return n; } }
		public DockPanel this[int index] { get { int n = 0; foreach (Control c in Controls) if (c is DockPanel && n++ == index) return (DockPanel)c; return null; } }
		public DockPanel ActiveChild { get; set; }
		public bool IsMaximized { get; private set; }
		public bool IsActive { get { return DockManager != null && DockManager.ActivePanel == this; } }
		/// <summary>
		/// Only sets IsMaximized in this stub; the panel's size and layout stay unchanged, unlike
		/// in DevExpress.
		/// </summary>
		public void Maximize() { IsMaximized = true; }
		public void Restore() { IsMaximized = false; }
		public new void Show() { Visibility = DockVisibility.Visible; }
		public new void Hide() { Visibility = DockVisibility.Hidden; }
		public void HideImmediately() { Visibility = DockVisibility.Hidden; }
		/// <summary>
		/// Does nothing in this stub, while in DevExpress it hides the panel.
		/// </summary>
		public void HideSliding() { }
		public void Close() { Visibility = DockVisibility.Hidden; }
		public DockPanel AddPanel() { DockPanel p = new DockPanel(true, DockingStyle.Fill, DockManager); Controls.Add(p); return p; }
		public void DockTo(DockPanel panel) { if (panel != null) { Dock = DockingStyle.Fill; panel.Controls.Add(this); } }
		public void DockTo(DockingStyle style) { Dock = style; }
		/// <summary>
		/// The index is ignored in this stub, so the panel only changes its dock side. DevExpress
		/// docks it at that position among the panels on that side.
		/// </summary>
		public void DockTo(DockingStyle style, int index) { Dock = style; }
	}


	public class DockPanelCollection : Collection<DockPanel>
	{
		public void AddRange(DockPanel[] panels) { foreach (DockPanel p in panels) Add(p); }
		public DockPanel this[Guid id] { get { foreach (DockPanel p in this) if (p.ID == id) return p; return null; } }
	}

	public class AutoHideContainerCollection : Collection<AutoHideContainer>
	{
		public void AddRange(AutoHideContainer[] containers) { foreach (AutoHideContainer c in containers) Add(c); }
	}

	public class TopZIndexControlCollection : System.Collections.Specialized.StringCollection { }

	/// <summary>Holds the dock panels of a form (kept only; each panel docks itself in its form).</summary>
	public class DockManager : Component, ISupportInitialize
	{
		DockPanel activePanel;
		public DockManager() { }
		public DockManager(IContainer container) : this() { if (container != null) container.Add(this); }
		public ContainerControl Form { get; set; }
		public DockPanelCollection RootPanels { get; } = new DockPanelCollection();
		public DockPanelCollection HiddenPanels { get; } = new DockPanelCollection();
		public DockPanelCollection Panels { get { DockPanelCollection all = new DockPanelCollection(); foreach (DockPanel p in RootPanels) all.Add(p); foreach (DockPanel p in HiddenPanels) all.Add(p); return all; } }
		public AutoHideContainerCollection AutoHideContainers { get; } = new AutoHideContainerCollection();
		public TopZIndexControlCollection TopZIndexControls { get; } = new TopZIndexControlCollection();
		public BarAndDockingController Controller { get; set; }
		public object Images { get; set; }
		public DockingOptions DockingOptions { get; } = new DockingOptions();
		public DockPanel MaximizedPanel { get { foreach (DockPanel p in Panels) if (p.IsMaximized) return p; return null; } }
		public DockPanel ActivePanel
		{
			get { return activePanel; }
			set { activePanel = value; }
		}
		public DockPanel AddPanel(DockingStyle dock)
		{
			DockPanel p = new DockPanel(true, dock, this);
			RootPanels.Add(p);
			if (Form != null) Form.Controls.Add(p);
			return p;
		}
		public void BeginInit() { }
		public void EndInit() { }
		public void BeginUpdate() { }
		public void EndUpdate() { }
		public void ForceInitialize() { }
		/// <summary>
		/// Writes nothing in this stub, unlike DevExpress, which saves the dock layout to the given
		/// XML file.
		/// </summary>
		public void SaveLayoutToXml(string path) { }
		/// <summary>
		/// Reads nothing in this stub, unlike DevExpress, which restores the dock layout from the
		/// given XML file.
		/// </summary>
		public void RestoreLayoutFromXml(string path) { }
		public void SaveLayoutToStream(System.IO.Stream stream) { }
		public void RestoreLayoutFromStream(System.IO.Stream stream) { }
		/// <summary>
		/// Writes nothing to the registry in this stub, unlike DevExpress.
		/// </summary>
		public void SaveLayoutToRegistry(string path) { }
		/// <summary>
		/// Reads nothing from the registry in this stub, unlike DevExpress.
		/// </summary>
		public void RestoreLayoutFromRegistry(string path) { }
	}
}

namespace DevExpress.XtraBars.Ribbon
{
	/// <summary>A ribbon (kept only: its pages and items are not shown by this stand-in).</summary>
	public class RibbonControl : Control, ISupportInitialize
	{
		public DevExpress.XtraBars.BarItems Items { get { return manager.Items; } }
		readonly DevExpress.XtraBars.BarManager manager = new DevExpress.XtraBars.BarManager();
		public DevExpress.XtraBars.BarManager Manager { get { return manager; } }
		public int MaxItemId { get; set; }
		public object Images { get; set; }
		public object LargeImages { get; set; }
		public RibbonStatusBar StatusBar { get; set; }
		public bool Minimized { get; set; }
		public DevExpress.XtraBars.Ribbon.ViewInfo.RibbonViewInfo ViewInfo { get; } = new DevExpress.XtraBars.Ribbon.ViewInfo.RibbonViewInfo();
		public void BeginInit() { }
		public void EndInit() { }
	}

	public class RibbonStatusBar : Control
	{
		readonly DevExpress.XtraBars.BarItemLinkCollection itemLinks = new DevExpress.XtraBars.BarItemLinkCollection();
		public RibbonControl Ribbon { get; set; }
		public DevExpress.XtraBars.BarItemLinkCollection ItemLinks { get { return itemLinks; } }
	}
}

namespace DevExpress.XtraBars.Ribbon.ViewInfo
{
	public class RibbonViewInfo
	{
		public Rectangle Bounds { get; set; }
	}
}
