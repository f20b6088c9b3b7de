// Stand-in for DevExpress WPF Editors settings: the editor description a grid column holds, copied onto the editor it creates.
using System;
using System.Windows;

namespace DevExpress.Xpf.Editors.Settings
{
    public class BaseEditSettings : DependencyObject
    {
        public static readonly DependencyProperty DisplayFormatProperty =
            DependencyProperty.Register("DisplayFormat", typeof(string), typeof(BaseEditSettings), new PropertyMetadata(null));

        public string DisplayFormat
        {
            get { return (string)GetValue(DisplayFormatProperty); }
            set { SetValue(DisplayFormatProperty, value); }
        }

        /// <summary>Copies the settings onto an editor.</summary>
        public void AssignToEdit(IBaseEdit edit)
        {
            AssignToEditCore(edit);
        }

        protected virtual void AssignToEditCore(IBaseEdit edit)
        {
            if (edit is BaseEdit baseEdit)
                SetValueFromSettings(DisplayFormatProperty, () => baseEdit.DisplayFormatString = DisplayFormat);
        }

        /// <summary>Runs the assignment only when the setting has a value of its own (not the default).</summary>
        protected void SetValueFromSettings(DependencyProperty property, Action setValue)
        {
            if (ReadLocalValue(property) != DependencyProperty.UnsetValue)
                setValue();
        }
    }

    public class CheckEditSettings : BaseEditSettings
    {
    }
}
