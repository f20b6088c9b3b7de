/*
 * Abstract base for graph nodes that hold their own reference and referrer id lists; the lists are
 * public to read but can be set or changed only inside the assembly. It passes the id, element
 * type and non-shortest level straight to GraphNode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace GaltaVan.Profiler.Memory.Graph
{
  public abstract class SingleGraphNode<T> : GraphNode<T> where T : IEquatable<T>
  {
    public abstract IList<GraphNodeId> References { get; internal set; }

    public abstract IList<GraphNodeId> Referrers { get; internal set; }

    internal abstract void AddReference(ItemGraphNode<T> referencedNode);

    internal abstract void RemoveReference(ItemGraphNode<T> referencedNode);

    internal SingleGraphNode(GraphNodeId id, GraphElementType type, int nonShortestLevel)
      : base(id, type, nonShortestLevel)
    {
      
    }
  }
}
