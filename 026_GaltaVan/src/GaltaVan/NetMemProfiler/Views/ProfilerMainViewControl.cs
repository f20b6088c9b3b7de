using System.Windows.Controls;
using System.Windows.Data;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// The session's main view inside a host window: the pages of its ProfilerMainViewModel
    /// (the DataContext), one tab each, the selected one being the view model's SelectedPage.
    /// It is also the element that the host's commands are routed to.
    /// </summary>
    public class ProfilerMainViewControl : UserControl
    {
        public ProfilerMainViewControl()
        {
            var pages = new TabControl();
            pages.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Pages"));
            pages.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding("SelectedPage"));
            this.Content = pages;
            this.Focusable = true;
        }
    }
}
