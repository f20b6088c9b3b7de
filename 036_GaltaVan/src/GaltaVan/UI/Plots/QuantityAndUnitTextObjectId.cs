namespace GaltaVan.UI.Plots
{

    /// <summary>
    /// Identifier for the quantity and unit text objects of an axis
    /// </summary>
    public class QuantityAndUnitTextObjectId : AxisObjectId
    {

        /// <summary>
        /// Created only by axis code, since the constructor is internal.
        /// </summary>
        internal QuantityAndUnitTextObjectId(Axis axis, int axisLineIndex) : base(axis, axisLineIndex)
        {
        }
    }
}
