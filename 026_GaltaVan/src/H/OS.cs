/*
 * Keeps F pointing at rx or rw, chosen by the x mode, and feeds it pointer positions from the
 * canvas e. us requires the canvas to be e, gives R to both objects, registers F with e and
 * subscribes to session and canvas events; ud undoes this, then clears R and the canvas
 * registrations. ug and pointer moves set F's position and call F.z(true). ul and a session change
 * call CheckDoubleClick, which passes false unless the session's N or e.uC() is true.
 */
namespace H
{
    using System;
    using System.ComponentModel;

    using GaltaVan.UI;

    public partial class OS : Ou
    {
        public n.rv x
        {
            get { return o; }
            set
            {
                // On a real change, the value read from F.z() is turned off on the old object and
                // restored on the new one. For example, switching from PureCluster to MixedCluster
                // while it is true leaves rx false and rw true. Other enum values keep the current
                // F.
                if(o != value)
                {
                    o = value;
                    bool oldBypass = F.z();
                    F.z(false);
                    switch (o)
                    {
                        case n.rv.PureCluster:
                            F = rx;
                            break;
                        case n.rv.MixedCluster:
                            F = rw;
                            break;
                    }
                    F.z(oldBypass);
                }
            }
        }

        protected internal override void mR()
        {
            base.mR();
            F.z(false);
        }

        protected internal override void mG()
        {
            base.mG();
        }

        public override void us(n.nY canvas)
        {
            // A different canvas throws before any subscription is made.
            if(!object.ReferenceEquals(canvas, this.e))
            {
                throw new InvalidOperationException("Wrong canvas");
            }
            base.us(canvas);
            rx.x(R);
            rw.x(R);

            this.e.xr(F);

            eK profilerSession = v.S;
            profilerSession.o += new CancelEventHandler(this.profilerSession_ProfilerSessionChanged);

            this.e.z(new EventHandler(this.ObjectGraphChanged));
            this.e.xp(new EventHandler(this.ObjectGraphChanged));
        }

        void ObjectGraphChanged(object sender, EventArgs e)
        {
            // Both canvas registrations route here, and F is checked for null before F.uZ is
            // called.
            if(F != null)
                F.uZ();
        }

        public override void ud()
        {
            base.ud();

            eK profilerSession = v.S;
            profilerSession.o -= new CancelEventHandler(this.profilerSession_ProfilerSessionChanged);

            this.e.RemoveCanvasChanged(new EventHandler(this.ObjectGraphChanged));
            this.e.RemoveTransformChanged(new EventHandler(this.ObjectGraphChanged));
            // F.z(false) comes before R and the canvas registrations are cleared.
            F.z(false);

            rx.x((n.rr)null);
            rw.x((n.rr)null);
            this.e.xr((n.rg)null);
            this.e.xH((n.rn)null);
        }

        void CheckDoubleClick()
        {
            eK profilerSessionView = v.S;
            if (!profilerSessionView.N && !this.e.uC())
            {
                F.z(false);
            }
        }

        public override void ug(n.gX e)
        {
            F.N(new PointD(e.q(), e.z()));
            F.z(true);
        }

        public override void ul(n.gX e)
        {
            CheckDoubleClick();
        }

        void profilerSession_ProfilerSessionChanged(object sender, CancelEventArgs e)
        {
            CheckDoubleClick();
        }

        public override void uB(n.gX e)
        {
            base.uB(e);

            double x, y;

            // When e.qu() is K, K.E supplies the position in place of the event coordinates.
            if (object.ReferenceEquals(this.e.qu(), K))
            {
                x = K.E.X;
                y = K.E.Y;
            }
            else
            {
                x = e.q();
                y = e.z();
            }
            F.z(true);
            F.N(new PointD(x, y));
        }

        public override void uj(n.gZ e)
        {
            base.uj(e);

            n.gX mouseArgs = e;
            // A positive q() passes 1.2, while zero or negative passes 1/1.2 (about 0.833), so one
            // step each way multiplies back to 1.
            if (e.q() > 0d)
            {
                base.L().Nx(1.2, new PointD(mouseArgs.q(), mouseArgs.z()));
            }
            else
            {
                base.L().Nx(1/1.2, new PointD(mouseArgs.q(), mouseArgs.z()));
            }

            mouseArgs.jr(true);
        }

        private sealed class fBy : n.rn
        {
            private readonly OS owner;
            private n.rD spatialFilter;
            private PointD locatorLocation;

            internal fBy(OS owner)
            {
                this.owner = owner;
                // Built from owner.y with the constants 0.5 and 0.3, then immediately rescaled to
                // match owner.e.uy().
                spatialFilter = new n.rD(owner.y, 0.5, 0.3);
                UpdateFilter();
            }

            public PointD KA(PointD persistentLocation)
            {
                UpdateFilter();
                locatorLocation = spatialFilter.oL(persistentLocation);
                // The offset from the locator to the input is scaled by owner.e.uy() /
                // owner.F.M().L(). For example, input (10, 0), locator (6, 0) and a ratio of 0.5
                // give (8, 0).
                double dx = persistentLocation.X - locatorLocation.X;
                double dy = persistentLocation.Y - locatorLocation.Y;
                double scaleRatio = owner.e.uy()/owner.F.M().L();

                return new PointD(locatorLocation.X + dx*scaleRatio,
                    locatorLocation.Y + dy*scaleRatio);
            }

            private void UpdateFilter()
            {
                // Both settings scale by 1/uy(). For example, uy() of 2 sets L to owner.y * 0.5
                // and U to 0.5.
                double adjustFactor = 1/owner.e.uy();
                spatialFilter.L(owner.y*adjustFactor);
                spatialFilter.U(adjustFactor);
            }
        }
    }
}
