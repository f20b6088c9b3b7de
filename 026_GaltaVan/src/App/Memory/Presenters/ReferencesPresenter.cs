/*
 * Presents the references of a chosen root instance through a browser, forwarding its item and
 * state events and saving or restoring its view state. SetInstance and BeginLoad set the instance
 * and the root paths to look for. A settings change refreshes the root paths only while the
 * instance is still valid. Instance sizes arrive asynchronously: only a completion from the
 * current m_sizesAsync request is accepted, its results move from m_pendingSizes to
 * m_instanceSizes, and the browser entries and item sizes are then updated.
 * CancelPendingOperations stops both async operations and clears their pending sets, and Dispose
 * calls it before removing the browser handlers.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;

using GaltaVan.UI;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory;
using t;

#endregion

namespace App.Memory.Presenters 
{
    internal sealed partial class ReferencesPresenter : ControllerBase, IReferencesPresenter, IBrowserSettings, IDisposable
    {
        private static readonly Logger s_logger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.ReferencesPresenter");

        public event EventHandler ItemsChanged;

        public event EventHandler StateChanged;

        public override ViewStateBase CreateSettings()
        {
            return Browser.SaveState();
        }

        public override void ApplySettings(ViewStateBase state)
        {
            Browser.RestoreState(state as ReferenceSettingsState);
        }

        protected internal override void PresenterSettingsChanged(PropertyChangedEventArgs e)
        {
            base.PresenterSettingsChanged(e);
            // Only the AssociateMemory setting is handled here: the browser is told whether memory
            // roots are enabled, and its entries are rebuilt.
            if( e.PropertyName == "AssociateMemory" )
            {
                Browser.EnableMemoryRoots = MainPresenter.IsAssociatedMemoryEnabled();
                Browser.UpdateEntriesSafe();
            }
        }

        private void OnInstanceSizesRetrieved(object sender, OperationCompletedEventArgs<IDictionary<TypeInstanceId, ExtendedSize>> e)
        {
            // A completion from a replaced or cancelled request is ignored, because m_sizesAsync
            // then holds another operation or null.
            if( sender == (object) m_sizesAsync )
            {
                // Clearing the field marks the request as finished before its results are applied.
                m_sizesAsync = null;
                if( e.HasResult )
                {
                    foreach( KeyValuePair<TypeInstanceId, ExtendedSize> pair in e.Result )
                    {
                        m_instanceSizes.Add(pair.Key, pair.Value);
                        m_pendingSizes.Remove(pair.Key);
                    }
                    Browser.UpdateEntriesSafe();
                    UpdateItemSizes();
                    return;
                }
                // Without a result, every pending size is dropped and no sizes are added.
                m_pendingSizes.Clear();
            }
        }

        private void Browser_EntriesChanged(object sender, EventArgs e)
        {
            UpdateItemSizes();
        }

		void OnViewUpdateUICommand(object sender, UpdateUICommandEventArgs e)
		{
            // FocusForward is enabled only for a selected item that is not recursive. The command
            // is marked handled in every case.
            if( e.Command == CommandIds.FocusForward )
            {
                if( Browser.SelectedItem != null && !Browser.SelectedItem.IsRecursive )
                    e.CommandUpdater.enable();
				e.Handled = true;
			}
		}

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Root paths are refreshed only for a still-valid instance. The true argument here
            // differs from the false that SetInstance passes for a new instance.
            if( m_rootInstance != null && m_rootInstance.IsValid )
                RefreshRootPaths(true);
        }

        public void SetInstance(TypeInstance instance)
        {
            // Passing the current instance again does nothing. A different one drops the root
            // paths set by BeginLoad before refreshing.
            if( m_rootInstance != instance )
            {
                m_rootPathsToFind = null;
                m_rootInstance = instance;
                RefreshRootPaths(false);
            }
        }

        public ReferenceItem[] GetSelectedItems()
        {
            return Browser.GetSelectedItems();
        }

        public ReferenceItem SelectedItem
        {
            get {
                return Browser.SelectedItem;
            }
        }

        internal void BeginLoad(TypeInstance instance, ICollection<TypeInstanceId> rootPathsToFind)
        {
            m_pendingInstance = instance;
            m_rootPathsToFind = rootPathsToFind;
            // Held instances are reset only when the list is limited to held instances, and
            // UpdateHeldInstances then receives null.
            if( m_settings.OnlyIncludeHeldInstances )
            {
                m_heldInstances = null;
                UpdateHeldInstances(m_heldInstances);
            }
        }

        private static string GetInstanceName(ProfilerComparison comparison, TypeInstance instance)
        {
            string name;
            string description;
            // Only the name is returned, and the description filled by the formatter is discarded.
            NameFormatter.FormatInstance(comparison, instance, new FormatRequest() { ShowType = true, ShowId = true }, out name, out description);
            return name;
        }

        private void CancelPendingOperations()
        {
            // Each operation is cancelled and its field nulled, so a late size completion fails
            // the sender check in OnInstanceSizesRetrieved.
            if( m_sizesAsync != null )
            {
                m_sizesAsync.Cancel();
                m_sizesAsync = null;
            }
            m_pendingSizes.Clear();

            if( m_retrieveAsync != null )
            {
                m_retrieveAsync.Cancel();
                m_retrieveAsync = null;
            }
            m_pendingItems.Clear();
        }

        public override void Dispose()
        {
            // base.Dispose runs first, then pending operations are cancelled and the browser
            // handlers are removed.
            base.Dispose();
            CancelPendingOperations();
            m_rootPathsToFind = null;

            // Removing through a new delegate works because delegates compare equal when their
            // target and method match.
            Browser.RemoveUpdateUICommandHandler(new UpdateUICommandEventHandler(OnViewUpdateUICommand));
            Browser.RemoveProcessUICommandHandler(new ProcessUICommandEventHandler(OnViewProcessUICommand));
            Browser.EntriesChanged -= new EventHandler(Browser_EntriesChanged);
        }

        public ReferencesPresenterSettings Settings
        {
            get {
                return m_settings;
            }
        }

        private void Browser_ItemsChanged(object sender, EventArgs e)
        {
            // The browser's event is re-raised with this presenter as the sender.
            if( ItemsChanged != null )
                ItemsChanged(this, e);
        }

        private void Browser_StateChanged(object sender, EventArgs e)
        {
            if( StateChanged != null )
                StateChanged(this, e);
        }

        private void OnUpdateRootCommand(object sender, UpdateUICommandEventArgs e)
        {
            // Enabled only when the selected item has a root referrer.
            e.CommandUpdater.Enabled = Browser.SelectedItem != null && Browser.SelectedItem.RootReferrer != null;
            e.Handled = true;
        }
	}
}
