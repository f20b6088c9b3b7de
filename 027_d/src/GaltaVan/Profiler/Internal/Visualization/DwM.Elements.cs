using System.Collections.Generic;
using System.Drawing;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using System.Collections.ObjectModel;
using GaltaVan.UI;
using yWorks.yFiles.Algorithms;
using yWorks.yFiles.Algorithms.Geometry;
using yWorks.yFiles.Layout;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.NetMemProfiler.Visualization;
using GaltaVan.Threading;
using d;

namespace GaltaVan.Profiler.Internal.Visualization {
    /// <summary>
    /// Wraps one layout edge; label and bend data live in the owner's layout graph, not in this
    /// object.
    /// </summary>
    internal sealed class Dwe : VisualEdge {
        private readonly DwM owner;
        private readonly Edge edge;
        private readonly DwZ source;
        private readonly DwZ target;
        /// <summary>
        /// Once set, the edge counts as routed even if its end nodes lose their locations.
        /// </summary>
        private bool hasPoints;

        internal Dwe( DwM owner, Edge edge, DwZ source, DwZ target, object data )
            : base( data ) {
            this.owner = owner;
            this.edge = edge;
            this.source = source;
            this.target = target;
        }

        public override VisualNode FromNode => UY();
        public override RectangleD LabelBounds { get => UU(); set => UR( value ); }
        public override SizeD LabelSize { get => Ub(); set => UD( value ); }
        public override VisualNode ToNode => Ul();
        public override bool HasPoints => Uq();

        private VisualNode UY() {
            return source;
        }

        private RectangleD UU() {
            return YFilesGraphLayout.GetEdgeLabelBounds( edge, owner.k() );
        }

        private void UR( RectangleD c ) {
            // The label is rewritten only on a real change, which avoids rebuilding the label
            // model parameter.
            if( LabelBounds != c ) {
                owner.h( edge, c );
            }
        }

        private SizeD Ub() {
            return LabelBounds.Size;
        }

        private void UD( SizeD c ) {
            // A label is resized only when the size really changes; a zero size removes it in the
            // owner.
            if( LabelSize != c ) {
                owner.y( edge, c );
            }
        }

        private VisualNode Ul() {
            return target;
        }

        /// <summary>
        /// Without set points, an edge is routed only when both ends have a location.
        /// </summary>
        private bool Uq() {
            if( !hasPoints ) {
                PointD? location = source.Location;
                if( location.HasValue ) {
                    return target.Location.HasValue;
                }
                return false;
            }
            return true;
        }

        internal Edge k() {
            return edge;
        }

        public override PointD[] GetPoints() {
            return YFilesGraphLayout.GetEdgePoints( edge, owner.k() );
        }

        /// <summary>
        /// Setting points marks the edge as routed, so Uq is true afterwards.
        /// </summary>
        public override void SetPoints( PointD[] c ) {
            YFilesGraphLayout.SetEdgePoints( edge, owner.k(), c );
            hasPoints = true;
        }

        internal void y() {
            hasPoints = true;
        }
    }

    /// <summary>
    /// Wraps a group's layout node; its member lists are filled by the caller and read when
    /// grouping keys are built.
    /// </summary>
    internal sealed class Dwt : VisualGroup {
        private readonly NodeCollection nodes = new NodeCollection();
        private readonly EdgeCollection edges = new EdgeCollection();
        private bool hasBounds;
        private readonly Node node;
        private readonly INodeLayout layout;

        internal Dwt( Node node, INodeLayout layout, object data )
            : base( data ) {
            this.node = node;
            this.layout = layout;
        }

        /// <summary>
        /// Returns null until bounds are set, because the initial one by one layout size is no real
        /// value.
        /// </summary>
        public override RectangleD? Bounds { get => UF(); set => bo( value ); }
        public override ICollection<VisualNode> Nodes => UR();
        public override ICollection<VisualEdge> Edges => Uo();

        private RectangleD? UF() {
            if( hasBounds ) {
                return new RectangleD?( new RectangleD( layout.X, layout.Y, layout.Width, layout.Height ) );
            }
            return default( RectangleD? );
        }

        /// <summary>
        /// Passing null only clears the flag and leaves the layout's last values in place.
        /// </summary>
        private void bo( RectangleD? a ) {
            if( a.HasValue ) {
                layout.SetLocation( a.Value.X, a.Value.Y );
                layout.SetSize( a.Value.Width, a.Value.Height );
                hasBounds = true;
            }
            else {
                hasBounds = false;
            }
        }

        private IList<VisualNode> UR() {
            return nodes;
        }

        private IList<VisualEdge> Uo() {
            return edges;
        }

        internal Node k() {
            return node;
        }

        /// <summary>
        /// Clears membership only; the group node stays in the layout graph.
        /// </summary>
        public override void Clear() {
            nodes.Clear();
            edges.Clear();
        }

        private sealed class NodeCollection : Collection<VisualNode> {
        }

        private sealed class EdgeCollection : Collection<VisualEdge> {
        }
    }

    /// <summary>
    /// Wraps a displayed node; the location flag tells a set position from the layout's default
    /// origin.
    /// </summary>
    internal sealed class DwZ : VisualNode {
        private bool hasLocation;
        private readonly Node node;
        private readonly INodeLayout layout;

        internal DwZ( Node node, INodeLayout layout, bool hasLocation, object data )
            : base( data ) {
            this.node = node;
            this.layout = layout;
            this.hasLocation = hasLocation;
        }

        /// <summary>
        /// Always returns the layout values, even while no location has been set.
        /// </summary>
        public override RectangleD Bounds { get => US(); set => bR( value ); }
        public override PointD? Location { get => Ua(); set => bD( value ); }
        public override SizeD Size { get => Ug(); set => bS( value ); }

        private RectangleD US() {
            return new RectangleD( layout.X, layout.Y, layout.Width, layout.Height );
        }

        /// <summary>
        /// Setting bounds also fixes the location, so Ua returns it afterwards.
        /// </summary>
        private void bR( RectangleD a ) {
            layout.SetLocation( a.X, a.Y );
            layout.SetSize( a.Width, a.Height );
            hasLocation = true;
        }

        private PointD? Ua() {
            if( !hasLocation ) {
                return default( PointD? );
            }
            return new PointD?( new PointD( layout.X, layout.Y ) );
        }

        /// <summary>
        /// Null clears only the flag; the old coordinates stay in the layout.
        /// </summary>
        private void bD( PointD? a ) {
            if( a.HasValue ) {
                layout.SetLocation( a.Value.X, a.Value.Y );
                hasLocation = true;
            }
            else {
                hasLocation = false;
            }
        }

        private SizeD Ug() {
            return new SizeD( layout.Width, layout.Height );
        }

        private void bS( SizeD a ) {
            layout.SetSize( a.Width, a.Height );
        }

        internal Node NT() {
            return node;
        }

        /// <summary>
        /// Marks the current layout position as set, for example after a layout run has placed the
        /// node.
        /// </summary>
        internal void NN() {
            hasLocation = true;
        }
    }
}
