/*
 * Adds to the selectable navigation button the options for syncing with the active page, hiding
 * the menu on selection, a right-hand content slot and a selection indicator.
 * IsRightContentVisible is read-only and is recomputed whenever RightContent or
 * RightContentTemplate changes. The explicit IHamburgerMenuNavigationItem.Navigate calls
 * NavigateCore directly, so it navigates without going through OnClickCore and its selection
 * handling.
 */
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI.Native;
using System.Windows;
using System.Windows.Media;

namespace DevExpress.Xpf.WindowsUI.Internal {
	public abstract class HamburgerMenuNavigationButton<TOwner> : HamburgerMenuSelectableNavigationButtonBase<TOwner>, IHamburgerMenuNavigationItem where TOwner : class {
		public static readonly DependencyProperty UseNavigationTargetParameterForSyncProperty;
		public static readonly DependencyProperty SyncWithActivePageProperty;
		public static readonly DependencyProperty HideMenuWhenSelectedProperty;
		public static readonly DependencyProperty RightContentProperty;
		public static readonly DependencyProperty RightContentTemplateProperty;
		public static readonly DependencyProperty RightContentMarginProperty;
		/// <summary>
		/// The key stays private so only this class can change IsRightContentVisible; the public
		/// IsRightContentVisibleProperty is the read-only identifier for bindings and triggers.
		/// </summary>
		private static readonly DependencyPropertyKey IsRightContentVisiblePropertyKey;
		public static readonly DependencyProperty IsRightContentVisibleProperty;
		public static readonly DependencyProperty RightForegroundProperty;
		public static readonly DependencyProperty ShowSelectionIndicatorProperty;
		public static readonly DependencyProperty SelectionIndicatorBrushProperty;
		static HamburgerMenuNavigationButton() {
			// Defaults: SyncWithActivePage is true, the other flags are false, brushes and right
			// content are null, and RightContentMargin is a zero Thickness. Only RightContent and
			// RightContentTemplate carry change callbacks.
			DependencyPropertyRegistrator<HamburgerMenuNavigationButton<TOwner>>.New()
				.OverrideDefaultStyleKey()
				.Register(x => x.SyncWithActivePage, out SyncWithActivePageProperty, true)
				.Register(x => x.HideMenuWhenSelected, out HideMenuWhenSelectedProperty, false)
				.Register(x => x.UseNavigationTargetParameterForSync, out UseNavigationTargetParameterForSyncProperty, false)
				.Register(x => x.RightContent, out RightContentProperty, null, (d, e) => d.OnRightContentChanged())
				.Register(x => x.RightContentTemplate, out RightContentTemplateProperty, null, (d, e) => d.OnRightContentTemplateChanged())
				.Register(x => x.RightContentMargin, out RightContentMarginProperty, new Thickness())
				.RegisterReadOnly(x => x.IsRightContentVisible, out IsRightContentVisiblePropertyKey, out IsRightContentVisibleProperty, false)
				.Register(x => x.RightForeground, out RightForegroundProperty, null)
				.Register(x => x.SelectionIndicatorBrush, out SelectionIndicatorBrushProperty, null)
				.Register(x => x.ShowSelectionIndicator, out ShowSelectionIndicatorProperty, false);
		}
		public bool UseNavigationTargetParameterForSync {
			get { return (bool)GetValue(UseNavigationTargetParameterForSyncProperty); }
			set { SetValue(UseNavigationTargetParameterForSyncProperty, value); }
		}
		public bool SyncWithActivePage {
			get { return (bool)GetValue(SyncWithActivePageProperty); }
			set { SetValue(SyncWithActivePageProperty, value); }
		}
		public bool HideMenuWhenSelected {
			get { return (bool)GetValue(HideMenuWhenSelectedProperty); }
			set { SetValue(HideMenuWhenSelectedProperty, value); }
		}
		public object RightContent {
			get { return (object)GetValue(RightContentProperty); }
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
		public bool IsRightContentVisible {
			get { return (bool)GetValue(IsRightContentVisibleProperty); }
			// Writes through the key, because a read-only dependency property can't be set through
			// its public identifier.
			private set { SetValue(IsRightContentVisiblePropertyKey, value); }
		}
		public Brush RightForeground {
			get { return (Brush)GetValue(RightForegroundProperty); }
			set { SetValue(RightForegroundProperty, value); }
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
		/// Overrides that skip the base call leave IsRightContentVisible out of step with the
		/// template.
		/// </summary>
		protected virtual void OnRightContentTemplateChanged() {
			UpdateIsRightContentVisible();
		}
		protected virtual void OnRightContentChanged() {
			UpdateIsRightContentVisible();
		}
		private void UpdateIsRightContentVisible() {
			// Either one is enough: RightContent null with a template set gives true, and both
			// null gives false. The value is only refreshed by the two change callbacks, so it
			// stays false until one of them is set.
			IsRightContentVisible = RightContent != null || RightContentTemplate != null;
		}
		/// <summary>
		/// Bypasses OnClickCore, so this path sets no selection and doesn't raise the owner's
		/// navigation-target check flag.
		/// </summary>
		void IHamburgerMenuNavigationItem.Navigate() { NavigateCore(); }
	}
}
