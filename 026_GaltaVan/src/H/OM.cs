/*
 * Tracks which node is under the pointer on a canvas and, once a hover timer ticks, makes that
 * node the label node j. A mouse move (uB) hit-tests with Re and drops any node that C.MM rejects.
 * It records the result as the mouse node b and makes it pending in t. C.c's v event (PopupHidden)
 * releases the label node, and its cancelable o event (PopupClosing) is cancelled while the
 * pointer stays at the label node. us and ud attach and detach the same handlers in pairs, so ud
 * must mirror any subscription added to us.
 */
namespace H
{
    using System;
    using System.ComponentModel;

    using GaltaVan.UI;

    internal partial class OM : Ou, IDisposable
    {
        internal OM(Ov profilerSessionView, eK session,
            n.rS canvas)
            : base(profilerSessionView)
        {
            C = new OY(profilerSessionView, session);
            this.n = canvas;
        }

        public override void us(n.nY canvas)
        {
            base.us(canvas);

            C.c.v += new EventHandler(this.PopupHidden);
            C.c.o += new CancelEventHandler(this.PopupClosing);

            this.n.Ko(new EventHandler(this.CanvasMouseHandlersChanged));
            this.n.KZ(new EventHandler(this.CanvasViewChanged));

            v.e.PropertyChanged += new PropertyChangedEventHandler(ViewPropertyChanged);
        }

        public override void ud()
        {
            base.ud();

            C.c.v -= new EventHandler(this.PopupHidden);
            C.c.o -= new CancelEventHandler(this.PopupClosing);

            this.n.Kw(new EventHandler(this.CanvasMouseHandlersChanged));
            this.n.dI(new EventHandler(this.CanvasViewChanged));

            v.e.PropertyChanged -= new PropertyChangedEventHandler(ViewPropertyChanged);
        }

        public OY I
        {
            get { return C; }
        }

        public n.rt S
        {
            get { return b; }
        }

        public n.rt c
        {
            get { return j; }
        }

        void SetLabelLocation(PointD locationPoint)
        {
            sg = locationPoint;
            this.AW(locationPoint);
        }

        void CheckForLabelUpdate()
        {
            // A canvas change calls C.M with the label node j, E and D only while C.c.F is true.
            if (C.c.F)
                C.M(j, E, D);
        }

        void ResetPopup()
        {
            if (C.c.F)
            {
                // B is raised around C.FG so that PopupHidden, which checks B, does not re-enter
                // ReleaseLabelNode during this call.
                B = true;
                C.FG();
                B = false;
            }
        }

        /// <summary>
        /// Widens requestedBounds to also cover a margin of qY around the mouse. For example, left
        /// 0, right 10, mouse X 12 and margin width 4 give left min(0, 8) = 0 and right max(10, 16)
        /// = 16.
        /// </summary>
        RectangleD GetLabelBounds(RectangleD requestedBounds, PointD mouseLocation) {
            SizeD margin = base.L().qY();

            double left = Math.Min(requestedBounds.Left, mouseLocation.X - margin.Width);
            double right = Math.Max(requestedBounds.Right, mouseLocation.X + margin.Width);
            double bottom = Math.Min(requestedBounds.Top, mouseLocation.Y - margin.Height);
            double top = Math.Max(requestedBounds.Bottom, mouseLocation.Y + margin.Height);

            return RectangleD.FromLTRB(left, bottom, right, top);
        }

        void ReleaseLabelNode()
        {
            // ResetPopup runs while j is still set, then n.g is called, and then j is cleared so
            // that its old node goes through SetLabelNodeHidden.
            ResetPopup();
            this.n.g();
            SetLabelNode(null);
        }

        n.gA HoverTimer
        {
            get
            {
                // Created on first use from L().d with L().qH() and HoverTimerTick, then reused.
                if (g == null)
                {
                    g = base.L().d(base.L().qH(), new EventHandler(this.HoverTimerTick));
                }
                return g;
            }
        }

        void HoverTimerTick(object sender, EventArgs e)
        {
            // g.uH is the same call SetPendingNode makes when no node is pending, so a tick acts
            // once per pending node. The L() null check comes after it.
            g.uH();
            if (base.L() == null)
            {
                return;
            }
            // The pending node is promoted only when it differs from j, C.c.U is false and n.V()
            // is false. t is then cleared and the label is placed at L().ur().
            if (j != t && !C.c.U && !this.n.V())
            {
                SetLabelNode(t);
                t = null;
                this.SetLabelLocation(base.L().ur());
            }
        }

        protected internal override void mR()
        {
            // Clearing t first means a later tick sees t equal to the released j (both null) and
            // does nothing.
            SetPendingNode(null, PointD.Empty);
            ReleaseLabelNode();
        }

        private void UpdateHover(n.rt node, PointD hitPoint)
        {
            CheckLabelNode(node, hitPoint);
            RestartHoverTimer(node, hitPoint);
            this.AW(hitPoint);
        }

        private void RestartHoverTimer(n.rt node, PointD hitPoint)
        {
            SizeD size = base.L().qY();
            // area is a box of size qY centred on M, the point where the pending node was set.
            // With size 4x4 and M at (10,10) it spans 8 to 12, so a move to (11,9) on the same
            // node keeps the timer, while (13,10) or a different node resets it.
            RectangleD area = new RectangleD(M.X - size.Width / 2d, M.Y - size.Height / 2d,
                size.Width, size.Height);
            if (node != t || !area.Contains(hitPoint))
            {
                SetPendingNode(node, hitPoint);
            }
        }

        private void CheckLabelNode(n.rt node, PointD hitPoint)
        {
            // The label node is released only while j is set, C.c.F is true, and the pointer is
            // neither over j nor inside st.
            if (j != null && C.c.F && !this.NodeAtLocation(node, hitPoint))
            {
                ReleaseLabelNode();
            }
        }

        private void CheckForMouseNodeChange(PointD hitPoint)
        {
            n.rt node = null;
            // While n.V() is true no hit test runs, so the mouse node becomes null.
            if (!this.n.V())
            {
                node = this.Re(hitPoint);
            }
            if(node != null && !C.MM(node))
            {
                node = null;
            }
            SetMouseNode(node);
            UpdateHover(node, hitPoint);
        }

        private bool NodeAtLocation(n.rt node, PointD location)
        {
            if (node == j)
            {
                return true;
            }
            if (st.Contains(location))
            {
                return true;
            }
            return false;
        }

        public override void ul(n.gX e)
        {
            base.ul(e);
            // Passing null with PointD.Empty always leaves no pending node, and it releases the
            // label unless Empty falls inside st.
            UpdateHover(null, PointD.Empty);
            SetMouseNode(null);
        }

        public override void uB(n.gX e)
        {
            base.uB(e);
            if (!v.t)
            {
                PointD location = new PointD(e.q(), e.z());
                CheckForMouseNodeChange(location);
            }
        }

        void SetPendingNode(n.rt node, PointD hitPoint)
        {
            t = node;
            if (t != null)
            {
                HoverTimer.uV();
                M = hitPoint;
            }
            else
                HoverTimer.uH();
        }

        void SetMouseNode(n.rt node)
        {
            if (b != node)
            {
                n.rt oldNode = b;
                b = node;

                if (oldNode != null)
                {
                    SetLabelNodeHidden(oldNode);
                }

                if (node != null)
                {
                    SetLabelNodeHidden(node);
                }
            }
        }

        void SetLabelNode(n.rt node)
        {
            if (j != node)
            {
                n.rt oldNode = j;
                j = node;

                if (node != null)
                {
                    // o is updated only for a non-null node, so after clearing it still holds the
                    // previous label node's bounds.
                    o = this.GetNodeBoundsRect(node);
                }

                if (oldNode != null)
                {
                    SetLabelNodeHidden(oldNode);
                }

                if (node != null)
                {
                    SetLabelNodeHidden(node);
                }
            }
        }

        private RectangleD GetNodeBoundsRect(n.rt node)
        {
            // Only an n.vn has bounds. The first n.nX child returned by v.w.BR gives the
            // rectangle: its position is mapped by L().UK, shifted by c() and sized by up().
            // Anything else yields RectangleD.Empty.
            n.vn containerNode = (object)node as n.vn;

            if (containerNode != null)
            {
                n.nQ[] childNodes = v.w.BR(containerNode);
                if (childNodes != null)
                {
                    foreach (n.nQ child in childNodes)
                    {
                        n.nX dataChild = (object)child as n.nX;
                        if (dataChild != null)
                        {
                            PointD location = base.L().UK(dataChild.M());
                            PointD off = dataChild.c();
                            SizeD size = dataChild.up();
                            return new RectangleD(location.X + off.X, location.Y + off.Y,
                                size.Width, size.Height);
                        }
                    }
                }
            }
            return RectangleD.Empty;
        }

        private void SetLabelNodeHidden(n.rt node)
        {
            v.DN(node, base.L().qP());
        }

        void PopupHidden(object sender, EventArgs e)
        {
            if (!B)
            {
                ReleaseLabelNode();
            }
        }

        void PopupClosing(object sender, CancelEventArgs e)
        {
            // Closing is cancelled while the node under the current pointer is j, or while the
            // pointer is inside st.
            PointD location = base.L().ur();
            n.rt node = this.Re(location);
            if (this.NodeAtLocation(node, location))
            {
                e.Cancel = true;
            }
        }

        void CanvasMouseHandlersChanged(object sender, EventArgs e)
        {
            CheckForLabelUpdate();
        }

        void CanvasViewChanged(object sender, EventArgs e)
        {
            CheckForLabelUpdate();
        }

        private void ViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public void Dispose()
        {
            // C is set to null after disposal, so a second Dispose call does nothing.
            if (C != null)
                C.Dispose();
            C = null;
        }
    }
}
