/*
 * Holds up to two curves in slots indexed by the integer value of CurveType. Each slot is defined
 * by one of three things: a data source, a function provider, or a fixed start/end range. It can
 * also have its own pair of axis maps, and falls back to a default pair when it has none. Each
 * public setter releases the slot's old maps, takes references on the new ones, clears the slot's
 * other two definitions and marks the item stale. IsCurrent then requires every slot to be defined
 * and the cached bounds and sizes to match the effective maps. Drawing goes through a
 * CurveRenderer, and the vertical render phase hands the renderer's range and envelope to each
 * slot's own Y map.
 */
using System;
using GaltaVan.Drawing;
using GaltaVan.Util.ValTypes;

namespace Plots
{
	public class CurveItem : PlotSeries
	{
		/// <summary>
		/// Each color setter disposes the current brush before replacing it, so callers should not
		/// keep references to these brushes.
		/// </summary>
		private SolidBrush fillBrush = new SolidBrush( System.Drawing.Color.Red);
		private SolidBrush lineBrush = new SolidBrush( System.Drawing.Color.Blue);
		/// <summary>
		/// These parallel arrays hold one entry per curve slot; the public setters leave at most
		/// one of plotData, curveFunctions and curveRanges non-null for a slot.
		/// </summary>
		private IDataSource[] plotData = new IDataSource[2];
		private IDataProvider[] curveFunctions = new IDataProvider[2];
		private CurveRange[] curveRanges = new CurveRange[2];
		private CurveRenderer renderer = new CurveRenderer();
		/// <summary>
		/// A null entry means the slot uses defaultScalerX/Y; a non-null entry holds a reference
		/// taken with AddReference that is released when the slot is reassigned or the item is
		/// disposed.
		/// </summary>
		private IAxisMap[] scalersX = new IAxisMap[2];
		private IAxisMap[] scalersY = new IAxisMap[2];
		private int[] indicesX = new int[] { -1, -1 };
		private int[] indicesY = new int[] { -1, -1 };
		/// <summary>
		/// Cached bounds that IsCurrent compares with the effective maps' GetBounds results.
		/// </summary>
		private ValueRange originX = default(ValueRange);
		private ValueRange originY = default(ValueRange);
		/// <summary>
		/// Fallback maps for slots without their own; SetCurveData and SetCurveFunction throw
		/// InvalidOperationException while either is null.
		/// </summary>
		private IAxisMap defaultScalerX;
		private IAxisMap defaultScalerY;
		private ValueRange origin;
		/// <summary>
		/// Cleared by each public curve setter; IsCurrent returns false while it is false.
		/// </summary>
		private bool isValid;
		private double plotWidth;
		private double plotHeight;

		public CurveItem( IAxis x, IAxis y)
		{
			// Builds a fresh map from each axis rather than sharing an existing one.
			defaultScalerX = x.CreateTransform();
			defaultScalerY = y.CreateTransform();
		}

		/// <summary>
		/// Shares the given maps; the references taken here are released in OnDisposing.
		/// </summary>
		public CurveItem( IAxisMap x, IAxisMap y)
		{
			defaultScalerX = x;
			defaultScalerY = y;

			x.AddReference();
			y.AddReference();
		}

		/// <summary>
		/// Leaves both default maps null, so only the setters that take explicit maps can be used.
		/// </summary>
		public CurveItem()
		{
		}

		protected override void OnDataChanged( EventArgs e)
		{
			// The base handler runs first, then every non-null data source is told whether the
			// item now has a plot, keeping source notifications in step with HasPlot.
			base.OnDataChanged (e);
			if( HasPlot)
			{
				for( int i = 0; i < plotData.Length; ++i)
				{
					if( plotData[i] != null)
					{
						plotData[i].OnAddedToPlot();
					}
				}
			}
			else
			{
				for( int i = 0; i < plotData.Length; ++i)
				{
					if( plotData[i] != null)
					{
						plotData[i].OnRemovedFromPlot();
					}
				}
			}
		}


		public void SetFillColor(System.Drawing.Color c)
		{
			if( fillBrush != null)
			{
				fillBrush.Dispose();
			}
			fillBrush = new SolidBrush(c);
		}

		public System.Drawing.Color FillColor
		{
			// The is-test is false only for a null brush, in which case Color.Empty is returned.
			get{ return fillBrush is SolidBrush ? fillBrush.Color : System.Drawing.Color.Empty; }
			set{ 
				if( fillBrush != null)
				{
					fillBrush.Dispose();
				}
				fillBrush = new SolidBrush(value);
			}
		}

		public void SetLineColor(System.Drawing.Color c)
		{
			if( lineBrush != null)
			{
				lineBrush.Dispose();
			}
			lineBrush = new SolidBrush(c);
		}

		public System.Drawing.Color LineColor
		{
			get { return lineBrush is SolidBrush ? lineBrush.Color : System.Drawing.Color.Empty; }
			set
			{
				if( lineBrush != null)
				{
					lineBrush.Dispose();
				}
				lineBrush = new SolidBrush(value);
			}
		}

		public bool CanSetColor( System.Drawing.Color c)
		{
			return false;
		}

		/// <summary>
		/// Resolves the X map shared by both slots, each slot using its own map or the default;
		/// when the two differ by object.Equals the result is null, e.g. slot 0 with its own map
		/// and slot 1 on the default yields null unless the two are equal.
		/// </summary>
		private IAxisMap DefScalerX
		{
			get
			{ 
				IAxisMap tsx = scalersX[0] != null ? scalersX[0] : defaultScalerX;
				IAxisMap tsy = scalersX[1] != null ? scalersX[1] : defaultScalerX;
			
				return object.Equals(tsx, tsy) ? tsx : null;
			}
		}
		private IAxisMap DefScalerY
		{
			get
			{ 
				IAxisMap tsx = scalersY[0] != null ? scalersY[0] : defaultScalerY;
				IAxisMap tsy = scalersY[1] != null ? scalersY[1] : defaultScalerY;

				return object.Equals(tsx, tsy) ? tsx : null;
			}
		}

		protected bool IsCurrent()
		{
			if( !isValid)
			{
				return false;
			}
			for( int i = 0; i < 2; ++i)
			{
				// A slot with no data source, function or range makes the item stale.
				if( plotData[i] == null && curveRanges[i] == null && curveFunctions[i] == null)
				{
					return false;
				}
			}

			IAxisMap tsx = DefScalerX;
			IAxisMap tsy = DefScalerY;

			// Both slots must also resolve to the same map on each axis, and the cached origins
			// and sizes must match; the Y height is compared against the Y map's MappedWidth.
			return tsx != null && tsy != null && 
					originX.Equals( tsx.GetBounds() ) &&
					originY.Equals( tsy.GetBounds() ) &&
					plotWidth == tsx.MappedWidth &&
					plotHeight == tsy.MappedWidth;
		}

		/// <summary>
		/// Source notifications are sent only while attached to a plot: the outgoing source hears
		/// of removal before the incoming one hears of addition; passing null just detaches the
		/// slot.
		/// </summary>
		private void Set( CurveType ct, IDataSource d)
		{
			int game = (int) ct;
			if( HasPlot && plotData[game] != null)
			{
				plotData[game].OnRemovedFromPlot();
			}

			if( HasPlot && d != null)
			{
				d.OnAddedToPlot();
			}

			plotData[game] = d;
		}

		public void SetCurve( IAxisMap xs, IAxisMap ys, IDataSource d, CurveType ct)
		{
			// Both argument checks run before any state changes, so a rejected call leaves the
			// slot as it was.
			if( d == null)
			{
				throw new ArgumentNullException( "Cannot set a curve with null PlotDataArray.");
			}

			if( ct != CurveType.Primary && ct != CurveType.YvsX)
			{
				throw new ArgumentException( "Illegal CurveType supplied");
			}

			// The old maps are released before the slot stores the new ones.
			if( scalersX[(int)ct] != null)
			{
				scalersX[(int)ct].RemoveReference();
			}

			if( scalersY[(int)ct] != null)
			{
				scalersY[(int)ct].RemoveReference();
			}

			scalersX[(int)ct] = xs;
			scalersY[(int)ct] = ys;

			xs.AddReference();
			ys.AddReference();

			Set( ct, d);
			// Clearing the function and range leaves d as the slot's only definition.
			curveFunctions[(int)ct] = null;
			curveRanges[(int)ct] = null;

			isValid = false;
		}


		public void SetCurveData( IDataSource d, CurveType ct)
		{
			if( d == null)
			{
				throw new ArgumentNullException( "Cannot set a curve with null PlotDataArray.");
			}

			if( ct != CurveType.Primary && ct != CurveType.YvsX)
			{
				throw new ArgumentException( "Illegal CurveType supplied");
			}

			// Without defaults the slot would end up with no map at all once its own maps are
			// cleared.
			if( defaultScalerX == null || defaultScalerY == null)
			{
				throw new System.InvalidOperationException("No default scaler is set.");
			}

			if( scalersX[(int)ct] != null)
			{
				scalersX[(int)ct].RemoveReference();
			}

			if( scalersY[(int)ct] != null)
			{
				scalersY[(int)ct].RemoveReference();
			}

			scalersX[(int)ct] = null;
			scalersY[(int)ct] = null;

			Set( ct, d);
			curveFunctions[(int)ct] = null;
			curveRanges[(int)ct] = null;

			isValid = false;
		}

		/// <summary>
		/// Unlike SetCurve, CurveType is not checked here, so a value outside the two slots fails
		/// at the first array access.
		/// </summary>
		public void SetCurveWithFunction( IAxisMap xs, IAxisMap ys, IDataProvider function, CurveType ct)
		{
			if( scalersX[(int)ct] != null)
			{
				scalersX[(int)ct].RemoveReference();
			}

			if( scalersY[(int)ct] != null)
			{
				scalersY[(int)ct].RemoveReference();
			}

			scalersX[(int)ct] = xs;
			scalersY[(int)ct] = ys;

			xs.AddReference();
			ys.AddReference();

			curveFunctions[(int)ct] = function;
			// Passing null to Set detaches any previous data source from the plot before the
			// function takes over the slot.
			Set( ct, null);
			curveRanges[(int)ct] = null;

			isValid = false;
		}

		public void SetCurveFunction( IDataProvider function, CurveType ct)
		{
			if( defaultScalerX == null || defaultScalerY == null)
			{
				throw new System.InvalidOperationException("No default scaler is set.");
			}

			if( scalersX[(int)ct] != null)
			{
				scalersX[(int)ct].RemoveReference();
			}

			if( scalersY[(int)ct] != null)
			{
				scalersY[(int)ct].RemoveReference();
			}

			scalersX[(int)ct] = null;
			scalersY[(int)ct] = null;

			curveFunctions[(int)ct] = function;
			Set( ct, null);
			curveRanges[(int)ct] = null;

			isValid = false;
		}

		public void SetCurveRange( IAxisMap xs, IAxisMap ys, double xa, double ya, double xb, double yb, CurveType ct)
		{
			if( scalersX[(int)ct] != null)
			{
				scalersX[(int)ct].RemoveReference();
			}

			if( scalersY[(int)ct] != null)
			{
				scalersY[(int)ct].RemoveReference();
			}

			scalersX[(int)ct] = xs;
			scalersY[(int)ct] = ys;

			xs.AddReference();
			ys.AddReference();

			Set( ct, null);
			curveFunctions[(int)ct] = null;
			// The endpoints are stored as given, with no ordering check between start and end.
			curveRanges[(int)ct] = new CurveRange( xa, ya, xb, yb);

			isValid = false;
		}

		/// <summary>
		/// Same as SetCurveRange but the slot reverts to the default maps.
		/// </summary>
		public void SetDefaultCurveRange( double xa, double ya, double xb, double yb, CurveType ct)
		{
			if( scalersX[(int)ct] != null)
			{
				scalersX[(int)ct].RemoveReference();
			}

			if( scalersY[(int)ct] != null)
			{
				scalersY[(int)ct].RemoveReference();
			}

			scalersX[(int)ct] = null;
			scalersY[(int)ct] = null;

			Set (ct, null);
			curveFunctions[(int)ct] = null;
			curveRanges[(int)ct] = new CurveRange( xa, ya, xb, yb);

			isValid = false;
		}

		protected override void OnDisposing(bool disposing)
		{
			if( disposing)
			{
				// Releases each slot's own maps and then the defaults, nulling every field so a
				// second dispose call releases nothing twice.
				for( int i = 0; i < 2; ++i)
				{
					if( scalersX[i] != null)
					{
						scalersX[i].RemoveReference();
					}

					if( scalersY[i] != null)
					{
						scalersY[i].RemoveReference();
					}

					scalersX[i] = null;
					scalersY[i] = null;
				}

				if( defaultScalerX != null)
					defaultScalerX.RemoveReference();

				if( defaultScalerY != null)
					defaultScalerY.RemoveReference();

				defaultScalerX = null;
				defaultScalerY = null;
				renderer.Dispose();
			}

			// The base handler runs last, after all map references are dropped.
			base.OnDisposing (disposing);
		}

		/// <summary>
		/// The stored value is only read back through GetOrigin.
		/// </summary>
		public void SetOrigin(double xLen, double yLen)
		{
			origin = new ValueRange( xLen, yLen);
		}

		public ValueRange GetOrigin()
		{
			return origin;
		}

		public override RenderBase GetDefaultTool()
		{
			return null;
		}

		public override float HitTestDistance( System.Drawing.Point pt)
		{
			return float.MaxValue;
		}

		public override bool SupportsMode( AxisDirection direction)
		{
			return true;
		}

		public override void DrawCurve( IDisplayGraphics dg, System.Drawing.RectangleF damage)
		{
			System.Drawing.Color errBorderColor = DisplayColors.BorderColor();

			renderer.Draw( dg, fillBrush, lineBrush, errBorderColor, false);
		}

		public override void DrawLegend( IDisplayGraphics dg, IDisplayGraphics pg, System.Drawing.RectangleF damage)
		{
		}

		/// <summary>
		/// Only the vertical phase does any work: each slot with its own Y map draws a segment from
		/// the renderer's range and envelope, while slots on the default Y map are skipped.
		/// </summary>
		protected internal override void OnRenderPhase( AxisDirection psf)
		{
			switch(psf)
			{
				case AxisDirection.Vertical:
				{
					Extent tenv = renderer.GetEnvelope();
					Extent trng = renderer.GetRange();

					for( int i = 0; i < 2; ++i)
					{
						IAxisMap cs = scalersY[i];

						if( cs != null)
						{
							scalersY[i].DrawSegment( trng, tenv);
						}
					}
				}
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Immutable endpoints of a slot defined by a fixed range.
		/// </summary>
		private sealed class CurveRange
		{
			internal readonly double StartX;
			internal readonly double StartY;
			internal readonly double EndX;
			internal readonly double EndY;

			internal CurveRange( double xa, double ya, double xb, double yb)
			{
				StartX = xa;
				StartY = ya;
				EndX = xb;
				EndY = yb;
			}
		}
	}

}
