using GaltaVan.WinInterop.User;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GaltaVan.NetMemProfiler.Controls
{
    /// <summary>
    /// Borderless, non-activating top-level popup that stays on top and can be resized from its
    /// padded edges; the two constructor flags only affect CreateParams, so they must be set before
    /// the handle is created.
    /// </summary>
    public class HoverFormBase : Form
    {
        bool m_dropShadow;
        bool m_alwaysLayered;
        bool m_sizing;

        public HoverFormBase(bool dropShadow, bool alwaysLayered)
        {
            // A null parent plus TopLevel makes this an independent window, so SetWindowPos in
            // UpdateZOrder and SetVisibleCore can place it in the top-level Z-order.
            this.Parent = null;
            TopLevel = true;
            this.ControlBox = false;
            // Require to allow for correct Z-order behavior.
            StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;

            // Start invisible.
            this.Visible = false;
            this.m_dropShadow = dropShadow;
            this.m_alwaysLayered = alwaysLayered;

            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        }

        /// <summary>
        /// The base returns Rectangle.Empty, but UpdateZOrder passes these values to SetWindowPos
        /// with SWP_NOMOVE and SWP_NOSIZE, so they never move or size the window.
        /// </summary>
        public virtual Rectangle RealBounds
        {
            get
            {
                // Requires override in order to maintain correct Z-order behavior. See UpdateZOrder
                return Rectangle.Empty;
            }
            set
            {

            }
        }

        public bool IsSizing
        {
            get
            {
                return this.m_sizing;
            }
        }

        /// <summary>
        /// Indicates whether the form should be a topmost form.
        /// </summary>
        protected virtual bool IsTopMost
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Passing IntPtr.Zero selects InsertAfterWindow, which is topmost or top depending on
        /// IsTopMost; the call is skipped while hidden so it cannot show or reorder an invisible
        /// window.
        /// </summary>
        protected virtual void UpdateZOrder(IntPtr after)
        {
            // We require to support additional Z-order events outside of Visible property
            // changes, to allow for correct behavior when the owner form top-level visibility
            // or Z-order changes.
            if (!this.Visible)
                return;
            if (after == IntPtr.Zero)
                after = InsertAfterWindow;

            uint flags = (uint)(SetWindowPosFlags.SWP_NOMOVE | SetWindowPosFlags.SWP_NOSIZE
                    | SetWindowPosFlags.SWP_NOACTIVATE);

            Rectangle realBounds = this.RealBounds;
            GaltaVan.WinInterop.User.UnsafeNativeMethods.SetWindowPos(this.Handle, after,
                realBounds.X, realBounds.Y, realBounds.Width, realBounds.Height, flags);
        }

        /// <summary>
        /// Indicates the window handle after which the window should be inserted.
        /// </summary>
        protected virtual IntPtr InsertAfterWindow
        {
            get
            {
                if (IsTopMost)
                    return Constants.HWND_TOPMOST;
                else
                    return Constants.HWND_TOP;
            }
        }

        /// <summary>
        /// Suppress taking activation.
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        /// <summary>
        /// Computes the window visibility.
        /// </summary>
        /// <param name="newVisible">Indicates whether the window is visible.</param>
        protected override void SetVisibleCore(bool newVisible)
        {
            // The base call runs first so the window is shown before it is raised; when hiding, or
            // before the handle exists, no Z-order change is made.
            base.SetVisibleCore(newVisible);
            if (!newVisible)
                return;

            if (!this.IsHandleCreated)
                return;

            uint flags = (uint)(SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_NOMOVE
                | SetWindowPosFlags.SWP_SHOWWINDOW | SetWindowPosFlags.SWP_NOACTIVATE);

            // Reapplies the Z-order on each show without activating, since the plain show path
            // does not restore topmost placement for a window shown without activation.
            GaltaVan.WinInterop.User.UnsafeNativeMethods.SetWindowPos(this.Handle, InsertAfterWindow, 
                0, 0, 0, 0, flags);
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;

                // The layered style is set at creation only when requested, so later Opacity
                // changes do not need to add it to a window that is already showing.
                if (this.m_alwaysLayered)
                {
                    cp.ExStyle |= (int)(
                        /*  The window is a layered window.
                            This style cannot be used if the window has a class style of either CS_OWNDC or CS_CLASSDC.
                            Windows 8:  The WS_EX_LAYERED style is supported for top-level windows and child windows.
                            Previous Windows versions support WS_EX_LAYERED only for top-level windows.            */

                        ExWindowStyleFlags.WS_EX_LAYERED
                    );
                }


                cp.ClassStyle |= (int)(ClassStyleFlags.CS_SAVEBITS);

                if (this.m_dropShadow)
                {
                    // The drop shadow class style is requested only on OS version 5.1 or later;
                    // earlier versions leave the window without it.
                    if (System.Environment.OSVersion.Version.Major > 5 ||
                        (System.Environment.OSVersion.Version.Major == 5 && System.Environment.OSVersion.Version.Minor > 0))
                    {
                        cp.ClassStyle |= (int)(ClassStyleFlags.CS_DROPSHADOW);
                    }
                }

                return cp;
            }

        }

        /// <summary>
        /// Indicates whether the window can take input focus.
        /// </summary>
        protected virtual bool AllowMouseActivate
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Process window message.
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case UnsafeNativeMethods.WM_GETMINMAXINFO:
                    WMGetMinMazInfo(ref m);
                    break;
                // Double-clicks are raised directly from the raw message, and base.WndProc is not
                // called for this message.
                case (int)WindowMessage.WM_LBUTTONDBLCLK:
                    this.OnDoubleClick(EventArgs.Empty);
                    break;
                case (int)WindowMessage.WM_CAPTURECHANGED:
                    // For WM_CAPTURECHANGED, LParam holds the window gaining capture, so capture
                    // counts as gained only when that window is this form.
                    if (m.LParam == this.Handle)
                        OnGotCapture();
                    else
                        OnLostCapture();
                    base.WndProc(ref m);
                    break;
                case UnsafeNativeMethods.WM_ENTERSIZEMOVE:
                    m_sizing = true;
                    base.WndProc(ref m);
                    break;
                case UnsafeNativeMethods.WM_EXITSIZEMOVE:
                    m_sizing = false;
                    base.WndProc(ref m);
                    break;
                // The Padding band is the resize border: hits in it return edge or corner codes so
                // the borderless form can be resized. Left and top bands use the plain padding
                // width, but most right and bottom checks use four times the padding, e.g. 16 px
                // for Padding(4). The bottom-right corner check uses the plain padding height.
                case UnsafeNativeMethods.WM_NCHITTEST:
                    Padding padding = this.Padding;

                    // LParam packs the screen coordinates into one int, which Point(int) splits
                    // into X and Y before they are converted to client coordinates.
                    Point loc = new Point(unchecked((int)m.LParam.ToInt64()));
                    loc = this.PointToClient(loc);
                    if (loc.X < padding.Left)
                    {
                        if (loc.Y < padding.Top)
                        {
                            m.Result = (IntPtr)HitTestValues.HTTOPLEFT;
                        }
                        else if (loc.Y >= this.Height - padding.Bottom * 4)
                        {
                            m.Result = (IntPtr)HitTestValues.HTBOTTOMLEFT;
                        }
                        else
                            m.Result = (IntPtr)HitTestValues.HTLEFT;
                    }
                    else if (loc.X >= this.Width - padding.Right * 4)
                    {
                        if (loc.Y < padding.Top)
                        {
                            m.Result = (IntPtr)HitTestValues.HTTOPRIGHT;
                        }
                        else if (loc.Y >= this.Height - padding.Bottom)
                        {
                            m.Result = (IntPtr)HitTestValues.HTBOTTOMRIGHT;
                        }
                        else
                            m.Result = (IntPtr)HitTestValues.HTRIGHT;
                    }
                    else if (loc.Y < padding.Top)
                    {
                        m.Result = (IntPtr)HitTestValues.HTTOP;
                    }
                    else if (loc.Y >= this.Height - padding.Bottom * 4)
                    {
                        m.Result = (IntPtr)HitTestValues.HTBOTTOM;
                    }
                    else
                        base.WndProc(ref m);
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        private void WMGetMinMazInfo(ref Message m)
        {
            base.WndProc(ref m);
        }

        /// <summary>
        /// Invoked then what is perceived to be mouse capture is lost.
        /// </summary>
        protected virtual void OnLostCapture()
        {
        }

        /// <summary>
        /// Invoked when what is perceived to be mouse capture is obtained.
        /// </summary>
        protected virtual void OnGotCapture()
        {
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // Visibility changes clear the sizing flag because a hide during a drag may never
            // receive WM_EXITSIZEMOVE.
            this.m_sizing = false;
        }

        public new double Opacity
        {
            get
            {
                return base.Opacity;
            }
            set
            {
                // Opacity is stored as a byte level and capped at 254, so a full 1.0 becomes
                // 254/255 and the window keeps a layered alpha instead of turning opaque, e.g. 0.5
                // gives byte 127, which is stored as about 0.498.
                byte newLayerOpacity = (byte)(value * 255);

                if (newLayerOpacity == 255)
                    newLayerOpacity = 254;

                // Revert to the quantized opacity value.
                base.Opacity = newLayerOpacity / 255.0;

                UpdateLayered();
            }
        }

        void UpdateLayered()
        {

            // Note: Do not change the opacity in the 254 <= x <= 256 range,
            // as it adds WS_EX_LAYERED ex style for opaque windows, which results in
            // low frame rates for children windows.
            byte newLayerOpacity = (byte)(Opacity * 255);
            // At levels 254 and up, alpha is forced to 255 through the existing layered style,
            // which keeps the window fully opaque without the base class changing styles.
            if (this.IsHandleCreated && newLayerOpacity >= 254)
            {
                GaltaVan.WinInterop.User.UnsafeNativeMethods.SetLayeredWindowAttributes(
                    new System.Runtime.InteropServices.HandleRef(this, this.Handle),
                    0, 255,
                    UnsafeNativeMethods.LWA_ALPHA);
            }
        }
    }
}
