namespace GaltaVan.UI.Plots
{
    public abstract partial class ScalarAxis
    {
        /// <summary>
        /// Marks one part of a sectorized axis range, inside which the axis scales linearly; an
        /// axis hands its own sectors to AxisToFunction and FunctionToAxis.
        /// </summary>
        public interface ISector
        {
        }
    }
}
