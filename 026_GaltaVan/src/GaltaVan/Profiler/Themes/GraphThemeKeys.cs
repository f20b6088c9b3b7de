/*
 * Graph theme keys: a chart theme name and the chart background.
 */
namespace GaltaVan.Profiler.Themes
{
    public enum GraphThemeKeys
    {
        SciChartThemeName,
        ChartBackground
    }
}
