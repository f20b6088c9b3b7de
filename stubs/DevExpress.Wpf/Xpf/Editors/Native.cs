// Stand-in for DevExpress WPF Editors: the border element of an editor's popup, and the helper that finds what the popup shows.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Editors
{
    public class PopupBorderControl : ContentControl
    {
    }
}

namespace DevExpress.Xpf.Editors.Native
{
    /// <summary>The owner of the content of an open popup.</summary>
    public class PopupContentOwner
    {
        public PopupContentOwner(FrameworkElement child)
        {
            Child = child;
        }

        public FrameworkElement Child { get; }
    }

    public static class LookUpEditHelper
    {
        /// <summary>The content of the editor's open popup; null while it is closed.</summary>
        public static PopupContentOwner GetPopupContentOwner(PopupBaseEdit edit)
        {
            return edit.IsPopupOpen ? new PopupContentOwner(edit.PopupContent) : null;
        }
    }
}
