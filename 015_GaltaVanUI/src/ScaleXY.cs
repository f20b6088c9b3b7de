using System;
using System.Drawing;

namespace GaltaVan.UI 
{
	/// <summary>
	/// Integer ratio scaling of x and y coordinates.
	/// </summary>
	public class ScaleXY 
	{
		/// <summary>
		/// Leaves all four fields at zero, so every scale call divides by zero until the fields are
		/// set.
		/// </summary>
		public ScaleXY()
		{
		}

		public ScaleXY( ScaleXY other ) 
        {
		    numeratorX   = other.numeratorX;
		    denominatorX = other.denominatorX;
		    numeratorY   = other.numeratorY;
		    denominatorY = other.denominatorY;
		}

		/// <summary>
		/// Builds a pure multiplier with a denominator of 1; for example, (3,2) turns (10,10) into
		/// (30,20).
		/// </summary>
		public ScaleXY(Point pt) 
        {
            numeratorX   = pt.X;
            denominatorX = 1;
            numeratorY   = pt.Y;
            denominatorY = 1;
		}

        public ScaleXY(int x, int y) {
            numeratorX   = x;
            denominatorX = 1;
            numeratorY   = y;
            denominatorY = 1;
        }

		public ScaleXY(int nX, int dX, int nY, int dY) 
        {
		    numeratorX   = nX;
		    denominatorX = dX;
		    numeratorY   = nY;
		    denominatorY = dY;
		}

        /// <summary>
		/// Set to an exact copy of other.
		/// </summary>
		/// <param name="other">ScaleXY to assign</param>
		public void Set(ScaleXY other) 
        {
		    numeratorX   = other.numeratorX;
	        denominatorX = other.denominatorX;
		    numeratorY   = other.numeratorY;
		    denominatorY = other.denominatorY;
		}

		/// <summary>
		/// Calculates the scaling of _in, mapping it onto this coordinate system.
		/// </summary>
		/// <param name="_in">Point to scale up.</param>
		/// <returns> A Point scaled to reside in this coordinate system.</returns>
		public Point scale(Point _in) 
        {
		    // Integer math multiplies first and then truncates toward zero; for example, 7 * 2 / 3
		    // gives 4, and a large input can overflow the product.
		    return new Point(_in.X * numeratorX / denominatorX, _in.Y * numeratorY / denominatorY);
		}

		/// <summary>
		/// Calculates the scaled x-ordinate.
		/// </summary>
		/// <param name="x">x-ordinate to scale up</param>
		/// <returns>A scaled x-ordinate.</returns>
		public int scaleX(int x) 
        {
		    return x * numeratorX / denominatorX;
		}

		/// <summary>
		/// Calculates the scaled y-ordinate.
		/// </summary>
		/// <param name="y">y-ordinate to scale up</param>
		/// <returns>A scaled y-ordinate.</returns>
		public int scaleY(int y) 
        {
		    return y * numeratorY / denominatorY;
		}

		/// <summary>
		/// Calculates the scaled x-ordinate.
		/// </summary>
		/// <param name="x">x-ordinate to scale up</param>
		/// <returns>A scaled x-ordinate.</returns>
		public double scaleX(double x) 
        {
		    // The double overloads divide without rounding, so 7 * 2 / 3 gives 4.666...
		    return x * numeratorX / denominatorX;
		}

		/// <summary>
		/// Calculates the scaled y-ordinate.
		/// </summary>
		/// <param name="y">y-ordinate to scale up</param>
		/// <returns>A scaled y-ordinate.</returns>
		public double scaleY(double y) 
        {
		    return y * numeratorY / denominatorY;
		}

		/// <summary>
		/// Reverses the scaling of _in, mapping it from this coordinate system
		/// into it's base coordinate system.
		/// </summary>
		/// <param name="_in">Point to scale down.</param>
		/// <returns>An unscaled point.</returns>
		public Point inverseScale(Point _in) 
        {
		    // The inverse truncates too, so it is not an exact round trip; for example, scaling 7
		    // by 2/3 gives 4, and scaling back gives 6.
		    return new Point(_in.X * denominatorX / numeratorX, _in.Y * denominatorY / numeratorY);
		}

		/// <summary>
		/// Reverses the horizontal scaling, mapping it from this coordinate system
		/// into it's base coordinate system.
		/// </summary>
		/// <param name="x">An x-ordinate to scale down.</param>
		/// <returns>An unscaled x-ordinate.</returns>
		public int inverseScaleX(int x) 
        {
		    return x * denominatorX / numeratorX;
		}

		/// <summary>
		/// Reverses the vertical scaling, mapping it from this coordinate system
		/// into it's base coordinate system.
		/// </summary>
		/// <param name="y">A y-ordinate to scale down.</param>
		/// <returns>An unscaled y-ordinate.</returns>
		public int inverseScaleY(int y) 
        {
		    return y * denominatorY / numeratorY;
		}

        /// <summary>
        /// Determines the equality of another object with this one.
        /// Two ScaleXY objects are considered equal if they have identical
        /// coordinate elements.
        /// </summary>
        /// <param name="other">An object to compare with this one</param>
        /// <returns>true if the other object is a ScaleXY with corresponding
        /// coordinate elements identical to this ScaleXY, false otherwise.
        /// </returns>
        public override bool Equals(Object other) 
        {
            if (other is ScaleXY) {
                ScaleXY otherScale = (ScaleXY) other;
                return otherScale.denominatorX == denominatorX &&
                    otherScale.numeratorX == numeratorX &&
                    otherScale.denominatorY == denominatorY &&
                    otherScale.numeratorY == numeratorY;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Determines the hashcode of this object.
        /// </summary>
        /// <returns>Hashcode of this object</returns>
        public override int GetHashCode() 
        {
            // The sum means that swapped fields, such as 1/2 and 2/1, give the same hash; that is
            // allowed, since equal objects still hash the same.
            return denominatorX.GetHashCode() + numeratorX.GetHashCode() +
                denominatorY.GetHashCode() + numeratorY.GetHashCode();
        }

        public int numeratorX;
		public int denominatorX;
		public int numeratorY;
		public int denominatorY;

		internal static int[] G;
	}
}
