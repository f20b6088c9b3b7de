/*
 * Base for a live data series that caches its computed state and recomputes it lazily.
 * RaiseDataChanged bumps ChangeCount for Changed, clears the updated flag and notifies listeners.
 * The next Update or Count read then calls the subclass's UpdateCore once and raises DataUpdated
 * on success. Locking is delegated to a RealTimeSeriesLock, and issues live in an observable list
 * whose notifications can be batched between BeginUpdateIssues and EndUpdateIssues.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using GaltaVan.ComponentModel;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.RealTime.Series
{
    public abstract class RealTimeSeries : RefCountedObservable
    {
        private readonly ObservableCollection<RealTimeSeriesIssue> issues =
            new ObservableCollection<RealTimeSeriesIssue>();

        /// <summary>
        /// Incremented only for Changed, not Appended, so dependants can compare it against a value
        /// saved at their last rebuild.
        /// </summary>
        private int changeCount;

        private bool isUpdated;

        private string name;

        private readonly RealTimeSeriesLock seriesLock;

        /// <summary>
        /// Nesting depth of BeginUpdateIssues; while it is above zero, IssuesChanged is deferred
        /// and hasIssueChanges remembers that one is owed.
        /// </summary>
        private int issueUpdateCount;

        private bool hasIssueChanges;

        protected RealTimeSeries(RealTimeSeriesLock bufferLock = null)
        {
            // With no lock supplied, each series gets its own DefaultRealTimeSeriesLock.
            seriesLock = bufferLock ?? new DefaultRealTimeSeriesLock();
        }

        public event EventHandler<RealTimeSeriesChangeTypeEventArgs> DataChanged;

        public event EventHandler DataUpdated;

        public event EventHandler IssuesChanged;

        public virtual IEnumerable<RealTimeSeriesIssue> AllIssues => issues;

        public int ChangeCount => changeCount;

        public int Count
        {
            get
            {
                // Count brings the series up to date first, so reading it may run UpdateCore.
                Update(false);
                return UpdatedCount;
            }
        }

        public EventInvoker EventInvoker { get; }

        public bool HasPendingWriter => seriesLock.HasPendingWriter;

        /// <summary>
        /// Each read wraps the same list in a new read-only view.
        /// </summary>
        public ReadOnlyObservableCollection<RealTimeSeriesIssue> Issues
            => new ReadOnlyObservableCollection<RealTimeSeriesIssue>(issues);

        public virtual bool IsUpdated => isUpdated;

        public string Name
        {
            get { return name ?? string.Empty; }
            set
            {
                if (name != value)
                {
                    name = value;
                    RaisePropertyChanged(nameof(Name));
                }
            }
        }

        public RealTimeSeriesLock SeriesLock => seriesLock;

        public abstract int UpdatedCount { get; }

        protected abstract bool UpdateCore(bool allowStopOnPendingWrite);

        public RealTimeSeriesLock.AcquiredReadLock EnterRead()
        {
            return seriesLock.EnterRead();
        }

        public RealTimeSeriesLock.AcquiredWriteLock EnterShallowWrite()
        {
            return seriesLock.EnterShallowWrite();
        }

        public RealTimeSeriesLock.AcquiredWriteLock EnterWrite()
        {
            return seriesLock.EnterWrite();
        }

        /// <summary>
        /// UpdateCore runs only when the updated flag is clear. A false result leaves the flag
        /// clear so the next call retries, and DataUpdated is raised only after a successful
        /// recompute.
        /// </summary>
        public bool Update(bool allowStopOnPendingWrite)
        {
            if (!IsUpdated)
            {
                if (UpdateCore(allowStopOnPendingWrite))
                {
                    isUpdated = true;

                    DataUpdated?.Invoke(this, EventArgs.Empty);
                    return true;
                }

                isUpdated = false;
                return false;
            }

            return true;
        }

        /// <summary>
        /// An issue already in the list is neither added again nor notified.
        /// </summary>
        protected void AddIssue(RealTimeSeriesIssue issue)
        {
            if (!this.issues.Contains(issue))
            {
                this.issues.Add(issue);
                NotifyIssuesChanged();
            }
        }

        protected void BeginUpdateIssues()
        {
            issueUpdateCount++;
        }

        protected void ClearIssues()
        {
            if (this.issues.Count > 0)
            {
                this.issues.Clear();
                NotifyIssuesChanged();
            }
        }

        protected void EndUpdateIssues()
        {
            // Example: Begin, AddIssue, AddIssue, End raises IssuesChanged once, at End, instead
            // of twice; a balanced pair with no change raises nothing.
            this.issueUpdateCount--;
            if (issueUpdateCount == 0)
            {
                if (hasIssueChanges)
                    NotifyIssuesChanged();
            }
        }

        protected void NotifyIssuesChanged()
        {
            if (issueUpdateCount > 0)
            {
                hasIssueChanges = true;
            }
            else
            {
                hasIssueChanges = false;
                IssuesChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected virtual void OnDataChanged(RealTimeSeriesChangeType changeType)
        {
        }

        protected void RaiseDataChanged(RealTimeSeriesChangeType changeType)
        {
            // Appended changes leave ChangeCount alone; Interlocked keeps concurrent increments
            // from being lost.
            if (changeType == RealTimeSeriesChangeType.Changed)
                Interlocked.Increment(ref changeCount);

            // This is cleared before handlers run, so a handler that calls Update triggers a
            // recompute.
            isUpdated = false;
            OnDataChanged(changeType);
            // With an EventInvoker, DataChanged is delivered through it; otherwise handlers run
            // synchronously on this thread.
            if (this.EventInvoker 
                != null)
            {
                EventInvoker.RaiseEvent(DataChanged, this,
                                        RealTimeSeriesChangeTypeEventArgs.FromChangeType(changeType));
            }
            else
            {
                DataChanged?.Invoke(this, RealTimeSeriesChangeTypeEventArgs.FromChangeType(changeType));
            }
        }
    }
}
