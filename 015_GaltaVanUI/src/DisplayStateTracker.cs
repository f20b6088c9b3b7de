/*
 * Keeps a static set of the controls currently treated as visible, for whole control trees
 * registered through TrackForm. Tracking hooks each control's ControlAdded, ControlRemoved,
 * Disposed and VisibleChanged events, so controls added later are picked up and removed or
 * disposed ones are dropped. Entering or leaving the set calls OnShow or OnHide on controls that
 * implement IDisplayStateListener and invokes any handlers registered for that control. For MDI
 * containers, UsingFilledMdiChildren makes only the active child count as visible.
 */
namespace GaltaVan.UI
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows.Forms;

    public static class DisplayStateTracker
    {
        /// <summary>
        /// Read only when an MDI child is activated, so changing it has no effect until the next
        /// activation.
        /// </summary>
        static bool usingFilledMdiChildren;

        /// <summary>
        /// Maps each control to itself; membership alone is the visible state that IsVisible
        /// returns.
        /// </summary>
        static System.Collections.Hashtable visibleControls = new System.Collections.Hashtable();
        /// <summary>
        /// Controls whose events are hooked; prevents subscribing twice when a control is reached
        /// again.
        /// </summary>
        static Dictionary<Control, bool> m_trackedControls = new Dictionary<Control, bool>();
        /// <summary>
        /// Maps a control to its combined DisplayStateEventHandler. A missing key reads as null,
        /// and combining a delegate with null just yields the delegate.
        /// </summary>
        static Hashtable changeListeners = new Hashtable();

        public static void TrackForm(Control topLevelForm)
        {
            AddControl(topLevelForm);
        }

        public static bool UsingFilledMdiChildren
        {
            get { return usingFilledMdiChildren; }
            set
            {
                if (value != usingFilledMdiChildren)
                {
                    usingFilledMdiChildren = value;
                }
            }
        }

        /// <summary>
        /// The first registration for a control also hooks its Disposed event, so all its handlers
        /// are dropped with it.
        /// </summary>
        public static void AddOnDisplayStateChanged(Control ctrl, DisplayStateEventHandler e)
        {
            if (!changeListeners.Contains(ctrl))
                ctrl.Disposed += changeListenerCtrl_Disposed;

            changeListeners[ctrl] = (DisplayStateEventHandler)(changeListeners[ctrl]) + e;
        }

        static void changeListenerCtrl_Disposed(object sender, EventArgs e)
        {
            Control ctrl = (Control)sender;
            if (changeListeners.Contains(ctrl))
            {
                changeListeners.Remove(ctrl);
                ctrl.Disposed -= changeListenerCtrl_Disposed;
            }
        }

        public static void RemoveOnDisplayStateChanged(Control ctrl, DisplayStateEventHandler e)
        {
            DisplayStateEventHandler stateHandler = changeListeners[ctrl] as DisplayStateEventHandler;
            if (stateHandler != null)
            {
                stateHandler -= e;

                // Delegate subtraction yields null once the last handler is gone; the entry and
                // the Disposed hook are then removed as well.
                if (stateHandler != null)
                {
                    changeListeners[ctrl] = stateHandler;
                }
                else
                {
                    changeListeners.Remove(ctrl);
                    ctrl.Disposed -= changeListenerCtrl_Disposed;
                }
            }
        }

        public static bool IsVisible(Control ctrl)
        {
            return visibleControls.Contains(ctrl);
        }

        /// <summary>
        /// Registers a control and, recursively, its current children. Disposed or already tracked
        /// controls are skipped, which also ends the recursion there.
        /// </summary>
        static void AddControl(Control ctrl)
        {
            if (!ctrl.IsDisposed && !m_trackedControls.ContainsKey(ctrl))
            {
                ctrl.ControlAdded += new ControlEventHandler(ctrl_ControlAdded);
                ctrl.ControlRemoved += new ControlEventHandler(ctrl_ControlRemoved);
                ctrl.Disposed += new EventHandler(ctrl_Disposed);
                ctrl.VisibleChanged += new EventHandler(ctrl_VisibleChanged);
                Form parentForm = ctrl as Form;
                if (parentForm != null)
                {
                    // MDI state is checked only at registration, so a form that becomes an MDI
                    // container later is not hooked.
                    if (parentForm.IsMdiContainer)
                        parentForm.MdiChildActivate += new EventHandler(form_MdiChildActivate);
                }

                m_trackedControls.Add(ctrl, true);

                // Not recursive, because the loop below registers and checks each child itself. In
                // WinForms, Visible is false when any parent is hidden, so a hidden subtree stays
                // out of the set.
                if (ctrl.Visible)
                    ControlShown(ctrl, false);


                for (int i = 0; i < ctrl.Controls.Count; i++)
                    AddControl(ctrl.Controls[i]);
            }
        }

        /// <summary>
        /// Hides the control and its visible descendants first, so listeners get their hide
        /// notifications while still hooked. It then unhooks the control and recurses into all
        /// children.
        /// </summary>
        static void RemoveControl(Control ctrl, bool disposed)
        {
            if (visibleControls.Contains(ctrl))
                ControlHidden(ctrl, true);

            if (m_trackedControls.ContainsKey(ctrl))
            {
                ctrl.ControlAdded -= ctrl_ControlAdded;
                ctrl.ControlRemoved -= ctrl_ControlRemoved;
                ctrl.Disposed -= ctrl_Disposed;
                ctrl.VisibleChanged -= ctrl_VisibleChanged;

                Form parentForm = ctrl as Form;
                if (parentForm != null && parentForm.IsMdiContainer)
                    parentForm.MdiChildActivate -= form_MdiChildActivate;

                m_trackedControls.Remove(ctrl);
            }

            for (int i = 0; i < ctrl.Controls.Count; i++)
                RemoveControl(ctrl.Controls[i], disposed);
        }

        static void ctrl_ControlAdded(object sender, ControlEventArgs e)
        {
            AddControl(e.Control);
        }

        static void ctrl_ControlRemoved(object sender, ControlEventArgs e)
        {
            RemoveControl(e.Control, false);
        }

        static void ctrl_Disposed(object sender, EventArgs e)
        {
            Control ctrl = (Control)sender;

            // Control will not be visible
            RemoveControl(ctrl, true);
        }

        /// <summary>
        /// Adds the control and notifies its listeners before any children, so parents are always
        /// reported before their children.
        /// </summary>
        static void ControlShown(Control ctrl, bool recurse)
        {
            if (!visibleControls.Contains(ctrl))
            {
                visibleControls.Add(ctrl, ctrl);

                if (ctrl is IDisplayStateListener)
                    ((IDisplayStateListener)ctrl).OnShow();                

                DisplayStateEventHandler stateHandler = changeListeners[ctrl] as DisplayStateEventHandler;
                if (stateHandler != null)
                {
                    stateHandler(null, new DisplayStateEventArgs(ctrl, true));
                }

                // The visibility trackers pass false because children report their own changes;
                // MDI activation passes true to show a whole subtree at once.
                if (recurse)
                {
                    for (int i = 0; i < ctrl.Controls.Count; i++)
                    {
                        Control child = ctrl.Controls[i];
                        if (child.Visible)
                            ControlShown(child, true);
                    }
                }
            }
        }

        /// <summary>
        /// Descendants leave the set before this control's own notifications run, so when its
        /// OnHide runs, the whole subtree is already hidden.
        /// </summary>
        static void ControlHidden(Control ctrl, bool recurse)
        {
            if ( visibleControls.Contains( ctrl ))
            {
                visibleControls.Remove(ctrl);

                if ( recurse )
                {
                    for( int i = 0; i < ctrl.Controls.Count; i++)
                    {
                        Control child = ctrl.Controls [i];
                        if ( visibleControls.Contains(child))
                            ControlHidden(child, true);
                    }
                }

                // First let the entire hierarchy become invisible and then call the IDisplayStateListener.OnHide()
                if (ctrl is IDisplayStateListener)
                    ((IDisplayStateListener)ctrl).OnHide();
  
                DisplayStateEventHandler stateHandler = changeListeners[ctrl] as DisplayStateEventHandler;
                if (stateHandler != null)
                {
                    stateHandler(ctrl, new DisplayStateEventArgs(ctrl, false));
                }
            }
        }

        /// <summary>
        /// Showing adds only this control, while hiding recurses so that every descendant leaves
        /// the set too.
        /// </summary>
        static void ctrl_VisibleChanged(object sender, EventArgs e)
        {
            Control ctrl = (Control)sender;
            // If the control is disposing/disposed, we can't use the VisibleChanged
            // event. Use the Control.Disposed handler instead.
            if ( ctrl.Disposing || ctrl.IsDisposed )
                return;

            if ( ctrl.Visible)
                ControlShown(ctrl, false);
            else
                ControlHidden(ctrl, true);
        }

        /// <summary>
        /// Example: with three MDI children and the second active, the second and its visible
        /// descendants are shown and the other two subtrees are hidden, whatever their own Visible
        /// values.
        /// </summary>
        static void form_MdiChildActivate(object sender, EventArgs e)
        {
            if ( usingFilledMdiChildren )
            {
                // All mdi children that don't fill the screen will be shown, which will cause
                // wrong results. Only the active mdi child should be visible to the track module.
                Form parent = (Form)sender;
                Form[] children = parent.MdiChildren;
                for( int i = 0; i < children.Length; i++)
                {
                    if ( children[i] == parent.ActiveMdiChild )
                        ControlShown(children[i], true);
                    else
                        ControlHidden(children[i], true);
                }
            }
        }
    }

    /// <summary>
    /// Carries the control whose state changed and whether it entered (true) or left (false) the
    /// visible set.
    /// </summary>
    public sealed class DisplayStateEventArgs
    {
        System.Windows.Forms.Control control;
        bool visible;

        public DisplayStateEventArgs(Control ctrl, bool visible)
        {
            this.control = ctrl;
            this.visible = visible;
        }

        public Control Control
        {
            get { return control; }
        }

        public bool Visible
        {
            get { return visible; }
        }
    }
}
