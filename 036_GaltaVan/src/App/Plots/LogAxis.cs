/*
 * Maps values through the natural logarithm of their magnitude, using two shared domains: jn for
 * positive values and W for negative ones. In W, values are negated before Math.Log and after
 * Math.Exp. A range is valid only when both ends share a sign and neither is zero, and the domain
 * follows the end with the larger magnitude.
 */
using System;
using System.Text;

using GaltaVan;
using U;
using M;

namespace App.Plots {
	public partial class LogAxis : TransformedAxis {
		private sealed class LogDomain : Axis.AxisDomain {
			internal LogDomain( double i ) {
				P = i;
			}
		}

		public LogAxis( PlotOrientation i ) : base( i, AxisKind.P) {
			this.jo = 10.0;
			this.k = TickMode.f;
			this.jp = new TickGenerator( );
			this.r = new TickGenerator( );
			this.Hn( new DoubleRange( 1.0, 100.0 ) );
		}

		public LogAxis( PlotOrientation i, string w, string z, int @as ) : base( i, AxisKind.P, w, z, @as) {
			this.jo = 10.0;
			this.k = TickMode.f;
			jp = new TickGenerator( );
			r = new TickGenerator( );
			Hn( new DoubleRange( 1.0, 100.0 ) );
		}

		public double LogBase {
			get {
				return this.jo;
			}
			set {
				// Only values above 1 are accepted.
				if ( value <= 1.0 ) {
					throw new ArgumentException( "LogBase must greater or equal to 1");
				}
				this.jo = value;
			}
		}

		static LogAxis( ) {
			jn = new LogDomain( 1.0);
			W = new LogDomain( -1.0 );
			H = true;
			E = new StringBuilder( );
		}

		/// <summary>
		/// Example: in domain W, -100 becomes log 100, about 4.6.
		/// </summary>
		protected override double Transform( Axis.AxisDomain i, double w ) {
			double z = (i == W)? -1.0: 1.0;
			return Math.Log( w * z );
		}

		protected override double InverseTransform( Axis.AxisDomain i, double w ) {
			double z = (i == W)? -1.0: 1.0;
			return z * Math.Exp( w );
		}

        public TickMode TickStyle
        {
            get
            {
                return this.k;
            }
            set
            {
                if (this.k != value)
                {
                    this.k = value;
                    if (((PlotObserver)this).H != null)
                    {
                        this.RebuildTicks();
                    }
                }
            }
        }

		/// <summary>
		/// Example: [-2, 5] gives -10 and is rejected; [0, 5] gives 0 and is rejected too.
		/// </summary>
		protected override bool IsValidRange( DoubleRange i ) {
			return i.F( ) * i.eI( ) > 0.0;
		}

		private static LogDomain GetDomainFor( double i ) {
			if ( i < 0.0 ) {
				return W;
			}
			return jn;
		}

		/// <summary>
		/// Ties go to eh; for example, ends -100 and 5 pick the negative domain, since -100 has the
		/// larger magnitude.
		/// </summary>
		protected override Axis.AxisDomain GetDomain( DoubleRange i ) {
			if ( Math.Abs( i.eh( ) ) >= Math.Abs( i.eG( ) ) ) {
				return LogAxis.GetDomainFor( i.eh( ) );
			}
			return LogAxis.GetDomainFor( i.eG( ) );
		}

		/// <summary>
		/// Keeps the transformed ends that pass DoubleUtil.F and maps their max and min back. If
		/// neither passes, it returns 1 / sqrt(1000) to sqrt(1000), about 0.0316 to 31.6, negated
		/// in domain W. If both map back equal, as 5 and 5 do, it returns [0.005, 5].
		/// </summary>
		protected override DoubleRange ComputeRange( Axis.AxisDomain i, DoubleRange w ) {
			double z = this.Transform( i, w.F( ) );
			double @as = this.Transform( i, w.eI( ) );
			double bb = double.NegativeInfinity;
			double by = double.PositiveInfinity;
			if ( DoubleUtil.F( z) ) {
				bb = Math.Max( bb, z );
				by = Math.Min( by, z );
			}
			if ( DoubleUtil.F( @as) ) {
				bb = Math.Max( bb, @as );
				by = Math.Min( by, @as );
			}
			if ( double.IsNegativeInfinity( bb) ) {
				double cc = ( i == W)? -1: 1;
				return new DoubleRange( cc / Math.Sqrt( 1000.0 ), cc * Math.Sqrt( 1000.0 ) );
			}
			double cd = this.InverseTransform( i, bb );
			double ce = this.InverseTransform( i, by );
			if ( cd == ce ) {
				return new DoubleRange( cd / 1000.0, cd );
			}
			return new DoubleRange( ce, cd );
		}

		public override AxisView CreateAxisView( ) {
			return null;
		}
	}
}
