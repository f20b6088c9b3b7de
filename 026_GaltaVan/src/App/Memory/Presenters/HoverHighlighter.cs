/*
 * Keeps a selected element and a hovered element for a graph canvas and places a HoverPanel beside
 * the hovered one. A pointer down looks up an element through m and sets the selection at once.
 * The hovered element changes only when the hover timer fires, and RestartTimerIfMoved restarts
 * the timer whenever the element changes or the pointer leaves a small box around the anchor
 * point. Once an element is hovered, UpdatePanelBounds computes the panel rectangle and a larger
 * hoverBounds that also covers the pointer. The panel stays open while the pointer is over the
 * element or inside hoverBounds, which both HideIfLeft and the OnPanelHiding cancellation enforce.
 */
#region Using directives

using System;
using System.Linq;
using System.ComponentModel;

using GaltaVan;
using GaltaVan.UI;

#endregion

namespace App.Memory.Presenters
{
    /// <summary>
    /// Handles selection and positioning of a tooltip-like popup.
    /// </summary>
    internal partial class HoverHighlighter : IStyleOverride, IDisposable
    {        
        internal HoverHighlighter(GraphPresenter tool, ControlHost settings, X.SelectionSource body) : base(tool)
        {
            hoverPanel = new HoverPanel(tool, settings);                
            this.selectionSource = body;
        }

        /// <summary>
        /// Each subscription made here has a matching removal in Detach.
        /// </summary>
        public override void Attach(X.GraphCanvas arg0)
        {
            base.Attach(arg0);
            hoverPanel.F.Q += this.OnPanelHidden;
            hoverPanel.F.e += this.OnPanelHiding;
            this.selectionSource.NT(this.OnSelectionChanged);
            this.selectionSource.NM(this.OnSelectionUpdated);

            base.F.GraphSettings.PropertyChanged += OnSettingsChanged;
        }

        public override void Detach()
        {
            base.Detach();
            hoverPanel.F.Q -= this.OnPanelHidden;
            hoverPanel.F.e -= this.OnPanelHiding;
            this.selectionSource.Na(this.OnSelectionChanged);
            this.selectionSource.Nh(this.OnSelectionUpdated);

            base.F.GraphSettings.PropertyChanged -= OnSettingsChanged;
        }

        public HoverPanel Panel
        {
            get
            {
                return hoverPanel;                
            }
        }

        public X.GraphElement SelectedElement
        {
            get
            {
                return selectedElement;
            }
        }


        public X.GraphElement HoveredElement
        {
            get
            {
                return hoveredElement;
            }
        }

        private void UpdatePointer(PointD queueEventArgs)
        {
            this.pointerPosition = queueEventArgs;
            this.UpdatePanelBounds(queueEventArgs);
        }

        private void RefreshPanel()
        {
            if (hoverPanel.F.h)
            {
                hoverPanel.n(hoveredElement, this.panelBounds, this.E);
            }
        }

        /// <summary>
        /// suppressRefresh is raised around H so that OnPanelHidden, if it runs during that call,
        /// skips ResetHover, which itself starts with HidePanel.
        /// </summary>
        private void HidePanel()
        {
            if (hoverPanel.F.h)
            {
                this.suppressRefresh = true;
                hoverPanel.H();
                this.suppressRefresh = false;
            }
        }

        /// <summary>
        /// Does nothing without a hovered element, or when ns cannot convert pointerPosition.
        /// panelBounds comes from selectionSource.Y, and hoverBounds is that rectangle after Sy,
        /// grown by InflateToPointer. The panel receives new bounds only while arg1 lies in the
        /// elementBounds cached by SetHovered, but the stored rectangles update either way.
        /// </summary>
        private void UpdatePanelBounds(PointD arg1)
        {
            if (hoveredElement != null) {
                RectangleD bounds = base.F.GetElementBounds(hoveredElement);

                X.GraphCanvas view = base.F.Canvas;
                PointD? graphMouseLoc = view.ns(this.pointerPosition);

                if (graphMouseLoc != null)
                {
                    PointD mouseLoc = view.SV(graphMouseLoc.Value);
                    this.panelBounds = this.selectionSource.Y(bounds, mouseLoc);

                    this.hoverBounds = base.L().Sy(this.panelBounds);
                    this.hoverBounds = this.InflateToPointer(this.hoverBounds, graphMouseLoc.Value);

                    if (this.elementBounds.Contains(arg1))
                    {
                        hoverPanel.n(hoveredElement, this.panelBounds, this.E);
                    }
                }
            }
        }

        /// <summary>
        /// Union of arg0 with a box reaching ua() out from the pointer on each side. Example:
        /// (100,100)-(200,150) with the pointer at (250,120) and a 10x10 margin gives
        /// (100,100)-(260,150).
        /// </summary>
        private RectangleD InflateToPointer(RectangleD arg0, PointD arg1)
        {
            SizeD margin = base.L().ua();

            double minX = Math.Min(arg0.Left, arg1.X - margin.Width);
            double maxX = Math.Max(arg0.Right, arg1.X + margin.Width);
            double minY = Math.Min(arg0.Top, arg1.Y - margin.Height);
            double maxY = Math.Max(arg0.Bottom, arg1.Y + margin.Height);

            return RectangleD.FromLTRB(minX, minY, maxX, maxY);
        }

        private void ResetHover()
        {
            HidePanel();            
            selectionSource.C();
            this.SetHovered(null);
        }

        /// <summary>
        /// The task is created once, on first read, from uy() with OnHoverTimer as the callback.
        /// </summary>
        private X.ScheduledTask HoverTimer
        {
            get
            {
                if (hoverTimerTask == null)
                {
                    hoverTimerTask = base.L().IF(base.L().uy(), this.OnHoverTimer);                    
                }

                return hoverTimerTask;
            }
        }

        /// <summary>
        /// Starts with the same IK call that SchedulePending makes when nothing is pending. The
        /// pending element is promoted only if it differs from the hovered one, the panel's t flag
        /// is false and selectionSource.U() is false; the pointer position is then refreshed from
        /// IN() so that the panel gets placed.
        /// </summary>
        void OnHoverTimer(object arg0, EventArgs queueEventArgs)
        {
            hoverTimerTask.IK();

            if (base.L() == null)
            {
                return;
            }

            if (hoveredElement != this.pendingElement && !hoverPanel.F.t && !this.selectionSource.U())
            {
                this.SetHovered(this.pendingElement);
                this.pendingElement = null;
                this.UpdatePointer(base.L().IN());
            }
        }

        /// <summary>
        /// GraphPresenter calls this when its suspend count goes from 0 to 1. Clearing the pending
        /// element also sends IK to the timer.
        /// </summary>
        protected internal override void OnSuspend()
        {
            this.SchedulePending(null, PointD.Empty);
            ResetHover();
        }

        /// <summary>
        /// Hiding is tested first, against the state from before this move; then the timer is
        /// rescheduled if needed, and the panel rectangles follow last.
        /// </summary>
        private void UpdateHover(X.GraphElement arg0, PointD arg1)
        {
            this.HideIfLeft(arg0, arg1);
            this.RestartTimerIfMoved(arg0, arg1);
            this.UpdatePanelBounds(arg1);
        }

        /// <summary>
        /// Example: anchor (100,100) with a tolerance of 8x8 gives a box from (96,96) to (104,104).
        /// A move to (103,101) over the same element keeps the timer running, while a move to
        /// (106,100) restarts it and moves the anchor.
        /// </summary>
        private void RestartTimerIfMoved(X.GraphElement arg0, PointD arg1)
        {
            SizeD tolerance = base.L().ua();
            RectangleD rectangleD = new RectangleD(this.anchorPoint.X - tolerance.Width/2, this.anchorPoint.Y - tolerance.Height/2, tolerance.Width, tolerance.Height);

            if (this.pendingElement != arg0 || !rectangleD.Contains(arg1))
            {
                SchedulePending(arg0, arg1);
            }
        }

        private void HideIfLeft(X.GraphElement arg0, PointD arg1)
        {
            if (this.hoveredElement != null && this.hoverPanel.F.h && !this.IsWithinHover(arg0, arg1))
            {
                this.ResetHover();
            }
        }

        /// <summary>
        /// No lookup happens while selectionSource.U() is true, and an element that hoverPanel.Z
        /// rejects counts as none.
        /// </summary>
        private void TrackPointer(PointD arg0)
        {
            X.GraphElement node = null;

            if (!this.selectionSource.U())
            {
                node = base.m(arg0);
            }

            if (node != null &&
                !this.hoverPanel.Z(node))
            {
                node = null;
            }

            this.SetSelected(node);
            this.UpdateHover(node, arg0);
        }

        private bool IsWithinHover(X.GraphElement arg0, PointD arg1)
        {
            if (arg0 == this.hoveredElement)
                return true;

            if (this.hoverBounds.Contains(arg1))
            {
                return true;
            }

            return false;
        }

        public override void OnPointerLeave(X.PointerArgs arg0)
        {
            base.OnPointerLeave(arg0);

            this.UpdateHover(null, PointD.Empty);

            this.SetSelected(null);
        }

        public override void OnPointerDown(X.PointerArgs arg0)
        {
            base.OnPointerDown(arg0);
            if (!base.F.IsSuspended)
            {
                PointD mouseLoc = new PointD(arg0.n(), arg0.i());
                this.TrackPointer(mouseLoc);
            }
        }

        /// <summary>
        /// A non-null element sets anchorPoint and calls IG; null calls IK and leaves anchorPoint
        /// unchanged.
        /// </summary>
        private void SchedulePending(X.GraphElement arg0, PointD arg1)
        {
            this.pendingElement = arg0;
            if (pendingElement != null)
            {
                this.HoverTimer.IG();
                anchorPoint = arg1;
            }
            else
            {
                this.HoverTimer.IK();
            }
        }

        /// <summary>
        /// Invalidates both the previous and the new element so each one redraws; setting the same
        /// element again does nothing.
        /// </summary>
        private void SetSelected(X.GraphElement arg0)
        {
            if (this.selectedElement != arg0)
            {
                X.GraphElement tmp = selectedElement;
                selectedElement = arg0;

                if (tmp != null)
                {
                    this.InvalidateElement(tmp);
                }

                if (arg0 != null)
                {
                    this.InvalidateElement(arg0);
                }
            }
        }

        /// <summary>
        /// Caches the new element's region in elementBounds before invalidating; clearing to null
        /// keeps the old elementBounds.
        /// </summary>
        private void SetHovered(X.GraphElement arg0)
        {
            if (this.hoveredElement != arg0)
            {
                X.GraphElement tmp = this.hoveredElement;
                this.hoveredElement = arg0;

                if (arg0 != null)
                {
                    this.elementBounds = this.GetRegionBounds(arg0);
                }

                if (tmp != null)
                {
                    this.InvalidateElement(tmp);
                }

                if (arg0 != null)
                {
                    this.InvalidateElement(arg0);
                }
            }
        }

        /// <summary>
        /// Uses the first ElementRegion among the parts returned by NodeAnimation.LE: its
        /// mp-converted n() position plus its i() offset, with size Ib(). Non-node elements, null
        /// parts or no region give Empty.
        /// </summary>
        private RectangleD GetRegionBounds(X.GraphElement arg0)
        {
            X.GraphNode2 node = arg0 as X.GraphNode2;
            if (node != null)
            {
                X.ElementPart[] parts = base.F.NodeAnimation.LE(node);
                if (parts != null)
                {
                    foreach (X.ElementPart part in parts)
                    {
                        X.ElementRegion region = part as X.ElementRegion;
                        if (region != null)
                        {
                            PointD location = base.L().mp(region.n());
                            PointD offset = region.i();
                            SizeD size = region.Ib();
                            
                            return new RectangleD(location.X + offset.X, location.Y + offset.Y, size.Width, size.Height);
                        }
                    }
                }
            }

            return RectangleD.Empty;
        }

        private void InvalidateElement(X.GraphElement arg0)
        {
            base.F.Rf(arg0, base.L().uD());
        }

        private void OnPanelHidden(object arg0, EventArgs queueEventArgs)
        {
            if (!this.suppressRefresh)
                ResetHover();
        }

        /// <summary>
        /// Cancels hiding while the last pointer position from IN() is still over the hovered
        /// element or inside hoverBounds.
        /// </summary>
        private void OnPanelHiding(object arg0, CancelEventArgs queueEventArgs)
        {
            PointD lastMousePosGraphCoords = base.L().IN();
            X.GraphElement node = base.m(lastMousePosGraphCoords);

            if (this.IsWithinHover(node, lastMousePosGraphCoords))
            {
                queueEventArgs.Cancel = true;
            }
        }

        private void OnSelectionChanged(object arg0, EventArgs queueEventArgs)
        {
            RefreshPanel();
        }

        private void OnSelectionUpdated(object arg0, EventArgs queueEventArgs)
        {
            RefreshPanel();
        }

        private void OnSettingsChanged(object arg0, PropertyChangedEventArgs queueEventArgs)
        {
            switch (queueEventArgs.PropertyName)
            {
                case "ShowGraphElementPanels":
                    break;
            }
        }

        /// <summary>
        /// A second call finds hoverPanel null and only assigns null again.
        /// </summary>
        public void Dispose()
        {
            if (hoverPanel != null) {
                hoverPanel.Dispose();
            }

            this.hoverPanel = null;
        }
    }
}
