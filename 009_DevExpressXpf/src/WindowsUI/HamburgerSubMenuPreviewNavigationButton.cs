/*
 * Implements a selectable preview button for a sub-menu, with optional right-side content, a
 * selection indicator and an IsSelected flag that binds two-way by default. When an owning
 * sub-menu is set, a click is routed to it instead of running the base click.
 * IsRightContentVisible is a read-only flag derived from RightContent and RightContentTemplate,
 * and both of their change callbacks recompute it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Media;
using DevExpress.Xpf.WindowsUI.Automation;
using DevExpress.Xpf.WindowsUI.Internal;
using DevExpress.Mvvm.UI.Native;

namespace DevExpress.Xpf.WindowsUI {
	public class HamburgerSubMenuPreviewNavigationButton : HamburgerMenuButtonBase<HamburgerSubMenuNavigationButton>, ISelectable {
		public static readonly DependencyProperty IsSelectedProperty;
		public static readonly DependencyProperty RightContentProperty;
		public static readonly DependencyProperty RightContentTemplateProperty;
		public static readonly DependencyProperty RightContentMarginProperty;
		public static readonly DependencyProperty RightForegroundProperty;
		/// <summary>
		/// The key is private, so only this class can set IsRightContentVisible; outside code reads
		/// it through IsRightContentVisibleProperty.
		/// </summary>
		static readonly DependencyPropertyKey IsRightContentVisiblePropertyKey;
		public static readonly DependencyProperty IsRightContentVisibleProperty;
		public static readonly DependencyProperty ShowSelectionIndicatorProperty;
		public static readonly DependencyProperty SelectionIndicatorBrushProperty;

		static HamburgerSubMenuPreviewNavigationButton() {
			DependencyPropertyRegistrator<HamburgerSubMenuPreviewNavigationButton>.New()
				.OverrideDefaultStyleKey()
				.Register(x => x.IsSelected, out IsSelectedProperty, false, (d, e) => d.OnIsSelectedChanged(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
				.Register(x => x.RightContent, out RightContentProperty, null, (d, e) => d.OnRightContentChanged())
				.Register(x => x.RightContentTemplate, out RightContentTemplateProperty, null, (d, e) => d.OnRightContentTemplateChanged())
				.Register(x => x.RightContentMargin, out RightContentMarginProperty, default(Thickness))
				.Register(x => x.RightForeground, out RightForegroundProperty, null)
				.RegisterReadOnly(x => x.IsRightContentVisible, out IsRightContentVisiblePropertyKey, out IsRightContentVisibleProperty, false)
				.Register(x => x.SelectionIndicatorBrush, out SelectionIndicatorBrushProperty, null)
				.Register(x => x.ShowSelectionIndicator, out ShowSelectionIndicatorProperty, false);
		}

		public bool IsSelected {
			get { return (bool)GetValue(IsSelectedProperty); }
			set { SetValue(IsSelectedProperty, value); }
		}
		public object RightContent {
			get { return GetValue(RightContentProperty); }
			set { SetValue(RightContentProperty, value); }
		}
		public DataTemplate RightContentTemplate {
			get { return (DataTemplate)GetValue(RightContentTemplateProperty); }
			set { SetValue(RightContentTemplateProperty, value); }
		}
		public Thickness RightContentMargin {
			get { return (Thickness)GetValue(RightContentMarginProperty); }
			set { SetValue(RightContentMarginProperty, value); }
		}
		public Brush RightForeground {
			get { return (Brush)GetValue(RightForegroundProperty); }
			set { SetValue(RightForegroundProperty, value); }
		}
		public bool IsRightContentVisible {
			get { return (bool)GetValue(IsRightContentVisibleProperty); }
			private set { SetValue(IsRightContentVisiblePropertyKey, value); }
		}
		public Brush SelectionIndicatorBrush {
			get { return (Brush)GetValue(SelectionIndicatorBrushProperty); }
			set { SetValue(SelectionIndicatorBrushProperty, value); }
		}
		public bool ShowSelectionIndicator {
			get { return (bool)GetValue(ShowSelectionIndicatorProperty); }
			set { SetValue(ShowSelectionIndicatorProperty, value); }
		}
		/// <summary>
		/// Hidden from designers and IntelliSense, yet it still reads and writes the base property,
		/// so existing settings keep working.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new HamburgerItemCompactModeVisibility CompactModeVisibility
		{
			get { return base.CompactModeVisibility;}
			set { base.CompactModeVisibility = value;}
		}
		/// <summary>
		/// Points the base class's selection handling at this class's own IsSelected property.
		/// </summary>
		protected override DependencyProperty IsSelectedKey {
			get { return IsSelectedProperty; }
		}
		/// <summary>
		/// Returns the selectable-button automation peer, parameterized on this type, for UI
		/// Automation clients.
		/// </summary>
		protected override AutomationPeer OnCreateAutomationPeer() {
			return new HamburgerMenuSelectableButtonAutomationPeer<HamburgerSubMenuPreviewNavigationButton>(this);
		}
		/// <summary>
		/// Sealed. When an Owner exists, the click is handed to it and base click handling is
		/// skipped entirely; only a button without an owner falls back to base.OnClick.
		/// </summary>
		protected override sealed void OnClick() {
			if(Owner != null) {
				Owner.OnPreviewItemClick();
				return;
			}
			base.OnClick();
		}
		/// <summary>
		/// Empty hook for subclasses; the selection state itself lives in IsSelectedProperty.
		/// </summary>
		protected virtual void OnIsSelectedChanged() {
		}
		protected virtual void OnRightContentTemplateChanged() {
			UpdateIsRightContentVisible();
		}
		protected virtual void OnRightContentChanged() {
			UpdateIsRightContentVisible();
		}
		/// <summary>
		/// The flag is true when either part is set: a template with null content gives true, and
		/// clearing both gives false. Overrides of the two change callbacks must call base to keep
		/// this flag current.
		/// </summary>
		void UpdateIsRightContentVisible() {
			IsRightContentVisible = RightContent != null || RightContentTemplate != null;
		}
	}
}
