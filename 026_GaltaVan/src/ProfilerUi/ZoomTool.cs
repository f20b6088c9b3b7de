/*
 * Two pointer tools for a chart host. ZoomTool takes two objects from the host's X for the LowerY
 * and UpperY modes and keeps the one matching its mode in H. It sends pointer positions to H,
 * either raw or, when the host reports ZoomSmoother as active, the smoother's last filtered point,
 * and passes a 1.2 or 1/1.2 factor on each wheel step. ElementPicker follows the element under the
 * pointer: OnMouseMove leads to hover highlighting and arms a timer for a candidate. When the
 * timer fires, the candidate becomes the selection and the panel is positioned around it. Leaving
 * both the element and the widened rectangle e clears the selection.
 */
using System;
using GaltaVan.UI;

namespace ProfilerUi
{
	public partial class ZoomTool:ChartTool
	{
		public ZoomTool(ChartHost controller, ToolOptions outerPlot):base(controller)
		{
            // w must be set before ZoomSmoother is built at the end, because the smoother's
            // constructor reads w and zp when it sets up its SpringFilter.
            w = 30;

			// The outer plot
            N = outerPlot;

            zp = controller.X;
            // O and b are both kept for the tool's whole life; H only ever points at one of them.
            O = zp.ff(ToolMode.LowerY);
            b = zp.ff(ToolMode.UpperY);

            // By default, we attach to both
            O.k(outerPlot);
            b.k(outerPlot);

            // p holds the starting mode; with a mode other than LowerY or UpperY, the switch below
            // leaves H unassigned.
            p = zp.fG();

            // Select the mapper for the current mode
            switch(p)
            {
                case ToolMode.UpperY:
                    H = b;
                    break;
                case ToolMode.LowerY:
                    H = O;
                    break;
                default:
                    break;
            }
            // Created last because ZoomSmoother's constructor calls SetStableRange, which reads w
            // and zp.fH() through the parent.
            n = new ZoomSmoother(this);
		}

		/// <summary>
		/// Gets or sets which axis the adaptor currently uses.
		/// </summary>
		public ToolMode Mode
		{
			get{return p;}
			set
			{
				// Setting the same mode again does nothing, so H keeps its current FN state.
				if( p != value )
				{
					p = value;

					// Attach to the other mapper
					bool wasAttached = H.CV();
					H.FN(false);
					switch(p)
					{
						case ToolMode.LowerY:
							H = O;
							break;
						case ToolMode.UpperY:
							H = b;
							break;
						default:
							break;
					}

					// Should we attach?
					H.FN(wasAttached);
				}
			}
		}

		/// <summary>
		/// Stops the adaptor, by telling the mapper not to use it.
		/// </summary>
		protected internal override void Deactivate()
		{
			base.Deactivate();

			// Called after base.Deactivate, on whichever of O or b is current.
			H.FN(false);
		}

		protected internal override void Abort()
		{
            base.Abort();
		}

		private void TopLayoutChanged(object sender, EventArgs args)
		{
            if( H != null )
				H.fQ();
		}

		public override void OnMouseDown(PointerArgs args)
		{
			// On press the position goes to H before FN(true); OnMouseMove makes the same two
			// calls in the reverse order.
			H.y( new PointD( args.IO(), args.II()) );
			H.FN(true);
		}

		public override void OnMouseUp(PointerArgs args)
		{
			  k();
		}

		void BeforeTopLayoutChanged(object sender, System.ComponentModel.CancelEventArgs args)
		{
			k();
		}

		public override void OnMouseMove(PointerArgs args)
		{
			base.OnMouseMove( args );

			// If the smoother is active, use its smoothed position.
			double x,y;
			// n.m_Previous is the spring-filtered point stored by the last SmoothPoint call, not
			// the scaled point that SmoothPoint returns.
			if( zp.jK() == n )
			{
				x = n.m_Previous.X;
				y = n.m_Previous.Y;
			}
			else
			{
				// Use the position of the mouse
				x = args.IO();
				y = args.II();
			}

			// Update the y mapper with the mouse position
			H.FN(true);
			H.y( new PointD( x, y ) );
		}

		public override void OnMouseWheel(ScrollArgs args)
		{
			base.OnMouseWheel(args);
			
			// A positive k() uses 1.2 and anything else, zero included, uses 1/1.2 (about 0.833).
			// One step each way therefore multiplies to 1, so the factors cancel.
			if( args.k() > 0 )
				y().uG( 1.2, new PointD( ((PointerArgs)args).IO(), ((PointerArgs)args).II() ) );
			else
				y().uG( 1.0 / 1.2, new PointD( ((PointerArgs)args).IO(), ((PointerArgs)args).II() ) );

			// k(true) is set after either branch, so every wheel event reaching this override is
			// marked the same way.
			args.k(true);
		}

		// Smooths the position used by the y mapper
		private sealed class ZoomSmoother:ZoomFilterBase
		{
			internal ZoomSmoother(ZoomTool parent)
			{
				m_Parent = parent;
				// The filter is built from w (30 by default) and the fixed values 0.5 and 0.3. Its
				// range is then rescaled from zp.fH() on every SmoothPoint call.
				m_StableRange = new SpringFilter(
					m_Parent.w,
					0.5,
					0.3);
				SetStableRange();
			}

			public PointD SmoothPoint(PointD p)
			{
				SetStableRange();
			
				// m_Previous stores the raw filter output; ZoomTool.OnMouseMove reads it directly.
				m_Previous = m_StableRange.rk( p );

				double dx = p.X - m_Previous.X;
				double dy = p.Y - m_Previous.Y;
				// The offset from the filtered point is stretched by zp.fH() divided by
				// H.Cs().Sf(). Example: p=(10,0), filtered (8,0), ratio 2 gives (8+2*2, 0) =
				// (12,0).
				double scale = m_Parent.zp.fH() / m_Parent.H.Cs().Sf();
			
				return new PointD( m_Previous.X + dx * scale, 
					m_Previous.Y + dy * scale );
			}

			private void SetStableRange()
			{
				// The range shrinks as zp.fH() grows. With fH()=2 the scale is 0.5, so k gets
				// 30*0.5=15 and rm gets 0.5.
				double scale = 1.0 / m_Parent.zp.fH();
				m_StableRange.k( m_Parent.w * scale );
				m_StableRange.rm( scale );
			}

			private ZoomTool m_Parent;
			private SpringFilter m_StableRange;
			internal PointD m_Previous;
		}
	}

    /// <summary>
    /// Highlights the graph element under the mouse and shows a panel around the selected element.
    /// </summary>
    internal partial class ElementPicker : ChartTool, IDisposable
    {
        internal ElementPicker(ChartHost controller, ElementSource topLayout, HitTester layoutRouter) : base(controller)
        {
            zu = new ElementPanel(controller, topLayout);
            b = layoutRouter;
        }

        //
        // Properties
        //

        public ElementPanel Panel
        {
            get
            {
                return zu;
            }
        }

        public GraphElement HoverElement
        {
            get
            {
                return zt;
            }
        }

        public GraphElement SelectedElement
        {
            get
            {
                return D;
            }
        }

        //
        // Private methods
        //

        private void UpdatePosition(PointD position)
        {
            // J keeps the last position handed in here; UpdatePanel maps J, not its own argument,
            // into model space.
            J = position;
            UpdatePanel( position );
        }

        private void RefreshPanel()
        {
            if( zu.f.Y )
            {
                zu.X(  D, O, H );
            }
        }

        private void HidePanel()
        {
            // Only detach while the panel is shown
            if( zu.f.Y )
            {
                // V is true only while zu.N() runs. TopLayoutChanged skips ClearSelection while V
                // is set, so a layout change raised from inside that call does not start a second
                // clear.
                V = true;
                zu.N();
                V = false;
            }
        }

        private void UpdatePanel(PointD position)
        {
            if( D != null )
            {
                RectangleD selectedRectangle = m.fB( D );
                ViewTransform mapper = m.X;

                // ic returns a nullable point; when it is null the panel stays where it was.
                PointD? p = mapper.ic( J );

                if( p != null )
                {
                    PointD modelMouse = mapper.fH( p.Value );
                    O = b.e( selectedRectangle, modelMouse );

                    e = y().fl(O);
                    // e grows to cover the pointer, and IsOverSelection tests against e. Moving
                    // from the selected element towards the panel therefore does not clear the
                    // selection.
                    e = IncreaseMarginIfMouseIsOutside(e, p.Value);

                    // The panel is re-placed only when the position lies inside Y, the
                    // click-enabled area taken when the selection was made.
                    if( Y.Contains(position) )
                        zu.X(  D, O, H );
				}
            }
        }

        private RectangleD IncreaseMarginIfMouseIsOutside(RectangleD margin, PointD modelMouse)
        {
             SizeD sz = y().jl();

            
            double LeftNew, RightNew, TopNew, BottomNew;

            // Each edge moves out by the full tracker size around the point. Example: margin
            // (0,0,10,10), point (12,5), size 4x4 gives left 0, right max(10,16)=16, top 0 and
            // bottom max(10,9)=10, so the result is (0,0,16,10).
            LeftNew = Math.Min(margin.Left, (modelMouse.X - sz.Width));
            RightNew = Math.Max(margin.Right, (modelMouse.X + sz.Width));
            TopNew = Math.Min(margin.Top, (modelMouse.Y - sz.Height));
            BottomNew = Math.Max(margin.Bottom, (modelMouse.Y + sz.Height));

            return RectangleD.FromLTRB(LeftNew, TopNew, RightNew, BottomNew);
          
        }

        private void ClearSelection()
        {
            HidePanel();

            // Reset the router not to have an item
            b.p();
            // Remove the selected element
            SetSelectedElement( null );
        }

        // Timer that selects the hovered element after a delay
        private DelayedTimer HoverTimer
        {
            get
            {
                if( U == null )
                {
                    // Created on first access with OnHoverTimer as callback and reused afterwards;
                    // SetCandidate calls fm on it to arm it and fA to stop it.
                    U = y().fb(y().jI(), OnHoverTimer);
                }
                return U;
            }
        }

        private void OnHoverTimer(object sender, EventArgs args)
        {
            // fA runs before any check, so the timer is handled the same way even when y() turns
            // out to be null.
            U.fA();

            if (y() == null)
                return;

            // The candidate r is promoted only if it differs from the selection, zu.f.U is false
            // and b.Q() is false. r is then cleared so the same candidate is not promoted again.
            if( D != r && !zu.f.U )
            {
                if ( !b.Q() )
                {
                    SetSelectedElement(r);
                    r = null;
                    UpdatePosition(y().fb());
                }
            }
        }

        //
        // Overrides
        // 
        protected internal override void Deactivate()
        {
            // The timer is stopped before the selection is cleared.
            SetCandidate(null, PointD.Empty);
            ClearSelection();
        }

        private void UpdateTracking(GraphElement item, PointD mousePosition)
        {
            // See if we're no longer over the item, we're no longer dragging, so we should finish off.
            HideIfLeft(item, mousePosition);

            // HideIfLeft runs first. If it clears the selection, D is null and the UpdatePanel
            // below does nothing for the old element.
            UpdateHover(item, mousePosition);

            UpdatePanel( mousePosition );
        }

        private void UpdateHover(GraphElement item, PointD mousePosition)
        {
            // See if we're not over our highlighted or selected item, and we should update the tracker
            SizeD trackerSize = y().jl();
            // The box has the tracker's size and is centred on K, the point where the candidate
            // was set. With an 8x8 tracker and K=(100,100), moving over the same item to (103,100)
            // keeps the timer running, while (105,100) re-arms it.
            RectangleD toolRectangle = new RectangleD(K.X-trackerSize.Width/2,
                K.Y-trackerSize.Height/2,
                trackerSize.Width, trackerSize.Height);

            if( !(item == r ) || !(toolRectangle.Contains(mousePosition)) )
                SetCandidate( item, mousePosition );

        }

        private void HideIfLeft(GraphElement item, PointD mousePosition)
        {
             // See if we're no longer over the item, we're no longer dragging, so we should finish off.
            if(D != null && zu.f.Y && !IsOverSelection( item, mousePosition ))
            {
                ClearSelection();
            }
        }

        private void UpdateHighlightedItem(PointD position)
        {
            GraphElement layoutItem=null;
            // find the element under the mouse
            if( !b.Q() )
            {
                layoutItem = X(position);
            }

            if( layoutItem != null )
            { 
                // An element the panel's R rejects is treated as no element.
                if( !zu.R(layoutItem) )
                    layoutItem=null;

            }

            // update highlited item
            SetHoverElement(layoutItem);

            // handle the tracker
            UpdateTracking(layoutItem, position);
        }

        private bool IsOverSelection(GraphElement layoutItem, PointD position)
        {
            bool bOver = false;
            // The pointer counts as over the selection when it is on the selected element itself
            // or anywhere inside e.
            if( layoutItem == D )
                bOver=true;
            else  if( e.Contains(position) )
                    bOver=true;

            return bOver;
        }

        public override void OnMouseUp(PointerArgs args)
        {
            base.OnMouseUp( args );
            // With no item and an empty point, HideIfLeft and UpdateHover handle the release as
            // the pointer being over nothing.
            UpdateTracking( null, PointD.Empty );
            SetHoverElement(null);
        }

        public override void OnMouseMove(PointerArgs args)
        {
            base.OnMouseMove(args);

            // Hover tracking is skipped entirely while m.u is true.
            if (m.u == false)
            {
                PointD mousePosition = new PointD(args.IO(), args.II());
                UpdateHighlightedItem(mousePosition);
            }
        }

        private void SetCandidate(GraphElement item, PointD position)
        {
            r = item;

            if( r != null )
            { 
                HoverTimer.fm();
                K = position;
            }
            else
            {
                HoverTimer.fA();
            }
        }

        private void SetHoverElement(GraphElement newHighlighted)
        {
            // Only a change triggers redraws, and both the old and the new element are redrawn.
            if( zt != newHighlighted )
            {
                GraphElement originalHighlightedRect = zt;
                zt = newHighlighted;

                if( originalHighlightedRect != null )
                    RedrawElement( originalHighlightedRect );

                if( newHighlighted != null )
                    RedrawElement( newHighlighted );
            }
        }

        private void SetSelectedElement(GraphElement newSelected)
        {
            if( D != newSelected )
            {
                GraphElement OrignalSelected = D;
                D = newSelected;

                if( newSelected != null ) 
                {

                    // Y is updated only for a non-null selection; clearing the selection leaves
                    // the previous Y in place.
                    Y = GetClickEnabledArea(newSelected);
                }

                if( OrignalSelected != null )
                    RedrawElement( OrignalSelected );

                if( newSelected != null )
                    RedrawElement( newSelected );

            }
        }

        private RectangleD GetClickEnabledArea(GraphElement item)
        {
            ElementGroup group = item as ElementGroup;
            ElementPart[] parts;
            RectangleD Area;

            if (group != null)
            {
                // Only ElementGroup items are used, and the first ElementBounds part wins.
                // Example: pt (50,20), mar (5,3), size 40x10 gives (55,23,40,10). Anything else
                // gives RectangleD.Empty.
                parts = m.b.OR(group);
                if (parts != null)
                {
                    foreach (ElementPart ch in  parts)
                    {
                        ElementBounds bounds = ch as ElementBounds;

                        if (bounds != null)
                        {

                            PointD pt = y().@is(bounds.k());
                            PointD mar = bounds.y();
                            SizeD p = bounds.fn();
                            Area = new RectangleD(pt.X + mar.X, pt.Y + mar.Y, p.Width, p.Height);

                            return Area;
                        }
                    }
                }
            }

            return RectangleD.Empty;
        }

        private void RedrawElement(GraphElement item)
        {
            m.YQ( item, y().jD() );
        }

        private void TopLayoutChanged(object sender, EventArgs args)
        {
            if( !V )
                ClearSelection();
        }

        private void BeforeTopLayoutChanged(object sender, System.ComponentModel.CancelEventArgs args)
        {
            PointD mousePosition = y().fb();

            GraphElement itemUnderMouse = X( mousePosition );
            
            // Cancelling keeps the layout from changing while the pointer is on the selected
            // element or inside e.
            if( IsOverSelection( itemUnderMouse, mousePosition) )
            {
                args.Cancel = true;
            }
        }

        private void GraphicsAppearanceChangedHandler(object sender, EventArgs args)
        {
            RefreshPanel();
        }

        private void MarginsChangedHandler(object sender, EventArgs args)
        {
            RefreshPanel();
        }

        private void PropertyChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
        }

        //
        // IDisposable Members
        //
        public void Dispose()
        {
            if( zu != null )
                zu.Dispose();
            // zu is nulled after disposal, so a second Dispose call finds nothing to dispose.
            zu = null;
        }
    }
}
