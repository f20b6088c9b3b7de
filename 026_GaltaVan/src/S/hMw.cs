/*
 * Handles panning and zooming on canvas h. Two tools come from h for Q.dG values 0 and 1, and G
 * holds the one matching mode W. Press and move events pass the position to G and pass true to its
 * dd, and the wheel rescales around the pointer. The handlers wired in gy are detached in I.
 * Nested helper idx is stored in D and adjusts pointer positions around an anchor using the canvas
 * scale.
 */
using System ;
using GaltaVan.UI ;
namespace S
{
  public partial class hMw : hMo {
    public hMw(hMJ owner, Q.dS panTool) : base(owner) {
      w=30;
      aam=panTool;
      h=owner.T;
      N=h.go((Q.dG)1);
      v=h.go((Q.dG)0);
      N.ds(panTool);
      v.ds(panTool);
      W=h.gf();
      switch(W) {
      case (Q.dG) 1:
        G=N;
        break;
      case (Q.dG) 0:
        G=v;
        break;
      }
      D=new idx(this);
    }
    public Q.dG H {
      get {
        return W;
      }
      set {
        // Changing the mode carries G's sA() state to the new tool: the outgoing tool gets
        // dd(false) and the incoming one gets the saved value.
        if(W!=value) {
          W=value;
          bool active=G.sA();
          G.dd(false);
          switch(W) {
          case (Q.dG) 0:
            G=v;
            break;
          case (Q.dG) 1:
            G=N;
            break;
          }
          G.dd(active);
        }
      }
    }
    protected internal override void yM() {
      base.yM();
      G.dd(false);
    }
    protected internal override void yG() {
      base.yG();
    }
    public override void gy(Q.XX canvas) {
      // Only the canvas given at construction is accepted; any other throws.
      if(canvas!=h) {
        throw new InvalidOperationException("Wrong canvas");
      }
      base.gy(canvas);
      v.ds(aam);
      N.ds(aam);
      h.HX(G);
      System.ComponentModel.CancelEventHandler cancelHandler;
      cancelHandler=new System.ComponentModel.CancelEventHandler(OnHostCancel);
      g.s.D+=cancelHandler;
      h.HB(new EventHandler(OnCanvasChanged));
      h.Hn(new EventHandler(OnCanvasChanged));
    }
    private void OnCanvasChanged(object sender,EventArgs e) {
      if(G!=null) {
        G.go();
      }
    }
    public override void I() {
      base.I();
      System.ComponentModel.CancelEventHandler cancelHandler;
      cancelHandler=new System.ComponentModel.CancelEventHandler(OnHostCancel);
      // A newly built handler still removes the one added in gy, since delegates with the same
      // target and method compare equal.
      g.s.D-=cancelHandler;
      h.RemoveCanvasChanged(new EventHandler(OnCanvasChanged));
      h.RemoveTransformChanged(new EventHandler(OnCanvasChanged));
      G.dd(false);
      v.ds(null);
      N.ds(null);
      h.HX(null);
      h.HQ(null);
    }
    private void DeactivateToolIfIdle() {
      // dd(false) is called only when neither g.s.O nor h.gg() is true.
      if(!g.s.O&&!h.gg()) {
        G.dd(false);
      }
    }
    public override void gH(Q.Xz args) {
      G.F(new PointD(args.F(),args.mA()));
      G.dd(true);
    }
    public override void gj(Q.Xz args) {
      DeactivateToolIfIdle();
    }
    private void OnHostCancel(object sender,System.ComponentModel.CancelEventArgs e) {
      DeactivateToolIfIdle();
    }
    public override void gR(Q.Xz args) {
      base.gR(args);
      double x,y;
      // When h.Ix() returns D, the anchor D.Q from the last AP call is used instead of the event
      // position.
      if(h.Ix()==D) {
        x=D.Q.X;
        y=D.Q.Y;
      } else {
        x=args.F();
        y=args.mA();
      }
      G.dd(true);
      G.F(new PointD(x,y));
    }
    public override void gK(Q.dX args) {
      base.gK(args);
      // A positive yT() passes factor 1.2 and anything else, zero included, passes 1/1.2 (about
      // 0.833), both with the pointer position.
      if(args.yT()>0) {
        base.KE().KW(1.2,new PointD(((Q.Xz)args).F(),((Q.Xz)args).mA()));
      } else {
        base.KE().KW(1/1.2,new PointD(((Q.Xz)args).F(),((Q.Xz)args).mA()));
      }
      ((Q.Xz)args).F(true);
    }
    private sealed partial class idx : Q.dI {
      internal idx(hMw source) {
        V=source;
        // J starts from the base value w, which is 30, with 0.5 and 0.3.
        J=new global::Q.Id(V.w,0.5,0.3);
        UpdateScale();
      }
      public PointD AP(PointD where) {
        // Rescales J first so its values follow the current gX().
        UpdateScale();
        this.Q=J.HY(where);
        double dx=where.X-this.Q.X;
        double dy=where.Y-this.Q.Y;
        // The offset from anchor Q is scaled by gX() divided by G.ss().F(). With Q (100,100),
        // where (110,104), gX() 2 and F() 4, the factor is 0.5, giving (105,102).
        double factor=V.h.gX()/V.G.ss().F();
        return new PointD(this.Q.X+dx*factor,this.Q.Y+dy*factor);
      }
      private void UpdateScale() {
        // For example, gX() 2 gives scale 0.5, so J.F gets 15 and J.Hs gets 0.5.
        double scale=1/V.h.gX();
        J.F(V.w*scale);
        J.Hs(scale);
      }
    }
  }
}
