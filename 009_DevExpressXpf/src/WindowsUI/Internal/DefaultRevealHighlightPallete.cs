/*
 * Fixed semi-transparent white colors for the hover highlight, the border being more opaque (alpha
 * 69) than the background (alpha 48).
 */
using System.Windows.Media;

namespace DevExpress.Xpf.WindowsUI.Internal {
    internal class DefaultRevealHighlightPallete {
        static Color hoverBackground = Color.FromArgb(48, 255, 255, 255);
        static Color hoverBorder = Color.FromArgb(69, 255, 255, 255);
        public static Color HoverBackground { get { return hoverBackground; } }
        public static Color HoverBorder { get { return hoverBorder; } }
    }
}
