/*
 * Provides attached properties that turn on and tune a reveal highlight effect for any element.
 * Each property's change callback gets or creates the element's RevealHighlightBehavior and copies
 * the new value into it. Without a change there is no callback, so an element that keeps every
 * default never gets a behavior.
 */
using System.Windows;
using System.Windows.Media;
namespace DevExpress.Xpf.WindowsUI {
	using DevExpress.Xpf.WindowsUI.Internal;
	public static class RevealHighlightOptions {
		/// <summary>
		/// Defaults to Disabled. Setting Disabled on an element that never had another value does
		/// not change the value, so no behavior is created.
		/// </summary>
		public static readonly DependencyProperty ModeProperty = DependencyProperty.RegisterAttached(
		   "Mode", typeof(RevealHighlightEffectMode), typeof(RevealHighlightOptions), new PropertyMetadata(RevealHighlightEffectMode.Disabled, ModeChanged)
	   );
		/// <summary>
		/// The default comes from DefaultRevealHighlightPallete.HoverBackground, and the border
		/// color default comes from the same palette.
		/// </summary>
		public static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.RegisterAttached(
			"BackgroundColor", typeof(Color), typeof(RevealHighlightOptions), new PropertyMetadata(DefaultRevealHighlightPallete.HoverBackground, BackgroundColorChanged)
		);
		public static readonly DependencyProperty BorderColorProperty = DependencyProperty.RegisterAttached(
			"BorderColor", typeof(Color), typeof(RevealHighlightOptions), new PropertyMetadata(DefaultRevealHighlightPallete.HoverBorder, BorderColorChanged)
		);
		public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.RegisterAttached(
			"BorderThickness", typeof(Thickness), typeof(RevealHighlightOptions), new PropertyMetadata(DefaultRevealHighlightOptions.BorderThickness, BorderThicknessChanged)
		);
		public static RevealHighlightEffectMode GetMode(DependencyObject obj) {
			return (RevealHighlightEffectMode)obj.GetValue(ModeProperty);
		}
		public static void SetMode(DependencyObject obj, RevealHighlightEffectMode value) {
			obj.SetValue(ModeProperty, value);
		}
		/// <summary>
		/// GetOrCreateBehavior attaches a behavior on the first change, so setting any one of the
		/// four properties is enough to create it.
		/// </summary>
		static void ModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs args) {
			RevealHighlightBehavior.GetOrCreateBehavior(o).Mode = (RevealHighlightEffectMode)args.NewValue;
		}
		public static void SetBackgroundColor(DependencyObject element, Color value) {
			element.SetValue(BackgroundColorProperty, value);
		}
		public static Color GetBackgroundColor(DependencyObject element) {
			return (Color)element.GetValue(BackgroundColorProperty);
		}
		static void BackgroundColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs args) {
			RevealHighlightBehavior.GetOrCreateBehavior(o).BackgroundColor = (Color)args.NewValue;
		}
		public static void SetBorderColor(DependencyObject element, Color value) {
			element.SetValue(BorderColorProperty, value);
		}
		public static Color GetBorderColor(DependencyObject element) {
			return (Color)element.GetValue(BorderColorProperty);
		}
		static void BorderColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs args) {
			RevealHighlightBehavior.GetOrCreateBehavior(o).BorderColor = (Color)args.NewValue;
		}
		public static void SetBorderThickness(DependencyObject element, Thickness value) {
			element.SetValue(BorderThicknessProperty, value);
		}
		public static Thickness GetBorderThickness(DependencyObject element) {
			return (Thickness)element.GetValue(BorderThicknessProperty);
		}
		/// <summary>
		/// Like the other callbacks, this passes on only the new value; a behavior created here
		/// keeps its own defaults for properties that were never changed.
		/// </summary>
		static void BorderThicknessChanged(DependencyObject o, DependencyPropertyChangedEventArgs args) {
			RevealHighlightBehavior.GetOrCreateBehavior(o).BorderThickness = (Thickness)args.NewValue;
		}
	}
}
