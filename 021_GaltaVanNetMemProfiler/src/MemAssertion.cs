/*
 * Checks a profiled process's heap against instance rules and reports failures. Each public check
 * captures a call stack id and sends a snapshot id, a GC count, a NUL-separated type-name list and
 * a display message to a native assertion call, which returns false on a violation. The
 * NoNewInstances and NoNewInstancesExcept overloads go through Helper methods, which choose the
 * message, and then through Core methods, which resolve the snapshot and GC count; the NoInstances
 * overloads call their Core methods directly. MemProfiler's thread data holds an open session
 * snapshot and a deferred leak flag, so a failure inside a BeginAssertions/EndAssertions pair is
 * reported once when the session ends, while a failure outside a session is reported and the
 * AssertionFailed event raised at once. AssertImpl instead turns a whole AssertionsDefinition into
 * a native definition, entry by entry, and then evaluates it.
 */
using System;
using System.Collections;
using System.Text;
using System.Threading;
using System.Runtime.CompilerServices;

namespace GaltaVan.NetMemProfiler
{
	/// <summary>
	/// Holds only static members. Every public check returns true immediately when
	/// MemProfiler.IsProfiling is false, so calls can stay in code that also runs without the
	/// profiler.
	/// </summary>
	public sealed class MemAssertion
	{
        /// <summary>
        /// Backing delegate for AssertionFailed. The custom add and remove accessors update it with
        /// compare-and-swap loops instead of a lock.
        /// </summary>
        private static EventHandler assertionFailed;
        /// <summary>
        /// Stays false until Init has finished. While it is false, BeginAssertions takes no
        /// snapshot and EndAssertions skips its "no open session" check, which lets Init use a
        /// session before any real snapshot exists.
        /// </summary>
        private static bool isInitialized;

        /// <summary>
        /// Runs an AssertionsDefinition through AssertImpl once, with forInitialization set to
        /// true. That builds the native definition but skips its evaluation, so no snapshot or leak
        /// report is needed. Later calls do nothing once isInitialized is set.
        /// </summary>
        static internal void Init()
        {

            // Only a plain bool guards this block, with no lock. Two threads that enter Init at
            // the same time could both run the body.
            if (!isInitialized)
            {
                AssertionsDefinition initialDefinition;
                // Because isInitialized is still false here, BeginAssertions stores no snapshot.
                // The Dispose at the end of the using block then reaches EndAssertions, which does
                // not throw in this state and clears the leak flag.
                using (BeginAssertions())
                {
                    initialDefinition = new AssertionsDefinition();

                    // Calls NoNewInstances in each of five argument forms (an empty TypeSet, a
                    // type with a flag, an array with a flag, a bare type and a bare array), so
                    // the definition has entries of the NoNewInstances kind for AssertImpl to
                    // translate.
                    initialDefinition.NoNewInstances(TypeSet.Empty);
                    initialDefinition.NoNewInstances(typeof(object), false);
                    initialDefinition.NoNewInstances(new Type[] { typeof(object) }, false);
                    initialDefinition.NoNewInstances(typeof(object));
                    initialDefinition.NoNewInstances(new Type[] { typeof(object) });

                    // MemSnapShot.Empty supplies the comparison, and AssertionsThread.All selects
                    // the all-threads message. Since forInitialization is true, AssertImpl never
                    // calls AssertDefinition, so the null snapshot left by the snapshot-free
                    // session is never dereferenced.
                    AssertImpl(MemSnapShot.Empty, initialDefinition, AssertionsThread.All, true);
                }

                // Set only after the whole session has been disposed. An exception in the block
                // above leaves it false, so the next Init call tries again.
                isInitialized = true;
            }
        }

        /// <summary>
        /// Raised with a null sender and EventArgs.Empty whenever a failed assertion is reported,
        /// either at once outside a session or once at EndAssertions.
        /// </summary>
        public static event EventHandler AssertionFailed
        {
            // Lock-free add: combines the handler with a snapshot of the current delegate and
            // installs the result only if the field still holds that snapshot, retrying otherwise.
            add
            {
                EventHandler temp = assertionFailed;
                EventHandler comparand;
                do
                {
                    comparand = temp;
                    EventHandler newValue = (EventHandler)Delegate.Combine(comparand, value);
                    // CompareExchange returns the value the field held before the call. If another
                    // thread changed the field in the meantime, that value differs from comparand,
                    // so the loop rebuilds the combination from the newer delegate and no
                    // concurrent subscription is lost.
                    temp = Interlocked.CompareExchange<EventHandler>(ref assertionFailed, newValue, comparand);
                }
                while ((object)temp != comparand);
            }
            // Same compare-and-swap pattern as add, using Delegate.Remove. Removing a handler that
            // is not subscribed leaves the delegate unchanged, and the first exchange then
            // succeeds.
            remove
            {
                EventHandler temp = assertionFailed;
                EventHandler comparand;
                do
                {
                    comparand = temp;
                    EventHandler newValue = (EventHandler)Delegate.Remove(comparand, value);
                    temp = Interlocked.CompareExchange<EventHandler>(ref assertionFailed, newValue, comparand);
                }
                while ((object)temp != comparand);
            }
        }
                
		/// <summary>
		/// A private constructor stops instances from being created, because every member is
		/// static.
		/// </summary>
		private MemAssertion()
		{
		}

		/// <summary>
		/// Deferred failure flag for the current session, stored in MemProfiler's thread data. It
		/// is read by EndAssertions and set by SetMemoryLeakDetected.
		/// </summary>
		static private bool MemoryLeakDetected
		{
			get
			{
				if (MemProfiler.IsProfiling)
				{
					// Uses GetThreadData, which may return null, so reading the flag never creates
					// thread data. A missing record reads as false.
					MemProfiler.ThreadData data = MemProfiler.GetThreadData();
					if (data != null)
						return data.memoryLeakDetected;
				}

				return false;
			}

			set
			{
				if (MemProfiler.IsProfiling)
				{
					// The setter uses CreateThreadData instead, so storing the flag always has a
					// record to write into. When the profiler is off, the write is silently
					// dropped.
					MemProfiler.ThreadData data = MemProfiler.CreateThreadData();
					data.memoryLeakDetected = value;
				}
			}
		}

		/// <summary>
		/// Called after every failed native assertion. With no open session, the leak is reported
		/// and subscribers are notified at once. Inside a session, only the flag is set. For
		/// example, three failing checks inside one using block produce a single report when
		/// EndAssertions runs.
		/// </summary>
		static private void SetMemoryLeakDetected()
		{
            // The open session is detected by its stored snapshot. That is why Init's
            // snapshot-free session would report a failure immediately here.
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
        /// Builds one of two forms from a Type array. With forApi set, each name is written by
        /// AppendTypeString and followed by a NUL character, with no header, for the native call.
        /// Otherwise it writes a "Types:" or "Type:" header and one pretty name per line, each
        /// prefixed by a tab.
        /// </summary>
        static private string CreateTypesString(Type[] types, bool forApi)
        {
            StringBuilder sb = new StringBuilder();

            if (!forApi)
            {
                // Only a length above one selects the plural header. An empty array therefore
                // gives "Type:" in display form and an empty string in API form.
                if (types.Length > 1)
                    sb.Append("Types:");
                else
                    sb.Append("Type:");
            }
            for (int i = 0; i < types.Length; i++)
            {
                Type type = types[i];

                if (!forApi)
                {
                    // A CRLF goes between entries but not after the last one, so the display text
                    // ends with the last name.
                    if (i > 0)
                        sb.Append("\r\n");
                    sb.Append("\t");
                }

                if (forApi)
                {
                    // Each API name ends with a NUL character, so the native side can split the
                    // list. For example, two types become "A\0B\0".
                    TypeNameBuilder.AppendTypeString(sb, type, true, true);
                    sb.Append("\0");
                }
                else
                    TypeNameBuilder.AppendPrettyTypeString(sb, type);
            }

            return sb.ToString();
        }

        /// <summary>
        /// String version of CreateTypesString, which appends the caller's names as given. For
        /// example, {"Foo","Bar"} becomes "Foo\0Bar\0" for the API and "Types:\tFoo\r\n\tBar" for
        /// display.
        /// </summary>
        static private string CreateTypesString(string[] types, bool forApi)
        {
            StringBuilder sb = new StringBuilder();

            if (!forApi)
            {
                if (types.Length > 1)
                    sb.Append("Types:");
                else
                    sb.Append("Type:");
            }
            for (int i = 0; i < types.Length; i++)
            {
                string type = types[i];

                if (!forApi)
                {
                    if (i > 0)
                        sb.Append("\r\n");
                    sb.Append("\t");
                }

                sb.Append(type);
                if (forApi)
                    sb.Append("\0");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Single-type form. The display text is "Type:\t" followed by the pretty name, and the API
        /// text is the AppendTypeString name followed by one NUL character, matching a one-element
        /// CreateTypesString list.
        /// </summary>
        static private string CreateTypeString(Type type, bool forApi)
        {
            StringBuilder sb = new StringBuilder();

            if (!forApi)
                sb.Append("Type:\t");

            if (forApi)
            {
                TypeNameBuilder.AppendTypeString(sb, type, true, true);
                sb.Append("\0");
            }
            else
                TypeNameBuilder.AppendPrettyTypeString(sb, type);

            return sb.ToString();
        }

        /// <summary>
        /// Single-name string form. For "Foo" it returns "Type:\tFoo" for display or "Foo\0" for
        /// the API.
        /// </summary>
        static private string CreateTypeString(string type, bool forApi)
        {
            StringBuilder sb = new StringBuilder();

            if (!forApi)
                sb.Append("Type:\t");

            sb.Append(type);
            if (forApi)
                sb.Append("\0");

            return sb.ToString();
        }

        /// <summary>
        /// The snapshot taken by BeginAssertions for the open session, stored in thread data. A
        /// non-null value means a session is open, and every Core method reuses it instead of
        /// taking its own snapshot.
        /// </summary>
        static private MemProfiler.InternalMemSnapShot CurrAssertionsSnapShot
		{
			get
			{
				if (MemProfiler.IsProfiling)
				{
					MemProfiler.ThreadData data = MemProfiler.GetThreadData();
					if (data != null)
						return data.currAssertionsSnapShot;
				}

				return null;
			}

			set
			{
				if (MemProfiler.IsProfiling)
				{
					MemProfiler.ThreadData data = MemProfiler.CreateThreadData();
					data.currAssertionsSnapShot = value;
				}
			}
		}

        /// <summary>
        /// Opens an assertion session and returns a disposable handle, so a using block pairs it
        /// with EndAssertions. Sessions cannot nest: a second call while a snapshot is stored
        /// throws InvalidOperationException.
        /// </summary>
        public static AssertionsSession BeginAssertions()
        {
            if (CurrAssertionsSnapShot != null)
                throw new InvalidOperationException("Cannot begin new assertions when assertions are already being performed.");

            if (isInitialized)
            {
                // One FastInternalSnapShot is taken here and shared by every assertion in the
                // session, so all of them compare against the same heap state.
                CurrAssertionsSnapShot = MemProfiler.FastInternalSnapShot();

            }

            // The returned struct has no fields. Its only effect is that Dispose calls
            // EndAssertions.
            return new AssertionsSession();
        }

		/// <summary>
		/// Closes the current session. If any assertion inside it failed, the leak is reported once
		/// and AssertionFailed is raised. The session state is then cleared even if reporting or a
		/// handler throws.
		/// </summary>
		public static void EndAssertions()
        {
            // After Init, ending a session that was never begun throws. Before Init, the call is
            // allowed, because Init's own session stores no snapshot.
            if (isInitialized && CurrAssertionsSnapShot == null)
                throw new InvalidOperationException("Cannot end assertions unless assertions have been started.");

			try
			{
				// The flag reads false when no thread data exists, so a session with no failures
				// ends without any native call.
				if (MemoryLeakDetected)
				{
                    UnsafeNativeMethods.ReportMemoryLeaks();
                    NotifyAssertionFailed();
                }
			}
			finally
			{
				// Done in finally, so a throwing event handler cannot leave the thread in a state
				// where every later BeginAssertions throws.
				CurrAssertionsSnapShot = null;
				MemoryLeakDetected = false;
			}
		}

		/// <summary>
		/// Invokes the subscribers with a null sender.
		/// </summary>
		private static void NotifyAssertionFailed()
		{
			// Copies the field to a local first, so a concurrent remove that empties the delegate
			// between the null check and the invoke cannot cause a null call.
			EventHandler evt = assertionFailed;
			if (evt != null)
			{
				evt(null, EventArgs.Empty);
			}
		}

        /// <summary>
        /// NoInlining keeps this method as its own frame on the stack when GetCallStackId records
        /// the call stack. The id is captured here, in the public entry, and then passed down to
        /// the Core method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoInstances(Type type)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            // Checks for any live instance of exactly this type, without subclasses.
            return NoInstancesCore(type, false, UnsafeNativeMethods.GetCallStackId());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoInstances(Type type, bool includeSubClasses)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            return NoInstancesCore(type, includeSubClasses, UnsafeNativeMethods.GetCallStackId());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoInstances(string type)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            return NoInstancesCore(type, UnsafeNativeMethods.GetCallStackId());
        }


        /// <summary>
        /// Shared by the single-Type NoInstances overloads. It resolves the snapshot and calls
        /// AssertNoInstancesOfTypes with a GC count of 0 and false in the slot where the
        /// NoNewInstances Core methods pass thisThreadOnly. It returns false and records the
        /// failure when the native call reports instances.
        /// </summary>
        private static bool NoInstancesCore(Type type, bool includeSubclasses, int callStackId)
        {
            if (MemProfiler.IsProfiling)
            {
                string assertionsText;
                // The subclass wording appears only in the message, but the same flag is also
                // passed to the native call in the fourth argument.
                if (includeSubclasses)
                    assertionsText = "NoInstances of Type (including subclasses)";
                else
                    assertionsText = "NoInstances of Type";

                string typeString = CreateTypeString(type, false);

                MemProfiler.InternalMemSnapShot memSnapshot;
                // Inside a session, the session snapshot is reused. Outside one, a fresh
                // FastInternalSnapShot is taken for this single check.
                memSnapshot = CurrAssertionsSnapShot;
                if (memSnapshot == null)
                    memSnapshot = MemProfiler.FastInternalSnapShot();

                string typeNameForApi = CreateTypeString(type, true);
                // The last argument is false here because the name comes from a Type, while the
                // string overloads pass true.
                if (!UnsafeNativeMethods.AssertNoInstancesOfTypes(
                    memSnapshot.SnapShotId,
                    typeNameForApi,
                    false,
                    includeSubclasses,
                    0,
                    callStackId,
                    assertionsText,
                    typeString,
                    false))
                {
                    // Returns before GC.KeepAlive on failure. The snapshot is still kept reachable
                    // through the native call, because the later KeepAlive use keeps it live at
                    // the call site.
                    SetMemoryLeakDetected();
                    return false;
                }

                // The native call receives only SnapShotId, not the object. KeepAlive keeps
                // memSnapshot reachable until after that call, so the snapshot cannot be collected
                // while the native side uses its id.
                GC.KeepAlive(memSnapshot);

                return true;
            }
            return true;
        }

        /// <summary>
        /// The caller's string is labelled for the display text and followed by "\0" for the native
        /// name. The final true tells the native side the name is user text.
        /// </summary>
        private static bool NoInstancesCore(string typesText, int callStackId)
        {
            if (MemProfiler.IsProfiling)
            {
                // The string form always uses the non-subclass message and passes false for
                // subclasses, since a plain name carries no subclass flag.
                string assertionsText = "NoInstances of Type";

                MemProfiler.InternalMemSnapShot memSnapshot;
                memSnapshot = CurrAssertionsSnapShot;
                if (memSnapshot == null)
                    memSnapshot = MemProfiler.FastInternalSnapShot();

                if (!UnsafeNativeMethods.AssertNoInstancesOfTypes(
                    memSnapshot.SnapShotId,
                    CreateTypeString(typesText, true),
                    false,
                    false,
                    0,
                    callStackId,
                    assertionsText,
                    CreateTypeString(typesText, false),
                    true))
                {
                    SetMemoryLeakDetected();
                    return false;
                }
                GC.KeepAlive(memSnapshot);

                return true;
            }
            return true;
        }

        /// <summary>
        /// Array form of NoInstances. It fails if an instance of any listed type is alive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoInstances(Type[] types)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            return NoInstancesCore(types, false, UnsafeNativeMethods.GetCallStackId());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoInstances(Type[] types, bool includeSubclasses)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            return NoInstancesCore(types, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
        }

        /// <summary>
        /// Names given as strings. They are passed to the native side unchanged, each followed by a
        /// NUL character.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoInstances(string[] types)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            return NoInstancesCore(types, UnsafeNativeMethods.GetCallStackId());
        }


        /// <summary>
        /// Type-array version of NoInstancesCore. Every type is sent in one native call as a
        /// NUL-separated list, so the result covers the whole set at once, and the message uses the
        /// "Type(s)" wording.
        /// </summary>
        private static bool NoInstancesCore(Type[] types, bool includeSubclasses, int callStackId)
        {
            if (MemProfiler.IsProfiling)
            {
                string assertionsText;
                if (includeSubclasses)
                    assertionsText = "NoInstances of Type(s) (including subclasses)";
                else
                    assertionsText = "NoInstances of Type(s)";

                // The display list is built before the snapshot is resolved. A null array fails at
                // its Length read before any snapshot is taken.
                string typesString = CreateTypesString(types, false);

                MemProfiler.InternalMemSnapShot memSnapshot;
                memSnapshot = CurrAssertionsSnapShot;
                if (memSnapshot == null)
                    memSnapshot = MemProfiler.FastInternalSnapShot();

                if (!UnsafeNativeMethods.AssertNoInstancesOfTypes(
                    memSnapshot.SnapShotId,
                    CreateTypesString(types, true),
                    false,
                    includeSubclasses,
                    0,
                    callStackId,
                    assertionsText,
                    typesString,
                    false))
                {
                    SetMemoryLeakDetected();
                    return false;
                }
                GC.KeepAlive(memSnapshot);

                return true;
            }
            return true;
        }

        /// <summary>
        /// String-array version. It uses the display and API list forms of CreateTypesString and
        /// passes true as the final argument, like the single-string Core method.
        /// </summary>
        private static bool NoInstancesCore(string[] types, int callStackId)
        {
            if (MemProfiler.IsProfiling)
            {
                string assertionsText = "NoInstances of Type(s)";

                string typesString = CreateTypesString(types, false);

                MemProfiler.InternalMemSnapShot memSnapshot;
                memSnapshot = CurrAssertionsSnapShot;
                if (memSnapshot == null)
                    memSnapshot = MemProfiler.FastInternalSnapShot();

                if (!UnsafeNativeMethods.AssertNoInstancesOfTypes(
                    memSnapshot.SnapShotId,
                    CreateTypesString(types, true),
                    false,
                    false,
                    0,
                    callStackId,
                    assertionsText,
                    typesString,
                    true))
                {
                    SetMemoryLeakDetected();
                    return false;
                }
                GC.KeepAlive(memSnapshot);

                return true;
            }
            return true;
        }

		/// <summary>
		/// Asserts that no new instances of any type appear, in the caller's thread, compared
		/// against MemSnapShot.Empty. The GC count used then comes from MemProfiler.LastSnapShot if
		/// that snapshot has one.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances()
		{
            if (!MemProfiler.IsProfiling)
                return true;

            // This overload and the next one pass no type, so they go to the NoNewInstancesHelper
            // that uses the Except native call with an empty exception list.
            return NoNewInstancesHelper(MemSnapShot.Empty, AssertionsThread.Caller, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(AssertionsThread assertionsThread)
		{
            if (!MemProfiler.IsProfiling)
                return true;

            return NoNewInstancesHelper(MemSnapShot.Empty, assertionsThread, UnsafeNativeMethods.GetCallStackId());
		}
		
		/// <summary>
		/// One type, caller's thread, no subclasses. Like the overloads that follow, it fixes any
		/// omitted option before delegating.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(Type type)
		{
            if (!MemProfiler.IsProfiling)
                return true;

            return NoNewInstancesHelper(MemSnapShot.Empty, type, AssertionsThread.Caller, false, UnsafeNativeMethods.GetCallStackId());
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(Type type, bool includeSubclasses)
		{
            if (!MemProfiler.IsProfiling)
                return true;

            return NoNewInstancesHelper(MemSnapShot.Empty, type, AssertionsThread.Caller, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}
				
		/// <summary>
		/// All options are explicit. An AssertionsThread value other than Caller or All makes the
		/// helper throw ArgumentException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(Type type, bool includeSubclasses, AssertionsThread assertionsThread)
		{
            if (!MemProfiler.IsProfiling)
                return true;

            return NoNewInstancesHelper(MemSnapShot.Empty, type, assertionsThread, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(Type type, AssertionsThread assertionsThread)
		{
            if (!MemProfiler.IsProfiling)
                return true;

            return NoNewInstancesHelper(MemSnapShot.Empty, type, assertionsThread, false, UnsafeNativeMethods.GetCallStackId());
		}
				
		/// <summary>
		/// String names take no subclass flag, so the string overloads have no includeSubclasses
		/// parameter.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(string type)
		{
            if (!MemProfiler.IsProfiling)
                return true;

            return NoNewInstancesHelper(MemSnapShot.Empty, type, AssertionsThread.Caller, UnsafeNativeMethods.GetCallStackId());
		}
				
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(string type, AssertionsThread assertionsThread)
		{
            if (!MemProfiler.IsProfiling)
                return true;

            return NoNewInstancesHelper(MemSnapShot.Empty, type, assertionsThread, UnsafeNativeMethods.GetCallStackId());
		}
		
		/// <summary>
		/// Type-array form. A one-element array is redirected by the helper to the single-type
		/// path, so its message says "Type" rather than "Types".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(Type[] types)
		{
            if (!MemProfiler.IsProfiling)
                return true;

            return NoNewInstancesHelper(MemSnapShot.Empty, types, AssertionsThread.Caller, false, UnsafeNativeMethods.GetCallStackId());
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(Type[] types, bool includeSubclasses)
		{
            if (!MemProfiler.IsProfiling)
                return true;

            return NoNewInstancesHelper(MemSnapShot.Empty, types, AssertionsThread.Caller, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(Type[] types, bool includeSubclasses, AssertionsThread assertionsThread)
		{
            if (!MemProfiler.IsProfiling)
                return true;

            return NoNewInstancesHelper(MemSnapShot.Empty, types, assertionsThread, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(Type[] types, AssertionsThread assertionsThread)
		{
            if (!MemProfiler.IsProfiling)
                return true;

            return NoNewInstancesHelper(MemSnapShot.Empty, types, assertionsThread, false, UnsafeNativeMethods.GetCallStackId());
		}
				
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool NoNewInstances(string[] types)
		{
            if (!MemProfiler.IsProfiling)
                return true;

            return NoNewInstancesHelper(MemSnapShot.Empty, types, AssertionsThread.Caller, UnsafeNativeMethods.GetCallStackId());
		}
				
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(string[] types, AssertionsThread assertionsThread)
		{
            if (!MemProfiler.IsProfiling)
                return true;

            return NoNewInstancesHelper(MemSnapShot.Empty, types, assertionsThread, UnsafeNativeMethods.GetCallStackId());
		}
						
		/// <summary>
		/// Overloads taking comparisonSnapshot count new instances since that snapshot's GC count
		/// instead of since MemProfiler.LastSnapShot.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(MemSnapShot comparisonSnapshot)
		{
            if (!MemProfiler.IsProfiling)
                return true;

            return NoNewInstancesHelper(comparisonSnapshot, AssertionsThread.Caller, UnsafeNativeMethods.GetCallStackId());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(MemSnapShot comparisonSnapshot, AssertionsThread assertionsThread)
		{
            if (!MemProfiler.IsProfiling)
                return true;

            return NoNewInstancesHelper(comparisonSnapshot, assertionsThread, UnsafeNativeMethods.GetCallStackId());
		}
		
		/// <summary>
		/// Compares a single type against the given snapshot, in the caller's thread, without
		/// subclasses.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(MemSnapShot comparisonSnapshot, Type type)
		{
            if (!MemProfiler.IsProfiling)
                return true;

            return NoNewInstancesHelper(comparisonSnapshot, type, AssertionsThread.Caller, false, UnsafeNativeMethods.GetCallStackId());
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(MemSnapShot comparisonSnapshot, Type type, bool includeSubclasses)
		{
            if (!MemProfiler.IsProfiling)
                return true;

            return NoNewInstancesHelper(comparisonSnapshot, type, AssertionsThread.Caller, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}
				
		/// <summary>
		/// Full form with a comparison snapshot. The comparison, subclass flag and thread scope are
		/// all passed through unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(MemSnapShot comparisonSnapshot, Type type, bool includeSubClasses, AssertionsThread assertionsThread)
		{
            if (!MemProfiler.IsProfiling)
                return true;

            return NoNewInstancesHelper(comparisonSnapshot, type, assertionsThread, includeSubClasses, UnsafeNativeMethods.GetCallStackId());
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(MemSnapShot comparisonSnapshot, Type type, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesHelper(comparisonSnapshot, type, assertionsThread, false, UnsafeNativeMethods.GetCallStackId());
		}
				
		/// <summary>
		/// String-name form against a comparison snapshot. The name goes to the native side as
		/// given.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(MemSnapShot comparisonSnapshot, string type)
		{
           if (!MemProfiler.IsProfiling)
                return true;

            return NoNewInstancesHelper(comparisonSnapshot, type, AssertionsThread.Caller, UnsafeNativeMethods.GetCallStackId());
		}
				
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(MemSnapShot comparisonSnapshot, string type, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesHelper(comparisonSnapshot, type, assertionsThread, UnsafeNativeMethods.GetCallStackId());
		}
		
		/// <summary>
		/// Type-array form against a comparison snapshot. The helper still collapses a one-element
		/// array to the single-type path.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(MemSnapShot comparisonSnapshot, Type[] types)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesHelper(comparisonSnapshot, types, AssertionsThread.Caller, false, UnsafeNativeMethods.GetCallStackId());
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(MemSnapShot comparisonSnapshot, Type[] types, bool includeSubclasses)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesHelper(comparisonSnapshot, types, AssertionsThread.Caller, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}
				
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(MemSnapShot comparisonSnapshot, Type[] types, bool includeSubclasses, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesHelper(comparisonSnapshot, types, assertionsThread, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(MemSnapShot comparisonSnapshot, Type[] types, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesHelper(comparisonSnapshot, types, assertionsThread, false, UnsafeNativeMethods.GetCallStackId());
		}
						
		/// <summary>
		/// String-array form against a comparison snapshot, limited to the caller's thread.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(MemSnapShot comparisonSnapshot, string[] types)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesHelper(comparisonSnapshot, types, AssertionsThread.Caller, UnsafeNativeMethods.GetCallStackId());
		}
				
		/// <summary>
		/// No-type NoNewInstances. It selects one of four messages and then calls
		/// NoNewInstancesExceptCore with Type.EmptyTypes, so "no new instances except none" covers
		/// every type. The display list is empty, and the API list from CreateTypesString is an
		/// empty string.
		/// </summary>
		private static bool NoNewInstancesHelper(MemSnapShot sinceSnapshot, AssertionsThread assertionsThread, int callStackId)
		{
			string assertionsText;
			switch(assertionsThread)
			{
				case AssertionsThread.Caller:
                    // This helper chooses the "since specified snapshot" wording by comparing
                    // against MemSnapShot.Empty, while the type helpers test HasGcCount.
                    if (sinceSnapshot != MemSnapShot.Empty)
						assertionsText = "NoNewInstances since specified snapshot in current thread.";
					else
						assertionsText = "NoNewInstances in current thread.";
					break;

				case AssertionsThread.All:
                    if (sinceSnapshot != MemSnapShot.Empty)
						assertionsText = "NoNewInstances since specified snapshot.";
					else
						assertionsText = "NoNewInstances.";
					break;

				default:
                    // The check happens before any native work, so an invalid thread value takes
                    // no snapshot and reports nothing.
                    throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");
			}

            // thisThreadOnly is true only for AssertionsThread.Caller. Any other accepted value,
            // which here means All, checks every thread.
            return NoNewInstancesExceptCore(sinceSnapshot,
                Type.EmptyTypes,
                assertionsThread == AssertionsThread.Caller,
                false,
                callStackId, 
                assertionsText, 
            "");
		}

		/// <summary>
		/// Chooses one of eight messages from the thread scope, whether the comparison has a GC
		/// count, and the subclass flag. For example, Caller, no GC count and no subclasses give
		/// "NoNewInstances of Type, in current thread." It then passes the pretty display name to
		/// the Core method.
		/// </summary>
		private static bool NoNewInstancesHelper(MemSnapShot comparisonSnapshot, Type type, AssertionsThread assertionsThread, bool includeSubclasses, int callStackId)
		{
			string assertionsText;
			switch(assertionsThread)
			{
				case AssertionsThread.Caller:
					// HasGcCount is the same test the Core method uses to choose its GC count, so
					// the message's "since specified snapshot" matches the count actually sent.
					if (comparisonSnapshot.HasGcCount)
					{
						if (includeSubclasses)
							assertionsText = "NoNewInstances of Type (including subclasses), since specified snapshot in current thread.";
						else
							assertionsText = "NoNewInstances of Type, since specified snapshot in current thread.";
					}
					else
					{
						if (includeSubclasses)
							assertionsText = "NoNewInstances of Type (including subclasses), in current thread.";
						else
							assertionsText = "NoNewInstances of Type, in current thread.";
					}

					break;

				case AssertionsThread.All:
					if (comparisonSnapshot.HasGcCount)
					{
						if (includeSubclasses)
							assertionsText = "NoNewInstances of Type (including subclasses), since specified snapshot.";
						else
							assertionsText = "NoNewInstances of Type, since specified snapshot.";
					}
					else
					{
						if (includeSubclasses)
							assertionsText = "NoNewInstances of Type (including subclasses).";
						else
							assertionsText = "NoNewInstances of Type.";
					}

					break;

				default:
                    throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");
			}

			return NoNewInstancesCore(comparisonSnapshot, type, assertionsThread == AssertionsThread.Caller, includeSubclasses, callStackId, assertionsText, CreateTypeString(type, false));
		}

		/// <summary>
		/// String-name helper with four messages. It passes no display text, because the Core
		/// method builds its own display text from the name.
		/// </summary>
		private static bool NoNewInstancesHelper(MemSnapShot comparisonSnapshot, string type, AssertionsThread assertionsThread, int callStackId)
		{
			string assertionsText;
			switch(assertionsThread)
			{
				case AssertionsThread.Caller:
					if (comparisonSnapshot.HasGcCount)
						assertionsText = "NoNewInstances of Type, since specified snapshot in current thread.";
					else
						assertionsText = "NoNewInstances of Type, in current thread.";

					break;

				case AssertionsThread.All:
					if (comparisonSnapshot.HasGcCount)
						assertionsText = "NoNewInstances of Type, since specified snapshot.";
					else
						assertionsText = "NoNewInstances of Type.";

					break;

				default:
                    throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");
			}

			return NoNewInstancesCore(comparisonSnapshot, type, assertionsThread == AssertionsThread.Caller, callStackId, assertionsText);
		}
		
		/// <summary>
		/// Multi-type helper. It collapses a one-element array into the single-type helper, so the
		/// wording and native arguments match the single-type call. Arrays of other lengths,
		/// including empty ones, keep the "Types" wording.
		/// </summary>
		private static bool NoNewInstancesHelper(MemSnapShot comparisonSnapshot, Type[] types, AssertionsThread assertionsThread, bool includeSubclasses, int callStackId)
		{
			// The null check only avoids a NullReferenceException here. A null array still reaches
			// CreateTypesString below.
			if (types != null && types.Length == 1)
				return NoNewInstancesHelper(comparisonSnapshot, types[0], assertionsThread, includeSubclasses, callStackId);

			string assertionsText;
			switch(assertionsThread)
			{
				case AssertionsThread.Caller:
					if (comparisonSnapshot.HasGcCount)
					{
						if (includeSubclasses)
							assertionsText = "NoNewInstances of Types (including subclasses), since specified snapshot in current thread.";
						else
							assertionsText = "NoNewInstances of Types, since specified snapshot in current thread.";
					}
					else
					{
						if (includeSubclasses)
							assertionsText = "NoNewInstances of Types (including subclasses), in current thread.";
						else
							assertionsText = "NoNewInstances of Types, in current thread.";
					}

					break;

				case AssertionsThread.All:
					if (comparisonSnapshot.HasGcCount)
					{
						if (includeSubclasses)
							assertionsText = "NoNewInstances of Types (including subclasses), since specified snapshot.";
						else
							assertionsText = "NoNewInstances of Types, since specified snapshot.";
					}
					else
					{
						if (includeSubclasses)
							assertionsText = "NoNewInstances of Types (including subclasses).";
						else
							assertionsText = "NoNewInstances of Types.";
					}

					break;

				default:
                    throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");
			}

			return NoNewInstancesCore(comparisonSnapshot, types, assertionsThread == AssertionsThread.Caller, includeSubclasses, callStackId, assertionsText, CreateTypesString(types, false));
		}
		
		/// <summary>
		/// String-array helper. Like the Type-array helper, it collapses a one-element array to the
		/// single-name path.
		/// </summary>
		private static bool NoNewInstancesHelper(MemSnapShot comparisonSnapshot, string[] types, AssertionsThread assertionsThread, int callStackId)
		{
			if (types != null && types.Length == 1)
				return NoNewInstancesHelper(comparisonSnapshot, types[0], assertionsThread, callStackId);

			string assertionsText;
			switch(assertionsThread)
			{
				case AssertionsThread.Caller:
					if (comparisonSnapshot.HasGcCount)
						assertionsText = "NoNewInstances of Types, since specified snapshot in current thread.";
					else
						assertionsText = "NoNewInstances of Types, in current thread.";

					break;

				case AssertionsThread.All:
					if (comparisonSnapshot.HasGcCount)
						assertionsText = "NoNewInstances of Types, since specified snapshot.";
					else
						assertionsText = "NoNewInstances of Types.";

					break;

				default:
                    throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");
			}

			return NoNewInstancesCore(comparisonSnapshot, types, assertionsThread == AssertionsThread.Caller, callStackId, assertionsText, CreateTypesString(types, false));
		}
		
		/// <summary>
		/// Single-type NoNewInstances Core. It resolves the snapshot (the session snapshot or a
		/// fresh one), derives the GC count, and calls AssertNoInstancesOfTypes with the thread
		/// scope and subclass flag.
		/// </summary>
		private static bool NoNewInstancesCore(MemSnapShot comparisonSnapshot, Type type, bool thisThreadOnly, bool includeSubclasses, int callStackId, string assertionsText, string typeText)
		{	
			if (MemProfiler.IsProfiling)
			{
				MemProfiler.InternalMemSnapShot memSnapshot;
				memSnapshot = CurrAssertionsSnapShot;
				if (memSnapshot == null)
					memSnapshot = MemProfiler.FastInternalSnapShot();

				// GC count rule: use the comparison snapshot's count if it has one, else
				// MemProfiler.LastSnapShot's, else 0. For example, a comparison without a count
				// and a last snapshot at count 7 send 7.
				int gcCount = 0;
				if (comparisonSnapshot.HasGcCount)
				{
					gcCount = comparisonSnapshot.GcCount;
				}
				else
				{
					// LastSnapShot is read into a local for the test and then read again for the
					// value, so a snapshot taken in between could change the count used.
					MemSnapShot lastSnapShot = MemProfiler.LastSnapShot;
					if (lastSnapShot.HasGcCount)
						gcCount = MemProfiler.LastSnapShot.GcCount;
				}

				// Built separately from typeText: this is the NUL-terminated API name, while
				// typeText, from the helper, is the display form.
				string typeNameForApi = CreateTypeString(type, true);
				if (!UnsafeNativeMethods.AssertNoInstancesOfTypes(
					memSnapshot.SnapShotId,
					typeNameForApi,
					thisThreadOnly,
					includeSubclasses,
					gcCount,
					callStackId,
					assertionsText,
					typeText,
					false))
				{
					SetMemoryLeakDetected();
					return false;
				}

				GC.KeepAlive(memSnapshot);

				return true;
					
			}
			return true;
		}
		
		/// <summary>
		/// String-name Core. Same snapshot and GC-count resolution, with subclasses always false,
		/// display text built from the name, and true as the final argument.
		/// </summary>
		private static bool NoNewInstancesCore(MemSnapShot comparisonSnapshot, string type, bool thisThreadOnly, int callStackId, string assertionsText)
		{	
			if (MemProfiler.IsProfiling)
			{
				MemProfiler.InternalMemSnapShot memSnapshot;
				memSnapshot = CurrAssertionsSnapShot;
				if (memSnapshot == null)
					memSnapshot = MemProfiler.FastInternalSnapShot();

				int gcCount = 0;
				if (comparisonSnapshot.HasGcCount)
				{
					gcCount = comparisonSnapshot.GcCount;
				}
				else
				{
					MemSnapShot lastSnapShot = MemProfiler.LastSnapShot;
					if (lastSnapShot.HasGcCount)
						gcCount = MemProfiler.LastSnapShot.GcCount;
				}

				string typeNameForApi = CreateTypeString(type, true);
				if (!UnsafeNativeMethods.AssertNoInstancesOfTypes(
					memSnapshot.SnapShotId,
					typeNameForApi,
					thisThreadOnly,
					false,
					gcCount,
					callStackId,
					assertionsText,
					CreateTypeString(type, false),
					true))
				{
					SetMemoryLeakDetected();
					return false;
				}

				GC.KeepAlive(memSnapshot);

				return true;
					
			}
			return true;
		}
		
		/// <summary>
		/// Type-array Core. All listed types go in one NUL-separated API string, and a violation by
		/// any of them fails the whole assertion.
		/// </summary>
		private static bool NoNewInstancesCore(MemSnapShot comparisonSnapshot, Type[] types, bool thisThreadOnly, bool includeSubclasses, int callStackId, string assertionsText, string typesText)
		{	
			if (MemProfiler.IsProfiling)
			{
				MemProfiler.InternalMemSnapShot memSnapshot;
				memSnapshot = CurrAssertionsSnapShot;
				if (memSnapshot == null)
					memSnapshot = MemProfiler.FastInternalSnapShot();

				int gcCount = 0;
				if (comparisonSnapshot.HasGcCount)
				{
					gcCount = comparisonSnapshot.GcCount;
				}
				else
				{
					MemSnapShot lastSnapShot = MemProfiler.LastSnapShot;
					if (lastSnapShot.HasGcCount)
						gcCount = MemProfiler.LastSnapShot.GcCount;
				}

				if (!UnsafeNativeMethods.AssertNoInstancesOfTypes(
					memSnapshot.SnapShotId,
					CreateTypesString(types, true),
					thisThreadOnly,
					includeSubclasses,
					gcCount,
					callStackId,
					assertionsText,
					typesText,
					false))
				{
					SetMemoryLeakDetected();
					return false;
				}

				GC.KeepAlive(memSnapshot);

				return true;
					
			}
			return true;
		}
		
		/// <summary>
		/// String-array Core. It mirrors the Type-array Core method, with subclasses false and true
		/// as the final argument.
		/// </summary>
		private static bool NoNewInstancesCore(MemSnapShot comparisonSnapshot, string[] types, bool thisThreadOnly, int callStackId, string assertionsText, string typesText)
		{	
			if (MemProfiler.IsProfiling)
			{
				MemProfiler.InternalMemSnapShot memSnapshot;
				memSnapshot = CurrAssertionsSnapShot;
				if (memSnapshot == null)
					memSnapshot = MemProfiler.FastInternalSnapShot();

				int gcCount = 0;
				if (comparisonSnapshot.HasGcCount)
				{
					gcCount = comparisonSnapshot.GcCount;
				}
				else
				{
					MemSnapShot lastSnapShot = MemProfiler.LastSnapShot;
					if (lastSnapShot.HasGcCount)
						gcCount = MemProfiler.LastSnapShot.GcCount;
				}

				if (!UnsafeNativeMethods.AssertNoInstancesOfTypes(
					memSnapshot.SnapShotId,
					CreateTypesString(types, true),
					thisThreadOnly,
					false,
					gcCount,
					callStackId,
					assertionsText,
					typesText,
					true))
				{
					SetMemoryLeakDetected();
					return false;
				}

				GC.KeepAlive(memSnapshot);

				return true;
					
			}
			return true;
		}
		
		
		/// <summary>
		/// NoNewInstancesExcept asserts that no new instances appear except of the listed type. The
		/// Core methods send the list to AssertNoInstancesExceptOfTypes instead of
		/// AssertNoInstancesOfTypes.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(Type type)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesExceptHelper(MemSnapShot.Empty, type, AssertionsThread.Caller, false, UnsafeNativeMethods.GetCallStackId());
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(Type type, bool includeSubclasses)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesExceptHelper(MemSnapShot.Empty, type, AssertionsThread.Caller, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}
		
		/// <summary>
		/// All options explicit. includeSubclasses here widens the exempt set to subclasses of the
		/// type.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(Type type, bool includeSubclasses, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesExceptHelper(MemSnapShot.Empty, type, assertionsThread, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(Type type, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesExceptHelper(MemSnapShot.Empty, type, assertionsThread, false, UnsafeNativeMethods.GetCallStackId());
		}
		
		/// <summary>
		/// The exempt type is given by name, which the native side receives unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(string type)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesExceptHelper(MemSnapShot.Empty, type, AssertionsThread.Caller, UnsafeNativeMethods.GetCallStackId());
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(string type, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesExceptHelper(MemSnapShot.Empty, type, assertionsThread, UnsafeNativeMethods.GetCallStackId());
		}
		
		/// <summary>
		/// Several exempt types. A one-element array is forwarded to the single-type helper.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(Type[] types)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesExceptHelper(MemSnapShot.Empty, types, AssertionsThread.Caller, false, UnsafeNativeMethods.GetCallStackId());
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(Type[] types, bool includeSubclasses)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesExceptHelper(MemSnapShot.Empty, types, AssertionsThread.Caller, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(Type[] types, bool includeSubclasses, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesExceptHelper(MemSnapShot.Empty, types, assertionsThread, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(Type[] types, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesExceptHelper(MemSnapShot.Empty, types, assertionsThread, false, UnsafeNativeMethods.GetCallStackId());
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(string[] types)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesExceptHelper(MemSnapShot.Empty, types, AssertionsThread.Caller, UnsafeNativeMethods.GetCallStackId());
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(string[] types, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesExceptHelper(MemSnapShot.Empty, types, assertionsThread, UnsafeNativeMethods.GetCallStackId());
		}
		
		/// <summary>
		/// Comparison-snapshot forms. The GC count for "new" comes from comparisonSnapshot when it
		/// has one.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(MemSnapShot comparisonSnapshot, Type type)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesExceptHelper(comparisonSnapshot, type, AssertionsThread.Caller, false, UnsafeNativeMethods.GetCallStackId());
		}
		
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(MemSnapShot comparisonSnapshot, Type type, bool includeSubclasses)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesExceptHelper(comparisonSnapshot, type, AssertionsThread.Caller, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}
				
        /// <summary>
        /// Full form: comparison snapshot, subclass flag and thread scope are all explicit.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(MemSnapShot comparisonSnapshot, Type type, bool includeSubClasses, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesExceptHelper(comparisonSnapshot, type, assertionsThread, includeSubClasses, UnsafeNativeMethods.GetCallStackId());
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(MemSnapShot comparisonSnapshot, Type type, AssertionsThread assertionsThread)
		{
            if (!MemProfiler.IsProfiling)
                return true;

            return NoNewInstancesExceptHelper(comparisonSnapshot, type, assertionsThread, false, UnsafeNativeMethods.GetCallStackId());
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(MemSnapShot comparisonSnapshot, string type)
		{
            if (!MemProfiler.IsProfiling)
                return true;

            return NoNewInstancesExceptHelper(comparisonSnapshot, type, AssertionsThread.Caller, UnsafeNativeMethods.GetCallStackId());
		}
				
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(MemSnapShot comparisonSnapshot, string type, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesExceptHelper(comparisonSnapshot, type, assertionsThread, UnsafeNativeMethods.GetCallStackId());
		}
		
		/// <summary>
		/// Multi-type exemption against a comparison snapshot, caller's thread.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(MemSnapShot comparisonSnapshot, Type[] types)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesExceptHelper(comparisonSnapshot, types, AssertionsThread.Caller, false, UnsafeNativeMethods.GetCallStackId());
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(MemSnapShot comparisonSnapshot, Type[] types, bool includeSubclasses)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesExceptHelper(comparisonSnapshot, types, AssertionsThread.Caller, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(MemSnapShot comparisonSnapshot, Type[] types, bool includeSubclasses, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesExceptHelper(comparisonSnapshot, types, assertionsThread, includeSubclasses, UnsafeNativeMethods.GetCallStackId());
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(MemSnapShot comparisonSnapshot, Type[] types, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesExceptHelper(comparisonSnapshot, types, assertionsThread, false, UnsafeNativeMethods.GetCallStackId());
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(MemSnapShot comparisonSnapshot, string[] types)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesExceptHelper(comparisonSnapshot, types, AssertionsThread.Caller, UnsafeNativeMethods.GetCallStackId());
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(MemSnapShot comparisonSnapshot, string[] types, AssertionsThread assertionsThread)
		{
			if (!MemProfiler.IsProfiling)
				return true;

            return NoNewInstancesExceptHelper(comparisonSnapshot, types, assertionsThread, UnsafeNativeMethods.GetCallStackId());
		}
		
		/// <summary>
		/// Chooses the "NoNewInstancesExcept" message from scope, comparison and subclass flag, as
		/// NoNewInstancesHelper does for the Type case, then calls the Except Core method with the
		/// pretty display name.
		/// </summary>
		private static bool NoNewInstancesExceptHelper(MemSnapShot comparisonSnapshot, Type type, AssertionsThread assertionsThread, bool includeSubclasses, int callStackId)
		{
			string assertionsText;
			switch(assertionsThread)
			{
				case AssertionsThread.Caller:
					if (comparisonSnapshot.HasGcCount)
					{
						if (includeSubclasses)
							assertionsText = "NoNewInstancesExcept of Type (including subclasses), since specified snapshot in current thread.";
						else
							assertionsText = "NoNewInstancesExcept of Type, since specified snapshot in current thread.";
					}
					else
					{
						if (includeSubclasses)
							assertionsText = "NoNewInstancesExcept of Type (including subclasses), in current thread.";
						else
							assertionsText = "NoNewInstancesExcept of Type, in current thread.";
					}

					break;

				case AssertionsThread.All:
					if (comparisonSnapshot.HasGcCount)
					{
						if (includeSubclasses)
							assertionsText = "NoNewInstancesExcept of Type (including subclasses), since specified snapshot.";
						else
							assertionsText = "NoNewInstancesExcept of Type, since specified snapshot.";
					}
					else
					{
						if (includeSubclasses)
							assertionsText = "NoNewInstancesExcept of Type (including subclasses).";
						else
							assertionsText = "NoNewInstancesExcept of Type.";
					}

					break;

				default:
                    throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");
			}


			return NoNewInstancesExceptCore(comparisonSnapshot, type, assertionsThread == AssertionsThread.Caller, includeSubclasses, callStackId, assertionsText, CreateTypeString(type, false));
		}

		/// <summary>
		/// String-name Except helper with four messages. The Core method builds the display text
		/// itself.
		/// </summary>
		private static bool NoNewInstancesExceptHelper(MemSnapShot comparisonSnapshot, string type, AssertionsThread assertionsThread, int callStackId)
		{
			string assertionsText;
			switch(assertionsThread)
			{
				case AssertionsThread.Caller:
					if (comparisonSnapshot.HasGcCount)
						assertionsText = "NoNewInstancesExcept of Type, since specified snapshot in current thread.";
					else
						assertionsText = "NoNewInstancesExcept of Type, in current thread.";

					break;

				case AssertionsThread.All:
					if (comparisonSnapshot.HasGcCount)
						assertionsText = "NoNewInstancesExcept of Type, since specified snapshot.";
					else
						assertionsText = "NoNewInstancesExcept of Type.";

					break;

				default:
                    throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");
			}


			return NoNewInstancesExceptCore(comparisonSnapshot, type, assertionsThread == AssertionsThread.Caller, callStackId, assertionsText);
		}

		/// <summary>
		/// Multi-type Except helper. A one-element array takes the single-type path, and other
		/// lengths use the "Types" messages.
		/// </summary>
		private static bool NoNewInstancesExceptHelper(MemSnapShot comparisonSnapshot, Type[] types, AssertionsThread assertionsThread, bool includeSubclasses, int callStackId)
		{
			if (types != null && types.Length == 1)
				return NoNewInstancesExceptHelper(comparisonSnapshot, types[0], assertionsThread, includeSubclasses, callStackId);

			string assertionsText;
			switch(assertionsThread)
			{
				case AssertionsThread.Caller:
					if (comparisonSnapshot.HasGcCount)
					{
						if (includeSubclasses)
							assertionsText = "NoNewInstancesExcept of Types (including subclasses), since specified snapshot in current thread.";
						else
							assertionsText = "NoNewInstancesExcept of Types, since specified snapshot in current thread.";
					}
					else
					{
						if (includeSubclasses)
							assertionsText = "NoNewInstancesExcept of Types (including subclasses), in current thread.";
						else
							assertionsText = "NoNewInstancesExcept of Types, in current thread.";
					}

					break;

				case AssertionsThread.All:
					if (comparisonSnapshot.HasGcCount)
					{
						if (includeSubclasses)
							assertionsText = "NoNewInstancesExcept of Types (including subclasses), since specified snapshot.";
						else
							assertionsText = "NoNewInstancesExcept of Types, since specified snapshot.";
					}
					else
					{
						if (includeSubclasses)
							assertionsText = "NoNewInstancesExcept of Types (including subclasses).";
						else
							assertionsText = "NoNewInstancesExcept of Types.";
					}

					break;

				default:
                    throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");
			}

			return NoNewInstancesExceptCore(comparisonSnapshot, types, assertionsThread == AssertionsThread.Caller, includeSubclasses, callStackId, assertionsText, CreateTypesString(types, false));
		}
		
		/// <summary>
		/// String-array Except helper. A single name is forwarded to the single-name Except helper.
		/// </summary>
		private static bool NoNewInstancesExceptHelper(MemSnapShot comparisonSnapshot, string[] types, AssertionsThread assertionsThread, int callStackId)
		{
			if (types != null && types.Length == 1)
				return NoNewInstancesExceptHelper(comparisonSnapshot, types[0], assertionsThread, callStackId);

			string assertionsText;
			switch(assertionsThread)
			{
				case AssertionsThread.Caller:
					if (comparisonSnapshot.HasGcCount)
						assertionsText = "NoNewInstancesExcept of Types, since specified snapshot in current thread.";
					else
						assertionsText = "NoNewInstancesExcept of Types, in current thread.";

					break;

				case AssertionsThread.All:
					if (comparisonSnapshot.HasGcCount)
						assertionsText = "NoNewInstancesExcept of Types, since specified snapshot.";
					else
						assertionsText = "NoNewInstancesExcept of Types.";

					break;

				default:
                    throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");
			}

			return NoNewInstancesExceptCore(comparisonSnapshot, types, assertionsThread == AssertionsThread.Caller, callStackId, assertionsText, CreateTypesString(types, false));
		}
		
		/// <summary>
		/// Single-type Except Core. It has the same snapshot, GC-count and KeepAlive handling as
		/// NoNewInstancesCore, but calls AssertNoInstancesExceptOfTypes, so the listed type is the
		/// exemption.
		/// </summary>
		private static bool NoNewInstancesExceptCore(MemSnapShot comparisonSnapshot, Type type, bool thisThreadOnly, bool includeSubclasses, int callStackId, string assertionsText, string typeText)
		{	
			if (MemProfiler.IsProfiling)
			{
				MemProfiler.InternalMemSnapShot memSnapshot;
				memSnapshot = CurrAssertionsSnapShot;
				if (memSnapshot == null)
					memSnapshot = MemProfiler.FastInternalSnapShot();

				int gcCount = 0;
				if (comparisonSnapshot.HasGcCount)
				{
					gcCount = comparisonSnapshot.GcCount;
				}
				else
				{
					MemSnapShot lastSnapShot = MemProfiler.LastSnapShot;
					if (lastSnapShot.HasGcCount)
						gcCount = MemProfiler.LastSnapShot.GcCount;
				}

				string typeNameForApi = CreateTypeString(type, true);
				
				// A false result means some type outside the exempt list gained instances. That
				// failure is then reported or deferred by SetMemoryLeakDetected.
				if (!UnsafeNativeMethods.AssertNoInstancesExceptOfTypes(
					memSnapshot.SnapShotId,
					typeNameForApi,
					thisThreadOnly,
					includeSubclasses,
					gcCount,
					callStackId,
					assertionsText,
					typeText,
					false))
				{
					SetMemoryLeakDetected();
					return false;
				}

				GC.KeepAlive(memSnapshot);

				return true;
					
			}
			return true;
		}
		
		/// <summary>
		/// String-name Except Core. Subclasses are always false, the display text is built from the
		/// name, and the final argument is true.
		/// </summary>
		private static bool NoNewInstancesExceptCore(MemSnapShot comparisonSnapshot, string type, bool thisThreadOnly, int callStackId, string assertionsText)
		{	
			if (MemProfiler.IsProfiling)
			{
				MemProfiler.InternalMemSnapShot memSnapshot;
				memSnapshot = CurrAssertionsSnapShot;
				if (memSnapshot == null)
					memSnapshot = MemProfiler.FastInternalSnapShot();

				int gcCount = 0;
				if (comparisonSnapshot.HasGcCount)
				{
					gcCount = comparisonSnapshot.GcCount;
				}
				else
				{
					MemSnapShot lastSnapShot = MemProfiler.LastSnapShot;
					if (lastSnapShot.HasGcCount)
						gcCount = MemProfiler.LastSnapShot.GcCount;
				}

				string typeNameForApi = CreateTypeString(type, true);
				
				if (!UnsafeNativeMethods.AssertNoInstancesExceptOfTypes(
					memSnapshot.SnapShotId,
					typeNameForApi,
					thisThreadOnly,
					false,
					gcCount,
					callStackId,
					assertionsText,
					CreateTypeString(type, false),
					true))
				{
					SetMemoryLeakDetected();
					return false;
				}

				GC.KeepAlive(memSnapshot);

				return true;
					
			}
			return true;
		}
		
		/// <summary>
		/// Type-array Except Core. The whole exempt set goes in one NUL-separated API string.
		/// </summary>
		private static bool NoNewInstancesExceptCore(MemSnapShot comparisonSnapshot, Type[] types, bool thisThreadOnly, bool includeSubclasses, int callStackId, string assertionsText, string typesText)
		{	
			if (MemProfiler.IsProfiling)
			{
				MemProfiler.InternalMemSnapShot memSnapshot;
				memSnapshot = CurrAssertionsSnapShot;
				if (memSnapshot == null)
					memSnapshot = MemProfiler.FastInternalSnapShot();

				int gcCount = 0;
				if (comparisonSnapshot.HasGcCount)
				{
					gcCount = comparisonSnapshot.GcCount;
				}
				else
				{
					MemSnapShot lastSnapShot = MemProfiler.LastSnapShot;
					if (lastSnapShot.HasGcCount)
						gcCount = MemProfiler.LastSnapShot.GcCount;
				}

				if (!UnsafeNativeMethods.AssertNoInstancesExceptOfTypes(
					memSnapshot.SnapShotId,
					CreateTypesString(types, true),
					thisThreadOnly,
					includeSubclasses,
					gcCount,
					callStackId,
					assertionsText,
					typesText,
					false))
				{
					SetMemoryLeakDetected();
					return false;
				}

				GC.KeepAlive(memSnapshot);

				return true;
					
			}
			return true;
		}
		
		/// <summary>
		/// String-array Except Core. It has the same flow as the Type-array form, with subclasses
		/// false and true as the final argument.
		/// </summary>
		private static bool NoNewInstancesExceptCore(MemSnapShot comparisonSnapshot, string[] types, bool thisThreadOnly, int callStackId, string assertionsText, string typesText)
		{	
			if (MemProfiler.IsProfiling)
			{
				MemProfiler.InternalMemSnapShot memSnapshot;
				memSnapshot = CurrAssertionsSnapShot;
				if (memSnapshot == null)
					memSnapshot = MemProfiler.FastInternalSnapShot();

				int gcCount = 0;
				if (comparisonSnapshot.HasGcCount)
				{
					gcCount = comparisonSnapshot.GcCount;
				}
				else
				{
					MemSnapShot lastSnapShot = MemProfiler.LastSnapShot;
					if (lastSnapShot.HasGcCount)
						gcCount = MemProfiler.LastSnapShot.GcCount;
				}

				if (!UnsafeNativeMethods.AssertNoInstancesExceptOfTypes(
					memSnapshot.SnapShotId,
					CreateTypesString(types, true),
					thisThreadOnly,
					false,
					gcCount,
					callStackId,
					assertionsText,
					typesText,
					true))
				{
					SetMemoryLeakDetected();
					return false;
				}

				GC.KeepAlive(memSnapshot);

				return true;
					
			}
			return true;
		}
		
		/// <summary>
		/// Translates an AssertionsDefinition into a native definition and, unless
		/// forInitialization is set, evaluates it against the resolved snapshot and GC count. For
		/// each entry it builds a description and message, adds a native entry of the matching
		/// kind, and attaches every type from the entry's TypeSet. A failed evaluation goes through
		/// SetMemoryLeakDetected.
		/// </summary>
		private static bool AssertImpl(MemSnapShot comparisonSnapshot, AssertionsDefinition assertionsDefinition, AssertionsThread assertionsThread, bool forInitialization)
		{
			// Throws before the native definition is started, so a null definition leaves no
			// handle half built.
			if (assertionsDefinition == null) 
				throw new ArgumentNullException("assertionsDefinition");

			MemProfiler.InternalMemSnapShot memSnapshot;
			memSnapshot = CurrAssertionsSnapShot;
			// During initialization no snapshot is taken, and memSnapshot can stay null. That is
			// only valid because the evaluation below is skipped in that case.
			if (memSnapshot == null && !forInitialization)
				memSnapshot = MemProfiler.FastInternalSnapShot();

			// Same GC count rule as the Core methods: the comparison's count if it has one, else
			// the last snapshot's, else 0.
			int gcCount = 0;
			if (comparisonSnapshot.HasGcCount)
			{
				gcCount = comparisonSnapshot.GcCount;
			}
			else
			{
				MemSnapShot lastSnapShot = MemProfiler.LastSnapShot;
				if (lastSnapShot.HasGcCount)
					gcCount = MemProfiler.LastSnapShot.GcCount;
			}

			// All later Add calls attach their entries to this handle. AssertDefinition then
			// evaluates the whole handle in one call.
			IntPtr assertionDefinitionHandle = UnsafeNativeMethods.BeginAssertionsDefinition();
			
			// Entries are processed in the order GetEntries returns, and each one produces exactly
			// one native definition entry.
			ArrayList entries = assertionsDefinition.GetEntries();
			foreach (AssertionsDefinition.Entry entry in entries)
			{
				TypeSet typeSet = entry.m_typeSet;
				TypeSet.Entry[] typeEntries = typeSet.GetEntries();
				// The description starts with "Type:\t" or "Types:\t" followed by the TypeSet's
				// Description. "Allow" lines are appended to it for No(New)Instances entries.
				StringBuilder assertionsDescriptionBuilder = new StringBuilder();
				assertionsDescriptionBuilder.Append(typeSet.IsSingleType ? "Type:\t" : "Types:\t");
				assertionsDescriptionBuilder.Append(typeSet.Description);

				bool hasAllow = false;
				// Only NoInstances and NoNewInstances entries look for exemptions. Max and Allow
				// entries keep a plain description and have no "except allowed" wording.
				if (entry.m_assertionType == AssertionsDefinition.AssertionType.NoInstances || 
					entry.m_assertionType == AssertionsDefinition.AssertionType.NoNewInstances)
				{
					// Scans every entry, including the current one. The current entry's own kind
					// matches no case below, so it adds nothing to the description.
					foreach (AssertionsDefinition.Entry allowEntry in entries)
					{
						bool isEntryAllow = false;
						bool isNewEntryAllow = false;

						// Maps each entry kind to an allow label. Kinds not listed, such as
						// another NoInstances entry, leave both flags false.
						switch(allowEntry.m_assertionType)
						{
							case AssertionsDefinition.AssertionType.AllowInstances:
							case AssertionsDefinition.AssertionType.MaxInstances:
							case AssertionsDefinition.AssertionType.MaxBytes:
								// AllowInstances and the Max limits on totals are shown as
								// "Allow:" under both NoInstances and NoNewInstances.
								hasAllow = isEntryAllow = true;
								break;

							case AssertionsDefinition.AssertionType.AllowNewInstances:
							case AssertionsDefinition.AssertionType.MaxNewInstances:
							case AssertionsDefinition.AssertionType.MaxNewBytes:
								// The new-instance kinds are labelled "Allow (new):" under a
								// NoInstances entry and plain "Allow:" under a NoNewInstances
								// entry.
								if (entry.m_assertionType == AssertionsDefinition.AssertionType.NoInstances)
									isNewEntryAllow = true;
								else
									isEntryAllow = true;
								hasAllow = true;
								break;
						}

						// For example, NoNewInstances of Foo alongside MaxInstances of Bar gives a
						// description of "Type:\t" plus Foo's description, then "\r\nAllow:\t"
						// plus Bar's description, and sets hasAllow.
						if (isEntryAllow)
						{
							assertionsDescriptionBuilder.Append("\r\nAllow:\t");
							assertionsDescriptionBuilder.Append(allowEntry.m_typeSet.Description);
						}
						else if (isNewEntryAllow)
						{
							assertionsDescriptionBuilder.Append("\r\nAllow (new):\t");
							assertionsDescriptionBuilder.Append(allowEntry.m_typeSet.Description);

						}
					}
				}
				// Passed to the native entry as a single flag, separately from the per-type
				// entries added below.
				bool useIncludeAll = typeSet.IncludeAll;

				uint definitionEntry;
				switch(entry.m_assertionType)
				{
					case AssertionsDefinition.AssertionType.NoNewInstances:
					case AssertionsDefinition.AssertionType.NoInstances:
						// hasAllow adds "(except allowed)". For example, NoNewInstances with an
						// allow entry, caller scope and no comparison gives "No new instances of
						// Type (except allowed), in current thread."
						string assertionsText = GetAssertionsText(entry.m_assertionType, hasAllow, 
							assertionsThread == AssertionsThread.Caller, comparisonSnapshot.HasGcCount, typeSet.IsSingleType, 0);

						definitionEntry = 
							UnsafeNativeMethods.AddNoInstancesAssertionEntry(assertionDefinitionHandle, 
							useIncludeAll, assertionsText, assertionsDescriptionBuilder.ToString(), entry.m_assertionType);
						break;

					// Allow entries carry neither message nor description. They only exempt types
					// when the definition is evaluated.
					case AssertionsDefinition.AssertionType.AllowNewInstances:
					case AssertionsDefinition.AssertionType.AllowInstances:
						definitionEntry = 
							UnsafeNativeMethods.AddAllowAssertionEntry(assertionDefinitionHandle, useIncludeAll, entry.m_assertionType);
						break;

					case AssertionsDefinition.AssertionType.MaxInstances:
					case AssertionsDefinition.AssertionType.MaxBytes:
                    case AssertionsDefinition.AssertionType.MaxNewInstances:
                    case AssertionsDefinition.AssertionType.MaxNewBytes:

                        // The limit comes from the entry as a long. It is formatted into the
                        // message at full width, before any clamping.
                        long count = entry.m_maxValue;
                        string maxCountAssertionsText =
							GetAssertionsText(entry.m_assertionType, false, 
                            assertionsThread == AssertionsThread.Caller, comparisonSnapshot.HasGcCount, typeSet.IsSingleType, 
                            count);

                        IntPtr maxCount;

                        // On a 32-bit process, IntPtr holds 32 bits, and converting an
                        // out-of-range long throws OverflowException. Counts above int.MaxValue,
                        // and those below int.MinValue as well, are therefore replaced by
                        // 0x7fffffff before the cast.
                        if (IntPtr.Size == 4)
                        {
                            if (count > 0x7fffffff)
                                maxCount = (IntPtr)0x7fffffff;
                            else if (count < -0x80000000)
                                maxCount = (IntPtr)0x7fffffff;
                            else
                                maxCount = (IntPtr)count;
                        }
                        else
                        {
                            maxCount = (IntPtr)count;
                        }

						// The Max message always passes hasAllow as false, since GetAssertionsText
						// ignores it for the Max kinds.
						definitionEntry = 
							UnsafeNativeMethods.AddMaxAssertionEntry(assertionDefinitionHandle, 
							useIncludeAll, maxCountAssertionsText, assertionsDescriptionBuilder.ToString(), 
							entry.m_assertionType,
							 maxCount);
						break;

					// Kinds not handled above throw here. As a result, the per-type switches below
					// only ever see the kinds listed in this switch.
					default:
						throw new InvalidOperationException("Unexpected assertion entry.");
				}

				// Attaches each type of the entry's TypeSet to the native entry just created,
				// using the entry's own subclass flag.
				for (int k = 0; k < typeEntries.Length; k++)
				{
					TypeSet.Entry typeEntry = typeEntries[k];

					// A closed type is passed by its runtime type handle. A type that still
					// contains generic parameters is passed by name in the next branch.
					if (typeEntry.m_type != null && !typeEntry.m_type.ContainsGenericParameters)
					{
						// TypeHandle.Value is the runtime's pointer for the type, which lets the
						// native side match it without parsing names.
						IntPtr typeHandle = typeEntry.m_type.TypeHandle.Value;

						switch(entry.m_assertionType)
						{
							case AssertionsDefinition.AssertionType.NoNewInstances:
							case AssertionsDefinition.AssertionType.NoInstances:
								UnsafeNativeMethods.AddNoInstancesAssertionEntryType(
									assertionDefinitionHandle, 
									definitionEntry, 
									typeEntry.m_entryType, 
									typeHandle, 
									typeEntry.m_includeSubClasses);
								break;
							case AssertionsDefinition.AssertionType.AllowNewInstances:
							case AssertionsDefinition.AssertionType.AllowInstances:
								UnsafeNativeMethods.AddAllowAssertionEntryType(
									assertionDefinitionHandle, 
									definitionEntry, 
									typeEntry.m_entryType, 
									typeHandle, 
									typeEntry.m_includeSubClasses);
								break;
							case AssertionsDefinition.AssertionType.MaxInstances:
							case AssertionsDefinition.AssertionType.MaxBytes:
							case AssertionsDefinition.AssertionType.MaxNewInstances:
							case AssertionsDefinition.AssertionType.MaxNewBytes:
								UnsafeNativeMethods.AddMaxAssertionEntryType(
									assertionDefinitionHandle, 
									definitionEntry, 
									typeEntry.m_entryType, 
									typeHandle, 
									typeEntry.m_includeSubClasses);
								break;
						}
					}
					else if (typeEntry.m_type != null)
					{
						// false marks the name as coming from a Type (here an open generic) rather
						// than typed in by the user, matching the final flag of the Core methods.
						bool typeIsString = false;
						// GetTypeString builds the name used for matching the open generic type.
						string typeString = TypeNameBuilder.GetTypeString(typeEntry.m_type);

						switch(entry.m_assertionType)
						{
							case AssertionsDefinition.AssertionType.NoNewInstances:
							case AssertionsDefinition.AssertionType.NoInstances:
								UnsafeNativeMethods.AddNoInstancesAssertionEntryUserType(
									assertionDefinitionHandle, 
									definitionEntry, 
									typeEntry.m_entryType, 
									typeString,
									typeIsString,
									typeEntry.m_includeSubClasses);
								break;
							case AssertionsDefinition.AssertionType.AllowNewInstances:
							case AssertionsDefinition.AssertionType.AllowInstances:
								UnsafeNativeMethods.AddAllowAssertionEntryUserType(
									assertionDefinitionHandle, 
									definitionEntry, 
									typeEntry.m_entryType, 
									typeString,
									typeIsString,
									typeEntry.m_includeSubClasses);
								break;
							case AssertionsDefinition.AssertionType.MaxInstances:
							case AssertionsDefinition.AssertionType.MaxBytes:
							case AssertionsDefinition.AssertionType.MaxNewInstances:
							case AssertionsDefinition.AssertionType.MaxNewBytes:
								UnsafeNativeMethods.AddMaxAssertionEntryUserType(
									assertionDefinitionHandle, 
									definitionEntry, 
									typeEntry.m_entryType, 
									typeString,
									typeIsString,
									typeEntry.m_includeSubClasses);
								break;
						}

					}
					else
					{
						// Entries with no Type carry only m_typeName, which is passed with true to
						// mark it as a user-supplied name.
						bool typeIsString = true;
						string typeString = typeEntry.m_typeName;

						switch(entry.m_assertionType)
						{
							case AssertionsDefinition.AssertionType.NoNewInstances:
							case AssertionsDefinition.AssertionType.NoInstances:
								UnsafeNativeMethods.AddNoInstancesAssertionEntryUserType(
									assertionDefinitionHandle, 
									definitionEntry, 
									typeEntry.m_entryType, 
									typeString,
									typeIsString,
									typeEntry.m_includeSubClasses);
								break;
							case AssertionsDefinition.AssertionType.AllowNewInstances:
							case AssertionsDefinition.AssertionType.AllowInstances:
								UnsafeNativeMethods.AddAllowAssertionEntryUserType(
									assertionDefinitionHandle, 
									definitionEntry, 
									typeEntry.m_entryType, 
									typeString,
									typeIsString,
									typeEntry.m_includeSubClasses);
								break;
							case AssertionsDefinition.AssertionType.MaxInstances:
							case AssertionsDefinition.AssertionType.MaxBytes:
							case AssertionsDefinition.AssertionType.MaxNewInstances:
							case AssertionsDefinition.AssertionType.MaxNewBytes:
							UnsafeNativeMethods.AddMaxAssertionEntryUserType(
									assertionDefinitionHandle, 
									definitionEntry, 
									typeEntry.m_entryType, 
									typeString,
									typeIsString,
									typeEntry.m_includeSubClasses);
								break;
						}


					}
				}
			}

			// During initialization the definition is built but never evaluated, so no snapshot id
			// is read and no failure can be reported.
			if (!forInitialization && !UnsafeNativeMethods.AssertDefinition(
				assertionDefinitionHandle,
				memSnapshot.SnapShotId,
				assertionsThread == AssertionsThread.Caller,
				gcCount,
				UnsafeNativeMethods.GetCallStackId()))
			{
				SetMemoryLeakDetected();
				return false;
			}

			// Keeps the snapshot reachable until after AssertDefinition, which receives only its
			// id. In the initialization path memSnapshot may be null, which KeepAlive accepts.
			GC.KeepAlive(memSnapshot);

			return true;
		}

        /// <summary>
        /// Evaluates a definition since the given snapshot in the chosen thread scope. The later
        /// overloads default the scope to Caller and the comparison to MemSnapShot.Empty.
        /// </summary>
        public static bool Assert(MemSnapShot comparisonSnapshot, AssertionsDefinition assertionsDefinition, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            return AssertImpl(comparisonSnapshot, assertionsDefinition, assertionsThread, false);
        }

        public static bool Assert(MemSnapShot comparisonSnapshot, AssertionsDefinition assertionsDefinition)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            return AssertImpl(comparisonSnapshot, assertionsDefinition, AssertionsThread.Caller, false);
        }

        public static bool Assert(AssertionsDefinition assertionsDefinition, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            return AssertImpl(MemSnapShot.Empty, assertionsDefinition, assertionsThread, false);
        }

        /// <summary>
        /// Simplest form: current thread, with the GC count taken from the last snapshot when the
        /// Empty comparison has none.
        /// </summary>
        public static bool Assert(AssertionsDefinition assertionsDefinition)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            return AssertImpl(MemSnapShot.Empty, assertionsDefinition, AssertionsThread.Caller, false);
        }

        /// <summary>
        /// Builds the message for an AssertionsDefinition entry. It fills a pattern with "Type" or
        /// "Types" as {0} and the limit as {1}, then appends a thread and comparison suffix.
        /// </summary>
        private static string GetAssertionsText(AssertionsDefinition.AssertionType assertionType, bool hasAllow, bool currentThread, bool comparisonSpecified, 
            bool isSingleType, long count)
        {
            string limitType;
            switch (assertionType)
            {
                case AssertionsDefinition.AssertionType.NoNewInstances:
                    // hasAllow affects only the two No kinds. The Max patterns ignore it.
                    limitType = hasAllow ? "No new instances of {0} (except allowed)" : "No new instances of {0}";
                    break;
                case AssertionsDefinition.AssertionType.NoInstances:
                    limitType = hasAllow ? "No instances of {0} (except allowed)" : "No instances of {0}";
                    break;
                case AssertionsDefinition.AssertionType.MaxNewInstances:
                    // {1:N0} formats the limit with group separators and no decimals, using the
                    // current culture. For example, MaxNewInstances with 1500, one type, all
                    // threads and no comparison gives "Max 1,500 new instances of Type." in an
                    // English culture.
                    limitType = "Max {1:N0} new instances of {0}";
                    break;
                case AssertionsDefinition.AssertionType.MaxNewBytes:
                    limitType = "Max {1:N0} new bytes of {0}";
                    break;                    
                case AssertionsDefinition.AssertionType.MaxInstances:
                    limitType = "Max {1:N0} instances of {0}";
                    break;
                case AssertionsDefinition.AssertionType.MaxBytes:
                    limitType = "Max {1:N0} bytes of {0}";
                    break;
                // Other kinds, including the Allow kinds, get this placeholder, which has no
                // format items, so string.Format returns it unchanged.
                default:
                    limitType = "<Undefined>";
                    break;

            }

            string isSingleString = isSingleType ? "Type" : "Types";
            // count is boxed into argument {1}. The No patterns have no {1} and simply ignore it,
            // which is why AssertImpl passes 0 for them.
            string assertionsText = string.Format(limitType, isSingleString, count);

            // Four suffixes: ", since specified snapshot in current thread.", ", in current
            // thread.", ", since specified snapshot." and a bare full stop, matching the wording
            // of the hand-written messages above.
            if (currentThread)
            {
                if (comparisonSpecified)
                    assertionsText = string.Format("{0}, since specified snapshot in current thread.", assertionsText);
                else
                    assertionsText = string.Format("{0}, in current thread.", assertionsText);
            }
            else
            {
                if (comparisonSpecified)
                    assertionsText = string.Format("{0}, since specified snapshot.", assertionsText);
                else
                    assertionsText = string.Format("{0}.", assertionsText);
            }

            return assertionsText;
        }

		
		/// <summary>
		/// Handle returned by BeginAssertions, so the session can close in a using block. It holds
		/// no state, so disposing any copy ends the current session.
		/// </summary>
		public struct AssertionsSession : IDisposable
		{
			/// <summary>
			/// Disposing a second time after initialization reaches EndAssertions with no open
			/// session and throws InvalidOperationException.
			/// </summary>
			public void Dispose()
			{
				EndAssertions();
			}
		};
	}
}
