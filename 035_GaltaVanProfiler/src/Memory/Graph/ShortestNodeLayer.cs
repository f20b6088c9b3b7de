/*
 * Groups graph nodes into one layer by a band of shortest root-path distances, keeping item nodes
 * and root nodes in separate sets alongside a set of root edges. Layers are chained through
 * LayerAbove and LayerBelow and carry an index. The min/max distance range is computed lazily:
 * adding a node widens the range if it is already computed, removing a node marks it stale, and
 * the next read of either distance property rescans every node. Read-only snapshots of the two
 * node sets are cached, and each add or remove drops the affected snapshot.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GaltaVan.Profiler.Memory.Internal;

namespace GaltaVan.Profiler.Memory.Graph
{
  public class ShortestNodeLayer<T> where T : IEquatable<T>
  {
    private readonly HashSet<GraphNode<T>> itemNodes = new HashSet<GraphNode<T>>();
    private readonly HashSet<GraphNode<T>> rootNodes = new HashSet<GraphNode<T>>();
    /// <summary>
    /// Root edges change only through AddRootEdge, RemoveRootEdge and ClearRootEdges, separately
    /// from adding and removing nodes.
    /// </summary>
    private readonly HashSet<GraphEdgeKey<T>> rootEdges = new HashSet<GraphEdgeKey<T>>();

    private ShortestNodeLayer<T> layerAbove;
    private ShortestNodeLayer<T> layerBelow;

    /// <summary>
    /// True once minLevel and maxLevel match the current nodes; AddNode keeps them current
    /// incrementally, and RemoveNode clears this flag.
    /// </summary>
    private bool checkedLevels;

    private int maxLevel;
    private int minLevel;
    private ReadOnlyCollection<GraphNode<T>> readOnlyItemNodes;
    private ReadOnlyCollection<GraphNode<T>> readOnlyRootNodes;
    internal int rootNodeLevel;
    private int strongRootNodesCount;
    private int layerIndex;

    /// <summary>
    /// The level given here seeds both bounds, but checkedLevels starts false, so the first read of
    /// either distance property replaces both bounds with values scanned from the nodes.
    /// </summary>
    internal ShortestNodeLayer(int level)
    {
      this.minLevel = level;
      this.maxLevel = level;
    }

    public IEnumerable<GraphNode<T>> AllNodes
    {
      // Yields item nodes first, then root nodes, lazily; adding or removing nodes during
      // enumeration makes the HashSet enumerator throw.
      get
      {
        foreach (var node in itemNodes)
          yield return node;

        foreach (var node in rootNodes)
          yield return node;
      }

    }

    public int AllNodesCount
    {
      get { return itemNodes.Count + rootNodes.Count; }
    }

    public ReadOnlyCollection<GraphNode<T>> ItemNodes
    {
      // The snapshot is built on first read and reused until AddNode or RemoveNode clears it; its
      // order is the HashSet's enumeration order.
      get { return readOnlyItemNodes ?? (readOnlyItemNodes = itemNodes.ToList().AsReadOnly()); }
    }

    public int MaxShortestRootPathDistance
    {
      get
      {
        EnsureLevels();
        return maxLevel;
      }
    }

    public int MinShortestRootPathDistance
    {
      get
      {
        EnsureLevels();
        return minLevel;
      }
    }

    public ReadOnlyCollection<GraphNode<T>> RootNodes
    {
      get { return readOnlyRootNodes ?? (readOnlyRootNodes = rootNodes.ToList().AsReadOnly()); }
    }

    public int StrongRootNodesCount
    {
      get { return strongRootNodesCount; }
      private set { strongRootNodesCount = value; }
    }

    /// <summary>
    /// Exposes the live set: changes made through it clear neither the ItemNodes snapshot nor the
    /// level check.
    /// </summary>
    internal HashSet<GraphNode<T>> TrueItemNodes
    {
      get { return this.itemNodes; }
    }

    internal ShortestNodeLayer<T> LayerAbove
    {
      get { return layerAbove; }
      set { layerAbove = value; }
    }

    internal ShortestNodeLayer<T> LayerBelow
    {
      get { return layerBelow; }
      set { layerBelow = value; }
    }

    internal int LayerIndex
    {
      get { return layerIndex; }
      set { layerIndex = value; }
    }

    internal int RootEdgesCount => this.rootEdges.Count;

    internal ICollection<GraphEdgeKey<T>> RootEdges => this.rootEdges;

    internal void AddNode(GraphNode<T> node)
    {
      // IsRootNode picks the set; a root without the Weak flag also counts toward
      // StrongRootNodesCount.
      if(node.IsRootNode)
      {
        readOnlyRootNodes = null; // Reset cache
        if ((node.NodeType & GraphElementType.Weak) == 0)
          strongRootNodesCount++;
        rootNodes.Add(node);
      }
      else
      {
        readOnlyItemNodes = null; // Reset cache
        itemNodes.Add(node);
      }

      // When the range is already valid it is widened to cover this node; otherwise EnsureLevels
      // includes the node on the next read.
      if (checkedLevels)
        SetLayerLevels(node);
    }

    internal bool ContainsNode(GraphNode<T> node)
    {
      // A null node falls through to the item-set lookup.
      if (node != null && node.IsRootNode)
        return rootNodes.Contains(node);

      return itemNodes.Contains(node);
    }

    /// <summary>
    /// Widens this range to cover another layer's raw minLevel and maxLevel fields without running
    /// EnsureLevels on either layer; a null layer is ignored.
    /// </summary>
    internal void EnsureContainsLayerLevels(ShortestNodeLayer<T> layer)
    {
      if (layer != null)
      {
        if (layer.minLevel < minLevel)
          minLevel = layer.minLevel;

        if (layer.maxLevel > maxLevel)
          maxLevel = layer.maxLevel;
      }
    }

    internal bool RemoveNode(GraphNode<T> node)
    {
      // A removal can shrink the range, which cannot be undone incrementally, so the next read
      // rescans; the flag is cleared even when the node was not present.
      this.checkedLevels = false;

      if (node.IsRootNode)
      {
        readOnlyRootNodes = null; // Reset cache
        // The strong-root count drops only when the node was actually present and lacks the Weak
        // flag.
        if (rootNodes.Remove(node))
        {
          if ((node.NodeType & GraphElementType.Weak) == 0)
            strongRootNodesCount--;
          return true;
        }
        return false;
      }
      else
      {
        readOnlyItemNodes = null; // Reset cache
        return itemNodes.Remove(node);
      }

    }

    /// <summary>
    /// Sets both bounds but leaves checkedLevels unchanged, so if that flag is false, the next
    /// distance read overwrites these values.
    /// </summary>
    internal void ResetLayerLevels(int level)
    {
      this.minLevel = this.maxLevel = level;
    }

    /// <summary>
    /// Moves one bound past a level: a level above minLevel caps maxLevel just below it, and any
    /// other level lifts minLevel just above it. With min 3 and max 7, level 5 gives max 4, and
    /// level 3 gives min 4; checkedLevels is untouched.
    /// </summary>
    internal void SetLayerLevels(int level)
    {
      if (level > this.minLevel)
        maxLevel = level - 1;
      else
        minLevel = level + 1;
    }

    internal void AddRootEdge(GraphEdgeKey<T> edgeKey)
    {
      this.rootEdges.Add(edgeKey);
    }

    internal void RemoveRootEdge(GraphEdgeKey<T> edgeKey)
    {
      this.rootEdges.Remove(edgeKey);
    }

    internal void ClearRootEdges()
    {
      this.rootEdges.Clear();
    }

    private void EnsureLevels()
    {
      if (!checkedLevels)
      {
        // Starting from the extreme values lets the first node set both bounds; an empty layer
        // ends with minLevel at int.MaxValue and maxLevel at int.MinValue.
        minLevel = int.MaxValue;
        maxLevel = int.MinValue;

        foreach (var node in rootNodes)
          SetLayerLevels(node);

        foreach (var node in itemNodes)
          SetLayerLevels(node);

        this.checkedLevels = true;
      }
    }

    /// <summary>
    /// A node adds its ShortestDistance to the lower bound and its MaxShortestDistance to the upper
    /// bound, so a single node can span several levels.
    /// </summary>
    private void SetLayerLevels(GraphNode<T> node)
    {
      int nodeMinLevel = node.ShortestDistance;
      int nodeMaxLevel = node.MaxShortestDistance;
      minLevel = Math.Min(nodeMinLevel, minLevel);
      maxLevel = Math.Max(nodeMaxLevel, maxLevel);
    }
  }
}
