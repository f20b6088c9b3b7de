/*
 * Drives hover, highlighting and a detail panel for graph items. Each pointer move hit-tests an
 * item, highlights it as D and restarts a hover timer. When the timer fires, the pending item o
 * becomes the panel item m, shown in the hMI panel v. Controller W places the panel from the item
 * bounds. The panel stays open while the pointer is on m or inside area a, which is widened to
 * take in the opening pointer position R. Subclasses read D and m through S and f to restyle them,
 * and every change repaints both the old and the new item.
 */
using System ;
using GaltaVan.UI ;
using GaltaVan.Profiler.Memory.Graph ;

namespace S
{
  internal partial class hMP : hMo, System.IDisposable {
    internal hMP(hMJ canvas, hYY dialog, Q.dH controller) : base(canvas) {
      v=new hMI(canvas,dialog);
      W=controller;
    }
    public hMI A {
      get {
        return v;
      }
    }
    public Q.IT S {
      get {
        return D;
      }
    }
    public Q.IT f {
      get {
        return m;
      }
    }
    /// <summary>
    /// R is stored before UpdatePanelLocation runs, because that method converts R, not its
    /// argument, into the view position.
    /// </summary>
    private void MoveTo(PointD mouse) {
      R=mouse;
      UpdatePanelLocation(mouse);
    }
    private void RefreshPanel() {
      // Redraws only when v.U.R is true, with the same item, placement d and C used by
      // UpdatePanelLocation.
      if(v.U.R) {
        v.H(m,d,C);
      }
    }
    private void HidePanel() {
      if(v.U.R) {
        // F is set only around v.Va() so that OnPanelClosed, which may be raised by it, does not
        // run ClosePanel again.
        F=true;
        v.Va();
        F=false;
      }
    }
    private void UpdatePanelLocation(PointD mouse) {
      // With no panel item the stored placement d, area a and label bounds M are left unchanged.
      if(m!=null) {
        RectangleD itemBounds=g.WF(m);
        Q.XX view=g.T;
        PointD? location=view.Br(R);
        if(location.HasValue) {
          PointD offsetCoordinate=view.Ad(location.Value);
          // W.B places the panel from the item bounds and the opening pointer position R in view
          // coordinates, and a is that area widened to reach R, so moving from item to panel does
          // not count as leaving.
          d=W.B(itemBounds,offsetCoordinate);
          a=base.KE().gM(d);
          a=InflateToPointer(a,location.Value);
          // The panel is redrawn only while the pointer is over the edge label bounds in M.
          if(M.Contains(mouse)) {
            v.H(m,d,C);
          }
        }
      }
    }
    /// <summary>
    /// Grows bounds so that the point lies at least one Ir() margin inside them. For example,
    /// bounds (10,10)-(50,30), point (60,20) and margin 4x4 give (10,10)-(64,30).
    /// </summary>
    private RectangleD InflateToPointer(RectangleD bounds,PointD where) {
      SizeD margin=base.KE().Ir();
      double left=Math.Min(bounds.Left,where.X-margin.Width);
      double right=Math.Max(bounds.Right,where.X+margin.Width);
      double top=Math.Min(bounds.Top,where.Y-margin.Height);
      double bottom=Math.Max(bounds.Bottom,where.Y+margin.Height);
      return RectangleD.FromLTRB(left,top,right,bottom);
    }
    /// <summary>
    /// Hides the panel first, then calls W.F(), then clears m and repaints the old item.
    /// </summary>
    private void ClosePanel() {
      HidePanel();
      W.F();
      SetPanelItem(null);
    }
    private Q.Xe HoverTimer {
      get {
        if(this.U==null) {
          // The timer is created on first use, with the interval from Is() and OnHoverTimerTick as
          // its handler.
          this.U=base.KE().d(base.KE().Is(),new EventHandler(OnHoverTimerTick));
        }
        return U;
      }
    }
    private void OnHoverTimerTick(object sender,EventArgs e) {
      this.U.gK();
      if(base.KE()==null) {
        return;
      }
      // The panel item changes only when the pending item differs from m and neither v.U.X nor
      // W.k() holds. The pointer position read now becomes R.
      if(m!=o&&!v.U.X&&!W.k()) {
        SetPanelItem(o);
        o=null;
        MoveTo(base.KE().gd());
      }
    }
    protected internal override void yM() {
      StartHoverTimer(null,PointD.Empty);
      ClosePanel();
    }
    private void UpdateHover(Q.IT item,PointD mouse) {
      CloseIfLeft(item,mouse);
      RestartHoverTimerIfMoved(item,mouse);
      UpdatePanelLocation(mouse);
    }
    private void RestartHoverTimerIfMoved(Q.IT item,PointD mouse) {
      SizeD size=base.KE().Ir();
      // This is a tolerance box of size Ir() centred on aao, the spot where the timer was last
      // started. With a 4x4 size and aao (100,100), a move to (101,101) leaves the timer alone,
      // while a move to (103,100) restarts it.
      RectangleD tooltip=new RectangleD(aao.X-size.Width/2,aao.Y-size.Height/2,size.Width,size.Height);
      if(o!=item||!tooltip.Contains(mouse)) {
        StartHoverTimer(item,mouse);
      }
    }
    private void CloseIfLeft(Q.IT item,PointD mouse) {
      // Only an open panel with an item is closed, and only when the pointer is neither on m nor
      // inside a.
      if(m!=null&&v.U.R&&!IsWithinPanelArea(item,mouse)) {
        ClosePanel();
      }
    }
    private void HandleMouseMove(PointD mouse) {
      Q.IT hovered=null;
      // While W.k() is true no hit test runs, so the highlight is cleared.
      if(!W.k()) {
        hovered=Hl(mouse);
      }
      // Items that v.bi rejects are treated as if nothing were under the pointer.
      if(hovered!=null&&!v.bi(hovered)) {
        hovered=null;
      }
      SetHighlighted(hovered);
      UpdateHover(hovered,mouse);
    }
    private bool IsWithinPanelArea(Q.IT item,PointD mouse) {
      if(item==m) {
        return true;
      }
      if(a.Contains(mouse)) {
        return true;
      }
      return false;
    }
    public override void gj(Q.Xz args) {
      base.gj(args);
      // Passing null with PointD.Empty gives a null pending item, which sends StartHoverTimer down
      // its gK branch, and closes the panel unless that point lies in a.
      UpdateHover(null,PointD.Empty);
      SetHighlighted(null);
    }
    public override void gR(Q.Xz args) {
      base.gR(args);
      if(!g.q) {
        PointD mouse=new PointD(args.F(),args.mA());
        HandleMouseMove(mouse);
      }
    }
    private void StartHoverTimer(Q.IT item,PointD mouse) {
      // A null item takes the gK branch and leaves aao unchanged.
      o=item;
      if(o!=null) {
        HoverTimer.gP();
        aao=mouse;
        return;
      }
      HoverTimer.gK();
    }
    private void SetHighlighted(Q.IT item) {
      if(D!=item) {
        Q.IT previous=D;
        D=item;
        if(previous!=null) {
          RepaintItem(previous);
        }
        if(item!=null) {
          RepaintItem(item);
        }
      }
    }
    private void SetPanelItem(Q.IT item) {
      if(m!=item) {
        Q.IT previous=m;
        m=item;
        // M is recomputed only for a non-null item, because UpdatePanelLocation reads it only
        // while m is set.
        if(item!=null) {
          M=GetLabelBounds(item);
        }
        if(previous!=null) {
          RepaintItem(previous);
        }
        if(item!=null) {
          RepaintItem(item);
        }
      }
    }
    private RectangleD GetLabelBounds(Q.IT item) {
      Q.IJ edge=item as Q.IJ;
      if(edge!=null) {
        Q.Xd[] labels=g.b.XJ(edge);
        if(labels!=null) {
          foreach(Q.Xd candidate in labels) {
            Q.XG label=candidate as Q.XG;
            if(label!=null) {
              PointD loc=base.KE().BJ(label.Vd());
              PointD offset=label.Va();
              SizeD size=label.gj();
              return new RectangleD(loc.X+offset.X,loc.Y+offset.Y,size.Width,size.Height);
            }
          }
        }
      }
      // Nodes, and edges with no XG label, get empty bounds, so pointer moves never redraw the
      // panel for them.
      return RectangleD.Empty;
    }
    private void RepaintItem(Q.IT item) {
      g.BG(item,base.KE().IT());
    }
    private void OnPanelClosed(object sender,EventArgs e) {
      if(!F) {
        ClosePanel();
      }
    }
    private void OnPanelClosing(object sender,System.ComponentModel.CancelEventArgs args) {
      PointD mouse=base.KE().gd();
      Q.IT item=Hl(mouse);
      // The close is cancelled when the pointer is still on the panel item or inside a.
      if(IsWithinPanelArea(item,mouse)) {
        args.Cancel=true;
      }
    }
    private void OnPanelResized(object sender,EventArgs e) {
      RefreshPanel();
    }
    private void OnPanelMoved(object sender,EventArgs e) {
      RefreshPanel();
    }
    private void OnSettingsChanged(object sender,System.ComponentModel.PropertyChangedEventArgs e) {
    }
    public void Dispose() {
      // A second call does nothing, since v is already null.
      if(v!=null) {
        v.Dispose();
      }
      v=null;
    }
  }
}
