/*
 * Holds an axis with a low and a high float value and a line width for each end.
 */
using System.Windows.Forms;
using D=System.Diagnostics;

using GaltaVan.Drawing;

namespace GaltaVan.UI.Plots {
internal class AxisData {
	internal AxisData(Axis axis)
	{
		this.axis=axis;
	}

	internal Axis axis;

	internal float low;
	internal float high;

	internal float lowAxisLineWidth;
	internal float highAxisLineWidth;
}

}
