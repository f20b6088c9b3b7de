/*
 * Keeps per-element state for a reveal-highlight shader effect and builds that effect on request.
 * An element gets its behavior lazily through the attached Instance property. While its mode is
 * not Disabled, the behavior registers on Loaded with a shared `RevealHighlightBehaviorsPanel`
 * found among its visual ancestors, and that panel drives `CreateEffect`, `ClearEffect` and the
 * press animation from mouse input. `CreateEffect` renders three off-screen Borders through
 * `VisualBrush`es and passes them, with DPI-scaled positions and sizes, into a
 * `RevealHighlightEffect`. Mode changes reach the panel through a deferred dispatcher call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Threading;
using DevExpress.Xpf.Core.Native;

namespace DevExpress.Xpf.WindowsUI.Internal
{
    internal class RevealHighlightBehavior : DependencyObject
    {
        /// <summary>
        /// Attached slot that holds the behavior for each element; `GetOrCreateBehavior` reads and
        /// fills it.
        /// </summary>
        public static readonly DependencyProperty InstanceProperty =
            DependencyProperty.RegisterAttached("Instance", typeof(RevealHighlightBehavior), typeof(RevealHighlightBehavior), new PropertyMetadata(null));

        /// <summary>
        /// `SetBindings` binds this to the associated Border's or Control's `BorderThickness`, so
        /// it tracks the element. For any other element type it keeps its default.
        /// </summary>
        public static readonly DependencyProperty AssociatedBorderThicknessProperty =
            DependencyProperty.Register("AssociatedBorderThickness", typeof(Thickness), typeof(RevealHighlightBehavior));

        /// <summary>
        /// Resolved lazily by `FindBehaviorsPanel` and cached once it is non-null.
        /// </summary>
        private RevealHighlightBehaviorsPanel behaviorsPanel;
        private FrameworkElement associatedObject;
        private RevealHighlightEffectMode mode;
        /// <summary>
        /// Pending deferred mode notification. It is aborted if `Mode` changes again before it
        /// runs.
        /// </summary>
        private DispatcherOperation modeChangedOperation;

        public static void SetInstance(DependencyObject element, RevealHighlightBehavior value)
        {
            element.SetValue(InstanceProperty, value);
        }
        public static RevealHighlightBehavior GetInstance(DependencyObject element)
        {
            return (RevealHighlightBehavior)element.GetValue(InstanceProperty);
        }
        /// <summary>
        /// Returns the existing behavior or creates one in Disabled mode, so a new behavior stays
        /// inert until `Mode` is set. The object must be a `FrameworkElement`, because the
        /// constructor subscribes to its Loaded and Unloaded events.
        /// </summary>
        public static RevealHighlightBehavior GetOrCreateBehavior(DependencyObject obj)
        {
            var result = GetInstance(obj);
            if (result != null)
                return result;
            result = new RevealHighlightBehavior(obj as FrameworkElement, RevealHighlightEffectMode.Disabled);
            SetInstance(obj, result);
            return result;
        }

        /// <summary>
        /// A mode passed here does not call `OnModeChanged`, so a non-Disabled behavior joins the
        /// panel only when the element raises Loaded. Bindings are set before the event hooks.
        /// </summary>
        public RevealHighlightBehavior(FrameworkElement associatedObject, RevealHighlightEffectMode mode)
        {
            this.associatedObject = associatedObject;
            this.mode = mode;
            SetBindings();
            this.associatedObject.Loaded += OnLoadedAssociatedObject;
            this.associatedObject.Unloaded += OnUnloadedAssociatedObject;
        }

        public FrameworkElement AssociatedObject { get { return associatedObject; } }
        public RevealHighlightBehaviorsPanel BehaviorsPanel { get { return behaviorsPanel; } }
        public RevealHighlightEffectMode Mode
        {
            get { return mode; }
            set
            {
                // Repeated assignments of the same mode schedule no dispatcher work.
                if (mode == value)
                    return;
                mode = value;
                OnModeChanged();
            }
        }
        public Color BorderColor { get; set; }
        public Color BackgroundColor { get; set; }
        /// <summary>
        /// When set, this overrides every element-derived thickness in `ActualBorderThickness`.
        /// </summary>
        public Thickness? BorderThickness { get; set; }
        public RevealHighlightEffect Effect { get; set; }
        public FrameworkElement HighlightBorder { get; set; }
        public AnimationLayer AnimationLayer { get; set; }

        /// <summary>
        /// Only a Border supplies corner radii; any other element gets zero radii.
        /// </summary>
        public CornerRadius CornerRadius
        {
            get { return associatedObject is Border ? ((Border)associatedObject).CornerRadius : new CornerRadius(); }
        }
        public Thickness AssociatedBorderThickness
        {
            get { return (Thickness)GetValue(AssociatedBorderThicknessProperty); }
        }

        /// <summary>
        /// Priority order: zero thickness unless the Border flag is set, then the explicit
        /// `BorderThickness`, then the element's locally set thickness (read through the bound
        /// `AssociatedBorderThickness`), and finally the `RevealHighlightOptions` attached value.
        /// </summary>
        public Thickness ActualBorderThickness
        {
            get
            {
                if (!Mode.HasFlag(RevealHighlightEffectMode.Border))
                    return new Thickness();
                if (BorderThickness.HasValue)
                    return BorderThickness.Value;
                if (associatedObject.ReadLocalValue(Border.BorderThicknessProperty) != DependencyProperty.UnsetValue)
                    return AssociatedBorderThickness;
                return RevealHighlightOptions.GetBorderThickness(associatedObject);
            }
        }
        /// <summary>
        /// The default Color returned when the flag is off is the "no background" value that
        /// `CreateEffect` compares against.
        /// </summary>
        public Color ActualBackgroundColor
        {
            get
            {
                if (Mode.HasFlag(RevealHighlightEffectMode.Background))
                    return RevealHighlightOptions.GetBackgroundColor(associatedObject);
                return new Color();
            }
        }
        public Color ActualBorderColor
        {
            get
            {
                if (Mode.HasFlag(RevealHighlightEffectMode.Border))
                    return RevealHighlightOptions.GetBorderColor(associatedObject);
                return new Color();
            }
        }
        /// <summary>
        /// Returns false and leaves `Effect` untouched when neither colour applies. The background
        /// is drawn only when `shouldCreateBackground` is true; the panel passes true only for the
        /// primary behavior. Coordinates are multiplied by the X scale for both axes. For example,
        /// with scale 1.5 a mouse position of (100, 40) becomes (150, 60). The same `Effect`
        /// instance is reused across calls and reassigned to the element each time.
        /// </summary>
        public bool CreateEffect(Point mousePosition, bool shouldCreateBackground)
        {
            var background = ActualBackgroundColor;
            var borderBrush = ActualBorderColor;
            var hasBackground = background != new Color() && shouldCreateBackground;
            var hasBorderBrush = borderBrush != new Color();
            if (!hasBorderBrush && !hasBackground)
                return false;
            if (Effect == null)
                Effect = new RevealHighlightEffect();
            var scale = ScreenHelper.GetScaleX(associatedObject);
            // The element's top-left corner in the coordinates of its window, which is later
            // scaled like the mouse position.
            var inputTopLeft = associatedObject.TranslatePoint(new Point(), Window.GetWindow(associatedObject));
            var inputSize = associatedObject.RenderSize;
            var thickness = ActualBorderThickness;
            var borderRadius = CornerRadius;
            // Kept in a property because `AnimationLayer` animates the named gradient stops inside
            // this border.
            HighlightBorder = CreateBackgroundBorder(hasBackground, background, inputSize, thickness, borderRadius);
            Effect.MousePosition = new Point(mousePosition.X * scale, mousePosition.Y * scale);
            Effect.HoverRadius = DefaultRevealHighlightOptions.HoverRadius;
            Effect.BackgroundBrush = CreateVisualBrush(HighlightBorder);
            Effect.BorderBrush = CreateVisualBrush(CreateBorderBrushBorder(hasBorderBrush, borderBrush, inputSize, thickness, borderRadius));
            Effect.MaskBorder = CreateVisualBrush(CreateMaskBorder(inputSize, thickness, borderRadius));
            Effect.InputTopLeft = new Point(inputTopLeft.X * scale, inputTopLeft.Y * scale);
            Effect.InputSize = new Size(AssociatedObject.ActualWidth * scale, AssociatedObject.ActualHeight * scale);
            Effect.BorderRadius = DefaultRevealHighlightOptions.BorderRadius;
            AssociatedObject.Effect = Effect;
            // An `AnimationLayer` exists only when a background was drawn; otherwise
            // `CreateAnimation`, `CompleteAnimation` and `StopAnimation` do nothing.
            AnimationLayer = hasBackground ? new AnimationLayer(HighlightBorder) : null;
            return true;
        }
        public void ClearEffect()
        {
            AssociatedObject.Effect = null;
        }
        /// <summary>
        /// Builds a press animation in five keyframe groups: one at time zero, then four more each
        /// a quarter of `PressedAnimationDuration` apart. The two inner stops move outward from
        /// offsets 0.15/0.2 to 1 while fading back to the base colour. For example, with base alpha
        /// 80: `difference` is 20 and `smallDifference` is 13, so the light alpha goes 160, 140,
        /// 120, 100, 80 and the dark alpha goes 132, 119, 106, 93, 80.
        /// </summary>
        public void CreateAnimation()
        {
            if (AnimationLayer == null)
                return;
            var baseColor = RevealHighlightOptions.GetBackgroundColor(associatedObject);
            byte difference = (byte)(baseColor.A / 4);
            byte smallDifference = (byte)(baseColor.A / 6);
            var animationSpeedFactor = 4;
            var lightColor = Color.FromArgb((byte)(baseColor.A + difference * animationSpeedFactor), baseColor.R, baseColor.G, baseColor.B);
            var darkColor = Color.FromArgb((byte)(baseColor.A + smallDifference * animationSpeedFactor), baseColor.R, baseColor.G, baseColor.B);
            var duration = DefaultRevealHighlightOptions.PressedAnimationDuration;
            // Stopping the running storyboard first lets a new press restart the animation instead
            // of stacking two storyboards.
            AnimationLayer.StopStoryboard();
            var storyboard = AnimationLayer.CreateStoryboard();
            var partialDuration = TimeSpan.FromMilliseconds(duration.TotalMilliseconds / animationSpeedFactor);
            var currentPartialDuration = TimeSpan.Zero;
            // These names must match those registered in `CreateGradientBackgroundBrush`. The
            // third stop, at offset 1, is not animated.
            var stop0Name = CreateStopName(0);
            var stop1Name = CreateStopName(1);

            storyboard.AnimateGradientColor(stop0Name, lightColor, currentPartialDuration, TimeSpan.Zero);
            storyboard.AnimateGradientOffset(stop0Name, 0.15, currentPartialDuration, TimeSpan.Zero);
            storyboard.AnimateGradientColor(stop1Name, darkColor, currentPartialDuration, TimeSpan.Zero);
            storyboard.AnimateGradientOffset(stop1Name, 0.2, currentPartialDuration, TimeSpan.Zero);
            currentPartialDuration += partialDuration;
            lightColor.A -= difference;
            darkColor.A -= smallDifference;
            storyboard.AnimateGradientColor(stop0Name, lightColor, currentPartialDuration, partialDuration);
            storyboard.AnimateGradientOffset(stop0Name, 0.4, currentPartialDuration, partialDuration);
            storyboard.AnimateGradientColor(stop1Name, darkColor, currentPartialDuration, partialDuration);
            storyboard.AnimateGradientOffset(stop1Name, 0.45, currentPartialDuration, partialDuration);
            currentPartialDuration += partialDuration;
            lightColor.A -= difference;
            darkColor.A -= smallDifference;
            storyboard.AnimateGradientColor(stop0Name, lightColor, currentPartialDuration, partialDuration);
            storyboard.AnimateGradientOffset(stop0Name, 0.6, currentPartialDuration, partialDuration);
            storyboard.AnimateGradientColor(stop1Name, darkColor, currentPartialDuration, partialDuration);
            storyboard.AnimateGradientOffset(stop1Name, 0.65, currentPartialDuration, partialDuration);
            currentPartialDuration += partialDuration;
            lightColor.A -= difference;
            darkColor.A -= smallDifference;
            storyboard.AnimateGradientColor(stop0Name, lightColor, currentPartialDuration, partialDuration);
            storyboard.AnimateGradientOffset(stop0Name, 0.8, currentPartialDuration, partialDuration);
            storyboard.AnimateGradientColor(stop1Name, darkColor, currentPartialDuration, partialDuration);
            storyboard.AnimateGradientOffset(stop1Name, 0.85, currentPartialDuration, partialDuration);
            currentPartialDuration += partialDuration;
            storyboard.AnimateGradientColor(stop0Name, baseColor, currentPartialDuration, partialDuration);
            storyboard.AnimateGradientOffset(stop0Name, 1, currentPartialDuration, partialDuration);
            storyboard.AnimateGradientColor(stop1Name, baseColor, currentPartialDuration, partialDuration);
            storyboard.AnimateGradientOffset(stop1Name, 1, currentPartialDuration, partialDuration);
            storyboard.Start();
        }
        public void CompleteAnimation()
        {
            if (AnimationLayer != null)
                AnimationLayer.CompleteStoryboard();
        }
        public void StopAnimation()
        {
            if (AnimationLayer != null)
                AnimationLayer.StopStoryboard();
        }
        /// <summary>
        /// The panel is notified at Loaded priority and reads `Mode` itself when that happens.
        /// Aborting any pending call means only the latest change is delivered.
        /// </summary>
        private void OnModeChanged()
        {
            modeChangedOperation?.Abort();
            modeChangedOperation = Dispatcher.BeginInvoke(new Action(() =>
            {
                FindBehaviorsPanel();
                if (behaviorsPanel != null)
                    behaviorsPanel.OnModeChanged(this);
                modeChangedOperation = null;
            }), DispatcherPriority.Loaded);
        }
        private Border CreateBackgroundBorder(bool hasBackground, Color color, Size size, Thickness thickness, CornerRadius cornerRadius)
        {
            var result = CreateBorder(size, thickness, cornerRadius);
            // Offsets 0, 0.2 and 1 create stops named stop0, stop1 and stop2, which
            // `CreateAnimation` targets by name.
            result.Background = hasBackground ? CreateGradientBackgroundBrush(result, color, new double[] { 0, 0.2, 1 }) : Brushes.Transparent;
            return result;
        }
        private Border CreateBorderBrushBorder(bool hasBorderBrush, Color color, Size size, Thickness thickness, CornerRadius cornerRadius)
        {
            var result = CreateBorder(size, thickness, cornerRadius);
            result.BorderBrush = hasBorderBrush ? CreateGradientBorderBrush(color) : Brushes.Transparent;
            result.Background = Brushes.Transparent;
            return result;
        }
        private Border CreateMaskBorder(Size size, Thickness thickness, CornerRadius cornerRadius)
        {
            var result = CreateBorder(size, thickness, cornerRadius);
            result.BorderBrush = Brushes.White;
            return result;
        }
        private string CreateStopName(int index)
        {
            return string.Format("stop{0}", index);
        }
        /// <summary>
        /// Overriding the default style and clearing `Style` keep theme styles from altering this
        /// off-screen border. Its own `NameScope` lets each border register stop0… without name
        /// clashes.
        /// </summary>
        private Border CreateBorder(Size size, Thickness thickness, CornerRadius cornerRadius)
        {
            var result = new Border();
            result.OverridesDefaultStyle = true;
            result.Style = null;
            NameScope.SetNameScope(result, new NameScope());
            result.Width = size.Width;
            result.Height = size.Height;
            result.BorderThickness = thickness;
            result.CornerRadius = cornerRadius;
            return result;
        }
        private Brush CreateGradientBorderBrush(Color color)
        {
            var result = new RadialGradientBrush();
            result.GradientStops.Add(new GradientStop(Colors.Transparent, 0));
            result.GradientStops.Add(new GradientStop(color, 1));
            return result;
        }
        /// <summary>
        /// Each stop is registered by name on the element so storyboards can target it.
        /// </summary>
        private Brush CreateGradientBackgroundBrush(FrameworkElement element, Color color, params double[] offsets)
        {
            var result = new RadialGradientBrush();
            var collection = result.GradientStops;
            for (int i = 0; i < offsets.Length; i++)
            {
                var gradientStop = new GradientStop(color, offsets[i]);
                collection.Add(gradientStop);
                element.RegisterName(CreateStopName(i), gradientStop);
            }
            return result;
        }
        private VisualBrush CreateVisualBrush(Visual visual)
        {
            var result = new VisualBrush(visual);
            // The borders are not part of any visual tree. `AutoLayoutContent` makes the brush
            // measure and arrange them before they are rendered.
            result.AutoLayoutContent = true;
            return result;
        }
        /// <summary>
        /// For element types other than Border and Control, no binding is created, so
        /// `AssociatedBorderThickness` keeps its default.
        /// </summary>
        private void SetBindings()
        {
            if (associatedObject is Border)
            {
                var borderThicknessBinding = new Binding();
                borderThicknessBinding.Path = new PropertyPath(Border.BorderThicknessProperty);
                borderThicknessBinding.Source = associatedObject;
                BindingOperations.SetBinding(this, AssociatedBorderThicknessProperty, borderThicknessBinding);
            }
            else if (associatedObject is Control)
            {
                var borderThicknessBinding = new Binding();
                borderThicknessBinding.Path = new PropertyPath(Control.BorderThicknessProperty);
                borderThicknessBinding.Source = associatedObject;
                BindingOperations.SetBinding(this, AssociatedBorderThicknessProperty, borderThicknessBinding);
            }
        }
        /// <summary>
        /// Disabled behaviors never register. A Border whose Background is null is not hit-testable
        /// in WPF, so an unbound null Background is replaced with Transparent. `SetCurrentValue`
        /// keeps styles and local values in control.
        /// </summary>
        private void OnLoadedAssociatedObject(object sender, RoutedEventArgs e)
        {
            if (mode == RevealHighlightEffectMode.Disabled)
                return;
            var border = AssociatedObject as Border;
            if (border != null && border.Background == null && !BindingOperations.IsDataBound(border, Border.BackgroundProperty))
                border.SetCurrentValue(Border.BackgroundProperty, Brushes.Transparent);
            FindBehaviorsPanel();
            if (behaviorsPanel != null)
                behaviorsPanel.OnLoadedAssociatedObject(this);
        }
        /// <summary>
        /// Runs regardless of mode, but only if a panel was found earlier. The panel reference
        /// stays cached for the next load.
        /// </summary>
        private void OnUnloadedAssociatedObject(object sender, RoutedEventArgs e)
        {
            if (behaviorsPanel != null)
                behaviorsPanel.OnUnloadedAssociatedObject(this);
        }
        /// <summary>
        /// The panel can stay null while the element has no visual parent; a later call retries the
        /// search.
        /// </summary>
        private void FindBehaviorsPanel()
        {
            if (behaviorsPanel != null)
                return;
            behaviorsPanel = RevealHighlightBehaviorsPanel.FindOrCreate(associatedObject);
        }
    }
}
