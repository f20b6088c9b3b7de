/*
 * Delegate called for each node during a graph walk, with the node it came from and the
 * visited-node dictionary; it returns the walker's next action.
 */
using System;
using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory.Graph
{
    public delegate ReferenceWalkerAction GraphWalkerCallback<T>(GraphNode<T> node, GraphNode<T> fromNode, IDictionary<GraphNode<T>, int> visitedInstances) where T : IEquatable<T>;
}
