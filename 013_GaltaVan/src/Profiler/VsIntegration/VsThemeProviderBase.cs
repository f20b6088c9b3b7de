using System.Drawing;

using Microsoft.VisualStudio.Shell.Interop;

namespace GaltaVan.Profiler.VsIntegration
{
    public class VsThemeProviderBase
    {
        /// <summary>
        /// Squared distances are compared directly; no square root is needed because only their
        /// order matters.
        /// </summary>
        protected static string GetMatchingThemeName(Color background, Color menuBeginColor, Color menuEndColor)
        {
            //
            // NOTE: This is a very "hackish" way to detect VS color theme, since it primarily use colors to validate combinations (and not themes)
            //       To understand distance, refer to: https://en.wikipedia.org/wiki/Euclidean_distance#Squared_Euclidean_distance

            int lightColorNameDistance = GetColorDistance(background, LightAndBlueBackground);
            // White is the background for both the light and blue themes, so the menu colours have
            // to tell those two apart.
            int darkColorNameDistance = GetColorDistance(background, DarkBackground);
            //
            // NOTE: If the color theme is neither blue or light or dark (i.e. "High contrast one, two, three, etc.")
            //       we will use "VS2019Light"
            if (darkColorNameDistance < lightColorNameDistance)
            {
                return "VS2019Dark";
            }

            // The midpoint of the menu gradient is compared with each theme's menu colour.
            Color menuAverageColor = GetAverageColor(menuBeginColor, menuEndColor);
            int lightColorNameMenuDistance = GetColorDistance(menuAverageColor, LightMenuBackground);
            int blueColorNameMenuDistance = GetColorDistance(menuAverageColor, BlueMenuBackground);
            if (blueColorNameMenuDistance < lightColorNameMenuDistance)
            {
                return "VS2019Blue";
            }

            return "VS2019Light";
        }

        private static int GetColorDistance(Color c1, Color c2)
        {
            int rDistance = c1.R - c2.R;
            int gDistance = c1.G - c2.G;
            int bDistance = c1.B - c2.B;

            // Largest value is 3 * 255 * 255 = 195075, which fits in an int.
            return rDistance * rDistance + gDistance * gDistance + bDistance * bDistance;
        }

        private static Color GetAverageColor(Color c1, Color c2)
        {
            // Integer division rounds down, so 0xf6 and 0xf7 average to 0xf6.
            return Color.FromArgb(
            (c1.A + c2.A) / 2,
            (c1.R + c2.R) / 2,
            (c1.G + c2.G) / 2,
            (c1.B + c2.B) / 2);
        }

        private static readonly Color LightAndBlueBackground = Color.FromArgb(0xff, 0xff, 0xff);
        private static readonly Color LightMenuBackground = Color.FromArgb(0xf6, 0xf6, 0xf6);
        private static readonly Color BlueMenuBackground = Color.FromArgb(0xea, 0xf0, 0xff);
        private static readonly Color DarkBackground = Color.FromArgb(0x25, 0x25, 0x25);

        public IVsUIShell UiShell { get; set; }
    }
}
