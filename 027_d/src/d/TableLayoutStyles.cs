using System;
using System.Drawing;

namespace d
{
	public class FillProperties : CanvasAppearance, System.IEquatable<FillProperties>
	{
		public static readonly FillProperties Empty = new FillProperties();

		private System.Nullable<Color> fillColor;

		private System.Nullable<double> fillScale;

		private System.Nullable<double> fillBasis;

		/// <summary>
		/// A null source leaves every field unset.
		/// </summary>
		public FillProperties(FillProperties fillValues)
		{
			if (fillValues != null)
			{
				this.fillColor = fillValues.fillColor;
				this.fillScale = fillValues.fillScale;
				this.fillBasis = fillValues.fillBasis;
			}
		}

		public FillProperties(System.Nullable<Color> fillColor, System.Nullable<double> fillScale, System.Nullable<double> fillBasis)
		{
			this.fillColor = fillColor;
			this.fillScale = fillScale;
			this.fillBasis = fillBasis;
		}

		public FillProperties(System.Nullable<Color> fillColor, System.Nullable<double> fillScale)
		{
			this.fillColor = fillColor;
			this.fillScale = fillScale;
		}

		public FillProperties(System.Nullable<Color> fillColor)
		{
			this.fillColor = fillColor;
		}

		public FillProperties()
		{
		}

		static FillProperties()
		{
			FillProperties.Empty.Freeze();
		}

		public System.Nullable<Color> FillColor
		{
			get
			{
				return this.fillColor;
			}
			set
			{
				this.CheckIfFrozen();
				this.fillColor = value;
			}
		}

		public System.Nullable<double> FillScale
		{
			get
			{
				return this.fillScale;
			}
			set
			{
				this.CheckIfFrozen();
				this.fillScale = value;
			}
		}

		public System.Nullable<double> FillBasis
		{
			get
			{
				return this.fillBasis;
			}
			set
			{
				this.CheckIfFrozen();
				this.fillBasis = value;
			}
		}

		/// <summary>
		/// Combines the scale with the basis times factor. With both set, scale 2, basis 3 and
		/// factor 10 give 2 + 30 = 32. With only a scale, the scale comes back unchanged whatever
		/// the factor. With only a basis, the result is basis times factor (3 × 10 = 30). With
		/// neither set, the result is null.
		/// </summary>
		public System.Nullable<double> bL(double factor)
		{
			if (this.fillScale != null)
			{
				if (this.fillBasis != null)
				{
					System.Nullable<double> scale = this.fillScale;
					System.Nullable<double> basis = this.fillBasis;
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
				return (this.fillScale);
			}
			if (this.fillBasis != null)
			{
				System.Nullable<double> basis2 = this.fillBasis;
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
			return new FillProperties(this.fillColor, this.fillScale, this.fillBasis);
		}

		/// <summary>
		/// Only the colour and the scale take part in equality. GetHashCode uses the same two
		/// fields, so equal values hash alike.
		/// </summary>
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
				if (!(other.fillColor != this.fillColor))
				{
					System.Nullable<double> otherScale = other.fillScale;
					System.Nullable<double> scale = this.fillScale;
					// HasValue is compared as well, so an unset scale does not match an explicit
					// 0.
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
			// An unset Nullable hashes to 0, so a value with nothing set hashes to 0.
			return this.fillColor.GetHashCode() + this.fillScale.GetHashCode();
		}

		public override bool Equals(object other)
		{
			return this.Equals(other as FillProperties);
		}
	}

	public class LineProperties : CanvasAppearance, System.IEquatable<LineProperties>
	{
		public static readonly LineProperties Empty = new LineProperties();

		private System.Nullable<Color> lineColor1;

		private System.Nullable<Color> lineColor2;

		/// <summary>
		/// A null source leaves both colours unset.
		/// </summary>
		public LineProperties(LineProperties lineValues)
		{
			if (lineValues != null)
			{
				this.lineColor1 = lineValues.lineColor1;
				this.lineColor2 = lineValues.lineColor2;
			}
		}

		public LineProperties(System.Nullable<Color> lineColor1, System.Nullable<Color> lineColor2)
		{
			this.lineColor1 = lineColor1;
			this.lineColor2 = lineColor2;
		}

		public LineProperties(System.Nullable<Color> lineColor1)
		{
			this.lineColor1 = lineColor1;
		}

		public LineProperties()
		{
		}

		static LineProperties()
		{
			LineProperties.Empty.Freeze();
		}

		public System.Nullable<Color> LineColor1
		{
			get
			{
				return this.lineColor1;
			}
			set
			{
				this.CheckIfFrozen();
				this.lineColor1 = value;
			}
		}

		public System.Nullable<Color> LineColor2
		{
			get
			{
				return this.lineColor2;
			}
			set
			{
				this.CheckIfFrozen();
				this.lineColor2 = value;
			}
		}

		/// <summary>
		/// When only one line colour is set, it is used for both. When both are set, this same
		/// instance is returned rather than a copy. When neither is set, both stay null.
		/// </summary>
		public LineProperties Normalize()
		{
			LineProperties normalized;
			if (this.lineColor1 == null)
			{
				normalized = new LineProperties(this.lineColor2, this.lineColor2);
			}
			else
			{
				if (this.lineColor2 == null)
				{
					normalized = new LineProperties(this.lineColor1, this.lineColor1);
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
			return new LineProperties(this);
		}

		public bool Equals(LineProperties other)
		{
			bool matches;
			bool isEqual;
			if (other == null)
			{
				isEqual = false;
			}
			else
			{
				if (this.lineColor1 != other.lineColor1 || this.lineColor2 != other.lineColor2)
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
			return this.Equals(other as LineProperties);
		}

		public override int GetHashCode()
		{
			return this.lineColor1.GetHashCode() + this.lineColor2.GetHashCode();
		}
	}

	public class DHj : CanvasAppearance
	{
		private FillProperties borderFill;

		private System.Nullable<Color> borderColor;

		private System.Nullable<double> borderExtent;

		private PathProperties row0Line;

		private PathProperties rowNLine;

		/// <summary>
		/// A null prototype leaves every field unset.
		/// </summary>
		public DHj(DHj prototype)
		{
			if (prototype != null)
			{
				// The nested fill and row lines are built as new instances, so the copy does not
				// share those objects with the prototype.
				this.borderFill = (prototype.borderFill != null ? new FillProperties(prototype.borderFill) : null);
				this.borderColor = prototype.borderColor;
				this.borderExtent = prototype.borderExtent;
				this.row0Line = (prototype.row0Line != null ? new PathProperties(prototype.row0Line) : null);
				this.rowNLine = (prototype.rowNLine != null ? new PathProperties(prototype.rowNLine) : null);
			}
		}

		public DHj(FillProperties borderFillValues) : this(borderFillValues, null, null)
		{
		}

		/// <summary>
		/// borderFillValues must not be null, because its FillColor is read to seed the border colour. The
		/// two row lines may be null.
		/// </summary>
		public DHj(FillProperties borderFillValues, PathProperties row0Line, PathProperties rowNLine)
		{
			this.BorderFill = borderFillValues;
			this.Row0Line = row0Line;
			this.RowNLine = rowNLine;
			this.borderColor = borderFillValues.FillColor;
		}

		public override CanvasAppearance Clone()
		{
			return new DHj(this);
		}

		/// <summary>
		/// Nested values that are null are skipped.
		/// </summary>
		protected override void FreezeInternal()
		{
			if (this.borderFill != null)
			{
				this.borderFill.Freeze();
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

		public FillProperties BorderFill
		{
			get
			{
				return this.borderFill;
			}
			set
			{
				this.CheckIfFrozen();
				this.borderFill = value;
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
