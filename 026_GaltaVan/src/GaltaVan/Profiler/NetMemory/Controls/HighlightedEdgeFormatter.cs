/*
 * Builds the connection used to draw a highlighted edge. It keeps the original route and end-arrow
 * shape but replaces the line styling and arrow fill. ProfilerDiagram's edge formatter calls it
 * only for edges in its highlighted set.
 */
using GaltaVan.Profiler.Memory.Diagram;
using GaltaVan.Profiler.Memory.Diagram.Model;
using GaltaVan.Profiler.Memory.Graph;

namespace GaltaVan.Profiler.NetMemory.Controls
{
    internal sealed class HighlightedEdgeFormatter
    {
        /// <summary>
        /// Bit tested with a mask against the edge type. Any edge type that has this bit set takes
        /// the emphasized branch.
        /// </summary>
        private const GraphElementType emphasizedEdgeFlag = (GraphElementType)2;

        internal static ModelEdgeData FormatHighlightedGraphEdge(ICtrlGraphEdge edge, ModelEdgeData graphEdgeData, ModelConnection connection, GraphElementType edgeType)
        {
            System.Drawing.Color? doubleLineColor = System.Drawing.Color.FromArgb(160, 92, 160);
            double? width = connection.LineProperties.Width;
            System.Drawing.Color? actualArrowColor = connection.LineProperties.Color;
            // The arrow color comes from the line color, or from the connection's ArrowColor when
            // the line has none. This way the new arrow keeps the color the edge already had.
            System.Drawing.Color? theColor;
            if (actualArrowColor == null)
                theColor = connection.ArrowColor;
            else
                theColor = actualArrowColor;
            ModelArrow endArrow = graphEdgeData.Connection.EndArrow;
            // Emphasized edges get a fixed line color and a width of 2. Other edges get the color
            // held in doubleLineColor and keep their original width.
            if ((edgeType & emphasizedEdgeFlag) != 0)
            {
                // Both branches build the same solid 4-by-4 arrow with the original shape and
                // empty line properties. They then set ArrowScale to 1 and apply the chosen arrow
                // color.
                ModelArrow newArrow = new ModelArrow(
                    endArrow.Shape, ModelLineProperties.Empty, ArrowFillStyle.Solid, 4, 4);
                connection = new ModelConnection(
                    new ModelLineProperties(System.Drawing.Color.FromArgb(128, 64, 128), 2),
                    connection.Route,
                    newArrow);
                connection.ArrowScale = 1;
                connection.ArrowColor = theColor;
            }
            else
            {
                ModelArrow newArrow = new ModelArrow(
                    endArrow.Shape, ModelLineProperties.Empty, ArrowFillStyle.Solid, 4, 4);
                connection = new ModelConnection(
                    new ModelLineProperties(doubleLineColor, width),
                    connection.Route,
                    newArrow);
                connection.ArrowScale = 1;
                connection.ArrowColor = theColor;
            }
            return new ModelEdgeData(connection);
        }
    }
}
