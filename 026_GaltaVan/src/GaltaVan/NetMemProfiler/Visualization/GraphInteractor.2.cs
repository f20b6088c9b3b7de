/*
 * Base for interactors on a graph canvas. It keeps the presenter and its renderer, refuses to
 * register on any other canvas, and forwards hit tests to the renderer. Virtual hooks for lost
 * focus, mouse enter and edge or vertex style transforms do nothing by default, and the transforms
 * return the given style unchanged.
 */
using System;
namespace GaltaVan.NetMemProfiler.Visualization
{
    using Q;

    public abstract partial class GraphInteractor : Interactor
    {
        protected GraphInteractor(GraphPresenter presenter)
        {
            this.presenter = presenter;
            // The renderer is captured once, so Register compares against this renderer's canvas.
            this.renderer = presenter.Renderer;
        }

        public override void Register(IQCanvas canvas)
        {
            // Only the renderer's own canvas is accepted, because hit tests go through that
            // renderer.
            if (canvas != this.renderer.Canvas)
            {
                throw new InvalidOperationException("GraphInteractor can only be used on the same canvas as the GraphRenderer");
            }

            base.Register(canvas);
        }
        
        public GraphRendererBase Renderer
        {
            get { return this.renderer; }
        }

        public GraphPresenter Presenter
        {
            get { return this.presenter; }
        }

        public IQElement HitTest(GaltaVan.UI.PointD point)
        {
            return this.renderer.GetHitElement(point);
        }

        /// <summary>
        /// Returns every element under the point, whereas HitTest returns a single element.
        /// </summary>
        public IQElement[] HitTestAll(GaltaVan.UI.PointD point)
        {
            return this.renderer.GetHitElements(point);
        }

        protected internal virtual void HandleLostFocus()
        {
        }
        
        protected internal virtual void HandleMouseEnter()
        {
        }
        
        protected internal QCursorType? GetCursorSuggestion(IQElement element)
        {
            // Suggests no cursor for any element.
            return null;
        }

        protected internal virtual QEdgeStyle TransformEdgeStyle(IQEdge edge, QEdgeStyle style)
        {
            return style;
        }

        protected internal virtual QStylePair TransformVertexStyle(IQVertex vertex, QStylePair style)
        {
            return style;
        }

        private GraphRendererBase renderer;
    }
}
