/*
 * Collects vertical two-point lines into fixed arrays of 100 points and 50 line counts, then sends
 * them to the target in one call per flush. Normally the lines go through a GDI pen selected into
 * the target's device context; in overlay mode they go through DrawPolylines with a black pen 5
 * wide. BeginBatch must run first. ApplyStyle flushes and swaps the pen whenever the options
 * object changes, and EndBatch sends whatever remains.
 */
using System;

namespace App.Forking {
	public partial class XYCurve {
	
		private sealed class PolyLineBatch : IDisposable {
			private IntPtr penHandle=IntPtr.Zero;
			private bool overlayMode=false;
			int[] xs;
			int[] ys;
			bool[] flags;
			int[] counts;
			private RenderTarget target;
			private Options currentOptions;
			PlotPen overlayPen;
			private int pointCount=0;
			int lineCount=0;
			private void Flush(){
				if(this.lineCount>0){
					if(this.overlayMode)
						XYCurve.DrawPolylines(target,overlayPen,xs,ys,counts,lineCount);
					else {
						// The device context comes from JU. The previous object is selected back
						// before UA receives the context, so this batch's pen is no longer
						// selected when the context is handed back.
						IntPtr hdc=target.JU(true,true);
						IntPtr oldObject=GdiNative.A(hdc,penHandle);
						GaltaVan.UI.GdiHelper.polyPolyLine(hdc,xs,ys,counts,lineCount);
						GdiNative.A(hdc,oldObject);
						target.UA(hdc);
					}
				}
				this.pointCount=0;
				this.lineCount=0;
				this.counts[0]=0;
			}
			internal void CountPoint(){
				if(this.lineCount>=50)
					Flush();
				this.lineCount++;
			}
			internal void EndBatch(){
				if(this.currentOptions!=null)
					Flush();
			}
			internal void AddVerticalSegment(int x,int y1,int y2){
				// Flushes when the two new points would overrun the 100-slot arrays. The second y
				// is moved one pixel past y2, away from y1: y1=10, y2=20 stores 21, and y1=20,
				// y2=10 stores 9.
				if(this.pointCount+2>100)
					Flush();
				xs[this.pointCount]=x;
				ys[this.pointCount++]=y1;
				xs[this.pointCount]=x;
				ys[this.pointCount++]=y2+((y1 < y2)? 1 : -1);
				counts[this.lineCount]=2;
				CountPoint();
			}
			internal void ApplyStyle(Options options){
				if(!object.ReferenceEquals(options,this.currentOptions)){
					if(this.currentOptions!=null){
						Flush();
						if(penHandle!=IntPtr.Zero){
							GdiNative.I(penHandle);
							penHandle=IntPtr.Zero;
						}
						if(overlayPen!=null){
							overlayPen.Dispose();
							overlayPen=null;
						}
					}
					this.currentOptions=options;
					if(this.overlayMode)
						overlayPen=new PlotPen(System.Drawing.Color.Black, 5f);
					else
						penHandle=GdiNative.I(0,1,GdiColor.U(options.S.l.ToArgb()));
				}
			}
			internal void BeginBatch(RenderTarget target,bool overlay){
				this.target=target;
				this.pointCount=0;
				this.lineCount=0;
				this.counts[0]=0;
				this.currentOptions=null;
				if(penHandle!=IntPtr.Zero){
					GdiNative.I(penHandle);
					penHandle=IntPtr.Zero;
				}
				if(overlayPen!=null){
					overlayPen.Dispose();
					overlayPen=null;
				}
				this.overlayMode=overlay;
			}
			private void ReleaseHandles(bool disposing){
				if(penHandle!=IntPtr.Zero)
					GdiNative.I(penHandle);
				penHandle=IntPtr.Zero;
				if(disposing){
					if(overlayPen!=null)
						overlayPen.Dispose();
				}
			}
			public void Dispose(){
				ReleaseHandles(true);
			}
			~PolyLineBatch(){
				ReleaseHandles(false);
				GC.SuppressFinalize(this);
			}
			internal PolyLineBatch(){
				xs=new int[100];
				ys=new int[100];
				flags=new bool[100];
				counts=new int[50];
			}
		}
	}
}
