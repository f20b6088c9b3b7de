// Stand-in for DevExpress WPF Bars: bar items (command sources), tool bars and popup menus on plain WPF types, and the
// attached context menu of an element.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;

namespace DevExpress.Xpf.Bars
{
    /// <summary>A bar item: content, and a command run when it is clicked.</summary>
    public class BarItem : FrameworkContentElement
    {
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(BarItem), new PropertyMetadata(null));
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(BarItem), new PropertyMetadata(null));
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(BarItem), new PropertyMetadata(null));

        public event ItemClickEventHandler ItemClick;

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>A click: raises ItemClick, then runs the command when it can.</summary>
        public void PerformClick(BarItemLink link)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, link));
            if (Command != null && Command.CanExecute(CommandParameter))
                Command.Execute(CommandParameter);
        }
    }

    public class BarButtonItem : BarItem
    {
    }

    public class BarCheckItem : BarItem
    {
        /// <summary>
        /// In this stub a click never flips IsChecked: PerformClick only raises ItemClick and runs
        /// the command, unlike DevExpress, where clicking a check item toggles it.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool?), typeof(BarCheckItem), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }
    }

    [ContentProperty("Items")]
    public class BarSubItem : BarItem
    {
        public ObservableCollection<BarItem> Items { get; } = new ObservableCollection<BarItem>();
    }

    /// <summary>Where an item is shown: the link, and the element that shows it.</summary>
    public class BarItemLink
    {
        public BarItemLink(BarItem item, FrameworkElement linkControl)
        {
            Item = item;
            LinkControl = linkControl;
        }

        public BarItem Item { get; }
        public FrameworkElement LinkControl { get; }
    }

    /// <summary>A bar item that shows an editor.</summary>
    public class BarEditItem : BarItem
    {
    }

    /// <summary>Where an edit item is shown: the link and the editor that it shows.</summary>
    public class BarEditItemLink : BarItemLink
    {
        public BarEditItemLink()
            : base(null, null)
        {
        }

        public DevExpress.Xpf.Editors.BaseEdit Editor { get; set; }
    }

    public class ItemClickEventArgs : RoutedEventArgs
    {
        public ItemClickEventArgs(BarItem item, BarItemLink link)
        {
            Item = item;
            Link = link;
        }

        public BarItem Item { get; }
        public BarItemLink Link { get; }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    [ContentProperty("Items")]
    public class ToolBarControl : Control
    {
        public ObservableCollection<BarItem> Items { get; } = new ObservableCollection<BarItem>();
    }

    /// <summary>A popup of bar items.</summary>
    public class BarPopupBase : Popup
    {
    }

    [ContentProperty("Items")]
    public class PopupMenu : BarPopupBase
    {
        public ObservableCollection<BarItem> Items { get; } = new ObservableCollection<BarItem>();

        public DataTemplateSelector ItemTemplateSelector { get; set; }
    }

    /// <summary>The context menu attached to an element, opened on a right click where it is placed.</summary>
    public static class BarManager
    {
        /// <summary>
        /// Setting this only stores the menu: with no change callback, nothing here opens it on a
        /// right click, unlike DevExpress, where the attached menu opens on a right click.
        /// </summary>
        public static readonly DependencyProperty DXContextMenuProperty =
            DependencyProperty.RegisterAttached("DXContextMenu", typeof(BarPopupBase), typeof(BarManager), new PropertyMetadata(null));
        public static readonly DependencyProperty DXContextMenuPlacementProperty =
            DependencyProperty.RegisterAttached("DXContextMenuPlacement", typeof(PlacementMode), typeof(BarManager), new PropertyMetadata(PlacementMode.MousePoint));

        public static BarPopupBase GetDXContextMenu(UIElement element)
        {
            return (BarPopupBase)element.GetValue(DXContextMenuProperty);
        }

        public static void SetDXContextMenu(UIElement element, BarPopupBase value)
        {
            element.SetValue(DXContextMenuProperty, value);
        }

        public static PlacementMode GetDXContextMenuPlacement(UIElement element)
        {
            return (PlacementMode)element.GetValue(DXContextMenuPlacementProperty);
        }

        public static void SetDXContextMenuPlacement(UIElement element, PlacementMode value)
        {
            element.SetValue(DXContextMenuPlacementProperty, value);
        }
    }
}
