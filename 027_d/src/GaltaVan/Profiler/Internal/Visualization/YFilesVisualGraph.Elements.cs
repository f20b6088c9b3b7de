/*
 * Adapts nodes, edges and groups of a yFiles layout graph to the VisualNode, VisualEdge and
 * VisualGroup types. Each wrapper keeps its layout Node or Edge, and node and group wrappers also
 * keep their INodeLayout, so geometry is read from and written to the layout graph directly rather
 * than cached. Edge labels and bend points go through the owning YFilesVisualGraph and the
 * YFilesGraphLayout helpers. Because a layout always holds some coordinates, the boolean flags
 * hasLocation, hasBounds and hasPoints decide whether those coordinates count as set.
 */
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
    /// Keeps the source and target wrappers passed in at creation, so FromNode and ToNode return
    /// them without querying the layout graph.
    /// </summary>
    internal sealed class YFilesVisualEdge : VisualEdge {
        private readonly YFilesVisualGraph owner;
        private readonly Edge edge;
        private readonly YFilesVisualNode source;
        private readonly YFilesVisualNode target;
        /// <summary>
        /// Set only by SetPoints or SetHasPoints and never cleared here; while false, HasPoints
        /// falls back to whether both endpoints have a location.
        /// </summary>
        private bool hasPoints;

        internal YFilesVisualEdge( YFilesVisualGraph owner, Edge edge, YFilesVisualNode source, YFilesVisualNode target, object data )
            : base( data ) {
            this.owner = owner;
            this.edge = edge;
            this.source = source;
            this.target = target;
        }

        public override VisualNode FromNode => GetFromNode();
        public override RectangleD LabelBounds { get => GetLabelBounds(); set => SetLabelBounds( value ); }
        public override SizeD LabelSize { get => GetLabelSize(); set => SetLabelSize( value ); }
        public override VisualNode ToNode => GetToNode();
        public override bool HasPoints => GetHasPoints();

        private VisualNode GetFromNode() {
            return source;
        }

        /// <summary>
        /// Read from the owner's layout graph on every call, so it reflects the latest layout
        /// without any local copy.
        /// </summary>
        private RectangleD GetLabelBounds() {
            return YFilesGraphLayout.GetEdgeLabelBounds( edge, owner.GetLayoutGraph() );
        }

        private void SetLabelBounds( RectangleD bounds ) {
            // Comparing with the current bounds first avoids rebuilding the edge's label layout in
            // the owner when the value is unchanged.
            if( LabelBounds != bounds ) {
                owner.SetEdgeLabelBounds( edge, bounds );
            }
        }

        /// <summary>
        /// Derived from LabelBounds, so it costs a full label-bounds lookup in the layout graph.
        /// </summary>
        private SizeD GetLabelSize() {
            return LabelBounds.Size;
        }

        private void SetLabelSize( SizeD size ) {
            // The owner keeps the existing label box origin and only resizes it; a zero width or
            // height removes the label instead.
            if( LabelSize != size ) {
                owner.SetEdgeLabelSize( edge, size );
            }
        }

        private VisualNode GetToNode() {
            return target;
        }

        /// <summary>
        /// True once points are marked; otherwise true only when both endpoints are placed, e.g. a
        /// source at (0, 0) with an unplaced target gives false.
        /// </summary>
        private bool GetHasPoints() {
            if( !hasPoints ) {
                PointD? location = source.Location;
                if( location.HasValue ) {
                    return target.Location.HasValue;
                }
                return false;
            }
            return true;
        }

        internal Edge GetLayoutEdge() {
            return edge;
        }

        public override PointD[] GetPoints() {
            // Fetches the current route from the layout graph each time rather than from a stored
            // array.
            return YFilesGraphLayout.GetEdgePoints( edge, owner.GetLayoutGraph() );
        }

        /// <summary>
        /// Setting points marks the edge as routed, so GetHasPoints is true afterwards.
        /// </summary>
        public override void SetPoints( PointD[] c ) {
            YFilesGraphLayout.SetEdgePoints( edge, owner.GetLayoutGraph(), c );
            hasPoints = true;
        }

        /// <summary>
        /// Marks the edge as routed without writing any points, unlike SetPoints.
        /// </summary>
        internal void SetHasPoints() {
            hasPoints = true;
        }
    }

    /// <summary>
    /// The Nodes and Edges collections only record membership; they do not add or remove anything
    /// in the layout graph, and the owner's grouping setup reads Nodes to build the parent map.
    /// </summary>
    internal sealed class YFilesVisualGroup : VisualGroup {
        private readonly NodeCollection nodes = new NodeCollection();
        private readonly EdgeCollection edges = new EdgeCollection();
        /// <summary>
        /// The layout always has a rectangle, so this flag decides whether Bounds reports it or
        /// returns null.
        /// </summary>
        private bool hasBounds;
        private readonly Node node;
        private readonly INodeLayout layout;

        internal YFilesVisualGroup( Node node, INodeLayout layout, object data )
            : base( data ) {
            this.node = node;
            this.layout = layout;
        }

        public override RectangleD? Bounds { get => GetBounds(); set => SetBounds( value ); }
        public override ICollection<VisualNode> Nodes => GetNodes();
        public override ICollection<VisualEdge> Edges => GetEdges();

        private RectangleD? GetBounds() {
            if( hasBounds ) {
                // Built fresh from the layout's current X, Y, Width and Height, so a later layout
                // run changes what is returned.
                return new RectangleD?( new RectangleD( layout.X, layout.Y, layout.Width, layout.Height ) );
            }
            return default( RectangleD? );
        }

        private void SetBounds( RectangleD? bounds ) {
            if( bounds.HasValue ) {
                layout.SetLocation( bounds.Value.X, bounds.Value.Y );
                layout.SetSize( bounds.Value.Width, bounds.Value.Height );
                hasBounds = true;
            }
            else {
                // Clearing leaves the layout's location and size untouched; only the reported
                // value becomes null.
                hasBounds = false;
            }
        }

        private IList<VisualNode> GetNodes() {
            return nodes;
        }

        private IList<VisualEdge> GetEdges() {
            return edges;
        }

        internal Node GetLayoutNode() {
            return node;
        }

        /// <summary>
        /// Empties membership only; the group's layout node stays in the layout graph.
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
    /// Node wrapper whose hasLocation starts from the constructor argument, true when a location
    /// was supplied at creation.
    /// </summary>
    internal sealed class YFilesVisualNode : VisualNode {
        private bool hasLocation;
        private readonly Node node;
        private readonly INodeLayout layout;

        internal YFilesVisualNode( Node node, INodeLayout layout, bool hasLocation, object data )
            : base( data ) {
            this.node = node;
            this.layout = layout;
            this.hasLocation = hasLocation;
        }

        public override RectangleD Bounds { get => GetBounds(); set => SetBounds( value ); }
        public override PointD? Location { get => GetLocation(); set => SetLocation( value ); }
        public override SizeD Size { get => GetSize(); set => SetSize( value ); }

        /// <summary>
        /// Always returns the layout rectangle, even while Location is null, so an unplaced node
        /// still reports its size at the layout's default position.
        /// </summary>
        private RectangleD GetBounds() {
            return new RectangleD( layout.X, layout.Y, layout.Width, layout.Height );
        }

        /// <summary>
        /// Setting bounds also fixes the location, so GetLocation returns it afterwards.
        /// </summary>
        private void SetBounds( RectangleD bounds ) {
            layout.SetLocation( bounds.X, bounds.Y );
            layout.SetSize( bounds.Width, bounds.Height );
            hasLocation = true;
        }

        private PointD? GetLocation() {
            if( !hasLocation ) {
                return default( PointD? );
            }
            return new PointD?( new PointD( layout.X, layout.Y ) );
        }

        private void SetLocation( PointD? location ) {
            if( location.HasValue ) {
                layout.SetLocation( location.Value.X, location.Value.Y );
                hasLocation = true;
            }
            else {
                // Null only clears the flag; the layout keeps its previous coordinates.
                hasLocation = false;
            }
        }

        private SizeD GetSize() {
            return new SizeD( layout.Width, layout.Height );
        }

        /// <summary>
        /// Resizing does not change hasLocation, so a node can have a size without a location.
        /// </summary>
        private void SetSize( SizeD size ) {
            layout.SetSize( size.Width, size.Height );
        }

        internal Node GetLayoutNode() {
            return node;
        }

        internal void SetHasLocation() {
            hasLocation = true;
        }
    }
}
