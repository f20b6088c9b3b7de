/*
 * Provides the shared base for the memory profiler's presenters. It exposes the current
 * comparison, session, preferences and presenter host through read-only properties. Most
 * comparison facts are read straight through c, while session-dependent flags fall back to the
 * application's default settings when no session is open. Empty virtual hooks let derived
 * presenters react to session, sync, settings and view changes. A thread-safe
 * PresenterChangedEvent is raised when the attached view reports that it closed. Dispose removes
 * the presenter from its host and detaches from the view.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

using DevExpress.Utils;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Menu;
using DevExpress.XtraGrid.Views.Grid;
using GaltaVan.Drawing;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.UI;
using GaltaVan.UI.Plots;
using GaltaVan.Profiler;

using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace GaltaVan.NetMemProfiler.NetMemProfilerBase
{
	#region PViewBase

	/// <summary>
	/// Abstract base class for all presenters.
	/// </summary>
    public abstract partial class PViewBase : IProfilerPresenter, IDisposable
    {
        /// <summary>
        /// Raises the event through Application.SyncInvoker with this presenter as sender, so
        /// handlers run however the invoker schedules them rather than on the caller's thread.
        /// </summary>
        protected void OnEvent( Delegate theEvent, EventArgs args )
        {
            Application.SyncInvoker.RaiseEvent( theEvent, this, args );
        }

        /// <summary>
        /// The following hooks are empty by default; derived presenters override only the
        /// notifications they care about.
        /// </summary>
        protected internal virtual void SessionChanged()
        {
        }

        protected internal virtual void ProfilerOutOfSync()
        {
        }

        protected internal virtual void ProfilerInSync()
        {
        }

        protected internal virtual void SessionSettingsChanged()
        {
        }

        protected internal virtual void PreferencesChanged()
        {
        }

        protected internal virtual void ActiveViewChanged()
        {
        }

        protected internal virtual void PresenterChanged()
        {
        }

        protected internal virtual void PresenterSettingsChanged( PropertyChangedEventArgs e )
        {
        }

        protected internal virtual void SessionDataChanged()
        {
        }

        public ApplicationPresenter AppPresenter
        {
            get {
                return Application;
            }
        }

        IPresenterHost IProfilerPresenter.Host
        {
            get { return pApp; }
        }

		public NetMemProfilerPresenter MemPresenter
		{
			get { return pApp; }
		}

        /// <summary>
        /// Reads through Comparison, so the session always follows whichever comparison the
        /// presenter currently holds.
        /// </summary>
        public ProfilerSession Session
        {
            get {
                return Comparison.PrimarySession;
            }
        }

        public UserPreferences Preferences
        {
            get
            {
                return pApp.Application.GetPreferences();
            }
        }

        public ProfilerComparison Comparison
		{
            get {
                return c;
            }
        }

        public SnapshotHeader PrimarySnapshot
        {
            get { return c.PrimarySnapshot; }
        }

        public SnapshotHeader ComparisonSnapshot
        {
            get { return c.ComparisonSnapshot; }
        }

        public bool HasComparisonCallStacks
        {
            get { return c.HasComparisonCallStacks; }
        }

        public bool HasInstanceCallStacks
        {
            get { return c.HasInstanceCallStacks; }
        }

        public bool HasNewAndRemovedData
        {
            get { return c.HasNewAndRemovedData; }
        }

        public bool IsPeakComparison
        {
            get { return c.IsPeakComparison; }
        }

        public bool HasFullInstanceTracking
        {
            get { return c.HasFullInstanceTracking; }
        }

        /// <summary>
        /// Uses the open session's own setting when there is one; otherwise it reports the
        /// application's default, which a new session would start with.
        /// </summary>
        public bool DisposeTrackingEnabled
        {
            get
            {
                if (this.Session != null)
                    return this.Session.DisposeTrackerEnabled;
                else
                    return this.MemPresenter.Application.DefaultSettings.EnableDisposeTracker;
            }
        }

        public bool ProfilerAttached
        {
            get
            {
                // With no session the profiler cannot be attached, so this answers false instead
                // of touching a null session.
                if (Session == null)
                    return false;

                return Session.IsAttached;
            }
        }

        public bool DualSessions
        {
            get
            {
                // Checks c for null here, so callers get false rather than an exception when no
                // comparison is set.
                if (this.c == null)
                    return false;
                return this.c.DualSessions;
            }
        }

        public PGridRoot RootPresenter
        {
            get {
                return pApp.PGridRoot;
            }
        }

        public NameProvider NamePro
        {
            get { return pApp.NamePro; }
        }

        public bool HeapUtilizationTracked
        {
            get
            {
                // Same fallback rule as DisposeTrackingEnabled: session setting first, application
                // default otherwise.
                if (this.Session != null)
                    return Session.TrackHeapUtilization;
                else
                    return this.MemPresenter.Application.DefaultSettings.TrackHeapUtilization;
            }
        }

        public bool HasAllocations
        {
            get
            {
                return c.HasAllocations;
            }
        }

        public bool AllocatedRootsAsIdentified
        {
            get
            {
                UserPreferences preferences = this.Preferences;
                // All three conditions must hold: preferences exist, GC handle identification is
                // on, and allocated GC handle roots are to be treated as identified.
                return preferences != null &&
                    preferences.EnableGCHandleIdentification &&
                    preferences.TreatAllocedGCHandleRootsAsIdentified;
                
            }
        }

        public bool GCHandleIdentificationEnabled
        {
            get
            {
                UserPreferences preferences = this.Preferences;
                return preferences != null && preferences.EnableGCHandleIdentification;
            }
        }

        /// <summary>
        /// Custom accessors update the backing delegate without a lock, so subscribers on different
        /// threads cannot lose each other's changes.
        /// </summary>
        public event EventHandler PresenterChangedEvent
		{
			add
			{
                EventHandler handler = PresenterChangedEventValue;
				
				EventHandler previousHandler;
                do
				{
					// Builds the new delegate from the snapshot taken and swaps it in only if the
					// field still holds that snapshot; CompareExchange returns the current value,
					// so a mismatch means another thread changed it and the loop retries with that
					// value.
					previousHandler = handler;
					EventHandler updatedHandler = (EventHandler)Delegate.Combine( previousHandler, value );
                    handler = Interlocked.CompareExchange(
                        ref PresenterChangedEventValue, updatedHandler, previousHandler );
				}
                while ( handler != previousHandler );
			}
			remove
			{
                EventHandler handler = PresenterChangedEventValue;

				EventHandler previousHandler;
                do
				{
					previousHandler = handler;
					// Delegate.Remove returns null once the last handler is removed, which leaves
					// the field null and the event silent.
					EventHandler updatedHandler = (EventHandler)Delegate.Remove( previousHandler, value );
                    handler = Interlocked.CompareExchange(
                        ref PresenterChangedEventValue, updatedHandler, previousHandler );
				}
                while ( handler != previousHandler );
			}
		}


        public virtual void UpdateUICommands()
        {
            if (this.View != null)
                View.UpdatePresenterCommands();
        }



        public virtual bool IsActivePresenter
        {
            get
            {
                // A presenter with no view is treated as active.
                if (this.View == null)
                    return true;
                else
                    return View.IsActivePresenter;
			}
		}

        protected virtual void OnPresenterChanged(EventArgs e)
		{
            // Subscribers always receive EventArgs.Empty, whatever argument is passed in.
            if (PresenterChangedEventValue != null)
                PresenterChangedEventValue(this, EventArgs.Empty);
		}

        protected void RaisePresenterChanged()
		{
			OnPresenterChanged(EventArgs.Empty);
		}

        #region IPresenterStorage members

        public virtual ViewState GetState()
        {
            // By default we return null
            return null;
        }

        /// <summary>
        /// Pairs with GetState: the only state this base presenter accepts is the null it produces,
        /// and any non-null state makes it throw.
        /// </summary>
        public virtual void SetState(ViewState state)
        {
            if (state != null)
                throw new InvalidOperationException("Invalid viewState provided.");
        }

        #endregion

        #region IDisposable members

        /// <summary>
        /// Disposes the presenter and all of its resources.
        /// </summary>
        public virtual void Dispose()
        {
            // Reads pApp into a local once so the null check and the RemovePresenter call use the
            // same reference.
            NetMemProfilerPresenter pApp = this.pApp;
            if (pApp != null)
                pApp.RemovePresenter(this);

            // Unsubscribing with a new delegate works because delegates compare equal when their
            // target and method match.
            if (this.View != null)
                View.Closed -= new EventHandler(View_Closed);
        }

		void View_Closed(object sender, EventArgs e)
		{
			// Raises the change only when the sender reports that it is actually closed.
			if(((IView)sender).IsClosed)
			{
				RaisePresenterChanged();
			}
		}

		#endregion
        #region Private Members

        private void PresenterSettings_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // Routes settings property changes to the overridable hook so derived presenters can
            // handle them.
            this.PresenterSettingsChanged(e);
        }

        #endregion // Private Members
    }

    #endregion // PViewBase
}
