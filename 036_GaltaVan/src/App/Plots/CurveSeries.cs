/*
 * Holds two curve slots, indexed by CurveType cast to int, and draws them through a CurveRenderer
 * with a low brush p and a high brush u. Each setter that takes a CurveType fills its slot with
 * exactly one source and clears the other two: a PlotDataArray in M, a PlotDataSource in bd or a
 * CurveCoefficients in be. It may also store per-slot x and y curves in bh and bi, which override
 * the default curves W and bg, and it sets k false. IsUpToDate then checks k, the slot sources,
 * the shared curves and the cached ranges to decide whether the state is current.
 */
using System;
using System.Drawing;

using GaltaVan;
using U;
using M;

namespace App.Plots {
	public partial class CurveSeries : PlotElement {
		/// <summary>
		/// One coefficient set per slot; a non-null entry means the slot is fed by coefficients,
		/// and every other source setter nulls it.
		/// </summary>
		private CurveCoefficients[] be;
		private sealed partial class CurveCoefficients {
			internal CurveCoefficients(double a, double c, double h, double l) {
				R = a;
				this.M = c;
				K = h;
				P = l;
			}
		}

		/// <summary>
		/// Both slots start with no source, so IsUpToDate stays false until each slot gets an
		/// array, a data source or coefficients.
		/// </summary>
		public CurveSeries(Axis a, Axis c)
		{
			this.p = new ColorBrush( Color.Red );
			this.u = new ColorBrush( Color.Blue );
			this.M = new PlotDataArray[2];
			this.bd = new PlotDataSource[2];
			be = new CurveCoefficients[2];
			bf = new CurveRenderer( );
			this.bh = new Curve[2];
			this.bi = new Curve[2];
			this.W = a.Ve( );
			this.bg = c.Ve( );
			this.x = new int[ 2] { -1, -1 };
			this.bj = new int[ 2] { -1, -1 };
			bl = new DoubleRange( );
			bm = new DoubleRange( );
		}

		/// <summary>
		/// The given curves become the defaults and get Ka here, matched by the KK calls on W and
		/// bg in Dispose.
		/// </summary>
		public CurveSeries( Curve a, Curve c ) {
			this.p = new ColorBrush( Color.Red );
			this.u = new ColorBrush( Color.Blue );
			this.M = new PlotDataArray[2];
			this.bd = new PlotDataSource[2];
			be = new CurveCoefficients[2];
			bf = new CurveRenderer( );
			this.bh = new Curve[2];
			this.bi = new Curve[2];
			this.W = a;
			this.bg = c;
			this.W.Ka( );
			this.bg.Ka( );
			this.x = new int[] {-1, -1};
			this.bj = new int[] {-1, -1};
			bl = new DoubleRange( );
			bm = new DoubleRange( );
		}

		/// <summary>
		/// Leaves W and bg null, so SetDataArray and SetDataSource throw InvalidOperationException;
		/// the other setters do not check the defaults.
		/// </summary>
		public CurveSeries( ) {
			this.p = new ColorBrush( Color.Red );
			this.u = new ColorBrush( Color.Blue );
			this.M = new PlotDataArray[2];
			this.bd = new PlotDataSource[2];
			be = new CurveCoefficients[2];
			bf = new CurveRenderer( );
			this.bh = new Curve[2];
			this.bi = new Curve[2];
			x = new int[] {-1, -1};
			bj = new int[] {-1, -1};
			bl = new DoubleRange( );
			bm = new DoubleRange( );
		}

		/// <summary>
		/// Applies fQ to every non-null array when y is set and fd otherwise, the same pairing
		/// AssignDataArray keeps when arrays are swapped.
		/// </summary>
		protected override void OnRefresh( EventArgs a ) {
			base.OnRefresh(a);
			if ( this.y ) {
				for ( int c = 0; c < this.M.Length; c++ ) {
					if ( this.M[ c] != null ) {
						this.M[ c].fQ( );
					}
				}
			}
			else {
				for ( int h = 0; h < this.M.Length; h++ ) {
					if ( this.M[ h] != null ) {
						this.M[ h].fd( );
					}
				}
			}
		}

		public void SetLowColor( Color a ) {
			if ( this.p != null ) {
				this.p.Dispose( );
			}
			this.p = new ColorBrush( a);
		}

		/// <summary>
		/// Returns Color.Empty when p is null or is a brush other than ColorBrush; the setter
		/// disposes the old brush just as SetLowColor does.
		/// </summary>
		public Color LowColor {
			get {
				if ( !(this.p is ColorBrush ) ) {
					return Color.Empty;
				}
				return(( ColorBrush) (this.p) ).F( );
			}
			set {
				if ( this.p != null ) {
					this.p.Dispose( );
				}
				this.p = new ColorBrush( value);
			}
		}

		public void SetHighColor( Color a ) {
			if ( this.u != null ) {
				this.u.Dispose( );
			}
			this.u = new ColorBrush( a);
		}

		public Color HighColor {
			get {
				if ( !(this.u is ColorBrush ) ) {
					return Color.Empty;
				}
				return (( ColorBrush) (this.u) ).F( );
			}
			set {
				if ( this.u != null ) {
					this.u.Dispose( );
				}
				this.u = new ColorBrush( value);
			}
		}

		/// <summary>
		/// Answers false for every color.
		/// </summary>
		public bool HasColor( Color a ) {
			return false;
		}

		/// <summary>
		/// Resolves each slot's x curve to its override, or to W when there is none, and returns it
		/// only when both slots resolve equal. For example, an override in slot 0 alone that
		/// differs from W gives null; two null resolutions compare equal and also give null.
		/// </summary>
		private Curve GetSharedXCurve( ) {
            Curve a = (this.bh[0] != null) ? bh[0] : W;
            Curve c = (this.bh[1] != null) ? bh[1] : W;
			if ( Object.Equals( a, c ) ) {
				return a;
			}
			return null;
		}

		private Curve GetSharedYCurve( ) {
			Curve a = (bi[ 0] != null)? bi[ 0] : bg;
			Curve c = (bi[ 1] != null)? bi[ 1] : bg;
			if ( Object.Equals( a, c ) ) {
				return a;
			}
			return null;
		}

		/// <summary>
		/// False when k is cleared, when any slot has no array, source or coefficients, when the
		/// slots do not share one x and one y curve, or when the cached ranges bl and bm and the
		/// values bk and O no longer match those curves.
		/// </summary>
		protected bool IsUpToDate( ) {
			if ( !k ) {
				return false;
			}
			int a;
			for ( a = 0; a < 2; a++  ) {
				if ( this.M[ a] == null && be[ a] == null && bd[ a] == null ) {
					return false;
				}
			}
			Curve c = GetSharedXCurve( );
			Curve h = GetSharedYCurve( );
			return c != null && h != null && this.bl.Equals( c.GetRange( ) ) && this.bm.Equals( h.GetRange( ) ) && bk == c.X && O == h.X;
		}

		/// <summary>
		/// Under y, the outgoing array gets fd and the incoming one gets fQ before it is stored;
		/// passing the array already held gives it fd and then fQ.
		/// </summary>
		private void AssignDataArray( CurveType a, PlotDataArray c ) {
			int h = (int)a;
			if ( this.y && this.M[ h] != null ) {
				this.M[ h].fd( );
			}
			if ( this.y && c != null ) {
				c.fQ( );
			}
			this.M[ h] = c;
		}

		/// <summary>
		/// Both checks run first, so a rejected call leaves the slot untouched; the old override
		/// curves then get KK before the new ones are stored and get Ka.
		/// </summary>
		public void SetCurve( Curve a, Curve c, PlotDataArray h, CurveType l ) {
			if ( h == null ) {
				throw new ArgumentNullException( "Cannot set a curve with null PlotDataArray.");
			}
			if ( l != CurveType.b && l != CurveType.J ) {
				throw new ArgumentException( "Illegal CurveType supplied");
			}
			if ( this.bh[ (int)l] != null ) {
				this.bh[ (int)l].KK( );
			}
			if ( this.bi[ (int)l] != null ) {
				this.bi[ (int)l].KK( );
			}
			this.bh[ (int)l] = a;
			this.bi[ (int)l] = c;
			a.Ka( );
			c.Ka( );
			AssignDataArray( l, h );
			bd[ (int)l] = null;
			be[ (int)l] = null;
			k = false;
		}

		/// <summary>
		/// Requires default curves because the slot's overrides are cleared, leaving W and bg as
		/// what GetSharedXCurve and GetSharedYCurve see for this slot.
		/// </summary>
		public void SetDataArray( PlotDataArray a, CurveType c ) {
			if ( a == null ) {
				throw new ArgumentNullException( "Cannot set a curve with null PlotDataArray.");
			}
			if ( c != CurveType.b && c != CurveType.J ) {
				throw new ArgumentException( "Illegal CurveType supplied");
			}
			if ( this.W == null || this.bg == null ) {
				throw new InvalidOperationException( "No default scaler is set.");
			}
			if ( this.bh[ (int)c] != null ) {
				this.bh[ (int)c].KK( );
			}
			if ( this.bi[ (int)c] != null ) {
				this.bi[ (int)c].KK( );
			}
			this.bh[ (int)c] = null;
			this.bi[ (int)c] = null;
			AssignDataArray( c, a );
			bd[ (int)c] = null;
			be[ (int)c] = null;
			k = false;
		}

		/// <summary>
		/// h may be null here, which leaves the slot with no source at all and keeps IsUpToDate
		/// false.
		/// </summary>
		public void SetScaledCurve( Curve a, Curve c, PlotDataSource h, CurveType l ) {
			if ( this.bh[ (int)l] != null ) {
				this.bh[ (int)l].KK( );
			}
			if ( this.bi[ (int)l] != null ) {
				this.bi[ (int)l].KK( );
			}
			this.bh[ (int)l] = a;
			this.bi[ (int)l] = c;
			a.Ka( );
			c.Ka( );
			bd[ (int)l] = h;
			AssignDataArray( l, null );
			be[ (int)l] = null;
			k = false;
		}

		public void SetDataSource( PlotDataSource a, CurveType c ) {
			if ( this.W == null || this.bg == null ) {
				throw new InvalidOperationException( "No default scaler is set.");
			}
			if ( this.bh[ (int)c] != null ) {
				this.bh[ (int)c].KK( );
			}
			if ( this.bi[ (int)c] != null ) {
				this.bi[ (int)c].KK( );
			}
			this.bh[ (int)c] = null;
			this.bi[ (int)c] = null;
			bd[ (int)c] = a;
			AssignDataArray( c, null );
			be[ (int)c] = null;
			k = false;
		}

		/// <summary>
		/// The four numbers are stored in order in the CurveCoefficients fields R, M, K and P.
		/// </summary>
		public void SetScaledCoefficients( Curve a, Curve c, double h, double l, double m, double n, CurveType q ) {
			if ( this.bh[ (int)q] != null ) {
				this.bh[ (int)q].KK( );
			}
			if ( this.bi[ (int)q] != null ) {
				this.bi[ (int)q].KK( );
			}
			this.bh[ (int)q] = a;
			this.bi[ (int)q] = c;
			a.Ka( );
			c.Ka( );
			AssignDataArray( q, null );
			bd[ (int)q] = null;
			this.be[ (int)q] = new CurveCoefficients( h, l, m, n );
			k = false;
		}

		/// <summary>
		/// Like SetScaledCoefficients, but it clears the overrides, so the slot falls back to W and
		/// bg.
		/// </summary>
		public void SetCoefficients( double a, double c, double h, double l, CurveType m ) {
			if ( this.bh[ (int)m] != null ) {
				this.bh[ (int)m].KK( );
			}
			if ( this.bi[ (int)m] != null ) {
				this.bi[ (int)m].KK( );
			}
			this.bh[ (int)m] = null;
			this.bi[ (int)m] = null;
			AssignDataArray( m, null );
			bd[ (int)m] = null;
			this.be[ (int)m] = new CurveCoefficients( a, c, h, l );
			k = false;
		}

		/// <summary>
		/// The override and default curves get KK and are cleared, and the renderer is disposed,
		/// only on a disposing call; base.Dispose always runs.
		/// </summary>
		protected override void Dispose( bool a ) {
			if ( a ) {
				for ( int c = 0; c < 2; c++  ) {
					if ( this.bh[ c] != null ) {
						this.bh[ c].KK( );
					}
					if ( this.bi[ c] != null ) {
						this.bi[ c].KK( );
					}
					this.bh[ c] = null;
					this.bi[ c] = null;
				}
				if ( this.W != null ) {
					this.W.KK( );
				}
				if ( this.bg != null ) {
					this.bg.KK( );
				}
				this.W = null;
				this.bg = null;
				bf.Dispose( );
			}
			base.Dispose(a);
		}

		/// <summary>
		/// A new range object is made on each call; GetManualRange hands back the last one stored.
		/// </summary>
		public void SetManualRange( double a, double c ) {
			i = new DoubleRange( a, c );
		}

		public DoubleRange GetManualRange( ) {
			return i;
		}

		public override ScopeBase CreateView( ) {
			return null;
		}

		/// <summary>
		/// Reports float.MaxValue for every point.
		/// </summary>
		public override float GetHitDistance( Point a ) {
			return float.MaxValue;
		}

		public override bool IsVisibleFor( PlotOrientation a ) {
			return true;
		}

		/// <summary>
		/// Passes both brushes and the color from az.JQ to the renderer; the bounds c are not used.
		/// </summary>
		public override void Draw( Canvas a, RectangleF c ) {
			Color h = az.JQ();
			this.bf.W( a, this.p, this.u, h, false );
		}

		public override void DrawBetween( Canvas a, Canvas c, RectangleF h ) {
		}

		/// <summary>
		/// Only the YAxis pass does work, sending the renderer's S and j points to each slot's y
		/// override curve; slots without an override and the XAxis pass are skipped.
		/// </summary>
		protected internal override void UpdateLayout( PlotOrientation a ) {
			switch ( a) {
				case PlotOrientation.YAxis:
						PointD c = this.bf.j( );
						PointD h = this.bf.S( );
						for ( int l = 0; l < 2; l++  ) {
							Curve m = this.bi[ l];
							if ( m != null ) {
								this.bi[ l].TransformPoints( h, c );
							}
						}
						break;
			}
		}
	}
}
