using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Security;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// Provides methods for making memory assertions.
    /// </summary>
    [SecuritySafeCritical]
    public sealed class MemAssertion
    {
        #region Static declarations

        #region Internal static methods

        /// <summary>
        /// This runs a dummy assertion once so that the assertion code paths are JIT-compiled
        /// before application code runs. It is guarded by isInitialized, so later calls do nothing.
        /// </summary>
        internal static void Init()
        {
            // We call AssertImpl with a temporary AssertionSnapshot
            // mainly to make sure that assertion related code is
            // JIT-compiled before initial application code.

            if (!isInitialized)
            {
                // isInitialized is still false at this point, so BeginAssertions takes no
                // snapshot. The session's Dispose still calls EndAssertions, which skips the "not
                // started" check for the same reason.
                using (AssertionsSession session = MemAssertion.BeginAssertions())
                {
                    AssertionsDefinition definition = new AssertionsDefinition();
                    // Each overload is called once so that every NoNewInstances path is compiled.
                    definition.NoNewInstances(TypeSet.Empty);
                    definition.NoNewInstances(typeof(object), false);
                    definition.NoNewInstances(new Type[] { typeof(object) }, false);
                    definition.NoNewInstances(typeof(object));
                    definition.NoNewInstances(new Type[] { typeof(object) });

                    // With forInitialization set to true, AssertImpl builds the definition but
                    // never evaluates it, so the empty snapshot's id is never read.
                    AssertImpl(MemSnapshot.Empty, definition, false, AssertionsThread.All, true);
                }
                // This is set only after the warm-up session has ended. Setting it earlier would
                // make the nested BeginAssertions and EndAssertions behave like a real session.
                isInitialized = true;
            }
        }

        #endregion

        #region Private static methods

        /// <summary>
        /// The leak flag is stored per thread in the profiler's thread data. When not profiling it
        /// always reads false and writes are dropped.
        /// </summary>
        private static bool MemoryLeakDetected
        {
            get
            {
                if (MemProfiler.IsProfiling)
                {
                    MemProfiler.ThreadData threadData = MemProfiler.GetThreadData();
                    if (threadData != null)
                        return threadData.memoryLeakDetected;
                }

                return false;
            }
            set
            {
                if (MemProfiler.IsProfiling)
                {
                    // Thread data is created on write, so the flag can be set on a thread that had
                    // none. The getter does not create it, so reading never allocates.
                    MemProfiler.ThreadData threadData = MemProfiler.CreateThreadData();
                    threadData.memoryLeakDetected = value;
                }
            }
        }

        /// <summary>
        /// Inside an assertions session a failure is only flagged, and it is reported once by
        /// EndAssertions. Outside a session it is reported to the profiler and raised to
        /// subscribers immediately.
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
        /// When forApi is true, each type name is followed by a '\0', so the native side receives a
        /// string of names each ending in a null character. Otherwise the text is a readable
        /// "Type:"/"Types:" block with one tab-indented name per line, joined by CRLF.
        /// </summary>
        private static string CreateTypesString(Type[] types, bool forApi)
        {
            StringBuilder sb = new StringBuilder();
            if (!forApi)
            {
                // The label is chosen by count, so an empty array still gets "Type:" followed by
                // nothing.
                if (types.Length > 1)
                    sb.Append("Types:");
                else
                    sb.Append("Type:");
            }
            for (int n = 0; n < types.Length; ++n)
            {
                Type type = types[n];
                if (!forApi)
                {
                    if (n > 0)
                        sb.Append("\r\n");
                    sb.Append('\t');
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
            }
            return sb.ToString();
        }

        /// <summary>
        /// This is the string-name counterpart of the method above, and the names are appended
        /// exactly as given. For example, {"A","B"} with forApi true gives "A\0B\0", and with
        /// forApi false gives "Types:\tA\r\n\tB".
        /// </summary>
        private static string CreateTypesString(string[] types, bool forApi)
        {
            StringBuilder sb = new StringBuilder();
            if (!forApi)
            {
                if (types.Length > 1)
                    sb.Append("Types:");
                else
                    sb.Append("Type:");
            }
            for (int n = 0; n < types.Length; ++n)
            {
                string type = types[n];

                if (!forApi)
                {
                    if (n > 0)
                        sb.Append("\r\n");
                    sb.Append('\t');
                }
                sb.Append(type);
                if (forApi)
                    sb.Append('\0');
            }
            return sb.ToString();
        }

        /// <summary>
        /// This is the single-type form. The API string is one type name followed by '\0', and the
        /// display form is "Type:\t" followed by a readable name.
        /// </summary>
        private static string CreateTypeString(Type type, bool forApi)
        {
            StringBuilder sb = new StringBuilder();
            if (!forApi)
                sb.Append("Type:\t");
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
                sb.Append("Type:\t");
            sb.Append(type);
            if (forApi)
                sb.Append('\0');
            return sb.ToString();
        }

        #endregion

        #endregion

        #region Private definitions

        /// <summary>
        /// The native Add calls return this value when no entry index applies. AssertImpl also uses
        /// it as a marker meaning "no per-type entries to add".
        /// </summary>
        private const uint InvalidAssertionIndex = uint.MaxValue;

        #endregion

        #region Instance fields

        /// <summary>
        /// Tracks whether the <see cref="Init"/> method has been called.
        /// </summary>
        private static bool isInitialized;

        #endregion

        #region Constructors

        /// <summary>
        /// The constructor is private because the class exposes only static members.
        /// </summary>
        MemAssertion()
        {
        }

        #endregion

        #region Private properties

        /// <summary>
        /// Gets or sets the current assertions snapshot.
        /// </summary>
        internal static MemSnapshot CurrAssertionsSnapShot
        {
            get
            {
                if (MemProfiler.IsProfiling)
                {
                    MemProfiler.ThreadData currData = MemProfiler.GetThreadData();
                    var snapshot = currData != null ? currData.currAssertionsSnapshot : null;
                    if (snapshot != null && snapshot.IsValid)
                        return snapshot;
                }

                return null;
            }
            set
            {
                if (MemProfiler.IsProfiling)
                {
                    MemProfiler.ThreadData currData = MemProfiler.GetThreadData();
                    var snapshot = currData != null ? currData.currAssertionsSnapshot : null;
                    // Assigning the same instance again does nothing, so an active snapshot is
                    // never disposed while it is still in use.
                    if (!object.ReferenceEquals(snapshot, value))
                    {
                        // Null or an invalid snapshot clears the slot. Thread data is created only
                        // when there is a valid snapshot to store.
                        if (value == null || !value.IsValid)
                        {
                            if (currData != null)
                                currData.currAssertionsSnapshot = null;
                        }
                        else
                        {
                            if (currData == null)
                                currData = MemProfiler.CreateThreadData();
                            currData.currAssertionsSnapshot = value;
                        }

                        // The session owns the snapshot it replaces and disposes it after the
                        // swap. Callers must not dispose a snapshot that has been assigned here.
                        if (snapshot != null)
                        {
                            snapshot.Dispose();
                        }
                    }
                }
            }
        }

        #endregion

        #region Private methods

        #endregion

        #region Public events

        /// <summary>
        /// This is raised with a null sender, either when EndAssertions finds a leak flagged during
        /// the session or immediately on a failure outside a session.
        /// </summary>
        public static event EventHandler AssertionFailed;

        #endregion

        #region Public static methods

        /// <summary>
        /// Begins a series of assertions.
        /// </summary>
        /// <returns>A struct implementing IDisposable that can be used to automatically end assertions including
        /// with a using statement.</returns>
        /// <exception cref="InvalidOperationException">Thrown if an assertions 
        /// session has already been started.</exception>
        /// <example>Shows how to use an <see cref="AssertionsSession"/> to ensure
        /// assertions are ended.
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   DoStuff();
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        ///   DoStuff();
        /// }
        /// </code>
        /// In either case assertions are ended in case an error is thrown by DoStuff, otherwise assertions
        /// are normally ended within the DoStuff method.
        /// </example>
        public static AssertionsSession BeginAssertions()
        {
            // Sessions do not nest on a thread. A second Begin before End throws.
            if (CurrAssertionsSnapShot != null)
                throw new InvalidOperationException("Cannot begin new assertions when assertions are already being performed.");

            // Before Init has completed, no snapshot is taken, so the warm-up session never
            // touches the profiler heap.
            if (isInitialized)
                CurrAssertionsSnapShot = MemProfiler.FastInternalSnapshot(true);

            return new AssertionsSession();
        }

        /// <summary>
        /// Reports any assertions. 
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if the 
        /// assertion profiler hasn't been started.</exception>
        public static void EndAssertions()
        {
            // The "not started" check applies only after Init. This lets the warm-up session's
            // Dispose end without a snapshot.
            if (isInitialized && CurrAssertionsSnapShot == null)
                throw new InvalidOperationException("Cannot end assertions unless assertions have been started.");

            // The finally block always clears the snapshot and the leak flag, even if reporting or
            // an event handler throws. Without it, the next BeginAssertions would throw because a
            // session would still appear to be open.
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
                CurrAssertionsSnapShot = null;
                MemoryLeakDetected = false;
            }
        }

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe on another thread between the
        /// null check and the call cannot cause a NullReferenceException.
        /// </summary>
        static void NotifyAssertionFailed()
        {
            EventHandler assertionFailed = AssertionFailed;
            if (assertionFailed != null)
                assertionFailed(null, EventArgs.Empty);
        }

        #region Dynamic comparison without AssertionsDefinition - obsolete

        /// <summary>
        /// Asserts that no instances exist of the specified type. Instances of subclasses
        /// are not counted.
        /// </summary>
        /// <param name="type">The type to assert for.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected, 
        /// otherwise false.</returns>
        /// <remarks>
        /// <para>Memory leaks are detected in:</para>
        /// <list type="bullet">
        /// <listheader>
        /// <description>Fully gargage collected snapshots:</description>
        /// </listheader>
        /// <item>
        /// <description>Leaked instances associated with the latest snapshot (created by <see cref="MemProfiler.TakeSnapshot"/>
        /// with collectGarbage specified as true).</description>
        /// </item>
        /// </list>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for type
        /// is null.</exception>
        /// <exception cref="InvalidOperationException">Thrown if there is no active
        /// assertions profiling session.</exception>
        /// <overloads>Asserts that no instances exist of the specified type.</overloads>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definition:
        /// <code>
        /// class Person
        /// {
        ///   public string Name { get; set; }
        /// }
        /// </code>
        /// The actual test method
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///   {
        ///     Person leakedPerson = new Person();
        ///     GC.KeepAlive();
        ///   }
        ///
        ///   bool success = MemAssertion.NoInstances(typeof(Person));
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        ///
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///   {
        ///     Person leakedPerson = new Person();
        ///     GC.KeepAlive();
        ///   }
        ///
        ///   bool success = MemAssertion.NoInstances(typeof(Person));
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete("Use MemProfiler.Assert with an AssertionsDefinition instead.")]
        [SecuritySafeCritical]
        public static bool NoInstances(Type type)
        {
            // When the profiler is not attached, every assertion passes without doing any work.
            if (!MemProfiler.IsProfiling)
                return true;

            // The call stack is captured in the public method. NoInlining keeps this frame, so the
            // reported stack starts at the caller's assertion call.
            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoInstancesCore(type, false, callStackId);
        }

        /// <summary>
        /// Asserts that no instances exist of the specified type.
        /// </summary>                
        /// <param name="type">The type to assert for.</param>
        /// <param name="includeSubClasses">Whether instances subclasses should also
        /// be asserted for.
        /// If true, instances from subclasses will be included, otherwise false.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected, 
        /// otherwise false.</returns>
        /// <remarks>
        /// <para>Memory leaks are detected in:</para>
        /// <list type="bullet">
        /// <listheader>
        /// <description>Fully gargage collected snapshots:</description>
        /// </listheader>
        /// <item>
        /// <description>Leaked instances associated with the latest snapshot (created by <see cref="MemProfiler.TakeSnapshot"/>
        /// with collectGarbage specified as true).</description>
        /// </item>
        /// </list>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for type
        /// is null.</exception>
        /// <exception cref="InvalidOperationException">Thrown if there is no active
        /// assertions profiling session.</exception>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definitions:
        /// <code>
        /// internal class Person
        /// {
        ///   public string Name { get; set; }
        ///
        ///   public Person(string name)
        ///   {
        ///     Name = name;
        ///   }
        /// }
        ///
        /// internal class Customer : Person
        /// {
        ///   public Customer(string name) :
        ///     base(name)
        ///   {
        ///   }
        /// }
        /// </code>
        /// The actual test method:
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///   {
        ///     Customer person = new Customer("Bender");
        ///     GC.KeepAlive(person);
        ///   }
        ///
        ///   bool success = MemAssertion.NoInstances(typeof(Person), true);
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///   {
        ///     Customer person = new Customer("Bender");
        ///     GC.KeepAlive(person);
        ///   }
        ///
        ///   bool success = MemAssertion.NoInstances(typeof(Person), true);
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoInstances(Type type, bool includeSubClasses)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoInstancesCore(type, includeSubClasses, callStackId);
        }

        /// <summary>
        /// Asserts that no instances exist of the specified type.
        /// </summary>
        /// <param name="type">The type to assert for.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected, 
        /// otherwise false.</returns>
        /// <remarks>
        /// <para>Memory leaks are detected in:</para>
        /// <list type="bullet">
        /// <listheader>
        /// <description>Fully gargage collected snapshots:</description>
        /// </listheader>
        /// <item>
        /// <description>Leaked instances associated with the latest snapshot (created by <see cref="MemProfiler.TakeSnapshot"/>
        /// with collectGarbage specified as true).</description>
        /// </item>
        /// </list>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for type
        /// is null.</exception>
        /// <exception cref="InvalidOperationException">Thrown if there is no active
        /// assertions profiling session.</exception>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definition:
        /// <code>
        /// class Person
        /// {
        ///   public string Name { get; set; }
        /// }
        /// </code>
        /// The actual test method
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///   {
        ///     Person leakedPerson = new Person();
        ///     GC.KeepAlive();
        ///   }
        ///
        ///   bool success = MemAssertion.NoInstances(typeof(Person));
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        ///
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///   {
        ///     Person leakedPerson = new Person();
        ///     GC.KeepAlive();
        ///   }
        ///
        ///   bool success = MemAssertion.NoInstances("GaltaVan.NetMemProfiler.UnitTest.Person");
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoInstances(string type)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoInstancesCore(type, callStackId);
        }

        /// <summary>
        /// This is shared by the Type-based NoInstances overloads. It checks the current state
        /// only, with comparison snapshot id 0. A snapshot taken here is disposed at the end, but
        /// the session snapshot is left alone.
        /// </summary>
        static bool NoInstancesCore(Type type, bool includeSubclasses, int callStackId)
        {
            if (MemProfiler.IsProfiling)
            {
                string assertionsText = includeSubclasses ? "NoInstances of Type (including subclasses)" : "NoInstances of Type";
                string typeText = CreateTypeString(type, false);

                MemSnapshot currSnapshot = MemAssertion.CurrAssertionsSnapShot;
                bool createdSnapshot = false;
                try
                {
                    // Outside a session a fresh snapshot is taken for this one check.
                    // createdSnapshot records that this method owns it.
                    if (currSnapshot == null)
                    {
                        currSnapshot = MemProfiler.FastInternalSnapshot(true);
                        createdSnapshot = true;
                    }

                    string typeApiString = CreateTypeString(type, true);

                    if (!UnsafeNativeMethods.AssertNoInstancesOfTypes(currSnapshot.SnapshotId, typeApiString, false,
                          includeSubclasses, 0, callStackId, assertionsText, typeText, false))
                    {
                        SetMemoryLeakDetected();
                        return false;
                    }
                }
                finally
                {
                    // Only a snapshot taken by this method is disposed. The session snapshot
                    // belongs to CurrAssertionsSnapShot.
                    if (createdSnapshot)
                    {
                        currSnapshot.Dispose();
                    }
                }

                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// The type is given as a name: it goes '\0'-terminated to the native side and labelled to
        /// the display, and the final true flags it as a name that still has to be resolved there.
        /// </summary>
        static bool NoInstancesCore(string typesText, int callStackId)
        {
            if (MemProfiler.IsProfiling)
            {
                string assertionsText = "NoInstances of Type";

                MemSnapshot currSnapshot = MemAssertion.CurrAssertionsSnapShot;
                bool createdSnapshot = false;
                try
                {
                    if (currSnapshot == null)
                    {
                        currSnapshot = MemProfiler.FastInternalSnapshot(true);
                        createdSnapshot = true;
                    }

                    if (!UnsafeNativeMethods.AssertNoInstancesOfTypes(currSnapshot.SnapshotId, CreateTypeString(typesText, true), false, false,
                          0, callStackId, assertionsText, CreateTypeString(typesText, false), true))
                    {
                        SetMemoryLeakDetected();
                        return false;
                    }
                }
                finally
                {
                    if (createdSnapshot)
                    {
                        currSnapshot.Dispose();
                    }
                }

                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// Asserts that no instances exist of the specified types.
        /// </summary>        
        /// <param name="types">The types to assert for.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected, 
        /// otherwise false.</returns>
        /// <remarks>
        /// <para>Memory leaks are detected in:</para>
        /// <list type="bullet">
        /// <listheader>
        /// <description>Fully gargage collected snapshots:</description>
        /// </listheader>
        /// <item>
        /// <description>Leaked instances associated with the latest snapshot (created by <see cref="MemProfiler.TakeSnapshot"/>
        /// with collectGarbage specified as true).</description>
        /// </item>
        /// </list>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for type
        /// is null.</exception>
        /// <exception cref="InvalidOperationException">Thrown if there is no active
        /// assertions profiling session.</exception>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definition:
        /// <code>
        /// class Person
        /// {
        ///   public string Name { get; set; }
        /// }
        /// </code>
        /// The actual test method
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///   {
        ///     Person leakedPerson = new Person();
        ///     GC.KeepAlive();
        ///   }
        ///
        ///   bool success = MemAssertion.NoInstances(typeof(Person));
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        ///
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///   {
        ///     Person leakedPerson = new Person();
        ///     GC.KeepAlive();
        ///   }
        ///
        ///   bool success = MemAssertion.NoInstances(new Type[] {typeof(Person)});
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoInstances(Type[] types)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoInstancesCore(types, false, callStackId);
        }

        /// <summary>
        /// Asserts that no instances exist of the specified types.
        /// </summary>        
        /// <param name="types">The types to assert for.</param>
        /// <param name="includeSubclasses">Whether instances subclasses should also
        /// be asserted for.
        /// If true, instances from subclasses will be included, otherwise false.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected, 
        /// otherwise false.</returns>
        /// <remarks>
        /// <para>Memory leaks are detected in:</para>
        /// <list type="bullet">
        /// <listheader>
        /// <description>Fully gargage collected snapshots:</description>
        /// </listheader>
        /// <item>
        /// <description>Leaked instances associated with the latest snapshot (created by <see cref="MemProfiler.TakeSnapshot"/>
        /// with collectGarbage specified as true).</description>
        /// </item>
        /// </list>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for type
        /// is null.</exception>
        /// <exception cref="InvalidOperationException">Thrown if there is no active
        /// assertions profiling session.</exception>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definitions:
        /// <code>
        /// internal class Person
        /// {
        ///   public string Name { get; set; }
        ///
        ///   public Person(string name)
        ///   {
        ///     Name = name;
        ///   }
        /// }
        ///
        /// internal class Customer : Person
        /// {
        ///   public Customer(string name) :
        ///     base(name)
        ///   {
        ///   }
        /// }
        /// </code>
        /// The actual test method:
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///   {
        ///     Customer person = new Customer("Bender");
        ///     GC.KeepAlive(person);
        ///   }
        ///
        ///   bool success = MemAssertion.NoInstances(typeof(Person), true);
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///   {
        ///     Customer person = new Customer("Bender");
        ///     GC.KeepAlive(person);
        ///   }
        ///
        ///   bool success = MemAssertion.NoInstances(new Type[] {typeof(Person)}, true);
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoInstances(Type[] types, bool includeSubclasses)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoInstancesCore(types, includeSubclasses, callStackId);
        }

        /// <summary>
        /// Asserts that no instances exist of the specified types.
        /// </summary>        
        /// <param name="types">The types to assert for.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected, 
        /// otherwise false.</returns>
        /// <remarks>
        /// <para>Memory leaks are detected in:</para>
        /// <list type="bullet">
        /// <listheader>
        /// <description>Fully gargage collected snapshots:</description>
        /// </listheader>
        /// <item>
        /// <description>Leaked instances associated with the latest snapshot (created by <see cref="MemProfiler.TakeSnapshot"/>
        /// with collectGarbage specified as true).</description>
        /// </item>
        /// </list>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for type
        /// is null.</exception>
        /// <exception cref="InvalidOperationException">Thrown if there is no active
        /// assertions profiling session.</exception>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definition:
        /// <code>
        /// class Person
        /// {
        ///   public string Name { get; set; }
        /// }
        /// </code>
        /// The actual test method
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///   {
        ///     Person leakedPerson = new Person();
        ///     GC.KeepAlive();
        ///   }
        ///
        ///   bool success = MemAssertion.NoInstances(typeof(Person));
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        ///
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///   {
        ///     Person leakedPerson = new Person();
        ///     GC.KeepAlive();
        ///   }
        ///
        ///   bool success = MemAssertion.NoInstances(new string[] { "GaltaVan.NetMemProfiler.UnitTest.Person" });
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoInstances(string[] types)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoInstancesCore(types, callStackId);
        }

        /// <summary>
        /// This is the multi-type form of the method above. The types are joined into a string of
        /// names each ending in '\0' for the native call, and into a readable list for the report.
        /// </summary>
        static bool NoInstancesCore(Type[] types, bool includeSubclasses, int callStackId)
        {
            if (MemProfiler.IsProfiling)
            {
                string assertionsText = includeSubclasses ? "NoInstances of Type(s) (including subclasses)" : "NoInstances of Type(s)";
                string typeText = CreateTypesString(types, false);

                MemSnapshot currSnapshot = MemAssertion.CurrAssertionsSnapShot;
                bool createdSnapshot = false;
                try
                {
                    if (currSnapshot == null)
                    {
                        currSnapshot = MemProfiler.FastInternalSnapshot(true);
                        createdSnapshot = true;
                    }

                    if (!UnsafeNativeMethods.AssertNoInstancesOfTypes(currSnapshot.SnapshotId, CreateTypesString(types, true), false,
                          includeSubclasses, 0, callStackId, assertionsText, typeText, false))
                    {
                        SetMemoryLeakDetected();
                        return false;
                    }
                }
                finally
                {
                    if (createdSnapshot)
                    {
                        currSnapshot.Dispose();
                    }
                }

                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// Type names are passed as strings, with the final flag set to true so the native side
        /// resolves them by name.
        /// </summary>
        static bool NoInstancesCore(string[] types, int callStackId)
        {
            if (MemProfiler.IsProfiling)
            {
                string assertionsText = "NoInstances of Type(s)";
                string typeText = CreateTypesString(types, false);

                MemSnapshot currSnapshot = MemAssertion.CurrAssertionsSnapShot;
                bool createdSnapshot = false;
                try
                {
                    if (currSnapshot == null)
                    {
                        currSnapshot = MemProfiler.FastInternalSnapshot(true);
                        createdSnapshot = true;
                    }

                    if (!UnsafeNativeMethods.AssertNoInstancesOfTypes(currSnapshot.SnapshotId, CreateTypesString(types, true), false, false,
                        0, callStackId, assertionsText, typeText, true))
                    {
                        SetMemoryLeakDetected();
                        return false;
                    }
                }
                finally
                {
                    if (createdSnapshot)
                    {
                        currSnapshot.Dispose();
                    }
                }

                return true;
            }
            else
                return true;
        }

        #endregion

        #region Dynamic comparison without type argument - obsolete

        /// <summary>
        /// Asserts that no new instances exist since the latest snapshot.
        /// </summary>
        /// <returns>True if no assertion is violated and no leaks have been detected, 
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances exist since the latest snapshot.</overloads>
        /// <remarks>
        /// <para>
        /// Current instances are compared with those from the latest snapshot.
        /// The latest snapshot is set by <see cref="MemProfiler.TakeSnapshot"/> during profiling.
        /// The first snapshot taken by <see cref="MemProfiler.TakeSnapshot"/> also becomes the
        /// comparison snapshot until updated by a new snapshot.
        /// </para>
        /// <para>Detailed information about detected new instances is
        /// displayed in the memory profiler's <see cref="MemProfiler.AssertionsView">assertions view</see>.</para>        
        /// </remarks>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definition:
        /// <code>
        /// class Person
        /// {
        ///   public string Name { get; set; }
        /// }
        /// </code>
        /// The actual test method:
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   Person[] people = new Person[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///     people[i] = new Person();
        ///
        ///   bool success = MemAssertion.NoNewInstances();
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        ///   Person[] people = new Person[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///     people[i] = new Person();
        ///
        ///   bool success = MemAssertion.NoNewInstances();
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances()
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            // These overloads compare with MemProfiler.LastSnapShot, and comparisonSpecified is
            // false, so the report text omits "since specified snapshot".
            return NoNewInstancesHelper(MemProfiler.LastSnapShot, false, AssertionsThread.Caller, callStackId);
        }

        /// <summary>
        /// When specifiying assertionsThread as All, asserts that no new instances exist
        /// in any thread since the latest snapshot.
        /// When specifying assertionsThread as Current, asserts that no new instances exist
        /// in the current thread since the latest snapshot.
        /// </summary>
        /// <param name="assertionsThread">Specifies whether the assertion should be valid
        /// for instances allocated in the current thread or in all threads.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>
        /// When specifiying assertionsThread as All, asserts that no new instances exist
        /// in any thread since the latest snapshot.
        /// </overloads>
        /// <remarks>
        /// <para>
        /// Current instances are compared with those from the latest snapshot.
        /// The latest snapshot is set by <see cref="MemProfiler.TakeSnapshot"/> during profiling.
        /// The first snapshot taken by <see cref="MemProfiler.TakeSnapshot"/> also becomes the
        /// comparison snapshot until updated by a new snapshot.
        /// </para>
        /// <para>Detailed information about detected new instances is
        /// displayed in the memory profiler's <see cref="MemProfiler.AssertionsView">assertions view</see>.</para>        
        /// </remarks>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definition:
        /// <code>
        /// class Person
        /// {
        ///   public string Name { get; set; }
        /// }
        /// </code>
        /// The actual test method:
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   Person[] people = new Person[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///     people[i] = new Person();
        ///
        ///   bool success = MemAssertion.NoNewInstances(AssertionsThread.Current);
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        ///   Person[] people = new Person[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///     people[i] = new Person();
        ///
        ///   bool success = MemAssertion.NoNewInstances(AssertionsThread.Current);
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesHelper(MemProfiler.LastSnapShot, false, assertionsThread, callStackId);
        }

        #endregion

        #region Dynamic comparison with type

        /// <summary>
        /// Asserts that no new instances of the specified type exist since the latest
        /// snapshot.
        /// </summary>
        /// <param name="type">The type to assert for.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified type exist since the latest
        /// snapshot.</overloads>
        /// <remarks>
        /// <para>
        /// Current instances are compared with those from the latest snapshot.
        /// The latest snapshot is set by <see cref="MemProfiler.TakeSnapshot"/> during profiling.
        /// The first snapshot taken by <see cref="MemProfiler.TakeSnapshot"/> also becomes the
        /// comparison snapshot until updated by a new snapshot.
        /// </para>
        /// <para>Detailed information about detected new instances is
        /// displayed in the memory profiler's <see cref="MemProfiler.AssertionsView">assertions view</see>.</para>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for type
        /// is null.</exception>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definition:
        /// <code>
        /// class Person
        /// {
        ///   public string Name { get; set; }
        /// }
        /// </code>
        /// The actual test method:
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   Person[] people = new Person[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///     people[i] = new Person();
        ///
        ///   bool success = MemAssertion.NoNewInstances(typeof(Person));
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        ///   Person[] people = new Person[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///     people[i] = new Person();
        ///
        ///   bool success = MemAssertion.NoNewInstances(typeof(Person));
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// };
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(Type type)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesHelper(MemProfiler.LastSnapShot, false, type, AssertionsThread.Caller,
                false, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances of the specified type exist since the latest
        /// snapshot, optionally counting instances of subclasses.
        /// </summary>
        /// <param name="type">The type to assert for.</param>
        /// <param name="includeSubclasses">Whether instances subclasses should also
        /// be asserted for.
        /// If true, instances from subclasses will be included, otherwise false.
        /// </param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified type exist since the latest
        /// snapshot, optionally counting instances of subclasses.</overloads>
        /// <remarks>
        /// <para>
        /// Current instances are compared with those from the latest snapshot.
        /// The latest snapshot is set by <see cref="MemProfiler.TakeSnapshot"/> during profiling.
        /// The first snapshot taken by <see cref="MemProfiler.TakeSnapshot"/> also becomes the
        /// comparison snapshot until updated by a new snapshot.
        /// </para>
        /// <para>Detailed information about detected new instances is
        /// displayed in the memory profiler's <see cref="MemProfiler.AssertionsView">assertions view</see>.</para>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for type
        /// is null.</exception>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definition:
        /// <code>
        /// class Person
        /// {
        ///   public string Name { get; set; }
        /// }
        /// </code>
        /// The actual test method:
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   Person[] people = new Person[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///     people[i] = new Person();
        ///
        ///   bool success = MemAssertion.NoNewInstances(typeof(Person), false);
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        /// Person[] people = new Person[2000];
        /// MemProfiler.TakeSnapshot();
        /// for (int i = 0; i &lt; 2000; ++i)
        ///   people[i] = new Person();
        ///
        /// bool success = MemAssertion.NoNewInstances(typeof(Person), false);
        /// Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(Type type, bool includeSubclasses)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesHelper(MemProfiler.LastSnapShot, false, type, AssertionsThread.Caller, includeSubclasses, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances of the specified type exist since the latest
        /// snapshot in the specified thread, optionally counting instances of subclasses.
        /// </summary>
        /// <param name="type">The type to assert for.</param>
        /// <param name="includeSubclasses">Whether instances subclasses should also
        /// be asserted for.
        /// If true, instances from subclasses will be included, otherwise false.
        /// </param>
        /// <param name="assertionsThread">Specifies whether the assertion should be valid
        /// for instances allocated in the current thread or in all threads.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified type exist since the latest
        /// snapshot in the specified thread, optionally counting instances of subclasses.</overloads>
        /// <remarks>
        /// <para>
        /// Current instances are compared with those from the latest snapshot.
        /// The latest snapshot is set by <see cref="MemProfiler.TakeSnapshot"/> during profiling.
        /// The first snapshot taken by <see cref="MemProfiler.TakeSnapshot"/> also becomes the
        /// comparison snapshot until updated by a new snapshot.
        /// </para>
        /// <para>Detailed information about detected new instances is
        /// displayed in the memory profiler's <see cref="MemProfiler.AssertionsView">assertions view</see>.</para>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for type
        /// is null.</exception>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definition:
        /// <code>
        /// class Person
        /// {
        ///   public string Name { get; set; }
        /// }
        /// </code>
        /// The actual test method:
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   Person[] people = new Person[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///     people[i] = new Person();
        ///
        ///   bool success = MemAssertion.NoNewInstances(typeof(Person), false, AssertionsThread.Current);
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        /// Person[] people = new Person[2000];
        /// MemProfiler.TakeSnapshot();
        /// for (int i = 0; i &lt; 2000; ++i)
        ///   people[i] = new Person();
        ///
        /// bool success = MemAssertion.NoNewInstances(typeof(Person), false, AssertionsThread.Current);
        /// Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(Type type, bool includeSubclasses, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesHelper(MemProfiler.LastSnapShot, false, type,
                assertionsThread, includeSubclasses, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances of the specified type exist since the latest
        /// snapshot in the specified thread.
        /// </summary>
        /// <param name="type">The type to assert for.</param>
        /// <param name="assertionsThread">Specifies whether the assertion should be valid
        /// for instances allocated in the current thread or in all threads.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified type exist since the latest
        /// snapshot in the specified thread.</overloads>
        /// <remarks>
        /// <para>
        /// Current instances are compared with those from the latest snapshot.
        /// The latest snapshot is set by <see cref="MemProfiler.TakeSnapshot"/> during profiling.
        /// The first snapshot taken by <see cref="MemProfiler.TakeSnapshot"/> also becomes the
        /// comparison snapshot until updated by a new snapshot.
        /// </para>
        /// <para>Detailed information about detected new instances is
        /// displayed in the memory profiler's <see cref="MemProfiler.AssertionsView">assertions view</see>.</para>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for type
        /// is null.</exception>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definition:
        /// <code>
        /// class Person
        /// {
        ///   public string Name { get; set; }
        /// }
        /// </code>
        /// The actual test method:
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   Person[] people = new Person[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///     people[i] = new Person();
        ///
        ///   bool success = MemAssertion.NoNewInstances(typeof(Person), AssertionsThread.Current);
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        /// Person[] people = new Person[2000];
        /// MemProfiler.TakeSnapshot();
        /// for (int i = 0; i &lt; 2000; ++i)
        ///   people[i] = new Person();
        ///
        /// bool success = MemAssertion.NoNewInstances(typeof(Person), AssertionsThread.Current);
        /// Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(Type type, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesHelper(MemProfiler.LastSnapShot, false, type,
                assertionsThread, false, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances of the type with the specified name exist since the latest
        /// snapshot.
        /// </summary>
        /// <param name="type">The name of the type to assert for.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <remarks>
        /// <para>
        /// Current instances are compared with those from the latest snapshot.
        /// The latest snapshot is set by <see cref="MemProfiler.TakeSnapshot"/> during profiling.
        /// </para>
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(string type)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesHelper(MemProfiler.LastSnapShot, false, type, AssertionsThread.Caller, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances of the type with the specified name exist since the latest
        /// snapshot in the specified thread.
        /// </summary>
        /// <param name="type">The name of the type to assert for.</param>
        /// <param name="assertionsThread">Specifies whether the assertion should be valid
        /// for instances allocated in the current thread or in all threads.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <remarks>
        /// <para>
        /// Current instances are compared with those from the latest snapshot.
        /// The latest snapshot is set by <see cref="MemProfiler.TakeSnapshot"/> during profiling.
        /// </para>
        /// </remarks>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(string type, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesHelper(MemProfiler.LastSnapShot, false, type, assertionsThread, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances of the specified type exist since the latest
        /// snapshot.
        /// </summary>
        /// <param name="type">The type to assert for.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified types exist since the latest
        /// snapshot.</overloads>
        /// <remarks>
        /// <para>
        /// Current instances are compared with those from the latest snapshot.
        /// The latest snapshot is set by <see cref="MemProfiler.TakeSnapshot"/> during profiling.
        /// The first snapshot taken by <see cref="MemProfiler.TakeSnapshot"/> also becomes the
        /// comparison snapshot until updated by a new snapshot.
        /// </para>
        /// <para>Detailed information about detected new instances is
        /// displayed in the memory profiler's <see cref="MemProfiler.AssertionsView">assertions view</see>.</para>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for type
        /// is null.</exception>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definition:
        /// <code>
        /// class Person
        /// {
        ///   public string Name { get; set; }
        /// }
        /// </code>
        /// The actual test method:
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   Person[] people = new Person[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///     people[i] = new Person();
        ///
        ///   bool success = MemAssertion.NoNewInstances(new Type[] { typeof(Person) });
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        /// Person[] people = new Person[2000];
        /// MemProfiler.TakeSnapshot();
        /// for (int i = 0; i &lt; 2000; ++i)
        ///   people[i] = new Person();
        ///
        /// bool success = MemAssertion.NoNewInstances(new Type[] { typeof(Person) });
        /// Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(Type[] types)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesHelper(MemProfiler.LastSnapShot, false, types, AssertionsThread.Caller,
                false, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances of the specified type exist since the latest
        /// snapshot, optionally counting instances of subclasses.
        /// </summary>
        /// <param name="type">The type to assert for.</param>
        /// <param name="includeSubclasses">Whether instances subclasses should also
        /// be asserted for.
        /// If true, instances from subclasses will be included, otherwise false.
        /// </param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified type exist since the latest
        /// snapshot, optionally counting instances of subclasses.</overloads>
        /// <remarks>
        /// <para>
        /// Current instances are compared with those from the latest snapshot.
        /// The latest snapshot is set by <see cref="MemProfiler.TakeSnapshot"/> during profiling.
        /// The first snapshot taken by <see cref="MemProfiler.TakeSnapshot"/> also becomes the
        /// comparison snapshot until updated by a new snapshot.
        /// </para>
        /// <para>Detailed information about detected new instances is
        /// displayed in the memory profiler's <see cref="MemProfiler.AssertionsView">assertions view</see>.</para>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for type
        /// is null.</exception>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definition:
        /// <code>
        /// class Person
        /// {
        ///   public string Name { get; set; }
        /// }
        /// </code>
        /// The actual test method:
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   Person[] people = new Person[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///     people[i] = new Person();
        ///
        ///   bool success = MemAssertion.NoNewInstances(new Type[] { typeof(Person) }, false);
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        /// Person[] people = new Person[2000];
        /// MemProfiler.TakeSnapshot();
        /// for (int i = 0; i &lt; 2000; ++i)
        ///   people[i] = new Person();
        ///
        /// bool success = MemAssertion.NoNewInstances(new Type[] { typeof(Person) }, false);
        /// Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(Type[] types, bool includeSubclasses)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesHelper(MemProfiler.LastSnapShot, false, types, AssertionsThread.Caller,
                includeSubclasses, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances of the specified type exist since the latest
        /// snapshot in the specified thread, optionally counting instances of subclasses.
        /// </summary>
        /// <param name="type">The type to assert for.</param>
        /// <param name="includeSubclasses">Whether instances subclasses should also
        /// be asserted for.
        /// If true, instances from subclasses will be included, otherwise false.
        /// </param>
        /// <param name="assertionsThread">Specifies whether the assertion should be valid
        /// for instances allocated in the current thread or in all threads.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified type exist since the latest
        /// snapshot in the specified thread, optionally counting instances of subclasses.</overloads>
        /// <remarks>
        /// <para>
        /// Current instances are compared with those from the latest snapshot.
        /// The latest snapshot is set by <see cref="MemProfiler.TakeSnapshot"/> during profiling.
        /// The first snapshot taken by <see cref="MemProfiler.TakeSnapshot"/> also becomes the
        /// comparison snapshot until updated by a new snapshot.
        /// </para>
        /// <para>Detailed information about detected new instances is
        /// displayed in the memory profiler's <see cref="MemProfiler.AssertionsView">assertions view</see>.</para>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for type
        /// is null.</exception>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definition:
        /// <code>
        /// class Person
        /// {
        ///   public string Name { get; set; }
        /// }
        /// </code>
        /// The actual test method:
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   Person[] people = new Person[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///     people[i] = new Person();
        ///
        ///   bool success = MemAssertion.NoNewInstances(new Type[] { typeof(Person) }, false, AssertionsThread.Current);
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        /// Person[] people = new Person[2000];
        /// MemProfiler.TakeSnapshot();
        /// for (int i = 0; i &lt; 2000; ++i)
        ///   people[i] = new Person();
        ///
        /// bool success = MemAssertion.NoNewInstances(new Type[] { typeof(Person) }, false, AssertionsThread.Current);
        /// Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(Type[] types, bool includeSubclasses, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesHelper(MemProfiler.LastSnapShot, false, types,
                assertionsThread, includeSubclasses, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances of the specified type exist since the latest
        /// snapshot in the specified thread.
        /// </summary>
        /// <param name="type">The type to assert for.</param>
        /// <param name="assertionsThread">Specifies whether the assertion should be valid
        /// for instances allocated in the current thread or in all threads.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified type exist since the latest
        /// snapshot in the specified thread.</overloads>
        /// <remarks>
        /// <para>
        /// Current instances are compared with those from the latest snapshot.
        /// The latest snapshot is set by <see cref="MemProfiler.TakeSnapshot"/> during profiling.
        /// The first snapshot taken by <see cref="MemProfiler.TakeSnapshot"/> also becomes the
        /// comparison snapshot until updated by a new snapshot.
        /// </para>
        /// <para>Detailed information about detected new instances is
        /// displayed in the memory profiler's <see cref="MemProfiler.AssertionsView">assertions view</see>.</para>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for type
        /// is null.</exception>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definition:
        /// <code>
        /// class Person
        /// {
        ///   public string Name { get; set; }
        /// }
        /// </code>
        /// The actual test method:
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   Person[] people = new Person[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///     people[i] = new Person();
        ///
        ///   bool success = MemAssertion.NoNewInstances(new Type[] { typeof(Person) }, AssertionsThread.Current);
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        /// Person[] people = new Person[2000];
        /// MemProfiler.TakeSnapshot();
        /// for (int i = 0; i &lt; 2000; ++i)
        ///   people[i] = new Person();
        ///
        /// bool success = MemAssertion.NoNewInstances(new Type[] { typeof(Person) }, AssertionsThread.Current);
        /// Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(Type[] types, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesHelper(MemProfiler.LastSnapShot, false, types,
                assertionsThread, false, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances of the specified type exist since the latest
        /// snapshot.
        /// </summary>
        /// <param name="type">The type to assert for.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified type exist since the latest
        /// snapshot.</overloads>
        /// <remarks>
        /// <para>
        /// Current instances are compared with those from the latest snapshot.
        /// The latest snapshot is set by <see cref="MemProfiler.TakeSnapshot"/> during profiling.
        /// The first snapshot taken by <see cref="MemProfiler.TakeSnapshot"/> also becomes the
        /// comparison snapshot until updated by a new snapshot.
        /// </para>
        /// <para>Detailed information about detected new instances is
        /// displayed in the memory profiler's <see cref="MemProfiler.AssertionsView">assertions view</see>.</para>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for type
        /// is null.</exception>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definition:
        /// <code>
        /// class Person
        /// {
        ///   public string Name { get; set; }
        /// }
        /// </code>
        /// The actual test method:
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   Person[] people = new Person[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///     people[i] = new Person();
        ///
        ///   bool success = MemAssertion.NoNewInstances(new string[] { "GaltaVan.NetMemProfiler.UnitTest.Person" });
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        /// Person[] people = new Person[2000];
        /// MemProfiler.TakeSnapshot();
        /// for (int i = 0; i &lt; 2000; ++i)
        ///   people[i] = new Person();
        ///
        /// bool success = MemAssertion.NoNewInstances(new string[] { "GaltaVan.NetMemProfiler.UnitTest.Person" });
        /// Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(string[] types)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesHelper(MemProfiler.LastSnapShot, false, types, AssertionsThread.Caller, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances of the specified type exist since the latest
        /// snapshot in the specified thread.
        /// </summary>
        /// <param name="type">The type to assert for.</param>
        /// <param name="assertionsThread">Specifies whether the assertion should be valid
        /// for instances allocated in the current thread or in all threads.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified type exist since the latest
        /// snapshot in the specified thread.</overloads>
        /// <remarks>
        /// <para>
        /// Current instances are compared with those from the latest snapshot.
        /// The latest snapshot is set by <see cref="MemProfiler.TakeSnapshot"/> during profiling.
        /// The first snapshot taken by <see cref="MemProfiler.TakeSnapshot"/> also becomes the
        /// comparison snapshot until updated by a new snapshot.
        /// </para>
        /// <para>Detailed information about detected new instances is
        /// displayed in the memory profiler's <see cref="MemProfiler.AssertionsView">assertions view</see>.</para>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for type
        /// is null.</exception>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definition:
        /// <code>
        /// class Person
        /// {
        ///   public string Name { get; set; }
        /// }
        /// </code>
        /// The actual test method:
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   Person[] people = new Person[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///     people[i] = new Person();
        ///
        ///   bool success = MemAssertion.NoNewInstances(new string[] { "GaltaVan.NetMemProfiler.UnitTest.Person" }, AssertionsThread.Current);
        ///   Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        /// Person[] people = new Person[2000];
        /// MemProfiler.TakeSnapshot();
        /// for (int i = 0; i &lt; 2000; ++i)
        ///   people[i] = new Person();
        ///
        /// bool success = MemAssertion.NoNewInstances(new string[] { "GaltaVan.NetMemProfiler.UnitTest.Person" }, AssertionsThread.Current);
        /// Assert.IsFalse(success, "Failed to detect error.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(string[] types, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesHelper(MemProfiler.LastSnapShot, false, types, assertionsThread, callStackId);
        }

        #endregion

        #region Comparison with specified snapshot, no type

        /// <summary>
        /// Asserts that no new instances exist since the specified snapshot.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare with.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances exist since the specified snapshot..</overloads>
        /// <remarks>
        /// <para>Instances are compared with the specified comparison snapshot, which means that
        /// instances that existed during the comparison snapshot, will be ignored in this assertion.</para>
        /// <para>Detailed information about detected new instances is
        /// displayed in the memory profiler's <see cref="MemProfiler.AssertionsView">assertions view</see>.</para>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for comparisonSnapshot
        /// is null.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(MemSnapshot comparisonSnapshot)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesHelper(comparisonSnapshot, true, AssertionsThread.Caller, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances exist since the specified snapshot.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare with.</param>
        /// <param name="assertionsThread">Specifies whether the assertion should be valid
        /// for instances allocated in the current thread or in all threads.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances exist since the specified snapshot.</overloads>
        /// <remarks>
        /// <para>Instances are compared with the specified comparison snapshot, which means that
        /// instances that existed during the comparison snapshot, will be ignored in this assertion.</para>
        /// <para>Detailed information about detected new instances is
        /// displayed in the memory profiler's <see cref="MemProfiler.AssertionsView">assertions view</see>.</para>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for comparisonSnapshot
        /// is null.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(MemSnapshot comparisonSnapshot, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesHelper(comparisonSnapshot, true, assertionsThread, callStackId);
        }

        #endregion

        #region Comparison with specified snapshot - with type

        /// <summary>
        /// Asserts that no new instances of the specified type exist since the specified snapshot.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare with.</param>
        /// <param name="type">The type to assert for.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified type exist since the specified snapshot.</overloads>
        /// <remarks>
        /// <para>Instances are compared with the specified comparison snapshot, which means that
        /// instances that existed during the comparison snapshot, will be ignored in this assertion.</para>
        /// <para>Detailed information about detected new instances is
        /// displayed in the memory profiler's <see cref="MemProfiler.AssertionsView">assertions view</see>.</para>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for comparisonSnapshot
        /// is null.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(MemSnapshot comparisonSnapshot, Type type)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesHelper(comparisonSnapshot, true, type, AssertionsThread.Caller, false, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances of the specified type exist since the specified snapshot
        /// with optional inclusion of subclasses.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare with.</param>
        /// <param name="type">The type to assert for.</param>
        /// <param name="includeSubclasses">Whether instances subclasses should also
        /// be asserted for.
        /// If true, instances from subclasses will be included, otherwise false.
        /// </param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified type exist since the specified snapshot
        /// with optional inclusion of subclasses.</overloads>
        /// <remarks>
        /// <para>Instances are compared with the specified comparison snapshot, which means that
        /// instances that existed during the comparison snapshot, will be ignored in this assertion.</para>
        /// <para>Detailed information about detected new instances is
        /// displayed in the memory profiler's <see cref="MemProfiler.AssertionsView">assertions view</see>.</para>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for comparisonSnapshot
        /// or type is null.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(MemSnapshot comparisonSnapshot, Type type, bool includeSubclasses)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesHelper(comparisonSnapshot, true, type, AssertionsThread.Caller, includeSubclasses, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances of the specified type exist since the specified snapshot
        /// with optional inclusion of subclasses, possibly limited to the specified thread.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare with.</param>
        /// <param name="type">The type to assert for.</param>
        /// <param name="includeSubClasses">Whether instances subclasses should also
        /// be asserted for.
        /// If true, instances from subclasses will be included, otherwise false.
        /// </param>
        /// <param name="assertionsThread">Specifies whether the assertion should be valid
        /// for instances allocated in the current thread or in all threads.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified type exist since the specified snapshot
        /// with optional inclusion of subclasses, possibly limited to the specified thread.additional assertions are made on
        /// either all threads or instances allocated by the current thread.</overloads>
        /// <remarks>
        /// <para>Instances are compared with the specified comparison snapshot, which means that
        /// instances that existed during the comparison snapshot, will be ignored in this assertion.</para>
        /// <para>Detailed information about detected new instances is
        /// displayed in the memory profiler's <see cref="MemProfiler.AssertionsView">assertions view</see>.</para>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for comparisonSnapshot
        /// or type is null.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(MemSnapshot comparisonSnapshot, Type type, bool includeSubClasses, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesHelper(comparisonSnapshot, true, type, assertionsThread, includeSubClasses, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances of the specified type exist since the specified snapshot,
        /// limited to the specified thread.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare with.</param>
        /// <param name="type">The type to assert for.</param>
        /// <param name="assertionsThread">Specifies whether the assertion should be valid
        /// for instances allocated in the current thread or in all threads.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified type exist since the specified snapshot,
        /// limited to the specified thread.additional assertions are made on
        /// either all threads or instances allocated by the current thread.</overloads>
        /// <remarks>
        /// <para>Instances are compared with the specified comparison snapshot, which means that
        /// instances that existed during the comparison snapshot, will be ignored in this assertion.</para>
        /// <para>Detailed information about detected new instances is
        /// displayed in the memory profiler's <see cref="MemProfiler.AssertionsView">assertions view</see>.</para>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for comparisonSnapshot
        /// or type is null.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(MemSnapshot comparisonSnapshot, Type type, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesHelper(comparisonSnapshot, true, type, assertionsThread, false, callStackId);
        }
        #endregion

        #region Comparison with specified snapshot - with type as string

        /// <summary>
        /// Asserts that no new instances of the specified type exist since the specified snapshot.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare with.</param>
        /// <param name="type">The type to assert for.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified type exist since the specified snapshot.</overloads>
        /// <remarks>
        /// <para>Instances are compared with the specified comparison snapshot, which means that
        /// instances that existed during the comparison snapshot, will be ignored in this assertion.</para>
        /// <para>Detailed information about detected new instances is
        /// displayed in the memory profiler's <see cref="MemProfiler.AssertionsView">assertions view</see>.</para>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for comparisonSnapshot
        /// is null.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(MemSnapshot comparisonSnapshot, string type)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesHelper(comparisonSnapshot, true, type, AssertionsThread.Caller, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances of the specified type exist since the specified snapshot,
        /// limited to the specified thread.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare with.</param>
        /// <param name="type">The type to assert for.</param>
        /// <param name="assertionsThread">Specifies whether the assertion should be valid
        /// for instances allocated in the current thread or in all threads.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified type exist since the specified snapshot,
        /// limited to the specified thread.additional assertions are made on
        /// either all threads or instances allocated by the current thread.</overloads>
        /// <remarks>
        /// <para>Instances are compared with the specified comparison snapshot, which means that
        /// instances that existed during the comparison snapshot, will be ignored in this assertion.</para>
        /// <para>Detailed information about detected new instances is
        /// displayed in the memory profiler's <see cref="MemProfiler.AssertionsView">assertions view</see>.</para>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for comparisonSnapshot
        /// is null.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(MemSnapshot comparisonSnapshot, string type, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesHelper(comparisonSnapshot, true, type, assertionsThread, callStackId);
        }
        #endregion

        #region Comparison with specified snapshot - with types

        /// <summary>
        /// Asserts that no new instances of the specified types exist since the specified snapshot.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare with.</param>
        /// <param name="types">The types to assert for.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified types exist since the specified snapshot.</overloads>
        /// <remarks>
        /// <para>Instances are compared with the specified comparison snapshot, which means that
        /// instances that existed during the comparison snapshot, will be ignored in this assertion.</para>
        /// <para>Detailed information about detected new instances is
        /// displayed in the memory profiler's <see cref="MemProfiler.AssertionsView">assertions view</see>.</para>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for comparisonSnapshot
        /// or types is null.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(MemSnapshot comparisonSnapshot, Type[] types)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesHelper(comparisonSnapshot, true, types, AssertionsThread.Caller, false, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances of the specified types exist since the specified snapshot,
        /// optionally including instances of subclasses to the specified types.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare with.</param>
        /// <param name="types">The types to assert for.</param>
        /// <param name="includeSubclasses">Whether instances subclasses should also
        /// be asserted for.
        /// If true, instances from subclasses will be included, otherwise false.
        /// </param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified types exist since the specified snapshot,
        /// optionally including instances of subclasses to the specified types.</overloads>
        /// <remarks>
        /// <para>Instances are compared with the specified comparison snapshot, which means that
        /// instances that existed during the comparison snapshot, will be ignored in this assertion.</para>
        /// <para>Detailed information about detected new instances is
        /// displayed in the memory profiler's <see cref="MemProfiler.AssertionsView">assertions view</see>.</para>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for comparisonSnapshot
        /// or types is null.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(MemSnapshot comparisonSnapshot, Type[] types, bool includeSubclasses)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesHelper(comparisonSnapshot, true, types, AssertionsThread.Caller, includeSubclasses, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances of the specified types exist since the specified snapshot,
        /// possibly limited to the specified thread.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare with.</param>
        /// <param name="types">The types to assert for.</param>
        /// <param name="includeSubClasses">Whether instances subclasses should also
        /// be asserted for, if true, otherwise false.</param>
        /// <param name="assertionsThread">Specifies whether the assertion should be valid
        /// for instances allocated in the current thread or in all threads.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified types exist since the specified snapshot,
        /// possibly limited to the specified thread.additional assertions are made on
        /// either all threads or instances allocated by the current thread.</overloads>
        /// <remarks>
        /// <para>Instances are compared with the specified comparison snapshot, which means that
        /// instances that existed during the comparison snapshot, will be ignored in this assertion.</para>
        /// <para>Detailed information about detected new instances is
        /// displayed in the memory profiler's <see cref="MemProfiler.AssertionsView">assertions view</see>.</para>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for comparisonSnapshot
        /// or type is null.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(MemSnapshot comparisonSnapshot, Type[] types, bool includeSubClasses, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesHelper(comparisonSnapshot, true, types, assertionsThread, includeSubClasses, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances of the specified types exist since the specified snapshot,
        /// limited to the specified thread, optionally including instances from subclasses.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare with.</param>
        /// <param name="types">The type to assert for.</param>
        /// <param name="assertionsThread">Specifies whether the assertion should be valid
        /// for instances allocated in the current thread or in all threads.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified types exist since the specified snapshot,
        /// limited to the specified thread, optionally including instances from subclasses.additional assertions are made on
        /// either all threads or instances allocated by the current thread.</overloads>
        /// <remarks>
        /// <para>Instances are compared with the specified comparison snapshot, which means that
        /// instances that existed during the comparison snapshot, will be ignored in this assertion.</para>
        /// <para>Detailed information about detected new instances is
        /// displayed in the memory profiler's <see cref="MemProfiler.AssertionsView">assertions view</see>.</para>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for comparisonSnapshot
        /// or types is null.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(MemSnapshot comparisonSnapshot, Type[] types, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesHelper(comparisonSnapshot, true, types, assertionsThread, false, callStackId);
        }
        #endregion

        #region Comparison with specified snapshot - with types as string

        /// <summary>
        /// Asserts that no new instances of the specified types exist since the specified snapshot.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare with.</param>
        /// <param name="types">The type to assert for.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified types exist since the specified snapshot.</overloads>
        /// <remarks>
        /// <para>Instances are compared with the specified comparison snapshot, which means that
        /// instances that existed during the comparison snapshot, will be ignored in this assertion.</para>
        /// <para>Detailed information about detected new instances is
        /// displayed in the memory profiler's <see cref="MemProfiler.AssertionsView">assertions view</see>.</para>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for comparisonSnapshot
        /// or types is null.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstances(MemSnapshot comparisonSnapshot, string[] types)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesHelper(comparisonSnapshot, true, types, AssertionsThread.Caller, callStackId);
        }
        #endregion

        /// <summary>
        /// Checking for no new instances of any type is done as "no new instances except none",
        /// which is an Except check with an empty type list.
        /// </summary>
        static bool NoNewInstancesHelper(MemSnapshot sinceSnapshot, bool comparisonSpecified,
            AssertionsThread assertionsThread, int callStackId)
        {
            String assertionsText;
            switch (assertionsThread)
            {
                case AssertionsThread.Caller:
                    assertionsText = comparisonSpecified ? "NoNewInstances since specified snapshot in current thread." : "NoNewInstances in current thread.";
                    break;
                case AssertionsThread.All:
                    assertionsText = comparisonSpecified ? "NoNewInstances since specified snapshot." : "NoNewInstances.";
                    break;
                default:
                    // Only Caller and All are valid. Any other enum value is rejected before
                    // native work begins.
                    throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");

            }
            // An empty Type array becomes an empty API string, so nothing is excepted and every
            // new instance counts.
            return NoNewInstancesExceptCore(sinceSnapshot, EmptyTypes, assertionsThread == AssertionsThread.Caller,
                false, callStackId, assertionsText, "");
        }

        /// <summary>
        /// This is a shared empty array, so each untyped check avoids allocating one.
        /// </summary>
        static readonly Type[] EmptyTypes = new Type[0];

        #region Helper methods

        /// <summary>
        /// This picks the report title from the thread scope, the comparison mode and the subclass
        /// flag, then delegates. AssertionsThread.Caller maps to thisThreadOnly being true.
        /// </summary>
        static bool NoNewInstancesHelper(MemSnapshot comparisonSnapshot, bool snapshotSpecified, Type type,
            AssertionsThread assertionsThread, bool includeSubclasses, int callStackId)
        {
            string assertionsText;
            switch (assertionsThread)
            {
                case AssertionsThread.Caller:
                    assertionsText = snapshotSpecified ?
                        (includeSubclasses ? "NoNewInstances of Type (including subclasses), since specified snapshot in current thread." : "NoNewInstances of Type, since specified snapshot in current thread.") :
                        (includeSubclasses ? "NoNewInstances of Type (including subclasses), in current thread." : "NoNewInstances of Type, in current thread.");

                    break;
                case AssertionsThread.All:
                    assertionsText = snapshotSpecified ?
                        (includeSubclasses ? "NoNewInstances of Type (including subclasses), since specified snapshot." : "NoNewInstances of Type, since specified snapshot.") :
                        (includeSubclasses ? "NoNewInstances of Type (including subclasses)." : "NoNewInstances of Type.");
                    break;
                default:
                    throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");

            }
            string typeText = 
                CreateTypeString(type, false);

            return NoNewInstancesCore(comparisonSnapshot, type, assertionsThread == AssertionsThread.Caller,
                includeSubclasses, callStackId, assertionsText, typeText);
        }

        static bool NoNewInstancesHelper(MemSnapshot comparisonSnapshot, bool snapshotSpecified, string type,
            AssertionsThread assertionsThread, int callStackId)
        {
            string assertionsText;
            switch (assertionsThread)
            {
                case AssertionsThread.Caller:
                    assertionsText = snapshotSpecified ?
                        "NoNewInstances of Type, since specified snapshot in current thread." :
                        "NoNewInstances of Type, in current thread.";

                    break;
                case AssertionsThread.All:
                    assertionsText = snapshotSpecified ?
                        "NoNewInstances of Type, since specified snapshot." :
                        "NoNewInstances of Type.";
                    break;
                default:
                    throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");

            }
            return
                NoNewInstancesCore(comparisonSnapshot, type, assertionsThread == AssertionsThread.Caller,
                    callStackId, assertionsText);
        }

        static bool NoNewInstancesHelper(MemSnapshot comparisonSnapshot, bool snapshotSpecified, Type[] types,
            AssertionsThread assertionsThread, bool includeSubclasses, int callStackId)
        {
            // A one-element array is sent through the single-type path, so the report reads "Type"
            // rather than "Types".
            if (types != null && types.Length == 1)
                return
                    NoNewInstancesHelper(comparisonSnapshot, snapshotSpecified, types[0], assertionsThread, includeSubclasses,
                        callStackId);

            string assertionsText;
            switch (assertionsThread)
            {
                case AssertionsThread.Caller:
                    assertionsText = snapshotSpecified ?
                        (includeSubclasses ? "NoNewInstances of Types (including subclasses), since specified snapshot in current thread." : "NoNewInstances of Types, since specified snapshot in current thread.") :
                        (includeSubclasses ? "NoNewInstances of Types (including subclasses), in current thread." : "NoNewInstances of Types, in current thread.");

                    break;
                case AssertionsThread.All:
                    assertionsText = snapshotSpecified ?
                        (includeSubclasses ? "NoNewInstances of Types (including subclasses), since specified snapshot." : "NoNewInstances of Types, since specified snapshot.") :
                        (includeSubclasses ? "NoNewInstances of Types (including subclasses)." : "NoNewInstances of Types.");
                    break;
                default:
                    throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");

            }
            string typesText =
                CreateTypesString(types, false);
            return NoNewInstancesCore(comparisonSnapshot, types, assertionsThread == AssertionsThread.Caller,
                includeSubclasses, callStackId, assertionsText, typesText);
        }

        static bool NoNewInstancesHelper(MemSnapshot comparisonSnapshot, bool snapshotSpecified, string[] types,
            AssertionsThread assertionsThread, int callStackId)
        {
            // As with Type arrays, a single name takes the single-type path, which gives singular
            // wording.
            if (types != null && types.Length == 1)
                return NoNewInstancesHelper(comparisonSnapshot, snapshotSpecified, types[0], assertionsThread, callStackId);

            string assertionsText;
            switch (assertionsThread)
            {
                case AssertionsThread.Caller:
                    assertionsText = snapshotSpecified ?
                        "NoNewInstances of Types, since specified snapshot in current thread." :
                        "NoNewInstances of Types, in current thread.";

                    break;
                case AssertionsThread.All:
                    assertionsText = snapshotSpecified ?
                        "NoNewInstances of Types, since specified snapshot." :
                        "NoNewInstances of Types.";
                    break;
                default:
                    throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");

            }
            string typesText =
                CreateTypesString(types, false);
            return
                NoNewInstancesCore(comparisonSnapshot, types, assertionsThread == AssertionsThread.Caller,
                    callStackId, assertionsText, typesText);
        }

        /// <summary>
        /// The comparison snapshot's id is read without a null check here, so the caller must pass
        /// a non-null snapshot, including MemProfiler.LastSnapShot.
        /// </summary>
        static bool NoNewInstancesCore(MemSnapshot comparisonSnapshot, Type type, bool thisThreadOnly,
            bool includeSubclasses, int callStackId, string assertionsText, string typeText)
        {
            if (MemProfiler.IsProfiling)
            {
                MemSnapshot currSnapshot = MemAssertion.CurrAssertionsSnapShot;
                bool createdSnapshot = false;
                try
                {
                    if (currSnapshot == null)
                    {
                        currSnapshot = MemProfiler.FastInternalSnapshot(true);
                        createdSnapshot = true;
                    }

                    string typeApiString =
                      MemAssertion.CreateTypeString(type, true);
                    if (!UnsafeNativeMethods.AssertNoInstancesOfTypes(currSnapshot.SnapshotId,
                        typeApiString, thisThreadOnly, includeSubclasses, comparisonSnapshot.SnapshotId, callStackId,
                        assertionsText, typeText, false))
                    {
                        SetMemoryLeakDetected();
                        return false;
                    }
                }
                finally
                {
                    if (createdSnapshot)
                        currSnapshot.Dispose();
                }
                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// The name is sent with the final flag true, and the display text is built here because
        /// the name-based helper passes none.
        /// </summary>
        static bool NoNewInstancesCore(MemSnapshot comparisonSnapshot, string type, bool thisThreadOnly, int callStackId,
            string assertionsText)
        {
            if (MemProfiler.IsProfiling)
            {
                MemSnapshot currSnapshot = MemAssertion.CurrAssertionsSnapShot;
                bool createdSnapshot = false;
                try
                {
                    if (currSnapshot == null)
                    {
                        currSnapshot = MemProfiler.FastInternalSnapshot(true);
                        createdSnapshot = true;
                    }

                    string typeApiString =
                      MemAssertion.CreateTypeString(type, true);
                    if (!UnsafeNativeMethods.AssertNoInstancesOfTypes(currSnapshot.SnapshotId,
                        typeApiString, thisThreadOnly, false, comparisonSnapshot.SnapshotId, callStackId,
                        assertionsText, MemAssertion.CreateTypeString(type, false), true))
                    {
                        SetMemoryLeakDetected();
                        return false;
                    }
                }
                finally
                {
                    if (createdSnapshot)
                        currSnapshot.Dispose();
                }
                return true;
            }
            else
                return true;
        }

        static bool NoNewInstancesCore(MemSnapshot comparisonSnapshot, Type[] types, bool thisThreadOnly,
            bool includeSubclasses, int callStackId, string assertionsText, string typesText)
        {
            if (MemProfiler.IsProfiling)
            {
                MemSnapshot currSnapshot = MemAssertion.CurrAssertionsSnapShot;
                bool createdSnapshot = false;
                try
                {
                    if (currSnapshot == null)
                    {
                        currSnapshot = MemProfiler.FastInternalSnapshot(true);
                        createdSnapshot = true;
                    }
                    if (!UnsafeNativeMethods.AssertNoInstancesOfTypes(currSnapshot.SnapshotId,
                        MemAssertion.CreateTypesString(types, true),
                        thisThreadOnly, includeSubclasses, comparisonSnapshot.SnapshotId, callStackId,
                        assertionsText, typesText, false))
                    {
                        SetMemoryLeakDetected();
                        return false;
                    }
                }
                finally
                {
                    if (createdSnapshot)
                        currSnapshot.Dispose();
                }

                return true;
            }
            else
                return true;
        }

        static bool NoNewInstancesCore(MemSnapshot comparisonSnapshot, string[] types, bool thisThreadOnly,
            int callStackId, string assertionsText, string typesText)
        {
            if (MemProfiler.IsProfiling)
            {
                MemSnapshot currSnapshot = MemAssertion.CurrAssertionsSnapShot;
                bool createdSnapshot = false;
                try
                {
                    if (currSnapshot == null)
                    {
                        currSnapshot = MemProfiler.FastInternalSnapshot(true);
                        createdSnapshot = true;
                    }

                    if (!UnsafeNativeMethods.AssertNoInstancesOfTypes(currSnapshot.SnapshotId,
                        MemAssertion.CreateTypesString(types, true), thisThreadOnly, false, comparisonSnapshot.SnapshotId, callStackId,
                        assertionsText, typesText, true))
                    {
                        SetMemoryLeakDetected();
                        return false;
                    }
                }
                finally
                {
                    if (createdSnapshot)
                        currSnapshot.Dispose();
                }

                return true;
            }
            else
                return true;
        }

        #endregion

        #region Dynamic comparison with single type to exclude
        /// <summary>
        /// Asserts that no new instances exist since the latest snapshot, except of the specified type.
        /// </summary>
        /// <param name="type">The only type to allow.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified types exist
        /// except of the specified exception.</overloads>
        /// <remarks>This method combines the<see cref="NoNewInstances()"/> method followed
        /// by asserting that only, if any, new instances exist of the specified types.</remarks>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definitions:
        /// <code>
        /// class Person
        /// {
        ///   public string Name { get; set; }
        /// }
        ///
        /// class House
        /// {
        ///   public int Number { get; set; }
        /// }
        /// </code>
        /// The actual test method.
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   Person[] people = new Person[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   House[] houses = new House[2000];
        ///   Random rand = new Random();
        ///
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///   {
        ///     houses[i] = new House();
        ///
        ///     if (rand.Next(0, 10) &gt; 5)
        ///       people[i] = new Person();
        ///   }
        ///
        ///   bool success = MemAssertion.NoNewInstancesExcept(typeof(House));
        ///   Assert.IsTrue(success, "Unexpected assertion error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        /// Person[] people = new Person[2000];
        /// MemProfiler.TakeSnapshot();
        /// House[] houses = new House[2000];
        /// Random rand = new Random();
        ///
        /// for (int i = 0; i &lt; 2000; ++i)
        /// {
        ///   houses[i] = new House();
        ///
        ///   if (rand.Next(0, 10) &gt; 5)
        ///     people[i] = new Person();
        /// }
        ///
        /// bool success = MemAssertion.NoNewInstancesExcept(typeof(House));
        /// Assert.IsTrue(success, "Unexpected assertion error.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(Type type)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesExceptHelper(MemProfiler.LastSnapShot, false, type, AssertionsThread.Caller, false, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances exist since the latest snapshot, except of the specified type.
        /// </summary>
        /// <param name="type">The only type to allow.</param>
        /// <param name="includeSubclasses">Whether instances subclasses should also
        /// be asserted for but not allowed.
        /// If true, instances from subclasses will be included, otherwise false.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified types exist
        /// except of the specified exception.</overloads>
        /// <remarks>This method combines the<see cref="NoNewInstances()"/> method followed
        /// by asserting that only, if any, new instances exist of the specified types.</remarks>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definition:
        /// <code>
        /// internal class Person
        /// {
        ///   public string Name { get; set; }
        ///   public int Id { get; set; }
        /// }
        ///
        /// internal class Employee : Person
        /// {
        ///   public int Salary { get; set; }
        ///
        ///   public Employee()
        ///   {
        ///   }
        /// }
        ///
        /// internal class House
        /// {
        ///     public int Number { get; set; }
        /// }
        /// </code>
        /// The actual test method.
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   Employee[] people = new Employee[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   House[] houses = new House[2000];
        ///   Random rand = new Random();
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///   {
        ///     houses[i] = new House();
        ///
        ///     if (rand.Next(0, 10) &gt; 5)
        ///       people[i] = new Employee();
        ///   }
        ///
        ///   bool success = MemAssertion.NoNewInstancesExcept(typeof(Person), true);
        ///   Assert.IsTrue(success, "Unexpected assertion error occurred.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        ///
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        /// Employee[] people = new Employee[2000];
        /// MemProfiler.TakeSnapshot();
        /// House[] houses = new House[2000];
        /// Random rand = new Random();
        /// for (int i = 0; i &lt; 2000; ++i)
        /// {
        ///   houses[i] = new House();
        ///
        ///   if (rand.Next(0, 10) &gt; 5)
        ///     people[i] = new Employee();
        /// }
        ///
        /// bool success = MemAssertion.NoNewInstancesExcept(typeof(Person), true);
        /// Assert.IsTrue(success, "Unexpected assertion error occurred.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(Type type, bool includeSubclasses)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesExceptHelper(MemProfiler.LastSnapShot, false, type, AssertionsThread.Caller, includeSubclasses, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances exist since the latest snapshot, except of the specified type.
        /// </summary>
        /// <param name="type">The only type to allow.</param>
        /// <param name="includeSubclasses">Whether instances subclass should also
        /// be asserted for but not allowed.
        /// If true, instances from subclasses will not be allowed.</param>
        /// <param name="assertionsThread">Specifies whether the assertion should be valid
        /// for instances allocated in the current thread or in all threads.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified types exist
        /// except of the specified exception.</overloads>
        /// <remarks>This method combines the<see cref="NoNewInstances()"/> method followed
        /// by asserting that only, if any, new instances exist of the specified types.</remarks>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definition:
        /// <code>
        /// internal class Person
        /// {
        ///   public string Name { get; set; }
        ///   public int Id { get; set; }
        /// }
        ///
        /// internal class Employee : Person
        /// {
        ///   public int Salary { get; set; }
        ///
        ///   public Employee()
        ///   {
        ///   }
        /// }
        ///
        /// internal class House
        /// {
        ///     public int Number { get; set; }
        /// }
        /// </code>
        /// The actual test method.
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   Employee[] people = new Employee[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   House[] houses = new House[2000];
        ///   Random rand = new Random();
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///   {
        ///     houses[i] = new House();
        ///
        ///     if (rand.Next(0, 10) &gt; 5)
        ///       people[i] = new Employee();
        ///   }
        ///
        ///   bool success = MemAssertion.NoNewInstancesExcept(typeof(Person), false, AssertionsThread.Current);
        ///   Assert.IsFalse(success, "Assertion error didn't occur.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        ///
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        /// Employee[] people = new Employee[2000];
        /// MemProfiler.TakeSnapshot();
        /// House[] houses = new House[2000];
        /// Random rand = new Random();
        /// for (int i = 0; i &lt; 2000; ++i)
        /// {
        ///   houses[i] = new House();
        ///
        ///   if (rand.Next(0, 10) &gt; 5)
        ///     people[i] = new Employee();
        /// }
        ///
        /// bool success = MemAssertion.NoNewInstancesExcept(typeof(Person), false, AssertionsThread.Current);
        /// Assert.IsFalse(success, "Assertion error didn't occur.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(Type type, bool includeSubclasses, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesExceptHelper(MemProfiler.LastSnapShot, false, type, assertionsThread, includeSubclasses, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances exist since the latest snapshot, except of the specified type.
        /// </summary>
        /// <param name="type">The only type to allow.</param>
        /// <param name="assertionsThread">Specifies whether the assertion should be valid
        /// for instances allocated in the current thread or in all threads.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified types exist
        /// except of the specified exception.</overloads>
        /// <remarks>This method combines the<see cref="NoNewInstances()"/> method followed
        /// by asserting that only, if any, new instances exist of the specified types.</remarks>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definitions:
        /// <code>
        /// class Person
        /// {
        ///   public string Name { get; set; }
        /// }
        ///
        /// class House
        /// {
        ///   public int Number { get; set; }
        /// }
        /// </code>
        /// The actual test method.
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   Person[] people = new Person[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   House[] houses = new House[2000];
        ///   Random rand = new Random();
        ///
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///   {
        ///     houses[i] = new House();
        ///
        ///     if (rand.Next(0, 10) &gt; 5)
        ///       people[i] = new Person();
        ///   }
        ///
        ///   bool success = MemAssertion.NoNewInstancesExcept(typeof(House), AssertionsThread.Current);
        ///   Assert.IsTrue(success, "Unexpected assertion error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        ///
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        /// Person[] people = new Person[2000];
        /// MemProfiler.TakeSnapshot();
        /// House[] houses = new House[2000];
        /// Random rand = new Random();
        ///
        /// for (int i = 0; i &lt; 2000; ++i)
        /// {
        ///   houses[i] = new House();
        ///
        ///   if (rand.Next(0, 10) &gt; 5)
        ///     people[i] = new Person();
        /// }
        ///
        /// bool success = MemAssertion.NoNewInstancesExcept(typeof(House), AssertionsThread.Current);
        /// Assert.IsTrue(success, "Unexpected assertion error.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(Type type, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesExceptHelper(MemProfiler.LastSnapShot, false, type, assertionsThread, false, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances exist since the latest snapshot, except of the specified type.
        /// </summary>
        /// <param name="type">The only type to allow.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified types exist
        /// except of the specified exception.</overloads>
        /// <remarks>This method combines the<see cref="NoNewInstances()"/> method followed
        /// by asserting that only, if any, new instances exist of the specified types.</remarks>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definition:
        /// <code>
        /// class Person
        /// {
        ///   public string Name { get; set; }
        /// }
        ///
        /// class House
        /// {
        ///   public int Number { get; set; }
        /// }
        /// </code>
        /// The actual test method.
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   Person[] people = new Person[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   House[] houses = new House[2000];
        ///   Random rand = new Random();
        ///
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///   {
        ///     houses[i] = new House();
        ///
        ///     if (rand.Next(0, 10) &gt; 5)
        ///       people[i] = new Person();
        ///   }
        ///
        ///   bool success = MemAssertion.NoNewInstancesExcept(typeof(House));
        ///   Assert.IsTrue(success, "Unexpected assertion error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        /// Person[] people = new Person[2000];
        /// MemProfiler.TakeSnapshot();
        /// House[] houses = new House[2000];
        /// Random rand = new Random();
        ///
        /// for (int i = 0; i &lt; 2000; ++i)
        /// {
        ///   houses[i] = new House();
        ///
        ///   if (rand.Next(0, 10) &gt; 5)
        ///     people[i] = new Person();
        /// }
        ///
        /// bool success = MemAssertion.NoNewInstancesExcept(typeof(House));
        /// Assert.IsTrue(success, "Unexpected assertion error.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(string type)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesExceptHelper(MemProfiler.LastSnapShot, false, type, AssertionsThread.Caller, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances exist since the latest snapshot, except of the specified type.
        /// </summary>
        /// <param name="type">The only type to allow.</param>
        /// <param name="assertionsThread">Specifies whether the assertion should be valid
        /// for instances allocated in the current thread or in all threads.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified types exist
        /// except of the specified exception.</overloads>
        /// <remarks>This method combines the<see cref="NoNewInstances()"/> method followed
        /// by asserting that only, if any, new instances exist of the specified types.</remarks>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definitions:
        /// <code>
        /// class Person
        /// {
        ///   public string Name { get; set; }
        /// }
        ///
        /// class House
        /// {
        ///   public int Number { get; set; }
        /// }
        /// </code>
        /// The actual test method.
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   Person[] people = new Person[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   House[] houses = new House[2000];
        ///   Random rand = new Random();
        ///
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///   {
        ///     houses[i] = new House();
        ///
        ///     if (rand.Next(0, 10) &gt; 5)
        ///       people[i] = new Person();
        ///   }
        ///
        ///   bool success = MemAssertion.NoNewInstancesExcept(typeof(House), AssertionsThread.Current);
        ///   Assert.IsTrue(success, "Unexpected assertion error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        ///
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        /// Person[] people = new Person[2000];
        /// MemProfiler.TakeSnapshot();
        /// House[] houses = new House[2000];
        /// Random rand = new Random();
        ///
        /// for (int i = 0; i &lt; 2000; ++i)
        /// {
        ///   houses[i] = new House();
        ///
        ///   if (rand.Next(0, 10) &gt; 5)
        ///     people[i] = new Person();
        /// }
        ///
        /// bool success = MemAssertion.NoNewInstancesExcept(typeof(House), AssertionsThread.Current);
        /// Assert.IsTrue(success, "Unexpected assertion error.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(string type, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesExceptHelper(MemProfiler.LastSnapShot, false, type, assertionsThread, callStackId);
        }
        #endregion

        #region Dynamic comparison with multiple types to exclude

        /// <summary>
        /// Asserts that no new instances exist since the latest snapshot, except of the specified types.
        /// </summary>
        /// <param name="types">The only types to allow.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified types exist
        /// except of the specified exception.</overloads>
        /// <remarks>This method combines the<see cref="NoNewInstances()"/> method followed
        /// by asserting that only, if any, new instances exist of the specified types.</remarks>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definitions:
        /// <code>
        /// class Person
        /// {
        ///   public string Name { get; set; }
        /// }
        ///
        /// class House
        /// {
        ///   public int Number { get; set; }
        /// }
        /// </code>
        /// The actual test method.
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   Person[] people = new Person[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   House[] houses = new House[2000];
        ///   Random rand = new Random();
        ///
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///   {
        ///     houses[i] = new House();
        ///
        ///     if (rand.Next(0, 10) &gt; 5)
        ///       people[i] = new Person();
        ///   }
        ///
        ///   bool success = MemAssertion.NoNewInstancesExcept(new Type[] { typeof(House) });
        ///   Assert.IsTrue(success, "Unexpected assertion error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        /// Person[] people = new Person[2000];
        /// MemProfiler.TakeSnapshot();
        /// House[] houses = new House[2000];
        /// Random rand = new Random();
        ///
        /// for (int i = 0; i &lt; 2000; ++i)
        /// {
        ///   houses[i] = new House();
        ///
        ///   if (rand.Next(0, 10) &gt; 5)
        ///     people[i] = new Person();
        /// }
        ///
        /// bool success = MemAssertion.NoNewInstancesExcept(new Type[] { typeof(House) });
        /// Assert.IsTrue(success, "Unexpected assertion error.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(Type[] types)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesExceptHelper(MemProfiler.LastSnapShot, false, types, AssertionsThread.Caller, false, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances exist since the latest snapshot, except of the specified types.
        /// </summary>
        /// <param name="types">The only types to allow.</param>
        /// <param name="includeSubclasses">Whether instances subclasses should also
        /// be asserted for but not allowed.
        /// If true, instances from subclasses will be included, otherwise false.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified types exist
        /// except of the specified exception.</overloads>
        /// <remarks>This method combines the<see cref="NoNewInstances()"/> method followed
        /// by asserting that only, if any, new instances exist of the specified types.</remarks>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definition:
        /// <code>
        /// internal class Person
        /// {
        ///   public string Name { get; set; }
        ///   public int Id { get; set; }
        /// }
        ///
        /// internal class Employee : Person
        /// {
        ///   public int Salary { get; set; }
        ///
        ///   public Employee()
        ///   {
        ///   }
        /// }
        ///
        /// internal class House
        /// {
        ///   public int Number { get; set; }
        /// }
        /// </code>
        /// The actual test method.
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   Employee[] people = new Employee[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   House[] houses = new House[2000];
        ///   Random rand = new Random();
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///   {
        ///     houses[i] = new House();
        ///
        ///     if (rand.Next(0, 10) &gt; 5)
        ///       people[i] = new Employee();
        ///   }
        ///
        ///   bool success = MemAssertion.NoNewInstancesExcept(new Type[] { typeof(Person) }, true);
        ///   Assert.IsTrue(success, "Unexpected assertion error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        ///
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        /// Employee[] people = new Employee[2000];
        /// MemProfiler.TakeSnapshot();
        /// House[] houses = new House[2000];
        /// Random rand = new Random();
        /// for (int i = 0; i &lt; 2000; ++i)
        /// {
        ///   houses[i] = new House();
        ///
        ///   if (rand.Next(0, 10) &gt; 5)
        ///     people[i] = new Employee();
        /// }
        ///
        /// bool success = MemAssertion.NoNewInstancesExcept(new Type[] { typeof(Person) }, true);
        /// Assert.IsTrue(success, "Unexpected assertion error.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(Type[] types, bool includeSubclasses)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesExceptHelper(MemProfiler.LastSnapShot, false, types, AssertionsThread.Caller, includeSubclasses, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances exist since the latest snapshot, except of the specified types.
        /// </summary>
        /// <param name="types">The only types to allow.</param>
        /// <param name="includeSubclasses">Whether instances subclasses should also
        /// be asserted for but not allowed.
        /// If true, instances from subclasses will be included, otherwise false.</param>
        /// <param name="assertionsThread">Specifies whether the assertion should be valid
        /// for instances allocated in the current thread or in all threads.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified types exist
        /// except of the specified exception.</overloads>
        /// <remarks>This method combines the<see cref="NoNewInstances()"/> method followed
        /// by asserting that only, if any, new instances exist of the specified types.</remarks>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definition:
        /// <code>
        /// internal class Person
        /// {
        ///   public string Name { get; set; }
        ///   public int Id { get; set; }
        /// }
        ///
        /// internal class Employee : Person
        /// {
        ///   public int Salary { get; set; }
        ///
        ///   public Employee()
        ///   {
        ///   }
        /// }
        ///
        /// internal class House
        /// {
        ///   public int Number { get; set; }
        /// }
        /// </code>
        /// The actual test method.
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   Employee[] people = new Employee[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   House[] houses = new House[2000];
        ///   Random rand = new Random();
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///   {
        ///     houses[i] = new House();
        ///
        ///     if (rand.Next(0, 10) &gt; 5)
        ///       people[i] = new Employee();
        ///   }
        ///
        ///   bool success = MemAssertion.NoNewInstancesExcept(new Type[] { typeof(Person) }, false, AssertionsThread.Current);
        ///   Assert.IsFalse(success, "Assertion error didn't occur.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        ///
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        /// Employee[] people = new Employee[2000];
        /// MemProfiler.TakeSnapshot();
        /// House[] houses = new House[2000];
        /// Random rand = new Random();
        /// for (int i = 0; i &lt; 2000; ++i)
        /// {
        ///   houses[i] = new House();
        ///
        ///   if (rand.Next(0, 10) &gt; 5)
        ///     people[i] = new Employee();
        /// }
        ///
        /// bool success = MemAssertion.NoNewInstancesExcept(new Type[] { typeof(Person) }, false, AssertionsThread.Current);
        /// Assert.IsFalse(success, "Assertion error didn't occur.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(Type[] types, bool includeSubclasses, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesExceptHelper(MemProfiler.LastSnapShot, false, types, assertionsThread, includeSubclasses, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances exist since the latest snapshot, except of the specified types.
        /// </summary>
        /// <param name="types">The only type to allow.</param>
        /// <param name="assertionsThread">Specifies whether the assertion should be valid
        /// for instances allocated in the current thread or in all threads.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified types exist
        /// except of the specified exception.</overloads>
        /// <remarks>This method combines the<see cref="NoNewInstances()"/> method followed
        /// by asserting that only, if any, new instances exist of the specified types.</remarks>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definitions:
        /// <code>
        /// class Person
        /// {
        ///   public string Name { get; set; }
        /// }
        ///
        /// class House
        /// {
        ///   public int Number { get; set; }
        /// }
        /// </code>
        /// The actual test method.
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   Person[] people = new Person[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   House[] houses = new House[2000];
        ///   Random rand = new Random();
        ///
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///   {
        ///     houses[i] = new House();
        ///
        ///     if (rand.Next(0, 10) &gt; 5)
        ///       people[i] = new Person();
        ///   }
        ///
        ///   bool success = MemAssertion.NoNewInstancesExcept(new Type[] { typeof(House) }, AssertionsThread.Current);
        ///   Assert.IsTrue(success, "Unexpected assertion error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        /// Person[] people = new Person[2000];
        /// MemProfiler.TakeSnapshot();
        /// House[] houses = new House[2000];
        /// Random rand = new Random();
        ///
        /// for (int i = 0; i &lt; 2000; ++i)
        /// {
        ///   houses[i] = new House();
        ///
        ///   if (rand.Next(0, 10) &gt; 5)
        ///     people[i] = new Person();
        /// }
        ///
        /// bool success = MemAssertion.NoNewInstancesExcept(new Type[] { typeof(House) }, AssertionsThread.Current);
        /// Assert.IsTrue(success, "Unexpected assertion error.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(Type[] types, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesExceptHelper(MemProfiler.LastSnapShot, false, types, assertionsThread, false, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances exist since the latest snapshot, except of the specified types.
        /// </summary>
        /// <param name="types">The only types to allow.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified types exist
        /// except of the specified exception.</overloads>
        /// <remarks>This method combines the<see cref="NoNewInstances()"/> method followed
        /// by asserting that only, if any, new instances exist of the specified types.</remarks>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definition:
        /// <code>
        /// class Person
        /// {
        ///   public string Name { get; set; }
        /// }
        ///
        /// class House
        /// {
        ///   public int Number { get; set; }
        /// }
        /// </code>
        /// The actual test method.
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   Person[] people = new Person[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   House[] houses = new House[2000];
        ///   Random rand = new Random();
        ///
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///   {
        ///     houses[i] = new House();
        ///
        ///     if (rand.Next(0, 10) &gt; 5)
        ///       people[i] = new Person();
        ///   }
        ///
        ///   bool success = MemAssertion.NoNewInstancesExcept(new string[] { "GaltaVan.NetMemProfiler.UnitTest.House" });
        ///   Assert.IsTrue(success, "Unexpected assertion error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        /// Person[] people = new Person[2000];
        /// MemProfiler.TakeSnapshot();
        /// House[] houses = new House[2000];
        /// Random rand = new Random();
        ///
        /// for (int i = 0; i &lt; 2000; ++i)
        /// {
        ///   houses[i] = new House();
        ///
        ///   if (rand.Next(0, 10) &gt; 5)
        ///     people[i] = new Person();
        /// }
        ///
        /// bool success = MemAssertion.NoNewInstancesExcept(new string[] { "GaltaVan.NetMemProfiler.UnitTest.House" });
        /// Assert.IsTrue(success, "Unexpected assertion error.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(string[] types)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesExceptHelper(MemProfiler.LastSnapShot, false, types, AssertionsThread.Caller, callStackId);
        }

        /// <summary>
        /// Asserts that no new instances exist since the latest snapshot, except of the specified types.
        /// </summary>
        /// <param name="types">The only types to allow.</param>
        /// <param name="assertionsThread">Specifies whether the assertion should be valid
        /// for instances allocated in the current thread or in all threads.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that no new instances of the specified types exist
        /// except of the specified exception.</overloads>
        /// <remarks>This method combines the<see cref="NoNewInstances()"/> method followed
        /// by asserting that only, if any, new instances exist of the specified types.</remarks>
        /// <example>Shows how to use this method from a test method.
        /// This example assumes the following class definitions:
        /// <code>
        /// class Person
        /// {
        ///   public string Name { get; set; }
        /// }
        ///
        /// class House
        /// {
        ///   public int Number { get; set; }
        /// }
        /// </code>
        /// The actual test method.
        /// <code>
        /// MemAssertion.BeginAssertions();
        /// try
        /// {
        ///   Person[] people = new Person[2000];
        ///   MemProfiler.TakeSnapshot();
        ///   House[] houses = new House[2000];
        ///   Random rand = new Random();
        ///
        ///   for (int i = 0; i &lt; 2000; ++i)
        ///   {
        ///     houses[i] = new House();
        ///
        ///     if (rand.Next(0, 10) &gt; 5)
        ///       people[i] = new Person();
        ///   }
        ///
        ///   bool success = MemAssertion.NoNewInstancesExcept(new string[] { "GaltaVan.NetMemProfiler.UnitTest.House" }, AssertionsThread.Current);
        ///   Assert.IsTrue(success, "Unexpected assertion error.");
        /// }
        /// finally
        /// {
        ///   MemAssertion.EndAssertions();
        /// }
        /// </code>
        ///
        /// When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        /// Person[] people = new Person[2000];
        /// MemProfiler.TakeSnapshot();
        /// House[] houses = new House[2000];
        /// Random rand = new Random();
        ///
        /// for (int i = 0; i &lt; 2000; ++i)
        /// {
        ///   houses[i] = new House();
        ///
        ///   if (rand.Next(0, 10) &gt; 5)
        ///     people[i] = new Person();
        /// }
        ///
        /// bool success = MemAssertion.NoNewInstancesExcept(new string[] { "GaltaVan.NetMemProfiler.UnitTest.House" }, AssertionsThread.Current);
        /// Assert.IsTrue(success, "Unexpected assertion error.");
        /// }
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(string[] types, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesExceptHelper(MemProfiler.LastSnapShot, false, types, assertionsThread, callStackId);
        }
        #endregion

        #region Comparison with specified snapshot, single type to exclude

        /// <summary>
        /// Asserts that since the specified snapshot no new instances occurred, except of the specified type.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare with.</param>
        /// <param name="type">The only type to allow.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that since the specified snapshot no new instances occurred, except of the specified type.</overloads>
        /// <remarks>This method combines <see cref="NoNewInstances(MemSnapshot)"/> followed
        /// by asserting that only, if any, new instances exist of the specified types.
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for comparisonSnapshot
        /// is null.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(MemSnapshot comparisonSnapshot, Type type)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesExceptHelper(comparisonSnapshot, true, type, AssertionsThread.Caller, false, callStackId);
        }

        /// <summary>
        /// Asserts that since the specified snapshot no new instances occurred, except of the specified type.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare with.</param>
        /// <param name="type">The only type to allow.</param>
        /// <param name="includeSubclasses">Whether instances subclasses should also
        /// be asserted for but not allowed, if true.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that since the specified snapshot no new instances occurred, except of the specified type.</overloads>
        /// <remarks>This method combines <see cref="NoNewInstances(MemSnapshot)"/> followed
        /// by asserting that only, if any, new instances exist of the specified types.
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for comparisonSnapshot
        /// is null.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(MemSnapshot comparisonSnapshot, Type type, bool includeSubclasses)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesExceptHelper(comparisonSnapshot, true, type, AssertionsThread.Caller, includeSubclasses, callStackId);
        }

        /// <summary>
        /// Asserts that since the specified snapshot no new instances occurred, except of the specified type.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare with.</param>
        /// <param name="type">The only type to allow.</param>
        /// <param name="includeSubClasses">Whether instances subclasses should also
        /// be asserted for but not allowed.
        /// If true, instances from subclasses will also be disallowed.</param>
        /// <param name="assertionsThread">Specifies whether the assertion should be valid
        /// for instances allocated in the current thread or in all threads.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that since the specified snapshot no new instances occurred, except of the specified type.</overloads>
        /// <remarks>This method combines <see cref="NoNewInstances(MemSnapshot)"/> followed
        /// by asserting that only, if any, new instances exist of the specified types.
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for comparisonSnapshot
        /// or type is null.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(MemSnapshot comparisonSnapshot, Type type, bool includeSubClasses, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesExceptHelper(comparisonSnapshot, true, type, assertionsThread, includeSubClasses, callStackId);
        }

        /// <summary>
        /// Asserts that since the specified snapshot no new instances occurred, except of the specified type.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare with.</param>
        /// <param name="type">The only type to allow.</param>
        /// <param name="assertionsThread">Specifies whether the assertion should be valid
        /// for instances allocated in the current thread or in all threads.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that since the specified snapshot no new instances occurred, except of the specified type.</overloads>
        /// <remarks>This method combines <see cref="NoNewInstances(MemSnapshot)"/> followed
        /// by asserting that only, if any, new instances exist of the specified types.
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for comparisonSnapshot
        /// is null.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(MemSnapshot comparisonSnapshot, Type type, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesExceptHelper(comparisonSnapshot, true, type, assertionsThread, false, callStackId);
        }
        #endregion

        #region Comparison with specified snapshot, single type to exclude (as string)

        /// <summary>
        /// Asserts that since the specified snapshot no new instances occurred, except instances of the specified type.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare with.</param>
        /// <param name="type">The only type to allow.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that since the specified snapshot no new instances occurred, except of the specified type.</overloads>
        /// <remarks>This method combines <see cref="NoNewInstances(MemSnapshot)"/> followed
        /// by asserting that only, if any, new instances exist of the specified types.
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for comparisonSnapshot
        /// is null.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(MemSnapshot comparisonSnapshot, string type)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesExceptHelper(comparisonSnapshot, true, type, AssertionsThread.Caller, callStackId);
        }

        /// <summary>
        /// Asserts that since the specified snapshot no new instances occurred, except instances of the specified type.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare with.</param>
        /// <param name="type">The only type to allow.</param>
        /// <param name="assertionsThread">Specifies whether the assertion should be valid
        /// for instances allocated in the current thread or in all threads.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that since the specified snapshot no new instances occurred, except of the specified type.</overloads>
        /// <remarks>This method combines <see cref="NoNewInstances(MemSnapshot)"/> followed
        /// by asserting that only, if any, new instances exist of the specified types.
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for comparisonSnapshot
        /// is null.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(MemSnapshot comparisonSnapshot, string type, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesExceptHelper(comparisonSnapshot, true, type, assertionsThread, callStackId);
        }
        #endregion

        #region Comparison with specified snapshot and multiple types to exclude

        /// <summary>
        /// Asserts that since the specified snapshot no new instances occurred, except of the specified types.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare with.</param>
        /// <param name="types">The only types to allow.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that since the specified snapshot no new instances occurred, except of the specified types.</overloads>
        /// <remarks>This method combines <see cref="NoNewInstances(MemSnapshot)"/> followed
        /// by asserting that only, if any, new instances exist of the specified types.
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for comparisonSnapshot
        /// or types is null.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(MemSnapshot comparisonSnapshot, Type[] types)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesExceptHelper(comparisonSnapshot, true, types, AssertionsThread.Caller, false, callStackId);
        }

        /// <summary>
        /// Asserts that since the specified snapshot no new instances occurred, except of the specified types.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare with.</param>
        /// <param name="types">The only types to allow.</param>
        /// <param name="includeSubclasses">Whether instances subclasses should also
        /// be asserted for but not allowed.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that since the specified snapshot no new instances occurred, except of the specified types.</overloads>
        /// <remarks>This method combines <see cref="NoNewInstances(MemSnapshot)"/> followed
        /// by asserting that only, if any, new instances exist of the specified types.
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for comparisonSnapshot
        /// or types is null.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(MemSnapshot comparisonSnapshot, Type[] types, bool includeSubclasses)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesExceptHelper(comparisonSnapshot, true, types, AssertionsThread.Caller, includeSubclasses, callStackId);
        }

        /// <summary>
        /// Asserts that since the specified snapshot no new instances occurred, except of the specified types.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare with.</param>
        /// <param name="types">The only type to allow.</param>
        /// <param name="includeSubClasses">Whether instances subclasses should also
        /// be asserted for but not allowed, if true.</param>
        /// <param name="assertionsThread">Specifies whether the assertion should be valid
        /// for instances allocated in the current thread or in all threads.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that since the specified snapshot no new instances occurred, except of the specified types.</overloads>
        /// <remarks>This method combines <see cref="NoNewInstances(MemSnapshot)"/> followed
        /// by asserting that only, if any, new instances exist of the specified types.
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for comparisonSnapshot
        /// or types is null.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(MemSnapshot comparisonSnapshot, Type[] types, bool includeSubClasses, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesExceptHelper(comparisonSnapshot, true, types, assertionsThread, includeSubClasses, callStackId);
        }

        /// <summary>
        /// Asserts that since the specified snapshot no new instances occurred, except of the specified types.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare with.</param>
        /// <param name="types">The only type to allow.</param>
        /// <param name="assertionsThread">Specifies whether the assertion should be valid
        /// for instances allocated in the current thread or in all threads.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that since the specified snapshot no new instances occurred, except of the specified types.</overloads>
        /// <remarks>This method combines <see cref="NoNewInstances(MemSnapshot)"/> followed
        /// by asserting that only, if any, new instances exist of the specified types.
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for comparisonSnapshot
        /// or types is null.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(MemSnapshot comparisonSnapshot, Type[] types, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesExceptHelper(comparisonSnapshot, true, types, assertionsThread, false, callStackId);
        }
        #endregion

        #region Comparison with specified snapshot and multiple types to exclude (as string)

        /// <summary>
        /// Asserts that since the specified snapshot no new instances occurred, except instances of the specified types.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare with.</param>
        /// <param name="types">The only type to allow.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that since the specified snapshot no new instances occurred, except of the specified types.</overloads>
        /// <remarks>This method combines <see cref="NoNewInstances(MemSnapshot)"/> followed
        /// by asserting that only, if any, new instances exist of the specified types.
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for comparisonSnapshot
        /// is null.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(MemSnapshot comparisonSnapshot, string[] types)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesExceptHelper(comparisonSnapshot, true, types, AssertionsThread.Caller, callStackId);
        }

        /// <summary>
        /// Asserts that since the specified snapshot no new instances occurred, except instances of the specified types.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare with.</param>
        /// <param name="types">The only type to allow.</param>
        /// <param name="assertionsThread">Specifies whether the assertion should be valid
        /// for instances allocated in the current thread or in all threads.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected,
        /// otherwise false.</returns>
        /// <overloads>Asserts that since the specified snapshot no new instances occurred, except of the specified types.</overloads>
        /// <remarks>This method combines <see cref="NoNewInstances(MemSnapshot)"/> followed
        /// by asserting that only, if any, new instances exist of the specified types.
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown if value passed for comparisonSnapshot
        /// is null.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool NoNewInstancesExcept(MemSnapshot comparisonSnapshot, string[] types, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            int callStackId =
                UnsafeNativeMethods.GetCallStackId();

            return NoNewInstancesExceptHelper(comparisonSnapshot, true, types, assertionsThread, callStackId);
        }
        #endregion

        #region Comparison helper methods

        /// <summary>
        /// The Except counterpart of NoNewInstancesHelper. The given type is the one allowed to
        /// have new instances, and everything else counts as a violation.
        /// </summary>
        static bool NoNewInstancesExceptHelper(MemSnapshot comparisonSnapshot, bool comparisonSpecified, Type type, AssertionsThread assertionsThread,
            bool includeSubclasses, int callStackId)
        {
            string assertionsText;
            switch (assertionsThread)
            {
                case AssertionsThread.Caller:
                    assertionsText = comparisonSpecified ?
                        (includeSubclasses ? "NoNewInstancesExcept of Type (including subclasses), since specified snapshot in current thread." : "NoNewInstancesExcept of Type, since specified snapshot in current thread.") :
                        (includeSubclasses ? "NoNewInstancesExcept of Type (including subclasses), in current thread." : "NoNewInstancesExcept of Type, in current thread.");

                    break;
                case AssertionsThread.All:
                    assertionsText = comparisonSpecified ?
                        (includeSubclasses ? "NoNewInstancesExcept of Type (including subclasses), since specified snapshot." : "NoNewInstancesExcept of Type, since specified snapshot.") :
                        (includeSubclasses ? "NoNewInstancesExcept of Type (including subclasses)." : "NoNewInstancesExcept of Type.");
                    break;
                default:
                    throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");

            }
            string typeText =
                CreateTypeString(type, false);
            return
                NoNewInstancesExceptCore(comparisonSnapshot, type, assertionsThread == AssertionsThread.Caller,
                    includeSubclasses,
                    callStackId, assertionsText, typeText);
        }

        static bool NoNewInstancesExceptHelper(MemSnapshot comparisonSnapshot, bool comparisonSpecified, string type, AssertionsThread assertionsThread,
            int callStackId)
        {
            string assertionsText;
            switch (assertionsThread)
            {
                case AssertionsThread.Caller:
                    assertionsText = comparisonSpecified ?
                        "NoNewInstancesExcept of Type, since specified snapshot in current thread." :
                        "NoNewInstancesExcept of Type, in current thread.";

                    break;
                case AssertionsThread.All:
                    assertionsText = comparisonSpecified ?
                        "NoNewInstancesExcept of Type, since specified snapshot." :
                        "NoNewInstancesExcept of Type.";
                    break;
                default:
                    throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");

            }
            return NoNewInstancesExceptCore(comparisonSnapshot, type, assertionsThread == AssertionsThread.Caller,
                callStackId, assertionsText);
        }

        static bool NoNewInstancesExceptHelper(MemSnapshot comparisonSnapshot, bool comparisonSpecified, Type[] types, AssertionsThread assertionsThread,
            bool includeSubclasses, int callStackId)
        {
            // A one-element array is sent through the single-type path, so the report uses
            // singular wording.
            if (types != null && types.Length == 1)
                return NoNewInstancesExceptHelper(comparisonSnapshot, comparisonSpecified, types[0], assertionsThread, includeSubclasses, callStackId);

            string assertionsText;
            switch (assertionsThread)
            {
                case AssertionsThread.Caller:
                    assertionsText = comparisonSpecified ?
                        (includeSubclasses ? "NoNewInstancesExcept of Types (including subclasses), since specified snapshot in current thread." : "NoNewInstancesExcept of Types, since specified snapshot in current thread.") :
                        (includeSubclasses ? "NoNewInstancesExcept of Types (including subclasses), in current thread." : "NoNewInstancesExcept of Types, in current thread.");

                    break;
                case AssertionsThread.All:
                    assertionsText = comparisonSpecified ?
                        (includeSubclasses ? "NoNewInstancesExcept of Types (including subclasses), since specified snapshot." : "NoNewInstancesExcept of Types, since specified snapshot.") :
                        (includeSubclasses ? "NoNewInstancesExcept of Types (including subclasses)." : "NoNewInstancesExcept of Types.");
                    break;
                default:
                    throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");

            }
            string typesText =
                CreateTypesString(types, false);
            return NoNewInstancesExceptCore(comparisonSnapshot, types, assertionsThread == AssertionsThread.Caller,
                includeSubclasses, callStackId,
                assertionsText, typesText);
        }

        static bool NoNewInstancesExceptHelper(MemSnapshot comparisonSnapshot, bool comparisonSpecified, string[] types, AssertionsThread assertionsThread,
            int callStackId)
        {
            if (types != null && types.Length == 1)
                return NoNewInstancesExceptHelper(comparisonSnapshot, comparisonSpecified, types[0], assertionsThread, callStackId);

            string assertionsText;
            switch (assertionsThread)
            {
                case AssertionsThread.Caller:
                    assertionsText = comparisonSpecified ?
                        "NoNewInstancesExcept of Types, since specified snapshot in current thread." :
                        "NoNewInstancesExcept of Types, in current thread.";

                    break;
                case AssertionsThread.All:
                    assertionsText = comparisonSpecified ?
                        "NoNewInstancesExcept of Types, since specified snapshot." :
                        "NoNewInstancesExcept of Types.";
                    break;
                default:
                    throw new ArgumentException("Invalid value supplied for assertionsThread", "assertionsThread");

            }
            string typesText =
                CreateTypesString(types, false);
            return NoNewInstancesExceptCore(comparisonSnapshot, types, assertionsThread == AssertionsThread.Caller,
                callStackId, assertionsText, typesText);
        }

        /// <summary>
        /// The given type is excluded and all other new instances since comparisonSnapshot are
        /// violations. A snapshot taken on demand here is disposed by this method.
        /// </summary>
        static bool NoNewInstancesExceptCore(MemSnapshot comparisonSnapshot, Type type, bool thisThreadOnly,
            bool includeSubclasses,
            int callStackId,
            string assertionsText, string typeText)
        {

            if (MemProfiler.IsProfiling)
            {
                MemSnapshot currSnapshot =
                    MemAssertion.CurrAssertionsSnapShot;
                bool createdSnapshot = false;
                try
                {
                    if (currSnapshot == null)
                    {
                        currSnapshot = MemProfiler.FastInternalSnapshot(true);
                        createdSnapshot = true;
                    }

                    if (!UnsafeNativeMethods.AssertNoInstancesExceptOfTypes(currSnapshot.SnapshotId,
                        MemAssertion.CreateTypeString(type, true), thisThreadOnly, includeSubclasses, comparisonSnapshot.SnapshotId, callStackId,
                        assertionsText, typeText, false))
                    {
                        SetMemoryLeakDetected();
                        return false;
                    }
                    // This keeps the snapshot reachable until the native call that uses its id has
                    // returned.
                    GC.KeepAlive(currSnapshot);
                }
                finally
                {
                    if (createdSnapshot)
                        currSnapshot.Dispose();
                }

                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// This is the name-based form: the type is resolved by name on the native side, which the
        /// final true flag signals.
        /// </summary>
        static bool NoNewInstancesExceptCore(MemSnapshot comparisonSnapshot, string type, bool thisThreadOnly, 
            int callStackId, string assertionsText)
        {
            if (MemProfiler.IsProfiling)
            {
                MemSnapshot currSnapshot =
                    MemAssertion.CurrAssertionsSnapShot;
                bool createdSnapshot = false;
                try
                {
                    if (currSnapshot == null)
                    {
                        currSnapshot = MemProfiler.FastInternalSnapshot(true);
                        createdSnapshot = true;
                    }

                    if (!UnsafeNativeMethods.AssertNoInstancesExceptOfTypes(currSnapshot.SnapshotId,
                        MemAssertion.CreateTypeString(type, true), thisThreadOnly, false, comparisonSnapshot.SnapshotId, callStackId,
                        assertionsText, MemAssertion.CreateTypeString(type, false), true))
                    {
                        SetMemoryLeakDetected();
                        return false;
                    }
                    GC.KeepAlive(currSnapshot);
                }
                finally
                {
                    if (createdSnapshot)
                        currSnapshot.Dispose();
                }

                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// The multi-type Except check. All listed types are excluded together through a string of
        /// names each ending in '\0'.
        /// </summary>
        static bool NoNewInstancesExceptCore(MemSnapshot comparisonSnapshot, Type[] types, bool thisThreadOnly,
            bool includeSubclasses, int callStackId,
            string assertionsText, string typesText)
        {

            if (MemProfiler.IsProfiling)
            {
                MemSnapshot currSnapshot =
                    MemAssertion.CurrAssertionsSnapShot;
                bool createdSnapshot = false;
                try
                {
                    if (currSnapshot == null)
                    {
                        currSnapshot = MemProfiler.FastInternalSnapshot(true);
                        createdSnapshot = true;
                    }

                    if (!UnsafeNativeMethods.AssertNoInstancesExceptOfTypes(currSnapshot.SnapshotId,
                        MemAssertion.CreateTypesString(types, true), thisThreadOnly, includeSubclasses,
                        comparisonSnapshot.SnapshotId, callStackId, assertionsText, typesText, false))
                    {
                        SetMemoryLeakDetected();
                        return false;
                    }
                    GC.KeepAlive(currSnapshot);
                }
                finally
                {
                    if (createdSnapshot)
                        currSnapshot.Dispose();
                }

                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// The multi-name Except check, resolved by name on the native side.
        /// </summary>
        static bool NoNewInstancesExceptCore(MemSnapshot comparisonSnapshot, string[] types, bool thisThreadOnly, 
            int callStackId, string assertionsText, string typesText)
        {
            if (MemProfiler.IsProfiling)
            {
                MemSnapshot currSnapshot =
                    MemAssertion.CurrAssertionsSnapShot;
                bool createdSnapshot = false;
                try
                {
                    if (currSnapshot == null)
                    {
                        currSnapshot = MemProfiler.FastInternalSnapshot(true);
                        createdSnapshot = true;
                    }

                    if (!UnsafeNativeMethods.AssertNoInstancesExceptOfTypes(currSnapshot.SnapshotId,
                        MemAssertion.CreateTypesString(types, true), thisThreadOnly, false,
                        comparisonSnapshot.SnapshotId, callStackId, assertionsText, typesText, true))
                    {
                        SetMemoryLeakDetected();
                        return false;
                    }
                    GC.KeepAlive(currSnapshot);
                }
                finally
                {
                    if (createdSnapshot)
                        currSnapshot.Dispose();
                }

                return true;
            }
            else
                return true;
        }

        #endregion

        #region AssertImpl

        /// <summary>
        /// This builds a native assertions definition from every entry in assertionsDefinition and
        /// evaluates it against the current snapshot, comparing with comparisonSnapshot. It returns
        /// false and records a leak if any assertion fails, and throws ArgumentNullException for a
        /// null definition.
        /// </summary>
        static bool AssertImpl(MemSnapshot comparisonSnapshot, AssertionsDefinition assertionsDefinition,
            bool comparisonSpecified, AssertionsThread assertionsThread, bool forInitialization)
        {
            if (assertionsDefinition == null)
                throw new ArgumentNullException("assertionsDefinition");

            MemSnapshot currAssertionsSnapshot = MemAssertion.CurrAssertionsSnapShot;
            // A snapshot is taken on demand only outside an assertions session and only when not
            // initializing. During Init it stays null, which is why the evaluation step below is
            // skipped in that case.
            bool createdSnapshot = false;
            if (currAssertionsSnapshot == null && !forInitialization)
            {
                currAssertionsSnapshot =
                    MemProfiler.FastInternalSnapshot(true);
                createdSnapshot = true;
            }

            // The native handle gathers every entry and type added below, and AssertDefinition
            // then evaluates them all together.
            IntPtr handle = UnsafeNativeMethods.BeginAssertionsDefinition();

            var entries = assertionsDefinition.GetEntries();
            foreach (AssertionsDefinition.Entry entry in entries)
            {
                TypeSet typeSet = entry.m_typeSet;
                TypeSet.Entry[] subEntries = typeSet.GetEntries();

                string typesText;
                bool hasAllow;
                // For No(New)Instances entries, the types text also lists every Allow and Max
                // entry of the whole definition, so the report shows which exceptions applied.
                GetTypesText(entries, entry, typeSet, out typesText, out hasAllow);

                bool includeAll = typeSet.IncludeAll;
                // This value stays at InvalidAssertionIndex for MaxAllocations and
                // MaxAllocatedBytes, because their types travel as a ProfilerTypeSet id instead,
                // so the per-type loop below skips them.
                uint entriesIndex = InvalidAssertionIndex;
                switch (entry.m_assertionType)
                {
                    case AssertionsDefinition.AssertionType.NoNewInstances:
                    case AssertionsDefinition.AssertionType.NoInstances:
                        string assertionsText =
                            GetAssertionsText(entry.m_assertionType, hasAllow, assertionsThread == AssertionsThread.Caller, comparisonSpecified,
                                typeSet.IsSingleType, 0);

                        entriesIndex = UnsafeNativeMethods.AddNoInstancesAssertionEntry(handle,
                            includeAll, assertionsText, typesText, entry.m_assertionType);
                        break;
                    case AssertionsDefinition.AssertionType.AllowNewInstances:
                    case AssertionsDefinition.AssertionType.AllowInstances:
                        entriesIndex =
                            UnsafeNativeMethods.AddAllowAssertionEntry(handle,
                                includeAll, entry.m_assertionType);

                        break;
                    case AssertionsDefinition.AssertionType.MaxInstances:
                    case AssertionsDefinition.AssertionType.MaxBytes:
                    case AssertionsDefinition.AssertionType.MaxNewInstances:
                    case AssertionsDefinition.AssertionType.MaxNewBytes:
                        long maxValue = entry.m_maxValue;
                        string assertionsText2 =
                            GetAssertionsText(entry.m_assertionType, false, assertionsThread == AssertionsThread.Caller, comparisonSpecified,
                                typeSet.IsSingleType, maxValue);

                        IntPtr maxValueNative;
                        // On a 32-bit process IntPtr holds only 32 bits, so a limit above
                        // int.MaxValue is passed as int.MaxValue; for example, a limit of
                        // 5,000,000,000 reaches the native side as 2,147,483,647. On 64-bit the
                        // long is passed unchanged.
                        if (IntPtr.Size == 4)
                        {
                            if (maxValue > int.MaxValue)
                                maxValueNative = (IntPtr)int.MaxValue;
                            else if (maxValue < int.MinValue)
                                maxValueNative = (IntPtr)int.MaxValue;
                            else
                                maxValueNative = (IntPtr)maxValue;
                        }
                        else
                            maxValueNative = (IntPtr)maxValue;

                        entriesIndex =
                            UnsafeNativeMethods.AddMaxAssertionEntry(handle,
                                includeAll, assertionsText2, typesText, entry.m_assertionType, maxValueNative);

                        break;
                    case AssertionsDefinition.AssertionType.MaxAllocations:
                    case AssertionsDefinition.AssertionType.MaxAllocatedBytes:

                        // The profiler-side type set exists only for the duration of this native
                        // call and is disposed when the using block ends.
                        using (ProfilerTypeSet profileTypeSet = ProfilerTypeSet.Create(typeSet))
                        {
                            long maxValue2 = entry.m_maxValue;
                            string assertionsText3 =
                                GetAssertionsText(entry.m_assertionType, false, assertionsThread == AssertionsThread.Caller, comparisonSpecified,
                                    typeSet.IsSingleType, maxValue2);

                            IntPtr maxValueNative2;
                            // This is the same 32-bit clamping as for the Max entries: limits
                            // larger than int.MaxValue are passed as int.MaxValue so the cast to
                            // IntPtr does not overflow.
                            if (IntPtr.Size == 4)
                            {
                                if (maxValue2 > int.MaxValue)
                                    maxValueNative2 = (IntPtr)int.MaxValue;
                                else if (maxValue2 < int.MinValue)
                                    maxValueNative2 = (IntPtr)int.MaxValue;
                                else
                                    maxValueNative2 = (IntPtr)maxValue2;
                            }
                            else
                            {
                                maxValueNative2 = (IntPtr)maxValue2;
                            }

                            UnsafeNativeMethods.AddMaxAllocationsEntry(handle,
                                profileTypeSet.TypeSetId, assertionsText3, GetTypesText(typeSet), entry.m_assertionType, maxValueNative2);
                        }
                        break;
                    default:
                        // Any assertion type not handled above is rejected so that it is not
                        // silently ignored.
                        throw new InvalidOperationException("Unexpected assertion entry.");
                }

                // Types are attached to the entry just created, using the index that the native
                // Add call returned.
                if (entriesIndex != InvalidAssertionIndex)
                {
                    for (int i = 0; i < subEntries.Length; i++)
                    {
                        var subEntry = subEntries[i];
                        // A type with open generic parameters has no usable runtime type handle,
                        // so it is sent by name instead of by handle.
                        bool isRuntimeType = subEntry.m_type != null && !subEntry.m_type.ContainsGenericParameters;

                        if (isRuntimeType)
                        {
                            // A closed runtime type is identified to the native side by its type
                            // handle, which avoids resolving it by name.
                            var nativeTypeHandleValue = subEntry.m_type.TypeHandle.Value;
                            switch (entry.m_assertionType)
                            {
                                case AssertionsDefinition.AssertionType.NoNewInstances:
                                case AssertionsDefinition.AssertionType.NoInstances:
                                    UnsafeNativeMethods.AddNoInstancesAssertionEntryType(handle,
                                        entriesIndex, subEntry.m_entryType, nativeTypeHandleValue, subEntry.m_includeSubClasses);
                                    break;

                                case AssertionsDefinition.AssertionType.AllowNewInstances:
                                case AssertionsDefinition.AssertionType.AllowInstances:
                                    UnsafeNativeMethods.AddAllowAssertionEntryType(handle,
                                        entriesIndex, subEntry.m_entryType, nativeTypeHandleValue, subEntry.m_includeSubClasses);
                                    break;

                                case AssertionsDefinition.AssertionType.MaxInstances:
                                case AssertionsDefinition.AssertionType.MaxBytes:
                                case AssertionsDefinition.AssertionType.MaxNewInstances:
                                case AssertionsDefinition.AssertionType.MaxNewBytes:
                                    UnsafeNativeMethods.AddMaxAssertionEntryType(handle,
                                        entriesIndex, subEntry.m_entryType, nativeTypeHandleValue, subEntry.m_includeSubClasses);
                                    break;
                            }
                        }
                        else
                        {
                            bool containsGenericArguments;
                            string typeName;

                            // If a Type object is present it is open generic and is sent by its
                            // built name. If there is none, the entry holds only a user-supplied
                            // name, which is flagged as possibly containing generic arguments.
                            if (subEntry.m_type != null)
                            {
                                containsGenericArguments = false;
                                typeName = TypeNameBuilder.GetTypeString(subEntry.m_type);
                            }
                            else
                            {
                                containsGenericArguments = true;
                                typeName = subEntry.m_typeName;
                            }

                            switch (entry.m_assertionType)
                            {
                                case AssertionsDefinition.AssertionType.NoNewInstances:
                                case AssertionsDefinition.AssertionType.NoInstances:
                                    UnsafeNativeMethods.AddNoInstancesAssertionEntryUserType(handle,
                                        entriesIndex, subEntry.m_entryType, typeName, containsGenericArguments, subEntry.m_includeSubClasses);
                                    break;

                                case AssertionsDefinition.AssertionType.AllowNewInstances:
                                case AssertionsDefinition.AssertionType.AllowInstances:
                                    UnsafeNativeMethods.AddAllowAssertionEntryUserType(handle,
                                        entriesIndex, subEntry.m_entryType, typeName, containsGenericArguments, subEntry.m_includeSubClasses);
                                    break;

                                case AssertionsDefinition.AssertionType.MaxInstances:
                                case AssertionsDefinition.AssertionType.MaxBytes:
                                case AssertionsDefinition.AssertionType.MaxNewInstances:
                                case AssertionsDefinition.AssertionType.MaxNewBytes:
                                    UnsafeNativeMethods.AddMaxAssertionEntryUserType(handle,
                                        entriesIndex, subEntry.m_entryType, typeName, containsGenericArguments, subEntry.m_includeSubClasses);
                                    break;
                            }
                        }
                    }
                }
            }

            // During initialization no snapshot is taken and the definition is only built, never
            // evaluated, so the native assertion code gets JIT-compiled without checking the heap.
            // In every other case the current snapshot is compared against comparisonSnapshot, and
            // a failure is recorded through SetMemoryLeakDetected.
            try
            {
                if (!forInitialization &&
                    !UnsafeNativeMethods.AssertDefinition(handle, currAssertionsSnapshot.SnapshotId,
                    assertionsThread == AssertionsThread.Caller, comparisonSnapshot.SnapshotId,
                    UnsafeNativeMethods.GetCallStackId()))
                {
                    SetMemoryLeakDetected();
                    return false;
                }

                // This keeps the current snapshot reachable until the native call that uses its id has
                // returned.
                GC.KeepAlive(currAssertionsSnapshot);
                return true;
            }
            finally
            {
                if (createdSnapshot)
                    currAssertionsSnapshot.Dispose();
            }
        }

        /// <summary>
        /// This builds the "Type:"/"Types:" description for one entry. For NoInstances and
        /// NoNewInstances it appends one "Allow:" or "Allow (new):" line for every Allow or Max
        /// entry in the definition. hasAllow becomes true if at least one such line was added.
        /// </summary>
        private static void GetTypesText(List<AssertionsDefinition.Entry> assertionEntries, AssertionsDefinition.Entry assertionEntry, TypeSet typeSet, out string typesText, out bool hasAllow)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(typeSet.IsSingleType ? "Type:\t" : "Types:\t");
            sb.Append(typeSet.Description);

            hasAllow = false;

            if (assertionEntry.m_assertionType == AssertionsDefinition.AssertionType.NoInstances ||
                assertionEntry.m_assertionType == AssertionsDefinition.AssertionType.NoNewInstances)
            {
                // For No(New)Instances assertions we check if there are any Allow(New)Instances or Max assertions and add
                // a list of them in the (New)Instances assertion's Types description.
                foreach (AssertionsDefinition.Entry allowOrMaxEntry in assertionEntries)
                {
                    bool isAllow = false;
                    bool isNewAllow = false;

                    switch (allowOrMaxEntry.m_assertionType)
                    {
                        case AssertionsDefinition.AssertionType.AllowInstances:
                        case AssertionsDefinition.AssertionType.MaxInstances:
                        case AssertionsDefinition.AssertionType.MaxBytes:
                            // Allow and Max rules on total instances always count as a plain
                            // allow, whatever kind of No assertion is being described.
                            hasAllow =
                            isAllow = true;
                            break;
                        case AssertionsDefinition.AssertionType.AllowNewInstances:
                        case AssertionsDefinition.AssertionType.MaxNewInstances:
                        case AssertionsDefinition.AssertionType.MaxNewBytes:
                            // New-instance allowances are labelled "Allow (new)" under
                            // NoInstances, because there they cover only part of the instances
                            // being checked. Under NoNewInstances they match the assertion and are
                            // labelled as a plain allow.
                            if (assertionEntry.m_assertionType == AssertionsDefinition.AssertionType.NoInstances)
                                isNewAllow = true;
                            else
                                isAllow = true;
                            hasAllow = true;
                            break;
                    }

                    if (isAllow)
                    {
                        sb.Append("\r\nAllow:\t");
                        sb.Append(allowOrMaxEntry.m_typeSet.Description);
                    }
                    else if (isNewAllow)
                    {
                        sb.Append("\r\nAllow (new):\t");
                        sb.Append(allowOrMaxEntry.m_typeSet.Description);
                    }
                }
            }

            typesText = sb.ToString();
        }

        /// <summary>
        /// This is the short form of the types description, without any allow list. It is used for
        /// MaxAllocations entries.
        /// </summary>
        private static string GetTypesText(TypeSet typeSet)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(typeSet.IsSingleType ? "Type:\t" : "Types:\t");
            sb.Append(typeSet.Description);

            return sb.ToString();
        }

        /// <summary>
        /// Asserts the specified assertions, comparing instances with the specified snapshot.
        /// </summary>
        /// <param name="comparisonSnapshot">Specifies the snapshot to compare with.</param>
        /// <param name="assertionsDefinition">Specifies the assertions to perform.</param>
        /// <param name="assertionsThread">Specifies whether the assertions should be performed
        /// for all threads or only the current thread.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected, 
        /// otherwise false.</returns> 
        /// <remarks>
        /// <para>The specified <paramref name="comparisonSnapshot"/> snapshot can typically be
        /// created first, immediately after the memory profiler has been started (see <see cref="MemProfiler.Start"/> or
        /// <see cref="MemProfiler.Resume"/>), allowing all initial instances to be excluded from the assertions
        /// performed for <see cref="MemProfiler.LastSnapShot"/>, which is created by <see cref="MemProfiler.TakeSnapshot"/>.
        /// </para>
        /// </remarks>
        public static bool Assert(MemSnapshot comparisonSnapshot, AssertionsDefinition assertionsDefinition,
            AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            // comparisonSpecified is true, so the report titles read "since specified snapshot".
            return AssertImpl(comparisonSnapshot, assertionsDefinition, true, assertionsThread, false);
        }

        /// <summary>
        /// Asserts the specified assertions, comparing instances with the specified snapshot.
        /// </summary>
        /// <param name="comparisonSnapshot">Specifies the snapshot to compare with.</param>
        /// <param name="assertionsDefinition">Specifies the assertions to perform.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected, 
        /// otherwise false.</returns> 
        /// <remarks>
        /// <para>The specified <paramref name="comparisonSnapshot"/> snapshot can typically be
        /// created first, immediately after the memory profiler has been started (see <see cref="MemProfiler.Start"/> or
        /// <see cref="MemProfiler.Resume"/>), allowing all initial instances to be excluded from the assertions
        /// performed for <see cref="MemProfiler.LastSnapShot"/>, which is created by <see cref="MemProfiler.TakeSnapshot"/>.
        /// </para>
        /// </remarks>
        public static bool Assert(MemSnapshot comparisonSnapshot, AssertionsDefinition assertionsDefinition)
        {
            if (!MemProfiler.IsProfiling)
                return true;
            
            return AssertImpl(comparisonSnapshot, assertionsDefinition, true, AssertionsThread.Caller, false);
        }

        /// <summary>
        /// Asserts the specified assertions, comparing instances with the latest snapshot - as returned by <see cref="MemProfiler.LastSnapShot"/>.
        /// </summary>
        /// <param name="assertionsDefinition">Specifies which memory assertions should be performed.</param>
        /// <param name="assertionsThread">Specifies whether the assertions should be performed
        /// for all threads or only the current thread.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected, 
        /// otherwise false.</returns> 
        public static bool Assert(AssertionsDefinition assertionsDefinition, AssertionsThread assertionsThread)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            // The comparison uses the latest snapshot from TakeSnapshot, and the titles omit
            // "since specified snapshot".
            var lastSnapshot = MemProfiler.LastSnapShot;
            return AssertImpl(lastSnapshot, assertionsDefinition, false, assertionsThread, false);
        }

        /// <summary>
        /// Asserts the specified assertions, comparing instances with the latest snapshot - as returned by <see cref="MemProfiler.LastSnapShot"/>.
        /// </summary>
        /// <param name="assertionsDefinition">Specifies which memory assertions should be performed.</param>
        /// <returns>True if no assertion is violated and no leaks have been detected, 
        /// otherwise false.</returns> 
        public static bool Assert(AssertionsDefinition assertionsDefinition)
        {
            if (!MemProfiler.IsProfiling)
                return true;

            return AssertImpl(MemProfiler.LastSnapShot, assertionsDefinition, false, AssertionsThread.Caller, false);
        }

        /// <summary>
        /// This builds the assertion title from the type, the thread scope and the comparison mode.
        /// For example, MaxInstances with count 1500, several types and the current thread gives
        /// "Max 1,500 instances of Types, in current thread.". The {1:N0} format groups digits
        /// according to the current culture.
        /// </summary>
        private static string GetAssertionsText(AssertionsDefinition.AssertionType assertionType, bool hasAllow,
            bool currentThread, bool comparisonSpecified, bool isSingleType, long count)
        {
            string format;
            switch (assertionType)
            {
                case AssertionsDefinition.AssertionType.NoNewInstances:
                    format = hasAllow ? "No new instances of {0} (except allowed)" : "No new instances of {0}";
                    break;
                case AssertionsDefinition.AssertionType.NoInstances:
                    format = hasAllow ? "No instances of {0} (except allowed)" : "No instances of {0}";
                    break;
                case AssertionsDefinition.AssertionType.MaxNewInstances:
                    format = "Max {1:N0} new instances of {0}";
                    break;
                case AssertionsDefinition.AssertionType.MaxNewBytes:
                    format = "Max {1:N0} new bytes of {0}";
                    break;
                case AssertionsDefinition.AssertionType.MaxInstances:
                    format = "Max {1:N0} instances of {0}";
                    break;
                case AssertionsDefinition.AssertionType.MaxBytes:
                    format = "Max {1:N0} bytes of {0}";
                    break;
                case AssertionsDefinition.AssertionType.MaxAllocations:
                    format = "Max {1:N0} allocations of {0}";
                    break;
                case AssertionsDefinition.AssertionType.MaxAllocatedBytes:
                    format = "Max {1:N0} allocated bytes of {0}";
                    break;
                default:
                    // An unknown type yields a fixed "<Undefined>" title instead of throwing,
                    // because this method only builds text.
                    format = "<Undefined>";
                    break;
            }

            string typeWord = isSingleType ? "Type" : "Types";
            // The count argument is ignored by the No(New)Instances formats, which contain no {1}
            // placeholder.
            string text = string.Format(format, typeWord, count);
            if (currentThread)
            {
                text = comparisonSpecified ?
                    string.Format("{0}, since specified snapshot in current thread.", text) :
                    string.Format("{0}, in current thread.", text);
            }
            else
            {
                text = comparisonSpecified ?
                    string.Format("{0}, since specified snapshot.", text) :
                    string.Format("{0}.", text);
            }

            return text;
        }
        #endregion

        #endregion

        /// <summary>
        /// Defines a disposable structure the begins a series of assertions if the type parameter is specified
        /// as AssertionSession.
        /// </summary>
        /// <remarks>When possible use of this structure should be preferred over use of <see cref="MemAssertion.BeginAssertions"/>,
        /// especially when using C#, since it makes its more easy ensure that assertions are ended.</remarks>
        /// <example>When using C#, the following using syntax could be used instead:
        /// <code>
        /// using (MemAssertion.BeginAssertions())
        /// {
        ///   // Do calls that result in leaking or otherwise possibly invalid memory allocations, so that
        ///   // assertions are violated.
        ///   // ...
        ///   // When leaving the using block, the MemAssertion.EndAssertions method will be called - no matter
        ///   // whether an exception is thrown or not.
        /// }
        /// </code>
        /// </example>
        public struct AssertionsSession : IDisposable
        {
            /// <summary>
            /// Ensures that the assertions are ended.
            /// </summary>
            public void Dispose()
            {
                // Disposing the session ends the assertions, so a using block always reports and
                // clears the thread's session state, even when an exception is thrown.
                MemAssertion.EndAssertions();
            }
        }
    }
}
