/*
 * Collects float points into a series of polylines, stored as flat xs/ys arrays plus a count per
 * polyline; while building, index polylineCount-1 is the open polyline. AddSegment continues the
 * open polyline when a segment starts where the previous one ended, and otherwise flushes and
 * starts again. With snapping, coordinates are floored and consecutive points on one pixel row or
 * column merge into a pending run, which is later written as its own two-point polyline.
 * EndSegment closes the builder before drawing.
 */
using System;

namespace App.Forking {
	public partial class XYCurve {
		
        private sealed class PolylineBuilder : IDisposable, FloatSegmentSink {
			internal Options options;
			internal float[] xs;
			internal float[] ys;
			internal bool[] validFlags;
			internal int[] counts;
			internal int polylineCount=1;
			internal int pointCount;
			internal float offsetX=0f;
			internal float offsetY=0f;
			internal bool hasLast=false;
			internal bool hasSymbols=false;
			internal bool verticalRun=false;
			internal bool horizontalRun=false;
			internal bool snapToPixels=false;
			internal float lastPixelX;
			internal float lastPixelY;
			internal float runMin;
			internal float runMax;
			internal float lastX;
			internal float lastY;
			internal IntPtr penHandle=IntPtr.Zero;
			/// <summary>
			/// Adds the change in offset to every stored x. Example: with offsetX 0 and a stored x
			/// of 5, ShiftX(20) gives 25 and a later ShiftX(30) gives 35.
			/// </summary>
			internal void ShiftX(float value){
				if(this.offsetX != value){
					float delta=value-this.offsetX;
					for(int i=0; i < this.pointCount; i++)
						this.xs[i] += delta;
					this.offsetX = value;
				}
			}
			internal void ShiftY(float value){
				if(this.offsetY != value){
					float delta = value - this.offsetY;
					for(int i=0; i<this.pointCount; i++)
						this.ys[i] += delta;
					this.offsetY = value;
				}
			}
			/// <summary>
			/// Doubles the arrays once fewer than four slots remain. Four is the most a single
			/// AddPoint writes: two run points, a restart point and the new point.
			/// </summary>
			private void EnsureCapacity(){
				if(this.pointCount + 4>this.xs.Length){
					float[] a = new float[this.xs.Length*2];
					Array.Copy(this.xs,0,a,0,this.pointCount);
					xs = a;
					a=new float[this.ys.Length*2];
					Array.Copy(this.ys,0,a,0,this.pointCount);
					this.ys=a;
					bool[] flags=new bool[this.validFlags.Length*2];
					Array.Copy(this.validFlags,0,flags,0,this.pointCount);
					this.validFlags=flags;
				}
			}
			/// <summary>
			/// Keeps the open polyline only if it has two or more points, then opens an empty one,
			/// doubling counts when needed. A polyline with one point or none is dropped instead,
			/// by rewinding pointCount.
			/// </summary>
			private void StartNewPolyline(){
				if(this.counts[this.polylineCount-1]>1){
					if(this.polylineCount>=this.counts.Length){
						int[] a=new int[this.polylineCount*2];
						Array.Copy(counts,0,a,0,polylineCount);
						counts=a;
					}
					counts[polylineCount]=0;
					this.polylineCount++;
				}
				else {
					pointCount -= counts[this.polylineCount-1];
					this.counts[this.polylineCount-1]=0;
				}
			}
			/// <summary>
			/// Clears hasLast so the next point starts fresh. A pending run is written as a
			/// two-point polyline ending at runMax+1; for example, a horizontal run from x 10 to 13
			/// on row 5 becomes (10,5)-(14,5).
			/// </summary>
			internal void FlushPending(){
				this.hasLast=false;
				if(this.verticalRun){
					this.EnsureCapacity();
					this.StartNewPolyline();
					this.counts[this.polylineCount-1]=2;
					this.xs[this.pointCount]=this.lastPixelX;
					this.ys[this.pointCount++]=this.runMin;
					this.xs[this.pointCount]=this.lastPixelX;
					this.ys[this.pointCount++]=this.runMax+1;
					this.StartNewPolyline();
				}
				else if(this.horizontalRun){
					this.EnsureCapacity();
					this.StartNewPolyline();
					this.counts[this.polylineCount-1]=2;
					this.xs[this.pointCount]=this.runMin;
					this.ys[this.pointCount++]=this.lastPixelY;
					this.xs[this.pointCount]=this.runMax+1;
					this.ys[this.pointCount++]=this.lastPixelY;
					this.StartNewPolyline();
				}
				else
					this.StartNewPolyline();
				this.verticalRun=this.horizontalRun=false;
			}
			/// <summary>
			/// Removes the empty polyline that FlushPending left open, so polylineCount counts only
			/// finished polylines.
			/// </summary>
			internal void EndSegment(){
				FlushPending();
				polylineCount--;
			}
			/// <summary>
			/// Reopens one polyline slot and empties the point list when EndSegment left none.
			/// </summary>
			internal void BeginSegment(){
				if(this.polylineCount==0){
					pointCount=0;
					polylineCount++;
				}
			}
			/// <summary>
			/// Without snapping, the point is simply appended. With snapping, a point on the
			/// previous pixel row starts or widens a horizontal run instead of being stored (unless
			/// hasSymbols is set), and a point on the previous pixel column does the same
			/// vertically. Example: last pixel (10,5), then (13.7,5.2) floors to (13,5) and starts
			/// a run from 10 to 13.
			/// </summary>
			internal void AddPoint(float x, float y,bool valid){
				this.EnsureCapacity();
				bool merged=false;
				if(this.snapToPixels){
					float py=(float)Math.Floor(y);
					float px=(float)Math.Floor(x);
					if(this.hasLast && !hasSymbols){
						if(this.lastPixelY==py){
							if(!this.verticalRun){
								if(!this.horizontalRun){
									if(this.lastX<px){
										runMin=this.lastPixelX;
										runMax=px;
									}
									else {
										runMin=px;
										runMax=this.lastPixelX;
									}
									merged=true;
									this.horizontalRun=true;
								}
								else {
									runMin=Math.Min(runMin,px);
									runMax=Math.Max(runMax,px);
									merged=true;
								}
							}
						}
						else if(this.horizontalRun){
							this.StartNewPolyline();
							this.counts[this.polylineCount-1]=2;
							this.xs[this.pointCount]=this.runMin;
							this.ys[this.pointCount++]=this.lastPixelY;
							this.xs[this.pointCount]=this.runMax+1;
							this.ys[this.pointCount++]=this.lastPixelY;
							this.StartNewPolyline();
							this.counts[this.polylineCount-1]=1;
							this.xs[this.pointCount]=this.lastPixelX;
							this.ys[this.pointCount++]=this.lastPixelY;
							this.horizontalRun=false;
						}
						if(this.lastPixelX==px){
							if(!this.horizontalRun){
								if(!this.verticalRun){
									if(this.lastPixelY<py){
										runMin=this.lastPixelY;
										runMax=py;
									}
									else {
										runMin=py;
										runMax=this.lastPixelY;
									}
									merged=true;
									this.verticalRun=true;
								}
								else {
									runMin=Math.Min(runMin,py);
									runMax=Math.Max(runMax,py);
									merged=true;
								}
							}
						}
						else if(this.verticalRun){
							this.StartNewPolyline();
							this.counts[this.polylineCount-1]=2;
							this.xs[this.pointCount]=this.lastPixelX;
							this.ys[this.pointCount++]=this.runMin;
							this.xs[this.pointCount]=this.lastPixelX;
							this.ys[this.pointCount++]=this.runMax+1;
							this.StartNewPolyline();
							this.counts[this.polylineCount-1]=1;
							this.xs[this.pointCount]=this.lastPixelX;
							this.ys[this.pointCount++]=this.lastPixelY;
							this.verticalRun=false;
						}		
					}
					if(!merged){
						this.xs[this.pointCount]=px;
						this.ys[this.pointCount]=py;
						this.validFlags[this.pointCount++]=valid;
						this.counts[this.polylineCount-1]+=1;
					}
					this.lastPixelX=px;
					this.lastPixelY=py;
				}
				else {
					this.xs[this.pointCount]=x;
					this.ys[this.pointCount]=y;
					this.validFlags[this.pointCount++]=valid;
					this.counts[this.polylineCount-1]+=1;
				}
				this.hasLast=true;
				lastX=x;
				lastY=y;
			}
			/// <summary>
			/// Continuation depends on exact float equality with the previous end; any gap flushes
			/// and restarts the polyline at x1.
			/// </summary>
			public void AddSegment(float x1, float y1,float x2,float y2,bool valid1,bool valid2){
				if(!this.hasLast)
					AddPoint(x1,y1,valid1);
				else if(x1!=lastX || y1!=lastY){
					FlushPending();
					AddPoint(x1,y1,valid1);
				}
				AddPoint(x2,y2,valid2);
			}
			internal void ClearPending(){
			}
			internal PolylineBuilder(Options options,bool snap){
				xs=new float[100];
				ys=new float[100];
				validFlags=new bool[100];
				counts=new int[50];
				this.polylineCount=1;
				this.options=options;
				if(options.e!=null && options.e.N!=0)
					hasSymbols=true;
				if(snap){
					snapToPixels=true;
					penHandle=GdiNative.I(0,1,GdiColor.U(options.S.l.ToArgb()));
				}
			}
			private void ReleaseHandle(bool disposing){
				if(penHandle!=IntPtr.Zero){
					GdiNative.I(penHandle);
					penHandle=IntPtr.Zero;
				}
			}
			public void Dispose(){
				ReleaseHandle(true);
				GC.SuppressFinalize(this);
			}
			~PolylineBuilder(){
				ReleaseHandle(false);
			}
		}
	}
}
