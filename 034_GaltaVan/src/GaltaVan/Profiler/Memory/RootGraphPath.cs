using System;
using System.Collections;
using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Represents a path in a root graph..
    /// </summary>
    public class RootGraphPath<T>
        where T : IEquatable<T>
    {
        /// <summary>
        /// The list of path nodes.
        /// </summary>
        public readonly IList<GraphNode<T>> Nodes;


        /// <summary>
        /// Stores the given list as it is without copying, so later changes to it show in the path.
        /// </summary>
        internal RootGraphPath( IList<GraphNode<T>> nodes )
        {
            this.Nodes = nodes;
        }
    }


    /// <summary>
    /// Callback delegated used to visit paths in a RootGraph.
    /// </summary>
    /// <param name="path">The root path.</param>
    /// <returns><c>true</c> if walking should be continued; otherwise, <c>false</c>..</returns>
    public delegate bool RootPathCallback<T>(RootGraphPath<T> path)
        where T : IEquatable<T>;

}
