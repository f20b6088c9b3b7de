/*
 * Describes one path segment by a kind code from the constants below, a closed flag, start and end
 * extents, and an optional weight.
 */
namespace Plots
{

	public sealed class PathSegment
	{
		/// <summary>
		/// Kind is stored as a plain int, and nothing here limits it to these six values.
		/// </summary>
		public const int Move = 0;
		public const int Line = 1;
		public const int Curve = 2;
		public const int Arc = 3;
		public const int Close = 4;
		public const int Stop = 5;
		public int Kind;
		public bool IsClosed;
		public global::Plots.Extent Start;
		public global::Plots.Extent End;
		public double Weight;
		/// <summary>
		/// Weight stays 0 with this constructor.
		/// </summary>
		public PathSegment(int kind, bool isClosed, global::Plots.Extent start, global::Plots.Extent end)
		{
			this.Kind = kind;
			this.IsClosed = isClosed;
			this.Start = start;
			this.End = end;
		}

		public PathSegment(int kind, bool isClosed, global::Plots.Extent start, global::Plots.Extent end, double weight)
		{
			this.Kind = kind;
			this.IsClosed = isClosed;
			this.Start = start;
			this.End = end;
			this.Weight = weight;
		}

		/// <summary>
		/// Allocates two new empty Extent objects, while the other constructors keep the caller's
		/// references.
		/// </summary>
		public PathSegment()
		{
			this.Start = new global::Plots.Extent();
			this.End = new global::Plots.Extent();
		}
	}
}
