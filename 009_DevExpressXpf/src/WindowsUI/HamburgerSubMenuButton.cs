/*
 * A hamburger menu button for a submenu that carries glyph settings as dependency properties and
 * opens its owner's flyout when clicked. A click first asks the owner whether it may be processed,
 * then runs the base click, then shows the flyout. ActualGlyphColor is derived from GlyphColor, or
 * from a solid Foreground when GlyphColor is null, and is passed through BlendHelper2.CalcPalette.
 * The button recalculates that color when GlyphColor changes, and while loaded also when
 * Foreground or the palette changes. OnLoaded subscribes to those two sources and OnUnloaded
 * removes both subscriptions, so the two calls must stay paired.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Drawing;
using DevExpress.Utils;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Core;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core.Commands;
using DevExpress.Xpf.Core.Internal;
using DevExpress.Xpf.Editors.Flyout.Native;
using DevExpress.Xpf.Editors.Flyout;

namespace DevExpress.Xpf.WindowsUI {
    public class HamburgerSubMenuButton : HamburgerMenuButtonBase<HamburgerSubMenu>, IGlyphElement {
		public static readonly DependencyProperty GlyphProperty;
		public static readonly DependencyProperty GlyphTemplateProperty;
        public static readonly DependencyProperty GlyphWidthProperty;
        public static readonly DependencyProperty GlyphHeightProperty;
		public static readonly DependencyProperty GlyphStretchProperty;
		public static readonly DependencyProperty IsSelectedProperty;
        public static readonly DependencyProperty AllowGlyphThemingProperty;
        public static readonly DependencyProperty GlyphColorProperty;
        public static readonly DependencyProperty ActualGlyphColorProperty;
        /// <summary>
        /// Write key for the read-only ActualGlyphColor; only code holding this key, here the
        /// protected setter, can assign the value.
        /// </summary>
        static readonly DependencyPropertyKey ActualGlyphColorPropertyKey;
        /// <summary>
        /// Glyph and GlyphTemplate are flagged AffectsParentMeasure, so swapping a glyph
        /// re-measures the parent panel. The glyph defaults to 24 by 24 with Uniform stretch. Both
        /// GlyphColor and ActualGlyphColor route their changes into UpdateActualGlyphColor.
        /// </summary>
        static HamburgerSubMenuButton() {
            var dProp = DependencyPropertyRegistrator<HamburgerSubMenuButton>.New()
                .OverrideDefaultStyleKey()
                .Register(x => x.Glyph, out GlyphProperty, null, FrameworkPropertyMetadataOptions.AffectsParentMeasure)
                .Register(x => x.GlyphTemplate, out GlyphTemplateProperty, null, FrameworkPropertyMetadataOptions.AffectsParentMeasure)
                .Register(x => x.GlyphWidth, out GlyphWidthProperty, 24d)
                .Register(x => x.GlyphHeight, out GlyphHeightProperty, 24d)
                .Register(x => x.GlyphStretch, out GlyphStretchProperty, Stretch.Uniform)
                .Register(x => x.IsSelected, out IsSelectedProperty, false)
                .Register(x => x.GlyphColor, out GlyphColorProperty, null, 
                    (d, e) => d.UpdateActualGlyphColor())
                .RegisterReadOnly(x => x.ActualGlyphColor, out ActualGlyphColorPropertyKey, out ActualGlyphColorProperty, Colors.Transparent, 
                    (d, e) => d.UpdateActualGlyphColor())
                .Register(x => x.AllowGlyphTheming, out AllowGlyphThemingProperty, false);
        }
        public bool IsSelected {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
		[TypeConverter(typeof(DevExpress.Xpf.Core.Internal.SvgImageSourceConverter))]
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
        /// <summary>
        /// Null means no explicit color, so the glyph color comes from Foreground instead.
        /// </summary>
        public Color? GlyphColor {
            get { return (Color?)GetValue(GlyphColorProperty); }
            set { SetValue(GlyphColorProperty, value); }
        }
        public Color ActualGlyphColor {
            get { return (Color)GetValue(ActualGlyphColorProperty); }
            protected set { SetValue(ActualGlyphColorPropertyKey, value); }
        }
        /// <summary>
        /// Gives the base class this type's IsSelected property to use as its selection key.
        /// </summary>
        protected override DependencyProperty IsSelectedKey {
            get { return IsSelectedProperty; }
        }
        /// <summary>
        /// With no owner the click is allowed (fallback true), the base click still runs, and Do
        /// skips ShowFlyout. If the owner refuses, neither the base click nor the flyout happens.
        /// </summary>
        protected override void OnClick() {
            if(!Owner.Return(x => x.CanProcessItemClick(this), () => true))
                return;
            base.OnClick(); 
            Owner.Do(x => x.ShowFlyout());
        }
        /// <summary>
        /// Picks the palette source by precedence: GlyphColor if set, otherwise Foreground's color
        /// when it is a SolidColorBrush, otherwise Transparent, for example when Foreground is a
        /// gradient brush or null.
        /// </summary>
        protected virtual void UpdateActualGlyphColor() {
            var palette = GlyphColor.HasValue ? GlyphColor.Value :
                ((Foreground as SolidColorBrush).Return(x => x.Color, () => Colors.Transparent));
            ActualGlyphColor = BlendHelper2.CalcPalette(palette);
        }
        /// <summary>
        /// Takes object parameters so one method can be attached to both the Foreground
        /// value-changed notification and PaletteChanged.
        /// </summary>
        void OnGlyphColorChanged(object sender, object args) {
            UpdateActualGlyphColor();
        }
        /// <summary>
        /// Foreground has no change callback on this class, so a property descriptor observes it.
        /// The immediate update picks up any change that happened while the button was unloaded.
        /// </summary>
        protected override void OnLoaded() {
            base.OnLoaded();
            System.ComponentModel.DependencyPropertyDescriptor
                .FromProperty(Control.ForegroundProperty, typeof(Control))
                .AddValueChanged(this, OnGlyphColorChanged);
            BlendHelper2.PaletteChanged += OnGlyphColorChanged;
            UpdateActualGlyphColor();
        }
        /// <summary>
        /// A DependencyPropertyDescriptor.AddValueChanged subscription keeps a strong reference to
        /// the element until it is removed, so removing it here, together with the palette handler,
        /// lets an unloaded button be released.
        /// </summary>
        protected override void OnUnloaded() {
            base.OnUnloaded();
            System.ComponentModel.DependencyPropertyDescriptor
                .FromProperty(Control.ForegroundProperty, typeof(Control))
                .RemoveValueChanged(this, OnGlyphColorChanged);
            BlendHelper2.PaletteChanged -= OnGlyphColorChanged;
        }
    }
}
