/*
 * Defines two immutable command types that carry parameters to their handlers. One holds a
 * collection of graph nodes plus a flag; the other holds a root type, a count and two flags, all
 * set in the constructor and read through internal properties.
 */
namespace GaltaVan.NetMemProfiler.Visualization
{
    using System;
    using System.Collections.Generic;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.Graph;
    using GaltaVan.UI;

    internal sealed class GraphNodesCommand<T> : UICommand
        where T : IEquatable<T>
    {
        internal GraphNodesCommand(ICollection<GraphNode<T>> nodes, bool option)
        {
            // Stores the caller's collection reference as given, so later changes to that
            // collection show through Nodes.
            this.nodes = nodes;
            this.option = option;
        }

        internal ICollection<GraphNode<T>> Nodes
        {
            get { return this.nodes; }
        }

        internal bool Option
        {
            get { return this.option; }
        }

        private ICollection<GraphNode<T>> nodes;
        private bool option;
    }

    internal sealed class RootTypeCommand : UICommand
    {
        internal RootTypeCommand(RootType rootType, bool option, int count, bool extraOption)
        {
            this.rootType = rootType;
            this.option = option;
            this.count = count;
            this.extraOption = extraOption;
        }

        internal RootType RootType
        {
            get { return this.rootType; }
        }

        internal bool Option
        {
            get { return this.option; }
        }

        internal int Count
        {
            get { return this.count; }
        }

        internal bool ExtraOption
        {
            get { return this.extraOption; }
        }

        private RootType rootType;
        private bool option;
        private int count;
        private bool extraOption;
    }
}
