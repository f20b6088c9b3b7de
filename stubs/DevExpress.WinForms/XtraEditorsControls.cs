// Stand-in for DevExpress.XtraEditors.Controls and .Mask: the items, buttons, option enums and event arguments
// of the editors. Item collections tell their owner editor when they change, so that it updates the WinForms
// control that shows them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraEditors.Controls
{
	public enum ButtonPredefines { Glyph, Close, Right, Left, Up, Down, Ellipsis, Undo, Redo, Delete, OK, Plus, Minus, Redo2, SpinUp, SpinDown, SpinRight, SpinLeft, Combo, DropDown, Clear, Search, Separator }
	public enum BorderStyles { Default, NoBorder, Simple, Flat, HotFlat, UltraFlat, Style3D, Office2003 }
	public enum CheckStyles { Standard, Radio, UserDefined, Style1, Style2, Style3, Style4, Style5, Style6, Style7, Style8, Style9, Style10, Style11, Style12, Style13, Style14, Style15, Style16, Radio1, Inactive, StarOn, StarOff, StarEmpty }
	public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }
	public enum EditValueChangedFiringMode { Default, Buffered }
	public enum ShowDropDown { Never, SingleClick, DoubleClick }
	public enum SearchMode { OnlyInPopup, AutoComplete, AutoFilter, AutoSearch }
	public enum ProgressViewStyle { Solid, Broken }
	public enum PictureSizeMode { Clip, Stretch, Zoom, Squeeze, StretchHorizontal, StretchVertical }
	public enum PopupCloseMode { Normal, Cancel, Immediate, ButtonClick, CloseUpKey }
	public enum PopupBorderStyles { Default, NoBorder, Simple, Flat, Style3D }

	public class ChangingEventArgs : CancelEventArgs
	{
		public ChangingEventArgs(object oldValue, object newValue) : this(oldValue, newValue, false) { }
		public ChangingEventArgs(object oldValue, object newValue, bool cancel) : base(cancel) { OldValue = oldValue; NewValue = newValue; }
		public object OldValue { get; private set; }
		public object NewValue { get; set; }
	}
	public delegate void ChangingEventHandler(object sender, ChangingEventArgs e);

	public class OpenLinkEventArgs : EventArgs
	{
		public OpenLinkEventArgs(object editValue) { EditValue = editValue; }
		public object EditValue { get; set; }
		public bool Handled { get; set; }
	}
	public delegate void OpenLinkEventHandler(object sender, OpenLinkEventArgs e);

	public class ButtonPressedEventArgs : EventArgs
	{
		public ButtonPressedEventArgs(EditorButton button) { Button = button; }
		public EditorButton Button { get; private set; }
	}
	public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

	public class CloseUpEventArgs : EventArgs
	{
		public CloseUpEventArgs(object value) : this(value, true, PopupCloseMode.Normal) { }
		public CloseUpEventArgs(object value, bool accept, PopupCloseMode closeMode) { Value = value; AcceptValue = accept; CloseMode = closeMode; }
		public object Value { get; set; }
		public bool AcceptValue { get; set; }
		public PopupCloseMode CloseMode { get; private set; }
	}
	public delegate void CloseUpEventHandler(object sender, CloseUpEventArgs e);


	/// <summary>A button of a ButtonEdit; the edit shows it beside its text box.</summary>
	public class EditorButton
	{
		bool visible = true, enabled = true;
		string caption = "";
		public EditorButton() : this(ButtonPredefines.Ellipsis) { }
		public EditorButton(ButtonPredefines kind) { Kind = kind; Width = -1; }
		public EditorButton(ButtonPredefines kind, string caption) : this(kind) { Caption = caption; }
		internal EditorButtonCollection Collection;
		public ButtonPredefines Kind { get; set; }
		public string Caption { get { return caption; } set { caption = value ?? ""; Changed(); } }
		public bool Visible { get { return visible; } set { visible = value; Changed(); } }
		public bool Enabled { get { return enabled; } set { enabled = value; Changed(); } }
		public bool IsLeft { get; set; }
		public int Width { get; set; }
		public Image Image { get; set; }
		public object Tag { get; set; }
		public string ToolTip { get; set; }
		public Keys Shortcut { get; set; }
		public int Index { get { return Collection == null ? -1 : Collection.IndexOf(this); } }
		internal string DisplayText
		{
			get
			{
				if (caption.Length > 0)
					return caption;
				switch (Kind)
				{
					case ButtonPredefines.Ellipsis: return "...";
					case ButtonPredefines.Plus: return "+";
					case ButtonPredefines.Minus: return "-";
					case ButtonPredefines.Delete: case ButtonPredefines.Close: return "x";
					case ButtonPredefines.Left: return "<";
					case ButtonPredefines.Right: return ">";
					case ButtonPredefines.Combo: case ButtonPredefines.DropDown: case ButtonPredefines.Down: return "v";
					case ButtonPredefines.Up: return "^";
					case ButtonPredefines.OK: return "OK";
					default: return "";
				}
			}
		}
		void Changed() { if (Collection != null) Collection.RaiseChanged(); }
	}

	/// <summary>A list that tells its owner when items are added, removed or replaced.</summary>
	public class NotifyingCollection<T> : Collection<T>
	{
		int updateCount;
		public event EventHandler CollectionChanged;
		public void BeginUpdate() { updateCount++; }
		public void EndUpdate() { if (--updateCount <= 0) { updateCount = 0; RaiseChanged(); } }
		public void AddRange(IEnumerable<T> items)
		{
			BeginUpdate();
			try { foreach (T item in items) Add(item); }
			finally { EndUpdate(); }
		}
		protected virtual void OnItemAdded(T item) { }
		protected override void InsertItem(int index, T item) { base.InsertItem(index, item); OnItemAdded(item); RaiseChanged(); }
		protected override void SetItem(int index, T item) { base.SetItem(index, item); OnItemAdded(item); RaiseChanged(); }
		protected override void RemoveItem(int index) { base.RemoveItem(index); RaiseChanged(); }
		protected override void ClearItems() { base.ClearItems(); RaiseChanged(); }
		internal void RaiseChanged()
		{
			if (updateCount == 0 && CollectionChanged != null)
				CollectionChanged(this, EventArgs.Empty);
		}
	}

	public class EditorButtonCollection : NotifyingCollection<EditorButton>
	{
		public void AddRange(EditorButton[] buttons) { base.AddRange(buttons); }
		protected override void OnItemAdded(EditorButton item) { item.Collection = this; }
	}

	public class ComboBoxItemCollection : NotifyingCollection<object>
	{
		public void AddRange(object[] items) { base.AddRange(items); }
		public void AddRange(ICollection items) { BeginUpdate(); try { foreach (object o in items) Add(o); } finally { EndUpdate(); } }
	}

	public class RadioGroupItem
	{
		public RadioGroupItem() { }
		public RadioGroupItem(object value, string description) { Value = value; Description = description; }
		public RadioGroupItem(object value, string description, bool enabled) : this(value, description) { Enabled = enabled; }
		public object Value { get; set; }
		public string Description { get; set; }
		public bool Enabled { get; set; } = true;
		public object Tag { get; set; }
		public override string ToString() { return Description ?? ""; }
	}

	public class RadioGroupItemCollection : NotifyingCollection<RadioGroupItem>
	{
		public void AddRange(RadioGroupItem[] items) { base.AddRange(items); }
		public int GetItemIndexByValue(object value)
		{
			for (int i = 0; i < Count; i++)
				if (Equals(this[i].Value, value))
					return i;
			return -1;
		}
	}

	public class ImageComboBoxItem
	{
		public ImageComboBoxItem() : this("", null, -1) { }
		public ImageComboBoxItem(object value) : this(Convert.ToString(value), value, -1) { }
		public ImageComboBoxItem(object value, int imageIndex) : this(Convert.ToString(value), value, imageIndex) { }
		public ImageComboBoxItem(string description, object value) : this(description, value, -1) { }
		public ImageComboBoxItem(string description, int imageIndex) : this(description, description, imageIndex) { }
		public ImageComboBoxItem(string description, object value, int imageIndex) { Description = description; Value = value; ImageIndex = imageIndex; }
		public string Description { get; set; }
		public object Value { get; set; }
		public int ImageIndex { get; set; }
		public override string ToString() { return Description ?? ""; }
	}

	public class ImageComboBoxItemCollection : NotifyingCollection<ImageComboBoxItem>
	{
		public void AddRange(ImageComboBoxItem[] items) { base.AddRange(items); }
		public void Add(object value) { Add(value as ImageComboBoxItem ?? new ImageComboBoxItem(value)); }
		public ImageComboBoxItem GetItem(object value)
		{
			foreach (ImageComboBoxItem item in this)
				if (Equals(item.Value, value))
					return item;
			return null;
		}
	}

	public class ListBoxItem
	{
		public ListBoxItem() { }
		public ListBoxItem(object value) { Value = value; }
		public ListBoxItem(object value, object tag) { Value = value; Tag = tag; }
		public object Value { get; set; }
		public object Tag { get; set; }
		public override string ToString() { return Convert.ToString(Value); }
	}

	public class ImageListBoxItem : ListBoxItem
	{
		public ImageListBoxItem() { ImageIndex = -1; }
		public ImageListBoxItem(object value) : base(value) { ImageIndex = -1; }
		public ImageListBoxItem(object value, int imageIndex) : base(value) { ImageIndex = imageIndex; }
		public ImageListBoxItem(object value, string description, int imageIndex) : base(value) { Description = description; ImageIndex = imageIndex; }
		public int ImageIndex { get; set; }
		public string Description { get; set; }
		public override string ToString() { return Description ?? base.ToString(); }
	}

	public class ListBoxItemCollection : NotifyingCollection<object>
	{
		public void AddRange(object[] items) { base.AddRange(items); }
	}

	public class ImageListBoxItemCollection : ListBoxItemCollection
	{
		public void Add(object value, int imageIndex) { Add(new ImageListBoxItem(value, imageIndex)); }
	}

	public class LookUpColumnInfo
	{
		public LookUpColumnInfo() { }
		public LookUpColumnInfo(string fieldName) { FieldName = fieldName; Caption = fieldName; }
		public LookUpColumnInfo(string fieldName, string caption) { FieldName = fieldName; Caption = caption; }
		public LookUpColumnInfo(string fieldName, int width) : this(fieldName) { Width = width; }
		public LookUpColumnInfo(string fieldName, string caption, int width) : this(fieldName, caption) { Width = width; }
		public string FieldName { get; set; }
		public string Caption { get; set; }
		public int Width { get; set; }
		public bool Visible { get; set; } = true;
		public DevExpress.Data.ColumnSortOrder SortOrder { get; set; }
	}

	public class LookUpColumnInfoCollection : NotifyingCollection<LookUpColumnInfo>
	{
		public void AddRange(LookUpColumnInfo[] columns) { base.AddRange(columns); }
		public LookUpColumnInfo this[string fieldName]
		{
			get
			{
				foreach (LookUpColumnInfo c in this)
					if (c.FieldName == fieldName)
						return c;
				return null;
			}
		}
	}
}

namespace DevExpress.XtraEditors.Mask
{
	public enum MaskType { None, DateTime, DateTimeAdvancingCaret, Numeric, RegEx, Regular, Simple, Custom }
	public enum AutoCompleteType { Default, None, Strong, Optimistic }

	/// <summary>The edit mask of a text edit; kept as set (the text box does not enforce it).</summary>
	public class MaskProperties
	{
		public MaskType MaskType { get; set; }
		public string EditMask { get; set; } = "";
		public bool UseMaskAsDisplayFormat { get; set; }
		public bool ShowPlaceHolders { get; set; } = true;
		public AutoCompleteType AutoComplete { get; set; }
		public bool IgnoreMaskBlank { get; set; } = true;
		public bool SaveLiteral { get; set; } = true;
		public bool BeepOnError { get; set; }
		public char PlaceHolder { get; set; } = '_';
		public System.Globalization.CultureInfo Culture { get; set; }
		public void Assign(MaskProperties m)
		{
			MaskType = m.MaskType; EditMask = m.EditMask; UseMaskAsDisplayFormat = m.UseMaskAsDisplayFormat; ShowPlaceHolders = m.ShowPlaceHolders;
			AutoComplete = m.AutoComplete; IgnoreMaskBlank = m.IgnoreMaskBlank; SaveLiteral = m.SaveLiteral; BeepOnError = m.BeepOnError; PlaceHolder = m.PlaceHolder; Culture = m.Culture;
		}
	}
}
