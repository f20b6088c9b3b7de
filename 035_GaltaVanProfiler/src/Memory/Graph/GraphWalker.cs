/*
 * Declares the per-node graph-walk callback, which receives the node, the node it was reached from
 * and the visited-instance map, and returns a ReferenceWalkerAction.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Versioning;
using GaltaVan.Collections;

using GaltaVan.Profiler.Memory.Graph;

namespace GaltaVan.Profiler.Memory.Graph
{
  public delegate ReferenceWalkerAction GraphWalkerCallback<T>(GraphNode<T> node, GraphNode<T> fromNode,
      IDictionary<GraphNode<T>, int> visitedInstances) where T : IEquatable<T>;
}
