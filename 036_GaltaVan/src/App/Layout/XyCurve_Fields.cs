/*
 * Static state shared by every curve: the logger, the fraction of a pixel width that pulls open
 * piece ends inward, and the reused point arrays that DrawPolyLines fills.
 */
using System.Drawing;
using GaltaVan.Diagnostics;

namespace App.Layout
{
	public partial class XyCurve : BaseCurve
	{
		protected static readonly LoggerSource LOGGER_SOURCE = LoggerManager.GetLogger("GaltaVan.UI.Plots.XYCurve");

		private static double s_EdgeTolerance = 1e-06;

		private static PointF[] s_LongLineF = new PointF[100];
		private static PointF[] s_ShortLineF = new PointF[10];
		private static Point[] s_LongLine = new Point[100];
		private static Point[] s_ShortLine = new Point[10];
	}
}
