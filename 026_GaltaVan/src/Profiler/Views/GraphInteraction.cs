/*
 * Tracks which graph element is under the pointer (hover) and which one is held as the selected
 * (grabbed) element, and asks for both to be restyled when either changes. Pointer moves go from
 * OnPointerMove through HandleCanvasMouseMove. That path updates the hover at once, releases the
 * grab when the pointer leaves it, and records a candidate element. The candidate becomes the
 * grabbed element only later, in the grab timer's tick. The three element fields are the shared
 * state, and every change to them goes through the Set* methods so that the old and new elements
 * are both redrawn. TypedGraphInteraction adds button handling and the light-blue highlight for
 * the hovered and selected elements.
 */
using System;
using System.Drawing;
using GaltaVan.UI;

namespace Profiler.Views {
	internal partial class GraphInteraction : GraphComponent, IDisposable {
		private GraphController m_panelManager;
		private K.MouseTracker m_mouseTracker;
		/// <summary>
		/// Grabbed (selected) element; exposed as SelectedElement and released by
		/// ReleaseGrabbedObjects.
		/// </summary>
		private K.GraphEdge2 m_grabbedNode;
		/// <summary>
		/// Element currently under the pointer; exposed as HoveredElement and highlighted like the
		/// grabbed one.
		/// </summary>
		private K.GraphEdge2 m_toolTipNode;
		/// <summary>
		/// Candidate that the grab timer's tick promotes to m_grabbedNode.
		/// </summary>
		private K.GraphEdge2 m_tempGrabbedNode;
		private PointD m_positionBeforeMove;
		/// <summary>
		/// Position where the current candidate was set; centre of the tolerance box in
		/// HandleTempGrabbedNodeMouseMove.
		/// </summary>
		private PointD m_newPosition;
		private RectangleD m_effectiveGrabbedRectangle;
		/// <summary>
		/// True only while eW runs, so canvas_CanvasDragStart does not release the grab during that
		/// call.
		/// </summary>
		private bool m_updatingGrabbedObjectSize;
		private K.UpdateTimer m_grabTimer;

		internal GraphInteraction(GraphPresenterBase presenter, GraphHost host, K.MouseTracker mouseTracker) : base(presenter) {
			m_panelManager = new GraphController(presenter, host);
			m_mouseTracker = mouseTracker;
		}

		public GraphController Controller {
			get { return m_panelManager; }
		}

		public K.GraphEdge2 HoveredElement {
			get { return m_toolTipNode; }
		}

		public K.GraphEdge2 SelectedElement {
			get { return m_grabbedNode; }
		}

		private void MouseMovedGrabbedNode(PointD positionBeforeMove) {
			m_positionBeforeMove = positionBeforeMove;
			UU(positionBeforeMove);
		}

		private void UpdateGrabbedObject() {
			if (m_panelManager.h.O) {
				m_panelManager.F(m_grabbedNode, a, S);
			}
		}

		private void UpdateGrabbedObjectSize() {
			// The flag is raised around eW so that a drag-start event raised in between does not
			// call ReleaseGrabbedObjects again.
			if (m_panelManager.h.O) {
				m_updatingGrabbedObjectSize = true;
				m_panelManager.eW();
				m_updatingGrabbedObjectSize = false;
			}
		}

		/// <summary>
		/// Grows the box to include a margin of il() around the point, e.g. box (0,0)-(10,10),
		/// point (12,5), margin (2,2) gives left 0, top 0, right 14, bottom 10.
		/// </summary>
		private RectangleD InflateBoundingBox(RectangleD graphBoundingBox, PointD position) {
			SizeD sizeD = base.F().il();
			double left = Math.Min(graphBoundingBox.Left, position.X - sizeD.Width);
			double right = Math.Max(graphBoundingBox.Right, position.X + sizeD.Width);
			double top = Math.Min(graphBoundingBox.Top, position.Y - sizeD.Height);
			double bottom = Math.Max(graphBoundingBox.Bottom, position.Y + sizeD.Height);

			return RectangleD.FromLTRB(left, top, right, bottom);
		}

		/// <summary>
		/// The size update runs first, while m_grabbedNode is still set; clearing the node last
		/// restyles the previously grabbed element.
		/// </summary>
		private void ReleaseGrabbedObjects() {
			UpdateGrabbedObjectSize();
			m_mouseTracker.E();
			SetGrabbedNode(null);
		}

		/// <summary>
		/// Created on first use and then reused, so every start and stop acts on the same timer.
		/// </summary>
		private K.UpdateTimer GrabTimer {
			get {
				if (m_grabTimer == null) {
					m_grabTimer = base.F().N(base.F().iD(), new EventHandler(grabTimer_Tick));
				}
				return m_grabTimer;
			}
		}

		private void grabTimer_Tick(object sender, EventArgs e) {
			// The timer is stopped first, so one arming gives at most one promotion.
			m_grabTimer.bD();

			if (base.F() == null) {
				return;
			}

			// Promotion happens only when the candidate differs from the current grab and neither
			// the controller's h.m nor the tracker's j() is set; the candidate is then consumed.
			if (m_grabbedNode != m_tempGrabbedNode && !m_panelManager.h.m && !m_mouseTracker.j()) {
				SetGrabbedNode(m_tempGrabbedNode);
				m_tempGrabbedNode = null;
				MouseMovedGrabbedNode(base.F().bN());
			}
		}

		/// <summary>
		/// Called by the presenter when an update begins; it drops the candidate (stopping the
		/// timer) and releases any grab.
		/// </summary>
		protected internal override void Activate() {
			SetTempGrabbedNode(null, PointD.Empty);
			ReleaseGrabbedObjects();
		}

		/// <summary>
		/// The release check runs before the candidate update, so it still compares against the old
		/// grabbed element.
		/// </summary>
		private void SetGrabbedMouseMove(K.GraphEdge2 node, PointD position) {
			HandleGrabbedNodeMouseMove(node, position);
			HandleTempGrabbedNodeMouseMove(node, position);
			UU(position);
		}

		/// <summary>
		/// The candidate is replaced, which rearms the timer, when the element changes or the
		/// pointer leaves an il()-sized box centred on where it was set. With centre (100,50) and
		/// size (4,4), a move to (101,51) keeps it and a move to (103,50) resets it.
		/// </summary>
		private void HandleTempGrabbedNodeMouseMove(K.GraphEdge2 node, PointD position) {
			SizeD size = base.F().il();
			RectangleD tolerance = new RectangleD(m_newPosition.X - size.Width / 2d, m_newPosition.Y - size.Height / 2d, size.Width, size.Height);
			if (node != m_tempGrabbedNode || !tolerance.Contains(position)) {
				SetTempGrabbedNode(node, position);
			}
		}

		private void HandleGrabbedNodeMouseMove(K.GraphEdge2 node, PointD position) {
			if (m_grabbedNode != null && m_panelManager.h.O && !IsCloseToGrabbedNode(node, position)) {
				ReleaseGrabbedObjects();
			}
		}

		/// <summary>
		/// No hit test is made while the tracker's j() is set, and elements that the controller's
		/// Bh rejects count as no element.
		/// </summary>
		private void HandleCanvasMouseMove(PointD position) {
			K.GraphEdge2 node = null;
			if (!m_mouseTracker.j()) {
				node = Xl(position);
			}
			if (node != null && !m_panelManager.Bh(node)) {
				node = null;
			}
			SetToolTipNode(node);
			SetGrabbedMouseMove(node, position);
		}

		/// <summary>
		/// Near means pointing at the grabbed element itself or anywhere inside
		/// m_effectiveGrabbedRectangle.
		/// </summary>
		private bool IsCloseToGrabbedNode(K.GraphEdge2 node, PointD position) {
			if (node == m_grabbedNode) {
				return true;
			}
			if (m_effectiveGrabbedRectangle.Contains(position)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Leaving the canvas is handled as a move over no element, which clears the candidate and
		/// stops the timer; the hover is then dropped.
		/// </summary>
		public override void OnPointerExit(K.GraphPointerEvent e) {
			base.OnPointerExit(e);
			SetGrabbedMouseMove(null, PointD.Empty);
			SetToolTipNode(null);
		}

		public override void OnPointerMove(K.GraphPointerEvent e) {
			base.OnPointerMove(e);
			// Moves are ignored while s reports IsSuspended.
			if (!s.IsSuspended) {
				PointD position = new PointD(e.F(), e.NY());
				HandleCanvasMouseMove(position);
			}
		}

		private void SetTempGrabbedNode(K.GraphEdge2 node, PointD position) {
			m_tempGrabbedNode = node;
			// A non-null candidate calls bL on the timer and records its position; null calls bD.
			if (m_tempGrabbedNode != null) {
				GrabTimer.bL();
				m_newPosition = position;
			} else {
				GrabTimer.bD();
			}
		}

		/// <summary>
		/// Both the old and the new element are redrawn so the highlight moves from one to the
		/// other.
		/// </summary>
		private void SetToolTipNode(K.GraphEdge2 node) {
			if (m_toolTipNode != node) {
				K.GraphEdge2 prevToolTipNode = m_toolTipNode;
				m_toolTipNode = node;

				if (prevToolTipNode != null) {
					UpdateSizeAndDrawing(prevToolTipNode);
				}
				if (node != null) {
					UpdateSizeAndDrawing(node);
				}
			}
		}

		private void SetGrabbedNode(K.GraphEdge2 node) {
			if (m_grabbedNode != node) {
				K.GraphEdge2 prevGrabbedNode = m_grabbedNode;
				m_grabbedNode = node;
				if (node != null) {
					h = Ul(node);
				}
				if (prevGrabbedNode != null) {
					UpdateSizeAndDrawing(prevGrabbedNode);
				}
				if (node != null) {
					UpdateSizeAndDrawing(node);
				}
			}
		}

		private void UpdateSizeAndDrawing(K.GraphEdge2 node) {
			s.rC(node, base.F().iC());
		}

		private void canvas_CanvasDragStart(object sender, EventArgs e) {
			if (!m_updatingGrabbedObjectSize) {
				ReleaseGrabbedObjects();
			}
		}

		/// <summary>
		/// The menu is suppressed when the pointer is on or near the grabbed element.
		/// </summary>
		private void contextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e) {
			PointD p = base.F().bN();
			K.GraphEdge2 node = null;
			node = Xl(p);
			if (m_grabbedNode != null && IsCloseToGrabbedNode(node, p)) {
				e.Cancel = true;
			}
		}

		private void Canvas_ModifiersChanged(object sender, EventArgs e) {
			UpdateGrabbedObject();
		}

		private void canvas_KeyUp(object sender, EventArgs e) {
			UpdateGrabbedObject();
		}

		private void m_grabbedNodeSize_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
		}

		#region IDisposable Members

		public void Dispose() {
			if (m_panelManager != null) {
				m_panelManager.Dispose();
			}
			// Nulling the field makes a second Dispose call do nothing.
			m_panelManager = null;
		}

		#endregion
	}

	internal sealed class TypedGraphInteraction<T> : GraphInteraction where T : IEquatable<T> {
		internal TypedGraphInteraction(GraphPresenterBase presenter, GraphHost host, K.MouseTracker mouseTracker) : base(presenter, host, mouseTracker) { }

		/// <summary>
		/// Hides the base property and returns s cast through object; the cast throws
		/// InvalidCastException if s is not a GraphBase&lt;T&gt;.
		/// </summary>
		public new GraphBase<T> SelectedElement {
			get { return (GraphBase<T>)(object)s; }
		}

		public override void OnInputEvent(K.GraphInputEvent e) {
			base.OnInputEvent(e);
			// When PP() is 2 on mouse-down over an element, that element goes to Controller.Br and
			// the event is marked with gJ(true).
			if (e.Pe() == K.InputEventType.MouseDown && e.PP() == 2) {
				K.GraphEdge2 element = Xl(new PointD(((K.GraphPointerEvent)e).F(), ((K.GraphPointerEvent)e).NY()));
				if (element != null) {
					Controller.Br(element);
					((K.GraphPointerEvent)e).gJ(true);
				}
			}
			// When PP() is 1 on mouse-up over an element, the element is laid out at the point
			// converted by bV.
			if (e.Pe() == K.InputEventType.MouseUp && e.PP() == 1) {
				K.GraphEdge2 element = Xl(new PointD(((K.GraphPointerEvent)e).F(), ((K.GraphPointerEvent)e).NY()));
				if (element != null) {
					LayoutGraphElement(element, new PointD(((K.GraphPointerEvent)e).F(), ((K.GraphPointerEvent)e).NY()));
					((K.GraphPointerEvent)e).gJ(true);
				}
			}
		}

		private void LayoutGraphElement(K.GraphEdge2 element, PointD point) {
			PointD elementPoint = base.F().bV(point);
			Controller.DW(element, elementPoint);
		}

		protected internal override K.ElementStyle ApplyHighlightStyle(K.GraphNode2 node, K.ElementStyle style) {
			// Elements are compared by reference; only the selected and hovered elements get the
			// extra pen.
			if ((object)node == (object)base.SelectedElement || (object)node == (object)HoveredElement) {
				K.ElementStyle result;
				// When dd() is true the style is copied before the pen is changed; otherwise the
				// given style is changed in place.
				if (((K.VisualStyle)style).dd()) {
					result = new K.ElementStyle(style);
				} else {
					result = style;
				}
				result.vp(new K.StrokePen(new Color?(Color.LightBlue), new double?(3d)));
				return result;
			} else {
				return style;
			}
		}

		protected internal override K.ElementRenderInfo ApplyEdgeHighlight(K.GraphEdge edge, K.ElementRenderInfo info) {
			if ((object)edge == (object)base.SelectedElement || (object)edge == (object)HoveredElement) {
				GaltaVan.Profiler.Memory.Graph.GraphEdgeData<T> graphEdge = ((K.GraphEdge2)edge).Ed() as GaltaVan.Profiler.Memory.Graph.GraphEdgeData<T>;
				Color color = Color.LightBlue;
				double weight;
				// Shortest-root-path edges get weight 3 and others weight 2. Pen thicknesses are
				// weight/3, i.e. 1 or about 0.67.
				if (graphEdge != null && graphEdge.IsShortestRootPathEdge) {
					weight = 3;
				} else {
					weight = 2;
				}
				K.StrokePen borderAppearance = new K.StrokePen();
				borderAppearance.km(new Color?(color));
				borderAppearance.kJ(new double?(weight / 3d));
				// A clone of the current visual with an empty pen is used, so the original info is
				// left unchanged.
				K.StyleProperties mergedAppearance = (K.StyleProperties)((K.VisualStyle)info.F().uG()).Clone();
				mergedAppearance.QQ(new K.StrokePen());
				K.EdgeVisual decoratedAppearance = new K.EdgeVisual(borderAppearance, info.F().un(), mergedAppearance);
				decoratedAppearance.Cq(new double?(weight / 3d));
				return new K.ElementRenderInfo(decoratedAppearance);
			} else {
				return info;
			}
		}
	}
}
