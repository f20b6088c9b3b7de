using System;
using System.Drawing;

namespace GaltaVan.UI
{
    /// <summary>
    /// Floating point scaling of x and y coordinates.
    /// </summary>
    public class ScaleXyD {
        /// <summary>
        /// These fields are public and unchecked; a value of 0 makes the inverse methods return
        /// infinity or NaN.
        /// </summary>
        public double scaleX;
        public double scaleY;

        /// <param name="scaleX">x-axis scale.</param>
        /// <param name="scaleY">y-axis scale.</param>
        public ScaleXyD(double scaleX, double scaleY) {
            this.scaleX = scaleX;
            this.scaleY = scaleY;
        }

        public ScaleXyD(ScaleXyD src) {
            scaleX = src.scaleX;
            scaleY = src.scaleY;
        }

        /// <summary>
        /// Set to an exact copy of src.
        /// </summary>
        /// <param name="src">ScaleXyD to assign</param>
        public void Set(ScaleXyD src) {
            scaleX = src.scaleX;
            scaleY = src.scaleY;
        }

        /// <summary>
        /// Calculates the scaling of _in, mapping it onto this coordinate system.
        /// </summary>
        /// <param name="_in">Point to scale up.</param>
        /// <returns> A PointF scaled to reside in this coordinate system.</returns>
        public PointF scale(PointF _in) {
            // Multiplies in double, then narrows to float.
            return new PointF( (float) (_in.X * scaleX), (float) (_in.Y * scaleY));
        }

        /// <summary>
        /// Calculates the scaled x-ordinate.
        /// </summary>
        /// <param name="x">x-ordinate to scale up</param>
        /// <returns>A scaled x-ordinate.</returns>
        public float ScaleX(float x) {
            return (float) (x * scaleX);
        }

        /// <summary>
        /// Calculates the scaled y-ordinate.
        /// </summary>
        /// <param name="y">y-ordinate to scale up</param>
        /// <returns>A scaled y-ordinate.</returns>
        public float ScaleY(float y) {
            return (float) (y * scaleY);
        }

        /// <summary>
        /// Calculates the scaled x-ordinate.
        /// </summary>
        /// <param name="x">x-ordinate to scale up</param>
        /// <returns>A scaled x-ordinate.</returns>
        public double ScaleX(double x) {
            return x * scaleX;
        }

        /// <summary>
        /// Calculates the scaled y-ordinate.
        /// </summary>
        /// <param name="y">y-ordinate to scale up</param>
        /// <returns>A scaled y-ordinate.</returns>
        public double ScaleY(double y) {
            return y * scaleY;
        }

        /// <summary>
        /// Reverses the scaling of _in, mapping it from this coordinate system
        /// into it's base coordinate system.
        /// </summary>
        /// <param name="_in">Point to scale down.</param>
        /// <returns>An unscaled PointF.</returns>
        public PointF InverseScale(PointF _in) {
            return new PointF( (float) (_in.X / scaleX), (float) (_in.Y / scaleY));
        }

        /// <summary>
        /// Reverses the scaling of _in, mapping it from this coordinate system
        /// into it's base coordinate system.
        /// </summary>
        /// <param name="_in">Point to scale down.</param>
        /// <returns>An unscaled PointD.</returns>
        public PointD InverseScale(PointD _in) {
            return new PointD( _in.X / scaleX, _in.Y / scaleY);
        }

        /// <summary>
        /// Reverses the horizontal scaling, mapping it from this coordinate system
        /// into it's base coordinate system.
        /// </summary>
        /// <param name="x">An x-ordinate to scale down.</param>
        /// <returns>An unscaled float.</returns>
        public float InverseScaleX(float x) {
            return (float) (x / scaleX);
        }

        /// <summary>
        /// Reverses the vertical scaling, mapping it from this coordinate system
        /// into it's base coordinate system.
        /// </summary>
        /// <param name="y">A y-ordinate to scale down.</param>
        /// <returns>An unscaled float.</returns>
        public float InverseScaleY(float y) {
            return (float) (y / scaleY);
        }

        /// <summary>
        /// Reverses the horizontal scaling, mapping it from this coordinate system
        /// into it's base coordinate system.
        /// </summary>
        /// <param name="x">An x-ordinate to scale down.</param>
        /// <returns>An unscaled float.</returns>
        public double InverseScaleX(double x) {
            // The quotient is narrowed to float before it is returned as a double, so it loses
            // precision beyond float's.
            return (float) (x / scaleX);
        }

        /// <summary>
        /// Reverses the vertical scaling, mapping it from this coordinate system
        /// into it's base coordinate system.
        /// </summary>
        /// <param name="y">A y-ordinate to scale down.</param>
        /// <returns>An unscaled float.</returns>
        public double InverseScaleY(double y) {
            return (float) (y / scaleY);
        }

        /// <summary>
        /// Determines the equality of another object with this one.
        /// Two ScaleXyD objects are considered equal if they have identical
        /// coordinates.
        /// </summary>
        /// <param name="other">An object to compare with this one.</param>
        /// <returns>true if the other object is a ScaleXyD with corresponding
        /// coordinate elements identical to this ScaleXyD, false otherwise.
        /// </returns>
        public override bool Equals(Object other) {
            if (other is ScaleXyD) {
                ScaleXyD otherScale = (ScaleXyD) other;
                // Equality is exact floating-point comparison, with no tolerance.
                return otherScale.scaleX == scaleX &&
                    otherScale.scaleY == scaleY;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Determines the hashcode of this object.  It is calculated based on
        /// scaleX and scaleY.
        /// </summary>
        /// <returns>Hashcode of this object.</returns>
        public override int GetHashCode() {
            // Equal values give equal hashes, which keeps the type usable as a dictionary key.
            return scaleX.GetHashCode() + scaleY.GetHashCode();
        }
    }
}
