/*
 * Abstract CombinedGraphNode subtype whose only member forwards the element type to the base
 * constructor.
 */
using System;

namespace GaltaVan.Profiler.Memory
{
    public abstract class DynamicGraphNode<T> : CombinedGraphNode<T>
        where T : IEquatable<T>
    {
        internal DynamicGraphNode(GraphElementType type)
            : base(type)
        {
        }
    }
}
