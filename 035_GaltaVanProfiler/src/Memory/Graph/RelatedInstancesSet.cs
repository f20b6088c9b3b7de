/*
 * A mutable struct that pairs a graph element type with an instance set; each copy is independent,
 * so setting a property on one copy leaves the others unchanged.
 */
using System;

namespace GaltaVan.Profiler.Memory.Graph
{
    using Services;

    public struct RelatedInstancesSet
    {
        private GraphElementType m_elementType;

        private InstanceSet m_set;

        public GraphElementType ElementType
        {
            get => m_elementType;
            set => m_elementType = value;
        }

        public InstanceSet Set
        {
            get => m_set;
            set => m_set = value;
        }
    }
}
