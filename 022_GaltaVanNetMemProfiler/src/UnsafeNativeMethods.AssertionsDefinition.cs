/*
 * Declares the native entry points in the ProfilerCallback library that managed code uses to build
 * and check memory assertions. A definition is opened with BeginAssertionsDefinition, and the
 * returned handle is the first argument of every Add call and of AssertDefinition. Each Add*Entry
 * call that returns a UInt32 gives an entry index, which the matching Add*EntryType or
 * Add*EntryUserType calls take to attach types to that entry. Checkpoint, snapshot-release and
 * GC-count calls exchange plain integers.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;
using System.Security;

using GaltaVan.NetMemProfiler;

#endregion

namespace GaltaVan.NetMemProfiler
{
    [SuppressUnmanagedCodeSecurity()]
    internal static partial class UnsafeNativeMethods
    {
        /// <summary>
        /// The returned handle is opaque to managed code; it is only passed back to the native
        /// side, never dereferenced here.
        /// </summary>
        [DllImport("ProfilerCallback")]
        internal static extern IntPtr BeginAssertionsDefinition();

        /// <summary>
        /// U1 marshals the return as a one-byte bool, so the native function must return a single
        /// byte rather than a four-byte BOOL.
        /// </summary>
        [DllImport("ProfilerCallBack")]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static extern bool IsProfilerActive();

        [DllImport("ProfilerCallBack")]
        internal static extern void ReleaseSnapShot(int snapShotId);

        [DllImport("ProfilerCallBack")]
        internal static extern int GetAllocationsCheckPoint();

        /// <summary>
        /// checkPointId has the same int type that GetAllocationsCheckPoint returns.
        /// </summary>
        [DllImport("ProfilerCallBack")]
        internal static extern void ReleaseAllocationsCheckPoint(int checkPointId);

        [DllImport("ProfilerCallBack")]
        internal static extern int GetGcCount();

        /// <summary>
        /// includeAll uses UnmanagedType.Bool, a four-byte Win32 BOOL, and both strings go over as
        /// null-terminated UTF-16; the returned index identifies the new entry for the two calls
        /// below.
        /// </summary>
        [DllImport("ProfilerCallback")]
        internal static extern UInt32 AddNoInstancesAssertionEntry(IntPtr iAssertionsDefinition, [MarshalAs(UnmanagedType.Bool)] Boolean includeAll, [MarshalAs(UnmanagedType.LPWStr)] String assertionText, [MarshalAs(UnmanagedType.LPWStr)] String typesText, AssertionsDefinition.AssertionType assertionType);

        [DllImport("ProfilerCallback")]
        internal static extern void AddNoInstancesAssertionEntryType(IntPtr iAssertionsDefinition, UInt32 entryIndex, TypeSet.TypeOperation operation, IntPtr typeId, [MarshalAs(UnmanagedType.Bool)] Boolean includeSubClasses);

        /// <summary>
        /// Where the Type variant takes a native type id as an IntPtr, this one names the type with
        /// a UTF-16 string and passes isUserType alongside it.
        /// </summary>
        [DllImport("ProfilerCallback")]
        internal static extern void AddNoInstancesAssertionEntryUserType(IntPtr iAssertionsDefinition, UInt32 entryIndex, TypeSet.TypeOperation operation, [MarshalAs(UnmanagedType.LPWStr)] String type, [MarshalAs(UnmanagedType.Bool)] Boolean isUserType, [MarshalAs(UnmanagedType.Bool)] Boolean includeSubClasses);

        [DllImport("ProfilerCallback")]
        internal static extern UInt32 AddAllowAssertionEntry(IntPtr iAssertionsDefinition, [MarshalAs(UnmanagedType.Bool)] Boolean includeAll, AssertionsDefinition.AssertionType assertionType);

        [DllImport("ProfilerCallback")]
        internal static extern void AddAllowAssertionEntryType(IntPtr iAssertionsDefinition, UInt32 entryIndex, TypeSet.TypeOperation operation, IntPtr typeId, [MarshalAs(UnmanagedType.Bool)] Boolean includeSubClasses);

        [DllImport("ProfilerCallback")]
        internal static extern void AddAllowAssertionEntryUserType(IntPtr iAssertionsDefinition, UInt32 entryIndex, TypeSet.TypeOperation operation, [MarshalAs(UnmanagedType.LPWStr)] String type, [MarshalAs(UnmanagedType.Bool)] Boolean isUserType, [MarshalAs(UnmanagedType.Bool)] Boolean includeSubClasses);

        /// <summary>
        /// includeAll is marshaled as U1 here, one byte, unlike the four-byte Bool in the other
        /// Add*Entry calls, so the native parameter must be one byte wide. maxValue is an IntPtr,
        /// so it is 32 bits wide in a 32-bit process and 64 bits in a 64-bit one.
        /// </summary>
        [DllImport("ProfilerCallback")]
        internal static extern UInt32 AddMaxAssertionEntry(IntPtr iAssertionsDefinition, [MarshalAs(UnmanagedType.U1)] Boolean includeAll, [MarshalAs(UnmanagedType.LPWStr)] String assertionText, [MarshalAs(UnmanagedType.LPWStr)] String typesText, AssertionsDefinition.AssertionType assertionType, IntPtr maxValue);

        [DllImport("ProfilerCallback")]
        internal static extern void AddMaxAssertionEntryType(IntPtr iAssertionsDefinition, UInt32 entryIndex, TypeSet.TypeOperation operation, IntPtr typeId, [MarshalAs(UnmanagedType.Bool)] Boolean includeSubClasses);

        [DllImport("ProfilerCallback")]
        internal static extern void AddMaxAssertionEntryUserType(IntPtr iAssertionsDefinition, UInt32 entryIndex, TypeSet.TypeOperation operation, [MarshalAs(UnmanagedType.LPWStr)] String type, [MarshalAs(UnmanagedType.Bool)] Boolean isUserType, [MarshalAs(UnmanagedType.Bool)] Boolean includeSubClasses);

        /// <summary>
        /// Returns nothing, so unlike the other Add calls it yields no entry index; the types
        /// arrive through typeSetId instead.
        /// </summary>
        [DllImport("ProfilerCallBack")]
        internal static extern void AddMaxAllocationsEntry(IntPtr iAssertionsDefinition, IntPtr typeSetId, [MarshalAs(UnmanagedType.LPWStr)] String assertionText, [MarshalAs(UnmanagedType.LPWStr)] String typesText, AssertionsDefinition.AssertionType assertionType, IntPtr maxValue);

        /// <summary>
        /// Evaluates the built definition; both the result and thisThreadOnly are marshaled as
        /// one-byte bools.
        /// </summary>
        [DllImport("ProfilerCallback")]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static extern bool AssertDefinition(IntPtr iAssertionsDefinition, Int32 snapShotId, [MarshalAs(UnmanagedType.U1)] Boolean thisThreadOnly, Int32 cmpSnapshotId, Int32 callStackId);
    }
}
