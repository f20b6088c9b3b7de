namespace DevExpress.Xpf.WindowsUI.Internal {
    /// <summary>
    /// Maps a button's enabled, pressed, hover and selected flags to one of the six SVG state names
    /// below. It writes the result through SvgImageHelper.SetState whenever any of those properties
    /// changes.
    /// </summary>
    internal static class GlyphElementExtensions {
        internal const double DEFAULT_GLYPH_HEIGHT = 24d;
        internal const double DEFAULT_GLYPH_WIDTH = 24d;
        internal const System.Windows.Media.Stretch DEFAULT_GLYPH_STRETCH = System.Windows.Media.Stretch.Uniform;
        /// <summary>
        /// These six names are the only values UpdateSvgState passes to SvgImageHelper.SetState.
        /// The Checked variants are used when the element's registered selected property is true.
        /// </summary>
        internal const string SVG_NORMAL_STATE = "Normal";
        internal const string SVG_HOVER_STATE = "Hover";
        internal const string SVG_PRESSED_STATE = "Pressed";
        internal const string SVG_CHECKED_STATE = "Checked";
        internal const string SVG_CHECKED_HOVER_STATE = "HoverChecked";
        internal const string SVG_CHECKED_PRESSED_STATE = "PressedChecked";
        /// <summary>
        /// One shared delegate is passed to both AddValueChanged and RemoveValueChanged, so a later
        /// unregister matches the handler added earlier.
        /// </summary>
        static System.EventHandler svgStateDependentPropertyChangedHandler = new System.EventHandler(OnSvgStateDependentPropertyChanged);
        /// <summary>
        /// Maps an element type to the property that tells whether it is selected;
        /// RegisterSvgStateUpdate fills it and GetIsSelected reads it. It is keyed by type, not
        /// instance, so the first property registered for a type is used for every element of that
        /// type.
        /// </summary>
        static System.Collections.Generic.Dictionary<System.Type, System.Windows.DependencyProperty> selectedPropertyDict = new System.Collections.Generic.Dictionary<System.Type, System.Windows.DependencyProperty>();
        public static bool IsIconVisible(this IGlyphElement self) {
            // True only for a non-null element that has either a glyph or a glyph template.
            return self != null && (self.Glyph != null || self.GlyphTemplate != null);
        }
        public static void RegisterSvgStateUpdate(System.Windows.Controls.Primitives.ButtonBase element, System.Windows.DependencyProperty selectedProperty) {
            // Detaching first means that registering the same element and property again replaces
            // the earlier subscription instead of adding a second handler.
            UnregisterSvgStateUpdate(element, selectedProperty);
            if (element == null)
                return;
            // Hover, press and enabled are the three base triggers; all of them feed into the
            // state chosen by UpdateSvgState.
            RegisterPropertyChanged(element, System.Windows.UIElement.IsMouseOverProperty, svgStateDependentPropertyChangedHandler, false);
            RegisterPropertyChanged(element, System.Windows.Controls.Primitives.ButtonBase.IsPressedProperty, svgStateDependentPropertyChangedHandler, false);
            RegisterPropertyChanged(element, System.Windows.UIElement.IsEnabledProperty, svgStateDependentPropertyChangedHandler, false);
            if (selectedProperty != null) {
                // Only the first selected property seen for a given type is stored. A different
                // property passed later for the same type is still subscribed below, but
                // GetIsSelected keeps reading the stored one.
                if (!selectedPropertyDict.ContainsKey(element.GetType()))
                    selectedPropertyDict.Add(element.GetType(), selectedProperty);
                RegisterPropertyChanged(element, selectedProperty, svgStateDependentPropertyChangedHandler, false);
            }
        }
        /// <summary>
        /// Mirrors the registration, so the same selectedProperty as at registration must be passed
        /// to detach its handler. The type's entry in selectedPropertyDict is kept.
        /// </summary>
        public static void UnregisterSvgStateUpdate(System.Windows.Controls.Primitives.ButtonBase element, System.Windows.DependencyProperty selectedProperty) {
            if (element == null)
                return;
            RegisterPropertyChanged(element, System.Windows.UIElement.IsMouseOverProperty, svgStateDependentPropertyChangedHandler, true);
            RegisterPropertyChanged(element, System.Windows.Controls.Primitives.ButtonBase.IsPressedProperty, svgStateDependentPropertyChangedHandler, true);
            RegisterPropertyChanged(element, System.Windows.UIElement.IsEnabledProperty, svgStateDependentPropertyChangedHandler, true);
            if (selectedProperty != null)
                RegisterPropertyChanged(element, selectedProperty, svgStateDependentPropertyChangedHandler, true);
        }
        static void RegisterPropertyChanged(System.Windows.Controls.Primitives.ButtonBase element, System.Windows.DependencyProperty prop, System.EventHandler handler, bool removeHandler) {
            // The descriptor is looked up against the element's runtime type; when that yields no
            // descriptor, nothing is attached or removed.
            var descriptor = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(prop, element.GetType());
            if (descriptor == null)
                return;
            if (removeHandler) {
                descriptor.RemoveValueChanged(element, handler);
                return;
            }
            descriptor.AddValueChanged(element, handler);
        }
        /// <summary>
        /// Typed as (object, object) so it fits System.EventHandler through parameter
        /// contravariance. A sender that is not a ButtonBase becomes null and UpdateSvgState
        /// ignores it.
        /// </summary>
        static void OnSvgStateDependentPropertyChanged(object sender, object args) {
            UpdateSvgState(sender as System.Windows.Controls.Primitives.ButtonBase);
        }
        static void UpdateSvgState(System.Windows.Controls.Primitives.ButtonBase element) {
            if (element == null)
                return;
            bool isSelected = GetIsSelected(element);
            // This is the state for a disabled or idle button. For example, a disabled selected
            // button shows "Checked" and a disabled unselected one shows "Normal", whatever its
            // hover or press flags are.
            string state = isSelected ? SVG_CHECKED_STATE : SVG_NORMAL_STATE;
            if (element.IsEnabled) {
                // Pressed is tested before hover. A selected button that is both pressed and
                // hovered gets "PressedChecked", and an unselected pressed one gets "Pressed".
                if (element.IsPressed)
                    state = isSelected ? SVG_CHECKED_PRESSED_STATE : SVG_PRESSED_STATE;
                else if (element.IsMouseOver)
                    state = isSelected ? SVG_CHECKED_HOVER_STATE : SVG_HOVER_STATE;
            }
            DevExpress.Xpf.Core.SvgImageHelper.SetState(element, state);
        }
        static bool GetIsSelected(System.Windows.Controls.Primitives.ButtonBase element) {
            System.Windows.DependencyProperty selectedProperty;
            // Types never registered with a selected property are treated as unselected.
            if (!selectedPropertyDict.TryGetValue(element.GetType(), out selectedProperty))
                return false;
            // ToggleButton.IsChecked is a nullable bool, and its indeterminate null value counts
            // as not selected. Any other registered property is read as a plain bool, so it must
            // hold a bool value.
            if (selectedProperty == System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty) {
                var isChecked = (bool?)element.GetValue(selectedProperty);
                return isChecked.HasValue && isChecked.Value;
            }
            return (bool)element.GetValue(selectedProperty);
        }
    }
}
namespace DevExpress.Xpf.WindowsUI.Internal {
    using DevExpress.Mvvm.Native;
    /// <summary>
    /// Assignment helpers for backing fields that run the callback only when the stored value
    /// actually changes.
    /// </summary>
    public static class PropertySetterHelper {
        public static void SetProperty<T>(ref T storage, T value, System.Action<T> changedCallback = null) {
            // Object.Equals treats two nulls as equal and otherwise uses the stored value's
            // Equals. Setting the same value twice therefore fires the callback once.
            if (System.Object.Equals(storage, value))
                return;
            // The old value is captured before the overwrite so the callback receives it. For
            // example, storage 3 set to 5 calls changedCallback(3) after storage already holds 5.
            var oldValue = storage;
            storage = value;
            changedCallback.Do(x => x(oldValue));
        }
        /// <summary>
        /// Variant for callbacks that do not need the old value; it uses the same equality rule.
        /// </summary>
        public static void SetProperty<T>(ref T storage, T value, System.Action changedCallback) {
            if (System.Object.Equals(storage, value))
                return;
            storage = value;
            changedCallback.Do(x => x());
        }
    }
}
namespace DevExpress.Xpf.WindowsUI.Internal {
    using DevExpress.Mvvm.Native;
    /// <summary>
    /// Read-only list base whose items come from derived classes through GetItemByIndex, IndexOf,
    /// Contains, Count and GetEnumerator. It adds change notifications and batches them between
    /// BeginUpdate and EndUpdate.
    /// </summary>
    public abstract class VirtualCollectionBase<TItem> : System.Collections.IList, System.Collections.ICollection, System.Collections.IEnumerable, DevExpress.Mvvm.ILockable, System.Collections.Generic.IEnumerable<TItem>, System.Collections.Specialized.INotifyCollectionChanged, System.ComponentModel.INotifyPropertyChanged where TItem : class {
        protected abstract TItem GetItemByIndex(int index);
        public abstract int IndexOf(object value);
        protected abstract System.Collections.Generic.IEnumerator<TItem> GetEnumerator();
        public abstract bool Contains(object value);
        public abstract int Count { get; }
        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The Raise methods build the standard change arguments. Their bool tells whether Count
        /// may have changed, and it is false for Move and Replace because those keep the item
        /// count.
        /// </summary>
        protected internal virtual void RaiseReset() {
            RaiseCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset), true);
        }
        protected internal virtual void RaiseMove(int newStartingIndex, int oldStartingIndex, object newItem) {
            RaiseCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Move, newItem, newStartingIndex, oldStartingIndex), false);
        }
        protected internal virtual void RaiseAdd(int newStartingIndex, object newItem) {
            RaiseCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, newItem, newStartingIndex), true);
        }
        protected internal virtual void RaiseRemove(int oldStartingIndex, object oldItem) {
            RaiseCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, oldItem, oldStartingIndex), true);
        }
        protected internal virtual void RaiseReplace(int newStartingIndex, object oldItem, object newItem) {
            RaiseCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Replace, newItem, oldItem, newStartingIndex), false);
        }
        /// <summary>
        /// Nothing is raised while an update lock is held. Each change bumps changesCount, and
        /// lastArgs keeps the arguments only while exactly one change has been recorded; a second
        /// change sets it to null, so EndUpdate falls back to Reset. For example, BeginUpdate,
        /// RaiseAdd(0, a), EndUpdate replays that Add, but a RaiseRemove before EndUpdate turns it
        /// into one Reset.
        /// </summary>
        protected virtual void RaiseCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e, bool raiseCountChanged) {
            if (IsLockUpdate) {
                this.lastArgs = ++this.changesCount == 1 ? e : null;
                return;
            }
            // Property notifications go out before CollectionChanged. "Item[]" is the name WPF
            // bindings use for indexer changes, and Count is announced only when the flag allows
            // it.
            if (PropertyChanged != null) {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(("Item[]")));
                if (raiseCountChanged)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Count"));
            }
            CollectionChanged.Do(x => x(this, e));
        }
        /// <summary>
        /// Reads go to the derived class, while writes are rejected because the list is read-only
        /// through this indexer.
        /// </summary>
        public object this[int index] {
            get {
                return GetItemByIndex(index);
            }
            set {
                throw new System.NotSupportedException();
            }
        }
        int System.Collections.ICollection.Count { get { return this.Count; } }
        /// <summary>
        /// The list is not fixed size, since derived content can grow or shrink and reports this
        /// through CollectionChanged. It is still read-only to callers, so every mutating IList
        /// member below throws.
        /// </summary>
        bool System.Collections.IList.IsFixedSize { get { return false; } }
        bool System.Collections.IList.IsReadOnly { get { return true; } }
        bool System.Collections.ICollection.IsSynchronized { get { return false; } }
        object System.Collections.ICollection.SyncRoot { get { return this; } }
        int System.Collections.IList.Add(object value) {
            throw new System.NotSupportedException();
        }
        void System.Collections.IList.Clear() {
            throw new System.NotSupportedException();
        }
        bool System.Collections.IList.Contains(object value) {
            return Contains(value);
        }
        int System.Collections.IList.IndexOf(object value) {
            return this.IndexOf(value);
        }
        void System.Collections.IList.Insert(int index, object value) {
            throw new System.NotSupportedException();
        }
        void System.Collections.IList.Remove(object value) {
            throw new System.NotSupportedException();
        }
        void System.Collections.IList.RemoveAt(int index) {
            throw new System.NotSupportedException();
        }
        void System.Collections.ICollection.CopyTo(System.Array array, int index) {
            throw new System.NotSupportedException();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
        System.Collections.Generic.IEnumerator<TItem> System.Collections.Generic.IEnumerable<TItem>.GetEnumerator() {
            return GetEnumerator();
        }
        /// <summary>
        /// Nesting depth of BeginUpdate calls; notifications are held back while it is above zero.
        /// </summary>
        int lockCount;
        /// <summary>
        /// Arguments of the single change recorded during a lock, or null when none or several were
        /// recorded.
        /// </summary>
        System.Collections.Specialized.NotifyCollectionChangedEventArgs lastArgs;
        int changesCount;
        public bool IsLockUpdate { get { return this.lockCount > 0; } }
        public void BeginUpdate() {
            this.lockCount++;
        }
        public void EndUpdate() {
            // Only the outermost EndUpdate flushes, and only when at least one change was recorded
            // during the lock. Nested pairs just decrement the count.
            if (--this.lockCount == 0)
                if (this.changesCount > 0)
                    ResetOnEndUpdate();
        }
        void ResetOnEndUpdate() {
            // Cleared before raising so the replay is not counted again and the next lock starts
            // from zero.
            this.changesCount = 0;
            this.lastArgs = this.lastArgs ?? new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
            // Count is announced unless the replayed change is a Move or Replace; a substituted
            // Reset does announce it.
            RaiseCollectionChanged(this.lastArgs, this.lastArgs.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Move && this.lastArgs.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Replace);
            this.lastArgs = null;
        }
    }
}
namespace DevExpress.Xpf.WindowsUI.Internal {
    /// <summary>
    /// Binding converter that turns a number into a pixel GridLength; it can be used directly as a
    /// markup extension.
    /// </summary>
    public class DoubleToGridLengthConverter : System.Windows.Markup.MarkupExtension, System.Windows.Data.IValueConverter {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            double result;
            try {
                if (value == null) {
                    result = double.NaN;
                }
                else {
                    result = System.Convert.ToDouble(value);
                }
            }
            catch {
                result = double.NaN;
            }
            // NaN maps to Auto, so a missing or unparsable value sizes the row or column to its
            // content.
            if (double.IsNaN(result)) {
                return System.Windows.GridLength.Auto;
            }
            return new System.Windows.GridLength(result);
        }
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new System.NotSupportedException();
        }
        /// <summary>
        /// Returns itself so the converter can be written inline in XAML without a resource.
        /// </summary>
        public override object ProvideValue(System.IServiceProvider serviceProvider) {
            return this;
        }
    }
}
namespace DevExpress.Xpf.WindowsUI.Internal {
    /// <summary>
    /// Multi-value converter that prefers the first bound value and falls back to the second. The
    /// values array must hold at least two entries.
    /// </summary>
    class AltSourcePropertyConverter : System.Windows.Data.IMultiValueConverter {
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            var originalSource = values[0];
            var magnitudeCustomSource = values[1];
            // WPF passes UnsetValue for a binding that produced no value, so it is treated like
            // null here.
            if (originalSource == null || originalSource == System.Windows.DependencyProperty.UnsetValue) {
                // A Visual fallback is returned as its ToString text rather than as the element
                // itself. Any other second value, including null, is returned unchanged.
                if (magnitudeCustomSource is System.Windows.Media.Visual)
                    return magnitudeCustomSource.ToString();
                return magnitudeCustomSource;
            }
            return originalSource;
        }
        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            throw new System.NotSupportedException();
        }
    }
}
namespace DevExpress.Xpf.WindowsUI.Internal {
    using System.Collections.Generic;
    using System.Linq;
    /// <summary>
    /// Panel that hands the measuring and arranging of hamburger menu items to a layout calculator.
    /// It feeds the calculator the compact mode, compact width and minimum item height.
    /// </summary>
    public abstract class HamburgerMenuPanelBase : ItemsSourcePanel {
        public static readonly System.Windows.DependencyProperty IsCompactProperty;
        public static readonly System.Windows.DependencyProperty CompactItemWidthProperty;
        public static readonly System.Windows.DependencyProperty MinItemHeightProperty;
        public static readonly System.Windows.DependencyProperty LayoutCalculatorProperty;
        static HamburgerMenuPanelBase() {
            // IsCompact and CompactItemWidth refresh the calculator as soon as they change.
            // MinItemHeight and LayoutCalculator reach it through the measure pass they trigger,
            // because MeasureOverride calls PrepareLayoutCalculator. The NaN default of
            // CompactItemWidth means GetItemsInfo never does its second, constrained measure.
            var dProp = DevExpress.Mvvm.UI.Native.DependencyPropertyRegistrator<HamburgerMenuPanelBase>.New()
                .OverrideDefaultStyleKey()
                .Register((HamburgerMenuPanelBase x) => x.IsCompact, out IsCompactProperty, false, (d, e) => d.PrepareLayoutCalculator(), System.Windows.FrameworkPropertyMetadataOptions.AffectsMeasure)
                .Register((HamburgerMenuPanelBase x) => x.CompactItemWidth, out CompactItemWidthProperty, double.NaN, (d, e) => d.PrepareLayoutCalculator(), System.Windows.FrameworkPropertyMetadataOptions.AffectsMeasure)
                .Register((HamburgerMenuPanelBase x) => x.MinItemHeight, out MinItemHeightProperty, double.NaN, System.Windows.FrameworkPropertyMetadataOptions.AffectsMeasure)
                .Register((HamburgerMenuPanelBase x) => x.LayoutCalculator, out LayoutCalculatorProperty, null, System.Windows.FrameworkPropertyMetadataOptions.AffectsMeasure);
        }
        public bool IsCompact {
            get { return (bool)GetValue(IsCompactProperty); }
            set { SetValue(IsCompactProperty, value); }
        }
        public double CompactItemWidth {
            get { return (double)GetValue(CompactItemWidthProperty); }
            set { SetValue(CompactItemWidthProperty, value); }
        }
        public double MinItemHeight {
            get { return (double)GetValue(MinItemHeightProperty); }
            set { SetValue(MinItemHeightProperty, value); }
        }
        public IHamburgerMenuLayoutCalculator LayoutCalculator {
            get { return (IHamburgerMenuLayoutCalculator)GetValue(LayoutCalculatorProperty); }
            set { SetValue(LayoutCalculatorProperty, value); }
        }
        protected abstract IHamburgerMenuLayoutCalculator CreateDefaultLayoutCalculator();
        /// <summary>
        /// Fallback calculator, created lazily and kept for the panel's lifetime once created.
        /// </summary>
        IHamburgerMenuLayoutCalculator defaultCalculator;
        protected internal IHamburgerMenuLayoutCalculator ActualCalculator {
            get {
                // An explicitly set LayoutCalculator always wins over the default.
                if (LayoutCalculator != null)
                    return LayoutCalculator;
                if (defaultCalculator == null) {
                    defaultCalculator = CreateDefaultLayoutCalculator();
                    // CreateDefaultLayoutCalculator must return an instance; null throws here, at
                    // the first layout pass that needs a calculator.
                    if (defaultCalculator == null)
                        throw new System.InvalidOperationException("LayoutCalculator cannot be null.");
                }
                return defaultCalculator;
            }
        }
        protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize) {
            // With no children the calculator is never touched, so an empty panel does not need
            // one.
            if (this.Children.Count == 0)
                return base.MeasureOverride(availableSize);
            // Pushes the current property values in before measuring, since MinItemHeight has no
            // change callback of its own.
            PrepareLayoutCalculator();
            // GetItemsInfo is lazy, so the children are measured as the calculator enumerates the
            // infos.
            var result = ActualCalculator.OnMeasure(GetItemsInfo(true, CompactItemWidth));
            return result;
        }
        protected virtual void PrepareLayoutCalculator() {
            ActualCalculator.Reset();
            ActualCalculator.IsCompact = IsCompact;
            ActualCalculator.CompactItemWidth = CompactItemWidth;
            ActualCalculator.MinItemHeight = MinItemHeight;
        }
        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize) {
            if (this.Children.Count == 0)
                return base.ArrangeOverride(finalSize);
            // doMeasure is false here, so children keep the sizes from the measure pass.
            var infos = GetItemsInfo(false, CompactItemWidth);
            // If the height is zero and the calculator would show at least one non-special item,
            // no child is arranged. A new measure pass is requested instead and the given size is
            // returned.
            if(finalSize.Height == 0 && infos.Any(x => !x.IsSpecialItem && ActualCalculator.IsItemVisible(x))) {
                InvalidateMeasure();
                return finalSize;
            }
            // The calculator decides each item's Location and calls back to arrange its container
            // there. The size it returns becomes the panel's size.
            return ActualCalculator.OnArrange(finalSize, infos, itemInfo => itemInfo.Container.Arrange(itemInfo.Location));
        }
        internal IEnumerable<System.Windows.UIElement> GetVisibleItems() {
            // Special items are always included, and other items only when the calculator shows
            // them. Nothing is measured here, and NaN is passed as the compact width.
            return GetItemsInfo(false, double.NaN).Where(x => x.IsSpecialItem || ActualCalculator.IsItemVisible(x)).Select(x => x.Item);
        }
        /// <summary>
        /// This is a deferred query that runs again on each enumeration, so ArrangeOverride walks
        /// the children once for Any and again for OnArrange.
        /// </summary>
        IEnumerable<HamburgerItemMeasureInfo> GetItemsInfo(bool doMeasure, double compactWidth) {
            return this.Children.OfType<System.Windows.UIElement>().Where(x => IsElementVisible(x)).Select(x => {
                if (doMeasure) {
                    x.InvalidateMeasure();
                    // The first pass at unlimited size gives each child its natural width. If the
                    // compact width is larger, the child is measured again constrained to it:
                    // compactWidth 48 with a desired width of 32 triggers a second measure at
                    // width 48. A NaN compactWidth never does, since any comparison with NaN is
                    // false.
                    x.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                    if (compactWidth > x.DesiredSize.Width) {
                        x.InvalidateMeasure();
                        x.Measure(new System.Windows.Size(compactWidth, double.PositiveInfinity));
                    }
                }
                return new HamburgerItemMeasureInfo(x);
            });
        }
        static bool IsElementVisible(System.Windows.UIElement element) {
            // A templated item presenter counts as visible only when neither it nor its root
            // element is collapsed. Hidden elements still take part in layout.
            TemplatedCollectionItemPresenter containerPresenter =  element as TemplatedCollectionItemPresenter;
            if (containerPresenter != null)
                return containerPresenter.Visibility != System.Windows.Visibility.Collapsed && containerPresenter.RootElement.Visibility != System.Windows.Visibility.Collapsed;
            // A null element counts as not visible.
            return element != null && element.Visibility != System.Windows.Visibility.Collapsed;
        }
    }
}
namespace DevExpress.Xpf.WindowsUI.Internal {
    using System.Linq;
    /// <summary>
    /// Panel that fills its children from ItemsSource and keeps them in step with the source's
    /// collection change events. ItemsSource must be null or an IEnumerable&lt;IVisualItem&gt;.
    /// </summary>
    public abstract class ItemsSourcePanel : ItemsPanelBase<IVisualItem> {
        public static readonly System.Windows.DependencyProperty ItemsSourceProperty;
        static ItemsSourcePanel() {
            var dProp = DevExpress.Mvvm.UI.Native.DependencyPropertyRegistrator<ItemsSourcePanel>.New()
                .Register((ItemsSourcePanel x) => x.ItemsSource, out ItemsSourceProperty, null, (d, e) => d.OnItemsSourceChanged(e.OldValue));
        }
        public bool FocusSelectedItemOrDefault(bool focusDefaultIfSelectedNotFound) {
            // The first selected item wins; otherwise the first item is used, but only when the
            // flag allows it. With no selection and the flag false, nothing is focused and false
            // is returned.
            var itemToFocus = ItemsCore.FirstOrDefault(x => IsSelected(x)) ?? (focusDefaultIfSelectedNotFound ? ItemsCore.FirstOrDefault() : null);
            // The result reports that a visual was found and Focus was called on it. It does not
            // reflect the value Focus returns.
            bool sucessfullyFocused = itemToFocus != null && itemToFocus.Visual != null;
            if (sucessfullyFocused)
                itemToFocus.Visual.Focus();
            return sucessfullyFocused;
        }
        public object ItemsSource {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        protected internal override System.Collections.Generic.IEnumerable<IVisualItem> ItemsCore {
            // A non-null ItemsSource of any other type fails this cast with an
            // InvalidCastException.
            get { return (System.Collections.Generic.IEnumerable<IVisualItem>)ItemsSource; }
        }
        protected virtual void OnItemsSourceChanged(object oldValue) {
            // Moves the weak subscription from the old source to the new one before rebuilding, so
            // events from the old source no longer change the children.
            UnsubscribeSourceEvents(oldValue);
            SubscribeSourceEvents(ItemsSource);
            PopulateChildren();
        }
        protected override System.Windows.UIElement ItemToVisual(IVisualItem item) {
            if (item == null)
                return null;
            var element = item.Visual;
            // The container is looked up on the item itself when it is a DependencyObject,
            // otherwise on its visual. A found container is added to the panel in place of the
            // visual.
            var containerElement = HamburgerMenuExtensions.GetItemContainer(item as System.Windows.DependencyObject ?? element);
            return containerElement ?? element;
        }
        static bool IsSelected(IVisualItem item) {
            if (item == null)
                return false;
            // Selection is read from the item when it implements ISelectable, otherwise from its
            // visual.
            var selectable = item as ISelectable ?? item.Visual as ISelectable;
            return selectable != null && selectable.IsSelected;
        }
    }
}
namespace DevExpress.Xpf.WindowsUI.Internal {
    using System.Linq;
    using DevExpress.Mvvm.Native;
    /// <summary>
    /// Base panel that keeps Children in the same order as ItemsCore. ItemToVisual maps each item
    /// to the element that gets inserted, and the index-based handling of collection events relies
    /// on that one-to-one order.
    /// </summary>
    [System.Windows.Markup.ContentProperty]
    public abstract class ItemsPanelBase<TItem> : System.Windows.Controls.Panel, System.Windows.IWeakEventListener where TItem : class {
        protected internal abstract System.Collections.Generic.IEnumerable<TItem> ItemsCore {
            get;
        }
        /// <summary>
        /// CollectionChangedEventManager is a weak event manager, so the source holds no strong
        /// reference to the panel. Notifications arrive through ReceiveWeakEvent.
        /// </summary>
        protected void SubscribeSourceEvents(object source) {
            (source as System.Collections.Specialized.INotifyCollectionChanged).Do(x => System.Collections.Specialized.CollectionChangedEventManager.AddListener(x, this));
        }
        protected void UnsubscribeSourceEvents(object source) {
            (source as System.Collections.Specialized.INotifyCollectionChanged).Do(x => System.Collections.Specialized.CollectionChangedEventManager.RemoveListener(x, this));
        }
        protected abstract System.Windows.UIElement ItemToVisual(TItem item);
        /// <summary>
        /// Lets callers holding untyped items reach the typed mapping; an item of another type
        /// fails the cast with an InvalidCastException.
        /// </summary>
        protected System.Windows.UIElement ItemToVisual(object item) {
            return ItemToVisual((TItem)item);
        }
        public ItemsPanelBase() {
            // Initialize is virtual and runs from this base constructor, before any derived
            // constructor body. Overrides must not depend on state that a derived constructor
            // sets.
            Initialize();
        }
        protected virtual void Initialize() {
        }
        /// <summary>
        /// These hooks are called after an element enters or leaves Children. The item is null when
        /// only the element is known, as in ClearChidren and removal by index.
        /// </summary>
        protected virtual void OnChildRemoved(TItem item, System.Windows.UIElement visualItem) { }
        protected virtual void OnChildAdded(TItem item, System.Windows.UIElement visualItem) { }
        protected virtual void PopulateChildren() {
            // A full rebuild clears the children, then appends each source item in enumeration
            // order.
            ClearChidren();
            if (ItemsCore == null)
                return;
            foreach (var item in ItemsCore)
                InsertChild(this.Children.Count, item);
        }
        protected virtual void ClearChidren() {
            // The children are copied before Clear so each removed element can still be passed to
            // OnChildRemoved afterwards.
            var visualChildren = this.Children.OfType<System.Windows.UIElement>().ToList();
            this.Children.Clear();
            foreach (var child in visualChildren)
                OnChildRemoved(null, child);
        }
        protected virtual void InsertChild(int childIndex, TItem child) {
            var visualItem = ItemToVisual(child);
            this.Children.Insert(childIndex, visualItem);
            OnChildAdded(child, visualItem);
        }
        protected virtual void RemoveChild(TItem child) {
            // ItemToVisual must return the same element for an item every time, because the
            // removal is done by element.
            var visualItem = ItemToVisual(child);
            this.Children.Remove(visualItem);
            OnChildRemoved(child, visualItem);
        }
        protected virtual void RemoveChild(int childIndex) {
            var visualItem = this.Children[childIndex];
            this.Children.RemoveAt(childIndex);
            OnChildRemoved(null, visualItem);
        }
        bool System.Windows.IWeakEventListener.ReceiveWeakEvent(System.Type managerType, object sender, System.EventArgs e) {
            // Events from other managers are not handled and return false, as the weak event
            // listener contract expects.
            if (managerType != typeof(System.Collections.Specialized.CollectionChangedEventManager))
                return false;
            var args = (System.Collections.Specialized.NotifyCollectionChangedEventArgs)e;
            if (args == null)
                return true;
            switch (args.Action) {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    int newIndex = args.NewStartingIndex;
                    // A start index inside the current children inserts there; -1, or an index at
                    // or past the end, appends. With 3 children, NewStartingIndex 1 inserts at 1,
                    // while 3 or -1 appends at position 3.
                    bool shouldInsertByIndex = newIndex < this.Children.Count && newIndex > -1;
                    foreach (TItem item in args.NewItems) {
                        if (shouldInsertByIndex)
                            InsertChild(newIndex, item);
                        else
                            InsertChild(Children.Count, item);
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    // Exactly one child, the one at OldStartingIndex, is removed per event.
                    RemoveChild(args.OldStartingIndex);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    // Replace and Move each handle a single item. The child at the old position is
                    // removed, then NewItems[0] is mapped again through ItemToVisual and inserted
                    // at NewStartingIndex; for Replace the old position is NewStartingIndex too.
                    RemoveChild(args.NewStartingIndex);
                    InsertChild(args.NewStartingIndex, (TItem)args.NewItems[0]);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    RemoveChild(args.OldStartingIndex);
                    InsertChild(args.NewStartingIndex, (TItem)args.NewItems[0]);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    // A Reset, including the one VirtualCollectionBase raises after batched
                    // updates, rebuilds all children from ItemsCore.
                    PopulateChildren();
                    break;
            }
            return true;
        }
    }
}
