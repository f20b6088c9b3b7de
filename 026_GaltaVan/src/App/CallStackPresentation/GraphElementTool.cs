/*
 * Tracks which graph element the pointer rests on and, after a timer delay, makes it the selected
 * element, redraws it and passes its rectangle to the hover context. selectElement stores a
 * candidate in p_lastGraphElement and calls the timer's mW. On each tick, the candidate becomes
 * the selection when it differs from the current one and neither p_editor.r.j nor p_placer.x() is
 * true; the current position is then replayed to compute the element rectangle and the widened
 * selection bounds. Those bounds decide whether the pointer still counts as over the selection,
 * which both drops the selection on leaving and cancels r.W changes while over it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using GaltaVan.UI;
using GaltaVan.UI.Plots;

namespace App.CallStackPresentation
{
    internal partial class ElementHoverTool : InteractionTool, System.IDisposable
    {        
        /// <summary>
        /// The hover context is built from the same an given to the base and from h; ps is kept in
        /// p_placer, whose f result becomes the selected rectangle.
        /// </summary>
        internal ElementHoverTool(qg an, RD h, W.Bi ps)
            : base(an)
        {
            p_editor = new HoverContext(an, h);
            p_placer = ps;
        }

        #region Base member overrides        

        /// <summary>
        /// Hooks the context's r.X and r.W events, registers mRangeChanged and mGridChanged with
        /// the placer and listens to PropertyChanged on base.a.b; OnDetach removes each of these.
        /// </summary>
        public override void OnAttach(W.UQ can)
        {
            base.OnAttach(can);

            p_editor.r.X += this.mPropsChanged;
            p_editor.r.W += mPropsChanging;

            p_placer.DY(new System.EventHandler(this.mRangeChanged));
            p_placer.DB(mGridChanged);

            base.a.b.PropertyChanged += mPropChanged;
        }

        public override void OnDetach()
        {
            base.OnDetach();

            p_editor.r.X -= this.mPropsChanged;
            p_editor.r.W -= mPropsChanging;

            p_placer.Dc(new System.EventHandler(this.mRangeChanged));
            p_placer.DA(mGridChanged);

            base.a.b.PropertyChanged -= mPropChanged;
        }
        #endregion


        #region Properties
        public HoverContext HoverContext
        {
            get
            {
                return p_editor;
            }
        }
        public W.BL SelectedElement
        {
            get
            {
                return m_selectedElement;
            }
        }

        public W.BL HighlightedElement
        {
            get
            {
                return m_highlightElement;
            }
        }

        #endregion
        private void UpdatePosition(PointD po)
        {
            currentPosition = po;

            setSelectedElementRectangle(po);
        }

        /// <summary>
        /// Called on placer range and grid changes; it resends the selection, its rectangle and
        /// p_plocation only while p_editor.r.a is true.
        /// </summary>
        private void RefreshEditor()
        {
            if (p_editor.r.a)
            {
                p_editor.Q(m_selectedElement, m_selectedElementRect, p_plocation);
            }
        }

        private void ResetEditor()
        {
            if (p_editor.r.a)
            {
                // If nO raises r.X, mPropsChanged sees this flag and skips
                // HandleStartingInteraction, so a reset does not also drop the selection.
                m_surpressRecalc = true;
                p_editor.nO();
                m_surpressRecalc = false;
            }
        }



        #region position recalculations

        /// <summary>
        /// Does nothing without a selection or when can.JG returns null for currentPosition;
        /// otherwise it stores the placer rectangle, maps it with mA into the selection bounds,
        /// widens them around cp, and updates the context only when po lies in the label rectangle
        /// m_hsRect.
        /// </summary>
        private void setSelectedElementRectangle(PointD po)
        {

            if (m_selectedElement != null)
            {
                RectangleD elementRect = base.a.vt(m_selectedElement);

                W.UQ can = base.a.K;

                PointD ? cp = can.JG(currentPosition);
                if (cp != null)
                {
                    PointD p = can.mo(cp.Value);

                    m_selectedElementRect = p_placer.f(elementRect, p);
                    m_selectationBounds = base.oq().mA(m_selectedElementRect);

                    m_selectationBounds = protectedZoom(m_selectationBounds, cp.Value);

                    if (m_hsRect.Contains(po))
                    {
                        p_editor.Q(m_selectedElement, m_selectedElementRect, p_plocation);
                    }
                }
            }
        }

        /// <summary>
        /// Grows rd to include a box of twice the je size centred on p. Example: rd spans 10 to 20
        /// on X, p.X is 25 and the width is 4, so left stays 10 and right becomes 29.
        /// </summary>
        private RectangleD protectedZoom(RectangleD rd, PointD p)
        {
            SizeD ht = base.oq().je();

            double left = Math.Min(rd.Left, p.X - ht.Width);
            double right = Math.Max(rd.Right, p.X + ht.Width);
            double top = Math.Min(rd.Top, p.Y - ht.Height);
            double bottom = Math.Max(rd.Bottom, p.Y + ht.Height);

            return RectangleD.FromLTRB(left, top, right, bottom);
        }

        #endregion

        #region Editator and handlers managment

        /// <summary>
        /// Order: the context is reset first while the selection still exists, then the placer's v
        /// runs, and clearing the selection last redraws the old element.
        /// </summary>
        private void HandleStartingInteraction()
        {
            ResetEditor();

            p_placer.v();
            SetSelectedElement(null);
        }

        #endregion

        #region Timer and handler for it
        /// <summary>
        /// Created lazily on first access through base.oq().W with ji() and OnHoverTimerTick, then
        /// reused for every later mW and mn call.
        /// </summary>
        private W.UJ HoverTimer
        {
            get
            {
                if (m_hoverTimer == null)
                {
                    m_hoverTimer = base.oq().W(base.oq().ji(),
                        new System.EventHandler(this.OnHoverTimerTick));
                }
                return m_hoverTimer;
            }
        }

        private void OnHoverTimerTick(object sender, EventArgs e)
        {
            // mn runs before anything else, the same call highLightElement makes when the
            // candidate is cleared.
            m_hoverTimer.mn();
            if (base.oq() == null)
            {
                return;
            }

            if (m_selectedElement != p_lastGraphElement &&
                 !p_editor.r.j && !p_placer.x())
            {
                SetSelectedElement(p_lastGraphElement);

                // simulate a mouse move at the current mouse location.
                p_lastGraphElement = null;
                UpdatePosition(base.oq().nW());
            }
        }
        #endregion

        #region Base Overrides

        protected internal override void OnDeactivate()
        {
            highLightElement(null, PointD.Empty);

            HandleStartingInteraction();
        }

        /// <summary>
        /// The old selection is checked against gr and po before the new candidate replaces
        /// p_lastGraphElement, and the bounds are recomputed last.
        /// </summary>
        private void highLightOn(W.BL gr, PointD po)
        {
            checkLeaveSelection(gr, po);
            selectElement(gr, po);
            setSelectedElementRectangle(po);
        }

        private void checkLeaveSelection(W.BL gr, PointD po)
        {
            if (m_selectedElement != null && p_editor.r.a && !IsOverModel(gr, po))
            {
                HandleStartingInteraction();
            }
        }

        /// <summary>
        /// highLightElement is called again only for a different element or when po leaves a box of
        /// the je size centred on the last tooltip location. Example: tooltip at (100,100) and size
        /// 10 by 10 give a box from 95 to 105 on each axis.
        /// </summary>
        private void selectElement(W.BL gr, PointD po)
        {
            SizeD ht = base.oq().je();
            RectangleD hsRect = new RectangleD(
               p_tooltipLocation.X - ht.Width / 2,
               p_tooltipLocation.Y - ht.Height / 2,
               ht.Width, ht.Height);
            if (gr != p_lastGraphElement || !hsRect.Contains(po))
            {
                highLightElement(gr, po);
            }
        }

        /// <summary>
        /// True when gr is the selection itself or po lies inside the widened bounds; a null gr
        /// also matches when nothing is selected.
        /// </summary>
        private bool IsOverModel(W.BL gr, PointD po)
        {
            if (gr == m_selectedElement)
            {
                return true;
            }

            if (m_selectationBounds.Contains(po))
            {
                return true;
            }

            return false;
        }


        public override void OnMouseUp(W.Ud e)
        {
            base.OnMouseUp(e);

            // Passing null may drop an active selection and clears the candidate; the highlighted
            // element is cleared separately after it.
            highLightOn(null, PointD.Empty);
            SetHighlightedElement(null);
        }

        private void highLightElement(W.BL gr, PointD po)
        {
            p_lastGraphElement = gr;
            if (p_lastGraphElement != null)
            {
                HoverTimer.mW();
                p_tooltipLocation = po;
            }
            else
                HoverTimer.mn();
        }

        /// <summary>
        /// No effect for the same element; otherwise the old and the new element are each redrawn
        /// if not null.
        /// </summary>
        private void SetHighlightedElement(W.BL gr)
        {
            if (m_highlightElement != gr)
            {
                W.BL old = m_highlightElement;
                m_highlightElement = gr;

                if (old != null)
                {
                    RedrawElement(old);
                }

                if (gr != null)
                {
                    RedrawElement(gr);
                }
            }
        }

        private void SetSelectedElement(W.BL gr)
        {
            if (m_selectedElement != gr)
            {
                W.BL old = m_selectedElement;
                m_selectedElement = gr;

                // m_hsRect is only refreshed for a non-null element, so after clearing it keeps
                // the previous label rectangle.
                if (gr != null)
                {
                    m_hsRect = GetLabelRectangle(gr);
                }

                if (old != null)
                {
                    RedrawElement(old);
                }

                if (gr != null)
                {
                    RedrawElement(gr);
                }
            }
        }

        /// <summary>
        /// Uses the first run from base.a.y.GC that is a W.Us: its FP offset is added to its FF
        /// point mapped by Jn. Non-W.RU elements, null runs or no matching run give
        /// RectangleD.Empty.
        /// </summary>
        private RectangleD GetLabelRectangle(W.BL gr)
        {
            W.RU p = gr as W.RU;
            if (p != null)
            {
                W.UU[] runs = base.a.y.GC(p);
                if (runs != null)
                {
                    foreach (W.UU run in runs)
                    {
                        W.Us runView = run as W.Us;
                        if (runView != null)
                        {
                            PointD runLT = base.oq().Jn(runView.FF());

                            PointD labelPos = runView.FP();
                            SizeD labelSize = runView.nQ();

                            return new RectangleD(runLT.X + labelPos.X, runLT.Y + labelPos.Y,
                                labelSize.Width, labelSize.Height);
                        }
                    }
                }
            }

            return RectangleD.Empty;
        }

        private void RedrawElement(W.BL element)
        {
            base.a.nD(element, base.oq().jx());
        }


        #endregion

        #region Event Handlers
        private void mRangeChanged(object sender, EventArgs e)
        {
            RefreshEditor();
        }

        private void mPropsChanging(object sender, CancelEventArgs e)
        {
            // cancel changes if we are over the selected element
            PointD loc = base.oq().nW();
            // The element is looked up at the current pointer position from nW, not the last
            // candidate.
            W.BL gra = wm(loc);
            if (IsOverModel(gra, loc))
            {
                e.Cancel = true;
            }
        }

        private void mPropsChanged(object sender, EventArgs e)
        {
            // Any r.X notification not raised during ResetEditor drops the selection.
            if (!m_surpressRecalc)
            {
                HandleStartingInteraction();
            }
        }

        private void mGridChanged(object sender, EventArgs e)
        {
            RefreshEditor();
        }

        private void mPropChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        #endregion


        #region IDisposable Members

        /// <summary>
        /// A second call finds p_editor null and does nothing more.
        /// </summary>
        public void Dispose()
        {
            if (p_editor != null)
            {
                p_editor.Dispose();
            }

            p_editor = null;
        }

        #endregion
    }


    /// <summary>
    /// Adds only a typed view: Items casts base.a through object, so an incompatible base.a throws
    /// InvalidCastException when Items is read, not at construction.
    /// </summary>
    internal sealed class TypedHoverTool<SeriesType> : ElementHoverTool
        where SeriesType : IEquatable<SeriesType>
    {
        internal TypedHoverTool(qg an, RD h, W.Bi ps)
            : base(an, h, ps)
        {
        }

        public ElementCollection<SeriesType> Items
        {
            get
            {
                return (ElementCollection<SeriesType>) (object)base.a;
            }
        }
       
    }
}
