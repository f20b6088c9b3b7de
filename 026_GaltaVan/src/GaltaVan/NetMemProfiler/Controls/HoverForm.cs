/*
 * Implements a borderless popup that wraps one child control, sizes itself to that control plus
 * padding, and fades in and out. Show sets a target opacity, and a 20 ms timer interpolates toward
 * it over 200 ms. A mouse leave starts a 100 ms delayed Hide, and a mouse enter cancels it. Hide
 * fades to zero and calls the base Hide only when the fade completes. A shared update lock stops
 * the form's size and the child's bounds from resizing each other in a loop.
 */
using GaltaVan.Diagnostics;
using GaltaVan.UI;
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using GaltaVan.Util;

namespace GaltaVan.NetMemProfiler.Controls
{
    internal class HoverForm : HoverFormBase
    {
        /// <summary>
        /// Interval of the one-shot timer that turns a mouse leave into a Hide call.
        /// </summary>
        internal const int HideMillisecondsDelay = 100;

        Control m_containedControl;
        MouseEventsTracker m_mouseTracker;
        Timer m_hideTimer;
        /// <summary>
        /// Set when Hide starts fading out and cleared only by Show, so it is true while the form
        /// is still visible but fading.
        /// </summary>
        bool m_hidden;
        bool m_pendingHide;

        Timer m_opacityTimer;
        /// <summary>
        /// Opacity that Show fades to; changing it has no effect until the next Show.
        /// </summary>
        double m_popupOpacity = 1.0;
        double m_targetOpacity;
        double m_startOpacity;
        TimeSpan m_opacityAnimationDuration = TimeSpan.FromMilliseconds(200);
        TickCount m_opacityAnimationStart;

        bool m_animatingOpacity;

        /// <summary>
        /// Held by UpdateSize and OnResize so that each skips its work while the other is adjusting
        /// sizes.
        /// </summary>
        private UpdateLock m_updatingSize = new UpdateLock();

        internal HoverForm()
            : base(true, true)
        {
            m_mouseTracker = new MouseEventsTracker(this);
            m_mouseTracker.MouseEnter += new EventHandler(mouseTracker_MouseEnter);
            m_mouseTracker.MouseLeave += new CancelEventHandler(mouseTracker_MouseLeave);

            // Starts fully transparent so the first Show fades in from zero.
            this.Opacity = 0;

            var styles = this.GetStyle(ControlStyles.UserPaint);
            // UserPaint lets OnPaintBackground draw the one-pixel border.
            this.SetStyle(ControlStyles.UserPaint, true);
            // The padding leaves room for the border and defines the edge bands that the base
            // class's WM_NCHITTEST handling reports as resize handles.
            this.Padding = new Padding(4);
        }

        public event CancelEventHandler TrackedMouseLeave;
        public event EventHandler Hidden;

        public double PopupOpacity
        {
            get
            {
                return this.m_popupOpacity;
            }
            set
            {
                if (this.m_popupOpacity != value)
                {
                    this.m_popupOpacity = value;
                }
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);

            var bounds = ClientRectangle;
            // Width and height are reduced by one so the right and bottom lines fall inside the
            // client area; a 100x50 client gets a rectangle from (0,0) to (99,49).
            e.Graphics.DrawRectangle(SystemPens.WindowText, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
        }

        void mouseTracker_MouseEnter(object sender, EventArgs e)
        {
            // Entries during a fade-out are ignored, so the mouse crossing a hiding popup does not
            // bring it back.
            if (!this.m_hidden)
            {
                StopPendingHide();
                TargetOpacity = 1.0;
            }
        }

        void mouseTracker_MouseLeave(object sender, CancelEventArgs e)
        {
            // IsSizing is true between WM_ENTERSIZEMOVE and WM_EXITSIZEMOVE, so dragging an edge
            // past the form does not hide it.
            if (IsSizing)
            {
                e.Cancel = true;
                return;
            }

            // Subscribers can set Cancel to keep the popup open.
            if (TrackedMouseLeave != null)
                TrackedMouseLeave(this, e);

            if (!e.Cancel)
                HideWithDelay();
        }

        protected void HideWithDelay()
        {
            if (!this.m_hidden && !this.m_pendingHide)
            {
                StartPendingHide();
            }
        }

        public double TargetOpacity
        {
            get
            {
                return m_targetOpacity;
            }
            set
            {
                if (m_targetOpacity != value)
                {
                    m_targetOpacity = value;
                    // The field is 200 ms, so changes animate, and the else branch applies the
                    // value at once.
                    if (this.m_opacityAnimationDuration.Ticks > 0)
                    {
                        this.m_startOpacity = Opacity;

                        // A fade-in from zero is raised to 1/255, the smallest nonzero step of the
                        // base class's byte-quantized Opacity, and applied at once, so the fade
                        // starts from a nonzero value.
                        if (m_targetOpacity > 0 && m_startOpacity < 1.0/255.0)
                        {
                            m_startOpacity = 1.0 / 255.0;
                            Opacity = m_startOpacity;
                        }
                        this.m_animatingOpacity = true;
                        this.m_opacityAnimationStart = TickCount.Now;
                        // The start time and start opacity are reset on every change, so a
                        // fade-out reversed at 0.5 fades back to 1.0 over a full 200 ms.
                        UpdateOpacityTimer();
                    }
                    else
                    {
                        Opacity = m_targetOpacity;
                    }
                }
            }
        }

        public bool MouseEntered
        {
            get
            {
                return this.m_mouseTracker.MouseEntered;
            }

        }

        public void SetAdditionalHitAreas(System.Drawing.Rectangle[] hitAreas)
        {
            m_mouseTracker.SetAdditionalHitAreas(hitAreas);
        }

        /// <summary>
        /// Creates the timer on first need and disposes it when the animation ends. Reusing an
        /// existing timer keeps a restarted fade from adding a second Tick handler.
        /// </summary>
        void UpdateOpacityTimer()
        {
            if (this.m_animatingOpacity)
            {
                if (this.m_opacityTimer == null)
                {
                    this.m_opacityTimer = new System.Windows.Forms.Timer();
                    this.m_opacityTimer.Interval = 20;
                    this.m_opacityTimer.Tick += (o, s) => UpdateOpacity();

                    this.m_opacityTimer.Start();
                }
            }
            else
            {
                if (this.m_opacityTimer != null)
                {
                    this.m_opacityTimer.Dispose();
                    this.m_opacityTimer = null;
                }
            }
        }
        void UpdateOpacity()
        {
            TimeSpan elapsed = TickCount.Now - this.m_opacityAnimationStart;

            // Once the duration has passed, the opacity snaps to the exact target and the timer is
            // stopped. If the fade was a hide, the window is hidden only now.
            if (elapsed >= this.m_opacityAnimationDuration)
            {
                Opacity = m_targetOpacity;
                this.m_animatingOpacity = false;
                UpdateOpacityTimer();

                if (this.m_hidden)
                    base.Hide();
            }
            else
            {
                // Linear interpolation: 50 ms into a fade from 0.8 to 0 gives part 0.25 and
                // opacity 0.6, which the base setter then rounds down to a byte step.
                double part = elapsed.TotalSeconds / this.m_opacityAnimationDuration.TotalSeconds;
                Opacity = m_startOpacity + (m_targetOpacity - m_startOpacity) * part;
            }
        }

        public Control ContainedControl
        {
            get
            {
                return m_containedControl;
            }
            set
            {
                // Assigning the same control does nothing; otherwise the old control's handlers
                // are detached before the Controls collection is cleared.
                if (!object.ReferenceEquals(this.m_containedControl, value))
                {
                    if (this.m_containedControl != null)
                    {
                        this.m_containedControl.SizeChanged -= new EventHandler(containedControl_SizeChanged);
                        this.m_containedControl.TextChanged -= new EventHandler(containedControl_TextChanged);
                    }
                    this.m_containedControl = value;

                    // Layout is resumed in finally even if adding the control throws.
                    this.SuspendLayout();
                    try
                    {
                        this.Controls.Clear();

                        if (this.m_containedControl != null)
                        {
                            if (this.m_containedControl != null)
                            {
                                this.m_containedControl.SizeChanged += new EventHandler(containedControl_SizeChanged);
                                this.m_containedControl.TextChanged += new EventHandler(containedControl_TextChanged);
                            }

                            this.Controls.Add(this.m_containedControl);

                            // Sizes the form to the control plus padding before the control is
                            // placed at the padding offset.
                            UpdateSize();

                            this.Text = this.m_containedControl.Text;


                            Padding padding = this.Padding;
                            this.m_containedControl.Location = new Point(padding.Left, padding.Top);
                        }
                    }
                    finally
                    {
                        this.ResumeLayout(true);
                    }
                }
            }
        }

        bool PendingHide
        {
            get
            {
                return this.m_pendingHide;
            }
        }

        /// <summary>
        /// Each pending hide gets a fresh timer whose Tick calls Hide. Hide calls StopPendingHide,
        /// which disposes the timer, so it fires once.
        /// </summary>
        void StartPendingHide()
        {
            if (!this.m_pendingHide)
            {
                this.m_pendingHide = true;
                m_hideTimer = new Timer();
                m_hideTimer.Tick += (o, s) => this.Hide();
                m_hideTimer.Interval = HideMillisecondsDelay;

                m_hideTimer.Start();
            }
        }

        void StopPendingHide()
        {
            if (this.m_pendingHide)
            {
                this.m_hideTimer.Dispose();
                this.m_hideTimer = null;
                this.m_pendingHide = false;
            }
        }

        /// <summary>
        /// Clears the hidden flag and any pending hide before showing, then fades to PopupOpacity.
        /// </summary>
        public void Show()
        {
            this.m_hidden = false;
            StopPendingHide();
            base.Show();
            this.TargetOpacity = this.m_popupOpacity;

            // Reset mouse event since we know the form may potentially have been moved
            // underneath current cursor, i.e. we might get spurious mouse enter.
            this.m_mouseTracker.ResetMouseEvents();
        }

        /// <summary>
        /// Repeated calls during a fade-out return early. Hidden is raised when the fade starts,
        /// while the form is still on screen.
        /// </summary>
        public void Hide()
        {
            if (this.m_hidden)
                return;

            StopPendingHide();

            if (this.m_opacityAnimationDuration.Ticks > 0)
            {
                this.m_hidden = true;
                TargetOpacity = 0;
            }
            else
            {
                base.Hide();
            }

            if (this.Hidden != null)
                Hidden(this, EventArgs.Empty);
        }

        public bool IsHidden
        {
            get
            {
                return m_hidden;
            }
        }

        void UpdateSize()
        {
            // First determine the inner size and padding

            if (!this.m_updatingSize.IsUpdating)
            {
                // Holding the lock makes OnResize, raised by setting Size, skip pushing bounds
                // back to the child; a 200x100 child with padding 4 gives a 208x108 form.
                using (var updating = this.m_updatingSize.BeginUpdate())
                {
                    if (this.m_containedControl != null)
                    {
                        var padding = this.Padding;
                        this.Size = new Size(
                            this.m_containedControl.Width + padding.Horizontal,
                            this.m_containedControl.Height + padding.Vertical);
                    }
                }
            }
        }

        void containedControl_SizeChanged(object sender, EventArgs e)
        {
            UpdateSize();
        }

        void containedControl_TextChanged(object sender, EventArgs e)
        {
            // Mirrors the child's text as the form's text.
            this.Text = this.m_containedControl.Text;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // After a user resize, the child fills the form inside the padding; a 300x200 form
            // puts a 292x192 child at (4,4). The lock stops the child's SizeChanged from calling
            // UpdateSize back.
            if (!this.m_updatingSize.IsUpdating && this.m_containedControl != null)
            {
                using (var updating = this.m_updatingSize.BeginUpdate())
                {
                    var padding = this.Padding;
                    this.m_containedControl.Bounds = new Rectangle(
                        padding.Left,
                        padding.Top,
                        this.Width - padding.Horizontal,
                        this.Height - padding.Vertical);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The base is disposed first, then the pending hide timer and the mouse tracker.
            base.Dispose(disposing);

            if (disposing)
            {
                StopPendingHide();
                this.m_mouseTracker.Dispose();
            }
        }

        internal bool IsMouseOver()
        {
            return this.m_mouseTracker.IsMouseOver();
        }
    }
}
