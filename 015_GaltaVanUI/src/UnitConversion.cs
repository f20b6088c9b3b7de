/*
 * Converts between twips (1440 per inch) and device units at a given resolution per inch. The
 * single-value Point overloads use the Y resolution, and ScaleXY supplies a fractional resolution.
 */
using System.Drawing;

using System.Drawing.Drawing2D;
using GaltaVan.WinInterop.Gdi;

namespace GaltaVan.UI
{
	public sealed class UnitConversion
	{
		private const int TWIPS_PER_INCH = 1440;

		public static int twipsToLogicalUnits(int twips, int resolution)
		{
			// Example: 720 twips at 96 dpi gives 48; the product is computed in int before the
			// truncating division.
			return twips * resolution / TWIPS_PER_INCH;
		}

		public static int twipsToLogicalUnits(int twips, Point resolution)
		{
			return twips * resolution.Y / TWIPS_PER_INCH;
		}

		public static int twipsToLogicalUnits(int twips, ScaleXY resolution)
		{
			return twips *resolution.numeratorY / (TWIPS_PER_INCH* resolution.denominatorY);
		}

		public static Point twipsToLogicalUnits(Point twips, Point resolution)
		{
			return new Point(twips.X * resolution.X / TWIPS_PER_INCH, twips.Y * resolution.Y / TWIPS_PER_INCH);
		}


		public static int logicalUnitsToTwips(int x, int resolution)
		{
			// Example: 48 units at 96 dpi gives 720 twips; a resolution of 0 throws
			// DivideByZeroException.
			return x * TWIPS_PER_INCH / resolution;
		}

		public static int logicalUnitsToTwips(int x, Point resolution)
		{
			return x * TWIPS_PER_INCH / resolution.Y;
		}


		public static Point logicalUnitsToTwips(Point pt, Point resolution)
		{
			return new Point(pt.X * TWIPS_PER_INCH / resolution.X, pt.Y * TWIPS_PER_INCH / resolution.Y);
		}
	}
}
