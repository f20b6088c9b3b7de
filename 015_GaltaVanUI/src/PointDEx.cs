#region Using statements
using System;
using System.Drawing.Drawing2D;
#endregion

namespace GaltaVan.UI
{
    /// <summary>
    ///		Stores a set of four floating-point numbers that represent
    ///		a point in a two-dimensional plane, or are undefined.
    /// </summary>
    /// <remarks>
    ///		It has the advantages of PointD, but it is can be undefined or defined.
    ///		It offers the possibility to use structs with undefined values in a well defined
    ///		way instead of using nullable types.
    /// </remarks>
    public struct PointDEx
    {
        /// <summary>
        /// The default struct value has isValid false, so new PointDEx() and default(PointDEx) are
        /// both Undefined.
        /// </summary>
        public static readonly PointDEx Undefined = new PointDEx();

        double x;
        double y;
        bool isValid;

        /// <summary>
        ///		Initializes a new case of the <see cref="PointDEx"/> class.
        /// </summary>
        /// <param name="x">x-position</param>
        /// <param name="y">y-position</param>
        public PointDEx(double x, double y)
        {
            this.x = x;
            this.y = y;
            this.isValid = true;
        }

        /// <summary>
        ///		Initializes a new case of the <see cref="PointDEx"/> class.
        /// </summary>
        /// <param name="src">existing PointD</param>
        public PointDEx(PointD src)
        {
            this.x = src.X;
            this.y = src.Y;
            this.isValid = true;
        }

        /// <summary>
        ///		Initializes a new instance of the <see cref="PointDEx"/> class.
        /// </summary>
        /// <param name="src">existing PointDEx</param>
        public PointDEx(PointDEx src)
        {
            x = src.x;
            y = src.y;
            isValid = src.isValid;
        }

        /// <summary>
        ///		Get the isValid state of the PointDEx.
        /// </summary>
        public bool Valid
        {
            get
            { 
                return isValid;
            }
        }

        /// <summary>
        ///		Gets the x-coordinate of this PointD.
        /// </summary>
        public double X
        {
            // Reading X or Y on an undefined point throws; check Valid first.
            get
            {
                if (!isValid)
                    throw new InvalidOperationException("Invalid PointDEx was read");
                else
                    return x;
            }
        }

        /// <summary>
        ///		Gets the y-coordinate of this PointD.
        /// </summary>
        public double Y
        {
            get  
            {
                if (!isValid)
                    throw new InvalidOperationException("Invalid PointDEx was read");
                else
                    return y;
            }
        }

        /// <summary>
        ///		Converts the <see cref="GaltaVan.UI.PointD"/> to a <see cref="GaltaVan.UI.PointDEx"/> structure.
        /// </summary>
        /// <param name="p">point, which should be converted.</param>
        /// <returns>a PointDEx structure that represents the converted <see cref="GaltaVan.UI.PointDEx"/>.</returns>
        public static implicit operator PointDEx(PointD p)
        {
            return new PointDEx(p);
        }
        /// <summary>
        ///		Converts the <see cref="GaltaVan.UI.PointDEx"/> to a PointD structure.
        /// </summary>
        /// <param name="p">point, which should be converted.</param>
        /// <returns>a PointD structure that represents the converted <see cref="GaltaVan.UI.PointDEx"/>.</returns>
        /// <exception cref="System.InvalidOperationException">Access to the X or Y property on an invalid case was prohibited.</exception>
        public static explicit operator PointD(PointDEx p)
        {
            // The explicit cast throws for undefined points; the implicit cast from PointD always
            // gives a defined point.
            if (!p.Valid)
                throw new InvalidOperationException("Invalid PointDEx was read");
            else
                return new PointD(p.X, p.Y);
        }
    }
}
