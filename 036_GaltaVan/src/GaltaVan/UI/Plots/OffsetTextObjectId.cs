namespace GaltaVan.UI.Plots
{

    /// <summary>
    /// Identifier for axis offset text objects
    /// </summary>
    public class OffsetTextObjectId : AxisObjectId
    {

        /// <summary>
        /// Created only by axis code, since the constructor is internal.
        /// </summary>
        internal OffsetTextObjectId(Axis axis, int axisLineIndex) : base(axis, axisLineIndex)
        {
        }
    }
}
