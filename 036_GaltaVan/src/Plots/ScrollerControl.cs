/*
 * Draws and drives a custom scroll bar whose thumb has a fixed rest position and springs back to
 * it. Dragging the thumb maps the distance moved from the press point through exponential curves
 * to a scroll amount, and ScrollBy raises Scrolled with only the change since its last call. The
 * grips beside the thumb are dragged to resize it, and each move raises ThumbChanged with
 * thumbRange, computed from a second pair of curves. Arrow and track presses scroll once, then
 * keep scrolling from repeatTimer after repeatDelay while hitPart stays set. Reset recomputes
 * thumb metrics, then the curve coefficients that depend on them, then the layout that OnPaint and
 * OnMouseDown read; resize, the ActiveEnd setter, mouse down and mouse up call it, and on mouse up
 * it snaps everything back to rest.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using GaltaVan.Drawing;

namespace Plots
{
 /// <summary>
 /// The Hit codes name the regions along the scroll axis in the order OnMouseDown tests them, from
 /// start arrow to end arrow; HitNone means no press is tracked, which also stops mouse moves and
 /// timer ticks from acting.
 /// </summary>
 public class ScrollerControl : Control{protected const int HitNone=0;protected const int HitBeforeStart=1;
 protected const int HitStartGrip=2;protected const int HitBeforeThumb=3;protected const int HitThumb=4;
 protected const int HitAfterThumb=5;protected const int HitEndGrip=6;protected const int HitAfterEnd=7;
 protected const int ArrowUp=0;protected const int ArrowDown=1;protected const int ArrowLeft=2;
 protected const int ArrowRight=3;protected const int PartNone=0;protected const int PartStartArrow=1;
 protected const int PartTrack=2;protected const int PartEndArrow=3;protected const int PartThumb=4;
 public const int ModeNone=0;public const int ModeActive=1;
 /// <summary>
 /// Scrolled receives increments, not positions: ScrollBy passes the difference between the
 /// requested amount and scrollOffset, so the increments since the last Reset add up to the latest
 /// amount requested.
 /// </summary>
 [Category("Action")] public event ScrollMoveHandler Scrolled;private int orientation;
 [Category("Action")] public event ScrollStateHandler Dragging;
 [Category("Action")] public event ScrollStateHandler DragEnded;
 [Category("Action")] public event EventHandler ThumbDragStarted;
 [Category("Action")] public event EventHandler PressStarted;
 /// <summary>
 /// Setting the active end reruns Reset because thumb size, thumb center, endScale and the curves
 /// depend on it. B gives end arrows, a centered thumb and both grips; K keeps only the start grip
 /// with the thumb running to the track end; Y keeps only the end grip with the thumb starting at
 /// the track start.
 /// </summary>
 public event ThumbChangeHandler ThumbChanged; [Description("Sets the end of the scroller that is active.")]
 [DefaultValue(ScaleChangeSource.B)][Category("Appearance")]public ScaleChangeSource ActiveEnd{set{activeEnd=value;Reset(false,0); Invalidate();}get{return this.activeEnd;}}
  private ScaleChangeSource activeEnd=ScaleChangeSource.B;
  protected virtual void OnScrolled(ScrollMoveEventArgs e){if(this.Scrolled!=null)this.Scrolled(this,e);}[Category("Appearance")]
  public int Orientation{set{this.orientation=value;}get{return this.orientation;}}
  /// <summary>
  /// unitDistance is the scroll amount one thumb length covers around the rest position; endRatio
  /// and curveRatio are the factors by which the thumb curves and, before endScale, the grip curves
  /// steepen over one thumb length.
  /// </summary>
  protected double unitDistance=1.0;protected double endRatio=3.5;protected double curveRatio=3.5;protected double defaultLength=50.0;
  protected virtual void OnDragEnded(ChangeEventArgs e){if(DragEnded!=null)DragEnded(this,e);}protected void OnDragging(ChangeEventArgs e){if(Dragging!=null)Dragging(this,e);}
  /// <summary>
  /// The three arrays hold four curves of the form coefficient*exp(rate*x)+offset, where x is a
  /// pixel offset from thumbCenter: 0 and 1 for the thumb's negative and positive sides, 2 for one
  /// grip and 3 for both grips moved together. dragOffset is the distance from the press point to
  /// the grabbed handle, so moves are measured as if the press had landed exactly on it.
  /// </summary>
  protected double[] expCoefficients=new double[4];protected double[] expRates=new double[4];protected double[] expOffsets=new double[4];protected void OnThumbDragStarted(EventArgs e){if(this.ThumbDragStarted!=null)this.ThumbDragStarted(this,e);}protected double sweepOffset;protected int hitPart;protected int dragOffset;
  /// <summary>
  /// thumbCenter and thumbSize are the thumb's rest position and length in client pixels;
  /// pendingDelta is the scroll total UpdateLayout last derived for a thumb drag, and scrollOffset
  /// is the total already reported through Scrolled since the last Reset.
  /// </summary>
  protected void OnPressStarted(EventArgs e){if(PressStarted!=null)PressStarted(this,e);}protected double thumbCenter;protected double thumbSize;protected double pendingDelta;protected double scrollOffset;
  protected void OnThumbChanged(RangeEventArgs e){if(this.ThumbChanged!=null)this.ThumbChanged(this,e);}
  /// <summary>
  /// With a 15-pixel button, GetArrowInset gives 7*15/12-1 = 7 and GetArrowHalfSize gives 5, all in
  /// integer division.
  /// </summary>
  protected TrackLayout layout=new TrackLayout();private static int GetArrowInset(int size){return (7*size/12)-1;}protected ScaleChangeSource dragTarget;private static int GetArrowHalfSize(int size){return size/3;}
  /// <summary>
  /// Rounds length/4.5 to the nearest integer: 266 gives 59.1, plus 0.5 truncates to 59.
  /// </summary>
  private static int ScaleThumbLength(int length){return (int)((double)length/4.5+0.5);}
  protected PlotCore.AxisRange thumbRange=default(PlotCore.AxisRange);protected int lastPressTicks;
  private double EvaluateCurve(double x,int curve){return this.expCoefficients[curve]*System.Math.Exp(expRates[curve]*x)+expOffsets[curve];}
  /// <summary>
  /// InverseCurve turns a curve value back into a pixel offset; Log needs
  /// (value-offset)/coefficient to be positive, so it only works for values the curve can reach.
  /// </summary>
  private double InverseCurve(double value,int curve){return System.Math.Log((value-expOffsets[curve])/this.expCoefficients[curve])/expRates[curve];}
 /// <summary>
 /// clickFraction is the share of unitDistance one arrow click scrolls, repeatDelay the wait in
 /// milliseconds before repeats begin, and repeatAcceleration and repeatScale the extra scroll per
 /// elapsed millisecond for arrows and track.
 /// </summary>
 protected System.Windows.Forms.Timer repeatTimer;protected double clickFraction=.05;protected double repeatAcceleration=.001;protected double repeatScale=.02;protected int repeatDelay=500;
 private System.ComponentModel.Container components=new System.ComponentModel.Container();
 /// <summary>
 /// Opaque turns off background erasing so OnPaint's drawing is the whole image, and ResizeRedraw
 /// repaints after each resize. The 20 ms timer is enabled by a left press and disabled on mouse
 /// up.
 /// </summary>
 public ScrollerControl(){SetStyle(ControlStyles.Opaque,true);SetStyle(ControlStyles.ResizeRedraw,true);
 this.Cursor=Cursors.Arrow;
 repeatTimer=new System.Windows.Forms.Timer(this.components);
 repeatTimer.Interval=20;
 repeatTimer.Enabled=false;
 repeatTimer.Tick+=new System.EventHandler(this.OnRepeatTimerTick);
 }
 /// <summary>
 /// Curve 1 uses rate ln(endRatio)/thumbSize, so its slope grows by endRatio per thumb length of
 /// offset; its coefficient makes the values at -thumbSize/2 and +thumbSize/2 differ by exactly
 /// unitDistance, and offset = -coefficient puts 0 at the rest position. Curve 0 is its mirror,
 /// curve0(x) = -curve1(-x), so the slope grows the same way toward the start.
 /// </summary>
 protected void ComputeCurveCoefficients(){expRates[1]=System.Math.Log(this.endRatio)/this.thumbSize;
 this.expCoefficients[1]=this.unitDistance/(System.Math.Exp(expRates[1]*this.thumbSize/2.0)-System.Math.Exp(-expRates[1]*this.thumbSize/2.0));
 expOffsets[1]=-this.expCoefficients[1];expRates[0]=-expRates[1];
 this.expCoefficients[0]=-this.unitDistance/(System.Math.Exp(-expRates[0]*this.thumbSize/2.0)-System.Math.Exp(expRates[0]*this.thumbSize/2.0));
 // Curve 2 spans the same pixels but its rate is scaled by endScale, and its offset puts
 // -thumbSize/2 at -unitDistance/2 and +thumbSize/2 at +unitDistance/2; with unitDistance 1 a grip
 // at rest gives 0.5, the value Reset puts in thumbRange.
 expOffsets[0]=-this.expCoefficients[0];expRates[2]=System.Math.Log(curveRatio)/this.thumbSize;
 expRates[2]=expRates[2]*endScale;
 this.expCoefficients[2]=this.unitDistance/(System.Math.Exp(expRates[2]*this.thumbSize/2.0)-System.Math.Exp(-expRates[2]*this.thumbSize/2.0));
 expOffsets[2]=-this.unitDistance/2-this.expCoefficients[2]*System.Math.Exp(-expRates[2]*this.thumbSize/2.0);expRates[3]=expRates[2];
 // Curve 3 shares curve 2's rate but maps offsets 0..thumbSize/2 to 0..unitDistance/2, measuring
 // one grip's distance from the center when both ends move together.
 this.expCoefficients[3]=this.unitDistance/(2*(System.Math.Exp(expRates[3]*this.thumbSize/2)-1.0));expOffsets[3]=-this.expCoefficients[3];}
 /// <summary>
 /// Each grip ridge takes 4 pixels (one light line, two dark lines and a gap), so GetGripSpacing(2)
 /// is the 8 pixels of a two-ridge grip.
 /// </summary>
 protected int GetGripSpacing(int count){return count*4;}
 /// <summary>
 /// A grip button is an arrow length plus four borders and a two-ridge grip; with a 17-pixel arrow
 /// and 1-pixel borders that is 4+8+17 = 29 pixels.
 /// </summary>
 private int GetGripLength(){if(orientation==0)return 4*SystemInformation.BorderSize.Width+GetGripSpacing(2)+
 SystemInformation.HorizontalScrollBarArrowWidth;return 4*SystemInformation.BorderSize.Height+GetGripSpacing(2)+
 SystemInformation.VerticalScrollBarArrowHeight;}private double endScale;
 /// <summary>
 /// Fills layout for the current hitPart; position is the dragged coordinate already corrected by
 /// dragOffset. Only in mode B do arrow buttons take an arrow length at each end of the track.
 /// </summary>
 protected void UpdateLayout(bool symmetric,int position){Rectangle client=ClientRectangle;int gripLength;int arrowWidth=SystemInformation.HorizontalScrollBarArrowWidth;int arrowHeight=SystemInformation.VerticalScrollBarArrowHeight;System.Drawing.Size border=SystemInformation.BorderSize;int borderWidth=border.Width;int borderHeight=border.Height;if(activeEnd==ScaleChangeSource.B){if(orientation==0){
 this.layout.ArrowStart=0;this.layout.TrackStart=arrowWidth;this.layout.ArrowEnd=client.Width;this.layout.TrackEnd=this.layout.ArrowEnd-arrowWidth;
 gripLength=4*borderWidth+GetGripSpacing(2)+arrowWidth;}else{this.layout.ArrowStart=0;this.layout.TrackStart=arrowHeight;this.layout.ArrowEnd=client.Height;this.layout.TrackEnd=this.layout.ArrowEnd-arrowHeight;gripLength=4*borderHeight+GetGripSpacing(2)+arrowHeight;}}else{
 // In modes K and Y the track spans the whole client length and the arrows get zero size, so
 // OnPaint's horizontal branch skips them.
 int length=orientation==0?client.Width:client.Height;
 this.layout.ArrowStart=0;this.layout.TrackStart=0;this.layout.ArrowEnd=length;this.layout.TrackEnd=length;if(orientation==0){gripLength=4*borderWidth+GetGripSpacing(2)+arrowWidth;}else{gripLength=4*borderHeight+GetGripSpacing(2)+arrowHeight;}}
 // low and high are the thumb's edges relative to thumbCenter; with no drag they stay at
 // ±thumbSize/2, the rest layout, and pendingDelta stays 0.
 double low=-this.thumbSize/2;double high=this.thumbSize/2;pendingDelta=0;switch(this.hitPart){case HitThumb:int side;
 // For a thumb drag, pendingDelta is the curve value at the pointer offset, using curve 0 left of
 // center and curve 1 otherwise. The starting width is the pixel span whose values lie
 // unitDistance/2 on each side of pendingDelta.
 double offset=position-this.thumbCenter;if(offset<0){side=0;}else{side=1;}pendingDelta=EvaluateCurve(offset,side);double width=InverseCurve(pendingDelta+this.unitDistance/2,side)-InverseCurve(pendingDelta-this.unitDistance/2,side);
 // Each pass rescales width by unitDistance/span so a window centered on the pointer covers
 // exactly one unitDistance of curve value; the thumb narrows as the pointer moves out, since the
 // curve steepens. The thirty passes have no convergence test.
 for(int iteration=0;iteration<30;iteration++){double upper=EvaluateCurve(offset+width/2,side);double lower=EvaluateCurve(offset-width/2,side);double span=upper-lower;width/=(span/this.unitDistance);}
 // InverseCurve(pendingDelta) returns offset, so the thumb is drawn centered on the pointer. If it
 // would cross the track end, its far edge is pinned there and pendingDelta becomes unitDistance/2
 // below that edge's value, so dragging farther adds no scroll.
 low=InverseCurve(pendingDelta,side)-width/2;high=low+width;if(side==1){if(high+this.thumbCenter>this.layout.TrackEnd){high=this.layout.TrackEnd-this.thumbCenter;double edge=EvaluateCurve(high,side);pendingDelta=edge-this.unitDistance/2;
 // The start side mirrors this: the near edge is pinned at TrackStart and pendingDelta becomes
 // unitDistance/2 above that edge's value.
 low=InverseCurve(edge-this.unitDistance,side);}}else if(low+this.thumbCenter<this.layout.TrackStart){low=this.layout.TrackStart-this.thumbCenter;double edge=EvaluateCurve(low,side);
 // A start-grip drag sets the thumb's start edge from the pointer, but never nearer TrackStart
 // than one grip length, so the grip button stays inside the track.
 pendingDelta=edge+this.unitDistance/2;high=InverseCurve(edge+this.unitDistance,side);}break;case HitStartGrip:low=position-this.thumbCenter;low=System.Math.Max(low,this.layout.TrackStart+gripLength-this.thumbCenter);
 // With symmetric set, low stays at least two borders before center, high mirrors it, and curve 3
 // at -low gives the range value. The vertical branch swaps which of the two range calls receives
 // that value and negates it.
 if(symmetric){if(orientation==0){low=System.Math.Min(-2*borderWidth,low);thumbRange.u(-EvaluateCurve(-low,3));thumbRange.R(-thumbRange.J());}else{low=System.Math.Min(-2*borderHeight,low);
 // For one grip, the start edge stays at least four borders before the thumb end, curve 2 at -low
 // gives the moved end's value, and the other end is held at the rest magnitude 0.5.
 thumbRange.R(EvaluateCurve(-low,3));thumbRange.u(-thumbRange.c());}high=-low;}else if(orientation==0){low=System.Math.Min(this.layout.ThumbEnd-4*borderWidth-this.thumbCenter,low);
 thumbRange.u(-EvaluateCurve(-low,2));thumbRange.R(.5);}else{low=System.Math.Min(this.layout.ThumbEnd-4*borderHeight-this.thumbCenter,low);thumbRange.R(EvaluateCurve(-low,2));
 // The end grip mirrors the start grip: its edge stops one grip length before TrackEnd, and stays
 // at least two borders past center (symmetric) or four borders past the thumb start (single).
 thumbRange.u(-.5);}break;case HitEndGrip:high=position-this.thumbCenter;high=System.Math.Min(high,this.layout.TrackEnd-gripLength-this.thumbCenter);
 if(symmetric){if(orientation==0){high=System.Math.Max(2*borderWidth,high);thumbRange.R(EvaluateCurve(high,3));thumbRange.u(-thumbRange.c());}else{high=System.Math.Max(2*borderHeight,high);
 thumbRange.u(-EvaluateCurve(high,3));thumbRange.R(-thumbRange.J());}low=-high;}else if(orientation==0){high=System.Math.Max(this.layout.ThumbStart+4*borderWidth-this.thumbCenter,high);
 thumbRange.R(EvaluateCurve(high,2));thumbRange.u(-.5);}else{high=System.Math.Max(this.layout.ThumbStart+4*borderHeight-this.thumbCenter,high);thumbRange.u(-EvaluateCurve(high,2));thumbRange.R(.5);}break;}
 // Only the edges the mode lets move are copied into layout, each grip button one gripLength
 // outside its thumb edge; in K the thumb runs to TrackEnd with no end grip, and in Y it starts at
 // TrackStart with no start grip.
 if(activeEnd==ScaleChangeSource.B||activeEnd==ScaleChangeSource.K){this.layout.ThumbStart=(int)(low+this.thumbCenter);this.layout.StartGrip=this.layout.ThumbStart-gripLength;}if(activeEnd==ScaleChangeSource.B||activeEnd==ScaleChangeSource.Y){
 this.layout.ThumbEnd=(int)(high+this.thumbCenter);this.layout.EndGrip=this.layout.ThumbEnd+gripLength;}if(activeEnd==ScaleChangeSource.K){this.layout.ThumbEnd=this.layout.TrackEnd;this.layout.EndGrip=this.layout.TrackEnd;}
 // If either grip button would leave the track, both grips collapse onto the thumb edges; OnPaint
 // then draws no grip buttons and the grip ranges in OnMouseDown's hit test are empty.
 if(activeEnd==ScaleChangeSource.Y){this.layout.StartGrip=this.layout.TrackStart;this.layout.ThumbStart=this.layout.TrackStart;}if(this.layout.StartGrip<this.layout.TrackStart||this.layout.EndGrip>this.layout.TrackEnd){
 this.layout.StartGrip=this.layout.ThumbStart;this.layout.EndGrip=this.layout.ThumbEnd;}}
 /// <summary>
 /// In mode B the thumb is a 4.5th of the track between the arrows; width 300 with 17-pixel arrows
 /// gives 266/4.5, rounded to 59. Other modes use half the client length.
 /// </summary>
 private int ComputeThumbSize(ScaleChangeSource source){Rectangle client=ClientRectangle;int arrowWidth=SystemInformation.HorizontalScrollBarArrowWidth;int arrowHeight=SystemInformation.VerticalScrollBarArrowHeight;
 int width;if(orientation==0){width=client.Width;if(source==ScaleChangeSource.B){return ScaleThumbLength(width-2*arrowWidth);}return width/2;}int height=client.Height;
 if(source==ScaleChangeSource.B){return ScaleThumbLength(height-2*arrowHeight);}return height/2;}
 /// <summary>
 /// The thumb rests centered in mode B, against the track end in K and against the start in Y,
 /// matching the side where UpdateLayout pins it.
 /// </summary>
 protected void UpdateThumbMetrics(){Rectangle client=ClientRectangle;this.thumbSize=ComputeThumbSize(activeEnd);
 if(orientation==0){if(activeEnd==ScaleChangeSource.B){this.thumbCenter=(double)client.X+(double)client.Width/2;}else if(activeEnd==ScaleChangeSource.K){
 this.thumbCenter=(double)client.X+(double)client.Width-this.thumbSize/2;}else if(activeEnd==ScaleChangeSource.Y){this.thumbCenter=(double)client.X+this.thumbSize/2;}}else{
 if(activeEnd==ScaleChangeSource.B){this.thumbCenter=(double)client.Y+(double)client.Height/2;}else if(activeEnd==ScaleChangeSource.K){
 this.thumbCenter=(double)client.Y+(double)client.Height-this.thumbSize/2;}else if(activeEnd==ScaleChangeSource.Y){this.thumbCenter=(double)client.Y+this.thumbSize/2;}}
 // Outside mode B, endScale is the thumb's share of its available length divided by a mode-B
 // thumb's share of its track, and scales the grip curves' rate. Width 300, 17-pixel arrows,
 // 1-pixel borders: thumb 150, available 300-29 = 271, full thumb 59, full track 300-58-34 = 208,
 // so endScale = (150/271)/(59/208), about 1.95.
 if(activeEnd==ScaleChangeSource.B){endScale=1;return;}double fullSize=ComputeThumbSize(ScaleChangeSource.B);double fullTrack;int gripLength=GetGripLength();if(orientation==0){fullTrack=client.Width-2*gripLength-
 2*SystemInformation.HorizontalScrollBarArrowWidth;}else{fullTrack=client.Height-2*gripLength-
 2*SystemInformation.VerticalScrollBarArrowHeight;}double available;if(orientation==0){available=client.Width-gripLength;}else{
 available=client.Height-gripLength;}endScale=this.thumbSize/available/(fullSize/fullTrack);}
 /// <summary>
 /// The curves need thumbSize and endScale from UpdateThumbMetrics, and UpdateLayout needs the
 /// curves and thumbCenter, so this order is required. scrollOffset and thumbRange return to rest,
 /// so Scrolled totals and grip ranges start fresh.
 /// </summary>
 protected void Reset(bool symmetric,int position){UpdateThumbMetrics();ComputeCurveCoefficients();scrollOffset=0;
 thumbRange=new PlotCore.AxisRange(-.5,.5);UpdateLayout(symmetric,position);}
 /// <summary>
 /// amount is a total since the last Reset; the event gets amount - scrollOffset, negated for
 /// orientation 1, and both branches leave scrollOffset equal to amount. Horizontal requests of 0.3
 /// then 0.5 raise 0.3 then 0.2.
 /// </summary>
 protected void ScrollBy(double amount){double delta=amount-scrollOffset;if(orientation==1){delta=-delta;}
 OnScrolled(new ScrollMoveEventArgs(delta));if(orientation==0){scrollOffset+=delta;}else{scrollOffset-=delta;}}
 /// <summary>
 /// Draws count ridges 4 pixels apart across length pixels: a light line, then two dark lines one
 /// and two pixels further along.
 /// </summary>
 protected void DrawGripLines(Graphics graphics,int x,int y,int length,int count){for(int index=0;index<count;index++){if(this.orientation==0){
 graphics.DrawLine(SystemPens.ControlLightLight,x+index*4,y,x+index*4,y+length);}else{graphics.DrawLine(SystemPens.ControlLightLight,x,y+index*4,
 x+length,y+index*4);}}for(int index=0;index<count;index++){if(this.orientation==0){graphics.DrawLine(SystemPens.ControlDark,x+index*4+1,y,
 x+index*4+1,y+length);graphics.DrawLine(SystemPens.ControlDark,x+index*4+2,y,x+index*4+2,y+length);}else{graphics.DrawLine(SystemPens.ControlDark,x,y+index*4+1,
 x+length,y+index*4+1);graphics.DrawLine(SystemPens.ControlDark,x,y+index*4+2,x+length,y+index*4+2);}}}
 protected void DrawArrowButton(Graphics graphics,Rectangle bounds,int direction,bool pressed){bool isStandard;int arrowWidth=SystemInformation.HorizontalScrollBarArrowWidth;
 int barHeight=SystemInformation.HorizontalScrollBarHeight;int barWidth=SystemInformation.VerticalScrollBarWidth;int arrowHeight=SystemInformation.VerticalScrollBarArrowHeight;
 System.Drawing.Size border=SystemInformation.BorderSize;int borderWidth=border.Width;int borderHeight=border.Height;
 // System-sized buttons use the stock scroll button look. Other sizes fall back to a plain button
 // with a hand-drawn arrow.
 if(orientation==0){isStandard=arrowWidth==bounds.Width&&barHeight==bounds.Height;}else{
 // direction codes map 0 to left, 1 to right, 2 to up and 3 to down; a pressed stock button uses
 // the Flat state.
 isStandard=barWidth==bounds.Width&&arrowHeight==bounds.Height;}if(isStandard){ScrollButton button=ScrollButton.Up;int kind=direction;switch(kind){case 0:button=ScrollButton.Left;break;case 1:button=ScrollButton.Right;break;
 case 2:button=ScrollButton.Up;break;case 3:button=ScrollButton.Down;
  break;}ControlPaint.DrawScrollButton(graphics,bounds,button,pressed?ButtonState.Flat:ButtonState.Normal);
 return;}
 ControlPaint.DrawButton(graphics,bounds,pressed?ButtonState.Pushed:ButtonState.Normal);bounds.Inflate(-borderWidth,-borderHeight);
 // Inside the border, the arrow's half-size is a third of the cross size and its base sits
 // GetArrowInset pixels from the start or end edge. A left arrow in a 15-pixel-high inner area has
 // its base at X+7 from Y+h/2-6 to Y+h/2+4 and its tip 5 pixels left at Y+h/2-1.
 int size;if(direction==0||direction==1){size=bounds.Height;}else{size=bounds.Width;}int half=GetArrowHalfSize(size);Point[] points=new Point[3];
 points[0]=new Point();int side=direction;switch(side){case 0:points[0]=new Point(bounds.X+
 GetArrowInset(size),bounds.Y+bounds.Height/2-half-1);points[1]=new Point(points[0].X-half,points[0].Y+half);
 points[2]= new Point(points[0].X,points[0].Y+2*half);break;case 1:points[0]=new Point(bounds.Right-GetArrowInset(size),bounds.Y+
 bounds.Height/2-half-1);points[1]= new Point(points[0].X+half,points[0].Y+half);
 points[2]=new Point(points[0].X,points[0].Y+2*half);break;case 2:points[0]= 
 new Point(bounds.X+bounds.Width/2-half-1,bounds.Y+GetArrowInset(size));points[1]=new Point(points[0].X+half,points[0].Y-half);points[2]=new Point(points[0].X+2*half,points[0].Y);
 break;case 3:points[0]=new Point(bounds.X+
 bounds.Width/2-half-1,bounds.Bottom-GetArrowInset(size));points[1]=new Point(points[0].X+half,points[0].Y+half);
 points[2]=new Point(points[0].X+2*
 half,points[0].Y);
 // A pressed plain button shifts the arrow one pixel right and down.
 break;}if(pressed){for(int index=0;index<3;index++){
 points[index].X+=1;points[index].Y+=1;}}
 graphics.FillPolygon(SystemBrushes.ControlText,points);
 bounds.Inflate(borderWidth,borderHeight);}
 /// <summary>
 /// Draws the thumb from ThumbStart to ThumbEnd as a raised button across the full cross size;
 /// length is its size along the axis less one border.
 /// </summary>
 protected void DrawTrack(Graphics graphics,Rectangle client){Rectangle thumb;thumb=new Rectangle();int center;int length;System.Drawing.Size border=
 SystemInformation.BorderSize;int borderWidth=border.Width;int borderHeight=border.Height;if(orientation==0){thumb.X=this.layout.ThumbStart;thumb.Y=client.Y;
 thumb.Width= this.layout.ThumbEnd-thumb.X;thumb.Height=client.Height;length=thumb.Width-borderWidth;center=thumb.X+thumb.Width/2;}else{thumb.X=client.X;thumb.Y=this.layout.ThumbStart;thumb.Width=client.Width;thumb.Height=
 this.layout.ThumbEnd-thumb.Y;length=thumb.Height-borderHeight;center=thumb.Y+thumb.Height/2;}if(thumb.Width>0&&thumb.Height>0){
 ControlPaint.DrawButton(graphics,thumb,ButtonState.Normal);}
 // Only in mode B and when the thumb exceeds 24 pixels (GetGripSpacing(4) = 16, times 3/2), a
 // 24-pixel box with light top-left and dark bottom-right edges is drawn at the thumb's middle
 // with four grip ridges.
 if(activeEnd==ScaleChangeSource.B){int spacing=GetGripSpacing(4);int boxSize=3*spacing/2;
 if(length>boxSize){int halfBox=boxSize/2;if(orientation==0){thumb.Inflate(0,-borderHeight);graphics.DrawLine(SystemPens.ControlLightLight,center-halfBox,thumb.Bottom-1,center-halfBox,thumb.Y);
 graphics.DrawLine(SystemPens.ControlLightLight,center-halfBox,thumb.Y,center+halfBox,thumb.Y);graphics.DrawLine(SystemPens.ControlDark,center-halfBox,thumb.Bottom-1,center+halfBox,thumb.Bottom-1);
 graphics.DrawLine(SystemPens.ControlDark,center+halfBox,thumb.Bottom-1,center+halfBox,thumb.Y);graphics.DrawLine(SystemPens.ControlDark,center+halfBox+1,thumb.Y,
 center+halfBox+1,thumb.Bottom);DrawGripLines(graphics,center-spacing/2+1,thumb.Y+1,thumb.Height-2,4);}else{thumb.Inflate(-borderWidth,0);graphics.DrawLine(SystemPens.ControlLightLight,
 thumb.Right-1,center-halfBox,thumb.X,center-halfBox);graphics.DrawLine(SystemPens.ControlLightLight,thumb.X,center-halfBox,thumb.X,center+halfBox);
 graphics.DrawLine(SystemPens.ControlDark,thumb.Right-1,center-halfBox,thumb.Right-1,center+halfBox);graphics.DrawLine(SystemPens.ControlDark,
 thumb.Right-1,center+halfBox,thumb.X,center+halfBox);graphics.DrawLine(SystemPens.ControlDark,thumb.X,center+halfBox+1,thumb.Right,center+halfBox+1);DrawGripLines(graphics,thumb.X+1,center-spacing/2+1,thumb.Width-2,4);}}}}
 /// <summary>
 /// Paints in layers: the thumb, then the bare track beyond each grip through GDI in the system
 /// scroll-bar color, then end arrows, then grip buttons between each grip and the thumb.
 /// </summary>
 protected override void OnPaint(PaintEventArgs e){Rectangle client=ClientRectangle;
 int arrowWidth=SystemInformation.HorizontalScrollBarArrowWidth;int arrowHeight=SystemInformation.VerticalScrollBarArrowHeight;
 System.Drawing.Size border=SystemInformation.BorderSize;int borderWidth=border.Width;int borderHeight=border.Height;Graphics graphics=e.Graphics;
 // The brush handle is created once per paint and handed to GdiNative.Us at the end; the HDC is
 // held only around the GDI calls and released before Graphics drawing resumes.
 DrawTrack(graphics,client);IntPtr brush=GdiNative.UC(GdiColorFactory.hV(SystemColors.ScrollBar.ToArgb()));if(orientation==0){IntPtr hdc=graphics.GetHdc();
 IntPtr oldBrush=GdiNative.h(hdc,brush);
 // Each track segment is filled with one operation code, and the segment being pressed gets a
 // second pass with a different code.
 GdiNative.I(hdc,this.layout.TrackStart,client.Y,this.layout.StartGrip-this.layout.TrackStart,client.Height,0xF00021);if(this.hitPart==HitBeforeThumb){
 GdiNative.I(hdc,this.layout.TrackStart,client.Y,this.layout.StartGrip-this.layout.TrackStart,client.Height,0x550009);}GdiNative.I(hdc,this.layout.EndGrip,client.Y,this.layout.TrackEnd-this.layout.EndGrip,
 client.Height,0xF00021);if(this.hitPart==HitAfterThumb){GdiNative.I(hdc,this.layout.EndGrip,client.Y,this.layout.TrackEnd-this.layout.EndGrip,client.Height,0x550009);}GdiNative.h(hdc,
 oldBrush);graphics.ReleaseHdc(hdc);
 // The end arrows are drawn only when they have width, and each is shown pressed while its region
 // is held.
 Rectangle button=new Rectangle(this.layout.ArrowStart,client.Y,this.layout.TrackStart-this.layout.ArrowStart,client.Height);
 if(button.Width>0){DrawArrowButton(graphics,button,0,this.hitPart==HitBeforeStart);}button.X=this.layout.TrackEnd;
 button.Width=this.layout.ArrowEnd-this.layout.TrackEnd;
 // A grip button is drawn as an arrow pointing away from the thumb, with two ridges centered
 // between the arrow inset and the thumb edge: StartGrip 100, ThumbStart 129 and a 17-pixel arrow
 // give inset 8 and gripX = (100+8+129)/2-4 = 114.
 if(button.Width>0){DrawArrowButton(graphics,button,1,this.hitPart==HitAfterEnd);}if(this.layout.StartGrip!=this.layout.ThumbStart){button.X=this.layout.StartGrip;
 button.Width= this.layout.ThumbStart-button.X;DrawArrowButton(graphics,button,0,false);int gripX=(this.layout.StartGrip+GetArrowInset(arrowWidth)+this.layout.ThumbStart)/2-GetGripSpacing(2)/2;DrawGripLines(graphics,gripX,client.Y+borderHeight+1,client.Height-2*borderHeight-2,2);}
 if(this.layout.ThumbEnd!=this.layout.EndGrip){button.X=this.layout.ThumbEnd;button.Width=this.layout.EndGrip-button.X;DrawArrowButton(graphics,button,1,false);int gripX=(this.layout.ThumbEnd+this.layout.EndGrip-GetArrowInset(arrowWidth))/2-GetGripSpacing(2)/2;
 // The vertical branch repeats this with X and Y swapped and up and down arrows.
 DrawGripLines(graphics,gripX,client.Y+borderHeight+1,client.Height-2*borderHeight-2,2);}}else{IntPtr hdc=graphics.GetHdc();IntPtr oldBrush=GdiNative.h(hdc,brush);
 GdiNative.I(hdc,client.X,this.layout.TrackStart,client.Width,this.layout.StartGrip-this.layout.TrackStart,0xF00021);if(this.hitPart==HitBeforeThumb){
 GdiNative.I(hdc,client.X,this.layout.TrackStart,client.Width,this.layout.StartGrip-this.layout.TrackStart,0x550009);}GdiNative.I(hdc,client.X,this.layout.EndGrip,client.Width,this.layout.TrackEnd-this.layout.EndGrip,
 0xF00021);if(this.hitPart==HitAfterThumb){GdiNative.I(hdc,client.X,this.layout.EndGrip,client.Width,this.layout.TrackEnd-this.layout.EndGrip,0x550009);}

 GdiNative.h(hdc,oldBrush);graphics.ReleaseHdc(hdc);Rectangle button=new Rectangle(client.X,this.layout.ArrowStart,client.Width,this.layout.TrackStart-this.layout.ArrowStart);
 DrawArrowButton(graphics,button,2,this.hitPart==HitBeforeStart);button.Y=this.layout.TrackEnd;
 DrawArrowButton(graphics,button,3,this.hitPart==HitAfterEnd);if(this.layout.StartGrip!=this.layout.ThumbStart){button.Y=this.layout.StartGrip;
 button.Height=this.layout.ThumbStart-button.Y;DrawArrowButton(graphics,button,2,false);int gripY=(this.layout.StartGrip+GetArrowInset(arrowHeight)+
 this.layout.ThumbStart)/2-GetGripSpacing(2)/2;DrawGripLines(graphics,client.X+borderWidth+1,gripY,client.Width-2*borderWidth-2,2);}
 if(this.layout.ThumbEnd!=this.layout.EndGrip){button.Y=this.layout.ThumbEnd;button.Height=this.layout.EndGrip-button.Y;DrawArrowButton(graphics,button,3,false);int gripY=(this.layout.ThumbEnd+this.layout.EndGrip-GetArrowInset(arrowHeight))/2-GetGripSpacing(2)/2;DrawGripLines(graphics,client.X+borderWidth+1,gripY,client.Width-2*borderWidth-2,2);}}GdiNative.Us(brush);}
 /// <summary>
 /// position is the pointer less dragOffset, the point where the grabbed handle's reference would
 /// lie; moves only act while a press is tracked.
 /// </summary>
 protected override void OnMouseMove(MouseEventArgs e){int position=(orientation==0?e.X:e.Y)-dragOffset;
 // Shift makes a grip drag symmetric, but only in mode B. Dragging carries dragTarget as it stood
 // before the grip cases below refresh it from Shift.
 if(hitPart!=HitNone){UpdateLayout(Control.ModifierKeys==Keys.Shift&&activeEnd==ScaleChangeSource.B,position);
 // A thumb drag repaints first and then reports the new total through ScrollBy; grip drags report
 // thumbRange through ThumbChanged, targeting both ends while Shift is held and only the dragged
 // end otherwise.
 OnDragging(new ChangeEventArgs(dragTarget));switch(hitPart){case HitThumb:Invalidate();Update();ScrollBy(pendingDelta);break;case HitStartGrip:dragTarget=
 Control.ModifierKeys==Keys.Shift?ScaleChangeSource.B:ScaleChangeSource.K;
 OnThumbChanged(new RangeEventArgs(thumbRange));Invalidate();Update();break;case HitEndGrip:dragTarget=
 Control.ModifierKeys==Keys.Shift?ScaleChangeSource.B:ScaleChangeSource.Y;
  OnThumbChanged(new RangeEventArgs(thumbRange));Invalidate();Update();break;}base.OnMouseMove(e);}}
 /// <summary>
 /// Left presses compare the coordinate with the layout edges from start to end; the first edge it
 /// lies before decides the part.
 /// </summary>
 protected override void OnMouseDown(MouseEventArgs e){if(e.Button==MouseButtons.Left){int position=
 orientation==0?e.X:e.Y;if(position<this.layout.TrackStart){ hitPart=HitBeforeStart;}else if(position<this.layout.StartGrip){hitPart=HitBeforeThumb;}
 else if(position<this.layout.ThumbStart){hitPart=HitStartGrip;}else if(position<this.layout.ThumbEnd){hitPart=HitThumb;}else if(position<this.layout.EndGrip){hitPart=HitEndGrip;}else if(position<
 this.layout.TrackEnd){hitPart=HitAfterThumb;}else{hitPart=HitAfterEnd;}
 // In K only the start grip and in Y only the end grip respond; any other press leaves hitPart at
 // HitNone.
 if(activeEnd==ScaleChangeSource.K&&this.hitPart!=HitStartGrip){hitPart=HitNone;} if(activeEnd==ScaleChangeSource.Y&&this.hitPart!=HitEndGrip){hitPart=HitNone;}
 // dragTarget defaults to B, and a grip pressed without Shift targets its own end. The thumb's
 // dragOffset is measured from thumbCenter and a grip's from its thumb edge, so the first move
 // gives offset 0 and nothing jumps.
 this.dragTarget=ScaleChangeSource.B;switch(this.hitPart){case HitThumb:OnPressStarted(new EventArgs());dragOffset=(int)(position-thumbCenter);break;case HitStartGrip:
 if(Control.ModifierKeys!=Keys.Shift){dragTarget=ScaleChangeSource.K;}OnPressStarted(new EventArgs());dragOffset=position-this.layout.ThumbStart;OnThumbDragStarted(new EventArgs());break;case HitEndGrip:if(
 Control.ModifierKeys!=Keys.Shift){dragTarget=ScaleChangeSource.Y;}OnPressStarted(new EventArgs());dragOffset=position-this.layout.ThumbEnd;OnThumbDragStarted(new EventArgs());break;case HitBeforeStart:
 OnPressStarted(new EventArgs());ScrollBy(-clickFraction*unitDistance);this.lastPressTicks=System.Environment.TickCount;break;case HitAfterEnd:OnPressStarted(new EventArgs());
 ScrollBy(clickFraction*unitDistance);lastPressTicks=System.Environment.TickCount;break;case HitBeforeThumb:OnPressStarted(new EventArgs());ScrollBy(-unitDistance);lastPressTicks=System.Environment.TickCount;break;
 case HitAfterThumb:OnPressStarted(new EventArgs());ScrollBy(unitDistance);lastPressTicks=System.Environment.TickCount;break;
  }
  // Reset runs after classification, so the layout holds the grabbed part at rest and scrollOffset
  // is 0 before any move or tick; the immediate scroll was already reported. The timer starts for
  // every left press, but ticks only act on arrow and track parts.
  Reset(Control.ModifierKeys==Keys.Shift&&activeEnd==ScaleChangeSource.B,position-dragOffset);this.repeatTimer.Enabled=true;
 Invalidate();
 Update();}
 base.OnMouseDown(e);}
 /// <summary>
 /// Stopping the timer and clearing hitPart before Reset makes UpdateLayout rebuild the rest
 /// layout; DragEnded carries the last dragTarget.
 /// </summary>
 protected override void OnMouseUp(MouseEventArgs e){
 this.repeatTimer.Enabled=false;int releasedPart=hitPart;hitPart=HitNone;
 OnDragEnded(new ChangeEventArgs(this.dragTarget));
 Reset(false,0);
 // The cursor point's axis coordinate is replaced with the grabbed handle's rest position plus
 // dragOffset, and the result goes back to screen coordinates for vY.go; other parts keep the
 // current coordinate.
 NativePoint cursor;cursor=new NativePoint();vY.es(out cursor);Point point=PointToClient(new Point(cursor.C,cursor.F));int coordinate;if(orientation==0){
 coordinate=point.X;}else{coordinate=point.Y;}switch(releasedPart){case HitThumb:
 coordinate=(int)(dragOffset+thumbCenter);break;case HitStartGrip:coordinate=dragOffset+this.layout.ThumbStart;break;case HitEndGrip:coordinate=dragOffset+this.layout.ThumbEnd;break;}
 if(orientation==0){point.X=coordinate;}else{point.Y=coordinate;}point=PointToScreen(point);vY.go(point.X,point.Y);Invalidate();
 Update();}
 /// <summary>
 /// A resize changes thumb size, center and every curve, so Reset rebuilds them with symmetric off
 /// and position 0.
 /// </summary>
 protected override void OnResize(EventArgs e){base.OnResize(e);Reset(false,0);}
 /// <summary>
 /// The timer is disposed after the base class and its field cleared, so a later disposing call
 /// skips it.
 /// </summary>
 protected override void Dispose(bool disposing){base.Dispose(disposing);if(disposing&&repeatTimer!=null){
 repeatTimer.Dispose();repeatTimer=null;}}
 /// <summary>
 /// Ticks every 20 ms while enabled but only act while an arrow or track part is held. Exceptions,
 /// such as ones from a Scrolled handler, go to ExceptionManager.UnexpectedException instead of
 /// leaving the tick.
 /// </summary>
 protected void OnRepeatTimerTick(object sender,EventArgs e){try{
 switch(hitPart){case HitBeforeStart:case HitBeforeThumb:
 case HitAfterThumb:case HitAfterEnd:int elapsed=System.Environment.TickCount;elapsed-=lastPressTicks+repeatDelay;if(elapsed>0){double rate;double baseStep;
 if(this.hitPart==HitBeforeStart||this.hitPart==HitAfterEnd){rate=repeatAcceleration;baseStep=clickFraction;
 }else{rate=repeatScale;baseStep=this.unitDistance;}double step=elapsed*rate+baseStep;if(hitPart==HitBeforeStart||hitPart==HitBeforeThumb){
 step=-step;}ScrollBy(step);
 }break;}}catch(Exception ex){GaltaVan.Diagnostics.ExceptionManager.UnexpectedException(ex);}}
 /// <summary>
 /// Edges along the scroll axis in client pixels, in the order OnMouseDown's hit test reads them;
 /// UpdateLayout writes them and OnPaint and DrawTrack draw from them.
 /// </summary>
 protected class TrackLayout{ public int ArrowStart;
 public int TrackStart;public int StartGrip;public int ThumbStart;public int ThumbEnd;public int EndGrip;public int TrackEnd;public int ArrowEnd;}}}
