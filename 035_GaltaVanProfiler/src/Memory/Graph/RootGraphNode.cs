/*
 * Represents a graph root as a node that has outgoing references but never referrers. It wraps a
 * RootReferrer and keeps a list of referenced node ids and a single shortest-path level. Each
 * mutation calls OnCacheInvalidate before changing state, so cached state in the base node is
 * cleared first. Clone goes through the copy constructor.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Collections;
using GaltaVan.Profiler.Memory.Internal;

#pragma warning disable CA1062 // Validate arguments of public methods

namespace GaltaVan.Profiler.Memory.Graph
{
  public sealed class RootGraphNode<T> : SingleGraphNode<T> where T : IEquatable<T>
  {
    private int shortestPathLevel;
    private ArrayList<GraphNodeId> references;
    private RootReferrer root;

    /// <summary>
    /// The node type is RootReferrer plus Weak for a weak root, and RootReferrer plus ShortestPath
    /// otherwise; the non-shortest level passed to the base is int.MaxValue.
    /// </summary>
    internal RootGraphNode(GraphNodeId id, RootReferrer root, int shortestPathLevel) :
        base(id, GraphElementType.RootReferrer | (root.IsWeak ? GraphElementType.Weak : GraphElementType.ShortestPath), int.MaxValue)
    {
      this.root = root;
      this.shortestPathLevel = shortestPathLevel;
    }

    /// <summary>
    /// Takes the id, node type, non-shortest level, root and level from the original, and gives the
    /// clone a new ArrayList built from the original's references.
    /// </summary>
    internal RootGraphNode(RootGraphNode<T> original) :
      base(original.Id, original.NodeType, original.NonShortestRootPathLevel)
    {
      this.root = original.root;
      this.shortestPathLevel = original.shortestPathLevel;
      this.references = new ArrayList<GraphNodeId>(original.references);
    }

    public override int MaxShortestDistance
    {
      get { return this.shortestPathLevel; }
    }

    public override IList<GraphNodeId> References
    {
      // The list itself is returned, so callers should not hold it across
      // later AddReference or RemoveReference calls.
      get { return references.List; }
      internal set { references = new ArrayList<GraphNodeId>(value); }     
    }

    /// <summary>
    /// Always returns an empty list; the setter accepts only null or an empty list and throws
    /// InvalidOperationException for anything else.
    /// </summary>
    public override IList<GraphNodeId> Referrers
    {
      get { return ArrayUtilities<GraphNodeId>.Empty; }
      internal set
      {
        if (value != null && value.Count > 0)
          throw new InvalidOperationException("Cannot add a referrer to a Root");
      }
    }   

    public RootReferrer Root
    {
      get { return this.root; }
    }

    /// <summary>
    /// The root object itself serves as the node key, not the id.
    /// </summary>
    public override Object NodeKey
    {
      get { return this.root; }
    }

    /// <summary>
    /// ShortestDistance and MaxShortestDistance return the same level, so in ShortestNodeLayer a
    /// root covers exactly one level of the range.
    /// </summary>
    public override int ShortestDistance
    {
      get { return shortestPathLevel; }
    }

    internal override void AddReference(ItemGraphNode<T> reference)
    {
      OnCacheInvalidate();
      references.Add(reference.Id);
    }

    internal override void RemoveReference(ItemGraphNode<T> referencedNode)
    {
      OnCacheInvalidate();
      references.Remove(referencedNode.Id);
    }

    internal void SetShortestPathLevel(int level)
    { 
      // Only a real change invalidates the cache; setting the current level again does nothing.
      if (this.shortestPathLevel != level)
      {
        OnCacheInvalidate();
        this.shortestPathLevel = level;
      }
    }

    internal override GraphNode<T> Clone()
    {
      return new RootGraphNode<T>(this);
    }
  }
}
