/*
 * Line style of a series, made of a pen, a weight and a marker, with defaults of a red 0.75-point
 * pen and weight 1.
 */
namespace Plots
{

	public sealed class SeriesStyle : global::System.ICloneable
	{
		public const int Solid = 0;
		public const int Dashed = 1;
		public global::Plots.LinePen Pen = new global::Plots.LinePen(global::System.Drawing.Color.Red, 0.75f, global::System.Drawing.GraphicsUnit.Point);
		public int Weight = 1;
		public global::IStyleOwner Marker = new global::IStyleOwner(0, new global::System.Drawing.Size(150, 150), new global::Plots.LinePen(global::System.Drawing.Color.Red, 0.75f, global::System.Drawing.GraphicsUnit.Point), global::System.Drawing.Color.Transparent);
		internal static int[] DashPattern;
		public SeriesStyle(global::Plots.LinePen pen, int weight, global::IStyleOwner marker)
		{
			this.Pen = pen;
			this.Weight = weight;
			this.Marker = marker;
		}

		/// <summary>
		/// Builds new LinePen and IStyleOwner objects from the source's instead of sharing them,
		/// and keeps null where the source has null; Clone relies on this.
		/// </summary>
		public SeriesStyle(global::Plots.SeriesStyle source)
		{
			this.Pen = source.Pen != null ? new global::Plots.LinePen(source.Pen) : null;
			this.Weight = source.Weight;
			this.Marker = source.Marker != null ? new global::IStyleOwner(source.Marker) : null;
		}

		public object Clone()
		{
			return new global::Plots.SeriesStyle(this);
		}
	}
}
