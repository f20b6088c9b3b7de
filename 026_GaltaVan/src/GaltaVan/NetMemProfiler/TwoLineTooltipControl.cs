/*
 * Tooltip window that hosts one child control, sizes itself to that control plus padding, and
 * fades by stepping its window opacity. DoFadeIn shows the window and targets opacity 1, while
 * DoFadeOut targets 0 and hides once the fade ends. FadeToOpacity records the start opacity and
 * start tick, then a 20 ms timer calls Fade until 200 ms have passed. When the tracker reports
 * closing, a one-shot timer waits FadeInterval before fading out, and an activation change cancels
 * that wait.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils.Drawing;
using DevExpress.Utils.ToolTip.ViewInfo;
using DevExpress.Utils.Win;
using GaltaVan.Diagnostics;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// A tooltip window that hosts a control and fades in and out.
    /// </summary>
    sealed internal class TwoLineTooltipControl : ToolTipControllerWindow
    {
        #region Constants and Fields

        /// <summary>
        /// Delay in milliseconds between the tracker's closing notice and the start of the
        /// fade-out.
        /// </summary>
        internal const int FadeInterval = 100;

        private Control control;
        private TooltipWindowTracker windowTracker;
        private ToolTipViewInfo viewInfo = new ToolTipViewInfo();

        private Timer fadeOutTimer;
        private double fromOpacity;
        /// <summary>
        /// Target opacity of the current fade; fromOpacity is where it started and targetTickCount
        /// when it started.
        /// </summary>
        private double opacity;
        private GaltaVan.Diagnostics.TickCount targetTickCount;
        /// <summary>
        /// Length of each fade; a zero span makes opacity changes immediate.
        /// </summary>
        private TimeSpan fadeTimeSpan = TimeSpan.FromMilliseconds(200);
        private bool fading;
        private Timer fadeTimer;

        #endregion

        #region Constructors and Destructors

        internal TwoLineTooltipControl()
            : base(true)
        {
            this.windowTracker = new TooltipWindowTracker(this);
            this.windowTracker.ActivationChanged += new EventHandler(this.OnActivationChanged);
            this.windowTracker.Closing += new System.ComponentModel.CancelEventHandler(this.OnFormClosing);

            this.Padding = new Padding(1);
            this.BackColor = SystemColors.Control;

            // Starts fully transparent so the first DoFadeIn fades up from nothing.
            this.Opacity = 0;

            DisplayStateTracker.TrackForm(this);

            this.SetStyle(ControlStyles.Selectable, false);
        }

        #endregion

        #region Methods

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams prms = base.CreateParams;
                // Set from creation so the window can take per-window alpha on its first show.
                prms.ExStyle |= 0x80000; // WS_EX_LAYERED
                return prms;
            }
        }

        protected override bool CanResetToolTipTime { get { return true; } }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
        }

        protected override void OnDeactivate(EventArgs e)
        {
            // Clears the focused child when the window loses activation.
            this.ActiveControl = null;
            base.OnDeactivate(e);
        }

        protected override void OnPaint(PaintEventArgs pea)
        {
            using (GraphicsCache graphicsCache = new GraphicsCache(pea))
            {
                this.DrawBackground(graphicsCache, this.viewInfo.PaintAppearance);
            }
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="T:System.Windows.Forms.Control" /> is reclaimed by garbage collection.
        /// </summary>
        /// <param name="disposing"><strong>true</strong> to release both managed and unmanaged resources; false to release only unmanaged resources. </param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                this.windowTracker.Dispose();

                if (fadeOutTimer != null)
                    fadeOutTimer.Dispose();

                fadeOutTimer = null;
            }
        }

        private void FadeTimer_Tick(object sender, EventArgs e)
        {
            this.Fade();
        }

        private void FadeOutTimer_Tick(object sender, EventArgs e)
        {
            this.DoFadeOut(false);
        }

        private void OnActivationChanged(object sender, EventArgs e)
        {
            // Any activation change cancels a pending delayed fade-out.
            if (fadeOutTimer != null)
            {
                fadeOutTimer.Dispose();
                fadeOutTimer = null;
            }
        }

        private void OnFormClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.StartFadeOut();
        }

        protected void StartFadeOut()
        {
            // Setup a timer
            if (fadeOutTimer == null)
            {
                fadeOutTimer = new Timer();
                fadeOutTimer.Tick += new EventHandler(this.FadeOutTimer_Tick);
                fadeOutTimer.Interval = TwoLineTooltipControl.FadeInterval;
                fadeOutTimer.Start();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets or sets an opacity value to cause effects. 
        /// </summary>
        /// <value>The opacity to go to.</value>
        /// <remarks>A timer will adjust the actual opacity.</remarks>
        public double FadeToOpacity
        {
            get
            {
                return this.opacity;
            }

            set
            {
                // Setting the current target again does nothing, so calling DoFadeIn while already
                // heading to 1 does not restart the fade.
                if (this.opacity != value)
                {
                    this.opacity = value;
                    if (fadeTimeSpan.Ticks > 0)
                    {
                        // The fade starts from the actual opacity, so reversing direction mid-fade
                        // continues from where it is.
                        this.fromOpacity = this.Opacity;

                        if (this.opacity > 0 && this.fromOpacity < 1.0 / 255)
                        {
                            this.fromOpacity = 1.0 / 255;
                            this.Opacity = this.fromOpacity; // We have to start with some opacity
                        }

                        this.fading = true;
                        // Holds the fade's start time; Fade measures elapsed time from this value.
                        this.targetTickCount = TickCount.Now;

                        this.CreateFadeTimer();
                    }
                    else
                    {
                        this.Opacity = this.opacity;
                    }
                }
            }
        }

        public double Opacity
        {
            get
            {
                return base.Opacity;
            }
            set
            {
                // Opacity is quantised to a byte and capped at 254. For example, 1.0 gives 255,
                // which becomes 254 and then about 0.996, while 0.5 gives 127 and then about
                // 0.498.
                byte bOpacity = (byte)(value * 255);
                if (bOpacity == 255)
                    bOpacity = 254;
                base.Opacity = bOpacity / 255.0;
                this.UpdateSemiTransparent();
            }
        }

        private void UpdateSemiTransparent()
        {
            byte bOpacity = (byte)(this.Opacity * 255);
            // Near-full opacity is drawn with alpha 255 through the layered-window alpha flag, so
            // the window looks fully opaque while its opacity stays below 1.
            if (this.IsHandleCreated && bOpacity >= 254)
            {
                GaltaVan.WinInterop.User.UnsafeNativeMethods.SetLayeredWindowAttributes(
                    new System.Runtime.InteropServices.HandleRef(this, this.Handle), 0, (byte)0xff, 2);
            }
        }

        /// <summary>
        /// Starts the 20 ms step timer while fading and disposes it once fading stops, keeping at
        /// most one.
        /// </summary>
        private void CreateFadeTimer()
        {
            if (fading)
            {
                if (fadeTimer == null)
                {
                    fadeTimer = new Timer();
                    fadeTimer.Interval = 20;
                    fadeTimer.Tick += new EventHandler(this.FadeTimer_Tick);
                    fadeTimer.Start();
                }
            }
            else if (fadeTimer != null)
            {
                fadeTimer.Dispose();
                fadeTimer = null;
            }
        }

        private void Fade()
        {
            TimeSpan elapsed = TickCount.Now - this.targetTickCount;
            // When the span has elapsed, it snaps to the target, stops the timer and hides only if
            // a fade-out was requested.
            if (elapsed >= fadeTimeSpan)
            {
                this.Opacity = this.opacity;
                fading = false;
                this.CreateFadeTimer();

                if (this.hideOnFadeOut)
                    this.Hide();
            }
            else
            {
                // Linear interpolation. For a fade from 1/255 to 1, 50 ms into 200 ms gives a
                // progress of 0.25 and an opacity of about 0.25.
                double progress = elapsed.TotalSeconds / fadeTimeSpan.TotalSeconds;
                this.Opacity = this.fromOpacity + (this.opacity - this.fromOpacity) * progress;
            }
        }

        public Control TooltipControl
        {
            get
            {
                return this.control;
            }

            set
            {
                // Replacing the control disposes every current child, the previous control
                // included. The window then owns the new control, resizes to it and places it
                // inside the padding.
                if (!Object.ReferenceEquals(this.control, value))
                {
                    if (this.control != null)
                        this.control.SizeChanged -= new EventHandler(this.OnInnerControlSizeChanged);

                    this.control = value;

                    this.SuspendLayout();
                    try
                    {
                        int controlIndex = this.Controls.Count;
                        while (--controlIndex >= 0)
                            this.Controls[controlIndex].Dispose();
                        this.Controls.Clear();

                        if (this.control != null)
                        {
                            if (this.control != null)
                                this.control.SizeChanged += new EventHandler(this.OnInnerControlSizeChanged);

                            this.Controls.Add(this.control);
                            UpdateSize();

                            Padding padding = this.Padding;
                            this.control.Location = new Point(padding.Left, padding.Top);
                        }
                    }
                    finally
                    {
                        this.ResumeLayout(true);
                    }
                }
            }
        }

        bool hideOnFadeOut;
        /// <summary>
        /// Shows this tooltip. 
        /// </summary>
        /// <remarks>
        /// If this class is called when it is already visible, it will fade in/show again. 
        /// </remarks>
        public void DoFadeIn()
        {
            // Clearing the flag stops a fade-out in progress from hiding the window when it ends.
            this.hideOnFadeOut = false;
            this.ActiveControl = null;
            this.Show();

            this.FadeToOpacity = 1;
            this.windowTracker.Track();
        }

        /// <summary>
        /// Hides this tooltip, fading it out unless <paramref name="immediate"/> is set.
        /// </summary>
        public void DoFadeOut(bool immediate)
        {
            this.hideOnFadeOut = true;
            // Cancels any pending delayed fade-out before acting.
            if (fadeOutTimer != null)
            {
                fadeOutTimer.Dispose();
                fadeOutTimer = null;
            }

            // An immediate request or a zero fade span hides at once without changing opacity.
            if (!immediate && fadeTimeSpan.Ticks > 0)
            {
                this.FadeToOpacity = 0;
                return;
            }

            this.Hide();
        }

        public void SetExcludedBounds(Rectangle[] bounds)
        {
            this.windowTracker.SetExcludedBounds(bounds);
        }

        private void UpdateSize()
        {
            if (control != null)
            {
                Padding padding = this.Padding;

                // With 1 pixel of padding on each side, a 200 by 40 control gives a 202 by 42
                // window.
                this.Size = new Size(control.Width + padding.Horizontal, control.Height + padding.Vertical);
            }
        }

        private void OnInnerControlSizeChanged(object sender, EventArgs e)
        {
            this.UpdateSize();
        }

        #endregion
    }
}
