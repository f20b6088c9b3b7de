// Stand-in for DevExpress WPF Editors: text, button, combo box, check and progress bar editors on plain WPF controls, their
// settings objects (the column editors of a grid), and the popup events the project handles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DevExpress.Xpf.Editors.EditStrategy;
using DevExpress.Xpf.Editors.Popups;

namespace DevExpress.Xpf.Editors
{
    public interface IBaseEdit
    {
        object EditValue { get; set; }
    }

    public class BaseEdit : Control, IBaseEdit
    {
        public static readonly DependencyProperty EditValueProperty =
            DependencyProperty.Register("EditValue", typeof(object), typeof(BaseEdit),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((BaseEdit)d).OnEditValueChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty DisplayFormatStringProperty =
            DependencyProperty.Register("DisplayFormatString", typeof(string), typeof(BaseEdit), new PropertyMetadata(null));

        EditStrategyBase editStrategy;

        public object EditValue
        {
            get { return GetValue(EditValueProperty); }
            set { SetValue(EditValueProperty, value); }
        }

        public string DisplayFormatString
        {
            get { return (string)GetValue(DisplayFormatStringProperty); }
            set { SetValue(DisplayFormatStringProperty, value); }
        }

        protected EditStrategyBase EditStrategy => editStrategy ?? (editStrategy = CreateEditStrategy());

        protected virtual EditStrategyBase CreateEditStrategy()
        {
            return new EditStrategyBase(this);
        }

        void OnEditValueChanged(object oldValue, object newValue)
        {
            // This stub's strategy does nothing here, so setting EditValue leaves Text as it was;
            // in DevExpress the editor's displayed text follows its edit value.
            EditStrategy.EditValueChanged(oldValue, newValue);
        }
    }

    /// <summary>A text editor; its text lives in a WPF TextBox.</summary>
    public class TextEdit : BaseEdit
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(TextEdit),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((TextEdit)d).box.Text = (string)e.NewValue ?? string.Empty));
        public static readonly DependencyProperty NullTextProperty =
            DependencyProperty.Register("NullText", typeof(string), typeof(TextEdit), new PropertyMetadata(null));

        readonly TextBox box = new TextBox();

        public TextEdit()
        {
            box.TextChanged += (s, e) => Text = box.Text;
        }

        internal TextBox EditBox => box;

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string NullText
        {
            get { return (string)GetValue(NullTextProperty); }
            set { SetValue(NullTextProperty, value); }
        }

        public int GetCharacterIndexFromLineIndex(int lineIndex)
        {
            return box.GetCharacterIndexFromLineIndex(lineIndex);
        }

        public int GetLineLength(int lineIndex)
        {
            return box.GetLineLength(lineIndex);
        }

        public void Select(int start, int length)
        {
            box.Select(start, length);
        }
    }

    public class ButtonEdit : TextEdit
    {
    }

    public class ClosePopupEventArgs : RoutedEventArgs
    {
        public ClosePopupEventArgs(object editValue)
        {
            EditValue = editValue;
        }

        public object EditValue { get; }
    }

    public delegate void ClosePopupEventHandler(object sender, ClosePopupEventArgs e);

    /// <summary>An editor with a drop-down; the popup holds the PopupElement.</summary>
    public class PopupBaseEdit : ButtonEdit
    {
        public static readonly DependencyProperty IsPopupOpenProperty =
            DependencyProperty.Register("IsPopupOpen", typeof(bool), typeof(PopupBaseEdit),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((PopupBaseEdit)d).OnIsPopupOpenChanged((bool)e.NewValue)));

        public event RoutedEventHandler PopupOpened;
        public event ClosePopupEventHandler PopupClosed;

        internal Popup Popup { get; } = new Popup();

        public bool IsPopupOpen
        {
            get { return (bool)GetValue(IsPopupOpenProperty); }
            set { SetValue(IsPopupOpenProperty, value); }
        }

        /// <summary>What the popup shows.</summary>
        protected FrameworkElement PopupElement { get; set; }

        internal FrameworkElement PopupContent => PopupElement;

        void OnIsPopupOpenChanged(bool open)
        {
            Popup.Child = open ? PopupElement : null;
            Popup.IsOpen = open;
            if (open)
                OnPopupOpened();
            else
                OnPopupClosed();
        }

        protected virtual void OnPopupOpened()
        {
            PopupOpened?.Invoke(this, new RoutedEventArgs());
        }

        protected virtual void OnPopupClosed()
        {
            PopupClosed?.Invoke(this, new ClosePopupEventArgs(EditValue));
        }
    }

    /// <summary>A combo box: its items come from ItemsSource and drop down in a list box.</summary>
    public class ComboBoxEdit : PopupBaseEdit
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(object), typeof(ComboBoxEdit), new PropertyMetadata(null));
        public static readonly DependencyProperty SelectAllOnAcceptPopupProperty =
            DependencyProperty.Register("SelectAllOnAcceptPopup", typeof(bool), typeof(ComboBoxEdit), new FrameworkPropertyMetadata(true));

        readonly PopupListBox listBox = new PopupListBox();

        public event SelectionChangedEventHandler PopupContentSelectionChanged;

        public ComboBoxEdit()
        {
            PopupElement = listBox;
            listBox.SelectionChanged += (s, e) => PopupContentSelectionChanged?.Invoke(this, e);
        }

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public bool SelectAllOnAcceptPopup
        {
            get { return (bool)GetValue(SelectAllOnAcceptPopupProperty); }
            set { SetValue(SelectAllOnAcceptPopupProperty, value); }
        }

        public IList SelectedItems => listBox.SelectedItems;

        protected override void OnPopupOpened()
        {
            // Items are read from ItemsSource only as the popup opens, so a new ItemsSource set
            // while it is open shows only at the next opening here, unlike DevExpress, whose combo
            // box takes it at once.
            listBox.ItemsSource = ItemsSource as IEnumerable;
            base.OnPopupOpened();
        }

        protected override EditStrategyBase CreateEditStrategy()
        {
            return new ComboBoxEditStrategy(this);
        }
    }

    public class ProgressBarEdit : BaseEdit
    {
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(ProgressBarEdit), new PropertyMetadata(0.0));
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(ProgressBarEdit), new PropertyMetadata(100.0));

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
    }
}

namespace DevExpress.Xpf.Editors.Popups
{
    public class PopupListBox : ListBox
    {
        public PopupListBox()
        {
            SelectionMode = SelectionMode.Extended;
        }
    }
}

namespace DevExpress.Xpf.Editors.EditStrategy
{
    /// <summary>How an editor reacts to value changes and keys.</summary>
    public class EditStrategyBase
    {
        public EditStrategyBase(BaseEdit editor)
        {
            Editor = editor;
        }

        public BaseEdit Editor { get; }

        public virtual void EditValueChanged(object oldValue, object newValue)
        {
        }
    }

    public class TextEditStrategy : EditStrategyBase
    {
        public TextEditStrategy(TextEdit editor) : base(editor) { }

        protected TextBox EditBox => ((TextEdit)Editor).EditBox;

        /// <summary>Replaces the text (and the edit value, unless asked to keep it).</summary>
        protected void ProcessChangeText(string text, bool keepEditValue)
        {
            var editor = (TextEdit)Editor;
            editor.Text = text;
            if (!keepEditValue)
                editor.EditValue = text;
        }

        protected void Select(int start, int length)
        {
            EditBox.Select(start, length);
        }
    }

    /// <summary>The strategy of a combo box: the selected item, and auto completion keys.</summary>
    public class ComboBoxEditStrategy : TextEditStrategy
    {
        public ComboBoxEditStrategy(ComboBoxEdit editor) : base(editor) { }

        public virtual object GetCurrentSelectedItem()
        {
            return Editor.EditValue;
        }

        public virtual void ProcessAutoCompleteNavKey(KeyEventArgs e)
        {
        }
    }
}
