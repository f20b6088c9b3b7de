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
using GaltaVan.Profiler.Memory.Visualization;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Internal.Visualization {
    /// <summary>
    /// Wraps one layout edge; label and bend data live in the owner's layout graph, not in this
    /// object.
    /// </summary>
    internal sealed class Dwe : DwY {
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

        public override Dwu UY() {
            return source;
        }

        public override RectangleD UU() {
            return DlP.y( edge, owner.k() );
        }

        public override void UR( RectangleD c ) {
            // The label is rewritten only on a real change, which avoids rebuilding the label
            // model parameter.
            if( l != c ) {
                owner.h( edge, c );
            }
        }

        public override SizeD Ub() {
            return l.Size;
        }

        public override void UD( SizeD c ) {
            // A label is resized only when the size really changes; a zero size removes it in the
            // owner.
            if( P != c ) {
                owner.y( edge, c );
            }
        }

        public override Dwu Ul() {
            return target;
        }

        /// <summary>
        /// Without set points, an edge is routed only when both ends have a location.
        /// </summary>
        public override bool Uq() {
            if( !hasPoints ) {
                PointD? location = source.l;
                if( location.HasValue ) {
                    return target.l.HasValue;
                }
                return false;
            }
            return true;
        }

        internal Edge k() {
            return edge;
        }

        public override PointD[] Uv() {
            return DlP.h( edge, owner.k() );
        }

        /// <summary>
        /// Setting points marks the edge as routed, so Uq is true afterwards.
        /// </summary>
        public override void Ua( PointD[] c ) {
            DlP.u( edge, owner.k(), c );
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
    internal sealed class Dwt : DwB {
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
        public override RectangleD? UF() {
            if( hasBounds ) {
                return new RectangleD?( new RectangleD( layout.X, layout.Y, layout.Width, layout.Height ) );
            }
            return default( RectangleD? );
        }

        /// <summary>
        /// Passing null only clears the flag and leaves the layout's last values in place.
        /// </summary>
        public override void bo( RectangleD? a ) {
            if( a.HasValue ) {
                layout.SetLocation( a.Value.X, a.Value.Y );
                layout.SetSize( a.Value.Width, a.Value.Height );
                hasBounds = true;
            }
            else {
                hasBounds = false;
            }
        }

        public override IList<Dwu> UR() {
            return nodes;
        }

        public override IList<DwY> Uo() {
            return edges;
        }

        internal Node k() {
            return node;
        }

        /// <summary>
        /// Clears membership only; the group node stays in the layout graph.
        /// </summary>
        public override void UD() {
            nodes.Clear();
            edges.Clear();
        }

        private sealed class NodeCollection : Collection<Dwu> {
        }

        private sealed class EdgeCollection : Collection<DwY> {
        }
    }

    /// <summary>
    /// Wraps a displayed node; the location flag tells a set position from the layout's default
    /// origin.
    /// </summary>
    internal sealed class DwZ : Dwu {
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
        public override RectangleD US() {
            return new RectangleD( layout.X, layout.Y, layout.Width, layout.Height );
        }

        /// <summary>
        /// Setting bounds also fixes the location, so Ua returns it afterwards.
        /// </summary>
        public override void bR( RectangleD a ) {
            layout.SetLocation( a.X, a.Y );
            layout.SetSize( a.Width, a.Height );
            hasLocation = true;
        }

        public override PointD? Ua() {
            if( !hasLocation ) {
                return default( PointD? );
            }
            return new PointD?( new PointD( layout.X, layout.Y ) );
        }

        /// <summary>
        /// Null clears only the flag; the old coordinates stay in the layout.
        /// </summary>
        public override void bD( PointD? a ) {
            if( a.HasValue ) {
                layout.SetLocation( a.Value.X, a.Value.Y );
                hasLocation = true;
            }
            else {
                hasLocation = false;
            }
        }

        public override SizeD Ug() {
            return new SizeD( layout.Width, layout.Height );
        }

        public override void bS( SizeD a ) {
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
