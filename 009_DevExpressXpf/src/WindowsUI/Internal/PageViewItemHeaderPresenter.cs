/*
 * A header presenter for page view items whose Focusable metadata is overridden to default to
 * false, so the header itself does not take keyboard focus unless Focusable is set locally.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.WindowsUI.Base;
using DevExpress.Xpf.WindowsUI.UIAutomation;

namespace DevExpress.Xpf.WindowsUI.Internal {
    public class PageViewItemHeaderPresenter : veContentControl {
        static PageViewItemHeaderPresenter() {
            var registrator = DevExpress.Mvvm.UI.Native.DependencyPropertyRegistrator<PageViewItemHeaderPresenter>.New();
            registrator.OverrideMetadata(UIElement.FocusableProperty, false, null, FrameworkPropertyMetadataOptions.None);
        }
    }
}
