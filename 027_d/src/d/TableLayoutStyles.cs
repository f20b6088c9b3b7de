/*
 * Defines appearance settings for drawing on a canvas: a pen with colour, width and pixel width, a
 * fill with start and end colours, and a line appearance that groups a border pen, border colour,
 * border extent and two row lines. All three derive from CanvasAppearance, and every setter calls
 * CheckIfFrozen before writing its field. PenProperties and FillProperties each keep a static
 * Empty instance frozen in their static constructors, and both compare by value. LineAppearance
 * makes copies of its nested pen and row lines when cloned, and freezes them along with itself.
 */
using System;
using System.Drawing;

namespace d
{
	public class PenProperties : CanvasAppearance, System.IEquatable<PenProperties>
	{
		public static readonly PenProperties Empty = new PenProperties();

		private System.Nullable<Color> color;

		private System.Nullable<double> width;

		private System.Nullable<double> pixelWidth;

		/// <summary>
		/// With a null other every field stays null, giving the same state as the parameterless
		/// constructor.
		/// </summary>
		public PenProperties(PenProperties other)
		{
			if (other != null)
			{
				this.color = other.color;
				this.width = other.width;
				this.pixelWidth = other.pixelWidth;
			}
		}

		public PenProperties(System.Nullable<Color> color, System.Nullable<double> width, System.Nullable<double> pixelWidth)
		{
			this.color = color;
			this.width = width;
			this.pixelWidth = pixelWidth;
		}

		/// <summary>
		/// PixelWidth stays null here, and in the one-argument form below Width stays null as well.
		/// </summary>
		public PenProperties(System.Nullable<Color> color, System.Nullable<double> width)
		{
			this.color = color;
			this.width = width;
		}

		public PenProperties(System.Nullable<Color> color)
		{
			this.color = color;
		}

		public PenProperties()
		{
		}

		/// <summary>
		/// The field initializer runs before this static constructor, so Empty already exists when
		/// it is frozen here.
		/// </summary>
		static PenProperties()
		{
			PenProperties.Empty.Freeze();
		}

		public System.Nullable<Color> Color
		{
			get
			{
				return this.color;
			}
			set
			{
				this.CheckIfFrozen();
				this.color = value;
			}
		}

		public System.Nullable<double> Width
		{
			get
			{
				return this.width;
			}
			set
			{
				this.CheckIfFrozen();
				this.width = value;
			}
		}

		public System.Nullable<double> PixelWidth
		{
			get
			{
				return this.pixelWidth;
			}
			set
			{
				this.CheckIfFrozen();
				this.pixelWidth = value;
			}
		}

		/// <summary>
		/// Combines the width with the pixel width times factor. With both set, width 2, pixel width 3 and
		/// factor 10 give 2 + 30 = 32. With only a width, the width comes back unchanged whatever
		/// the factor. With only a pixel width, the result is pixel width times factor (3 × 10 = 30). With
		/// neither set, the result is null.
		/// </summary>
		public System.Nullable<double> GetWidth(double factor)
		{
			if (this.width != null)
			{
				if (this.pixelWidth != null)
				{
					System.Nullable<double> scale = this.width;
					System.Nullable<double> basis = this.pixelWidth;
					double multiplier = factor;
					System.Nullable<double> scaledBasis;
					if (basis == null)
					{
						scaledBasis = new System.Nullable<double>();
					}
					else
					{
						scaledBasis = new System.Nullable<double>(basis.GetValueOrDefault() * multiplier);
					}
					if (!(scale.HasValue & scaledBasis.HasValue))
					{
						return new System.Nullable<double>();
					}
					return (new System.Nullable<double>(scale.GetValueOrDefault() + scaledBasis.GetValueOrDefault()));
				}
				return (this.width);
			}
			if (this.pixelWidth != null)
			{
				System.Nullable<double> basis2 = this.pixelWidth;
				double multiplier2 = factor;
				if (basis2 == null)
				{
					return new System.Nullable<double>();
				}
				return (new System.Nullable<double>(basis2.GetValueOrDefault() * multiplier2));
			}
			return new System.Nullable<double>();
		}

		public override CanvasAppearance Clone()
		{
			// Copies the three nullable field values into a new instance, so later changes to the
			// clone's properties leave this one unchanged.
			return new PenProperties(this.color, this.width, this.pixelWidth);
		}

		/// <summary>
		/// Only the colour and the width take part in equality. GetHashCode uses the same two
		/// fields, so equal values hash alike.
		/// </summary>
		public bool Equals(PenProperties other)
		{
			bool matches;
			bool isEqual;
			if (other == null)
			{
				isEqual = false;
			}
			else
			{
				// Lifted != on nullable colours: two nulls count as equal, and a null against a
				// set colour counts as different.
				if (!(other.color != this.color))
				{
					System.Nullable<double> otherScale = other.width;
					System.Nullable<double> scale = this.width;
					// Checking HasValue as well keeps a null width apart from a width of 0,
					// because GetValueOrDefault gives 0 for both.
					if (otherScale.GetValueOrDefault() == scale.GetValueOrDefault() && otherScale.HasValue == scale.HasValue)
					{
						matches = true;
					}
					else
					{
						matches = false;
					}
				}
				else
				{
					matches = false;
				}
				isEqual = matches;
			}
			return isEqual;
		}

		public override int GetHashCode()
		{
			// An unset field adds 0, since Nullable GetHashCode returns 0 when there is no value.
			return this.color.GetHashCode() + this.width.GetHashCode();
		}

		public override bool Equals(object other)
		{
			// The as cast yields null for any object that is not a PenProperties, and the typed
			// Equals turns that null into false.
			return this.Equals(other as PenProperties);
		}
	}

	public class FillProperties : CanvasAppearance, System.IEquatable<FillProperties>
	{
		public static readonly FillProperties Empty = new FillProperties();

		private System.Nullable<Color> fillStart;

		private System.Nullable<Color> fillEnd;

		/// <summary>
		/// A null other leaves both colours null.
		/// </summary>
		public FillProperties(FillProperties other)
		{
			if (other != null)
			{
				this.fillStart = other.fillStart;
				this.fillEnd = other.fillEnd;
			}
		}

		public FillProperties(System.Nullable<Color> fillStart, System.Nullable<Color> fillEnd)
		{
			this.fillStart = fillStart;
			this.fillEnd = fillEnd;
		}

		public FillProperties(System.Nullable<Color> fillStart)
		{
			this.fillStart = fillStart;
		}

		public FillProperties()
		{
		}

		static FillProperties()
		{
			FillProperties.Empty.Freeze();
		}

		public System.Nullable<Color> FillStart
		{
			get
			{
				return this.fillStart;
			}
			set
			{
				this.CheckIfFrozen();
				this.fillStart = value;
			}
		}

		public System.Nullable<Color> FillEnd
		{
			get
			{
				return this.fillEnd;
			}
			set
			{
				this.CheckIfFrozen();
				this.fillEnd = value;
			}
		}

		/// <summary>
		/// When only one fill colour is set, it is used for both. When both are set, this same
		/// instance is returned rather than a copy. When neither is set, both stay null.
		/// </summary>
		public FillProperties Normalize()
		{
			FillProperties normalized;
			if (this.fillStart == null)
			{
				// fillEnd may be null here too, and the result is then a new instance with both
				// colours null rather than this one.
				normalized = new FillProperties(this.fillEnd, this.fillEnd);
			}
			else
			{
				if (this.fillEnd == null)
				{
					normalized = new FillProperties(this.fillStart, this.fillStart);
				}
				else
				{
					normalized = this;
				}
			}
			return normalized;
		}

		public override CanvasAppearance Clone()
		{
			// Goes through the copy constructor, so both colours are carried over to the new
			// instance.
			return new FillProperties(this);
		}

		public bool Equals(FillProperties other)
		{
			bool matches;
			bool isEqual;
			if (other == null)
			{
				isEqual = false;
			}
			else
			{
				if (this.fillStart != other.fillStart || this.fillEnd != other.fillEnd)
				{
					matches = false;
				}
				else
				{
					matches = true;
				}
				isEqual = matches;
			}
			return isEqual;
		}

		public override bool Equals(object other)
		{
			return this.Equals(other as FillProperties);
		}

		public override int GetHashCode()
		{
			// The sum ignores order, so a fill of (A, B) hashes like (B, A) even though Equals
			// tells them apart.
			return this.fillStart.GetHashCode() + this.fillEnd.GetHashCode();
		}
	}

	public class LineAppearance : CanvasAppearance
	{
		private PenProperties borderPen;

		private System.Nullable<Color> borderColor;

		private System.Nullable<double> borderExtent;

		private PathProperties row0Line;

		private PathProperties rowNLine;

		public LineAppearance(LineAppearance prototype)
		{
			if (prototype != null)
			{
				// The nested pen and row lines are built as new instances, so the copy does not
				// share those objects with the prototype.
				this.borderPen = (prototype.borderPen != null ? new PenProperties(prototype.borderPen) : null);
				// The border colour is copied as it stands rather than read again from the copied
				// pen, so a colour set after construction carries over to the copy.
				this.borderColor = prototype.borderColor;
				this.borderExtent = prototype.borderExtent;
				this.row0Line = (prototype.row0Line != null ? new PathProperties(prototype.row0Line) : null);
				this.rowNLine = (prototype.rowNLine != null ? new PathProperties(prototype.rowNLine) : null);
			}
		}

		/// <summary>
		/// The row lines start null, and the border colour is taken from this pen by the
		/// three-argument constructor.
		/// </summary>
		public LineAppearance(PenProperties borderPen) : this(borderPen, null, null)
		{
		}

		/// <summary>
		/// borderPen must not be null, because its Color is read to seed the border colour. The
		/// two row lines may be null.
		/// </summary>
		public LineAppearance(PenProperties borderPen, PathProperties row0Line, PathProperties rowNLine)
		{
			// Assigns through the setters, so each write passes CheckIfFrozen on the new object;
			// the pen and row lines are kept by reference, not copied.
			this.BorderPen = borderPen;
			this.Row0Line = row0Line;
			this.RowNLine = rowNLine;
			// The border colour is seeded only here, so setting BorderPen later leaves BorderColor
			// unchanged, and BorderExtent stays null.
			this.borderColor = borderPen.Color;
		}

		public override CanvasAppearance Clone()
		{
			return new LineAppearance(this);
		}

		/// <summary>
		/// Freezes each nested object that is not null. Because the constructor keeps references, a
		/// pen or row line passed in by the caller is frozen here too.
		/// </summary>
		protected override void FreezeInternal()
		{
			if (this.borderPen != null)
			{
				this.borderPen.Freeze();
			}
			if (this.row0Line != null)
			{
				this.row0Line.Freeze();
			}
			if (this.rowNLine != null)
			{
				this.rowNLine.Freeze();
			}
		}

		public PenProperties BorderPen
		{
			get
			{
				return this.borderPen;
			}
			set
			{
				this.CheckIfFrozen();
				this.borderPen = value;
			}
		}

		public System.Nullable<Color> BorderColor
		{
			get
			{
				return this.borderColor;
			}
			set
			{
				this.CheckIfFrozen();
				this.borderColor = value;
			}
		}

		public PathProperties Row0Line
		{
			get
			{
				return this.row0Line;
			}
			set
			{
				this.CheckIfFrozen();
				this.row0Line = value;
			}
		}

		public PathProperties RowNLine
		{
			get
			{
				return this.rowNLine;
			}
			set
			{
				this.CheckIfFrozen();
				this.rowNLine = value;
			}
		}

		/// <summary>
		/// Only the copy constructor sets this field, so on every other construction path it starts
		/// null until assigned here.
		/// </summary>
		public System.Nullable<double> BorderExtent
		{
			get
			{
				return this.borderExtent;
			}
			set
			{
				this.CheckIfFrozen();
				this.borderExtent = value;
			}
		}
	}
}
