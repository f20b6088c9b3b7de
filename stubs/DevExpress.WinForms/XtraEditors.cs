// Stand-in for DevExpress.XtraEditors: the editors and containers, each doing its work through the WinForms
// control that does the same (TextEdit a TextBox, CheckEdit a CheckBox, SimpleButton a Button, LabelControl a
// Label, ComboBoxEdit a ComboBox, RadioGroup radio buttons, SpinEdit a NumericUpDown, ProgressBarControl a
// ProgressBar, SplitContainerControl a SplitContainer, ...). Values callers set are kept and read back; the
// events callers handle are raised when the wrapped control's value changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
	public enum LabelAutoSizeMode { Default, None, Horizontal, Vertical }
	public enum SplitFixedPanel { None, Panel1, Panel2 }
	public enum SplitPanelVisibility { Both, Panel1, Panel2 }
	public enum ImageLocation { Default, TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight }
	public enum NavigatorButtonType { Custom, First, PrevPage, Prev, Next, NextPage, Last, Append, Remove, Edit, EndEdit, CancelEdit }
	public enum NavigatorButtonsTextLocation { None, Begin, Center, End }

	public class XtraUserControl : UserControl
	{
		readonly UserLookAndFeel lookAndFeel;
		public XtraUserControl() { lookAndFeel = new UserLookAndFeel(this); }
		public UserLookAndFeel LookAndFeel { get { return lookAndFeel; } }
		public AppearanceObject Appearance { get; } = new AppearanceObject();
	}

	public class XtraForm : Form
	{
		readonly UserLookAndFeel lookAndFeel;
		public XtraForm() { lookAndFeel = new UserLookAndFeel(this); }
		public UserLookAndFeel LookAndFeel { get { return lookAndFeel; } }
		public AppearanceObject Appearance { get; } = new AppearanceObject();
		/// <summary>The form's background image and its layout, as the designer stores them.</summary>
		public ImageLayout BackgroundImageLayoutStore { get { return BackgroundImageLayout; } set { BackgroundImageLayout = value; } }
		public Image BackgroundImageStore { get { return BackgroundImage; } set { BackgroundImage = value; } }
	}

	public class XtraScrollableControl : Panel
	{
		readonly UserLookAndFeel lookAndFeel;
		public XtraScrollableControl() { lookAndFeel = new UserLookAndFeel(this); AutoScroll = true; }
		public UserLookAndFeel LookAndFeel { get { return lookAndFeel; } }
		public AppearanceObject Appearance { get; } = new AppearanceObject();
	}

	/// <summary>Base of the controls that wrap one WinForms control: it fills the control and passes on its input events.</summary>
	public class BaseControl : Control
	{
		readonly UserLookAndFeel lookAndFeel;
		Control inner;
		string toolTip = "";
		public BaseControl()
		{
			lookAndFeel = new UserLookAndFeel(this);
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
		}
		/// <summary>The WinForms control that does the work, created on first use.</summary>
		protected internal Control Inner
		{
			get
			{
				if (inner == null)
				{
					inner = CreateInnerControl();
					if (inner != null)
					{
						inner.Dock = DockStyle.Fill;
						inner.Click += delegate(object s, EventArgs e) { OnClick(e); };
						inner.DoubleClick += delegate(object s, EventArgs e) { OnDoubleClick(e); };
						inner.MouseDown += delegate(object s, MouseEventArgs e) { OnMouseDown(e); };
						inner.MouseUp += delegate(object s, MouseEventArgs e) { OnMouseUp(e); };
						inner.MouseMove += delegate(object s, MouseEventArgs e) { OnMouseMove(e); };
						inner.MouseEnter += delegate(object s, EventArgs e) { OnMouseEnter(e); };
						inner.MouseLeave += delegate(object s, EventArgs e) { OnMouseLeave(e); };
						inner.KeyDown += delegate(object s, KeyEventArgs e) { OnKeyDown(e); };
						inner.KeyUp += delegate(object s, KeyEventArgs e) { OnKeyUp(e); };
						inner.KeyPress += delegate(object s, KeyPressEventArgs e) { OnKeyPress(e); };
						Controls.Add(inner);
						OnInnerCreated();
					}
				}
				return inner;
			}
		}
		protected virtual Control CreateInnerControl() { return null; }
		protected virtual void OnInnerCreated() { }
		public UserLookAndFeel LookAndFeel { get { return lookAndFeel; } }
		/// <summary>
		/// A tooltip set while no ToolTipController is assigned is only stored here, and
		/// ToolTipTitle, ToolTipIconType and SuperTip are never shown. DevExpress falls back to its
		/// default tooltip controller and shows the title, icon and super tip as well.
		/// </summary>
		public string ToolTip { get { return toolTip; } set { toolTip = value ?? ""; if (ToolTipController != null) ToolTipController.SetToolTip(Inner ?? this, toolTip); } }
		public string ToolTipTitle { get; set; }
		public ToolTipIconType ToolTipIconType { get; set; }
		public ToolTipController ToolTipController { get; set; }
		public object SuperTip { get; set; }
		public override string Text
		{
			get { return Inner != null ? Inner.Text : base.Text; }
			set { if (Inner != null) Inner.Text = value; base.Text = value; }
		}
		public new bool Focus() { return Inner != null ? Inner.Focus() : base.Focus(); }
		public new bool Focused { get { return Inner != null ? Inner.Focused : base.Focused; } }
	}

	public class BaseStyleControl : BaseControl
	{
		readonly AppearanceObject appearance = new AppearanceObject();
		BorderStyles borderStyle;
		public BaseStyleControl() { appearance.Changed += delegate { OnAppearanceChanged(); }; }
		public AppearanceObject Appearance { get { return appearance; } }
		public BorderStyles BorderStyle { get { return borderStyle; } set { borderStyle = value; OnAppearanceChanged(); } }
		protected virtual void OnAppearanceChanged()
		{
			Control c = Inner ?? this;
			if (appearance.Options.UseBackColor) c.BackColor = appearance.BackColor;
			if (appearance.Options.UseForeColor) c.ForeColor = appearance.ForeColor;
			if (appearance.Options.UseFont) c.Font = appearance.Font;
		}
	}

	/// <summary>A Label with the DevExpress auto-size modes and appearance.</summary>
	public class LabelControl : BaseStyleControl
	{
		LabelAutoSizeMode autoSizeMode = LabelAutoSizeMode.Default;
		public LabelControl() { Size = new Size(63, 13); UpdateLabel(); }
		protected override Control CreateInnerControl() { return new Label { AutoSize = false, UseMnemonic = true, BackColor = Color.Transparent }; }
		Label Label { get { return (Label)Inner; } }
		public LabelAutoSizeMode AutoSizeMode { get { return autoSizeMode; } set { autoSizeMode = value; UpdateLabel(); } }
		/// <summary>
		/// AllowHtmlString and LineVisible are only kept in this stub: the inner Label always draws
		/// the raw text, tags included, and no line is drawn. DevExpress renders the HTML-like
		/// formatting tags and draws the label's line when these are set.
		/// </summary>
		public bool AllowHtmlString { get; set; }
		public bool LineVisible { get; set; }
		public Image Image { get { return Label.Image; } set { Label.Image = value; } }
		public ImageList ImageList { get { return Label.ImageList; } set { Label.ImageList = value; } }
		public int ImageIndex { get { return Label.ImageIndex; } set { Label.ImageIndex = value; } }
		public ContentAlignment ImageAlignment { get { return Label.ImageAlign; } set { Label.ImageAlign = value; } }
		public bool UseMnemonic { get { return Label.UseMnemonic; } set { Label.UseMnemonic = value; } }
		public override string Text { get { return base.Text; } set { base.Text = value; UpdateLabel(); } }
		protected override void OnAppearanceChanged() { base.OnAppearanceChanged(); UpdateLabel(); }
		void UpdateLabel()
		{
			Label.TextAlign = Appearance.TextOptions.ToContentAlignment();
			if (autoSizeMode == LabelAutoSizeMode.None)
				return;
			using (Graphics g = CreateGraphics())
			{
				if (autoSizeMode == LabelAutoSizeMode.Vertical)
				{
					SizeF s = g.MeasureString(Text ?? "", Label.Font, Math.Max(1, Width));
					Height = (int)Math.Ceiling(s.Height) + 1;
				}
				else
				{
					SizeF s = g.MeasureString(Text ?? "", Label.Font);
					Size = new Size((int)Math.Ceiling(s.Width) + 2, (int)Math.Ceiling(s.Height) + 1);
				}
			}
		}
		protected override void OnFontChanged(EventArgs e) { base.OnFontChanged(e); UpdateLabel(); }
		protected override void OnResize(EventArgs e) { base.OnResize(e); if (autoSizeMode == LabelAutoSizeMode.Vertical) UpdateLabel(); }
	}

	/// <summary>A Button; as IButtonControl it can be a form's accept or cancel button.</summary>
	public class BaseButton : BaseStyleControl, IButtonControl
	{
		protected override Control CreateInnerControl() { return new Button { UseVisualStyleBackColor = true }; }
		protected Button Button { get { return (Button)Inner; } }
		public DialogResult DialogResult { get; set; }
		public bool AllowFocus { get; set; } = true;
		/// <summary>
		/// NotifyDefault ignores its argument in this stub, so a button made a form's accept button
		/// never shows a default frame. In DevExpress the form calls it to have the button draw
		/// itself as the default one.
		/// </summary>
		public void NotifyDefault(bool value) { }
		public void PerformClick() { OnClick(EventArgs.Empty); }
		protected override void OnClick(EventArgs e)
		{
			if (!Enabled)
				return;
			Form form = FindForm();
			if (form != null && DialogResult != DialogResult.None)
				form.DialogResult = DialogResult;
			base.OnClick(e);
		}
	}

	public class SimpleButton : BaseButton
	{
		public Image Image { get { return Button.Image; } set { Button.Image = value; } }
		public ImageList ImageList { get { return Button.ImageList; } set { Button.ImageList = value; } }
		public int ImageIndex { get { return Button.ImageIndex; } set { Button.ImageIndex = value; } }
		ImageLocation imageLocation;
		public ImageLocation ImageLocation
		{
			get { return imageLocation; }
			set
			{
				imageLocation = value;
				if (value != ImageLocation.Default)
					Button.ImageAlign = (ContentAlignment)Enum.Parse(typeof(ContentAlignment), value.ToString());
			}
		}
		/// <summary>
		/// AllowHtmlDraw is only kept in this stub; the inner Button shows its text as it is.
		/// DevExpress renders formatting tags in the caption when this is enabled.
		/// </summary>
		public DefaultBoolean AllowHtmlDraw { get; set; }
		/// <summary>The size the button needs for its text and image.</summary>
		public Size CalcBestFit(Graphics g)
		{
			Size text = Size.Ceiling(g.MeasureString(Text ?? "", Font));
			Image image = Image;
			return new Size(text.Width + (image == null ? 0 : image.Width + 4) + 16, Math.Max(text.Height, image == null ? 0 : image.Height) + 8);
		}
	}

	public class DropDownButton : SimpleButton
	{
		/// <summary>
		/// DropDownControl is only stored in this stub. The button has no drop-down arrow, and
		/// clicking it never opens the assigned menu or popup, unlike DevExpress, which shows that
		/// control from the button's arrow.
		/// </summary>
		public object DropDownControl { get; set; }
	}

	/// <summary>Base of the editors: holds the edit value and its settings, raises EditValueChanging/EditValueChanged.</summary>
	public class BaseEdit : BaseControl
	{
		readonly RepositoryItem properties;
		object editValue;
		bool settingValue;
		public BaseEdit()
		{
			properties = CreateRepositoryItem();
			properties.SetOwner(this);
		}
		protected virtual RepositoryItem CreateRepositoryItem() { return new RepositoryItem(); }
		protected override void OnInnerCreated() { OnPropertiesChanged(); }
		public RepositoryItem Properties { get { return properties; } }
		public virtual string EditorTypeName { get { return properties.EditorTypeName; } }
		public event EventHandler EditValueChanged;
		public event ChangingEventHandler EditValueChanging;
		public event EventHandler Modified;
		public bool IsModified { get; set; }
		public object OldEditValue { get; private set; }
		public virtual object EditValue
		{
			get { return editValue; }
			set { SetEditValue(value, true); }
		}
		/// <summary>Stores a new value, asking EditValueChanging first; pushes it on the wrapped control when asked.</summary>
		protected bool SetEditValue(object value, bool updateControl)
		{
			if (settingValue || Equals(editValue, value))
				return true;
			ChangingEventArgs args = new ChangingEventArgs(editValue, value);
			if (EditValueChanging != null)
				EditValueChanging(this, args);
			if (!properties.RaiseEditValueChanging(this, args))
			{
				if (!updateControl)
					UpdateControlFromValue();
				return false;
			}
			OldEditValue = editValue;
			editValue = args.NewValue;
			settingValue = true;
			try
			{
				if (updateControl)
					UpdateControlFromValue();
			}
			finally { settingValue = false; }
			OnEditValueChanged();
			return true;
		}
		protected virtual void OnEditValueChanged()
		{
			if (!settingValue)
				IsModified = true;
			if (EditValueChanged != null)
				EditValueChanged(this, EventArgs.Empty);
			properties.RaiseEditValueChanged(this);
			if (Modified != null)
				Modified(this, EventArgs.Empty);
		}
		/// <summary>Shows the edit value on the wrapped control.</summary>
		protected virtual void UpdateControlFromValue() { }
		/// <summary>Puts changed Properties on the wrapped control.</summary>
		protected internal virtual void OnPropertiesChanged()
		{
			AppearanceObject a = properties.Appearance;
			Control c = Inner;
			if (c == null)
				return;
			if (a.Options.UseBackColor) c.BackColor = a.BackColor;
			if (a.Options.UseForeColor) c.ForeColor = a.ForeColor;
			if (a.Options.UseFont) c.Font = a.Font;
		}
		public bool ReadOnly { get { return properties.ReadOnly; } set { properties.ReadOnly = value; } }
		public virtual void SelectAll() { }
		public virtual void Reset() { EditValue = null; }
		public virtual bool Validate() { return true; }
		/// <summary>
		/// ErrorText is only kept in this stub, and no error icon appears inside the editor. In
		/// DevExpress, a non-empty ErrorText shows an error icon with that text as its hint.
		/// </summary>
		public string ErrorText { get; set; }
		public override string Text
		{
			get { return base.Text; }
			set { base.Text = value; }
		}
	}

	/// <summary>A TextBox editor: EditValue is the text (or the value typed callers put in).</summary>
	public class TextEdit : BaseEdit
	{
		public TextEdit() { }
		protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemTextEdit(); }
		protected override Control CreateInnerControl()
		{
			TextBox box = new TextBox();
			box.TextChanged += delegate { if (!(EditValue is string) && EditValue != null && Properties.GetDisplayText(EditValue) == box.Text) return; SetEditValue(box.Text, false); base.OnTextChanged(EventArgs.Empty); };
			return box;
		}
		protected TextBox TextBox { get { return Inner as TextBox; } }
		public new RepositoryItemTextEdit Properties { get { return (RepositoryItemTextEdit)base.Properties; } }
		protected override void UpdateControlFromValue()
		{
			if (TextBox != null)
				TextBox.Text = EditValue is string ? (string)EditValue : Properties.GetDisplayText(EditValue);
		}
		protected internal override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();
			TextBox box = TextBox;
			if (box == null)
				return;
			box.ReadOnly = Properties.ReadOnly;
			// A MaxLength of 0 or less becomes the TextBox default of 32767 characters in this
			// stub. In DevExpress, 0 means the text length is not limited, so longer text that the
			// real editor would accept is cut off here.
			box.MaxLength = Properties.MaxLength > 0 ? Properties.MaxLength : 32767;
			box.PasswordChar = Properties.PasswordChar;
			box.BorderStyle = Properties.BorderStyle == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.Fixed3D;
		}
		public override string Text
		{
			get { return Inner != null ? Inner.Text : base.Text; }
			set { EditValue = value; }
		}
		public int SelectionStart { get { return TextBox.SelectionStart; } set { TextBox.SelectionStart = value; } }
		public int SelectionLength { get { return TextBox.SelectionLength; } set { TextBox.SelectionLength = value; } }
		public string SelectedText { get { return TextBox.SelectedText; } set { TextBox.SelectedText = value; } }
		public override void SelectAll() { if (TextBox != null) TextBox.SelectAll(); }
		public void Select(int start, int length) { TextBox.Select(start, length); }
		public void DeselectAll() { TextBox.DeselectAll(); }
		public void Copy() { TextBox.Copy(); }
		public void Paste() { TextBox.Paste(); }
		public void ScrollToCaret() { TextBox.ScrollToCaret(); }
	}

	/// <summary>A text box with buttons beside it; clicking one raises ButtonClick.</summary>
	public class ButtonEdit : TextEdit
	{
		readonly List<Button> shownButtons = new List<Button>();
		protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemButtonEdit(); }
		public new RepositoryItemButtonEdit Properties { get { return (RepositoryItemButtonEdit)base.Properties; } }
		public event ButtonPressedEventHandler ButtonClick { add { Properties.ButtonClick += value; } remove { Properties.ButtonClick -= value; } }
		public void PerformClick(EditorButton button) { Properties.RaiseButtonClick(this, button); }
		protected virtual bool ShowsEditorButtons { get { return true; } }
		protected internal override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();
			if (TextBox != null)
				TextBox.ReadOnly = Properties.ReadOnly || Properties.TextEditStyle != TextEditStyles.Standard;
			if (!ShowsEditorButtons)
				return;
			foreach (Button b in shownButtons)
			{
				Controls.Remove(b);
				b.Dispose();
			}
			shownButtons.Clear();
			foreach (EditorButton eb in Properties.Buttons)
			{
				if (!eb.Visible)
					continue;
				EditorButton editorButton = eb;
				Button b = new Button { Text = eb.DisplayText, Image = eb.Image, Enabled = eb.Enabled, Width = eb.Width > 0 ? eb.Width : 20, Dock = eb.IsLeft ? DockStyle.Left : DockStyle.Right };
				b.Click += delegate { PerformClick(editorButton); };
				shownButtons.Add(b);
				Controls.Add(b);
			}
		}
	}

	public class PopupBaseEdit : ButtonEdit
	{
		protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemPopupBase(); }
		public new RepositoryItemPopupBase Properties { get { return (RepositoryItemPopupBase)base.Properties; } }
		public bool IsPopupOpen { get; protected set; }
		public DevExpress.XtraEditors.Popup.PopupBaseForm PopupForm { get; protected set; }
		public event CloseUpEventHandler CloseUp { add { Properties.CloseUp += value; } remove { Properties.CloseUp -= value; } }
		public event EventHandler Popup { add { Properties.Popup += value; } remove { Properties.Popup -= value; } }
		/// <summary>
		/// ShowPopup here only sets IsPopupOpen and raises Popup; no list or window opens.
		/// ComboBoxEdit and the other editors that inherit this method without overriding it never
		/// drop down their list from code. In DevExpress, ShowPopup opens the editor's popup.
		/// </summary>
		public virtual void ShowPopup() { IsPopupOpen = true; Properties.RaisePopup(this); }
		public virtual void ClosePopup() { if (IsPopupOpen) { IsPopupOpen = false; Properties.RaiseCloseUp(this, new CloseUpEventArgs(EditValue)); } }
		public void CancelPopup() { if (!IsPopupOpen) return; IsPopupOpen = false; if (PopupForm != null) PopupForm.HidePopupForm(); Properties.RaiseCloseUp(this, new CloseUpEventArgs(EditValue, false, PopupCloseMode.Cancel)); }
	}

	/// <summary>A ComboBox editor: the items are Properties.Items, EditValue the chosen item (or the typed text).</summary>
	public class ComboBoxEdit : PopupBaseEdit
	{
		bool filling;
		protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemComboBox(); }
		public new RepositoryItemComboBox Properties { get { return (RepositoryItemComboBox)base.Properties; } }
		protected override bool ShowsEditorButtons { get { return false; } }
		protected override Control CreateInnerControl()
		{
			ComboBox box = new ComboBox();
			box.SelectedIndexChanged += delegate
			{
				if (filling) return;
				SetEditValue(ItemValue(box.SelectedIndex), false);
				Properties.RaiseSelectedIndexChanged(this);
				OnSelectedIndexChanged();
			};
			box.TextChanged += delegate
			{
				if (filling || box.DropDownStyle == ComboBoxStyle.DropDownList || box.SelectedIndex >= 0) return;
				SetEditValue(box.Text, false);
			};
			box.DropDown += delegate { Properties.RaisePopup(this); };
			box.DrawItem += OnComboDrawItem;
			box.DropDownClosed += delegate { Properties.RaiseCloseUp(this, new CloseUpEventArgs(EditValue)); };
			return box;
		}
		protected ComboBox ComboBox { get { return (ComboBox)Inner; } }
		protected virtual IList ItemList { get { return Properties.Items; } }
		protected virtual object ItemValue(int index) { return index >= 0 && index < ItemList.Count ? ItemList[index] : null; }
		protected virtual int IndexOfValue(object value)
		{
			for (int i = 0; i < ItemList.Count; i++)
				if (Equals(ItemValue(i), value))
					return i;
			return -1;
		}
		public event EventHandler SelectedIndexChanged { add { Properties.SelectedIndexChanged += value; } remove { Properties.SelectedIndexChanged -= value; } }
		public event EventHandler SelectedValueChanged { add { Properties.SelectedValueChanged += value; } remove { Properties.SelectedValueChanged -= value; } }
		/// <summary>Raised to draw each item of the list; the list is drawn by its owner once a handler is set.</summary>
		public event ListBoxDrawItemEventHandler DrawItem
		{
			add { Properties.DrawItem += value; ComboBox.DrawMode = DrawMode.OwnerDrawFixed; }
			remove { Properties.DrawItem -= value; }
		}
		void OnComboDrawItem(object sender, DrawItemEventArgs e)
		{
			if (e.Index < 0 || e.Index >= ItemList.Count) return;
			ListBoxDrawItemEventArgs args = new ListBoxDrawItemEventArgs(e.Graphics, new AppearanceObject(Properties.AppearanceDropDown), e.Bounds, ItemList[e.Index], e.Index, e.State);
			Properties.RaiseDrawItem(this, args);
			if (args.Handled) return;
			e.DrawBackground();
			using (Brush b = new SolidBrush(e.ForeColor))
				e.Graphics.DrawString(Convert.ToString(ItemList[e.Index]), e.Font, b, e.Bounds);
			e.DrawFocusRectangle();
		}
		protected virtual void OnSelectedIndexChanged() { }
		public int SelectedIndex
		{
			get { return ComboBox.SelectedIndex; }
			set { ComboBox.SelectedIndex = value < ItemList.Count ? value : -1; }
		}
		public object SelectedItem
		{
			get { int i = ComboBox.SelectedIndex; return i >= 0 && i < ItemList.Count ? ItemList[i] : null; }
			set { SelectedIndex = value == null ? -1 : ItemList.IndexOf(value); }
		}
		protected override void UpdateControlFromValue()
		{
			int index = IndexOfValue(EditValue);
			filling = true;
			try
			{
				ComboBox.SelectedIndex = index;
				if (index < 0 && ComboBox.DropDownStyle != ComboBoxStyle.DropDownList)
					ComboBox.Text = EditValue == null ? "" : Properties.GetDisplayText(EditValue);
			}
			finally { filling = false; }
		}
		protected internal override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();
			ComboBox box = ComboBox;
			filling = true;
			try
			{
				box.DropDownStyle = Properties.TextEditStyle == TextEditStyles.Standard ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
				box.MaxDropDownItems = Math.Max(1, Properties.DropDownRows);
				box.BeginUpdate();
				box.Items.Clear();
				for (int i = 0; i < ItemList.Count; i++)
					box.Items.Add(Convert.ToString(ItemList[i]));
				box.EndUpdate();
			}
			finally { filling = false; }
			UpdateControlFromValue();
		}
		public override string Text
		{
			get { return ComboBox.Text; }
			set
			{
				int index = -1;
				for (int i = 0; i < ItemList.Count; i++)
					if (Convert.ToString(ItemList[i]) == value) { index = i; break; }
				EditValue = index >= 0 ? ItemValue(index) : value;
			}
		}
	}

	/// <summary>
	/// No item images are drawn in this stub: the inner ComboBox lists each item's string and draws
	/// text only. DevExpress shows each item's image from the editor's image list next to its
	/// description.
	/// </summary>
	public class ImageComboBoxEdit : ComboBoxEdit
	{
		protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemImageComboBox(); }
		public new RepositoryItemImageComboBox Properties { get { return (RepositoryItemImageComboBox)base.Properties; } }
		protected override IList ItemList { get { return Properties.Items; } }
		protected override object ItemValue(int index) { return index >= 0 && index < Properties.Items.Count ? Properties.Items[index].Value : null; }
		public new ImageComboBoxItem SelectedItem
		{
			get { int i = SelectedIndex; return i >= 0 && i < Properties.Items.Count ? Properties.Items[i] : null; }
			set { SelectedIndex = value == null ? -1 : Properties.Items.IndexOf(value); }
		}
	}

	public class LookUpEditBase : PopupBaseEdit { }

	/// <summary>A ComboBox over a data source: shows DisplayMember, EditValue is ValueMember of the chosen row.</summary>
	public class LookUpEdit : LookUpEditBase
	{
		bool filling;
		protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemLookUpEdit(); }
		public new RepositoryItemLookUpEdit Properties { get { return (RepositoryItemLookUpEdit)base.Properties; } }
		protected override bool ShowsEditorButtons { get { return false; } }
		protected override Control CreateInnerControl()
		{
			ComboBox box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
			box.SelectedIndexChanged += delegate { if (!filling) SetEditValue(box.SelectedValue, false); };
			return box;
		}
		ComboBox ComboBox { get { return (ComboBox)Inner; } }
		/// <summary>
		/// AutoSearchText is always empty in this stub, because the drop-down list does no
		/// incremental search. In DevExpress it returns the text typed so far while the editor
		/// searches its rows.
		/// </summary>
		public string AutoSearchText { get { return ""; } }
		public int ItemIndex { get { return ComboBox.SelectedIndex; } set { ComboBox.SelectedIndex = value; } }
		protected override void UpdateControlFromValue()
		{
			if (ComboBox.DataSource == null) return;
			filling = true;
			try { if (EditValue == null) ComboBox.SelectedIndex = -1; else ComboBox.SelectedValue = EditValue; }
			finally { filling = false; }
		}
		protected internal override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();
			filling = true;
			try
			{
				ComboBox.DisplayMember = Properties.DisplayMember;
				ComboBox.ValueMember = Properties.ValueMember;
				ComboBox.DataSource = Properties.DataSource;
			}
			finally { filling = false; }
			UpdateControlFromValue();
		}
	}

	public class PopupContainerControl : PanelControl
	{
		public PopupContainerEdit OwnerEdit { get; internal set; }
	}

	/// <summary>A button edit that shows its PopupContainerControl below it in a borderless form.</summary>
	public class PopupContainerEdit : PopupBaseEdit
	{
		protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemPopupContainerEdit(); }
		public new RepositoryItemPopupContainerEdit Properties { get { return (RepositoryItemPopupContainerEdit)base.Properties; } }
		protected virtual DevExpress.XtraEditors.Popup.PopupBaseForm CreatePopupForm() { return new DevExpress.XtraEditors.Popup.PopupContainerForm(this); }
		/// <summary>Shows the popup control below the edit in its popup form.</summary>
		public override void ShowPopup()
		{
			PopupContainerControl popup = Properties.PopupControl;
			if (popup == null)
				return;
			popup.OwnerEdit = this;
			if (PopupForm == null)
				PopupForm = CreatePopupForm();
			Size size = Properties.PopupFormSize != Size.Empty ? Properties.PopupFormSize : new Size(Math.Max(popup.Width, Properties.PopupFormMinSize.Width), Math.Max(popup.Height + 32, Properties.PopupFormMinSize.Height));
			PopupForm.Size = size;
			PopupForm.Location = PointToScreen(new Point(0, Height));
			PopupForm.AllowSizing = Properties.PopupSizeable;
			IsPopupOpen = true;
			Properties.RaisePopup(this);
			PopupForm.ShowPopupForm();
		}
		public override void ClosePopup()
		{
			if (!IsPopupOpen)
				return;
			IsPopupOpen = false;
			if (PopupForm != null)
				PopupForm.HidePopupForm();
			CloseUpEventArgs e = new CloseUpEventArgs(EditValue);
			Properties.RaiseCloseUp(this, e);
			if (e.AcceptValue)
				EditValue = e.Value;
		}
		protected override void UpdateControlFromValue()
		{
			if (TextBox != null)
				TextBox.Text = Properties.GetDisplayText(EditValue);
		}
	}

	/// <summary>A NumericUpDown editor: Value is the number, kept between MinValue and MaxValue when these differ.</summary>
	public class SpinEdit : BaseEdit
	{
		bool filling;
		public SpinEdit() { EditValue = 0m; }
		protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemSpinEdit(); }
		public new RepositoryItemSpinEdit Properties { get { return (RepositoryItemSpinEdit)base.Properties; } }
		protected override Control CreateInnerControl()
		{
			NumericUpDown box = new NumericUpDown { Minimum = decimal.MinValue, Maximum = decimal.MaxValue };
			box.ValueChanged += delegate { if (!filling) SetEditValue(box.Value, false); };
			return box;
		}
		NumericUpDown Box { get { return (NumericUpDown)Inner; } }
		public decimal Value
		{
			get { return EditValue == null || EditValue is DBNull ? 0m : Convert.ToDecimal(EditValue); }
			set { EditValue = value; }
		}
		public override object EditValue
		{
			get { return base.EditValue; }
			set { base.EditValue = value == null || value is DBNull ? value : (object)Clamp(Convert.ToDecimal(value)); }
		}
		decimal Clamp(decimal v)
		{
			if (Properties.MinValue < Properties.MaxValue)
				v = Math.Max(Properties.MinValue, Math.Min(Properties.MaxValue, v));
			return Properties.IsFloatValue ? v : decimal.Truncate(v);
		}
		protected override void UpdateControlFromValue()
		{
			filling = true;
			try { Box.Value = Value; }
			finally { filling = false; }
		}
		protected internal override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();
			filling = true;
			try
			{
				bool limited = Properties.MinValue < Properties.MaxValue;
				Box.Minimum = limited ? Properties.MinValue : decimal.MinValue;
				Box.Maximum = limited ? Properties.MaxValue : decimal.MaxValue;
				Box.Increment = Properties.Increment;
				Box.DecimalPlaces = Properties.IsFloatValue ? 2 : 0;
				Box.ReadOnly = Properties.ReadOnly;
			}
			finally { filling = false; }
			if (EditValue != null && !(EditValue is DBNull) && Clamp(Value) != Value)
				EditValue = Value;
			else
				UpdateControlFromValue();
		}
		public override string Text { get { return Convert.ToString(Value); } set { decimal d; if (decimal.TryParse(value, out d)) Value = d; } }
	}

	/// <summary>A CheckBox editor: Checked/CheckState, EditValue ValueChecked/ValueUnchecked; edits with the same
	/// RadioGroupIndex in one parent act as radio buttons.</summary>
	public class CheckEdit : BaseEdit
	{
		bool filling;
		public CheckEdit() { base.EditValue = false; }
		protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemCheckEdit(); }
		public new RepositoryItemCheckEdit Properties { get { return (RepositoryItemCheckEdit)base.Properties; } }
		protected override Control CreateInnerControl()
		{
			CheckBox box = new CheckBox { BackColor = Color.Transparent };
			box.CheckStateChanged += delegate { if (!filling) CheckState = box.CheckState; };
			return box;
		}
		CheckBox Box { get { return (CheckBox)Inner; } }
		public event EventHandler CheckedChanged;
		public event EventHandler CheckStateChanged;
		public bool Checked
		{
			get { return CheckState == CheckState.Checked; }
			set { CheckState = value ? CheckState.Checked : CheckState.Unchecked; }
		}
		public CheckState CheckState
		{
			get
			{
				object v = EditValue;
				if (Equals(v, Properties.ValueChecked) || (v is bool && (bool)v && Properties.ValueChecked is bool)) return CheckState.Checked;
				if (Equals(v, Properties.ValueUnchecked) || v == null || v is DBNull || (v is bool && !(bool)v)) return CheckState.Unchecked;
				return CheckState.Indeterminate;
			}
			set
			{
				if (value == CheckState)
				{
					UpdateControlFromValue();
					return;
				}
				EditValue = value == CheckState.Checked ? Properties.ValueChecked : value == CheckState.Unchecked ? Properties.ValueUnchecked : Properties.ValueGrayed;
			}
		}
		protected override void OnEditValueChanged()
		{
			base.OnEditValueChanged();
			if (Checked && Properties.RadioGroupIndex >= 0 && Parent != null)
				foreach (Control c in Parent.Controls)
				{
					CheckEdit other = c as CheckEdit;
					if (other != null && other != this && other.Properties.RadioGroupIndex == Properties.RadioGroupIndex && other.Checked)
						other.Checked = false;
				}
			if (CheckedChanged != null) CheckedChanged(this, EventArgs.Empty);
			Properties.RaiseCheckedChanged(this);
			if (CheckStateChanged != null) CheckStateChanged(this, EventArgs.Empty);
			Properties.RaiseCheckStateChanged(this);
		}
		protected override void UpdateControlFromValue()
		{
			filling = true;
			try { Box.CheckState = CheckState; }
			finally { filling = false; }
		}
		protected internal override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();
			Box.Text = Properties.Caption;
			Box.ThreeState = Properties.AllowGrayed;
			Box.AutoCheck = !Properties.ReadOnly;
			UpdateControlFromValue();
		}
		public override string Text { get { return Properties.Caption; } set { Properties.Caption = value; } }
		protected override void OnClick(EventArgs e) { base.OnClick(e); }
	}

	/// <summary>Radio buttons for Properties.Items; SelectedIndex picks one, EditValue is its Value.</summary>
	public class RadioGroup : BaseEdit
	{
		readonly List<RadioButton> buttons = new List<RadioButton>();
		bool filling;
		int selectedIndex = -1;
		protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemRadioGroup(); }
		public new RepositoryItemRadioGroup Properties { get { return (RepositoryItemRadioGroup)base.Properties; } }
		protected override Control CreateInnerControl() { return new Panel(); }
		public event EventHandler SelectedIndexChanged { add { Properties.SelectedIndexChanged += value; } remove { Properties.SelectedIndexChanged -= value; } }
		public int SelectedIndex
		{
			get { return selectedIndex; }
			set
			{
				if (value < -1 || value >= Properties.Items.Count)
					value = -1;
				EditValue = value < 0 ? null : Properties.Items[value].Value;
				if (selectedIndex != value)
				{
					selectedIndex = value;
					UpdateControlFromValue();
					Properties.RaiseSelectedIndexChanged(this);
				}
			}
		}
		protected override void OnEditValueChanged()
		{
			int index = Properties.Items.GetItemIndexByValue(EditValue);
			bool changed = index != selectedIndex;
			selectedIndex = index;
			base.OnEditValueChanged();
			if (changed)
				Properties.RaiseSelectedIndexChanged(this);
		}
		protected override void UpdateControlFromValue()
		{
			filling = true;
			try
			{
				for (int i = 0; i < buttons.Count; i++)
					buttons[i].Checked = i == selectedIndex;
			}
			finally { filling = false; }
		}
		protected internal override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();
			Panel panel = (Panel)Inner;
			panel.SuspendLayout();
			foreach (RadioButton b in buttons)
				b.Dispose();
			buttons.Clear();
			panel.Controls.Clear();
			int count = Properties.Items.Count;
			int columns = Properties.Columns > 0 ? Properties.Columns : Math.Max(1, count);
			int rows = Math.Max(1, (count + columns - 1) / columns);
			for (int i = 0; i < count; i++)
			{
				RadioGroupItem item = Properties.Items[i];
				int index = i;
				RadioButton b = new RadioButton { Text = item.Description, Enabled = item.Enabled, AutoCheck = !Properties.ReadOnly, Anchor = AnchorStyles.Left | AnchorStyles.Top };
				b.Bounds = new Rectangle(i % columns * Math.Max(1, Width / columns), i / columns * Math.Max(16, Height / rows), Math.Max(1, Width / columns), Math.Max(16, Height / rows));
				b.CheckedChanged += delegate { if (!filling && b.Checked) SelectedIndex = index; };
				buttons.Add(b);
				panel.Controls.Add(b);
			}
			panel.ResumeLayout();
			selectedIndex = Properties.Items.GetItemIndexByValue(EditValue);
			UpdateControlFromValue();
		}
		protected override void OnResize(EventArgs e) { base.OnResize(e); if (buttons.Count > 0) OnPropertiesChanged(); }
	}

	public class BaseListBoxControl : BaseStyleControl, ISupportInitialize
	{
		public void BeginInit() { }
		public void EndInit() { }
		protected override Control CreateInnerControl()
		{
			ListBox box = new ListBox { IntegralHeight = false };
			box.SelectedIndexChanged += delegate { OnSelectionChanged(); OnSelectedIndexChanged(); };
			box.DrawItem += OnListDrawItem;
			return box;
		}
		protected ListBox ListBox { get { return (ListBox)Inner; } }
		DevExpress.XtraEditors.ViewInfo.BaseListBoxViewInfo viewInfo;
		protected internal DevExpress.XtraEditors.ViewInfo.BaseListBoxViewInfo ViewInfo { get { return viewInfo ?? (viewInfo = new DevExpress.XtraEditors.ViewInfo.BaseListBoxViewInfo(this)); } }
		public event EventHandler SelectedIndexChanged;
		public event EventHandler SelectedValueChanged;
		public event ListBoxDrawItemEventHandler DrawItem;
		protected virtual void OnSelectedIndexChanged()
		{
			if (SelectedIndexChanged != null) SelectedIndexChanged(this, EventArgs.Empty);
			if (SelectedValueChanged != null) SelectedValueChanged(this, EventArgs.Empty);
		}
		void OnListDrawItem(object sender, DrawItemEventArgs e)
		{
			if (e.Index < 0)
				return;
			object item = GetItem(e.Index);
			ListBoxDrawItemEventArgs args = new ListBoxDrawItemEventArgs(e.Graphics, new AppearanceObject(Appearance), e.Bounds, item, e.Index, e.State);
			if (DrawItem != null)
				DrawItem(this, args);
			if (args.Handled)
				return;
			e.DrawBackground();
			using (Brush b = new SolidBrush(e.ForeColor))
				e.Graphics.DrawString(GetItemText(e.Index), e.Font, b, e.Bounds);
			e.DrawFocusRectangle();
		}
		protected virtual object GetItem(int index) { return ListBox.Items[index]; }
		public int SelectedIndex { get { return ListBox.SelectedIndex; } set { ListBox.SelectedIndex = value; } }
		public object SelectedItem { get { int i = ListBox.SelectedIndex; return i < 0 ? null : GetItem(i); } set { ListBox.SelectedItem = value; } }
		public object SelectedValue { get { return ListBox.SelectedValue ?? SelectedItem; } set { ListBox.SelectedValue = value; } }
		public ListBox.SelectedIndexCollection SelectedIndices { get { return ListBox.SelectedIndices; } }
		public ListBox.SelectedObjectCollection SelectedItems { get { return ListBox.SelectedItems; } }
		public SelectionMode SelectionMode { get { return ListBox.SelectionMode; } set { ListBox.SelectionMode = value; } }
		public int ItemHeight { get { return ListBox.ItemHeight; } set { ListBox.ItemHeight = value; } }
		public bool MultiColumn { get { return ListBox.MultiColumn; } set { ListBox.MultiColumn = value; } }
		public int ColumnWidth { get { return ListBox.ColumnWidth; } set { ListBox.ColumnWidth = value; ListBox.MultiColumn = value > 0; } }
		protected virtual void OnSelectionChanged() { }
		/// <summary>Repaints the items after their hot/selected state changed.</summary>
		protected void UpdateViewInfoState(bool redraw) { if (redraw) ListBox.Invalidate(); }
		public bool HorizontalScrollbar { get { return ListBox.HorizontalScrollbar; } set { ListBox.HorizontalScrollbar = value; } }
		public int TopIndex { get { return ListBox.TopIndex; } set { ListBox.TopIndex = value; } }
		public object DataSource { get { return ListBox.DataSource; } set { ListBox.DataSource = value; } }
		public string DisplayMember { get { return ListBox.DisplayMember; } set { ListBox.DisplayMember = value; } }
		public string ValueMember { get { return ListBox.ValueMember; } set { ListBox.ValueMember = value; } }
		public int ItemCount { get { return ListBox.Items.Count; } }
		public int IndexFromPoint(Point p) { int i = ListBox.IndexFromPoint(p); return i == ListBox.NoMatches ? -1 : i; }
		public Rectangle GetItemRectangle(int index) { return ListBox.GetItemRectangle(index); }
		public virtual string GetItemText(int index) { return Convert.ToString(GetItem(index)); }
		public object GetItemValue(int index) { return GetItem(index); }
		public void SetSelected(int index, bool value) { ListBox.SetSelected(index, value); }
		public void ClearSelection() { ListBox.ClearSelected(); }
		public void BeginUpdate() { ListBox.BeginUpdate(); }
		public void EndUpdate() { ListBox.EndUpdate(); }
	}

	/// <summary>A ListBox over Items (or a DataSource).</summary>
	public class ListBoxControl : BaseListBoxControl
	{
		readonly ListBoxItemCollection items;
		public ListBoxControl()
		{
			items = CreateItems();
			items.CollectionChanged += delegate { SyncItems(); };
		}
		protected virtual ListBoxItemCollection CreateItems() { return new ListBoxItemCollection(); }
		public ListBoxItemCollection Items { get { return items; } }
		protected override object GetItem(int index) { return ListBox.DataSource == null && index < items.Count ? items[index] : ListBox.Items[index]; }
		void SyncItems()
		{
			if (ListBox.DataSource != null) return;
			ListBox.BeginUpdate();
			ListBox.Items.Clear();
			foreach (object o in items)
				ListBox.Items.Add(o);
			ListBox.EndUpdate();
		}
		public new event ListBoxDrawItemEventHandler DrawItem { add { base.DrawItem += value; ListBox.DrawMode = DrawMode.OwnerDrawFixed; } remove { base.DrawItem -= value; } }
	}

	public class ImageListBoxControl : ListBoxControl
	{
		protected override ListBoxItemCollection CreateItems() { return new ImageListBoxItemCollection(); }
		public new ImageListBoxItemCollection Items { get { return (ImageListBoxItemCollection)base.Items; } }
		/// <summary>
		/// ImageList is only stored in this stub, and the inner ListBox draws item text without
		/// images. DevExpress draws each item's image from this list.
		/// </summary>
		public object ImageList { get; set; }
		public new ImageListBoxItem SelectedItem { get { return base.SelectedItem as ImageListBoxItem; } }
	}

	public class ListBoxDrawItemEventArgs : EventArgs
	{
		public ListBoxDrawItemEventArgs(Graphics graphics, AppearanceObject appearance, Rectangle bounds, object item, int index, DrawItemState state)
		{
			Graphics = graphics; Appearance = appearance; Bounds = bounds; Item = item; Index = index; State = state;
		}
		public Graphics Graphics { get; private set; }
		public DevExpress.Utils.Drawing.GraphicsCache Cache { get { return new DevExpress.Utils.Drawing.GraphicsCache(Graphics); } }
		public AppearanceObject Appearance { get; private set; }
		public Rectangle Bounds { get; private set; }
		public object Item { get; private set; }
		public int Index { get; private set; }
		public DrawItemState State { get; private set; }
		public bool Handled { get; set; }
	}
	public delegate void ListBoxDrawItemEventHandler(object sender, ListBoxDrawItemEventArgs e);

	/// <summary>A ProgressBar editor: Position is the value between Properties.Minimum and Maximum.</summary>
	public class ProgressBarControl : BaseEdit
	{
		public ProgressBarControl() { base.EditValue = 0; }
		protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemProgressBar(); }
		public new RepositoryItemProgressBar Properties { get { return (RepositoryItemProgressBar)base.Properties; } }
		protected override Control CreateInnerControl() { return new ProgressBar(); }
		ProgressBar Bar { get { return (ProgressBar)Inner; } }
		public int Position
		{
			get { return EditValue == null ? Properties.Minimum : Convert.ToInt32(EditValue); }
			set { EditValue = Math.Max(Properties.Minimum, Math.Min(Properties.Maximum, value)); }
		}
		public void Increment(int value) { Position += value; }
		protected override void UpdateControlFromValue() { Bar.Value = Math.Max(Bar.Minimum, Math.Min(Bar.Maximum, Position)); }
		protected internal override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();
			Bar.Minimum = Math.Min(Properties.Minimum, Properties.Maximum);
			Bar.Maximum = Math.Max(Properties.Minimum, Properties.Maximum);
			Bar.Step = Properties.Step;
			UpdateControlFromValue();
		}
	}

	public class MarqueeProgressBarControl : BaseEdit
	{
		protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemMarqueeProgressBar(); }
		public new RepositoryItemMarqueeProgressBar Properties { get { return (RepositoryItemMarqueeProgressBar)base.Properties; } }
		protected override Control CreateInnerControl() { return new ProgressBar { Style = ProgressBarStyle.Marquee }; }
		protected internal override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();
			ProgressBar bar = (ProgressBar)Inner;
			bar.MarqueeAnimationSpeed = Properties.Stopped ? 0 : Properties.MarqueeAnimationSpeed;
			bar.Style = Properties.Stopped ? ProgressBarStyle.Continuous : ProgressBarStyle.Marquee;
		}
	}

	/// <summary>A LinkLabel editor: clicking the link raises OpenLink and, unless handled, starts the link.</summary>
	public class HyperLinkEdit : BaseEdit
	{
		protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemHyperLinkEdit(); }
		public new RepositoryItemHyperLinkEdit Properties { get { return (RepositoryItemHyperLinkEdit)base.Properties; } }
		protected override Control CreateInnerControl()
		{
			LinkLabel link = new LinkLabel { AutoSize = false, BackColor = Color.Transparent };
			link.LinkClicked += delegate { ShowBrowser(); };
			return link;
		}
		public event OpenLinkEventHandler OpenLink { add { Properties.OpenLink += value; } remove { Properties.OpenLink -= value; } }
		public void ShowBrowser()
		{
			OpenLinkEventArgs e = new OpenLinkEventArgs(EditValue);
			if (Properties.RaiseOpenLink(this, e))
				return;
			string target = Convert.ToString(e.EditValue);
			if (!string.IsNullOrEmpty(target))
				System.Diagnostics.Process.Start(target);
		}
		protected override void UpdateControlFromValue() { OnPropertiesChanged(); }
		protected internal override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();
			Inner.Text = Properties.Caption.Length > 0 ? Properties.Caption : Convert.ToString(EditValue);
			if (!Properties.LinkColor.IsEmpty)
				((LinkLabel)Inner).LinkColor = Properties.LinkColor;
		}
		public override string Text { get { return Inner.Text; } set { EditValue = value; } }
	}

	public class MemoEdit : TextEdit
	{
		protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemMemoEdit(); }
		public new RepositoryItemMemoEdit Properties { get { return (RepositoryItemMemoEdit)base.Properties; } }
		protected override Control CreateInnerControl()
		{
			TextBox box = (TextBox)base.CreateInnerControl();
			box.Multiline = true;
			box.AcceptsReturn = true;
			return box;
		}
		public string[] Lines { get { return TextBox.Lines; } set { TextBox.Lines = value; } }
		protected internal override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();
			TextBox.ScrollBars = Properties.ScrollBars;
			TextBox.WordWrap = Properties.WordWrap;
		}
	}

	public class PictureEdit : BaseEdit
	{
		protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemPictureEdit(); }
		public new RepositoryItemPictureEdit Properties { get { return (RepositoryItemPictureEdit)base.Properties; } }
		protected override Control CreateInnerControl() { return new PictureBox(); }
		public Image Image { get { return EditValue as Image; } set { EditValue = value; } }
		protected override void UpdateControlFromValue() { ((PictureBox)Inner).Image = EditValue as Image; }
		protected internal override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();
			PictureSizeMode m = Properties.SizeMode;
			((PictureBox)Inner).SizeMode = m == PictureSizeMode.Stretch ? PictureBoxSizeMode.StretchImage : m == PictureSizeMode.Zoom || m == PictureSizeMode.Squeeze ? PictureBoxSizeMode.Zoom : PictureBoxSizeMode.Normal;
		}
	}

	/// <summary>A Panel with the DevExpress border styles.</summary>
	public class PanelControl : XtraScrollableControl, ISupportInitialize
	{
		BorderStyles borderStyle;
		public PanelControl()
		{
			AutoScroll = false;
			Appearance.Changed += delegate { if (Appearance.Options.UseBackColor) BackColor = Appearance.BackColor; if (Appearance.Options.UseForeColor) ForeColor = Appearance.ForeColor; if (Appearance.Options.UseFont) Font = Appearance.Font; };
			BorderStyle = BorderStyles.Default;
		}
		public bool UseDisabledStatePainter { get; set; } = true;
		public void BeginInit() { }
		public void EndInit() { }
		public new BorderStyles BorderStyle
		{
			get { return borderStyle; }
			set { borderStyle = value; base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle; }
		}
		[Browsable(true)]
		public override string Text { get { return base.Text; } set { base.Text = value; Invalidate(); } }
	}

	/// <summary>A panel with a caption bar on top (as a GroupBox draws its title).</summary>
	public class GroupControl : PanelControl
	{
		bool showCaption = true;
		public GroupControl() { UpdatePadding(); }
		public bool ShowCaption { get { return showCaption; } set { showCaption = value; UpdatePadding(); Invalidate(); } }
		public AppearanceObject AppearanceCaption { get; } = new AppearanceObject();
		public int CaptionHeight { get { return showCaption ? Font.Height + 6 : 0; } }
		void UpdatePadding() { Padding = new Padding(Padding.Left, Math.Max(0, CaptionHeight), Padding.Right, Padding.Bottom); }
		protected override void OnFontChanged(EventArgs e) { base.OnFontChanged(e); UpdatePadding(); }
		public override Rectangle DisplayRectangle
		{
			get
			{
				Rectangle r = base.DisplayRectangle;
				return r;
			}
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (!showCaption)
				return;
			Rectangle r = new Rectangle(0, 0, Width, CaptionHeight);
			e.Graphics.FillRectangle(SystemBrushes.Control, r);
			Font f = AppearanceCaption.Options.UseFont ? AppearanceCaption.Font : Font;
			using (Brush b = new SolidBrush(AppearanceCaption.Options.UseForeColor ? AppearanceCaption.ForeColor : ForeColor))
				e.Graphics.DrawString(Text ?? "", f, b, new RectangleF(4, 3, Width - 8, CaptionHeight - 3));
		}
	}

	public class SplitGroupPanel : GroupControl
	{
		public SplitGroupPanel() { ShowCaption = false; BorderStyle = BorderStyles.NoBorder; Dock = DockStyle.Fill; }
	}

	/// <summary>A SplitContainer whose two halves hold a SplitGroupPanel each.</summary>
	public class SplitContainerControl : BaseControl, ISupportInitialize
	{
		readonly SplitGroupPanel panel1 = new SplitGroupPanel(), panel2 = new SplitGroupPanel();
		SplitFixedPanel fixedPanel = SplitFixedPanel.Panel1;
		SplitPanelVisibility panelVisibility;
		bool horizontal = true;
		int splitterPosition = 100;
		public SplitContainerControl()
		{
			SplitContainer s = (SplitContainer)Inner;
			s.Panel1.Controls.Add(panel1);
			s.Panel2.Controls.Add(panel2);
			s.SplitterMoved += delegate { splitterPosition = fixedPanel == SplitFixedPanel.Panel2 ? (horizontal ? s.Width : s.Height) - s.SplitterDistance - s.SplitterWidth : s.SplitterDistance; };
			Size = new Size(400, 300);
		}
		protected override Control CreateInnerControl() { return new SplitContainer { Orientation = Orientation.Vertical }; }
		SplitContainer Split { get { return (SplitContainer)Inner; } }
		public SplitGroupPanel Panel1 { get { return panel1; } }
		public SplitGroupPanel Panel2 { get { return panel2; } }
		public bool Horizontal { get { return horizontal; } set { horizontal = value; Split.Orientation = value ? Orientation.Vertical : Orientation.Horizontal; ApplyPosition(); } }
		public SplitFixedPanel FixedPanel
		{
			get { return fixedPanel; }
			set { fixedPanel = value; Split.FixedPanel = value == SplitFixedPanel.Panel1 ? System.Windows.Forms.FixedPanel.Panel1 : value == SplitFixedPanel.Panel2 ? System.Windows.Forms.FixedPanel.Panel2 : System.Windows.Forms.FixedPanel.None; ApplyPosition(); }
		}
		public int SplitterPosition { get { return splitterPosition; } set { splitterPosition = value; ApplyPosition(); } }
		public SplitPanelVisibility PanelVisibility
		{
			get { return panelVisibility; }
			set { panelVisibility = value; Split.Panel1Collapsed = value == SplitPanelVisibility.Panel2; Split.Panel2Collapsed = value == SplitPanelVisibility.Panel1; }
		}
		public bool Collapsed
		{
			get { return Split.Panel1Collapsed || Split.Panel2Collapsed; }
			set { if (value) PanelVisibility = CollapsePanel == SplitCollapsePanel.Panel2 ? SplitPanelVisibility.Panel1 : SplitPanelVisibility.Panel2; else PanelVisibility = SplitPanelVisibility.Both; }
		}
		public SplitCollapsePanel CollapsePanel { get; set; }
		public bool IsSplitterFixed { get { return Split.IsSplitterFixed; } set { Split.IsSplitterFixed = value; } }
		/// <summary>
		/// ShowCaption, Appearance and BorderStyle of the split container are only kept in this
		/// stub; they change neither the panels nor the border. In DevExpress they show panel
		/// captions and set the container's look.
		/// </summary>
		public bool ShowCaption { get; set; }
		public AppearanceObject Appearance { get; } = new AppearanceObject();
		public BorderStyles BorderStyle { get; set; }
		void ApplyPosition()
		{
			SplitContainer s = Split;
			int size = horizontal ? s.Width : s.Height;
			int distance = fixedPanel == SplitFixedPanel.Panel2 ? size - splitterPosition - s.SplitterWidth : splitterPosition;
			if (distance > s.Panel1MinSize && distance < size - s.Panel2MinSize - s.SplitterWidth)
				s.SplitterDistance = distance;
		}
		protected override void OnResize(EventArgs e) { base.OnResize(e); ApplyPosition(); }
		public void BeginInit() { }
		public void EndInit() { ApplyPosition(); }
	}

	public enum SplitCollapsePanel { None, Panel1, Panel2 }

	public interface INavigatorOwner
	{
		void RefreshNeeded();
	}

	public interface INavigatableControl
	{
		void AddNavigator(INavigatorOwner owner);
		void RemoveNavigator(INavigatorOwner owner);
		void DoAction(NavigatorButtonType type);
		bool IsActionEnabled(NavigatorButtonType type);
		int Position { get; }
		int RecordCount { get; }
	}

	public class NavigatorButton
	{
		readonly NavigatorButtonsBase owner;
		bool visible = true, enabled = true;
		internal NavigatorButton(NavigatorButtonsBase owner, NavigatorButtonType type) { this.owner = owner; ButtonType = type; ImageIndex = -1; }
		public NavigatorButtonType ButtonType { get; private set; }
		public bool Visible { get { return visible; } set { visible = value; owner.Changed(); } }
		public bool Enabled { get { return enabled; } set { enabled = value; owner.Changed(); } }
		public string Hint { get; set; }
		public int ImageIndex { get; set; }
		public object Tag { get; set; }
	}

	public class NavigatorButtonsBase
	{
		readonly Dictionary<NavigatorButtonType, NavigatorButton> buttons = new Dictionary<NavigatorButtonType, NavigatorButton>();
		readonly ControlNavigator owner;
		internal NavigatorButtonsBase(ControlNavigator owner) { this.owner = owner; }
		protected NavigatorButton Get(NavigatorButtonType type)
		{
			NavigatorButton b;
			if (!buttons.TryGetValue(type, out b))
				buttons[type] = b = new NavigatorButton(this, type);
			return b;
		}
		public NavigatorButton First { get { return Get(NavigatorButtonType.First); } }
		public NavigatorButton PrevPage { get { return Get(NavigatorButtonType.PrevPage); } }
		public NavigatorButton Prev { get { return Get(NavigatorButtonType.Prev); } }
		public NavigatorButton Next { get { return Get(NavigatorButtonType.Next); } }
		public NavigatorButton NextPage { get { return Get(NavigatorButtonType.NextPage); } }
		public NavigatorButton Last { get { return Get(NavigatorButtonType.Last); } }
		public NavigatorButton Append { get { return Get(NavigatorButtonType.Append); } }
		public NavigatorButton Remove { get { return Get(NavigatorButtonType.Remove); } }
		public NavigatorButton Edit { get { return Get(NavigatorButtonType.Edit); } }
		public NavigatorButton EndEdit { get { return Get(NavigatorButtonType.EndEdit); } }
		public NavigatorButton CancelEdit { get { return Get(NavigatorButtonType.CancelEdit); } }
		public object ImageList { get; set; }
		internal void Changed() { owner.RefreshNeeded(); }
		/// <summary>Enables each button as the navigated control allows.</summary>
		public void UpdateButtonsState() { owner.RefreshNeeded(); }
		public void DoClick(NavigatorButton button) { owner.DoClick(button); }
	}

	public class ControlNavigatorButtons : NavigatorButtonsBase
	{
		internal ControlNavigatorButtons(ControlNavigator owner) : base(owner) { }
	}

	public class NavigatorButtonClickEventArgs : EventArgs
	{
		public NavigatorButtonClickEventArgs(NavigatorButton button) { Button = button; }
		public NavigatorButton Button { get; private set; }
		public bool Handled { get; set; }
	}
	public delegate void NavigatorButtonClickEventHandler(object sender, NavigatorButtonClickEventArgs e);

	/// <summary>A row of buttons (first, previous, next, last, ...) that move the position of an INavigatableControl,
	/// with a "Position of Count" text.</summary>
	public class ControlNavigator : BaseStyleControl, INavigatorOwner
	{
		static readonly NavigatorButtonType[] order = { NavigatorButtonType.First, NavigatorButtonType.PrevPage, NavigatorButtonType.Prev, NavigatorButtonType.Next, NavigatorButtonType.NextPage, NavigatorButtonType.Last, NavigatorButtonType.Append, NavigatorButtonType.Remove, NavigatorButtonType.Edit, NavigatorButtonType.EndEdit, NavigatorButtonType.CancelEdit };
		static readonly string[] captions = { "|<", "<<", "<", ">", ">>", ">|", "+", "-", "E", "OK", "X" };
		readonly ControlNavigatorButtons buttons;
		readonly FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, AutoSize = false };
		readonly Label textLabel = new Label { AutoSize = true, TextAlign = ContentAlignment.MiddleLeft };
		INavigatableControl navigatableControl;
		NavigatorButtonsTextLocation textLocation = NavigatorButtonsTextLocation.None;
		string textStringFormat = "Record {0} of {1}";
		public ControlNavigator()
		{
			buttons = new ControlNavigatorButtons(this);
			Controls.Add(panel);
			RefreshNeeded();
		}
		public ControlNavigatorButtons Buttons { get { return buttons; } }
		/// <summary>
		/// ShowToolTips is only kept in this stub, and the buttons get no hints even when
		/// NavigatorButton.Hint is set. DevExpress shows each button's hint when this is on.
		/// </summary>
		public bool ShowToolTips { get; set; }
		public event NavigatorButtonClickEventHandler ButtonClick;
		public INavigatableControl NavigatableControl
		{
			get { return navigatableControl; }
			set
			{
				if (navigatableControl != null) navigatableControl.RemoveNavigator(this);
				navigatableControl = value;
				if (navigatableControl != null) navigatableControl.AddNavigator(this);
				RefreshNeeded();
			}
		}
		public NavigatorButtonsTextLocation TextLocation { get { return textLocation; } set { textLocation = value; RefreshNeeded(); } }
		public string TextStringFormat { get { return textStringFormat; } set { textStringFormat = value ?? ""; RefreshNeeded(); } }
		internal void DoClick(NavigatorButton button)
		{
			NavigatorButtonClickEventArgs e = new NavigatorButtonClickEventArgs(button);
			if (ButtonClick != null)
				ButtonClick(this, e);
			if (!e.Handled && navigatableControl != null && navigatableControl.IsActionEnabled(button.ButtonType))
				navigatableControl.DoAction(button.ButtonType);
			RefreshNeeded();
		}
		/// <summary>Rebuilds the buttons and the position text from the navigated control.</summary>
		public void RefreshNeeded()
		{
			panel.SuspendLayout();
			panel.Controls.Clear();
			if (textLocation == NavigatorButtonsTextLocation.Begin)
				panel.Controls.Add(textLabel);
			for (int i = 0; i < order.Length; i++)
			{
				NavigatorButton nb = buttons.Get2(order[i]);
				if (!nb.Visible)
					continue;
				// Buttons here carry fixed text captions, and NavigatorButton.ImageIndex and the
				// buttons' ImageList are never read. DevExpress draws images on the navigator
				// buttons.
				Button b = new Button { Text = captions[i], Width = 24, Height = Math.Max(16, Height - 2), Tag = nb };
				b.Enabled = nb.Enabled && navigatableControl != null && navigatableControl.IsActionEnabled(nb.ButtonType);
				b.Click += delegate(object s, EventArgs e) { DoClick((NavigatorButton)((Control)s).Tag); };
				panel.Controls.Add(b);
			}
			// A Center text location puts the position text after all buttons in this stub, the
			// same as End. In DevExpress, Center places the text between the button groups.
			if (textLocation == NavigatorButtonsTextLocation.End || textLocation == NavigatorButtonsTextLocation.Center)
				panel.Controls.Add(textLabel);
			textLabel.Text = navigatableControl == null ? "" : string.Format(textStringFormat, navigatableControl.Position + 1, navigatableControl.RecordCount);
			panel.ResumeLayout();
		}
	}

	static class NavigatorButtonsAccess
	{
		internal static NavigatorButton Get2(this NavigatorButtonsBase buttons, NavigatorButtonType type)
		{
			switch (type)
			{
				case NavigatorButtonType.First: return buttons.First;
				case NavigatorButtonType.PrevPage: return buttons.PrevPage;
				case NavigatorButtonType.Prev: return buttons.Prev;
				case NavigatorButtonType.Next: return buttons.Next;
				case NavigatorButtonType.NextPage: return buttons.NextPage;
				case NavigatorButtonType.Last: return buttons.Last;
				case NavigatorButtonType.Append: return buttons.Append;
				case NavigatorButtonType.Remove: return buttons.Remove;
				case NavigatorButtonType.Edit: return buttons.Edit;
				case NavigatorButtonType.EndEdit: return buttons.EndEdit;
				default: return buttons.CancelEdit;
			}
		}
	}
}

namespace DevExpress.XtraEditors.DXErrorProvider
{
	public enum ErrorType { None, Default, Information, Warning, Critical, User1, User2, User3, User4, User5, User6, User7, User8, User9 }

	/// <summary>Shows error icons beside controls through a WinForms ErrorProvider.</summary>
	public class DXErrorProvider : Component, ISupportInitialize
	{
		readonly ErrorProvider provider = new ErrorProvider();
		public DXErrorProvider() { }
		public DXErrorProvider(IContainer container) : this() { if (container != null) container.Add(this); }
		public ContainerControl ContainerControl { get { return provider.ContainerControl; } set { provider.ContainerControl = value; } }
		public void SetError(Control control, string text) { provider.SetError(control, text ?? ""); }
		/// <summary>
		/// The ErrorType argument is ignored in this stub, so every error shows the ErrorProvider's
		/// single default icon. DevExpress picks the icon by error type, such as an information or
		/// warning icon.
		/// </summary>
		public void SetError(Control control, string text, ErrorType type) { provider.SetError(control, text ?? ""); }
		public string GetError(Control control) { return provider.GetError(control); }
		/// <summary>The icon shown for an error type.</summary>
		public static Image GetErrorIconInternal(ErrorType type)
		{
			switch (type)
			{
				case ErrorType.None: return null;
				case ErrorType.Information: return SystemIcons.Information.ToBitmap();
				case ErrorType.Warning: return SystemIcons.Warning.ToBitmap();
				default: return SystemIcons.Error.ToBitmap();
			}
		}
		/// <summary>
		/// HasErrors always returns false in this stub, even after SetError with a non-empty text.
		/// DevExpress returns true while any bound control has an error set, so code that checks it
		/// before saving never sees errors here.
		/// </summary>
		public bool HasErrors { get { return false; } }
		public void ClearErrors() { provider.Clear(); }
		public void BeginInit() { }
		public void EndInit() { }
		protected override void Dispose(bool disposing) { if (disposing) provider.Dispose(); base.Dispose(disposing); }
	}
}
