/*
 * Provides a linear axis, an adapter for nonlinear axes, and logarithmic and reciprocal axes.
 * LinearScale hands out ScaleTransform maps, and each map caches affine coefficients built from
 * the axis geometry plus its own scale and offset. A map bumps its revision whenever those inputs
 * change. LinearScale also converts between values and pixels directly, pans by a pixel count, and
 * pads the mapped range so that labels fit. NonlinearScale's ScaleAdapter forwards every call to
 * its owning scale, while LogScale and ReciprocalScale supply the forward and inverse transforms
 * and the range checks. LogScale also picks a unit prefix and a tick step, retrying coarser steps
 * until its power-of-base labels pass the spacing and count limits.
 */
using System;
using System.Text;
using GaltaVan.Util;
using GaltaVan.Util.ValTypes;

namespace Plots
{
	public sealed class LinearScale : IAxis
	{
		private static readonly StringBuilder labelBuilder = new StringBuilder();

		private MinorTickMarks tickSource;
		private TickStep minorTicks = new TickStep();
		private TickStep majorTicks = new TickStep();

		public MinorTickMarks TickSource
		{
			get { return tickSource; }
			set
			{
				if( tickSource != value)
				{
					tickSource = value;
				}
			}
		}

		/// <summary>
		/// For per-decade graduation, estimates a minor-tick index from the pixels-per-unit ratio,
		/// then steps it upward. The first step found is one where the data, aligned down to a
		/// whole step, fits between the offset and the mapped range's ends; that step and the
		/// matching shift are then written to the map. It returns early with no extent or a
		/// zero-width extent, and the loop ends only once its break condition holds.
		/// </summary>
		private void AssertSensibleRangeAndTicksAdd( ScaleTransform scaler)
		{
			if( GetGraduationType() == GraduationType.PerDecade)
			{
				ValueRange mr = MapRange;

				if( scaler.DataExtent == null)
				{
					return;
				}

				double minval = scaler.DataExtent.Min;
				double maxval = scaler.DataExtent.Max;
				
				double range = maxval - minval;
				if( range == 0.0)
				{
					return;
				}

				double div = PlotWidth * range/ mr.Length();
				int n = (int) ((System.Math.Log(div)/LogTen * 3) - 4.0);

				double offset = GradNumberStrings.GetLabel(0).Offset;

				double first;
				double step;
				TickStep mt = minorTicks;

				for(;;)
				{
					n++;
					mt.SetIndex(n);
					double m = StepSize(mt);

					step = m / PlotWidth;

					first = System.Math.Floor(minval/m)*m;

					// Moves the first tick up one step when the space below the offset already
					// covers the gap from the data minimum to the next tick.
					if(((offset-mr.Lower())*step)>= (first+m-minval))
					{
						first += m;
					}
					if((maxval-first)<(mr.Upper()-offset)*step)
					{
						break;
					}
				}
				scaler.SetScale(step,first - offset * step);
			}
		}

		/// <summary>
		/// Finds the shift that re-centers the offset data on the mapped range, rounded to a minor
		/// step. It tries that rounded shift and one a step larger, and for each measures how far
		/// the data sits inside the lower and upper bounds. The candidate whose tighter margin is
		/// larger wins, with ties going to the rounded shift. It returns 0 with no extent or a
		/// zero-length range.
		/// </summary>
		private double ComputeExtraFullTick( ScaleTransform scaler, ValueRange mr)
		{
			if( scaler.DataExtent == null)
			{
				return 0.0;
			}

			double minval = scaler.DataExtent.Min + scaler.GetOffset();
			double maxval = scaler.DataExtent.Max + scaler.GetOffset();
			double center = minval+(maxval-minval)/2;
			double cter = (mr.First()+mr.Last())/2;
			TickStep mt = minorTicks;
			double togo = System.Math.Abs(mr.Last()-mr.First());

			if(togo != 0)
			{
				CalcMinorTicks(togo,mt);

				double m = StepSize( mt);
				double dist = center - cter;

				// displacement to check: round to nearest tick
				double pipoff = RoundToStep( dist, m);

				double off1 = pipoff + m;
				double off2 = pipoff;

				double out1 =  minval - off2 - mr.Lower();
				double out2 = mr.Upper() - (maxval - off2);

				double out1b =  minval - off1 - mr.Lower();
				double out2b = mr.Upper() - (maxval - off1);

				double mino = System.Math.Min( out1, out2);
				double mino2 = System.Math.Min( out1b, out2b);

				if( mino < mino2)
				{
					return off1;
				}
				else
				{
					return off2;
				}
			}
			return 0.0;
		}

		/// <summary>
		/// Only with AutoExtendLabels, per-decade graduation and a valid extent. If the shifted
		/// data falls inside an inner margin at either end, that end is pushed past the data by an
		/// outer margin. For example, with a range of 0 to 100 and a bottom inner margin of 0.05,
		/// lowLimit is 5, so a low of 3 sets the first end to 3 minus 100 times the outer margin.
		/// </summary>
		protected override ValueRange ApplyPadding( IAxisMap scaler, ValueRange mr)
		{
			if( AutoExtendLabels && GetGraduationType() == GraduationType.PerDecade && scaler.DataExtent != null && scaler.DataExtent.IsValid)
			{
				ScaleTransform scaler_t = (ScaleTransform) scaler;

				double minval = scaler.DataExtent.Min + scaler_t.GetOffset();
				double maxval = scaler.DataExtent.Max + scaler_t.GetOffset();

				double extra = ComputeExtraFullTick( scaler_t, mr);
				double low = minval - extra;
				double high = maxval - extra;

				ValueRange ret = mr;
				double mm = ret.Length();

				double lowLimit = mr.First() + LabelMargin.Bottom.Inner * mm;
				double highLimit = mr.Last() - LabelMargin.Top.Inner * mm;

				if( low < lowLimit)
				{
					ret.SetFirst( low - mm*LabelMargin.Bottom.Outer);
				}
				if( high > highLimit)
				{
					ret.SetLast( high + mm*LabelMargin.Top.Outer);
				}
				return ret;
			}
			return mr;
		}


		protected override bool IsValidRange(ValueRange r)
		{
			return true;
		}

		protected override void RecalculateScale()
		{
			// Ticks and scale are settled before plot validity is checked against them.
			AssertSensibleRangeAndTicks();
			AssertPlotValidity( false);
		}

		protected override void OnResized()
		{	
			base.OnResized ();
			AssertPlotValidity( true);
		}

		/// <summary>
		/// Every map is registered in Transforms. It is configured at once only when the plot area
		/// is known, using Left as the origin for horizontal axes and Bottom for vertical ones, as
		/// ValueToPixel does.
		/// </summary>
		public override IAxisMap CreateTransform()
		{
			ScaleTransform transform = new ScaleTransform( this, Direction);
			Transforms.Add( transform);
			if( PlotArea != System.Drawing.RectangleF.Empty)
			{
				transform.Configure( AxisOffset, Direction == AxisDirection.Horizontal ? PlotArea.Left : PlotArea.Bottom, MapRange, RangeSpan, PixelSpan, RangeStart, true);
			}
			return transform;
		}

		/// <summary>
		/// Shifts the value window by the pixel offset. For example, with RangeStart 0, RangeSpan
		/// 10, PixelSpan 100, AxisOffset 0 and pixels 20, the window becomes 2 to 12. In Absolute
		/// mode a span under 2.0, or an end outside LowerLimit to UpperLimit, rejects the pan
		/// before any state changes. The result is true only if the recalculated ScaleFactor is
		/// unchanged.
		/// </summary>
		protected internal override bool TryPan( int pixels)
		{
			if( PixelSpan == 0f)
			{
				return false;
			}

			long diff = AxisOffset + pixels;
			double first = RangeStart + diff * RangeSpan / PixelSpan;
			double last = first + RangeSpan;

			if( UnitMode == UnitStyle.Absolute)
			{
				double diffe = System.Math.Abs(first-last);

				if( diffe < 2.0) return false;

				if( first < LowerLimit || last < LowerLimit
					|| first >= UpperLimit || last >= UpperLimit)
				{
					return false;
				}
			}

			Range.SetFirst( first);
			Range.SetLast( last);
			AxisOffset = diff;

			double oldScale = ScaleFactor;
			RecalculateScale();
			if( Plot != null)
			{
				Plot.OnAxisRangeChanged( this, Range);
			}
			return ScaleFactor == oldScale;
		}

		protected override double ForwardTransform( IAxis.Polarity polarity, double value)
		{
			return value;
		}

		protected override double InverseTransform( IAxis.Polarity polarity, double value)
		{
			return value;
		}

		/// <summary>
		/// Horizontal values grow rightward from PlotArea.Left and vertical values grow upward from
		/// Bottom. For example, with RangeStart 0, RangeSpan 10, PixelSpan 100, Left 50 and no
		/// offset, value 3 maps to pixel 80. A zero PixelSpan gives 0.
		/// </summary>
		public override double ValueToPixel( double value)
		{
			if( PixelSpan == 0f)
			{
				return 0.0;
			}
			if( Direction == AxisDirection.Horizontal)
			{
				return (value - RangeStart) * PixelSpan / RangeSpan + PlotArea.Left - AxisOffset;
			}
			return PlotArea.Bottom - (value - RangeStart) * PixelSpan / RangeSpan + AxisOffset;
		}

		/// <summary>
		/// Inverse of ValueToPixel; with a zero PixelSpan every pixel maps to RangeStart.
		/// </summary>
		public override double PixelToValue( double pixel)
		{
			if( Direction == AxisDirection.Horizontal)
			{
				return (PixelSpan != 0f ? (pixel - PlotArea.Left + AxisOffset) * RangeSpan / PixelSpan : 0.0) + RangeStart;
			}
			return (PixelSpan != 0f ? (PlotArea.Bottom - pixel + AxisOffset) * RangeSpan / PixelSpan : 0.0) + RangeStart;
		}

		public override AxisView CreateView()
		{
			return new LinearAxisView( this);
		}

		public LinearScale( AxisDirection direction) : base( direction, ScaleKind.Linear)
		{
		}

		public LinearScale( AxisDirection direction, string title, string units, int precision) : base( direction, ScaleKind.Linear, title, units, precision)
		{
		}

		public LinearScale( LinearAxisView view) : base( view)
		{
		}

		/// <summary>
		/// A per-consumer map that applies its own scale and offset on top of the owning axis
		/// geometry, with coefficients recomputed by Update whenever Configure or SetScale changes
		/// an input.
		/// </summary>
		private sealed class ScaleTransform : IAxisMap
		{
			private readonly AxisDirection direction;
			private double scale = 1.0;
			private double axisOffset;
			private double origin;
			private ValueRange range;
			private double valueSpan;
			private double pixelSpan;
			private double valueStart;
			/// <summary>
			/// Bumped on a reconfigure flagged as changed or on an actual scale/offset change, so
			/// consumers can spot stale cached results by comparing it.
			/// </summary>
			private int revision;
			private double offset;
			private double forwardScale;
			private double forwardShift;
			private double inverseScale;
			private double inverseShift;
			private ValueRange bounds;

			internal ScaleTransform( LinearScale owner, AxisDirection direction) : base( owner)
			{
				this.direction = direction;
			}

			public LinearScale Owner
			{
				get { return (LinearScale) Axis; }
			}

			internal void Configure( double axisOffset, double origin, ValueRange range, double valueSpan, double pixelSpan, double valueStart, bool changed)
			{
				this.axisOffset = axisOffset;
				this.origin = origin;
				this.range = range;
				this.valueSpan = valueSpan;
				this.pixelSpan = pixelSpan;
				this.valueStart = valueStart;
				if( changed)
				{
					revision++;
				}
				Update();
			}

			internal void SetScale( double scale, double offset)
			{
				// Equal values are ignored, so the revision is bumped only on a real change.
				if( this.scale != scale || this.offset != offset)
				{
					this.scale = scale;
					this.offset = offset;
					revision++;
					Update();
				}
			}

			internal double GetOffset()
			{
				return offset;
			}

			/// <summary>
			/// With AutoExtendLabels, the map's offset is subtracted from valid extents before
			/// drawing, reversing the offset that was added to the data.
			/// </summary>
			public override void DrawSegment( Extent first, Extent second)
			{
				Extent shiftedFirst = first;
				Extent shiftedSecond = second;
				if( Owner.AutoExtendLabels)
				{
					if( first != null && first.IsValid)
					{
						shiftedFirst = new Extent( first.Min - GetOffset(), first.Max - GetOffset());
					}
					if( second != null && second.IsValid)
					{
						shiftedSecond = new Extent( second.Min - GetOffset(), second.Max - GetOffset());
					}
				}
				base.DrawSegment( shiftedFirst, shiftedSecond);
			}

			/// <summary>
			/// The forward pair takes a pixel p to ((p - origin + axisOffset) * valueSpan /
			/// pixelSpan + valueStart) * scale + offset, and the inverse pair undoes this; vertical
			/// axes flip the signs. For example, with origin 50, valueSpan 10, pixelSpan 100, scale
			/// 1 and no offsets, pixel 80 gives 3. A zero pixelSpan zeroes all four coefficients,
			/// so both conversions return 0.
			/// </summary>
			private void Update()
			{
				if( pixelSpan == 0.0)
				{
					forwardScale = 0.0;
					forwardShift = 0.0;
					inverseScale = 0.0;
					inverseShift = 0.0;
				}
				else if( direction == AxisDirection.Horizontal)
				{
					inverseScale = pixelSpan / valueSpan / scale;
					inverseShift = origin - (offset / scale + valueStart) * pixelSpan / valueSpan - axisOffset;
					forwardScale = valueSpan / pixelSpan * scale;
					forwardShift = (-origin + axisOffset) * valueSpan / pixelSpan * scale + valueStart * scale + offset;
				}
				else
				{
					inverseScale = -pixelSpan / valueSpan / scale;
					inverseShift = origin + (offset / scale + valueStart) * pixelSpan / valueSpan + axisOffset;
					forwardScale = -valueSpan / pixelSpan * scale;
					forwardShift = (origin + axisOffset) * valueSpan / pixelSpan * scale + valueStart * scale + offset;
				}
				// The mapped range is carried through scale and offset; for example, a range of 0
				// to 10 with scale 2 and offset 1 gives bounds of 1 to 21.
				bounds = new ValueRange( range.First() * scale + offset, range.Last() * scale + offset);
			}

			public override int Revision
			{
				get { return revision; }
			}

			public override double ScaleToPixel( double value)
			{
				return value * forwardScale + forwardShift;
			}

			public override double ScaleToValue( double value)
			{
				return value * inverseScale + inverseShift;
			}

			public override ValueRange GetBounds()
			{
				return bounds;
			}

			public override bool Equals( IAxisMap other)
			{
				// The exact type is required, and equality compares owner, scale and offset only,
				// not geometry.
				if( other != null && other.GetType() == typeof(ScaleTransform))
				{
					ScaleTransform transform = (ScaleTransform) other;
					return transform.Owner == Owner && transform.scale == scale && transform.offset == offset;
				}
				return false;
			}
		}
	}


	public abstract partial class NonlinearScale : IAxis
	{
		/// <summary>
		/// Forwards conversions, bounds, drawing and offsets to the owning scale; its version
		/// changes only through IncrementVersion.
		/// </summary>
		private sealed class ScaleAdapter : IAxisMap
		{
			private readonly NonlinearScale scale;
			private int version;

			internal ScaleAdapter( NonlinearScale scale, AxisDirection direction) : base( scale)
			{
				this.scale = scale;
			}

			internal void IncrementVersion()
			{
				version++;
			}

			public override int Revision
			{
				get { return version; }
			}

			public override double ScaleToPixel( double value)
			{
				return scale.PixelToValue( value);
			}

			public override double ScaleToValue( double value)
			{
				return scale.ValueToPixel( value);
			}

			public override ValueRange GetBounds()
			{
				return scale.Range;
			}

			public override void DrawSegment( Extent first, Extent second)
			{
				scale.DrawExtent( first, second);
			}

			public override void SetOffset( double offset)
			{
				scale.ApplyOffset( offset);
			}

			public override bool Equals( IAxisMap other)
			{
				ScaleAdapter adapter = other as ScaleAdapter;
				// Two adapters are equal exactly when they wrap the same scale instance.
				return adapter != null && scale == adapter.scale;
			}
		}
	}


	public class LogScale : NonlinearScale
	{
		/// <summary>
		/// Polarity markers compared by reference; Negative marks ranges lying below zero.
		/// </summary>
		private static readonly LogBase2 Positive = new LogBase2( 1.0);
		private static readonly LogBase2 Negative = new LogBase2( -1.0);
		private static bool registered = true;
		/// <summary>
		/// Shared by every instance; each use resets Length to 0 before building a label.
		/// </summary>
		private static readonly StringBuilder labelBuilder = new StringBuilder();

		private double logBase = 10.0;
		private BaseMarkDisplay labelStyle = BaseMarkDisplay.Forced;
		private TickStep majorTicks = new TickStep();
		private TickStep minorTicks = new TickStep();

		public LogScale( AxisDirection direction) : base( direction, ScaleKind.Logarithmic)
		{
			// A log axis needs both ends non-zero and of one sign, so it starts at 1 to 100.
			SetRange( new ValueRange( 1.0, 100.0));
		}

		public LogScale( AxisDirection direction, string title, string units, int precision) : base( direction, ScaleKind.Logarithmic, title, units, precision)
		{
			SetRange( new ValueRange( 1.0, 100.0));
		}

		public double LogBase
		{
			get { return logBase; }
			set
			{
				// Values of 1 or less are rejected.
				if( value <= 1.0)
				{
					throw new ArgumentException( "LogBase must greater or equal to 1");
				}
				logBase = value;
			}
		}

		/// <summary>
		/// Uses the natural log of the sign-corrected value, so negative ranges map like positive
		/// ones; the inverse restores the sign. logBase does not enter here.
		/// </summary>
		protected override double ForwardTransform( IAxis.Polarity polarity, double value)
		{
			double sgn = polarity == Negative ? -1 : 1;
			return Math.Log( value * sgn);
		}

		protected override double InverseTransform( IAxis.Polarity polarity, double value)
		{
			double sgn = polarity == Negative ? -1 : 1;
			return sgn * Math.Exp( value);
		}

		public BaseMarkDisplay LabelStyle
		{
			get { return labelStyle; }
			set
			{
				if( labelStyle != value)
				{
					labelStyle = value;
					if( Plot != null)
					{
						RecalculateScale();
					}
				}
			}
		}

		/// <summary>
		/// For example, -1 to 5 gives -5 and is rejected, while 2 to 8 is accepted.
		/// </summary>
		protected override bool IsValidRange(ValueRange r)
		{
			return r.First() * r.Last() > 0.0;
		}

		private static LogBase2 PolarityOf(double d)
		{
			if( d < 0)
			{
				return Negative;
			}
			else
			{
				return Positive;
			}
		}

		/// <summary>
		/// The end with the larger magnitude picks the sign, with ties going to Upper; for example,
		/// -100 to 5 picks Negative.
		/// </summary>
		protected override IAxis.Polarity ChooseBase(ValueRange r)
		{
			if( Math.Abs(r.Upper()) >= Math.Abs(r.Lower()))
			{
				return PolarityOf( r.Upper());
			}
			else
			{
				return PolarityOf( r.Lower());
			}
		}

		/// <summary>
		/// Keeps only the ends whose transform is finite. With none left, it returns plus or minus
		/// 1/√1000 to √1000. For example, 0 to 100 on Positive leaves only ln 100, so va equals vb
		/// and the result is 0.1 to 100. Otherwise it runs from the smaller transformed end to the
		/// larger.
		/// </summary>
		protected override ValueRange ComputeRange( IAxis.Polarity s, ValueRange r)
		{
			double d1t = ForwardTransform( s, r.First());
			double d2t = ForwardTransform( s, r.Last());

			double d1p = double.NegativeInfinity;
			double d2p = double.PositiveInfinity;

			if( DoubleUtil.IsFinite(d1t))
			{
				d1p = Math.Max( d1p, d1t);
				d2p = Math.Min( d2p, d1t);
			}
			if( DoubleUtil.IsFinite(d2t))
			{
				d1p = Math.Max( d1p, d2t);
				d2p = Math.Min( d2p, d2t);
			}

			if( double.IsNegativeInfinity( d1p))
			{
				double sgn = s == Negative ? -1 : 1;
				return new ValueRange( sgn/Math.Sqrt(1000), sgn * Math.Sqrt(1000));
			}

			double va = InverseTransform(s,d1p);
			double vb = InverseTransform(s,d2p);

			if(va==vb)
			{
				return new ValueRange( va/1000, va);
			}
			else
			{
				return new ValueRange( vb, va);
			}
		}

		/// <summary>
		/// Builds the major labels from d1 to d2, positioning each one on a 0 to 1 scale of
		/// log-base distance. It returns false as soon as two neighbours fail CheckMajorDistance.
		/// On success it records LastTick, the minor layout and the axis title.
		/// </summary>
		private bool Adds_Major(double d1, double d2, TickStep ts, Prefix fg, double mlt)
		{
			double sgn = CurrentPolarity == Negative ? -1 : 1;
			GradNumberStrings.Clear();

			HasPowerLabels = false;

			double a1t = Math.Log(d1)/Math.Log(logBase);
			double b1t = Math.Log(d2)/Math.Log(logBase);
			double range = b1t-a1t;

			int dec1 =(int)Math.Floor(a1t);
			double pow11 = Math.Pow(logBase,dec1);
			double pow12 = Math.Pow(logBase,dec1+1);

			double stepb = StepSize( ts) * pow11;             
			double firstb = RoundToStep(d1, stepb);
			double step = firstb / pow11;

			// In exact arithmetic the floor makes pow11 at most d1, so this holds only when d1 is
			// itself a power of the base.
			if(pow11 >= d1) { dec1--; firstb = d1; pow12 = pow11;}

			int offand = -1;
			double steptst = StepSize( ts);
			double mr = firstb;
			bool proceed = false;
			double former = 0.0;

			while(mr <= d2)
			{
				if(ts.Decades <= 0)
				{
					do
					{
						offand++;
						mr = firstb+stepb*offand;
					}
					while(mr < d1);
					// When the next tick would pass the next power of the base, the walk moves
					// into the next decade and restarts at that power.
					if((mr + 0.99 * stepb) > pow12)   
					{
						dec1++;
						pow11 = pow12;
						pow12 = Math.Pow(logBase,dec1+1);
						// In the last decade the previous step is trial-walked first, and the
						// decade's own step is used instead if the labels would crowd or exceed
						// LabelLimits.MaxCount.
						if(pow12 < d2)
						{
							stepb = StepSize( ts) * pow11;
						}
						else
						{
							double tick = pow11;
							double former_2 = former;
							bool proceed_2 = proceed;
							bool func_2 = true;
							int pipcount_2 = GradNumberStrings.Count;

							while(tick <= d2)
							{
								double pos = (Math.Log(tick)/Math.Log(logBase) - a1t)/range;
								if(proceed_2 && !CheckMajorDistance(pos,former_2))
								{
									func_2 = false;
									break;
								}
								former_2 = pos;
								proceed_2 = true;
								pipcount_2++;
								tick += stepb;
							}

							if(pipcount_2 > LabelLimits.MaxCount) func_2 = false;
							if(func_2==false) stepb = StepSize( ts) * pow11;
						}
						steptst = stepb / pow11;
						offand=0;
						if(stepb<pow11) firstb = pow11;
						else firstb=0;
						step = firstb/pow11;
						mr=pow11;
					}	
				}
				else
				{
					// With a multi-decade step, only powers of the base are visited, skipping
					// ts.Decades decades at a time.
					do
					{
						dec1+=ts.Decades;
						mr = Math.Pow(logBase,dec1);
					}
					while(mr < d1);		
				}
				if(mr <= d2)
				{
					StringBuilder tl = labelBuilder;
					tl.Length = 0;
					double p2 = sgn*mr;
					// Forced shows every tick in power form, while Labels does so only for the
					// power itself (offand 0); other ticks show the plain signed value. Ticks past
					// the power get a multiplier before the power.
					if(labelStyle == BaseMarkDisplay.Forced
						|| (offand == 0 && labelStyle == BaseMarkDisplay.Labels))
					{
						if(offand >= 1)
						{
							tl.Append( sgn*(step+steptst*offand));
							tl.Append( "\\'b7");
						}
						else if( sgn < 0 )
						{
							tl.Append('-');
						}
						if( logBase == Math.E)
						{
							tl.Append( "e{\\super ");
						}
						else
						{
							tl.Append( logBase);
							tl.Append( "{\\super ");
						}
						tl.Append(dec1);
						tl.Append("}");
						HasPowerLabels = true;
					}
					else
					{
						tl.Append( p2);
					}

					double gt = Math.Log(mr) / Math.Log(logBase);
					double s2 = (gt-a1t)/range;
					if(proceed && !CheckMajorDistance(s2,former))
					{
						return false;
					}
					else
					{
						former = s2;
						proceed = true;
						// The value is multiplied by mlt, reversing the prefix scaling applied in
						// CalcTicks.
						GradNumberStrings.Add(tl.ToString(),p2*mlt,LabelFormat);
					}
				}
			}
			LastTick = mr;
			TicksValid = true;
			MinorTickLayout = ComputeMinorTicks( ts, MinorTickSettings.Default, false);

			string xfrag = AxisTitle, tfrag = UnitName;

			if( tfrag != null && tfrag.Length > 0)
			{
				tfrag = Prefix.Symbol(fg) + tfrag;
			}

			// A title is built when there is a title, or a unit outside Absolute mode. Bit 8 of
			// LabelOptions selects "title (unit)" rather than "title, unit", with the prefix
			// symbol placed before the unit.
			if( xfrag!= null || (tfrag!=null && UnitMode != UnitStyle.Absolute))
			{
				StringBuilder qbuf = labelBuilder;
				qbuf.Length = 0;
				if( xfrag != null)
				{
					qbuf.Append(xfrag);
				}

				if( (LabelOptions&8) != 0)
				{
					if( tfrag != null && tfrag.Length > 0)
					{
						if( qbuf.Length > 0)
						{
							qbuf.Append(" ");
						}
						qbuf.Append('(');
						qbuf.Append(tfrag);
						qbuf.Append(')');
					}
				}
				else
				{
					if( tfrag != null && tfrag.Length > 0)
					{
						if( qbuf.Length > 0)
						{
							qbuf.Append(", ");
						}
						qbuf.Append(tfrag);
					}
				}
		
				AxisLabel = qbuf.ToString();
			}
			else
			{
				AxisLabel = null;
			}
			return true;
			
		}

		protected override void CalcTicks()
		{
			double lng = Math.Log(logBase);

			// The larger end magnitude goes into mapmin; a range that spans or touches zero uses a
			// thousandth of it as the lower end, because a log scale needs a positive start.
			double mapmin = Math.Max( Math.Abs( Range.Lower()), Math.Abs( Range.Upper()));
			double mapat;
		
			if( Range.Upper() * Range.Lower() > 0)
			{
				mapat = Math.Min( Math.Abs( Range.Lower()), Math.Abs( Range.Upper()));
			}
			else
			{
				mapat = mapmin * 0.001;
			}

			Prefix pr;
			double mult = 1;

			if( UnitMode == UnitStyle.Prefixed && UnitName != null)
			{
				pr = Prefix.Choose( Math.Max( Math.Abs(mapat), Math.Abs(mapmin)));
			}
			else
			{
				pr = Prefix.NONE;
			}

			// The chosen prefix factor rescales both ends, and mult carries the reciprocal so
			// label values return to plain units; ERROR falls back to NONE with no scaling.
			if( pr != Prefix.ERROR)
			{
				double factor = Prefix.Factor(pr);
				mapat *= factor;
				mapmin *= factor;
				mult = 1.0/factor;
			}
			else
			{
				pr = Prefix.NONE;
			}
		
			double clog = Math.Log(mapat) / lng;
			double gint = Math.Log(mapmin) / lng;
			double timp = gint - clog;

			double appl;
			// For example, the range 1 to 100 in base 10 gives clog 0, gint 2 and appl 1, so mqly
			// is ln 10 × 10 × 2 ≈ 46.05.
			if( Math.Floor( gint) > Math.Floor( clog))
			{
				appl = 1.0;
			}
			else
			{
				appl = gint - Math.Floor( gint);
			}

			double mqly = lng * Math.Pow( logBase, appl) * timp;
			int mba = EstimateTickIndex( mqly);

			// Starting two indices below the estimate, the loop coarsens the step until Adds_Major
			// succeeds within the label count limit; it ends only then.
			int mcc = mba - 2;
			TickStep mt = minorTicks;

			for(;;)
			{
				mt.SetIndex(mcc);
				if(Adds_Major(mapat,mapmin,mt,pr,mult) && GradNumberStrings.Count <= LabelLimits.MaxCount)
				{
					break;
				}
				mcc++;
			}
		}

		public override AxisView CreateView()
		{
			return null;
		}

		/// <summary>
		/// Carries the sign of a polarity; the two static instances serve as markers.
		/// </summary>
		private sealed class LogBase2 : IAxis.Polarity
		{
			internal readonly double Value;

			internal LogBase2( double value)
			{
				Value = value;
			}
		}
	}


	/// <summary>
	/// Maps v to 1/(v + offset), which is singular where v equals minus the offset; with offset 0,
	/// the value 4 maps to 0.25 and back to 4.
	/// </summary>
	public class ReciprocalScale : NonlinearScale
	{
		private double offset;

		public ReciprocalScale( AxisDirection direction) : base( direction, ScaleKind.Reciprocal)
		{
			SetRange( new ValueRange( 1.0, 100.0));
		}

		public ReciprocalScale( AxisDirection direction, string title, string units, int precision) : base( direction, ScaleKind.Reciprocal, title, units, precision)
		{
			SetRange( new ValueRange( 1.0, 100.0));
		}

		/// <summary>
		/// If the new offset puts the singularity inside the current range, the range is reset to
		/// [1-offset, 100-offset] instead of recalculating.
		/// </summary>
		public double Offset
		{
			get { return offset; }
			set
			{
				offset = value;
				if( !IsValidRange( Range))
				{
					SetRange( new ValueRange( 1.0 - offset, 100.0 - offset));
					return;
				}
				if( Plot != null)
				{
					RecalculateScale();
				}
			}
		}

		protected override bool IsValidRange(ValueRange r)
		{
			// Valid only when both ends lie on the same side of minus the offset, with neither end
			// on it.
			return (r.First() + offset) * (r.Last() + offset) > 0.0;
		}

		protected override double ForwardTransform( IAxis.Polarity polarity, double value)
		{
			return 1.0 / (value + offset);
		}

		protected override double InverseTransform( IAxis.Polarity polarity, double value)
		{
			return 1.0 / value - offset;
		}
	}
}
