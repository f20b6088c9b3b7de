/*
 * Draws a curve on a plot from either a PlotDataArray of X, Y and optional COLOR columns or a
 * SimpleFunction. Update builds cached screen-space segments, and Draw and DrawSelected paint
 * them. Update locks the source, refreshes data order and bounds, then picks one of two buffers.
 * VLineSegment columns hold a per-pixel min/max and serve thin, symbol-free lines of X-ascending
 * data at one-to-one resolution; NormalLineSegment polylines are clipped to the axis ranges.
 * Change counters, scale-change counts, pixel scroll offsets and the last data count are saved at
 * the end of Update, so later calls can append or shift instead of rebuilding. The collected
 * bounds reach the axis scalers through informAxisAboutBounds, and hit-testing feeds recomputed
 * clipped lines into a DistanceLineSink.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Runtime.CompilerServices;

using GaltaVan.Util;
using GaltaVan.WinInterop;
using Gdi = GaltaVan.WinInterop.Gdi.UnsafeNativeMethods;
using GaltaVan.Drawing;

using GaltaVan.Util.StdMath.Function;
using Bounds = GaltaVan.Util.Bounds;

namespace GaltaVan.UI.Plots{
	/// <summary>
	/// A plot part that draws a curve from XY data or from a function.
	/// </summary>
	public class XYCurve : ScalarPlotPart{
		#region Declarations

	    /// <summary>
	    /// Buffer kinds kept in bufferType. ST_UNKNOWN means there is no usable buffer, so the next
	    /// Update rebuilds. ST_VLINE means segments holds VLineSegment objects, and ST_NORMALLINE
	    /// means it holds NormalLineSegment objects. Draw, DrawSelected and distanceFromPoint cast
	    /// the entries of segments according to this value.
	    /// </summary>
	    protected const int ST_UNKNOWN=-1;
		protected const int ST_VLINE=0;
		protected const int ST_NORMALLINE=1;

		//a sink that applies to polylines in float coordinates
		private interface ILineSink{
			// startIsSource : true if this is the first point for this line in the underlying data.
			// endIsSource : true if this is the last point for this line in the underlying data.
			void addLine(float startX,float startY,float endX,float endY,bool startIsSource,bool endIsSource);
		}

		//a sink that applies to polylines in double coordinates
		private interface ILineSinkDouble{
			// startIsSource : true if this is the first point for this line in the underlying data.
			// endIsSource : true if this is the last point for this line in the underlying data.
			void addLine(double startX,double startY,double endX,double endY,bool startIsSource,bool endIsSource);
		}

		//used to find the shortest distance from a point to a polyline
		private class DistanceLineSink:ILineSinkDouble{
			/// <summary>
			/// Squared screen distance of the nearest perpendicular foot found so far, and the
			/// start index set for the line that gave it. They stay at double.MaxValue and -1 when
			/// no line had a foot inside its span. Zero-length lines and lines whose foot falls
			/// outside them never change these fields, so endpoints must be measured separately, as
			/// FindClosestDataPoint does with the data points themselves.
			/// </summary>
			internal double shortestDistSq=double.MaxValue;
			internal int minStartIndex=-1;

			/// <summary>
			/// Reference position in screen coordinates, as passed by FindClosestDataPoint and
			/// distanceFromPoint from the mouse point.
			/// </summary>
			internal Point2d refPt;
			internal DistanceLineSink(Point2d refPt){
				this.refPt=refPt;
			}

			/// <summary>
			/// Index of the first data record of the line about to be added. The caller sets it
			/// before each addClippedLine so that minStartIndex can name the record pair whose line
			/// holds the nearest foot.
			/// </summary>
			int currentStartIndex;
			public void setStartIndex(int index){
				currentStartIndex=index;
			}

			//see if the perpendicular foot of refPt projected onto the line segment is closer than
			//the current shortest distance
			public void addLine(double startX,double startY,double endX,double endY,bool startIsSource,bool endIsSource){
				// Projects refPt onto the line. Worked example: start (0,0), end (10,0), refPt
				// (4,3) give refMinStartDistSq=25, lineLengthSq=100 and dotProduct=40, so
				// startToPerpendicularDistSq=1600/100=16. That is below 100 and dotProduct is
				// positive, so the squared distance to the foot is 25-16=9, i.e. 3 pixels. The
				// test dotProduct>0 rejects feet before the start, and the length test rejects
				// feet past the end.
				double refMinStartX=refPt.x-startX;
				double refMinStartY=refPt.y-startY;
				double refMinStartDistSq=refMinStartX*refMinStartX+refMinStartY*refMinStartY;
				double lineDeltaX=endX-startX;
				double lineDeltaY=endY-startY;
				double lineLengthSq=lineDeltaX*lineDeltaX+lineDeltaY*lineDeltaY;
				if(lineLengthSq!=0){ //don't support lines of length zero
					double dotProduct=refMinStartX*lineDeltaX+refMinStartY*lineDeltaY;
					//length of hypothenuse of triangle formed by the 3 points (refPt, line start, footOfPerpendicular)
					double startToPerpendicularDistSq=dotProduct*dotProduct/lineLengthSq;
					//The perpendicular is most useful if the distance from the start of the line segment
					//to the perpendicular is less than the length of the line segment.
					if(startToPerpendicularDistSq<lineLengthSq && dotProduct>0){
						//distance from refPt to perpendicularFootPt:
						double refToPerpendicularDistSq=refMinStartDistSq>startToPerpendicularDistSq ? refMinStartDistSq-startToPerpendicularDistSq : 0;
						// Only a strictly smaller distance replaces the current one, so on a tie
						// the line added first keeps minStartIndex.
						if(refToPerpendicularDistSq<shortestDistSq){
							shortestDistSq=refToPerpendicularDistSq;
							minStartIndex=currentStartIndex;
						}
					}
				}
			}
		}

		/// <summary>
		/// Same perpendicular-foot test as DistanceLineSink, but with float input and keeping only
		/// the distance rounded to a whole pixel, with no index. For start (0,0), end (10,0) and
		/// refPt (4,3) the squared distance 9 gives (int)(3+0.5)=3. shortestDist stays int.MaxValue
		/// when no foot lies inside any line.
		/// </summary>
		private class VerticalDistanceLineSink:ILineSink{
			internal int shortestDist=int.MaxValue;

			internal System.Drawing.PointF refPt;
			internal VerticalDistanceLineSink(Point refPt){
				this.refPt=refPt;
			}
			
			//see if the perpendicular foot of refPt projected onto the line segment is closer than
			//the current shortest distance
			public void addLine(float startX,float startY,float endX,float endY,bool startIsSource,bool endIsSource){
				float refMinStartX=refPt.X-startX;
				float refMinStartY=refPt.Y-startY;
				double refMinStartDistSq=refMinStartX*refMinStartX+refMinStartY*refMinStartY;
				double lineDeltaX=endX-startX;
				double lineDeltaY=endY-startY;
				double lineLengthSq=lineDeltaX*lineDeltaX+lineDeltaY*lineDeltaY;
				if(lineLengthSq!=0){ //don't support lines of length zero
					double dotProduct=refMinStartX*lineDeltaX+refMinStartY*lineDeltaY;
					//length of hypothenuse of triangle formed by the 3 points (refPt, line start, footOfPerpendicular)
					double startToPerpendicularDistSq=dotProduct*dotProduct/lineLengthSq;
					//The perpendicular is most useful if the distance from the start of the line segment
					//to the perpendicular is less than the length of the line segment.
					if(startToPerpendicularDistSq<lineLengthSq && dotProduct>0){
						//distance from refPt to perpendicularFootPt:
						double refToPerpendicularDistSq=refMinStartDistSq>startToPerpendicularDistSq ? refMinStartDistSq-startToPerpendicularDistSq : 0;
						// Adding 0.5 before the int cast rounds the non-negative distance to the
						// nearest integer, so 2.6 gives 3 and 2.4 gives 2.
						int dist=(int)(Math.Sqrt(refToPerpendicularDistSq)+0.5);
						if(dist<shortestDist){
							shortestDist=dist;
						}
					}
				}
			}
		}

        //A buffer for VLine points.
        private class VLinePointBuffer: IDisposable{
            /// <summary>
            /// Graphics the batch is drawn on; set by init or a constructor and used only when a
            /// batch is flushed.
            /// </summary>
            internal HybridGraphics g;

            /// <summary>
            /// Fixed batch storage: up to 100 points, i.e. 50 two-point vertical lines, are
            /// collected before flushToDC draws them together. pointsPerLine holds the point count
            /// of each collected line.
            /// </summary>
            internal int[] xData=new int[100];
            internal int[] yData=new int[100];
            internal bool[] drawSymbols=new bool[100];
            internal int[] pointsPerLine=new int[50];

            /// <summary>
            /// Appearance whose pen is current. setAppearance compares it by reference, so
            /// consecutive segments sharing one CurveAppearance object share one pen and one batch.
            /// </summary>
            internal CurveAppearance appearance;
            internal int nLines;
            internal int nPoints;

            /// <summary>
            /// Only one of these two pens exists per appearance. hPen is a raw GDI one-pixel pen
            /// for normal drawing; pen is a HybridPen for the selection outline. Both are released
            /// when the appearance changes and when init starts a new pass.
            /// </summary>
            private IntPtr hPen;
            private HybridPen pen;
            internal bool drawSelected;
            /// <summary>
            /// Draws every collected line and empties the batch. In selection mode the lines go
            /// through the HybridPen via DrawLines. Otherwise the device context is taken from g,
            /// the GDI pen is selected for one PolyPolyline call, and the previous pen is put back
            /// before the handle is released, so the context is returned as it was found. The
            /// counters are reset even when nothing was collected.
            /// </summary>
            private void flushToDC(){
                if(nLines>0){
                    if(drawSelected){
                        DrawLines(g,pen,xData,yData,pointsPerLine,nLines);
                    }else{
                        IntPtr hDC=g.GetHdc(true,true);
                        IntPtr hOldPen=Gdi.SelectObject(hDC,hPen);
                        GdiHelper.polyPolyLine(hDC,xData,yData,pointsPerLine,nLines);
                        Gdi.SelectObject(hDC,hOldPen);
                    
                        g.ReleaseHdc(hDC);
                    }
                }
                nPoints=0;
                nLines=0;
                pointsPerLine[0]=0;
            }

            /// <summary>
            /// Closes the line just written by advancing nLines. The 50-line check flushes first,
            /// so pointsPerLine never needs more than its 50 slots.
            /// </summary>
            internal void newLine(){
                if(nLines>=50){
                    flushToDC();
                }
                nLines++;
            }

            /// <summary>
            /// Draws what is still pending at the end of a paint pass. When setAppearance was never
            /// called there is no pen, and nothing is drawn.
            /// </summary>
            internal void flush(){
                if(appearance!=null){
                    flushToDC();
                }
            }

            /// <summary>
            /// Queues one vertical line from y1 to y2 at column x as its own two-point polyline.
            /// The capacity check comes first so both points fit: after 50 lines nPoints is 100,
            /// and the next call flushes before writing. For y1=40 and y2=10 the stored end is 9;
            /// for y1=10 and y2=40 it is 41, so the pixel at y2 itself is covered.
            /// </summary>
            internal void addVLine(int x,int y1,int y2){
                if(nPoints+2>100){
                    flushToDC();
                }
                xData[nPoints]=x;
                yData[nPoints++]=y1;
                xData[nPoints]=x;
                yData[nPoints++]=y2+(y1<y2 ? 1 : -1); //ending horizontal lines are not displayed in MS DC, so add one to endY
                pointsPerLine[nLines]=2;
                newLine();
            }

            /// <summary>
            /// Switches the pen when a segment with a different appearance object starts. Pending
            /// lines are drawn with the old pen before it is deleted, so each batch uses one color.
            /// The new pen is either a solid one-pixel GDI pen in the curve pen color or, when
            /// drawSelected is set, a black HybridPen of width 5.
            /// </summary>
            internal void setAppearance(CurveAppearance appearance){
                if(appearance!=this.appearance){
                    if(this.appearance!=null){
                        flushToDC();

                        if(hPen!=IntPtr.Zero){
                            Gdi.DeleteObject(hPen);					
                            hPen=IntPtr.Zero;
                        }
                        if(pen!=null){
                            pen.Dispose();
                            pen=null;
                        }
                    }
                    this.appearance=appearance;
                    
                    if(drawSelected){
                        pen=new HybridPen(Color.Black,5);
                    }else{
                        hPen=Gdi.CreatePen(0,1,Gdi.RGB(appearance.curvePen.Color));
                    }
                }
            }

            /// <summary>
            /// Prepares the shared buffer for one Draw or DrawSelected pass. Points and lines are
            /// reset, and the previous appearance is forgotten so the first setAppearance creates a
            /// pen. Pens left from the last pass are released here.
            /// </summary>
            internal void init(HybridGraphics g,bool drawSelected){
                this.g=g;
                this.nPoints=0;
                this.nLines=0;
                this.pointsPerLine[0]=0;
                
                appearance=null;
                if(hPen!=IntPtr.Zero){
                    Gdi.DeleteObject(hPen);					
                    hPen=IntPtr.Zero;
                }
                if(pen!=null){
                    pen.Dispose();
                    pen=null;
                }

                this.drawSelected=drawSelected;
            }

            /// <summary>
            /// Constructors that bind a graphics at creation. The drawPointBuffer field of XYCurve
            /// uses the empty constructor and is configured through init before each use.
            /// </summary>
            internal VLinePointBuffer(HybridGraphics g,bool drawSelected){
                this.g=g;
                this.nPoints=0;
                this.nLines=0;
                this.pointsPerLine[0]=0;
                appearance=null;

                this.drawSelected=drawSelected;
            }

            internal VLinePointBuffer(HybridGraphics g){
                this.g=g;
                this.nPoints=0;
                this.nLines=0;
                this.pointsPerLine[0]=0;
                appearance=null;
            }
            internal VLinePointBuffer(){}

            /// <summary>
            /// Releases the GDI pen handle in every case, and the HybridPen only when called from
            /// Dispose with disposing set.
            /// </summary>
            private void Dispose(bool disposing){
                if(hPen!=IntPtr.Zero){
                    Gdi.DeleteObject(hPen);					
                }
                hPen=IntPtr.Zero;

                if(disposing){
                    if(pen!=null){
                        pen.Dispose();
                    }
                }
            }

            #region IDisposable Members

            public void Dispose()
            {
                Dispose(true);
            }

            ~VLinePointBuffer() {
                Dispose(false);
                GC.SuppressFinalize(this);
            }

            #endregion
        }

		//Used to store polylines in screen coordinates
		//The two ILineSink functions, add(..) & addLine(...) are used by the clipping-functions to construct clipped traces
        //in the target drawing window that are hence independent of the plot part origin (left & top of plot part)
        //to also provide optimized drawing for those cases where the segment is drawn in a plot part that has moved
        //after the segment was created
        private class NormalLineSegment:ILineSink,IDisposable{
            /// <summary>
            /// Point storage, in window coordinates, for all polylines of the segment. The points
            /// of line k follow those of line k-1, and pointsPerLine[k] gives their count.
            /// drawSymbols marks points that are real data values and so get a symbol.
            /// ensurePointCapacity doubles the three point arrays, and endLine doubles
            /// pointsPerLine.
            /// </summary>
            internal float[] xData=new float[100];
            internal float[] yData=new float[100];
            internal bool[] drawSymbols=new bool[100];
            internal int[] pointsPerLine=new int[50];

            /// <summary>
            /// nLines counts lines including the open one being written, so it starts at 1 with an
            /// empty first line. After flush it is the number of finished lines that drawSegment
            /// reads.
            /// </summary>
            internal CurveAppearance appearance;
            internal int nLines=1;
            internal int nPoints;
            /// <summary>
            /// Set when the appearance has a symbol. It turns off the pixel-run merging in add,
            /// because merged points would lose their symbols.
            /// </summary>
            internal bool hasSymbols;

            //utility-variables, used for VLine optimization
            internal bool hasLastPt;
            /// <summary>
            /// lastX and lastY, with hasLastPt, hold the last point passed to add, unrounded.
            /// addLine compares against them to join consecutive lines, and newLine clears
            /// hasLastPt to force a break. iLastX and iLastY hold the same point floored to whole
            /// pixels when optimizing.
            /// </summary>
            internal float lastX;
            internal float lastY;
            
            internal float iLastX;
            internal float iLastY;


            #region "VLine" variables
            /// <summary>
            /// State of the pixel run being merged in add. horizontalLine or verticalLine tells the
            /// direction of the current run, and ortoLineMin/ortoLineMax give its extent along that
            /// direction in whole pixels. At most one flag is set at a time; newLine writes any
            /// pending run out and clears both.
            /// </summary>
            private bool horizontalLine;
            private bool verticalLine;
            private float ortoLineMin;
            private float ortoLineMax;
            #endregion

            /// <summary>
            /// Offset of the plot part the stored points belong to. Setting a new origin moves
            /// every stored point by the difference: a segment built while the plot part had
            /// Left=50 and drawn after it moved to Left=80 gets all x values shifted by 30 instead
            /// of being rebuilt. Starting from 0, the first assignment shifts any points already
            /// present by the full value, so callers set it right after creation, before points are
            /// added.
            /// </summary>
            private float xOrigin;
            private float yOrigin;
            internal float XOrigin{
                set{
                    if(xOrigin!=value){
                        float offset=value-xOrigin;
                        int n=nPoints;
                        for(int i=0; i<n; i++){
                            xData[i]+=offset;
                        }
                        xOrigin=value;
                    }
                }
                get{return xOrigin;}
            }
            internal float YOrigin{
                set{
                    if(yOrigin!=value){
                        float offset=value-yOrigin;
                        int n=nPoints;
                        for(int i=0; i<n; i++){
                            yData[i]+=offset;
                        }
                        yOrigin=value;
                    }
                }
                get{return yOrigin;}
            }
            
            /// <summary>
            /// True when the segment was made for single-pixel drawing. Points are then floored to
            /// pixels and runs merged, and hPen holds a GDI pen that drawSegment uses instead of a
            /// HybridPen. The segment owns that pen, and Dispose deletes it.
            /// </summary>
            private bool optimize;
            internal IntPtr hPen;
            /// <summary>
            /// Keeps room for four more points, the most one call of add or newLine writes: a
            /// merged run of two plus a restart point plus the new point.
            /// </summary>
            private void ensurePointCapacity(){
                if(nPoints+4>xData.Length){
                    float[] t=new float[xData.Length*2];
                    Array.Copy(xData,0,t,0,nPoints);
                    xData=t;
                    t=new float[yData.Length*2];
                    Array.Copy(yData,0,t,0,nPoints);
                    yData=t;
                    bool[] b=new bool[drawSymbols.Length*2];
                    Array.Copy(drawSymbols,0,b,0,nPoints);
                    drawSymbols=b;
                }
            }

            /// <summary>
            /// Closes the current line. A line with two or more points is kept, and an empty one is
            /// opened after it. A line with zero or one point is dropped and its points given back,
            /// since one point draws nothing as a polyline. Example: with pointsPerLine {3,1} and
            /// nLines 2, the single point is removed, nPoints falls by 1 and the second slot is
            /// reused.
            /// </summary>
            private void endLine(){
                if(pointsPerLine[nLines-1]>1){
                    //add another line
                    if(nLines>=pointsPerLine.Length){
                        int[] t=new int[nLines*2];
                        Array.Copy(pointsPerLine,0,t,0,nLines);
                        pointsPerLine=t;
                    }
                    pointsPerLine[nLines]=0;
                    nLines++;
                }else{
                    //remove the insignificant line
                    nPoints-=pointsPerLine[nLines-1];
                    pointsPerLine[nLines-1]=0;
                }
            }
            /// <summary>
            /// Breaks the polyline, e.g. after an invalid data record or a jump between clipped
            /// pieces. A pending merged run is first written out as its own two-point line, one
            /// pixel longer at its far end so its last pixel is drawn, and then closed. Without a
            /// run the current line is just closed.
            /// </summary>
            internal void newLine(){
                hasLastPt=false;
                if(verticalLine){
                    ensurePointCapacity();
                    endLine();
                        
                    pointsPerLine[nLines-1]=2;
                    xData[nPoints]=iLastX;
                    yData[nPoints++]=ortoLineMin;
                    xData[nPoints]=iLastX;
                    yData[nPoints++]=ortoLineMax+1;

                    endLine();
                }else if(horizontalLine){
                    ensurePointCapacity();
                    endLine();
                        
                    pointsPerLine[nLines-1]=2;
                    xData[nPoints]=ortoLineMin;
                    yData[nPoints++]=iLastY;
                    xData[nPoints]=ortoLineMax+1;
                    yData[nPoints++]=iLastY;

                    endLine();
                }else{
                    endLine();
                }
                verticalLine=horizontalLine=false;
            }

            /// <summary>
            /// Closes the open line, then drops the empty line that endLine opened, so nLines
            /// counts only finished lines when drawSegment reads it.
            /// </summary>
            internal void flush(){
                newLine();
                nLines--;
            }

            /// <summary>
            /// Reopens a line when flush left none. add needs this because it writes to
            /// pointsPerLine[nLines-1], which does not exist while nLines is 0.
            /// </summary>
            internal void restart(){
                if(nLines==0){
                    nPoints=0;
                    nLines++;
                }
            }

            //Used to add an unclipped position in a line
            internal void add(float x,float y,bool isSourceData){
                // Appends one point to the open line. Without optimisation it is stored as given.
                // With optimisation it is floored to pixels and, when no symbols are drawn,
                // consecutive points on the same pixel row or column are merged. For example,
                // (10,5), (11,5) and (14,5) become one run from x 10 to 14 at y 5 instead of three
                // points, and the run is written as a separate line once the row changes.
                ensurePointCapacity();
                bool refresh=false;
    
                if(optimize){
                    float yi=(float)Math.Floor(y);
                    float xi=(float)Math.Floor(x);
                    //pattern reconigtion to optimize the curve drawing:
                    if(hasLastPt && !hasSymbols){
                        // Same pixel row as the last point: a horizontal run is started from the
                        // last and current x, or the running one is widened. refresh marks the
                        // point as absorbed so it is not stored separately. A vertical run in
                        // progress blocks this, so only one run is open at a time.
                        if(iLastY==yi){
                            if(!verticalLine){
                                if(!horizontalLine){
                                    if(lastX<xi){
                                        ortoLineMin=iLastX;
                                        ortoLineMax=xi;
                                    }else{
                                        ortoLineMin=xi;
                                        ortoLineMax=iLastX;
                                    }
                                    refresh=true;
                                    horizontalLine=true;
                                }else{
                                    ortoLineMin=Math.Min(ortoLineMin,xi);
                                    ortoLineMax=Math.Max(ortoLineMax,xi);
                                    refresh=true;
                                }
                            }
                        }else{
                            // The row changed, so the horizontal run ends. It is written as its
                            // own two-point line ending one pixel past ortoLineMax, and a new line
                            // starts at the last point so the curve continues from where the run
                            // stopped.
                            if(horizontalLine){
                                endLine();
                                    
                                pointsPerLine[nLines-1]=2;
                                xData[nPoints]=ortoLineMin;
                                yData[nPoints++]=iLastY;
                                xData[nPoints]=ortoLineMax+1;
                                yData[nPoints++]=iLastY;
                                
                                endLine();
                                pointsPerLine[nLines-1]=1;
                                xData[nPoints]=iLastX;
                                yData[nPoints++]=iLastY;
                                horizontalLine=false;
                            }
                        }
                        // Same logic for columns: points on one pixel column form a vertical run,
                        // kept as its min and max y.
                        if(iLastX==xi){
                            if(!horizontalLine){
                                if(!verticalLine){
                                    if(iLastY<yi){
                                        ortoLineMin=iLastY;
                                        ortoLineMax=yi;
                                    }else{
                                        ortoLineMin=yi;
                                        ortoLineMax=iLastY;
                                    }
                                    refresh=true;
                                    verticalLine=true;
                                }else{
                                    ortoLineMin=Math.Min(ortoLineMin,yi);
                                    ortoLineMax=Math.Max(ortoLineMax,yi);
                                    refresh=true;
                                }
                            }
                        }else{
                            // When the column changes, the vertical run is written from
                            // ortoLineMin to ortoLineMax+1, and the curve restarts at the last
                            // point.
                            if(verticalLine){
                                endLine();
                                    
                                pointsPerLine[nLines-1]=2;
                                xData[nPoints]=iLastX;
                                yData[nPoints++]=ortoLineMin;
                                xData[nPoints]=iLastX;
                                yData[nPoints++]=ortoLineMax+1;
                                
                                endLine();
                                pointsPerLine[nLines-1]=1;
                                xData[nPoints]=iLastX;
                                yData[nPoints++]=iLastY;
                                verticalLine=false;
                            }
                        }
                    }
                    // Points not absorbed into a run are stored in whole-pixel coordinates
                    // together with their symbol flag.
                    if(!refresh){
                        xData[nPoints]=xi;
                        yData[nPoints]=yi;
                        drawSymbols[nPoints]=isSourceData;
                        nPoints++;
                        pointsPerLine[nLines-1]++;
                    }
                    iLastX=xi;
                    iLastY=yi;
                }else{
                    xData[nPoints]=x;
                    yData[nPoints]=y;
                    drawSymbols[nPoints]=isSourceData;
                    nPoints++;
                    pointsPerLine[nLines-1]++;
                }

                // The unrounded point is kept so addLine can tell whether the next line starts
                // where this one ended.
                hasLastPt=true;
                lastX=x;
                lastY=y;
            }

            

            /// <summary>
            /// Sink entry for clipped lines. When the new line starts exactly at the last point,
            /// only its end is added and the polyline continues. Otherwise the polyline is broken
            /// first and both ends are added. The first line after creation or a break also adds
            /// both ends.
            /// </summary>
            public void addLine(float startX,float startY,float endX,float endY,bool startIsSource,bool endIsSource){
                if(!hasLastPt){
                    add(startX,startY,startIsSource);
                }else if(startX!=lastX || startY!=lastY){
                    newLine();
                    add(startX,startY,startIsSource);
                }
                add(endX,endY,endIsSource);
            }

            #region trim
            internal void trim(){
            }
            #endregion
            /// <summary>
            /// Symbols are drawn when the appearance has a symbol whose type is not ST_NONE.
            /// singlePixelLine turns on pixel flooring and run merging, and creates the GDI pen
            /// with width 1 in the curve pen color.
            /// </summary>
            internal NormalLineSegment(CurveAppearance appearance,bool singlePixelLine){
                this.appearance=appearance;
                if(appearance.symbol!=null && appearance.symbol.Type!=DataSymbol.ST_NONE){
                    hasSymbols=true;
                }
                if(singlePixelLine){
                    optimize=true;
                    hPen=Gdi.CreatePen(0,1,Gdi.RGB(appearance.curvePen.Color));
                }

            }
            /// <summary>
            /// Deletes the GDI pen once; the handle is cleared, so a second call does nothing.
            /// </summary>
            private void Dispose(bool disposing){
                if(hPen!=IntPtr.Zero){
                    Gdi.DeleteObject(hPen);
                    hPen=IntPtr.Zero;
                }
            }

            #region IDisposable Members

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            ~NormalLineSegment(){
                Dispose(false);
            }
            #endregion
        }

        //Used to store VLine data, many holes possible
        //holes more efficient than having numerous DrawableSegments
        //over the whole scroll range (several thousand instances).
		private class VLineSegment{
			/// <summary>
			/// Pixel column of the first entry, relative to the left edge of the plot part area.
			/// Draw adds the area's Left, and scrolling subtracts the scroll amount.
			/// </summary>
			internal int startX;
            /// <summary>
            /// nLines counts columns reserved so far, gaps included; nEntries is how many are used
            /// for drawing, and currLine and nextLine bring it up to nLines. minY and maxY hold,
            /// per column, the smallest and largest Y in plot units, and Expand grows them.
            /// </summary>
            private int nLines;
            internal int nEntries;
            internal double[] minY=new double[512];
            internal double[] maxY=new double[512];
			internal CurveAppearance appearance;

			internal VLineSegment(CurveAppearance appearance){
				this.appearance=appearance;
			}

            /// <summary>
            /// Grows both arrays to twice their length, or to nEntries if that is larger. Only the
            /// first nEntries-1 values are copied, because the caller writes entry nEntries-1 right
            /// after.
            /// </summary>
            private void Expand(){
                int size=Math.Max(minY.Length*2,nEntries);
                double[] t=new double[size];
                double[] b=new double[size];
                Array.Copy(minY,0,t,0,Math.Min(minY.Length,nEntries-1));
                Array.Copy(maxY,0,b,0,Math.Min(maxY.Length,nEntries-1));
                minY=t;
                maxY=b;
            }

            /// <summary>
            /// Returns the index of the last column so its min and max can be widened, after
            /// counting any gaps appended since as entries.
            /// </summary>
            internal int currLine(){
                nEntries=nLines;
                if(nEntries>minY.Length){
                    Expand();
                }
                return nEntries-1;
            }

            /// <summary>
            /// Opens the next column and returns its index. The caller must fill minY and maxY
            /// there, because the array slot may still hold an older value.
            /// </summary>
            internal int nextLine(){
                nLines++;
                nEntries=nLines;
                if(nEntries>minY.Length){
                    Expand();
                }
                return nEntries-1;
            }
            /// <summary>
            /// Records a column where the function has no valid value. Leading gaps only move
            /// startX one pixel right, so a segment does not begin with empty columns. Later gaps
            /// reserve a column with min and max 0, which becomes an entry when the next column is
            /// opened.
            /// </summary>
            internal void AppendGap(){
                if(nEntries==0){
                    //remove gaps at the beginning of the segment
                    startX++;
                }else{
                    if(nLines<minY.Length){
                        minY[nLines]=maxY[nLines]=0;
                    }
                    nLines++;
                }
            }

            /// <summary>
            /// Drops the first numToRemove columns by moving the rest to the front; the caller sets
            /// startX to match. numToRemove must be below nEntries, which scrollVLineData ensures
            /// by deleting the whole segment otherwise.
            /// </summary>
            internal void RemoveLeftVLines(int numToRemove){
                nEntries-=numToRemove;
                nLines-=numToRemove;
                Array.Copy(minY,numToRemove,minY,0,nEntries);
                Array.Copy(maxY,numToRemove,maxY,0,nEntries);
            }

            /// <summary>
            /// Shrinks both arrays to exactly nEntries values.
            /// </summary>
            internal void trim(){
                double[] temp=new double[nEntries];
                double[] temp2=new double[nEntries];
                Array.Copy(minY,0,temp,0,nEntries);
                Array.Copy(maxY,0,temp2,0,nEntries);
                minY=temp;
                maxY=temp2;
            }
		}

        //max and min plottable data-values
        protected Bounds	minMaxTotalX=new Bounds();
        /// <summary>
        /// minMaxTotalX and minMaxTotalY cover every data value scanned by updateDataOrder plus the
        /// autoscale base ranges. minMaxCurveX and minMaxCurveY cover what was put into the current
        /// buffer. informAxisAboutBounds hands both kinds to the scalers. The include calls skip
        /// infinite values.
        /// </summary>
        protected Bounds	minMaxTotalY=new Bounds();
        /// <summary>
        /// Limits on the autoscaled range length, enforced by UpdateMinMaxBounds. The defaults
        /// double.MaxValue and 0 leave a finite, ordered range unchanged.
        /// </summary>
        private double		maxRangeLengthX=double.MaxValue;
	    private double		minRangeLengthX;
		private AutoScaleAlignment	autoscaleAlignmentX=AutoScaleAlignment.Center;

        protected Bounds	minMaxCurveX=new Bounds();
        protected Bounds	minMaxCurveY=new Bounds();
        private double		maxRangeLengthY=double.MaxValue;
	    private double		minRangeLengthY;
		private AutoScaleAlignment	autoscaleAlignmentY=AutoScaleAlignment.Center;
        private bool m_enabledAutoBounds=true;

	    private ScalarAxis			xAxis;
	    private ScalarAxis			yAxis;
	    private ScalarAxisScaler	xAxisScaler;
	    private ScalarAxisScaler	yAxisScaler;

		/// <summary>
		/// Buffered drawable pieces, all of the type named by bufferType. The update methods clear
		/// and refill them, and Draw, DrawSelected and distanceFromPoint read them.
		/// </summary>
		protected ArrayList segments=new ArrayList();
        protected int bufferType=ST_UNKNOWN;

	    /// <summary>
	    /// Axis ranges cached at the start of Update, Draw, DrawSelected and FindClosestDataPoint;
	    /// the clipping methods read them as the visible bounds.
	    /// </summary>
	    private double	xMin;
	    private double	xMax;
	    private double	yMin;
	    private double	yMax;

		/// <summary>
		/// setPlotDataArray clears plotFunction and setPlotFunction clears plotDataArray. If both
		/// are set, as the info constructor can do, Update and the hit-test methods use the data
		/// array.
		/// </summary>
		protected PlotDataArray			plotDataArray;
		protected SimpleFunction		plotFunction;
        /// <summary>
        /// Positions of the first X, Y and COLOR entries in each PlotData record, found by
        /// getPlotDataIndices. They are -1 when a column is absent; a missing COLOR column means
        /// per-record colors are ignored.
        /// </summary>
        protected int nPlotDataEntries;
        protected int indexXYCurveX;
        protected int indexXYCurveY;
        protected int indexXYCurveColor;
        /// <summary>
        /// Added to every X and Y value read by getDataAt, so the whole curve is shifted without
        /// changing the data.
        /// </summary>
        private double xOffset;
        private double yOffset;
        /// <summary>
        /// Single reusable record that getDataAt overwrites. Values read from it must be copied
        /// before the next getDataAt call.
        /// </summary>
        private PlotData plotData;
        private string name=string.Empty;

        /// <summary>
        /// Data change counter at the last Update. The start value -1, and the decrements in
        /// setXOffset and setYOffset, make it differ from the array's counter, so the next Update
        /// takes the full-rebuild path.
        /// </summary>
        private int nChanges=-1;
        /// <summary>
        /// Axis state at the last Update: X range, scale-change counts and pixel scroll offsets.
        /// Comparing them with the current axes tells whether the buffer can be drawn as is,
        /// shifted, or must be rebuilt.
        /// </summary>
        private Range bufferRange=new Range();
        private int nXScaleChanges=-1;
        private int nYScaleChanges=-1;
        private long xBufferPixelOffset;
        private long yBufferPixelOffset;

		/// <summary>
		/// Plot-coordinate box of data buffered in the current Update, grown by
		/// includeInUpdateRect; dataInUpdateRect says whether it holds anything yet. needFullUpdate
		/// forces a rebuild after a base range changes. nDataLastUpdate is the valid record count
		/// when the buffer was last brought up to date.
		/// </summary>
		private RectD updateRect=new RectD();
        private bool needFullUpdate;
        private bool dataInUpdateRect;
        private int nDataLastUpdate;

        /// <summary>
        /// Scratch objects reused across calls; functionMinMaxOver receives each interval's min and
        /// max over one pixel column.
        /// </summary>
        private Bounds functionMinMaxOver=new Bounds();
        private Rect workRect=new Rect();
        private RectD workRectD=new RectD();
        /// <summary>
        /// One batch buffer shared by Draw and DrawSelected; init resets it and frees the old pens
        /// at the start of each pass.
        /// </summary>
        private VLinePointBuffer drawPointBuffer=new VLinePointBuffer();

		/// <summary>
		/// When true, the parts of a line above or below the Y range are drawn along the top or
		/// bottom edge instead of being cut off.
		/// </summary>
		public bool addHorizontalLineWhenOutside=true;

		public CurveAppearance curveAppearance=new CurveAppearance(new PenDescr(Color.Red,0.75f,GraphicsUnit.Point),CurveAppearance.DC_LINE,null);
		private bool usePlotDataColor=true;

		private bool plotFunctionChanged;

        #region Time utility variables
        /// <summary>
        /// lastBufferX and lastBufferY keep the last record processed by the latest append;
        /// informAxisAboutBounds passes them to the scalers as the autoscale last point.
        /// </summary>
        public double timeOrigin=0;
        private double lastBufferX;
        private double lastBufferY;
        #endregion

        /// <summary>
        /// Order of the X values. checkDataOrder resets it and updateDataOrder refines it; only the
        /// ascending case allows the VLine buffer and partial rebuilds that start at locateIndex.
        /// </summary>
        protected int dataOrder=3;

		public event EventHandler Locked;
		public event EventHandler Unlocked;

        /// <summary>
        /// Changing this sets bufferType to ST_UNKNOWN, so the buffer is rebuilt. Segments are
        /// split and colored by the COLOR column only while it is true.
        /// </summary>
        public bool UsePlotDataColor{
            get{return usePlotDataColor;}
            set{
                if(usePlotDataColor!=value){
                    usePlotDataColor=value;
                    bufferType=ST_UNKNOWN; //update the line buffer
                }
            }
        }

        public double MinRangeLengthX{
            get{return minRangeLengthX;}
            set{minRangeLengthX=value;}
        }
        public double MaxRangeLengthX{
            get{return maxRangeLengthX;}
            set{maxRangeLengthX=value;}
        }

        /// <summary>
        /// The name shown for the curve, e.g. by the data reader; never null.
        /// </summary>
        public string getName(){
            return name;
        }
        public void setName(string name){
            this.name=(name!=null) ? name : string.Empty;
        }

        /// <summary>
        /// The time origin comes from the matching data column. A function curve, or any other axis
        /// type, gets AbsTime.Undefined.
        /// </summary>
        public override AbsTime GetTimeOrigin(AxisType axisType){
            switch(axisType){
                case AxisType.X:
                    if(plotDataArray!=null){
                        return plotDataArray.GetTimeOrigin(PlotDataType.X);
                    }
                    break;
                case AxisType.Y:
                    if(plotDataArray!=null){
                        return plotDataArray.GetTimeOrigin(PlotDataType.Y);
                    }
                    break;
            }
            return AbsTime.Undefined;
        }

        public AutoScaleAlignment AutoscaleAlignmentX{
            get{return autoscaleAlignmentX;}
            set{autoscaleAlignmentX=value;}
        }

        Range xAutoScaleBaseRange=new Range();
        /// <summary>
        /// checkDataOrder folds the base range into the total bounds, and the buffer rebuilds fold
        /// it into the curve Y bounds, so setting it requests a full update.
        /// </summary>
        public Range AutoscaleBaseRangeX{
            set{
                xAutoScaleBaseRange=value;
                needFullUpdate=true;
            }
            get{return xAutoScaleBaseRange;}
        }

        public double MinRangeLengthY{
            get{return minRangeLengthY;}
            set{minRangeLengthY=value;}
        }
        public double MaxRangeLengthY{
            get{return maxRangeLengthY;}
            set{maxRangeLengthY=value;}
        }

        public AutoScaleAlignment AutoscaleAlignmentY{
            get{return autoscaleAlignmentY;}
            set{autoscaleAlignmentY=value;}
        }

        Range yAutoScaleBaseRange=new Range();
        public Range AutoscaleBaseRangeY{
            set{
                yAutoScaleBaseRange=value;
                needFullUpdate=true;
            }
            get{return yAutoScaleBaseRange;}
        }
 
        string quantityX=String.Empty;
        public string QuantityX{
            get{return quantityX;}
            set{
                if(value!=null){
                    quantityX=value;
                }else{
                    quantityX=String.Empty;
                }
            }
        }

        string unitX=String.Empty;
        public string UnitX{
            get{return unitX;}
            set{
                if(value!=null){
                    unitX=value;
                }else{
                    unitX=String.Empty;
                }
            }
        }

        string quantityY=String.Empty;
        public string QuantityY{
            get{return quantityY;}
			set{
                if(value!=null){
                    quantityY=value;
                }else{
                    quantityY=String.Empty;
                }
			}
        }

        string unitY=String.Empty;
        public string UnitY{
            get{return unitY;}
			set{
                if(value!=null){
                    unitY=value;
                }else{
                    unitY=String.Empty;
                }
			}
        }

        /// <summary>
        /// Determine if the XY-curve should be included in auto-bounds calculations.
        /// This is useful for indicator-curves that are dependent on other data sources in
        /// the plot, i.e. curves providing information about limits and boundaries.
        /// </summary>
        public bool EnabledAutoBounds{
            get{return m_enabledAutoBounds;}
            set{m_enabledAutoBounds=value;}
        }
		#endregion

		#region Constructors
		/// <summary>
		/// The constructors that take axes create new scalers from them. Those that take scalers
		/// share the given ones and add a reference to each. Dispose removes one reference from
		/// both scalers in either case.
		/// </summary>
		public XYCurve(ScalarAxis xAxis,ScalarAxis yAxis,PlotDataArray plotDataArray){
			this.xAxis=xAxis;
			this.yAxis=yAxis;
            xAxisScaler=xAxis.CreateScaler();
            yAxisScaler=yAxis.CreateScaler();
			this.plotDataArray=plotDataArray;
		}

        public XYCurve(ScalarAxisScaler xAxisScaler,ScalarAxisScaler yAxisScaler,PlotDataArray plotDataArray){
            xAxis=xAxisScaler.Axis;
            yAxis=yAxisScaler.Axis;
            this.xAxisScaler=xAxisScaler;
            this.yAxisScaler=yAxisScaler;
            xAxisScaler.AddReference();
            yAxisScaler.AddReference();
            this.plotDataArray=plotDataArray;
        }

		public XYCurve(ScalarAxis xAxis,ScalarAxis yAxis,SimpleFunction plotFunction){
			this.xAxis=xAxis;
			this.yAxis=yAxis;
            xAxisScaler=xAxis.CreateScaler();
            yAxisScaler=yAxis.CreateScaler();
			this.plotFunction=plotFunction;
		}

        public XYCurve(ScalarAxisScaler xAxisScaler,ScalarAxisScaler yAxisScaler,SimpleFunction plotFunction){
            xAxis=xAxisScaler.Axis;
            yAxis=yAxisScaler.Axis;
            this.xAxisScaler=xAxisScaler;
            this.yAxisScaler=yAxisScaler;   
            xAxisScaler.AddReference();
            yAxisScaler.AddReference();
            this.plotFunction=plotFunction;
        }

		/// <summary>
		/// Rebuilds a curve from saved info. Each axis is reused when the plot already has a scalar
		/// axis matching the info, and created from the info otherwise. The curve adds itself to
		/// the plot only when both axes exist; otherwise a PlotException is thrown and nothing is
		/// added.
		/// </summary>
		public XYCurve(Plot plot,XYCurveInfo info){
			Axis axis=plot.findAxis(info.xAxisInfo);
			if(axis is ScalarAxis){
				xAxis=(ScalarAxis)axis;
			}else{
                xAxis=(ScalarAxis)info.xAxisInfo.create(plot);
			}
            axis=plot.findAxis(info.yAxisInfo);
            if(axis is ScalarAxis){
				yAxis=(ScalarAxis)axis;
			}else{
				yAxis=(ScalarAxis)info.yAxisInfo.create(plot);
			}
			if(xAxis!=null && yAxis!=null){
                this.xAxisScaler=xAxis.CreateScaler();
                this.yAxisScaler=yAxis.CreateScaler();
				addHorizontalLineWhenOutside=info.addHorizontalLineWhenOutside;
				curveAppearance=info.curveAppearance;
				plotDataArray=info.plotDataArray;
				plotFunction=info.plotFunction;
				plot.addPlotPart(this);
			}else{
				throw new PlotException("Failed to add XY-curve");
			}
		}
		#endregion

		#region Enable or disable this plot part
        /// <summary>
        /// Ties the data reference to the Active state. Activation adds one reference and refreshes
        /// the column indices. Deactivation drops the buffer and removes the reference. Dispose and
        /// setPlotDataArray check Active the same way, which keeps add and remove calls paired. A
        /// function only needs its buffer marked as changed.
        /// </summary>
        protected override void OnActiveChanged(EventArgs e){
            base.OnActiveChanged(e);
            if(Active){
                if(plotDataArray!=null){
                    plotDataArray.AddReference();
                    getPlotDataIndices();
                }
                if(plotFunction!=null){
                    plotFunctionChanged=true;
                }
            }else{
                segments.Clear();
                bufferType=ST_UNKNOWN;
                if(plotDataArray!=null){
                    plotDataArray.RemoveReference();
                }
            }
        }
        #endregion
        #region Curve Line-pen properties
        public void setCurveLinePenColor(Color color){
            this.curveAppearance.curvePen.Color=color;
        }

        public void setCurveLinePenWidth(float width,GraphicsUnit unit){
            this.curveAppearance.curvePen.Width=width;
            this.curveAppearance.curvePen.Unit=unit;
        }

        public Color getCurveLinePenColor(){
            return this.curveAppearance.curvePen.Color;
        }

        public float getCurveLinePenWidth(){
            return this.curveAppearance.curvePen.Width;
        }
        #endregion

        #region Utility-functions

        /// <summary>
        /// Y of the straight line through both points at the given x. Example: (0,0) to (10,20) at
        /// x=5 gives gradient 2 and y=10. When both x values are equal, double division yields an
        /// infinite or NaN result rather than an exception.
        /// </summary>
        protected static double calculateIntersectionY(Point2d startPt, Point2d endPt, double x){
            double grad=(endPt.y-startPt.y)/(endPt.x-startPt.x);
            return startPt.y+grad*(x-startPt.x);
        }

        protected static double calculateIntersectionY(double startX,double startY,double endX,double endY,double x){
            double grad=(endY-startY)/(endX-startX);
            return startY+grad*(x-startX);
        }

        /// <summary>
        /// X where the line reaches height y, the mirror of calculateIntersectionY. Example: (2,-4)
        /// to (6,4) at y=0 gives gradient 0.5 and x=2+0.5*4=4.
        /// </summary>
        protected static double calculateIntersectionX(double startX,double startY,double endX,double endY,double y){
            double grad=(endX-startX)/(endY-startY);
            return startX+grad*(y-startY);
        }

        protected static double calculateIntersectionX(Point2d startPt, Point2d endPt, double y){
            double grad=(endPt.x-startPt.x)/(endPt.y-startPt.y);
            return startPt.x+grad*(y-startPt.y);
        }
        #endregion

        public ScalarAxis getXAxis(){
            return xAxis;
        }

        public ScalarAxis getYAxis(){
            return yAxis;
        }
        public ScalarAxisScaler XAxisScaler{
            get{return xAxisScaler;}
        }
        public ScalarAxisScaler YAxisScaler{
            get{return yAxisScaler;}
        }
        public double getXOffset(){
            return xOffset;
        }

        /// <summary>
        /// The offset takes effect at the next Update, which sees the changed nChanges and
        /// rebuilds.
        /// </summary>
        public void setXOffset(double xOffset){
            this.xOffset=xOffset;
            nChanges--; //make sure the line is updated.
        }

        public double getYOffset(){
            return yOffset;
        }

        public void setYOffset(double yOffset){
            this.yOffset=yOffset;
            nChanges--; //make sure the line is updated.
        }

        /// <summary>
        /// Draw uses the buffer only when a source exists, Update has stored a valid range, the X
        /// scale-change count is unchanged, and the X range still starts at the buffered From.
        /// After a scroll the From differs, so nothing is drawn until Update has shifted or rebuilt
        /// the segments.
        /// </summary>
        protected bool canUseSegmentBuffer(){
            if(plotDataArray==null && plotFunction==null){
                return false;
            }
            if(!bufferRange.IsValid){
                return false;
            }else if(nXScaleChanges==xAxisScaler.ScaleChangesCount){
                return bufferRange.From==xAxisScaler.GetRange().From;
            }
            return false;
        }
		#region Adding curve data

        #region ILineSink addClippedLine (Used in normal line mode)

		//Add a line clipped to the bounds of the plot.
		private void addClippedLine(ILineSink sink,double startX,double startY,double endX,double endY,bool addHorizontalLineWhenOutside){
			//remove invisible parts of the line and generate enclosed horizontal lines
			bool startIsSource=true;
			// An endpoint moved onto a bound is not a real data value, so its flag is cleared and
			// no symbol is drawn there.
			bool endIsSource=true;

			double newY;
			// Clips against the X range first. With xMin 0, the line (-2,4)->(2,0) crosses x=0 at
			// y=2, so its start becomes (0,2); a line wholly left of 0 is dropped. Comparing
			// startX with endX tells which endpoint is the outside one to replace.
			if(startX<xMin || endX<xMin){ //clip by left bound
				if(startX<xMin && endX<xMin){ //the whole line is outside the left bound
					//the line is not visible, return
					return;
				}else{
					newY=calculateIntersectionY(startX,startY,endX,endY,xMin);
					if(startX<endX){
						startX=xMin;
						startY=newY;
                        startIsSource=false;
					}else{
						endX=xMin;
						endY=newY;
                        endIsSource=false;
					}
				}
			}
			if(startX>xMax || endX>xMax){ //clip by right bound
				if(startX>xMax && endX>xMax){ //the whole line is outside the right bound
					//the line is not visible, return
					return;
				}else{
					newY=calculateIntersectionY(startX,startY,endX,endY,xMax);
					if(startX>endX){
						startX=xMax;
						startY=newY;
                        startIsSource=false;
					}else{
						endX=xMax;
						endY=newY;
                        endIsSource=false;
					}
				}
			}
            // After X clipping, the remaining endpoints extend the curve bounds for autoscaling.
            // This happens before Y clipping, so values above or below the visible range still
            // count.
            if(!Double.IsInfinity(startX)) minMaxCurveX.include(startX);
            if(!Double.IsInfinity(endX)) minMaxCurveX.include(endX);
            if(!Double.IsInfinity(startY)) minMaxCurveY.include(startY);
            if(!Double.IsInfinity(endY)) minMaxCurveY.include(endY);


			// Y clipping. With addHorizontalLineWhenOutside, the outside endpoint is flattened
			// onto the bound at its own x, and the crossing point is kept as an extra vertex, so
			// the output runs along the border and then along the real line. Example with yMin 0:
			// (2,-4)->(6,4) crosses at x=4 and becomes (2,0)->(4,0)->(6,4). Without the flag the
			// start is simply moved to (4,0). A line wholly outside becomes one horizontal line on
			// the border.
			bool addHorizontalLine=false;
			bool addHorizontalLine2=false;
			double horizontalLineStartX=0;
			double horizontalLineStartY=0;
			double horizontalLineEndX=0;
			double horizontalLineEndY=0;
			double newX;
			if(startY<yMin || endY<yMin){ //clip by bottom bound
				if(startY<yMin && endY<yMin){ //the whole line is outside the bottom bound
					if(addHorizontalLineWhenOutside){
						//add two lines to make a single horizontal line at the bottom bound
						startY=yMin;
						endY=yMin;
					}else{
						//the line is not visible, return
						return;
					}
				}else{
					newX=calculateIntersectionX(startX,startY,endX,endY,yMin);
					if(startY<yMin){
						if(addHorizontalLineWhenOutside){
							startY=yMin;
							horizontalLineStartX=newX;
							horizontalLineStartY=yMin;
							addHorizontalLine=true;
						}else{
							startX=newX;
							startY=yMin;
                            startIsSource=false;
						}
					}else{
						if(addHorizontalLineWhenOutside){
							endY=yMin;
							horizontalLineEndX=newX;
							horizontalLineEndY=yMin;
							addHorizontalLine2=true;
						}else{
							endX=newX;
							endY=yMin;
                            endIsSource=false;
						}
					}
				}
			}
			// Same for the top bound. A line crossing both bounds gets two border vertices, one
			// from each test.
			if(startY>yMax || endY>yMax){ //clip by top bound
				if(startY>yMax && endY>yMax){ //the whole line is outside the top bound
					if(addHorizontalLineWhenOutside){
						//add two lines to make a single horizontal line at the top bound
						startY=yMax;
						endY=yMax;
					}else{
						//the line is not visible, return
						return;
					}
				}else{
					newX=calculateIntersectionX(startX,startY,endX,endY,yMax);
					if(startY>yMax){
						if(addHorizontalLineWhenOutside){
							startY=yMax;
							horizontalLineStartX=newX;
							horizontalLineStartY=yMax;
							addHorizontalLine=true;
						}else{
							startX=newX;
							startY=yMax;
                            startIsSource=false;
						}
					}else{
						if(addHorizontalLineWhenOutside){
							endY=yMax;
							horizontalLineEndX=newX;
							horizontalLineEndY=yMax;
							addHorizontalLine2=true;
						}else{
							endX=newX;
							endY=yMax;
                            endIsSource=false;
						}
					}
				}
			}
			//Translate and flip the values to window-coordinates, and add to the segment
            includeInUpdateRect(startX,startY);
            // The clipped ends, in plot coordinates, mark what this Update added, for the repaint
            // rectangle.
            includeInUpdateRect(endX,endY);

			float windowStartX;
            // Reuses the screen coordinates of the previous line's end when this line starts at
            // the same plot point. This saves two conversions per joined line and gives
            // bit-identical joints, so NormalLineSegment.addLine sees a continuation and not a
            // break. Update clears hasLastEndPoint at the start of each pass.
            if(hasLastEndPoint && lastEndPlotX==startX){
                windowStartX=lastEndScreenX;
            }else{
                windowStartX=(float)xAxisScaler.PlotToScreenDouble(startX);
            }
			float windowStartY;
            if(hasLastEndPoint && lastEndPlotY==startY){
                windowStartY=lastEndScreenY;
            }else{
                windowStartY=(float)yAxisScaler.PlotToScreenDouble(startY);
            }
			float windowEndX=(float)xAxisScaler.PlotToScreenDouble(endX);
			float windowEndY=(float)yAxisScaler.PlotToScreenDouble(endY);
            lastEndPlotX=endX;
            lastEndPlotY=endY;
            lastEndScreenX=windowEndX;
            lastEndScreenY=windowEndY;
            hasLastEndPoint=true;

			// Emits one, two or three pieces: start to the first border vertex, along the border,
			// then to the end. Border vertices carry no symbol; the original endpoints keep their
			// flags.
			if(addHorizontalLine){
				float middleX=(float)xAxisScaler.PlotToScreenDouble(horizontalLineStartX);
				float middleY=(float)yAxisScaler.PlotToScreenDouble(horizontalLineStartY);
				sink.addLine(windowStartX,windowStartY,middleX,middleY,startIsSource,false);
				if(addHorizontalLine2){
					float middleX2=(float)xAxisScaler.PlotToScreenDouble(horizontalLineEndX);
					float middleY2=(float)yAxisScaler.PlotToScreenDouble(horizontalLineEndY);
                    
					sink.addLine(middleX,middleY,middleX2,middleY2,false,false);
					// The last line runs along the border from the crossing to the end point, which
					// carries the end's symbol flag.
					sink.addLine(middleX2,middleY2,windowEndX,windowEndY,false,endIsSource);
				}else{
					sink.addLine(middleX,middleY,windowEndX,windowEndY,false,endIsSource);
				}
			}else{
				if(addHorizontalLine2){
					float middleX=(float)xAxisScaler.PlotToScreenDouble(horizontalLineEndX);
					float middleY=(float)yAxisScaler.PlotToScreenDouble(horizontalLineEndY);
					sink.addLine(windowStartX,windowStartY,middleX,middleY,startIsSource,false);
					sink.addLine(middleX,middleY,windowEndX,windowEndY,false,endIsSource);
				}else{
					sink.addLine(windowStartX,windowStartY,windowEndX,windowEndY,startIsSource,endIsSource);
				}
			}
		}
        
        /// <summary>
        /// A single record with no neighbor line. It is kept only when inside both ranges, and is
        /// passed on as a zero-length line so the segment stores it with its symbol flag.
        /// </summary>
        private void AddClippedPoint(ILineSink sink,double x,double y){
            if(x<xMin || x>xMax){
                return;
            }
            if(y<yMin || y>yMax){
                return;
            }
            if(!Double.IsInfinity(x)) minMaxCurveX.include(x);
            if(!Double.IsInfinity(y)) minMaxCurveY.include(y);

            float windowX=(float)xAxisScaler.PlotToScreenDouble(x);
            float windowY=(float)yAxisScaler.PlotToScreenDouble(y);

            sink.addLine(windowX,windowY,windowX,windowY,true,false);
        }
        #endregion

        #region ILineSinkDouble addClippedLine (Used in finding closest data point)
        /// <summary>
        /// End-point cache for the double-precision clipper, which serves hit-testing, kept apart
        /// from the float cache used for drawing.
        /// </summary>
        bool hasLastEndPointD;
        double lastEndPlotXD;
        double lastEndPlotYD;
        double lastEndScreenXD;
        double lastEndScreenYD;

		//Add a line clipped to the bounds of the plot.
		private void addClippedLine(ILineSinkDouble sink,double startX,double startY,double endX,double endY,bool addHorizontalLineWhenOutside){
			//remove invisible parts of the line and generate enclosed horizontal lines
			double newY;
            // Same clipping as the float version, but in double precision and without touching the
            // bounds or the update rectangle, since it only feeds the hit-test sink.
            bool startIsSource=true;
            bool endIsSource=true;

			if(startX<xMin || endX<xMin){ //clip by left bound
				if(startX<xMin && endX<xMin){ //the whole line is outside the left bound
					//the line is not visible, return
					return;
				}else{
					newY=calculateIntersectionY(startX,startY,endX,endY,xMin);
					if(startX<endX){
						startX=xMin;
						startY=newY;
                        startIsSource=false;
					}else{
						endX=xMin;
						endY=newY;
                        endIsSource=false;
					}
				}
			}
			if(startX>xMax || endX>xMax){ //clip by right bound
				if(startX>xMax && endX>xMax){ //the whole line is outside the right bound
					//the line is not visible, return
					return;
				}else{
					newY=calculateIntersectionY(startX,startY,endX,endY,xMax);
					if(startX>endX){
						startX=xMax;
						startY=newY;
                        startIsSource=false;
					}else{
						endX=xMax;
						endY=newY;
                        endIsSource=false;
					}
				}
			}

			bool addHorizontalLine=false;
			bool addHorizontalLine2=false;
			double horizontalLineStartX=0;
			double horizontalLineStartY=0;
			double horizontalLineEndX=0;
			double horizontalLineEndY=0;
			double newX;
			if(startY<yMin || endY<yMin){ //clip by bottom bound
				if(startY<yMin && endY<yMin){ //the whole line is outside the bottom bound
					if(addHorizontalLineWhenOutside){
						//add two lines to make a single horizontal line at the bottom bound
						startY=yMin;
						endY=yMin;
					}else{
						//the line is not visible, return
						return;
					}
				}else{
					newX=calculateIntersectionX(startX,startY,endX,endY,yMin);
					if(startY<yMin){
						if(addHorizontalLineWhenOutside){
							startY=yMin;
							horizontalLineStartX=newX;
							horizontalLineStartY=yMin;
							addHorizontalLine=true;
						}else{
							startX=newX;
							startY=yMin;
                            startIsSource=false;
						}
					}else{
						if(addHorizontalLineWhenOutside){
							endY=yMin;
							horizontalLineEndX=newX;
							horizontalLineEndY=yMin;
							addHorizontalLine2=true;
						}else{
							endX=newX;
							endY=yMin;
                            endIsSource=false;
						}
					}
				}
			}
			if(startY>yMax || endY>yMax){ //clip by top bound
				if(startY>yMax && endY>yMax){ //the whole line is outside the top bound
					if(addHorizontalLineWhenOutside){
						//add two lines to make a single horizontal line at the top bound
						startY=yMax;
						endY=yMax;
					}else{
						//the line is not visible, return
						return;
					}
				}else{
					newX=calculateIntersectionX(startX,startY,endX,endY,yMax);
					if(startY>yMax){
						if(addHorizontalLineWhenOutside){
							startY=yMax;
							horizontalLineStartX=newX;
							horizontalLineStartY=yMax;
							addHorizontalLine=true;
						}else{
							startX=newX;
							startY=yMax;
                            startIsSource=false;
						}
					}else{
						if(addHorizontalLineWhenOutside){
							endY=yMax;
							horizontalLineEndX=newX;
							horizontalLineEndY=yMax;
							addHorizontalLine2=true;
						}else{
							endX=newX;
							endY=yMax;
                            endIsSource=false;
						}
					}
				}
			}
			//Translate and flip the values to window-coordinates, and add to the segment
			double windowStartX;
            if(hasLastEndPointD && lastEndPlotXD==startX){
                windowStartX=lastEndScreenXD;
            }else{
                windowStartX=xAxisScaler.PlotToScreenDouble(startX);
            }
			double windowStartY;
            if(hasLastEndPointD && lastEndPlotYD==startY){
                windowStartY=lastEndScreenYD;
            }else{
                windowStartY=yAxisScaler.PlotToScreenDouble(startY);
            }
			double windowEndX=xAxisScaler.PlotToScreenDouble(endX);
			double windowEndY=yAxisScaler.PlotToScreenDouble(endY);
            lastEndPlotXD=endX;
            lastEndPlotYD=endY;
            lastEndScreenXD=windowEndX;
            lastEndScreenYD=windowEndY;
            hasLastEndPointD=true;

			if(addHorizontalLine){
				double middleX=xAxisScaler.PlotToScreenDouble(horizontalLineStartX);
				double middleY=yAxisScaler.PlotToScreenDouble(horizontalLineStartY);
				sink.addLine(windowStartX,windowStartY,middleX,middleY,startIsSource,false);
				if(addHorizontalLine2){
					double middleX2=xAxisScaler.PlotToScreenDouble(horizontalLineEndX);
					double middleY2=yAxisScaler.PlotToScreenDouble(horizontalLineEndY);

					sink.addLine(middleX,middleY,middleX2,middleY2,false,false);
					sink.addLine(middleX2,middleY2,middleX2,middleY2,false,endIsSource);
				}else{
					sink.addLine(middleX,middleY,windowEndX,windowEndY,false,endIsSource);
				}
			}else{
				if(addHorizontalLine2){
					double middleX=xAxisScaler.PlotToScreenDouble(horizontalLineEndX);
					double middleY=yAxisScaler.PlotToScreenDouble(horizontalLineEndY);
					sink.addLine(windowStartX,windowStartY,middleX,middleY,startIsSource,false);
					sink.addLine(middleX,middleY,windowEndX,windowEndY,false,endIsSource);
				}else{
					sink.addLine(windowStartX,windowStartY,windowEndX,windowEndY,startIsSource,endIsSource);
				}
			}
		}
        #endregion
        #region DrawLines

        //note: pen-width & brush-color should be set prior to first call
        private static PointF[] largePointBuffer=new PointF[100];
        /// <summary>
        /// Point arrays reused by the float DrawLines. They are static, so every XYCurve shares
        /// them, and their lengths, 100 and 10, set the chunk sizes.
        /// </summary>
        private static PointF[] smallPointBuffer=new PointF[10];
        /// <summary>
        /// Draws each polyline in chunks of exactly 100 or 10 points through the shared arrays,
        /// overlapping chunks by one point so they join. Lines or remainders under 10 points are
        /// drawn with one DrawLine per pair. Example for a 25-point line: points 0-9 form one
        /// chunk, then 9-18, then 18-24 as six single lines, which leaves index at 25 for the next
        /// line.
        /// </summary>
        private static void DrawLines(HybridGraphics g,HybridPen pen,float[] xData,float[] yData,int[] pointsPerLine,int nLines){
            int index=0;
            for(int line=0; line<nLines; line++){
                int nLinePoints=pointsPerLine[line];

                while(nLinePoints>0){
                    PointF[] buffer;
                    if(nLinePoints >= largePointBuffer.Length){
                        buffer=largePointBuffer;
                    }else if(nLinePoints >= smallPointBuffer.Length){
                        buffer=smallPointBuffer;
                    }else{ //For small polylines, a simple function is likely to be best
                        for(int i=0; i<nLinePoints-1; i++){
                            g.DrawLine(pen,xData[index],yData[index],xData[index+1],yData[index+1]);
                            index++; 
                        }
                        index++; //Skip the last point (it is the first point in the next line too)
                        nLinePoints=0;
                        continue;
                    }
                    for(int i=0; i<buffer.Length; i++){
                        buffer[i]=new PointF(xData[index],yData[index]);
                        index++;
                    }
                    g.DrawLines(pen,buffer);
                    nLinePoints-=buffer.Length;
                    if(nLinePoints>0){
                        nLinePoints++; //Because the last point is the first point in the next line
                        index--;
                    }
                }
            }
        }      
        
        /// <summary>
        /// Chooses a one-pixel pen when drawing is optimized, or at one-to-one resolution when the
        /// scaled width is at most 1.5. Otherwise it uses a pen scaled by the plot's GraphicsScale.
        /// </summary>
        private HybridPen GetPen(PenDescr penDescr){
            if(plot.optimizeDrawing){
                return penDescr.GetSinglePixelPen();
            }else if(plot.OneToOneResolution && penDescr.GetWidth(plot.GraphicsScale)<=1.5f){
                return penDescr.GetSinglePixelPen();
            }else{
                return penDescr.GetPen(plot.GraphicsScale);
            }
        }
        private static Point[] iLargePointBuffer=new Point[100];
        private static Point[] iSmallPointBuffer=new Point[10];

        /// <summary>
        /// Integer-coordinate twin of the float DrawLines, with the same chunking; VLinePointBuffer
        /// uses it for selection outlines.
        /// </summary>
        private static void DrawLines(HybridGraphics g,HybridPen pen,int[] xData,int[] yData,int[] pointsPerLine,int nLines){
            int index=0;
            for(int line=0; line<nLines; line++){
                int nLinePoints=pointsPerLine[line];
                while(nLinePoints>0){
                    Point[] buffer;
                    if(nLinePoints >= iLargePointBuffer.Length){
                        buffer=iLargePointBuffer;
                    }else if(nLinePoints >= iSmallPointBuffer.Length){
                        buffer=iSmallPointBuffer;
                    }else{
                        for(int i=0; i<nLinePoints-1; i++){
                            g.DrawLine(pen,xData[index],yData[index],xData[index+1],yData[index+1]);
                            index++;
                        }
                        index++; //Skip the last point (it is the first point in the next line too)
                        nLinePoints=0;
                        continue;
                    }
                    for(int i=0; i<buffer.Length; i++){
                        buffer[i]=new Point(xData[index],yData[index]);
                        index++;
                    }
                    g.DrawLines(pen,buffer);
                    nLinePoints-=buffer.Length;
                    if(nLinePoints>0){
                        nLinePoints++; //Because the last point is the first point in the next line
                        index--;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// A segment with a GDI pen, made for single-pixel drawing, is drawn with one PolyPolyline
        /// call on the device context; other segments go through DrawLines with a pen from GetPen.
        /// Lines need at least two points and the line connection mode. Symbols are drawn
        /// afterwards, on top of the line, at each stored point marked as data.
        /// </summary>
        private void drawSegment(HybridGraphics g,NormalLineSegment segment){
            //Now draw the curve
            if(segment.nPoints>=2 && segment.appearance.dataConnect==CurveAppearance.DC_LINE){
                if(segment.hPen!=IntPtr.Zero){
                    IntPtr hDC=g.GetHdc(true,true);
                    IntPtr hOldPen=Gdi.SelectObject(hDC,segment.hPen);

                    GdiHelper.polyPolyLine(hDC,segment.xData,segment.yData,segment.pointsPerLine,segment.nLines);

                    Gdi.SelectObject(hDC,hOldPen);
                    g.ReleaseHdc(hDC);
                }else{
                    HybridPen pen=GetPen(segment.appearance.curvePen);
                    DrawLines(g,pen,segment.xData,segment.yData,segment.pointsPerLine,segment.nLines);
                }
            }
            if(segment.hasSymbols){
                segment.appearance.symbol.initGraphics(g,plot.GraphicsScale);
                for(int i=0; i<segment.nPoints; i++){
                    float windowX=segment.xData[i];
                    float windowY=segment.yData[i];
                    if(segment.drawSymbols[i]){
                        segment.appearance.symbol.draw(g,windowX,windowY);
                    }
                }         
            }
        }
        
        /// <summary>
        /// Selection look: the line is redrawn into filledGraphics with a black pen four units
        /// wider than the curve pen (5 when optimized), and symbols are drawn in their selected
        /// form on both graphics.
        /// </summary>
        private void drawSelectedSegment(HybridGraphics outlineGraphics,HybridGraphics filledGraphics,NormalLineSegment segment){
            if(segment.nPoints>=2 && segment.appearance.dataConnect==CurveAppearance.DC_LINE){
                HybridPen pen=new HybridPen(Color.Black,plot.optimizeDrawing ? 5 : segment.appearance.curvePen.GetWidth(plot.GraphicsScale)+4);
                DrawLines(filledGraphics,pen,segment.xData,segment.yData,segment.pointsPerLine,segment.nLines);
            }
            if(segment.appearance.symbol!=null && segment.appearance.symbol.Type!=DataSymbol.ST_NONE){
                segment.appearance.symbol.initSelectedGraphics(outlineGraphics,filledGraphics,plot.GraphicsScale);
                for(int i=0; i<segment.nPoints; i++){
                    float windowX=segment.xData[i];
                    float windowY=segment.yData[i];
                    if(segment.drawSymbols[i]){
                        segment.appearance.symbol.drawSelected(outlineGraphics,filledGraphics,windowX,windowY);
                    }
                }         
            }
        }

		#region Scrolling
        public override bool canScroll(AxisType axisType){
            return true;
        }
        #endregion

		#region Data-point Finding Functions

        #region Data access:
        /// <summary>
        /// Reads the record at index into the shared plotData and applies the offsets. Values are
        /// read and offset even when the record is not valid; callers use the return value to break
        /// the curve.
        /// </summary>
        private bool getDataAt(int index){
            bool isValid=plotDataArray.getValidDataAt(index,plotData);
            plotData.entries[indexXYCurveX].val+=xOffset;
            plotData.entries[indexXYCurveY].val+=yOffset;
            return isValid;
        }
        //Locates the first plot-data index where
        //if before=true, dataPoint<=pos, or
        //if before=false, dataPoint>=pos
        private int locateIndex(double pos,bool before){
            // Binary search on X, so the data must ascend in X. Returns -1 when there is no data,
            // when before is set and every X exceeds pos, or when before is clear and every X is
            // below pos. Inside the data, the loop keeps X[low] < pos <= X[high], so before
            // returns the last index with X below pos. Example for X 0,2,4,6,8 and pos 5: it
            // narrows to indices 2 and 3, returning 2 (X=4) for before and 3 (X=6) otherwise.
            Range xRange=xAxisScaler.GetRange();

            double min=xRange.From;
            double max=xRange.To;

            int nData=plotDataArray.getNumValidData();
            if(nData==0){
                return -1;
            }

	    	int guessLow=0;
            int guessHigh=nData-1;

            getDataAt(guessLow);
            double d=plotData.entries[indexXYCurveX].val;
            if(d>=pos){
                if(before && d!=pos){
                    return -1;
                }else{
                    return guessLow;
                }
            }
            getDataAt(guessHigh);
            d=plotData.entries[indexXYCurveX].val;
            if(d<=pos){
                if(!before && d!=pos){
                    return -1;
                }else{
                    return guessHigh;
                }
            }

            //Binary search
            do{            
                int guess=(guessLow+guessHigh)/2;
                getDataAt(guess);
                d=plotData.entries[indexXYCurveX].val;
                if(d>=pos){
                    guessHigh=guess;
                }else{
                    guessLow=guess;
                }
            }while(guessHigh-guessLow>1);

            if(before){
                return guessLow;
            }else{
                return guessHigh;
            }
        }
        #endregion

        #region update data order functions
	    /// <summary>
	    /// Grows the plot-space box of new data by one point; the first point after
	    /// dataInUpdateRect is cleared sets the box.
	    /// </summary>
	    private void includeInUpdateRect(double x,double y){
            if(dataInUpdateRect){
                updateRect.left=Math.Min(x,updateRect.left);
                updateRect.top=Math.Min(y,updateRect.top);
                updateRect.right=Math.Max(x,updateRect.right);
                updateRect.bottom=Math.Max(y,updateRect.bottom);
            }else{
                updateRect.left=updateRect.right=x;
                updateRect.top=updateRect.bottom=y;
                dataInUpdateRect=true;
            }
	    }

        //Get the data order of the series from the index specified.
        private bool updateDataOrder(int startIndex){
            // Scans records from startIndex on, adding X and Y to the total bounds and refining
            // dataOrder. Unknown becomes ascending or descending at the first change in X, and
            // either becomes unordered at the first step the other way; equal X values change
            // nothing. Example X 1,1,3,2: unknown stays at 1->1, becomes ascending at 3 and
            // unordered at 2. Returns whether the order changed.
            int oldDataOrder=dataOrder;
            int nDataPoints=plotDataArray.getNumValidData();
            if(startIndex<0) startIndex=0;

            if(nDataPoints>startIndex){
                getDataAt(startIndex);
                double lastX=plotData.entries[indexXYCurveX].val;
                double lastY=plotData.entries[indexXYCurveY].val;
                if(!Double.IsInfinity(lastX)) minMaxTotalX.include(lastX);
                if(!Double.IsInfinity(lastY)) minMaxTotalY.include(lastY);

                for(int i=startIndex+1; i<nDataPoints; i++){
                    getDataAt(i);
                    double d=plotData.entries[indexXYCurveX].val;
                    double e=plotData.entries[indexXYCurveY].val;
                    if(!Double.IsInfinity(d)) minMaxTotalX.include(d);
                    if(!Double.IsInfinity(e)) minMaxTotalY.include(e);

                    switch(dataOrder){
                        case CurveAppearance.DATA_ORDER_UNKNOWN:
                            if(d>lastX){
                                dataOrder=CurveAppearance.DATA_ORDER_ASCENDING;
                            }else if(d<lastX){
                                dataOrder=CurveAppearance.DATA_ORDER_DESCENDING;
                            }
                            break;
                        case CurveAppearance.DATA_ORDER_ASCENDING:
                            if(d<lastX){
                                dataOrder=CurveAppearance.DATA_ORDER_UNORDERED;
                            }
                            break;
                        case CurveAppearance.DATA_ORDER_DESCENDING:
                            if(d>lastX){
                                dataOrder=CurveAppearance.DATA_ORDER_UNORDERED;
                            }
                            break;
                    }
                    lastX=d;
                }
            }
            return oldDataOrder!=dataOrder;
        }

        /// <summary>
        /// Full rescan after a data change. Order and total bounds are reset, seeded with the valid
        /// ends of the base ranges, and every record is then scanned.
        /// </summary>
        private void checkDataOrder(){
            dataOrder=CurveAppearance.DATA_ORDER_UNKNOWN;
            
            minMaxTotalX.Invalidate();
            if(xAutoScaleBaseRange.IsFromValid){
                minMaxTotalX.include(xAutoScaleBaseRange.From);
            }
            if(xAutoScaleBaseRange.IsToValid){
                minMaxTotalX.include(xAutoScaleBaseRange.To);
            }
            minMaxTotalY.Invalidate();
            if(yAutoScaleBaseRange.IsFromValid){
                minMaxTotalY.include(yAutoScaleBaseRange.From);
            }
            if(yAutoScaleBaseRange.IsToValid){
                minMaxTotalY.include(yAutoScaleBaseRange.To);
            }
            updateDataOrder(0);
        }
        #endregion
        
        /// <summary>
        /// Vertical-extent variant: adds a column at x spanning y1 to y2, given in either order.
        /// </summary>
        private void includeInUpdateRect(double x,double y1,double y2){
            if(y1>y2){
                double t=y1;
                y1=y2;
                y2=t;
            }
            if(dataInUpdateRect){
                updateRect.left=Math.Min(x,updateRect.left);
                updateRect.top=Math.Min(y1,updateRect.top);
                updateRect.right=Math.Max(x,updateRect.right);
                updateRect.bottom=Math.Max(y2,updateRect.bottom);
            }else{
                updateRect.left=updateRect.right=x;
                updateRect.top=y1;
                updateRect.bottom=y2;
                dataInUpdateRect=true;
            }
        }

		/// <summary>
		/// Rebuilds the per-pixel min/max columns of the function only when the function changed,
		/// the X scale changed, the view scrolled, or the buffer had another type. The X range is
		/// split into the function's intervals. Each column gets the function's min and max over
		/// the part of its pixel width inside an interval. A new VLineSegment starts wherever two
		/// intervals do not join seamlessly.
		/// </summary>
		private void updateFunctionVLines(){
			if(plotFunctionChanged ||
                nXScaleChanges!=xAxisScaler.ScaleChangesCount ||
                xBufferPixelOffset!=xAxis.getPixelScrollOffset() ||
                bufferType!=ST_VLINE){
				bufferType=ST_VLINE;
				segments.Clear();
                minMaxCurveY.Invalidate();

                Range range=xAxisScaler.GetRange();
                double from=range.Min;
                double to=range.Max;

				SimpleFunction.Interval[] ivs=null;
				// A calculation failure leaves the buffer empty and plotFunctionChanged still set,
				// so the next Update tries again.
				try{
					ivs=plotFunction.getIntervalsOverSpan(from,to);
				}catch(GaltaVan.Util.StdMath.CalculationFailedException){
					return;
				}
                // Finds the first interval overlapping [from,to]: one that contains from, or the
                // first one starting inside the range. If the first interval starting after from
                // lies beyond to, range_count becomes -1. If no interval qualifies, it ends at
                // ivs.Length, and nothing is buffered in either case.
                int range_count=0;
                for(; range_count<ivs.Length; range_count++){
                    SimpleFunction.Interval iv=ivs[range_count];
                    double minX=iv.MinX;
                    double maxX=iv.MaxX;
                    if(minX<=from){
                        if(maxX>from){
                            break;
                        }
                    }else{
                        if(minX<=to){
                            break;
                        }else{
                            range_count=-1;
                            break;
                        }
                    }
                }
                if(range_count<0 || range_count>=ivs.Length){return;}
                SimpleFunction.Interval iv_current=ivs[range_count];

                bool lenientBoundsFlag=iv_current.AreBoundsLenient;

				// Starts at the pixel of the later of from and the interval start.
				// frontCoordSampleF and backCoordSampleF are the plot X of this pixel's left and
				// right edges.
				int ix=xAxisScaler.PlotToScreen(Math.Max(from,iv_current.MinX));
                double frontCoordSampleF=xAxisScaler.ScreenToPlot(ix);
                double backCoordSampleF=xAxisScaler.ScreenToPlot(ix+1);

				VLineSegment segment=new VLineSegment(curveAppearance);
                segment.startX=ix-(int)xAxis.PlotPartArea.Left;
                segments.Add(segment);

                bool newX=true;
                bool hadGap=false;
                bool exit;
                do{
                    // process the current subrange.
                    exit=false;

                    // now loop over all sample pairs in the current subrange.
                    do{
                        double workMinX, workMaxX;
                        // Lenient bounds use the whole pixel width. Strict bounds clip it to the
                        // interval and pull open ends inward by OPEN_INTERVAL_MARGIN of the pixel
                        // width, so the function is not evaluated at an excluded end. exit is set
                        // when the pixel ends before the interval does, meaning the interval
                        // continues into the next pixel.
                        if(lenientBoundsFlag){
                            if(backCoordSampleF < iv_current.MaxX){
                                exit = true;
                            }
                            workMinX=frontCoordSampleF;
                            workMaxX=backCoordSampleF;
                        }else{
                            if(frontCoordSampleF<=iv_current.MinX){
                                workMinX=iv_current.MinX;
                                if (iv_current.IsMinXOpen){
                                    workMinX+=(backCoordSampleF-frontCoordSampleF)*OPEN_INTERVAL_MARGIN;
                                }
                            }else{
                                workMinX=frontCoordSampleF;
                            }
                            if(backCoordSampleF>=iv_current.MaxX){
                                workMaxX=iv_current.MaxX;
                                if(iv_current.IsMaxXOpen){
                                    workMaxX-=(backCoordSampleF-frontCoordSampleF)*OPEN_INTERVAL_MARGIN;
                                }
                            }else{
                                workMaxX=backCoordSampleF;
                                exit=true;
                            }
                        }

                        iv_current.getMinMaxOver(workMinX,workMaxX,functionMinMaxOver);
                        // The first sample of a pixel opens a column, or a gap when the interval
                        // has no valid value there. Further samples for the same pixel, from a
                        // joined interval, widen that column.
                        if(newX){
                            if(functionMinMaxOver.Valid){
                                int i=segment.nextLine();
                                segment.minY[i]=functionMinMaxOver.min;
                                segment.maxY[i]=functionMinMaxOver.max;
                            }else{
                                segment.AppendGap();
                            }
                            newX=false;
                        }else if(functionMinMaxOver.Valid){
                            int i=segment.currLine();
                            segment.minY[i]=Math.Min(functionMinMaxOver.min,segment.minY[i]);
                            segment.maxY[i]=Math.Max(functionMinMaxOver.max,segment.maxY[i]);
                        }

                        if(functionMinMaxOver.Valid){
                            if(!Double.IsInfinity(functionMinMaxOver.min) && !Double.IsNaN(functionMinMaxOver.min)){
                                minMaxCurveY.include(functionMinMaxOver.min);
                            }
                            if(!Double.IsInfinity(functionMinMaxOver.max) && !Double.IsNaN(functionMinMaxOver.max)){
                                minMaxCurveY.include(functionMinMaxOver.max);
                            }
                        }

                        // if we are not at the end of the current segment, move on to the next segment.
                        if(!exit){
                            // The pixel reaches the interval end. The next interval continues the
                            // same column when it starts exactly there, neither side is open, and
                            // both give the same value at workMaxX. A next interval beyond to ends
                            // the build, and any other one starts a new VLineSegment at its first
                            // pixel. When there is no next interval, the build ends.
                            range_count++;
                            if(range_count<ivs.Length){
                                SimpleFunction.Interval iveCandidate=ivs[range_count];
                                if(iveCandidate.MinX==iv_current.MaxX && !iveCandidate.IsMinXOpen && !iv_current.IsMaxXOpen && iv_current.evaluate(workMaxX)==iveCandidate.evaluate(workMaxX)) {
                                    iv_current=iveCandidate;
                                    lenientBoundsFlag=iv_current.AreBoundsLenient;
                                }else if(iveCandidate.MinX>to) {
                                    //there is a new segment, but it is beyond the end of the requested range.
                                    exit=true;
                                    hadGap=true;
                                }else{ // another subrange additionally to our current subrange, here the line must be discontinuous.
                                    iv_current=iveCandidate;
                                    lenientBoundsFlag=iv_current.AreBoundsLenient;
                                    segment=new XYCurve.VLineSegment(curveAppearance);
                                    segments.Add(segment);
                                    ix=xAxisScaler.PlotToScreen(iv_current.MinX);
                                    segment.startX=ix-(int)xAxis.PlotPartArea.Left;
                                    frontCoordSampleF=xAxisScaler.ScreenToPlot(ix);
                                    backCoordSampleF=xAxisScaler.ScreenToPlot(ix+1);
                                    newX=true;
                                    exit=true;
                                }
                            }else{
                                // there are no further segments, we are finished.
                                exit=true;
                                hadGap=true;
                            }
                        }else if(backCoordSampleF>=to){
                            // we are past the end of the requested range, so we are finished.
                            hadGap=true;
                        }else{
                            // move on to the next pixel and copy the samples:
                            ix++;
                            // Moves to the next pixel: the old right edge becomes the new left
                            // edge, so the plot X range is covered without gaps or overlap.
                            frontCoordSampleF=backCoordSampleF;
                            backCoordSampleF=xAxisScaler.ScreenToPlot(ix+1);
                            newX=true;
                        }
                    }while(!exit);
                }while(!hadGap);
                // Cleared only after a complete build; the early returns leave it set, so the next
                // Update tries again.
                plotFunctionChanged=false;
            }
        }
        /// <summary>
        /// Polyline version for functions: each interval overlapping the X range becomes one
        /// NormalLineSegment, sampled at steps of one device unit converted to plot X, and each
        /// step is added as a clipped line. Example: if one device unit spans 0.25 plot units, an
        /// interval from 0 to 1 gets lines ending at 0.25, 0.5, 0.75 and 1, the last one added
        /// while plotXValue is still below MaxX.
        /// </summary>
        private void UpdateFunctionNormalLines(){
            if(plotFunctionChanged ||
                nXScaleChanges!=xAxisScaler.ScaleChangesCount ||
                xBufferPixelOffset!=xAxis.getPixelScrollOffset() ||
                bufferType!=ST_NORMALLINE){
                bufferType=ST_NORMALLINE;
                segments.Clear();

                Range range=xAxisScaler.GetRange();
                double from=range.Min;
                double to=range.Max;

                SimpleFunction.Interval[] ivs=null;
                try{
                    ivs=plotFunction.getIntervalsOverSpan(from,to);
                }catch(GaltaVan.Util.StdMath.CalculationFailedException){
                    return;
                }

                int range_count=0;
                for(; range_count<ivs.Length; range_count++){
                    SimpleFunction.Interval iv=ivs[range_count];
                    double minX=iv.MinX;
                    double maxX=iv.MaxX;

                    if(minX<=from){
                        if(maxX>from){
                            break;
                        }
                    }else{
                        if(minX<=to){
                            break;
                        }else{
                            range_count=-1;
                            break;
                        }
                    }
                }
                if(range_count<0 || range_count>=ivs.Length){return;}

                // Math.Abs keeps the step positive on a reversed axis, where screen X grows while
                // plot X shrinks.
                double oneUnitOnWindowInPlotCoords=Math.Abs(
                    xAxisScaler.ScreenToPlot(plot.DeviceUnitSize)-
                    xAxisScaler.ScreenToPlot(0.0));
                for(; range_count<ivs.Length; range_count++){
                    SimpleFunction.Interval iv=ivs[range_count];
                    
                    // Function segments are created here without single-pixel optimisation, so
                    // points stay unrounded and are drawn with a pen from GetPen.
                    NormalLineSegment segment=new NormalLineSegment(curveAppearance,false);
                    segment.XOrigin=plot.PlotPartArea.Left;
                    segment.YOrigin=plot.PlotPartArea.Top;
                    
                    double plotXValue=Math.Max(iv.MinX,from);
                    double plotYValue=iv.evaluate(plotXValue);
                    while(
                        plotXValue<iv.MaxX &&
                        plotXValue<to
                        ){

                        double nextPlotXValue=
                            plotXValue+oneUnitOnWindowInPlotCoords;

                        double nextPlotYValue=
                            iv.evaluate(nextPlotXValue);

                        addClippedLine(segment,
                            plotXValue,plotYValue,
                            nextPlotXValue,nextPlotYValue,
                            addHorizontalLineWhenOutside);
                        plotXValue=nextPlotXValue;
                        plotYValue=nextPlotYValue;
                    }
                    segment.flush();
                    segments.Add(segment);
                }
            }
        }

        /// <summary>
        /// Adds records startIndex..endIndex to the VLine buffer, one column per screen pixel,
        /// holding the min and max Y of the data in that pixel and of the lines between records.
        /// When startIndex is valid and has a previous record, that record continues the last
        /// segment's last column and supplies the joining line. Otherwise the first record starts a
        /// fresh column. The build stops once a column lies past the X range end.
        /// </summary>
        private void appendToVLineBuffer(int startIndex,int endIndex){
            Range range=xAxisScaler.GetRange();
            double to=range.To;

            double plotXValue_last=0;
            double plotYValue_last=0;
            bool lastPlotValue_valid=false;          


            double[] maxNVals=null;
            double[] minNVals=null;
            
            int screenX=0;
            bool newX=true;
            int segmentIndex=-1;

            Color lastColor=curveAppearance.curvePen.Color;
            Color currentColor=lastColor;
            CurveAppearance currentAppearance=curveAppearance;
            VLineSegment currentSegment=null;

            // index is the record whose color sets the starting appearance: the previous record
            // when continuing, else startIndex itself.
            int index=startIndex;
            if(getDataAt(startIndex) && startIndex>0){
                index--;
                getDataAt(startIndex-1);
                lastPlotValue_valid=true;
                plotXValue_last=plotData.entries[indexXYCurveX].val;
                plotYValue_last=plotData.entries[indexXYCurveY].val;

                if(segments.Count>0){
                    newX=false;
                    currentSegment=(VLineSegment)segments[segments.Count-1];
                    maxNVals=currentSegment.maxY;
                    minNVals=currentSegment.minY;
                    segmentIndex=currentSegment.nEntries-1;

                    // Continuing: the screen column of the last buffered entry is recovered from
                    // the segment, then advanced until its right edge reaches the previous record,
                    // so interpolation starts in that record's pixel.
                    screenX=currentSegment.startX+currentSegment.nEntries-1+(int)xAxis.PlotPartArea.Left;
                }else{
                    // No segment to continue, so the scan starts one pixel left of the plot area.
                    screenX=(int)xAxis.PlotPartArea.Left-1;
                }

                while(xAxisScaler.ScreenToPlot(screenX+1)<plotXValue_last){
                    screenX++;
                }
            }else{
                lastPlotValue_valid=false;
                double firstPlotXValue_local=plotData.entries[indexXYCurveX].val;
                if(firstPlotXValue_local>to){
                    return;
                }else{
                    // One pixel left of the first record, so the first pass through the loop opens
                    // that record's own column.
                    screenX=xAxisScaler.PlotToScreen(firstPlotXValue_local)-1;
                }
            }
            // Right edge, in plot X, of the current column; records beyond it belong to later
            // columns.
            double nextPlotXValue=xAxisScaler.ScreenToPlot(screenX+1);
            
            if(indexXYCurveColor>=0 && usePlotDataColor){
                getDataAt(index);
                Color c=plotData.entries[indexXYCurveColor].color;
                if(c!=Color.Transparent && c!=currentColor){
                    currentColor=c;
                    currentAppearance=(CurveAppearance)currentAppearance.Clone();
                    currentAppearance.curvePen.Color=c;
                }
            }

            double plotXValue=0;
            double plotYValue=0;
			for(int i=startIndex; i<=endIndex; i++){
                if(!getDataAt(i)){
                    lastPlotValue_valid=false;
                    newX=true;
                }

                plotXValue=plotData.entries[indexXYCurveX].val;
                plotYValue=plotData.entries[indexXYCurveY].val;
                
                // A new column is needed when a segment break was requested or the record lies
                // past the current column. The column being left is first added to the update box
                // and the curve bounds.
                if(newX || plotXValue>nextPlotXValue){

                    if(currentSegment!=null){
                        includeInUpdateRect(nextPlotXValue,minNVals[segmentIndex],maxNVals[segmentIndex]); //for bitblt'ing gigantic datasets
                        double minY=minNVals[segmentIndex];
                        if(!double.IsInfinity(minY)) minMaxCurveY.include(minY);
                        double maxY=maxNVals[segmentIndex];
                        if(!double.IsInfinity(maxY)) minMaxCurveY.include(maxY);
                    }

                    if(newX){
                        currentSegment=new VLineSegment(currentAppearance);
                        segments.Add(currentSegment);

                        segmentIndex=-1;
                        maxNVals=currentSegment.maxY;
                        minNVals=currentSegment.minY;
                        newX=false;
                    }
                    // Walks the line from the previous record to this one, column by column: at
                    // each column edge its Y widens the current column and seeds the next. Example
                    // with edges at 10.5, 11.5 and 12.5 and records (10,0) then (12.2,22): the
                    // line gives 5 at 10.5 and 15 at 11.5, so the columns become [0,5], [5,15]
                    // and, after the record itself, [15,22].
                    if(lastPlotValue_valid && plotXValue>=nextPlotXValue){ //need to interpolate for new value
                        bool pastEnd=false;
                        do{
                            screenX++;
                            double plotYValueInterpolated=calculateIntersectionY(
                                plotXValue_last,plotYValue_last,
                                plotXValue,plotYValue,
                                nextPlotXValue);

                            if(segmentIndex>=0){
                                if(plotYValueInterpolated>maxNVals[segmentIndex]){
                                    maxNVals[segmentIndex]=plotYValueInterpolated;
                                }
                                if(plotYValueInterpolated<minNVals[segmentIndex]){
                                    minNVals[segmentIndex]=plotYValueInterpolated;
                                }
                            }else{
                                // First column of a new segment: its position is fixed here from
                                // the screen X reached.
                                currentSegment.startX=screenX-(int)xAxis.PlotPartArea.Left;
                                includeInUpdateRect(nextPlotXValue,plotYValue); //for bitblt'ing gigantic datasets
                            }
                            // Past the X range end, the current column is left as it is and the
                            // whole build ends.
                            if(nextPlotXValue>to){
                                pastEnd=true;
                                break;
                            }
                            segmentIndex=currentSegment.nextLine();
                            maxNVals=currentSegment.maxY;
                            minNVals=currentSegment.minY;
                            maxNVals[segmentIndex]=plotYValueInterpolated;
                            minNVals[segmentIndex]=plotYValueInterpolated;
                            if(!double.IsInfinity(plotYValueInterpolated)) minMaxCurveY.include(plotYValueInterpolated);

                            nextPlotXValue=xAxisScaler.ScreenToPlot(screenX+1);
                        }while(plotXValue>nextPlotXValue);
                        if(pastEnd){
                            break;
                        }
                    }else{
                        // No usable previous record, so there is no line to interpolate. The
                        // record opens a column at its own pixel, or ends the build when it lies
                        // past the range.
                        if(plotXValue>to){
                            break;
                        }
                        segmentIndex=currentSegment.nextLine(); //no interpolation needed for the new value
                        maxNVals=currentSegment.maxY;
                        minNVals=currentSegment.minY;
                        screenX=xAxisScaler.PlotToScreen(plotXValue);
                        currentSegment.startX=screenX-(int)xAxis.PlotPartArea.Left;
                        nextPlotXValue=xAxisScaler.ScreenToPlot(screenX+1);
                        maxNVals[segmentIndex]=plotYValue;
                        minNVals[segmentIndex]=plotYValue;
                        if(!double.IsInfinity(plotYValue)) minMaxCurveY.include(plotYValue);
                    }
                }
                
                // Every record widens the current column by its Y; the curve bounds are only
                // touched when the column actually grew.
                bool hasChangedDataValuesForCurrentX=false;
                if(plotYValue>maxNVals[segmentIndex]){
                    maxNVals[segmentIndex]=plotYValue;
                    hasChangedDataValuesForCurrentX=true;
                }
                if(plotYValue<minNVals[segmentIndex]){
                    minNVals[segmentIndex]=plotYValue;
                    hasChangedDataValuesForCurrentX=true;
                }

                if(hasChangedDataValuesForCurrentX){
                    if(!double.IsInfinity(plotYValue)) minMaxCurveY.include(plotYValue);
                }
                
                plotXValue_last=plotXValue;
                plotYValue_last=plotYValue;  
                lastPlotValue_valid=true;

                // A color change, with transparent meaning the curve pen color, clones the
                // appearance, forces a new segment, and processes the same record again via i--,
                // this time without a previous line. On that second pass the colors match, so the
                // record is not repeated again.
                if(indexXYCurveColor>=0 && usePlotDataColor){
                    Color color=plotData.entries[indexXYCurveColor].color;
                    if(color==Color.Transparent){
                        color=lastColor;
                    }
                    if(color!=currentColor){
                        currentAppearance=(CurveAppearance)currentAppearance.Clone();
                        currentAppearance.curvePen.Color=color;
                        newX=true;
                        lastPlotValue_valid=false;
                        currentColor=color;
                        i--;
                    }
                }
            }

            // The last column is added to the update box and the bounds; a segment that received
            // no column is removed again.
            if(currentSegment!=null && segmentIndex>=0){
                includeInUpdateRect(nextPlotXValue,minNVals[segmentIndex],maxNVals[segmentIndex]); //for bitblt'ing gigantic datasets
                double minY=minNVals[segmentIndex];
                if(!double.IsInfinity(minY)) minMaxCurveY.include(minY);
                double maxY=maxNVals[segmentIndex];
                if(!double.IsInfinity(maxY)) minMaxCurveY.include(maxY);
            }else if(currentSegment!=null){
                // remove segment if it contains no lines
                segments.RemoveAt(segments.Count-1);
            }

            // The last record processed is kept for the autoscale last point.
            if(startIndex<=endIndex){
                lastBufferX=plotXValue;   //for bitblt'ing gigantic datasets
                lastBufferY=plotYValue;
            }
        }
        /// <summary>
        /// Rebuilds the VLine buffer from the first record at or after the X range start up to
        /// record nData-1. The old data extent, when known, goes into the update box first, so the
        /// area of the previous curve is covered too. Curve Y bounds restart from the base range.
        /// </summary>
        private void createVLineBuffer(int nData){
            segments.Clear();

            if(minMaxTotalX.isValid && minMaxCurveY.isValid){
                includeInUpdateRect(minMaxTotalX.min,minMaxCurveY.min); //for bitblt'ing gigantic datasets
                includeInUpdateRect(minMaxTotalX.max,minMaxCurveY.max); //for bitblt'ing gigantic datasets
            }
            minMaxCurveY.Invalidate();
            if(yAutoScaleBaseRange.IsFromValid){
                minMaxCurveY.include(yAutoScaleBaseRange.From);
            }
            if(yAutoScaleBaseRange.IsToValid){
                minMaxCurveY.include(yAutoScaleBaseRange.To);
            }

			int startIndex=locateIndex(xAxisScaler.GetRange().From,false);
            if(startIndex<0 || startIndex>=nData){
                return;
            }
			appendToVLineBuffer(startIndex,nData-1);
        }

        //Shifts the VLine segments by the scroll amount (in pixels) and recalculates the min-max bounds
        private void scrollVLineData(int scrollAmount){
            // Curve Y bounds are recomputed from the columns that remain, starting from the base
            // range.
            minMaxCurveY.Invalidate();
            if(yAutoScaleBaseRange.IsFromValid){
                minMaxCurveY.include(yAutoScaleBaseRange.From);
            }
            if(yAutoScaleBaseRange.IsToValid){
                minMaxCurveY.include(yAutoScaleBaseRange.To);
            }

            // Visible start pixel relative to the plot area; columns left of it are dropped.
            // Example: a segment at startX 5 with 20 columns, scrolled by 10 with screenXStart 0,
            // moves to -5, so its first 5 columns are removed and it restarts at 0. Scrolled by 30
            // it would lie wholly left and be deleted.
            int screenXStart=xAxisScaler.PlotToScreen(xAxisScaler.GetRange().From)-(int)xAxis.PlotPartArea.Left;
            int nSegments=segments.Count;
            int nSegmentsToDelete=0;
            for(int i=0; i<nSegments; i++){
                VLineSegment segment=(VLineSegment)segments[i];
                bool deleteSegment=false;
                int startX=segment.startX-scrollAmount;
                
                if(startX<screenXStart){ //this segment has scrolled outside the left of the plot:
                    int dif=screenXStart-startX;
                    startX=screenXStart;
                    if(dif>0){
                        if(dif >= segment.nEntries){
                            nSegmentsToDelete++;
                            deleteSegment=true;
                        }else{
                            segment.RemoveLeftVLines(dif);
                        }
                    }
                }
                
                if(!deleteSegment){
                    int index=0;
                    // The first column seen initializes the bounds when no base range did.
                    if(!minMaxCurveY.isValid && segment.nEntries>0){
                        minMaxCurveY.max=segment.maxY[0];
                        minMaxCurveY.min=segment.minY[0];
                        minMaxCurveY.isValid=true;
                        index++;
                    }
                    while(index<segment.nEntries){
                        if(segment.maxY[index]>minMaxCurveY.max){
                            minMaxCurveY.max=segment.maxY[index];
                        }
                        if(segment.minY[index]<minMaxCurveY.min){
                            minMaxCurveY.min=segment.minY[index];
                        }
                        index++;
                    }
                }
                segment.startX=startX;
            }

            // Deleted segments are counted, then removed from the front of the list. This matches
            // the ones marked for deletion as long as segments are stored left to right, as the
            // ascending-data VLine build creates them.
            for(int i=0; i<nSegmentsToDelete; i++){
                segments.RemoveAt(0);
            }
        }

		/// <summary>
		/// Brings the VLine buffer up to date and returns the screen rectangle to repaint. A data
		/// or type change rebuilds with all records. An X scale change rebuilds with the records
		/// known at the last update, then appends newer ones. A scroll to a larger offset shifts
		/// the columns and appends the records coming into view; any other scroll rebuilds. Any
		/// rebuild returns the whole plot part area; otherwise the box of newly appended records,
		/// or an empty rectangle.
		/// </summary>
		private RectangleF updateVLines(){
            dataInUpdateRect=false;

            Range range=xAxisScaler.GetRange();

            bool recreate=!(bufferType==ST_VLINE);
            bool doAppend=false;
            bool rebuild=false;
            int saveBufferType=bufferType;
            bufferType=ST_VLINE;
            
            int changes=plotDataArray.getDataChanges();

            int interpolatedDataIndex=-1;
            int nData=plotDataArray.getNumValidData();
            if(saveBufferType!=bufferType || nChanges!=changes || needFullUpdate){ //scale or data changed
                recreate=true; //change in dataype or scale or data => recalculate min & max bounds
                rebuild=true;
            }else if(nXScaleChanges!=xAxisScaler.ScaleChangesCount){
                recreate=true;
            }

            // Scroll without other changes. A positive difference shifts the existing columns left
            // and appends records from the first one past the last column.
            if(!recreate && xBufferPixelOffset!=xAxis.getPixelScrollOffset()){
                int dif=(int)(xAxis.getPixelScrollOffset()-xBufferPixelOffset);
                if(dif>0){
                    scrollVLineData(dif);
                    if(segments.Count>0){
                        VLineSegment lastSegment=(VLineSegment)segments[segments.Count-1];
                        interpolatedDataIndex=
                            locateIndex(xAxisScaler.ScreenToPlot(lastSegment.startX+lastSegment.nEntries+(int)xAxis.PlotPartArea.Left),false);
                        if(interpolatedDataIndex>=0){
                            doAppend=true;
                        }
                    }else{
                        recreate=true;
                    }
                }else{
                    recreate=true;
                }
            }

            if(recreate){
                createVLineBuffer(rebuild ? nData : nDataLastUpdate);
			}else if(doAppend){
                if(interpolatedDataIndex<0){
                    createVLineBuffer(nDataLastUpdate);
                }else{
                    appendToVLineBuffer(interpolatedDataIndex,nDataLastUpdate-1);
                }
            }

            // New records since the last update are appended from the later of the first visible
            // record and the first new one, provided the record before it lies left of the range
            // end. rebuild is set here to mark that data was appended.
            if(nData>nDataLastUpdate && !rebuild){
                rebuild=true;
                dataInUpdateRect=false;

                interpolatedDataIndex=locateIndex(range.From,false);
                if(interpolatedDataIndex>=0) {
                    if(interpolatedDataIndex<nDataLastUpdate){
                        interpolatedDataIndex=nDataLastUpdate;
                    }
                    getDataAt(interpolatedDataIndex>0 ? interpolatedDataIndex-1 : interpolatedDataIndex);
                    if(plotData.entries[indexXYCurveX].val<range.To) {
                        appendToVLineBuffer(interpolatedDataIndex,nData-1);
                    }
                }
            }

            // After a rebuild the whole area is repainted, since the columns may have moved.
            if(recreate) {
                return plot.PlotPartArea;
            }

            //Figure out which part of the curve to draw (this also depends on the axes!!)
            if(dataInUpdateRect){
                if(rebuild){ //don't update if this is the only new data
                    Range yRange=yAxisScaler.GetRange();
                    RectD axesRect=workRectD;
                    axesRect.setBounds(range.From,yRange.From,range.To,yRange.To);
                    axesRect.normalize();
                    RectD dataRect=updateRect;
                    
                    // New data is repainted only when its box overlaps the X range, and the Y
                    // range unless border lines are drawn. The box is clamped to the axes,
                    // converted to screen pixels, normalised for reversed axes and widened by half
                    // the pen width plus one pixel.
                    if(dataRect.left<=axesRect.right && dataRect.right>=axesRect.left
                        && (addHorizontalLineWhenOutside || (dataRect.top<=axesRect.bottom && dataRect.bottom>=axesRect.top))
                        ){
                        float lineWidthMargin=(curveAppearance.curvePen.GetWidth(plot.GraphicsScale)/2)+1;
                        RectangleF rect=RectangleF.FromLTRB(
                            (float)(xAxisScaler.PlotToScreen(Math.Max(axesRect.left,dataRect.left))),
                            (float)(yAxisScaler.PlotToScreen(Math.Min(Math.Max(dataRect.top,axesRect.top),axesRect.bottom))), 
                            (float)(xAxisScaler.PlotToScreen(Math.Min(dataRect.right,axesRect.right))),
                            (float)(yAxisScaler.PlotToScreen(Math.Min(Math.Max(dataRect.bottom,axesRect.top),axesRect.bottom))));

                        if(rect.Width<0){
                            rect.Width=-rect.Width;
                            rect.X-=rect.Width;
                        }
                        if(rect.Height<0){
                            rect.Height=-rect.Height;
                            rect.Y-=rect.Height;
                        }
                        rect.Inflate(lineWidthMargin,lineWidthMargin);
                        return rect;
                    }
                }
            }
			return RectangleF.Empty;
		}

        /// <summary>
        /// Adds records startIndex..endIndex to the polyline buffer as clipped lines between
        /// consecutive valid records. With startIndex above 0, the previous record supplies the
        /// first line and the last segment is continued. A range of one record adds just that
        /// point. Invalid records break the polyline, and a color change starts a new segment and
        /// processes the record again.
        /// </summary>
        private void appendToNormalLineBuffer(int startIndex,int endIndex){
		    if(startIndex>endIndex){
                return; //nothing to add
            }
		    double plotXValue_last=0;
		    double plotYValue_last=0;
            bool lastPlotValue_valid=false;

            Color lastColor=curveAppearance.curvePen.Color;
            Color currentColor=lastColor;
            CurveAppearance currentAppearance=curveAppearance;
            NormalLineSegment currentSegment=null;
		
            int index=startIndex;
            if(startIndex>0){
		        index--;
                getDataAt(startIndex-1);
                lastPlotValue_valid=true;
                plotXValue_last=plotData.entries[indexXYCurveX].val;
                plotYValue_last=plotData.entries[indexXYCurveY].val;

                if(segments.Count>0){
                    currentSegment=(NormalLineSegment)segments[segments.Count-1];
                    currentSegment.restart();
                }
            }

            if(indexXYCurveColor>=0 && usePlotDataColor){
                getDataAt(index);
                Color c=plotData.entries[indexXYCurveColor].color;
                if(c!=Color.Transparent && c!=currentColor){
                    currentColor=c;
                    currentAppearance=(CurveAppearance)currentAppearance.Clone();
                    currentAppearance.curvePen.Color=c;
                }
            }

            // Single-pixel optimisation is used only at one-to-one resolution, with optimized
            // drawing or a pen no wider than 1.5 after scaling.
            if(currentSegment==null){
                currentSegment=new NormalLineSegment(currentAppearance,
                    plot.OneToOneResolution &&
                    (plot.optimizeDrawing || currentAppearance.curvePen.GetWidth(plot.GraphicsScale)<=1.5f));
                segments.Add(currentSegment);
            }

            double plotXValue=0,plotYValue=0;
            currentSegment.XOrigin=xAxis.PlotPartArea.Left;
            currentSegment.YOrigin=yAxis.PlotPartArea.Top;
            
            // A lone record has no line to draw, so it is added as a point if visible.
            if(startIndex==endIndex){
                getDataAt(startIndex);
                plotXValue=plotData.entries[indexXYCurveX].val;
                plotYValue=plotData.entries[indexXYCurveY].val;
                AddClippedPoint(currentSegment,plotXValue,plotYValue);
            }else{
                for(int i=startIndex; i<=endIndex; i++){
                    // An invalid record ends the current polyline, and no line is drawn into it.
                    if(!getDataAt(i)){
                        currentSegment.newLine();
                        lastPlotValue_valid=false;
                    }
                    plotXValue=plotData.entries[indexXYCurveX].val;
                    plotYValue=plotData.entries[indexXYCurveY].val;
                    if(lastPlotValue_valid){
                        addClippedLine(currentSegment,
                            plotXValue_last,plotYValue_last,plotXValue,plotYValue,addHorizontalLineWhenOutside);
                    }

                    plotXValue_last=plotXValue;
                    plotYValue_last=plotYValue;  
                    lastPlotValue_valid=true;

                    if(indexXYCurveColor>=0 && usePlotDataColor){
                        Color c=plotData.entries[indexXYCurveColor].color;
                        if(c==Color.Transparent){
                            c=lastColor;
                        }
                        // On a color change the current segment is closed and a new one started
                        // with a copy of the appearance. i-- revisits this record, which, with no
                        // previous point, only becomes the start of the next line.
                        if(c!=currentColor){
                            currentAppearance=new CurveAppearance(currentAppearance);
                            currentAppearance.curvePen.Color=c;
                            
                            currentSegment.flush();
                            currentSegment.trim();
                            currentSegment=new NormalLineSegment(currentAppearance,plot.OneToOneResolution &&
                                (plot.optimizeDrawing || currentAppearance.curvePen.GetWidth(plot.GraphicsScale)<=1.5f));
                            currentSegment.XOrigin=xAxis.PlotPartArea.Left;
                            currentSegment.YOrigin=yAxis.PlotPartArea.Top;
                            segments.Add(currentSegment);

                            lastPlotValue_valid=false;
                            currentColor=c;
                            i--;
                        }
                    }
                }
            }
            // Closing the open line makes nLines count only finished lines for drawing.
            currentSegment.flush();
            if(startIndex<=endIndex){
                lastBufferX=plotXValue; //for bitblt'ing gigantic datasets
                lastBufferY=plotYValue;
            }
		}
        /// <summary>
        /// Rebuilds the polyline buffer. Ascending data on an increasing range starts at the first
        /// record inside the range, and the record before it supplies the line entering from the
        /// left. Any other data is scanned from record 0, since any record may be visible.
        /// </summary>
        private void createNormalLineBuffer(int nData){
            if(minMaxTotalX.isValid && minMaxCurveY.isValid){
                includeInUpdateRect(minMaxTotalX.min,minMaxCurveY.min); //for bitblt'ing gigantic datasets
                includeInUpdateRect(minMaxTotalX.max,minMaxCurveY.max); //for bitblt'ing gigantic datasets
            }
            minMaxCurveY.Invalidate();
            if(yAutoScaleBaseRange.IsFromValid){
                minMaxCurveY.include(yAutoScaleBaseRange.From);
            }
            if(yAutoScaleBaseRange.IsToValid){
                minMaxCurveY.include(yAutoScaleBaseRange.To);
            }


            segments.Clear();
            int startIndex=0;
            Range range=xAxisScaler.GetRange();
            if(dataOrder==CurveAppearance.DATA_ORDER_ASCENDING && range.From<range.To){
                startIndex=locateIndex(range.From,false);
                if(startIndex<0){
                    return;
                }
            }
            appendToNormalLineBuffer(startIndex,nData-1);
        }

        /// <summary>
        /// Brings the polyline buffer up to date. Points are stored in screen coordinates, so any
        /// scale or scroll change on either axis rebuilds with the records known last time, and a
        /// data or type change rebuilds with all records; new records are then appended. When data
        /// was rebuilt or appended, the whole axes rectangle in screen pixels, widened by half the
        /// pen width plus one, is returned; a pan alone returns an empty rectangle.
        /// </summary>
        private RectangleF updateNormalLines(){
            int saveBufferType=bufferType;
            bufferType=ST_NORMALLINE;

            dataInUpdateRect=false;
            Range range=xAxisScaler.GetRange();

            bool recreate=false;
            bool rebuild=false; 
            int changes=plotDataArray.getDataChanges();
            int nData=plotDataArray.getNumValidData();
                if(saveBufferType!=bufferType || nChanges!=changes || needFullUpdate){ //scale or data changed
                recreate=true; //change in dataype or scale or data => recalculate min & max bounds
                rebuild=true;
            }else if(nXScaleChanges!=xAxisScaler.ScaleChangesCount || 
                nYScaleChanges!=yAxisScaler.ScaleChangesCount ||
                xBufferPixelOffset!=xAxis.getPixelScrollOffset() ||
                yBufferPixelOffset!=yAxis.getPixelScrollOffset()){ //only panned => don't recalculate min & max
                recreate=true;
            }

            if(recreate){
                createNormalLineBuffer(rebuild ? nData : nDataLastUpdate); //very slow bottleneck...
            }

            if(nData>nDataLastUpdate && !rebuild){
                rebuild=true;
                dataInUpdateRect=false;
                appendToNormalLineBuffer(nDataLastUpdate,nData-1);
            }

            if(rebuild){
                Range yRange=yAxisScaler.GetRange();
                RectD axesRect=workRectD;
                axesRect.setBounds(range.From,yRange.From,range.To,yRange.To);
                axesRect.normalize();
                float lineWidthMargin=(curveAppearance.curvePen.GetWidth(plot.GraphicsScale)/2)+1;
                RectangleF rect=RectangleF.FromLTRB(
                    (float)(xAxisScaler.PlotToScreen(axesRect.left)),
                    (float)(yAxisScaler.PlotToScreen(axesRect.top)),
                    (float)(xAxisScaler.PlotToScreen(axesRect.right)),
                    (float)(yAxisScaler.PlotToScreen(axesRect.bottom)));

                if(rect.Width<0){
                    rect.Width=-rect.Width;
                    rect.X-=rect.Width;
                }
                if(rect.Height<0){
                    rect.Height=-rect.Height;
                    rect.Y-=rect.Height;
                }
                rect.Inflate(lineWidthMargin,lineWidthMargin);
                return rect;
            }
            return RectangleF.Empty;
        }

        /// <summary>
        /// Locks the sources before raising Locked, while OnUnlocked raises Unlocked before
        /// unlocking in reverse order, so the handlers run while the data is locked.
        /// </summary>
        protected virtual void OnLocked(){
            if(plotDataArray!=null){
                plotDataArray.Lock();
            }
            if(plotFunction!=null){
                plotFunction.Lock();
            }
            if(Locked!=null) Locked(this,EventArgs.Empty);
        }
        protected virtual void OnUnlocked(){
            if(Unlocked!=null) Unlocked(this,EventArgs.Empty);
            if(plotFunction!=null){
                plotFunction.Unlock();
            }
            if(plotDataArray!=null){
                plotDataArray.Unlock();
            }
        }

        /// <summary>
        /// End-point cache of the float clipper: plot and screen coordinates of the last clipped
        /// line's end, reset at the start of each Update.
        /// </summary>
        bool hasLastEndPoint;
        double lastEndPlotX;
        double lastEndPlotY;
        float lastEndScreenX;
        float lastEndScreenY;
        /// <summary>
        /// Refreshes the buffer for the current axes and returns the screen rectangle to repaint.
        /// The data path first updates order and bounds, fully after a data change and otherwise
        /// from the last known record. It then picks the VLine buffer for ascending data on an
        /// increasing range at one-to-one resolution, with no symbols and a thin or optimized pen,
        /// and polylines otherwise. The function path returns an empty rectangle. The state saved
        /// at the end is what later calls compare against.
        /// </summary>
        public override RectangleF Update(){
            RectangleF rect=RectangleF.Empty;
            Range xRange=xAxisScaler.GetRange();
            Range yRange=yAxisScaler.GetRange();
            // Min and Max of each axis range bound the clippers for this pass.
            xMin=xRange.Min;	xMax=xRange.Max;
            yMin=yRange.Min;	yMax=yRange.Max;
            hasLastEndPoint=false;

            OnLocked();
            try{
                if(plotDataArray!=null){
                    if(nChanges!=plotDataArray.getDataChanges() || needFullUpdate){
                        checkDataOrder();
                    }else if(plotDataArray.getNumValidData()!=nDataLastUpdate){
                        // nDataLastUpdate-1 rechecks the step from the last old record into the
                        // new ones; on the first update this is -1, which updateDataOrder raises
                        // to 0.
                        updateDataOrder(nDataLastUpdate-1);
                    }
                    if(dataOrder==CurveAppearance.DATA_ORDER_ASCENDING && xRange.From<xRange.To && plot.OneToOneResolution){
                        if(curveAppearance.symbol==null || curveAppearance.symbol.Type==DataSymbol.ST_NONE){
                            if(plot.optimizeDrawing || curveAppearance.curvePen.GetWidth(plot.GraphicsScale)<=1.5f){
                                rect=updateVLines();
                            }else{
                                rect=updateNormalLines();
                            }
                        }else{
                            rect=updateNormalLines();
                        }
                    }else{
                        rect=updateNormalLines();
                    }
                    // Saved only for data sources; function buffers track their changes through
                    // plotFunctionChanged.
                    nChanges=plotDataArray.getDataChanges();
                    nDataLastUpdate=plotDataArray.getNumValidData();
                }else if(plotFunction!=null){
                    if(plot.OneToOneResolution){
                        if(plot.optimizeDrawing || curveAppearance.curvePen.GetWidth(plot.GraphicsScale)<=1.5f){
                            updateFunctionVLines();
                        }else{
                            UpdateFunctionNormalLines();
                        }
                    }else{
                        UpdateFunctionNormalLines();
                    }
                }
            }finally{
                OnUnlocked();
            }
            // Saved after every Update, for both sources, so canUseSegmentBuffer and the next
            // Update can compare.
            nXScaleChanges=xAxisScaler.ScaleChangesCount;
            nYScaleChanges=yAxisScaler.ScaleChangesCount;
            bufferRange.SetRange(xRange);
            xBufferPixelOffset=xAxis.getPixelScrollOffset();
            yBufferPixelOffset=yAxis.getPixelScrollOffset();

            needFullUpdate=false;
            return rect;
		}
        
        public void hideDataPoint(int index){
        }

        public void showDataPoint(int index){
        }

        public void drawDataPointAt(HybridGraphics g,int index,Point2d pos,Point screenPos){
        }

		#region Drawing Functions (paint, printPaint..)

		//draws the curve from its pre-calculated linebuffer
		public override void Draw(HybridGraphics g,RectangleF paintRect){
            // Paints from the buffer and recomputes nothing but screen positions. VLine columns
            // are clamped to the visible Y range, converted to screen rows and batched through
            // drawPointBuffer, which switches pens per segment appearance. Polyline segments first
            // receive the current plot part origin, which shifts their points if the area moved.
            Range xRange=xAxisScaler.GetRange();
            Range yRange=yAxisScaler.GetRange();
            xMin=xRange.Min;
            xMax=xRange.Max;
            yMin=yRange.Min;
            yMax=yRange.Max;

            if(plot==null || !canUseSegmentBuffer()){return;}

            RectangleF plotPartRect=plot.PlotPartArea;

            if(bufferType==ST_VLINE){
                drawPointBuffer.init(g,false);
                {
                    double plotMin=yMin;
                    double plotMax=yMax;

                    int len=segments.Count;
                    for(int index=0; index<len; index++){
                        VLineSegment segment=(VLineSegment)segments[index];
                        drawPointBuffer.setAppearance(segment.appearance);
                        
                        // Each column lies one pixel right of the previous one, starting at the
                        // segment's stored offset plus the area's left edge.
                        int startWindowX=segment.startX+(int)plotPartRect.Left;
                        double[] maxNVals=segment.maxY;
                        double[] minNVals=segment.minY;
                        int nEntries=segment.nEntries;
                        for(int i=0; i<nEntries; i++){
                            double val=maxNVals[i];
                            if(val>plotMax){ //clamp to visible range
                                val=plotMax;
                            }else if(val<plotMin){
                                val=plotMin;
                            }
                            int windowY1=yAxisScaler.PlotToScreen(val);
                            val=minNVals[i];
                            if(val>plotMax){ //clamp to visible range
                                val=plotMax;
                            }else if(val<plotMin){
                                val=plotMin;
                            }
                            int windowY2=yAxisScaler.PlotToScreen(val);
                            drawPointBuffer.addVLine(startWindowX,windowY2,windowY1);
                            startWindowX++;
                        }
                    }
                }
                drawPointBuffer.flush();
            }else{
                int len=segments.Count;
                for(int i=0; i<len; i++){
                    NormalLineSegment segment=(NormalLineSegment)(segments[i]);
                    segment.XOrigin=plotPartRect.Left;
                    segment.YOrigin=plotPartRect.Top;
                    drawSegment(g,segment);
                }
            }
		}
        #endregion
        #region informAxisAboutBounds
        /// <summary>
        /// Forces the bound length into [minRangeLength, maxRangeLength]. Too short, it is widened
        /// around its center: [4,6] with minimum 10 gives [0,10]. Too long, it is cut by alignment:
        /// [0,100] with maximum 20 gives [0,20] for Min, [40,60] for Center and [80,100] for Max.
        /// Changes go to a copy; an unchanged input is returned as the same object.
        /// </summary>
        private Bounds UpdateMinMaxBounds(Bounds bounds,double minRangeLength,double maxRangeLength,AutoScaleAlignment alignment){
            double isize=bounds.max-bounds.min;
            double cpos=(bounds.min+isize/2);

            if(isize<minRangeLength){
                bounds=new Bounds(bounds);
                bounds.min=cpos-minRangeLength/2.0;
                bounds.max=(bounds.min+minRangeLength);
            }else if(isize>maxRangeLength){
                bounds=new Bounds(bounds);
                switch(alignment){
                    case AutoScaleAlignment.Min:
                        bounds.max=bounds.min+maxRangeLength;
                        break;
                    case AutoScaleAlignment.Center:
                        bounds.min=cpos-maxRangeLength/2;
                        bounds.max=bounds.min+maxRangeLength;
                        break;
                    case AutoScaleAlignment.Max:
                        bounds.min=bounds.max-maxRangeLength;
                        break;
                }
            }
            return bounds;
        }

        /// <summary>
        /// X receives only the total data bounds. Y receives both the buffered curve bounds and the
        /// total bounds, each adjusted to the range limits, plus the last buffered point. Nothing
        /// is reported while EnabledAutoBounds is off.
        /// </summary>
        protected internal override void informAxisAboutBounds(AxisType axisType){
            if(m_enabledAutoBounds){
                switch(axisType){
                    case AxisType.X:{
                        Bounds minMaxBounds=UpdateMinMaxBounds(minMaxTotalX,minRangeLengthX,maxRangeLengthX,autoscaleAlignmentX);
                        xAxisScaler.SetAutoscaleMinMaxBounds(null,minMaxBounds);
                        xAxisScaler.SetAutoscaleLastPoint(lastBufferX);
                        }break;
                    case AxisType.Y:{
                        Bounds minMaxBounds2=UpdateMinMaxBounds(minMaxTotalY,minRangeLengthY,maxRangeLengthY,autoscaleAlignmentY);
                        Bounds minMaxCurveBounds=UpdateMinMaxBounds(minMaxCurveY,minRangeLengthY,maxRangeLengthY,autoscaleAlignmentY);

                        yAxisScaler.SetAutoscaleMinMaxBounds(minMaxCurveBounds,minMaxBounds2);
                        yAxisScaler.SetAutoscaleLastPoint(lastBufferY);
                        }break;
                }
            }
        }
        #endregion
        #region Selection Handling
	    /// <summary>
	    /// Selection version of Draw. Polylines get a thicker black outline, and VLine columns go
	    /// through the buffer in selection mode with a black 5-wide pen.
	    /// </summary>
	    public override void DrawSelected(HybridGraphics outlineGraphics,HybridGraphics filledGraphics,RectangleF paintRect){
            Range xRange=xAxisScaler.GetRange();
            Range yRange=yAxisScaler.GetRange();
            xMin=xRange.Min;
            xMax=xRange.Max;
            yMin=yRange.Min;
            yMax=yRange.Max;
		
            if(plot==null || !canUseSegmentBuffer()){return;}

   			RectangleF plotPartRect=plot.PlotPartArea;

			if(bufferType==ST_NORMALLINE){
                int len=segments.Count;
				for(int i=0; i<len; i++){
					NormalLineSegment segment=(NormalLineSegment)(segments[i]);
                    segment.XOrigin=plotPartRect.Left;
                    segment.YOrigin=plotPartRect.Top;
					drawSelectedSegment(outlineGraphics,filledGraphics,segment);
				}
			} else {
				drawPointBuffer.init(filledGraphics,true);
				{
					int len=segments.Count;
					for(int index=0; index<len; index++){
						VLineSegment segment=(VLineSegment)segments[index];
						drawPointBuffer.setAppearance(segment.appearance);
					
						int startWindowX=segment.startX+(int)plotPartRect.Left;
						double[] maxNVals=segment.maxY;
						double[] minNVals=segment.minY;
						int nEntries=segment.nEntries;
						for(int i=0; i<nEntries; i++){
							double val=maxNVals[i];
							if(val>yMax){ //clamp to visible range
								val=yMax;
							}else if(val<yMin){
								val=yMin;
							}
							int windowY1=yAxisScaler.PlotToScreen(val);
							
							val=minNVals[i];
							if(val>yMax){ //clamp to visible range
								val=yMax;
							}else if(val<yMin){
								val=yMin;
							}
							int windowY2=yAxisScaler.PlotToScreen(val);

							drawPointBuffer.addVLine(startWindowX,windowY2,windowY1);
							startWindowX++;
						}
					}
				}
				drawPointBuffer.flush();
			}
		}
        #endregion
        #region distanceFromPoint / findClosestDataPoint Functions

		/// <summary>
		/// Returns the foot of the perpendicular from the reference point, or null when the foot
		/// falls outside the line or the line has no length. Example: (0,0)-(10,0) with reference
		/// (4,3) gives dotProduct 40, so the fraction along the line is sqrt(16/100)=0.4 and the
		/// foot is (4,0).
		/// </summary>
		private Point2d calculateLineProjection(double startX,double startY,
			double endX,double endY,
			double refX,double refY){
			double refMinStartX=refX-startX;
			double refMinStartY=refY-startY;
			double refMinStartDistSq=refMinStartX*refMinStartX+refMinStartY*refMinStartY;
			double lineDeltaX=endX-startX;
			double lineDeltaY=endY-startY;
			double lineLengthSq=lineDeltaX*lineDeltaX+lineDeltaY*lineDeltaY;
			if(lineLengthSq!=0){ //don't suppport lines of length zero
				double dotProduct=refMinStartX*lineDeltaX+refMinStartY*lineDeltaY;
				//length of hypothenuse of triangle formed by the 3 points (refPt, line start, footOfPerpendicular)
				double startToPerpendicularDistSq=dotProduct*dotProduct/lineLengthSq;
				//The perpendicular is most useful if the distance from the start of the line segment
				//to the perpendicular is less than the length of the line segment.
				if(startToPerpendicularDistSq<lineLengthSq && dotProduct>0){
					// Because dotProduct is positive here, this square root equals dotProduct
					// divided by lineLengthSq, the fraction of the way from start to end.
					double startToPerpendicularDist=Math.Sqrt(startToPerpendicularDistSq/lineLengthSq);
					double offsetX=startX+startToPerpendicularDist*(endX-startX);
					double offsetY=startY+startToPerpendicularDist*(endY-startY);
					return new Point2d(offsetX,offsetY);
				}
			}
			return null; //perpendicular doesn't fit
		}

		/// <summary>
		/// Finds the data point, or the point on a connecting line, nearest to a screen position,
		/// with the array locked throughout. Every record is scanned. Visible records compete by
		/// screen distance, or by the symbol's own distance when a symbol is drawn. Unless only
		/// points are wanted, each line between records is clipped and fed to a DistanceLineSink.
		/// Returns null when no record is visible.
		/// </summary>
		private DataPointAndLineDistance FindClosestDataPoint(PlotDataArray plotDataArray,Point pt,bool onlyDataPoints){
            if(curveAppearance.dataConnect==CurveAppearance.DC_NONE){
                onlyDataPoints=true;
            }
            plotDataArray.Lock();
            try{
                int nData=plotDataArray.getNumValidData();
                if(nData<=0){return null;}

                Range xRange=xAxisScaler.GetRange();
                Range yRange=yAxisScaler.GetRange();
                xMin=xRange.Min;
                xMax=xRange.Max;
                yMin=yRange.Min;
                yMax=yRange.Max;

                double plotXMin=xMin;
                double plotXMax=xMax;
                double plotYMin=yMin;
                double plotYMax=yMax;

                DistanceLineSink distanceLineSink=null;
                if(!onlyDataPoints){
                    distanceLineSink=new DistanceLineSink(new Point2d(pt.X,pt.Y));
                }

                //first see if there is a data-point within snap-distance: 
                bool hadLastPlotValue=false;
                double plotXValue_last=0;
                double plotYValue_last=0;
                double snapDistanceSq=Double.MaxValue;
                int minIndex=-1;
                double minPlotXValue=0;
                double minPlotYValue=0;
            
                double mouseX=pt.X;
                double mouseY=pt.Y;
                for(int index=0; index<nData; index++){
                    if(!getDataAt(index)){
                        hadLastPlotValue=false;
                    }
                    double plotXValue=plotData.entries[indexXYCurveX].val;
                    double plotYValue=plotData.entries[indexXYCurveY].val;
                    // Lines are clipped without border lines, so only their visible parts can be
                    // hit; setStartIndex ties the sink's result to the line's first record.
                    if(!onlyDataPoints){
                        if(hadLastPlotValue){
                            distanceLineSink.setStartIndex(index-1);
                            addClippedLine(distanceLineSink,
                                plotXValue_last,plotYValue_last,plotXValue,plotYValue,
                                false);
                        }
                    }
                    if(plotXValue>=plotXMin && plotXValue<=plotXMax && plotYValue>=plotYMin && plotYValue<=plotYMax){
                        double windowDeltaX=mouseX-xAxisScaler.PlotToScreenDouble(plotXValue);
                        double windowDeltaY=mouseY-yAxisScaler.PlotToScreenDouble(plotYValue);
                        double windowDistSq;
                        if(curveAppearance.symbol!=null && curveAppearance.symbol.Type!=DataSymbol.ST_NONE){
                            windowDistSq=curveAppearance.symbol.distanceFromPoint((float)windowDeltaX,(float)windowDeltaY,plot.GraphicsScale);
                            windowDistSq*=windowDistSq;
                        }else{
                            windowDistSq=windowDeltaX*windowDeltaX+windowDeltaY*windowDeltaY;
                        }

                        if(windowDistSq<snapDistanceSq){
                            snapDistanceSq=windowDistSq;
                            minIndex=index;
                            minPlotXValue=plotXValue;
                            minPlotYValue=plotYValue;
                        }
                    }
                    hadLastPlotValue=true;
                    plotXValue_last=plotXValue;
                    plotYValue_last=plotYValue;
                }
                if(minIndex<0){return null;}
            
                double distSq=onlyDataPoints ? Double.MaxValue : distanceLineSink.shortestDistSq;

                int minRealIndex=-1,minRealIndex2=-1;
                // A line closer than any visible point wins. Its foot is recomputed from the two
                // records it joins and converted back to plot values, and both real indices are
                // returned.
                if(distSq<snapDistanceSq){
                    getDataAt(distanceLineSink.minStartIndex);
                    double x1=xAxisScaler.PlotToScreenDouble(plotData.entries[indexXYCurveX].val);
                    double y1=yAxisScaler.PlotToScreenDouble(plotData.entries[indexXYCurveY].val);
                    getDataAt(distanceLineSink.minStartIndex+1);
                    double x2=xAxisScaler.PlotToScreenDouble(plotData.entries[indexXYCurveX].val);
                    double y2=yAxisScaler.PlotToScreenDouble(plotData.entries[indexXYCurveY].val);
                    Point2d offset=calculateLineProjection(x1,y1,x2,y2,pt.X,pt.Y);
                    if(offset!=null){
                        snapDistanceSq=distSq;
                        minRealIndex=plotDataArray.getRealIndex(distanceLineSink.minStartIndex);
                        minRealIndex2=plotDataArray.getRealIndex(distanceLineSink.minStartIndex+1);
                        minPlotXValue=xAxisScaler.ScreenToPlot(offset.x);
                        minPlotYValue=yAxisScaler.ScreenToPlot(offset.y);
                    }
                }
                if(minRealIndex==-1){
                    minRealIndex=plotDataArray.getRealIndex(minIndex);
                }

                // The distance is measured to the pen's edge rather than its center, except when
                // drawing is optimized, and is not allowed below 0.
                float snapDistance=(float)Math.Sqrt(snapDistanceSq);
                snapDistance-=plot.optimizeDrawing ? 0 : curveAppearance.curvePen.GetWidth(plot.GraphicsScale)/2;
                if(snapDistance<0){
                    snapDistance=0;
                }
                return new DataPointAndLineDistance(minRealIndex,minRealIndex2,snapDistance,minPlotXValue,minPlotYValue); 
            }finally{
                plotDataArray.Unlock();
            }
		}
        	
		/// <summary>
		/// Function hit-test: the distance is the vertical screen gap between the position and the
		/// function value at the same X, and no data index is given (-1).
		/// </summary>
		private DataPointAndLineDistance FindClosestPoint(SimpleFunction function,Point pt){
			Range xRange=xAxisScaler.GetRange();
			Range yRange=yAxisScaler.GetRange();

			double plotXValue=xAxisScaler.ScreenToPlot(pt.X);
			double plotYValue=function.evaluate(plotXValue);

			double y=yAxisScaler.PlotToScreenDouble(plotYValue);
			double deltaY=y-pt.Y;
			double distSq=deltaY*deltaY;

			return new DataPointAndLineDistance(-1,(float)Math.Sqrt(distSq),plotXValue,plotYValue);
		}

        /// <summary>
        /// Data sources search points and, when onlyDataPoints is false, lines; function sources
        /// use the vertical gap; with neither source the result is null.
        /// </summary>
        public DataPointAndLineDistance findClosestDataPoint(Point pt,bool onlyDataPoints){
            if(plotDataArray!=null){
                return FindClosestDataPoint(plotDataArray,pt,onlyDataPoints);
            }else if(plotFunction!=null){
                return FindClosestPoint(plotFunction,pt);
            }else{return null;}
        }

        public DataPointAndLineDistance findClosestDataPoint(Point pt){
            return findClosestDataPoint(pt,true);
        }

        /// <summary>
        /// Distance of the curve from a screen position, or Single.MaxValue when nothing is found.
        /// Data curves use findClosestDataPoint including lines. Function curves use the buffered
        /// segments: VLine columns by the distance to each column's vertical span, and polyline
        /// segments through a DistanceLineSink.
        /// </summary>
        public override float distanceFromPoint(Point pt){
			if(plotDataArray!=null){
				DataPointAndLineDistance res=findClosestDataPoint(pt,false);
				if(res!=null){
                return res.distance;
				}
            }else if(plotFunction!=null){
            	float minDistSq=Single.MaxValue;
				{
					for(int segIndex=0; segIndex<segments.Count; segIndex++){
						VLineSegment segment1=segments[segIndex] as VLineSegment;
						if(segment1!=null){
							float startX=segment1.startX+plot.PlotPartArea.Left;
							float endX=startX+segment1.nEntries;
							float distSq=0;
							// The horizontal gap to the segment's pixel span is tested first. Once
							// its square exceeds the best squared distance so far, the remaining
							// segments are not examined.
							if(pt.X<startX){
								distSq=startX-pt.X;
							}else if(pt.X>endX){
								distSq=pt.X-endX;
							}
							if(distSq*distSq>minDistSq){
								break;
							}
							for(int i=0; i<segment1.nEntries; i++){
								float windowY1=(float)yAxisScaler.PlotToScreenDouble(segment1.maxY[i]);
								float windowY2=(float)yAxisScaler.PlotToScreenDouble(segment1.minY[i]);
								if(windowY2<windowY1){
									float t=windowY2;
									windowY2=windowY1;
									windowY1=t;
								}
								// A position beside a column's span counts only the horizontal
								// gap; above or below it, the distance to the nearer end of the
								// span is used.
								if(pt.Y<=windowY2){
									if(pt.Y>=windowY1){
										distSq=pt.X-startX;
										distSq*=distSq;
									}else{
										float deltaY=pt.Y-windowY1;
										float deltaX=pt.X-startX;
										distSq=deltaX*deltaX+deltaY*deltaY;
									}
								}else{
									float deltaY=pt.Y-windowY2;
									float deltaX=pt.X-startX;
									distSq=deltaX*deltaX+deltaY*deltaY;
								}
								if(distSq<minDistSq){
									minDistSq=distSq;
								}
								startX++;
							}
						}else{
							NormalLineSegment segment2=segments[segIndex] as NormalLineSegment;
							// Only perpendicular feet inside the stored lines count here, so a
							// position nearest a polyline's end gets no distance from that
							// segment.
							DistanceLineSink sink=new DistanceLineSink(new Point2d(pt.X,pt.Y));
                            int firstPoint=0;
                            for(int lineIndex=0; lineIndex<segment2.nLines; lineIndex++){ // must test every line of current buffer
                                int numPoints=segment2.pointsPerLine[lineIndex];
                                if(numPoints>1){
                                    double startX=segment2.xData[firstPoint];
                                    double startY=segment2.yData[firstPoint];
                                    for(int i=1; i<numPoints; i++){
                                        double endX=segment2.xData[firstPoint+i];
                                        double endY=segment2.yData[firstPoint+i];
                                        sink.addLine(startX,startY,endX,endY,false,false);

                                        startX=endX;
                                        startY=endY;
                                    }
                                }
                                firstPoint+=numPoints;
                            }
                            if(sink.shortestDistSq<minDistSq){
                                minDistSq=(float)sink.shortestDistSq;
                            }
						}
					}
				}
				return (float)Math.Sqrt(minDistSq);
            }
            return Single.MaxValue;            
        }
        #endregion
        #region Xml
        public override PlotPartInfo getPlotPartInfo(){
            return new XYCurveInfo(this);
        }
        #endregion

        #region Array/Data-source Handling Functions

        /// <summary>
        /// Finds the first X, Y and COLOR column among the data types and sizes the reusable record
        /// for all columns. Later columns of the same type are ignored.
        /// </summary>
        protected void getPlotDataIndices(){
            indexXYCurveX=-1;
            indexXYCurveY=-1;
            indexXYCurveColor=-1;
            plotData=null;
            if(plotDataArray!=null){
                PlotDataType[] types=plotDataArray.getDataTypes();
                nPlotDataEntries=types.Length;
                for(int i=0; i<nPlotDataEntries; i++){
                    if(types[i]==PlotDataType.X && indexXYCurveX==-1){
                        indexXYCurveX=i;
                    }else if(types[i]==PlotDataType.Y && indexXYCurveY==-1){
                        indexXYCurveY=i;
                    }else if(types[i]==PlotDataType.COLOR && indexXYCurveColor==-1){
                        indexXYCurveColor=i;
                    }
                }
                plotData=new PlotData(nPlotDataEntries);
            }
        }

        /// <summary>
        /// Switching to a data array drops any function and, while active, moves the reference from
        /// the old array to the new one. The buffer range, change counter and record count are
        /// reset, so the next Update rebuilds fully.
        /// </summary>
        public void setPlotDataArray(PlotDataArray plotDataArray){
            if(plotFunction!=null){
                plotFunction=null;
            }
            if(this.plotDataArray!=null && Active){
                this.plotDataArray.RemoveReference();
            }
            this.plotDataArray=plotDataArray;
            if(plotDataArray!=null){
                if(Active) plotDataArray.AddReference();
                bufferRange=new Range();
                nChanges=-1;
                nDataLastUpdate=0;
                getPlotDataIndices();
            }
        }
        public PlotDataArray getPlotDataArray(){
            return plotDataArray;
        }

        public int IndexXColumn{
            get{return indexXYCurveX;}
        }
        public int IndexYColumn{
            get{return indexXYCurveY;}
        }

        /// <summary>
        /// Switching to a function releases the data array's reference and marks the function as
        /// changed, so its buffer is rebuilt.
        /// </summary>
        public void setPlotFunction(SimpleFunction plotFunction){
            if(this.plotDataArray!=null && Active){
                this.plotDataArray.RemoveReference();
            }
            this.plotDataArray=null;
            this.plotFunction=plotFunction;
            this.plotFunctionChanged=true;
        }
        public SimpleFunction GetPlotFunction(){
            return plotFunction;
        }
        #endregion

		#region Utility Functions
        /// <summary>
        /// The data reference is removed only while active, which is when it was added; scaler
        /// references are removed only on an explicit dispose. The fields are then cleared.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(plotDataArray!=null && Active)
                plotDataArray.RemoveReference();
            
            if(disposing){
                if(xAxisScaler!=null){
                    xAxisScaler.RemoveReference();
                }
                if(yAxisScaler!=null){
                    yAxisScaler.RemoveReference();
                }
            }
		
            xAxisScaler=null;
            yAxisScaler=null;
        
            plotDataArray=null;
            base.Dispose(disposing);
        }
		#endregion

        #endregion

        #endregion

        /// <summary>
        /// Fraction of one pixel's plot width by which open interval ends are moved inward. With a
        /// pixel 0.5 plot units wide, the end moves by 5e-7.
        /// </summary>
        protected static double OPEN_INTERVAL_MARGIN=1e-06;
    }
}
