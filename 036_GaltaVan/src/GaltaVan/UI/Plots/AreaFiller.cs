/*
 * Rasterizes plotted curves into 1-bit masks of the area between each curve and the bottom of the
 * plot area, then paints the areas above and below with a positive and a negative solid brush.
 * init must come first: it clips the x range, sizes and clears three monochrome work bitmaps, and
 * holds their device contexts. Each addCurve or addLine call then draws one vertical line per
 * screen column and folds batches of lines into the low and high bitmaps, which together act as a
 * two-bit counter per pixel. Draw or DrawDiff then builds the masks once from that counter,
 * releases the contexts and blits the masks with the brushes.
 */
namespace GaltaVan.UI.Plots
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Drawing.Imaging;

	using GaltaVan.WinInterop;
	using Gdi = GaltaVan.WinInterop.Gdi.UnsafeNativeMethods;
	using StockObject = GaltaVan.WinInterop.Gdi.StockObject;
	using PatBltFlags = GaltaVan.WinInterop.Gdi.PatBltFlags;
	using TernaryRasterOperations = GaltaVan.WinInterop.Gdi.TernaryRasterOperations;
	using GaltaVan.Util;
	using GaltaVan.Util.StdMath.Function;
	using GaltaVan.Drawing;

	/// <summary>
	/// Owns three GDI bitmaps and, from init until the masks are built, their device contexts;
	/// Dispose releases both.
	/// </summary>
	public sealed class AreaFiller : IDisposable
	{

		/// <summary>
		/// Every entry is set to 2 in the constructor, so each polyline handed to polyPolyLine is a
		/// single two-point line.
		/// </summary>
		int[] nPts = new int[MAXLINES];
		/// <summary>
		/// Line k of the current batch uses indices 2k (the curve point) and 2k+1 (the same column
		/// at the bitmap bottom).
		/// </summary>
		int[] xPts = new int[MAXPOINTS];
		int[] yPts = new int[MAXPOINTS];

		const Boolean debugBlend = true;

		ScalarAxisScaler xAxisScaler;
		ScalarAxisScaler yAxisScaler;
		double xMin, xMax;
		double yMin, yMax;
		/// <summary>
		/// Starting at -1 makes the size test in init fail on the first call, so the bitmaps are
		/// always allocated then.
		/// </summary>
		int width = -1;
		int height = -1;
		GdiBitmap highBitmap;
		IntPtr hHighDC = IntPtr.Zero;
		GdiBitmap lowBitmap;
		IntPtr hLowDC = IntPtr.Zero;
		GdiBitmap tmpBitmap;
		IntPtr hTmpDC = IntPtr.Zero;

		GdiBitmap positiveMask;
		GdiBitmap negativeMask;
		Bounds minMaxCurveY = new Bounds();
		/// <summary>
		/// Net number of positive minus negative lines drawn in each bitmap column since init,
		/// indexed by column relative to leftOrg.
		/// </summary>
		int[] vLineCount;

		/// <summary>
		/// Plot-area origin in device dots; every stored point is relative to it, so bitmap column
		/// 0 is the plot area's left edge.
		/// </summary>
		int leftOrg, topOrg;

		public AreaFiller()
		{
			for( int i = 0; i < MAXLINES; i++ )
				nPts[i] = 2;
		}
		double dotsPerLogicalUnit = 1;
		public double DotsPerLogicalUnit
		{
			get
			{
				return this.dotsPerLogicalUnit;
			}
			set
			{
				// init sizes the bitmaps from this scale, so a change after init makes them stale
				// until the next init, which is what CanUseSegmentBuffer reports.
				if( dotsPerLogicalUnit != value )
					canUseSegmentBuffer = false;
				this.dotsPerLogicalUnit = value;
			}
		}

		int destDotsPerDots = 1;
		public int DestinationDotsPerDot
		{
			get
			{
				return destDotsPerDots;
			}
			set
			{
				if( destDotsPerDots != value )
					canUseSegmentBuffer = false;
				destDotsPerDots = value;
			}
		}

		bool canUseSegmentBuffer = false;
		public bool CanUseSegmentBuffer
		{
			get
			{
				return this.canUseSegmentBuffer;
			}
		}

		// will only work correctly if x2 != x1 (not a vertical line)
		static double calculateIntersectionY( double x1, double y1, double x2, double y2, double x )
		{
			// For example (0,0) to (4,8) at x = 1 gives m = 2 and y = 2.
			double m = (y2 - y1)/(x2 - x1);
			return y1 + m*(x-x1);
		}

		/// <summary>
		/// lastNeg is the sign of the pending batch and nLines its line count; both carry over
		/// between addLine calls until the batch is flushed.
		/// </summary>
		bool lastNeg = false;
		int nLines = 0;
		int minLineX, maxLineX, minLineY;

		private void appendLines( bool negative )
		{
			if( nLines == 0 )
				return;

			// The batch region spans the columns it touched and runs from its highest point down
			// to the bitmap bottom, because every line ends at height.
			int a = maxLineX-minLineX+1;
			int b = height-minLineY+1;

			// tmp is cleared only inside the batch region, then the batch's lines are drawn in the
			// white pen selected by init.
			Gdi.PatBlt( hTmpDC, minLineX, minLineY, a, b, PatBltFlags.Blackness );
			GdiHelper.polyPolyLine( hTmpDC, xPts, yPts, nPts, nLines );

			if( !negative )
			{
				// Uses the same three steps as the negative branch, differing only in the raster
				// operation of the middle step, which decides which pixels of tmp are carried into
				// high.
				Gdi.BitBlt( hLowDC, minLineX, minLineY, a, b, hTmpDC, minLineX, minLineY, TernaryRasterOperations.SourceInvert );
				Gdi.BitBlt( hTmpDC, minLineX, minLineY, a, b, hLowDC, minLineX, minLineY, (TernaryRasterOperations)0x220326 );
				Gdi.BitBlt( hHighDC, minLineX, minLineY, a, b, hTmpDC, minLineX, minLineY, TernaryRasterOperations.SourceInvert );
				int ii = 0;

				// We have to update the patterns counter for the vlines
				for( int i = 0; i < nLines; i++ )
				{
					// Counts one line for the column of each batch line, read from the first point
					// of its pair.
					vLineCount[xPts[ii]]++;
					ii = ii + 2;
				}
			}
			else
			{
				// XOR flips low; ANDing tmp with the flipped low keeps pixels whose low was 0
				// before, and XORing those into high borrows from it, so each covered pixel's
				// two-bit count drops by one (0 becomes 3).
				Gdi.BitBlt( hLowDC, minLineX, minLineY, a, b, hTmpDC, minLineX, minLineY, TernaryRasterOperations.SourceInvert );
				Gdi.BitBlt( hTmpDC, minLineX, minLineY, a, b, hLowDC, minLineX, minLineY, TernaryRasterOperations.SourceAnd );
				Gdi.BitBlt( hHighDC, minLineX, minLineY, a, b, hTmpDC, minLineX, minLineY, TernaryRasterOperations.SourceInvert );
				int ii = 0;
				// We have to update the patttern counter for the vlines
				for( int i = 0; i < nLines; i++ )
				{
					// Skips columns outside the counter array.
					if( xPts[ii] < vLineCount.Length )
						vLineCount[xPts[ii]]--;
					ii = ii + 2;
				}
			}

		}

		/// <summary>
		/// Bounding box of every line since init (minY is the topmost point), which Draw and
		/// DrawDiff use to limit their blits.
		/// </summary>
		int minX, maxX, minY;

		bool hasMinMax = false;
		void addLine( double x1, double y1, double x2, double y2 )
		{
			// addLine: The algorithm iterates through the screen columns 
			// (in increasing x order).  For each such
			// column it determines if the line defined by (x1,y1), (x2,y2)
			// does cross that column in the valid y-range.
			// If so a polygon is defined (and cached). 
			bool neg = false;
			// Segments are always walked left to right; one that runs right to left is swapped and
			// counted as negative.
			if( x1 > x2 )
			{
				double t;
				t = x1;
				x1 = x2;
				x2 = t;
				t = y1;
				y1 = y2;
				y2 = t;
				neg = true;
			}
			// First column is the one holding the segment start, clipped to xMin and to the plot
			// area's left edge.
			int x = (int)Math.Floor( xAxisScaler.PlotToScreenDouble( Math.Max( x1, xMin ) ) * DotsPerLogicalUnit );
			if( x < leftOrg )
				x = leftOrg;
			// xs is the plot x of the current column's centre, so a column is sampled at x + 0.5.
			double xs = xAxisScaler.ScreenToPlot( ( x + 0.5f ) / DotsPerLogicalUnit );
			while( x2 > xs && xs < xMax )
			{
				// Columns whose centre lies left of the segment start are passed over without
				// adding a line.
				if( xs >= x1 )
				{
					double ys;
					ys = calculateIntersectionY( x1, y1, x2, y2, xs );
					minMaxCurveY.include( ys ); // register max and min value of ys
					// The bounds above take the raw y; only the drawn point is clamped into the y
					// axis range.
					if( ys > yMax )
						ys = yMax;
					else if( ys < yMin )
						ys = yMin;

					int yy = (int)Math.Floor( yAxisScaler.PlotToScreenDouble( ys ) * dotsPerLogicalUnit );
					// A sign change or a full batch flushes the pending lines with their own sign
					// before this line starts a new batch.
					if( neg != lastNeg || nLines >= MAXLINES )
					{
						appendLines( lastNeg );
						lastNeg = neg;
						nLines = 0;
					}

					int lx = x - leftOrg;
					int ly = yy - topOrg;

					if( nLines == 0 )
					{
						nLines = 1;
						minLineX = lx;
						maxLineX = lx;
						minLineY = ly;
					}
					else
					{
						nLines++;
						minLineX = Math.Min( minLineX, lx );
						maxLineX = Math.Max( maxLineX, lx );
						minLineY = Math.Min( minLineY, ly );
					}
					if( !hasMinMax )
					{
						minX = lx;
						maxX = lx;
						minY = ly;
						hasMinMax = true;
					}
					else
					{
						minX = Math.Min( minX, lx );
						maxX = Math.Max( maxX, lx );
						minY = Math.Min( minY, ly );
					}
					// For example the third line in a batch (nLines = 3) takes slots 4 and 5.
					int n = ( nLines - 1 ) * 2;
					xPts[n] = lx; yPts[n] = ly;
					xPts[n+1] = lx; yPts[n+1] = height;
				}
				x = x + 1;
				xs = xAxisScaler.ScreenToPlot( ( x + 0.5f )/dotsPerLogicalUnit );
			}
		}

		public void addCurve( IDoubleVector xVec, IDoubleVector yVec, CurveType curveType )
		{
			// A curve with fewer than two points has no segment and changes nothing.
			int n = xVec.Count;
			if( n < 2 )
				return;
			// Earlier calls always flush their batch before returning, so resetting the count
			// drops no lines.
			nLines = 0;
			// Positive curves are walked first to last and negative ones last to first; combined
			// with the swap in addLine, a segment's sign depends on its x direction and on this
			// walk order.
			if( curveType == CurveType.Positive )
			{
				double xc = xVec[0];
				double yc = yVec[0];
				for( int i = 1; i < n; i++ )
				{
					double xn = xVec[i];
					double yn = yVec[i];
					addLine( xc, yc, xn, yn );
					xc = xn;
					yc = yn;
				}
			}
			else
			{
				double xc = xVec[n-1];
				double yc = yVec[n-1];
				int i = n-1;
				while( (i = i - 1 ) >= 0)
				{
					double xn = xVec[i];
					double yn = yVec[i];
					addLine( xc, yc, xn, yn );
					xc = xn;
					yc = yn;
				}
			}
			if( nLines > 0 )
				appendLines( lastNeg );
		}

		public void addCurve( PlotDataArray array, CurveType curveType )
		{
			array.Lock();
			try
			{
				int nd = array.getNumData();
				if( nd < 2 )
					return ;
				nLines = 0;
				PlotDataType[] types = array.getDataTypes();
				int xnum, ynum;
				xnum = -1; ynum = -1;
				// Uses the first X column and the first Y column; with either missing the call
				// adds nothing.
				for( int i=0; i<types.Length; i++ )
				{
					if( types[i] == PlotDataType.X )
					{
						xnum = i;
						if( ynum >= 0 )
							break;
					}
					else if( types[i] == PlotDataType.Y )
					{
						ynum = i;
						if( xnum >= 0 )
							break;
					}
				}
				if( xnum < 0 || ynum < 0 )
					return ;
				PlotData data = new PlotData( types.Length );
				if( curveType == CurveType.Positive )
				{
					array.getDataAt( 0, data );
					double xc = data.entries[xnum].val;
					double yc = data.entries[ynum].val;
					for( int i=1; i<nd; i++ )
					{
						// A segment is added only when the point at its end reads successfully;
						// the first point's result is not checked.
						bool res = array.getDataAt( i, data );
						double xn = data.entries[xnum].val;
						double yn = data.entries[ynum].val;
						if( res )
							addLine( xc, yc, xn, yn );
						xc = xn;
						yc = yn;
					}
				}
				else
				{
					bool res = array.getDataAt( nd-1, data );
					double xc = data.entries[xnum].val;
					double yc = data.entries[ynum].val;
					int i = nd-1;
					// Here the segment is added only when the point it starts from (the later
					// index) read successfully.
					bool resc = res;
					while( (i = i - 1 ) >= 0 )
					{
						res = array.getDataAt( i, data );
						double xn = data.entries[xnum].val;
						double yn = data.entries[ynum].val;
						if( resc )
							addLine( xc, yc, xn, yn );
						xc = xn;
						yc = yn;
						resc = res;
					}
				}
				if( nLines > 0 )
					appendLines( lastNeg );
			}
			finally
			{
				array.Unlock();
			}
		}

		public void addCurve( SimpleFunction function, CurveType curveType )
		{

			Range plotRange = xAxisScaler.GetRange();
			bool negative = curveType == CurveType.Negative;

			// Columns run from the clipped start of the x range to its clipped end, sampling the
			// function at each column centre.
			int startX = (int)Math.Floor( xAxisScaler.PlotToScreenDouble( Math.Max( xMin, plotRange.From ) ) * DotsPerLogicalUnit );
			if( startX < leftOrg )
				startX = leftOrg;
			int endX = (int)( xAxisScaler.PlotToScreenDouble( Math.Min( xMax, plotRange.To ) ) * DotsPerLogicalUnit );

			nLines = 0;
			function.Lock();
			try
			{
				for( int xx = startX; xx <= endX; xx++ )
				{
					double xs = xAxisScaler.ScreenToPlot( ( xx + 0.5f ) / dotsPerLogicalUnit );
					double ys = function.evaluate( xs );
					// A NaN value leaves that column without a line, so the fill has a gap there.
					if( !double.IsNaN( ys ) )
					{
						// All lines of a function share the requested sign, so batches flush only
						// when full.
						if( nLines >= MAXLINES )
						{
							appendLines( negative );
							nLines = 0;
						}
						minMaxCurveY.include( ys );
						if( ys > yMax )
						{
							ys = yMax;
						}
						else if( ys < yMin )
						{
							ys = yMin;
						}
						int yy = (int)Math.Floor( yAxisScaler.PlotToScreenDouble( ys ) * dotsPerLogicalUnit );
						int lx = xx - leftOrg;
						int ly = yy - topOrg;
						if( nLines == 0 )
						{
							nLines = 1;
							minLineX = lx;
							maxLineX = lx;
							minLineY = ly;
						}
						else
						{
							nLines++;
							minLineX = Math.Min( minLineX, lx );
							maxLineX = Math.Max( maxLineX, lx );
							minLineY = Math.Min( minLineY, ly );
						}
						if( !hasMinMax )
						{
							minX = lx;
							maxX = lx;
							minY = ly;
							hasMinMax = true;
						}
						else
						{
							minX = Math.Min( minX, lx );
							maxX = Math.Max( maxX, lx );
							minY = Math.Min( minY, ly );
						}
						int n = ( nLines - 1 ) * 2;
						xPts[n] = lx; yPts[n] = ly;
						xPts[n+1] = lx; yPts[n+1] = height;
					}
				}
				if( nLines > 0 )
					appendLines( negative );
			}
			finally
			{
				function.Unlock();
			}
		}

		public void addLine( double x1, double y1, double x2, double y2, CurveType curveType )
		{
			// Flushes its own batch, so a single segment is folded into the bitmaps before
			// returning.
			nLines = 0;
			if( curveType == CurveType.Positive )
				addLine( x1, y1, x2, y2 );
			else
				addLine( x2, y2, x1, y1 );

			if( nLines > 0 )
				appendLines( lastNeg );
		}

		/// <summary>
		/// Each handle is cleared after release, so a second call does nothing.
		/// </summary>
		void ReleaseDCs()
		{
			if( highBitmap != null && hHighDC != IntPtr.Zero )
			{
				highBitmap.ReleaseHdc( hHighDC );
				hHighDC = IntPtr.Zero;
			}
			if( lowBitmap != null && hLowDC != IntPtr.Zero )
			{
				lowBitmap.ReleaseHdc( hLowDC );
				hLowDC = IntPtr.Zero;
			}
			if( tmpBitmap != null && hTmpDC != IntPtr.Zero )
			{
				tmpBitmap.ReleaseHdc( hTmpDC );
				hTmpDC = IntPtr.Zero;
			}
		}

		void DisposeBitmaps()
		{
			ReleaseDCs();

			if( highBitmap != null )
				highBitmap.Dispose();
			if( lowBitmap != null )
				lowBitmap.Dispose();
			if( tmpBitmap != null )
				tmpBitmap.Dispose();

			// The masks point at these same bitmaps, so they are dropped too.
			highBitmap = null;
			lowBitmap = null;
			tmpBitmap = null;
			positiveMask = null;
			negativeMask = null;
		}

		/// <summary>
		/// Both properties return the bounds filled from unclamped curve values, which may extend
		/// past the y axis range.
		/// </summary>
		internal Bounds MinMaxVisibleY
		{
			get
			{
				return this.minMaxCurveY;
			}
		}

		internal Bounds MinMaxTotalY
		{
			get
			{
				return this.minMaxCurveY;
			}
		}

		public void init( ScalarAxisScaler xAxisScaler, ScalarAxisScaler yAxisScaler, double xMin, double xMax )
		{
			this.xAxisScaler = xAxisScaler;
			this.yAxisScaler = yAxisScaler;

			Range range = xAxisScaler.GetRange();
			// The x range is clipped to the axis range, and the y axis range becomes the clamp
			// limits used by addLine.
			this.xMin = Math.Max( xMin, range.From ); ;
			this.xMax = Math.Min( xMax, range.To );

			range = yAxisScaler.GetRange();
			yMin = range.From;
			yMax = range.To;

			hasMinMax = false;
			minMaxCurveY.Invalidate();

			RectangleF destRect = xAxisScaler.Axis.PlotPartArea;
			leftOrg = (int)Math.Floor( destRect.Left * dotsPerLogicalUnit );
			topOrg = (int)Math.Floor( destRect.Top * dotsPerLogicalUnit );

			ReleaseDCs();

			// create the work bitmaps
			int tmpWidth = (int)( destRect.Width * dotsPerLogicalUnit + 1 );
			int tmpHeight = (int)( destRect.Height * dotsPerLogicalUnit + 1 );
			// For example 100 gives (99 | 31) + 1 = 128, and 128 stays 128.
			tmpWidth = ( tmpWidth - 1 | 31 ) + 1; // ensure that tmpWidth is a multiple of 32, due to constraints in the bitmap format.
			// Bitmaps of the same size are kept and only cleared below.
			if( tmpWidth != width || tmpHeight != height )
			{
				DisposeBitmaps();
				width = tmpWidth;
				height = tmpHeight;
				highBitmap = new GdiBitmap( width, height, 1, 1, null );
				lowBitmap = new GdiBitmap( width, height, 1, 1, null );
				tmpBitmap = new GdiBitmap( width, height, 1, 1, null );
				vLineCount = new int[width];
			}
			// These contexts stay selected until createMasks releases them.
			hHighDC = highBitmap.GetHdc();
			hLowDC = lowBitmap.GetHdc();
			hTmpDC = tmpBitmap.GetHdc();
			// create the pens to be used
			IntPtr whitePen = Gdi.GetStockObject( StockObject.WhitePen );

			Gdi.SelectObject( hHighDC, whitePen );
			Gdi.SelectObject( hLowDC, whitePen );
			Gdi.SelectObject( hTmpDC, whitePen );

			// All pixels start at zero in both bitmaps, which is a count of 0.
			Gdi.PatBlt( hLowDC, 0, 0, width, height, PatBltFlags.Blackness );
			Gdi.PatBlt( hHighDC, 0, 0, width, height, PatBltFlags.Blackness );

			for( int x = 0; x < width; x++ ) // clear the hline counting array
				vLineCount[x] = 0;

			positiveMask = null;
			negativeMask = null;

			this.canUseSegmentBuffer = true;
		}

		/// <summary>
		/// Turns the two-bit counter into masks in place, reusing tmp as the positive mask and low
		/// as the negative one.
		/// </summary>
		private void createMasks()
		{
			positiveMask = tmpBitmap;
			IntPtr hPosDC = hTmpDC;
			// Positive mask = NOT low OR high, which is 0 only where the count is 1; counts 0, 2
			// and 3 give 1.
			Gdi.BitBlt( hPosDC, 0, 0, width, height, hLowDC, 0, 0, TernaryRasterOperations.NotSourceCopy );
			Gdi.BitBlt( hPosDC, 0, 0, width, height, hHighDC, 0, 0, TernaryRasterOperations.SourcePaint );

			negativeMask = lowBitmap;
			IntPtr hNegDC = hLowDC;
			// Negative mask = NOT (low AND high), which is 0 only where the count is 3, that is
			// minus one.
			Gdi.BitBlt( hNegDC, 0, 0, width, height, hHighDC, 0, 0, TernaryRasterOperations.SourceAnd );
			Gdi.PatBlt( hNegDC, 0, 0, width, height, (PatBltFlags)0x550009 ); // DSTINVERT

			// The two lines above are the REAL positive and negative mask

			// Now copy the hline array into the masks
			IntPtr hobjPos = Gdi.GetStockObject( StockObject.WhitePen );

			Gdi.SelectObject( hPosDC, hobjPos );
			Gdi.SelectObject( hNegDC, hobjPos );

			int p = 0;
			// Each column with a nonzero net line count gets a full-height line set to 1 in both
			// masks, so it stays unpainted; lines are flushed in groups of MAXLINES.
			for( int x = 0; x < width; x++ )
			{
				if( vLineCount[x] != 0 )
				{
					if( p >= MAXPOINTS )
					{
						GdiHelper.polyPolyLine( hPosDC, xPts, yPts, nPts, p/2 );
						GdiHelper.polyPolyLine( hNegDC, xPts, yPts, nPts, p/2 );
						p = 0;
					}
					xPts[p] = x;
					yPts[p++] = 0;
					xPts[p] = x;
					yPts[p++] = height;
				}
			}
			if( p > 0 )
			{
				GdiHelper.polyPolyLine( hPosDC, xPts, yPts, nPts, p/2 );
				GdiHelper.polyPolyLine( hNegDC, xPts, yPts, nPts, p/2 );
			}

			// After the swap, highBitmap names the positive mask and tmpBitmap the old high
			// bitmap, which DrawDiff can reuse as scratch.
			ReleaseDCs();

			GdiBitmap ttmp = tmpBitmap;
			tmpBitmap = highBitmap;
			highBitmap = ttmp;
		}

		private Color GetEffectiveColor( Color color, Color backColor )
		{
			// Mixes color over backColor by its alpha, e.g. R 255 at A 128 over R 0 gives (0*127 +
			// 255*128)/255 = 128.
			int a1 = color.A;
			int a2 = 255 - color.A;
			int r = ( ( backColor.R * a2 ) + ( color.R * a1 ) )/255;
			int g = ( ( backColor.G * a2 ) + ( color.G * a1 ) )/255;
			int b = ( ( backColor.B * a2 ) + ( color.B * a1 ) )/255;
			return Color.FromArgb( r, g, b );
		}

		private Color CalculateBrushColor( Color color, Color backColor, bool xor )
		{
			Color brushColor = GetEffectiveColor( color, backColor );

			if( xor )
			{
				// XORs the background into the blended color and forces the alpha to 255.
				int effBrushValue = backColor.ToArgb() ^ brushColor.ToArgb();
				return Color.FromArgb( effBrushValue | unchecked((int)0xFF000000) );
			}
			else
			{
				return brushColor;
			}
		}

		Point[] tmpPoints_1 = new Point[1];
		Point[] tmpPoints = new Point[2];

		/// <summary>
		/// Transforms the origin to get the translation, then maps it back through the inverse
		/// linear part, e.g. scale 2 with translation (10,0) gives (5,0), which becomes 10 dots at
		/// one dot per unit.
		/// </summary>
		private Point GetDestinationCoordOffset( HybridGraphics g )
		{
			Matrix m = g.Transform;
			tmpPoints_1[0] = new Point( 0, 0 );
			m.TransformPoints( tmpPoints_1 );

			m.Invert();
			m.TransformVectors( tmpPoints_1 );

			int xOffset = DoubleUtilities.Round( tmpPoints_1[0].X * this.dotsPerLogicalUnit * this.destDotsPerDots );
			int yOffset = DoubleUtilities.Round( tmpPoints_1[0].Y * this.dotsPerLogicalUnit * this.destDotsPerDots );
			return new Point( xOffset, yOffset );
		}

		public void Draw( HybridGraphics g, HybridBrush positiveBrush, HybridBrush negativeBrush, Color backColor, bool xor )
		{
			if( !( positiveBrush is HybridSolidBrush ) )
				throw new ArgumentException( "The positiveBrush must be a SolidBrush", "positiveBrush" );
			if( !( negativeBrush is HybridSolidBrush ) )
				throw new ArgumentException( "The negativeBrush must be a SolidBrush", "negativeBrush" );

			// The masks are built on the first draw after init; later draws reuse them.
			if( positiveMask == null )
				createMasks();

			// Blit region covers the union bounding box from its topmost point to the bitmap
			// bottom.
			int xx = minX;
			int yy = minY;
			int aa = maxX - minX + 1;
			int bb = height - minY;

			RectangleF plotPartArea = xAxisScaler.Axis.PlotPartArea;
			int ix = (int)Math.Floor( plotPartArea.Left * DotsPerLogicalUnit );
			int iy = (int)Math.Floor( xAxisScaler.Axis.PlotPartArea.Top * DotsPerLogicalUnit );

			TernaryRasterOperations tRop = xor ? (TernaryRasterOperations)0x9A0709 : (TernaryRasterOperations)0xB8074A;

			// Check for the simple case where no xor blending is used, but instead simple alpha blending

			bool simpleBlending = !xor && positiveBrush is HybridSolidBrush && negativeBrush is HybridSolidBrush;
			if( simpleBlending )
			{
				Color c = ( (HybridSolidBrush)positiveBrush ).Color;
				if( c.A == 255 && ( (HybridSolidBrush)negativeBrush ).Color.A == 255 )
				{
					simpleBlending = false;
				}
			}


			if( simpleBlending )
			{
				IntPtr posMaskBits = positiveMask.LockBits();
				// Need to use a GDI Bitmap here, because DrawImage don't support Nearestneighbour interpolation on Bitmaps with locked bits
				using( System.Drawing.Bitmap posMaskBitmap = new Bitmap( width, height, width / 8, PixelFormat.Format1bppIndexed, posMaskBits ) )
				{
					ColorPalette palette = posMaskBitmap.Palette;
					Color posColor = ( (HybridSolidBrush)positiveBrush ).Color;
					// Mask bits of 0 take the brush color and bits of 1 are transparent, so only
					// the area pixels are painted.
					palette.Entries[0] = posColor;
					palette.Entries[1] = Color.FromArgb( 0, 0, 0, 0 );
					posMaskBitmap.Palette = palette;

					// Calculate a source rectangle with dotsPerPixelRation units.
					RectangleF destRect = new RectangleF( (float)( (ix+xx)/DotsPerLogicalUnit ), (float)( (iy+yy)/DotsPerLogicalUnit ), (float)( aa/DotsPerLogicalUnit ), (float)( bb/DotsPerLogicalUnit ) );
					// The source starts at height-yy with a negative height, so the rows are read
					// in reverse order.
					RectangleF srcRect = new RectangleF( (float)xx, (float)(height-yy), (float)aa, -(float)bb );
					g.Graphics.DrawImage( posMaskBitmap, destRect, srcRect, GraphicsUnit.Pixel );
				}
				positiveMask.UnlockBits( posMaskBits );
			}
			else
			{
				// Get the destination coordinate offset due to notion offset transformation
				Point coordOffset = GetDestinationCoordOffset( g );

				IntPtr destDC = g.GetHdc();
				// For a monochrome source GDI maps 0 bits to the text color and 1 bits to the
				// background color, so these settings fix how mask bits enter the raster
				// operation.
				Gdi.SetTextColor( destDC, Gdi.RGB( Color.Black ) );
				Gdi.SetBkColor( destDC, Gdi.RGB( Color.White ) );
				IntPtr posMaskDC = positiveMask.GetHdc();
				IntPtr selBrush = Gdi.CreateSolidBrush( Gdi.RGB( CalculateBrushColor( ( (HybridSolidBrush)positiveBrush ).Color, backColor, xor ) ) );
				IntPtr oldBrush = Gdi.SelectObject( destDC, selBrush );

				// Destination coordinates are scaled by destDotsPerDots and shifted by the
				// transform offset, while the source stays in mask pixels.
				Gdi.StretchBlt( destDC, (ix+xx) * destDotsPerDots + coordOffset.X, (iy+yy) * destDotsPerDots + coordOffset.Y, aa * destDotsPerDots, bb * destDotsPerDots, posMaskDC, xx, yy, aa, bb, tRop );
				// Restore old brush - pen combination
				Gdi.SelectObject( destDC, oldBrush );
				Gdi.DeleteObject( selBrush );

				positiveMask.ReleaseHdc( posMaskDC );
				g.ReleaseHdc( destDC );
			}
			// The negative mask is drawn in the same way with the negative brush.
			if( simpleBlending )
			{
				IntPtr negMaskBits = negativeMask.LockBits();
				// Need to use a GDI Bitmap here, because DrawImage don't support Nearestneighbour interpolation on Bitmaps with locked bits
				using( System.Drawing.Bitmap negMaskBitmap = new Bitmap( width, height, width / 8, PixelFormat.Format1bppIndexed, negMaskBits ) )
				{
					ColorPalette palette = negMaskBitmap.Palette;
					Color negColor = ( (HybridSolidBrush)negativeBrush ).Color;
					palette.Entries[0] = negColor;
					palette.Entries[1] = Color.FromArgb( 0, 0, 0, 0 );
					negMaskBitmap.Palette = palette;

					// Calculate a source rectangle with dotsPerPixelRation units.
					RectangleF destRect = new RectangleF( (float)( (ix+xx)/DotsPerLogicalUnit ), (float)( (iy+yy)/DotsPerLogicalUnit ), (float)( aa/DotsPerLogicalUnit ), (float)( bb/DotsPerLogicalUnit ) );
					RectangleF srcRect = new RectangleF( (float)xx, (float)(height-yy), (float)aa, -(float)bb );
					g.Graphics.DrawImage( negMaskBitmap, destRect, srcRect, GraphicsUnit.Pixel );
				}
				negativeMask.UnlockBits( negMaskBits );
			}
			else
			{
				Point coordOffset = GetDestinationCoordOffset( g );
				IntPtr destDC = g.GetHdc();

				IntPtr selBrush = Gdi.CreateSolidBrush( Gdi.RGB( CalculateBrushColor( ( (HybridSolidBrush)negativeBrush ).Color, backColor, xor ) ) );
				IntPtr oldBrush = Gdi.SelectObject( destDC, selBrush );
				IntPtr negMaskDC = negativeMask.GetHdc();
				Gdi.StretchBlt( destDC, (ix+xx) * destDotsPerDots + coordOffset.X, (iy+yy) * destDotsPerDots + coordOffset.Y, aa * destDotsPerDots, bb * destDotsPerDots, negMaskDC, xx, yy, aa, bb, tRop );
				Gdi.SelectObject( destDC, oldBrush );
				negativeMask.ReleaseHdc( negMaskDC );
				Gdi.DeleteObject( selBrush );
				g.ReleaseHdc( destDC );
			}
		}

		public void DrawDiff( HybridGraphics g, AreaFiller otherFiller, HybridBrush positiveBrush, HybridBrush negativeBrush, Color backColor, bool xor )
		{
			if( !( positiveBrush is HybridSolidBrush ) )
				throw new ArgumentException( "The positiveBrush must be a SolidBrush", "positiveBrush" );
			if( !( negativeBrush is HybridSolidBrush ) )
				throw new ArgumentException( "The negativeBrush must be a SolidBrush", "negativeBrush" );

			// Both fillers' masks are read at the same coordinates, so they need the same bitmap
			// size.
			if( positiveMask == null )
				createMasks();
			if( otherFiller.positiveMask == null )
				otherFiller.createMasks();

			IntPtr selPosBrush = Gdi.CreateSolidBrush( Gdi.RGB( CalculateBrushColor( ( (HybridSolidBrush)positiveBrush ).Color, backColor, xor ) ) );
			IntPtr selNegBrush = Gdi.CreateSolidBrush( Gdi.RGB( CalculateBrushColor( ( (HybridSolidBrush)negativeBrush ).Color, backColor, xor ) ) );
			// Blits cover the union of both fillers' bounding boxes.
			int minX = Math.Min( this.minX, otherFiller.minX );
			int minY = Math.Min( this.minY, otherFiller.minY );
			// These locals hold the region's width and height, not maximum coordinates.
			int maxX = Math.Max( this.maxX, otherFiller.maxX ) - minX + 1;
			int maxY = height - minY;

			// With one destination dot per mask dot a plain BitBlt copies 1:1; otherwise
			// StretchBlt scales.
			bool nearestNeighbour = DestinationDotsPerDot != 1;

			IntPtr destDC = g.GetHdc();
			Gdi.SetTextColor( destDC, Gdi.RGB( Color.Black ) );
			Gdi.SetBkColor( destDC, Gdi.RGB( Color.White ) );

			IntPtr oldBrush = Gdi.SelectObject( destDC, selPosBrush );

			IntPtr tmpBitmapDC = tmpBitmap.GetHdc();
			IntPtr posMaskDC = positiveMask.GetHdc();
			IntPtr otherPosMaskDC = otherFiller.positiveMask.GetHdc();
			// First calculate the positive area
			Gdi.BitBlt( tmpBitmapDC, minX, minY, maxX, maxY, posMaskDC, minX, minY, TernaryRasterOperations.SourceCopy );
			Gdi.BitBlt( tmpBitmapDC, minX, minY, maxX, maxY, otherPosMaskDC, minX, minY, (TernaryRasterOperations)0x990066 ); // DSxn

			positiveMask.ReleaseHdc( posMaskDC );
			otherFiller.positiveMask.ReleaseHdc( otherPosMaskDC );

			Point coordOffset = GetDestinationCoordOffset( g );
			TernaryRasterOperations tRop = xor ? (TernaryRasterOperations)0x9A0709 : (TernaryRasterOperations)0xB8074A;
			if( nearestNeighbour )
			{
				Gdi.StretchBlt( destDC, (this.leftOrg+minX)*this.destDotsPerDots + coordOffset.X, (this.topOrg+minY)*this.destDotsPerDots + coordOffset.Y, maxX*this.destDotsPerDots, maxY*this.destDotsPerDots, tmpBitmapDC, minX, minY, maxX, maxY, tRop );
			}
			else
			{
				Gdi.BitBlt( destDC, this.leftOrg+minX + coordOffset.X, this.topOrg+minY + coordOffset.Y, maxX, maxY, tmpBitmapDC, minX, minY, tRop );
			}

			// The negative area goes through the same scratch sequence with the negative brush.
			Gdi.SelectObject( destDC, selNegBrush );

			IntPtr negMaskDC = negativeMask.GetHdc();
			IntPtr otherNegMaskDC = otherFiller.negativeMask.GetHdc();

			Gdi.BitBlt( tmpBitmapDC, minX, minY, maxX, maxY, negMaskDC, minX, minY, TernaryRasterOperations.SourceCopy );
			Gdi.BitBlt( tmpBitmapDC, minX, minY, maxX, maxY, otherNegMaskDC, minX, minY, (TernaryRasterOperations)0x990066 ); // DSxn

			negativeMask.ReleaseHdc( negMaskDC );
			otherFiller.negativeMask.ReleaseHdc( otherNegMaskDC );

			if( nearestNeighbour )
			{
				Gdi.StretchBlt( destDC, (this.leftOrg+minX)*this.destDotsPerDots + coordOffset.X, (this.topOrg+minY)*this.destDotsPerDots + coordOffset.Y, maxX*this.destDotsPerDots, maxY*this.destDotsPerDots, tmpBitmapDC, minX, minY, maxX, maxY, tRop );
			}
			else
			{
				Gdi.BitBlt( destDC, this.leftOrg+minX + coordOffset.X, this.topOrg+minY + coordOffset.Y, maxX, maxY, tmpBitmapDC, minX, minY, tRop );
			}

			tmpBitmap.ReleaseHdc( tmpBitmapDC );

			// Restore old brush - pen combination
			Gdi.SelectObject( destDC, oldBrush );
			g.ReleaseHdc( destDC );
			Gdi.DeleteObject( selNegBrush );
			Gdi.DeleteObject( selPosBrush );
		}

		public void Dispose()
		{
			// Releases any held contexts, then the bitmaps the masks share.
			DisposeBitmaps();
		}

		/// <summary>
		/// Batch size for lines drawn per polyPolyLine call; MAXPOINTS gives two points per line.
		/// </summary>
		const int MAXLINES = 50;
		const int MAXPOINTS = 2 * MAXLINES;
	}
}
