using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;

using JetBrains.Annotations;

namespace GaltaVan.NetMemProfiler
{
	/// <summary>
	/// Provides memory profiling services.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	public static class MemProfiler
	{
		/// <summary>
		/// The minimum version for the profiler.
		/// </summary>
		const int MinProfilerApiVersion = 1392;

		/// <summary>
		/// Guards initialisation and serialises snapshot collection across threads.
		/// </summary>
		static readonly object s_syncRoot = new object();

		//// s_isProfiling is marked as volatile, which ensures
		//// it's safe to use in a double-checked locking pattern.
		//// See, for example, http://msdn.microsoft.com/en-us/library/ms998558.aspx
		static volatile bool s_isProfiling;
		/// <summary>
		/// These flags are written under s_syncRoot but read without the lock, so they are
		/// volatile.
		/// </summary>
		static volatile bool s_assertionsEnabled;
		static volatile bool s_isProfilingInitialized;
		/// <summary>
		/// Set before any native call so that a nested call into InitIsProfiling on the same thread
		/// returns without starting initialisation again.
		/// </summary>
		static volatile bool s_isInitializing;


		/// <summary>
		/// Each thread keeps its own base snapshot and assertion state.
		/// </summary>
		[ThreadStatic]
		static ThreadData s_threadData;

		internal sealed class ThreadData
		{
			internal MemSnapshot lastSnapshot;
			internal MemSnapshot currAssertionsSnapshot;

			internal bool memoryLeakDetected;
			internal int activeAssertionsCount;
		}

		internal static ThreadData CreateThreadData()
		{
			// Thread data exists only while profiling is active.
			if (!IsProfiling)
				throw new InvalidOperationException("Cannot create thread data when not profiling.");

			ThreadData threadData = s_threadData;
			if (threadData == null)
			{
				threadData = new ThreadData();
				s_threadData = threadData;
			}

			return threadData;
		}

		internal static ThreadData GetThreadData()
		{
			// Returns null when profiling is off, even if thread data was created earlier.
			if (IsProfiling)
				return s_threadData;

			return null;
		}

		static void InitIsProfiling()
		{
			lock (s_syncRoot)
			{
				if (!s_isProfilingInitialized && !s_isInitializing)
				{
					// Avoid recurse calling InitIsProfiling using GetProfilerApiVersion and more unsafe methods below.
					// Will occur if GaltaVan.Profiler.dll is deployed as part of the project, instead of being loaded by the profiler.
					s_isInitializing = true;

					try
					{
						// If the profiler module is not loaded, profiling is treated as inactive
						// and no p/invoke is attempted.
						IntPtr profilerModule = UnsafeNativeMethods.GetModuleHandle("ProfilerCallBack");
						if (profilerModule != IntPtr.Zero)
						{
							try
							{
								// Profiler versions older than the minimum are treated as
								// inactive.
								s_isProfiling = UnsafeNativeMethods.GetProfilerApiVersion() >= MemProfiler.MinProfilerApiVersion;
								s_assertionsEnabled = UnsafeNativeMethods.AreAssertionsActive();
							}
							catch (Exception)
							{
								// Consider profiler to be inactive!
							}

							if (s_isProfiling)
								MemAssertion.Init();
						}
					}
					catch (SecurityException)
					{
						// Consider profiler to be inactive!
					}
					catch (DllNotFoundException)
					{
						// Consider profiler to be inactive!
					}

					// Set even after a failure, so detection runs only once for each process.
					s_isProfilingInitialized = true;
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the profiler is active.
		/// </summary>
		public static bool IsProfiling
		{
			get
			{
				// Double-checked lock: after initialisation, readers never take the lock.
				if(!s_isProfilingInitialized)
					InitIsProfiling();

				return s_isProfiling;
			}
		}

		/// <summary>
		/// Gets a value indicating whether an assertion state is currently active or not.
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
		/// Performs a quick memory snapshot consisting of the number and sizes of objects currently on the heap.
		/// </summary>
		/// <param name="storeAsBaseSnapshot">if <c>true</c> the returned snapshot will be stored as the base snapshot,
		/// i.e. the snapshot returned from <see cref="LastSnapShot"/>.</param>
		/// <returns>A <see cref="MemSnapshot"/>.</returns>
		public static MemSnapshot FastSnapshot( bool storeAsBaseSnapshot )
		{
			if (IsProfiling)
			{
				lock (s_syncRoot)
				{
					// Storing a base snapshot creates thread data if needed; otherwise existing
					// data, if any, is only cleared.
					ThreadData threadData = storeAsBaseSnapshot ? CreateThreadData() : GetThreadData();

					// The previous base is cleared before collecting, so a failed collection does
					// not leave an outdated base in place.
					if(threadData != null)
						threadData.lastSnapshot = MemSnapshot.Empty;

					MemSnapshot snapshot = new MemSnapshot();
					int nSnapshotId = UnsafeNativeMethods.CollectFastSnapShot2(false);
					snapshot.Init(nSnapshotId);

					// threadData is non-null here because CreateThreadData either returns data or
					// throws.
					if (storeAsBaseSnapshot)
						threadData.lastSnapshot = snapshot;

					return snapshot;
				}
			}
			else
				return MemSnapshot.Empty;
		}

		/// <summary>
		/// Performs a quick memory snapshot consisting of the number and sizes of objects currently on the heap.
		/// </summary>
		/// <returns>A <see cref="MemSnapshot"/>.</returns>
		public static MemSnapshot FastSnapshot()
		{
			return MemProfiler.FastSnapshot(false);
		}

		public static MemoryUsage GetMemoryUsage( [CanBeNull] MemSnapshot baseSnapshot )
		{
			if (IsProfiling)
			{
				// An active assertion snapshot is reused; otherwise a fresh snapshot is taken with
				// a forced collection first.
				MemSnapshot currSnapshot = MemAssertion.CurrAssertionsSnapShot;
				if (currSnapshot == null)
					currSnapshot = FastInternalSnapshot(true);

				// Throws when baseSnapshot is not older than the current snapshot.
				return new MemoryUsage(currSnapshot, baseSnapshot);
			}
			else
				return null;
		}

		public static MemoryUsage GetMemoryUsage()
		{
			return MemProfiler.GetMemoryUsage(MemProfiler.LastSnapShot);
		}

		/// <summary>
		/// Gets the last <see cref="MemSnapshot"/> taken. If profiling is inactive or no snapshot was
		/// taken, an empty <see cref="MemSnapshot"/> is returned.
		/// </summary>
		internal static MemSnapshot LastSnapShot
		{
			get
			{
				if (IsProfiling)
				{
					MemSnapshot snapshot = GetThreadData()?.lastSnapshot;
					// A snapshot that is no longer valid falls back to Empty, so comparisons then
					// run against the empty snapshot.
					if (snapshot != null && snapshot.IsValid)
						return snapshot;
				}

				return MemSnapshot.Empty;
			}
		}

		internal static MemSnapshot FastInternalSnapshot( bool includeInstances )
		{
			lock (MemProfiler.s_syncRoot)
			{
				// Collecting and finalizing first keeps garbage out of the counts. The lock keeps
				// concurrent snapshots from overlapping.
				GC.Collect();
				GC.WaitForPendingFinalizers();

				return new MemSnapshot(UnsafeNativeMethods.CollectFastSnapShot2(includeInstances));
			}
		}

		/// <summary>
		/// Signals that a test is about to begin.
		/// </summary>
		/// <remarks>
		/// This method only has an effect when memory profiling is active. It can help you locate which parts
		/// of your program that generate garbage objects. You can specify a test name, which makes it possible
		/// to have nested tests.
		/// </remarks>
		/// <returns>An <see cref="ActiveTest"/> struct that you can use within a using block</returns>
		public static ActiveTest BeginTest( string testName )
		{
			if (IsProfiling)
				UnsafeNativeMethods.BeginTest(testName ?? "");

			// Always returns a token, even when profiling is off, so a using block works either
			// way.
			return new ActiveTest();
		}

		/// <summary>
		/// Signals that a test is about to begin.
		/// </summary>
		/// <remarks>
		/// This method only has an effect when memory profiling is active. It can help you locate which parts
		/// of your program that generate garbage objects.
		/// </remarks>
		public static void BeginTest()
		{
			MemProfiler.BeginTest("");
		}

		/// <summary>
		/// Signals that a test has ended.
		/// </summary>
		/// <remarks>
		/// This method only has an effect when memory profiling is active.	
		/// </remarks>
		private static void EndTest( string testName )
		{
			if (IsProfiling)
				UnsafeNativeMethods.EndTest(testName ?? "");
		}

		/// <summary>
		/// Signals that a test has ended.
		/// </summary>
		/// <remarks>
		/// This method only has an effect when memory profiling is active.	
		/// </remarks>
		public static void EndTest()
		{
			MemProfiler.EndTest("");
		}

			
		/// <summary>
		/// Performs a full memory snapshot consisting of the number and sizes of objects currently on the heap,
		/// their paths to the garbage collector roots together with textual descriptions of these paths.
		/// </summary>
		/// <param name="storeAsBaseSnapshot">if <c>true</c> the returned snapshot will be stored as the base snapshot,
		/// i.e. the snapshot returned from <see cref="LastSnapShot"/>.</param>
		/// <returns>A <see cref="MemSnapshot"/>.</returns>
		public static MemSnapshot FullSnapshot( bool storeAsBaseSnapshot = false )
		{
			if (!IsProfiling)
				return MemSnapshot.Empty;

			lock (MemProfiler.s_syncRoot)
			{
				ThreadData threadData = storeAsBaseSnapshot ? CreateThreadData() : GetThreadData();

				if (threadData != null)
					threadData.lastSnapshot = MemSnapshot.Empty;

				MemSnapshot snapshot = new MemSnapshot();

				// Garbage is collected and finalizers are run before the snapshot, so only
				// reachable objects are recorded.
				GC.Collect();
				GC.WaitForPendingFinalizers();

				// A null name leaves the snapshot unnamed.
				int nSnapshotId = UnsafeNativeMethods.CollectFullSnapShot(null);
				snapshot.Init(nSnapshotId);
				if (storeAsBaseSnapshot)
					threadData.lastSnapshot = snapshot;

				return snapshot;
			}
		}

		/// <summary>
		/// Performs a full memory snapshot consisting of the number and sizes of objects currently on the heap,
		/// their paths to the garbage collector roots together with textual descriptions of these paths.
		/// </summary>
		/// <param name="snapshotName">A snapshot name displayed in the Saturn UI.</param>
		/// <param name="storeAsBaseSnapshot">if <c>true</c> the returned snapshot will be stored as the base snapshot,
		/// i.e. the snapshot returned from <see cref="LastSnapShot"/>.</param>
		/// <returns>A <see cref="MemSnapshot"/>.</returns>
		public static MemSnapshot FullSnapshot(string snapshotName, bool storeAsBaseSnapshot = false)
		{
			if (!IsProfiling)
				return MemSnapshot.Empty;

			lock (MemProfiler.s_syncRoot)
			{
				ThreadData threadData = storeAsBaseSnapshot ? CreateThreadData() : GetThreadData();

				if (threadData != null)
					threadData.lastSnapshot = MemSnapshot.Empty;

				MemSnapshot snapshot = new MemSnapshot();

				GC.Collect();
				GC.WaitForPendingFinalizers();

				int nSnapshotId = UnsafeNativeMethods.CollectFullSnapShot(snapshotName);
				snapshot.Init(nSnapshotId);
				if (storeAsBaseSnapshot)
					threadData.lastSnapshot = snapshot;

				return snapshot;
			}
		}

		/// <summary>
		/// Adds a real-time comment that is shown in the Object Allocation Rates chart in the Saturn UI.
		/// </summary>
		/// <param name="comment">The comment.</param>
		public static void AddRealTimeComment(string comment)
		{
			if (IsProfiling)
				UnsafeNativeMethods.AddRealTimeCommentCore(comment);
		}

		/// <summary>
		/// Adds a real-time comment that is shown in the Object Allocation Rates chart in the Saturn UI.
		/// </summary>
		/// <param name="category">The comment category.</param>
		/// <param name="comment">The comment.</param>
		public static void AddRealTimeComment( string category, string comment)
		{
			if (IsProfiling)
				UnsafeNativeMethods.AddRealTimeCategoryAndCommentCore(category, comment);
		}
	}
}
