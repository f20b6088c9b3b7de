using System;
using System.Collections.Generic;

using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The session being compared, the comparison version and the read lock that the
    /// comparison's readers take.
    /// </summary>
    public partial class ProfilerComparison : ReadWriteSynchronized, IDisposable
    {
        /// <summary>
        /// Allocator keys that stand in for a frame cut off from a recorded call stack, and for a
        /// function whose assembly, type or module is not known.
        /// </summary>
        public static readonly object TruncatedFrameAllocator = new object();
        public static readonly object MissingAssemblyAllocator = new object();
        public static readonly object MissingTypeAllocator = new object();
        public static readonly object MissingModuleAllocator = new object();

        private readonly EventInvoker eventInvoker;

        private ProfilerSession primarySession;

        /// <summary>
        /// Replaced by a new object each time the compared data changes, so a reader that captured
        /// it can tell that the data it started on is gone.
        /// </summary>
        private object version = new object();

        private bool isDisposed;

        public ProfilerComparison(EventInvoker eventInvoker)
        {
            this.eventInvoker = eventInvoker;
        }

        /// <summary>
        /// Raised through the EventInvoker after PrimarySession has changed.
        /// </summary>
        public event EventHandler PrimarySessionChanged;

        public EventInvoker EventInvoker
        {
            get { return this.eventInvoker; }
        }

        public object Version
        {
            get { return this.version; }
        }

        public bool IsDisposed
        {
            get { return this.isDisposed; }
        }

        /// <summary>
        /// The session whose snapshots are compared. Setting it waits for the readers, starts a
        /// new Version and raises PrimarySessionChanged.
        /// </summary>
        public ProfilerSession PrimarySession
        {
            get { return this.primarySession; }
            set
            {
                if (object.ReferenceEquals(this.primarySession, value))
                    return;

                using (this.EnterWrite())
                {
                    this.primarySession = value;
                    this.NewVersion();
                }

                this.OnVersionChanged();
                this.OnPrimarySessionChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// False while the compared session is an active session that is starting, running or
        /// stopping: it stays the primary session until it has stopped.
        /// </summary>
        public bool CanChangePrimarySession
        {
            get
            {
                var activeSession = this.primarySession as ActiveSession;
                return activeSession == null
                    || activeSession.State == ActiveSessionState.Idle
                    || activeSession.State == ActiveSessionState.Stopped;
            }
        }

        /// <summary>
        /// The primary process of the compared session, or null without one.
        /// </summary>
        public ProfiledProcess PrimaryProcess
        {
            get { return this.primarySession?.PrimaryProcess; }
        }

        /// <summary>
        /// The types of the primary process by name, or null without a primary process.
        /// </summary>
        public TypeNameCache TypeNameCache
        {
            get { return this.PrimaryProcess?.GetTypeNameCache(); }
        }

        /// <summary>
        /// Enters the read lock for a reader that started on <paramref name="comparisonVersion"/>;
        /// if the comparison has changed since, the lock is left again and the read fails.
        /// </summary>
        /// <exception cref="InvalidOperationException">The comparison has changed.</exception>
        public void EnterRead(object comparisonVersion)
        {
            this.EnterRead();
            if (this.version != comparisonVersion)
            {
                this.LeaveRead();
                throw new InvalidOperationException("Comparison has changed since operation started.");
            }
        }

        /// <summary>
        /// Enters the read lock without waiting, for a reader that started on
        /// <paramref name="comparisonVersion"/>; false when the lock is taken by a writer or the
        /// comparison has changed since. Left by LeaveRead.
        /// </summary>
        public bool TryEnterRead(object comparisonVersion)
        {
            if (!this.TryEnterRead())
                return false;
            if (this.version != comparisonVersion)
            {
                this.LeaveRead();
                return false;
            }
            return true;
        }

        public InstanceSet CreateInstanceSet()
        {
            return new InstanceSet();
        }

        public InstanceSet CreateInstanceSet(IEnumerable<TypeInstanceId> instanceIds)
        {
            return new InstanceSet(instanceIds);
        }

        /// <summary>
        /// An empty map from the comparison's instances to values.
        /// </summary>
        public InstanceDictionary<TValue> CreateInstanceDictionary<TValue>()
        {
            return new InstanceDictionary<TValue>();
        }

        protected virtual void OnPrimarySessionChanged(EventArgs e)
        {
            this.eventInvoker.RaiseEvent(this.PrimarySessionChanged, this, e);
        }

        /// <summary>
        /// Lets go of the compared session; readers still holding the old Version fail.
        /// </summary>
        public void Dispose()
        {
            if (this.isDisposed)
                return;

            this.PrimarySession = null;
            using (this.EnterWrite())
            {
                this.NewVersion();
                this.isDisposed = true;
            }
        }
    }
}
