/*
 * Abstract contracts for a graph layout and for the visual group, node and edge it positions.
 * VisualGraphLayout takes a VisualGraph in ApplyLayout and then answers geometry queries for each
 * element, with nullable results for group, label and node bounds. The element classes derive from
 * VisualGraphElement and leave bounds, size, endpoints and edge points to subclasses.
 */
using GaltaVan.UI;


namespace GaltaVan.NetMemProfiler.Visualization
{
    public abstract class VisualGraphLayout
    {
        protected VisualGraphLayout()
        {
        }

        /// <summary>
        /// Anyone can read it, but only code in the same assembly can set it.
        /// </summary>
        public LayoutStartPositions AssignedStartPositions { get; internal set; }


        public abstract RectangleD Bounds { get; }

        public abstract void ApplyLayout(VisualGraph graph);

        public abstract PointD[] GetEdgePoints(VisualEdge edge);

        /// <summary>
        /// The result is nullable, unlike VisualNode.Bounds, which is a plain rectangle.
        /// </summary>
        public abstract RectangleD? GetGroupBounds(VisualGroup node);
        
        public abstract RectangleD? GetLabelBounds(VisualEdge edge);
        
        public abstract RectangleD? GetNodeBounds(VisualNode node);
        
        public abstract void SetNodeBounds(VisualNode node, RectangleD bounds);
    }

    
    public abstract class VisualGroup : VisualGraphElement
    {
        private GroupAppearance m_appearance;

        protected VisualGroup(GroupAppearance appearance, object groupData)
            : base(groupData)
        {
            // Only this constructor stores an appearance; the data-only constructor leaves it
            // null.
            m_appearance = appearance;
        }

        protected VisualGroup(object groupData)
            : base(groupData)
        {
        }

        public abstract RectangleD? Bounds { get; set; }

        public abstract System.Collections.Generic.ICollection<VisualEdge> Edges { get; }

        public abstract System.Collections.Generic.ICollection<VisualNode> Nodes { get; }
        public abstract void Clear();
    }

    public abstract class VisualNode : VisualGraphElement
    {
        protected VisualNode(object nodeData) : base(nodeData)
        {
        }
        public abstract RectangleD Bounds { get; set; }

        public abstract PointD? Location { get; set; }
        public abstract SizeD Size { get; set; }
    }

    public abstract class VisualEdge : VisualGraphElement
    {
        protected VisualEdge(object edgeData) : base(edgeData)
        {
        }

        /// <summary>
        /// Public route to the protected Data setter, so an edge's data can be replaced after
        /// creation.
        /// </summary>
        public void SetData(object value)
        {
            Data = value;
        }

        public override string ToString()
        {
            // Both endpoints must be non-null. Nodes showing A and B with data 3 give A -> B (3);
            // with null data the result is just A -> B.
            string st = FromNode.ToString() + " -> " + ToNode.ToString();
            if (Data != null)
            {
                st += " (" + Data.ToString() + ")";
            }
            return st;
        }

        public abstract VisualNode FromNode { get; }
        public abstract RectangleD LabelBounds { get; set; }
        public abstract SizeD LabelSize { get; set; }

        public abstract VisualNode ToNode { get; }
        public abstract bool HasPoints { get; }

        public abstract PointD[] GetPoints();

        public abstract void SetPoints(PointD[] points);
    }
}
