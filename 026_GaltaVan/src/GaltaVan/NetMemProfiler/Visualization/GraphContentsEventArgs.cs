/*
 * Event data carrying one MemoryGraph.GraphElementType, NewContents, which is fixed at
 * construction because its setter is private.
 */
#region Using Directives

using System;
using MemoryGraph = GaltaVan.Profiler.Memory.Graph;

#endregion

namespace GaltaVan.NetMemProfiler.Visualization
{
    public class GraphContentsEventArgs : EventArgs
    {
        public GraphContentsEventArgs(MemoryGraph.GraphElementType newContents)
        {
            this.NewContents = newContents;
        }

        public MemoryGraph.GraphElementType NewContents { get; private set; }
    }
}
