// Stand-in for yFiles: namespaces that the project names in using directives only.
namespace yWorks.Algorithms { internal static class NamespaceMarker { } }
namespace yWorks.yFiles.Algorithms.ViewMetrics { internal static class NamespaceMarker { } }
namespace yWorks.yFiles.Util { internal static class NamespaceMarker { } }
