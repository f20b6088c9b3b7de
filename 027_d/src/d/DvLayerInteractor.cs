using System;
using GaltaVan.UI;
namespace d
{
    public abstract class CanvasInteractor : Dvl,ICanvasMouseHandler
    {
        /// <summary>
        /// Called when the interactor is added to the animation area's list of interactors.
        /// </summary>
        /// <param name="animArea"></param>
        public virtual void Start(AnimatedCanvas animArea)
        {
            // An interactor belongs to one area at a time; attaching it again before Stop clears the
            // field throws.
            if (this.animationArea != null)
                throw new InvalidOperationException("Interactor already used in an AnimatedCanvas");
            this.animationArea = animArea;
        }

        /// <summary>
        /// Called when the interactor is removed from the animation area's list of interactors.
        /// </summary>
		public virtual void Stop()
        {
            this.animationArea = null;
        }

        AnimatedCanvas animationArea;
        public AnimatedCanvas AnimationArea => this.animationArea;

        public ICanvasMouseHandler MouseHandler => this;

        #region IInteractor Members
        public virtual void MouseMove(CanvasMouseEventArgs e)  { }

        public virtual void MouseEnter(CanvasMouseEventArgs e) { }
        public virtual void MouseLeave(CanvasMouseEventArgs e) { }

        public virtual void MouseDown(CanvasMouseButtonEventArgs e) { }
        public virtual void MouseUp(CanvasMouseButtonEventArgs e) { }
        public virtual void MouseClick(CanvasMouseButtonEventArgs e) { }

        public virtual void MouseWheel(CanvasMouseWheelEventArgs e) { }
		
        public PointD TranslateMousePosition(PointD point) { return point; }
        #endregion
    }

    public class ActiveAreaInteractor : CanvasInteractor
    {
		public ActiveAreaInteractor(AnimatedCanvas animArea)
        {
            linkedArea = animArea;
        }

        /// <summary>
        /// Called when the interactor is added to the animation area's list of interactors.
        /// </summary>
        /// <param name="animArea"></param>
		public override void Start(AnimatedCanvas animArea)
        {
            base.Start(animArea);
            // Starts this area's visible region at linkedArea.ViewBounds, so both views agree before either
            // change event is wired up.
            animArea.LayoutRect = linkedArea.ViewBounds;
            linkedArea.ViewChanged += linkedArea_ViewChanged;
            animArea.LayoutRectChanged += new EventHandler(animArea_ViewChanged);
        }

        /// <summary>
        /// Called when the interactor is removed from the animation area's list of interactors.
        /// </summary>
		public override void Stop()
        {
            // Unhooks from the area still held in AnimationArea, so this must run before base.Stop sets it to
            // null.
            linkedArea.ViewChanged -= linkedArea_ViewChanged;
            AnimationArea.LayoutRectChanged -= new EventHandler(animArea_ViewChanged);
            base.Stop();
        }

        private void animArea_ViewChanged(object sender, EventArgs e)
        {
            // The flag is set while one area is being updated from the other, which stops the two
            // ViewChanged handlers from calling each other without end.
            if (updating) return;

            if (AnimationArea.LayoutRect != null)
            {
                updating = true;
                // After linkedArea.ViewRect is assigned, the value is read back into AnimationArea.LayoutRect, so whatever
                // linkedArea keeps for ViewRect is also what this view shows.
                linkedArea.ViewRect = AnimationArea.LayoutRect.Value;
                AnimationArea.LayoutRect = linkedArea.ViewRect;
                updating = false;
            }
        }

        private void linkedArea_ViewChanged(object sender, EventArgs e)
        {
            if (updating) return;

            updating = true;

			RectangleD  newBounds = linkedArea.ViewRect;
			AnimationArea.LayoutRect = newBounds;

			updating = false;
        }

 		public event EventHandler Grabbed;
		
		void OnGrabbed(EventArgs e)
        {
            if (Grabbed != null)
                Grabbed(this, e);
        }

        public event EventHandler Released;
		
		void OnReleased(EventArgs e)
        {
            if (Released != null)
                Released(this, e);
        }

        #region IInteractor Members
        public override void MouseDown(CanvasMouseButtonEventArgs e)
        {
            base.MouseDown(e);
            // Only the left button can grab; any other button leaves both regions unchanged.
            if (e.EventHandler == (CanvasMouseButton)GaltaVan.NetMemProfiler.Visualization.CanvasMouseButton.Left)
            {
                // Are we hitting this element?
                RectangleD bounds = linkedArea.ViewBounds;

                PointD mouseDown = new PointD(e.X, e.Y);
                if (bounds.Contains(mouseDown))
                {
                    OnGrabbed(EventArgs.Empty);

                    // The offset of the press from the region's corner, for example a press at
                    // (30, 20) on a region at (10, 5) gives (20, 15), which keeps the region from
                    // jumping under the cursor.
                    double offsetX = mouseDown.X - bounds.X;
                    double offsetY = mouseDown.Y - bounds.Y;

                    // Mouse events go to the DragInteractor until MouseUp calls EndInteractive; Grabbed has already been
                    // raised at this point.
                    AnimationArea.BeginInteractive(new DragInteractor(this, offsetX, offsetY));
                }
            }
        }

        sealed class DragInteractor : CanvasMouseHandler
        {
            ActiveAreaInteractor owner;
            public DragInteractor(ActiveAreaInteractor owner, double offsetX, double offsetY)
            {
                this.owner = owner;
                _offsetX = offsetX;
                _offsetY = offsetY;
            }

            public override void MouseMove(CanvasMouseEventArgs e)
            {
                // Move the element with the mouse, keeping the offset where it was grabbed.
                RectangleD oldBounds = owner.AnimationArea.LayoutRect.Value;
                owner.AnimationArea.LayoutRect = new RectangleD(e.X - _offsetX, e.Y - _offsetY,
                    oldBounds.Width, oldBounds.Height);
            }

            public override void MouseUp(CanvasMouseButtonEventArgs e)
            {
                // Mouse button released. Release the element.
                if (e.EventHandler == (CanvasMouseButton)GaltaVan.NetMemProfiler.Visualization.CanvasMouseButton.Left)
                {
                    // EndInteractive is called before Released is raised, so listeners see the drag already ended.
                    owner.AnimationArea.EndInteractive();
                    owner.OnReleased(EventArgs.Empty);
                }
            }

            // These variables control the offset of the mouse from the edge of the 
            // element being "dragged" in the canvas.
            double _offsetX, _offsetY;
        }

        
        #endregion
		
		AnimatedCanvas linkedArea;
        bool updating;
    }

    /// <summary>
    /// Provides default implementations of the IInteractor interface.
    /// </summary>
    public abstract class CanvasMouseHandler : ICanvasMouseHandler
    {
        #region IInteractor methods
        public virtual void MouseMove(CanvasMouseEventArgs e) { }

		public virtual void MouseEnter(CanvasMouseEventArgs e) { }

		public virtual void MouseLeave(CanvasMouseEventArgs e) { }

        public virtual void MouseDown(CanvasMouseButtonEventArgs e) { }

        public virtual void MouseUp(CanvasMouseButtonEventArgs e) { }

        public virtual void MouseClick(CanvasMouseButtonEventArgs e) { }


		public virtual void MouseWheel(CanvasMouseWheelEventArgs e) { }
		
        public PointD TranslateMousePosition(PointD point)  { return point; }
		
		#endregion
	}
}
