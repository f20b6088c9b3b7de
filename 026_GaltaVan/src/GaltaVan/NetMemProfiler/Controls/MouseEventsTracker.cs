/*
 * Reports when the mouse enters, hovers over, leaves or clicks a control or any of its
 * descendants, with a cancellable leave. While the control is visible the instance registers its
 * MouseHook in a per-thread list and listens to Application.Idle; the first registration on a
 * thread installs a thread-local Windows mouse hook whose static RealMouseHook calls each
 * registered callback in turn. Hook messages and idle time both run CheckCursorPosition, which
 * compares the cursor with the entered and left flags to raise enter and leave once per crossing
 * and to drive the hover timer. A wheel message bound for a window outside the tracked controls is
 * reposted to the tracked control under the cursor.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

using GaltaVan.Collections;
using GaltaVan.Diagnostics;

using GaltaVan.WinInterop.User;

namespace GaltaVan.NetMemProfiler.Controls
{

    /// <summary>
    /// Tracks mouse enter, hover, leave and click events for a control and its children.
    /// </summary>
    class MouseEventsTracker : IDisposable 
    {
        private Control m_control;
        private bool m_visible;
        /// <summary>
        /// Set once a leave has been processed, so Leave is not raised again until the mouse
        /// re-enters.
        /// </summary>
        private bool m_mouseLeft;
        /// <summary>
        /// Like m_mouseLeft but cleared only by ResetMouseEvents; once set, the additional hit
        /// areas stop counting.
        /// </summary>
        private bool m_anyMouseLeft;
        private bool m_mouseEntered;
        private Timer m_hoverTimer;
        /// <summary>
        /// Hover is raised at most once per entry; cleared on leave and on reset.
        /// </summary>
        private bool m_hasHovered;
        /// <summary>
        /// Screen rectangle of MouseHoverSize centred where the hover timer was last started; empty
        /// while no timer exists.
        /// </summary>
        private Rectangle m_hoverRect;

        private Rectangle[] m_hitAreas = ArrayUtilities<Rectangle>.Empty;

        internal MouseEventsTracker(Control control) 
        {
            m_control = control;
            control.VisibleChanged += new EventHandler(control_VisibleChanged);
            // m_visible starts false, so a control that is already visible begins tracking here.
            CheckVisible();
        }
        
        #region Events
		
        public event EventHandler MouseEnter;
        public event EventHandler MouseHover;
        public event CancelEventHandler MouseLeave;

        public event ControlEventHandler MouseClick;

		#endregion

        #region Private methods
        private void control_VisibleChanged(object sender, EventArgs e) 
        {
            CheckVisible();
            CheckCursorPosition();
        }                
        #endregion

        #region Static mouse hook methods
        /// <summary>
        /// Static reference to the delegate given to SetWindowsHookEx, keeping it from being
        /// garbage-collected while native code can still call it.
        /// </summary>
        private static MouseProc m_mouseProc;
        /// <summary>
        /// ThreadStatic: the initializer runs only on the thread that runs the static constructor,
        /// so other threads see null until AddMouseHook or RemoveMouseHook creates the list.
        /// </summary>
        [ThreadStatic]
        private static List<ThreadMouseProc> m_mouseHooks = new List<ThreadMouseProc>();

        [ThreadStatic]
        private static IntPtr m_hMouseHook;

        static MouseEventsTracker()
        {
            // This seems to prevent the GC from cleaning up the delegate.
            m_mouseProc = RealMouseHook;            
        }

        private delegate bool ThreadMouseProc(int nCode, IntPtr wParam, IntPtr lParam);

        private static void AddMouseHook(ThreadMouseProc mouseHook)
        {
            if (m_mouseHooks == null)
                m_mouseHooks = new List<ThreadMouseProc>();
            m_mouseHooks.Add(mouseHook);
            if (m_mouseHooks.Count == 1)
            {
                // Installed for the current thread only, and only when the first callback
                // registers; later callbacks share this hook.
                m_hMouseHook = UnsafeNativeMethods.SetWindowsHookEx(HookType.MOUSE, m_mouseProc, IntPtr.Zero, GaltaVan.WinInterop.Kernel.UnsafeNativeMethods.GetCurrentThreadId());
            }
        }

        private static void RemoveMouseHook(ThreadMouseProc mouseHook)
        {
            if (m_mouseHooks == null)
                m_mouseHooks = new List<ThreadMouseProc>();
            // Delegates built from the same method on the same instance compare equal, so the new
            // delegate passed by CheckVisible or Dispose removes the one added earlier.
            m_mouseHooks.Remove(mouseHook);

            // The hook is removed once the last callback on this thread is gone.
            if (m_mouseHooks.Count == 0)
            {
                if (m_hMouseHook != IntPtr.Zero)
                    UnsafeNativeMethods.UnhookWindowsHookEx(m_hMouseHook);

                m_hMouseHook = IntPtr.Zero;
            }
        }
        #endregion
        
        #region Public methods
        public void ResetMouseEvents() {
            m_mouseEntered = false;
            m_mouseLeft = false;
            m_anyMouseLeft = false;
            m_hasHovered = false;
            // Clearing the flags and re-checking makes Enter fire again if the cursor is already
            // over the control.
            CheckCursorPosition();
        }
        
        public bool MouseEntered {
            get { return m_mouseEntered; }
        }
        #endregion

        #region Protected methods
        protected virtual bool AllowClick(Control ctrl) {
            return ctrl is LinkLabel;
        }

        protected virtual void OnMouseEnter(EventArgs e)
        {
            if (MouseEnter != null)
                MouseEnter(this, e);
        }

        protected virtual void OnMouseHover(EventArgs e)
        {
            if (MouseHover != null)
                MouseHover(this, e);
        }

        protected virtual void OnMouseLeave(CancelEventArgs e)
        {
            if (MouseLeave != null)
                MouseLeave(this, e);
        }

        protected virtual void OnMouseClick(ControlEventArgs e)
        {
            if (MouseClick != null)
                MouseClick(this, e);
        }
        #endregion

        #region Private methods
        private void CheckVisible() {
            bool isVisible = m_control.Visible;

            // Acts only on a change, so the hook and the Idle handler are added once when shown
            // and removed once when hidden.
            if (isVisible != m_visible) {
                m_visible = isVisible;
                if (m_visible) {
                    Application.Idle += new EventHandler(Application_Idle);
                    
                    AddMouseHook(MouseHook);
                    
                    ResetMouseEvents();
                }
                else {
                    RemoveMouseHook(MouseHook);
                    Application.Idle -= new EventHandler(Application_Idle);
                }
            }
        }

        private bool IsTrackedControl(Control childControl) {
            while (childControl != null && childControl != m_control)
                childControl = childControl.Parent;
            
            // True for m_control itself or any descendant; null gives false.
            return (childControl != null);
        }

        private static Control ControlFromPoint(Point pt) {            
            IntPtr hWindow = UnsafeNativeMethods.WindowFromPoint(
                new GaltaVan.WinInterop.Gdi.POINT(pt.X, pt.Y));

            if (hWindow != IntPtr.Zero)
                return Control.FromChildHandle(hWindow);
            else
                return null;
        }

        public bool IsMouseOver()
        {
            Point pt = Cursor.Position;
            if (m_control.Visible)
            {
                Control ctrl = ControlFromPoint(pt);
                while(ctrl != null && ctrl != m_control)
                {
                    ctrl = ctrl.Parent;
                }
                return ctrl != null;
            }
            return false;
        }

        private void CheckCursorPosition() {
            Point cursorPos = Cursor.Position;
            bool contains = IsMouseOver();

            bool containsAdditional = false;
            // Hit areas count only before the mouse has entered or left since the last reset; e.g.
            // a cursor inside a hit area but outside the control holds Leave back until it first
            // enters the control.
            if (!contains && !m_mouseEntered && !m_anyMouseLeft) {
                foreach (Rectangle r in m_hitAreas) {
                    if (r.Contains(cursorPos))
                        containsAdditional = true;
                }
            }

            if (contains) {
                if (!m_mouseEntered) {
                    m_mouseEntered = true;
                    m_mouseLeft = false;
                    OnMouseEnter(EventArgs.Empty);
                }

                UpdateHoverTimer();
            }
            else if (!m_mouseLeft && !containsAdditional) {
                // With no handlers the leave is applied directly; if a handler cancels, the flags
                // stay as they are and Leave is raised again on the next check.
                if (this.MouseLeave != null)
                {
                    CancelEventArgs ce = new CancelEventArgs();
                    OnMouseLeave(ce);
                    if (ce.Cancel)
                        return;
                    
                }

                m_mouseEntered = false;
                m_hasHovered = false;
                m_mouseLeft = true;
                m_anyMouseLeft = true;
                
                UpdateHoverTimer();
            }
        }

        private void UpdateHoverTimer() {
            // No timer is needed outside the control or after hover has fired once for this entry.
            if (!m_mouseEntered || m_hasHovered) {
                if (m_hoverTimer != null) {
                    m_hoverTimer.Dispose();
                    m_hoverTimer = null;
                    m_hoverRect = Rectangle.Empty;
                }
            }
            else {
                Point cursorPt = Cursor.Position;

                // Small moves inside the hover rectangle leave the running timer alone; moving out
                // restarts it around the new position.
                if (!m_hoverRect.IsEmpty && m_hoverRect.Contains(cursorPt))
                    return; // Timer already running and we still have hovered
                            // above the display width and height of the hover box.

                if (m_hoverTimer != null)
                    m_hoverTimer.Stop();
                else {
                    m_hoverTimer = new Timer();
                    m_hoverTimer.Tick += new EventHandler(hoverTimer_Tick);
                }

                m_hoverTimer.Interval = SystemInformation.MouseHoverTime;
                
                Point cursorPos = Cursor.Position;
                Size hoverSize = SystemInformation.MouseHoverSize;

                // Centres the rectangle on the cursor; e.g. a 4×4 hover size at (100, 50) gives
                // (98, 48, 4, 4).
                m_hoverRect = new Rectangle(cursorPos.X - hoverSize.Width / 2,
                                            cursorPos.Y - hoverSize.Height / 2,
                                            hoverSize.Width, hoverSize.Height);

                m_hoverTimer.Start();
            }
        }
        #endregion

        private void hoverTimer_Tick(object sender, EventArgs e) {
            Point cursorPt = Cursor.Position;

            // If the cursor has drifted out, nothing happens and the timer keeps ticking until a
            // later check restarts it; after a hover, m_hasHovered makes UpdateHoverTimer dispose
            // the timer.
            if (m_hoverRect.Contains(cursorPt)) {
                OnMouseHover(EventArgs.Empty);
                m_hasHovered = true;
                UpdateHoverTimer();
            }
        }

        private static IntPtr RealMouseHook(int nCode, IntPtr wParam, IntPtr lParam)
        {
            bool handled = false;
            if (nCode == (int)HookCode.ACTION)
            {
                // Copied to an array so callbacks can register or unregister while dispatch runs.
                ThreadMouseProc[] mouseHooks = m_mouseHooks.ToArray();
                foreach(ThreadMouseProc mouseHook in mouseHooks)
                {
                    handled = mouseHook(nCode, wParam, lParam);
                    if (handled)
                        break;
                }
            }

            // The first callback returning true stops dispatch, and the nonzero result keeps the
            // message from its window; otherwise the message goes on to the next hook.
            if (!handled)
                return UnsafeNativeMethods.CallNextHookEx(m_hMouseHook, nCode, wParam, lParam);
            else
                return new IntPtr(1);            
        }
        
        private bool MouseHook(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode == (int)HookCode.ACTION)
            {
                // For a WH_MOUSE hook, wParam holds the mouse message identifier.
                int value = (int)wParam;
                switch (value) {
                    case WINMSG.WM_LBUTTONDOWN:
                    case WINMSG.WM_MBUTTONDOWN:
                    case WINMSG.WM_RBUTTONDOWN:
                        // A button press over the tracked tree raises MouseClick with the control
                        // under the cursor.
                        Control ctrl = ControlFromPoint(Cursor.Position);
                        if (IsTrackedControl(ctrl))
                            OnMouseClick(new ControlEventArgs(ctrl));
                        break;
                    case WINMSG.WM_MOUSEWHEEL:
                        Control ctrl2 = ControlFromPoint(Cursor.Position);
                        if (IsTrackedControl(ctrl2))
                        {
                            MOUSEHOOKSTRUCTEX mh =
                                (MOUSEHOOKSTRUCTEX)Marshal.PtrToStructure(lParam, typeof(MOUSEHOOKSTRUCTEX));
                                                        
                            // The wheel delta sits in the high word of mouseData; the arithmetic
                            // shift keeps its sign, e.g. -120.
                            int wheelDelta = mh.mouseData >> 16;

                            // hwnd is the window the message is bound for, which can differ from
                            // the control under the cursor.
                            Control activeCtrl = Control.FromChildHandle(mh.MOUSEHOOKSTRUCT.hwnd);
                            // Reposts the wheel to the control under the cursor with the delta in
                            // the high word of wParam and the screen x and y packed into lParam,
                            // then swallows the original.
                            if (!IsTrackedControl(activeCtrl)) {
                                // Inactive window that did not handle mouse wheel
                                // route the mouse wheel to the control under the
                                // mouse.
                                UnsafeNativeMethods.PostMessage(ctrl2.Handle, WINMSG.WM_MOUSEWHEEL, 
                                    (wheelDelta << 16), 
                                    mh.MOUSEHOOKSTRUCT.pt.x + (mh.MOUSEHOOKSTRUCT.pt.y << 16));
                                
                                // Return true to swallow the mouse wheel for
                                // the inactive window
                                return true;
                            }                            
                        }

                        break;
                }
                // Runs on each mouse action except a swallowed wheel, so enter, leave and hover
                // follow the cursor between idle checks.
                CheckCursorPosition();
            }
            return false;            
        }

        private void Application_Idle(object sender, EventArgs e) {
            // Idle also catches visibility changes and cursor moves over windows of other threads,
            // which this thread's hook does not see.
            CheckVisible();
            CheckCursorPosition();
        }

        public void Dispose() {            
            // Undoes what CheckVisible and the constructor subscribed, and releases the hover
            // timer.
            RemoveMouseHook(MouseHook);

            m_control.VisibleChanged -= new EventHandler(control_VisibleChanged);
            Application.Idle -= new EventHandler(Application_Idle);
            if (m_hoverTimer != null)
                m_hoverTimer.Dispose();
        }

        public void SetAdditionalHitAreas(Rectangle[] hitAreas) {
            // Clones the array so later changes to the caller's copy have no effect; null clears
            // the areas. They are compared with Cursor.Position, so they are in screen
            // coordinates.
            m_hitAreas = (hitAreas != null) ? (Rectangle[]) hitAreas.Clone() : ArrayUtilities<Rectangle>.Empty;
        }
    }
}
