/*
 * Maps values to pixels linearly, using the pixel shift hy, the value start ia and the ratio of id
 * pixels to hz value units, with identity Transform and InverseTransform. In ScaleMode.S each
 * LinearCurve carries its own scale E and offset c. FitTickGrid chooses those two from a tick step
 * search, while GetAlignedShift and AdjustRange shift and widen the axis range around the curve's
 * data. LinearCurve caches forward and inverse coefficients and bumps its revision P when they
 * change.
 */
using System;
using System.Text;

using GaltaVan;
using U;
using M;

namespace App.Plots {
	public sealed partial class LinearAxis : Axis {
		public Scaler Scaler {
			get {
				return jc;
			}
			set {
				if ( jc != value ) {
					jc = value;
				}
			}
		}

		/// <summary>
		/// Centers the curve's shifted data on the center of w and snaps the gap through Axis.o
		/// with the step cg from the tick generator. It then compares that shift cn with cn plus
		/// one step and returns whichever leaves the larger of the two smaller-side margins to w's
		/// ends. Returns 0 when the curve has no point or w has zero span.
		/// </summary>
		private double GetAlignedShift( LinearCurve i, DoubleRange w ) {
			if ( i.I == null ) {
				return 0d;
			}
			double z = i.I.p + i.GetOffset(  );
			double @as = i.I.u + i.GetOffset(  );
			double bb = @as - z;
			double by = z + bb / 2.0;
			double cc = (w.F(  ) + w.eI(  )) / 2.0;
			TickGenerator cd = a;
			double ce = Math.Abs( w.eI(  ) - w.F(  ));
			if ( ce != 0.0 ) {
				N( ce, cd );
				double cg = Axis.Vj( cd );
				double cm = by - cc;
				double cn = Axis.o( cm, cg );
				double co = cn + cg;
				double cp = z - cn - w.eG(  );
				double cq = w.eh(  ) - (@as - cn);
				double cr = z - co - w.eG(  );
				double t = w.eh(  ) - (@as - co);
				double cx = Math.Min( cp, cq );
				double cy = Math.Min( cr, t );
				if ( cx < cy ) {
					return co;
				}
				return cn;
			}
			return 0d;
		}

		/// <summary>
		/// Starts cc from a log estimate of the data span in pixels and raises it by one on each
		/// pass, setting the tick generator and deriving the scale cg as the step per jb. ce is the
		/// step multiple at or below z (z 7 and step 5 give 5), moved up one step when (cd - low
		/// end) * cg reaches ce + cn - z. The loop ends once the data's top fits below (high end -
		/// cd) * cg, and the curve gets scale cg and offset ce - cd * cg.
		/// </summary>
		private void FitTickGrid( LinearCurve i ) {
			if ( this.fo(  ) == ScaleMode.S ) {
				DoubleRange w = this.U;
				if ( i.I == null || !i.I.g ) {
					return;
				}
				double z = i.I.p;
				double @as = i.I.u;
				double bb = @as - z;
				if ( bb == 0.0 ) {
					return;
				}
				double by = (double)this.jb * bb / w.em(  );
				int cc = (int)(Math.Log( by ) / Axis.gc * 3.0 - 4.0);
				double cd = this.h.v( 0).e;
                double ce = 0;
                double cg = 0;
                TickGenerator cm = this.a;
                bool ok;
                do
                {
                    cc++;
                    cm.j(cc);
                    double cn = Axis.Vj(cm);
                    cg = cn / ((double)this.jb);
                    ce = Math.Floor(z / cn) * cn;
                    if ((cd - w.eG()) * cg >= ce + cn - z)
                    {
                        ce = ce + cn;
                    }
                    ok = @as - ce < (w.eh() - cd) * cg;
                }
                while (!ok);
				i.SetScaleAndOffset( cg, ce - cd * cg);
			}
		}

		/// <summary>
		/// Acts only with X set, ScaleMode.S and a valid curve point. The shifted data ends are
		/// compared with w's ends pulled inward by the fractions ha.S.c and ha.h.c of the span, and
		/// an end falling outside is moved to the data end plus ha.S.s or ha.h.s of the span.
		/// Otherwise w is returned unchanged.
		/// </summary>
		protected override DoubleRange AdjustRange( Curve i, DoubleRange w ) {
			if ( this.X && this.fo(  ) == ScaleMode.S && i.I != null && i.I.g ) {
				LinearCurve z = (LinearCurve)(object)i;
				double @as = i.I.p + z.GetOffset(  );
				double bb = i.I.u + z.GetOffset(  );
				DoubleRange by;
				double cc = this.GetAlignedShift( z, w );
				double cd = @as - cc;
				double ce = bb - cc;
				by = w;
				double cg = by.em(  );
				double cm = w.F(  ) + this.ha.S.c * cg;
				double cn = w.eI(  ) - this.ha.h.c * cg;
				if ( cd < cm ) {
					by.F( cd - cg * this.ha.S.s);
				}
				if ( ce > cn ) {
					by.mU( ce + cg * this.ha.h.s);
				}
				return by;
			}
			return w;
		}

		/// <summary>
		/// Example on XAxis: ia 0, id 100, hz 10, Left 50 and hy 0 put value 2 at 2 * 100 / 10 + 50
		/// = 70; YAxis measures the same distance up from Bottom. A zero id yields 0.
		/// </summary>
		public override double ValueToPixel( double i ) {
			if ( id == 0f ) {
				return 0.0;
			}
			if ( this.x == PlotOrientation.XAxis ) {
				return (i - this.ia) * (double)this.id / (double)this.hz + (double)this.s.Left - (double)this.hy;
			}
			return (double)this.s.Bottom - (i - this.ia) * (double)this.id / (double)this.hz + (double)this.hy;
		}

		/// <summary>
		/// Inverse of ValueToPixel: pixel 70 with the same numbers gives (70 - 50) * 10 / 100 = 2;
		/// a zero id yields ia.
		/// </summary>
		public override double PixelToValue( double i ) {
			if ( this.x == PlotOrientation.XAxis ) {
				return ((id != 0f)? (i - (double)s.Left + (double)this.hy) * (double)this.hz / (double)id: 0.0) + this.ia;
			}
			return ((id != 0f)? ((double)s.Bottom - i + (double)hy) * (double)hz / (double)id: 0.0) + this.ia;
		}

		/// <summary>
		/// Any range is accepted.
		/// </summary>
		protected override bool IsValidRange( DoubleRange i ) {
			return true;
		}

		protected override void RebuildTicks( ) {
			this.v( );
			this.v( false );
		}

		protected override void OnLayoutReset( ) {
			base.OnLayoutReset( );
			this.v( true);
		}

		/// <summary>
		/// Moves the pixel shift hy by i and sets the visible range to [z, z + hz]. Under
		/// ClipMode.T it refuses spans narrower than 2, or ends outside Axis.fz to gb, before
		/// touching any state. After rebuilding ticks and notifying H, it returns whether hu stayed
		/// the same.
		/// </summary>
		protected internal override bool RenderTickAt( int i ) {
			if ( id == 0f ) {
				return false;
			}
			long w = this.hy + (long)i;
			double z = this.ia + (double)w * (double)this.hz / (double)this.id;
			double @as = z + (double)this.hz;
			if ( this.n == ClipMode.T ) {
				double bb = Math.Abs( z - @as );
				if ( bb < 2.0 ) {
					return false;
				}
				if ( z < Axis.fz || @as < Axis.fz || z >= Axis.gb || @as >= Axis.gb ) {
					return false;
				}
			}
			this.ht.F( z );

			this.ht.mU( @as );
			hy = w;
			double by = this.hu;
            RebuildTicks();
			if (((PlotObserver)this).H != null)
            {
                ((PlotObserver)this).H.mA(this, ht);
            }
            return hu == by;
		}

		protected override double Transform( Axis.AxisDomain i, double w ) {
			return w;
		}

		protected override double InverseTransform( Axis.AxisDomain i, double w ) {
			return w;
		}

		public override AxisView CreateAxisView( ) {
			return new LinearAxisView( this);
		}

		public LinearAxis( PlotOrientation i ) : base( i, AxisKind.l) {
			this.a = new TickGenerator( );
			this.B = new TickGenerator( );
		}

		public LinearAxis( PlotOrientation i, string w, string z, int @as ) : base( i, AxisKind.l, w, z, @as) {
			this.a = new TickGenerator( );
			this.B = new TickGenerator( );
		}

		public LinearAxis( LinearAxisView i ) : base( (AxisHost)i) {
			a = new TickGenerator( );
			B = new TickGenerator( );
		}

		/// <summary>
		/// One StringBuilder shared by every instance.
		/// </summary>
		static LinearAxis( ) {
			ja = new StringBuilder( );
		}

		private sealed partial class LinearCurve : Curve {
			internal LinearCurve( LinearAxis i, PlotOrientation z ) : base( i) {
				this.E = 1.0;
				this.X = z;
			}

			public LinearAxis GetAxis( ) {
				return (LinearAxis)base.r;
			}

			/// <summary>
			/// Always recalculates, but bumps the revision only when cd is true.
			/// </summary>
			internal void Configure( double i, double z, DoubleRange @as, double bb, double by, double cc, bool cd ) {
				this.l = i;
				this.o = z;
				this.jd = @as;
				this.B = bb;
				this.je = by;
				this.Q = cc;
				if ( cd ) {
					this.P++;
				}
				this.Recalculate( );
			}

			/// <summary>
			/// Equal scale and offset change nothing, so the revision P moves only on a real
			/// change.
			/// </summary>
			internal void SetScaleAndOffset( double i, double z ) {
				if ( E != i || c != z ) {
					E = i;
					c = z;
					this.P++;
					this.Recalculate( );
				}
			}

			internal double GetOffset( ) {
				return this.c;
			}

			/// <summary>
			/// With the axis flag X set, both points are shifted down by the offset c before the
			/// base transform; otherwise they pass through unchanged.
			/// </summary>
			public override void TransformPoints( PointD i, PointD z ) {
				PointD @as = i;
				PointD bb = z;
				if ( this.GetAxis(  ).X ) {
					if ( i != null && i.g ) {
						@as = new PointD( i.p - this.GetOffset(  ), i.u - this.GetOffset(  ));
					}
					if ( z != null && z.g ) {
						bb = new PointD( z.p - this.GetOffset(  ), z.u - this.GetOffset(  ));
					}
				}
				base.TransformPoints( @as, bb );
			}

			/// <summary>
			/// Pixel = ((v - c) / E - Q) * je / B + o - l on XAxis, and o + l minus the same
			/// product otherwise; w and jf form the exact inverse. E 2, c 1 and jd [0, 10] give the
			/// range [1, 21]. A zero je maps everything to 0.
			/// </summary>
			private void Recalculate( ) {
				if ( this.je == 0.0 ) {
					this.w = 0.0;
					this.jf = 0.0;
					this.U = 0.0;
					this.t = 0.0;
				}
				else if ( this.X == PlotOrientation.XAxis ) {
					this.U = this.je / this.B / this.E;
					this.t = this.o - (this.c / this.E + this.Q) * this.je / this.B - this.l;
					this.w = this.B / this.je * this.E;
					this.jf = (-this.o + this.l) * this.B / this.je * this.E + this.Q * this.E + this.c;
				}
				else {
					this.U = -this.je / this.B / this.E;
					this.t = this.o + (this.c / this.E + this.Q) * this.je / this.B + this.l;
					this.w = -this.B / this.je * this.E;
					this.jf = (this.o + this.l) * this.B / this.je * this.E + this.Q * this.E + this.c;
				}
				this.a = new DoubleRange( this.jd.F(  ) * this.E + this.c, this.jd.eI(  ) * this.E + this.c );
			}

			public override int GetRevision( ) {
				return this.P;
			}

			public override double PixelToValue( double i ) {
				return i * this.w + this.jf;
			}

			public override double ValueToPixel( double i ) {
				return i * this.U + this.t;
			}

			public override DoubleRange GetRange( ) {
				return this.a;
			}

			/// <summary>
			/// Equal only to another LinearCurve on the same axis with the same scale E and offset
			/// c.
			/// </summary>
			public override bool Equals( Curve i ) {
				if ( i != null && i.GetType(  ) == typeof( LinearCurve)) {
					LinearCurve z = (LinearCurve)i;
					return z.GetAxis(  ) == this.GetAxis(  ) && z.E == this.E && z.c == this.c;
				}
				return false;
			}
		}
	}
}
