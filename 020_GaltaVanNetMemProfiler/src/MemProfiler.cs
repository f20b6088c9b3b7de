using System;
using System.Security;
using System.Threading;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// Internal snapshot identity.
    /// </summary>
    public struct MemSnapShot
    {
        /// <summary>
        /// Holds the GC count captured when the snapshot was taken; it is only meaningful while
        /// m_hasGcCount is true.
        /// </summary>
        private int m_gcCount;
        private bool m_hasGcCount;

        /// <summary>
        /// The only way to set m_hasGcCount is this constructor, so a default-constructed value,
        /// including Empty, always compares as "no GC count".
        /// </summary>
        internal MemSnapShot(int gcCount)
        {
            m_gcCount = gcCount;
            m_hasGcCount = true;
        }

        internal bool HasGcCount
        {
            get { return m_hasGcCount; }
        }

        internal int GcCount
        {
            get { return m_gcCount; }
        }

        public static bool operator ==(MemSnapShot x, MemSnapShot y)
        {
            // Two snapshots without a GC count are equal whatever m_gcCount holds, so an Empty
            // value never equals a real snapshot even when the counts would match.
            if (x.m_hasGcCount)
                return y.m_hasGcCount && x.m_gcCount == y.m_gcCount;
            else
                return !y.m_hasGcCount;
        }

        /// <summary>
        /// Written as the exact negation of ==, so the two operators stay consistent; change both
        /// together.
        /// </summary>
        public static bool operator !=( MemSnapShot x, MemSnapShot y )
        {
            if (x.m_hasGcCount)
                return !y.m_hasGcCount || x.m_gcCount != y.m_gcCount;
            else
                return y.m_hasGcCount;
        }

        public override bool Equals(object obj)
        {
            // Defers to == so Equals, == and != all agree on the "no GC count" case.
            return obj is MemSnapShot && ((MemSnapShot)obj) == this;
        }

        public override int GetHashCode()
        {
            // All values without a GC count hash to 0, matching == where they all compare equal.
            return this.m_hasGcCount ? this.m_gcCount : 0;
        }

        public static readonly MemSnapShot Empty = new MemSnapShot();
    }

    /// <summary>
    /// Memory profiler front-end
    /// </summary>
    /// <remarks>
    /// <para>
    /// This class is used to access the NetMemProfiler engine from user code, such as a
    /// unit test assembly.
    /// </para>
    /// </remarks>
    public sealed class MemProfiler
    {
        /// <summary>
        /// Creates a data slot if profiling, so that not assertions can be get/set if profiling.
        /// </summary>
        internal static ThreadData CreateThreadData()
        {
            // The thread data slot is only allocated once profiling is detected, so using it
            // earlier would pass a null slot to Thread.GetData.
            if (IsProfiling == false)
                throw new InvalidOperationException("Cannot create thread data when not profiling.");
            // Each thread gets its own ThreadData, created lazily on first use and reused on later
            // calls.
            ThreadData threadData = Thread.GetData(s_threadDataSlot) as ThreadData;
            if (threadData == null)
            {
                threadData = new ThreadData();
                Thread.SetData(s_threadDataSlot, threadData);
            }
            return threadData;
        }

        internal static ThreadData GetThreadData()
        {
            // Returns null both when not profiling and when this thread never called
            // CreateThreadData; callers must handle both.
            if (IsProfiling)
            {
                return Thread.GetData(s_threadDataSlot) as ThreadData;
            }
            return null;
        }
        internal sealed class ThreadData
        {
            internal MemSnapShot lastSnapShot = MemSnapShot.Empty;
            internal InternalMemSnapShot currAssertionsSnapShot;
            internal bool memoryLeakDetected;
        }

        internal sealed class InternalMemSnapShot
        {
            int snapShotId;

            internal InternalMemSnapShot(int snapShotId)
            {
                this.snapShotId = snapShotId;
            }

            internal int SnapShotId
            {
                get { return snapShotId; }
            }

            /// <summary>
            /// The native snapshot is released only when this wrapper is finalized, so dropping the
            /// last reference is what frees it, at an unpredictable time.
            /// </summary>
            ~InternalMemSnapShot()
            {
                UnsafeNativeMethods.ReleaseSnapShot(snapShotId);
            }
        }

        static volatile bool s_isProfiling;
        /// <summary>
        /// Set before detection finishes, so a failure inside the try still counts as initialized
        /// and detection is never retried.
        /// </summary>
        static volatile bool s_isProfilingInitialized; // Prevent repeated Environment.GetEnvironmentVariable calls.
        static LocalDataStoreSlot s_threadDataSlot;

        private MemProfiler()
        {
        }

        private static void InitIsProfiling()
        {
            // The lock makes the check and the one-time setup atomic; the unlocked check in
            // IsProfiling only skips the lock on later calls.
            lock (s_syncRoot)
            {
            // Init profiling only once.
            if (!s_isProfilingInitialized)
            {
                s_isProfilingInitialized = true;

                try
                {
                    string envVar = Environment.GetEnvironmentVariable("COR_PROFILER");
                    if (envVar != null)
                    {
                        // The GUID is compared in upper case, so a lower-case COR_PROFILER value
                        // still matches.
                        envVar = envVar.ToUpper();
                        if (
                            envVar == "{FA6880B7-74A8-4593-A3C9-926DB8DFD9DF}" ||
                            envVar == "{0FD31215-018A-4225-8856-922470393C6B}" ||
                            envVar == "{E82491FC-2234-4FFC-BC73-D05B27FF3B0F}" ||
                            envVar == "{E95139A2-BEC5-443C-A719-0516B4F0379F}")
                        {
                            // Call UnsafeNative only if the COR_PROFILER env var is set to our guid.
                            s_isProfiling = UnsafeNativeMethods.IsProfilerActive();
                            // The data slot and assertion setup are done only when the native side
                            // confirms it is active, not just because the variable names the
                            // profiler.
                            if (s_isProfiling)
                            {
                                s_threadDataSlot = Thread.AllocateDataSlot();
                                MemAssertion.Init();
                            }
                        }
                    }
                }
                catch (SecurityException)
                {
                    // Just ignore, if not having permission to read the env var.
                }
                catch (System.DllNotFoundException)
                {
                    // Ignore missing profiler dll.
                }
            }
            }
        }

        /// <summary>
        /// True if the unit test is run under the hooking profiler, otherwise false.
        /// </summary>
        public static bool IsProfiling
        {
            get
            {
                // Double-checked: s_isProfilingInitialized is volatile, so once true the cached
                // s_isProfiling can be read without the lock.
                if (!s_isProfilingInitialized)
                    InitIsProfiling();

                return s_isProfiling;
            }
        }

        internal static MemSnapShot LastSnapShot
        {
            get
            {
                if (IsProfiling)
                {
                    ThreadData threadData = GetThreadData();
                    if (threadData != null)
                        return threadData.lastSnapShot;
                }

                // With no profiler or no ThreadData for this thread, callers get Empty, which
                // compares unequal to any real snapshot.
                return MemSnapShot.Empty;
            }
        }

        /// <summary>
        /// returns a snapshot with the results of a fast memory walk.
        /// </summary>
        /// <returns>the snapshot&apos;s identifier</returns>
        internal static InternalMemSnapShot FastInternalSnapShot()
        {
            int snapShotId;
            InternalMemSnapShot snapShot;

            // Shares the lock with profiler initialization, so only one snapshot is collected at a
            // time.
            lock (s_syncRoot)
            {
            // A collect followed by waiting for finalizers runs before the native walk, so
            // unreachable objects, and the native snapshots of finalized InternalMemSnapShot
            // objects, are gone before the new snapshot is counted.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            snapShotId = UnsafeNativeMethods.CollectFastSnapShot();
            snapShot = new InternalMemSnapShot(snapShotId);
            }
            return snapShot;
        }

        static object s_syncRoot = new object();

        /// <summary>
        /// Adds a real time comment to the session being profiled.
        /// </summary>
        /// <param name="comment">The comment to be added</param>
        public static void AddRealTimeComment(string comment)
        {
            // Silently does nothing when not profiling, so tests can call it unconditionally.
            if (IsProfiling)
                UnsafeNativeMethods.AddRealTimeCommentCore(comment);
        }
    }
}
