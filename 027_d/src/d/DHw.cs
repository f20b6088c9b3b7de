namespace d
{
    using System;

    /// <summary>
    /// Represents a canvas that can be used to paint visualizations
    /// </summary>
    public abstract class DHw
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
        protected virtual void OnCanvasBoundsChangedInternal(EventArgs e)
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
        protected virtual void OnCanvasTransformChangedInternal(EventArgs e)
        {
            // This uses the same check-then-invoke pattern as the bounds event.
            if (CanvasTransformChanged != null)
            {
                CanvasTransformChanged(this, e);
            }
        }

        /// <summary>
        /// Freezes the layout.
        /// </summary>
        public abstract void FreezeLayout();

        /// <summary>
        /// Freezes the layout for a specific visual.
        /// </summary>
        /// <param name="visual">The visual object that defines the region to cache.</param>
        public abstract void FreezeLayout(DHH visual);

        /// <summary>
        /// Unfreezes the layout.
        /// </summary>
        public abstract void UnfreezeLayout();

        /// <summary>
        /// Unfreezes the layout at the specified time.
        /// </summary>
        /// <param name="time">The time to unfreeze the layout at.</param>
        public abstract DHk UnfreezeLayout(TimeSpan time);

        /// <summary>
        /// Gets whether the transformations are cached.
        /// </summary>
        public abstract bool IsLayoutFrozen
        {
            get;
        }
    }
}
