/*
 * A radio button for the bottom bar of a HamburgerMenu that shows a glyph instead of ordinary
 * content. Its dependency properties are registered once, in the static constructor.
 * ActualGlyphColor is a read-only value that comes from GlyphColor or from a solid Foreground
 * brush, passed through BlendHelper2.CalcPalette. While loaded, the button watches Foreground
 * changes and the static palette event, and it drops both subscriptions on Unloaded. A click first
 * asks the owning menu whether it may proceed.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Markup;
using System.ComponentModel;
using DevExpress.Xpf.WindowsUI.Internal;
using DevExpress.Mvvm.Native;
using System.Windows.Controls.Primitives;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Internal;

namespace DevExpress.Xpf.WindowsUI {
    /// <summary>
    /// In XAML, element content sets Glyph rather than Content.
    /// </summary>
    [ContentProperty("Glyph")]
    public class HamburgerMenuBottomBarRadioButton : RadioButton,
        IGlyphElement,
        IHamburgerMenuBottomBarItem,
        IHamburgerMenuItemBase,
        IVisualItem,
        ISupportOwner<HamburgerMenu> {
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
        static HamburgerMenuBottomBarRadioButton() {
            // Changing Placement makes the parent panel arrange again, and changes to visibility,
            // glyph or glyph template make it measure again. Glyph size defaults to 24 by 24 and
            // is not flagged to affect the parent.
            DependencyPropertyRegistrator<HamburgerMenuBottomBarRadioButton>.New().OverrideDefaultStyleKey()
                .Register(x => x.Placement, out PlacementProperty, HamburgerMenuBottomBarItemPlacement.Left, FrameworkPropertyMetadataOptions.AffectsParentArrange)
                .Register(x => x.CompactModeVisibility, out CompactModeVisibilityProperty, HamburgerItemCompactModeVisibility.Auto, FrameworkPropertyMetadataOptions.AffectsParentMeasure)
                .Register(x => x.Glyph, out GlyphProperty, default(ImageSource), FrameworkPropertyMetadataOptions.AffectsParentMeasure)
                .Register(x => x.GlyphTemplate, out GlyphTemplateProperty, default(DataTemplate), FrameworkPropertyMetadataOptions.AffectsParentMeasure)
                .Register(x => x.GlyphWidth, out GlyphWidthProperty, 24d)
                .Register(x => x.GlyphHeight, out GlyphHeightProperty, 24d)
                .Register(x => x.GlyphStretch, out GlyphStretchProperty, Stretch.Uniform)
                .Register(x => x.GlyphColor, out GlyphColorProperty, default(Color?), (HamburgerMenuBottomBarRadioButton d, DependencyPropertyChangedEventArgs e) => {
                    // An explicit color change recomputes the effective color at once.
                    d.UpdateActualGlyphColor();
                })
                .RegisterReadOnly(x => x.ActualGlyphColor, out ActualGlyphColorPropertyKey, out ActualGlyphColorProperty, Colors.Transparent,
                    (HamburgerMenuBottomBarRadioButton d, DependencyPropertyChangedEventArgs e) => {
                        // Any change to ActualGlyphColor starts a recomputation from GlyphColor
                        // and Foreground, so the value stays derived from those sources.
                        d.UpdateActualGlyphColor();
                    })
                .Register(x => x.AllowGlyphTheming, out AllowGlyphThemingProperty, default(bool));
        }
        public HamburgerMenuBottomBarItemPlacement Placement {
            get { return (HamburgerMenuBottomBarItemPlacement)GetValue(PlacementProperty); }
            set { SetValue(PlacementProperty, value); }
        }
        public HamburgerItemCompactModeVisibility CompactModeVisibility {
            get { return (HamburgerItemCompactModeVisibility)GetValue(CompactModeVisibilityProperty); }
            set { SetValue(CompactModeVisibilityProperty, value); }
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
        public HamburgerMenu Owner {
            // The owner is kept through the GetOwner/SetOwner extensions, not in a field of this
            // class.
            get { return this.GetOwner<HamburgerMenu>(); }
        }
        HamburgerMenu ISupportOwner<HamburgerMenu>.Owner {
            get { return Owner; }
            set {
                var oldValue = Owner;
                // Assigning the same owner again does nothing, so OnOwnerChanged runs only on a
                // real change and gets the previous owner.
                if (oldValue == value)
                    return;
                this.SetOwner(value);
                OnOwnerChanged(oldValue);
            }
        }
        UIElement IVisualItem.Visual {
            get { return this; }
        }
        public HamburgerMenuBottomBarRadioButton() {
            // Subscriptions are made on Loaded and removed on Unloaded. This keeps the
            // property-descriptor hook and the static PaletteChanged event from referencing a
            // button that has left the visual tree.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }
        public override void OnApplyTemplate() {
            // Ties the SVG glyph state to IsChecked once the template exists.
            this.RegisterSvgStateUpdate(ToggleButton.IsCheckedProperty);
            base.OnApplyTemplate();
        }
        protected override void OnClick() {
            // With no owner, the fallback gives true and the click goes ahead. With an owner,
            // CanProcessItemClick can veto it, and then base.OnClick is skipped, so the button
            // neither toggles nor raises Click.
            if (!((IHamburgerMenu)Owner).Return(x => x.CanProcessItemClick(this), () => true))
                return;
            base.OnClick();
        }
        /// <summary>
        /// A hook for subclasses that runs after the new owner is stored.
        /// </summary>
        protected virtual void OnOwnerChanged(HamburgerMenu oldValue) { }
        protected virtual void OnUnloaded() { }
        /// <summary>
        /// The SVG state hook is registered again here because Unloaded removes it, so a button
        /// that re-enters the tree gets it back.
        /// </summary>
        protected virtual void OnLoaded() {
            this.RegisterSvgStateUpdate(ToggleButton.IsCheckedProperty);
        }
        void OnUnloaded(object sender, RoutedEventArgs e) {
            OnUnloaded();
            this.UnregisterSvgStateUpdate(ToggleButton.IsCheckedProperty);
            // Value-changed handlers added through DependencyPropertyDescriptor are kept by the
            // descriptor until removed, so this call must mirror the AddValueChanged in OnLoaded.
            DependencyPropertyDescriptor.FromProperty(Control.ForegroundProperty, typeof(Control)).RemoveValueChanged(this, OnGlyphColorChanged);
            BlendHelper2.PaletteChanged -= OnGlyphColorChanged;
        }
        void OnLoaded(object sender, RoutedEventArgs e) {
            // The subclass hook runs before the color subscriptions are attached.
            OnLoaded();
            DependencyPropertyDescriptor.FromProperty(Control.ForegroundProperty, typeof(Control)).AddValueChanged(this, OnGlyphColorChanged);
            BlendHelper2.PaletteChanged += OnGlyphColorChanged;
            // Recomputes on load, because Foreground or the palette may have changed while the
            // button was unloaded.
            UpdateActualGlyphColor();
        }
        protected virtual void UpdateActualGlyphColor() {
            // An explicit GlyphColor wins. Otherwise only a SolidColorBrush Foreground gives a
            // color. For example, with GlyphColor null and Foreground a red solid brush, red goes
            // to CalcPalette. A gradient or null Foreground gives Transparent.
            var color = GlyphColor.HasValue ? GlyphColor.Value :
                this.Foreground.Return(x => x as SolidColorBrush, () => null).Return(x => x.Color, () => Colors.Transparent);
            ActualGlyphColor = BlendHelper2.CalcPalette(color);
        }
        /// <summary>
        /// One handler serves both the Foreground change and the palette change, since each only
        /// needs a recomputation.
        /// </summary>
        void OnGlyphColorChanged(object sender, object args) {
            UpdateActualGlyphColor();
        }
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public new object Content {
            get { return base.Content; }
            set { base.Content = value; }
        }
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public new DataTemplate ContentTemplate {
            get { return base.ContentTemplate; }
            set { base.ContentTemplate = value; }
        }
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public new System.Windows.Controls.DataTemplateSelector ContentTemplateSelector {
            get { return base.ContentTemplateSelector; }
            set { base.ContentTemplateSelector = value; }
        }
    }
}
