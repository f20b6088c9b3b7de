/*
 * Base for interactors that handle mouse input on a canvas. It acts as its own mouse handler and
 * is bound to one AnimatedCanvas between Start and Stop. Every mouse callback has an empty
 * default, so subclasses override only what they need. Start throws while a canvas is bound, so
 * Stop must run before the interactor is reused.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using GaltaVan.UI;
using GaltaVan.Mvvm;


namespace GaltaVan.NetMemProfiler.Visualization
{
    public abstract class CanvasInteractor : ICanvasInteractor, ICanvasMouseHandler
    {
        private AnimatedCanvas m_canvas;

        protected CanvasInteractor()
        {
        }

        public AnimatedCanvas Canvas
        {
            get { return this.m_canvas; }
        }

        public ICanvasMouseHandler MouseHandler
        {
            get { return this; }
        }

        /// <summary>
        /// Binds one canvas at a time. Passing null is accepted and leaves the interactor unbound.
        /// </summary>
        public virtual void Start(AnimatedCanvas canvas)
        {
            if (this.m_canvas != null)
                throw new InvalidOperationException("Interactor already used in an AnimatedCanvas");

            this.m_canvas = canvas;
        }

        /// <summary>
        /// The default returns null rather than an empty list, so callers must handle null.
        /// </summary>
        public virtual IList<NewCommandData> GetContextMenuCommands(PointD mousePt)
        {
            return null;
        }
        /// <summary>
        /// Clearing the canvas allows Start to be called again. An override that skips the base
        /// call keeps the canvas set, and the next Start will then throw.
        /// </summary>
        public virtual void Stop()
        {
            this.m_canvas = null;
        }

        public virtual void MouseMove(CanvasMouseEventArgs e)
        {
        }

        public virtual void MouseEnter(CanvasMouseEventArgs e)
        {
        }

        public virtual void MouseLeave(CanvasMouseEventArgs e)
        {
        }

        public virtual void MouseDown(CanvasMouseButtonEventArgs e)
        {
        }

        public virtual void MouseUp(CanvasMouseButtonEventArgs e)
        {
        }

        public virtual void MouseClick(CanvasMouseButtonEventArgs e)
        {
        }

        public virtual void MouseWheel(CanvasMouseWheelEventArgs e)
        {
        }

        /// <summary>
        /// This method is not virtual and returns the point unchanged, so mouse coordinates are
        /// used as canvas coordinates.
        /// </summary>
        public PointD TranslateMousePosition(PointD mousePt)
        {
            return mousePt;
        }

        /// <summary>
        /// The default supplies no cursor.
        /// </summary>
        public virtual Cursor GetMouseCursor(CanvasMouseEventArgs e)
        {
            return null;
        }
    }
}
