/*
 * Static state shared by every XYCurve: the logger, a tolerance value, and the 100- and 10-point
 * arrays that DrawPolylines reuses as chunk buffers.
 */
using System.Drawing;
using GaltaVan.Diagnostics;

namespace App.Forking {
	public partial class XYCurve {
		static Logger log = LoggerManager.GetLogger("GaltaVan.UI.Plots.XYCurve");
		protected static double RangeTolerance = 1e-06;

		static PointF[] floatPoints=new PointF[100];
		static PointF[] floatPoints10=new PointF[10];
		static Point[] intPoints=new Point[100];
		static Point[] intPoints10=new Point[10];
	}
}
