using System;

using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Profiler.Memory.Graph.Collections;
using static GaltaVan.Profiler.Memory.Graph.GraphNode;

namespace GaltaVan.Profiler.Memory.Graph
{
  /// <summary>
  /// Called for each root path found; the Boolean result is returned to the walker.
  /// </summary>
  public delegate Boolean RootPathCallback<T>(RootGraphPath<T> path) where T : IEquatable<T>;
}
