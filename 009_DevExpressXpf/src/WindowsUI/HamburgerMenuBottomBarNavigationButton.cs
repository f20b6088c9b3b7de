/*
 * Provides a bottom-bar navigation button for the hamburger menu that shows a glyph instead of
 * content and keeps a themed glyph color current. It overrides the base class's OnLoaded and
 * OnUnloaded, calling the base first, to add and remove a Foreground-change subscription and a
 * palette-changed subscription. UpdateActualGlyphColor derives the read-only ActualGlyphColor from
 * GlyphColor or a solid Foreground brush through BlendHelper2.CalcPalette. Clicks reach the base
 * only when the owning menu's CanProcessItemClick allows them.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Internal;
using DevExpress.Xpf.WindowsUI.Internal;

namespace DevExpress.Xpf.WindowsUI {
	/// <summary>
	/// Glyph is the content property, so XAML child content becomes the Glyph.
	/// </summary>
	[ContentProperty(nameof(Glyph))]
	public class HamburgerMenuBottomBarNavigationButton : HamburgerMenuNavigationButtonBase<HamburgerMenu>, IGlyphElement, IHamburgerMenuBottomBarItem {
		public static readonly DependencyProperty PlacementProperty;
		public static readonly DependencyProperty GlyphProperty;
		public static readonly DependencyProperty GlyphTemplateProperty;
		public static readonly DependencyProperty GlyphWidthProperty;
		public static readonly DependencyProperty GlyphHeightProperty;
		public static readonly DependencyProperty GlyphStretchProperty;
		public static readonly DependencyProperty AllowGlyphThemingProperty;
		public static readonly DependencyProperty GlyphColorProperty;
		public static readonly DependencyProperty ActualGlyphColorProperty;
		static readonly DependencyPropertyKey ActualGlyphColorPropertyKey;
		static HamburgerMenuBottomBarNavigationButton() {
			// Registers the same glyph properties as the bottom-bar check box, without
			// CompactModeVisibility. A Placement change re-arranges the parent, and Glyph and
			// GlyphTemplate changes re-measure it. A GlyphColor change recomputes
			// ActualGlyphColor, which can be written only through the private key.
			var dProp = DependencyPropertyRegistrator<HamburgerMenuBottomBarNavigationButton>.New().OverrideDefaultStyleKey()
				.Register(x => x.Placement, out PlacementProperty, HamburgerMenuBottomBarItemPlacement.Left, FrameworkPropertyMetadataOptions.AffectsParentArrange)
				.Register(x => x.Glyph, out GlyphProperty, default(ImageSource), FrameworkPropertyMetadataOptions.AffectsParentMeasure)
				.Register(x => x.GlyphTemplate, out GlyphTemplateProperty, default(DataTemplate), FrameworkPropertyMetadataOptions.AffectsParentMeasure)
				.Register(x => x.GlyphWidth, out GlyphWidthProperty, 24d, null)
				.Register(x => x.GlyphHeight, out GlyphHeightProperty, 24d, null)
				.Register(x => x.GlyphStretch, out GlyphStretchProperty, Stretch.Uniform, null)
				.Register(x => x.GlyphColor, out GlyphColorProperty, default(Color?), (d, e) => { d.UpdateActualGlyphColor(); }, null)
				.RegisterReadOnly(x => x.ActualGlyphColor, out ActualGlyphColorPropertyKey, out ActualGlyphColorProperty, Colors.Transparent, (d, e) => { d.UpdateActualGlyphColor(); }, null)
				.Register(x => x.AllowGlyphTheming, out AllowGlyphThemingProperty, false, null);
		}

		public HamburgerMenuBottomBarItemPlacement Placement { get { return (HamburgerMenuBottomBarItemPlacement)GetValue(PlacementProperty); } set { SetValue(PlacementProperty, value); } }
		
		[System.ComponentModel.TypeConverter(typeof(SvgImageSourceConverter))]
		public ImageSource Glyph { get { return (ImageSource)GetValue(GlyphProperty); } set { SetValue(GlyphProperty, value); } }
		public DataTemplate GlyphTemplate { get { return (DataTemplate)GetValue(GlyphTemplateProperty); } set { SetValue(GlyphTemplateProperty, value); } }
		public double GlyphWidth { get { return (double)GetValue(GlyphWidthProperty); } set { SetValue(GlyphWidthProperty, value); } }
		public double GlyphHeight { get { return (double)GetValue(GlyphHeightProperty); } set { SetValue(GlyphHeightProperty, value); } }
		public Stretch GlyphStretch { get { return (Stretch)GetValue(GlyphStretchProperty); } set { SetValue(GlyphStretchProperty, value); } }
		public bool AllowGlyphTheming { get { return (bool)GetValue(AllowGlyphThemingProperty); } set { SetValue(AllowGlyphThemingProperty, value); } }
		public Color? GlyphColor { get { return (Color?)GetValue(GlyphColorProperty); } set { SetValue(GlyphColorProperty, value); } }
		public Color ActualGlyphColor { get { return (Color)GetValue(ActualGlyphColorProperty); } protected set { SetValue(ActualGlyphColorPropertyKey, value); } }

		/// <summary>
		/// Returns null, so this button names no dependency property as the base class's selection
		/// key.
		/// </summary>
		protected override DependencyProperty IsSelectedKey { get { return null; } }
		protected override void OnClick() {
			// With no owner, the Return helper's fallback gives true and the click goes through. A
			// false answer from CanProcessItemClick stops the click before the base handles it.
			if(!((IHamburgerMenu)Owner).Return(x => x.CanProcessItemClick(this), () => true)) return;
			base.OnClick();
		}
		protected override void OnLoaded() {
			base.OnLoaded();
			// Subscribes on each load and unsubscribes on unload, because the descriptor and the
			// static event both hold a reference to this button. The recompute that follows
			// catches changes made while it was unloaded.
			DependencyPropertyDescriptor.FromProperty(Control.ForegroundProperty, typeof(Control)).AddValueChanged(this, OnGlyphColorChanged);
			BlendHelper2.PaletteChanged += OnGlyphColorChanged;
			UpdateActualGlyphColor();
		}
		protected override void OnUnloaded() {
			base.OnUnloaded();
			DependencyPropertyDescriptor.FromProperty(Control.ForegroundProperty, typeof(Control)).RemoveValueChanged(this, OnGlyphColorChanged);
			BlendHelper2.PaletteChanged -= OnGlyphColorChanged;
		}
		/// <summary>
		/// An explicit GlyphColor wins. Otherwise a SolidColorBrush Foreground supplies its color,
		/// and any other brush, or none, gives Transparent. For example, with GlyphColor null and a
		/// solid blue Foreground, blue goes to CalcPalette and the result is stored.
		/// </summary>
		protected virtual void UpdateActualGlyphColor() {
			Color actualGlyphColor = GlyphColor.HasValue ? GlyphColor.Value : (Foreground as SolidColorBrush).Return(x => x.Color, () => Colors.Transparent);
			ActualGlyphColor = BlendHelper2.CalcPalette(actualGlyphColor);
		}
		void OnGlyphColorChanged(object sender, object args) {
			UpdateActualGlyphColor();
		}
		#region Hided properties
		/// <summary>
		/// These members still forward to the base but are hidden from property grids and
		/// IntelliSense, since the glyph properties replace content.
		/// </summary>
		[System.ComponentModel.Browsable(false), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public new object Content { get { return base.Content; } set { base.Content = value; } }
		[System.ComponentModel.Browsable(false), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public new DataTemplate ContentTemplate { get { return base.ContentTemplate; } set { base.ContentTemplate = value; } }
		[System.ComponentModel.Browsable(false), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public new DataTemplateSelector ContentTemplateSelector { get { return base.ContentTemplateSelector; } set { base.ContentTemplateSelector = value; } }
		#endregion
	}
}
