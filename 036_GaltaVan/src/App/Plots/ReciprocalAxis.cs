using GaltaVan;
using U;
using M;

namespace App.Plots {
	public partial class ReciprocalAxis : TransformedAxis {
		public ReciprocalAxis( PlotOrientation i ) : base( i, AxisKind.J) {
			this.Hn( new DoubleRange( 1.0, 100.0 ) );
		}
		public ReciprocalAxis( PlotOrientation i, string w, string z, int @as ) : base( i, AxisKind.J, w, z, @as)
        {
            Hn(new DoubleRange(1.0, 100.0));
		}

		public double Offset {
			get {
				return this.l;
			}
			// A range now crossing minus the offset is reset to 1..100 shifted by minus the offset,
			// keeping 1/(w+l) off its pole.
			set {
				this.l = value;
				if ( !this.IsValidRange( ht ) ) {
					this.Hn( new DoubleRange( 1.0 - l, 100.0 - l ) );
				}
				else if ( ((PlotObserver)this).H != null ) {
					this.RebuildTicks( );
				}
			}
		}

        /// <summary>
        /// Valid only when both ends lie on the same side of -l.
        /// </summary>
        protected override bool IsValidRange(DoubleRange i)
        {
            return (i.F() + l) * (i.eI() + l) > 0.0;
        }

        protected override double Transform(Axis.AxisDomain i, double w)
        {
            return 1.0 / (w + l);
        }

		protected override double InverseTransform( Axis.AxisDomain i, double w ) {
			return 1.0 / w - l;
		}
	}
}
