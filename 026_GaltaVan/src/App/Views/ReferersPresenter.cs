/*
 * Presents the objects that refer to a selected item, where the item is either a managed
 * TypeInstance or a tracked ResourceInstanceBase. Both setters store into one shared `instance`
 * field. They call UpdateReferrers when the item or its selected flag changes, telling it whether
 * the item itself stayed the same. Settings changes refresh the list, view state is saved and
 * restored through presenterCore, and view events are re-raised with this presenter as sender.
 */
using System;
using System.ComponentModel;
using X;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.UI;

namespace App.Views
{
    internal sealed partial class ReferersPresenter : ComparisonPresenter, IReferersView, IBrowserPresenter, IDisposable
    {
        static readonly GaltaVan.Diagnostics.Logger log =
            GaltaVan.Diagnostics.LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.ReferersPresenter");

        public event EventHandler Changed5;

        public event EventHandler Refreshed;

        public override ParentPresenter CreateViewState()
        {
            return presenterCore.SaveState();
        }

        public override void ApplyViewState(ParentPresenter state)
        {
            // A state that is not a ReferenceItemView becomes null through `as` before it is
            // passed on.
            presenterCore.RestoreState((object)state as ReferenceItemView);
        }

        public ReferrerNode[] GetItems()
        {
            return presenterCore.GetNodes();
        }

        public ReferrerNode SelectedNode
        {
            get
            {
                return presenterCore.SelectedNode;
            }
        }

        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A TypeInstance must still be valid before the list refreshes, but a resource
            // triggers a refresh with no validity check.
            if ((instance is TypeInstance && ((TypeInstance)instance).IsValid) || instance is ResourceInstanceBase)
            {
                this.UpdateReferrers(true);
            }
        }

        public void SetInstance(TypeInstance instance, bool isSelected)
        {
            // Either a different object or a changed selected flag triggers an update. When only
            // the flag changes, sameInstance is true.
            if (this.instance != (object)instance || this.isSelected != isSelected)
            {
                bool sameInstance = (object)instance == this.instance;
                this.instance = instance;
                this.isSelected = isSelected;
                this.UpdateReferrers(sameInstance);
            }
        }

        public void SetResource(ResourceInstanceBase resource, bool isSelected)
        {
            if (this.instance != (object)resource || this.isSelected != isSelected)
            {
                // This compares against the shared field, so switching from a TypeInstance to a
                // resource, or back, always counts as a new item.
                bool sameInstance = (object)resource == this.instance;
                this.instance = resource;
                this.isSelected = isSelected;
                this.UpdateReferrers(sameInstance);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Only the two UI command handlers are detached here; no operation is cancelled.
            presenterCore.RemoveUpdateUICommandHandler(new UpdateUICommandEventHandler(this.presenterCore_UpdateUICommand));
            presenterCore.RemoveProcessUICommandHandler(new ProcessUICommandEventHandler(this.presenterCore_ProcessUICommand));
        }

        public ReferersPresenterSettings Settings
        {
            get
            {
                return settings;
            }
        }

        private void OnViewChanged(object sender, EventArgs e)
        {
            if (this.Changed5 != null)
            {
                this.Changed5(this, e);
            }
        }

        private void OnViewRefreshed(object sender, EventArgs e)
        {
            if (this.Refreshed != null)
            {
                this.Refreshed(this, e);
            }
        }
    }
}
