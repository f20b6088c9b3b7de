using System;
using System.Drawing;

namespace GaltaVan.UI
{

	/// <remarks>
	/// Many Gdi-drawing operations are internally implemented as OS-calls without exit to managed code, 
	/// meaning that it may be an advantage to call more drawing OS-calls in a row without 
	/// return to managed code. This class exploits that idea, and it contains methods that have 
	/// been implemented directly using GDI API in native code in the dll NativeGaltavanUI.dll. 
	/// </remarks>
	public sealed class GdiHelper
	{
		/// <remarks>
		/// For polylines no more than 100 points can be drawn in one call to polyXXX( IntPtr hDC, int[] x, int[] y, int nPoints) 
		/// </remarks>
		public const int MAX_POINTS_PER_POLYLINE = 100;

		/// <remarks>
		/// polyPolyLine accepts no more than 50 distinct polylines in one call.
		/// polyPolyLine( IntPtr hDC, int[] x, int[] y, int nPoints, int nLines)
		/// </remarks>
		public const int MAX_LINES_PER_POLYPOLYLINE = 50;

		#region GDI helper methods in native C code in NativeGaltavanUI.dll
		/// <remarks>
		/// Implemented by calling Polyline.
		/// Clients should be aware that this method is not fully consistent with 
		/// Graphics.DrawLines; individual pixels in the corners may differ
		/// </remarks>
		[System.Runtime.InteropServices.DllImport("NativeGaltavanUI", EntryPoint = "GdiHelper_PolyLine")]
		public static extern void polyLine(IntPtr hDC, int[] x, int[] y, int nPts);
		
		/// <remarks>
		/// Implemented by calling PolyPolyLine.
		/// </remarks>
		[System.Runtime.InteropServices.DllImport("NativeGaltavanUI", EntryPoint = "GdiHelper_PolyPolyLine")]
		public static extern void polyPolyLine(IntPtr hDC, int[] x, int[] y, int[] nPts, int nLines);

		/// <remarks>
		/// Floating-point overload of polyPolyLine.
		/// (nPts[] is managed array)
		/// </remarks>
		[System.Runtime.InteropServices.DllImport("NativeGaltavanUI", EntryPoint = "GdiHelper_PolyPolyLineF")]
		public static extern void polyPolyLine(IntPtr hDC, float[] x, float[] y, int[] nPts, int nLines);
		#endregion

	}
}
