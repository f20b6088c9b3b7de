// Stand-in for DevExpress MVVM UI: maps the MVVM message box enums onto the WPF ones and back (also as extension methods).
using System.Windows;

namespace DevExpress.Mvvm.UI
{
    public static class MessageBoxEnumsConverter
    {
        public static MessageBoxButton ToMessageBoxButton(this MessageButton button)
        {
            switch (button)
            {
                case MessageButton.OKCancel: return MessageBoxButton.OKCancel;
                case MessageButton.YesNo: return MessageBoxButton.YesNo;
                case MessageButton.YesNoCancel: return MessageBoxButton.YesNoCancel;
                default: return MessageBoxButton.OK;
            }
        }

        public static MessageBoxImage ToMessageBoxImage(this MessageIcon icon)
        {
            switch (icon)
            {
                case MessageIcon.Error: return MessageBoxImage.Error;
                case MessageIcon.Question: return MessageBoxImage.Question;
                case MessageIcon.Warning: return MessageBoxImage.Warning;
                case MessageIcon.Information: return MessageBoxImage.Information;
                default: return MessageBoxImage.None;
            }
        }

        public static MessageBoxResult ToMessageBoxResult(this MessageResult result)
        {
            switch (result)
            {
                case MessageResult.OK: return MessageBoxResult.OK;
                case MessageResult.Cancel: return MessageBoxResult.Cancel;
                case MessageResult.Yes: return MessageBoxResult.Yes;
                case MessageResult.No: return MessageBoxResult.No;
                default: return MessageBoxResult.None;
            }
        }

        public static MessageResult ToMessageResult(this MessageBoxResult result)
        {
            switch (result)
            {
                case MessageBoxResult.OK: return MessageResult.OK;
                case MessageBoxResult.Cancel: return MessageResult.Cancel;
                case MessageBoxResult.Yes: return MessageResult.Yes;
                case MessageBoxResult.No: return MessageResult.No;
                default: return MessageResult.None;
            }
        }
    }
}
