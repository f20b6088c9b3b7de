/*
 * Extends OM for an equatable item type Ot with two mouse gestures on nodes, and restyles edge and
 * node paths that reference-equal c or S, which are the label node and mouse node held by OM.
 * Mouse events reach the base handler first, so hover state is already current when a gesture acts
 * on the node that Re finds under the pointer.
 */
namespace H
{
    using System;

    using GaltaVan.Profiler.Memory.Graph;

    using System.Drawing;
    using GaltaVan.UI;

    internal sealed class OD<Ot> : OM
        where Ot : IEquatable<Ot>
    {
        internal OD(Ov profilerSessionView, eK session,
            n.rS canvas)
            : base(profilerSessionView, session, canvas)
        {
        }

        public OQ<Ot> b
        {
            // Casting through object lets the generic cast compile; it throws if v holds a value
            // of another type.
            get { return (OQ<Ot>)(object)this.v; }
        }


        public override void uQ(n.gF e)
        {
            base.uQ(e);
            n.gX mouseArgs = e;
            // When the button is Left and e.q() equals 2, the hit node goes to I.Mf and jr(true)
            // marks the event handled; a click off a node does nothing here.
            if(e.N() == n.rA.Left && e.q() == 2)
            {
                n.rt node = this.Re(new PointD(mouseArgs.q(), mouseArgs.z()));
                if(node != null)
                {
                    I.Mf(node);
                    mouseArgs.jr(true);
                }
            }
            if(e.N() == n.rA.Middle && e.q() == 1)
            {
                n.rt node = this.Re(new PointD(mouseArgs.q(), mouseArgs.z()));
                if(node != null)
                {
                    MouseFadeTimerHelper(node, new PointD(mouseArgs.q(), mouseArgs.z()));
                    mouseArgs.jr(true);
                }
            }
        }

        void MouseFadeTimerHelper(n.rt node, PointD location)
        {
            PointD t = base.L().KK(location);
            I.GG(node, t);
        }

        protected internal override n.ri Aq(n.vn edge, n.ri defaultEdgePath)
        {
            if (object.ReferenceEquals(edge, this.c) || object.ReferenceEquals(edge, this.S))
            {
                // If the default path's q() is true, a copy is styled so the default instance is
                // left unchanged.
                n.ri path =
                    ((n.gS)defaultEdgePath).q() ? new n.ri(defaultEdgePath) : defaultEdgePath;
                path.aU(new n.gB(new Color?(Color.LightBlue), new double?(3d)));
                return path;
            }
            return defaultEdgePath;
        }

        protected internal override n.rE AP(n.rX node, n.rE path)
        {
            if (object.ReferenceEquals(node, this.c) || object.ReferenceEquals(node, this.S))
            {
                GraphEdgeData<Ot> edgeData = ((n.rt)node).U() as GraphEdgeData<Ot>;
                Color lineColor = Color.LightBlue;
                double lineWidth;
                // Widths 3 and 2 are divided by 3 in double arithmetic below, giving 1 and about
                // 0.667.
                if (edgeData != null && edgeData.IsShortestRootPathEdge)
                {
                    lineWidth = 3;
                }
                else
                {
                    lineWidth = 2;
                }
                n.gB newLineStyle = new n.gB();
                newLineStyle.E(new Color?(lineColor));
                newLineStyle.N(new double?(lineWidth/3));
                // The clone is what receives the fresh gB, so the arrow style of the incoming path
                // is not altered.
                n.gW arrowStyle = (n.gW)((n.gS)path.U().ee()).Clone();
                arrowStyle.E(new n.gB());
                n.gY shapeData = new n.gY(newLineStyle,
                    path.U().z(), arrowStyle);
                shapeData.E(new double?(lineWidth/3));

                return new n.rE(shapeData);
            }
            return path;
        }
    }
}
