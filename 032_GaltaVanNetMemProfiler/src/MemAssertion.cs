using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;

namespace GaltaVan.NetMemProfiler
{
    [SecuritySafeCritical]
    public static class MemAssertion
    {
        /// <summary>
        /// The sentinel meaning that no native entry index was assigned, so no per-type entries are
        /// attached.
        /// </summary>
        private const uint InvalidAssertionIndex = uint.MaxValue;

        public static event EventHandler AssertionFailed;

        /// <summary>
        /// Runs once per process. It builds and processes a definition with every NoNewInstances
        /// overload inside a session, so the thread's profiler state already exists before the
        /// first real assertion. Otherwise that first assertion could see the profiler's own setup
        /// allocations as leaks.
        /// </summary>
        internal static void Init()
        {
            if( !isInitialized )
            {
                using( BeginAssertions() )
                {
                    AssertionsDefinition definition = new AssertionsDefinition();
                    // Exercises each overload form: an empty set, a single type with and without
                    // subclasses, and type arrays.
                    definition.NoNewInstances( TypeSet.Empty );
                    definition.NoNewInstances( typeof( object ), false );
                    definition.NoNewInstances( new Type[] { typeof( object ) }, false );
                    definition.NoNewInstances( typeof( object ) );
                    definition.NoNewInstances( new Type[] { typeof( object ) } );

                    // Force the current thread to be initialized at the start
                    // of the assertions session to avoid accidental leak detection
                    // on first assertion call.
                    AssertImpl( MemSnapshot.Empty, definition, false, AssertionsThread.All, true );
                }

                // Set only after the session has ended, so an exception above leaves
                // initialization to be retried.
                isInitialized = true;
            }
        }

        /// <summary>
        /// A per-thread flag, kept only while profiling. Reading it does not create thread data;
        /// writing it does.
        /// </summary>
        private static bool MemoryLeakDetected
        {
            get
            {
                if( MemProfiler.IsProfiling )
                {
                    MemProfiler.ThreadData threadData = MemProfiler.GetThreadData();
                    if( threadData != null )
                        return threadData.memoryLeakDetected;
                }

                return false;
            }
            set
            {
                if( MemProfiler.IsProfiling )
                    MemProfiler.CreateThreadData().memoryLeakDetected = value;
            }
        }

        /// <summary>
        /// Outside a session, a failure is reported to the profiler and the event is raised at
        /// once. Inside a session, it is only flagged and reported once, when the outermost session
        /// ends.
        /// </summary>
        private static void SetMemoryLeakDetected()
        {
            if( CurrAssertionsSnapShot == null )
            {
                UnsafeNativeMethods.ReportMemoryLeaks();
                NotifyAssertionFailed();
            }
            else
                MemoryLeakDetected = true;
        }

        /// <summary>
        /// Human-readable list for messages: a header, then one tab-indented type per line, joined
        /// with CRLF. A null or empty array gives "No types".
        /// </summary>
        private static string CreateTypesString( Type[] types )
        {
            StringBuilder text = new StringBuilder();

            if( types == null || types.Length == 0 )
                text.Append( "No types" );
            else
            {
                if( types.Length > 1 )
                    text.Append( "Types:" );
                else
                    text.Append( "Type:" );

                for( int i = 0; i < types.Length; i++ )
                {
                    if( i > 0 )
                        text.Append( "\r\n" );

                    text.Append( "\t" );
                    Type type = types[ i ];
                    TypeNameBuilder.AppendPrettyTypeString( text, type );
                }
            }

            return text.ToString();
        }

        /// <summary>
        /// Each non-null type name is terminated by a NUL character, which is the list format the
        /// native assertion calls take. Null entries are skipped, and an empty or null array gives
        /// an empty string.
        /// </summary>
        private static string CreateApiTypesString( Type[] types )
        {
            StringBuilder text = new StringBuilder();

            if( types != null && types.Length != 0 )
            {
                for( int i = 0; i < types.Length; i++ )
                {
                    Type type = types[ i ];

                    if( type != null )
                    {
                        TypeNameBuilder.AppendTypeString( text, type, true, true );
                        text.Append( '\0' );
                    }
                }
            }

            return text.ToString();
        }

        /// <summary>
        /// The string-name counterpart to the Type[] list. A null or empty name is shown as
        /// "&lt;Unknown type&gt;" so the line count still matches the array length.
        /// </summary>
        private static string CreateTypesString( string[] types )
        {
            StringBuilder text = new StringBuilder();

            if( types == null || types.Length == 0 )
                text.Append( "No types" );
            else
            {
                if( types.Length > 1 )
                    text.Append( "Types:" );
                else
                    text.Append( "Type:" );

                for( int i = 0; i < types.Length; i++ )
                {
                    string typeName = types[ i ];

                    if( i > 0 )
                        text.Append( "\r\n" );

                    text.Append( "\t" );
                    text.Append( !String.IsNullOrEmpty( typeName ) ? typeName : "<Unknown type>" );
                }
            }

            return text.ToString();
        }

        /// <summary>
        /// Null or empty names are skipped. Each remaining name is NUL-terminated. The array itself
        /// must not be null.
        /// </summary>
        private static string CreateApiTypesString( string[] types )
        {
            StringBuilder text = new StringBuilder();

            for( int i = 0; i < types.Length; i++ )
            {
                string type = types[ i ];

                if( !string.IsNullOrEmpty( type ) )
                {
                    text.Append( type );
                    text.Append( '\0' );
                }
            }

            return text.ToString();
        }

        private static string CreateTypeString( Type type )
        {
            StringBuilder text = new StringBuilder();
            text.Append( "Type:\t" );
            TypeNameBuilder.AppendPrettyTypeString( text, type );
            return text.ToString();
        }

        /// <summary>
        /// A single NUL-terminated name, or an empty string for a null type.
        /// </summary>
        private static string CreateApiTypeString( Type type )
        {
            StringBuilder text = new StringBuilder();

            if( type != null )
            {
                TypeNameBuilder.AppendTypeString( text, type, true, true );
                text.Append( '\0' );
            }

            return text.ToString();
        }

        private static string CreateTypeString( string type )
        {
            StringBuilder text = new StringBuilder();
            text.Append( "Type:\t" );
            text.Append( !String.IsNullOrEmpty( type ) ? type : "<Unknown type>" );
            return text.ToString();
        }

        private static string CreateApiTypeString( string type )
        {
            StringBuilder text = new StringBuilder();

            if( !String.IsNullOrEmpty( type ) )
            {
                text.Append( type );
                text.Append( '\0' );
            }

            return text.ToString();
        }

        /// <summary>
        /// Returns the calling thread's session snapshot only while it is still valid. A stale
        /// snapshot reads as null, so callers fall back to taking a fresh one.
        /// </summary>
        internal static MemSnapshot CurrAssertionsSnapShot
        {
            get
            {
                if( MemProfiler.IsProfiling )
                {
                    // GetThreadData may return null when the thread has never started a session.
                    MemSnapshot snapshot = MemProfiler.GetThreadData()?.currAssertionsSnapshot;
                    if( snapshot != null && snapshot.IsValid )
                        return snapshot;
                }

                return null;
            }
            set
            {
                if( MemProfiler.IsProfiling )
                {
                    MemProfiler.ThreadData threadData = MemProfiler.GetThreadData();
                    MemSnapshot oldCurrSnapshot = threadData?.currAssertionsSnapshot;
                    // Setting the same instance again does nothing. Otherwise this property owns
                    // the snapshot: the previous one is disposed after it has been replaced.
                    if( !Object.ReferenceEquals( oldCurrSnapshot, value ) )
                    {

                        if( value == null || !value.IsValid )
                        {
                            // Shouldn't really happen, but set the currSnapshot to null
                            if( threadData != null )
                                threadData.currAssertionsSnapshot = null;
                        }
                        else
                        {
                            // Thread data is created lazily, only when there is a valid snapshot
                            // to store.
                            if( threadData == null )
                                threadData = MemProfiler.CreateThreadData();

                            threadData.currAssertionsSnapshot = value;
                        }

                        oldCurrSnapshot?.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Returned by BeginAssertions so that a using block pairs each begin with an
        /// EndAssertions. It holds no state, so disposing the same copy twice ends two levels.
        /// </summary>
        public struct AssertionsSession : IDisposable
        {
            public void Dispose()
            {
                EndAssertions();
            }
        }

        /// <summary>
        /// Sessions nest per thread with a counter. Only the outermost begin takes the snapshot
        /// shared by every assertion in the session. When not profiling, nothing is recorded, and
        /// disposing the session does nothing.
        /// </summary>
        public static AssertionsSession BeginAssertions()
        {
            if( MemProfiler.IsProfiling )
            {
                MemProfiler.ThreadData threadData = MemProfiler.CreateThreadData();
                threadData.activeAssertionsCount++;

                if( threadData.activeAssertionsCount == 1 )
                {
                    // Assigned to the field directly rather than through CurrAssertionsSnapShot,
                    // so no earlier snapshot on this thread is disposed here.
                    threadData.currAssertionsSnapshot = MemProfiler.FastInternalSnapshot( true );
                }
            }

            return new AssertionsSession();
        }

        /// <summary>
        /// Opens a session and returns a definition bound to it. The caller must end the session
        /// with EndAssertions; the returned definition is not the disposable session object.
        /// </summary>
        public static AssertionsDefinition BeginAssertionsDefinition( MemSnapshot comparisonSnapshot, AssertionsThread assertionsThread = AssertionsThread.Caller )
        {
            BeginAssertions();

            AssertionsDefinition def = new AssertionsDefinition(
                true,
                true,
                comparisonSnapshot,
                assertionsThread );

            return def;
        }
        public static AssertionsDefinition BeginAssertionsDefinition( AssertionsThread assertionsThread = AssertionsThread.Caller )
        {
            return BeginAssertionsDefinition( MemProfiler.LastSnapShot, assertionsThread );
        }

        /// <summary>
        /// Each call must match an earlier BeginAssertions on the same thread. An extra call throws
        /// InvalidOperationException. When not profiling it returns at once, to match
        /// BeginAssertions doing nothing.
        /// </summary>
        public static void EndAssertions()
        {
            if( !MemProfiler.IsProfiling )
                return;

            MemProfiler.ThreadData threadData = MemProfiler.GetThreadData();

            if( threadData == null || threadData.activeAssertionsCount == 0 )
                throw new InvalidOperationException( "Cannot end assertions unless assertions have been started." );

            threadData.activeAssertionsCount--;

            // Only the outermost end reports failures. Leaks flagged by nested sessions accumulate
            // into one report.
            if( threadData.activeAssertionsCount == 0 )
            {
                try
                {
                    // Report errors in outermost AssertionSession
                    if( MemoryLeakDetected )
                    {
                        UnsafeNativeMethods.ReportMemoryLeaks();
                        NotifyAssertionFailed();
                    }
                }
                finally
                {
                    // Disposes the session snapshot through the property setter.
                    CurrAssertionsSnapShot = null;

                    MemoryLeakDetected = false;
                }
            }
        }

        private static void NotifyAssertionFailed()
        {
            // The sender is null because the class is static. Handlers run on the thread whose
            // assertion failed.
            AssertionFailed?.Invoke( null, EventArgs.Empty );
        }

        /// <summary>
        /// Asserts that no instances of the specified type exists at the time of invocation.
        /// </summary>
        /// <param name="type">The Type to check.</param>
        /// <returns>True, if no instances of the specified type exist.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        [Obsolete( "Use MemProfiler.Assert with an AssertionsDefinition instead." )]
        [SecuritySafeCritical]
        public static bool NoInstances( Type type )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            // The call stack id is captured in each public overload, which is marked NoInlining,
            // so the reported stack starts at the user's call site.
            return NoInstancesCore( type, false, UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no instances of the specified type exists at the time of invocation.
        /// </summary>
        /// <param name="type">The Type to check.</param>
        /// <param name="includeSubClasses">Indicates if instances of sub-classes of the specified type should be included.</param>
        /// <returns>True, if no instances of the specified type exist.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoInstances( Type type, bool includeSubClasses )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoInstancesCore( type, includeSubClasses, UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no instances of the specified type exists at the time of invocation.
        /// </summary>
        /// <param name="type">The Type to check.</param>
        /// <returns>True, if no instances of the specified type exist.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoInstances( string type )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoInstancesCore( type, UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Without a session, a snapshot is taken just for this check and disposed afterwards.
        /// Comparison id 0 and thisThreadOnly false make this an absolute check over all threads,
        /// not a check since an earlier snapshot.
        /// </summary>
        private static bool NoInstancesCore( Type type, bool includeSubclasses, int callStackId )
        {
            if( MemProfiler.IsProfiling )
            {
                string title = includeSubclasses ? "NoInstances of Type (including subclasses)" : "NoInstances of Type";

                string typeText = CreateTypeString( type );

                MemSnapshot snapshot = CurrAssertionsSnapShot;
                bool localSnapshot = false;

                try
                {
                    if( snapshot == null )
                    {
                        snapshot = MemProfiler.FastInternalSnapshot( true );
                        localSnapshot = true;
                    }

                    string types = CreateApiTypeString( type );

                    if( !UnsafeNativeMethods.AssertNoInstancesOfTypes(
                        snapshot.SnapshotId, types, false, includeSubclasses, 0, callStackId, title, typeText, false ) )
                    {
                        SetMemoryLeakDetected();
                        return false;
                    }
                }
                finally
                {
                    if( localSnapshot )
                        snapshot?.Dispose();
                }

                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// The caller's text is sent NUL-terminated as the type list and labelled as the message
        /// text. The last argument marks it as user type names rather than formatted Type names.
        /// </summary>
        private static bool NoInstancesCore( string typesText, int callStackId )
        {
            if( MemProfiler.IsProfiling )
            {
                string title = "NoInstances of Type";

                MemSnapshot snapshot = CurrAssertionsSnapShot;
                bool localSnapshot = false;

                try
                {
                    if( snapshot == null )
                    {
                        snapshot = MemProfiler.FastInternalSnapshot( true );
                        localSnapshot = true;
                    }

                    if( !UnsafeNativeMethods.AssertNoInstancesOfTypes(
                        snapshot.SnapshotId, CreateApiTypeString( typesText ), false, false, 0, callStackId, title, CreateTypeString( typesText ), true ) )
                    {
                        SetMemoryLeakDetected();
                        return false;
                    }
                }
                finally
                {
                    if( localSnapshot )
                        snapshot?.Dispose();
                }

                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// Asserts that no instances of any of the specified types exist at the time of invocation.
        /// </summary>
        /// <param name="types">A Type collection of classes to check.</param>
        /// <returns>True, if no instances of any of the types exist. Otherwise false.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoInstances( Type[] types )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoInstancesCore( types, false, UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no instances of any of the specified types exist at the time of invocation.
        /// </summary>
        /// <param name="types">A Type collection of classes to check.</param>
        /// <param name="includeSubclasses">Should subclasses to the specified types be included?</param>
        /// <returns>True, if no instances of any of the types exist. Otherwise false.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoInstances( Type[] types, bool includeSubclasses )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoInstancesCore( types, includeSubclasses, UnsafeNativeMethods.GetCallStackId() );
        }


        /// <summary>
        /// Asserts that no instances of the specified types exists at the time of invocation.
        /// </summary>
        /// <param name="types">A list of the types to check.</param>
        /// <returns>True, if no instances of the specified types exist.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoInstances( string[] types )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoInstancesCore( types, UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// The Type[] form of the absolute check. Null or empty arrays give an empty type list and
        /// the "No types" message.
        /// </summary>
        private static bool NoInstancesCore( Type[] types, bool includeSubclasses, int callStackId )
        {
            if( MemProfiler.IsProfiling )
            {
                string title = includeSubclasses ? "NoInstances of Type(s) (including subclasses)" : "NoInstances of Type(s)";

                string typesText = CreateTypesString( types );

                MemSnapshot snapshot = CurrAssertionsSnapShot;
                bool localAssertSnapshot = false;

                try
                {
                    if( snapshot == null )
                    {
                        snapshot = MemProfiler.FastInternalSnapshot( true );
                        localAssertSnapshot = true;
                    }

                    if( !UnsafeNativeMethods.AssertNoInstancesOfTypes(
                        snapshot.SnapshotId, CreateApiTypesString( types ), false, includeSubclasses, 0, callStackId, title, typesText, false ) )
                    {
                        SetMemoryLeakDetected();
                        return false;
                    }
                }
                finally
                {
                    if( localAssertSnapshot )
                        snapshot?.Dispose();
                }

                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// A null array is passed on to CreateApiTypesString(string[]), which indexes it directly.
        /// </summary>
        private static bool NoInstancesCore( string[] types, int callStackId )
        {
            if( MemProfiler.IsProfiling )
            {
                string title = "NoInstances of Type(s)";
                string typesText = CreateTypesString( types );

                MemSnapshot snapshot = CurrAssertionsSnapShot;
                bool localSnapshot = false;

                try
                {
                    if( snapshot == null )
                    {
                        snapshot = MemProfiler.FastInternalSnapshot( true );
                        localSnapshot = true;
                    }

                    if( !UnsafeNativeMethods.AssertNoInstancesOfTypes(
                        snapshot.SnapshotId, CreateApiTypesString( types ), false, false, 0, callStackId, title, typesText, true ) )
                    {
                        SetMemoryLeakDetected();
                        return false;
                    }
                }
                finally
                {
                    if( localSnapshot )
                        snapshot?.Dispose();
                }

                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// Asserts that no new instances has been allocated since the last snapshot taken.
        /// </summary>
        /// <returns>True, if no new instances has been allocated in the current thread since the last snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances()
        {
            if( !MemProfiler.IsProfiling )
                return true;

            // Compares against the profiler's last snapshot and restricts the check to the calling
            // thread by default.
            return NoNewInstancesHelper(
                        MemProfiler.LastSnapShot,
                        false,
                        AssertionsThread.Caller,
                        UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="assertionsThread">Indicates for which thread(s) the assertion will be evaluated.</param>
        /// <returns>True, if no new instances has been allocated in the current thread since the last snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances( AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesHelper(
                        MemProfiler.LastSnapShot,
                        false,
                        assertionsThread,
                        UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of the specified type has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="type">The Type to check.</param>
        /// <returns>True, if no new instances of the specified type has been allocated in the current thread since the last snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances( Type type )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesHelper(
                    MemProfiler.LastSnapShot,
                    false,
                    type,
                    AssertionsThread.Caller,
                    false,
                    UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of the specified type has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="type">The Type to check.</param>
        /// <param name="includeSubclasses">Indicates if instances of sub-classes of the specified type should be included.</param>
        /// <returns>True, if no new instances of the specified type has been allocated in the current thread since the last snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances( Type type, bool includeSubclasses )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesHelper(
                    MemProfiler.LastSnapShot,
                    false,
                    type,
                    AssertionsThread.Caller,
                    includeSubclasses,
                    UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of the specified type has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="type">The Type to check.</param>
        /// <param name="includeSubclasses">Indicates if instances of sub-classes of the specified type should be included.</param>
        /// <param name="assertionsThread">Indicates for which thread(s) the assertion will be evaluated.</param>
        /// <returns>True, if no new instances of the specified type has been allocated in the current thread since the last snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances( Type type, bool includeSubclasses, AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesHelper(
                    MemProfiler.LastSnapShot,
                    false,
                    type,
                    assertionsThread,
                    includeSubclasses,
                    UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of the specified type has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="type">The Type to check.</param>
        /// <param name="assertionsThread">Indicates for which thread(s) the assertion will be evaluated.</param>
        /// <returns>True, if no new instances of the specified type has been allocated in the current thread since the last snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances( Type type, AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesHelper(
                    MemProfiler.LastSnapShot,
                    false,
                    type,
                    assertionsThread,
                    false,
                    UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of the specified type has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="type">The Type to check.</param>
        /// <returns>True, if no new instances of the specified type has been allocated in the current thread since the last snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances( string type )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesHelper(
                    MemProfiler.LastSnapShot,
                    false,
                    type,
                    AssertionsThread.Caller,
                    UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of the specified type has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="type">The Type to check.</param>
        /// <param name="assertionsThread">Indicates for which thread(s) the assertion will be evaluated.</param>
        /// <returns>True, if no new instances of the specified type has been allocated in the current thread since the last snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances( string type, AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesHelper(
                    MemProfiler.LastSnapShot,
                    false,
                    type,
                    assertionsThread,
                    UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of the specified types has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="types">A list of the types to check.</param>
        /// <returns>True, if no new instances of any of the specified types has been allocated in the current thread since the last snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances( Type[] types )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesHelper(
                    MemProfiler.LastSnapShot,
                    false,
                    types,
                    AssertionsThread.Caller,
                    false,
                    UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of the specified types has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="types">A list of the types to check.</param>
        /// <param name="includeSubclasses">Should subclasses to the specified types be included?</param>
        /// <returns>True, if no new instances of any of the specified types has been allocated in the current thread since the last snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances( Type[] types, bool includeSubclasses )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesHelper(
                    MemProfiler.LastSnapShot,
                    false,
                    types,
                    AssertionsThread.Caller,
                    includeSubclasses,
                    UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of the specified types has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="types">A list of the types to check.</param>
        /// <param name="includeSubclasses">Should subclasses to the specified types be included?</param>
        /// <param name="assertionsThread">Indicates for which thread(s) the assertion will be evaluated.</param>
        /// <returns>True, if no new instances of any of the specified types has been allocated in the current thread since the last snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances( Type[] types, bool includeSubclasses, AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesHelper(
                    MemProfiler.LastSnapShot,
                    false,
                    types,
                    assertionsThread,
                    includeSubclasses,
                    UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of the specified types has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="types">A list of the types to check.</param>
        /// <param name="assertionsThread">Indicates for which thread(s) the assertion will be evaluated.</param>
        /// <returns>True, if no new instances of any of the specified types has been allocated in the current thread since the last snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances( Type[] types, AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesHelper(
                    MemProfiler.LastSnapShot,
                    false,
                    types,
                    assertionsThread,
                    false,
                    UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of the specified types has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="types">A list of the types to check.</param>
        /// <returns>True, if no new instances of any of the specified types has been allocated in the current thread since the last snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances( string[] types )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesHelper(
                    MemProfiler.LastSnapShot,
                    false,
                    types,
                    AssertionsThread.Caller,
                    UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of the specified types has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="types">A list of the types to check.</param>
        /// <param name="assertionsThread">Indicates for which thread(s) the assertion will be evaluated.</param>
        /// <returns>True, if no new instances of any of the specified types has been allocated in the current thread since the last snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances( string[] types, AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesHelper(
                    MemProfiler.LastSnapShot,
                    false,
                    types,
                    assertionsThread,
                    UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances has been allocated since the specified snapshot.
        /// </summary>
        /// <returns>True, if no new instances has been allocated since the specified snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances( MemSnapshot comparisonSnapshot )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            // With an explicit snapshot, comparisonSpecified is true, which only changes the
            // message to "since specified snapshot".
            return NoNewInstancesHelper(
                        comparisonSnapshot,
                        true,
                        AssertionsThread.Caller,
                        UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances has been allocated since the specified snapshot.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare the current allocation count with.</param>
        /// <param name="assertionsThread">Indicates for which thread(s) the assertion will be evaluated.</param>
        /// <returns>True, if no new instances has been allocated since the specified snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances( MemSnapshot comparisonSnapshot, AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesHelper(
                        comparisonSnapshot,
                        true,
                        assertionsThread,
                        UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of the specified type has been allocated since the specified snapshot.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare the current allocation count with.</param>
        /// <param name="type">The Type to check.</param>
        /// <returns>True, if no new instances of the specified type has been allocated since the specified snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances( MemSnapshot comparisonSnapshot, Type type )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesHelper(
                        comparisonSnapshot,
                        true,
                        type,
                        AssertionsThread.Caller,
                        false,
                        UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of the specified type has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare the current allocation count with.</param>
        /// <param name="type">The Type to check.</param>
        /// <param name="includeSubclasses">Indicates if instances of sub-classes of the specified type should be included.</param>
        /// <returns>True, if no new instances of the specified type has been allocated since the specified snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances( MemSnapshot comparisonSnapshot, Type type, bool includeSubclasses )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesHelper(
                    comparisonSnapshot,
                    true,
                    type,
                    AssertionsThread.Caller,
                    includeSubclasses,
                    UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of the specified type has been allocated since the specified snapshot.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare the current allocation count with.</param>
        /// <param name="type">The Type to check.</param>
        /// <param name="includeSubClasses">Indicates if instances of sub-classes of the specified type should be included.</param>
        /// <param name="assertionsThread">Indicates for which thread(s) the assertion will be evaluated.</param>
        /// <returns>True, if no new instances of the specified type has been allocated since the specified snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances( MemSnapshot comparisonSnapshot, Type type, bool includeSubClasses, AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesHelper(
                    comparisonSnapshot,
                    true,
                    type,
                    assertionsThread,
                    includeSubClasses,
                    UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of the specified type has been allocated since the specified snapshot.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare the current allocation count with.</param>
        /// <param name="type">The Type to check.</param>
        /// <param name="assertionsThread">Indicates for which thread(s) the assertion will be evaluated.</param>
        /// <returns>True, if no new instances of the specified type has been allocated since the specified snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances( MemSnapshot comparisonSnapshot, Type type, AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesHelper(
                    comparisonSnapshot,
                    true,
                    type,
                    assertionsThread,
                    false,
                    UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of the specified type has been allocated since the specified snapshot.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare the current allocation count with.</param>
        /// <param name="type">The Type to check.</param>
        /// <returns>True, if no new instances of the specified type has been allocated since the specified snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances( MemSnapshot comparisonSnapshot, string type )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesHelper(
                    comparisonSnapshot,
                    true,
                    type,
                    AssertionsThread.Caller,
                    UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of the specified type has been allocated since the specified snapshot.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare the current allocation count with.</param>
        /// <param name="type">The Type to check.</param>
        /// <param name="assertionsThread">Indicates for which thread(s) the assertion will be evaluated.</param>
        /// <returns>True, if no new instances of the specified type has been allocated since the specified snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances( MemSnapshot comparisonSnapshot, string type, AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesHelper(
                    comparisonSnapshot,
                    true,
                    type,
                    assertionsThread,
                    UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of the specified types has been allocated since the specified snapshot.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare the current allocation count with.</param>
        /// <param name="types">A list of the types to check.</param>
        /// <returns>True, if no new instances of any of the specified types has been allocated since the specified snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances( MemSnapshot comparisonSnapshot, Type[] types )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesHelper(
                    comparisonSnapshot,
                    true,
                    types,
                    AssertionsThread.Caller,
                    false,
                    UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of the specified types has been allocated since the specified snapshot.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare the current allocation count with.</param>
        /// <param name="types">A list of the types to check.</param>
        /// <param name="includeSubclasses">Should subclasses to the specified types be included?</param>
        /// <returns>True, if no new instances of any of the specified types has been allocated since the specified snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances( MemSnapshot comparisonSnapshot, Type[] types, bool includeSubclasses )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesHelper(
                    comparisonSnapshot,
                    true,
                    types,
                    AssertionsThread.Caller,
                    includeSubclasses,
                    UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of the specified types has been allocated since the specified snapshot.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare the current allocation count with.</param>
        /// <param name="types">A list of the types to check.</param>
        /// <param name="includeSubclasses">Should subclasses to the specified types be included?</param>
        /// <param name="assertionsThread">Indicates for which thread(s) the assertion will be evaluated.</param>
        /// <returns>True, if no new instances of any of the specified types has been allocated since the specified snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances( MemSnapshot comparisonSnapshot, Type[] types, bool includeSubclasses, AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesHelper(
                    comparisonSnapshot,
                    true,
                    types,
                    assertionsThread,
                    includeSubclasses,
                    UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of the specified types has been allocated since the specified snapshot.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare the current allocation count with.</param>
        /// <param name="types">A list of the types to check.</param>
        /// <param name="assertionsThread">Indicates for which thread(s) the assertion will be evaluated.</param>
        /// <returns>True, if no new instances of any of the specified types has been allocated since the specified snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances( MemSnapshot comparisonSnapshot, Type[] types, AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesHelper(
                    comparisonSnapshot,
                    true,
                    types,
                    assertionsThread,
                    false,
                    UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of the specified types has been allocated since the specified snapshot.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare the current allocation count with.</param>
        /// <param name="types">A list of the types to check.</param>
        /// <returns>True, if no new instances of any of the specified types has been allocated since the specified snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstances( MemSnapshot comparisonSnapshot, string[] types )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesHelper(
                    comparisonSnapshot,
                    true,
                    types,
                    AssertionsThread.Caller,
                    UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// A check with no types is expressed as "except none": every new instance of any type
        /// counts.
        /// </summary>
        private static bool NoNewInstancesHelper(
          MemSnapshot sinceSnapshot,
          bool comparisonSpecified,
          AssertionsThread assertionsThread,
          int callStackId )
        {
            string title;
            // Only Caller and All are accepted. Any other enum value throws ArgumentException
            // before the profiler is called.
            switch( assertionsThread )
            {
                case AssertionsThread.Caller:
                    if( comparisonSpecified )
                        title = "NoNewInstances since specified snapshot in current thread.";
                    else
                        title = "NoNewInstances in current thread.";
                    break;
                case AssertionsThread.All:
                    if( comparisonSpecified )
                        title = "NoNewInstances since specified snapshot.";
                    else
                        title = "NoNewInstances.";
                    break;
                default:
                    throw new ArgumentException( "Invalid value supplied for assertionsThread", nameof( assertionsThread ) );
            }

            return NoNewInstancesExceptCore(
              sinceSnapshot,
              EmptyTypes,
              assertionsThread == AssertionsThread.Caller,
              false,
              callStackId,
              title,
              "" );
        }

        /// <summary>
        /// Shared empty array, used as the type list when a null array is passed.
        /// </summary>
        private static readonly Type[] EmptyTypes = Type.EmptyTypes;

        private static bool NoNewInstancesHelper(
          MemSnapshot comparisonSnapshot,
          bool snapshotSpecified,
          Type type,
          AssertionsThread assertionsThread,
          bool includeSubclasses,
          int callStackId )
        {
            string title;
            switch( assertionsThread )
            {
                case AssertionsThread.Caller:
                    if( snapshotSpecified )
                        title = includeSubclasses ? "NoNewInstances of Type (including subclasses), since specified snapshot in current thread."
                                                  : "NoNewInstances of Type, since specified snapshot in current thread.";
                    else
                        title = includeSubclasses ? "NoNewInstances of Type (including subclasses), in current thread."
                                                  : "NoNewInstances of Type, in current thread.";
                    break;
                case AssertionsThread.All:
                    if( snapshotSpecified )
                        title = includeSubclasses ? "NoNewInstances of Type (including subclasses), since specified snapshot."
                                                  : "NoNewInstances of Type, since specified snapshot.";
                    else
                        title = includeSubclasses ? "NoNewInstances of Type (including subclasses)."
                                                  : "NoNewInstances of Type.";
                    break;
                default:
                    throw new ArgumentException( "Invalid value supplied for assertionsThread", nameof( assertionsThread ) );
            }

            return NoNewInstancesCore(
              comparisonSnapshot,
              type,
              assertionsThread == AssertionsThread.Caller,
              includeSubclasses,
              callStackId,
              title,
              CreateTypeString( type ) );
        }

        private static bool NoNewInstancesHelper(
          MemSnapshot comparisonSnapshot,
          bool snapshotSpecified,
          string type,
          AssertionsThread assertionsThread,
          int callStackId )
        {
            string title;
            switch( assertionsThread )
            {
                case AssertionsThread.Caller:
                    title = snapshotSpecified ? "NoNewInstances of Type, since specified snapshot in current thread."
                                              : "NoNewInstances of Type, in current thread.";
                    break;
                case AssertionsThread.All:
                    title = snapshotSpecified ? "NoNewInstances of Type, since specified snapshot."
                                              : "NoNewInstances of Type.";
                    break;
                default:
                    throw new ArgumentException( "Invalid value supplied for assertionsThread", nameof( assertionsThread ) );
            }

            return NoNewInstancesCore(
                comparisonSnapshot,
                type,
                assertionsThread == AssertionsThread.Caller,
                callStackId,
                title );
        }

        private static bool NoNewInstancesHelper(
          MemSnapshot comparisonSnapshot,
          bool snapshotSpecified,
          Type[] types,
          AssertionsThread assertionsThread,
          bool includeSubclasses,
          int callStackId )
        {
            // A null array is treated as empty. An empty Type array goes to the multi-type path,
            // not to the no-types overload.
            if( types == null )
                types = EmptyTypes;

            // A one-element array is routed to the single-type helper, so its message reads "Type"
            // rather than "Types".
            if( types.Length == 1 )
                return NoNewInstancesHelper( comparisonSnapshot, snapshotSpecified, types[ 0 ], assertionsThread, includeSubclasses, callStackId );
            else
            {
                string title;
                switch( assertionsThread )
                {
                    case AssertionsThread.Caller:
                        if( snapshotSpecified )
                            title = includeSubclasses ? "NoNewInstances of Types (including subclasses), since specified snapshot in current thread."
                                                      : "NoNewInstances of Types, since specified snapshot in current thread.";
                        else
                            title = includeSubclasses ? "NoNewInstances of Types (including subclasses), in current thread."
                                                      : "NoNewInstances of Types, in current thread.";
                        break;
                    case AssertionsThread.All:
                        if( snapshotSpecified )
                            title = includeSubclasses ? "NoNewInstances of Types (including subclasses), since specified snapshot."
                                                      : "NoNewInstances of Types, since specified snapshot.";
                        else
                            title = includeSubclasses ? "NoNewInstances of Types (including subclasses)."
                                                      : "NoNewInstances of Types.";
                        break;
                    default:
                        throw new ArgumentException( "Invalid value supplied for assertionsThread", nameof( assertionsThread ) );
                }

                return NoNewInstancesCore(
                    comparisonSnapshot,
                    types,
                    assertionsThread == AssertionsThread.Caller,
                    includeSubclasses,
                    callStackId,
                    title,
                    CreateTypesString( types ) );
            }
        }

        private static readonly string[] EmptyTypeNames = Array.Empty<string>();

        private static bool NoNewInstancesHelper(
          MemSnapshot comparisonSnapshot,
          bool snapshotSpecified,
          string[] types,
          AssertionsThread assertionsThread,
          int callStackId )
        {

            if( types == null )
                types = EmptyTypeNames;

            // As with Type arrays, a single name goes through the single-name helper for singular
            // wording.
            if( types.Length == 1 )
                return NoNewInstancesHelper( comparisonSnapshot, snapshotSpecified, types[ 0 ], assertionsThread, callStackId );
            else
            {
                string title;
                switch( assertionsThread )
                {
                    case AssertionsThread.Caller:
                        title = snapshotSpecified ? "NoNewInstances of Types, since specified snapshot in current thread."
                                                  : "NoNewInstances of Types, in current thread.";
                        break;
                    case AssertionsThread.All:
                        title = snapshotSpecified ? "NoNewInstances of Types, since specified snapshot."
                                                  : "NoNewInstances of Types.";
                        break;
                    default:
                        throw new ArgumentException( "Invalid value supplied for assertionsThread", nameof( assertionsThread ) );
                }

                return NoNewInstancesCore(
                    comparisonSnapshot,
                    types,
                    assertionsThread == AssertionsThread.Caller,
                    callStackId,
                    title,
                    CreateTypesString( types ) );
            }
        }

        /// <summary>
        /// Checks for instances created since comparisonSnapshot. The comparison snapshot must not
        /// be null, since its id is read directly. A snapshot taken here is disposed even when the
        /// native call throws.
        /// </summary>
        private static bool NoNewInstancesCore(
          MemSnapshot comparisonSnapshot,
          Type type,
          bool thisThreadOnly,
          bool includeSubclasses,
          int callStackId,
          string assertionsText,
          string typeText )
        {
            if( MemProfiler.IsProfiling )
            {
                MemSnapshot snapshot = CurrAssertionsSnapShot;
                bool localAssertSnapshot = false;

                try
                {
                    if( snapshot == null )
                    {
                        snapshot = MemProfiler.FastInternalSnapshot( true );

                        localAssertSnapshot = true;
                    }

                    if( !UnsafeNativeMethods.AssertNoInstancesOfTypes(
                            snapshot.SnapshotId,
                            CreateApiTypeString( type ),
                            thisThreadOnly,
                            includeSubclasses,
                            comparisonSnapshot.SnapshotId,
                            callStackId,
                            assertionsText,
                            typeText,
                            false ) )
                    {
                        SetMemoryLeakDetected();
                        return false;
                    }
                }
                finally
                {
                    if( localAssertSnapshot )
                        snapshot?.Dispose();
                }

                return true;
            }
            else
                return true;
        }

        private static bool NoNewInstancesCore(
          MemSnapshot comparisonSnapshot,
          string type,
          bool thisThreadOnly,
          int callStackId,
          string assertionsText )
        {
            if( MemProfiler.IsProfiling )
            {
                MemSnapshot snapshot = CurrAssertionsSnapShot;
                bool localSnapshot = false;

                try
                {
                    if( snapshot == null )
                    {
                        snapshot = MemProfiler.FastInternalSnapshot( true );
                        localSnapshot = true;
                    }

                    // The formatted type string doubles as the message detail, and the last
                    // argument flags the name as user-supplied.
                    if( !UnsafeNativeMethods.AssertNoInstancesOfTypes(
                            snapshot.SnapshotId,
                            CreateApiTypeString( type ),
                            thisThreadOnly,
                            false,
                            comparisonSnapshot.SnapshotId,
                            callStackId,
                            assertionsText,
                            CreateTypeString( type ),
                            true ) )
                    {
                        SetMemoryLeakDetected();
                        return false;
                    }
                }
                finally
                {
                    if( localSnapshot )
                        snapshot?.Dispose();
                }

                return true;
            }
            else
                return true;
        }

        private static bool NoNewInstancesCore(
          MemSnapshot comparisonSnapshot,
          Type[] types,
          bool thisThreadOnly,
          bool includeSubclasses,
          int callStackId,
          string assertionsText,
          string typesText )
        {
            if( MemProfiler.IsProfiling )
            {
                MemSnapshot snapshot = CurrAssertionsSnapShot;
                bool localSnapshot = false;

                try
                {
                    if( snapshot == null )
                    {
                        snapshot = MemProfiler.FastInternalSnapshot( true );
                        localSnapshot = true;
                    }

                    if( !UnsafeNativeMethods.AssertNoInstancesOfTypes(
                            snapshot.SnapshotId,
                            CreateApiTypesString( types ),
                            thisThreadOnly,
                            includeSubclasses,
                            comparisonSnapshot.SnapshotId,
                            callStackId,
                            assertionsText,
                            typesText,
                            false ) )
                    {
                        SetMemoryLeakDetected();
                        return false;
                    }
                }
                finally
                {
                    if( localSnapshot )
                        snapshot?.Dispose();
                }

                return true;
            }
            else
                return true;
        }

        private static bool NoNewInstancesCore(
            MemSnapshot comparisonSnapshot,
            string[] types,
            bool thisThreadOnly,
            int callStackId,
            string assertionsText,
            string typesText )
        {
            if( MemProfiler.IsProfiling )
            {
                MemSnapshot snapshot = CurrAssertionsSnapShot;
                bool localSnapshot = false;

                try
                {
                    if( snapshot == null )
                    {
                        snapshot = MemProfiler.FastInternalSnapshot( true );
                        localSnapshot = true;
                    }

                    if( !UnsafeNativeMethods.AssertNoInstancesOfTypes(
                            snapshot.SnapshotId,
                            CreateApiTypesString( types ),
                            thisThreadOnly,
                            false,
                            comparisonSnapshot.SnapshotId,
                            callStackId,
                            assertionsText,
                            typesText,
                            true ) )
                    {
                        SetMemoryLeakDetected();
                        return false;
                    }
                }
                finally
                {
                    if( localSnapshot )
                        snapshot?.Dispose();
                }

                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// Asserts that no new instances of other types than the specified type has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="type">The Type to ignore.</param>
        /// <returns>True, if no new instances of other types than specified type has been allocated in the current thread since the last snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstancesExcept( Type type )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesExceptHelper(
                    MemProfiler.LastSnapShot,
                    false,
                    type,
                    AssertionsThread.Caller,
                    false,
                    UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of other types than the specified type has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="type">The Type to ignore.</param>
        /// <param name="includeSubclasses">Indicates if instances of sub-classes of the specified type should be ignored.</param>
        /// <returns>True, if no new instances of other types than specified type has been allocated in the current thread since the last snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstancesExcept( Type type, bool includeSubclasses )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesExceptHelper(
                    MemProfiler.LastSnapShot,
                    false,
                    type,
                    AssertionsThread.Caller,
                    includeSubclasses,
                    UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of other types than the specified type has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="type">The Type to ignore.</param>
        /// <param name="includeSubclasses">Indicates if instances of sub-classes of the specified type should be ignored.</param>
        /// <param name="assertionsThread">Indicates for which thread(s) the assertion will be evaluated.</param>
        /// <returns>True, if no new instances of other types than specified type has been allocated in the current thread since the last snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstancesExcept( Type type, bool includeSubclasses, AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesExceptHelper(
                        MemProfiler.LastSnapShot,
                        false,
                        type,
                        assertionsThread,
                        includeSubclasses,
            UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of other types than the specified type has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="type">The Type to ignore.</param>
        /// <param name="assertionsThread">Indicates for which thread(s) the assertion will be evaluated.</param>
        /// <returns>True, if no new instances of other types than specified type has been allocated in the current thread since the last snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstancesExcept( Type type, AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesExceptHelper(
                        MemProfiler.LastSnapShot,
                        false,
                        type,
                        assertionsThread,
                        false,
                        UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of other types than the specified type has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="type">The Type to ignore.</param>
        /// <returns>True, if no new instances of other types than specified type has been allocated in the current thread since the last snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstancesExcept( string type )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesExceptHelper(
                        MemProfiler.LastSnapShot,
                        false,
                        type,
                        AssertionsThread.Caller,
                        UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of other types than the specified type has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="type">The Type to ignore.</param>
        /// <param name="assertionsThread">Indicates for which thread(s) the assertion will be evaluated.</param>
        /// <returns>True, if no new instances of other types than specified type has been allocated in the current thread since the last snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstancesExcept( string type, AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesExceptHelper(
                        MemProfiler.LastSnapShot,
                        false,
                        type,
                        assertionsThread,
                        UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of other types than the specified types has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="types">A list of the types to ignore.</param>
        /// <returns>True, if no new instances of other types than the specified types has been allocated in the current thread since the last snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstancesExcept( Type[] types )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesExceptHelper(
                    MemProfiler.LastSnapShot,
                    false,
                    types,
                    AssertionsThread.Caller,
                    false,
                    UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of other types than the specified types has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="types">A list of the types to ignore.</param>
        /// <param name="includeSubclasses">Should subclasses to the specified types be ignored?</param>
        /// <returns>True, if no new instances of other types than the specified types has been allocated in the current thread since the last snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstancesExcept( Type[] types, bool includeSubclasses )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesExceptHelper(
                    MemProfiler.LastSnapShot,
                    false,
                    types,
                    AssertionsThread.Caller,
                    includeSubclasses,
                    UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of other types than the specified types has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="types">A list of the types to ignore.</param>
        /// <param name="includeSubclasses">Should subclasses to the specified types be ignored?</param>
        /// <param name="assertionsThread">Indicates for which thread(s) the assertion will be evaluated.</param>
        /// <returns>True, if no new instances of other types than the specified types has been allocated in the current thread since the last snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstancesExcept( Type[] types, bool includeSubclasses, AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesExceptHelper(
                        MemProfiler.LastSnapShot,
                        false,
                        types,
                        assertionsThread,
                        includeSubclasses,
                        UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of other types than the specified types has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="types">A list of the types to ignore.</param>
        /// <param name="assertionsThread">Indicates for which thread(s) the assertion will be evaluated.</param>
        /// <returns>True, if no new instances of other types than the specified types has been allocated in the current thread since the last snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstancesExcept( Type[] types, AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesExceptHelper(
                        MemProfiler.LastSnapShot,
                        false,
                        types,
                        assertionsThread,
                        false,
                        UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of other types than the specified types has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="types">A list of the types to ignore.</param>
        /// <returns>True, if no new instances of other types than the specified types has been allocated in the current thread since the last snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstancesExcept( string[] types )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesExceptHelper(
                        MemProfiler.LastSnapShot,
                        false,
                        types,
                        AssertionsThread.Caller,
                        UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of other types than the specified types has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="types">A list of the types to ignore.</param>
        /// <param name="assertionsThread">Indicates for which thread(s) the assertion will be evaluated.</param>
        /// <returns>True, if no new instances of other types than the specified types has been allocated in the current thread since the last snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstancesExcept( string[] types, AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesExceptHelper(
                        MemProfiler.LastSnapShot,
                        false,
                        types,
                        assertionsThread,
                        UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of other types than the specified type has been allocated since the specified snapshot.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare the current allocation count with.</param>
        /// <param name="type">The Type to ignore.</param>
        /// <returns>True, if no new instances of other types than specified type has been allocated since the specified snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstancesExcept( MemSnapshot comparisonSnapshot, Type type )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesExceptHelper(
                        comparisonSnapshot,
                        true,
                        type,
                        AssertionsThread.Caller,
                        false,
                        UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of other types than the specified type has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare the current allocation count with.</param>
        /// <param name="type">The Type to ignore.</param>
        /// <param name="includeSubclasses">Indicates if instances of sub-classes of the specified type should be ignored.</param>
        /// <returns>True, if no new instances of other types than specified type has been allocated since the specified snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstancesExcept( MemSnapshot comparisonSnapshot, Type type, bool includeSubclasses )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesExceptHelper(
                        comparisonSnapshot,
                        true,
                        type,
                        AssertionsThread.Caller,
                        includeSubclasses,
                        UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of other types than the specified type has been allocated since the specified snapshot.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare the current allocation count with.</param>
        /// <param name="type">The Type to ignore.</param>
        /// <param name="includeSubClasses">Indicates if instances of sub-classes of the specified type should be ignored.</param>
        /// <param name="assertionsThread">Indicates for which thread(s) the assertion will be evaluated.</param>
        /// <returns>True, if no new instances of other types than specified type has been allocated since the specified snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstancesExcept( MemSnapshot comparisonSnapshot, Type type, bool includeSubClasses, AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesExceptHelper(
                        comparisonSnapshot,
                        true,
                        type,
                        assertionsThread,
                        includeSubClasses,
                        UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of other types than the specified type has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare the current allocation count with.</param>
        /// <param name="type">The Type to ignore.</param>
        /// <returns>True, if no new instances of other types than specified type has been allocated since the specified snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstancesExcept( MemSnapshot comparisonSnapshot, Type type, AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesExceptHelper(
                        comparisonSnapshot,
                        true,
                        type,
                        assertionsThread,
                        false,
                        UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of other types than the specified type has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare the current allocation count with.</param>
        /// <param name="type">The Type to ignore.</param>
        /// <returns>True, if no new instances of other types than specified type has been allocated since the specified snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstancesExcept( MemSnapshot comparisonSnapshot, string type )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesExceptHelper(
                        comparisonSnapshot,
                        true,
                        type,
            AssertionsThread.Caller,
            UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of other types than the specified type has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare the current allocation count with.</param>
        /// <param name="type">The Type to ignore.</param>
        /// <param name="assertionsThread">Indicates for which thread(s) the assertion will be evaluated.</param>
        /// <returns>True, if no new instances of other types than specified type has been allocated since the specified snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstancesExcept( MemSnapshot comparisonSnapshot, string type, AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesExceptHelper(
                        comparisonSnapshot,
                        true,
                        type,
                        assertionsThread,
                        UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of other types than the specified type has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare the current allocation count with.</param>
        /// <param name="types">A list of the types to ignore.</param>
        /// <returns>True, if no new instances of other types than the specified type has been allocated since the specified snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstancesExcept( MemSnapshot comparisonSnapshot, Type[] types )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesExceptHelper(
                        comparisonSnapshot,
                        true,
                        types,
                        AssertionsThread.Caller,
                        false,
                        UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of other types than the specified type has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare the current allocation count with.</param>
        /// <param name="types">A list of the types to ignore.</param>
        /// <param name="includeSubclasses">Should subclasses to the specified types be ignored?</param>
        /// <returns>True, if no new instances of other types than the specified type has been allocated since the specified snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstancesExcept( MemSnapshot comparisonSnapshot, Type[] types, bool includeSubclasses )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesExceptHelper(
                        comparisonSnapshot,
                        true,
                        types,
                        AssertionsThread.Caller,
                        includeSubclasses,
                        UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of other types than the specified type has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare the current allocation count with.</param>
        /// <param name="types">A list of the types to ignore.</param>
        /// <param name="includeSubclasses">Should subclasses to the specified types be ignored?</param>
        /// <param name="assertionsThread">Indicates for which thread(s) the assertion will be evaluated.</param>
        /// <returns>True, if no new instances of other types than the specified type has been allocated since the specified snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstancesExcept( MemSnapshot comparisonSnapshot, Type[] types, bool includeSubclasses, AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesExceptHelper(
                        comparisonSnapshot,
                        true,
                        types,
                        assertionsThread,
                        includeSubclasses,
                        UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of other types than the specified type has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare the current allocation count with.</param>
        /// <param name="types">A list of the types to ignore.</param>
        /// <param name="assertionsThread">Indicates for which thread(s) the assertion will be evaluated.</param>
        /// <returns>True, if no new instances of other types than the specified type has been allocated since the specified snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstancesExcept( MemSnapshot comparisonSnapshot, Type[] types, AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesExceptHelper(
                        comparisonSnapshot,
                        true,
                        types,
                        assertionsThread,
                        false,
                        UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of other types than the specified types has been allocated since the specified snapshot.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare the current allocation count with.</param>
        /// <param name="types">A list of the types to ignore.</param>
        /// <returns>True, if no new instances of other types than the specified types has been allocated since the specified snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstancesExcept( MemSnapshot comparisonSnapshot, string[] types )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesExceptHelper(
                        comparisonSnapshot,
                        true,
                        types,
                        AssertionsThread.Caller,
                        UnsafeNativeMethods.GetCallStackId() );
        }

        /// <summary>
        /// Asserts that no new instances of other types than the specified types has been allocated since the last snapshot taken.
        /// </summary>
        /// <param name="comparisonSnapshot">The snapshot to compare the current allocation count with.</param>
        /// <param name="types">A list of the types to ignore.</param>
        /// <param name="assertionsThread">Indicates for which thread(s) the assertion will be evaluated.</param>
        /// <returns>True, if no new instances of other types than the specified types has been allocated since the specified snapshot.</returns>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static bool NoNewInstancesExcept( MemSnapshot comparisonSnapshot, string[] types, AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return NoNewInstancesExceptHelper(
                        comparisonSnapshot,
                        true,
                        types,
                        assertionsThread,
                        UnsafeNativeMethods.GetCallStackId() );
        }

        private static bool NoNewInstancesExceptHelper(
          MemSnapshot comparisonSnapshot,
          bool comparisonSpecified,
          Type type,
          AssertionsThread assertionsThread,
          bool includeSubclasses,
          int callStackId )
        {
            string title;
            switch( assertionsThread )
            {
                case AssertionsThread.Caller:
                    if( comparisonSpecified )
                        title = includeSubclasses ? "NoNewInstancesExcept of Type (including subclasses), since specified snapshot in current thread."
                                                  : "NoNewInstancesExcept of Type, since specified snapshot in current thread.";
                    else
                        title = includeSubclasses ? "NoNewInstancesExcept of Type (including subclasses), in current thread."
                                                  : "NoNewInstancesExcept of Type, in current thread.";
                    break;
                case AssertionsThread.All:
                    if( comparisonSpecified )
                        title = includeSubclasses ? "NoNewInstancesExcept of Type (including subclasses), since specified snapshot."
                                                  : "NoNewInstancesExcept of Type, since specified snapshot.";
                    else
                        title = includeSubclasses ? "NoNewInstancesExcept of Type (including subclasses)."
                                                  : "NoNewInstancesExcept of Type.";
                    break;
                default:
                    throw new ArgumentException( "Invalid value supplied for assertionsThread", nameof( assertionsThread ) );
            }

            return NoNewInstancesExceptCore(
              comparisonSnapshot,
              type,
              assertionsThread == AssertionsThread.Caller,
              includeSubclasses,
              callStackId,
              title,
              CreateTypeString( type ) );
        }

        private static bool NoNewInstancesExceptHelper(
          MemSnapshot comparisonSnapshot,
          bool comparisonSpecified,
          string type,
          AssertionsThread assertionsThread,
          int callStackId )
        {
            string title;
            switch( assertionsThread )
            {
                case AssertionsThread.Caller:
                    title = comparisonSpecified ? "NoNewInstancesExcept of Type, since specified snapshot in current thread."
                                              : "NoNewInstancesExcept of Type, in current thread.";
                    break;
                case AssertionsThread.All:
                    title = comparisonSpecified ? "NoNewInstancesExcept of Type, since specified snapshot."
                                              : "NoNewInstancesExcept of Type.";
                    break;
                default:
                    throw new ArgumentException( "Invalid value supplied for assertionsThread", nameof( assertionsThread ) );
            }

            return NoNewInstancesExceptCore(
                comparisonSnapshot,
                type,
                assertionsThread == AssertionsThread.Caller,
                callStackId,
                title );
        }

        private static bool NoNewInstancesExceptHelper(
          MemSnapshot comparisonSnapshot,
          bool comparisonSpecified,
          Type[] types,
          AssertionsThread assertionsThread,
          bool includeSubclasses,
          int callStackId )
        {
            if( types == null )
                types = EmptyTypes;

            if( types.Length == 1 )
                return NoNewInstancesExceptHelper( comparisonSnapshot, comparisonSpecified, types[ 0 ], assertionsThread, includeSubclasses, callStackId );
            else
            {
                string title;
                switch( assertionsThread )
                {
                    case AssertionsThread.Caller:
                        if( comparisonSpecified )
                            title = includeSubclasses ? "NoNewInstancesExcept of Types (including subclasses), since specified snapshot in current thread."
                                                      : "NoNewInstancesExcept of Types, since specified snapshot in current thread.";
                        else
                            title = includeSubclasses ? "NoNewInstancesExcept of Types (including subclasses), in current thread."
                                                      : "NoNewInstancesExcept of Types, in current thread.";
                        break;
                    case AssertionsThread.All:
                        if( comparisonSpecified )
                            title = includeSubclasses ? "NoNewInstancesExcept of Types (including subclasses), since specified snapshot."
                                                      : "NoNewInstancesExcept of Types, since specified snapshot.";
                        else
                            title = includeSubclasses ? "NoNewInstancesExcept of Types (including subclasses)."
                                                      : "NoNewInstancesExcept of Types.";
                        break;
                    default:
                        throw new ArgumentException( "Invalid value supplied for assertionsThread", nameof( assertionsThread ) );
                }

                return NoNewInstancesExceptCore(
                    comparisonSnapshot,
                    types,
                    assertionsThread == AssertionsThread.Caller,
                    includeSubclasses,
                    callStackId,
                    title,
                    CreateTypesString( types ) );
            }
        }

        private static bool NoNewInstancesExceptHelper(
          MemSnapshot comparisonSnapshot,
          bool comparisonSpecified,
          string[] types,
          AssertionsThread assertionsThread,
          int callStackId )
        {
            if( types == null )
                types = EmptyTypeNames;

            if( types.Length == 1 )
                return NoNewInstancesExceptHelper( comparisonSnapshot, comparisonSpecified, types[ 0 ], assertionsThread, callStackId );
            else
            {
                string title;
                switch( assertionsThread )
                {
                    case AssertionsThread.Caller:
                        title = comparisonSpecified ? "NoNewInstancesExcept of Types, since specified snapshot in current thread."
                                                  : "NoNewInstancesExcept of Types, in current thread.";
                        break;
                    case AssertionsThread.All:
                        title = comparisonSpecified ? "NoNewInstancesExcept of Types, since specified snapshot."
                                                  : "NoNewInstancesExcept of Types.";
                        break;
                    default:
                        throw new ArgumentException( "Invalid value supplied for assertionsThread", nameof( assertionsThread ) );
                }

                return NoNewInstancesExceptCore(
                    comparisonSnapshot,
                    types,
                    assertionsThread == AssertionsThread.Caller,
                    callStackId,
                    title,
                    CreateTypesString( types ) );
            }
        }

        /// <summary>
        /// Same flow as NoNewInstancesCore, but checks that every type other than the listed ones
        /// has no new instances. A snapshot taken here is disposed when the check ends.
        /// </summary>
        private static bool NoNewInstancesExceptCore(
          MemSnapshot comparisonSnapshot,
          Type type,
          bool thisThreadOnly,
          bool includeSubclasses,
          int callStackId,
          string assertionsText,
          string typeText )
        {
            if( MemProfiler.IsProfiling )
            {
                MemSnapshot snapshot = CurrAssertionsSnapShot;
                bool localSnapshot = false;

                try
                {
                    if( snapshot == null )
                    {
                        snapshot = MemProfiler.FastInternalSnapshot( true );
                        localSnapshot = true;
                    }

                    string types = CreateApiTypeString( type );

                    // The inverted check. Listed types, with their subclasses when
                    // includeSubclasses is set, are excluded and every other type is checked.
                    if( !UnsafeNativeMethods.AssertNoInstancesExceptOfTypes(
                        snapshot.SnapshotId,
                        types,
                        thisThreadOnly,
                        includeSubclasses,
                        comparisonSnapshot.SnapshotId,
                        callStackId,
                        assertionsText,
                        typeText,
                        false ) )
                    {
                        SetMemoryLeakDetected();
                        return false;
                    }
                }
                finally
                {
                    if( localSnapshot )
                        snapshot?.Dispose();
                }

                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// The single-name form of the except check. The name is passed as user text, so it is
        /// matched by name rather than by runtime type.
        /// </summary>
        private static bool NoNewInstancesExceptCore(
            MemSnapshot comparisonSnapshot,
            string type,
            bool thisThreadOnly,
            int callStackId,
            string assertionsText )
        {
            if( MemProfiler.IsProfiling )
            {
                MemSnapshot snapshot = CurrAssertionsSnapShot;
                bool localSnapshot = false;

                try
                {
                    if( snapshot == null )
                    {
                        snapshot = MemProfiler.FastInternalSnapshot( true );
                        localSnapshot = true;
                    }

                    if( !UnsafeNativeMethods.AssertNoInstancesExceptOfTypes(
                        snapshot.SnapshotId,
                        CreateApiTypeString( type ),
                        thisThreadOnly,
                        false,
                        comparisonSnapshot.SnapshotId,
                        callStackId,
                        assertionsText,
                        CreateTypeString( type ),
                        true ) )
                    {
                        SetMemoryLeakDetected();
                        return false;
                    }
                }
                finally
                {
                    if( localSnapshot )
                        snapshot?.Dispose();
                }

                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// The Type[] form of the except check. A null or empty array means nothing is excluded.
        /// </summary>
        private static bool NoNewInstancesExceptCore(
            MemSnapshot comparisonSnapshot,
            Type[] types,
            bool thisThreadOnly,
            bool includeSubclasses,
            int callStackId,
            string assertionsText,
            string typesText )
        {
            if( MemProfiler.IsProfiling )
            {
                MemSnapshot snapshot = CurrAssertionsSnapShot;
                bool localSnapshot = false;

                try
                {
                    if( snapshot == null )
                    {
                        snapshot = MemProfiler.FastInternalSnapshot( true );
                        localSnapshot = true;
                    }

                    if( !UnsafeNativeMethods.AssertNoInstancesExceptOfTypes(
                        snapshot.SnapshotId,
                        CreateApiTypesString( types ),
                        thisThreadOnly,
                        includeSubclasses,
                        comparisonSnapshot.SnapshotId,
                        callStackId,
                        assertionsText,
                        typesText,
                        false ) )
                    {
                        SetMemoryLeakDetected();
                        return false;
                    }
                }
                finally
                {
                    if( localSnapshot )
                        snapshot?.Dispose();
                }

                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// The string[] form of the except check. The names are both formatted into the message and
        /// sent NUL-separated to the native call.
        /// </summary>
        private static bool NoNewInstancesExceptCore(
            MemSnapshot comparisonSnapshot,
            string[] types,
            bool thisThreadOnly,
            int callStackId,
            string assertionsText,
            string typesText )
        {
            if( MemProfiler.IsProfiling )
            {
                MemSnapshot snapshot = CurrAssertionsSnapShot;
                bool localSnapshot = false;

                try
                {
                    if( snapshot == null )
                    {
                        snapshot = MemProfiler.FastInternalSnapshot( true );
                        localSnapshot = true;
                    }

                    if( !UnsafeNativeMethods.AssertNoInstancesExceptOfTypes(
                        snapshot.SnapshotId,
                        CreateApiTypesString( types ),
                        thisThreadOnly,
                        false,
                        comparisonSnapshot.SnapshotId,
                        callStackId,
                        assertionsText,
                        typesText,
                        true ) )
                    {
                        SetMemoryLeakDetected();
                        return false;
                    }
                }
                finally
                {
                    if( localSnapshot )
                        snapshot?.Dispose();
                }

                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// Builds a native assertions definition from every entry, then evaluates it against the
        /// current snapshot. With forInitialization set, no snapshot is taken and nothing is
        /// evaluated; only the definition-building paths are exercised. Throws
        /// ArgumentNullException when assertionsDefinition is null.
        /// </summary>
        private static bool AssertImpl( MemSnapshot comparisonSnapshot, AssertionsDefinition assertionsDefinition, bool comparisonSpecified, AssertionsThread assertionsThread, bool forInitialization )
        {
            if( assertionsDefinition == null )
                throw new ArgumentNullException( nameof( assertionsDefinition ) );

            MemSnapshot snapshot = CurrAssertionsSnapShot;
            bool localAssertSnapshot = false;

            // A session snapshot from BeginAssertions is reused, so every assertion in one session
            // compares against the same state. Only a snapshot taken here is disposed in the
            // finally block.
            if( ( snapshot == null ) && !forInitialization )
            {
                snapshot = MemProfiler.FastInternalSnapshot( true );
                localAssertSnapshot = true;
            }

            try
            {
                // Entries are added to this handle in list order. Each Add*Entry call returns the
                // index that later per-type calls must use to attach types to that entry.
                IntPtr assertionsHandle = UnsafeNativeMethods.BeginAssertionsDefinition();

                List<AssertionsDefinition.Entry> entries = assertionsDefinition.GetEntries();

                foreach( AssertionsDefinition.Entry entry in entries )
                {
                    TypeSet set = entry.m_typeSet;
                    TypeSet.Entry[] setEntries = set.GetEntries();

                    string types;
                    bool hasAllow;
                    // The types text for a NoInstances or NoNewInstances entry also lists every
                    // allow or max entry in the same definition. The assertion message then shows
                    // what was exempted.
                    GetTypesText( entries, entry, set, out types, out hasAllow );

                    bool includeAll = set.IncludeAll;
                    // Stays InvalidAssertionIndex for MaxAllocations and MaxAllocatedBytes. Those
                    // entries receive their types through a profiler type set, so the per-type
                    // loop below is skipped for them.
                    uint assertionIndex = InvalidAssertionIndex;

                    switch( entry.m_assertionType )
                    {
                        case AssertionsDefinition.AssertionType.NoNewInstances:
                        case AssertionsDefinition.AssertionType.NoInstances:
                            {
                                string assertText = GetAssertionsText( entry.m_assertionType, hasAllow, assertionsThread == AssertionsThread.Caller, comparisonSpecified, set.IsSingleType, 0 );

                                assertionIndex = UnsafeNativeMethods.AddNoInstancesAssertionEntry( assertionsHandle, includeAll, assertText, types, entry.m_assertionType );
                            }
                            break;
                        case AssertionsDefinition.AssertionType.AllowNewInstances:
                        case AssertionsDefinition.AssertionType.AllowInstances:
                            assertionIndex = UnsafeNativeMethods.AddAllowAssertionEntry( assertionsHandle, includeAll, entry.m_assertionType );
                            break;
                        case AssertionsDefinition.AssertionType.MaxInstances:
                        case AssertionsDefinition.AssertionType.MaxBytes:
                        case AssertionsDefinition.AssertionType.MaxNewInstances:
                        case AssertionsDefinition.AssertionType.MaxNewBytes:
                            {
                                long maxValue = entry.m_maxValue;
                                string assertText = GetAssertionsText( entry.m_assertionType, false, assertionsThread == AssertionsThread.Caller, comparisonSpecified, set.IsSingleType, maxValue );

                                IntPtr intMaxValue;
                                // The native parameter is pointer sized. On a 32-bit process a
                                // long limit is narrowed before the cast, so it fits an IntPtr.
                                // Example: a limit of 5,000,000,000 is passed as 2,147,483,647.
                                if( IntPtr.Size == 4 )
                                {
                                    if( maxValue > Int32.MaxValue )
                                        intMaxValue = ( IntPtr ) Int32.MaxValue;
                                    else if( maxValue < Int32.MinValue )
                                        intMaxValue = ( IntPtr ) Int32.MaxValue;
                                    else
                                        intMaxValue = ( IntPtr ) maxValue;
                                }
                                else
                                    intMaxValue = ( IntPtr ) maxValue;

                                assertionIndex = UnsafeNativeMethods.AddMaxAssertionEntry( assertionsHandle, includeAll, assertText, types, entry.m_assertionType, intMaxValue );
                            }
                            break;
                        case AssertionsDefinition.AssertionType.MaxAllocations:
                        case AssertionsDefinition.AssertionType.MaxAllocatedBytes:
                            // The profiler type set is disposed after AddMaxAllocationsEntry
                            // returns. The native side receives only its id and text.
                            using( ProfilerTypeSet profilerTypeSet = ProfilerTypeSet.Create( set ) )
                            {
                                long maxValue = entry.m_maxValue;
                                string assertText = GetAssertionsText( entry.m_assertionType, false, assertionsThread == AssertionsThread.Caller, comparisonSpecified, set.IsSingleType, maxValue );

                                IntPtr intMaxValue;
                                if( IntPtr.Size == 4 )
                                {
                                    if( maxValue > Int32.MaxValue )
                                        intMaxValue = ( IntPtr ) Int32.MaxValue;
                                    else if( maxValue < Int32.MinValue )
                                        intMaxValue = ( IntPtr ) Int32.MaxValue;
                                    else
                                        intMaxValue = ( IntPtr ) maxValue;
                                }
                                else
                                    intMaxValue = ( IntPtr ) maxValue;

                                UnsafeNativeMethods.AddMaxAllocationsEntry(
                                    assertionsHandle,
                                    profilerTypeSet.TypeSetId,
                                    assertText,
                                    GetTypesText( set ),
                                    entry.m_assertionType,
                                    intMaxValue );
                            }
                            break;
                        default:
                            throw new InvalidOperationException( "Unexpected assertion entry." );
                    }

                    // Attaches each type of the entry's set to the native entry at assertionIndex,
                    // keeping each type's own entry kind and subclass flag.
                    if( assertionIndex != InvalidAssertionIndex )
                    {
                        for( int j = 0; j < setEntries.Length; j++ )
                        {
                            TypeSet.Entry setEntry = setEntries[ j ];

                            IntPtr typeHandle;
                            AssertionsDefinition.AssertionType assertionType;

                            // Handle common case where type is not a generic parameter
                            // Avoid calls to Type.get_TypeHandle when not needed
                            if( setEntry.m_type != null && !setEntry.m_type.ContainsGenericParameters )
                            {
                                // A closed type is passed by runtime type handle. Open generic
                                // types and name-only entries go down the name path below, because
                                // they do not identify one runtime type.
                                typeHandle = setEntry.m_type.TypeHandle.Value;
                                assertionType = entry.m_assertionType;

                                switch( assertionType )
                                {
                                    case AssertionsDefinition.AssertionType.NoNewInstances:
                                    case AssertionsDefinition.AssertionType.NoInstances:
                                        UnsafeNativeMethods.AddNoInstancesAssertionEntryType( assertionsHandle, assertionIndex, setEntry.m_entryType, typeHandle, setEntry.m_includeSubClasses );
                                        break;
                                    case AssertionsDefinition.AssertionType.AllowNewInstances:
                                    case AssertionsDefinition.AssertionType.AllowInstances:
                                        UnsafeNativeMethods.AddAllowAssertionEntryType( assertionsHandle, assertionIndex, setEntry.m_entryType, typeHandle, setEntry.m_includeSubClasses );
                                        break;
                                    case AssertionsDefinition.AssertionType.MaxInstances:
                                    case AssertionsDefinition.AssertionType.MaxBytes:
                                    case AssertionsDefinition.AssertionType.MaxNewInstances:
                                    case AssertionsDefinition.AssertionType.MaxNewBytes:
                                        UnsafeNativeMethods.AddMaxAssertionEntryType( assertionsHandle, assertionIndex, setEntry.m_entryType, typeHandle, setEntry.m_includeSubClasses );
                                        break;
                                }
                            }
                            else
                            {
                                // Type was generic or null, so we need to pass the type name to the native code

                                bool isTypeName;
                                string typeName;
                                if( setEntry.m_type != null )
                                {
                                    // isTypeName is false when the text was built from a Type
                                    // object, and true when it is the user-supplied name string.
                                    isTypeName = false;
                                    typeName = TypeNameBuilder.GetTypeString( setEntry.m_type );
                                }
                                else
                                {
                                    isTypeName = true;
                                    typeName = setEntry.m_typeName;
                                }

                                assertionType = entry.m_assertionType;

                                switch( assertionType )
                                {
                                    case AssertionsDefinition.AssertionType.NoNewInstances:
                                    case AssertionsDefinition.AssertionType.NoInstances:
                                        UnsafeNativeMethods.AddNoInstancesAssertionEntryUserType( assertionsHandle, assertionIndex, setEntry.m_entryType, typeName, isTypeName, setEntry.m_includeSubClasses );
                                        break;
                                    case AssertionsDefinition.AssertionType.AllowNewInstances:
                                    case AssertionsDefinition.AssertionType.AllowInstances:
                                        UnsafeNativeMethods.AddAllowAssertionEntryUserType( assertionsHandle, assertionIndex, setEntry.m_entryType, typeName, isTypeName, setEntry.m_includeSubClasses );
                                        break;
                                    case AssertionsDefinition.AssertionType.MaxInstances:
                                    case AssertionsDefinition.AssertionType.MaxBytes:
                                    case AssertionsDefinition.AssertionType.MaxNewInstances:
                                    case AssertionsDefinition.AssertionType.MaxNewBytes:
                                        UnsafeNativeMethods.AddMaxAssertionEntryUserType( assertionsHandle, assertionIndex, setEntry.m_entryType, typeName, isTypeName, setEntry.m_includeSubClasses );
                                        break;
                                }
                            }
                        }
                    }
                }

                // Evaluation needs a snapshot. During initialization the definition is only built,
                // so the method reports success without checking anything.
                if( !forInitialization && ( snapshot != null ) )
                {
                   if( !UnsafeNativeMethods.AssertDefinition( assertionsHandle, snapshot.SnapshotId, assertionsThread == AssertionsThread.Caller, comparisonSnapshot.SnapshotId, UnsafeNativeMethods.GetCallStackId() ) )
                    {
                        // Within a session this only flags the thread. The report and the
                        // AssertionFailed event are deferred to the outermost EndAssertions.
                        SetMemoryLeakDetected();
                        return false;
                    }
                }
            }
            finally
            {
                if( localAssertSnapshot )
                    snapshot?.Dispose();
            }

            // Keeps the snapshot reachable until after the native call that used its id.
            GC.KeepAlive( snapshot );

            return true;
        }

        /// <summary>
        /// Builds the "Type:"/"Types:" header plus the set description. For NoInstances and
        /// NoNewInstances entries it appends one "Allow" line per allow or max entry in the whole
        /// definition. Against NoInstances, a new-instance allowance is shown as "Allow (new)",
        /// because it permits only instances created since the comparison snapshot.
        /// </summary>
        private static void GetTypesText( List<AssertionsDefinition.Entry> assertionEntries, AssertionsDefinition.Entry assertionEntry, TypeSet typeSet, out string typesText, out bool hasAllow )
        {
            StringBuilder types = new StringBuilder();

            types.Append( typeSet.IsSingleType ? "Type:\t" : "Types:\t" );
            types.Append( typeSet.Description );

            hasAllow = false;

            if( ( assertionEntry.m_assertionType == AssertionsDefinition.AssertionType.NoInstances ) || ( assertionEntry.m_assertionType == AssertionsDefinition.AssertionType.NoNewInstances ) )
            {
                foreach( AssertionsDefinition.Entry tmpEntry in assertionEntries )
                {
                    bool isAllow = false;
                    bool isAllowNew = false;

                    switch( tmpEntry.m_assertionType )
                    {
                        case AssertionsDefinition.AssertionType.AllowInstances:
                        case AssertionsDefinition.AssertionType.MaxInstances:
                        case AssertionsDefinition.AssertionType.MaxBytes:
                            {
                                // Existing-instance allowances are shown as plain "Allow" for both
                                // NoInstances and NoNewInstances.
                                hasAllow = isAllow = true;
                            }
                            break;
                        case AssertionsDefinition.AssertionType.AllowNewInstances:
                        case AssertionsDefinition.AssertionType.MaxNewInstances:
                        case AssertionsDefinition.AssertionType.MaxNewBytes:
                            {
                                // Against NoNewInstances, a new-instance allowance is an ordinary
                                // allow. Against NoInstances, it is narrower than the check, so it
                                // gets its own label.
                                if( assertionEntry.m_assertionType == AssertionsDefinition.AssertionType.NoInstances )
                                    isAllowNew = true;
                                else
                                    isAllow = true;

                                hasAllow = true;
                            }
                            break;
                    }

                    if( isAllow )
                    {
                        types.Append( "\r\nAllow:\t" );
                        types.Append( tmpEntry.m_typeSet.Description );
                    }
                    else if( isAllowNew )
                    {
                        types.Append( "\r\nAllow (new):\t" );
                        types.Append( tmpEntry.m_typeSet.Description );
                    }
                }
            }

            typesText = types.ToString();
        }

        private static string GetTypesText( TypeSet typeSet )
        {
            StringBuilder types = new StringBuilder();

            types.Append( typeSet.IsSingleType ? "Type:\t" : "Types:\t" );
            types.Append( typeSet.Description );

            return types.ToString();
        }

        /// <summary>
        /// Every Assert overload returns true without evaluating anything when not profiling.
        /// Without a comparison snapshot, the profiler's last snapshot is used.
        /// </summary>
        public static bool Assert( MemSnapshot comparisonSnapshot, AssertionsDefinition assertionsDefinition, AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return AssertImpl( comparisonSnapshot, assertionsDefinition, true, assertionsThread, false );
        }

        public static bool Assert( MemSnapshot comparisonSnapshot, AssertionsDefinition assertionsDefinition )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return AssertImpl( comparisonSnapshot, assertionsDefinition, true, AssertionsThread.Caller, false );
        }

        public static bool Assert( AssertionsDefinition assertionsDefinition, AssertionsThread assertionsThread )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return AssertImpl( MemProfiler.LastSnapShot, assertionsDefinition, false, assertionsThread, false );
        }

        public static bool Assert( AssertionsDefinition assertionsDefinition )
        {
            if( !MemProfiler.IsProfiling )
                return true;

            return AssertImpl( MemProfiler.LastSnapShot, assertionsDefinition, false, AssertionsThread.Caller, false );
        }

        /// <summary>
        /// Builds the assertion message. {0} becomes "Type" or "Types", and {1} is the limit in N0
        /// format. Example: MaxInstances, limit 1500, one type, current thread, no comparison
        /// snapshot gives "Max 1,500 instances of Type, in current thread." The limit is formatted
        /// with the current culture's group separator.
        /// </summary>
        private static string GetAssertionsText( AssertionsDefinition.AssertionType assertionType, bool hasAllow, bool currentThread, bool comparisonSpecified, bool isSingleType, long count )
        {
            string text;

            switch( assertionType )
            {
                case AssertionsDefinition.AssertionType.NoNewInstances:
                    text = hasAllow ? "No new instances of {0} (except allowed)" : "No new instances of {0}";
                    break;
                case AssertionsDefinition.AssertionType.NoInstances:
                    text = hasAllow ? "No instances of {0} (except allowed)" : "No instances of {0}";
                    break;
                case AssertionsDefinition.AssertionType.MaxNewInstances:
                    text = "Max {1:N0} new instances of {0}";
                    break;
                case AssertionsDefinition.AssertionType.MaxNewBytes:
                    text = "Max {1:N0} new bytes of {0}";
                    break;
                case AssertionsDefinition.AssertionType.MaxInstances:
                    text = "Max {1:N0} instances of {0}";
                    break;
                case AssertionsDefinition.AssertionType.MaxBytes:
                    text = "Max {1:N0} bytes of {0}";
                    break;
                case AssertionsDefinition.AssertionType.MaxAllocations:
                    text = "Max {1:N0} allocations of {0}";
                    break;
                case AssertionsDefinition.AssertionType.MaxAllocatedBytes:
                    text = "Max {1:N0} allocated bytes of {0}";
                    break;
                // Not reached for the assertion types that AssertImpl passes, since allow entries
                // never request a message.
                default:
                    text = "<Undefined>";
                    break;
            }

            string type = isSingleType ? "Type" : "Types";
            text = String.Format( text, type, count );

            if( currentThread )
            {
                if( comparisonSpecified )
                    text = String.Format( "{0}, since specified snapshot in current thread.", text );
                else
                    text = String.Format( "{0}, in current thread.", text );
            }
            else
            {
                if( comparisonSpecified )
                    text = String.Format( "{0}, since specified snapshot.", text );
                else
                    text = String.Format( "{0}.", text );
            }

            return text;
        }
        private static bool isInitialized = false;
    }
}
