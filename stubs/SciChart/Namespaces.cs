// Stand-in for SciChart: namespaces that the project names in using directives only.
namespace SciChart.Charting { internal static class NamespaceMarker { } }
namespace SciChart.Charting.Model.ChartSeries { internal static class NamespaceMarker { } }
namespace SciChart.Charting.Numerics { internal static class NamespaceMarker { } }
namespace SciChart.Charting.StrategyManager { internal static class NamespaceMarker { } }
namespace SciChart.Charting.Utility { internal static class NamespaceMarker { } }
namespace SciChart.Charting.ViewportManagers { internal static class NamespaceMarker { } }
namespace SciChart.Charting.Visuals.Axes.Helpers { internal static class NamespaceMarker { } }
namespace SciChart.Core.Extensions { internal static class NamespaceMarker { } }
