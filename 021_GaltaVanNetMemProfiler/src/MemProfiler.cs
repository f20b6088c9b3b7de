using System;
using System.Security;
using System.Security.Permissions;
using System.Threading;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// Static gateway to the profiler; public members become no-ops or return MemSnapShot.Empty
    /// when no matching profiler is loaded.
    /// </summary>
    public sealed class MemProfiler
    {
        private MemProfiler()
        {
        }


        #region Static members

        #region Public methods and properties

        /// <summary>
        /// Defines whether the current process is managed by the memory profiler.
        /// </summary>
        public static bool IsProfiling
        {
            get
            {
                // Unlocked fast path; InitIsProfiling checks again under the lock, so detection
                // runs only once.
                if (!s_isProfilingInitialized)
                    InitIsProfiling();

                return s_isProfiling;
            }
        }

        /// <summary>
        /// Defines whether the current process collects information needed for memory leak detecting.
        /// </summary>
        public static bool AreAssertionsEnabled
        {
            get
            {
                if (!s_isProfilingInitialized)
                    InitIsProfiling();

                return s_assertionsEnabled;
            }
        }


        /// <summary>
        /// Acquires a fast snap shot.
        /// </summary>
        /// <returns>The resulting snap shot, or MemSnapShot.Empty if the current process is not managed by the memory profiler.</returns>
        public static MemSnapShot FastSnapShot()
        {
            if (IsProfiling)
            {
                lock (s_syncRoot)
                {
                    ThreadData threadData = CreateThreadData();

                    // Reset to Empty first, so if the native call throws, LastSnapShot reports
                    // Empty rather than an older snap shot.
                    threadData.lastSnapShot = new MemSnapShot();

                    int gcCount = UnsafeNativeMethods.GetGcCount();

                    threadData.lastSnapShot = new MemSnapShot(gcCount);

                    return threadData.lastSnapShot;
                }
            }

            return MemSnapShot.Empty;
        }

        internal static MemSnapShot LastSnapShot
        {
            get
            {
                if (IsProfiling)
                {
                    // Per-thread state: a snap shot taken on another thread is never returned
                    // here.
                    ThreadData threadData = GetThreadData();
                    if (threadData != null)
                        return threadData.lastSnapShot;
                }

                return MemSnapShot.Empty;
            }
        }

        /// <summary>
        /// Does not check IsProfiling; callers must.
        /// </summary>
        internal static InternalMemSnapShot FastInternalSnapShot()
        {
            lock (s_syncRoot)
            {
                // Collect and run finalizers first, so unreachable objects are not recorded as
                // live.
                GC.Collect();
                GC.WaitForPendingFinalizers();

                int snapShotId = UnsafeNativeMethods.CollectFastSnapShot();
                // The wrapper's finalizer releases the id, so keep it referenced while the id is
                // in use.
                return new InternalMemSnapShot(snapShotId);
            }
        }

        /// <summary>
        /// Acquires a full snap shot.
        /// </summary>
        /// <returns>The resulting snap shot, or MemSnapShot.Empty if the current process is not managed by the memory profiler.</returns>
        public static MemSnapShot FullSnapShot()
        {
            if (!IsProfiling)
                return MemSnapShot.Empty;

            lock (s_syncRoot)
            {
                ThreadData threadData = CreateThreadData();

                // Same reset as in FastSnapShot: a failed collection leaves Empty behind.
                threadData.lastSnapShot = new MemSnapShot();

                GC.Collect();
                GC.WaitForPendingFinalizers();

                int snapShotId = UnsafeNativeMethods.CollectFullSnapShot(null);

                threadData.lastSnapShot = new MemSnapShot(snapShotId);

                return threadData.lastSnapShot;
            }
        }

        /// <summary>
        /// Acquires a full, named snap shot.
        /// </summary>
        /// <param name="snapShotName">The name of the snap shot.</param>
        /// <returns>The resulting snap shot, or MemSnapShot.Empty if the current process is not managed by the memory profiler.</returns>
        public static MemSnapShot FullSnapShot(string snapShotName)
        {
            if (!IsProfiling)
                return MemSnapShot.Empty;

            lock (s_syncRoot)
            {
                ThreadData threadData = CreateThreadData();

                threadData.lastSnapShot = new MemSnapShot();

                GC.Collect();
                GC.WaitForPendingFinalizers();

                int snapShotId = UnsafeNativeMethods.CollectFullSnapShot(snapShotName);

                threadData.lastSnapShot = new MemSnapShot(snapShotId);

                return threadData.lastSnapShot;
            }
        }

        /// <summary>
        /// Adds a real-time comment that will be displayed in the memory profiler
        /// Real time data window during the profiling session.
        /// </summary>
        /// <param name="comment">The comment text.</param>
        /// <remarks>
        /// This comment will only be shown in the real-time window, and will not be
        /// written to any log files, or remembered when the memory profiling session
        /// is finalized. To modify the real-time comment after it has been created,
        /// please use RealTimeComment.Text property.
        /// </remarks>
        public static void AddRealTimeComment(string comment)
        {
            if (IsProfiling)
                UnsafeNativeMethods.AddRealTimeCommentCore(comment);
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Keeps the COR_PROFILER read from demanding permission of every caller; a denied read
        /// still ends in the SecurityException handler.
        /// </summary>
        [EnvironmentPermission(SecurityAction.Assert, Read = "COR_PROFILER")]
        private static void InitIsProfiling()
        {
            lock (s_syncRoot)
            {
                // The lock is re-entrant; s_isInitializing stops a nested call on this thread from
                // restarting detection, and that call sees the flags set so far.
                if (!s_isProfilingInitialized && !s_isInitializing)
                {
                    s_isInitializing = true;
                    try
                    {
                        // COR_PROFILER holds the CLSID of the loaded profiler; any unlisted value,
                        // or none, leaves both flags false.
                        string comProfiler = Environment.GetEnvironmentVariable("COR_PROFILER");
                        if (comProfiler != null)
                        {
                            comProfiler = comProfiler.ToUpper();

                            if (comProfiler == "{FA6880B7-74A8-4593-A3C9-926DB8DFD9DF}" ||
                                comProfiler == "{0FD31215-018A-4225-8856-922470393C6B}" ||
                                comProfiler == "{E82491FC-2234-4FFC-BC73-D05B27FF3B0F}" ||
                                comProfiler == "{E95139A2-BEC5-443C-A719-0516B4F0379F}" ||
                                comProfiler == "{9C5F9693-80CB-4ECF-879C-0F4ABC941613}" ||
                                comProfiler == "{5B4ABBB0-08BB-4E0F-810D-2FAE6E244FAB}" ||
                                comProfiler == "{302B3670-6187-4B6B-96B2-C3556E5DE7C2}")
                            {
                                // The native library is called only after a match; if it is
                                // missing, DllNotFoundException leaves both flags false.
                                s_isProfiling = UnsafeNativeMethods.IsProfilerActive();
                                try
                                {
                                    // Without this export, assertions are enabled exactly when
                                    // profiling is.
                                    s_assertionsEnabled = UnsafeNativeMethods.AreAssertionsActive();
                                }
                                catch (EntryPointNotFoundException)
                                {
                                    s_assertionsEnabled = s_isProfiling;
                                }

                                if (s_isProfiling)
                                {
                                    // The slot exists only while profiling, which is why the
                                    // thread data methods test IsProfiling first.
                                    s_threadDataSlot = Thread.AllocateDataSlot();
                                    MemAssertion.Init();
                                }
                            }
                        }
                    }
                    catch (SecurityException)
                    {
                    }
                    catch (DllNotFoundException)
                    {
                    }

                    // Also set after the caught failures, so detection is not repeated.
                    s_isProfilingInitialized = true;
                }
            }
        }

        /// <summary>
        /// Throws when not profiling, since no slot is allocated then; otherwise creates the
        /// thread's data on first use.
        /// </summary>
        internal static ThreadData CreateThreadData()
        {
            if (!IsProfiling)
                throw new InvalidOperationException("Cannot create thread data when not profiling.");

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
            if (IsProfiling)
            {
                return Thread.GetData(s_threadDataSlot) as ThreadData;
            }

            return null;
        }

        #endregion

        internal sealed class InternalMemSnapShot
        {
            int snapShotId;

            internal InternalMemSnapShot(int snapShotId)
            {
                this.snapShotId = snapShotId;
            }

            internal int SnapShotId
            {
                get { return this.snapShotId; }
            }

            ~InternalMemSnapShot()
            {
                // The object is finalized -- release the underlying SnapShot in unmanaged code
                UnsafeNativeMethods.ReleaseSnapShot(snapShotId);
            }
        }

        #region Data members

        private static object s_syncRoot = new object();

        internal sealed class ThreadData
        {
            internal MemSnapShot lastSnapShot;
            internal InternalMemSnapShot currAssertionsSnapShot;

            internal bool memoryLeakDetected;
        }

        /// <summary>
        /// Volatile so unlocked getter reads see writes made under the lock;
        /// s_isProfilingInitialized is written last, so seeing it true implies the other flags are
        /// set.
        /// </summary>
        private static volatile bool s_isProfiling;
        private static volatile bool s_assertionsEnabled;
        private static volatile bool s_isProfilingInitialized;
        private static volatile bool s_isInitializing;

        private static LocalDataStoreSlot s_threadDataSlot;

        #endregion

        #endregion
    }
}
