/*
 * Provides a check box for the hamburger menu's bottom bar that shows a glyph instead of content
 * and keeps a themed glyph color current. The static constructor registers the placement,
 * compact-mode visibility and glyph properties. ActualGlyphColor is read-only and is written by
 * UpdateActualGlyphColor, which takes GlyphColor or a solid Foreground color and passes it through
 * BlendHelper2.CalcPalette. Loading subscribes to Foreground and palette changes and recomputes
 * once, and unloading removes both subscriptions. A click is dropped when the owning menu's
 * CanProcessItemClick returns false.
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
	/// Glyph is the content property, so a child written in XAML becomes the Glyph rather than the
	/// hidden Content.
	/// </summary>
	[ContentProperty(nameof(Glyph))]
	public class HamburgerMenuBottomBarCheckBox : CheckBox, IGlyphElement, IHamburgerMenuBottomBarItem, IVisualItem, ISupportOwner<HamburgerMenu> {
		public static readonly DependencyProperty PlacementProperty;
		public static readonly DependencyProperty CompactModeVisibilityProperty;
		public static readonly DependencyProperty GlyphProperty;
		public static readonly DependencyProperty GlyphTemplateProperty;
		public static readonly DependencyProperty GlyphWidthProperty;
		public static readonly DependencyProperty GlyphHeightProperty;
		public static readonly DependencyProperty GlyphStretchProperty;
		public static readonly DependencyProperty AllowGlyphThemingProperty;
		public static readonly DependencyProperty GlyphColorProperty;
		public static readonly DependencyProperty ActualGlyphColorProperty;
		static readonly DependencyPropertyKey ActualGlyphColorPropertyKey;
		static HamburgerMenuBottomBarCheckBox() {
			// A Placement change re-arranges the parent, and CompactModeVisibility, Glyph and
			// GlyphTemplate changes re-measure it. Glyph size and stretch carry no layout flag. A
			// GlyphColor change recomputes ActualGlyphColor, and a null GlyphColor means the
			// foreground color is used.
			var dProp = DependencyPropertyRegistrator<HamburgerMenuBottomBarCheckBox>.New().OverrideDefaultStyleKey()
				.Register(x => x.Placement, out PlacementProperty, HamburgerMenuBottomBarItemPlacement.Left, FrameworkPropertyMetadataOptions.AffectsParentArrange)
				.Register(x => x.CompactModeVisibility, out CompactModeVisibilityProperty, HamburgerItemCompactModeVisibility.Auto, FrameworkPropertyMetadataOptions.AffectsParentMeasure)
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
		public HamburgerItemCompactModeVisibility CompactModeVisibility { get { return (HamburgerItemCompactModeVisibility)GetValue(CompactModeVisibilityProperty); } set { SetValue(CompactModeVisibilityProperty, value); } }
		[System.ComponentModel.TypeConverter(typeof(SvgImageSourceConverter))]
		public ImageSource Glyph { get { return (ImageSource)GetValue(GlyphProperty); } set { SetValue(GlyphProperty, value); } }
		public DataTemplate GlyphTemplate { get { return (DataTemplate)GetValue(GlyphTemplateProperty); } set { SetValue(GlyphTemplateProperty, value); } }
		public double GlyphWidth { get { return (double)GetValue(GlyphWidthProperty); } set { SetValue(GlyphWidthProperty, value); } }
		public double GlyphHeight { get { return (double)GetValue(GlyphHeightProperty); } set { SetValue(GlyphHeightProperty, value); } }
		public Stretch GlyphStretch { get { return (Stretch)GetValue(GlyphStretchProperty); } set { SetValue(GlyphStretchProperty, value); } }
	
		public bool AllowGlyphTheming { get { return (bool)GetValue(AllowGlyphThemingProperty); } set { SetValue(AllowGlyphThemingProperty, value); } }
		public Color? GlyphColor { get { return (Color?)GetValue(GlyphColorProperty); } set { SetValue(GlyphColorProperty, value); } }
		public Color ActualGlyphColor { get { return (Color)GetValue(ActualGlyphColorProperty); } protected set { SetValue(ActualGlyphColorPropertyKey, value); } }

		public HamburgerMenu Owner { get { return this.GetOwner<HamburgerMenu>(); } }
		/// <summary>
		/// Changes the owner only when the new menu differs, so assigning the same menu again does
		/// nothing. OnOwnerChanged runs after SetOwner, so it sees the new Owner and receives the
		/// previous one.
		/// </summary>
		HamburgerMenu ISupportOwner<HamburgerMenu>.Owner {
			get { return Owner; }
			set {
				HamburgerMenu oldValue = Owner;
				if(oldValue != value) {
					this.SetOwner(value);
					OnOwnerChanged(oldValue);
				}
			}
		}

		UIElement IVisualItem.Visual { get { return this; } }

		public HamburgerMenuBottomBarCheckBox() {
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
		}

		protected virtual void OnOwnerChanged(HamburgerMenu oldValue) { }
		protected virtual void OnUnloaded() { }
		/// <summary>
		/// Registers IsChecked with the SVG state update helper. OnApplyTemplate does the same, and
		/// the unload handler unregisters it.
		/// </summary>
		protected virtual void OnLoaded() {
			this.RegisterSvgStateUpdate(IsCheckedProperty);
		}
		public override void OnApplyTemplate() {
			this.RegisterSvgStateUpdate(IsCheckedProperty);
			base.OnApplyTemplate();
		}
		protected override void OnClick() {
			// With no owner, the Return helper's fallback gives true and the click proceeds. A
			// false answer stops the click before base.OnClick toggles IsChecked.
			if(!((IHamburgerMenu)Owner).Return(x => x.CanProcessItemClick(this), () => true)) return;
			base.OnClick();
		}
		/// <summary>
		/// The virtual hook runs first, then the load-time subscriptions are removed.
		/// AddValueChanged and the static PaletteChanged event both hold a reference to this
		/// control, so without removal an unloaded control would stay alive and keep reacting.
		/// </summary>
		private void OnUnloaded(object sender, RoutedEventArgs e) {
			OnUnloaded();
			this.UnregisterSvgStateUpdate(IsCheckedProperty);
			DependencyPropertyDescriptor.FromProperty(Control.ForegroundProperty, typeof(Control)).RemoveValueChanged(this, OnGlyphColorChanged);
			BlendHelper2.PaletteChanged -= OnGlyphColorChanged;
		}

		private void OnLoaded(object sender, RoutedEventArgs e) {
			OnLoaded();
			DependencyPropertyDescriptor.FromProperty(Control.ForegroundProperty, typeof(Control)).AddValueChanged(this, OnGlyphColorChanged);
			BlendHelper2.PaletteChanged += OnGlyphColorChanged;
			// Recomputes on every load, since Foreground or the palette may have changed while no
			// handler was attached.
			UpdateActualGlyphColor();
		}

		/// <summary>
		/// An explicit GlyphColor wins over any brush. With GlyphColor null and a solid red
		/// Foreground, red is used. A gradient brush fails the as-cast and gives Transparent. The
		/// result always passes through CalcPalette before it is stored.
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
		/// IntelliSense, because the glyph properties take their place.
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
