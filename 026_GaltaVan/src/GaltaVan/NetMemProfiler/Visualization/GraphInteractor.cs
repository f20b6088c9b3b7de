/*
 * Abstract base that binds an interactor to a graph presenter and the renderer captured at
 * construction. Hit testing goes to the renderer, and virtual hooks for graph modification and for
 * node and edge appearance default to doing nothing or leaving the appearance unchanged.
 */
using System;
using System.ComponentModel.Composition;
using System.Drawing.Drawing2D;

using GaltaVan.UI;
using yWorks.Algorithms;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public abstract class GraphInteractor : CanvasInteractor
    {
        private GraphPresenterBase m_presenter;
        private GraphRenderer m_renderer;

        protected GraphInteractor(GraphPresenterBase presenter)
        {
            m_presenter = presenter;
            m_renderer = presenter.Renderer;
        }

        public override void Start(AnimatedCanvas canvas)
        {
            // Hit testing and coordinates come from the renderer, so any other canvas is rejected
            // before the base starts.
            if (!ReferenceEquals(canvas, m_renderer.Canvas))
            {
                throw new InvalidOperationException("GraphInteractor can only be used on the same canvas as the GraphRenderer");
            }

            base.Start(canvas);
        }

        public GraphRenderer Renderer
        {
            get { return m_renderer; }
        }

        public GraphPresenterBase Presenter
        {
            get { return m_presenter; }
        }

        /// <summary>
        /// Delegates the hit test at a canvas point to the renderer.
        /// </summary>
        public VisualGraphElement FindGraphElement(PointD position)
        {
            return m_renderer.FindGraphElementAt(position);
        }

        public VisualGraphElement[] FindGraphElements(PointD position)
        {
            return m_renderer.FindGraphElementsAt(position);
        }

        /// <summary>
        /// Empty by default; subclasses override to react before the graph is modified.
        /// </summary>
        protected internal virtual void BeginModifyGraph()
        {
        }

        protected internal virtual void EndModifyGraph()
        {
        }

        protected internal CanvasLayer? GetGraphElementLayer(VisualGraphElement element)
        {
            return null;
        }

        /// <summary>
        /// Returns the appearance to draw; the default leaves it unchanged.
        /// </summary>
        protected internal virtual NodeAppearance GetNodeAppearance(VisualNode node, NodeAppearance currAppearance)
        {
            return currAppearance;
        }

        protected internal virtual EdgeAppearance GetEdgeAppearance(VisualEdge edge, EdgeAppearance currAppearance)
        {
            return currAppearance;
        }
    }
}
