// Stand-in for DevExpress WPF Docking: a dock layout manager holding layout groups and panels (plain WPF content controls),
// with activation, closing and the events that the project handles. Nothing is docked or drawn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml.Linq;
using DevExpress.Xpf.Docking.Base;

namespace DevExpress.Xpf.Docking
{
    public abstract class BaseLayoutItem : ContentControl
    {
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register("Caption", typeof(object), typeof(BaseLayoutItem), new PropertyMetadata(null));
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(BaseLayoutItem), new PropertyMetadata(false));
        public static readonly DependencyProperty AllowHideProperty =
            DependencyProperty.Register("AllowHide", typeof(bool), typeof(BaseLayoutItem), new PropertyMetadata(true));

        public object Caption
        {
            get { return GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            internal set { SetValue(IsActiveProperty, value); }
        }

        /// <summary>Whether the item may be hidden (see DockLayoutManager.HideView).</summary>
        public bool AllowHide
        {
            get { return (bool)GetValue(AllowHideProperty); }
            set { SetValue(AllowHideProperty, value); }
        }

        /// <summary>What the user may do with the item and whether its caption shows.</summary>
        public bool AllowDrag { get; set; } = true;
        /// <summary>
        /// These are plain properties here, not dependency properties as in the library, so they
        /// take no binding or style. Nothing here reads them, whereas the library honours them in
        /// its docking UI.
        /// </summary>
        public bool AllowFloat { get; set; } = true;
        public bool AllowMaximize { get; set; } = true;
        public bool AllowMinimize { get; set; } = true;
        public bool AllowRename { get; set; } = true;
        public bool ShowCaption { get; set; } = true;

        /// <summary>The group that holds this item.</summary>
        public new LayoutGroup Parent { get; internal set; }

        internal DockLayoutManager Manager { get; set; }

        public DockLayoutManager GetDockLayoutManager()
        {
            return Manager ?? Parent?.GetDockLayoutManager();
        }
    }

    public class LayoutPanel : BaseLayoutItem
    {
        public static readonly DependencyProperty ShowMaximizeButtonProperty =
            DependencyProperty.Register("ShowMaximizeButton", typeof(bool), typeof(LayoutPanel), new PropertyMetadata(false));
        public static readonly DependencyProperty ShowRestoreButtonProperty =
            DependencyProperty.Register("ShowRestoreButton", typeof(bool), typeof(LayoutPanel), new PropertyMetadata(false));
        public static readonly DependencyProperty ShowPinButtonProperty =
            DependencyProperty.Register("ShowPinButton", typeof(bool), typeof(LayoutPanel), new PropertyMetadata(true));

        public bool ShowMaximizeButton
        {
            get { return (bool)GetValue(ShowMaximizeButtonProperty); }
            set { SetValue(ShowMaximizeButtonProperty, value); }
        }

        public bool ShowRestoreButton
        {
            get { return (bool)GetValue(ShowRestoreButtonProperty); }
            set { SetValue(ShowRestoreButtonProperty, value); }
        }

        public bool ShowPinButton
        {
            get { return (bool)GetValue(ShowPinButtonProperty); }
            set { SetValue(ShowPinButtonProperty, value); }
        }

        /// <summary>Panels are never floated here.</summary>
        public bool IsFloating => false;

        /// <summary>Whether each caption button shows: the Show* setting, which a subclass may overrule.</summary>
        public bool IsMaximizeButtonVisible => CoerceIsMaximizeButtonVisible(ShowMaximizeButton);
        public bool IsRestoreButtonVisible => CoerceIsRestoreButtonVisible(ShowRestoreButton);
        public bool IsPinButtonVisible => CoerceIsPinButtonVisible(ShowPinButton);

        protected virtual bool CoerceIsMaximizeButtonVisible(bool visible) { return visible; }
        protected virtual bool CoerceIsRestoreButtonVisible(bool visible) { return visible; }
        protected virtual bool CoerceIsPinButtonVisible(bool visible) { return visible; }
    }

    /// <summary>A group of layout items; in XAML its items are its content.</summary>
    [ContentProperty("Items")]
    public class LayoutGroup : BaseLayoutItem
    {
        readonly ObservableCollection<BaseLayoutItem> items = new ObservableCollection<BaseLayoutItem>();

        public LayoutGroup()
        {
            items.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                    foreach (BaseLayoutItem item in e.NewItems)
                        item.Parent = this;
            };
        }

        public ObservableCollection<BaseLayoutItem> Items => items;

        /// <summary>The item shown (a tabbed group shows one at a time): the first, unless one was selected.</summary>
        public BaseLayoutItem SelectedItem
        {
            get { return selected != null && items.Contains(selected) ? selected : items.FirstOrDefault(); }
            set { selected = value; }
        }

        BaseLayoutItem selected;
    }

    public class TabbedGroup : LayoutGroup
    {
    }

    /// <summary>Activates and closes the items of a dock layout manager.</summary>
    public class DockController
    {
        readonly DockLayoutManager manager;

        internal DockController(DockLayoutManager manager)
        {
            this.manager = manager;
        }

        public void Activate(BaseLayoutItem item)
        {
            manager.ActivateItem(item);
        }

        /// <summary>Closes the item unless a DockItemClosing handler cancels.</summary>
        public bool Close(BaseLayoutItem item)
        {
            return manager.CloseItem(item);
        }
    }

    /// <summary>The root of a dock layout: its LayoutRoot group and everything under it.</summary>
    [ContentProperty("LayoutRoot")]
    public class DockLayoutManager : Control
    {
        LayoutGroup layoutRoot;

        public DockLayoutManager()
        {
            DockController = new DockController(this);
        }

        public event DockItemCancelEventHandler DockItemClosing;
        public event DockItemClosedEventHandler DockItemClosed;
        public event DockItemActivatedEventHandler DockItemActivated;

        public DockController DockController { get; }

        public LayoutGroup LayoutRoot
        {
            get { return layoutRoot; }
            set
            {
                layoutRoot = value;
                if (value != null)
                    value.Manager = this;
            }
        }

        public BaseLayoutItem ActiveDockItem { get; private set; }

        /// <summary>Every item of the layout, groups included, depth first.</summary>
        public IEnumerable<BaseLayoutItem> GetItems()
        {
            return layoutRoot == null ? Enumerable.Empty<BaseLayoutItem>() : Walk(layoutRoot);
        }

        static IEnumerable<BaseLayoutItem> Walk(BaseLayoutItem item)
        {
            yield return item;
            if (item is LayoutGroup group)
                foreach (BaseLayoutItem child in group.Items.ToList())
                    foreach (BaseLayoutItem i in Walk(child))
                        yield return i;
        }

        /// <summary>Hides the item (collapses it) or shows it again.</summary>
        public void HideView(BaseLayoutItem item, bool hide)
        {
            item.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Writes the layout: for each named item, whether it is hidden and whether it is the
        /// selected item of its group, as Item elements of a Layout element.
        /// </summary>
        public void SaveLayoutToXml(string path)
        {
            // Only visibility and selection of named items are kept, where the library saves the
            // whole layout with docking positions, sizes and floating state. The two file formats
            // are not interchangeable.
            var root = new XElement("Layout");
            foreach (BaseLayoutItem item in GetItems())
            {
                if (string.IsNullOrEmpty(item.Name))
                    continue;
                root.Add(new XElement("Item",
                    new XAttribute("Name", item.Name),
                    new XAttribute("Hidden", item.Visibility != Visibility.Visible),
                    new XAttribute("Selected", item.Parent != null && item.Parent.SelectedItem == item)));
            }
            root.Save(path);
        }

        /// <summary>Applies a layout written by SaveLayoutToXml to the items of the same names.</summary>
        public virtual void RestoreLayoutFromXml(string path)
        {
            var items = GetItems().Where(i => !string.IsNullOrEmpty(i.Name)).ToDictionary(i => i.Name);
            foreach (XElement element in XElement.Load(path).Elements("Item"))
            {
                BaseLayoutItem item;
                if (!items.TryGetValue((string)element.Attribute("Name") ?? string.Empty, out item))
                    continue;
                HideView(item, (bool?)element.Attribute("Hidden") == true);
                if ((bool?)element.Attribute("Selected") == true && item.Parent != null)
                    item.Parent.SelectedItem = item;
            }
        }

        internal void ActivateItem(BaseLayoutItem item)
        {
            BaseLayoutItem old = ActiveDockItem;
            if (old == item)
                return;
            if (old != null)
                old.IsActive = false;
            ActiveDockItem = item;
            item.IsActive = true;
            if (item.Parent != null)
                item.Parent.SelectedItem = item;
            DockItemActivated?.Invoke(this, new DockItemActivatedEventArgs(item, old));
        }

        internal bool CloseItem(BaseLayoutItem item)
        {
            var closing = new ItemCancelEventArgs(item);
            DockItemClosing?.Invoke(this, closing);
            if (closing.Cancel)
                return false;
            // A closed item is only taken out of its group and nothing keeps it. The library keeps
            // closed panels in the manager's ClosedPanels collection, from which they can be
            // restored.
            item.Parent?.Items.Remove(item);
            if (ActiveDockItem == item)
            {
                item.IsActive = false;
                ActiveDockItem = null;
            }
            DockItemClosed?.Invoke(this, new DockItemClosedEventArgs(item));
            return true;
        }
    }

    public static class LayoutItemsHelper
    {
        public static DockLayoutManager GetDockLayoutManager(BaseLayoutItem item)
        {
            return item?.GetDockLayoutManager();
        }
    }
}

namespace DevExpress.Xpf.Docking.Base
{
    public class ItemCancelEventArgs : CancelEventArgs
    {
        public ItemCancelEventArgs(BaseLayoutItem item)
        {
            Item = item;
        }

        public BaseLayoutItem Item { get; }
    }

    public delegate void DockItemCancelEventHandler(object sender, ItemCancelEventArgs e);

    public class DockItemClosedEventArgs : EventArgs
    {
        public DockItemClosedEventArgs(BaseLayoutItem item)
        {
            Item = item;
        }

        public BaseLayoutItem Item { get; }
    }

    public delegate void DockItemClosedEventHandler(object sender, DockItemClosedEventArgs e);

    public class DockItemActivatedEventArgs : EventArgs
    {
        public DockItemActivatedEventArgs(BaseLayoutItem item, BaseLayoutItem oldItem)
        {
            Item = item;
            OldItem = oldItem;
        }

        public BaseLayoutItem Item { get; }
        public BaseLayoutItem OldItem { get; }
    }

    public delegate void DockItemActivatedEventHandler(object sender, DockItemActivatedEventArgs e);
}
