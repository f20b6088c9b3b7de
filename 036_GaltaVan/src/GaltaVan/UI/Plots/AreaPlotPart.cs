/*
 * Fills the area under two curves, one in a positive slot and one in a negative slot, each given
 * as a data array, a function or a straight line, and paints them through an AreaFiller with one
 * brush per slot. The setters put a curve into the slot chosen by CurveType, either with its own
 * scalers or falling back to the default scalers, keep scaler and array reference counts balanced,
 * and clear the updated flag. Update locks any data arrays, detects new or changed data, sets the
 * filler's sampling density from the device, and rebuilds the filler only when its cache is stale.
 * Draw paints only once an Update has finished with a rebuilt or still valid cache.
 * informAxisAboutBounds passes the filler's Y extents to the per-slot Y scalers for autoscaling.
 */
using System;
using System.ComponentModel;

using System.Drawing;

using GaltaVan.Util;
using GaltaVan.Util.StdMath.Function;

using GaltaVan.Drawing;

namespace GaltaVan.UI.Plots
{
	/// <summary>
	/// PlotPart used to plot the area between a line and 
	/// a X-axis or Y-axis. Can plot a numeric or a tabular function.
	/// </summary>
	/// <version>1.0 Dec 04th, 2000</version>
	public class AreaPlotPart : ScalarPlotPart
	{
		/// <summary>
		/// Create an AreaPlotPart that plots the area between a X-axis or a Y-axis
		/// and a function. The curve type is CurveType.LINEAR.
		/// </summary>
		/// <param name="xAxis">the x-axis of the function</param>
		/// <param name="yAxis">the y-axis of the function</param>
        public AreaPlotPart(ScalarAxis xAxis, ScalarAxis yAxis) 
		{
            // The scalers built from the axes become the defaults that any slot set without its
            // own scalers falls back to in GetXAxisScaler and GetYAxisScaler.
            this.defXAxisScaler = xAxis.CreateScaler();
            this.defYAxisScaler = yAxis.CreateScaler();
		}

        public AreaPlotPart(ScalarAxisScaler xAxisScaler, ScalarAxisScaler yAxisScaler)
        {
            this.defXAxisScaler = xAxisScaler;
            this.defYAxisScaler = yAxisScaler;

            // The caller's scalers are shared, so a reference is taken on each here, and Dispose
            // releases both.
            this.defXAxisScaler.AddReference();
            this.defYAxisScaler.AddReference();
        }

		/// <summary>
		/// Create an empty AreaPlotPart. The PlotDataArray containing
		/// the function has to be supplied by the user, along with the 
		/// X and Y Axis.
		/// </summary>
		public AreaPlotPart()
		{
		}



        /// <summary>
        /// A data array holds a reference from this part only while the part is active;
        /// SetPlotDataArray follows the same rule, so the counts stay balanced however often Active
        /// is toggled.
        /// </summary>
        protected override void OnActiveChanged(EventArgs e)
        {
            base.OnActiveChanged(e);
            if (this.Active)
            {
                for (int i = 0; i < plotDataArrays.Length; i++)
                {
                    if (plotDataArrays[i] != null)
                    {
                        plotDataArrays[i].AddReference();
                    }
                }
            }
            else
            {
                for (int i = 0; i < plotDataArrays.Length; i++)
                {
                    if (plotDataArrays[i] != null)
                    {
                        plotDataArrays[i].RemoveReference();
                    }
                }
            }
        }

        /// <summary>
        /// Defaults to a red solid brush; replacing it through SetPositiveColor or PositiveColor
        /// disposes the old brush first.
        /// </summary>
        private HybridBrush positiveBrush = new HybridSolidBrush(System.Drawing.Color.Red);
        

        public void SetPositiveColor(System.Drawing.Color color)
        {
            if (positiveBrush != null) positiveBrush.Dispose();
            positiveBrush = new HybridSolidBrush(color);
        }

        [Category("Appearance")]
        [Description("The color of the area with positive values")]
        public System.Drawing.Color PositiveColor
        {
            get
            {
                // Only a HybridSolidBrush has a single color to report; any other brush type
                // yields Color.Empty.
                if (positiveBrush is HybridSolidBrush)
                {
                    return ((HybridSolidBrush)positiveBrush).Color;
                }
                else
                {
                    return System.Drawing.Color.Empty;
                }
            }
            set
            {
                if (positiveBrush != null) positiveBrush.Dispose();
                positiveBrush = new HybridSolidBrush(value);
            }
        }


        /// <summary>
        /// Defaults to a blue solid brush and is replaced the same way as the positive brush.
        /// </summary>
        private HybridBrush negativeBrush = new HybridSolidBrush(System.Drawing.Color.Blue);

        public void SetNegativeColor(System.Drawing.Color color)
        {
            if (negativeBrush != null) negativeBrush.Dispose();
            negativeBrush = new HybridSolidBrush(color);
        }        

        [Category("Appearance")]
        [Description("The color of the area with negative values")]
        public System.Drawing.Color NegativeColor
        {
            get
            {
                if (negativeBrush is HybridSolidBrush)
                {
                    return ((HybridSolidBrush)negativeBrush).Color;
                }
                else
                {
                    return System.Drawing.Color.Empty;
                }
            }
            set
            {
                if (negativeBrush != null) negativeBrush.Dispose();
                negativeBrush = new HybridSolidBrush(value);
            }
        }


		/// <summary>
		/// Set XOR back color. Not supported. Always returns false.
		/// </summary>
		/// <param name="color">the color.</param>
		/// <returns>true if operation succeeded, otherwise false</returns>
		public bool setXORBackColor(Color color)
		{
			return false;
		}

        /// <summary>
        /// Each curve slot falls back to the default scaler, and a slot left with no scaler at all
        /// takes the other slot's. Returns null when the two curves resolve to different scalers,
        /// because a single shared scale is needed to fill between them.
        /// </summary>
        private ScalarAxisScaler GetXAxisScaler()
        {
            ScalarAxisScaler s1 = this.xAxisScalers[0] != null ? this.xAxisScalers[0] : this.defXAxisScaler;
            ScalarAxisScaler s2 = this.xAxisScalers[1] != null ? this.xAxisScalers[1] : this.defXAxisScaler;

            // Example: slot 0 has its own scaler A and slot 1 falls back to default D, so s1 is A,
            // s2 is D, they differ, s1 is not null, and null is returned. With no default and slot
            // 1 empty, s2 is null and A is returned.
            if (s2 == null || object.Equals(s1, s2))
            {
                return s1;
            }

            if (s1 == null)
            {
                return s2;
            }

            return null;
        }

        /// <summary>
        /// Resolves the Y scaler with the same fallback and mismatch rules as GetXAxisScaler.
        /// </summary>
        private ScalarAxisScaler GetYAxisScaler()
        {
            ScalarAxisScaler s1 = this.yAxisScalers[0] != null ? this.yAxisScalers[0] : this.defYAxisScaler;
            ScalarAxisScaler s2 = this.yAxisScalers[1] != null ? this.yAxisScalers[1] : this.defYAxisScaler;

            if (s2 == null || object.Equals(s1, s2))
            {
                return s1;
            }

            if (s1 == null)
            {
                return s2;
            }

            return null;
        }

		/// <summary>
		/// True only when an Update has finished since the last setter call, both slots hold a
		/// curve, both scalers resolve, and their current ranges and scale-change counts equal the
		/// values stored at the last rebuild. A zoom, for instance, changes the range and forces a
		/// rebuild.
		/// </summary>
		protected bool canUseSegmentBuffer()
		{
            if (!this.updated) return false;

            for (int i = 0; i < 2; i++)
            {
                // A slot with no array, line or function makes this false, so the filler is
                // rebuilt on every Update until both slots are filled.
                if (this.plotDataArrays[i] == null && this.lines[i] == null && this.functions[i] == null)
                {
                    return false;
                }
            }


            ScalarAxisScaler xAxisScaler = this.GetXAxisScaler();
            ScalarAxisScaler yAxisScaler = this.GetYAxisScaler();

            return xAxisScaler != null && yAxisScaler != null &&
                this.xBufferRange.Equals(xAxisScaler.GetRange()) && yBufferRange.Equals(yAxisScaler.GetRange()) &&
                              nXScaleChanges == xAxisScaler.ScaleChangesCount &&
                              nYScaleChanges == yAxisScaler.ScaleChangesCount;
		}

        /// <summary>
        /// References are only moved while the part is active. The old array is released before the
        /// new one is taken.
        /// </summary>
        private void SetPlotDataArray(CurveType curveType, PlotDataArray array)
        {
            int iCurveType = (int)curveType;

            if (this.Active && this.plotDataArrays[iCurveType] != null)
            {
                this.plotDataArrays[iCurveType].RemoveReference();
            }

            if (this.Active && array != null)
            {
                array.AddReference();
            }

            this.plotDataArrays[iCurveType] = array;
        }

		public void SetCurve(ScalarAxisScaler xAxisScaler, ScalarAxisScaler yAxisScaler, PlotDataArray array, CurveType curveType)
		{
			if(array == null)    
			{
				throw new System.ArgumentNullException("Cannot set a curve with null PlotDataArray.");
			}

			// (int)curveType indexes the two-element slot arrays, so only these two values are
			// accepted.
			if(curveType != CurveType.Negative && curveType != CurveType.Positive)
			{
				throw new ArgumentException("Illegal CurveType supplied");
			}

            // The slot's previous scalers lose this part's reference before they are overwritten.
            if (this.xAxisScalers[(int)curveType] != null) this.xAxisScalers[(int)curveType].RemoveReference();
            if (this.yAxisScalers[(int)curveType] != null) this.yAxisScalers[(int)curveType].RemoveReference();
				
			this.xAxisScalers[(int)curveType] = xAxisScaler;
			this.yAxisScalers[(int)curveType] = yAxisScaler;

            xAxisScaler.AddReference();
            yAxisScaler.AddReference();

            this.SetPlotDataArray(curveType, array);
            // A slot keeps a single source: setting an array clears any function or line stored
            // there.
            this.functions[(int)curveType] = null;
            this.lines[(int)curveType] = null;			

			// Clearing updated forces a rebuild on the next Update and makes Draw paint nothing
			// until then.
			updated = false;
		}

        /// <summary>
        /// Stores the array with null slot scalers, so the slot resolves to the default scalers,
        /// which must already exist.
        /// </summary>
        public void SetCurve(PlotDataArray array, CurveType curveType)
        {
            if (array == null)
            {
                throw new System.ArgumentNullException("Cannot set a curve with null PlotDataArray.");
            }

            if (curveType != CurveType.Negative && curveType != CurveType.Positive)
            {
                throw new ArgumentException("Illegal CurveType supplied");
            }

            if (this.defXAxisScaler == null || this.defYAxisScaler == null)
            {
                throw new InvalidOperationException("No default scaler is set.");
            }

            if (this.xAxisScalers[(int)curveType] != null) this.xAxisScalers[(int)curveType].RemoveReference();
            if (this.yAxisScalers[(int)curveType] != null) this.yAxisScalers[(int)curveType].RemoveReference();

            this.xAxisScalers[(int)curveType] = null;
            this.yAxisScalers[(int)curveType] = null;


            SetPlotDataArray(curveType, array);
            this.functions[(int)curveType] = null;
            this.lines[(int)curveType] = null;


            updated = false;
        }

        /// <summary>
        /// Stores a function with the given scalers and clears the slot's array and line.
        /// </summary>
        public void SetCurve(ScalarAxisScaler xAxisScaler, ScalarAxisScaler yAxisScaler, SimpleFunction function, CurveType curveType)
		{
            if (this.xAxisScalers[(int)curveType] != null) this.xAxisScalers[(int)curveType].RemoveReference();
            if (this.yAxisScalers[(int)curveType] != null) this.yAxisScalers[(int)curveType].RemoveReference();

            this.xAxisScalers[(int)curveType] = xAxisScaler;
            this.yAxisScalers[(int)curveType] = yAxisScaler;

            xAxisScaler.AddReference();
            yAxisScaler.AddReference();

            this.functions[(int)curveType] = function;
            this.SetPlotDataArray(curveType, null);
            this.lines[(int)curveType] = null;	

			updated = false;
		}

        /// <summary>
        /// Stores a function on the default scalers, which must already be set.
        /// </summary>
        public void SetCurve(SimpleFunction function, CurveType curveType)
        {
            if (this.defXAxisScaler == null || this.defYAxisScaler == null)
            {
                throw new InvalidOperationException("No default scaler is set.");
            }

            if (this.xAxisScalers[(int)curveType] != null) this.xAxisScalers[(int)curveType].RemoveReference();
            if (this.yAxisScalers[(int)curveType] != null) this.yAxisScalers[(int)curveType].RemoveReference();

            this.xAxisScalers[(int)curveType] = null;
            this.yAxisScalers[(int)curveType] = null;

            this.functions[(int)curveType] = function;
            this.SetPlotDataArray(curveType, null);
            this.lines[(int)curveType] = null;

            updated = false;
        }

        /// <summary>
        /// Stores a straight segment from (x1, y1) to (x2, y2) with the given scalers; Update hands
        /// the four values unchanged to AreaFiller.addLine.
        /// </summary>
        public void SetLine(ScalarAxisScaler xAxisScaler, ScalarAxisScaler yAxisScaler, double x1, double y1, double x2, double y2, CurveType curveType)
		{
            if (this.xAxisScalers[(int)curveType] != null) this.xAxisScalers[(int)curveType].RemoveReference();
            if (this.yAxisScalers[(int)curveType] != null) this.yAxisScalers[(int)curveType].RemoveReference();

			this.xAxisScalers[(int)curveType] = xAxisScaler;
			this.yAxisScalers[(int)curveType] = yAxisScaler;

            xAxisScaler.AddReference();
            yAxisScaler.AddReference();

            this.SetPlotDataArray(curveType, null);
            this.functions[(int)curveType] = null;
            this.lines[(int)curveType] = new Line(x1, y1, x2, y2);

			updated = false;
		}

        /// <summary>
        /// Stores a segment on the default scalers by leaving the slot scalers null.
        /// </summary>
        public void SetLine(double x1, double y1, double x2, double y2, CurveType curveType)
        {
            if (this.xAxisScalers[(int)curveType] != null) this.xAxisScalers[(int)curveType].RemoveReference();
            if (this.yAxisScalers[(int)curveType] != null) this.yAxisScalers[(int)curveType].RemoveReference();

            this.xAxisScalers[(int)curveType] = null;
            this.yAxisScalers[(int)curveType] = null;

            this.SetPlotDataArray(curveType, null);
            this.functions[(int)curveType] = null;
            this.lines[(int)curveType] = new Line(x1, y1, x2, y2);

            updated = false;
        }

        /// <summary>
        /// Releases the references on both slots' scalers and on the default scalers, then disposes
        /// the filler, before the base class cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                for (int i = 0; i < 2; i++)
                {
                    if (this.xAxisScalers[i] != null) this.xAxisScalers[i].RemoveReference();
                    if (this.yAxisScalers[i] != null) this.yAxisScalers[i].RemoveReference();

                    this.xAxisScalers[i] = null;
                    this.yAxisScalers[i] = null;
                }

                if (this.defXAxisScaler != null) this.defXAxisScaler.RemoveReference();
                if (this.defYAxisScaler != null) this.defYAxisScaler.RemoveReference();

                this.defXAxisScaler = null;
                this.defYAxisScaler = null;

                this.areaFiller.Dispose();
            }

            base.Dispose(disposing);
        }

		/// <summary>
		/// When areaRange is valid, Update fills only between these x values instead of the full
		/// visible X range. Setting it does not clear updated, so it takes effect at the next
		/// rebuild.
		/// </summary>
		public void setAreaRange(double from, double to)
		{
            areaRange = new Range(from, to);
		}

        private Range areaRange;
        
        public Range GetAreaRange()
        {
            return this.areaRange;
        }

        /// <summary>
        /// The three slot arrays are indexed by CurveType; Update uses the array first, then the
        /// line, then the function.
        /// </summary>
        private PlotDataArray[] plotDataArrays = new PlotDataArray[2];

		private SimpleFunction[] functions = new SimpleFunction[2];

        //Line segment
        sealed class Line
        {
            internal Line(double x1, double y1, double x2, double y2)
            {
                this.x1 = x1;
                this.y1 = y1;
                this.x2 = x2;
                this.y2 = y2;
            }

            internal double x1;
            internal double y1;
            internal double x2;
            internal double y2;
        }

        Line[] lines = new Line[2];

        private AreaFiller areaFiller = new AreaFiller();
        /// <summary>
        /// Scale-change counts of the resolved scalers at the last rebuild, compared in
        /// canUseSegmentBuffer.
        /// </summary>
        private int nXScaleChanges;
        private int nYScaleChanges;

        /// <summary>
        /// False after any setter or detected data change; set true at the end of an Update that
        /// did not return early.
        /// </summary>
        private bool updated = false;


        private ScalarAxisScaler[] xAxisScalers = new ScalarAxisScaler[2];
        private ScalarAxisScaler[] yAxisScalers = new ScalarAxisScaler[2];
        private ScalarAxisScaler defXAxisScaler;
        private ScalarAxisScaler defYAxisScaler;


        /// <summary>
        /// Get the PlotPartInfo.
        /// </summary>        
		public override PlotPartInfo getPlotPartInfo()
		{
			return null; //No PlotPartInfo
		}

        /// <summary>
        /// Starting at -1 makes the first Update with an array count as a change, since any count
        /// is at least zero.
        /// </summary>
        int[] nChanges = new int[] {-1, -1};
        int[] nDataLastUpdate = new int[] {-1, -1};



		/// <summary>
		/// Calculate the segments needed.
		/// </summary>
		/// <returns>an empty rectangle.</returns>
        public override RectangleF Update()
		{
            // Each array is locked here and stays locked through the rebuild; the finally block
            // unlocks it.
            for (int i = 0; i < 2; i++)
            {
                if (this.plotDataArrays[i] != null)
                {
                    this.plotDataArrays[i].Lock();
                    // Example: if the last Update saw 100 points and the array now holds 105,
                    // updated is cleared and the filler is rebuilt.
                    if (this.plotDataArrays[i].getDataChanges() > this.nChanges[i] || plotDataArrays[i].getNumData() > nDataLastUpdate[i])
                    {
                        updated = false;
                    }
                }
            }

            try
            {
                GraphicsScale graphicsScale = plot.GraphicsScale;


                // On a physical scale the fill is sampled at about 1/300 inch. Example: if
                // invDeviceUnitSize / val is 4, sampleIncInv is 4 and dotsPerDot is
                // invDeviceUnitSize / 4; a ratio that rounds below 1 is clamped to 1.
                if (graphicsScale.IsPhysical)
                {
                    double deviceUnitSize = plot.DeviceUnitSize;
                    double invDeviceUnitSize = 1 / deviceUnitSize;

                    //Size of minReqVal in inches
                    const float minReqVal = 0.0033333334f;

                    float val = 1 / graphicsScale.Convert(minReqVal, GraphicsUnit.Inch);

                    int  sampleIncInv = (int) Math.Round((invDeviceUnitSize / val));

                    if(sampleIncInv < 1)
                    {
                        sampleIncInv = 1;
                    }

                    double dotsPerDot = invDeviceUnitSize / sampleIncInv;

                    areaFiller.DestinationDotsPerDot = sampleIncInv;
                    areaFiller.DotsPerLogicalUnit = dotsPerDot;

                }
                else
                {
                    // On a non-physical scale each logical unit is one dot and no subsampling is
                    // used.
                    areaFiller.DotsPerLogicalUnit = 1f;
                    areaFiller.DestinationDotsPerDot = 1;
                }


                // Rebuilds when either this part or the filler says the cache is stale. Mixed
                // scalers give null here, and then no fill is built or drawn.
                if (!this.canUseSegmentBuffer() || !areaFiller.CanUseSegmentBuffer)
                {
                    ScalarAxisScaler xAxisScaler = this.GetXAxisScaler();
                    ScalarAxisScaler yAxisScaler = this.GetYAxisScaler();

                    // Returning here still runs the finally block, but updated stays false, so
                    // Draw paints nothing for mismatched scalers.
                    if (xAxisScaler == null || yAxisScaler == null) return RectangleF.Empty;

                    // These ranges and counts are what canUseSegmentBuffer compares on the next
                    // Update.
                    this.xBufferRange.SetRange(xAxisScaler.GetRange());
                    this.yBufferRange.SetRange(yAxisScaler.GetRange());
                    nXScaleChanges = xAxisScaler.ScaleChangesCount;
                    nYScaleChanges = yAxisScaler.ScaleChangesCount;


                    // Example: with areaRange 2 to 8 and a visible range of 0 to 10, the fill
                    // covers x from 2 to 8 only.
                    double x1 = this.areaRange.IsValid ? this.areaRange.From : xBufferRange.From;
                    double x2 = this.areaRange.IsValid ? this.areaRange.To : xBufferRange.To;

                    areaFiller.init(xAxisScaler, yAxisScaler, x1, x2);

                    // The slot index is cast back to CurveType so the filler knows which brush
                    // each curve gets.
                    for (int i = 0; i < 2; i++)
                    {
                        if (plotDataArrays[i] != null)
                        {
                            areaFiller.addCurve(plotDataArrays[i], (CurveType)i);
                        }
                        else if (lines[i] != null)
                        {
                            areaFiller.addLine(lines[i].x1, lines[i].y1, lines[i].x2, lines[i].y2, (CurveType)i);
                        }
                        else if (functions[i] != null)
                        {
                            areaFiller.addCurve(functions[i], (CurveType)i);
                        }
                    }
                }
            }
            finally
            {
                // Counts are recorded even when no rebuild happened, so the same data is not
                // treated as changed again.
                for (int i = 0; i < 2; i++)
                {
                    if (plotDataArrays[i] != null)
                    {
                        nDataLastUpdate[i] = plotDataArrays[i].getNumData();
                        this.nChanges[i] = plotDataArrays[i].getDataChanges();
                        plotDataArrays[i].Unlock();
                    }
                }
            }


			updated = true;
            return RectangleF.Empty;
		}

		/// <summary>
		/// Paint the Part in the specified graphics.
		/// </summary>
		/// <param name="g">the graphics to paint in</param>
		/// <param name="paintRect">
		/// a Rectangle object defining the part of the plot that is to be painted.
		/// </param>
        public override void Draw(HybridGraphics g, RectangleF paintRect)
		{
            // Skipped while a setter or data change has made the filler out of date, or when the
            // last Update hit mismatched scalers.
            if (!updated) return;

            Color backColor = plot.getPlotPartBkColor();
            areaFiller.Draw(g, this.positiveBrush, negativeBrush, backColor, false);
		    return;
		}

		/// <summary>
		/// Show that this Part is selected. Not supported in AreaPlotPart
		/// </summary>        
        public override void DrawSelected(HybridGraphics outlineGraphics, HybridGraphics filleGraphics, RectangleF paintRect)
		{
			// Not supported
			return;
		}
		
		/// <summary>
		/// Get the distance from a point to this AreaPlotPart. Not supported.
		/// </summary>
		/// <param name="pt">the Point in device space</param>
		/// <returns>the minimum distance from the Point to this Part</returns>
        public override float distanceFromPoint(Point pt)
		{
			// The largest distance keeps hit testing from ever choosing this part.
			return Single.MaxValue;
		}
		
		public override bool canScroll(AxisType axisType)
		{
			return true;
		}

        /// <summary>
        /// The X and Y ranges at the last rebuild; they are reused as storage through SetRange.
        /// </summary>
        private Range xBufferRange = new Range();
        private Range yBufferRange = new Range();

        protected internal override void informAxisAboutBounds(AxisType axisType)
		{
			switch(axisType)
			{
				// No bounds are reported for the X axis.
				case AxisType.X:            
					break;
				case AxisType.Y:
				{
                    // Both extents come from the filler's last rebuild and are pushed to each slot
                    // that has its own Y scaler.
                    Bounds totalRange = areaFiller.MinMaxTotalY;
                    Bounds visibleRange = areaFiller.MinMaxVisibleY;

                    for (int i = 0; i < 2; i++)
                    {
                        ScalarAxisScaler yAxisScaler = this.yAxisScalers[i];
                        if (yAxisScaler != null)
                        {
                            yAxisScalers[i].SetAutoscaleMinMaxBounds(visibleRange, totalRange);
                        }
                    }
                    break;
				}		
			}
		}
	}
}
