/*
 * Keeps the current unmanaged resource, resource instance and view kind for a session, and raises
 * Changed3 and Closed when a session change clears them. View-state save and restore is delegated
 * to sessionHost.ViewStateStore.
 */
using System;

using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace App.Views
{
    public partial class SessionPresenter : ComparisonPresenter, ISessionPresenter, IBrowserPresenter, IDisposable
    {
        public event EventHandler Changed3;

        public event EventHandler Closed;

        public override ParentPresenter CreateViewState()
        {
            return sessionHost.ViewStateStore.CreateViewState();
        }

        public override void ApplyViewState(ParentPresenter viewState)
        {
            sessionHost.ViewStateStore.ApplyViewState(viewState);
        }

        private void OnClosed(EventArgs e)
        {
            if (Closed != null)
                Closed(this, e);
        }

        private void OnChanged3(EventArgs e)
        {
            if (Changed3 != null)
                Changed3(this, e);
        }

        /// <summary>
        /// Both fields are cleared before either event is raised, so handlers see the cleared
        /// state. Each event fires only if its field was non-null beforehand; for example, with a
        /// resource but no instance selected, only Changed3 is raised.
        /// </summary>
        protected internal override void SessionChanged()
        {
            bool hadResource = unmanagedResource != null;
            bool hadInstance = resourceInstance != null;
            unmanagedResource = null;
            resourceInstance = null;
            if (hadResource)
                RaiseEvent(Changed3, EventArgs.Empty);
            if (hadInstance)
                RaiseEvent(Closed, EventArgs.Empty);
        }

        public ResourceInstanceBase Changed
        {
            get { return resourceInstance; }
            // Assigning routes through SelectInstance with a null second argument rather than
            // setting resourceInstance directly.
            set { SelectInstance(value, null); }
        }

        public UnmanagedResource ComparisonSnapshot
        {
            get { return unmanagedResource; }
        }

        public ResourceViewKind HasNewAndRemovedData
        {
            // Returns the stored viewKind value.
            get { return viewKind; }
        }
    }
}
