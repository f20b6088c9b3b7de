using System;
using System.Collections;
using System.Text;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Security;

namespace GaltaVan.NetMemProfiler
{
	/// <summary>
	/// Static class that provides assertions about memory usage.
	/// </summary>
	public sealed class MemAssertion
	{
		/// <summary>
		/// Creates an MemAssertion-instance. (Private so that 
		/// no instances are created.)
		/// </summary>
		private MemAssertion()
		{
		}

		private static bool MemoryLeakDetected
		{
			// The getter uses GetThreadData, which does not create per-thread data. A thread that
			// never stored anything reads false, and no data is allocated just to read it.
			get
			{
				if (MemProfiler.IsProfiling)
				{
					MemProfiler.ThreadData localThreadData = MemProfiler.GetThreadData();
					if (localThreadData != null)
					{
						return localThreadData.memoryLeakDetected;
					}
				}
				return false;
			}
			// The setter uses CreateThreadData, so the first write on a thread allocates its
			// state. When not profiling, the write is silently dropped.
			set
			{
				if (MemProfiler.IsProfiling)
				{
					MemProfiler.ThreadData localThreadData = MemProfiler.CreateThreadData();
					localThreadData.memoryLeakDetected = value;
				}
			}
		}

		/// <summary>
		/// Outside a session, a failed assertion is reported to the profiler and to subscribers
		/// immediately. Inside a session, only a per-thread flag is set. EndAssertions then reports
		/// once for the whole session, however many assertions failed.
		/// </summary>
		private static void SetMemoryLeakDetected()
		{
			if (CurrAssertionsSnapShot == null)
			{
				UnsafeNativeMethods.ReportMemoryLeaks();
				NotifyAssertionFailed();
			}
			else
			{
				MemoryLeakDetected = true;
			}
		}

		/// <summary>
		/// This builds one of two forms. For native code, each assembly-qualified name is followed
		/// by '\0', so two types give "A\0B\0". For display, the form is "Types:" followed by
		/// tab-indented pretty names separated by CRLF. A single type uses "Type:". An empty array
		/// gives "" for native code and "Types:" for display.
		/// </summary>
		private static string CreateTypesString(Type[] types, bool forApi)
		{
			StringBuilder sb = new StringBuilder();
			if (!forApi)
			{
				if (types.Length > 1)
				{
					sb.Append("Types:");
				}
				else
				{
					sb.Append("Type:");
				}
			}

			for (int i = 0; i < types.Length; i++)
			{
				Type type = types[i];
				if (!forApi)
				{
					if (i > 0)
					{
						sb.Append("\r\n");
					}
					sb.Append("\t");
				}

				if (forApi)
				{
					// Both flags on AppendTypeString are set so that native code receives the
					// fullest name form the builder offers. The '\0' after each name delimits the
					// list.
					TypeNameBuilder.AppendTypeString(sb, type, true, true);
					sb.Append('\0');
				}
				else
				{
					TypeNameBuilder.AppendPrettyTypeString(sb, type);
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// This mirrors the Type[] overload for names given as strings. The names are copied
		/// verbatim, so native matching depends on how the caller spelled them.
		/// </summary>
		private static string CreateTypesString(string[] types, bool forApi)
		{
			StringBuilder sb = new StringBuilder();
			if (!forApi)
			{
				if (types.Length > 1)
				{
					sb.Append("Types:");
				}
				else
				{
					sb.Append("Type:");
				}
			}

			for (int i = 0; i < types.Length; i++)
			{
				string type = types[i];
				if (!forApi)
				{
					if (i > 0)
					{
						sb.Append("\r\n");
					}
					sb.Append("\t");
				}

				sb.Append(type);
				if (forApi)
				{
					sb.Append('\0');
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// This is the single-type form. For display it has a "Type:\t" prefix, and for native code
		/// a single '\0'-terminated name.
		/// </summary>
		private static string CreateTypeString(Type type, bool forApi)
		{
			StringBuilder sb = new StringBuilder();
			if (!forApi)
			{
				sb.Append("Type:\t");
			}

			if (forApi)
			{
				TypeNameBuilder.AppendTypeString(sb, type, true, true);
				sb.Append('\0');
			}
			else
			{
				TypeNameBuilder.AppendPrettyTypeString(sb, type);
			}

			return sb.ToString();
		}

		private static string CreateTypeString(string type, bool forApi)
		{
			StringBuilder sb = new StringBuilder();
			if (!forApi)
			{
				sb.Append("Type:\t");
			}

			sb.Append(type);
			if (forApi)
			{
				sb.Append('\0');
			}

			return sb.ToString();
		}


		private static MemProfiler.InternalMemSnapShot CurrAssertionsSnapShot
		{
			// This follows the same pattern as MemoryLeakDetected. Reads never allocate thread
			// data, and null means there is no active session on this thread (or no profiling).
			get
			{
				if (MemProfiler.IsProfiling)
				{
					MemProfiler.ThreadData localThreadData = MemProfiler.GetThreadData();
					if (localThreadData != null)
					{
						return localThreadData.currAssertionsSnapShot;
					}
				}
				return null;
			}
			set
			{
				if (MemProfiler.IsProfiling)
				{
					MemProfiler.ThreadData localThreadData = MemProfiler.CreateThreadData();
					localThreadData.currAssertionsSnapShot = value;
				}
			}
		}

		public static AssertionsSession BeginAssertions()
		{
			// Don't allow nested assertion sessions, since the class was not designed for it.
			if (CurrAssertionsSnapShot != null)
			{
				throw new InvalidOperationException("Cannot begin new assertions when assertions are already being performed.");
			}

			// The snapshot taken here is shared by every assertion in the session, so they all
			// evaluate against the same point. Without a session, each assertion takes its own
			// fresh snapshot instead.
			if (isInitialized)
			{
				CurrAssertionsSnapShot = MemProfiler.FastInternalSnapShot();
			}
			return new AssertionsSession();
		}

		public static void EndAssertions()
		{
			// Before Init has completed, ending without a session is tolerated, because
			// BeginAssertions does not record a snapshot then. Once initialized, disposing the
			// same session twice throws here on the second call.
			if (isInitialized && CurrAssertionsSnapShot == null)
			{
				throw new InvalidOperationException("Cannot end assertions unless assertions have been started.");
			}

			try
			{
				if (MemoryLeakDetected)
				{
					UnsafeNativeMethods.ReportMemoryLeaks();
					NotifyAssertionFailed();
				}
			}
			finally
			{
				// Clearing happens in finally so that a throwing AssertionFailed handler or native
				// report cannot leave this thread stuck in a session. Otherwise the next
				// BeginAssertions would throw.
				CurrAssertionsSnapShot = null;
				MemoryLeakDetected = false;
			}
		}

		public static event EventHandler AssertionFailed;

		/// <summary>
		/// The handler is copied first so that an unsubscribe on another thread between the null
		/// check and the call cannot cause a NullReferenceException. The sender is null because the
		/// event is static.
		/// </summary>
		private static void NotifyAssertionFailed()
		{
			// Cache in local variable to avoid threading issues
			EventHandler tempAssertionFailed = AssertionFailed;
			if (tempAssertionFailed != null)
			{
				tempAssertionFailed(null, EventArgs.Empty);
			}
		}



		#region NoInstances

		/// <summary>
		/// Asserts that the specified type has no instances.
		/// </summary>
		/// <param name="type">The type to assert.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoInstances(Type type)
		{
			// Without a profiler attached, every assertion reports success and does no work.
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			// NoInlining keeps this public method as a real frame. The call stack id taken here
			// therefore belongs to the test code's call, not to a merged frame.
			return NoInstancesCore(type, false, UnsafeNativeMethods.GetCallStackId());
		}

		/// <summary>
		/// Asserts that the specified type has no instances.
		/// </summary>
		/// <param name="type">The type to assert.</param>
		/// <param name="includeSubclasses">Specifies whether subclasses should be included in the assertion.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoInstances(Type type, bool includeSubclasses)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoInstancesCore(type, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoInstances(string type)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoInstancesCore(type, UnsafeNativeMethods.GetCallStackId());
		}

		/// <summary>
		/// Asserts that the specified type has no instances.
		/// </summary>
		/// <param name="type">The type to assert.</param>
		/// <param name="callStackId">The call stack id of the assertions call.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		private static bool NoInstancesCore(Type type, bool includeSubclasses, int callStackId)
		{
			// NoInstances checks the live instances in the snapshot, not allocations since a
			// point. That is why gcCount is 0 and the check always covers all threads.
			if (MemProfiler.IsProfiling)
			{
				string assertionsText;
				if (includeSubclasses)
				{
					assertionsText = "NoInstances of Type (including subclasses)";
				}
				else
				{
					assertionsText = "NoInstances of Type";
				}

				string typesText = CreateTypeString(type, false);

				MemProfiler.InternalMemSnapShot snapShot = CurrAssertionsSnapShot;
				if (snapShot == null)
				{
					snapShot = MemProfiler.FastInternalSnapShot();
				}
				string assertionParams = CreateTypeString(type, true);
				// The final false marks the names as built from Type objects. The string-name
				// overloads pass true.
				if (!UnsafeNativeMethods.AssertNoInstancesOfTypes(snapShot.SnapShotId, assertionParams,
					false, includeSubclasses, 0, callStackId, assertionsText, typesText, false))
				{
					SetMemoryLeakDetected();
					return false;
				}

				// Only SnapShotId crosses to native code. The snapshot object is held reachable
				// until after the native call returns, so it cannot be collected while its id is
				// still in use.
				GC.KeepAlive(snapShot);
				return true;
			}
			return true;
		}

		/// <summary>
		/// Asserts that the specified type has no instances.
		/// </summary>
		/// <param name="type">The type to assert.</param>
		/// <param name="callStackId">The call stack id of the assertions call.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		private static bool NoInstancesCore(string typesText, int callStackId)
		{
			if (MemProfiler.IsProfiling)
			{
				string assertionsText = "NoInstances of Type";
				
				MemProfiler.InternalMemSnapShot snapShot = CurrAssertionsSnapShot;
				if (snapShot == null)
				{
					snapShot = MemProfiler.FastInternalSnapShot();
				}

				// The caller's name is built into a '\0'-terminated native name and a labelled
				// display text, as in the string[] overload.
				if (!UnsafeNativeMethods.AssertNoInstancesOfTypes(snapShot.SnapShotId, CreateTypeString(typesText, true),
					false, false, 0, callStackId, assertionsText, CreateTypeString(typesText, false), true))
				{
					SetMemoryLeakDetected();
					return false;
				}

				GC.KeepAlive(snapShot);
				return true;
			}
			return true;
		}

		/// <summary>
		/// Asserts that the specified type has no instances.
		/// </summary>
		/// <param name="type">The type to assert.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoInstances(Type[] types)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoInstancesCore(types, false, UnsafeNativeMethods.GetCallStackId());
		}

		/// <summary>
		/// Asserts that the specified type has no instances.
		/// </summary>
		/// <param name="type">The type to assert.</param>
		/// <param name="includeSubclasses">Specifies whether subclasses should be included in the assertion.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoInstances(Type[] types, bool includeSubclasses)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoInstancesCore(types, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoInstances(string[] types)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoInstancesCore(types, UnsafeNativeMethods.GetCallStackId());
		}


		/// <summary>
		/// Asserts that the specified type has no instances.
		/// </summary>
		/// <param name="type">The type to assert.</param>
		/// <param name="callStackId">The call stack id of the assertions call.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		private static bool NoInstancesCore(Type[] types, bool includeSubclasses, int callStackId)
		{
			if (MemProfiler.IsProfiling)
			{
				string assertionsText;
				if (includeSubclasses)
				{
					assertionsText = "NoInstances of Type(s) (including subclasses)";
				}
				else
				{
					assertionsText = "NoInstances of Type(s)";
				}

				string typesText = CreateTypesString(types, false);


				MemProfiler.InternalMemSnapShot snapShot = CurrAssertionsSnapShot;
				if (snapShot == null)
				{
					snapShot = MemProfiler.FastInternalSnapShot();
				}
				if (!UnsafeNativeMethods.AssertNoInstancesOfTypes(snapShot.SnapShotId, CreateTypesString(types, true),
					false, includeSubclasses, 0, callStackId, assertionsText, typesText, false))
				{
					SetMemoryLeakDetected();
					return false;
				}

				GC.KeepAlive(snapShot);
				return true;
			}
			return true;
		}

		/// <summary>
		/// Asserts that the specified type has no instances.
		/// </summary>
		/// <param name="type">The type to assert.</param>
		/// <param name="callStackId">The call stack id of the assertions call.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		private static bool NoInstancesCore(string[] types, int callStackId)
		{
			if (MemProfiler.IsProfiling)
			{
				string assertionsText = "NoInstances of Type(s)";

				string typesText = CreateTypesString(types, false);

				MemProfiler.InternalMemSnapShot snapShot = CurrAssertionsSnapShot;
				if (snapShot == null)
				{
					snapShot = MemProfiler.FastInternalSnapShot();
				}
				if (!UnsafeNativeMethods.AssertNoInstancesOfTypes(snapShot.SnapShotId, CreateTypesString(types, true),
					false, false, 0, callStackId, assertionsText, typesText, true))
				{
					SetMemoryLeakDetected();
					return false;
				}

				GC.KeepAlive(snapShot);
				return true;
			}
			return true;
		}

		#endregion NoInstances


		#region NoNewInstances

		/// <summary>
		/// Asserts that no new instances has been allocated since the last assertion or snapshot.
		/// </summary>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances()
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			// MemSnapShot.Empty means no comparison snapshot was given, so the baseline falls back
			// to the last snapshot.
			return NoNewInstancesHelper(MemSnapShot.Empty, AssertionsThread.Caller, UnsafeNativeMethods.GetCallStackId());
		}


		/// <summary>
		/// Asserts that no new instances has been allocated in the specified threads
		/// since the last assertion or snapshot.
		/// </summary>
		/// <param name="assertionsThread">The threads to be asserted for new instances.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesHelper(MemSnapShot.Empty, assertionsThread, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(Type type)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesHelper(MemSnapShot.Empty, type, AssertionsThread.Caller, false, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(Type type, bool includeSubclasses)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesHelper(MemSnapShot.Empty, type, AssertionsThread.Caller, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(Type type, bool includeSubclasses, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesHelper(MemSnapShot.Empty, type, assertionsThread, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(Type type, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesHelper(MemSnapShot.Empty, type, assertionsThread, false, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(string type)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesHelper(MemSnapShot.Empty, type, AssertionsThread.Caller, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(string type, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesHelper(MemSnapShot.Empty, type, assertionsThread, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(Type[] types)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesHelper(MemSnapShot.Empty, types, AssertionsThread.Caller, false, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(Type[] types, bool includeSubclasses)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesHelper(MemSnapShot.Empty, types, AssertionsThread.Caller, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(Type[] types, bool includeSubclasses, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesHelper(MemSnapShot.Empty, types, assertionsThread, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(Type[] types, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesHelper(MemSnapShot.Empty, types, assertionsThread, false, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(string[] types)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesHelper(MemSnapShot.Empty, types, AssertionsThread.Caller, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(string[] types, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesHelper(MemSnapShot.Empty, types, assertionsThread, UnsafeNativeMethods.GetCallStackId());
		}

		/// <summary>
		/// Asserts that no new instances has been allocated since the specified
		/// comparison snapshot.
		/// </summary>
		/// <param name="comparisonSnapshot">The comparison snapshot.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(MemSnapShot comparisonSnapshot)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesHelper(comparisonSnapshot, AssertionsThread.Caller, UnsafeNativeMethods.GetCallStackId());
		}

		/// <summary>
		/// Asserts that no new instances has been allocated in the specified threads
		/// since the specified comparison snapshot.
		/// </summary>
		/// <param name="comparisonSnapshot">The comparison snapshot.</param>
		/// <param name="assertionsThread">The threads to be asserted for new instances.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(MemSnapShot comparisonSnapshot, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesHelper(comparisonSnapshot, assertionsThread, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(MemSnapShot comparisonSnapshot, Type type)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesHelper(comparisonSnapshot, type, AssertionsThread.Caller, false, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(MemSnapShot comparisonSnapshot, Type type, bool includeSubclasses)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesHelper(comparisonSnapshot, type, AssertionsThread.Caller, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(MemSnapShot comparisonSnapshot, Type type, bool includeSubclasses, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesHelper(comparisonSnapshot, type, assertionsThread, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(MemSnapShot comparisonSnapshot, Type type, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesHelper(comparisonSnapshot, type, assertionsThread, false, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(MemSnapShot comparisonSnapshot, string type)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesHelper(comparisonSnapshot, type, AssertionsThread.Caller, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(MemSnapShot comparisonSnapshot, string type, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesHelper(comparisonSnapshot, type, assertionsThread, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(MemSnapShot comparisonSnapshot, Type[] types)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesHelper(comparisonSnapshot, types, AssertionsThread.Caller, false, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(MemSnapShot comparisonSnapshot, Type[] types, bool includeSubclasses)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesHelper(comparisonSnapshot, types, AssertionsThread.Caller, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(MemSnapShot comparisonSnapshot, Type[] types, bool includeSubclasses, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesHelper(comparisonSnapshot, types, assertionsThread, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(MemSnapShot comparisonSnapshot, Type[] types, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesHelper(comparisonSnapshot, types, assertionsThread, false, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(MemSnapShot comparisonSnapshot, string[] types)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesHelper(comparisonSnapshot, types, AssertionsThread.Caller, UnsafeNativeMethods.GetCallStackId());
		}


		/// <summary>
		/// Helper method for assertion methods that don't take a type as a parameter.
		/// </summary>
		/// <param name="sinceSnapshot">The snapshot to compare to.</param>
		/// <param name="assertionsThread">The threads that should be asserted.</param>
		/// <param name="callStackId">The call stack id of the assertions call.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		private static bool NoNewInstancesHelper(MemSnapShot sinceSnapshot, AssertionsThread assertionsThread, int callStackId)
		{
			string assertionsText;
			AssertionsThread index = assertionsThread;
			// Only Caller and All are accepted. Any other value throws before a snapshot is taken
			// or any text is built.
			switch (index)
			{
				case AssertionsThread.Caller:
					if (sinceSnapshot != MemSnapShot.Empty)
					{
						assertionsText = "NoNewInstances since specified snapshot in current thread.";
					}
					else
					{
						assertionsText = "NoNewInstances in current thread.";
					}
					break;
				case AssertionsThread.All:
					if (sinceSnapshot != MemSnapShot.Empty)
					{
						assertionsText = "NoNewInstances since specified snapshot.";
					}
					else
					{
						assertionsText = "NoNewInstances.";
					}
					break;
				default:
					throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");
			}
			// No types are passed to the Except core. Nothing is excepted, so any new instance of
			// any type fails the assertion. The wording checks MemSnapShot.Empty instead of
			// HasGcCount.
			return NoNewInstancesExceptCore(sinceSnapshot, Type.EmptyTypes, assertionsThread == AssertionsThread.Caller, false, callStackId, assertionsText, "");
		}

		private static bool NoNewInstancesHelper(MemSnapShot comparisonSnapshot, Type type, AssertionsThread assertionsThread, bool includeSubclasses, int callStackId)
		{
			string assertionsText;
			AssertionsThread index = assertionsThread;
			switch (index)
			{
				case AssertionsThread.Caller:
					if (comparisonSnapshot.HasGcCount)
					{
						assertionsText = includeSubclasses ? "NoNewInstances of Type (including subclasses), since specified snapshot in current thread." : "NoNewInstances of Type, since specified snapshot in current thread.";
					}
					else
					{
						assertionsText = includeSubclasses ? "NoNewInstances of Type (including subclasses), in current thread." : "NoNewInstances of Type, in current thread.";
					}
					break;
				case AssertionsThread.All:
					if (comparisonSnapshot.HasGcCount)
					{
						assertionsText = includeSubclasses ? "NoNewInstances of Type (including subclasses), since specified snapshot." : "NoNewInstances of Type, since specified snapshot.";
					}
					else
					{
						assertionsText = includeSubclasses ? "NoNewInstances of Type (including subclasses)." : "NoNewInstances of Type.";
					}
					break;
				default:
					throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");
			}
			// Caller becomes thisThreadOnly = true. The display text is built here, while the
			// native name list is built in the core.
			return NoNewInstancesCore(comparisonSnapshot, type, assertionsThread == AssertionsThread.Caller, includeSubclasses, callStackId, assertionsText, CreateTypeString(type, false));
		}

		private static bool NoNewInstancesHelper(MemSnapShot comparisonSnapshot, string type, AssertionsThread assertionsThread, int callStackId)
		{
			string assertionsText;
			AssertionsThread index = assertionsThread;
			switch (index)
			{
				case AssertionsThread.Caller:
					if (comparisonSnapshot.HasGcCount)
					{
						assertionsText = "NoNewInstances of Type, since specified snapshot in current thread.";
					}
					else
					{
						assertionsText = "NoNewInstances of Type, in current thread.";
					}
					break;
				case AssertionsThread.All:
					if (comparisonSnapshot.HasGcCount)
					{
						assertionsText = "NoNewInstances of Type, since specified snapshot.";
					}
					else
					{
						assertionsText = "NoNewInstances of Type.";
					}
					break;
				default:
					throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");
			}
			return NoNewInstancesCore(comparisonSnapshot, type, assertionsThread == AssertionsThread.Caller, callStackId, assertionsText);
		}

		private static bool NoNewInstancesHelper(MemSnapShot comparisonSnapshot, Type[] types, AssertionsThread assertionsThread, bool includeSubclasses, int callStackId)
		{
			// A one-element array is routed to the single-type helper so that the message reads
			// "Type" rather than "Types". A null array falls through to the multi-type path.
			if (types != null && types.Length == 1)
			{
				return NoNewInstancesHelper(comparisonSnapshot, types[0], assertionsThread, includeSubclasses, callStackId);
			}

			string assertionsText;
			AssertionsThread index = assertionsThread;
			switch (index)
			{
				case AssertionsThread.Caller:
					if (comparisonSnapshot.HasGcCount)
					{
						assertionsText = includeSubclasses ? "NoNewInstances of Types (including subclasses), since specified snapshot in current thread." : "NoNewInstances of Types, since specified snapshot in current thread.";
					}
					else
					{
						assertionsText = includeSubclasses ? "NoNewInstances of Types (including subclasses), in current thread." : "NoNewInstances of Types, in current thread.";
					}
					break;
				case AssertionsThread.All:
					if (comparisonSnapshot.HasGcCount)
					{
						assertionsText = includeSubclasses ? "NoNewInstances of Types (including subclasses), since specified snapshot." : "NoNewInstances of Types, since specified snapshot.";
					}
					else
					{
						assertionsText = includeSubclasses ? "NoNewInstances of Types (including subclasses)." : "NoNewInstances of Types.";
					}
					break;
				default:
					throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");
			}
			return NoNewInstancesCore(comparisonSnapshot, types, assertionsThread == AssertionsThread.Caller, includeSubclasses, callStackId, assertionsText, CreateTypesString(types, false));
		}

		private static bool NoNewInstancesHelper(MemSnapShot comparisonSnapshot, string[] types, AssertionsThread assertionsThread, int callStackId)
		{
			// The same single-element rerouting applies for type names.
			if (types != null && types.Length == 1)
			{
				return NoNewInstancesHelper(comparisonSnapshot, types[0], assertionsThread, callStackId);
			}

			string assertionsText;
			AssertionsThread index = assertionsThread;
			switch (index)
			{
				case AssertionsThread.Caller:
					if (comparisonSnapshot.HasGcCount)
					{
						assertionsText = "NoNewInstances of Types, since specified snapshot in current thread.";
					}
					else
					{
						assertionsText = "NoNewInstances of Types, in current thread.";
					}
					break;
				case AssertionsThread.All:
					if (comparisonSnapshot.HasGcCount)
					{
						assertionsText = "NoNewInstances of Types, since specified snapshot.";
					}
					else
					{
						assertionsText = "NoNewInstances of Types.";
					}
					break;
				default:
					throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");
			}
			return NoNewInstancesCore(comparisonSnapshot, types, assertionsThread == AssertionsThread.Caller, callStackId, assertionsText, CreateTypesString(types, false));
		}

		/// <summary>
		/// Core helper method for NoNewInstances assertions of a single type.
		/// </summary>
		/// <param name="comparisonSnapshot">The snapshot to compare to.</param>
		/// <param name="thisThreadOnly">Specifies whether only the current thread should be asserted; false if all threads should be asserted.</param>
		/// <param name="callStackId">The call stack id of the assertions call.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		private static bool NoNewInstancesCore(MemSnapShot comparisonSnapshot, Type type, bool thisThreadOnly, bool includeSubclasses, int callStackId, string assertionsText, string typeText)
		{
			if (MemProfiler.IsProfiling)
			{
				MemProfiler.InternalMemSnapShot snapShot = CurrAssertionsSnapShot;
				if (snapShot == null)
				{
					snapShot = MemProfiler.FastInternalSnapShot();
				}

				// Same baseline rule as in Assert: explicit snapshot, then the last snapshot, then
				// 0. For example, if the comparison snapshot has no gc count and the last snapshot
				// recorded 7, then 7 is sent.
				int gcCount = 0;
				if (comparisonSnapshot.HasGcCount)
				{
					gcCount = comparisonSnapshot.GcCount;
				}
				else if (MemProfiler.LastSnapShot.HasGcCount)
				{
					gcCount = MemProfiler.LastSnapShot.GcCount;
				}

				if (!UnsafeNativeMethods.AssertNoInstancesOfTypes(snapShot.SnapShotId, CreateTypeString(type, true),
					thisThreadOnly, includeSubclasses, gcCount, callStackId, assertionsText, typeText, false))
				{
					SetMemoryLeakDetected();
					return false;
				}

				GC.KeepAlive(snapShot);
				return true;
			}
			return true;
		}

		/// <summary>
		/// Core helper method for NoNewInstances assertions of a single type name.
		/// </summary>
		/// <param name="comparisonSnapshot">The snapshot to compare to.</param>
		/// <param name="thisThreadOnly">Specifies whether only the current thread should be asserted; false if all threads should be asserted.</param>
		/// <param name="callStackId">The call stack id of the assertions call.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		private static bool NoNewInstancesCore(MemSnapShot comparisonSnapshot, string type, bool thisThreadOnly, int callStackId, string assertionsText)
		{
			if (MemProfiler.IsProfiling)
			{
				MemProfiler.InternalMemSnapShot snapShot = CurrAssertionsSnapShot;
				if (snapShot == null)
				{
					snapShot = MemProfiler.FastInternalSnapShot();
				}

				int gcCount = 0;
				if (comparisonSnapshot.HasGcCount)
				{
					gcCount = comparisonSnapshot.GcCount;
				}
				else if (MemProfiler.LastSnapShot.HasGcCount)
				{
					gcCount = MemProfiler.LastSnapShot.GcCount;
				}
				// String names are sent with the final flag true. The display text is rebuilt from
				// the name, because the helper passed none.
				if (!UnsafeNativeMethods.AssertNoInstancesOfTypes(snapShot.SnapShotId, CreateTypeString(type, true),
					thisThreadOnly, false, gcCount, callStackId, assertionsText, CreateTypeString(type, false), true))
				{
					SetMemoryLeakDetected();
					return false;
				}

				GC.KeepAlive(snapShot);
				return true;
			}
			return true;
		}

		/// <summary>
		/// Core helper method for NoNewInstances assertions of several types.
		/// </summary>
		/// <param name="comparisonSnapshot">The snapshot to compare to.</param>
		/// <param name="thisThreadOnly">Specifies whether only the current thread should be asserted; false if all threads should be asserted.</param>
		/// <param name="callStackId">The call stack id of the assertions call.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		private static bool NoNewInstancesCore(MemSnapShot comparisonSnapshot, Type[] types, bool thisThreadOnly, bool includeSubclasses, int callStackId, string assertionsText, string typesText)
		{
			if (MemProfiler.IsProfiling)
			{
				MemProfiler.InternalMemSnapShot snapShot = CurrAssertionsSnapShot;
				if (snapShot == null)
				{
					snapShot = MemProfiler.FastInternalSnapShot();
				}

				int gcCount = 0;
				if (comparisonSnapshot.HasGcCount)
				{
					gcCount = comparisonSnapshot.GcCount;
				}
				else if (MemProfiler.LastSnapShot.HasGcCount)
				{
					gcCount = MemProfiler.LastSnapShot.GcCount;
				}
				if (!UnsafeNativeMethods.AssertNoInstancesOfTypes(snapShot.SnapShotId, CreateTypesString(types, true),
					thisThreadOnly, includeSubclasses, gcCount, callStackId, assertionsText, typesText, false))
				{
					SetMemoryLeakDetected();
					return false;
				}

				GC.KeepAlive(snapShot);
				return true;
			}
			return true;
		}

		/// <summary>
		/// Core helper method for NoNewInstances assertions of several type names.
		/// </summary>
		/// <param name="comparisonSnapshot">The snapshot to compare to.</param>
		/// <param name="thisThreadOnly">Specifies whether only the current thread should be asserted; false if all threads should be asserted.</param>
		/// <param name="callStackId">The call stack id of the assertions call.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		private static bool NoNewInstancesCore(MemSnapShot comparisonSnapshot, string[] types, bool thisThreadOnly, int callStackId, string assertionsText, string typesText)
		{
			if (MemProfiler.IsProfiling)
			{
				MemProfiler.InternalMemSnapShot snapShot = CurrAssertionsSnapShot;
				if (snapShot == null)
				{
					snapShot = MemProfiler.FastInternalSnapShot();
				}

				int gcCount = 0;
				if (comparisonSnapshot.HasGcCount)
				{
					gcCount = comparisonSnapshot.GcCount;
				}
				else if (MemProfiler.LastSnapShot.HasGcCount)
				{
					gcCount = MemProfiler.LastSnapShot.GcCount;
				}
				if (!UnsafeNativeMethods.AssertNoInstancesOfTypes(snapShot.SnapShotId, CreateTypesString(types, true),
					thisThreadOnly, false, gcCount, callStackId, assertionsText, typesText, true))
				{
					SetMemoryLeakDetected();
					return false;
				}

				GC.KeepAlive(snapShot);
				return true;
			}
			return true;
		}

		#endregion NoNewInstances


		#region NoNewInstancesExcept

		/// <summary>
		/// Asserts that no new instances has been allocated except for instances of the
		/// specified type since the last assertion or snapshot.
		/// </summary>
		/// <param name="type">The type that should be excepted by the assertion.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstancesExcept(Type type)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			// The single Type given here is an exception: its new instances are allowed and all
			// others are checked.
			return NoNewInstancesExceptHelper(MemSnapShot.Empty, type, AssertionsThread.Caller, false, UnsafeNativeMethods.GetCallStackId());
		}

		/// <summary>
		/// Asserts that no new instances has been allocated except for instances of the
		/// specified type since the last assertion or snapshot.
		/// </summary>
		/// <param name="type">The type that should be excepted by the assertion.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstancesExcept(Type type, bool includeSubclasses)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesExceptHelper(MemSnapShot.Empty, type, AssertionsThread.Caller, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstancesExcept(Type type, bool includeSubclasses, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesExceptHelper(MemSnapShot.Empty, type, assertionsThread, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstancesExcept(Type type, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesExceptHelper(MemSnapShot.Empty, type, assertionsThread, false, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstancesExcept(string type)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesExceptHelper(MemSnapShot.Empty, type, AssertionsThread.Caller, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstancesExcept(string type, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesExceptHelper(MemSnapShot.Empty, type, assertionsThread, UnsafeNativeMethods.GetCallStackId());
		}


		/// <summary>
		/// Asserts that no new instances has been allocated except for instances of the
		/// specified types since the last assertion or snapshot.
		/// </summary>
		/// <param name="types">The types that should be excepted by the assertion.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstancesExcept(Type[] types)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesExceptHelper(MemSnapShot.Empty, types, AssertionsThread.Caller, false, UnsafeNativeMethods.GetCallStackId());
		}

		/// <summary>
		/// Asserts that no new instances has been allocated except for instances of the
		/// specified types since the last assertion or snapshot.
		/// </summary>
		/// <param name="types">The types that should be excepted by the assertion.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstancesExcept(Type[] types, bool includeSubclasses)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesExceptHelper(MemSnapShot.Empty, types, AssertionsThread.Caller, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstancesExcept(Type[] types, bool includeSubclasses, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesExceptHelper(MemSnapShot.Empty, types, assertionsThread, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstancesExcept(Type[] types, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesExceptHelper(MemSnapShot.Empty, types, assertionsThread, false, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstancesExcept(string[] types)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesExceptHelper(MemSnapShot.Empty, types, AssertionsThread.Caller, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstancesExcept(string[] types, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesExceptHelper(MemSnapShot.Empty, types, assertionsThread, UnsafeNativeMethods.GetCallStackId());
		}

		/// <summary>
		/// Asserts that no instances has been allocated except for instances of the specified type
		/// since the specified comparison snapshot.
		/// </summary>
		/// <param name="comparisonSnapshot">The comparison snapshot.</param>
		/// <param name="type">The type that should be excepted by the assertion.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstancesExcept(MemSnapShot comparisonSnapshot, Type type)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesExceptHelper(comparisonSnapshot, type, AssertionsThread.Caller, false, UnsafeNativeMethods.GetCallStackId());
		}

		/// <summary>
		/// Asserts that no instances has been allocated except for instances of the specified type
		/// since the specified comparison snapshot.
		/// </summary>
		/// <param name="comparisonSnapshot">The comparison snapshot.</param>
		/// <param name="type">The type that should be excepted by the assertion.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstancesExcept(MemSnapShot comparisonSnapshot, Type type, bool includeSubclasses)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesExceptHelper(comparisonSnapshot, type, AssertionsThread.Caller, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstancesExcept(MemSnapShot comparisonSnapshot, Type type, bool includeSubclasses, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesExceptHelper(comparisonSnapshot, type, assertionsThread, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstancesExcept(MemSnapShot comparisonSnapshot, Type type, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesExceptHelper(comparisonSnapshot, type, assertionsThread, false, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstancesExcept(MemSnapShot comparisonSnapshot, string type)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesExceptHelper(comparisonSnapshot, type, AssertionsThread.Caller, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstancesExcept(MemSnapShot comparisonSnapshot, string type, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesExceptHelper(comparisonSnapshot, type, assertionsThread, UnsafeNativeMethods.GetCallStackId());
		}

		/// <summary>
		/// Asserts that no new instances has been allocated except for instances of the
		/// specified types since the specified comparison snapshot.
		/// </summary>
		/// <param name="comparisonSnapshot">The comparison snapshot.</param>
		/// <param name="types">The types that should be excepted by the assertion.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstancesExcept(MemSnapShot comparisonSnapshot, Type[] types)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesExceptHelper(comparisonSnapshot, types, AssertionsThread.Caller, false, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstancesExcept(MemSnapShot comparisonSnapshot, Type[] types, bool includeSubclasses)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesExceptHelper(comparisonSnapshot, types, AssertionsThread.Caller, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstancesExcept(MemSnapShot comparisonSnapshot, Type[] types, bool includeSubclasses, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesExceptHelper(comparisonSnapshot, types, assertionsThread, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstancesExcept(MemSnapShot comparisonSnapshot, Type[] types, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesExceptHelper(comparisonSnapshot, types, assertionsThread, false, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstancesExcept(MemSnapShot comparisonSnapshot, string[] types)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesExceptHelper(comparisonSnapshot, types, AssertionsThread.Caller, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstancesExcept(MemSnapShot comparisonSnapshot, string[] types, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
			{
				return true;
			}

			return NoNewInstancesExceptHelper(comparisonSnapshot, types, assertionsThread, UnsafeNativeMethods.GetCallStackId());
		}


		/// <summary>
		/// Helper method for assertion methods that only take a type parameter.
		/// </summary>
		/// <param name="comparisonSnapshot">The snapshot to compare to.</param>
		/// <param name="type">The type parameter.</param>
		/// <param name="assertionsThread">The threads that should be asserted.</param>
		/// <param name="callStackId">The call stack id of the assertions call.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		private static bool NoNewInstancesExceptHelper(MemSnapShot comparisonSnapshot, Type type, AssertionsThread assertionsThread, bool includeSubclasses, int callStackId)
		{
			string assertionsText;
			AssertionsThread index = assertionsThread;
			switch (index)
			{
				case AssertionsThread.Caller:
					if (comparisonSnapshot.HasGcCount)
					{
						assertionsText = includeSubclasses ? "NoNewInstancesExcept of Type (including subclasses), since specified snapshot in current thread." : "NoNewInstancesExcept of Type, since specified snapshot in current thread.";
					}
					else
					{
						assertionsText = includeSubclasses ? "NoNewInstancesExcept of Type (including subclasses), in current thread." : "NoNewInstancesExcept of Type, in current thread.";
					}
					break;
				case AssertionsThread.All:
					if (comparisonSnapshot.HasGcCount)
					{
						assertionsText = includeSubclasses ? "NoNewInstancesExcept of Type (including subclasses), since specified snapshot." : "NoNewInstancesExcept of Type, since specified snapshot.";
					}
					else
					{
						assertionsText = includeSubclasses ? "NoNewInstancesExcept of Type (including subclasses)." : "NoNewInstancesExcept of Type.";
					}
					break;
				default:
					throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");
			}
			return NoNewInstancesExceptCore(comparisonSnapshot, type, assertionsThread == AssertionsThread.Caller, includeSubclasses, callStackId, assertionsText, CreateTypeString(type, false));
		}

		private static bool NoNewInstancesExceptHelper(MemSnapShot comparisonSnapshot, string type, AssertionsThread assertionsThread, int callStackId)
		{
			string assertionsText;
			AssertionsThread index = assertionsThread;
			switch (index)
			{
				case AssertionsThread.Caller:
					if (comparisonSnapshot.HasGcCount)
					{
						assertionsText = "NoNewInstancesExcept of Type, since specified snapshot in current thread.";
					}
					else
					{
						assertionsText = "NoNewInstancesExcept of Type, in current thread.";
					}
					break;
				case AssertionsThread.All:
					if (comparisonSnapshot.HasGcCount)
					{
						assertionsText = "NoNewInstancesExcept of Type, since specified snapshot.";
					}
					else
					{
						assertionsText = "NoNewInstancesExcept of Type.";
					}
					break;
				default:
					throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");
			}
			return NoNewInstancesExceptCore(comparisonSnapshot, type, assertionsThread == AssertionsThread.Caller, callStackId, assertionsText);
		}


		private static bool NoNewInstancesExceptHelper(MemSnapShot comparisonSnapshot, Type[] types, AssertionsThread assertionsThread, bool includeSubclasses, int callStackId)
		{
			// As in NoNewInstances, a one-element array gets the single-type wording.
			if (types != null && types.Length == 1)
			{
				return NoNewInstancesExceptHelper(comparisonSnapshot, types[0], assertionsThread, includeSubclasses, callStackId);
			}

			string assertionsText;
			AssertionsThread index = assertionsThread;
			switch (index)
			{
				case AssertionsThread.Caller:
					if (comparisonSnapshot.HasGcCount)
					{
						assertionsText = includeSubclasses ? "NoNewInstancesExcept of Types (including subclasses), since specified snapshot in current thread." : "NoNewInstancesExcept of Types, since specified snapshot in current thread.";
					}
					else
					{
						assertionsText = includeSubclasses ? "NoNewInstancesExcept of Types (including subclasses), in current thread." : "NoNewInstancesExcept of Types, in current thread.";
					}
					break;
				case AssertionsThread.All:
					if (comparisonSnapshot.HasGcCount)
					{
						assertionsText = includeSubclasses ? "NoNewInstancesExcept of Types (including subclasses), since specified snapshot." : "NoNewInstancesExcept of Types, since specified snapshot.";
					}
					else
					{
						assertionsText = includeSubclasses ? "NoNewInstancesExcept of Types (including subclasses)." : "NoNewInstancesExcept of Types.";
					}
					break;
				default:
					throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");
			}
			return NoNewInstancesExceptCore(comparisonSnapshot, types, assertionsThread == AssertionsThread.Caller, includeSubclasses, callStackId, assertionsText, CreateTypesString(types, false));
		}

		private static bool NoNewInstancesExceptHelper(MemSnapShot comparisonSnapshot, string[] types, AssertionsThread assertionsThread, int callStackId)
		{
			if (types != null && types.Length == 1)
			{
				return NoNewInstancesExceptHelper(comparisonSnapshot, types[0], assertionsThread, callStackId);
			}

			string assertionsText;
			AssertionsThread index = assertionsThread;
			switch (index)
			{
				case AssertionsThread.Caller:
					if (comparisonSnapshot.HasGcCount)
					{
						assertionsText = "NoNewInstancesExcept of Types, since specified snapshot in current thread.";
					}
					else
					{
						assertionsText = "NoNewInstancesExcept of Types, in current thread.";
					}
					break;
				case AssertionsThread.All:
					if (comparisonSnapshot.HasGcCount)
					{
						assertionsText = "NoNewInstancesExcept of Types, since specified snapshot.";
					}
					else
					{
						assertionsText = "NoNewInstancesExcept of Types.";
					}
					break;
				default:
					throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");
			}
			return NoNewInstancesExceptCore(comparisonSnapshot, types, assertionsThread == AssertionsThread.Caller, callStackId, assertionsText, CreateTypesString(types, false));
		}


		/// <summary>
		/// Core helper method for assertion methods that only take a type parameter.
		/// </summary>
		/// <param name="comparisonSnapshot">The snapshot to compare to.</param>
		/// <param name="type">The type parameter.</param>
		/// <param name="thisThreadOnly">Specifies whether only the current thread should be asserted; false if all threads should be asserted.</param>
		/// <param name="callStackId">The call stack id of the assertions call.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		private static bool NoNewInstancesExceptCore(MemSnapShot comparisonSnapshot, Type type, bool thisThreadOnly, bool includeSubclasses, int callStackId, string assertionsText, string typeText)
		{
			if (MemProfiler.IsProfiling)
			{
				MemProfiler.InternalMemSnapShot snapShot = CurrAssertionsSnapShot;
				if (snapShot == null)
				{
					snapShot = MemProfiler.FastInternalSnapShot();
				}

				int gcCount = 0;
				if (comparisonSnapshot.HasGcCount)
				{
					gcCount = comparisonSnapshot.GcCount;
				}
				else if (MemProfiler.LastSnapShot.HasGcCount)
				{
					gcCount = MemProfiler.LastSnapShot.GcCount;
				}
				// The names listed are exceptions: instances of them may be new, and any other new
				// instance fails.
				if (!UnsafeNativeMethods.AssertNoInstancesExceptOfTypes(snapShot.SnapShotId, CreateTypeString(type, true),
					thisThreadOnly, includeSubclasses, gcCount, callStackId, assertionsText, typeText, false))
				{
					SetMemoryLeakDetected();
					return false;
				}

				GC.KeepAlive(snapShot);
				return true;
			}
			return true;
		}

		/// <summary>
		/// Core helper method for assertion methods that only take a type parameter.
		/// </summary>
		/// <param name="comparisonSnapshot">The snapshot to compare to.</param>
		/// <param name="type">The type parameter.</param>
		/// <param name="thisThreadOnly">Specifies whether only the current thread should be asserted; false if all threads should be asserted.</param>
		/// <param name="callStackId">The call stack id of the assertions call.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		private static bool NoNewInstancesExceptCore(MemSnapShot comparisonSnapshot, string type, bool thisThreadOnly, int callStackId, string assertionsText)
		{
			if (MemProfiler.IsProfiling)
			{
				MemProfiler.InternalMemSnapShot snapShot = CurrAssertionsSnapShot;
				if (snapShot == null)
				{
					snapShot = MemProfiler.FastInternalSnapShot();
				}

				int gcCount = 0;
				if (comparisonSnapshot.HasGcCount)
				{
					gcCount = comparisonSnapshot.GcCount;
				}
				else if (MemProfiler.LastSnapShot.HasGcCount)
				{
					gcCount = MemProfiler.LastSnapShot.GcCount;
				}
				if (!UnsafeNativeMethods.AssertNoInstancesExceptOfTypes(snapShot.SnapShotId, CreateTypeString(type, true),
					thisThreadOnly, false, gcCount, callStackId, assertionsText, CreateTypeString(type,false), true))
				{
					SetMemoryLeakDetected();
					return false;
				}

				GC.KeepAlive(snapShot);
				return true;
			}
			return true;
		}


		/// <summary>
		/// Core helper method for assertion methods that take several types.
		/// </summary>
		/// <param name="comparisonSnapshot">The snapshot to compare to.</param>
		/// <param name="types">The types parameter.</param>
		/// <param name="thisThreadOnly">Specifies whether only the current thread should be asserted; false if all threads should be asserted.</param>
		/// <param name="callStackId">The call stack id of the assertions call.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		private static bool NoNewInstancesExceptCore(MemSnapShot comparisonSnapshot, Type[] types, bool thisThreadOnly, bool includeSubclasses, int callStackId, string assertionsText, string typesText)
		{
			if (MemProfiler.IsProfiling)
			{
				MemProfiler.InternalMemSnapShot snapShot = CurrAssertionsSnapShot;
				if (snapShot == null)
				{
					snapShot = MemProfiler.FastInternalSnapShot();
				}

				int gcCount = 0;
				if (comparisonSnapshot.HasGcCount)
				{
					gcCount = comparisonSnapshot.GcCount;
				}
				else if (MemProfiler.LastSnapShot.HasGcCount)
				{
					gcCount = MemProfiler.LastSnapShot.GcCount;
				}
				if (!UnsafeNativeMethods.AssertNoInstancesExceptOfTypes(snapShot.SnapShotId, CreateTypesString(types, true),
					thisThreadOnly, includeSubclasses, gcCount, callStackId, assertionsText, typesText, false))
				{
					SetMemoryLeakDetected();
					return false;
				}

				GC.KeepAlive(snapShot);
				return true;
			}
			return true;
		}

		/// <summary>
		/// Core helper method for assertion methods that take several type names.
		/// </summary>
		/// <param name="comparisonSnapshot">The snapshot to compare to.</param>
		/// <param name="types">The types parameter.</param>
		/// <param name="thisThreadOnly">Specifies whether only the current thread should be asserted; false if all threads should be asserted.</param>
		/// <param name="callStackId">The call stack id of the assertions call.</param>
		/// <returns>True, if the assertion succeeds; false otherwise.</returns>
		private static bool NoNewInstancesExceptCore(MemSnapShot comparisonSnapshot, string[] types, bool thisThreadOnly, int callStackId, string assertionsText, string typesText)
		{
			if (MemProfiler.IsProfiling)
			{
				MemProfiler.InternalMemSnapShot snapShot = CurrAssertionsSnapShot;
				if (snapShot == null)
				{
					snapShot = MemProfiler.FastInternalSnapShot();
				}

				int gcCount = 0;
				if (comparisonSnapshot.HasGcCount)
				{
					gcCount = comparisonSnapshot.GcCount;
				}
				else if (MemProfiler.LastSnapShot.HasGcCount)
				{
					gcCount = MemProfiler.LastSnapShot.GcCount;
				}
				if (!UnsafeNativeMethods.AssertNoInstancesExceptOfTypes(snapShot.SnapShotId, CreateTypesString(types, true),
					thisThreadOnly, false, gcCount, callStackId, assertionsText, typesText, true))
				{
					SetMemoryLeakDetected();
					return false;
				}

				GC.KeepAlive(snapShot);
				return true;
			}
			return true;
		}

		#endregion NoNewInstancesExcept


		/// <summary>
		/// Every entry of the definition is registered in one native definition and evaluated
		/// against a single snapshot. A failure is reported once for the whole definition.
		/// </summary>
		public static bool Assert(MemSnapShot comparisonSnapshot, AssertionsDefinition assertionsDefinition, AssertionsThread assertionsThread)
		{
			// A null definition is rejected before any snapshot or native definition is created.
			if (assertionsDefinition == null)
			{
				throw new ArgumentNullException("assertionsDefinition");
			}

			// As with the single assertions, an active session's snapshot is reused; otherwise a
			// new one is taken. Before initialization, currSnapShot stays null and is never
			// dereferenced, because AssertDefinition is skipped.
			MemProfiler.InternalMemSnapShot currSnapShot = CurrAssertionsSnapShot;
			if (currSnapShot == null && isInitialized)
			{
				currSnapShot = MemProfiler.FastInternalSnapShot();
			}

			// The baseline gc count comes from the explicit snapshot if it has one, otherwise from
			// the profiler's last snapshot, otherwise 0.
			int gcCount = 0;
			if (comparisonSnapshot.HasGcCount)
			{
				gcCount = comparisonSnapshot.GcCount;
			}
			else
			{
				MemSnapShot lastSnapShot = MemProfiler.LastSnapShot;
				if (lastSnapShot.HasGcCount)
				{
					lastSnapShot = MemProfiler.LastSnapShot;
					gcCount = lastSnapShot.GcCount;
				}
			}

			// The native definition is always built, even before initialization. It is evaluated
			// only when isInitialized is true. Each entry is registered first, and its types are
			// then attached through the returned entryPtr.
			IntPtr assertionsDefinitionPtr = UnsafeNativeMethods.BeginAssertionsDefinition();
			ArrayList entries = assertionsDefinition.GetEntries();
			foreach (AssertionsDefinition.Entry entry in entries)
			{
				TypeSet typeSet = entry.m_typeSet;
				TypeSet.Entry[] types = typeSet.GetEntries();
				StringBuilder typesDescription = new StringBuilder();

				if (typeSet.IsSingleType)
				{
					typesDescription.Append("Type:\t");
				}
				else
				{
					typesDescription.Append("Types:\t");
				}

				typesDescription.Append(typeSet.Description);

				bool hasAllow = false;
				// Only NoInstances and NoNewInstances entries get an allow list in their
				// description. Every entry in the definition is scanned, and non-allow kinds add
				// nothing.
				if (entry.m_assertionType == AssertionsDefinition.AssertionType.NoInstances || entry.m_assertionType == AssertionsDefinition.AssertionType.NoNewInstances)
				{
					foreach (AssertionsDefinition.Entry allowEntry in entries)
					{
						bool isAllowEntry = false;
						bool isAllowNewEntry = false;
						switch (allowEntry.m_assertionType)
						{
							case AssertionsDefinition.AssertionType.AllowInstances:
							case AssertionsDefinition.AssertionType.MaxInstances:
							case AssertionsDefinition.AssertionType.MaxBytes:
								hasAllow = true;
								isAllowEntry = true;
								break;
							case AssertionsDefinition.AssertionType.AllowNewInstances:
							case AssertionsDefinition.AssertionType.MaxNewInstances:
							case AssertionsDefinition.AssertionType.MaxNewBytes:
								// When the assertion is NoInstances, the "new"-scoped allowances
								// are shown separately as "Allow (new)". When it is
								// NoNewInstances, both allowance kinds are shown as plain "Allow".
								// Any allowance at all sets hasAllow, which adds "(except
								// allowed)" to the text.
								if (entry.m_assertionType == AssertionsDefinition.AssertionType.NoInstances)
								{
									isAllowNewEntry = true;
								}
								else
								{
									isAllowEntry = true;
								}
								hasAllow = true;
								break;
						}

						if (isAllowEntry)
						{
							typesDescription.Append("\r\nAllow:\t");
							typesDescription.Append(allowEntry.m_typeSet.Description);
						}
						else if (isAllowNewEntry)
						{
							typesDescription.Append("\r\nAllow (new):\t");
							typesDescription.Append(allowEntry.m_typeSet.Description);
						}
					}
				}

				bool includeSubClasses = typeSet.IncludeAll;

				uint entryPtr;
				switch (entry.m_assertionType)
				{
					case AssertionsDefinition.AssertionType.NoNewInstances:
					case AssertionsDefinition.AssertionType.NoInstances:
						// Max entries always pass hasAllow as false, so only the NoInstances and
						// NoNewInstances texts can mention allowed exceptions.
						string assertionsText = GetAssertionsText(entry.m_assertionType, hasAllow, assertionsThread == AssertionsThread.Caller, comparisonSnapshot.HasGcCount, typeSet.IsSingleType, 0);
						entryPtr = UnsafeNativeMethods.AddNoInstancesAssertionEntry(assertionsDefinitionPtr, includeSubClasses, assertionsText, typesDescription.ToString(), entry.m_assertionType);
						break;

					case AssertionsDefinition.AssertionType.AllowNewInstances:
					case AssertionsDefinition.AssertionType.AllowInstances:
						entryPtr = UnsafeNativeMethods.AddAllowAssertionEntry(assertionsDefinitionPtr, includeSubClasses, entry.m_assertionType);
						break;

					case AssertionsDefinition.AssertionType.MaxInstances:
					case AssertionsDefinition.AssertionType.MaxBytes:
					case AssertionsDefinition.AssertionType.MaxNewInstances:
					case AssertionsDefinition.AssertionType.MaxNewBytes:
						{
							long maxValue = entry.m_maxValue;
							string maxAssertionsText = GetAssertionsText(entry.m_assertionType, false, assertionsThread == AssertionsThread.Caller, comparisonSnapshot.HasGcCount, typeSet.IsSingleType, maxValue);
							IntPtr maxValueParam;
							// With 4-byte pointers, casting a long outside the Int32 range to
							// IntPtr throws OverflowException. So large limits are clamped before
							// conversion. For example, a limit of 5,000,000,000 is passed as
							// 2,147,483,647, while 1,500 passes unchanged.
							if (IntPtr.Size == 4)
							{
								if (maxValue > int.MaxValue)
								{
									maxValueParam = (IntPtr)int.MaxValue;
								}
								else if (maxValue < int.MinValue)
								{
									maxValueParam = (IntPtr)int.MaxValue;
								}
								else
								{
									maxValueParam = (IntPtr)maxValue;
								}
							}
							else
							{
								// With 8-byte pointers, every long fits, so the value is passed as
								// is.
								maxValueParam = (IntPtr)maxValue;
							}
							entryPtr = UnsafeNativeMethods.AddMaxAssertionEntry(assertionsDefinitionPtr, includeSubClasses, maxAssertionsText, typesDescription.ToString(), entry.m_assertionType, maxValueParam);
						}
						break;

					default:
						// Any assertion kind not listed above stops the whole Assert call, after
						// the native definition has been started.
						throw new InvalidOperationException("Unexpected assertion entry.");
				}

				for (int i = 0; i < types.Length; i++)
				{
					TypeSet.Entry type = types[i];
					bool directTypeEntry = true;
					if (directTypeEntry)
					{
						// Types are identified to native code by runtime type handle. This
						// requires m_type to be set for every entry on this path.
						IntPtr typeHandle = type.m_type.TypeHandle.Value;

						switch (entry.m_assertionType)
						{
							case AssertionsDefinition.AssertionType.NoNewInstances:
							case AssertionsDefinition.AssertionType.NoInstances:
								UnsafeNativeMethods.AddNoInstancesAssertionEntryType(assertionsDefinitionPtr, entryPtr, type.m_entryType, typeHandle, type.m_includeSubClasses);
								break;

							case AssertionsDefinition.AssertionType.AllowNewInstances:
							case AssertionsDefinition.AssertionType.AllowInstances:
								UnsafeNativeMethods.AddAllowAssertionEntryType(assertionsDefinitionPtr, entryPtr, type.m_entryType, typeHandle, type.m_includeSubClasses);
								break;

							case AssertionsDefinition.AssertionType.MaxInstances:
							case AssertionsDefinition.AssertionType.MaxBytes:
							case AssertionsDefinition.AssertionType.MaxNewInstances:
							case AssertionsDefinition.AssertionType.MaxNewBytes:
								UnsafeNativeMethods.AddMaxAssertionEntryType(assertionsDefinitionPtr, entryPtr, type.m_entryType, typeHandle, type.m_includeSubClasses);
								break;
						}
					}
					else
					{
						string typeName;
						bool isString;

						if (type.m_type != null)
						{
							isString = false;
							typeName = TypeNameBuilder.GetTypeString(type.m_type);
						}
						else
						{
							isString = true;
							typeName = type.m_typeName;
						}

						switch (entry.m_assertionType)
						{
							case AssertionsDefinition.AssertionType.NoNewInstances:
							case AssertionsDefinition.AssertionType.NoInstances:
								UnsafeNativeMethods.AddNoInstancesAssertionEntryUserType(assertionsDefinitionPtr, entryPtr, type.m_entryType, typeName, isString, type.m_includeSubClasses);
								break;

							case AssertionsDefinition.AssertionType.AllowNewInstances:
							case AssertionsDefinition.AssertionType.AllowInstances:
								UnsafeNativeMethods.AddAllowAssertionEntryUserType(assertionsDefinitionPtr, entryPtr, type.m_entryType, typeName, isString, type.m_includeSubClasses);
								break;

							case AssertionsDefinition.AssertionType.MaxInstances:
							case AssertionsDefinition.AssertionType.MaxBytes:
							case AssertionsDefinition.AssertionType.MaxNewInstances:
							case AssertionsDefinition.AssertionType.MaxNewBytes:
								UnsafeNativeMethods.AddMaxAssertionEntryUserType(assertionsDefinitionPtr, entryPtr, type.m_entryType, typeName, isString, type.m_includeSubClasses);
								break;
						}
					}
				}
			}


			if (isInitialized)
			{
				if (!UnsafeNativeMethods.AssertDefinition(assertionsDefinitionPtr, currSnapShot.SnapShotId, assertionsThread == AssertionsThread.Caller, gcCount, UnsafeNativeMethods.GetCallStackId()))
				{
					SetMemoryLeakDetected();
					return false;
				}
			}

			GC.KeepAlive(currSnapShot);
			return true;
		}

		/// <summary>
		/// Defaults to the caller's thread.
		/// </summary>
		public static bool Assert(MemSnapShot comparisonSnapshot, AssertionsDefinition assertionsDefinition)
		{
			return Assert(comparisonSnapshot, assertionsDefinition, AssertionsThread.Caller);
		}


		/// <summary>
		/// With no comparison snapshot, the baseline falls back to the profiler's last snapshot.
		/// </summary>
		public static bool Assert(AssertionsDefinition assertionsDefinition, AssertionsThread assertionsThread)
		{
			return Assert(MemSnapShot.Empty, assertionsDefinition, assertionsThread);
		}


		public static bool Assert(AssertionsDefinition assertionsDefinition)
		{
			return Assert(MemSnapShot.Empty, assertionsDefinition, AssertionsThread.Caller);
		}


		/// <summary>
		/// This builds the message for a definition entry. For example, MaxNewInstances with count
		/// 1500, a single type, the current thread and no comparison gives "Max 1,500 new instances
		/// of Type, in current thread." The group separator follows the current culture. The count
		/// is ignored by the No* texts.
		/// </summary>
		private static string GetAssertionsText(AssertionsDefinition.AssertionType assertionType, bool hasAllow, bool currentThread, bool comparisonSpecified, bool isSingleType, long count)
		{
			string assertionsText;
			switch (assertionType)
			{
				case AssertionsDefinition.AssertionType.NoNewInstances:
					assertionsText = hasAllow ? "No new instances of {0} (except allowed)" : "No new instances of {0}";
					break;
				case AssertionsDefinition.AssertionType.NoInstances:
					assertionsText = hasAllow ? "No instances of {0} (except allowed)" : "No instances of {0}";
					break;
				case AssertionsDefinition.AssertionType.MaxNewInstances:
					assertionsText = "Max {1:N0} new instances of {0}";
					break;
				case AssertionsDefinition.AssertionType.MaxNewBytes:
					assertionsText = "Max {1:N0} new bytes of {0}";
					break;
				case AssertionsDefinition.AssertionType.MaxInstances:
					assertionsText = "Max {1:N0} instances of {0}";
					break;
				case AssertionsDefinition.AssertionType.MaxBytes:
					assertionsText = "Max {1:N0} bytes of {0}";
					break;
				default:
					// Allow kinds get this placeholder, but Assert never asks for text for them.
					assertionsText = "<Undefined>";
					break;
			}

			string typesName = isSingleType ? "Type" : "Types";
			assertionsText = string.Format(assertionsText, typesName, count);
			if (currentThread)
			{
				if (comparisonSpecified)
				{
					assertionsText = string.Format("{0}, since specified snapshot in current thread.", assertionsText);
				}
				else
				{
					assertionsText = string.Format("{0}, in current thread.", assertionsText);
				}
			}
			else
			{
				if (comparisonSpecified)
				{
					assertionsText = string.Format("{0}, since specified snapshot.", assertionsText);
				}
				else
				{
					assertionsText = string.Format("{0}.", assertionsText);
				}
			}

			return assertionsText;
		}


		private static bool isInitialized = false;

		internal static void Init()
		{
			if (!isInitialized)
			{
				// Init runs inside a session only so that assertion plumbing is exercised once.
				// Because isInitialized is still false here, BeginAssertions takes no snapshot and
				// Assert builds the native definition without evaluating it. EndAssertions then
				// skips its "no session" check.
				using (BeginAssertions())
				{
					// Setup some internal memory assertions
					AssertionsDefinition other = new AssertionsDefinition();

					// These five calls cover the empty set, a single type, a one-element array,
					// and the overloads with and without the subclass flag. Each one becomes a
					// separate NoNewInstances entry in the same definition.
					other.NoNewInstances(TypeSet.Empty);

					other.NoNewInstances(typeof(object), false);

					other.NoNewInstances(new Type[] { typeof(object) }, false);

					other.NoNewInstances(typeof(object));

					other.NoNewInstances(new Type[] { typeof(object) });

					// All threads are asserted here so that the thread-scope argument is also
					// passed through once. No comparison snapshot is given, so the gc count falls
					// back to the last snapshot or to 0.
					Assert(MemSnapShot.Empty, other, AssertionsThread.All);
				}

				// This is set only after the warm-up has finished. Every path above therefore
				// still saw isInitialized as false and skipped snapshotting and native evaluation.
				isInitialized = true;
			}
		}

		/// <summary>
		/// Returned by BeginAssertions so that a using block ends the session. Dispose holds no
		/// state of its own: it ends whatever session is current on the calling thread.
		/// </summary>
		public struct AssertionsSession : IDisposable
		{
			public void Dispose()
			{
				MemAssertion.EndAssertions();
			}
		}
	}
}
