/*
 * Combines several timed series of one sample type into a series of another type, keeping those
 * inputs alive and forwarding their change events. SetBaseSeries is the one place where inputs are
 * attached and detached: it takes a reference on each, subscribes to its DataChanged event, and
 * hands the input locks to this series' own lock. Releasing this series calls it with null to undo
 * all of that. Derived classes react to input changes by overriding OnBaseDataChanged, which by
 * default re-raises the change as this series' own.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using GaltaVan.Collections;

namespace GaltaVan.Profiler.RealTime.Series
{
    public abstract class MultiTransformSeries<TY, TBaseY> : TimedRealTimeSeries<TY>
    {
        /// <summary>
        /// Array of the attached inputs, or null when none are attached; BaseSeries exposes the
        /// same array read-only.
        /// </summary>
        private TimedRealTimeSeries<TBaseY>[] baseSeries;

        /// <summary>
        /// Passes null to the base constructor instead of a lock, then attaches the inputs straight
        /// away so their locks are registered on SeriesLock.
        /// </summary>
        protected MultiTransformSeries(IEnumerable<TimedRealTimeSeries<TBaseY>> baseSeries) : base(null)
        {
            this.SetBaseSeries(baseSeries);
        }

        public IReadOnlyList<TimedRealTimeSeries<TBaseY>> BaseSeries
        {
            get;
            private set;
        }

        /// <summary>
        /// Yields this series' own issues first, then each input's AllIssues in array order, so
        /// issues from nested transforms are included.
        /// </summary>
        public override IEnumerable<RealTimeSeriesIssue> AllIssues
        {
            get
            {
                foreach( RealTimeSeriesIssue issue in this.Issues )
                    yield return issue;

                if( this.baseSeries != null )
                {
                    foreach( var baseSeries in this.baseSeries )
                    {
                        foreach( RealTimeSeriesIssue issue in baseSeries.AllIssues )
                            yield return issue;
                    }
                }
            }
        }

        /// <summary>
        /// The old inputs are released and unsubscribed before the new ones are attached, so a
        /// replaced input stops raising changes on this series.
        /// </summary>
        protected void SetBaseSeries( IEnumerable<TimedRealTimeSeries<TBaseY>> newBaseSeries )
        {
            if( this.baseSeries != null )
            {
                for( int i = 0; i < this.baseSeries.Length; i++ )
                {
                    var s = this.baseSeries[i];
                    s.Release();
                    s.DataChanged -= this.baseBuffer_DataChanged;
                }
            }

            if( newBaseSeries != null )
            {
                // ToArray enumerates the caller's sequence once and keeps a snapshot that later
                // changes to that sequence cannot affect.
                this.baseSeries = newBaseSeries.ToArray();

                // Lock i belongs to input i, so the lock array keeps the same order as the inputs.
                RealTimeSeriesLock[] baseBufferLocks = new RealTimeSeriesLock[this.baseSeries.Length];

                for( int i = 0; i < this.baseSeries.Length; ++i )
                {
                    var s = this.baseSeries[i];
                    if( s == null )
                        throw new ArgumentNullException( nameof( baseSeries ), "Series cannot be null." );

                    s.AddRef();
                    s.DataChanged += this.baseBuffer_DataChanged;
                    baseBufferLocks[i] = s.SeriesLock;
                }

                this.SeriesLock.SetBaseBufferLocks( baseBufferLocks );
                this.BaseSeries = new ReadOnlyCollection<TimedRealTimeSeries<TBaseY>>( this.baseSeries );
            }
            else
            {
                // A null argument stores an empty collection rather than null, so BaseSeries never
                // returns null after this call.
                this.baseSeries = null;
                this.SeriesLock.SetBaseBufferLocks( null );
                this.BaseSeries = ArrayUtilities<TimedRealTimeSeries<TBaseY>>.EmptyCollection;
            }
        }

        protected virtual void OnBaseDataChanged( TimedRealTimeSeries<TBaseY> series, RealTimeSeriesChangeType changeType )
        {
            this.RaiseDataChanged( changeType );
        }

        /// <summary>
        /// The base release runs first, and then the inputs are detached and released.
        /// </summary>
        protected override void OnReleased()
        {
            base.OnReleased();
            this.SetBaseSeries( null );
        }

        private void baseBuffer_DataChanged( object sender, RealTimeSeriesChangeTypeEventArgs e )
        {
            // The cast holds because this handler is only subscribed to attached inputs of type
            // TimedRealTimeSeries<TBaseY>.
            this.OnBaseDataChanged( (TimedRealTimeSeries<TBaseY>) sender, e.ChangeType );
        }
    }
}
