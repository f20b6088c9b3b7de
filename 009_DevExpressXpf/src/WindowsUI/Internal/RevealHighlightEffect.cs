/*
 * Wraps a compiled pixel shader, loaded once from an assembly resource, as a WPF `ShaderEffect`.
 * Four brush inputs map to sampler registers 0–3 and five values map to constant registers 1–5.
 * `RevealHighlightBehavior` fills every property in `CreateEffect` before assigning the effect to
 * an element.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using DevExpress.Utils;

namespace DevExpress.Xpf.WindowsUI.Internal
{
    internal class RevealHighlightEffect : ShaderEffect
    {
        /// <summary>
        /// Sampler indices must match the order in which the compiled shader declares its samplers;
        /// changing one swaps the textures the shader reads.
        /// </summary>
        public static readonly DependencyProperty InputProperty =
            RegisterPixelShaderSamplerProperty("Input", typeof(RevealHighlightEffect), 0);

        public static readonly DependencyProperty BackgroundBrushProperty =
            RegisterPixelShaderSamplerProperty("BackgroundBrush", typeof(RevealHighlightEffect), 1);

        public static readonly DependencyProperty BorderBrushProperty =
            RegisterPixelShaderSamplerProperty("BorderBrush", typeof(RevealHighlightEffect), 2);

        public static readonly DependencyProperty MaskBorderProperty =
            RegisterPixelShaderSamplerProperty("MaskBorder", typeof(RevealHighlightEffect), 3);

        /// <summary>
        /// Constant registers start at 1 because register 0 holds the texture-coordinate
        /// derivatives set in the constructor. Point and Size values reach the shader as two float
        /// components.
        /// </summary>
        public static readonly DependencyProperty MousePositionProperty =
            DependencyProperty.Register("MousePosition", typeof(Point), typeof(RevealHighlightEffect),
                new UIPropertyMetadata(new Point(), PixelShaderConstantCallback(1)));

        public static readonly DependencyProperty HoverRadiusProperty =
            DependencyProperty.Register("HoverRadius", typeof(double), typeof(RevealHighlightEffect),
                new UIPropertyMetadata(0.0, PixelShaderConstantCallback(2)));

        public static readonly DependencyProperty InputTopLeftProperty =
            DependencyProperty.Register("InputTopLeft", typeof(Point), typeof(RevealHighlightEffect),
                new UIPropertyMetadata(new Point(), PixelShaderConstantCallback(3)));

        public static readonly DependencyProperty InputSizeProperty =
            DependencyProperty.Register("InputSize", typeof(Size), typeof(RevealHighlightEffect),
                new UIPropertyMetadata(new Size(), PixelShaderConstantCallback(4)));

        public static readonly DependencyProperty BorderRadiusProperty =
            DependencyProperty.Register("BorderRadius", typeof(double), typeof(RevealHighlightEffect),
                new UIPropertyMetadata(0.0, PixelShaderConstantCallback(5)));


        /// <summary>
        /// A single `PixelShader` is shared by all instances and loaded in the static constructor.
        /// </summary>
        private static readonly PixelShader pixelShader;
        static RevealHighlightEffect()
        {
            pixelShader = new PixelShader();
            pixelShader.UriSource = AssemblyHelper.GetResourceUri(typeof(RevealHighlightEffect).Assembly, "WindowsUI/Implementation/FluentDesign/Reveal/Internal/ShaderEffectsCompiled/RevealHighlightEffect.ps");
        }
        public RevealHighlightEffect()
        {
            // WPF writes the partial derivatives of the texture coordinates into constant register
            // 0.
            DdxUvDdyUvRegisterIndex = 0;
            PixelShader = pixelShader;
            // The property callbacks fire only on change, so every property is pushed once here to
            // give the shader its default values.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(BackgroundBrushProperty);
            UpdateShaderValue(BorderBrushProperty);
            UpdateShaderValue(MaskBorderProperty);
            UpdateShaderValue(MousePositionProperty);
            UpdateShaderValue(HoverRadiusProperty);
            UpdateShaderValue(InputTopLeftProperty);
            UpdateShaderValue(InputSizeProperty);
            UpdateShaderValue(BorderRadiusProperty);
        }

        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }
        public Brush BackgroundBrush
        {
            get { return (Brush)GetValue(BackgroundBrushProperty); }
            set { SetValue(BackgroundBrushProperty, value); }
        }
        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }
        public Brush MaskBorder
        {
            get { return (Brush)GetValue(MaskBorderProperty); }
            set { SetValue(MaskBorderProperty, value); }
        }
        public Point MousePosition
        {
            get { return (Point)GetValue(MousePositionProperty); }
            set { SetValue(MousePositionProperty, value); }
        }
        public double HoverRadius
        {
            get { return (double)GetValue(HoverRadiusProperty); }
            set { SetValue(HoverRadiusProperty, value); }
        }
        public Point InputTopLeft
        {
            get { return (Point)GetValue(InputTopLeftProperty); }
            set { SetValue(InputTopLeftProperty, value); }
        }
        public Size InputSize
        {
            get { return (Size)GetValue(InputSizeProperty); }
            set { SetValue(InputSizeProperty, value); }
        }
        public double BorderRadius
        {
            get { return (double)GetValue(BorderRadiusProperty); }
            set { SetValue(BorderRadiusProperty, value); }
        }
    }
}
