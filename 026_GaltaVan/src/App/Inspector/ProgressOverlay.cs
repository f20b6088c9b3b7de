/*
 * Shows a progress indicator centered over a parent control on demand. Text and value are kept in
 * fields so they can be set while hidden. The indicator is created on show with the stored values
 * and disposed on hide, and later changes reach it only while it exists. IsInteractive and
 * IsTransparent are stored flags read back through their properties and do not touch the
 * indicator.
 */
namespace App.Inspector
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    internal sealed class ProgressOverlay : u.IInstanceSource
    {
        private Control parentControl;
        private ProgressIndicator overlayControl;
        private string overlayText;
        private int? overlayValue;
        private bool isInteractive;
        private bool isTransparent;

        public event EventHandler Cancelled;

        public event EventHandler Completed;

        internal ProgressOverlay(Control parent)
        {
            ArgumentGuard.Q(parent, "parent");
            this.parentControl = parent;
        }

        public bool IsOverlayVisible
        {
            get
            {
                return this.overlayControl != null;
            }
            set
            {
                // Showing twice is a no-op; hiding destroys the control, so each show builds a
                // fresh one from the stored text and value.
                if (value)
                {
                    if (this.overlayControl == null)
                    {
                        // Layout stays suspended while the child is built and placed; the finally
                        // resumes it even if construction throws.
                        this.parentControl.SuspendLayout();
                        try
                        {
                            this.overlayControl = new ProgressIndicator();
                            this.overlayControl.TabStop = false;
                            this.overlayControl.Anchor = AnchorStyles.None;
                            this.overlayControl.s = this.overlayValue;
                            // Null or empty text is not applied on creation, leaving the new
                            // control's text as it is.
                            if (!string.IsNullOrEmpty(this.overlayText))
                            {
                                this.overlayControl.h = this.overlayText;
                            }
                            Size clientSize = this.parentControl.ClientSize;
                            // Integer centering in the parent's client area: a 400 by 300 client
                            // and a 200 by 60 indicator give Left 100 and Top 120.
                            this.overlayControl.Left = (clientSize.Width - this.overlayControl.Width) / 2;
                            this.overlayControl.Top = (clientSize.Height - this.overlayControl.Height) / 2;
                            this.parentControl.Controls.Add(this.overlayControl);
                            // BringToFront places it above the parent's other children so it
                            // covers them.
                            this.overlayControl.BringToFront();
                        }
                        finally
                        {
                            this.parentControl.ResumeLayout();
                        }
                    }
                }
                else if (this.overlayControl != null)
                {
                    this.overlayControl.Dispose();
                    this.overlayControl = null;
                }
            }
        }

        public string OverlayText
        {
            get
            {
                return this.overlayText;
            }
            set
            {
                // The change is stored even while hidden; unlike creation, a visible control also
                // receives null or empty text.
                if (this.overlayText != value)
                {
                    this.overlayText = value;
                    if (this.overlayControl != null)
                    {
                        this.overlayControl.h = this.overlayText;
                    }
                }
            }
        }

        public int? OverlayValue
        {
            get
            {
                return this.overlayValue;
            }
            set
            {
                // Nullable comparison: going from null to 5 or from 5 to null both count as
                // changes.
                if (this.overlayValue != value)
                {
                    this.overlayValue = value;
                    if (this.overlayControl != null)
                    {
                        this.overlayControl.s = value;
                    }
                }
            }
        }

        public bool IsInteractive
        {
            get
            {
                return this.isInteractive;
            }
            set
            {
                this.isInteractive = value;
            }
        }

        public bool IsTransparent
        {
            get
            {
                return this.isTransparent;
            }
            set
            {
                this.isTransparent = value;
            }
        }
    }
}
