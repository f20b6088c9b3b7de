/*
 * Shared enums and the callback signature for walking reference graphs, covering border sides,
 * collapse directions and flags that classify graph elements.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    public enum BorderNodeType
    {
        Entry,
        Exit
    }

    public enum CollapseDirection
    {
        None,
        Horizontal,
        Vertical,
        Both
    }

    [Flags]
    public enum GraphElementType
    {
        None = 0,
        ShortestPath = 0x01,
        HotPath = 0x02,
        NonShortestPath = 0x04,

        /// <summary>
        /// Equals 0x05, so a masked test against it matches either root-path kind; HotPath is not
        /// included.
        /// </summary>
        AnyRootPath = ShortestPath | NonShortestPath,
        Root = 0x08,
        Origin = 0x10,
        Held = 0x20,
        Reachable = 0x40,
        Referrer = 0x80,
        RootReferrer = 0x100,
        Weak = 0x200,
    }

    /// <summary>
    /// Receives the current node, the node it was reached from, and the shared map of visited
    /// nodes.
    /// </summary>
    public delegate ReferenceWalkerAction GraphWalkerCallback<T>(GraphNode<T> node, GraphNode<T> fromNode, IDictionary<GraphNode<T>, int> visitedInstances)
        where T : IEquatable<T>;
}
