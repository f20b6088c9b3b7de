/*
 * Shows the referrers of either a type instance or a resource instance through a browser, exposing
 * its items and selection and forwarding its events. m_instance holds whichever of the two was set
 * last, typed as object. m_allReferrers records whether all referrers were requested. Both setters
 * refresh only when one of these changes, and they pass along whether the instance itself stayed
 * the same.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using GaltaVan.UI;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using t;


namespace App.Memory.Presenters
{
    /// <summary>
    /// Shows the referrers to an instance
    /// </summary>
    internal sealed partial class ReferrersPresenter : ControllerBase, IReferrersPresenter, IBrowserSettings, IDisposable
    {
        private static readonly Logger s_logger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.ReferersPresenter");

        public event EventHandler ItemsChanged;

        public event EventHandler StateChanged;

        public override ViewStateBase CreateSettings()
        {
            return Browser.SaveState();
        }

        public override void ApplySettings(ViewStateBase state)
        {
            Browser.RestoreState(state as ReferrerSettingsState);
        }

        public ReferrerItem[] GetItems()
        {
            return Browser.GetItems();
        }

        public ReferrerItem Selected
        {
            get {
                return Browser.SelectedItem;
            }
        }

		void OnViewUpdateUICommand(object sender, UpdateUICommandEventArgs e)
		{
            if( e.Command == CommandIds.FocusForward )
            {
                if( Browser.SelectedItem != null && !Browser.SelectedItem.IsRecursive )
                    e.CommandUpdater.enable();
				e.Handled = true;
			}
		}

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // && binds tighter than ||, so a resource refreshes without any validity check, while
            // a type instance must be valid.
            if( m_instance is TypeInstance && ((TypeInstance) m_instance).IsValid || m_instance is ResourceInstanceBase )
                RefreshReferrers(true);
        }

        public void SetInstance(TypeInstance instance, bool allReferrers)
        {
            // The object casts make this a reference comparison, so only the same object counts as
            // unchanged.
            if( m_instance != (object) instance || m_allReferrers != allReferrers )
            {
                // sameInstance is true when only m_allReferrers changed, for example when
                // switching the same instance to all referrers.
                bool sameInstance = (object) instance == m_instance;
                m_instance = instance;
                m_allReferrers = allReferrers;
                RefreshReferrers(sameInstance);
            }
        }

        public void SetResource(ResourceInstanceBase resource, bool allReferrers)
        {
            if( m_instance != (object) resource || m_allReferrers != allReferrers )
            {
                bool sameInstance = (object) resource == m_instance;
                m_instance = resource;
                m_allReferrers = allReferrers;
                RefreshReferrers(sameInstance);
            }
        }

        internal bool HasReferrers(ReferrerItem item)
        {
            // A recursive item never reports referrers, which stops expansion at that item.
            if( item.IsRecursive )
                return false;

            TypeInstance instance = item.Instance;
            // An instance has referrers when some are reachable or at least one root referrer was
            // identified.
            return instance != null && (instance.HasReachableReferrers || instance.IdentifiedRootReferrersCount > 0);
        }

        private static Dictionary<TypeInstanceId, bool> GetParentInstances(ReferrerItem item)
        {
            // The values are always true, so the dictionary serves as a set of the ids along the
            // item's parent chain.
            Dictionary<TypeInstanceId, bool> instances = new Dictionary<TypeInstanceId, bool>();
            for( ReferrerItem current = item; current != null; current = current.Parent )
                instances.Add(current.Instance.InstanceId, true);
            return instances;
        }

        public override void Dispose()
        {
            base.Dispose(); 
            
            // The handlers are removed through new delegates, which match the registered ones by
            // target and method.
            Browser.RemoveUpdateUICommandHandler(new UpdateUICommandEventHandler( OnViewUpdateUICommand ));
            Browser.RemoveProcessUICommandHandler(new ProcessUICommandEventHandler(OnViewProcessUICommand));
        }

        /// <summary>
        /// Gets the settings for the referers presenter
        /// </summary>
        public ReferersPresenterSettings Settings
        {
            get {
                return m_settings;
            }
        }

        private void Browser_ItemsChanged(object sender, EventArgs e)
        {
            if( ItemsChanged != null )
                ItemsChanged(this, e);
        }

        private void Browser_StateChanged(object sender, EventArgs e)
        {
            if( StateChanged != null )
                StateChanged(this, e);
        }
    }
}
