/*
 * Draws text labels from a PlotDataArray A along one axis. Each label sits at the value in column
 * ed, the first ColumnKind.F column, and shows the text in column c, the first ColumnKind.p
 * column. Every read goes through A.j, then Z into the shared DataTable es, then A.fS.
 * GetDataBounds scans rows it has not seen yet and records in V whether the values so far rise
 * (0), fall (1), do both (2) or show no direction yet (3). Draw, DrawBetween and IsVisibleFor use
 * V to stop at the first row past the bound curve's range, and row indices listed in x are hidden.
 */
using System;
using System.Collections;
using System.Drawing;

using GaltaVan;
using U;
using M;
using GaltaVan.UI;

namespace App.Plots {
	public partial class DataLabelSeries : PlotElement {
		public Axis GetParentAxis( ) {
			return J;
		}

		public Curve BoundCurve {
			get {
				return dv;
			}
		}

		public object GetSyncRoot( ) {
			// Created lazily, and only once az is set; before that it returns null.
			if ( ej == null && az != null ) {
				ej = new object( );
			}
			return ej;
		}

		/// <summary>
		/// Returns true for the series' own orientation X. For the other orientation it scans the
		/// first m rows and returns false on the first value inside the bound curve's range, and
		/// true when none is found. A value below the range while falling (V 1), or above it while
		/// rising (V 0), ends the scan early.
		/// </summary>
		public override bool IsVisibleFor( PlotOrientation g ) {
			if ( X != g ) {
				DoubleRange h = this.dv.GetRange( );
				double i = h.eG( );
				double k = h.eh( );
				// Ends are swapped into ascending order so reversed axes work.
				if ( i > k ) {
					double p = i;
					i = k;
					k = p;
				}
				this.A.j( );
				bool n = false;
				bool o = true;
				for ( int q = 0; q < this.m && !n; q++  ) {
					this.A.Z( q, es );
					double r = es.Q[ ed].I;
					if ( r < i ) {
						if ( this.V == 1 ) {
							n = true;
						}
					}
					else if ( r > k ) {
						if ( this.V == 0 ) {
							n = true;
						}
					}
					else {
						o = false;
						n = true;
					}
				}
				this.A.fS( );
				return o;
			}
			return true;
		}

		/// <summary>
		/// Handles only the own orientation: point a is passed as both arguments to
		/// TransformPoints, and the last scanned value l becomes the curve position.
		/// </summary>
		protected internal override void UpdateLayout( PlotOrientation g ) {
			if ( g == X ) {
				dv.TransformPoints( this.a, this.a );
				dv.SetPosition( this.l );
			}
		}

		/// <summary>
		/// Returns az.W only when a rescan happened, meaning E was below A.fP or dx was below A.fb;
		/// otherwise, or when az is null, it returns RectangleF.Empty.
		/// </summary>
		public override RectangleF GetDataBounds( )
		{
			if (az == null)
				return RectangleF.Empty;

			RectangleF g = RectangleF.Empty;
			A.j();
			if (this.E < this.A.fP() || this.dx < this.A.fb())
			{
				// A change in fP restarts the scan: the direction goes back to 3, the row count to
				// 0, and a is reset through eq.
				if (this.E < this.A.fP())
				{
					V = 3;
					m = 0;
					a.eq();
				}
				int h = this.A.Vp();
				int i = this.m;
				// With no rows scanned yet, row 0 only seeds l, so comparison starts at row 1;
				// otherwise row m-1 is reread as the previous value.
				if (i == 0)
				{
					i++;
				}
				if (i <= h)
				{
					this.A.Z(i - 1, this.es);
					this.l = this.es.Q[ed].I;
					if (!this.a.g)
					{
						this.a.F(this.l);
					}
					for (int k = i; k < h; k++)
					{
						this.A.Z(k, es);
						double n = this.es.Q[ed].I;
						this.a.F(n);
						// Example: values 1, 3, 2 give V 3, then 0 at the 3, then 2 at the 2;
						// equal neighbours leave V unchanged.
						if (this.l < n)
						{
							if (this.V == 3)
							{
								this.V = 0;
							}
							else if (this.V == 1)
							{
								this.V = 2;
							}
						}
						else if (this.l > n)
						{
							if (this.V == 0)
							{
								this.V = 2;
							}
							else if (this.V == 3)
							{
								V = 1;
							}
						}
						this.l = n;
					}
				}
				// Remembers how far the scan got, so the next call compares only new rows.
				m = this.A.Vp();
				E = A.fP();
				dx = A.fb();
				g = this.az.W;
			}
			A.fS();
			return g;
		}

		/// <summary>
		/// Returns the smallest pixel distance, along the orientation's own coordinate, from g to a
		/// visible label whose value lies in range. For example, under XAxis a label at pixel 120
		/// and g.X 115 give 5. With no such label the result is float.MaxValue.
		/// </summary>
		public override float GetHitDistance( Point g ) {
			DoubleRange h = this.dv.GetRange( );
			double i = h.eG( );
			double k = h.eh( );
			if ( i > k ) {
				double p = i;
				i = k;
				k = p;
			}
			float n = float.MaxValue;
			this.A.j( );
			// m is clamped in case A now reports fewer rows than were scanned.
			this.m = Math.Min( m, this.A.Vp( ) );
			for ( int o = 0; o < m; o++  ) {
				if ( !IsHidden( o ) ) {
					this.A.Z( o, es );
					double q = es.Q[ ed].I;
					if ( !( q < i ) && !( q > k ) ) {
						int r = this.dv.j( q );
						if ( this.X == PlotOrientation.XAxis ) {
							int s = Math.Abs( g.X - r );
							if ( s < n ) {
								n = s;
							}
						}
						else {
							int u = Math.Abs( g.Y - r );
							if ( u < n ) {
								n = u;
							}
						}
					}
				}
			}
			this.A.fS( );
			return n;
		}

		/// <summary>
		/// Reads column ed of row g directly, without consulting the hidden list.
		/// </summary>
		public double GetValueAt( int g ) {
			this.A.j( );
			this.A.Z( g, es );
			double h = es.Q[ ed].I;
			this.A.fS( );
			return h;
		}

		/// <summary>
		/// An index may be added more than once; ShowPoint removes one occurrence per call, so a
		/// point hidden twice needs two calls to show again.
		/// </summary>
		internal void HidePoint( int g ) {
			x.Add( g );
		}

		internal void ShowPoint( int g ) {
			int h = x.Count;
			while ( ( h = h - 1 ) >= 0 ) {
				if ( (int)x[ h] == g ) {
					x.RemoveAt( h);
					return;
				}
			}
		}

		/// <summary>
		/// Linear scan of x, newest entries first.
		/// </summary>
		private bool IsHidden( int g ) {
			int h = x.Count;
			while ( ( h = h - 1 ) >= 0 ) {
				if ( (int)x[ h] == g ) {
					return true;
				}
			}
			return false;
		}

		public bool HasColor( Color g ) {
			return false;
		}

		/// <summary>
		/// Copies the font, spacing, text brush, rotation and fit flag into the shared TextFormat;
		/// P is 1 for XAxis and 2 otherwise, and V and r are fixed at 0 and 12.
		/// </summary>
		private void ApplyTextFormat( TextFormat g )
		{
			g.k = el;
			g.l = W;
			g.y = R;
			g.V = 0;
			g.P = (X == PlotOrientation.XAxis)? 1: 2;
			g.J = this.ep;
			g.r = 12;
			g.U.F = GetSyncRoot( );
			g.a = er;
		}

		/// <summary>
		/// Draws the label of row h at value i and pixel k without range or hidden checks; does
		/// nothing when az is null.
		/// </summary>
		internal void DrawLabel( Canvas g, int h, double i, int k, bool n ) {
			if ( this.az == null ) {
				return;
			}
			this.ApplyTextFormat( et );
			this.A.j( );
			this.A.Z( h, es );
			string o = (string)this.es.Q[ c].b;
			this.F( g, i, (float)k, o, et, true, n );
			A.fS( );
		}

		public override void Draw( Canvas g, RectangleF h )
		{
			if (az == null)
			{
				return;
			}
			this.ApplyTextFormat(et);
			DoubleRange i = dv.GetRange();
			double k = i.eG();
			double n = i.eh();
			if (k > n)
			{
				double o = k;
				k = n;
				n = o;
			}
			A.j();
			m = Math.Min(m, A.Vp());
			for (int q = 0; q < m; q++)
			{
				if (!IsHidden(q))
				{
					A.Z(q, es);
					double r = es.Q[ed].I;
					string s = (string)es.Q[c].b;
					// Below the range the row is skipped, unless values are falling, in which case
					// every later row is lower too and the loop ends.
					if (r < k)
					{
						if (V != 1)
						{
							continue;
						}
						break;
					}
					else
					{
						// Above the range the loop ends when values are rising (V 0); otherwise
						// the row is skipped.
						if (r > n)
						{
							if (V != 0)
							{
								continue;
							}
							break;
						}
						int u = dv.j(r);
						F(g, r, (float)u, s, et, false, false);
					}
				}
			}
			A.fS();
		}

		/// <summary>
		/// Walks the rows by range and ordering as Draw does, but hands each label to N with both
		/// canvases, and it neither checks az nor applies the text format.
		/// </summary>
		public override void DrawBetween( Canvas g, Canvas h, RectangleF i )
		{
			DoubleRange k = this.dv.GetRange();
			double n = k.eG();
			double o = k.eh();
			if (n > o)
			{
				double p = n;
				n = o;
				o = p;
			}
			A.j();
			m = Math.Min(m, A.Vp());
			for (int q = 0; q < m; q++)
			{
				if (!IsHidden(q))
				{
					A.Z(q, es);
					double r = es.Q[ed].I;
					string s = (string)es.Q[c].b;
					if (r < n)
					{
						if (V != 1)
						{
							continue;
						}
						break;
					}
					else
					{
						if (r > o)
						{
							if (V != 0)
							{
								continue;
							}
							break;
						}
						int u = dv.j(r);
						N(g, h, r, u, s, et);
					}
				}
			}
			A.fS();
		}

		public override ScopeBase CreateView( ) {
			return new DataLabelView( this);
		}

		/// <summary>
		/// Picks the first F column and the first p column, and either stays -1 when absent; with
		/// no data, es is null and eb is 0.
		/// </summary>
		protected void ResolveColumns( ) {
			this.eb = 0;
			this.ed = -1;
			this.c = -1;
			this.es = null;
			if ( A != null ) {
				ColumnKind[] g = this.A.VL( );
				this.eb = g.Length;
				for ( int h = 0; h < this.eb; h++  ) {
					if ( g[ h] == ColumnKind.F && ed == -1 ) {
						this.ed = h;
					}
					else if ( g[ h] == ColumnKind.p && c == -1 ) {
						this.c = h;
					}
				}
				this.es = new DataTable( eb);
			}
		}

		/// <summary>
		/// The new array gets fQ before the old one gets fd, and m, E and dx return to their
		/// constructor values so scanning restarts from row 0.
		/// </summary>
		public void SetData( PlotDataArray g ) {
			if ( g != null ) {
				g.fQ( );
			}
			if ( this.A != null ) {
				this.A.fd( );
			}
			A = g;
			m = 0;
			E = -1;
			dx = -1;
			ResolveColumns( );
		}

		public PlotDataArray GetData( ) {
			return A;
		}

		public void SetPen( LinePen g ) {
			if ( this.ek != null ) {
				ek.Dispose( );
			}
			this.ek = g;
		}

		/// <summary>
		/// Keeps the width of the current pen, or 1 when no pen was set.
		/// </summary>
		public void SetPenColor( Color g ) {
			LinePen h = this.ek;
			this.ek = new LinePen( g, ( h != null )? h.Ih( ): 1f );
			if ( h != null ) {
				h.Dispose( );
			}
		}

		public LinePen GetPen( ) {
			return ek;
		}

		public void SetFont( GaltaVan.UI.FontDescr g ) {
			el = g;
			this.eu.setDefaultFont( g) ;
		}

		public GaltaVan.UI.FontDescr GetFont( ) {
			return el;
		}

		/// <summary>
		/// The shared default brush from RenderDefaults.mf is not disposed; any other old brush is.
		/// </summary>
		public void SetTextColor( Color g ) {
			if ( this.R != null && this.R != RenderDefaults.mf( ) ) {
				R.Dispose( );
			}
			R = new ColorBrush( g);
		}

		/// <summary>
		/// Transparent when the text brush is not a ColorBrush.
		/// </summary>
		public Color GetTextColor( ) {
			if ( this.R is ColorBrush ) {
				return (( ColorBrush) (R) ).F( );
			}
			return Color.Transparent;
		}

		public void SetSpacing( int g ) {
			W = g;
		}

		public int GetSpacing( ) {
			return W;
		}

		public void SetRotation( int g ) {
			ep = g;
			this.eu.setOrientation( g) ;
		}

		public int GetRotation( ) {
			return this.ep;
		}

		public void SetAutoFit( bool g ) {
			er = g;
		}

		public bool IsAutoFit( ) {
			return this.er;
		}

        public System.Drawing.StringAlignment HorizontalAlignment
        {
			get {
				return this.eo;
			}
			set {
				eo = value;
			}
		}

		public StringAlignment VerticalAlignment {
			get {
				return en;
			}
			set {
				en = value;
			}
		}

		/// <summary>
		/// Rotation starts at 900 for XAxis and 0 otherwise and is passed to eu with the font; the
		/// data array gets fQ and its columns are resolved only when it is non-null.
		/// </summary>
		public DataLabelSeries( Axis g, PlotOrientation h, PlotDataArray i ) {
			E = -1;
			dx = -1;
			a = new PointD( );
			x = new ArrayList( );
			ek = new LinePen( Color.Cyan, 1f );
			el = new FontDescr( SystemFonts.MessageBoxFont.Name, 12f );
			R = RenderDefaults.mf( );
			W = 8;
			eo = StringAlignment.Center;
			er = true;
			et = new TextFormat( );
			eu = new RichText( );
			J = g;
			dv = g.Ve( );
			A = i;
			X = h;
			if ( i != null ) {
				i.fQ( );
				this.ResolveColumns( );
			}
			ep = ((this.X ==  PlotOrientation.XAxis)? 900: 0);
			this.eu.setDefaultFont( this.el) ;
			this.eu.setOrientation( this.ep) ;
		}

		/// <summary>
		/// Used by DataLabelView.CreateSeries; leaves the axis, bound curve, data and orientation
		/// unset.
		/// </summary>
		internal DataLabelSeries( PlotSurface g, DataLabelView h ) {
			E = -1;
			dx = -1;
			a = new PointD( );
			x = new ArrayList( );
			ek = new LinePen( Color.Cyan, 1f );
			el = new FontDescr( SystemFonts.MessageBoxFont.Name, 12f );
			R = RenderDefaults.mf( );
			W = 8;
			eo = StringAlignment.Center;
			er = true;
			et = new TextFormat( );
			eu = new RichText( );
		}

		/// <summary>
		/// The data array gets fd even when g is false; the bound curve, pen and font are released
		/// only when g is true.
		/// </summary>
		protected override void Dispose( bool g ) {
			if ( this.A != null ) {
				this.A.fd( );
				this.A = null;
			}
			if ( g ) {
				if ( this.dv != null ) {
					this.dv.KK( );
				}
				this.dv = null;
				if ( this.ek != null ) {
					ek.Dispose( );
				}
				if ( this.el != null ) {
					el.Dispose( );
				}
			}
			base.Dispose( g );
		}
	}
}
