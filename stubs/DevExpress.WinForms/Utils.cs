// Stand-in for DevExpress.Utils (WinForms side): appearances, text options, format infos, image collections
// and the tool-tip controller, written from the project's callers. Appearances keep what is set and give it
// back; ImageCollection holds images; ToolTipController shows its hints through a WinForms ToolTip.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
	public enum DefaultBoolean { True, False, Default }
	public enum HorzAlignment { Default, Near, Center, Far }
	public enum VertAlignment { Default, Top, Center, Bottom }
	public enum WordWrap { Default, Wrap, NoWrap }
	public enum Trimming { Default, None, Character, Word, EllipsisCharacter, EllipsisWord, EllipsisPath }
	public enum HKeyPrefix { Default, None, Show, Hide }
	public enum FormatType { None, Numeric, DateTime, Custom }
	public enum ToolTipType { Default, Standard, SuperTip, Flyout }
	public enum ToolTipLocation { Default, BottomLeft, BottomCenter, BottomRight, TopLeft, TopCenter, TopRight, LeftTop, LeftCenter, LeftBottom, RightTop, RightCenter, RightBottom }
	public enum ToolTipIconType { None, Application, Asterisk, Error, Exclamation, Hand, Information, Question, Warning, WindLogo }

	public class FormatInfo
	{
		FormatType formatType;
		string formatString = "";
		public FormatType FormatType { get { return formatType; } set { formatType = value; } }
		public string FormatString { get { return formatString; } set { formatString = value ?? ""; } }
		public IFormatProvider Format { get; set; }
		public string GetDisplayText(object val)
		{
			if (val == null || val is DBNull)
				return "";
			if (formatType != FormatType.None && formatString.Length > 0)
			{
				IFormattable f = val as IFormattable;
				if (f != null)
					return formatString.IndexOf('{') >= 0 ? string.Format(Format, formatString, val) : f.ToString(formatString, Format);
			}
			return val.ToString();
		}
		public void Assign(FormatInfo info)
		{
			formatType = info.formatType;
			formatString = info.formatString;
			Format = info.Format;
		}
	}

	public class TextOptions
	{
		public HorzAlignment HAlignment { get; set; }
		public VertAlignment VAlignment { get; set; }
		public WordWrap WordWrap { get; set; }
		public Trimming Trimming { get; set; }
		public HKeyPrefix HotkeyPrefix { get; set; }
		public void Assign(TextOptions o)
		{
			HAlignment = o.HAlignment; VAlignment = o.VAlignment; WordWrap = o.WordWrap; Trimming = o.Trimming; HotkeyPrefix = o.HotkeyPrefix;
		}
		public StringFormat GetStringFormat()
		{
			StringFormat sf = new StringFormat();
			sf.Alignment = HAlignment == HorzAlignment.Center ? StringAlignment.Center : HAlignment == HorzAlignment.Far ? StringAlignment.Far : StringAlignment.Near;
			sf.LineAlignment = VAlignment == VertAlignment.Top ? StringAlignment.Near : VAlignment == VertAlignment.Bottom ? StringAlignment.Far : StringAlignment.Center;
			if (WordWrap == WordWrap.NoWrap)
				sf.FormatFlags |= StringFormatFlags.NoWrap;
			if (Trimming == Trimming.EllipsisCharacter)
				sf.Trimming = StringTrimming.EllipsisCharacter;
			else if (Trimming == Trimming.Word)
				sf.Trimming = StringTrimming.Word;
			else if (Trimming == Trimming.EllipsisWord)
				sf.Trimming = StringTrimming.EllipsisWord;
			return sf;
		}
		public ContentAlignment ToContentAlignment()
		{
			int row = VAlignment == VertAlignment.Top ? 0 : VAlignment == VertAlignment.Bottom ? 2 : 1;
			int col = HAlignment == HorzAlignment.Center ? 1 : HAlignment == HorzAlignment.Far ? 2 : 0;
			return (ContentAlignment)(1 << (row * 4 + col));
		}
	}

	public class AppearanceOptions
	{
		public bool UseBackColor { get; set; }
		public bool UseForeColor { get; set; }
		public bool UseFont { get; set; }
		public bool UseTextOptions { get; set; }
		public bool UseBorderColor { get; set; }
		public bool UseImage { get; set; }
		public void Assign(AppearanceOptions o)
		{
			UseBackColor = o.UseBackColor; UseForeColor = o.UseForeColor; UseFont = o.UseFont; UseTextOptions = o.UseTextOptions; UseBorderColor = o.UseBorderColor; UseImage = o.UseImage;
		}
	}

	/// <summary>Colors, font and text options of an element; setting a value marks it used.</summary>
	public class AppearanceObject : IDisposable
	{
		Color backColor, backColor2, foreColor, borderColor;
		Font font;
		readonly TextOptions textOptions = new TextOptions();
		readonly AppearanceOptions options = new AppearanceOptions();
		public event EventHandler Changed;
		public AppearanceObject() { }
		public AppearanceObject(AppearanceObject source) { if (source != null) Assign(source); }
		public Color BackColor { get { return backColor; } set { backColor = value; options.UseBackColor = true; OnChanged(); } }
		public Color ForeColor { get { return foreColor; } set { foreColor = value; options.UseForeColor = true; OnChanged(); } }
		public Color BorderColor { get { return borderColor; } set { borderColor = value; options.UseBorderColor = true; OnChanged(); } }
		public Font Font { get { return font ?? Control.DefaultFont; } set { font = value; options.UseFont = value != null; OnChanged(); } }
		public System.Drawing.Drawing2D.LinearGradientMode GradientMode { get; set; }
		public Image Image { get; set; }
		public TextOptions TextOptions { get { return textOptions; } }
		public AppearanceOptions Options { get { return options; } }
		public string Name { get; set; }
		protected void OnChanged() { if (Changed != null) Changed(this, EventArgs.Empty); }
		public virtual void Assign(AppearanceObject source)
		{
			backColor = source.backColor; backColor2 = source.backColor2; foreColor = source.foreColor; borderColor = source.borderColor;
			font = source.font; GradientMode = source.GradientMode; Image = source.Image;
			textOptions.Assign(source.textOptions);
			options.Assign(source.options);
			OnChanged();
		}
		public void Combine(AppearanceObject source)
		{
			if (!options.UseBackColor && source.options.UseBackColor) BackColor = source.backColor;
			if (!options.UseForeColor && source.options.UseForeColor) ForeColor = source.foreColor;
			if (!options.UseFont && source.options.UseFont) Font = source.font;
		}
		public void Reset()
		{
			backColor = backColor2 = foreColor = borderColor = Color.Empty;
			font = null;
			textOptions.Assign(new TextOptions());
			options.Assign(new AppearanceOptions());
			OnChanged();
		}
		public Color GetForeColor() { return foreColor.IsEmpty ? SystemColors.ControlText : foreColor; }
		public Color GetBackColor() { return backColor.IsEmpty ? SystemColors.Window : backColor; }
		public Font GetFont() { return Font; }
		public Brush GetForeBrush(object cache) { return new SolidBrush(GetForeColor()); }
		public Pen GetBackPen(DevExpress.Utils.Drawing.GraphicsCache cache) { return cache.GetPen(GetBackColor()); }
		public StringFormat GetStringFormat() { return textOptions.GetStringFormat(); }
		public SizeF CalcTextSize(Graphics g, string text, int width)
		{
			return g.MeasureString(text ?? "", Font, width <= 0 ? int.MaxValue : width, GetStringFormat());
		}
		public SizeF CalcTextSize(DevExpress.Utils.Drawing.GraphicsCache cache, string text, int width)
		{
			return CalcTextSize(cache.Graphics, text, width);
		}
		public void DrawString(DevExpress.Utils.Drawing.GraphicsCache cache, string text, Rectangle bounds)
		{
			using (Brush b = new SolidBrush(GetForeColor()))
				cache.Graphics.DrawString(text ?? "", Font, b, bounds, GetStringFormat());
		}
		public void DrawBackground(DevExpress.Utils.Drawing.GraphicsCache cache, Rectangle bounds)
		{
			// This stub fills with BackColor only; DevExpress also draws a gradient towards
			// BackColor2 according to GradientMode.
			FillRectangle(cache, bounds);
		}
		public void FillRectangle(DevExpress.Utils.Drawing.GraphicsCache cache, Rectangle bounds)
		{
			using (Brush b = new SolidBrush(GetBackColor()))
				cache.Graphics.FillRectangle(b, bounds);
		}
		public object Clone() { return new AppearanceObject(this); }
		public void Dispose() { }
	}

	public class AppearanceObjectEx : AppearanceObject
	{
		public AppearanceObjectEx() { }
		public AppearanceObjectEx(AppearanceObject source) : base(source) { }
	}

	public class SerializableAppearanceObject : AppearanceObject { }

	/// <summary>Named appearances of a control (row, header, ...), created on first use.</summary>
	public class BaseAppearanceCollection
	{
		readonly Dictionary<string, AppearanceObject> items = new Dictionary<string, AppearanceObject>();
		protected AppearanceObject Get(string name)
		{
			AppearanceObject a;
			if (!items.TryGetValue(name, out a))
				items[name] = a = new AppearanceObject { Name = name };
			return a;
		}
		public AppearanceObject this[string name] { get { return Get(name); } }
		public void Assign(BaseAppearanceCollection source)
		{
			foreach (KeyValuePair<string, AppearanceObject> p in source.items)
				Get(p.Key).Assign(p.Value);
		}
		public void Reset() { items.Clear(); }
	}

	[Serializable]
	public class ImageCollectionStreamer : System.Runtime.Serialization.ISerializable
	{
		public ImageCollectionStreamer() { }
		protected ImageCollectionStreamer(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) { }
		/// <summary>
		/// Nothing is written here, so a serialized collection keeps no images; the DevExpress
		/// streamer stores the image list.
		/// </summary>
		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) { }
	}

	/// <summary>The images of an ImageCollection with their key names; a name can be set before its image is loaded.</summary>
	public class Images : System.Collections.ObjectModel.Collection<Image>
	{
		readonly ImageList list;
		readonly List<string> keys = new List<string>();
		internal Images(ImageList list) { this.list = list; }
		public void SetKeyName(int index, string name)
		{
			while (keys.Count <= index) keys.Add(null);
			keys[index] = name;
			if (index < list.Images.Count) list.Images.SetKeyName(index, name);
		}
		public Image this[string key] { get { int i = keys.IndexOf(key); return i >= 0 && i < Count ? this[i] : null; } }
		public void Add(Image image, string key) { Add(image); SetKeyName(Count - 1, key); }
		protected override void InsertItem(int index, Image item) { base.InsertItem(index, item); Sync(); }
		protected override void SetItem(int index, Image item) { base.SetItem(index, item); Sync(); }
		protected override void RemoveItem(int index) { base.RemoveItem(index); Sync(); }
		protected override void ClearItems() { base.ClearItems(); Sync(); }
		void Sync()
		{
			list.Images.Clear();
			for (int i = 0; i < Count; i++)
			{
				list.Images.Add(this[i]);
				if (i < keys.Count && keys[i] != null) list.Images.SetKeyName(i, keys[i]);
			}
		}
	}

	/// <summary>A list of images of one size; an ImageList of the same images is kept for the WinForms controls.</summary>
	public class ImageCollection : Component, ISupportInitialize
	{
		readonly ImageList list = new ImageList();
		readonly Images images;
		public ImageCollection() { list.ColorDepth = ColorDepth.Depth32Bit; images = new Images(list); }
		public ImageCollection(IContainer container) : this() { if (container != null) container.Add(this); }
		public Images Images { get { return images; } }
		public Size ImageSize { get { return list.ImageSize; } set { list.ImageSize = value; } }
		public Color TransparentColor { get { return list.TransparentColor; } set { list.TransparentColor = value; } }
		public ImageCollectionStreamer ImageStream { get; set; }
		public ImageList ImageList { get { return list; } }
		public void AddImage(Image image) { images.Add(image); }
		public void AddImage(Image image, string key) { images.Add(image, key); }
		public void BeginInit() { }
		public void EndInit() { }
		protected override void Dispose(bool disposing)
		{
			if (disposing)
				list.Dispose();
			base.Dispose(disposing);
		}
	}

	public class ToolTipControlInfo
	{
		public ToolTipControlInfo() { }
		public ToolTipControlInfo(object obj, string text) { Object = obj; Text = text; }
		public ToolTipControlInfo(object obj, string text, string title) : this(obj, text) { Title = title; }
		public ToolTipControlInfo(object obj, string text, bool immediateToolTip, ToolTipIconType iconType) : this(obj, text) { ImmediateToolTip = immediateToolTip; IconType = iconType; }
		public object Object { get; set; }
		public string Text { get; set; }
		public string Title { get; set; }
		public ToolTipType ToolTipType { get; set; }
		public ToolTipLocation ToolTipLocation { get; set; }
		public ToolTipIconType IconType { get; set; }
		public bool ImmediateToolTip { get; set; }
		public DefaultBoolean AllowHtmlText { get; set; }
		public object SuperTip { get; set; }
		public int Interval { get; set; }
	}


	public class ToolTipControllerGetActiveObjectInfoEventArgs : EventArgs
	{
		public ToolTipControllerGetActiveObjectInfoEventArgs(Control control, object selectedObject, ToolTipControlInfo info, Point controlMousePosition)
		{
			SelectedControl = control; SelectedObject = selectedObject; Info = info; ControlMousePosition = controlMousePosition;
		}
		public Control SelectedControl { get; private set; }
		public object SelectedObject { get; private set; }
		public ToolTipControlInfo Info { get; set; }
		public Point ControlMousePosition { get; private set; }
	}
	public delegate void ToolTipControllerGetActiveObjectInfoEventHandler(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e);

	public class ToolTipControllerCalcSizeEventArgs : EventArgs
	{
		public ToolTipControllerCalcSizeEventArgs(Control control, object selectedObject, string toolTip) { SelectedControl = control; SelectedObject = selectedObject; ToolTip = toolTip; }
		public Control SelectedControl { get; private set; }
		public object SelectedObject { get; private set; }
		public string ToolTip { get; set; }
		public Size Size { get; set; }
		public Point Position { get; set; }
	}
	public delegate void ToolTipControllerCalcSizeEventHandler(object sender, ToolTipControllerCalcSizeEventArgs e);

	public interface IToolTipControlClient
	{
		ToolTipControlInfo GetObjectInfo(Point point);
		bool ShowToolTips { get; }
	}

	/// <summary>Shows hints for controls: asks GetActiveObjectInfo what to show and shows it in a ToolTip.</summary>
	public class ToolTipController : Component
	{
		static ToolTipController defaultController;
		readonly System.Windows.Forms.ToolTip toolTip = new System.Windows.Forms.ToolTip();
		readonly List<Control> clients = new List<Control>();
		public ToolTipController() { }
		public ToolTipController(IContainer container) : this() { if (container != null) container.Add(this); }
		public static ToolTipController DefaultController { get { return defaultController ?? (defaultController = new ToolTipController()); } }
		public event ToolTipControllerGetActiveObjectInfoEventHandler GetActiveObjectInfo;
		public event ToolTipControllerCalcSizeEventHandler CalcSize;
		public ToolTipType ToolTipType { get; set; }
		public ToolTipLocation ToolTipLocation { get; set; }
		public bool AllowHtmlText { get; set; }
		public bool ShowBeak { get; set; }
		public bool Rounded { get; set; }
		public bool Active { get { return toolTip.Active; } set { toolTip.Active = value; } }
		public int InitialDelay { get { return toolTip.InitialDelay; } set { toolTip.InitialDelay = value; } }
		public int AutoPopDelay { get { return toolTip.AutoPopDelay; } set { toolTip.AutoPopDelay = value; } }
		public int ReshowDelay { get { return toolTip.ReshowDelay; } set { toolTip.ReshowDelay = value; } }
		public AppearanceObject Appearance { get; } = new AppearanceObject();
		public AppearanceObject AppearanceTitle { get; } = new AppearanceObject();
		public void SetToolTip(Control control, string text) { toolTip.SetToolTip(control, text); }
		public string GetToolTip(Control control) { return toolTip.GetToolTip(control); }
		/// <summary>
		/// This method does nothing in this stub, so the title is dropped; DevExpress shows it as
		/// the title of that control's hint.
		/// </summary>
		public void SetTitle(Control control, string title) { }
		public void SetAllowHtmlText(Control control, DefaultBoolean allow) { }
		/// <summary>Hooks a control: moving the mouse over it asks GetActiveObjectInfo for the hint to show.</summary>
		public void AddClientControl(Control control)
		{
			if (control == null || clients.Contains(control))
				return;
			clients.Add(control);
			control.MouseMove += OnClientMouseMove;
			control.MouseLeave += OnClientMouseLeave;
		}
		public void RemoveClientControl(Control control)
		{
			if (control == null || !clients.Remove(control))
				return;
			control.MouseMove -= OnClientMouseMove;
			control.MouseLeave -= OnClientMouseLeave;
		}
		void OnClientMouseMove(object sender, MouseEventArgs e)
		{
			Control control = (Control)sender;
			ToolTipControlInfo info = null;
			IToolTipControlClient client = control as IToolTipControlClient;
			if (client != null && client.ShowToolTips)
				info = client.GetObjectInfo(e.Location);
			if (GetActiveObjectInfo != null)
			{
				ToolTipControllerGetActiveObjectInfoEventArgs args = new ToolTipControllerGetActiveObjectInfoEventArgs(control, null, info, e.Location);
				GetActiveObjectInfo(this, args);
				info = args.Info;
			}
			string text = info == null ? null : info.Text;
			if (text != toolTip.GetToolTip(control))
				toolTip.SetToolTip(control, text);
		}
		void OnClientMouseLeave(object sender, EventArgs e) { toolTip.Hide((Control)sender); }
		public void ShowHint(ToolTipControlInfo info)
		{
			if (info != null)
				ShowHint(info.Text, info.Title, Control.MousePosition);
		}
		public void ShowHint(ToolTipControlInfo info, Point location) { if (info != null) ShowHint(info.Text, info.Title, location); }
		public void ShowHint(string text) { ShowHint(text, null, Control.MousePosition); }
		public void ShowHint(string text, Point location) { ShowHint(text, null, location); }
		public void ShowHint(string text, string title) { ShowHint(text, title, Control.MousePosition); }
		public void ShowHint(string text, string title, Point location)
		{
			Form owner = Form.ActiveForm;
			if (owner == null || string.IsNullOrEmpty(text))
				return;
			toolTip.ToolTipTitle = title ?? "";
			toolTip.Show(text, owner, owner.PointToClient(location), toolTip.AutoPopDelay);
		}
		public void HideHint()
		{
			Form owner = Form.ActiveForm;
			if (owner != null)
				toolTip.Hide(owner);
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (Control c in clients.ToArray())
					RemoveClientControl(c);
				toolTip.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	public class DefaultToolTipController : Component
	{
		public DefaultToolTipController() { }
		public DefaultToolTipController(IContainer container) { if (container != null) container.Add(this); }
		public ToolTipController DefaultController { get { return ToolTipController.DefaultController; } }
		public void SetToolTip(Control control, string text) { ToolTipController.DefaultController.SetToolTip(control, text); }
		/// <summary>
		/// This method does nothing in this stub, so the title is dropped; DevExpress shows it as
		/// the title of that control's hint.
		/// </summary>
		public void SetTitle(Control control, string title) { }
		public void SetAllowHtmlText(Control control, DefaultBoolean allow) { }
	}
}

namespace DevExpress.Utils.Drawing
{
	public enum ObjectState { Normal = 0, Hot = 1, Pressed = 2, Disabled = 4, Selected = 8 }

	public class ObjectInfoArgs
	{
		public ObjectInfoArgs() { }
		public ObjectInfoArgs(GraphicsCache cache, Rectangle bounds, ObjectState state) { Cache = cache; Bounds = bounds; State = state; }
		public GraphicsCache Cache { get; set; }
		public Graphics Graphics { get { return Cache == null ? null : Cache.Graphics; } }
		public Rectangle Bounds { get; set; }
		public ObjectState State { get; set; }
	}

	public class OpenCloseButtonInfoArgs : ObjectInfoArgs
	{
		public OpenCloseButtonInfoArgs(GraphicsCache cache, Rectangle bounds, bool opened, AppearanceObject backAppearance, ObjectState state) : base(cache, bounds, state) { Opened = opened; BackAppearance = backAppearance; }
		public bool Opened { get; set; }
		public AppearanceObject BackAppearance { get; private set; }
	}

	/// <summary>Draws the expand/collapse button of a group row: a box with a minus (opened) or plus sign.</summary>
	public class OpenCloseButtonObjectPainter
	{
		public void DrawObject(ObjectInfoArgs e)
		{
			OpenCloseButtonInfoArgs info = e as OpenCloseButtonInfoArgs;
			if (info == null || e.Graphics == null) return;
			Rectangle r = new Rectangle(e.Bounds.X, e.Bounds.Y, Math.Max(0, e.Bounds.Width - 1), Math.Max(0, e.Bounds.Height - 1));
			e.Graphics.DrawRectangle(SystemPens.ControlDark, r);
			int midY = r.Top + r.Height / 2, midX = r.Left + r.Width / 2;
			e.Graphics.DrawLine(SystemPens.ControlText, r.Left + 2, midY, r.Right - 2, midY);
			if (!info.Opened)
				e.Graphics.DrawLine(SystemPens.ControlText, midX, r.Top + 2, midX, r.Bottom - 2);
		}
	}

	/// <summary>Draws the small shared elements of painted controls.</summary>
	public class ObjectPainter
	{
		public void DrawFocusRectangle(Graphics g, Rectangle r, Color foreColor, Color backColor) { ControlPaint.DrawFocusRectangle(g, r, foreColor, backColor); }
	}

	/// <summary>Wraps the Graphics a painter draws on, with cached pens and brushes.</summary>
	public class GraphicsCache : IDisposable
	{
		readonly Dictionary<Color, SolidBrush> brushes = new Dictionary<Color, SolidBrush>();
		readonly Dictionary<Color, Pen> pens = new Dictionary<Color, Pen>();
		public GraphicsCache(Graphics g) { Graphics = g; }
		public GraphicsCache(PaintEventArgs e) { Graphics = e.Graphics; }
		public ObjectPainter Paint { get; } = new ObjectPainter();
		public Graphics Graphics { get; private set; }
		public Brush GetSolidBrush(Color color)
		{
			SolidBrush b;
			if (!brushes.TryGetValue(color, out b))
				brushes[color] = b = new SolidBrush(color);
			return b;
		}
		public Pen GetPen(Color color)
		{
			Pen p;
			if (!pens.TryGetValue(color, out p))
				pens[color] = p = new Pen(color);
			return p;
		}
		public void FillRectangle(Brush brush, Rectangle r) { Graphics.FillRectangle(brush, r); }
		public void FillRectangle(Color color, Rectangle r) { Graphics.FillRectangle(GetSolidBrush(color), r); }
		public void DrawRectangle(Pen pen, Rectangle r) { Graphics.DrawRectangle(pen, r); }
		public void DrawString(string text, Font font, Brush brush, Rectangle r, StringFormat format) { Graphics.DrawString(text, font, brush, r, format); }
		public void DrawImage(Image image, Rectangle r) { Graphics.DrawImage(image, r); }
		public void Dispose()
		{
			foreach (SolidBrush b in brushes.Values) b.Dispose();
			foreach (Pen p in pens.Values) p.Dispose();
			brushes.Clear();
			pens.Clear();
		}
	}
}

namespace DevExpress.Utils.Menu
{
	/// <summary>A menu item; Click is raised when it is chosen from the WinForms menu built for it.</summary>
	public class DXMenuItem
	{
		public DXMenuItem() : this("") { }
		public DXMenuItem(string caption) { Caption = caption; Visible = true; Enabled = true; }
		public DXMenuItem(string caption, EventHandler click) : this(caption) { if (click != null) Click += click; }
		public DXMenuItem(string caption, EventHandler click, Image image) : this(caption, click) { Image = image; }
		public string Caption { get; set; }
		public bool Visible { get; set; }
		public bool Enabled { get; set; }
		public bool BeginGroup { get; set; }
		public Image Image { get; set; }
		public object Tag { get; set; }
		public Keys Shortcut { get; set; }
		public event EventHandler Click;
		public void PerformClick() { if (Click != null) Click(this, EventArgs.Empty); }
		internal virtual ToolStripItem CreateItem()
		{
			ToolStripMenuItem item = new ToolStripMenuItem(Caption, Image) { Enabled = Enabled, Visible = Visible };
			item.Click += delegate { PerformClick(); };
			return item;
		}
	}

	public class DXMenuCheckItem : DXMenuItem
	{
		public DXMenuCheckItem() { }
		public DXMenuCheckItem(string caption, bool check) : base(caption) { Checked = check; }
		public DXMenuCheckItem(string caption, bool check, Image image, EventHandler checkedChanged) : this(caption, check) { Image = image; if (checkedChanged != null) CheckedChanged += checkedChanged; }
		public bool Checked { get; set; }
		public event EventHandler CheckedChanged;
		internal override ToolStripItem CreateItem()
		{
			ToolStripMenuItem item = (ToolStripMenuItem)base.CreateItem();
			item.Checked = Checked;
			item.Click += delegate { Checked = !Checked; if (CheckedChanged != null) CheckedChanged(this, EventArgs.Empty); };
			return item;
		}
	}

	public class DXMenuItemCollection : System.Collections.ObjectModel.Collection<DXMenuItem>
	{
		public void AddRange(DXMenuItem[] items) { foreach (DXMenuItem i in items) Add(i); }
	}

	public class DXSubMenuItem : DXMenuItem
	{
		public DXSubMenuItem() { }
		public DXSubMenuItem(string caption) : base(caption) { }
		public DXMenuItemCollection Items { get; } = new DXMenuItemCollection();
		public event EventHandler BeforePopup;
		internal override ToolStripItem CreateItem()
		{
			if (BeforePopup != null) BeforePopup(this, EventArgs.Empty);
			ToolStripMenuItem item = new ToolStripMenuItem(Caption, Image) { Enabled = Enabled, Visible = Visible };
			foreach (DXMenuItem child in Items)
			{
				if (child.BeginGroup && item.DropDownItems.Count > 0)
					item.DropDownItems.Add(new ToolStripSeparator());
				item.DropDownItems.Add(child.CreateItem());
			}
			return item;
		}
	}

	/// <summary>A popup menu of DXMenuItems, shown as a ContextMenuStrip.</summary>
	public class DXPopupMenu : DXSubMenuItem
	{
		public DXPopupMenu() { }
		public void ShowPopup(Control control, Point location)
		{
			ContextMenuStrip strip = new ContextMenuStrip();
			foreach (ToolStripItem i in ((ToolStripMenuItem)CreateItem()).DropDownItems.Cast())
				strip.Items.Add(i);
			strip.Show(control, location);
		}
	}

	static class ToolStripItemsHelper
	{
		internal static List<ToolStripItem> Cast(this ToolStripItemCollection items)
		{
			List<ToolStripItem> list = new List<ToolStripItem>();
			foreach (ToolStripItem i in items) list.Add(i);
			return list;
		}
	}
}

namespace DevExpress.Utils
{
	public class DXMouseEventArgs : MouseEventArgs
	{
		public DXMouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta) : base(button, clicks, x, y, delta) { }
		public bool Handled { get; set; }
	}
}

namespace DevExpress.Utils.ToolTip.ViewInfo
{
	/// <summary>The layout of a tool-tip window: its appearance.</summary>
	public class ToolTipViewInfo
	{
		public AppearanceObject PaintAppearance { get; } = new AppearanceObject();
		public Rectangle Bounds { get; set; }
	}
}

namespace DevExpress.Utils.Win
{
	/// <summary>A borderless window that shows a tool tip and fills its background with an appearance.</summary>
	public class ToolTipControllerWindow : Form
	{
		public ToolTipControllerWindow() : this(false) { }
		public ToolTipControllerWindow(bool topMost)
		{
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			TopMost = topMost;
		}
		/// <summary>Whether showing the window restarts the hint delay timer.</summary>
		protected virtual bool CanResetToolTipTime { get { return false; } }
		protected void DrawBackground(DevExpress.Utils.Drawing.GraphicsCache cache, AppearanceObject appearance)
		{
			using (Brush b = new SolidBrush(appearance.Options.UseBackColor ? appearance.BackColor : BackColor))
				cache.Graphics.FillRectangle(b, ClientRectangle);
		}
	}
}
