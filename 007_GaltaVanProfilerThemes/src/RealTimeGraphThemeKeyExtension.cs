/*
 * Builds theme resource keys from GraphThemeKeys values for XAML, and picks the assembly where the
 * keyed resources are looked up.
 */
using DevExpress.Xpf.Utils.Themes;
using System.Windows;
using System.Windows.Markup;
using System.Reflection;

namespace GaltaVan.Profiler.Themes
{
    public class RealTimeGraphThemeKeyExtension : ThemeKeyExtensionBase<GraphThemeKeys>
    {
        public RealTimeGraphThemeKeyExtension(GraphThemeKeys resourceKey)
        {
            ResourceKey = resourceKey;
        }
        public RealTimeGraphThemeKeyExtension() { }
        public override Assembly Assembly
        {
            get 
            {
                // When TypeInTargetAssembly is set, that type's assembly is used. Otherwise the
                // assembly of this object's runtime type is used, so a subclass resolves to its
                // own assembly.
                if (TypeInTargetAssembly != null)
                {
                    return TypeInTargetAssembly.Assembly;
                }
                return GetType().Assembly; 
            }
        }
    }

    public enum GraphThemeKeys
    {
        SciChartThemeName,
        ChartBackground
    }
}
