using System;
using System.Collections.Generic;

namespace GaltaVan.Threading
{
    /// <summary>
    /// Tracks the progress of a worker: the work being done, its expected total and current
    /// progress, and the trackers of the child workers it waits for. Every change raises
    /// <see cref="Progress"/>.
    /// </summary>
    public class ProgressTracker
    {
        private readonly object syncRoot = new object();
        private readonly List<ProgressTracker> children = new List<ProgressTracker>();
        private readonly List<ProgressTracker> completedChildren = new List<ProgressTracker>();
        private string workDescription = "";
        private ProgressType progressType;
        private bool allowCancel;
        private long expectedTotalProgress;
        private long currentProgress;

        public event EventHandler Progress;

        public ProgressType ProgressType
        {
            get { lock (syncRoot) return progressType; }
            set
            {
                lock (syncRoot)
                    progressType = value;
                NotifyProgress();
            }
        }

        public long ExpectedTotalProgress
        {
            get { lock (syncRoot) return expectedTotalProgress; }
            set
            {
                lock (syncRoot)
                    expectedTotalProgress = value;
                NotifyProgress();
            }
        }

        public void StartWork(string workDescription, bool allowCancel)
        {
            StartWork(workDescription, ProgressType.Unknown, allowCancel);
        }

        /// <summary>
        /// Starts a new piece of work, which restarts the progress count.
        /// </summary>
        public void StartWork(string workDescription, ProgressType progressType, bool allowCancel)
        {
            lock (syncRoot)
            {
                this.workDescription = workDescription ?? "";
                this.progressType = progressType;
                this.allowCancel = allowCancel;
                this.currentProgress = 0;
            }
            NotifyProgress();
        }

        public void IncreaseProgress()
        {
            lock (syncRoot)
                currentProgress++;
            NotifyProgress();
        }

        public void NotifyProgress()
        {
            Progress?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Makes the progress of <paramref name="child"/> part of this tracker's progress.
        /// </summary>
        public void AddChild(ProgressTracker child)
        {
            lock (syncRoot)
                children.Add(child);
            child.Progress += (s, e) => NotifyProgress();
        }

        /// <summary>
        /// Counts <paramref name="child"/> as done, also when it never reported its own end.
        /// </summary>
        public void HandleChildCompleted(ProgressTracker child)
        {
            lock (syncRoot)
            {
                if (!children.Contains(child) || completedChildren.Contains(child))
                    return;
                completedChildren.Add(child);
            }
            NotifyProgress();
        }

        /// <summary>
        /// Known progress with an expected total gives a percentage; with children, the work of
        /// the first unfinished child is the step, and each child counts as an equal share.
        /// </summary>
        public ProfilerProgress CreateSnapshot()
        {
            ProgressTracker activeChild = null;
            int completedCount;
            int childCount;
            string descr;
            bool cancel;
            ProgressType type;
            int? percentage;
            lock (syncRoot)
            {
                childCount = children.Count;
                completedCount = completedChildren.Count;
                foreach (ProgressTracker child in children)
                {
                    if (!completedChildren.Contains(child))
                    {
                        activeChild = child;
                        break;
                    }
                }
                descr = workDescription;
                cancel = allowCancel;
                type = progressType;
                percentage = GetPercentage();
            }

            if (activeChild != null)
            {
                ProfilerProgress step = activeChild.CreateSnapshot();
                int stepPercentage = step.ProgressType == ProgressType.Known ? step.ProgressPercentage : 0;
                int total = (completedCount * 100 + stepPercentage) / childCount;
                return new ProfilerProgress(descr.Length > 0 ? descr : step.WorkDescription, step.WorkDescription, total, stepPercentage, cancel);
            }

            if (percentage != null)
                return new ProfilerProgress(descr, percentage.Value, cancel);

            return new ProfilerProgress(descr, type, cancel);
        }

        private int? GetPercentage()
        {
            if (progressType != ProgressType.Known || expectedTotalProgress <= 0)
                return null;
            return (int)Math.Max(0, Math.Min(100, currentProgress * 100 / expectedTotalProgress));
        }
    }
}
