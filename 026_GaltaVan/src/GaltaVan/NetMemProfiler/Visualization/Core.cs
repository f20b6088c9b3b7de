/*
 * Event argument types that carry graph data to event handlers: one wraps a RootGraph, and another
 * bundles a VisualGraph, its VisualGraphChanges and a CollapsedRootGraph, which the selection
 * variant extends with a GraphSelection. All constructors are internal, so only this assembly can
 * create them.
 */
using GaltaVan.Profiler.Memory.Graph;
using System;

namespace GaltaVan.NetMemProfiler.Visualization {
    public sealed class RootGraphEventArgs<T> : EventArgs where T : IEquatable<T> {
        internal RootGraphEventArgs(RootGraph<T> rootGraph) {
            this.RootGraph = rootGraph;
        }
        public RootGraph<T> RootGraph { get; private set; }
    }

    /// <summary>
    /// Left unsealed so the selection arguments below can inherit its three graph properties.
    /// </summary>
    public class VisualGraphEventArgs<T> : EventArgs where T : IEquatable<T> {
        internal VisualGraphEventArgs(VisualGraph visualGraph, VisualGraphChanges visualGraphChanges, CollapsedRootGraph<T> collapsedGraph) {
            this.VisualGraph = visualGraph;
            this.CollapsedGraph = collapsedGraph;
            this.VisualGraphChanges = visualGraphChanges;
        }

        public CollapsedRootGraph<T> CollapsedGraph { get; private set; }

        public VisualGraph VisualGraph { get; private set; }

        public VisualGraphChanges VisualGraphChanges { get; private set; }
    }

    public class VisualGraphSelectionEventArgs<T> : VisualGraphEventArgs<T> where T : IEquatable<T> {
        internal VisualGraphSelectionEventArgs( VisualGraph visualGraph, VisualGraphChanges visualGraphChanges, CollapsedRootGraph<T> collapsedGraph, GraphSelection selection )
            : base( visualGraph, visualGraphChanges, collapsedGraph ) {
            this.Selection = selection;
        }

        /// <summary>
        /// Unlike every other property here, the setter is public, so any code holding these
        /// arguments can replace the selection.
        /// </summary>
        public GraphSelection Selection { get; set; }
    }
}
