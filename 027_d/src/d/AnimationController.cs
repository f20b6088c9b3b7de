namespace d
{
    using System;

    /// <summary>
    /// Runs canvas animations in nested batches and hands out their progress clocks.
    /// </summary>
    public abstract class AnimationController
    {
        /// <summary>
        /// The field is static and therefore shared by every canvas instance, not per canvas.
        /// </summary>
        internal static byte[] sharedData;

        /// <summary>
        /// Occurs when the canvas bounds have changed.
        /// </summary>
        public event EventHandler CanvasBoundsChanged;
        /// <summary>
        /// Occurs when the canvas transform has changed.
        /// </summary>
        public event EventHandler CanvasTransformChanged;
   
 
   

        /// <summary>
        /// Raises the <see cref="CanvasBoundsChanged"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnCanvasBoundsChanged(EventArgs e)
        {
            // The handler is read twice, so a handler removed on another thread between the check
            // and the call can cause a NullReferenceException.
            if (CanvasBoundsChanged != null)
            {
                CanvasBoundsChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="CanvasTransformChanged"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnCanvasTransformChanged(EventArgs e)
        {
            // This uses the same check-then-invoke pattern as the bounds event.
            if (CanvasTransformChanged != null)
            {
                CanvasTransformChanged(this, e);
            }
        }

        /// <summary>
        /// Opens a batch; batches nest.
        /// </summary>
        public abstract void BeginBatch();

        /// <summary>
        /// Closes a batch; the callback runs when the outermost batch's animations have ended.
        /// </summary>
        /// <param name="callbackOnEnded">Called once the batch has ended; may be null.</param>
        public abstract void EndBatch(DHH callbackOnEnded);

        /// <summary>
        /// Completes every running batch at once.
        /// </summary>
        public abstract void FlushPending();

        /// <summary>
        /// Schedules a progress animation of the given duration.
        /// </summary>
        /// <param name="duration">The duration of the animation.</param>
        public abstract IGraphAnimationClock Schedule(TimeSpan duration);

        /// <summary>
        /// Gets whether batches are still animating.
        /// </summary>
        public abstract bool HasPendingGroups
        {
            get;
        }
    }
}
