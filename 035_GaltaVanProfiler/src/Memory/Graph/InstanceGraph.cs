/*
 * Declares a predicate callback over a root graph path that returns a Boolean.
 */
using System;

using GaltaVan.Profiler.Memory.Graph;

namespace GaltaVan.Profiler.Memory.Graph
{
  public delegate Boolean RootPathCallback<T>(RootGraphPath<T> path) where T : IEquatable<T>;
}
