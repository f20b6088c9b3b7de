using System;
using System.Drawing;

namespace GaltaVan.UI
{
	/// <summary>
	/// Identifies a command managed by the UICommandManager.
	/// </summary>
	public class UICommand
	{
		private string id;
		private int mergeOrder;

		static UICommand()
		{
		}

		internal UICommand(string id)
		{
			this.id = id;
			UICommandManager.addCommand(this);
		}

		internal UICommand(string id, int mergeOrder)
		{
			this.id = id;
			this.mergeOrder = mergeOrder;
			UICommandManager.addCommand(this);
		}

		protected UICommand()
		{
		}

		[Obsolete]
		public string getId()
		{
			return id;
		}

		public string Id
		{
			get { return id; }
		}

		public int MergeOrder
		{
			get { return mergeOrder; }
		}
	}

	/// <summary>
	/// An empty size is marked by a negative width; Empty uses negative infinity for both
	/// dimensions.
	/// </summary>
	public struct SizeD : IEquatable<SizeD>
	{
		private double m_width;
		private double m_height;

		public SizeD(double width, double height)
		{
			m_width = width;
			m_height = height;
		}

		private static SizeD s_empty = CreateEmpty();

		private static SizeD CreateEmpty()
		{
			var instance = new SizeD();
			instance.m_width = double.NegativeInfinity;
			instance.m_height = double.NegativeInfinity;
			return instance;
		}

		public static SizeD Empty {
			get { return s_empty; }
		}

		public bool IsEmpty {
			// Only the width is checked, so a negative height alone does not make the size empty.
			get { return m_width < 0; }
		}

		/// <summary>
		/// Setters throw on an empty size, so Empty cannot be turned into a real size piecemeal.
		/// </summary>
		public double Width {
			get { return m_width; }
			set
			{
				if (this.IsEmpty) 
					throw new InvalidOperationException();
				if (value < 0)
                    throw new ArgumentOutOfRangeException();
				
				m_width = value;
			}
		}

		public double Height {
			get { return m_height; }
			set
			{
				if (this.IsEmpty) 
					throw new InvalidOperationException();
				if (value < 0)
                    throw new ArgumentOutOfRangeException();
				
				m_height = value;
			}
		}

		public static bool operator ==(SizeD obj1, SizeD obj2)
		{
			return (obj1.m_width == obj2.m_width) && (obj1.m_height == obj2.m_height);
		}	

		public static bool operator !=(SizeD obj1, SizeD obj2)
		{
			return (obj1.m_width != obj2.m_width) || (obj1.m_height != obj2.m_height);
		}

        public bool Equals(SizeD other)
        {
            return (other == this);
        }

		public override int GetHashCode()
        {
            // Truncates the sum to int; sizes with the same sum share a hash. The empty value
            // gives the result of casting negative infinity.
            return (int) (m_width + m_height);
        }

		public override bool Equals(object obj)
		{
			return (obj is SizeD) && (((SizeD) obj) == this);
		}

		public override string ToString()
		{
			return string.Format("Width: {0} Height: {1}", this.m_width, this.m_height);
		}
	}

	public struct PointD
	{
		private double x;
		private double y;

		public PointD(double X, double Y)
		{
			x = X;
			y = Y;
		}

		public PointD(PointD src)
		{
			x = src.x;
			y = src.y;
		}

		public static PointD Empty
		{
			get { return new PointD(); }
		}

		public double X
		{
			get { return x; }
			set { x = value; }
		}

		public double Y
		{
			get { return y; }
			set { y = value; }
		}

		/// <summary>
		/// Offsets take ints even though the coordinates are doubles.
		/// </summary>
		public void Offset(int deltaX, int deltaY)
		{
			x += deltaX;
			y += deltaY;
		}

		public static bool operator == (PointD obj1, PointD obj2)
		{
			return obj1.x == obj2.x && obj1.y == obj2.y;
		}

		public static bool operator != (PointD obj1, PointD obj2)
		{
			return obj1.x != obj2.x || !(obj1.y == obj2.y);
		}

		public override bool Equals(object obj)
		{
			if (obj is PointD)
			{
				PointD pt = (PointD)obj;
				return (x == pt.x) && (y == pt.y);
			}
			return false;
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ y.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("X: {0} Y: {1}", x, y);
		}
	}


	#region RectangleD
	/// <summary>
	/// Stores a set of four doubles that represent the location and size of a rectangle.
	/// </summary>
	public struct RectangleD : IEquatable<RectangleD>
	{
		private double m_x;
		private double m_y;
		private double m_width;
		private double m_height;

		#region public Ctor

		public RectangleD(double x, double y, double width, double height)
		{
			this.m_x = x;
			this.m_y = y;
			this.m_width = width;
			this.m_height = height;
		}

		/// <summary>
		/// Copies the size directly; passing SizeD.Empty yields an empty rectangle.
		/// </summary>
		public RectangleD(PointD location, SizeD size)
		{
			this.m_x = location.X;
			this.m_y = location.Y;
			this.m_width = size.Width;
			this.m_height = size.Height;
		}

		/// <summary>
		/// Normalises two corners in any order. For (5,8) and (2,3) the result is X 2, Y 3, Width
		/// 3, Height 5.
		/// </summary>
		public RectangleD(PointD point1, PointD point2)
		{
			this.m_x = Math.Min(point1.X, point2.X);
			this.m_y = Math.Min(point1.Y, point2.Y);
			// Don't allow negative width and height, since empty rectangles are defined to have a negative width
			this.m_width = Math.Max(Math.Max(point1.X, point2.X) - m_x, 0);
			this.m_height = Math.Max(Math.Max(point1.Y, point2.Y) - m_y, 0);
		}

		#endregion

		/// <summary>
		/// Empty has positive-infinity position and negative-infinity size, so Union replaces it by
		/// any real input.
		/// </summary>
		private static readonly RectangleD s_empty = CreateEmpty();

		private static RectangleD CreateEmpty()
		{
			RectangleD rect = new RectangleD();
			rect.m_x = Double.PositiveInfinity;
			rect.m_y = Double.PositiveInfinity;
			rect.m_width = Double.NegativeInfinity;
			rect.m_height = Double.NegativeInfinity;
			return rect;
		}


        /// <summary>
        /// Does not clamp; right less than left gives a negative width, which reads as empty.
        /// </summary>
        public static RectangleD FromLTRB(double left, double top, double right, double bottom)
		{
			return new RectangleD(left, top, right - left, bottom - top);
		}

		#region public Properties
		public static RectangleD Empty
		{
			get { return s_empty; }
		}

		public double X
		{
			get { return m_x; }
			set
			{
				if (IsEmpty)
					throw new InvalidOperationException();
				m_x = value;
			}
		}

		public double Y
		{
			get { return m_y; }
			set
			{
				if (IsEmpty)
					throw new InvalidOperationException();
				m_y = value;
			}
		}

		public double Width
		{
			get { return m_width; }
			set
			{
				if (IsEmpty)
					throw new InvalidOperationException();
				if (value < 0)
					throw new ArgumentOutOfRangeException();
				m_width = value;
			}
		}

		public double Height
		{
			get { return m_height; }
			set
			{
				if (IsEmpty)
					throw new InvalidOperationException();
				if (value < 0)
					throw new ArgumentOutOfRangeException();

				m_height = value;
			}
		}

		/// <summary>
		/// If the width is defined, then the left value is returned. Otherwise it is undefined.
		/// </summary>
		public double Left
		{
			get { return m_x; }
		}

		/// <summary>
		/// If the height is defined, then the top value is returned. Otherwise it is undefined.
		/// </summary>
		public double Top
		{
			get { return m_y; }
		}

		/// <summary>
		/// If the width is defined, then the right value is returned.
		/// </summary>
		public double Right
		{
			get { return m_x + m_width; }
		}

		/// <summary>
		/// If the height is defined, then the bottom value is returned.
		/// </summary>
		public double Bottom
		{
			get { return m_y + m_height; }
		}

		public PointD Location
		{
			get { return new PointD(m_x, m_y); }
		}

		public SizeD Size
		{
			get { return new SizeD(m_width, m_height); }
		}

		#endregion

		#region public operators
		public static bool operator ==(RectangleD obj1, RectangleD obj2)
		{
			return (obj1.m_x == obj2.m_x) && (obj1.m_y == obj2.m_y) && (obj1.m_width == obj2.m_width) && (obj1.m_height == obj2.m_height);
		}

		public static bool operator !=(RectangleD obj1, RectangleD obj2)
		{
			return (obj1.m_x != obj2.m_x) || (obj1.m_y != obj2.m_y) || (obj1.m_width != obj2.m_width) || (obj1.m_height != obj2.m_height);
		}
		#endregion

		#region public methods
		public PointD CenterPoint
		{
			get { return new PointD(m_x + m_width / 2, m_y + m_height / 2); }
		}

		public bool IsEmpty
		{
			get { return m_width < 0; }
		}

		public bool Equals(RectangleD other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return (obj is RectangleD) && ((RectangleD)obj) == this;
		}

		public override int GetHashCode()
		{
			return (int)(m_x + m_y + m_width + m_height);
		}

		/// <summary>
		/// Inflates a rectangle by a specified width and height.
		/// </summary>
		/// <param name="width">The amount to inflate this rectangle horizontally.</param>
		/// <param name="height">The amount to inflate this rectangle vertically</param>
		public void Inflate(double width, double height)
		{
			// Runs on empty rectangles as well, bypassing the setter checks.
			m_x -= width / 2;
			m_y -= height / 2;
			m_width += width;
			m_height += height;
		}



		/// <summary>
		/// Determines if the specified point is contained within this rectangle.
		/// 
		/// Uses closed intervals in the x-axis and y-axis intervals, i.e. the boundaries
		/// are included.
		/// </summary>
		/// <param name="x">The x-coordinate of the specified point.</param>
		/// <param name="y">The y-coordinate of the specified point.</param>
		/// <returns>This method returns true if the point is contained in the rectangle.</returns>
		public bool Contains(double x, double y)
		{
			return x >= m_x && x <= m_x + m_width && y >= m_y && y <= m_y + m_height;
		}


		/// <summary>
		/// Determines if the specified point is contained within this rectangle.
		/// 
		/// Uses closed intervals in the x-axis and y-axis intervals, i.e. the boundaries
		/// are included.
		/// </summary>
		/// <param name="pt">The point to test.</param>
		/// <returns>This method returns true if the point represented by pt is
		/// contained in this rectangle; otherwise false.</returns>
		public bool Contains(PointD pt)
		{
			return pt.X >= m_x && pt.X <= m_x + m_width && pt.Y >= m_y && pt.Y <= m_y + m_height;
		}

		public override string ToString()
        {
			return string.Format("X: {0} Y: {1} Width: {2} Height: {3}", new object[] { m_x, m_y, m_width, m_height });
        }

		/// <summary>
		/// Edges are inclusive, so rectangles that only touch count as intersecting.
		/// </summary>
		public bool IntersectsWith(RectangleD rect)
		{
			return (this.Left <= rect.Right) &&
				   (this.Right >= rect.Left) &&
				   (this.Top <= rect.Bottom) &&
				   (this.Bottom >= rect.Top);
		}

		/// <summary>
		/// Union with an empty rectangle returns the other one; an empty argument leaves this
		/// unchanged.
		/// </summary>
		public void Union(RectangleD rect)
		{

			if (this.IsEmpty)
			{
				this = rect;
			}
			else if (!rect.IsEmpty)
			{
				double left = Math.Min(Left, rect.Left);
				double top = Math.Min(Top, rect.Top);

				// We need this check so that the math does not result in NaN
				if ((rect.m_width == Double.PositiveInfinity) || (m_width == Double.PositiveInfinity))
				{
					m_width = Double.PositiveInfinity;
				}
				else
				{
					// If we have a (-infinity,-infinity) initial point and a (+infinity,+infinity) final point
					// in the same dimension, prevent the union from producing a NaN width due to -infinity + infinity
					double right = Math.Max(Right, rect.Right);

					// Grow the width to hold all of the contained rectangles.
					m_width = Math.Max(right - left, 0); // Max is need to prevent -infinity
				}

				// We need this check so that the math does not result in NaN
				if ((m_height == Double.PositiveInfinity) || (rect.m_height == Double.PositiveInfinity))
				{
					m_height = Double.PositiveInfinity;
				}
				else
				{
					// If we have a (-infinity,-infinity) initial point and a (+infinity,+infinity) final point
					// in the same dimension, prevent the union from producing a NaN height due to -infinity + infinity
					double bottom = Math.Max(Bottom, rect.Bottom);

					// Grow the height to hold all of the contained rectangles.
					m_height = Math.Max(bottom - top, 0); // Max is need to prevent -infinity
				}

				// The corner is set last because Right and Bottom above still read the old
				// position.
				m_x = left;
				m_y = top;
			}
		}

		/// <summary>
		/// A point added to an empty rectangle gives a zero-size rectangle at that point.
		/// </summary>
		public void Union(PointD pt)
		{
			if (!IsEmpty)
			{
				double left = Math.Min(Left, pt.X);
				double top = Math.Min(Top, pt.Y);

				// If a point is at (-infinity,-infinity), we get NaN going through the 
				// below additions and subtractions.  For now, simply avoid those calculations.
				if (m_width != Double.PositiveInfinity)
				{
					// If we have a (-infinity,-infinity) initial point and a (+infinity,+infinity) final point
					// the width or height could go NaN due to -infinity + infinity,  Max is needed to get 
					// around this.  But we are ok to do it because at the end of the Union method, we're
					// just going to set the corners back to what we just found.
					double right = Math.Max(Right, pt.X);
					m_width = Math.Max(right - left, (double)0);
				}

				if (m_height != Double.PositiveInfinity)
				{
					// If we have a (-infinity,-infinity) initial point and a (+infinity,+infinity) final point
					// the width or height could go NaN due to -infinity + infinity,  Max is needed to get 
					// around this.  But we are ok to do it because at the end of the Union method, we're
					// just going to set the corners back to what we just found.
					double bottom = Math.Max(Bottom, pt.Y);
					m_height = Math.Max(bottom - top, (double)0);
				}

				m_x = left;
				m_y = top;
			}
			else
			{
				this.m_x = pt.X;
				this.m_y = pt.Y;
				this.m_width = 0;
				this.m_height = 0;
			}
		}
		#endregion
	}
    #endregion
}
