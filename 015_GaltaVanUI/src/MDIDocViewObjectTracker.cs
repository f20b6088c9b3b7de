/*
 * Notifies listeners about the MDI child window showing a given control: created, activated,
 * deactivated and destroyed. Each added control and listener pair waits in pendingObjects until
 * the control's parent chain reaches an MDI child form; association is retried on every add, every
 * MdiChildActivate and every idle pass, and moves the pair into that form's list in
 * mdiChildObjects while sending viewCreated, plus viewActivated if that form is active. Activation
 * changes send viewDeactivated to the old form's pairs and viewActivated to the new one's.
 * Disposing a tracked control sends viewDestroyed; disposing the form only drops its list.
 */
#region Using directives

using System;
using System.Diagnostics;
using System.Collections;
using System.Windows.Forms;

#endregion

namespace GaltaVan.UI
{
    /// <summary>
    /// Tracks objects shown in MDI child windows and notifies listeners
    /// when their document views are created, activated, deactivated and destroyed.
    /// </summary>
    public class MDIDocViewObjectTracker : IDocumentViewObjectTracker
    {
        #region Fields

        /// <summary>
        /// Pairs one tracked control with the listener to notify; nothing prevents the same control
        /// from appearing in several pairs.
        /// </summary>
        private sealed class ObjectAndListener
        {
            internal object _object;
            internal IDocumentViewObjectListener listener;

            internal ObjectAndListener(object obj,
                                       IDocumentViewObjectListener listener)
            {
                this._object      = obj;
                this.listener = listener;
            }
        }

        Form mdiContainer;
        Form activeMDIChild;
        /// <summary>
        /// Pairs whose control has not yet been found inside an MDI child form.
        /// </summary>
        ArrayList pendingObjects = new ArrayList();
        /// <summary>
        /// Maps each MDI child form to an ArrayList of its pairs; the form's Disposed handler is
        /// hooked when its list is created.
        /// </summary>
        Hashtable mdiChildObjects = new Hashtable();

        /// <summary>
        /// Kept in fields so the exact delegate instances that were added are the ones removed with
        /// -=.
        /// </summary>
        EventHandler mdiContainer_mdiChildActivateHandler;
        EventHandler control_DisposedHandler;
        EventHandler mdiChild_DisposedHandler;

        #endregion

        #region Construction
        public MDIDocViewObjectTracker(Form mdiContainer)
        {
            this.mdiContainer = mdiContainer;
            
            mdiContainer_mdiChildActivateHandler = new EventHandler(
                    mdiContainer_mdiChildActivate);
            control_DisposedHandler = new EventHandler(control_Disposed);
            mdiChild_DisposedHandler = new EventHandler(mdiChild_Disposed);

            mdiContainer.MdiChildActivate += mdiContainer_mdiChildActivateHandler;
            // The idle retry catches controls that get placed into a form later without any
            // activation change.
            SafeApplication.Idle += new EventHandler(application_idle);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Starts at the control itself and walks Parent until it meets a Form with IsMdiChild; a
        /// control not yet placed in a form, or inside a non-MDI window, yields null.
        /// </summary>
        private Form findMDIChild(Control ctrl)
        {
            while (ctrl != null && 
                   !(ctrl is Form && ((Form)ctrl).IsMdiChild))
                ctrl = ctrl.Parent;
            return (Form)ctrl;
        }

        /// <summary>
        /// Returns the MDI child whose list holds a pair for the object, or null when none does.
        /// </summary>
        private Form findTrackingMDIChild(object obj)
        {
            // Linear scan over every form's list. control_Disposed relies on it when the control's
            // parent chain no longer reaches its form.
            foreach (DictionaryEntry entry in mdiChildObjects)
                foreach (ObjectAndListener ol in (ArrayList)entry.Value)
                    if (ol._object == obj)
                        return (Form)entry.Key;
            return null;
        }

        /// <summary>
        /// A form found here gets viewCreated before the pair is stored, and viewActivated only
        /// when it equals activeMDIChild at that moment.
        /// </summary>
        private void associateObjectsWithMDIChild()
        {
            // Convert objects added while we were missing mdiContainer into objects for MDIChild
            for (int i = 0; i < pendingObjects.Count; i++)
            {
                ObjectAndListener ol =
                    (ObjectAndListener)pendingObjects[i];
                Form mdiChild = findMDIChild((Control)ol._object);
                if (mdiChild != null)
                {
                    ol.listener.viewCreated(ol._object);
                    if (mdiChild == activeMDIChild)
                        ol.listener.viewActivated(ol._object);

                    ArrayList mdiChildList =
                        (ArrayList)mdiChildObjects[mdiChild];
                    if (mdiChildList == null)
                    {
                        mdiChildList = new ArrayList(2);
                        // Hooked only when the form gets a new list, so one Disposed hook exists
                        // per list.
                        mdiChild.Disposed += mdiChild_DisposedHandler;
                    }
                    mdiChildList.Add(ol);
                    mdiChildObjects[mdiChild] = mdiChildList;

                    // Remove from pending objects
                    pendingObjects.RemoveAt(i);
                    // Step back after RemoveAt so the element that shifted into slot i is not
                    // skipped.
                    i--;
                }
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Association runs before activeMDIChild is updated, so a newly placed pair in the old
        /// active form gets viewActivated and then viewDeactivated, while one in the new form gets
        /// viewActivated in the loop below.
        /// </summary>
        private void mdiContainer_mdiChildActivate(object source,
                                                   EventArgs e)
        {
            // Associate objects with mdi child window
            associateObjectsWithMDIChild();

            // Send deactive messages for old mdi child
            if (activeMDIChild != null)
            {
                ArrayList mdiChildList =
                    (ArrayList)mdiChildObjects[activeMDIChild];

                if (mdiChildList != null)
                {
                    for (int i = 0; i < mdiChildList.Count; i++)
                    {
                        ObjectAndListener ol = (ObjectAndListener)mdiChildList[i];
                        ol.listener.viewDeactivated(ol._object);
                    }
                }
            }
            // May be null, in which case only deactivations are sent.
            activeMDIChild = mdiContainer.ActiveMdiChild;

            // Send active message for new mdi child
            if (activeMDIChild != null)
            {
                ArrayList mdiChildList =
                    (ArrayList)mdiChildObjects[activeMDIChild];

                if (mdiChildList != null)
                {
                    for (int i = 0; i < mdiChildList.Count; i++)
                    {
                        ObjectAndListener ol = (ObjectAndListener)mdiChildList[i];
                        ol.listener.viewActivated(ol._object);
                    }
                }
            }
        }

        private void application_idle(object source, EventArgs e)
        {
            // Associate objects with mdi child window
            associateObjectsWithMDIChild();
        }

        private void control_Disposed(object source, EventArgs e)
        {
            Control ctrl = (Control)source;
            ctrl.Disposed -= control_DisposedHandler;

            // Backward loop so RemoveAt does not shift unvisited items; every pending pair for
            // this control is dropped, whatever its listener.
            for (int i = pendingObjects.Count; --i >= 0;)
                if (((ObjectAndListener)pendingObjects[i])._object == source)
                    pendingObjects.RemoveAt(i);

            // Find the mdi child window of the control
            Form mdiChild = findMDIChild(ctrl);
            // Falls back to the recorded pairs when the parent chain no longer reaches an MDI
            // child form.
            if (mdiChild == null)
                mdiChild = findTrackingMDIChild(source);

            if (mdiChild != null)
            {
                ArrayList mdiChildList =
                    (ArrayList)mdiChildObjects[mdiChild];

                if (mdiChildList != null)
                {
                    for (int i = mdiChildList.Count; --i >= 0;)
                    {
                        ObjectAndListener ol = (ObjectAndListener)mdiChildList[i];
                        if (ol._object == source)
                        {
                            // Each pair for this control, one per listener, receives viewDestroyed
                            // before it is removed.
                            ol.listener.viewDestroyed(ol._object);
                            mdiChildList.Remove(ol);
                        }
                    }

                    // An emptied list removes the form's entry and its Disposed hook, so a later
                    // association starts a fresh list and hooks again.
                    if (mdiChildList.Count == 0)
                    {
                        mdiChildObjects.Remove(mdiChild);
                        mdiChild.Disposed -= mdiChild_DisposedHandler;
                    }
                }
            }
        }

        /// <summary>
        /// Unhooks each tracked control's Disposed handler, so those controls no longer send
        /// viewDestroyed; listeners receive no notice here.
        /// </summary>
        private void mdiChild_Disposed(object source, EventArgs e)
        {
            Form mdiChild = (Form)source;
            ArrayList mdiChildObjectList = (ArrayList)mdiChildObjects[mdiChild];
            mdiChildObjects.Remove(mdiChild);

            if (mdiChildObjectList != null)
            {
                foreach (ObjectAndListener ol in mdiChildObjectList)
                    ((Control)ol._object).Disposed -= control_DisposedHandler;
            }

            mdiChild.Disposed -= mdiChild_DisposedHandler;
        }

        #endregion

        #region IDocumentViewObjectTracker Members

        public void addListener(
            IDocumentViewObjectListener listener,
            object objInView)
        {
            // Only controls are tracked; any other object only reaches Debug.Assert, which is
            // compiled only into builds defining DEBUG.
            if (objInView is Control)
            {
                Control ctrl = (Control)objInView;
                pendingObjects.Add(
                    new ObjectAndListener(
                    ctrl,
                    listener));
                // Tried at once, so a control already inside an MDI child reports viewCreated, and
                // viewActivated if that form is active, before this call returns.
                associateObjectsWithMDIChild();
                ctrl.Disposed += control_DisposedHandler;
            }
            else
                Debug.Assert(false, "Not supported");
        }

        /// <summary>
        /// Removes only the first pair matching both listener and object, unhooks that control's
        /// Disposed handler once, and reports whether a pair was found; a null list counts as not
        /// found.
        /// </summary>
        private bool removeListener(ArrayList listeners, 
                                    IDocumentViewObjectListener listener, 
                                    object objInView)
        {
            if (listeners == null)
                return false;

            for (int i = 0; i < listeners.Count; i++)
            {
                ObjectAndListener ol = (ObjectAndListener)listeners[i];
                if (ol.listener == listener && ol._object == objInView)
                {
                    ((Control)objInView).Disposed -= control_DisposedHandler;
                    listeners.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks in the form's list first, then in pendingObjects; no listener callback is made.
        /// </summary>
        public void removeListener(IDocumentViewObjectListener listener, object objInView)
        {
            if (objInView is Control)
            {
                Control ctrl = (Control)objInView;
                Form mdiChild = findMDIChild(ctrl);

                // Find child object list
                if (mdiChild != null)
                {
                    ArrayList mdiChildObjectList =
                        (ArrayList)mdiChildObjects[mdiChild];
                    if (removeListener(mdiChildObjectList, listener, objInView))
                        return;
                }

                removeListener(pendingObjects, listener, objInView);
            }
            else
                Debug.Assert(false, "Not supported");
        }

        /// <summary>
        /// True only for a Form that is itself an MDI child; controls inside one give false.
        /// </summary>
        public bool isDocumentView(object obj)
        {
            return obj is Form && ((Form)obj).IsMdiChild;
        }

        /// <summary>
        /// Every level from the control up to and including the active MDI child must be visible
        /// and enabled. For a button in a panel in the active child, the button, panel and child
        /// are checked; if no ancestor is the active child, the walk runs off the top and returns
        /// false.
        /// </summary>
        private bool isAvailable(Control ctrlInView)
        {
            if (ctrlInView != null && ctrlInView.Visible && ctrlInView.Enabled)
            {
                if (ctrlInView == mdiContainer.ActiveMdiChild)
                    return true;
                return isAvailable(ctrlInView.Parent);
            }
            return false;
        }

        public bool isAvailable(object objInView)
        {
            return objInView is Control && isAvailable((Control)objInView);
        }
        
        /// <summary>
        /// Non-control objects and controls outside any MDI child both give null.
        /// </summary>
        public object getDocumentView(object obj)
        {
            if (obj is Control)
                return findMDIChild((Control)obj);
            return null;
        }

        #endregion
    }
}
