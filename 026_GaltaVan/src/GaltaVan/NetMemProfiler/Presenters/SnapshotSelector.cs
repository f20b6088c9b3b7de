/*
 * Keeps the snapshot, comparison snapshot, runtime and app-domain pickers of a snapshot selector
 * view in step with a ProfilerComparison. The constructor fills the view, then subscribes to
 * comparison, selection and settings events, and Dispose removes the same subscriptions. Every
 * rebuild runs inside updatingState, so the selection changes it makes are not echoed back. A user
 * change to the shared SnapshotSelection is queued to UpdateComparison, which corrects the pair
 * and pushes it to the main view. Runtime and app-domain changes from an active session come in
 * through the Session setter's subscriptions and are deferred onto the main view's update queue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.Runtime;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public partial class SnapshotSelector : IDisposable
    {
        private static readonly ILogger logger = LoggerManager.GetLogger( "GaltaVan.NetMemProfiler.Presenters.SnapshotSelector" );

        private ProfilerComparison comparison;
        private ISnapshotSelectorView view;
        /// <summary>
        /// Selection object shared with the view through data binding. Its PropertyChanged event is
        /// what drives UpdateComparison.
        /// </summary>
        private SnapshotSelection selection = new SnapshotSelection();
        private ProfilerSession session;
        /// <summary>
        /// While an update is in progress, OnSelectionPropertyChanged ignores selection changes.
        /// </summary>
        private UpdatingState updatingState = new UpdatingState();
        /// <summary>
        /// Every SnapshotItem created by the last rebuild. The items are kept here so they can be
        /// disposed together and found by header.
        /// </summary>
        private List<SnapshotItem> snapshotItems = new List<SnapshotItem>();
        private bool isDisposed;

        private delegate void UpdateComparisonDelegate( bool selectedSnapshotChanged );

        public SnapshotSelector( IMainView mainView, ISnapshotSelectorView view )
        {
            ArgumentChecker.CheckNotNull( mainView, "mainView" );
            ArgumentChecker.CheckNotNull( view, "view" );

            this.mainView = mainView;
            this.comparison = this.mainView.Comparison;
            this.view = view;
            // The selection is handed to the view before any items exist; UpdateSnapshots later
            // sets its values.
            this.view.Selection = selection;
            this.view.FilterExpandedChanged += OnFilterExpandedChanged;

            // Assigning through the property, rather than the field, attaches the session's change
            // events.
            Session = comparison.PrimarySession;

            // The views are filled before the event subscriptions below, so this initial fill
            // cannot trigger any of the handlers.
            UpdateSnapshots();
            UpdateRuntimes();
            UpdateAppDomains();
            UpdateFilterAvailability();

            this.view.FilterExpanded = false;

            comparison.PrimarySessionChanged += OnPrimarySessionChanged;
            comparison.ComparedSnapshotsChanged += OnComparedSnapshotsChanged;
            selection.PropertyChanged += OnSelectionPropertyChanged;
            ( (ProfilerApplicationCore)this.mainView.Application ).DefaultSettings.SettingsChanged += OnDefaultSettingsChanged;
        }

        private void OnDefaultSettingsChanged( object sender, EventArgs e )
        {
            UpdateFilterAvailability();
        }

        /// <summary>
        /// Matches by reference, not by Equals, so the header instance must be the one the item was
        /// built with. The result is null if no item holds it.
        /// </summary>
        private SnapshotItem FindSnapshotItem( SnapshotHeader header )
        {
            return snapshotItems.Find( item => ReferenceEquals( item.Header, header ) );
        }

        /// <summary>
        /// Brings the comparison snapshot in line with the selection and sends both to the main
        /// view. If the selected snapshot changed and its SnapshotGC equals the value 4, the
        /// comparison resets to the empty snapshot. If the comparison's number is not below the
        /// selected one, it moves to the previous snapshot. For example, with snapshot 5 selected
        /// and snapshot 7 as comparison, 5 &lt;= 7, so the comparison becomes the nearest earlier
        /// snapshot.
        /// </summary>
        private void UpdateComparison( bool selectedSnapshotChanged )
        {
            SnapshotItem selectedItem = selection.SelectedSnapshot;
            SnapshotItem comparisonItem = selection.ComparisonSnapshot;
            bool comparisonChanged = false;

            if ( selectedSnapshotChanged && selectedItem.Header.SnapshotGC == (SnapshotCollection)4 )
            {
                comparisonItem = FindSnapshotItem( SnapshotHeader.Empty );
                comparisonChanged = true;
            }

            if ( selectedItem.Header.SnapShotNumber <= comparisonItem.Header.SnapShotNumber )
            {
                comparisonItem = FindPreviousSnapshotItem( selectedItem );
                comparisonChanged = true;
            }

            if ( comparisonChanged )
            {
                // Writing the corrected comparison back raises PropertyChanged. The update scope
                // stops that from queuing another UpdateComparison.
                using ( updatingState.BeginUpdate() )
                {
                    selection.ComparisonSnapshot = comparisonItem;
                }
            }

            // A runtime or app domain of null in the selection item means "all". In that case the
            // comparison's current runtime or app domain is sent instead.
            mainView.SetComparison( selectedItem.Header, comparisonItem.Header,
                selection.SelectedRuntime != null ? selection.SelectedRuntime.Runtime : comparison.ComparisonRuntime,
                selection.SelectedAppDomain != null ? selection.SelectedAppDomain.AppDomain : comparison.ComparisonAppDomain );
        }

        /// <summary>
        /// Returns the item for the last header, in GetSnapshotHeaders order, whose number is below
        /// the given item's. It falls back to the empty-snapshot item when no header qualifies.
        /// </summary>
        private SnapshotItem FindPreviousSnapshotItem( SnapshotItem item )
        {
            SnapshotHeader[] headers = GetSnapshotHeaders();
            SnapshotItem previousItem = FindSnapshotItem( SnapshotHeader.Empty );
            for ( int index = 0; index < headers.Length; index++ )
            {
                if ( headers[ index ].SnapShotNumber < item.Header.SnapShotNumber )
                    previousItem = FindSnapshotItem( headers[ index ] );
            }

            return previousItem;
        }

        /// <summary>
        /// Rebuilds every snapshot item and both lists. Headers are walked from last to first, so
        /// the lists show them in reverse order. Only snapshots numbered below the primary one are
        /// offered for comparison. If the primary or comparison snapshot is not among the session
        /// headers, an extra item with the true flag is appended for it. The comparison list then
        /// ends with an entry for SnapshotHeader.Empty in every case.
        /// </summary>
        internal void UpdateSnapshots()
        {
            using ( updatingState.BeginUpdate() )
            {
                SnapshotHeader[] headers = GetSnapshotHeaders();
                SnapshotHeader primarySnapshot = comparison.PrimarySnapshot;
                SnapshotHeader comparisonSnapshot = comparison.ComparisonSnapshot;
                SnapshotItem selectedItem = null;
                SnapshotItem comparisonItem = null;
                List<SnapshotItem> items = new List<SnapshotItem>();
                List<SnapshotItem> comparisonItems = new List<SnapshotItem>();

                // The previous items are disposed before new ones are made, so no item from an
                // earlier rebuild survives in snapshotItems.
                ClearSnapshotItems();

                for ( int index = headers.Length - 1; index >= 0; index-- )
                {
                    SnapshotHeader header = headers[ index ];
                    SnapshotItem item = new SnapshotItem( this, header, false );
                    if ( primarySnapshot.Equals( header ) )
                        selectedItem = item;
                    items.Add( item );

                    if ( header.SnapShotNumber < primarySnapshot.SnapShotNumber )
                    {
                        if ( comparisonSnapshot.Equals( header ) )
                            comparisonItem = item;
                        comparisonItems.Add( item );
                    }

                    snapshotItems.Add( item );
                }

                if ( selectedItem == null )
                {
                    SnapshotItem item = new SnapshotItem( this, primarySnapshot, true );
                    selectedItem = item;
                    items.Add( item );
                    snapshotItems.Add( item );
                }

                bool isEmptyComparison = false;
                if ( comparisonItem == null )
                {
                    // This is a reference comparison, so only the shared Empty instance counts.
                    // When it is the comparison, the item created next already serves as the empty
                    // entry and no second one is added.
                    isEmptyComparison = ReferenceEquals( comparisonSnapshot, SnapshotHeader.Empty );
                    SnapshotItem item = new SnapshotItem( this, comparisonSnapshot, true );
                    comparisonItem = item;
                    comparisonItems.Add( item );
                    snapshotItems.Add( item );
                }

                if ( !isEmptyComparison )
                {
                    SnapshotItem emptyItem = new SnapshotItem( this, SnapshotHeader.Empty, false );
                    comparisonItems.Add( emptyItem );
                    snapshotItems.Add( emptyItem );
                }

                // The lists are set before the selection, so the selected items are already in the
                // combos when the selection is bound.
                view.Snapshots = new ReadOnlyCollection<SnapshotItem>( items );
                view.ComparisonSnapshots = new ReadOnlyCollection<SnapshotItem>( comparisonItems );
                selection.SelectedSnapshot = selectedItem;
                selection.ComparisonSnapshot = comparisonItem;
            }
        }

        private void ClearSnapshotItems()
        {
            foreach ( SnapshotItem item in snapshotItems )
                item.Dispose();
            snapshotItems.Clear();
        }

        /// <summary>
        /// The runtime and app-domain filter needs a session and a comparison that is empty or from
        /// the primary snapshot's session. It also needs more than one runtime or app-domain
        /// tracking turned on.
        /// </summary>
        private bool IsFilterAvailable
        {
            get
            {
                if ( session != null )
                {
                    if ( comparison.ComparisonSnapshot.Equals( SnapshotHeader.Empty ) || comparison.PrimarySnapshot.SameSession( comparison.ComparisonSnapshot ) )
                    {
                        if ( session.GetAllRuntimes().Length > 1 || session.AppDomainTrackerEnabled )
                            return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Fills the runtime picker. The first entry is always the "all runtimes" item with a null
        /// runtime, and it is selected unless some runtime equals the comparison's current runtime.
        /// When filtering is unavailable, that item is the only entry.
        /// </summary>
        private void UpdateRuntimes()
        {
            using ( updatingState.BeginUpdate() )
            {
                if ( IsFilterAvailable )
                {
                    ManagedRuntime[] runtimes = session.GetAllRuntimes();
                    List<RuntimeItem> runtimeItems = new List<RuntimeItem>();
                    RuntimeItem allRuntimesItem = new RuntimeItem( null );
                    runtimeItems.Add( allRuntimesItem );
                    RuntimeItem selectedItem = allRuntimesItem;
                    foreach ( ManagedRuntime runtime in runtimes )
                    {
                        RuntimeItem item = new RuntimeItem( runtime );
                        if ( runtime == comparison.ComparisonRuntime )
                            selectedItem = item;
                        runtimeItems.Add( item );
                    }

                    view.Runtimes = runtimeItems.AsReadOnly();
                    selection.SelectedRuntime = selectedItem;
                }
                else
                {
                    RuntimeItem allRuntimesItem = new RuntimeItem( null );
                    view.Runtimes = new ReadOnlyCollection<RuntimeItem>( new RuntimeItem[] { allRuntimesItem } );
                    selection.SelectedRuntime = allRuntimesItem;
                }
            }
        }

        /// <summary>
        /// Fills the app-domain picker, starting with an "all" item with a null domain. Domains
        /// active in the comparison are added first, skipping nulls. Real-time active domains and
        /// live domains follow, but only those not already in the comparison's active list.
        /// Live-only domains are marked inactive. The entry matching the comparison's app domain is
        /// selected; if several match, the last one wins.
        /// </summary>
        private void UpdateAppDomains()
        {
            using ( updatingState.BeginUpdate() )
            {
                if ( IsFilterAvailable && session.AppDomainTrackerEnabled )
                {
                    ManagedAppDomain[] activeAppDomains = comparison.GetActiveAppDomains();
                    List<AppDomainItem> appDomainItems = new List<AppDomainItem>();
                    AppDomainItem allAppDomainsItem = new AppDomainItem( null, true );
                    appDomainItems.Add( allAppDomainsItem );
                    AppDomainItem selectedItem = allAppDomainsItem;

                    foreach ( ManagedAppDomain appDomain in activeAppDomains )
                    {
                        if ( appDomain != null )
                        {
                            AppDomainItem item = new AppDomainItem( appDomain, true );
                            if ( appDomain == comparison.ComparisonAppDomain )
                                selectedItem = item;
                            appDomainItems.Add( item );
                        }
                    }

                    if ( session.RealTimeData != null )
                    {
                        ManagedAppDomain[] realTimeAppDomains = session.RealTimeData.GetActiveAppDomains();
                        foreach ( ManagedAppDomain appDomain in realTimeAppDomains )
                        {
                            if ( Array.IndexOf<ManagedAppDomain>( activeAppDomains, appDomain ) < 0 )
                            {
                                AppDomainItem item = new AppDomainItem( appDomain, true );
                                if ( appDomain == comparison.ComparisonAppDomain )
                                    selectedItem = item;
                                appDomainItems.Add( item );
                            }
                        }
                    }

                    ManagedAppDomain[] liveAppDomains = comparison.GetLiveAppDomains();
                    foreach ( ManagedAppDomain appDomain in liveAppDomains )
                    {
                        if ( Array.IndexOf<ManagedAppDomain>( activeAppDomains, appDomain ) < 0 )
                        {
                            AppDomainItem item = new AppDomainItem( appDomain, false );
                            if ( appDomain == comparison.ComparisonAppDomain )
                                selectedItem = item;
                            appDomainItems.Add( item );
                        }
                    }

                    view.AppDomains = appDomainItems.AsReadOnly();
                    selection.SelectedAppDomain = selectedItem;
                }
                else
                {
                    AppDomainItem allAppDomainsItem = new AppDomainItem( null, true );
                    view.AppDomains = new ReadOnlyCollection<AppDomainItem>( new AppDomainItem[] { allAppDomainsItem } );
                    selection.SelectedAppDomain = allAppDomainsItem;
                }
            }
        }

        /// <summary>
        /// With no primary session there are no headers, so UpdateSnapshots builds only the
        /// fallback items.
        /// </summary>
        private SnapshotHeader[] GetSnapshotHeaders()
        {
            ProfilerSession primarySession = comparison.PrimarySession;
            if ( primarySession != null )
                return primarySession.SessionFile.GetSnapshotHeaders();

            return new SnapshotHeader[ 0 ];
        }

        internal ProfilerComparison Comparison
        {
            get
            {
                return comparison;
            }
        }

        private ProfilerSession Session
        {
            get
            {
                return session;
            }
            // Moves the snapshot, runtime and real-time app-domain handlers from the old session
            // to the new one. Runtime and app-domain events exist only on an ActiveSession with
            // real-time data. Detaching first keeps a replaced session from still calling into
            // this selector. Assigning null, as Dispose does, only detaches.
            set
            {
                if ( value != session )
                {
                    if ( session != null )
                    {
                        session.SessionFile.SnapshotsChanged -= OnSnapshotsChanged;
                        ActiveSession activeSession = session as ActiveSession;
                        if ( activeSession != null )
                        {
                            activeSession.RuntimesChanged -= OnRuntimesChanged;
                            FullRealTimeData realTimeData = ( (ProfilerSession)activeSession ).RealTimeData;
                            if ( realTimeData != null )
                                realTimeData.ActiveAppDomainsChanged -= OnActiveAppDomainsChanged;
                        }
                    }

                    session = value;

                    if ( session != null )
                    {
                        session.SessionFile.SnapshotsChanged += OnSnapshotsChanged;
                        ActiveSession activeSession = session as ActiveSession;
                        if ( activeSession != null )
                        {
                            activeSession.RuntimesChanged += OnRuntimesChanged;
                            FullRealTimeData realTimeData = ( (ProfilerSession)activeSession ).RealTimeData;
                            if ( realTimeData != null )
                                realTimeData.ActiveAppDomainsChanged += OnActiveAppDomainsChanged;
                        }
                    }
                }
            }
        }

        private void OnRuntimesChanged( object sender, EventArgs e )
        {
            logger.Info( "activeSession_RuntimesChanged enter" );
            // The refresh is posted to the main view's update queue instead of running inside the
            // session event.
            mainView.UpdateQueue.Post( new WaitCallback( UpdateRuntimesCallback ), null );
            logger.Info( "activeSession_RuntimesChanged leave" );
        }

        private void OnActiveAppDomainsChanged( object sender, EventArgs e )
        {
            mainView.UpdateQueue.Post( new WaitCallback( UpdateAppDomainsCallback ), null );
        }

        /// <summary>
        /// Acts only on collapsing. If a specific app domain or thread is still selected, the user
        /// is told and the comparison is reset with no runtime or app-domain filter, so a hidden
        /// filter does not stay in effect.
        /// </summary>
        private void OnFilterExpandedChanged( object sender, EventArgs e )
        {
            if ( view.FilterExpanded )
                return;

            if ( ( selection.SelectedAppDomain != null && selection.SelectedAppDomain.AppDomain != null )
                || ( selection.SelectedThread != null && selection.SelectedThread.Thread != null ) )
            {
                MessageHelper.ShowMessage( "appDomainFilterHidden", UIResources.AppDomainFilterHiddenText, UIResources.AppDomainFilterHiddenCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
                mainView.SetComparison( comparison.PrimarySnapshot, comparison.ComparisonSnapshot, null, null );
            }
        }

        /// <summary>
        /// The change is dispatched through the application's SyncInvoker with BeginInvoke, so
        /// UpdateComparison runs later rather than inside the binding notification. The flag tells
        /// it whether the primary snapshot itself changed.
        /// </summary>
        private void OnSelectionPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            if ( !updatingState.IsUpdating )
            {
                ( (ProfilerApplicationCore)ProfilerServices.ApplicationLocator.GetApplication() ).SyncInvoker.BeginInvoke(
                    new UpdateComparisonDelegate( UpdateComparison ),
                    new object[] { e.PropertyName == "SelectedSnapshot" } );
            }
        }

        /// <summary>
        /// A change to the compared snapshots can alter which runtimes, app domains and filter
        /// states apply, so everything is rebuilt. The order matches the constructor's.
        /// </summary>
        private void OnComparedSnapshotsChanged( object sender, EventArgs e )
        {
            UpdateSnapshots();
            UpdateRuntimes();
            UpdateAppDomains();
            UpdateFilterAvailability();
        }

        private void OnPrimarySessionChanged( object sender, EventArgs e )
        {
            Session = comparison.PrimarySession;
        }

        private void OnSnapshotsChanged( object sender, EventArgs e )
        {
            UpdateSnapshots();
        }

        /// <summary>
        /// Without a session, the filter is offered whenever the default settings'
        /// AppDomainThreadTracking is not its default value. The panel is collapsed before it is
        /// hidden, so it does not reappear expanded when the filter becomes available again.
        /// </summary>
        private void UpdateFilterAvailability()
        {
            bool filterAvailable;
            if ( Session != null )
                filterAvailable = IsFilterAvailable;
            else
                filterAvailable = ( (ProfilerApplicationCore)mainView.Application ).DefaultSettings.AppDomainThreadTracking != default( AppDomainThreadTracking );

            if ( filterAvailable )
            {
                view.FilterAvailable = true;
            }
            else
            {
                view.FilterExpanded = false;
                view.FilterAvailable = false;
            }
        }

        /// <summary>
        /// Availability is refreshed first, because UpdateRuntimes reads the same IsFilterAvailable
        /// test to choose between the full list and the single "all" item.
        /// </summary>
        private void UpdateRuntimesCallback( object state )
        {
            UpdateFilterAvailability();
            UpdateRuntimes();
        }

        private void UpdateAppDomainsCallback( object state )
        {
            UpdateFilterAvailability();
            UpdateAppDomains();
        }

        /// <summary>
        /// Safe to call more than once; only the first call unsubscribes and clears.
        /// </summary>
        public void Dispose()
        {
            if ( !isDisposed )
            {
                isDisposed = true;

                view.FilterExpandedChanged -= OnFilterExpandedChanged;
                comparison.PrimarySessionChanged -= OnPrimarySessionChanged;
                comparison.ComparedSnapshotsChanged -= OnComparedSnapshotsChanged;
                selection.PropertyChanged -= OnSelectionPropertyChanged;
                ( (ProfilerApplicationCore)mainView.Application ).DefaultSettings.SettingsChanged -= OnDefaultSettingsChanged;

                // Detaches the session handlers through the setter before the items they would
                // rebuild are disposed.
                Session = null;
                ClearSnapshotItems();

                // The combos are emptied so they no longer hold disposed SnapshotItem objects.
                view.Snapshots = new ReadOnlyCollection<SnapshotItem>( ArrayUtilities<SnapshotItem>.Empty );
                view.ComparisonSnapshots = new ReadOnlyCollection<SnapshotItem>( ArrayUtilities<SnapshotItem>.Empty );
            }
        }

        public void Resize( SizeF factor, BoundsSpecified specified )
        {
            view.Resize( factor, specified );
        }
    }

    /// <summary>
    /// One entry in the app-domain picker. A null domain stands for "all app domains". IsActive is
    /// false only for domains that are live but not active in the comparison.
    /// </summary>
    public class AppDomainItem
    {
        private ManagedAppDomain appDomain;
        private bool isActive;

        internal AppDomainItem( ManagedAppDomain appDomain, bool isActive )
        {
            this.appDomain = appDomain;
            this.isActive = isActive;
        }

        public ManagedAppDomain AppDomain
        {
            get
            {
                return appDomain;
            }
        }

        public bool IsActive
        {
            get
            {
                return isActive;
            }
        }

        public override string ToString()
        {
            // Formats as the domain name followed by its id in parentheses, using the profiler's
            // format culture.
            if ( appDomain != null )
                return string.Format( ProfilerFormat.Culture, "{0} ({1})", appDomain.Name, appDomain.Id );

            return UIResources.AllAppDomainsText;
        }
    }

    /// <summary>
    /// One entry in the runtime picker. A null runtime stands for "all runtimes".
    /// </summary>
    public class RuntimeItem
    {
        private ManagedRuntime runtime;

        internal RuntimeItem( ManagedRuntime runtime )
        {
            this.runtime = runtime;
        }

        public ManagedRuntime Runtime
        {
            get
            {
                return runtime;
            }
        }

        public override string ToString()
        {
            if ( runtime != null )
                return string.Format( ProfilerFormat.Culture, ".NET runtime {0}", runtime.Version );

            return UIResources.AllRuntimesText;
        }
    }
}
