// Stand-in for DevExpress.XtraEditors.Repository: the settings ("Properties") of each editor. They keep what
// callers set; an editor that owns them is told of each change and puts it on the WinForms control it wraps.
// Repository items used as in-place editors of grid/tree columns are only kept.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;

namespace DevExpress.XtraEditors.Repository
{
	public class RepositoryItem : Component, ISupportInitialize
	{
		readonly AppearanceObject appearance = new AppearanceObject();
		readonly FormatInfo displayFormat = new FormatInfo(), editFormat = new FormatInfo();
		bool readOnly, autoHeight = true;
		BorderStyles borderStyle;
		string nullText = "";
		int updateCount;
		BaseEdit ownerEdit;
		internal void SetOwner(BaseEdit edit) { ownerEdit = edit; }
		public BaseEdit OwnerEdit { get { return ownerEdit; } }
		public RepositoryItem() { appearance.Changed += delegate { OnPropertiesChanged(); }; }
		public string Name { get; set; }
		public object Tag { get; set; }
		public DevExpress.LookAndFeel.UserLookAndFeel LookAndFeel { get; } = new DevExpress.LookAndFeel.UserLookAndFeel(null);
		public AppearanceObject Appearance { get { return appearance; } }
		public AppearanceObject AppearanceFocused { get; } = new AppearanceObject();
		public AppearanceObject AppearanceReadOnly { get; } = new AppearanceObject();
		public FormatInfo DisplayFormat { get { return displayFormat; } }
		public FormatInfo EditFormat { get { return editFormat; } }
		public bool ReadOnly { get { return readOnly; } set { readOnly = value; OnPropertiesChanged(); } }
		public bool AutoHeight { get { return autoHeight; } set { autoHeight = value; OnPropertiesChanged(); } }
		public BorderStyles BorderStyle { get { return borderStyle; } set { borderStyle = value; OnPropertiesChanged(); } }
		public string NullText { get { return nullText; } set { nullText = value ?? ""; OnPropertiesChanged(); } }
		public DefaultBoolean AllowHtmlDraw { get; set; }
		public EditValueChangedFiringMode EditValueChangedFiringMode { get; set; }
		public bool Enabled { get; set; } = true;
		public virtual string EditorTypeName { get { return "BaseEdit"; } }
		/// <summary>
		/// No item kind here overrides this, so every item gives a plain BaseEdit. In DevExpress
		/// each item creates its own kind of editor, such as a TextEdit for RepositoryItemTextEdit.
		/// </summary>
		public virtual BaseEdit CreateEditor() { return new BaseEdit(); }
		public event EventHandler EditValueChanged;
		public event ChangingEventHandler EditValueChanging;
		public event EventHandler Click;
		public event EventHandler DoubleClick;
		public event EventHandler Enter;
		public event EventHandler Leave;
		public event KeyEventHandler KeyDown;
		public event CustomDisplayTextEventHandler CustomDisplayText;
		internal void RaiseEditValueChanged(object sender) { if (EditValueChanged != null) EditValueChanged(sender, EventArgs.Empty); }
		internal bool RaiseEditValueChanging(object sender, ChangingEventArgs e) { if (EditValueChanging != null) EditValueChanging(sender, e); return !e.Cancel; }
		internal void RaiseClick(object sender) { if (Click != null) Click(sender, EventArgs.Empty); }
		public virtual string GetDisplayText(object editValue)
		{
			string text = editValue == null || editValue is DBNull ? nullText : displayFormat.GetDisplayText(editValue);
			if (CustomDisplayText != null)
			{
				CustomDisplayTextEventArgs e = new CustomDisplayTextEventArgs(editValue, text);
				CustomDisplayText(this, e);
				text = e.DisplayText;
			}
			return text;
		}
		public bool IsLockUpdate { get { return updateCount > 0; } }
		public void BeginInit() { updateCount++; }
		public void EndInit() { EndUpdate(); }
		public void BeginUpdate() { updateCount++; }
		public void EndUpdate() { if (--updateCount <= 0) { updateCount = 0; OnPropertiesChanged(); } }
		public void CancelUpdate() { if (updateCount > 0) updateCount--; }
		public virtual void Assign(RepositoryItem item)
		{
			appearance.Assign(item.appearance);
			displayFormat.Assign(item.displayFormat);
			editFormat.Assign(item.editFormat);
			readOnly = item.readOnly; autoHeight = item.autoHeight; borderStyle = item.borderStyle; nullText = item.nullText;
			OnPropertiesChanged();
		}
		protected internal void OnPropertiesChanged()
		{
			if (updateCount == 0 && ownerEdit != null)
				ownerEdit.OnPropertiesChanged();
		}
	}

	public class CustomDisplayTextEventArgs : EventArgs
	{
		public CustomDisplayTextEventArgs(object value, string displayText) { Value = value; DisplayText = displayText; }
		public object Value { get; private set; }
		public string DisplayText { get; set; }
	}
	public delegate void CustomDisplayTextEventHandler(object sender, CustomDisplayTextEventArgs e);

	public class RepositoryItemTextEdit : RepositoryItem
	{
		readonly MaskProperties mask = new MaskProperties();
		int maxLength;
		char passwordChar;
		public MaskProperties Mask { get { return mask; } }
		public int MaxLength { get { return maxLength; } set { maxLength = value; OnPropertiesChanged(); } }
		public char PasswordChar { get { return passwordChar; } set { passwordChar = value; OnPropertiesChanged(); } }
		public string NullValuePrompt { get; set; }
		public DefaultBoolean AllowNullInput { get; set; }
		public bool HideSelection { get; set; } = true;
		public CharacterCasing CharacterCasing { get; set; }
		public HorzAlignment HorizontalAlignment { get; set; }
		public override string EditorTypeName { get { return "TextEdit"; } }
		public override void Assign(RepositoryItem item)
		{
			RepositoryItemTextEdit t = item as RepositoryItemTextEdit;
			if (t != null)
			{
				mask.Assign(t.mask); maxLength = t.maxLength; passwordChar = t.passwordChar; NullValuePrompt = t.NullValuePrompt; AllowNullInput = t.AllowNullInput;
			}
			base.Assign(item);
		}
	}

	public class RepositoryItemButtonEdit : RepositoryItemTextEdit
	{
		readonly EditorButtonCollection buttons = new EditorButtonCollection();
		TextEditStyles textEditStyle;
		public RepositoryItemButtonEdit() { buttons.CollectionChanged += delegate { OnPropertiesChanged(); }; }
		public EditorButtonCollection Buttons { get { return buttons; } }
		public TextEditStyles TextEditStyle { get { return textEditStyle; } set { textEditStyle = value; OnPropertiesChanged(); } }
		public ShowDropDown ShowDropDown { get; set; }
		public event ButtonPressedEventHandler ButtonClick;
		internal void RaiseButtonClick(object sender, EditorButton button)
		{
			if (ButtonClick != null) ButtonClick(sender, new ButtonPressedEventArgs(button));
		}
		public override string EditorTypeName { get { return "ButtonEdit"; } }
	}

	public class RepositoryItemPopupBase : RepositoryItemButtonEdit
	{
		public bool ShowPopupShadow { get; set; } = true;
		public AppearanceObject AppearanceDropDown { get; } = new AppearanceObject();
		public bool PopupSizeable { get; set; }
		public virtual Size PopupFormSize { get; set; }
		public Hashtable PropertyStore { get; } = new Hashtable();
		public Size PopupFormMinSize { get; set; }
		public event CloseUpEventHandler CloseUp;
		public event EventHandler Popup;
		internal void RaisePopup(object sender) { if (Popup != null) Popup(sender, EventArgs.Empty); }
		internal void RaiseCloseUp(object sender, CloseUpEventArgs e) { if (CloseUp != null) CloseUp(sender, e); }
	}

	public class RepositoryItemComboBox : RepositoryItemPopupBase
	{
		readonly ComboBoxItemCollection items = new ComboBoxItemCollection();
		int dropDownRows = 7;
		public RepositoryItemComboBox() { items.CollectionChanged += delegate { OnPropertiesChanged(); }; }
		public ComboBoxItemCollection Items { get { return items; } }
		public int DropDownRows { get { return dropDownRows; } set { dropDownRows = value; OnPropertiesChanged(); } }
		public bool Sorted { get; set; }
		public bool AutoComplete { get; set; } = true;
		public event EventHandler SelectedIndexChanged;
		public event EventHandler SelectedValueChanged;
		public event ListBoxDrawItemEventHandler DrawItem;
		internal void RaiseDrawItem(object sender, ListBoxDrawItemEventArgs e) { if (DrawItem != null) DrawItem(sender, e); }
		internal void RaiseSelectedIndexChanged(object sender)
		{
			if (SelectedIndexChanged != null) SelectedIndexChanged(sender, EventArgs.Empty);
			if (SelectedValueChanged != null) SelectedValueChanged(sender, EventArgs.Empty);
		}
		public override string EditorTypeName { get { return "ComboBoxEdit"; } }
	}

	public class RepositoryItemImageComboBox : RepositoryItemComboBox
	{
		readonly ImageComboBoxItemCollection items = new ImageComboBoxItemCollection();
		public RepositoryItemImageComboBox() { items.CollectionChanged += delegate { OnPropertiesChanged(); }; }
		public new ImageComboBoxItemCollection Items { get { return items; } }
		public object SmallImages { get; set; }
		public object LargeImages { get; set; }
		public HorzAlignment GlyphAlignment { get; set; }
		public override string GetDisplayText(object editValue)
		{
			ImageComboBoxItem item = items.GetItem(editValue);
			return item != null ? item.Description : base.GetDisplayText(editValue);
		}
		public override string EditorTypeName { get { return "ImageComboBoxEdit"; } }
	}

	public class RepositoryItemCheckEdit : RepositoryItem
	{
		string caption = "";
		CheckStyles checkStyle;
		int radioGroupIndex = -1;
		public RepositoryItemCheckEdit() { ValueChecked = true; ValueUnchecked = false; }
		public string Caption { get { return caption; } set { caption = value ?? ""; OnPropertiesChanged(); } }
		public CheckStyles CheckStyle { get { return checkStyle; } set { checkStyle = value; OnPropertiesChanged(); } }
		public int RadioGroupIndex { get { return radioGroupIndex; } set { radioGroupIndex = value; OnPropertiesChanged(); } }
		public object ValueChecked { get; set; }
		public object ValueUnchecked { get; set; }
		public object ValueGrayed { get; set; }
		public bool AllowGrayed { get; set; }
		public HorzAlignment GlyphAlignment { get; set; }
		public Image PictureChecked { get; set; }
		public Image PictureUnchecked { get; set; }
		public Image PictureGrayed { get; set; }
		public string DisplayValueChecked { get; set; }
		public string DisplayValueUnchecked { get; set; }
		public bool AllowHtmlString { get; set; }
		public bool AutoWidth { get; set; }
		public event EventHandler CheckedChanged;
		public event EventHandler CheckStateChanged;
		internal void RaiseCheckedChanged(object sender) { if (CheckedChanged != null) CheckedChanged(sender, EventArgs.Empty); }
		internal void RaiseCheckStateChanged(object sender) { if (CheckStateChanged != null) CheckStateChanged(sender, EventArgs.Empty); }
		public override string EditorTypeName { get { return "CheckEdit"; } }
	}

	public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
	{
		decimal minValue, maxValue, increment = 1;
		bool isFloatValue = true;
		public decimal MinValue { get { return minValue; } set { minValue = value; OnPropertiesChanged(); } }
		public decimal MaxValue { get { return maxValue; } set { maxValue = value; OnPropertiesChanged(); } }
		public decimal Increment { get { return increment; } set { increment = value; OnPropertiesChanged(); } }
		public bool IsFloatValue { get { return isFloatValue; } set { isFloatValue = value; OnPropertiesChanged(); } }
		public override string EditorTypeName { get { return "SpinEdit"; } }
	}

	public class RepositoryItemRadioGroup : RepositoryItem
	{
		readonly RadioGroupItemCollection items = new RadioGroupItemCollection();
		int columns;
		public RepositoryItemRadioGroup() { items.CollectionChanged += delegate { OnPropertiesChanged(); }; }
		public RadioGroupItemCollection Items { get { return items; } }
		public int Columns { get { return columns; } set { columns = value; OnPropertiesChanged(); } }
		public event EventHandler SelectedIndexChanged;
		internal void RaiseSelectedIndexChanged(object sender) { if (SelectedIndexChanged != null) SelectedIndexChanged(sender, EventArgs.Empty); }
		public override string EditorTypeName { get { return "RadioGroup"; } }
	}

	public class RepositoryItemBaseProgressBar : RepositoryItem
	{
		public bool ShowTitle { get; set; }
		public ProgressViewStyle ProgressViewStyle { get; set; }
	}

	public class RepositoryItemProgressBar : RepositoryItemBaseProgressBar
	{
		int minimum, maximum = 100, step = 10;
		public int Minimum { get { return minimum; } set { minimum = value; OnPropertiesChanged(); } }
		public int Maximum { get { return maximum; } set { maximum = value; OnPropertiesChanged(); } }
		public int Step { get { return step; } set { step = value; OnPropertiesChanged(); } }
		public override string EditorTypeName { get { return "ProgressBarControl"; } }
	}

	public class RepositoryItemMarqueeProgressBar : RepositoryItemBaseProgressBar
	{
		int speed = 100;
		bool stopped;
		public int MarqueeAnimationSpeed { get { return speed; } set { speed = value; OnPropertiesChanged(); } }
		public bool Stopped { get { return stopped; } set { stopped = value; OnPropertiesChanged(); } }
		public override string EditorTypeName { get { return "MarqueeProgressBarControl"; } }
	}

	public class RepositoryItemHyperLinkEdit : RepositoryItemButtonEdit
	{
		string caption = "";
		public string Caption { get { return caption; } set { caption = value ?? ""; OnPropertiesChanged(); } }
		public Color LinkColor { get; set; }
		public bool SingleClick { get; set; } = true;
		public Image Image { get; set; }
		public HorzAlignment ImageAlignment { get; set; }
		public event OpenLinkEventHandler OpenLink;
		internal bool RaiseOpenLink(object sender, OpenLinkEventArgs e) { if (OpenLink != null) OpenLink(sender, e); return e.Handled; }
		public override string EditorTypeName { get { return "HyperLinkEdit"; } }
	}

	public class RepositoryItemMemoEdit : RepositoryItemTextEdit
	{
		ScrollBars scrollBars = ScrollBars.Vertical;
		bool wordWrap = true;
		public ScrollBars ScrollBars { get { return scrollBars; } set { scrollBars = value; OnPropertiesChanged(); } }
		public bool WordWrap { get { return wordWrap; } set { wordWrap = value; OnPropertiesChanged(); } }
		public bool AcceptsReturn { get; set; } = true;
		public override string EditorTypeName { get { return "MemoEdit"; } }
	}

	public class RepositoryItemPictureEdit : RepositoryItem
	{
		PictureSizeMode sizeMode;
		public PictureSizeMode SizeMode { get { return sizeMode; } set { sizeMode = value; OnPropertiesChanged(); } }
		public bool ShowMenu { get; set; } = true;
		public override string EditorTypeName { get { return "PictureEdit"; } }
	}

	public class RepositoryItemLookUpEdit : RepositoryItemPopupBase
	{
		readonly LookUpColumnInfoCollection columns = new LookUpColumnInfoCollection();
		object dataSource;
		string displayMember = "", valueMember = "";
		public LookUpColumnInfoCollection Columns { get { return columns; } }
		/// <summary>
		/// GetDisplayText is not overridden for look-up items, so a key value is shown as the key
		/// itself, formatted. DevExpress shows the DisplayMember field of the DataSource row whose
		/// ValueMember matches the key.
		/// </summary>
		public object DataSource { get { return dataSource; } set { dataSource = value; OnPropertiesChanged(); } }
		public string DisplayMember { get { return displayMember; } set { displayMember = value ?? ""; OnPropertiesChanged(); } }
		public string ValueMember { get { return valueMember; } set { valueMember = value ?? ""; OnPropertiesChanged(); } }
		public bool ShowHeader { get; set; } = true;
		public bool ShowFooter { get; set; } = true;
		public SearchMode SearchMode { get; set; }
		public int DropDownRows { get; set; } = 7;
		public BestFitMode BestFitMode { get; set; }
		public override string EditorTypeName { get { return "LookUpEdit"; } }
	}

	public enum BestFitMode { None, BestFit, BestFitResizePopup }

	public class RepositoryItemPopupContainerEdit : RepositoryItemPopupBase
	{
		public PopupContainerControl PopupControl { get; set; }
		public override string EditorTypeName { get { return "PopupContainerEdit"; } }
	}


	/// <summary>The repository items a grid or tree list holds for its columns' in-place editors.</summary>
	public class RepositoryItemCollection : System.Collections.ObjectModel.Collection<RepositoryItem>
	{
		public void AddRange(RepositoryItem[] items) { foreach (RepositoryItem i in items) Add(i); }
	}

	public class PersistentRepository : Component
	{
		public PersistentRepository() { }
		public PersistentRepository(IContainer container) { if (container != null) container.Add(this); }
		public RepositoryItemCollection Items { get; } = new RepositoryItemCollection();
	}
}
