/*
 * Adds graph-specific input and styling to the hover behaviour. An event with F() GZ and BF() 2
 * over an item goes to the panel's bc. One with F() PS and BF() 1 opens a context menu at the view
 * position. Nodes and edges equal to the panel item or the highlighted item get LightBlue styles.
 */
using System ;
using System.Drawing ;
using GaltaVan.UI ;
using GaltaVan.Profiler.Memory.Graph ;
namespace S
{
  internal sealed class hMt<V> : hMP where V : IEquatable<V> {
    internal hMt(hMJ owner,hYY host,Q.dH controller) : base(owner,host,controller) {
    }
    public hoS<V> E {
      get {
        return (hoS<V>)g;
      }
    }
    public override void gt(Q.dK args) {
      base.gt(args);
      if(args.F()==Q.dd.GZ&&args.BF()==2) {
        Q.IT item=Hl(new PointD(((Q.Xz)args).F(),((Q.Xz)args).mA()));
        if(item!=null) {
          A.bc(item);
          ((Q.Xz)args).F(true);
        }
      }
      if(args.F()==Q.dd.PS&&args.BF()==1) {
        Q.IT item=Hl(new PointD(((Q.Xz)args).F(),((Q.Xz)args).mA()));
        if(item!=null) {
          ShowContextMenu(item,new PointD(((Q.Xz)args).F(),((Q.Xz)args).mA()));
          ((Q.Xz)args).F(true);
        }
      }
    }
    private void ShowContextMenu(Q.IT item,PointD location) {
      // The pointer position is converted with Ad before being handed to A.KK.
      PointD viewLocation=base.KE().Ad(location);
      A.KK(item,viewLocation);
    }
    protected internal override Q.dJ Nl(Q.IJ item,Q.dJ style) {
      if(item==f||item==S) {
        // When the style's gh() is true a copy is changed, otherwise the given style itself gets
        // the pen.
        Q.dJ highlighted=(((Q.Xo)style).gh())?new Q.dJ(style):style;
        highlighted.mm(new Q.Xp(System.Drawing.Color.LightBlue,3));
        return highlighted;
      }
      return style;
    }
    protected internal override Q.dC NK(Q.In item,Q.dC style) {
      if(item==f||item==S) {
        GraphEdgeData<V> edge=((Q.IT)item).bh() as GraphEdgeData<V>;
        System.Drawing.Color color=System.Drawing.Color.LightBlue;
        double width;
        // A shortest-root-path edge gets width 3 and any other edge width 2. Pen and style are
        // scaled by width/3, so the factor is 1 or about 0.667.
        if(edge!=null&&edge.IsShortestRootPathEdge) {
          width=3;
        } else {
          width=2;
        }
        Q.Xp pen=new Q.Xp();
        pen.F(color);
        pen.MI(width/3);
        // The arrow is cloned from the given style and given a fresh pen, so the original style is
        // not changed.
        Q.XR arrow=(Q.XR)((Q.Xo)style.bI().vL()).Clone();
        arrow.Wi(new Q.Xp());
        Q.Xv edgeStyle=new Q.Xv(pen,style.bI().vS(),arrow);
        edgeStyle.XY(width/3);
        return new Q.dC(edgeStyle);
      }
      return style;
    }
  }
}
