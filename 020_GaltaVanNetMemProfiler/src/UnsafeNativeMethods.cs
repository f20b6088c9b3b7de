/*
 * Declares the managed entry points into the native profiler callback library. Through them the
 * front-end checks whether profiling is active, takes and releases heap snapshots, adds session
 * comments, and builds assertion definitions. A definition is referred to by the IntPtr handle
 * from BeginAssertionsDefinition, which the Add declarations and AssertDefinition all take as
 * their first argument.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;

namespace GaltaVan.NetMemProfiler {
	/// <summary>
	/// The attribute makes the runtime skip the per-call stack walk for unmanaged code permission
	/// and check only the immediate caller when the call is linked.
	/// </summary>
	[SuppressUnmanagedCodeSecurity()] // We won't do anything that needs to be "secure" -- just callback to native profiler
	internal sealed class UnsafeNativeMethods
	{
		/// <summary>
		/// The private constructor prevents instances, since the class only groups static extern
		/// declarations.
		/// </summary>
		private UnsafeNativeMethods()
		{
		}

		#region Native Methods

		/// <summary>
		/// The U1 return reads one native byte, with any nonzero value as true. Each LPWStr string
		/// is passed as a null-terminated UTF-16 buffer.
		/// </summary>
		[DllImport("ProfilerCallBack")]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static extern bool AssertNoInstancesOfTypes(int snapShotId, [MarshalAs(UnmanagedType.LPWStr)] String types, [MarshalAs(UnmanagedType.U1)] bool thisThreadOnly, [MarshalAs(UnmanagedType.U1)] bool includeSubclasses, int cmpGcCount, int callStackId, [MarshalAs(UnmanagedType.LPWStr)] String assertionText, [MarshalAs(UnmanagedType.LPWStr)] String typesText, [MarshalAs(UnmanagedType.U1)] bool userType);
		[DllImport("ProfilerCallBack")]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static extern bool AssertNoInstancesExceptOfTypes(int snapShotId, [MarshalAs(UnmanagedType.LPWStr)] String types, [MarshalAs(UnmanagedType.U1)] bool thisThreadOnly, [MarshalAs(UnmanagedType.U1)] bool includeSubclasses, int cmpGcCount, int callStackId, [MarshalAs(UnmanagedType.LPWStr)] String assertionText, [MarshalAs(UnmanagedType.LPWStr)] String typesText, [MarshalAs(UnmanagedType.U1)] bool userType);
		[DllImport("ProfilerCallBack")]
		internal static extern void ReportMemoryLeaks();

		[DllImport("ProfilerCallBack")]
		internal static extern int GetCallStackId();

		[DllImport("ProfilerCallback")]
		internal static extern IntPtr BeginAssertionsDefinition();

		/// <summary>
		/// MemProfiler.InitIsProfiling calls this only after COR_PROFILER matched one of its listed
		/// values. If the library cannot be loaded, the DllNotFoundException is caught there and
		/// IsProfiling stays false.
		/// </summary>
		[DllImport("ProfilerCallBack")]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static extern bool IsProfilerActive();

        /// <summary>
        /// MemProfiler calls this under its lock, after GC.Collect and WaitForPendingFinalizers,
        /// and wraps the returned id in an InternalMemSnapShot.
        /// </summary>
        [DllImport("ProfilerCallBack")]
        internal static extern int CollectFastSnapShot();

        /// <summary>
        /// The InternalMemSnapShot finalizer calls this, so it runs on the finalizer thread rather
        /// than the thread that took the snapshot.
        /// </summary>
        [DllImport("ProfilerCallBack")]
        internal static extern void ReleaseSnapShot(int snapShotId);

        [DllImport("ProfilerCallBack")]
        internal static extern int GetGcCount();

		/// <summary>
		/// AddRealTimeComment calls this only while IsProfiling is true.
		/// </summary>
		[DllImport("ProfilerCallBack")]
		internal static extern void AddRealTimeCommentCore([MarshalAs(UnmanagedType.LPWStr)] String comment);

        
        [DllImport("ProfilerCallBack")]
        internal static extern int CollectFullSnapShot([MarshalAs(UnmanagedType.LPWStr)] string snapShotName);

		/// <summary>
		/// Bool marshals includeAll as a 4-byte Win32 BOOL, unlike the one-byte U1 flags. The uint
		/// returned has the type the matching Type and UserType calls take as entryIndex.
		/// </summary>
		[DllImport("ProfilerCallback")]
		internal static extern uint AddNoInstancesAssertionEntry(
			IntPtr iAssertionsDefinition,
			[MarshalAs(UnmanagedType.Bool)] bool includeAll,
			[MarshalAs(UnmanagedType.LPWStr)] string assertionText,
			[MarshalAs(UnmanagedType.LPWStr)] string typesText,
			AssertionsDefinition.AssertionType assertionType
			);

		/// <summary>
		/// TypeSet.TypeOperation crosses as its underlying int, Add 0 and Subtract 1, so its order
		/// must match the native side.
		/// </summary>
		[DllImport("ProfilerCallback")]
		internal static extern void AddNoInstancesAssertionEntryType(
			IntPtr iAssertionsDefinition,
			uint entryIndex,
			TypeSet.TypeOperation operation,
			IntPtr typeId,
			[MarshalAs(UnmanagedType.Bool)] bool includeSubClasses
			);

		[DllImport("ProfilerCallback")]
		internal static extern void AddNoInstancesAssertionEntryUserType(
			IntPtr iAssertionsDefinition,
			uint entryIndex,
			TypeSet.TypeOperation operation,
			[MarshalAs(UnmanagedType.LPWStr)] string type,
			[MarshalAs(UnmanagedType.Bool)] bool isUserType,
			[MarshalAs(UnmanagedType.Bool)] bool includeSubClasses
			);

		[DllImport("ProfilerCallback")]
		internal static extern uint AddAllowAssertionEntry(
			IntPtr iAssertionsDefinition,
			[MarshalAs(UnmanagedType.Bool)] bool includeAll,
			AssertionsDefinition.AssertionType assertionType
			);

		[DllImport("ProfilerCallback")]
		internal static extern void AddAllowAssertionEntryType(
			IntPtr iAssertionsDefinition,
			uint entryIndex,
			TypeSet.TypeOperation operation,
			IntPtr typeId,
			[MarshalAs(UnmanagedType.Bool)] bool includeSubClasses
			);

		[DllImport("ProfilerCallback")]
		internal static extern void AddAllowAssertionEntryUserType(
			IntPtr iAssertionsDefinition,
			uint entryIndex,
			TypeSet.TypeOperation operation,
			[MarshalAs(UnmanagedType.LPWStr)] string type,
			[MarshalAs(UnmanagedType.Bool)] bool isUserType,
			[MarshalAs(UnmanagedType.Bool)] bool includeSubClasses
			);

		/// <summary>
		/// Here includeAll goes as one byte, and maxValue as a pointer-sized IntPtr: 4 bytes in a
		/// 32-bit process, 8 in a 64-bit one.
		/// </summary>
		[DllImport("ProfilerCallback")]
		internal static extern uint AddMaxAssertionEntry(
			IntPtr iAssertionsDefinition,
			[MarshalAs(UnmanagedType.U1)] bool includeAll,
			[MarshalAs(UnmanagedType.LPWStr)] string assertionText,
			[MarshalAs(UnmanagedType.LPWStr)] string typesText,
			AssertionsDefinition.AssertionType assertionType,
			IntPtr maxValue
			);

		[DllImport("ProfilerCallback")]
		internal static extern void AddMaxAssertionEntryType(
			IntPtr iAssertionsDefinition,
			uint entryIndex,
			TypeSet.TypeOperation operation,
			IntPtr typeId,
			[MarshalAs(UnmanagedType.Bool)] bool includeSubClasses
			);

		[DllImport("ProfilerCallback")]
		internal static extern void AddMaxAssertionEntryUserType(
			IntPtr iAssertionsDefinition,
			uint entryIndex,
			TypeSet.TypeOperation operation,
			[MarshalAs(UnmanagedType.LPWStr)] string type,
			[MarshalAs(UnmanagedType.Bool)] bool isUserType,
			[MarshalAs(UnmanagedType.Bool)] bool includeSubClasses
			);

		[DllImport("ProfilerCallback")]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static extern bool AssertDefinition(
			IntPtr iAssertionsDefinition, 
			int snapShotId,
			[MarshalAs(UnmanagedType.U1)] bool thisThreadOnly,
			int cmpGcCount,
			int callStackId
			);

		#endregion
	}
}
