/*
 * Connects a graph object and its per-node and per-edge layout data to the UI layer's visual node,
 * edge and graph abstractions. VisualGraphProvider serves bounds and edge-point queries by looking
 * up each wrapper's model object in its one graph. It returns null when a wrapper has another type
 * or the lookup finds nothing. Its static helpers convert between absolute point arrays and stored
 * edge paths whose two ends are offsets from node centers, and VisualEdge reuses them. VisualNode
 * and VisualGraph read and write their layout objects directly and keep a flag for whether a
 * location or bounds is set.
 */
using System;
using System.Collections.Generic;
using GaltaVan.UI;

namespace GraphVisuals
{    
    internal sealed class VisualGraphProvider : VisualProviderBase
    {
        private readonly A.bS m_graph;

        internal VisualGraphProvider(A.bS graph)
        {
            m_graph = graph;
        }
        
        /// <summary>
        /// The four values of the graph's bounds object are passed in the order RectangleD takes X,
        /// Y, Width and Height.
        /// </summary>
        public override RectangleD GetLayoutBounds()
        {
            A.w bounds = m_graph.mN();
            return new RectangleD(bounds.ji(), bounds.jr(), bounds.jK(), bounds.ju());
        }
        
        /// <summary>
        /// Gives null when the node is not a VisualNode or when the graph has no layout for its
        /// model.
        /// </summary>
        public override RectangleD? GetNodeBounds(VisualNodeBase node)
        {
            VisualNode yNode = node as VisualNode;
            if (yNode != null)
            {
                A.lV yfNode = m_graph.lSY(yNode.GetModel());
                if ( yfNode != null)
                {
                    return ToRectangle(yfNode);
                }
            }
            return null;
        }

        /// <summary>
        /// Has the same two null cases as GetNodeBounds, keyed by the VisualGraph's model object.
        /// </summary>
        public override RectangleD? GetGraphBounds(VisualGraphBase graph)
        {
            VisualGraph yGraph = graph as VisualGraph;
            if (yGraph != null)
            {
                A.lV yfNode = m_graph.lSY(yGraph.GetModel());
                if (yfNode != null)
                {
                    return ToRectangle(yfNode);
                }
            }
            return null;
        }

        public override PointD[] GetEdgePoints(VisualEdgeBase edge)
        {
            VisualEdge yEdge = edge as VisualEdge;
            if (yEdge != null)
            {
                return ComputeEdgePoints(yEdge.GetModel(), m_graph);
            }
            else
                return null;
        }

        /// <summary>
        /// Gives null only for a non-VisualEdge; a VisualEdge always gets a rectangle, which may be
        /// RectangleD.Empty.
        /// </summary>
        public override RectangleD? GetEdgeBounds(VisualEdgeBase edge)
        {
            VisualEdge yEdge = edge as VisualEdge;
            if (yEdge != null)
            {
                return ComputeEdgeBounds(yEdge.GetModel(), m_graph);
            }
            else
                return null;
        }
               
        /// <summary>
        /// Only a VisualGraphLayout can be applied; any other type, or null, throws
        /// ArgumentException before the graph is touched.
        /// </summary>
        public override void ApplyLayout(VisualLayoutBase graphLayout)
        {
            VisualGraphLayout yfLayout = graphLayout as VisualGraphLayout;
            if( yfLayout == null)
                throw new System.ArgumentException("VisualGraph and VisualGraphLayout must be created by the same IVisualGraphProvider");

            A.TY.ho( (A.lm)yfLayout.y(), m_graph );
        }

        #region Private static utility methods

        static internal RectangleD ToRectangle(A.lV node)
        {
            return new RectangleD(node.mC(), node.mX(), node.mG(), node.mP());
        }

        /// <summary>
        /// Builds mw() + 2 points: the start, each stored bend in order, then the end. Only the
        /// ends are stored as offsets, and each is added to its node's center. For example, a
        /// source of X 10, Y 20, Width 40, Height 30 has center (30, 35), so an offset of (5, -5)
        /// gives a start point of (35, 30). Bends are copied unchanged.
        /// </summary>
        static internal PointD[] ComputeEdgePoints(A.ll yfEdge, A.bS yfGraph)
        {
            A.lE layout = yfGraph.lSV(yfEdge);
            PointD[] points = new PointD[layout.mw() + 2];
            int k = 0;

            A.lV src = yfGraph.lSY(yfEdge.ml());
            A.q srcPoint = layout.mi();
           
            double absMinX = src.mC() + src.mG() / 2.0;
            double absMinY = src.mX() + src.mP() / 2.0;

            points[k++] = new PointD(absMinX + srcPoint.jb(), absMinY + srcPoint.jT());

            int calclSize = layout.mw();
            for (int i = 0; i < calclSize; i++)
            {
                A.q point = layout.lSZ(i);
                points[k++] = new PointD(point.jb(), point.jT());
            }
            
            A.lV trg = yfGraph.lSY(yfEdge.ma());
            A.q trgPoint = layout.mr();

            double absMaxX = trg.mC() + trg.mG() / 2.0;
            double absMaxY = trg.mX() + trg.mP() / 2.0;

            points[k++] = new PointD(absMaxX + trgPoint.jb(), absMaxY + trgPoint.jT());

            return points;
        }


        /// <summary>
        /// Reverses ComputeEdgePoints: the first and last points become offsets from the source and
        /// target centers, so (35, 30) over center (30, 35) is stored as (5, -5). An empty array
        /// throws on its first element, and a one-element array serves as both ends.
        /// </summary>
        static internal void SetEdgePoints(A.ll yfEdge, A.bS yfGraph, PointD[] points )
        {
            A.lE layout = yfGraph.lSV(yfEdge);
            A.lV src = yfGraph.lSY(yfEdge.ml());

            double relMinX = points[0].X - (src.mC() + src.mG() / 2.0);
            double relMinY = points[0].Y - (src.mX() + src.mP() / 2.0);

            layout.llS(new A.q(relMinX, relMinY));

            layout.mf();
            // Interior points go in as absolute coordinates, unlike the ends; a two-point array
            // adds none.
            for (int i = 1; i < points.Length - 1; i++)
            {
                layout.Tj(points[i].X, points[i].Y);
            }


            A.lV trg = yfGraph.lSY(yfEdge.ma());
            
            double relMaxX = points[points.Length - 1].X - (trg.mC() + trg.mG() / 2.0);
            double relMaxY = points[points.Length - 1].Y - (trg.mX() + trg.mP() / 2.0);

            layout.lll(new A.q(relMaxX, relMaxY));
        }

        /// <summary>
        /// The rectangle's size comes from the first region reported for the edge. Its location is
        /// computed from that size, the edge layout, both end nodes and the region. A null or empty
        /// region array gives RectangleD.Empty.
        /// </summary>
        static internal RectangleD ComputeEdgeBounds(A.ll yfEdge, A.bS yfGraph)
        {
            A.hw[] regions = yfGraph.lSo(yfEdge);

            if (regions != null && regions.Length > 0)
            {
                // Renderable edges may have several regions
                // But this implementation ignores this, and maybe it is not
                // really an issue if the bounds are only used for finding
                // the contents of a bounding rectangle.
                A.hw region = regions[0];

                A.lE yfLayout = yfGraph.lSV(yfEdge);
                A.lV yfSource = yfGraph.lSY(yfEdge.ml());
                A.lV yfTarget = yfGraph.lSY(yfEdge.ma());

                A.V yfSize = (A.V)((A.hG)region).YG();
                A.q yfLocation = region.Yf().D(new A.V(yfSize.jo(), yfSize.jZ()), yfLayout, yfSource, yfTarget, ((A.hG)region).YP());

                return new RectangleD(yfLocation.jb(), yfLocation.jT(), yfSize.jo(), yfSize.jZ());
            }
            return RectangleD.Empty;
        }

        #endregion
    }



    internal sealed class VisualNode : VisualNodeBase
    {
        private readonly A.lD m_node;
        private readonly A.lV m_layout;
        /// <summary>
        /// Decides whether GetLocation reports a position; SetBounds and a non-null SetLocation set
        /// it.
        /// </summary>
        private bool m_isLayoutable;

        internal VisualNode(A.lD node, A.lV layout, bool isLayoutable, object rootPanel)
            : base(rootPanel)
        {
            m_node = node;
            m_layout = layout;
            m_isLayoutable = isLayoutable;
        }

        internal A.lD GetModel()
        {
            return m_node;
        }

        /// <summary>
        /// Reads the layout whatever m_isLayoutable says, unlike GetLocation.
        /// </summary>
        public override RectangleD GetBounds()
        {
            return new RectangleD(m_layout.mC(), m_layout.mX(), m_layout.mG(), m_layout.mP());
        }

        public override void SetBounds(RectangleD value)
        {
            m_layout.TK(value.X, value.Y);
            m_layout.Tu(value.Width, value.Height);
            m_isLayoutable = true;
        }

        public override PointD? GetLocation()
        {
            if (!m_isLayoutable)
                return null;

            return new PointD(m_layout.mC(), m_layout.mX());
        }

        /// <summary>
        /// Null clears the flag but leaves the stored position, which GetBounds still reports; a
        /// value moves the node and sets the flag.
        /// </summary>
        public override void SetLocation(PointD? value)
        {
            if (value.HasValue)
            {
                m_layout.TK(value.Value.X, value.Value.Y);
                m_isLayoutable = true;
                return;
            }
            m_isLayoutable = false;
        }

        public override SizeD GetSize()
        {
            return new SizeD(m_layout.mG(), m_layout.mP());
        }

        public override void SetSize(SizeD value)
        {
            m_layout.Tu(value.Width, value.Height);
        }
    }

    /// <summary>
    /// End nodes are fixed at construction, while points and bounds are recomputed from the layout
    /// graph on every call.
    /// </summary>
    internal sealed class VisualEdge : VisualEdgeBase
    {
        private readonly VisualGraphLayout m_graph;
        private readonly A.ll m_yfEdge;
        private readonly VisualNode m_sourceNode;
        private readonly VisualNode m_targetNode;

        internal VisualEdge(VisualGraphLayout graph, A.ll yEdge, 
            VisualNode sourceNode, VisualNode targetNode, object rootPanel)
            : base(rootPanel)
        {
            m_graph = graph;
            m_yfEdge = yEdge;
            this.m_sourceNode = sourceNode;
            this.m_targetNode = targetNode;
        }

        internal A.ll GetModel()
        {
            return m_yfEdge;
        }

        /// <summary>
        /// Each call builds a fresh array, so edits to a returned array reach the layout only
        /// through SetPoints.
        /// </summary>
        public override PointD[] GetPoints()
        {
            return VisualGraphProvider.ComputeEdgePoints(m_yfEdge, m_graph.y());
        }

        public override void SetPoints(PointD[] value)
        {
            VisualGraphProvider.SetEdgePoints(m_yfEdge, m_graph.y(), value);
            GetPoints();
        }

        public override RectangleD GetBounds()
        {
            return VisualGraphProvider.ComputeEdgeBounds(m_yfEdge, m_graph.y());
        }

        public override SizeD GetSize()
        {
            return this.a.Size;
        }

        public override void SetSize(SizeD value)
        {
            if (this.b != value)
            {
                m_graph.y(m_yfEdge, value);
            }
        }

        public override VisualNodeBase GetSource()
        {
            return m_sourceNode;
        }

        public override VisualNodeBase GetTarget()
        {
            return m_targetNode;
        }
    }



    internal sealed class VisualGraph : VisualGraphBase
    {
        private readonly ChildNodeCollection m_children;
        private readonly A.lD m_node;
        private readonly A.lV m_layout;
        /// <summary>
        /// Stays false until SetBounds receives a value, so a new VisualGraph reports no bounds.
        /// </summary>
        private bool m_hasBounds;

        internal VisualGraph(A.lD node, A.lV layout, object rootPanel)
            : base(rootPanel)
        {
            m_children = new ChildNodeCollection();
            m_node = node;
            m_layout = layout;
        }

        internal A.lD GetModel()
        {
            return m_node;
        }

        public override RectangleD? GetBounds()
        {
            if (m_hasBounds)
                return new RectangleD(m_layout.mC(), m_layout.mX(), m_layout.mG(), m_layout.mP());

            return null;
        }

        /// <summary>
        /// Null clears m_hasBounds and leaves the layout untouched; a value writes position and
        /// size, then sets the flag.
        /// </summary>
        public override void SetBounds(RectangleD? value)
        {
            if (value.HasValue)
            {
                m_layout.TK(value.Value.X, value.Value.Y);
                m_layout.Tu(value.Value.Width, value.Value.Height);
                m_hasBounds = true;
                return;
            }
            m_hasBounds = false;
        }

        /// <summary>
        /// Returns the live collection, so callers add and remove children directly; nothing in
        /// this class fills it.
        /// </summary>
        public override IList<VisualNodeBase> GetChildren()
        {
            return m_children;
        }

        /// <summary>
        /// Adds nothing to Collection&lt;T&gt;, so duplicates and null entries are accepted.
        /// </summary>
        private sealed class ChildNodeCollection : System.Collections.ObjectModel.Collection<VisualNodeBase>
        {
        }
    }
}
