/*
 * Passes an axis and an axis line index straight to its base identifier.
 */
namespace GaltaVan.UI.Plots
{
	public class AxisTextObjectId : AxisObjectId
	{
		internal AxisTextObjectId(Axis axis, int axisLineIndex)
			: base(axis,axisLineIndex)
		{
		}

	}
}
