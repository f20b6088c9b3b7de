/*
 * Exposes a profiler session's real-time data together with its browser and summary views, and
 * forwards add and remove requests for collected managed types and unmanaged resources to the full
 * real-time data object reached through g.f. Every such request throws InvalidOperationException
 * when that object is null. A session change runs HH after the base handling.
 */
using SharedPresentation;
using GaltaVan;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.RealTime;
using System;
using u;

namespace SharedPresentation
{
    internal sealed partial class RealTimeDataPresenter : ResourcePresenterBase, IRealTimeDataPresenter, IDisposableComponent, IDisposable
    {
        public heY RealTimeData
        {
            get
            {
                return g;
            }
        }

        /// <summary>
        /// The base handler runs first, then HH, so HH sees the base's updated session state.
        /// </summary>
        protected internal override void SessionChanged()
        {
            base.SessionChanged();
            HH();
        }

        private void HandleChange(object sender, EventArgs e)
        {
            H.KS(O);
        }

        private void HandleUpdate(object sender, EventArgs e)
        {
            H.Kh(s);
        }

        public IBrowserHost Browser
        {
            get
            {
                return this.U;
            }
        }

        public ISummaryView Summary
        {
            get
            {
                return a;
            }
        }

        /// <summary>
        /// Fails with InvalidOperationException instead of dropping the type silently when g.f is
        /// null; the three methods below use the same guard.
        /// </summary>
        internal void AddCollectedType(ManagedType b)
        {
            FullRealTimeData fullDat = g.f;
            if (fullDat == null)
                throw new System.InvalidOperationException("Cannot add a collected type when no realtime data exists");

            fullDat.AddCollectedType(b);
        }

        internal void RemoveCollectedType(ManagedType b)
        {
            FullRealTimeData fullDat = g.f;
            if (fullDat == null)
                throw new System.InvalidOperationException("Cannot remove a collected type when no realtime data exists");

            fullDat.RemoveCollectedType(b);
        }

        internal void AddCollectedResource(UnmanagedResource b)
        {
            FullRealTimeData fullDat = g.f;
            if(fullDat == null)
                throw new System.InvalidOperationException("Cannot add a collected resource when no realtime data exists");

            fullDat.AddCollectedResource(b);
        }

        internal void RemoveCollectedResource(UnmanagedResource b)
        {
            FullRealTimeData fullDat = g.f;
            if (fullDat == null)
                throw new System.InvalidOperationException("Cannot remove a collected resource when no realtime data exists");

            fullDat.RemoveCollectedResource(b);
        }
    }
}
