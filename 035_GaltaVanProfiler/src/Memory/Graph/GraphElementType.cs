using System;
using System.Collections.Concurrent;
using GaltaVan.Profiler.Memory.Graph.Collections;

namespace GaltaVan.Profiler.Memory.Graph
{
  /// <summary>
  /// Stored as short, so flags must fit in 16 bits.
  /// </summary>
  [Flags]
  public enum GraphElementType : short
  {
    None = 0,

    ShortestPath = 0x01,

    HotPath = 0x02,

    NonShortestPath = 0x04,

    /// <summary>
    /// Tests whether a node lies on either a shortest or non-shortest root path.
    /// </summary>
    AnyRootPath = ShortestPath | NonShortestPath,

    /// <summary>
    /// Indicates that this node is part of a rooted path, typically a QP, NSQP or HP, but it can also indicate
    /// that the node is connected to a QP, NSQP or HP path via a weak reference (or as a descending path from such a weak reference).
    /// </summary>
    Rooted = 0x08,

    Origin = 0x10,

    Held = 0x20,

    Reachable = 0x40,

    Referrer = 0x80,

    /// <summary>
    /// Set on every RootGraphNode, together with either Weak or ShortestPath.
    /// </summary>
    RootReferrer = 0x100,

    /// <summary>
    /// Indicates that this node is a QP or an object only referenced by a weak reference.
    /// A node with this flag is not a Old node.
    /// </summary>
    Weak = 0x200
  }
}
