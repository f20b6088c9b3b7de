/*
 * Shows a details panel for the graph element the pointer rests on, after a hover delay. Each
 * mouse move hit-tests an element, marks it as the hover element and passes it to a pending slot.
 * That slot's timer restarts whenever the element changes or the pointer leaves a small tolerance
 * box. When the timer fires and the panel is not busy and the placement policy is not locked, the
 * pending element becomes the focus element. The LayoutStrategy places the focus element's panel
 * next to an anchor near the pointer, and focus is dropped once the pointer leaves both the
 * element and the panel's expanded screen bounds.
 */
using System;
using System.ComponentModel;
using GaltaVan.UI;
using G;

namespace MemoryProfilerUi
{
    internal class HoverSelectionTool : GraphToolBase, IDisposable
    {
        internal HoverSelectionTool( GraphPresenterBase presenter, IDetailsPresenter detailsPresenter, LayoutStrategy placementPolicy)
            : base( presenter)
        {
            // The layout owns the details panel and is disposed in Dispose.
            layout = new GraphLayout( presenter, detailsPresenter);
            this.placementPolicy = placementPolicy;
        }

        public GraphLayout Layout
        {
            get
            {
                return layout;
            }
        }

        public GraphElement HoverElement
        {
            get
            {
                return hoverElement;
            }
        }

        public GraphElement FocusElement
        {
            get
            {
                return focusElement;
            }
        }
        #region Private methods

        private void UpdatePointer( PointD position)
        {
            lastPointer = position;
            UpdatePlacement( position);
        }

        private void RefreshPanel()
        {
            if( layout.Panel.IsPinned)
            {
                // Re-shows a pinned panel at the last placed bounds, so view and layout updates
                // reposition it without a new hover.
                layout.ShowPanel( focusElement, targetBounds, PanelDuration);
            }
        }

        private void ClosePanel()
        {
            if( layout.Panel.IsPinned)
            {
                // isUpdating stays set while the panel hides, so a layout-changed notification
                // raised meanwhile does not start another ResetFocus from inside this one.
                isUpdating = true;
                layout.HidePanel();
                isUpdating = false;
            }
        }

        private void UpdatePlacement( PointD position)
        {
            if( focusElement != null)
            {
                RectangleD elementBounds = Presenter.GetElementBounds( focusElement);
                GraphCanvas canvas = Presenter.Canvas;
                // Without an anchor, the bounds from the previous placement stay in force and no
                // panel is shown.
                PointD? anchor = canvas.FindAnchor( lastPointer);
                if( anchor.HasValue)
                {
                    PointD worldAnchor = canvas.ToWorld( anchor.Value);
                    targetBounds = placementPolicy.Place( elementBounds, worldAnchor);
                    // targetBounds is the panel's world rectangle. hoverBounds is its screen image
                    // grown to cover the anchor, and CheckFocusLost and OnPanelClosing test the
                    // pointer against it.
                    hoverBounds = GetView().ToScreen( targetBounds);
                    hoverBounds = ExpandBounds( hoverBounds, anchor.Value);
                    // The panel is shown only while the pointer is inside hitBounds, the hit area
                    // captured when the element became the focus.
                    if( hitBounds.Contains( position))
                    {
                        layout.ShowPanel( focusElement, targetBounds, PanelDuration);
                    }
                }
            }
        }

        /// <summary>
        /// Grows bounds to also cover a tolerance box around point. Bounds from 10 to 50 across,
        /// with point X at 60 and a tolerance width of 4, become 10 to 64.
        /// </summary>
        private RectangleD ExpandBounds( RectangleD bounds, PointD point)
        {
            SizeD tolerance = GetView().GetHoverTolerance();
            double left = Math.Min( bounds.Left, point.X - tolerance.Width);
            double right = Math.Max( bounds.Right, point.X + tolerance.Width);
            double top = Math.Min( bounds.Top, point.Y - tolerance.Height);
            double bottom = Math.Max( bounds.Bottom, point.Y + tolerance.Height);
            return RectangleD.FromLTRB( left, top, right, bottom);
        }

        private void ResetFocus()
        {
            ClosePanel();
            placementPolicy.Reset();
            SetFocusElement( null);
        }

        private DelayedTimer HoverTimer
        {
            get
            {
                // Created on first use with the view's hover delay and reused afterwards, so
                // Restart and Stop always act on this one instance.
                if( hoverTimer == null)
                {
                    hoverTimer = GetView().CreateTimer( GetView().GetHoverDelay(), new EventHandler( OnHoverTimerTick));
                }
                return hoverTimer;
            }
        }

        private void OnHoverTimerTick( object sender, EventArgs e)
        {
            // The timer is stopped first, so each tick fires once until SetPendingElement restarts
            // it.
            hoverTimer.Stop();
            if( GetView() == null)
                return;

            // If the pending element is already the focus, the panel is busy or the policy is
            // locked, nothing is promoted. The pending element is then kept, but the timer only
            // restarts when UpdatePending sees a new element or the pointer leaves the anchor box.
            if( focusElement != pendingElement && !layout.Panel.IsBusy && !placementPolicy.IsLocked())
            {
                SetFocusElement( pendingElement);
                pendingElement = null;
                UpdatePointer( GetView().GetPointerPosition());
            }
        }

        private void TrackElement( GraphElement element, PointD position)
        {
            // Loss of focus is checked against the old state before the pending element and the
            // placement are updated.
            CheckFocusLost( element, position);
            UpdatePending( element, position);
            UpdatePlacement( position);
        }

        private void UpdatePending( GraphElement element, PointD position)
        {
            SizeD tolerance = GetView().GetHoverTolerance();
            // This is a tolerance-sized box centred where the pending element was picked. With a
            // 4×4 tolerance and an anchor at (100,100), it spans 98–102 on both axes. Moving to
            // (101,101) over the same element keeps the timer running, while moving to (103,100)
            // restarts it.
            RectangleD anchorArea = new RectangleD( anchorPoint.X - tolerance.Width / 2.0, anchorPoint.Y - tolerance.Height / 2.0, tolerance.Width, tolerance.Height);
            if( element != pendingElement || !anchorArea.Contains( position))
            {
                SetPendingElement( element, position);
            }
        }

        private void CheckFocusLost( GraphElement element, PointD position)
        {
            // Focus is dropped only while the panel is pinned.
            if( focusElement != null && layout.Panel.IsPinned && !IsOverFocus( element, position))
            {
                ResetFocus();
            }
        }

        private void HandlePointer( PointD position)
        {
            GraphElement element = null;

            // While the policy is locked no element is hit-tested, so the hover element is cleared
            // and the pending element becomes null.
            if( !placementPolicy.IsLocked())
            {
                element = HitTest( position);
            }

            // Elements the layout cannot show a panel for are treated as empty space.
            if( element != null && !layout.CanShowPanel( element))
                element = null;

            SetHoverElement( element);

            TrackElement( element, position);
        }

        private bool IsOverFocus( GraphElement element, PointD position)
        {
            if( element == focusElement)
                return true;
            // hoverBounds covers the panel plus the tolerance around its anchor, so moving from
            // the element onto the panel keeps focus.
            if( hoverBounds.Contains( position))
                return true;
            return false;
        }

        private void SetPendingElement( GraphElement element, PointD position)
        {
            pendingElement = element;
            if( pendingElement != null)
            {
                // Restarting on every new pending element makes the delay count from the latest
                // change. A null element stops the timer, so nothing is promoted.
                HoverTimer.Restart();
                anchorPoint = position;
                return;
            }
            HoverTimer.Stop();
        }

        private void SetHoverElement( GraphElement element)
        {
            if( hoverElement != element)
            {
                GraphElement oldElement = hoverElement;
                hoverElement = element;
                // Both the old and the new element are redrawn, so one loses the highlight and the
                // other gains it.
                if( oldElement != null)
                    InvalidateElement( oldElement);
                if( element != null)
                    InvalidateElement( element);
            }
        }

        private void SetFocusElement( GraphElement element)
        {
            if( focusElement != element)
            {
                GraphElement oldElement = focusElement;
                focusElement = element;
                if( element != null)
                    hitBounds = GetHitBounds( element);
                if( oldElement != null)
                    InvalidateElement( oldElement);
                if( element != null)
                    InvalidateElement( element);
            }
        }

        private void InvalidateElement( GraphElement element)
        {
            Presenter.QueueElementAnimation( element, GetView().GetAnimationDuration());
        }

        private void OnLayoutChanged( object sender, EventArgs e)
        {
            // Layout changes reset focus unless ClosePanel itself is hiding the panel.
            if( !isUpdating)
            {
                ResetFocus();
            }
        }

        private void OnPanelClosing( object sender, CancelEventArgs e)
        {
            PointD position = GetView().GetPointerPosition();
            GraphElement element = HitTest( position);
            if( IsOverFocus( element, position))
            {
                // Closing is cancelled while the pointer is over the focus element or inside its
                // hover bounds.
                e.Cancel = true;
            }
        }

        private void OnViewChanged( object sender, EventArgs e)
        {
            RefreshPanel();
        }

        private void OnLayoutUpdated( object sender, EventArgs e)
        {
            RefreshPanel();
        }
#endregion


#region Overridden from baseclass

        protected internal override void Deactivate()
        {
            // Clearing the pending element first stops the hover timer, so it cannot promote an
            // element after the reset.
            SetPendingElement( null, PointD.Empty);
            ResetFocus();
        }

        public override void OnMouseUp( PointerEventArgs e)
        {
            base.OnMouseUp( e);
            // Passing no element clears any pending element and stops the timer. If the panel is
            // pinned and PointD.Empty lies outside hoverBounds, focus is dropped too.
            TrackElement( null, PointD.Empty);
            SetHoverElement( null);
        }

        public override void OnMouseMove( PointerEventArgs e)
        {
            base.OnMouseMove( e);
            // Pointer tracking is skipped while the presenter is suspended.
            if( !Presenter.IsSuspended)
            {
                PointD sp = new PointD( e.GetX(), e.GetY());
                HandlePointer( sp);
            }
        }
        #endregion

        #region Private members

        private GraphLayout layout;

        private LayoutStrategy placementPolicy;

        private DelayedTimer hoverTimer;

        private GraphElement hoverElement;

        private GraphElement focusElement;

        private GraphElement pendingElement;

        private bool isUpdating;

        private PointD lastPointer;

        private PointD anchorPoint;

        private RectangleD hitBounds;

        private RectangleD targetBounds;

        private RectangleD hoverBounds;
        #endregion

        public void Dispose()
        {
            // A second call finds layout null and does nothing, and Layout returns null
            // afterwards.
            if( layout != null)
                layout.Dispose();
            layout = null;
        }
    }
}
