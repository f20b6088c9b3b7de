/*
 * Turns a HamburgerSubMenu into a theme picker. When attached, it fills in the caption, flyout
 * header and more-button mode unless they are set locally. It also applies a themed style and
 * binds ItemsSource to ThemesCollection. The view wraps each theme in a view model, grouped by
 * category. Each view model's ShowInPreview flag comes from the PreviewThemeNames list and is
 * refreshed in place when that list changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Utils.Themes;
using DevExpress.Xpf.WindowsUI.ThemeKeys;

namespace DevExpress.Xpf.WindowsUI {
	[TargetType(typeof(HamburgerSubMenu))]
	public class HamburgerSubMenuThemeSelectorBehavior : ThemeSelectorBehavior<HamburgerSubMenu> {
		public static readonly DependencyProperty PreviewThemeNamesProperty;

		static HamburgerSubMenuThemeSelectorBehavior() {
			// The default preview list is three built-in theme names joined with commas, matching
			// a separator that UpdatePreviewNames splits on.
			string previewThemeNames = Theme.Office2019White.Name + "," + Theme.Office2019Colorful.Name + "," + Theme.Office2019Black.Name;
			DependencyPropertyRegistrator<HamburgerSubMenuThemeSelectorBehavior>.New()
				.OverrideDefaultStyleKey()
				.Register(x => x.PreviewThemeNames, out PreviewThemeNamesProperty, previewThemeNames, (d, e) => d.OnPreviewThemeNamesChanged());
		}
		public string PreviewThemeNames {
			get { return (string)GetValue(PreviewThemeNamesProperty); }
			set { SetValue(PreviewThemeNamesProperty, value); }
		}
		protected override DependencyProperty StyleProperty {
			get { return FrameworkElement.StyleProperty; }
		}
		protected List<string> PreviewNames { get; private set; }
		protected override object CreateStyleKey() {
			HamburgerMenuElementsThemeKeyExtension key = new HamburgerMenuElementsThemeKeyExtension() {
				ResourceKey = HamburgerMenuElements.SubMenuThemeSelectorStyle,
				IsThemeIndependent = true,
			};
			return key;
		}
		protected override void Initialize(HamburgerSubMenu item) {
			// ReadLocalValue returns UnsetValue only when nothing was set locally, and
			// SetCurrentValue leaves the value source alone, so user-set captions and bindings
			// take precedence over these defaults.
			if (item.ReadLocalValue(HamburgerSubMenu.ContentProperty) == DependencyProperty.UnsetValue)
				item.SetCurrentValue(HamburgerSubMenu.ContentProperty, HamburgerMenuLocalizer.GetString(HamburgerMenuStringId.ThemeSelectorCaption));
			if (item.ReadLocalValue(HamburgerSubMenu.FlyoutHeaderProperty) == DependencyProperty.UnsetValue)
				item.SetCurrentValue(HamburgerSubMenu.FlyoutHeaderProperty, HamburgerMenuLocalizer.GetString(HamburgerMenuStringId.ThemeSelectorCaption));
			if (item.ReadLocalValue(HamburgerSubMenu.MoreButtonVisibilityModeProperty) == DependencyProperty.UnsetValue)
				item.SetCurrentValue(HamburgerSubMenu.MoreButtonVisibilityModeProperty, HamburgerSubMenuMoreButtonVisibility.Hidden);
			item.IsStandaloneSelectionItemMode = true;
			// Uses a resource reference rather than a one-time lookup, so the style is re-resolved
			// when resources change.
			AssociatedObject.Do(x => x.SetResourceReference(StyleProperty, StyleKey));
			item.SetBinding(HamburgerSubMenu.ItemsSourceProperty, new Binding(nameof(ThemesCollection)) { Source = this });
		}
		protected override void Clear(HamburgerSubMenu item) {
			base.Clear(item);
			item.ClearValue(HamburgerSubMenu.ItemsSourceProperty);
		}
		/// <summary>
		/// Empty override: the ItemsSource binding set in Initialize already follows
		/// ThemesCollection by path.
		/// </summary>
		protected override void OnThemesCollectionChanged(ICollectionView oldValue) {
		}
		protected override ICollectionView CreateCollectionView() {
			UpdatePreviewNames();
			IEnumerable<HamburgerThemeViewModel> themes = ThemeProperties.GetThemesCollection(ShowTouchThemes, true, false).Select(t => new HamburgerThemeViewModel(t){
				ShowInPreview = PreviewNames.Contains(t.Name)
			});
			// ToArray fixes the view model instances. A lazy Select would create new objects on
			// each enumeration, and OnPreviewThemeNamesChanged could then not update the ones
			// shown.
			ICollectionView collectionView = CollectionViewSource.GetDefaultView(themes.ToArray());
			collectionView.GroupDescriptions.Add(new PropertyGroupDescription("Theme.Category"));
			return collectionView;
		}
		/// <summary>
		/// Reuses one list and splits without trimming: "A,B|C" gives A, B and C, but "A, B" yields
		/// " B", which matches no theme. A null or empty value leaves the list empty, so no theme
		/// is flagged for preview.
		/// </summary>
		protected void UpdatePreviewNames() {
			if(PreviewNames == null)
				PreviewNames = new List<string>();
			else
				PreviewNames.Clear();
			if(string.IsNullOrEmpty(PreviewThemeNames))
				return;
			PreviewThemeNames.Split(',', '|').ForEach(x => PreviewNames.Add(x));
		}
		void OnPreviewThemeNamesChanged() {
			UpdatePreviewNames();
			// Before the first view is built there is nothing to update; CreateCollectionView
			// reads the fresh names at that point.
			if(ThemesCollection != null)
				ThemesCollection.OfType<HamburgerThemeViewModel>().ForEach(x => x.ShowInPreview = PreviewNames.Contains(x.Theme.Name));
		}
		public class HamburgerThemeViewModel : ThemeViewModel {
			public bool ShowInPreview {
				get { return GetProperty(() => ShowInPreview); }
				set { SetProperty(() => ShowInPreview, value); }
			}
			public HamburgerThemeViewModel(Theme theme) : base(theme) {
			}
		}
	}
}
