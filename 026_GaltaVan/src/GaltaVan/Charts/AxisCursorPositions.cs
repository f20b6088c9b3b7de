using System.Collections.Generic;
using System.Linq;

namespace GaltaVan.Charts
{
    /// <summary>
    /// The positions of a cursor (time marker) on the axes of a chart, one position per axis id.
    /// </summary>
    public class AxisCursorPositions
    {
        public AxisCursorPositions(IEnumerable<AxisPosition> positions)
        {
            this.Positions = positions.ToList();
        }

        public IReadOnlyList<AxisPosition> Positions { get; }

        /// <summary>
        /// The position on the axis with the id, or null when the cursor has none on that axis.
        /// </summary>
        public double? GetPosition(string axisId)
        {
            foreach (var pos in this.Positions)
            {
                if (pos.AxisId == axisId)
                    return pos.Position;
            }
            return null;
        }

        public class AxisPosition
        {
            public AxisPosition(string axisId, double position)
            {
                this.AxisId = axisId;
                this.Position = position;
            }

            public string AxisId { get; }

            public double Position { get; }
        }
    }
}
