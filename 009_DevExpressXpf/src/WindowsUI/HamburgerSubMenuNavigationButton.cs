/*
 * Implements a hamburger sub-menu item that also appears as a separate preview button, created
 * lazily and kept in step with this item through bindings. The preview item's content and
 * templates come from multi-bindings that pair each Preview* property with its regular
 * counterpart. Clicks from either button pass the owning sub-menu's CanProcessItemClick check
 * once, then run the base click. Changes to ShowInPreview or to the owner notify the sub-menu, and
 * the read-only IsPreviewMarkVisible is recomputed from two flags. PreviewItemClickEventArgs lets
 * PreviewItemClick handlers cancel the click by setting Handled.
 */
namespace DevExpress.Xpf.WindowsUI {
	using DevExpress.Mvvm.Native;
	using DevExpress.Xpf.WindowsUI.Automation;
	using DevExpress.Xpf.WindowsUI.Base;
	using DevExpress.Xpf.WindowsUI.Internal;
	using System;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Automation.Peers;
	using System.Windows.Controls;
	using System.Windows.Data;
	public class HamburgerSubMenuNavigationButton : HamburgerMenuNavigationButton<HamburgerSubMenu>, IHamburgerSubMenuItem {
		public static readonly DependencyProperty ShowPreviewMarkProperty;
		public static readonly DependencyProperty ShowInPreviewProperty;
		public static readonly DependencyProperty PreviewContentProperty;
		public static readonly DependencyProperty PreviewContentTemplateProperty;
		public static readonly DependencyProperty PreviewMarkTemplateProperty;
		public static readonly DependencyProperty PreviewRightContentProperty;
		public static readonly DependencyProperty PreviewRightContentTemplateProperty;
		/// <summary>
		/// Read-only; the only writer is UpdateIsPreviewMarkVisible.
		/// </summary>
		public static readonly DependencyProperty IsPreviewMarkVisibleProperty;
		private static readonly DependencyPropertyKey IsPreviewMarkVisiblePropertyKey;
		public static readonly DependencyProperty CollapseFlyoutOnClickProperty;
		public static readonly DependencyProperty PreviewItemStyleProperty;
		/// <summary>
		/// Null until PreviewItem is first read; InitializePreviewItem creates it once and reuses
		/// it after that.
		/// </summary>
		private HamburgerSubMenuPreviewNavigationButton previewItem;
		/// <summary>
		/// Set only while OnPreviewItemClick calls OnClick, because the click has already passed
		/// the owner's check by then.
		/// </summary>
		private bool skipClickCheck;
		/// <summary>
		/// Shared by every instance and created on first use in SetBindingWithAltValueToProperty.
		/// </summary>
		private static AltSourcePropertyConverter altSourceConverter;
		/// <summary>
		/// ShowInPreview defaults to false and ShowPreviewMark to true, so IsPreviewMarkVisible
		/// starts false, which matches its registered default.
		/// </summary>
		static HamburgerSubMenuNavigationButton() {
			DevExpress.Mvvm.UI.Native.DependencyPropertyRegistrator<HamburgerSubMenuNavigationButton>.New()
				.OverrideDefaultStyleKey()
				.Register(x => x.ShowInPreview, out ShowInPreviewProperty, false, (d, o) => d.OnShowInPreviewChanged())
				.Register(x => x.PreviewContent, out PreviewContentProperty)
				.Register(x => x.PreviewContentTemplate, out PreviewContentTemplateProperty)
				.Register(x => x.ShowPreviewMark, out ShowPreviewMarkProperty, true, (d, o) => d.OnShowPreviewMarkChanged())
				.Register(x => x.PreviewMarkTemplate, out PreviewMarkTemplateProperty)
				.Register(x => x.PreviewRightContent, out PreviewRightContentProperty)
				.Register(x => x.PreviewRightContentTemplate, out PreviewRightContentTemplateProperty)
				.RegisterReadOnly(x => x.IsPreviewMarkVisible, out IsPreviewMarkVisiblePropertyKey, out IsPreviewMarkVisibleProperty, false)
				.Register(x => x.CollapseFlyoutOnClick, out CollapseFlyoutOnClickProperty, true)
				.Register(x => x.PreviewItemStyle, out PreviewItemStyleProperty, null, (d, e) => d.OnPreviewItemStyleChanged());
		}
		#region P:BoolProperty
		public bool ShowInPreview {
			get { return (bool)GetValue(ShowInPreviewProperty); }
			set { SetValue(ShowInPreviewProperty, value); }
		}
		#endregion
		#region P:PreviewContent/Template
		[Category("Appearance")]
		public object PreviewContent {
			get { return GetValue(PreviewContentProperty); }
			set { SetValue(PreviewContentProperty, value); }
		}
		[Category("Appearance")]
		public DataTemplate PreviewContentTemplate {
			get { return (DataTemplate)GetValue(PreviewContentTemplateProperty); }
			set { SetValue(PreviewContentTemplateProperty, value); }
		}
		#endregion
		#region P:ShowPreviewMark
		public bool ShowPreviewMark {
			get { return (bool)GetValue(ShowPreviewMarkProperty); }
			set { SetValue(ShowPreviewMarkProperty, value); }
		}
		#endregion
		#region P:PreviewMarkTemplate
		[Category("Appearance")]
		public DataTemplate PreviewMarkTemplate {
			get { return (DataTemplate)GetValue(PreviewMarkTemplateProperty); }
			set { SetValue(PreviewMarkTemplateProperty, value); }
		}
		#endregion
		#region P:PreviewRightContent/Template
		[Category("Appearance")]
		public object PreviewRightContent {
			get { return GetValue(PreviewRightContentProperty); }
			set { SetValue(PreviewRightContentProperty, value); }
		}
		[Category("Appearance")]
		public DataTemplate PreviewRightContentTemplate {
			get { return (DataTemplate)GetValue(PreviewRightContentTemplateProperty); }
			set { SetValue(PreviewRightContentTemplateProperty, value); }
		}
		#endregion
		#region P:ReadOnly
		public bool IsPreviewMarkVisible {
			get { return (bool)GetValue(IsPreviewMarkVisibleProperty); }
			private set { SetValue(IsPreviewMarkVisiblePropertyKey, value); }
		}
		#endregion
		#region P:BehaviorProperty
		public bool CollapseFlyoutOnClick {
			get { return (bool)GetValue(CollapseFlyoutOnClickProperty); }
			set { SetValue(CollapseFlyoutOnClickProperty, value); }
		}
		#endregion
		#region P:PreviewItemStyle
		public Style PreviewItemStyle {
			get { return (Style)GetValue(PreviewItemStyleProperty); }
			set { SetValue(PreviewItemStyleProperty, value); }
		}
		/// <summary>
		/// Reading this creates the preview item if needed, so even a check like reading the
		/// interface property builds and binds it.
		/// </summary>
		protected HamburgerSubMenuPreviewNavigationButton PreviewItem {
			get {
				InitializePreviewItem();
				return previewItem;
			}
		}
		HamburgerSubMenuPreviewNavigationButton IHamburgerSubMenuItem.PreviewItem { get { return PreviewItem; } }
		#endregion
		#region E:PreviewItemClick
		public event EventHandler<PreviewItemClickEventArgs> PreviewItemClick;
		#endregion
		/// <summary>
		/// Style is applied before the bindings are set up, and OnPreviewItemStyleChanged keeps it
		/// current after that. InitializePreviewItemOverride runs last, so subclasses can rely on
		/// Owner and every binding already being in place.
		/// </summary>
		private void InitializePreviewItem() {
			if(previewItem != null)
				return;
			previewItem = CreatePreviewItem();
			if(PreviewItemStyle != null)
				previewItem.Style = PreviewItemStyle;
			((Internal.ISupportOwner<HamburgerSubMenuNavigationButton>)previewItem).Owner = this;
			this.Forward(previewItem, HamburgerSubMenuPreviewNavigationButton.IsSelectedProperty, "IsSelected");
			this.Forward(previewItem, IsEnabledProperty, "IsEnabled");
			this.Forward(previewItem, VisibilityProperty, "Visibility");
			this.Forward(previewItem, DataContextProperty, "DataContext");
			// Each preview property is bound to the pair (Preview* value, regular value) of this
			// button, for example PreviewContent together with Content.
			SetBindingWithAltValueToProperty(previewItem, HamburgerSubMenuPreviewNavigationButton.ContentProperty, this, PreviewContentProperty, ContentProperty);
			SetBindingWithAltValueToProperty(previewItem, HamburgerSubMenuPreviewNavigationButton.ContentTemplateProperty, this, PreviewContentTemplateProperty, ContentTemplateProperty);
			SetBindingWithAltValueToProperty(previewItem, HamburgerSubMenuPreviewNavigationButton.RightContentProperty, this, PreviewRightContentProperty, RightContentProperty);
			SetBindingWithAltValueToProperty(previewItem, HamburgerSubMenuPreviewNavigationButton.RightContentTemplateProperty, this, PreviewRightContentTemplateProperty, RightContentTemplateProperty);
			InitializePreviewItemOverride();
		}
		protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer() {
			return new HamburgerMenuSelectableButtonAutomationPeer<HamburgerSubMenuNavigationButton>(this);
		}
		/// <summary>
		/// Before the preview item exists this does nothing, because InitializePreviewItem reads
		/// the current style when it creates the item. A null style clears the local value instead
		/// of setting null, so the default style applies again.
		/// </summary>
		protected virtual void OnPreviewItemStyleChanged() {
			if(previewItem == null)
				return;
			if(PreviewItemStyle == null) {
				previewItem.ClearValue(FrameworkElement.StyleProperty);
				return;
			}
			previewItem.Style = PreviewItemStyle;
		}
		protected virtual void InitializePreviewItemOverride() { }
		/// <summary>
		/// Subclasses can override this to supply a derived preview button; InitializePreviewItem
		/// still sets its owner and bindings.
		/// </summary>
		protected virtual HamburgerSubMenuPreviewNavigationButton CreatePreviewItem() { return new HamburgerSubMenuPreviewNavigationButton(); }
		protected override void OnClick() {
			// With no owner, Return falls back to true, so the click goes ahead.
			if(!skipClickCheck && !Owner.Return(x => x.CanProcessItemClick(this), () => true))
				return;
			base.OnClick();
		}
		protected override void OnClickCore() {
			// CheckNavigationTargetOnSelectionChanged on the sub-menu's own owner is true only
			// while the base click runs, and it is reset right after.
			Owner.With(x => x.Owner).Do(y => y.CheckNavigationTargetOnSelectionChanged = true);
			base.OnClickCore();
			Owner.With(x => x.Owner).Do(y => y.CheckNavigationTargetOnSelectionChanged = false);
			// Runs after the flag is reset, so hiding the flyout happens outside that window.
			if(CollapseFlyoutOnClick)
				Owner.Do(x => x.HideFlyout());
		}
		protected override void NavigateCore() {
			Owner.With(x => x.Owner).Do(y => y.NavigateToItem(this));
		}
		/// <summary>
		/// The owner check uses the preview item, not this button. PreviewItemClick handlers can
		/// then stop the click through Handled before it reaches OnClick.
		/// </summary>
		internal void OnPreviewItemClick() {
			if(!Owner.Return(x => x.CanProcessItemClick(PreviewItem), () => true))
				return;
			var args = new PreviewItemClickEventArgs();
			PreviewItemClick.Do(x => x(this, args));
			if(args.Handled)
				return;
			// Skips the second CanProcessItemClick check in OnClick for this button, and is
			// cleared right after the call.
			skipClickCheck = true;
			OnClick();
			skipClickCheck = false;
		}
		protected virtual void OnShowInPreviewChanged() {
			Owner.Do(x => x.OnItemShowInPreviewChanged(this));
			UpdateIsPreviewMarkVisible();
		}
		protected override void OnOwnerChanged(HamburgerSubMenu oldValue) {
			base.OnOwnerChanged(oldValue);
			// Both the old and the new sub-menu are told, so each can update its own preview list;
			// either may be null.
			oldValue.Do(x => x.OnItemShowInPreviewChanged(this));
			Owner.Do(x => x.OnItemShowInPreviewChanged(this));
		}
		protected virtual void OnShowPreviewMarkChanged() {
			UpdateIsPreviewMarkVisible();
		}
		protected void UpdateIsPreviewMarkVisible() {
			// The mark shows only when both flags are true; for example ShowInPreview true and
			// ShowPreviewMark false gives false.
			IsPreviewMarkVisible = ShowInPreview && ShowPreviewMark;
		}
		/// <summary>
		/// The converter receives the value of sourceProperty first and the value of
		/// altSourceProperty second, both read from the same source object.
		/// </summary>
		static void SetBindingWithAltValueToProperty(DependencyObject target, DependencyProperty targetProperty, DependencyObject source, DependencyProperty sourceProperty, DependencyProperty altSourceProperty) {
			if(altSourceConverter == null)
				altSourceConverter = new AltSourcePropertyConverter();
			MultiBinding binding = new MultiBinding();
			binding.Bindings.Add(new Binding() {
				Path = new PropertyPath(sourceProperty),
				Source = source,
			});
			binding.Bindings.Add(new Binding() {
				Path = new PropertyPath(altSourceProperty),
				Source = source,
			});
			binding.Converter = altSourceConverter;
			BindingOperations.SetBinding(target, targetProperty, binding);
		}
	}
	#region PreviewItemClickEventArgs
	public class PreviewItemClickEventArgs : EventArgs {
		public bool Handled { get; set; }
	}
	#endregion
}
