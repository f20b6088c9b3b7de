/*
 * Names the real-time graph's theme resources and wraps one as a DevExpress theme key for use from
 * XAML.
 */
using System.Windows;
using DevExpress.Xpf.Utils.Themes;

namespace GaltaVan.Profiler.RealTime.Views {
    public enum GraphThemeKeys {
        SciChartThemeName,
        ChartBackground,
    }
    public class RealTimeGraphThemeKeyExtension : ThemeKeyExtensionBase<GraphThemeKeys> {
        public RealTimeGraphThemeKeyExtension(GraphThemeKeys resourceKey) {
            ResourceKey = resourceKey;
        }

        /// <summary>
        /// Lets XAML set ResourceKey as a property.
        /// </summary>
        public RealTimeGraphThemeKeyExtension() { }
    }
}
