/*
 * Provides the WPF breadcrumb visuals: an item with a button and an arrow that opens a popup of
 * sub-items, a root variant that adds a second predefined list, the sub-item button shown inside
 * that popup, and the root data node. OnApplyTemplate looks up the template parts, binds the
 * item's read-only state properties to them and hooks the button's Click and the popup's Opened.
 * The first Opened looks up the sub-items list and binds it to SubItems. Pressing the arrow opens
 * the popup. Clicking a sub-item closes the popup and raises the bubbling ItemClick with the
 * clicked data item as its source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core.Native;

namespace DevExpress.Xpf.Controls.Internal {
	[TemplatePart(Name = PART_Button, Type = typeof(BreadcrumbButton))]
	[TemplatePart(Name = PART_Arrow, Type = typeof(BreadcrumbArrowControl))]
	[TemplatePart(Name = PART_Popup, Type = typeof(PopupControlContainer))]
	[TemplatePart(Name = PART_SubItemsContainer, Type = typeof(BreadcrumbSubItemsControl))]
	public class BreadcrumbItem : Control, IBreadcrumbItem {
		#region Dependency Properties
		public static readonly DependencyProperty ArrowGlyphTransformProperty;
		public static readonly DependencyProperty ButtonContentTemplateProperty;
		public static readonly DependencyProperty ButtonContentTemplateSelectorProperty;
		public static readonly DependencyProperty SubItemsProperty;
		[IgnoreDependencyPropertiesConsistencyChecker]
		public static readonly DependencyProperty IsArrowMouseOverProperty;
		[IgnoreDependencyPropertiesConsistencyChecker]
		public static readonly DependencyProperty IsArrowPressedProperty;
		[IgnoreDependencyPropertiesConsistencyChecker]
		public static readonly DependencyProperty IsButtonMouseOverProperty;
		[IgnoreDependencyPropertiesConsistencyChecker]
		public static readonly DependencyProperty IsButtonPressedProperty;
		[IgnoreDependencyPropertiesConsistencyChecker]
		public static readonly DependencyProperty IsPopupOpenProperty;
		public static readonly DependencyProperty ShowArrowProperty;
		public static readonly DependencyProperty SubItemTemplateProperty;
		public static readonly DependencyProperty SubItemTemplateSelectorProperty;
		public static readonly DependencyProperty PopupHeightProperty;
		public static readonly DependencyProperty PopupMinHeightProperty;
		public static readonly DependencyProperty PopupMaxHeightProperty;
		public static readonly DependencyProperty PopupWidthProperty;
		public static readonly DependencyProperty PopupMinWidthProperty;
		public static readonly DependencyProperty PopupMaxWidthProperty;
		public static readonly RoutedEvent ItemClickEvent;
		static BreadcrumbItem() {
			// IsPopupOpen and IsArrowPressed get change callbacks that drive the popup logic.
			// Popup sizes default to NaN for auto, with a minimum of 0 and a maximum of infinity.
			// Focusable and IsTabStop are false, so the item itself never takes keyboard focus.
			DependencyPropertyRegistrator<BreadcrumbItem>.New()
				.OverrideDefaultStyleKey()
				.Register((d) => d.IsPopupOpen, out IsPopupOpenProperty, false, (d, e) => d.OnIsPopupOpenChanged(e))
				.Register((d) => d.IsArrowPressed, out IsArrowPressedProperty, false, (d) => d.OnIsArrowPressedChanged())
				.Register((d) => d.IsArrowMouseOver, out IsArrowMouseOverProperty, false)
				.Register((d) => d.IsButtonPressed, out IsButtonPressedProperty, false)
				.Register((d) => d.IsButtonMouseOver, out IsButtonMouseOverProperty, false)
				.Register((d) => d.ShowArrow, out ShowArrowProperty, false)
				.Register((d) => d.SubItems, out SubItemsProperty, null)
				.Register((d) => d.ButtonContentTemplate, out ButtonContentTemplateProperty, default(DataTemplate))
				.Register((d) => d.ButtonContentTemplateSelector, out ButtonContentTemplateSelectorProperty, default(DataTemplateSelector))
				.Register((d) => d.ArrowGlyphTransform, out ArrowGlyphTransformProperty, default(RotateTransform))
				.Register((d) => d.SubItemTemplate, out SubItemTemplateProperty, default(DataTemplate))
				.Register((d) => d.SubItemTemplateSelector, out SubItemTemplateSelectorProperty, default(DataTemplateSelector))
				.Register((d) => d.PopupHeight, out PopupHeightProperty, double.NaN)
				.Register((d) => d.PopupMinHeight, out PopupMinHeightProperty, 0d)
				.Register((d) => d.PopupMaxHeight, out PopupMaxHeightProperty, double.PositiveInfinity)
				.Register((d) => d.PopupWidth, out PopupWidthProperty, double.NaN)
				.Register((d) => d.PopupMinWidth, out PopupMinWidthProperty, 0d)
				.Register((d) => d.PopupMaxWidth, out PopupMaxWidthProperty, double.PositiveInfinity)
				.OverrideMetadata(FocusableProperty, false)
				.OverrideMetadata(IsTabStopProperty, false);
			// ItemClick bubbles with a plain EventHandler signature. Its source is this item when
			// the main button is clicked, or the sub-item's data object when a popup entry is
			// clicked (see OnSubItemClick).
			ItemClickEvent = EventManager.RegisterRoutedEvent("ItemClick", RoutingStrategy.Bubble, typeof(EventHandler), typeof(BreadcrumbControl));
		}
		public event EventHandler ItemClick { add { AddHandler(ItemClickEvent, value); } remove { RemoveHandler(ItemClickEvent, value); } }
		/// <summary>
		/// Plain CLR event, raised from OnIsPopupOpenChanged with the original change arguments.
		/// </summary>
		public event DependencyPropertyChangedEventHandler IsPopupOpenChanged;
		public RotateTransform ArrowGlyphTransform {
			get { return (RotateTransform)GetValue(ArrowGlyphTransformProperty); }
			set { SetValue(ArrowGlyphTransformProperty, value); }
		}
		public DataTemplate ButtonContentTemplate {
			get { return (DataTemplate)GetValue(ButtonContentTemplateProperty); }
			set { SetValue(ButtonContentTemplateProperty, value); }
		}
		public DataTemplateSelector ButtonContentTemplateSelector {
			get { return (DataTemplateSelector)GetValue(ButtonContentTemplateSelectorProperty); }
			set { SetValue(ButtonContentTemplateSelectorProperty, value); }
		}
		public IEnumerable<object> SubItems {
			get { return (IEnumerable<object>)GetValue(SubItemsProperty); }
			set { SetValue(SubItemsProperty, value); }
		}
		public bool ShowArrow {
			get { return (bool)GetValue(ShowArrowProperty); }
			set { SetValue(ShowArrowProperty, value); }
		}
		/// <summary>
		/// The four pressed and mouse-over flags and IsPopupOpen have private setters. Their values
		/// come from the one-way bindings to template parts set in OnApplyTemplate, so they stay
		/// false when a part is missing.
		/// </summary>
		public bool IsArrowPressed {
			get { return (bool)GetValue(IsArrowPressedProperty); }
			private set { SetValue(IsArrowPressedProperty, value); }
		}
		public bool IsArrowMouseOver {
			get { return (bool)GetValue(IsArrowMouseOverProperty); }
			private set { SetValue(IsArrowMouseOverProperty, value); }
		}
		public bool IsButtonMouseOver {
			get { return (bool)GetValue(IsButtonMouseOverProperty); }
			private set { SetValue(IsButtonMouseOverProperty, value); }
		}
		public bool IsButtonPressed {
			get { return (bool)GetValue(IsButtonPressedProperty); }
			private set { SetValue(IsButtonPressedProperty, value); }
		}
		public bool IsPopupOpen {
			get { return (bool)GetValue(IsPopupOpenProperty); }
			private set { SetValue(IsPopupOpenProperty, value); }
		}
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
		#endregion
		const string
			PART_Arrow = "PART_Arrow",
			PART_Button = "PART_Button",
			PART_Popup = "PART_Popup",
			PART_SubItemsContainer = "PART_SubItemsContainer";
		/// <summary>
		/// Set when the popup closes while the left button is down over the arrow. The next arrow
		/// press consumes it, so the click that dismissed the popup does not immediately reopen it.
		/// </summary>
		bool PopupClosedOnArrowClick { get; set; }
		BreadcrumbArrowControl PartArrow { get; set; }
		BreadcrumbButton PartButton { get; set; }
		BreadcrumbSubItemsControl PartSubItemsContainer { get; set; }
		PopupControlContainer PartPopup { get; set; }
		#region IBreadcrumbItem
		/// <summary>
		/// Null when DataContext is not a BreadcrumbNode.
		/// </summary>
		BreadcrumbNode IBreadcrumbItem.BreadcrumbNode { get { return DataContext as BreadcrumbNode; } }
		#endregion
		public override void OnApplyTemplate() {
			// Detaches handlers from the parts of the previous template before they are replaced,
			// so re-templating neither leaks handlers nor subscribes twice.
			UnsubscribeEvents();
			base.OnApplyTemplate();
			// Each part is optional. A missing arrow, popup or button leaves the matching state
			// properties unbound at their defaults.
			if((PartArrow = GetTemplateChild(PART_Arrow) as BreadcrumbArrowControl) != null) {
				this.SetBinding(IsArrowPressedProperty, new Binding(path: "IsPressed") { Source = PartArrow });
				this.SetBinding(IsArrowMouseOverProperty, new Binding(path: "IsMouseOver") { Source = PartArrow });
			}
			if((PartPopup = GetTemplateChild(PART_Popup) as PopupControlContainer) != null) {
				this.SetBinding(IsPopupOpenProperty, new Binding(path: "IsOpen") { Source = PartPopup });
			}
			if((PartButton = GetTemplateChild(PART_Button) as BreadcrumbButton) != null) {
				this.SetBinding(IsButtonPressedProperty, new Binding(path: "IsPressed") { Source = PartButton });
				this.SetBinding(IsButtonMouseOverProperty, new Binding(path: "IsMouseOver") { Source = PartButton });
			}
			SubscribeEvents();
		}
		void SubscribeEvents() {
			// Do skips a part that is null, so a template without a button or popup is tolerated.
			PartButton.Do(x => x.Click += OnButtonClick);
			PartPopup.Do(x => x.Opened += OnPartPopupOpened);
		}
		void UnsubscribeEvents() {
			PartButton.Do(x => x.Click -= OnButtonClick);
			PartPopup.Do(x => x.Opened -= OnPartPopupOpened);
		}
		void OnButtonClick(object sender, RoutedEventArgs e) {
			RaiseEvent(new RoutedEventArgs(ItemClickEvent, this));
		}
		void OnPartPopupOpened(object sender, EventArgs e) {
			// Detaching here makes the sub-items lookup run once per template, on the first open.
			// A later OnApplyTemplate subscribes again, so the lookup repeats for the new popup.
			PartPopup.Opened -= OnPartPopupOpened;
			OnPopupInitialized();
		}
		/// <summary>
		/// Looking up the list is deferred until the popup has opened. Derived classes extend this
		/// to bind further lists; BreadcrumbRootItem calls base first.
		/// </summary>
		protected virtual void OnPopupInitialized() {
			// Releases any previously found list's ItemsSource binding and click handler, so a
			// list from an earlier template stops feeding this item.
			PartSubItemsContainer.Do(x => {
				BindingOperations.ClearAllBindings(x);
				x.ItemClick -= OnSubItemClick;
			});
			PartSubItemsContainer = GetTemplateChild(PART_SubItemsContainer) as BreadcrumbSubItemsControl;
			PartSubItemsContainer.Do(x => {
				x.ItemClick += OnSubItemClick;
				// Binding to SubItems, rather than copying it, lets later SubItems changes reach
				// the popup list.
				x.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(path: nameof(SubItems)) { Source = this });
			});
		}
		void OnIsArrowPressedChanged() {
			// Only the press edge matters; the release, with IsArrowPressed false, is ignored.
			if(!IsArrowPressed)
				return;
			// Trace: the popup is open and the user presses the arrow. The popup closes first,
			// OnIsPopupOpenChanged sets the flag, and then IsArrowPressed turns true. The flag is
			// cleared here and the popup stays closed.
			if(PopupClosedOnArrowClick) {
				PopupClosedOnArrowClick = false;
				return;
			}
			// OpenPopup still checks AllowOpenPopup, so an arrow press with no sub-items opens
			// nothing.
			if(!PartPopup.IsOpen)
				OpenPopup();
		}
		void OnIsPopupOpenChanged(DependencyPropertyChangedEventArgs e) {
			// Recomputed on every change. An open always resets it to false, and only a close
			// while the left button is held with the pointer over the arrow sets it to true.
			PopupClosedOnArrowClick = !IsPopupOpen && Mouse.LeftButton == MouseButtonState.Pressed && PartArrow.IsMouseOver;
			if(IsPopupOpenChanged != null)
				IsPopupOpenChanged(this, e);
		}
		/// <summary>
		/// Protected so BreadcrumbRootItem can attach it to its predefined list as well. The popup
		/// is closed before the event is raised, so handlers see it already shut.
		/// </summary>
		protected void OnSubItemClick(object sender, ItemClickEventArgs args) {
			ClosePopup();
			// The source is args.Item, the clicked data object, not this control.
			RaiseEvent(new RoutedEventArgs(ItemClickEvent, args.Item));
		}
		public void OpenPopup() {
			if(AllowOpenPopup())
				SetPopupIsOpen(true);
		}
		protected virtual bool AllowOpenPopup() {
			// Null or empty SubItems keeps the popup closed. For example, an empty list gives
			// Any() == false, so SetPopupIsOpen is never called.
			return SubItems != null && SubItems.Cast<object>().Any();
		}
		public void ClosePopup() {
			SetPopupIsOpen(false);
		}
		void SetPopupIsOpen(bool isOpen) {
			// Does nothing without a popup part. Otherwise the IsOpen change flows back through
			// the binding into IsPopupOpen and then OnIsPopupOpenChanged.
			PartPopup.Do(x => x.IsOpen = isOpen);
		}
	}
}

namespace DevExpress.Xpf.Controls.Internal {
	/// <summary>
	/// Root variant: the arrow is shown by default, the popup may open even with no items, and a
	/// second list of PredefinedSubItems is shown under a separator.
	/// </summary>
	[TemplatePart(Name = PART_Arrow, Type = typeof(BreadcrumbArrowControl))]
	[TemplatePart(Name = PART_Popup, Type = typeof(DevExpress.Xpf.Bars.PopupControlContainer))]
	[TemplatePart(Name = PART_SubItemsContainer, Type = typeof(BreadcrumbSubItemsControl))]
	[TemplatePart(Name = PART_SubItemsSeparator, Type = typeof(Separator))]
	[TemplatePart(Name = PART_PredefinedSubItemsContainer, Type = typeof(BreadcrumbSubItemsControl))]
	public class BreadcrumbRootItem : BreadcrumbItem {
		#region Dependency Properties
		public static readonly DependencyProperty ShowPredefinedSubItemsProperty;
		public static readonly DependencyProperty PredefinedSubItemsProperty;
		static BreadcrumbRootItem() {
			// The override of SubItems adds a change callback, so the separator follows changes to
			// either list and to the show flag.
			DependencyPropertyRegistrator<BreadcrumbRootItem>.New()
				.OverrideDefaultStyleKey()
				.OverrideMetadata(ShowArrowProperty, true)
				.OverrideMetadata(SubItemsProperty, null, d => d.OnSubItemsChanged())
				.Register((d) => d.ShowPredefinedSubItems, out ShowPredefinedSubItemsProperty, false, d => d.OnShowPredefinedSubItemsChanged())
				.Register((d) => d.PredefinedSubItems, out PredefinedSubItemsProperty, null, d => d.OnPredefinedSubItemsChanged());
		}
		public bool ShowPredefinedSubItems {
			get { return (bool)GetValue(ShowPredefinedSubItemsProperty); }
			set { SetValue(ShowPredefinedSubItemsProperty, value); }
		}
		public IEnumerable<object> PredefinedSubItems {
			get { return (IEnumerable<object>)GetValue(PredefinedSubItemsProperty); }
			set { SetValue(PredefinedSubItemsProperty, value); }
		}
		#endregion
		const string
			PART_Arrow = "PART_Arrow",
			PART_Popup = "PART_Popup",
			PART_SubItemsContainer = "PART_SubItemsContainer",
			PART_SubItemsSeparator = "PART_SubItemsSeparator",
			PART_PredefinedSubItemsContainer = "PART_PredefinedSubItemsContainer";
		void OnSubItemsChanged() {
			UpdateSeparatorVisibility();
		}
		void OnShowPredefinedSubItemsChanged() {
			UpdateSeparatorVisibility();
		}
		void OnPredefinedSubItemsChanged() {
			UpdateSeparatorVisibility();
		}
		/// <summary>
		/// The separator is visible only when ShowPredefinedSubItems is true and neither collection
		/// is empty by IsEmptyCollection. For example, three SubItems with an empty
		/// PredefinedSubItems collapses it. Before the popup first opens the separator is not yet
		/// found, so updates are skipped until OnPopupInitialized applies one.
		/// </summary>
		void UpdateSeparatorVisibility() {
			if(PartSubItemsSeparator != null)
				PartSubItemsSeparator.Visibility = ShowPredefinedSubItems && !BreadcrumbDataController.IsEmptyCollection(SubItems) && !BreadcrumbDataController.IsEmptyCollection(PredefinedSubItems) ? Visibility.Visible : Visibility.Collapsed;
		}
		BreadcrumbSubItemsControl PartPredefinedSubItemsControl { get; set; }
		Separator PartSubItemsSeparator { get; set; }
		/// <summary>
		/// Returns true even when both lists are empty, unlike the base check on SubItems.
		/// </summary>
		protected override bool AllowOpenPopup() {
			return true;
		}
		/// <summary>
		/// Repeats the base pattern for the predefined list, using the shared OnSubItemClick, so
		/// clicks from either list close the popup and raise ItemClick. It then finds the separator
		/// and sets its visibility once.
		/// </summary>
		protected override void OnPopupInitialized() {
			base.OnPopupInitialized();
			PartPredefinedSubItemsControl.Do(x => {
				BindingOperations.ClearAllBindings(x);
				x.ItemClick -= OnSubItemClick;
			});
			PartPredefinedSubItemsControl = GetTemplateChild(PART_PredefinedSubItemsContainer) as BreadcrumbSubItemsControl;
			PartPredefinedSubItemsControl.Do(x => {
				x.ItemClick += OnSubItemClick;
				x.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(path: nameof(PredefinedSubItems)) { Source = this });
			});
			PartSubItemsSeparator = GetTemplateChild(PART_SubItemsSeparator) as Separator;
			UpdateSeparatorVisibility();
		}
	}
}

namespace DevExpress.Xpf.Controls.Internal {
	/// <summary>
	/// Entry shown inside a sub-items list. It does not raise events itself; a button click is
	/// handed to the list that generated it.
	/// </summary>
	[TemplatePart(Name = PART_Button, Type = typeof(BreadcrumbButton))]
	public class BreadcrumbSubItem : Control, IBreadcrumbItem {
		#region Dependency Properties
		public static readonly DependencyProperty ButtonContentTemplateProperty;
		public static readonly DependencyProperty ButtonContentTemplateSelectorProperty;
		static BreadcrumbSubItem() {
			DependencyPropertyRegistrator<BreadcrumbSubItem>.New()
				.OverrideDefaultStyleKey()
				.Register((d) => d.ButtonContentTemplate, out ButtonContentTemplateProperty, default(DataTemplate))
				.Register((d) => d.ButtonContentTemplateSelector, out ButtonContentTemplateSelectorProperty, default(DataTemplateSelector));
		}
		public DataTemplate ButtonContentTemplate {
			get { return (DataTemplate)GetValue(ButtonContentTemplateProperty); }
			set { SetValue(ButtonContentTemplateProperty, value); }
		}
		public DataTemplateSelector ButtonContentTemplateSelector {
			get { return (DataTemplateSelector)GetValue(ButtonContentTemplateSelectorProperty); }
			set { SetValue(ButtonContentTemplateSelectorProperty, value); }
		}
		#endregion
		const string
			PART_Button = "PART_Button";
		protected BreadcrumbButton PartButton { get; set; }
		BreadcrumbSubItemsControl BreadcrumbItemsControl {
			// ItemsControlFromItemContainer returns the ItemsControl that generated this element
			// as a container, or null when there is none. The explicit cast requires that owner to
			// be a BreadcrumbSubItemsControl.
			get { return (BreadcrumbSubItemsControl)ItemsControl.ItemsControlFromItemContainer(this); }
		}
		#region IBreadcrumbItem
		BreadcrumbNode IBreadcrumbItem.BreadcrumbNode { get { return DataContext as BreadcrumbNode; } }
		#endregion
		public override void OnApplyTemplate() {
			UnsubscribeEvents();
			base.OnApplyTemplate();
			PartButton = GetTemplateChild(PART_Button) as BreadcrumbButton;
			SubscribeEvents();
		}
		void SubscribeEvents() {
			PartButton.Do(x => x.Click += OnButtonClick);
		}
		void UnsubscribeEvents() {
			PartButton.Do(x => x.Click -= OnButtonClick);
		}
		void OnButtonClick(object sender, RoutedEventArgs e) {
			// Passes this container to the owning list. Nothing happens if the item is not hosted
			// as a generated container.
			BreadcrumbItemsControl.Do(x => x.NotifyItemClick(this));
		}
	}
}

namespace DevExpress.Xpf.Controls.Internal {
	/// <summary>
	/// Top node with no parent and no data object. It shows the controller's EmptySelectionText and
	/// no image, and its children are the data provider's roots.
	/// </summary>
	public class BreadcrumbRootNode : BreadcrumbNode {
		internal BreadcrumbRootNode(BreadcrumbDataController controller) : base(null, null, controller) {
		}
		protected override ImageSource InitializeImage() {
			return null;
		}
		protected override string InitializeText() {
			return Controller.EmptySelectionText;
		}
		protected override bool InitializeHasChildNodes() {
			// True as soon as the provider has at least one root.
			return Controller.DataProvider.Roots.Any();
		}
		protected override BreadcrumbNodesCollection InitializeChildNodes() {
			// The roots are passed as a delegate rather than a snapshot. Each root becomes a node
			// through CreateNode with a null first argument, matching the null parent given to
			// this node's base constructor.
			return new BreadcrumbNodesCollection(this, () => Controller.DataProvider.Roots, (child) => Controller.CreateNode(null, child));
		}
	}
}
