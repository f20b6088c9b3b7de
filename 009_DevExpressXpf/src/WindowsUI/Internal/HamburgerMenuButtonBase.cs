/*
 * Base for hamburger menu buttons: a Button that exposes itself as a visual item and keeps its
 * owner through HamburgerMenuExtensions rather than in a field. Setting the owner through
 * ISupportOwner ignores an assignment of the same reference, then calls OnOwnerChanged with the
 * previous owner. SVG state updates keyed on the IsSelectedKey property that subclasses supply are
 * registered when the template is applied and on Loaded, and removed on Unloaded after the
 * subclass hook runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Automation.Peers;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.WindowsUI.Automation;
using System.Windows.Resources;
namespace DevExpress.Xpf.WindowsUI.Internal {
	public abstract class HamburgerMenuButtonBase<TOwner> : Button, IVisualItem, ISupportOwner<TOwner> where TOwner : class {
		public static readonly DependencyProperty CompactModeVisibilityProperty;
		static HamburgerMenuButtonBase() {
			// AffectsParentMeasure makes a change of compact-mode visibility remeasure the
			// containing panel, not only this button.
			DependencyPropertyRegistrator<HamburgerMenuButtonBase<TOwner>>.New()
				.Register(x => x.CompactModeVisibility, out CompactModeVisibilityProperty, HamburgerItemCompactModeVisibility.Auto, FrameworkPropertyMetadataOptions.AffectsParentMeasure);
		}
		public HamburgerItemCompactModeVisibility CompactModeVisibility {
			get { return (HamburgerItemCompactModeVisibility)GetValue(CompactModeVisibilityProperty); }
			set { SetValue(CompactModeVisibilityProperty, value); }
		}
		public TOwner Owner {
			get { return HamburgerMenuExtensions.GetOwner<TOwner>(this); }
		}
		TOwner ISupportOwner<TOwner>.Owner {
			get { return Owner; }
			set {
				// Captured before SetOwner because the Owner getter reads back whatever was stored
				// last.
				TOwner oldOwner = Owner;
				if(ReferenceEquals(oldOwner, value)) return;
				HamburgerMenuExtensions.SetOwner(this, value);
				OnOwnerChanged(oldOwner);
			}
		}
		public HamburgerMenuButtonBase() {
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
		}
		public override void OnApplyTemplate() {
			BeforeApplyTemplate();
			// Registered before base.OnApplyTemplate, so any template parts built there already
			// get state updates.
			this.RegisterSvgStateUpdate(IsSelectedKey);
			base.OnApplyTemplate();
			AfterApplyTemplate();
		}
		protected virtual void AfterApplyTemplate() { }
		protected virtual void BeforeApplyTemplate() { }
		protected virtual void OnOwnerChanged(TOwner oldValue) { }
		protected abstract DependencyProperty IsSelectedKey { get; }
		protected virtual void OnUnloaded() { }
		protected virtual void OnLoaded() {
			// Re-registers after a previous Unloaded removed the registration, so a button that is
			// unloaded and loaded again keeps updating.
			this.RegisterSvgStateUpdate(IsSelectedKey);
		}
		private void OnUnloaded(object sender, RoutedEventArgs e) {
			OnUnloaded();
			// The subclass hook runs while the SVG registration is still in place.
			this.UnregisterSvgStateUpdate(IsSelectedKey);
		}
		private void OnLoaded(object sender, RoutedEventArgs e) {
			OnLoaded();
		}
		protected override AutomationPeer OnCreateAutomationPeer() {
			return new HamburgerMenuButtonAutomationPeer(this);
		}
		UIElement IVisualItem.Visual { get { return this; } }
	}
}
