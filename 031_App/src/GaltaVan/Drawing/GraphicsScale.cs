/*
 * Represents a drawing resolution either as a page scale for a physical unit or as a pixel DPI,
 * and converts lengths between page units and physical units. The factory methods check their
 * input and choose the form: a surface whose page unit is Pixel becomes a DPI scale built from its
 * horizontal DPI, and any other page unit goes through From. Convert maps a length in a physical
 * unit into page units by way of inches in ToUnit, and ConvertPixelsTo reverses this through
 * FromUnit. A default instance has a zero field, and its properties throw until a factory builds
 * it.
 */
using System;
using System.Drawing;



namespace GaltaVan.Drawing
{
    public partial struct GraphicsScale
    {
        /// <summary>
        /// Holds the page scale for a physical unit, or the DPI when unit is Pixel. Zero means the
        /// struct was never initialized.
        /// </summary>
        private float scaleOrDpi;

        /// <summary>
        /// Pixel for DPI scales, otherwise Document, Inch, Millimeter or Point as checked by From;
        /// a default struct leaves it at zero, which is World.
        /// </summary>
        private GraphicsUnit unit;

        /// <summary>
        /// Only physical units are accepted. Pixel scales must come from FromPixel.
        /// </summary>
        public static GraphicsScale From(float scale, GraphicsUnit physicalUnit)
		{
			// Display, World and Pixel are rejected here.
			if (physicalUnit != GraphicsUnit.Document && physicalUnit != GraphicsUnit.Inch && physicalUnit != GraphicsUnit.Millimeter && physicalUnit != GraphicsUnit.Point)
			{
				throw new ArgumentException("Illegal unit supplied, it must be a physical unit.");
			}
			// Zero is refused along with negatives, because zero marks an uninitialized struct.
			if (scale <= 0f)
			{
				throw new ArgumentException("scale must be greater than zero.");
			}
			return new GraphicsScale(scale, physicalUnit);
		}

        public static GraphicsScale FromSource(HybridGraphics source)
		{
			// Only the horizontal DPI is used, and a page unit of Display or World reaches From
			// and throws ArgumentException.
			if (source.PageUnit != GraphicsUnit.Pixel)
			{
				return From(source.PageScale, source.PageUnit);
			}
			return FromPixel(source.DpiX);
		}

        /// <summary>
        /// Uses the same selection as FromSource, but reads from a System.Drawing Graphics.
        /// </summary>
        public static GraphicsScale FromGraphics(Graphics graphics)
		{
			if (graphics.PageUnit != GraphicsUnit.Pixel)
			{
				return From(graphics.PageScale, graphics.PageUnit);
			}
			return FromPixel(graphics.DpiX);
		}

        static GraphicsScale FromContext(GdiGraphics context)
		{
			if (context.PageUnit != GraphicsUnit.Pixel)
			{
				return From(context.PageScale, context.PageUnit);
			}
			return FromPixel(context.DpiX);
		}

        public static GraphicsScale FromUnitScale(float scale, GraphicsUnit physicalUnit)
		{
			if (physicalUnit != GraphicsUnit.Document && physicalUnit != GraphicsUnit.Inch && physicalUnit != GraphicsUnit.Millimeter && physicalUnit != GraphicsUnit.Point)
			{
				throw new ArgumentException("Illegal unit supplied, it must be a physical unit.");
			}
			if (scale <= 0f)
			{
				throw new ArgumentException("scale must be greater than zero.");
			}
			// The result is stored as a Pixel scale, so the unit that was passed in is not kept.
			float dpi = 0f;
			switch (physicalUnit)
			{
			case GraphicsUnit.Document:
				// Converts units-per-pixel into pixels per inch. For example, Millimeter at 0.254
				// gives 25.4 / 0.254 = 100 dpi.
				dpi = 300f / scale;
				break;
			case GraphicsUnit.Inch:
				dpi = 1f / scale;
				break;
			case GraphicsUnit.Millimeter:
				dpi = 25.4f / scale;
				break;
			case GraphicsUnit.Point:
				dpi = 72f / scale;
				break;
			}
			return new GraphicsScale(dpi, GraphicsUnit.Pixel);
		}

        public static GraphicsScale FromPixel(float dpi)
		{
			if (dpi <= 0f)
			{
				throw new ArgumentException("dpi must be greater than zero.");
			}
			return new GraphicsScale(dpi, GraphicsUnit.Pixel);
		}

        /// <summary>
        /// Stores the values without checks; only the factories validate them.
        /// </summary>
        private GraphicsScale(float value, GraphicsUnit graphicsUnit)
		{
			scaleOrDpi = value;
			unit = graphicsUnit;
		}

        private void EnsureInitialized()
		{
			// The factories refuse zero and below, so zero can only come from
			// default(GraphicsScale).
			if (scaleOrDpi == 0f)
			{
				throw new InvalidOperationException("Cannot retrieve properties until this GraphicsScale has been initialized.");
			}
		}

        /// <summary>
        /// Turns a length measured in units with unitsPerInch per inch into this scale's unit, with
        /// the DPI playing that role for Pixel. For example, 2 inches (unitsPerInch 1) under a
        /// Millimeter scale gives 2 * 25.4 / 1 = 50.8.
        /// </summary>
        private float ToUnit(float value, float unitsPerInch)
		{
			switch (unit)
			{
			case GraphicsUnit.Document:
				return value * 300f / unitsPerInch;
			case GraphicsUnit.Inch:
				return value / unitsPerInch;
			case GraphicsUnit.Millimeter:
				return value * 25.4f / unitsPerInch;
			case GraphicsUnit.Pixel:
				return value * scaleOrDpi / unitsPerInch;
			case GraphicsUnit.Point:
				return value * 72f / unitsPerInch;
			default:
				// A default struct reaches this branch, since its unit is World and Convert and
				// ConvertPixelsTo do not call EnsureInitialized.
				throw new NotImplementedException("Unknown unit (internal error).");
			}
		}

        public float Convert(float value, GraphicsUnit sourceUnit)
		{
			// For a physical scale, each page unit covers scaleOrDpi units, so the result is
			// divided by it.
			float divisor = (unit == GraphicsUnit.Pixel) ? 1f : scaleOrDpi;
			// Pixel and Display are not accepted as source units. For example, with a Millimeter
			// scale of 2, one Inch gives ToUnit(1, 1) = 25.4, and 25.4 / 2 = 12.7 page units.
			switch (sourceUnit)
			{
			case GraphicsUnit.Document:
				// For a Pixel scale at 96 dpi, 300 Document units (one inch) give 300 * 96 / 300 = 96
				// pixels.
				return ToUnit(value, 300f) / divisor;
			case GraphicsUnit.Inch:
				return ToUnit(value, 1f) / divisor;
			case GraphicsUnit.Millimeter:
				return ToUnit(value, 25.4f) / divisor;
			case GraphicsUnit.Point:
				return ToUnit(value, 72f) / divisor;
			default:
				throw new ArgumentException("The supplied unit is not supported.", "unit");
			}
		}

        private float FromUnit(float value, float unitsPerInch)
		{
			switch (unit)
			{
			case GraphicsUnit.Document:
				return value * unitsPerInch / 300f;
			case GraphicsUnit.Inch:
				return value * unitsPerInch;
			case GraphicsUnit.Millimeter:
				return value * unitsPerInch / 25.4f;
			case GraphicsUnit.Pixel:
				// For a Pixel scale at 96 dpi, 96 pixels converted to Inch give 96 / 96 * 1 = 1.
				return value / scaleOrDpi * unitsPerInch;
			case GraphicsUnit.Point:
				return value * unitsPerInch / 72f;
			default:
				throw new NotImplementedException("Unknown unit (internal error).");
			}
		}

        /// <summary>
        /// Reverses Convert: the value is read in page units, or in pixels for a Pixel scale. For
        /// example, with a Millimeter scale of 2, converting 12.7 to Inch gives FromUnit(12.7, 1) =
        /// 0.5, and 0.5 * 2 = 1.
        /// </summary>
        public float ConvertPixelsTo(float value, GraphicsUnit targetUnit)
		{
			float factor = (unit == GraphicsUnit.Pixel) ? 1f : scaleOrDpi;
			switch (targetUnit)
			{
			case GraphicsUnit.Document:
				return FromUnit(value, 300f) * factor;
			case GraphicsUnit.Inch:
				return FromUnit(value, 1f) * factor;
			case GraphicsUnit.Millimeter:
				return FromUnit(value, 25.4f) * factor;
			case GraphicsUnit.Point:
				return FromUnit(value, 72f) * factor;
			default:
				throw new ArgumentException("The supplied unit is not supported.", "unit");
			}
		}

        /// <summary>
        /// Builds a new scale on each call from the surface's current page unit and scale.
        /// </summary>
        public static float ConvertFromGraphics(Graphics graphics, float value, GraphicsUnit targetUnit)
		{
			return FromGraphics(graphics).ConvertPixelsTo(value, targetUnit);
		}

        public static float ConvertFromContext(GdiGraphics context, float value, GraphicsUnit targetUnit)
		{
			return FromContext(context).ConvertPixelsTo(value, targetUnit);
		}

        public static float ConvertFromSurface(HybridGraphics source, float value, GraphicsUnit targetUnit)
		{
			return FromSource(source).ConvertPixelsTo(value, targetUnit);
		}

        public bool IsDefined
		{
			get
			{
				// Does not call EnsureInitialized, so it can be tested first on a default struct.
				return !(scaleOrDpi == 0f);
			}
		}

        public bool IsPhysical
		{
			get
			{
				EnsureInitialized();
				return unit != GraphicsUnit.Pixel;
			}
		}

        public bool IsPixel
		{
			get
			{
				EnsureInitialized();
				return unit == GraphicsUnit.Pixel;
			}
		}

        public float Dpi
		{
			get
			{
				EnsureInitialized();
				if (unit != GraphicsUnit.Pixel)
				{
					// For a physical unit, this returns the inch value of one page unit after
					// scaling, rather than a DPI.
					return this.ConvertPixelsTo(1f, GraphicsUnit.Inch);
				}
				return scaleOrDpi;
			}
		}

        public float ScalingFactor
		{
			get
			{
				EnsureInitialized();
				// Pixel scales hold a DPI rather than a scale factor, so callers test IsPixel
				// before reading this property or Unit.
				if (unit == GraphicsUnit.Pixel)
				{
					throw new InvalidOperationException("Cannot retrieve scaling factor from pixel scale.");
				}
				return scaleOrDpi;
			}
		}

        public GraphicsUnit Unit
		{
			get
			{
				EnsureInitialized();
				if (unit == GraphicsUnit.Pixel)
				{
					throw new InvalidOperationException("Cannot retrieve unit from pixel scale.");
				}
				return unit;
			}
		}

        public static bool operator ==(GraphicsScale left, GraphicsScale right)
		{
			// Compares the raw fields, so the same resolution given as a DPI and as a physical
			// scale counts as unequal.
			return left.scaleOrDpi == right.scaleOrDpi && left.unit == right.unit;
		}

        public static bool operator !=(GraphicsScale left, GraphicsScale right)
		{
			return left.scaleOrDpi != right.scaleOrDpi || left.unit != right.unit;
		}

        public override bool Equals(object obj)
		{
			if (obj is GraphicsScale)
			{
				GraphicsScale other = (GraphicsScale)obj;
				return scaleOrDpi == other.scaleOrDpi && unit == other.unit;
			}
			return false;
		}

        public override int GetHashCode()
		{
			// Equal fields give equal sums, so the hash agrees with Equals.
			return scaleOrDpi.GetHashCode() + unit.GetHashCode();
		}

        public override string ToString()
		{
			return string.Concat(new object[]
			{
				"scaleOrDpi: ",
				scaleOrDpi,
				", unit: ",
				unit
			});
		}
    }
}
