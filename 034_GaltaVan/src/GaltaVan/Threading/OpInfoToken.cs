using System;
using System.Collections.Generic;
using System.Threading;

namespace GaltaVan.Threading
{
    /// <summary>
    /// Handed to a running operation so that it can report its text and progress, split itself into
    /// weighted child operations and check for cancellation. Empty reports nowhere and is never
    /// cancelled.
    /// </summary>
    public sealed class OpInfoToken
    {
        public static readonly OpInfoToken Empty = new OpInfoToken(CancellationToken.None);

        private readonly object syncLock = new object();

        private readonly OpInfoToken parent;

        private readonly CancellationToken cancellationToken;

        private readonly Dictionary<OpId, double> childWeights = new Dictionary<OpId, double>();

        private double totalChildWeight;

        private double finishedChildWeight;

        private OpId activeChildId;

        private OpInfoToken activeChild;

        private string text;

        private bool allowCancel;

        private ProgressType progressType;

        private OpState state;

        private long progress;

        private long expectedTotalProgress;

        internal OpInfoToken(CancellationToken cancellationToken)
        {
            this.cancellationToken = cancellationToken;
        }

        private OpInfoToken(OpInfoToken parent, string text, ProgressType progressType, bool allowCancel)
            : this(parent.cancellationToken)
        {
            this.parent = parent;
            this.text = text;
            this.progressType = progressType;
            this.allowCancel = allowCancel;
            this.state = OpState.Started;
        }

        /// <summary>
        /// Raised (on the root token) whenever text or progress of the operation or of one of its
        /// children changes.
        /// </summary>
        internal event EventHandler ProgressChanged;

        public CancellationToken CancellationToken
        {
            get { return this.cancellationToken; }
        }

        public bool IsCancelled
        {
            get { return this.cancellationToken.IsCancellationRequested; }
        }

        internal string Text
        {
            get
            {
                lock (this.syncLock)
                {
                    return this.activeChild != null && this.activeChild.Text != null ? this.activeChild.Text : this.text;
                }
            }
        }

        internal bool AllowCancel
        {
            get { return this.allowCancel; }
        }

        internal OpState State
        {
            get { return this.state; }
        }

        internal ProgressType ProgressType
        {
            get
            {
                lock (this.syncLock)
                {
                    return this.totalChildWeight > 0 ? ProgressType.Known : this.progressType;
                }
            }
        }

        /// <summary>
        /// Part of the operation done, from 0 to 1. With child operations added, each child counts by
        /// its weight; otherwise the progress is measured against the expected total.
        /// </summary>
        internal double CompletedFraction
        {
            get
            {
                lock (this.syncLock)
                {
                    if (this.state == OpState.Finished)
                        return 1.0;
                    if (this.totalChildWeight > 0)
                    {
                        double done = this.finishedChildWeight;
                        if (this.activeChild != null)
                        {
                            double weight = 0;
                            if (this.activeChildId != null)
                                this.childWeights.TryGetValue(this.activeChildId, out weight);
                            done += weight * this.activeChild.CompletedFraction;
                        }
                        return Math.Min(1.0, done / this.totalChildWeight);
                    }
                    if (this.expectedTotalProgress > 0)
                        return Math.Min(1.0, (double)this.progress / this.expectedTotalProgress);
                    return 0.0;
                }
            }
        }

        /// <summary>
        /// A snapshot of this operation's own text and progress, with that of its active child.
        /// </summary>
        internal OpProgress GetProgress()
        {
            OpInfoToken child;
            string ownText;
            bool ownAllowCancel;
            lock (this.syncLock)
            {
                child = this.activeChild;
                ownText = this.text;
                ownAllowCancel = this.allowCancel;
            }
            ProgressType type = this.ProgressType;
            int? percentage = type == ProgressType.Known ? (int)(this.CompletedFraction * 100) : (int?)null;
            return new OpProgress(ownText, type, percentage, ownAllowCancel, child != null ? child.GetProgress() : null);
        }

        public void CheckCancelled()
        {
            if (this.cancellationToken.IsCancellationRequested)
                throw new OperationCanceledException(this.cancellationToken);
        }

        public CancellationTokenRegistration RegisterCancellationCallback(Action callback)
        {
            return this.cancellationToken.Register(callback);
        }

        public void Start(string text)
        {
            this.Start(text, false);
        }

        public void Start(string text, bool allowCancel)
        {
            lock (this.syncLock)
            {
                this.text = text;
                this.allowCancel = allowCancel;
                this.state = OpState.Started;
            }
            this.OnChanged();
        }

        /// <summary>
        /// Starts the operation with the given kind of progress (e.g. Unknown when its length can't
        /// be told).
        /// </summary>
        public void Start(string text, ProgressType progressType, bool allowCancel)
        {
            lock (this.syncLock)
            {
                this.progressType = progressType;
            }
            this.Start(text, allowCancel);
        }

        public void SetText(string text)
        {
            lock (this.syncLock)
            {
                this.text = text;
            }
            this.OnChanged();
        }

        /// <summary>
        /// Clears progress and child operations, so that the token can be used for a new run of the
        /// operation.
        /// </summary>
        public void Reset()
        {
            lock (this.syncLock)
            {
                this.childWeights.Clear();
                this.totalChildWeight = 0;
                this.finishedChildWeight = 0;
                this.activeChildId = null;
                this.activeChild = null;
                this.progress = 0;
                this.expectedTotalProgress = 0;
                this.state = OpState.NotStarted;
            }
            this.OnChanged();
        }

        public void AddChildOp(OpId opId)
        {
            this.AddChildOp(opId, 1.0);
        }

        public void AddChildOp(OpId opId, long weight)
        {
            this.AddChildOp(opId, (double)weight);
        }

        public void AddChildOp(OpId opId, TimeSpan expectedDuration)
        {
            this.AddChildOp(opId, expectedDuration.TotalSeconds);
        }

        private void AddChildOp(OpId opId, double weight)
        {
            lock (this.syncLock)
            {
                double oldWeight;
                if (this.childWeights.TryGetValue(opId, out oldWeight))
                    this.totalChildWeight -= oldWeight;
                this.childWeights[opId] = weight;
                this.totalChildWeight += weight;
            }
        }

        public OpInfoToken StartChildOp(string text, ProgressType progressType)
        {
            return this.StartChildOp(new OpId(), text, progressType, false);
        }

        public OpInfoToken StartChildOp(string text, bool allowCancel)
        {
            return this.StartChildOp(new OpId(), text, ProgressType.Unknown, allowCancel);
        }

        public OpInfoToken StartChildOp(OpId opId, string text, bool allowCancel)
        {
            return this.StartChildOp(opId, text, ProgressType.Unknown, allowCancel);
        }

        public OpInfoToken StartChildOp(OpId opId, string text, ProgressType progressType)
        {
            return this.StartChildOp(opId, text, progressType, false);
        }

        /// <summary>
        /// Starts the child operation opId; the child that was running before is counted as finished.
        /// A child that was never added with AddChildOp takes no part in the progress.
        /// </summary>
        public OpInfoToken StartChildOp(OpId opId, string text, ProgressType progressType, bool allowCancel)
        {
            var child = new OpInfoToken(this, text, progressType, allowCancel);
            lock (this.syncLock)
            {
                this.FinishActiveChild();
                this.activeChildId = opId;
                this.activeChild = child;
            }
            this.OnChanged();
            return child;
        }

        private void FinishActiveChild()
        {
            if (this.activeChild != null)
            {
                double weight;
                if (this.activeChildId != null && this.childWeights.TryGetValue(this.activeChildId, out weight))
                    this.finishedChildWeight += weight;
                this.activeChild.state = OpState.Finished;
                this.activeChild = null;
                this.activeChildId = null;
            }
        }

        /// <summary>
        /// Ends the operation; error is the exception that ended it, or null.
        /// </summary>
        public void Finish(Exception error)
        {
            lock (this.syncLock)
            {
                this.FinishActiveChild();
                this.state = OpState.Finished;
            }
            if (this.parent != null)
            {
                lock (this.parent.syncLock)
                {
                    if (this.parent.activeChild == this)
                        this.parent.FinishActiveChild();
                }
            }
            this.OnChanged();
        }

        /// <summary>
        /// Takes over the progress that a remote operation reported: its message and, when known,
        /// its percentage.
        /// </summary>
        internal void ApplyRemoteProgress(OpProgress remoteProgress)
        {
            lock (this.syncLock)
            {
                this.text = remoteProgress.Message;
                if (remoteProgress.ProgressPercentage.HasValue)
                {
                    this.progressType = ProgressType.Known;
                    this.expectedTotalProgress = 100;
                    this.progress = remoteProgress.ProgressPercentage.Value;
                }
            }
            this.OnChanged();
        }

        public void SetExpectedTotalProgress(long expectedTotalProgress)
        {
            lock (this.syncLock)
            {
                this.expectedTotalProgress = expectedTotalProgress;
                this.progressType = ProgressType.Known;
            }
            this.OnChanged();
        }

        public void AddToExpectedTotalProgress(long value)
        {
            lock (this.syncLock)
            {
                this.expectedTotalProgress += value;
                this.progressType = ProgressType.Known;
            }
            this.OnChanged();
        }

        public void SetProgress(long progress)
        {
            lock (this.syncLock)
            {
                this.progress = progress;
            }
            this.OnChanged();
        }

        public void IncreaseProgress()
        {
            this.IncreaseProgress(1);
        }

        public void IncreaseProgress(long value)
        {
            lock (this.syncLock)
            {
                this.progress += value;
            }
            this.OnChanged();
        }

        /// <summary>
        /// Progress counted locally (e.g. by one worker of a parallel loop) and added to this
        /// operation when applied.
        /// </summary>
        public OpProgressToken CreateLocalProgress()
        {
            return this.CreateLocalProgress(0);
        }

        /// <param name="applyInterval">The local progress is applied each time it reaches this value;
        /// 0 applies it only on ApplyProgress.</param>
        public OpProgressToken CreateLocalProgress(long applyInterval)
        {
            return new OpProgressToken(new A.LocalProgressCounter(this, applyInterval));
        }

        private void OnChanged()
        {
            if (this.parent != null)
            {
                this.parent.OnChanged();
                return;
            }
            EventHandler handler = this.ProgressChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
