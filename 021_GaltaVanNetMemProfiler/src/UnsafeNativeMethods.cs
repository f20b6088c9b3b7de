/*
 * Declares the calls into the native profiler library ProfilerCallBack, which MemProfiler uses to
 * detect an active profiler, take and release snap shots, read the GC count and post real-time
 * comments. The "low-level assertions" group builds an assertion definition in native memory.
 * BeginAssertionsDefinition returns an IntPtr handle. Each Add...Entry call returns a uint, and
 * the matching ...EntryType and ...EntryUserType calls take that handle plus a uint entryIndex.
 * AssertDefinition then takes the handle along with a snap shot id. Every declaration is static
 * extern, so this class holds no state of its own.
 */
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// This attribute skips the runtime's unmanaged-code permission stack walk on each call, so
    /// callers of these methods are not checked for that permission.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal sealed class UnsafeNativeMethods
    {
        /// <summary>
        /// The private constructor stops instances from being created; the class only groups extern
        /// declarations.
        /// </summary>
        private UnsafeNativeMethods()
        {
        }

        /// <summary>
        /// CharSet.Unicode marshals the strings as UTF-16. The U1 bools travel as one byte, so the
        /// native export must declare one-byte bool parameters and return value to match.
        /// </summary>
        [DllImport("ProfilerCallBack", EntryPoint = "AssertNoInstancesOfTypes", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static extern bool AssertNoInstancesOfTypes(int snapShotId, string types,
            [MarshalAs(UnmanagedType.U1)]bool thisThreadOnly,
            [MarshalAs(UnmanagedType.U1)]bool includeSubclasses,
            int cmpGcCount, int callStackId, string assertionText, string typesText, [MarshalAs(UnmanagedType.U1)]bool userType);

        /// <summary>
        /// Same signature as AssertNoInstancesOfTypes. The entry point name marks the types string
        /// as the exceptions rather than the targets.
        /// </summary>
        [DllImport("ProfilerCallBack", EntryPoint = "AssertNoInstancesExceptOfTypes", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static extern bool AssertNoInstancesExceptOfTypes(int snapShotId, string types,
            [MarshalAs(UnmanagedType.U1)]bool thisThreadOnly,
            [MarshalAs(UnmanagedType.U1)]bool includeSubclasses,
            int cmpGcCount, int callStackId, string assertionText, string typesText, [MarshalAs(UnmanagedType.U1)]bool userType);

        [DllImport("ProfilerCallBack", EntryPoint = "ReportMemoryLeaks")]
        internal static extern void ReportMemoryLeaks();

        [DllImport("ProfilerCallBack", EntryPoint = "GetCallStackId")]
        internal static extern int GetCallStackId();


        /// <summary>
        /// The returned IntPtr is an opaque native handle. It is the iAssertionsDefinition argument
        /// of every Add...Entry call and of AssertDefinition.
        /// </summary>
        [DllImport("ProfilerCallback", EntryPoint = "BeginAssertionsDefinition")]
        internal static extern System.IntPtr BeginAssertionsDefinition();

        /// <summary>
        /// MemProfiler.InitIsProfiling calls this only after COR_PROFILER matches one of its known
        /// CLSIDs. A missing library surfaces as DllNotFoundException, which that method catches,
        /// leaving profiling off.
        /// </summary>
        [DllImport("ProfilerCallBack", EntryPoint = "IsProfilerActive")]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static extern bool IsProfilerActive();

        /// <summary>
        /// InitIsProfiling catches EntryPointNotFoundException from this call and falls back to the
        /// IsProfilerActive result, so the native library may omit this export.
        /// </summary>
        [DllImport("ProfilerCallBack", EntryPoint = "AreAssertionsActive")]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static extern bool AreAssertionsActive();

        /// <summary>
        /// Returns a native snap shot id. MemProfiler wraps it in InternalMemSnapShot right after
        /// forcing a GC and waiting for finalizers.
        /// </summary>
        [DllImport("ProfilerCallBack", EntryPoint = "CollectFastSnapShot")]
        internal static extern int CollectFastSnapShot();

        /// <summary>
        /// Called from the InternalMemSnapShot finalizer, so it runs on the finalizer thread and
        /// not on the thread that took the snap shot.
        /// </summary>
        [DllImport("ProfilerCallBack", EntryPoint = "ReleaseSnapShot")]
        internal static extern void ReleaseSnapShot(int snapShotId);

        /// <summary>
        /// FastSnapShot stores this value as the MemSnapShot's gcCount, and equality of fast snap
        /// shots compares only this number.
        /// </summary>
        [DllImport("ProfilerCallBack", EntryPoint = "GetGcCount")]
        internal static extern int GetGcCount();

        [DllImport("ProfilerCallBack", EntryPoint = "AddRealTimeCommentCore", CharSet = CharSet.Unicode)]
        internal static extern void AddRealTimeCommentCore(string comment);

        /// <summary>
        /// FullSnapShot() passes null here and FullSnapShot(string) passes the caller's name. The
        /// returned int becomes the MemSnapShot's gcCount field.
        /// </summary>
        [DllImport("ProfilerCallBack", EntryPoint = "CollectFullSnapShot", CharSet = CharSet.Unicode)]
        internal static extern int CollectFullSnapShot(string snapShotName);


        #region Low-level assertions interface

        /// <summary>
        /// Unlike the U1 bools above, UnmanagedType.Bool marshals includeAll as a four-byte Win32
        /// BOOL. The native signature must use the same width for each parameter.
        /// </summary>
        [DllImport("ProfilerCallback", EntryPoint = "AddNoInstancesAssertionEntry")]
        internal static extern uint AddNoInstancesAssertionEntry(System.IntPtr iAssertionsDefinition, 
            [MarshalAs(UnmanagedType.Bool)] bool includeAll,
            [MarshalAs(UnmanagedType.LPWStr)] string assertionText,
            [MarshalAs(UnmanagedType.LPWStr)] string typesText,
            AssertionsDefinition.AssertionType assertionType);

        /// <summary>
        /// operation is passed as the TypeSet.TypeOperation integer value, Add = 0 and Subtract =
        /// 1. typeId is a pointer-sized type identifier.
        /// </summary>
        [DllImport("ProfilerCallback", EntryPoint = "AddNoInstancesAssertionEntryType")]
        internal static extern void AddNoInstancesAssertionEntryType(System.IntPtr iAssertionsDefinition, uint entryIndex,
            TypeSet.TypeOperation operation,
            System.IntPtr typeId,
            [MarshalAs(UnmanagedType.Bool)] bool includeSubClasses);

        /// <summary>
        /// Takes the type as a wide string instead of an id. This fits TypeSet entries built from a
        /// type name, whose m_type is null.
        /// </summary>
        [DllImport("ProfilerCallback", EntryPoint = "AddNoInstancesAssertionEntryUserType")]
        internal static extern void AddNoInstancesAssertionEntryUserType(System.IntPtr iAssertionsDefinition, uint entryIndex,
            TypeSet.TypeOperation operation,
            [MarshalAs(UnmanagedType.LPWStr)] string type,
            [MarshalAs(UnmanagedType.Bool)] bool isUserType,
            [MarshalAs(UnmanagedType.Bool)] bool includeSubClasses);


        /// <summary>
        /// Takes no assertion or types text, unlike the no-instances and max entry calls.
        /// </summary>
        [DllImport("ProfilerCallback", EntryPoint = "AddAllowAssertionEntry")]
        internal static extern uint AddAllowAssertionEntry(System.IntPtr iAssertionsDefinition,
            [MarshalAs(UnmanagedType.Bool)] bool includeAll,
            AssertionsDefinition.AssertionType assertionType);

        [DllImport("ProfilerCallback", EntryPoint = "AddAllowAssertionEntryType")]
        internal static extern void AddAllowAssertionEntryType(System.IntPtr iAssertionsDefinition, uint entryIndex,
            TypeSet.TypeOperation operation,
            System.IntPtr typeId,
            [MarshalAs(UnmanagedType.Bool)] bool includeSubClasses);

        [DllImport("ProfilerCallback", EntryPoint = "AddAllowAssertionEntryUserType")]
        internal static extern void AddAllowAssertionEntryUserType(System.IntPtr iAssertionsDefinition, uint entryIndex,
            TypeSet.TypeOperation operation,
            [MarshalAs(UnmanagedType.LPWStr)] string type,
            [MarshalAs(UnmanagedType.Bool)] bool isUserType,
            [MarshalAs(UnmanagedType.Bool)] bool includeSubClasses);



        /// <summary>
        /// includeAll here is U1, one byte, while the other Add...Entry calls use four-byte Bool.
        /// maxValue is pointer-sized, so its range follows the process bitness.
        /// </summary>
        [DllImport("ProfilerCallback", EntryPoint = "AddMaxAssertionEntry")]
        internal static extern uint AddMaxAssertionEntry(System.IntPtr iAssertionsDefinition, [MarshalAs(UnmanagedType.U1)]bool includeAll,
            [MarshalAs(UnmanagedType.LPWStr)] string assertionText,
                [MarshalAs(UnmanagedType.LPWStr)] string typesText,AssertionsDefinition.AssertionType assertionType,System.IntPtr maxValue);

        /// <summary>
        /// Follows the same pattern as the no-instances and allow ...EntryType calls. Pass the
        /// index returned by AddMaxAssertionEntry.
        /// </summary>
        [DllImport("ProfilerCallback", EntryPoint = "AddMaxAssertionEntryType")]
        internal static extern void AddMaxAssertionEntryType(System.IntPtr iAssertionsDefinition, uint entryIndex,
            TypeSet.TypeOperation operation,
            System.IntPtr typeId,
            [MarshalAs(UnmanagedType.Bool)] bool includeSubClasses);

        /// <summary>
        /// Name-based variant for the max entry; the parameter layout matches the other
        /// ...EntryUserType calls.
        /// </summary>
        [DllImport("ProfilerCallback", EntryPoint = "AddMaxAssertionEntryUserType")]
        internal static extern void AddMaxAssertionEntryUserType(System.IntPtr iAssertionsDefinition, uint entryIndex,
            TypeSet.TypeOperation operation,
            [MarshalAs(UnmanagedType.LPWStr)] string type,
            [MarshalAs(UnmanagedType.Bool)] bool isUserType,
            [MarshalAs(UnmanagedType.Bool)] bool includeSubClasses);



        /// <summary>
        /// Evaluates the built definition against snapShotId. cmpGcCount and callStackId are
        /// forwarded unchanged, and the one-byte bool result is the native verdict.
        /// </summary>
        [DllImport("ProfilerCallback", EntryPoint = "AssertDefinition")]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static extern bool AssertDefinition(System.IntPtr iAssertionsDefinition,
            int snapShotId,
            [MarshalAs(UnmanagedType.U1)]bool thisThreadOnly,
            int cmpGcCount,
            int callStackId);
        #endregion

    }

    /// <summary>
    /// Controls what threads should be checked with a certain assertion.
    /// </summary>
    public enum AssertionsThread
    {
        /// <summary>
        /// Assert for active objects created on the thread calling the assert method only.
        /// </summary>
        Caller,
        /// <summary>
        /// Assert for all active objects regardless of what thread that created it.
        /// </summary>
        All
    }
}
