/*
 * Shows breadcrumb crumbs in a row and hides the leftmost ones when they do not fit.
 * BreadcrumbItemsPanel measures its children from the right and publishes how many leading
 * children it had to collapse. BreadcrumbItemsControl reads that count during its own measure and
 * copies the same number of leading items into CollapsedSource. It shows the root item only while
 * something is collapsed or predefined items are to be shown. It also tracks which crumb has an
 * open popup, so that moving the mouse onto another crumb moves the popup there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Core;

namespace DevExpress.Xpf.Controls.Internal {
    /// <summary>
    /// Both parts are fetched with an "as" cast in OnApplyTemplate, so a missing or wrongly typed
    /// part leaves the matching property null; UpdateRootItemVisibility and the root hookup check
    /// for that.
    /// </summary>
    [TemplatePart(Name = "PART_RootItem", Type = typeof(BreadcrumbRootItem))]
    [TemplatePart(Name = "PART_ItemsHost", Type = typeof(BreadcrumbItemsPanel))]
    public class BreadcrumbItemsControl : ItemsControl {
        private const string PART_RootItem = "PART_RootItem";
        private const string PART_ItemsHost = "PART_ItemsHost";
        /// <summary>
        /// Read-only to callers: the public property is for reading and the private key is for
        /// writing from OnCollapsedCrumbsCountChanged.
        /// </summary>
        public static readonly DependencyProperty CollapsedSourceProperty;
        static readonly DependencyPropertyKey CollapsedSourcePropertyKey;       
        public static readonly DependencyProperty SubItemTemplateProperty;
        public static readonly DependencyProperty SubItemTemplateSelectorProperty;
        public static readonly DependencyProperty ShowBorderProperty;
        public static readonly DependencyProperty PopupHeightProperty;
        public static readonly DependencyProperty PopupMinHeightProperty;
        public static readonly DependencyProperty PopupMaxHeightProperty;
        public static readonly DependencyProperty PopupWidthProperty;
        public static readonly DependencyProperty PopupMinWidthProperty;
        public static readonly DependencyProperty PopupMaxWidthProperty;
        /// <summary>
        /// Read-only as well; only the popup and mouse handlers in this class write it, through
        /// FocusedItemPropertyKey.
        /// </summary>
        public static readonly DependencyProperty FocusedItemProperty;
        static readonly DependencyPropertyKey FocusedItemPropertyKey;
        public static readonly DependencyProperty ShowPredefinedItemsSourceProperty;
        public static readonly DependencyProperty PredefinedItemsSourceProperty;
        /// <summary>
        /// The NaN sizes leave popups sized automatically, and the zero minimums and infinite
        /// maximums impose no limit. IsTabStop is turned off, so the control itself takes no
        /// keyboard focus. Only the two predefined-source properties have change callbacks, and
        /// each one just re-evaluates the root item's visibility.
        /// </summary>
        static BreadcrumbItemsControl() {
            DependencyPropertyRegistrator<BreadcrumbItemsControl>.New()
                .OverrideDefaultStyleKey()
                .OverrideMetadata(Control.IsTabStopProperty, false)
                .Register(d => d.SubItemTemplate, out SubItemTemplateProperty)
                .Register(d => d.SubItemTemplateSelector, out SubItemTemplateSelectorProperty)
                .Register(d => d.ShowBorder, out ShowBorderProperty, true)
                .Register(d => d.PopupHeight, out PopupHeightProperty, double.NaN)
                .Register(d => d.PopupMinHeight, out PopupMinHeightProperty, 0d)
                .Register(d => d.PopupMaxHeight, out PopupMaxHeightProperty, double.PositiveInfinity)
                .Register(d => d.PopupWidth, out PopupWidthProperty, double.NaN)
                .Register(d => d.PopupMinWidth, out PopupMinWidthProperty, 0d)
                .Register(d => d.PopupMaxWidth, out PopupMaxWidthProperty, double.PositiveInfinity)
                .Register(d => d.ShowPredefinedItemsSource, out ShowPredefinedItemsSourceProperty, true, 
                    d => d.OnShowPredefinedItemsSourceChanged())
                .Register(d => d.PredefinedItemsSource, out PredefinedItemsSourceProperty, 
                    null as IEnumerable<object>, d => d.OnPredefinedItemsSourceChanged())
                .RegisterReadOnly(d => d.CollapsedSource, out CollapsedSourcePropertyKey, out CollapsedSourceProperty, null as ReadOnlyCollection<object>)
                .RegisterReadOnly(d => d.FocusedItem, out FocusedItemPropertyKey, out FocusedItemProperty, null as BreadcrumbItem);
        }
        /// <summary>
        /// Holds the crumb whose popup is currently open, or null when no crumb popup is open.
        /// </summary>
        public BreadcrumbItem FocusedItem {
            get { return (BreadcrumbItem)GetValue(FocusedItemProperty); }
            private set { SetValue(FocusedItemPropertyKey, value); }
        }
        /// <summary>
        /// Holds the first CollapsedCrumbsCount entries of ItemsSource, which are the crumbs the
        /// panel hid for lack of width.
        /// </summary>
        public ReadOnlyCollection<object> CollapsedSource {
            get { return (ReadOnlyCollection<object>)GetValue(CollapsedSourceProperty); }
            private set { SetValue(CollapsedSourcePropertyKey, value); }
        }
        /// <summary>
        /// This size property and the five after it are bound onto every BreadcrumbItem in
        /// PrepareContainerForItemOverride, so changing one here resizes the popups of all crumbs.
        /// </summary>
        public double PopupHeight {
            get { return (double)GetValue(PopupHeightProperty); }
            set { SetValue(PopupHeightProperty, value); }
        }
        public double PopupMinHeight {
            get { return (double)GetValue(PopupMinHeightProperty); }
            set { SetValue(PopupMinHeightProperty, value); }
        }
        public double PopupMaxHeight {
            get { return (double)GetValue(PopupMaxHeightProperty); }
            set { SetValue(PopupMaxHeightProperty, value); }
        }
        public double PopupWidth {
            get { return (double)GetValue(PopupWidthProperty); }
            set { SetValue(PopupWidthProperty, value); }
        }
        public double PopupMinWidth {
            get { return (double)GetValue(PopupMinWidthProperty); }
            set { SetValue(PopupMinWidthProperty, value); }
        }
        public double PopupMaxWidth {
            get { return (double)GetValue(PopupMaxWidthProperty); }
            set { SetValue(PopupMaxWidthProperty, value); }
        }
        public DataTemplate SubItemTemplate {
            get { return (DataTemplate)GetValue(SubItemTemplateProperty); }
            set { SetValue(SubItemTemplateProperty, value); }
        }
        public DataTemplateSelector SubItemTemplateSelector {
            get { return (DataTemplateSelector)GetValue(SubItemTemplateSelectorProperty); }
            set { SetValue(SubItemTemplateSelectorProperty, value); }
        }
        public bool ShowBorder {
            get { return (bool)GetValue(ShowBorderProperty); }
            set { SetValue(ShowBorderProperty, value); }
        }
        public bool ShowPredefinedItemsSource {
            get { return (bool)GetValue(ShowPredefinedItemsSourceProperty); }
            set { SetValue(ShowPredefinedItemsSourceProperty, value); }
        }
        public IEnumerable<object> PredefinedItemsSource {
            get { return (IEnumerable<object>)GetValue(PredefinedItemsSourceProperty); }
            set { SetValue(PredefinedItemsSourceProperty, value); }
        }
        /// <summary>
        /// Takes the leading items in ItemsSource order. For example, with ItemsSource [A, B, C, D]
        /// and a count of 2, CollapsedSource becomes [A, B]; with a null ItemsSource it becomes
        /// null. Root visibility is then updated because it depends on the count.
        /// </summary>
        private void OnCollapsedCrumbsCountChanged() {
            CollapsedSource = ItemsSource?.Cast<object>().Take(CollapsedCrumbsCount).ToReadOnlyCollection();
            UpdateRootItemVisibility();
        }
        void OnShowPredefinedItemsSourceChanged() {
            UpdateRootItemVisibility();
        }
        void OnPredefinedItemsSourceChanged() {
            UpdateRootItemVisibility();
        }
        /// <summary>
        /// The root item is visible if at least one crumb is collapsed, or if predefined items are
        /// enabled and their collection is not empty. Otherwise it is collapsed and takes no space.
        /// </summary>
        void UpdateRootItemVisibility() {
            if(PartRootItem != null)
                PartRootItem.Visibility = CollapsedCrumbsCount > 0 || (ShowPredefinedItemsSource && !BreadcrumbDataController.IsEmptyCollection(PredefinedItemsSource))
                    ? Visibility.Visible
                    : Visibility.Collapsed;
        }
        BreadcrumbRootItem PartRootItem { get; set; }
        BreadcrumbItemsPanel PartItemsHost { get; set; }
        /// <summary>
        /// Private copy of the panel's count, kept in step by MeasureOverride. It is written
        /// through SetProperty with OnCollapsedCrumbsCountChanged as the callback.
        /// </summary>
        int collapsedCrumbsCount = 0;
        int CollapsedCrumbsCount {
            get { return collapsedCrumbsCount; }
            set { this.SetProperty(ref collapsedCrumbsCount, value, OnCollapsedCrumbsCountChanged); }
        }
        /// <summary>
        /// The handlers are detached from the previous root item first, so that a template applied
        /// again neither keeps the old part alive nor subscribes twice. Visibility is refreshed at
        /// the end because the new root part starts with whatever visibility the template gave it.
        /// </summary>
        public override void OnApplyTemplate() {
            PartRootItem.Do(x => {
                x.IsPopupOpenChanged -= OnItemIsPopupOpenChanged;
                x.MouseEnter -= OnItemMouseEnter;
            });
            base.OnApplyTemplate();
            PartItemsHost = GetTemplateChild(PART_ItemsHost) as BreadcrumbItemsPanel;
            PartRootItem = GetTemplateChild(PART_RootItem) as BreadcrumbRootItem;
            PartRootItem.Do(x => {
                x.IsPopupOpenChanged += OnItemIsPopupOpenChanged;
                x.MouseEnter += OnItemMouseEnter;
            });
            UpdateRootItemVisibility();
        }        
        /// <summary>
        /// Data items that are not already BreadcrumbItem instances are wrapped in a new
        /// BreadcrumbItem.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride() {
            return new BreadcrumbItem();
        }
        protected override bool IsItemItsOwnContainerOverride(object item) {
            return item is BreadcrumbItem;
        }
        /// <summary>
        /// Template, popup-size and sub-item template bindings point at this control. SubItems and
        /// ShowArrow bind to the data item's ChildNodes and HasChildNodes paths, so items are
        /// expected to expose those members. The two handlers attached here are detached again in
        /// ClearContainerForItemOverride.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item) {
            base.PrepareContainerForItemOverride(element, item);
            (element as BreadcrumbItem).Do(x => {
                x.IsPopupOpenChanged += OnItemIsPopupOpenChanged;
                x.MouseEnter += OnItemMouseEnter;
                x.SetBinding(BreadcrumbItem.ButtonContentTemplateProperty, new Binding("ItemTemplate") { Source = this });
                x.SetBinding(BreadcrumbItem.ButtonContentTemplateSelectorProperty, new Binding("ItemTemplateSelector") { Source = this });
                x.SetBinding(BreadcrumbItem.SubItemsProperty, new Binding("ChildNodes") { Source = item });
                x.SetBinding(BreadcrumbItem.PopupHeightProperty, new Binding("PopupHeight") { Source = this });
                x.SetBinding(BreadcrumbItem.PopupMinHeightProperty, new Binding("PopupMinHeight") { Source = this });
                x.SetBinding(BreadcrumbItem.PopupMaxHeightProperty, new Binding("PopupMaxHeight") { Source = this });
                x.SetBinding(BreadcrumbItem.PopupWidthProperty, new Binding("PopupWidth") { Source = this });
                x.SetBinding(BreadcrumbItem.PopupMinWidthProperty, new Binding("PopupMinWidth") { Source = this });
                x.SetBinding(BreadcrumbItem.PopupMaxWidthProperty, new Binding("PopupMaxWidth") { Source = this });
                x.SetBinding(BreadcrumbItem.ShowArrowProperty, new Binding("HasChildNodes") { Source = item });                
                x.SetBinding(BreadcrumbItem.SubItemTemplateProperty, new Binding("SubItemTemplate") { Source = this });
                x.SetBinding(BreadcrumbItem.SubItemTemplateSelectorProperty, new Binding("SubItemTemplateSelector") { Source = this });
            });
        }
        /// <summary>
        /// Acts only while some other crumb already has its popup open. Hovering a different crumb
        /// closes that popup, opens the hovered one and makes it the focused item. The locker stops
        /// OnItemIsPopupOpenChanged from reacting to the close and open in between, which would
        /// otherwise clear FocusedItem or set it in the wrong order.
        /// </summary>
        private void OnItemMouseEnter(object sender, MouseEventArgs e) {
            BreadcrumbItem item = sender as BreadcrumbItem;
            if(item == null || FocusedItem == null || item == FocusedItem)
                return;
            itemPopupLocker.DoLockedAction(() => {
                FocusedItem.ClosePopup();
                item.OpenPopup();
                FocusedItem = item;
            });
        }
        /// <summary>
        /// Outside a locked switch, an opening popup makes its crumb the focused item, and a
        /// closing popup clears FocusedItem.
        /// </summary>
        private void OnItemIsPopupOpenChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if(itemPopupLocker.IsLocked)
                return;
            FocusedItem = (bool)e.NewValue ?
                sender as BreadcrumbItem : null;
        }
        /// <summary>
        /// Undoes PrepareContainerForItemOverride, removing the handlers and every binding, before
        /// the container is reused or discarded.
        /// </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item) {
            base.ClearContainerForItemOverride(element, item);
            (element as BreadcrumbItem).Do(x => {
                x.IsPopupOpenChanged -= OnItemIsPopupOpenChanged;
                x.MouseEnter -= OnItemMouseEnter;
                BindingOperations.ClearAllBindings(x);
            });
        }
        /// <summary>
        /// Guards the popup switch in OnItemMouseEnter; IsLocked is true only while that action
        /// runs.
        /// </summary>
        private Locker itemPopupLocker = new Locker();
        /// <summary>
        /// The base measure makes the panel compute its collapsed count, and this method then
        /// copies that count into its own field. The loop repeats until the two counts agree, since
        /// a re-measure can change the panel's count again.
        /// </summary>
        protected override System.Windows.Size MeasureOverride(Size constraint) {
            var result = base.MeasureOverride(constraint);
            while(CollapsedCrumbsCount != PartItemsHost.CollapsedCrumbsCount) {
                // Measuring again is needed only when the count moves between zero and nonzero,
                // because that is when the root item's visibility flips and the room left for the
                // panel changes. For example, moving from 0 to 2 shows the root item, which takes
                // width, so the panel may then collapse 3 crumbs; moving from 2 to 3 only updates
                // CollapsedSource.
                bool needInvalidateMeasure =
                    CollapsedCrumbsCount == 0 && PartItemsHost.CollapsedCrumbsCount != 0 ||
                    CollapsedCrumbsCount != 0 && PartItemsHost.CollapsedCrumbsCount == 0;
                CollapsedCrumbsCount = PartItemsHost.CollapsedCrumbsCount;
                if(needInvalidateMeasure) {
                    PartRootItem.InvalidateMeasure();
                    PartItemsHost.InvalidateMeasure();
                    Measure(constraint);
                    result = DesiredSize;
                }
            }
            return result;
        }
    }
    /// <summary>
    /// Lists a crumb's child entries inside its popup, wrapping each data item in a
    /// BreadcrumbSubItem container.
    /// </summary>
    public class BreadcrumbSubItemsControl : ItemsControl {
        static BreadcrumbSubItemsControl() {
            DependencyPropertyRegistrator<BreadcrumbSubItemsControl>.New()
                .OverrideDefaultStyleKey();
        }
        public event EventHandler<ItemClickEventArgs> ItemClick;
        /// <summary>
        /// Internal entry point that raises ItemClick with this control as the sender and the
        /// clicked sub item in the arguments.
        /// </summary>
        internal void NotifyItemClick(BreadcrumbSubItem breadcrumbItem) {
            ItemClick?.Invoke(this, new ItemClickEventArgs(breadcrumbItem));
        }
        protected override DependencyObject GetContainerForItemOverride() {
            return new BreadcrumbSubItem();
        }
        protected override bool IsItemItsOwnContainerOverride(object item) {
            return item is BreadcrumbSubItem;
        }
        /// <summary>
        /// Only the button content template and the template selector are passed down from this
        /// control's ItemTemplate settings.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item) {
            base.PrepareContainerForItemOverride(element, item);
            (element as BreadcrumbSubItem).Do(x => {
                x.SetBinding(BreadcrumbSubItem.ButtonContentTemplateProperty, new Binding("ItemTemplate") { Source = this });
                x.SetBinding(BreadcrumbSubItem.ButtonContentTemplateSelectorProperty, new Binding("ItemTemplateSelector") { Source = this });
            });
        }
    }
    /// <summary>
    /// Carries the clicked BreadcrumbSubItem; only code in this assembly can create it.
    /// </summary>
    public class ItemClickEventArgs : EventArgs {
        internal ItemClickEventArgs(BreadcrumbSubItem item) {
            Item = item;
        }
        public BreadcrumbSubItem Item { get; private set; }
    }
    /// <summary>
    /// Panel that lays crumbs out from left to right and reports through CollapsedCrumbsCount how
    /// many leading children did not fit.
    /// </summary>
    public class BreadcrumbItemsPanel : Panel {
        public static readonly DependencyProperty CollapsedCrumbsCountProperty;
        static readonly DependencyPropertyKey CollapsedCrumbsCountPropertyKey;
        static BreadcrumbItemsPanel() {
            DependencyPropertyRegistrator<BreadcrumbItemsPanel>.New()
                .RegisterReadOnly(d => d.CollapsedCrumbsCount, out CollapsedCrumbsCountPropertyKey, out CollapsedCrumbsCountProperty, 0);
        }
        public int CollapsedCrumbsCount {
            get { return (int)GetValue(CollapsedCrumbsCountProperty); }
            private set { SetValue(CollapsedCrumbsCountPropertyKey, value); }
        }
        /// <summary>
        /// Children below the collapsed count are arranged into an empty Rect, so they take no
        /// space and are not seen. The rest are placed one after another at their desired width and
        /// at the full panel height.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize) {
            double panelLength = 0;
            for(int i = 0; i < Children.Count; i++) {
                UIElement child = Children[i];
                Rect childRect = new Rect();
                if(i >= CollapsedCrumbsCount) {
                    childRect = new Rect(panelLength, 0, child.DesiredSize.Width, finalSize.Height);
                    panelLength += child.DesiredSize.Width;
                }
                child.Arrange(childRect);
            }
            return finalSize;
        }
        /// <summary>
        /// Every child, collapsed or not, is measured against the reduced width. Crumbs are then
        /// added from the last one backwards until one would overflow. For example, with an
        /// available width of 240, reduced to 200, and child widths 50, 60, 70 and 80: 80 gives 80,
        /// 70 gives 150, and adding 60 would give 210, so the count becomes 2 and the reported
        /// width is 150. With an infinite width nothing is collapsed.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize) {
            if(availableSize.Width > 40)
                availableSize.Width -= 40; //column width Auto (.ColumnDefinition Width="Auto") ignore spaces and use _totalPanelLength
            if(Children.Count == 0)
                return base.MeasureOverride(availableSize);
            foreach(UIElement child in Children)
                child.Measure(availableSize);
            double _totalPanelLength = 0;
            // The count is reset first, so that when everything fits the loop leaves it at zero.
            CollapsedCrumbsCount = 0;
            for(int i = Children.Count - 1; i >= 0; i--) {
                if(_totalPanelLength + Children[i].DesiredSize.Width > availableSize.Width) {
                    CollapsedCrumbsCount = i + 1;
                    break;
                }
                _totalPanelLength += Children[i].DesiredSize.Width;
            }
            // The height is the tallest desired height among all children, collapsed ones
            // included.
            double maxLength = Children.OfType<UIElement>().Max(x => x.DesiredSize.Height);
            return new Size(_totalPanelLength, maxLength);
        }
    }
}
