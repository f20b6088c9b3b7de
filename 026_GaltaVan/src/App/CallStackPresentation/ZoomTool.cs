/*
 * Zoom interaction bound to one canvas: it gets an x and a y mouse tool from that canvas, switches
 * between them with Mode, and on mouse down and move calls v(true) and O on the active one. On
 * mouse up or a state W event it calls v(false) unless state.B or the canvas nm() holds. The wheel
 * calls Qn with 1.2 or its inverse at the pointer. The nested ZoomTransform moves a lock point
 * whose JG and Jc inputs shrink as the canvas nL() grows; when it is the canvas's current
 * transform, mouse moves use that point instead of the raw pointer.
 */
using System;
using DevExpress.XtraEditors;

using GaltaVan.UI;
using GaltaVan.UI.Plots;
namespace App.CallStackPresentation
{
    public partial class ZoomTool : InteractionTool
    {
        /// <summary>
        /// The canvas comes from an.K and is fixed here, which is why OnAttach rejects any other
        /// canvas; the starting tool follows the canvas nc() mode.
        /// </summary>
        public ZoomTool(qg an, W.BR cr)
            :base(an)
        {
            // LockSpeed must be set before ZoomTransform is built, because its constructor reads
            // it.
            this.LockSpeed = 30;
            p_grf = cr;
            m_can = an.K;
            m_xmouseTool = m_can.mY(W.ZoomMode.xMouse);
            m_ymouseTool = m_can.mY(W.ZoomMode.yMouse);

            m_xmouseTool.f(cr);
            m_ymouseTool.f(cr);

            p_imagingTool = m_can.nc();

            switch (p_imagingTool)
            {
                case W.ZoomMode.xMouse:
                    m_mouseTool = m_xmouseTool;
                    break;

                case W.ZoomMode.yMouse:
                    m_mouseTool = m_ymouseTool;
                    break;
            }
            m_zoomTransform = new ZoomTool.ZoomTransform(this);
        }

        public W.ZoomMode Mode
        {
            get
            {
                return p_imagingTool;
            }
            // The old tool's DM() result is passed to the new tool's v after v(false) on the old
            // one, so the state carries over to the newly active tool.
            set
            {
                if (p_imagingTool != value)
                {
                    p_imagingTool = value;

                    bool selected = m_mouseTool.DM();
                    m_mouseTool.v(false);

                    switch (p_imagingTool)
                    {
                        case W.ZoomMode.yMouse:
                            m_mouseTool = m_ymouseTool;
                            break;

                        case W.ZoomMode.xMouse:
                            m_mouseTool = m_xmouseTool;
                            break;
                    }
                    m_mouseTool.v(selected);

                }
            }
        }

        protected internal override void OnDeactivate()
        {
            base.OnDeactivate();

            this.m_mouseTool.v(false);
        }

        protected internal override void OnReset()
        {
            base.OnReset();
        }

        /// <summary>
        /// Rebinds both mouse tools to p_grf, installs the active one with lG and hooks state W and
        /// two canvas notifications; OnDetach passes null to lG and to both tools' f.
        /// </summary>
        public override void OnAttach(W.UQ can)
        {
            if (can != m_can)
            {
                throw new InvalidOperationException("Wrong canvas");
            }
            base.OnAttach(can);

            m_ymouseTool.f(p_grf);
            m_xmouseTool.f(p_grf);
            m_can.lG(m_mouseTool);


            RD state = a.i;
            state.W += new System.ComponentModel.CancelEventHandler(this.OnStateChanging);

            m_can.ll(new EventHandler(this.OnCanvasChanged));
            m_can.lV(new EventHandler(this.OnCanvasChanged));
        }

        private void OnCanvasChanged(object sender, EventArgs e)
        {
            if (m_mouseTool != null)
            {
                m_mouseTool.mc();
            }
        }

        public override void OnDetach()
        {
            base.OnDetach();

            RD state = a.i;
            state.W -= new System.ComponentModel.CancelEventHandler(this.OnStateChanging);

            m_can.RemoveCanvasChanged(new EventHandler(this.OnCanvasChanged));
            m_can.RemoveTransformChanged(new EventHandler(this.OnCanvasChanged));
            m_mouseTool.v(false);
            m_ymouseTool.f(null);
            m_xmouseTool.f(null);
            m_can.lG(null);
            m_can.ly(null);
        }

        /// <summary>
        /// Calls v(false) only when both state.B and m_can.nm() are false.
        /// </summary>
        private void HideIfInactive()
        {
            RD state = a.i;

            if (!state.B && !m_can.nm())
            {
                m_mouseTool.v(false);
            }

        }

        public override void OnMouseDown(W.Ud e)
        {
            m_mouseTool.O(new PointD(e.f(), e.Z()));
            m_mouseTool.v(true);
        }

        public override void OnMouseUp(W.Ud e)
        {
            HideIfInactive();
        }

        private void OnStateChanging(object sender, System.ComponentModel.CancelEventArgs e)
        {
            HideIfInactive();
        }

        public override void OnMouseMove(W.Ud e)
        {
            base.OnMouseMove(e);

            double x;
            double y;

            // When the canvas's current transform ju() is this tool's ZoomTransform, m_at from its
            // last Transform call replaces the raw pointer.
            if (m_can.ju() == m_zoomTransform)
            {
                x = m_zoomTransform.m_at.X;
                y = m_zoomTransform.m_at.Y;
            }
            else
            {
                x = e.f();
                y = e.Z();
            }

            m_mouseTool.v(true);
            m_mouseTool.O(new PointD(x, y));
        }

        public override void OnMouseWheel(W.BW e)
        {
            base.OnMouseWheel(e);

            // Any e.O() above zero picks 1.2; zero or less picks 1/1.2, about 0.833, and e.f(true)
            // is set afterwards.
            if (e.O() > 0)
            {
                base.oq().Qn(1.2, new PointD(e.f(), e.Z()));
            }
            else
            {
                base.oq().Qn(1.0 / 1.2, new PointD(e.f(), e.Z()));
            }
            e.f(true);
        }

        private sealed partial class ZoomTransform : W.BU
        {
            internal ZoomTransform(ZoomTool an) 
            {
                m_ptool = an;
                m_lockInitPoint = new W.Be(m_ptool.LockSpeed, 0.5, 0.3);
                UpdateLock();
            }


            /// <summary>
            /// Scales the offset from the lock point by z, nL() divided by the active tool's
            /// DD().O(). Example: lock at (50,50), input (60,50) and z of 2 give (70,50).
            /// </summary>
            public PointD Transform(PointD o)
            {
                UpdateLock();
                m_at = m_lockInitPoint.JP(o);

                double dx = o.X - m_at.X;
                double dy = o.Y - m_at.Y;
                double z = m_ptool.m_can.nL() / m_ptool.m_mouseTool.DD().O();
                return new PointD(m_at.X + dx * z, m_at.Y + dy * z);
            }

            /// <summary>
            /// With LockSpeed 30 and nL() of 2, JG receives 15 and Jc receives 0.5.
            /// </summary>
            private void UpdateLock()
            {
                double lspeedFactor = 1.0 / m_ptool.m_can.nL();
                m_lockInitPoint.JG(m_ptool.LockSpeed * lspeedFactor);
                m_lockInitPoint.Jc(lspeedFactor);
            }
        }
    }
}
