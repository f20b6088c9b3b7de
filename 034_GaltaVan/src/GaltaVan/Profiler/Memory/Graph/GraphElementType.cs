using System;
using GaltaVan.Metadata.Managed;
using GaltaVan.Diagnostics;

namespace GaltaVan.Profiler.Memory.Graph
{
    /// <summary>
    /// Bit flags, so one node can carry several of these at once; values must stay within a short.
    /// </summary>
    [Flags]
    public enum GraphElementType : short
    {
        /// <summary>
        /// The node isn't a part of any shortest path.
        /// </summary>
        None = 0x0,

        ShortestPath = 0x01, 

        HotPath = 0x02,

        NonShortestPath = 0x04,

        /// <summary>
        /// True for a node on any root path, shortest or not; test it with a mask, not with
        /// equality.
        /// </summary>
        AnyRootPath = ShortestPath | NonShortestPath,

        /// <summary>
        /// The node is a static root
        /// </summary>
        Rooted = 0x08,

        /// <summary>
        /// The node has no relevant referrer
        /// </summary>
        Origin = 0x10,

        /// <summary>
        /// The node's parent is rooted or a referrer
        /// </summary>
        Held = 0x20,

        /// <summary>
        /// The node's parent has RootReferences
        /// </summary>
        Reachable = 0x40,

        /// <summary>
        /// The node is the parent of parent
        /// </summary>
        Referrer = 0x80,

        /// <summary>
        /// The node has a reachable referrer
        /// </summary>
        RootReferrer = 0x100,

        /// <summary>
        /// Kept on its own bit so it can combine with the path flags.
        /// </summary>
        Weak = 0x200,

        /// <summary>
        /// The node is held by the finalizer; kept apart from Weak when contents are merged.
        /// </summary>
        Finalizer = 0x400,

        /// <summary>
        /// The node stands for a tracked resource instance, not a heap instance.
        /// </summary>
        ResourceInstance = 0x800
    }
}
