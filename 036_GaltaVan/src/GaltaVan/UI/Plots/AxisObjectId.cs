namespace GaltaVan.UI.Plots
{

    /// <summary>
    /// An instance of this class can be used to identify axis objects (ticks, useraxis etc). in a plot
    /// </summary>
    public abstract class AxisObjectId
    {

        /// <summary>
        /// Axis and line index are fixed at construction; subclasses mark the kind of object.
        /// </summary>
        internal Axis axis;

        /// <summary>
        /// Line index range: 0..n for y axes, 0..1 for x axes.
        /// </summary>
        internal int axisLineIndex;

        /// <summary>
        /// Create from axis and axis line index (y-axis line 0..n, x-axis line 0..1).
        /// Only to be called from axis object
        /// </summary>
        /// <param name="axis">
        /// A <see cref="Axis"/>
        /// </param>
        /// <param name="axisLineIndex">
        /// A <see cref="System.Int32"/>
        /// </param>
        internal AxisObjectId(Axis axis, int axisLineIndex)
        {
            this.axis = axis;
            this.axisLineIndex = axisLineIndex;
        }

        /// <summary>
        /// Axis axis object belongs to.
        /// </summary>
        /// <returns>
        /// A <see cref="GaltaVan.UI.Plots.Axis"/>
        /// </returns>
        public Axis getAxis()
        {
            return this.axis;
        }

        /// <summary>
        /// Axis index (0..n for y-axis, 0..1 for x-axis)
        /// </summary>
        /// <returns>
        /// A <see cref="System.Int32"/>
        /// </returns>
        public int getAxisLineIndex()
        {
            return this.axisLineIndex;
        }
    }
}
