/*
 * Tracks which graph element is under the pointer and, after a hover delay, turns it into the
 * active hover. For the active hover it shows a panel button beside the element and opens element
 * panels through GraphElementPanelPresenter. MouseMove feeds UpdateMouseElement, which hit-tests
 * and keeps only elements that have panels. It then sets the immediate over-element, which moves
 * the highlight, and calls UpdateHover. UpdateHover schedules or cancels a delayed hide, restarts
 * the hover timer when the candidate changes, and repositions the button. When the hover timer
 * fires, the pending element is promoted; when the hide timer fires, everything is torn down
 * unless the pointer is inside the panel. Start must run before any mouse event, because Canvas
 * and the button view come from it; Stop undoes Start's subscriptions and Dispose releases the
 * panel presenter.
 */
using System;
using System.ComponentModel;
using GaltaVan.Mvvm;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    class GraphElementInteractor : GraphInteractor, IDisposable
    {
        /// <summary>
        /// Element directly under the pointer right now, limited to elements that have panels. It
        /// changes on every move and drives highlighting and MouseDown handling.
        /// </summary>
        private VisualGraphElement m_mouseOverElement;
        /// <summary>
        /// Element that stayed under the pointer until the hover timer fired; the panel button and
        /// panels belong to it. Null while no hover is active.
        /// </summary>
        private VisualGraphElement m_mouseHoverElement;
        /// <summary>
        /// Canvas point where the hover was shown; the button is positioned from this point, not
        /// from later mouse positions.
        /// </summary>
        private PointD m_hoverLocation;
        /// <summary>
        /// Image bounds of the hovered node in canvas coordinates, or Empty; when the pointer is
        /// inside it, panels open without clicking the button.
        /// </summary>
        private RectangleD m_hotHoverArea;
        /// <summary>
        /// Point where the pending candidate's timer was last started; small moves around it do not
        /// start it again.
        /// </summary>
        private PointD m_pendingHoverLocation;
        private VisualGraphElement m_pendingHoverElement;
        private ICanvasTimer m_hoverTimer;
        private readonly GraphElementPanelLocation m_panelLocation;
        private GraphElementPanelPresenter m_panelPresenter;
        /// <summary>
        /// Created lazily by HideTimer; fires HideDelay after HideWithDelay.
        /// </summary>
        private ICanvasTimer hideTimer;
        /// <summary>
        /// Grace period that lets the pointer cross from the element to the panel button or panel
        /// without the hover closing.
        /// </summary>
        internal static readonly TimeSpan HideDelay = TimeSpan.FromMilliseconds(100);
        /// <summary>
        /// Canvas container, if it implements the button interface; set in Start and null after
        /// Stop.
        /// </summary>
        private IGraphElementPanelButtonView panelButtonView;
        /// <summary>
        /// Button bounds in container coordinates as returned by ShowPanelButton; passed to the
        /// panel presenter to anchor the panels.
        /// </summary>
        private RectangleD m_panelButtonContainerBounds;
        /// <summary>
        /// Button bounds in canvas coordinates, widened around the hover point; a pointer inside
        /// still counts as within the active hover.
        /// </summary>
        private RectangleD m_panelButtonHoverArea;
        /// <summary>
        /// Guards the hide timer so it is started once per leave and stopped only while running.
        /// </summary>
        private bool hasPendingHide;

        internal GraphElementInteractor(GraphPresenterBase presenter, GraphElementPanelViewModel panelView)
            : base(presenter)
        {
            // Closing is handled so a panel close can be cancelled while the pointer is still
            // within the hover; Dispose removes this handler.
            m_panelPresenter = new GraphElementPanelPresenter(presenter, panelView);
            m_panelPresenter.Closing += this.panelView_MouseLeave;
        }

        public override void Start(AnimatedCanvas canvas)
        {
            base.Start(canvas);

            // Button events are optional: without this interface no button is shown and the
            // UpdateHoverLocation path is skipped.
            this.panelButtonView = canvas.Container as IGraphElementPanelButtonView;
            if (this.panelButtonView != null)
            {
                this.panelButtonView.PanelButtonClick += this.panelButtonView_PanelButtonClick;
                this.panelButtonView.PanelButtonHover += this.panelButtonView_PanelButtonHover;
            }

            this.m_panelPresenter.ViewModel.PropertyChanged += this.ViewModel_PropertyChanged;
            this.Presenter.Settings.PropertyChanged += this.Settings_PropertyChanged;
        }

        /// <summary>
        /// True only during HideGraphElementPanels' own Hide call, so the resulting IsVisible
        /// change is not treated as an outside close.
        /// </summary>
        private bool m_hidingPanel;
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // If the panel becomes invisible by any other path, the whole hover is cleared so the
            // button and highlight disappear with it.
            if (e.PropertyName == nameof(m_panelPresenter.ViewModel.IsVisible))
            {
                if (!this.m_panelPresenter.ViewModel.IsVisible &&
                    !this.m_hidingPanel)
                {
                    this.HideHover();
                }
            } 
        }

        public override void MouseDown(CanvasMouseButtonEventArgs e)
        {
            // Marks the press handled whenever the pointer is over an element with panels.
            if (this.m_mouseOverElement != null)
            {
                e.Handled = true;
            }
        }

        public override void Stop()
        {
            base.Stop();

            this.m_panelPresenter.ViewModel.PropertyChanged -= this.ViewModel_PropertyChanged;

            if (panelButtonView != null)
            {
                this.panelButtonView.PanelButtonClick -= this.panelButtonView_PanelButtonClick;
                this.panelButtonView.PanelButtonHover -= this.panelButtonView_PanelButtonHover;
                this.panelButtonView = null;
            }

            this.Presenter.Settings.PropertyChanged -= this.Settings_PropertyChanged;
        }

        public GraphElementPanelPresenter PanelPresenter
        {
            get { return this.m_panelPresenter; }
        }

        public VisualGraphElement MouseOverElement
        {
            get { return this.m_mouseOverElement; }
        }

        public VisualGraphElement MouseHoverElement
        {
            get { return this.m_mouseHoverElement; }
        }

        private void ShowHover(PointD mousePt)
        {
            
            m_hoverLocation = mousePt;
            UpdateHoverLocation(mousePt);
        }

        private void ShowGraphElementPanels()
        {
            // Skipped when already visible, so repeated clicks or hovers on the button do not
            // reopen the panels.
            if (!this.m_panelPresenter.ViewModel.IsVisible)
            {
                this.m_panelPresenter.Show(this.m_mouseHoverElement, this.m_panelButtonContainerBounds, this.m_panelLocation);
            }
        }

        private void HideGraphElementPanels()
        {
            if (this.m_panelPresenter.ViewModel.IsVisible)
            {
                this.m_hidingPanel = true;
                this.m_panelPresenter.Hide();
                m_hidingPanel = false;
            }
        }

        private void UpdateHoverLocation(PointD mousePt)
        {
            
            // Converts the stored hover point to magnified canvas and then container coordinates,
            // and asks the view to place the button near the element. If the magnified point is
            // null, nothing is updated.
            if (m_mouseHoverElement != null &&
                this.panelButtonView != null)
            {
                RectangleD elementContainerArea = Presenter.GetElementContainerBounds(m_mouseHoverElement);
                AnimatedCanvas canvas = this.Presenter.Canvas;
                PointD? magPt = canvas.ToMagnifiedCanvas(m_hoverLocation);
                if (magPt.HasValue)
                {
                    PointD containerPt = canvas.ToContainer(magPt.Value);
                    m_panelButtonContainerBounds = panelButtonView.ShowPanelButton(elementContainerArea, containerPt);
                    m_panelButtonHoverArea = Canvas.ToCanvas(m_panelButtonContainerBounds);
                    m_panelButtonHoverArea = IncludeInHoverArea(m_panelButtonHoverArea, magPt.Value);

                    // Pointer on the node's image opens the panels directly.
                    if (m_hotHoverArea.Contains(mousePt))
                    {
                        m_panelPresenter.Show(m_mouseHoverElement, m_panelButtonContainerBounds, m_panelLocation);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the union of the rectangle and a box extending HoverSize on every side of the
        /// point. With area (10,10)-(30,20), point (50,15) and HoverSize 4x4, the result is left
        /// 10, top 10, right 54, bottom 20.
        /// </summary>
        RectangleD IncludeInHoverArea(RectangleD hoverContainerArea, PointD mouseContainerPt)
        {
            SizeD hoverSize = Canvas.HoverSize;
            double left = Math.Min(hoverContainerArea.Left, mouseContainerPt.X - hoverSize.Width);
            double right = Math.Max(hoverContainerArea.Right, mouseContainerPt.X + hoverSize.Width);
            double top = Math.Min(hoverContainerArea.Top, mouseContainerPt.Y - hoverSize.Height);
            double bottom = Math.Max(hoverContainerArea.Bottom, mouseContainerPt.Y + hoverSize.Height);
            return RectangleD.FromLTRB(left, top, right, bottom);
        }

        private void StopHide()
        {
            if (this.hasPendingHide)
            {
                this.hasPendingHide = false;
                this.HideTimer.Stop();
            }
        }

        private void HideWithDelay()
        {
            // Calls while a hide is pending do not restart the timer, so the delay counts from the
            // first leave.
            if (!this.hasPendingHide)
            {
                this.hasPendingHide = true;
                this.HideTimer.Start();
            }
        }

        /// <summary>
        /// Immediate teardown: cancel any pending hide, close the panels, hide the button, then
        /// clear the hover element, which re-renders the old one.
        /// </summary>
        private void HideHover()
        {
            this.hasPendingHide = false;
            this.HideTimer.Stop();
            this.HideGraphElementPanels();
            if (this.panelButtonView != null)
            {
                this.panelButtonView.HidePanelButton();
            }

            this.SetMouseHoverElement(null);
        }

        private ICanvasTimer HoverTimer
        {
            get
            {
                if (this.m_hoverTimer == null)
                {
                    // Reads Canvas, so this getter must not be used before Start; fires MouseHover
                    // after Canvas.HoverTime.
                    this.m_hoverTimer = Canvas.CreateTimer(Canvas.HoverTime, this.MouseHover);
                }

                return this.m_hoverTimer;
            }
        }

        private ICanvasTimer HideTimer
        {
            get
            {
                if (this.hideTimer == null)
                {
                    this.hideTimer = Canvas.CreateTimer(HideDelay, (s, e) =>
                    {
                        // The pointer reaching the panel during the delay cancels the hide and
                        // keeps the hover.
                        if (!this.m_panelPresenter.ViewModel.MouseEntered)
                        {
                            this.HideHover();
                        }
                        else
                        {
                            this.StopHide();
                        }
                    });
                }

                return this.hideTimer;
            }
        }

        private void MouseHover(object source, EventArgs e)
        {
            // Stopped first so the callback runs once per candidate.
            this.m_hoverTimer.Stop();

            if (Canvas == null)
            {
                return;
            }

            // The candidate is promoted only when it differs from the current hover and the
            // pointer is in neither the panel nor the button, so moving onto them does not switch
            // the hover.
            if (this.m_mouseHoverElement != this.m_pendingHoverElement &&
                !this.m_panelPresenter.ViewModel.MouseEntered &&
                !this.panelButtonView.IsMouseOverPanelButton)
            {
                this.SetMouseHoverElement(this.m_pendingHoverElement);
                this.m_pendingHoverElement = null;
                ShowHover(this.Canvas.CanvasMousePosition);
            }
        }

        protected internal override void BeginModifyGraph()
        {
            // Cancels the pending candidate and clears the hover before the graph changes, since
            // the stored elements and areas may no longer match it.
            this.SetPendingHover(null, PointD.Empty);
            this.HideHover();
        }

        private void UpdateHover(
            VisualGraphElement element,
            PointD mousePt)
        {
            // Active hover is checked first to decide on hiding, then the candidate, then the
            // button position.
            UpdateActiveHover(element, mousePt);
            UpdatePendingHover(element, mousePt);

            UpdateHoverLocation(mousePt);
        }

        private void UpdatePendingHover(
            VisualGraphElement element,
            PointD mousePt)
        {
            SizeD hoverSize = Canvas.HoverSize;

            // Box of HoverSize centred on where the candidate's timer was last started. With
            // HoverSize 4x4 and a start at (100,100), the box spans (98,98)-(102,102): a move to
            // (101,101) keeps the timer, while (103,100) starts it again from that point.
            RectangleD pendingHotHoverArea = new RectangleD(
                    m_pendingHoverLocation.X - hoverSize.Width / 2,
                    m_pendingHoverLocation.Y - hoverSize.Height / 2,
                    hoverSize.Width,
                    hoverSize.Height);

            if (!ReferenceEquals(element, m_pendingHoverElement) ||
                !pendingHotHoverArea.Contains(mousePt))
            {
                SetPendingHover(element, mousePt);
            }
        }

        private void UpdateActiveHover(
                VisualGraphElement mouseOverElement,
                PointD mousePt)
        {
            if (m_mouseHoverElement != null)
            {
                // Hover survives while the panel has the pointer or IsWithinActiveHover holds;
                // otherwise a delayed hide is scheduled.
                if (!this.m_panelPresenter.ViewModel.MouseEntered &&
                    !IsWithinActiveHover(mouseOverElement, mousePt))
                {
                    this.HideWithDelay();
                }
                else
                {
                    this.StopHide();
                }
            }
        }

        private void UpdateMouseElement(PointD mousePt)
        {
            VisualGraphElement graphElement = null;
            // A pointer over the panel button counts as over no element.
            if (!this.panelButtonView.IsMouseOverPanelButton)
            {
                graphElement = FindGraphElement(mousePt);
            }

            // Elements without panels become null, so they get neither highlight nor hover.
            if (graphElement != null && !this.m_panelPresenter.HasElementPanels(graphElement))
            {
                graphElement = null;
            }

            this.SetMouseOverElement(graphElement);
            UpdateHover(graphElement, mousePt);
        }

        private bool IsWithinActiveHover(VisualGraphElement element, PointD mousePt)
        {
            // Uses reference equality, so a null element matches a null hover.
            if (ReferenceEquals(element, m_mouseHoverElement))
            {
                return true;
            }

            if (this.m_panelButtonHoverArea.Contains(mousePt))
            {
                return true;
            }

            return false;
        }

        public override void MouseLeave(CanvasMouseEventArgs e)
        {
            base.MouseLeave(e);
            // An Empty point cancels the candidate and sends an active hover to a delayed hide,
            // unless the panel holds the pointer or the button area contains that point.
            UpdateHover(null, PointD.Empty);
            SetMouseOverElement(null);
        }

        public override void MouseMove(CanvasMouseEventArgs e)
        {
            base.MouseMove(e);
            // Moves during graph modification are ignored, matching the teardown in
            // BeginModifyGraph.
            if (!this.Presenter.IsModifying)
            {
                PointD mousePt = new PointD(e.X, e.Y);
                UpdateMouseElement(mousePt);
            }

        }

        private void SetPendingHover(VisualGraphElement element, PointD mousePt)
        {
            m_pendingHoverElement = element;

            if (m_pendingHoverElement != null)
            {
                // Start is called again for each new candidate; the location is stored only for a
                // non-null one.
                this.HoverTimer.Start();
                m_pendingHoverLocation = mousePt;
            }
            else
            {
                this.HoverTimer.Stop();
            }
        }

        private void SetMouseOverElement(VisualGraphElement element)
        {
            // No-op for the same reference; otherwise both old and new elements are re-rendered so
            // the highlight moves.
            if (!ReferenceEquals(this.m_mouseOverElement, element))
            {
                VisualGraphElement oldHoverElement = this.m_mouseOverElement;
                this.m_mouseOverElement = element;
                if (oldHoverElement != null)
                {
                    this.UpdateElementAppearance(oldHoverElement);
                }

                if (element != null)
                {
                    this.UpdateElementAppearance(element);
                }
            }
        }

        private void SetMouseHoverElement(VisualGraphElement element)
        {
            if (!ReferenceEquals(this.m_mouseHoverElement, element))
            {
                this.StopHide();

                VisualGraphElement oldHoverElement = this.m_mouseHoverElement;
                this.m_mouseHoverElement = element;

                if (element != null)
                {
                    // Recomputed only for a non-null element; after clearing, the old area stays
                    // but is unused, since UpdateHoverLocation requires a hover element.
                    m_hotHoverArea = GetHotHoverArea(element);
                }

                if (oldHoverElement != null)
                {
                    this.UpdateElementAppearance(oldHoverElement);
                }

                if (element != null)
                {
                    this.UpdateElementAppearance(element);
                }
            }
        }

        RectangleD GetHotHoverArea(VisualGraphElement element)
        {
            // Uses the first ImageElement of the node. With reference point (50,40), offset
            // (-8,-8) and size 16x16, the result is (42,32,16,16). Edges, nodes without elements
            // and nodes without an image give Empty.
            VisualNode node = element as VisualNode;
            if (node != null)
            {
                CanvasElement[] canvasElements = this.Presenter.Renderer.InternalGetCanvasElements(node);
                if (canvasElements != null)
                {
                    foreach (CanvasElement e in canvasElements)
                    {
                        ImageElement imgElement = e as ImageElement;
                        if (imgElement != null)
                        {

                            PointD refPoint = Canvas.GetPoint(imgElement.ReferencePointId);
                            PointD imageOffset = imgElement.ImageOffset;
                            SizeD size = imgElement.Size;
                            return new RectangleD(refPoint.X + imageOffset.X, refPoint.Y + imageOffset.Y, size.Width, size.Height);
                        }
                    }
                }
            }

            return RectangleD.Empty;    
        }

        private void UpdateElementAppearance(VisualGraphElement element)
        {
            Presenter.UpdateElementAppearance(element, Canvas.MouseEnterAnimationDuration);
        }

        private void panelView_MouseLeave(object sender, CancelEventArgs e)
        {
            // Cancels the panel close if the current pointer position is over the hover element or
            // inside the button hover area.
            var point = Canvas.CanvasMousePosition;
            VisualGraphElement element = this.FindGraphElement(point);
            if (IsWithinActiveHover(element, point))
            {
                e.Cancel = true;
            }
        }

        private void panelButtonView_PanelButtonClick(object sender, EventArgs e)
        {
            this.ShowGraphElementPanels();
        }

        private void panelButtonView_PanelButtonHover(object sender, EventArgs e)
        {
            this.ShowGraphElementPanels();
        }

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        #region IDisposable Members

        /// <summary>
        /// Removes the Closing handler and disposes the presenter; PanelPresenter returns null
        /// afterwards. Does not call Stop.
        /// </summary>
        public void Dispose()
        {
            var panelPresenter = this.m_panelPresenter;
            if (panelPresenter != null)
            {
                panelPresenter.Closing -= this.panelView_MouseLeave;
                panelPresenter.Dispose();
            }

            this.m_panelPresenter = null;
        }
        #endregion
    }
}
