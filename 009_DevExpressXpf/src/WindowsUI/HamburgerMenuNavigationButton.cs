/*
 * Provides a hamburger-menu navigation entry with a glyph whose colour can be themed, adding
 * placement, glyph size and template, and collapse-on-click properties to the generic navigation
 * button. A click first asks the owning menu through CanProcessItemClick and then passes to the
 * base button; the OnClickCore override here closes the menu after the base work. ActualGlyphColor
 * is a read-only value derived from GlyphColor or the Foreground brush through
 * BlendHelper2.CalcPalette. It is recomputed whenever GlyphColor changes and, while the button is
 * loaded, whenever Foreground or the palette changes.
 */
namespace DevExpress.Xpf.WindowsUI {
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Automation.Peers;
	using System.Windows.Controls;
	using System.Windows.Media;
	using DevExpress.Mvvm.Native;
	using DevExpress.Mvvm.UI.Native;
	using DevExpress.Xpf.Core;
	using DevExpress.Xpf.Core.Internal;
	using DevExpress.Xpf.WindowsUI.Automation;
	using DevExpress.Xpf.WindowsUI.Internal;
	public class HamburgerMenuNavigationButton : HamburgerMenuNavigationButton<HamburgerMenu>,
		IHamburgerMenuItem, IGlyphElement {
		public static readonly DependencyProperty PlacementProperty;
		public static readonly DependencyProperty GlyphProperty;
		public static readonly DependencyProperty GlyphTemplateProperty;
		public static readonly DependencyProperty GlyphWidthProperty;
		public static readonly DependencyProperty GlyphHeightProperty;
		public static readonly DependencyProperty GlyphStretchProperty;
		public static readonly DependencyProperty CollapseMenuOnClickProperty;
		public static readonly DependencyProperty AllowGlyphThemingProperty;
		public static readonly DependencyProperty GlyphColorProperty;
		public static readonly DependencyProperty ActualGlyphColorProperty;
		static readonly DependencyPropertyKey ActualGlyphColorPropertyKey;
		/// <summary>
		/// Placement defaults to Top; changes to Glyph or GlyphTemplate make the parent re-measure;
		/// the glyph defaults to 24 by 24 with Uniform stretch.
		/// </summary>
		static HamburgerMenuNavigationButton() {
			var dProp = DependencyPropertyRegistrator<HamburgerMenuNavigationButton>.New();
			dProp.OverrideDefaultStyleKey();
			dProp.Register(x => x.Placement, out PlacementProperty, HamburgerMenuItemPlacement.Top,
				(d, e) => d.OnPlacementChanged());
			dProp.Register(x => x.GlyphTemplate, out GlyphTemplateProperty, defaultValue: null, options: FrameworkPropertyMetadataOptions.AffectsParentMeasure);
			dProp.Register(x => x.Glyph, out GlyphProperty, defaultValue: null, options: FrameworkPropertyMetadataOptions.AffectsParentMeasure);
			dProp.Register(x => x.GlyphWidth, out GlyphWidthProperty, 24.0);
			dProp.Register(x => x.GlyphHeight, out GlyphHeightProperty, 24.0);
			dProp.Register(x => x.GlyphStretch, out GlyphStretchProperty, Stretch.Uniform);
			dProp.Register(x => x.CollapseMenuOnClick, out CollapseMenuOnClickProperty, true);
			dProp.Register(x => x.GlyphColor, out GlyphColorProperty, null, (d, e) => d.UpdateActualGlyphColor());
			// Registered through a key, so only this class and its subclasses can set it; it stays
			// Transparent until it is first computed on load or on a GlyphColor change.
			dProp.RegisterReadOnly(x => x.ActualGlyphColor, out ActualGlyphColorPropertyKey, out ActualGlyphColorProperty, Colors.Transparent, (d, e) => { });
			dProp.Register(x => x.AllowGlyphTheming, out AllowGlyphThemingProperty, false);
		}
		public HamburgerMenuItemPlacement Placement {
			get { return (HamburgerMenuItemPlacement)GetValue(PlacementProperty); }
			set { SetValue(PlacementProperty, value); }
		}
		[System.ComponentModel.TypeConverter(typeof(SvgImageSourceConverter))]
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
		public bool CollapseMenuOnClick {
			get { return (bool)GetValue(CollapseMenuOnClickProperty); }
			set { SetValue(CollapseMenuOnClickProperty, value); }
		}
		public bool AllowGlyphTheming {
			get { return (bool)GetValue(AllowGlyphThemingProperty); }
			set { SetValue(AllowGlyphThemingProperty, value); }
		}
		public Color? GlyphColor {
			get { return (Color?)GetValue(GlyphColorProperty); }
			set { SetValue(GlyphColorProperty, value); }
		}
		public Color ActualGlyphColor {
			get { return (Color)GetValue(ActualGlyphColorProperty); }
			protected set { SetValue(ActualGlyphColorPropertyKey, value); }
		}
		protected override AutomationPeer OnCreateAutomationPeer() {
			return new HamburgerMenuSelectableButtonAutomationPeer<HamburgerMenuNavigationButton>(this);
		}
		protected override void OnClick() {
			// With no owner, Return gives true and the click goes on; a false answer from the menu
			// blocks both the base handling and the collapse.
			if(!((IHamburgerMenu)Owner).Return(x => x.CanProcessItemClick(this), () => true)) return;
			base.OnClick();
		}
		protected override void OnClickCore() {
			base.OnClickCore();
			// Runs after the base click work, and only when CollapseMenuOnClick is true; Do skips
			// the call when there is no owner.
			if(CollapseMenuOnClick) Owner.Do(x => x.CloseMenu());
		}
		protected virtual void OnPlacementChanged() {
			this.UpdateCollectionIndex();
		}
		protected virtual void UpdateActualGlyphColor() {
			// An explicit GlyphColor wins; otherwise only a SolidColorBrush foreground supplies a
			// colour, so a gradient brush or a null Foreground gives Transparent before
			// CalcPalette is applied.
			Color baseColor = GlyphColor != null ? ((Color)GlyphColor) :
				(Foreground as SolidColorBrush).Return(x => x.Color, () => Colors.Transparent);
			ActualGlyphColor = BlendHelper2.CalcPalette(baseColor);
		}
		/// <summary>
		/// The loose (object, object) signature lets this one handler be attached to both the
		/// Foreground descriptor and PaletteChanged.
		/// </summary>
		void OnGlyphColorChanged(object sender, object args) {
			UpdateActualGlyphColor();
		}
		protected override void OnLoaded() {
			base.OnLoaded();
			// Foreground has no change callback in this class, so a descriptor listener watches it
			// while the button is loaded; the final call computes the colour for the current
			// state.
			DependencyPropertyDescriptor.FromProperty(ForegroundProperty, typeof(Control))
				.AddValueChanged(this, OnGlyphColorChanged);
			BlendHelper2.PaletteChanged += OnGlyphColorChanged;
			UpdateActualGlyphColor();
		}
		protected override void OnUnloaded() {
			base.OnUnloaded();
			// Removes both subscriptions made in OnLoaded; without this, the static PaletteChanged
			// event would keep unloaded buttons reachable.
			DependencyPropertyDescriptor.FromProperty(ForegroundProperty, typeof(Control))
				.RemoveValueChanged(this, OnGlyphColorChanged);
			BlendHelper2.PaletteChanged -= OnGlyphColorChanged;
		}
	}
}
