/*
 * Abstract base for graph nodes that combine single nodes, leaving the collapse direction, the
 * node count and the rules for including a single node to subclasses.
 */
using System;

namespace GaltaVan.Profiler.Memory
{
	using GaltaVan.Collections;

    public abstract class CombinedGraphNode<T> : GraphNode<T>
		where T : System.IEquatable<T>
	{
        public abstract CollapseDirection CollapseDirection { get; }

        internal abstract bool CanIncludeNode(SingleGraphNode<T> node);
        internal abstract bool IncludeNode(SingleGraphNode<T> node);

        public abstract int NodesCount { get; }

        internal CombinedGraphNode(GraphElementType elementType)
            : base(elementType)
        {
        }

        internal CombinedGraphNode(GraphElementType elementType, int id)
            : base(elementType, id)
        {
        }

        /// <summary>
        /// Returns null for any item id unless a subclass overrides it.
        /// </summary>
        public virtual SingleGraphNode<T> LookupSingleNode(T itemId)
        {

            return null;
        }
    }
}
