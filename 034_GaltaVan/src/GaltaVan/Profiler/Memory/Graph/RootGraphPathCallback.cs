/*
 * Callback that receives one root path and returns a bool.
 */
using System;

namespace GaltaVan.Profiler.Memory.Graph
{
    public delegate bool RootPathCallback<T>(RootGraphPath<T> path) where T : IEquatable<T>;
}
