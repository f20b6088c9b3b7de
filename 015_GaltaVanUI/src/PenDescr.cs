using System.Drawing;

namespace GaltaVan.UI
{
	/// <summary>
	/// The rest of PenDescr, which is built from 036_GaltaVan/src/GaltaVan/UI/LinePen.cs: the constructor
	/// with the width in points that the plot axes use.
	/// </summary>
	public sealed partial class PenDescr
	{
		public PenDescr(Color color, float width) : this(color, width, GraphicsUnit.Point)
		{
		}
	}
}
