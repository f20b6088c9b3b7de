/*
 * Describes one label by index, spacing, position and magnitude; Level stays -1 unless the
 * five-argument constructor supplies it.
 */
namespace Plots
{

	public sealed class LabelInfo
	{
		public int Index;
		public int Level;
		public float Spacing;
		public double Position;
		public double Magnitude;
		public LabelInfo(int index, int level, float spacing, double position, double magnitude)
		{
			this.Index = index;
			this.Level = level;
			this.Spacing = spacing;
			this.Position = position;
			this.Magnitude = magnitude;
		}

		/// <summary>
		/// Same as the full constructor, with Level fixed at -1.
		/// </summary>
		public LabelInfo(int index, float spacing, double position, double magnitude)
		{
			this.Index = index;
			this.Level = -1;
			this.Spacing = spacing;
			this.Position = position;
			this.Magnitude = magnitude;
		}

		public LabelInfo()
		{
			this.Level = -1;
		}
	}
}
