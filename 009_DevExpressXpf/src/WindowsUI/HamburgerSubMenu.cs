/*
 * Acts as a sub-menu entry of a hamburger menu: it holds child items, given directly or generated
 * from ItemsSource, shows those flagged ShowInPreview in a preview strip, and can open a flyout
 * pane beside the owning menu. Selection is either kept locally or mirrored with the owning
 * HamburgerMenu, and a shared locker stops the two sides from feeding changes back into each
 * other. Template parts are detached before and attached after each template application, and
 * flyout placement and widths are recomputed when the flyout opens and whenever the element
 * resizes while it is open. Adding or removing a child item, or changing its ShowInPreview flag,
 * updates the preview list, the more-button state and the validity of the selected container.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using DevExpress.Xpf.WindowsUI.Automation;
using DevExpress.Xpf.WindowsUI.Internal;
using System.Linq.Expressions;
using System.Linq;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Core.Internal;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Editors.Flyout.Native;
using DevExpress.Mvvm;
using System.Windows.Controls.Primitives;

namespace DevExpress.Xpf.WindowsUI {
	[ContentProperty("Items")]
	[TemplatePart(Name = PART_Button, Type = typeof(HamburgerSubMenuButton))]
	[TemplatePart(Name = PART_SubMenuFlyout, Type = typeof(HamburgerSubMenuFlyoutControl))]
	[TemplatePart(Name = PART_PreviewPanel, Type = typeof(HamburgerSubMenuPanel))]
	[TemplatePart(Name = PART_MoreButton, Type = typeof(HamburgerSubMenuMoreButton))]
	[TemplatePart(Name = PART_FlyoutPane, Type = typeof(HamburgerSubMenuPane))]
	public class HamburgerSubMenu : ContentControl, IHamburgerMenuItem, ISupportStandaloneSelection, IVisualItem, ISupportOwner<HamburgerMenu>, IGlyphElement, IHamburgerMenuFlyoutItem {
		/// <summary>
		/// Names of the template parts that AfterApplyTemplate looks up; a template may omit any of
		/// them, so every use goes through a null check or MayBe.
		/// </summary>
		const string PART_Button = "PART_Button";
		const string PART_SubMenuFlyout = "PART_SubMenuFlyout";
		const string PART_PreviewPanel = "PART_PreviewPanel";
		const string PART_MoreButton = "PART_MoreButton";
		const string PART_FlyoutPane = "PART_FlyoutPane";

		public static readonly DependencyProperty PlacementProperty;
		public static readonly DependencyProperty ItemsSourceProperty;
		public static readonly DependencyProperty ItemTemplateProperty;
		public static readonly DependencyProperty ItemTemplateSelectorProperty;
		public static readonly DependencyProperty ItemStyleProperty;
		public static readonly DependencyProperty ItemStyleSelectorProperty;
		public static readonly DependencyProperty FlyoutHeaderProperty;
		public static readonly DependencyProperty FlyoutHeaderTemplateProperty;
		public static readonly DependencyProperty FlyoutHeaderHeightProperty;
		public static readonly DependencyProperty FlyoutHeaderFontSizeProperty;
		public static readonly DependencyProperty FlyoutHeaderPaddingProperty;
		public static readonly DependencyProperty FlyoutPaneWidthProperty;
		public static readonly DependencyProperty FlyoutDisplayModeProperty;
		public static readonly DependencyProperty ActualFlyoutHeaderHeightProperty;
		/// <summary>
		/// Keys for read-only properties; only this class and subclasses can set them through the
		/// protected setters.
		/// </summary>
		static readonly DependencyPropertyKey ActualFlyoutHeaderHeightPropertyKey;
		public static readonly DependencyProperty FlyoutPaneMinWidthProperty;
		public static readonly DependencyProperty ActualFlyoutPaneMinWidthProperty;
		static readonly DependencyPropertyKey ActualFlyoutPaneMinWidthPropertyKey;
		public static readonly DependencyProperty MoreButtonVisibilityModeProperty;
		public static readonly DependencyProperty IsStandaloneSelectionItemModeProperty;
		public static readonly DependencyProperty SelectedItemProperty;
		public static readonly DependencyProperty CompactModeVisibilityProperty;
		public static readonly DependencyProperty GlyphProperty;
		public static readonly DependencyProperty GlyphTemplateProperty;
		public static readonly DependencyProperty GlyphWidthProperty;
		public static readonly DependencyProperty GlyphHeightProperty;
		public static readonly DependencyProperty GlyphStretchProperty;
		public static readonly DependencyProperty IsMoreButtonVisibleProperty;
		static readonly DependencyPropertyKey IsMoreButtonVisiblePropertyKey;
		public static readonly DependencyProperty IsMoreButtonSelectedProperty;
		static readonly DependencyPropertyKey IsMoreButtonSelectedPropertyKey;
		public static readonly DependencyProperty IsFlyoutBackButtonVisibleProperty;
		static readonly DependencyPropertyKey IsFlyoutBackButtonVisiblePropertyKey;
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		public static readonly DependencyProperty UseDefaultSubMenuImageColorizerProperty;
		public static readonly DependencyProperty AllowGlyphThemingProperty;
		public static readonly DependencyProperty GlyphColorProperty;

		/// <summary>
		/// Child item collection owned by this sub-menu; it generates containers for ItemsSource
		/// data and maps between data items and containers for selection.
		/// </summary>
		readonly TemplatedCollectionWithOwner<IHamburgerSubMenuItem, HamburgerSubMenu> items;

		static HamburgerSubMenu() {
			// Registers every dependency property. NaN defaults on FlyoutHeaderHeight and
			// FlyoutPaneWidth mean no explicit size, SelectedItem binds two-way by default, and
			// CompactModeVisibility and the glyph properties force the parent panel to re-measure.
			DependencyPropertyRegistrator<HamburgerSubMenu>.New()
				.OverrideDefaultStyleKey()
				.Register(x => x.Placement, out PlacementProperty, HamburgerMenuItemPlacement.Top, d => d.OnPlacementChanged())
				.Register(x => x.ItemsSource, out ItemsSourceProperty, null, (d, e) => d.OnItemsSourceChanged(e.OldValue))
				.Register(x => x.ItemTemplate, out ItemTemplateProperty, null, d => d.OnItemTemplateChanged())
				.Register(x => x.ItemTemplateSelector, out ItemTemplateSelectorProperty, null, d => d.OnItemTemplateSelectorChanged())
				.Register(x => x.ItemStyle, out ItemStyleProperty, null, (d, e) => d.OnItemStyleChanged((Style)e.OldValue))
				.Register(x => x.ItemStyleSelector, out ItemStyleSelectorProperty, null, (d, e) => d.OnItemStyleSelectorChanged((StyleSelector)e.OldValue))
				.Register(x => x.MoreButtonVisibilityMode, out MoreButtonVisibilityModeProperty, HamburgerSubMenuMoreButtonVisibility.Auto, d => d.OnMoreButtonVisibilityModeChanged())
				.Register(x => x.FlyoutHeader, out FlyoutHeaderProperty)
				.Register(x => x.FlyoutHeaderTemplate, out FlyoutHeaderTemplateProperty)
				.Register(x => x.FlyoutHeaderHeight, out FlyoutHeaderHeightProperty, double.NaN, d => d.OnSubMenuHeaderHeightChanged())
				.Register(x => x.FlyoutHeaderFontSize, out FlyoutHeaderFontSizeProperty, 16d)
				.Register(x => x.FlyoutHeaderPadding, out FlyoutHeaderPaddingProperty)
				.RegisterReadOnly(x => x.ActualFlyoutHeaderHeight, out ActualFlyoutHeaderHeightPropertyKey, out ActualFlyoutHeaderHeightProperty, double.NaN)
				.Register(x => x.FlyoutPaneWidth, out FlyoutPaneWidthProperty, double.NaN)
				.Register(x => x.FlyoutPaneMinWidth, out FlyoutPaneMinWidthProperty, 200d)
				.RegisterReadOnly(x => x.ActualFlyoutPaneMinWidth, out ActualFlyoutPaneMinWidthPropertyKey, out ActualFlyoutPaneMinWidthProperty, double.NaN)
				.Register(x => x.IsStandaloneSelectionItemMode, out IsStandaloneSelectionItemModeProperty, false, d => d.OnIsStandaloneSelectionItemModeChanged())
				.Register(x => x.SelectedItem, out SelectedItemProperty, null, (d, e) => d.OnSelectedItemChanged(e.OldValue), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
				.Register(x => x.CompactModeVisibility, out CompactModeVisibilityProperty, HamburgerItemCompactModeVisibility.Auto, FrameworkPropertyMetadataOptions.AffectsParentMeasure)
				.Register(x => x.Glyph, out GlyphProperty, null, FrameworkPropertyMetadataOptions.AffectsParentMeasure)
				.Register(x => x.GlyphTemplate, out GlyphTemplateProperty, null, FrameworkPropertyMetadataOptions.AffectsParentMeasure)
				.Register(x => x.GlyphWidth, out GlyphWidthProperty, 24.0)
				.Register(x => x.GlyphHeight, out GlyphHeightProperty, 24.0)
				.Register(x => x.GlyphStretch, out GlyphStretchProperty, Stretch.Uniform)
				.RegisterReadOnly(x => x.IsMoreButtonVisible, out IsMoreButtonVisiblePropertyKey, out IsMoreButtonVisibleProperty)
				.RegisterReadOnly(x => x.IsMoreButtonSelected, out IsMoreButtonSelectedPropertyKey, out IsMoreButtonSelectedProperty)
				.RegisterReadOnly(x => x.IsFlyoutBackButtonVisible, out IsFlyoutBackButtonVisiblePropertyKey, out IsFlyoutBackButtonVisibleProperty)
				.Register(x => x.UseDefaultSubMenuImageColorizer, out UseDefaultSubMenuImageColorizerProperty)
				.Register(x => x.GlyphColor, out GlyphColorProperty, (Color?)null)
				.Register(x => x.AllowGlyphTheming, out AllowGlyphThemingProperty)
				.Register(x => x.FlyoutDisplayMode, out FlyoutDisplayModeProperty, HamburgerSubMenuFlyoutDisplayMode.Always,
					(d, oldValue, newValue) => d.OnFlyoutDisplayModeChanged(oldValue, newValue));
		}

		public HamburgerMenuItemPlacement Placement {
			get { return (HamburgerMenuItemPlacement)GetValue(PlacementProperty); }
			set { SetValue(PlacementProperty, value); }
		}
		public object ItemsSource {
			get { return GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}
		public DataTemplate ItemTemplate {
			get { return (DataTemplate)GetValue(ItemTemplateProperty); }
			set { SetValue(ItemTemplateProperty, value); }
		}
		public DataTemplateSelector ItemTemplateSelector {
			get { return (DataTemplateSelector)GetValue(ItemTemplateSelectorProperty); }
			set { SetValue(ItemTemplateSelectorProperty, value); }
		}
		public Style ItemStyle {
			get { return (Style)GetValue(ItemStyleProperty); }
			set { SetValue(ItemStyleProperty, value); }
		}
		public StyleSelector ItemStyleSelector {
			get { return (StyleSelector)GetValue(ItemStyleSelectorProperty); }
			set { SetValue(ItemStyleSelectorProperty, value); }
		}
		public string FlyoutHeader {
			get { return (string)GetValue(FlyoutHeaderProperty); }
			set { SetValue(FlyoutHeaderProperty, value); }
		}
		public DataTemplate FlyoutHeaderTemplate {
			get { return (DataTemplate)GetValue(FlyoutHeaderTemplateProperty); }
			set { SetValue(FlyoutHeaderTemplateProperty, value); }
		}
		public double FlyoutHeaderHeight {
			get { return (double)GetValue(FlyoutHeaderHeightProperty); }
			set { SetValue(FlyoutHeaderHeightProperty, value); }
		}
		public double FlyoutHeaderFontSize {
			get { return (double)GetValue(FlyoutHeaderFontSizeProperty); }
			set { SetValue(FlyoutHeaderFontSizeProperty, value); }
		}
		public double ActualFlyoutHeaderHeight {
			get { return (double)GetValue(ActualFlyoutHeaderHeightProperty); }
			protected set { SetValue(ActualFlyoutHeaderHeightPropertyKey, value); }
		}
		public Thickness FlyoutHeaderPadding {
			get { return (Thickness)GetValue(FlyoutHeaderPaddingProperty); }
			set { SetValue(FlyoutHeaderPaddingProperty, value); }
		}
		public double FlyoutPaneWidth {
			get { return (double)GetValue(FlyoutPaneWidthProperty); }
			set { SetValue(FlyoutPaneWidthProperty, value); }
		}
		public double FlyoutPaneMinWidth {
			get { return (double)GetValue(FlyoutPaneMinWidthProperty); }
			set { SetValue(FlyoutPaneMinWidthProperty, value); }
		}
		public double ActualFlyoutPaneMinWidth {
			get { return (double)GetValue(ActualFlyoutPaneMinWidthProperty); }
			protected set { SetValue(ActualFlyoutPaneMinWidthPropertyKey, value); }
		}
		public HamburgerSubMenuMoreButtonVisibility MoreButtonVisibilityMode {
			get { return (HamburgerSubMenuMoreButtonVisibility)GetValue(MoreButtonVisibilityModeProperty); }
			set { SetValue(MoreButtonVisibilityModeProperty, value); }
		}
		public bool IsStandaloneSelectionItemMode {
			get { return (bool)GetValue(IsStandaloneSelectionItemModeProperty); }
			set { SetValue(IsStandaloneSelectionItemModeProperty, value); }
		}
		public object SelectedItem {
			get { return GetValue(SelectedItemProperty); }
			set { SetValue(SelectedItemProperty, value); }
		}
		public HamburgerItemCompactModeVisibility CompactModeVisibility {
			get { return (HamburgerItemCompactModeVisibility)GetValue(CompactModeVisibilityProperty); }
			set { SetValue(CompactModeVisibilityProperty, value); }
		}
		public HamburgerSubMenuFlyoutDisplayMode FlyoutDisplayMode {
			get { return (HamburgerSubMenuFlyoutDisplayMode)GetValue(FlyoutDisplayModeProperty); }
			set { SetValue(FlyoutDisplayModeProperty, value); }
		}

		[TypeConverter(typeof(SvgImageSourceConverter))]
		public ImageSource Glyph {
			get { return (ImageSource)GetValue(GlyphProperty); }
			set { SetValue(GlyphProperty, value); }
		}
		public DataTemplate GlyphTemplate {
			get { return (DataTemplate)GetValue(GlyphTemplateProperty); }
			set { SetValue(GlyphTemplateProperty, value); }
		}
		public double GlyphWidth {
			get { return (double)GetValue(GlyphWidthProperty); }
			set { SetValue(GlyphWidthProperty, value); }
		}
		public double GlyphHeight {
			get { return (double)GetValue(GlyphHeightProperty); }
			set { SetValue(GlyphHeightProperty, value); }
		}
		public Stretch GlyphStretch {
			get { return (Stretch)GetValue(GlyphStretchProperty); }
			set { SetValue(GlyphStretchProperty, value); }
		}
		public bool IsMoreButtonVisible {
			get { return (bool)GetValue(IsMoreButtonVisibleProperty); }
			protected set { SetValue(IsMoreButtonVisiblePropertyKey, value); }
		}
		public bool IsMoreButtonSelected {
			get { return (bool)GetValue(IsMoreButtonSelectedProperty); }
			protected set { SetValue(IsMoreButtonSelectedPropertyKey, value); }
		}
		public bool IsFlyoutBackButtonVisible {
			get { return (bool)GetValue(IsFlyoutBackButtonVisibleProperty); }
			protected set { SetValue(IsFlyoutBackButtonVisiblePropertyKey, value); }
		}
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		public bool UseDefaultSubMenuImageColorizer {
			get { return (bool)GetValue(UseDefaultSubMenuImageColorizerProperty); }
			set { SetValue(UseDefaultSubMenuImageColorizerProperty, value); }
		}
		public bool AllowGlyphTheming {
			get { return (bool)GetValue(AllowGlyphThemingProperty); }
			set { SetValue(AllowGlyphThemingProperty, value); }
		}
		public Color? GlyphColor {
			get { return (Color?)GetValue(GlyphColorProperty); }
			set { SetValue(GlyphColorProperty, value); }
		}

		public TemplatedCollection<IHamburgerSubMenuItem> Items { get { return items; } }
		public ReadOnlyObservableCollection<HamburgerSubMenuPreviewNavigationButton> PreviewItems { get; }
		public ICommand HideFlyoutCommand { get; private set; }
		public HamburgerMenu Owner { get { return this.GetOwner(); } }
		protected internal HamburgerSubMenuButton Button { get; protected set; }
		protected internal HamburgerSubMenuFlyoutControl ItemFlyout { get; protected set; }
		protected internal HamburgerSubMenuPanel PreviewPanel { get; protected set; }
		protected internal HamburgerSubMenuMoreButton MoreButton { get; protected set; }
		protected internal HamburgerSubMenuPane FlyoutPane { get; protected set; }

		/// <summary>
		/// Selection is handled locally when the flag is set or when there is no owning menu to
		/// delegate to.
		/// </summary>
		protected bool ActualIsStandaloneSelectionItemMode { get { return IsStandaloneSelectionItemMode || null == Owner; } }
		protected ObservableCollection<HamburgerSubMenuPreviewNavigationButton> PreviewItemsCore { get; }
		/// <summary>
		/// True when SelectedItem is null or has a generated container; false while a selected data
		/// item has no container yet, which ValidateSelection later retries.
		/// </summary>
		protected internal bool IsSelectedContainerValid { get; private set; }
		/// <summary>
		/// The flyout may open only when attached to a menu whose menu is visible and when the
		/// display mode is Always.
		/// </summary>
		protected virtual bool CanShowFlyout { get { return Owner != null && Owner.ActualIsMenuVisible && FlyoutDisplayMode == HamburgerSubMenuFlyoutDisplayMode.Always; } }
		protected virtual bool IsOpen { get { return ItemFlyout != null && ItemFlyout.IsOpen; } }

		protected override AutomationPeer OnCreateAutomationPeer() {
			return new HamburgerSubMenuAutomationPeer(this);
		}

		protected virtual void OnPlacementChanged() {
			// The placement changes where this item sits among the owner's items, so its
			// collection index is recomputed.
			this.UpdateCollectionIndex();
		}

		protected virtual void OnItemsSourceChanged(object oldValue) {
			// The ItemsSource, template, template-selector and style handlers below each forward
			// the new value into the item collection, which applies it to generated containers.
			ISupportItemsSource supportItemsSource = Items;
			supportItemsSource.SetItemsSource(ItemsSource);
		}
		protected virtual void OnItemTemplateChanged() {
			ISupportItemTemplate supportItemTemplate = Items;
			supportItemTemplate.ItemTemplate = ItemTemplate;
		}
		protected virtual void OnItemTemplateSelectorChanged() {
			ISupportItemTemplate supportItemTemplate = Items;
			supportItemTemplate.ItemTemplateSelector = ItemTemplateSelector;
		}
		protected virtual void OnItemStyleChanged(Style oldValue) {
			Items.ItemStyle = ItemStyle;
		}
		protected virtual void OnItemStyleSelectorChanged(StyleSelector oldValue) {
			Items.ItemStyleSelector = ItemStyleSelector;
		}
		protected virtual void OnMoreButtonVisibilityModeChanged() {
			// More-button visibility depends on this mode, the flyout display mode and the preview
			// count, so it is recomputed whenever any of them changes.
			UpdateIsMoreButtonVisibile();
		}
		protected virtual void OnSubMenuHeaderHeightChanged() {
			UpdateActualHeaderHeight();
		}
		protected virtual void OnIsStandaloneSelectionItemModeChanged() {
			// Switching between local and owner-driven selection means SelectedItem must be
			// re-derived from the new source.
			SyncSelectedItem();
		}
		protected virtual void OnOwnerChanged(HamburgerMenu oldValue) {
			// A new owner may already hold a selection, so SelectedItem is re-synchronised against
			// it.
			SyncSelectedItem();
		}
		protected virtual void OnFlyoutDisplayModeChanged(HamburgerSubMenuFlyoutDisplayMode oldValue, HamburgerSubMenuFlyoutDisplayMode newValue) {
			// Outside the Always display mode the more button is never visible.
			UpdateIsMoreButtonVisibile();
		}

		/// <summary>
		/// OnOwnerChanged runs only when the owner really changes, so assigning the same menu again
		/// does not resynchronise selection.
		/// </summary>
		HamburgerMenu ISupportOwner<HamburgerMenu>.Owner { get { return Owner; } set { var oldValue = Owner; if (oldValue != value) { this.SetOwner(value); OnOwnerChanged(oldValue); } } }
		UIElement IVisualItem.Visual { get { return this; } }
		ISupportSelection SelectionOwner { get { return Owner; } }
		/// <summary>
		/// Only children that implement ISelectable take part in standalone selection.
		/// </summary>
		IEnumerable<ISelectable> ISupportStandaloneSelection.SelectableItems { get { return Items.OfType<ISelectable>(); } }
		readonly Locker selectionLocker = new Locker();
		/// <summary>
		/// Starts with no selection, so the selected container counts as valid; PreviewItems is a
		/// read-only view over PreviewItemsCore, which only this class changes.
		/// </summary>
		public HamburgerSubMenu() {
			IsSelectedContainerValid = true;
			items = CreateItemsCollection();
			PreviewItemsCore = new ObservableCollection<HamburgerSubMenuPreviewNavigationButton>();
			PreviewItems = new ReadOnlyObservableCollection<HamburgerSubMenuPreviewNavigationButton>(PreviewItemsCore);
			SizeChanged += OnSizeChanged;
			HideFlyoutCommand = new DelegateCommand(HideFlyout);
			// Every change to the child collection revalidates selection, because the selected
			// item's container may appear or vanish.
			Items.CollectionChanged += OnItemsChanged;
		}
		void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) {
			ValidateSelection();
		}
		void OnSizeChanged(object sender, SizeChangedEventArgs e) {
			// Resizing shifts the pane width used for the flyout offset and minimum width, so an
			// open flyout is repositioned.
			if(IsOpen)
				UpdateFlyoutSettings();
		}
		public override void OnApplyTemplate() {
			// Old parts are detached before the base call replaces the visual tree and new parts
			// are attached after it, so no handler or owner link is left on an outdated template.
			BeforeApplyTemplate();
			base.OnApplyTemplate();
			AfterApplyTemplate();
		}

		protected virtual void BeforeApplyTemplate() {
			// Clears the owner links and flyout handlers on parts from the previous template; on
			// the first application all parts are still null and nothing happens.
			MayBe.Do((ISupportOwner<HamburgerSubMenu>)Button, x => x.Owner = null);
			MayBe.Do((ISupportOwner<HamburgerSubMenu>)MoreButton, x => x.Owner = null);
			MayBe.Do(ItemFlyout, x => x.Opened -= OnFlyoutOpened);
			MayBe.Do(ItemFlyout, x => x.Closed -= OnFlyoutClosed);
		}

		protected virtual void AfterApplyTemplate() {
			Button = (HamburgerSubMenuButton)GetTemplateChild(PART_Button);
			ItemFlyout = (HamburgerSubMenuFlyoutControl)GetTemplateChild(PART_SubMenuFlyout);
			PreviewPanel = (HamburgerSubMenuPanel)GetTemplateChild(PART_PreviewPanel);
			FlyoutPane = (HamburgerSubMenuPane)GetTemplateChild(PART_FlyoutPane);
			// The pane's own template is applied at once so its content exists before the flyout
			// first opens or takes focus.
			MayBe.Do(FlyoutPane, x => x.ApplyTemplate());
			MoreButton = (HamburgerSubMenuMoreButton)GetTemplateChild(PART_MoreButton);
			MayBe.Do(ItemFlyout, x => x.Opened += OnFlyoutOpened);
			MayBe.Do(ItemFlyout, x => x.Closed += OnFlyoutClosed);
			MayBe.Do((ISupportOwner<HamburgerSubMenu>)Button, x =>x.Owner = this);
			MayBe.Do((ISupportOwner<HamburgerSubMenu>)MoreButton, x => x.Owner = this);
			// New parts can change both more-button states, so both are recomputed once the parts
			// are linked.
			UpdateIsMoreButtonVisibile();
			UpdateIsMoreButtonSelected();
		}
		/// <summary>
		/// Records whether the flyout was opened while the more button had keyboard focus, so focus
		/// can return to the same button when it closes.
		/// </summary>
		bool isInvokedViaMoreButton;
		void OnFlyoutOpened(object sender, EventArgs e) {
			isInvokedViaMoreButton = MoreButton != null && (MoreButton.IsKeyboardFocused || MoreButton.IsKeyboardFocusWithin);
			// Focus moves to the pane at Loaded priority, after the flyout content has been laid
			// out, because focusing earlier could target elements that are not ready.
			Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => {
				MayBe.Do(FlyoutPane, x => x.Focus());
			}));
		}
		void OnFlyoutClosed(object sender, EventArgs e) {
			if(FlyoutPane != null) {
				// Focus is restored only if it was still inside the pane; if the user had moved
				// focus elsewhere it is left where it is.
				if(FlyoutPane.IsKeyboardFocused || FlyoutPane.IsKeyboardFocusWithin) {
					if(isInvokedViaMoreButton && MoreButton != null)
						MoreButton.Focus();
					else
						MayBe.Do(Button, x => x.Focus());
				}
			}
		}

		protected virtual TemplatedCollectionWithOwner<IHamburgerSubMenuItem, HamburgerSubMenu> CreateItemsCollection() {
			// The factory passed to the collection builds a navigation button for a given object,
			// shows that object's type name as content and marks it for the preview strip.
			return new TemplatedCollectionWithOwner<IHamburgerSubMenuItem, HamburgerSubMenu>(this, o => new HamburgerSubMenuNavigationButton() { Content = o.GetType().Name, ShowInPreview = true });
		}
		protected virtual void UpdateActualHeaderHeight() {
			// An explicit height wins; NaN falls back to the HeaderHeight from the template
			// settings attached to this element, or stays NaN when there are none.
			if(!double.IsNaN(FlyoutHeaderHeight)) {
				ActualFlyoutHeaderHeight = FlyoutHeaderHeight;
				return;
			}
			var templateSettings = HamburgerMenu.GetTemplateSettings(this);
			ActualFlyoutHeaderHeight = MayBe.Return(templateSettings,
				x => x.HeaderHeight,
				() => double.NaN);
		}
		protected internal virtual void ShowFlyout() {
			// Does nothing when the flyout may not be shown; otherwise position and sizes are
			// refreshed before opening so the first frame is already correct.
			if(!CanShowFlyout)
				return;
			UpdateFlyoutSettings();
			ItemFlyout.IsOpen = true;
		}
		protected internal virtual void HideFlyout() {
			ItemFlyout.IsOpen = false;
		}
		protected virtual void UpdateFlyoutSettings() {
			// An open flyout whose conditions no longer hold, for example after the menu is
			// hidden, is closed instead of repositioned.
			if(IsOpen && !CanShowFlyout) {
				HideFlyout();
				return;
			}
			ItemFlyout.PlacementTarget = Owner;
			UpdateActualHeaderHeight();
			UpdateActualFlyoutPaneMinWidth();
			// Horizontal offset: compact menus push the flyout past the compact strip by
			// CompactWidth, inline menus push it past the full pane width, and every other state,
			// including no owner, places it at offset 0.
			if(Owner != null && Owner.IsCompact)
				ItemFlyout.HorizontalOffset = Owner.CompactWidth;
			else if(Owner != null && Owner.ViewState == HamburgerMenuViewState.Inline)
				ItemFlyout.HorizontalOffset = CalculateOwnerWidth();
			else
				ItemFlyout.HorizontalOffset = 0;
			// The back button shows only when the flyout covers the menu, that is when there is an
			// owner that is neither inline nor compact.
			IsFlyoutBackButtonVisible = Owner != null && Owner.ViewState != HamburgerMenuViewState.Inline && !Owner.IsCompact;
		}
		protected virtual double CalculateOwnerWidth() {
			// Uses the split view pane's actual width when the owner has a pane that is a
			// FrameworkElement; otherwise the sub-menu's own width stands in.
			if(Owner != null && Owner.SplitView != null) {
				var paneInstance = Owner.SplitView.Pane as FrameworkElement;
				if(paneInstance != null)
					return paneInstance.ActualWidth;
			}
			return ActualWidth;
		}
		protected virtual void UpdateActualFlyoutPaneMinWidth() {
			// In Full and Overlay states the flyout is at least as wide as the menu pane; a NaN
			// minimum counts as 0. Example: minimum 200 with a 320-wide pane gives 320, while
			// minimum 200 with a 150-wide pane gives 200.
			if(Owner != null && (Owner.ViewState == HamburgerMenuViewState.Full || Owner.ViewState == HamburgerMenuViewState.Overlay)) {
				ActualFlyoutPaneMinWidth = Math.Max(double.IsNaN(FlyoutPaneMinWidth) ? 0 : FlyoutPaneMinWidth, CalculateOwnerWidth());
				return;
			}
			// In other states, or with no owner, the configured minimum is used unchanged, NaN
			// included.
			ActualFlyoutPaneMinWidth = FlyoutPaneMinWidth;
		}
		protected void UpdateIsMoreButtonVisibile() {
			// With display mode Always, Visible shows the button and Auto shows it only when some
			// items are hidden from preview; every other combination hides it. Example: Auto with
			// 5 items and 3 preview entries shows the button, and with 5 of 5 it hides it.
			IsMoreButtonVisible = FlyoutDisplayMode == HamburgerSubMenuFlyoutDisplayMode.Always &&
				( MoreButtonVisibilityMode == HamburgerSubMenuMoreButtonVisibility.Visible ||
				  MoreButtonVisibilityMode == HamburgerSubMenuMoreButtonVisibility.Auto && !(PreviewItems.Count == Items.Count));
		}
		protected void UpdateIsMoreButtonSelected() {
			// The more button reads as selected when a selected child is absent from the preview
			// strip, so the selection stays visible even though its preview entry is not shown.
			IsMoreButtonSelected = Items.Any(x => !x.ShowInPreview && x is ISelectable && ((ISelectable)x).IsSelected);
		}

		protected virtual void OnSelectedItemChanged(object oldValue) {
			// The lock is held for the whole update so calls made by the owner or by containers
			// back into SetSelectedItem and UpdateSelectionCore are ignored instead of
			// re-entering.
			selectionLocker.Lock();
			// In delegated mode the new value is pushed to the owner first, keeping both
			// selections equal.
			if(!ActualIsStandaloneSelectionItemMode)
				MayBe.Do(SelectionOwner, x => x.SetSelectedItem(SelectedItem));
			// The previous item's container is deselected before the new one is selected, so at
			// most one container of this sub-menu stays selected through this path.
			MayBe.Do(Items.ContainerFromItem(oldValue) as ISelectable, x => x.IsSelected = false);
			UpdateSelectedItemCore();
			UpdateIsMoreButtonSelected();
			// Raised after the containers and the more-button state are updated, so handlers see a
			// consistent state.
			RaiseEvent(new HamburgerMenuSelectedItemChangedEventArgs(this, oldValue, SelectedItem));
			selectionLocker.Unlock();
		}
		protected void ValidateSelection() {
			// In delegated mode the owner validates its own selection first and its result becomes
			// this element's SelectedItem.
			if(Owner != null && !ActualIsStandaloneSelectionItemMode) {
				Owner.ValidateSelection();
				this.SetCurrentValue(SelectedItemProperty, SelectionOwner.SelectedItem);
			}
			// When the container was valid, the check is only repeated; if the container has
			// disappeared, the more-button state is refreshed. Example: removing the selected
			// child makes ContainerFromItem return null and marks the container invalid.
			if(IsSelectedContainerValid) {
				IsSelectedContainerValid = SelectedItem == null || Items.ContainerFromItem(SelectedItem) != null;
				if(!IsSelectedContainerValid)
					UpdateIsMoreButtonSelected();
				return;
			}
			// When the container was invalid, another lookup is tried; if the selected data item
			// now has a generated container, that container is marked selected and the more button
			// is refreshed.
			UpdateSelectedItemCore();
			if(IsSelectedContainerValid)
				UpdateIsMoreButtonSelected();
		}


		/// <summary>
		/// Marks the container of the current SelectedItem as selected and records whether such a
		/// container exists; a null SelectedItem counts as valid.
		/// </summary>
		void UpdateSelectedItemCore() {
			selectionLocker.Lock();
			var container = Items.ContainerFromItem(SelectedItem);
			IsSelectedContainerValid = SelectedItem == null || container != null;
			MayBe.Do(container as ISelectable, x => x.IsSelected = true);
			selectionLocker.Unlock();
		}

		void ISupportSelection.UpdateSelection(ISelectable item, bool? isSelected) {
			// In delegated mode the owner hears of the container's state change first, then local
			// selection follows and the more-button state is refreshed.
			if(!ActualIsStandaloneSelectionItemMode)
				SelectionOwner.UpdateSelection(item, isSelected);
			UpdateSelectionCore(item, isSelected);
			UpdateIsMoreButtonSelected();
		}
		void ISupportSelection.OnItemClick(ISelectable item) {
			// In delegated mode the owner handles clicks entirely; only standalone mode selects on
			// click locally.
			if(!ActualIsStandaloneSelectionItemMode) {
				SelectionOwner.OnItemClick(item);
				return;
			}
			ItemClickCore(item);
		}
		void ISupportSelection.OnItemDoubleClick(ISelectable item) { }
		void ISupportSelection.SetSelectedItem(object item) {
			// Ignored while this element is already updating selection, which breaks the
			// owner-to-submenu-to-owner loop.
			if(selectionLocker) return;
			SetCurrentValue(SelectedItemProperty, item);
		}
		protected virtual void UpdateSelectionCore(ISelectable item, bool? isSelected) {
			// Null items and calls made while the lock is held are ignored.
			if(item == null || selectionLocker) return;
			selectionLocker.Lock();
			// True maps the container back to its data item and selects it, false clears the
			// selection, and null with no current selection re-derives SelectedItem from container
			// state.
			if(isSelected.HasValue) {
				if(isSelected.Value) {
					var value = Items.ItemFromContainer(item as IHamburgerSubMenuItem);
					if(value != null)
						this.SetCurrentValue(SelectedItemProperty, value);
				} else {
					SetCurrentValue(SelectedItemProperty, null);
				}
			} else if(SelectedItem == null) {
				SyncSelectedItem();
			}
			selectionLocker.Unlock();
		}
		protected virtual void SyncSelectedItem() {
			if(ActualIsStandaloneSelectionItemMode) {
				// In local mode the first child whose container reports IsSelected defines
				// SelectedItem.
				var item = Items.FirstOrDefault(x => x is ISelectable && ((ISelectable)x).IsSelected);
				this.SetCurrentValue(SelectedItemProperty, Items.ItemFromContainer(item));
				return;
			}
			if(SelectionOwner != null) {
				// In delegated mode the owner's non-null selection wins; otherwise the first
				// selected local child is taken and pushed up to the owner so both agree.
				if(SelectionOwner.SelectedItem != null) {
					this.SetCurrentValue(SelectedItemProperty, SelectionOwner.SelectedItem);
					return;
				}
				var item = Items.FirstOrDefault(x => x is ISelectable && ((ISelectable)x).IsSelected);
				this.SetCurrentValue(SelectedItemProperty, Items.ItemFromContainer(item));
				SelectionOwner.SetSelectedItem(SelectedItem);
			}
		}
		protected virtual void ItemClickCore(ISelectable item) {
			// Items that are not ISelectableHamburgerMenuItem always select on click; already
			// selected items are left alone.
			var selectOnClick = MayBe.Return(item as ISelectableHamburgerMenuItem,
				x => x.SelectOnClick,
				() => true);
			if(item != null && !item.IsSelected && selectOnClick)
				UpdateSelectionCore(item, true);
		}
		internal bool CanProcessItemClick(object container) {
			// Without an owner every click may be processed; otherwise the owner decides.
			return MayBe.Return((IHamburgerMenu)Owner,
				x => x.CanProcessItemClick(container),
				() => true);
		}

		internal void OnItemShowInPreviewChanged(IHamburgerSubMenuItem item) {
			// Items that no longer belong to this sub-menu, or that stopped showing in preview,
			// are removed from the strip; others are inserted in collection order.
			if(item.Owner == this && item.ShowInPreview)
				InsertPreviewItem(item);
			else
				RemovePreviewItem(item);
		}
		protected internal virtual void RemovePreviewItem(IHamburgerSubMenuItem item) {
			// Finds the preview entry whose Owner is the given item; if none is found the remove
			// call is given null.
			PreviewItemsCore.Remove(PreviewItems.FirstOrDefault(x => x.Owner == item));
			UpdateIsMoreButtonVisibile();
			UpdateIsMoreButtonSelected();
		}
		protected virtual void InsertPreviewItem(IHamburgerSubMenuItem item) {
			// The insert index is the number of preview-shown items that come before this item in
			// Items. Example: A(shown), B(hidden), C(shown), then this item gives index 2.
			var index = Items.OfType<IHamburgerSubMenuItem>().Where(x => x.ShowInPreview).TakeWhile(x => x != item).Count();
			PreviewItemsCore.Insert(index, item.PreviewItem);
			UpdateIsMoreButtonVisibile();
			UpdateIsMoreButtonSelected();
		}

#region IHamburgerMenuFlyoutItem implementation
		void IHamburgerMenuFlyoutItem.ShowFlyout() {
			ShowFlyout();
		}
		void IHamburgerMenuFlyoutItem.HideFlyout() {
			HideFlyout();
		}
		void IHamburgerMenuFlyoutItem.UpdateFlyoutState() {
			UpdateFlyoutSettings();
		}
		bool IHamburgerMenuFlyoutItem.IsOpen { get { return IsOpen; } }
		bool IHamburgerMenuFlyoutItem.CanShowFlyout { get { return CanShowFlyout; } }

#endregion
		object ISupportStandaloneSelection.ItemFromContainer(object container) {
			return Items.ItemFromContainer(container as IHamburgerSubMenuItem);
		}
		object ISupportStandaloneSelection.ContainerFromItem(object item) {
			return Items.ContainerFromItem(item);
		}

		/// <summary>
		/// A direct routed event, raised only on this element and not bubbled, carrying the old and
		/// new selected items.
		/// </summary>
		public static readonly RoutedEvent SelectedItemChangedEvent = EventManager.RegisterRoutedEvent(
			"SelectedItemChanged", RoutingStrategy.Direct, typeof(EventHandler<HamburgerMenuSelectedItemChangedEventArgs>), typeof(HamburgerSubMenu));
		public event EventHandler<HamburgerMenuSelectedItemChangedEventArgs> SelectedItemChanged
		{
			add { AddHandler(SelectedItemChangedEvent, value); }
			remove { RemoveHandler(SelectedItemChangedEvent, value); }
		}
	}
}
