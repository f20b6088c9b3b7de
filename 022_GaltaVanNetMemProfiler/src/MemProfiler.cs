using System;
using System.Security.Permissions;
using System.Security.Principal;

namespace GaltaVan.NetMemProfiler {
    /// <summary>
    /// Static facade over the profiler API; every public member first checks IsProfiling, so when
    /// no profiler is attached all calls are no-ops that return MemSnapshot.Empty, null or nothing.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    public sealed class MemProfiler {
        // Minimum required version of profiler api:
        // - Changes to UnsafeNativeMethods
        private const int MinProfilerApiVersion = 1360;


        /// <summary>
        /// Written once by InitIsProfiling under s_syncRoot and read without the lock afterwards;
        /// volatile keeps those lock-free reads from seeing a stale value.
        /// </summary>
        private static volatile bool s_isProfiling;

        private static volatile bool s_assertionsEnabled;

        /// <summary>
        /// Set last in InitIsProfiling, so a reader that sees true also sees the final values of
        /// s_isProfiling and s_assertionsEnabled.
        /// </summary>
        private static volatile bool s_isProfilingInitialized;

        /// <summary>
        /// Guards against re-entry on the same thread: the lock is reentrant, so a nested
        /// IsProfiling read during MemAssertion.Init would otherwise run initialization again. Such
        /// a nested read sees s_isProfiling as set so far.
        /// </summary>
        private static volatile bool s_isInitializing;

        static object s_syncRoot = new object();

        private MemProfiler() { }

        /// <summary>
        /// Per-thread baseline state. Each thread keeps its own last snapshot, so a baseline stored
        /// on one thread is invisible to GetMemoryUsage on another.
        /// </summary>
        internal sealed class ThreadData {
            internal MemSnapshot lastSnapshot;
            internal MemSnapshot currAssertionsSnapshot;

            internal bool memoryLeakDetected;
        }

        /// <summary>
        /// ThreadStatic: each thread starts with null here, and a static initializer would only run
        /// for the first thread, so the field is filled lazily by CreateThreadData.
        /// </summary>
        [ThreadStatic]
        static ThreadData s_threadData;

        // Creates the thread data if the app is profiling and returns it.
        internal static ThreadData CreateThreadData() {
            // Thread data is only meaningful while profiling; callers that may run unprofiled use
            // GetThreadData, which returns null instead of throwing.
            if (!IsProfiling) {
                throw new InvalidOperationException("Cannot create thread data when not profiling.");
            }

            ThreadData data = s_threadData;
            if (data == null) {
                data = new ThreadData();
                s_threadData = data;
            }

            return data;
        }

        // Returns the thread data store
        internal static ThreadData GetThreadData() {
            // Returns null both when not profiling and when this thread has never stored a
            // baseline; callers must handle both.
            if (IsProfiling) {
                return s_threadData;
            } else {
                return null;
            }
        }


        /// <summary>
        /// Reading COR_PROFILER needs environment permission; the assert lets partially trusted
        /// callers still detect profiling. A denied read is caught below and leaves profiling off.
        /// </summary>
        [EnvironmentPermissionAttribute(SecurityAction.Assert, Read = "COR_PROFILER")]
        static void InitIsProfiling() {
            lock (s_syncRoot) {
                // Runs detection once per process; later calls fall through. After any failure
                // s_isProfilingInitialized is still set, so detection is never retried.
                if (!s_isProfilingInitialized && !s_isInitializing) {
                    s_isInitializing = true;

                    try {
                        string profilerValue = Environment.GetEnvironmentVariable("COR_PROFILER");

                        if (profilerValue != null) {
                            // Upper-cased because the known ids below are upper-case, so the match
                            // ignores the case of the environment value.
                            profilerValue = profilerValue.ToUpper();

                            if (// The 1.1 clsid and guid values
                                profilerValue == "{FA6880B7-74A8-4593-A3C9-926DB8DFD9DF}" ||
                                profilerValue == "{0FD31215-018A-4225-8856-922470393C6B}" ||
                                profilerValue == "{E82491FC-2234-4FFC-BC73-D05B27FF3B0F}" ||
                                profilerValue == "{E95139A2-BEC5-443C-A719-0516B4F0379F}" ||
                                // The 1.0 clsid and guid values
                                profilerValue == "{9C5F9693-80CB-4ECF-879C-0F4ABC941613}" ||
                                profilerValue == "{5B4ABBB0-08BB-4E0F-810D-2FAE6E244FAB}" ||
                                // The migration guid
                                profilerValue == "{302B3670-6187-4B6B-96B2-C3556E5DE7C2}") {

                                // Any failure while querying the native API, including a missing
                                // DLL, is swallowed here and leaves profiling and assertions off.
                                try {
                                    int apiVersion = UnsafeNativeMethods.GetProfilerApiVersion();
                                    // An older profiler API below MinProfilerApiVersion is treated
                                    // as not profiling, so calls that need the newer native entry
                                    // points are never made against it.
                                    s_isProfiling = apiVersion >= MinProfilerApiVersion;

                                    s_assertionsEnabled = UnsafeNativeMethods.AreAssertionsActive();
                                } catch (Exception) {
                                }

                                // Init runs only when profiling is confirmed, and inside the lock,
                                // before any other thread can see IsProfiling as true.
                                if (s_isProfiling) {
                                    // Make sure the assertions class is initialized 
                                    // (to avoid unmanaged->managed transition errors in the profiler api)
                                    MemAssertion.Init();
                                }
                            }
                        }
                    } catch (System.Security.SecurityException) {
                    } catch (DllNotFoundException) {
                        // If the msmpapi.dll cannot be found (=exception), it isn't profiling                        
                    }

                    // Set even when detection failed or threw a caught exception, so the result,
                    // including "not profiling", is final.
                    s_isProfilingInitialized = true;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current process is being profiled.
        /// </summary>
        public static bool IsProfiling {
            get {
                // Fast path without the lock once initialized; InitIsProfiling rechecks the flag
                // under the lock, so concurrent first calls initialize only once.
                if (!s_isProfilingInitialized) {
                    InitIsProfiling();
                }

                return s_isProfiling;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the profiler's assertions are active.
        /// </summary>
        /// <remarks>If this value is false, any type set assertions will be ignored. Most methods in the <see cref="MemAssertion"/> class will simply return their inputs.</remarks>
        public static bool AreAssertionsEnabled {
            get {
                if (!s_isProfilingInitialized) {
                    InitIsProfiling();
                }

                return s_assertionsEnabled;
            }
        }

        /// <summary>
        /// Captures a fast snapshot of the memory usage.
        /// </summary>
        /// <remarks>
        /// This method is faster to execute than <see cref="FullSnapshot()"/>, but 
        /// doesn't "dig through" the memory to detect leaked instances. The resulting numbers
        /// are therefore equal.
        /// </remarks>
        /// <param name="storeAsBaseSnapshot">Specifies whether the snapshot should be stored as the current base line snapshot. The base 
        /// line snapshot is used by <see cref="GetMemoryUsage()"/>.</param>
        /// <returns>A snapshot of the memory usage or <see cref="MemSnapshot.Empty"/> if not profiling. If the snapshot failed this method will also return <see cref="MemSnapshot.Empty"/>.</returns>
        /// <seealso cref="AreAssertionsEnabled"/>.</exception>
        public static MemSnapshot FastSnapshot(bool storeAsBaseSnapshot) {
            if (IsProfiling) {
                // Multiple calls are not allowed

                lock(s_syncRoot)
                {
                    ThreadData threadData;

                    if (storeAsBaseSnapshot) {
                        // Storing a baseline needs thread data, so it is created here; otherwise
                        // only existing thread data is reset.
                        threadData = CreateThreadData();
                    } else {
                        threadData = GetThreadData();
                    }

                    if (threadData != null) {
                        // The old baseline is cleared before the capture, so if the native call
                        // throws, LastSnapShot returns Empty rather than a stale snapshot.
                        threadData.lastSnapshot = MemSnapshot.Empty;
                    }

                    MemSnapshot snapshot = new MemSnapshot();
                    // Fast snapshot without instance data, and unlike FastInternalSnapshot no GC
                    // is forced first. An id of 0 makes Init produce an empty snapshot.
                    int id = UnsafeNativeMethods.CollectFastSnapShot2(false);

                    snapshot.Init(id);

                    if (storeAsBaseSnapshot) {
                        // threadData is non-null here because CreateThreadData ran above for this
                        // same flag.
                        threadData.lastSnapshot = snapshot;
                    }

                    return snapshot;
                }
            } else {
                return MemSnapshot.Empty;
            }
        }

        /// <summary>
        /// Captures a fast snapshot of the memory usage.
        /// </summary>
        /// <remarks>
        /// This method is faster to execute than <see cref="FullSnapshot()"/>, but 
        /// doesn't "dig through" the memory to detect leaked instances. The resulting numbers
        /// are therefore equal.
        /// <para>By default the memory snapshot is not used as the base line snapshot, please see <see cref="FastSnapshot(bool)"/>
        /// if the memory snapshot should be used as a base line.</para>
        /// </remarks>
        /// <returns>A snapshot of the memory usage or <see cref="MemSnapshot.Empty"/> if not profiling. If the snapshot failed this method will also return <see cref="MemSnapshot.Empty"/>.</returns>
        /// <seealso cref="AreAssertionsEnabled"/>.</exception>
        public static MemSnapshot FastSnapshot() {
            return FastSnapshot(false);
        }

        /// <summary>
        /// Returns a comparison of the programs <see cref="LastSnapShot">base line memory usage</see> and the current snapshot (that is
        /// a <see cref="FastSnapshot(bool)">fast snapshot</see> is taken if needed).
        /// </summary>
        /// <param name="baseSnapshot">The snapshot to use as the base snapshot. By default the <see cref="LastSnapShot">last capured snapshot</see> is used.</param>
        /// <returns>A comparison of the base line snapshot and the current state or <c>null</c> if the base line snapshot is not valid.</returns>
        /// <exception cref="InvalidOperationException"><see cref="AreAssertionsEnabled"/> is <c>false</c>.</exception>.
        public static MemoryUsage GetMemoryUsage(MemSnapshot baseSnapshot) {
            if (IsProfiling) {                
                // Prefers the snapshot held by the assertions machinery, so no extra snapshot is
                // taken when one is already current.
                MemSnapshot snapshot = MemAssertion.CurrAssertionsSnapShot;

                if (snapshot == null) {
                    // Profiling but no assertions (Should not happen, but handled anyway)
                    snapshot = FastInternalSnapshot(true);
                }

                // The MemoryUsage constructor throws if either snapshot is disposed or the base is
                // not older than the current one.
                return new MemoryUsage(snapshot, baseSnapshot);
            }

            // Null when not profiling, matching the documented return for an invalid baseline.
            return null;
        }

        /// <summary>
        /// Returns a comparison of the programs <see cref="LastSnapShot">base line memory usage</see> and the current snapshot (that is
        /// a <see cref="FastSnapshot(bool)">fast snapshot</see> is taken if needed).
        /// </summary>
        /// <returns>A comparison of the base line snapshot and the current state or <c>null</c> if the base line snapshot is not valid.</returns>
        /// <exception cref="InvalidOperationException"><see cref="AreAssertionsEnabled"/> is <c>false</c>.</exception>.
        public static MemoryUsage GetMemoryUsage() {
            // With no stored baseline LastSnapShot is Empty (id 0), so the comparison covers
            // everything since profiling began.
            return GetMemoryUsage(LastSnapShot);
        }

        /// <summary>
        /// Gets the most recently captured base line snapshot for the current thread, that's either <see cref="FastSnapshot(bool)">fast</see> or <see cref="FullSnapshot()">full</see>. If
        /// no base line snapshot has been captured <see cref="MemSnapshot.Empty">an empty snapshot</see> will be returned.
        /// </summary>
        internal static MemSnapshot LastSnapShot {
            get {
                if (IsProfiling) {
                    ThreadData threadData = GetThreadData();
                    MemSnapshot snapshot = threadData != null ? threadData.lastSnapshot : null;

                    // A disposed (-1) or empty (0) baseline is not returned; Empty comes back
                    // instead, so callers never compare against a released id.
                    if (snapshot != null && snapshot.IsValid) {
                        return snapshot;
                    }
                }
             
                return MemSnapshot.Empty;               
            }
        }

        /// <summary>
        /// Internal capture used when assertions have no current snapshot; includeInstances asks
        /// the native side to record instance data.
        /// </summary>
        internal static MemSnapshot FastInternalSnapshot(bool includeInstances) {
            lock (s_syncRoot) {
                // Perform a GC first - we don't want to record "unused" memory
                // Also - the technology used to free managed memory requires a garbage collection first
                System.GC.Collect();
                // but objects only become garbage when their finalizers have run
                System.GC.WaitForPendingFinalizers();

                // Taken inside the lock right after the GC, so no other snapshot lands between the
                // collection and the capture.
                int id = UnsafeNativeMethods.CollectFastSnapShot2(includeInstances);

                return new MemSnapshot(id);
            }
        }

        /// <summary>
        /// Takes a snapshot of the current memory usage.
        /// </summary>
        /// <param name="storeAsBaseSnapshot">Specifies whether the snapshot should be stored as the current base line snapshot. The base 
        /// line snapshot is used by <see cref="GetMemoryUsage()"/>.
        /// </param>
        /// <returns>A snapshot of the memory usage or <see cref="MemSnapshot.Empty"/> if not profiling. If the snapshot failed this method will also return <see cref="MemSnapshot.Empty"/>.</returns>
        public static MemSnapshot FullSnapshot(bool storeAsBaseSnapshot = false) {
            // Both FullSnapshot overloads follow the same order as FastSnapshot: pick thread data,
            // clear the old baseline, force a GC, capture, then store the new baseline.
            if (!IsProfiling) {
                return MemSnapshot.Empty;
            }

            lock(s_syncRoot)
            {
                ThreadData threadData;

                if (storeAsBaseSnapshot) {
                    threadData = CreateThreadData();
                } else {
                    threadData = GetThreadData();
                }

                if (threadData != null) {
                    // Cleared before the GC and capture so that a failure part-way leaves no stale
                    // baseline.
                    threadData.lastSnapshot = MemSnapshot.Empty;
                }

                MemSnapshot snapshot = new MemSnapshot();
                // Perform a GC first - we don't want to record "unused" memory
                // Also - the technology used to free managed memory requires a garbage collection first

                System.GC.Collect();
                // but objects only become garbage when their finalizers have run
                System.GC.WaitForPendingFinalizers();

                // A null name gives an unnamed full snapshot; the named overload passes its name
                // for the profiler's log.
                int id = UnsafeNativeMethods.CollectFullSnapShot(null);

                snapshot.Init(id);

                if (storeAsBaseSnapshot) {
                    threadData.lastSnapshot = snapshot;
                }

                return snapshot;
            }
        }

        /// <summary>
        /// Takes a snapshot of the current memory usage.
        /// </summary>
        /// <param name="snapShotName">The name of the snapshot, which will also be included in the generated log file.</param>
        /// <param name="storeAsBaseSnapshot">Specifies whether the snapshot should be stored as the current base line snapshot. The base 
		/// line snapshot is used by <see cref="GetMemoryUsage()"/>.
        /// </param>
        /// <returns>A snapshot of the memory usage or <see cref="MemSnapshot.Empty"/> if not profiling. If the snapshot failed this method will also return <see cref="MemSnapshot.Empty"/></returns>
        public static MemSnapshot FullSnapshot(string snapShotName, bool storeAsBaseSnapshot = false) {
            if (!IsProfiling) {
                return MemSnapshot.Empty;
            }

            lock(s_syncRoot)
            {
                ThreadData threadData;

                if (storeAsBaseSnapshot) {
                    threadData = CreateThreadData();
                } else {
                    threadData = GetThreadData();
                }

                if (threadData != null) {
                    threadData.lastSnapshot = MemSnapshot.Empty;
                }

                MemSnapshot snapshot = new MemSnapshot();
                // Perform a GC first - we don't want to record "unused" memory
                // Also - the technology used to free managed memory requires a garbage collection first

                System.GC.Collect();
                // but objects only become garbage when their finalizers have run
                System.GC.WaitForPendingFinalizers();

                // The name is passed straight to the native call unchecked; null behaves as in the
                // unnamed overload.
                int id = UnsafeNativeMethods.CollectFullSnapShot(snapShotName);

                snapshot.Init(id);

                if (storeAsBaseSnapshot) {
                    threadData.lastSnapshot = snapshot;
                }

                return snapshot;
            }
        }

        /// <summary>
        /// Adds a comment to be included in the logs.
        /// </summary>
        /// <param name="comment">The comment.</param>
        public static void AddRealTimeComment(string comment) {
            if (IsProfiling) {
                // Comments are dropped silently when not profiling, so callers can log
                // unconditionally.
                UnsafeNativeMethods.AddRealTimeCommentCore(comment);
            }
        }

        /// <summary>
        /// Adds a comment in a categorize to be included in the logs.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="comment">The comment.</param>
        public static void AddRealTimeComment(string category, string comment) {
            if (IsProfiling) {
                UnsafeNativeMethods.AddRealTimeCategoryAndCommentCore(category, comment);
            }
        }
    }
}
