// Stand-in for DevExpress WPF Core: the tab control (a WPF Selector of tab items) and its selection event.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DevExpress.Xpf.Core
{
    /// <summary>
    /// Only the old and new index here, where the library's arguments also carry the old and new
    /// selected items.
    /// </summary>
    public class TabControlSelectionChangedEventArgs : RoutedEventArgs
    {
        public TabControlSelectionChangedEventArgs(int oldSelectedIndex, int newSelectedIndex)
        {
            OldSelectedIndex = oldSelectedIndex;
            NewSelectedIndex = newSelectedIndex;
        }

        public int OldSelectedIndex { get; }
        public int NewSelectedIndex { get; }
    }

    public delegate void TabControlSelectionChangedEventHandler(object sender, TabControlSelectionChangedEventArgs e);

    public class DXTabItem : HeaderedContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty =
            Selector.IsSelectedProperty.AddOwner(typeof(DXTabItem), new FrameworkPropertyMetadata(false, (d, e) =>
            {
                var item = (DXTabItem)d;
                if ((bool)e.NewValue && item.Owner != null)
                    item.Owner.SelectedContainer = item;
            }));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public DXTabControl Owner => ItemsControl.ItemsControlFromItemContainer(this) as DXTabControl;
    }

    /// <summary>Tabs as item containers; SelectedContainer and SelectedIndex follow each other.</summary>
    public class DXTabControl : Selector
    {
        public new event TabControlSelectionChangedEventHandler SelectionChanged;

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DXTabItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is DXTabItem;
        }

        public DXTabItem GetTabItem(int index)
        {
            return ItemContainerGenerator.ContainerFromIndex(index) as DXTabItem;
        }

        public DXTabItem SelectedContainer
        {
            get { return SelectedIndex < 0 ? null : GetTabItem(SelectedIndex); }
            set { SelectedIndex = value == null ? -1 : ItemContainerGenerator.IndexFromContainer(value); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            int oldIndex = e.RemovedItems.Count > 0 ? Items.IndexOf(e.RemovedItems[0]) : -1;
            SelectionChanged?.Invoke(this, new TabControlSelectionChangedEventArgs(oldIndex, SelectedIndex));
        }
    }
}
