/*
 * Declares the P/Invoke bindings for the profiler's native callback module and a few kernel32
 * functions. MemProfiler checks for the module with GetModuleHandle before making any profiler
 * call. Type sets, snapshots and queries are linked only by the integer and pointer ids these
 * functions return and accept.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

using JetBrains.Annotations;

namespace GaltaVan.NetMemProfiler
{
	/// <summary>
	/// Static class that contains all p/invoke methods.
	/// </summary>
	[System.Security.SecurityCritical, System.Security.SuppressUnmanagedCodeSecurity]
		// Suppress security checks for the methods below
	[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses",
		Justification = "This class is instantiated indirectly when instantiating its methods.")]
		[UsedImplicitly]
	internal static partial class UnsafeNativeMethods
	{
#pragma warning disable SA1310 // Field names must not contain underscore
		/// <summary>
		/// This is the same name that MemProfiler probes with GetModuleHandle, so the imports bind
		/// against the module found there.
		/// </summary>
		const string PROF_DLL_NAME = "ProfilerCallBack";

		/// <summary>
		/// MemProfiler compares the result with MinProfilerApiVersion. If this call throws,
		/// profiling stays off.
		/// </summary>
		[DllImport(PROF_DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "GetProfilerApiVersion")]
		internal static extern int GetProfilerApiVersion();

		/// <summary>
		/// The bool return uses default marshaling as a 4-byte Win32 BOOL.
		/// </summary>
		[DllImport(PROF_DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "AreAssertionsActive")]
		internal static extern bool AreAssertionsActive();

		/// <summary>
		/// Returns an opaque id owned by the profiler, which ProfilerTypeSet releases through
		/// ReleaseAssertionTypeSet. includeAll is marshaled as a VARIANT_BOOL.
		/// </summary>
		[DllImport(PROF_DLL_NAME, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, BestFitMapping = false, PreserveSig = true)]
		internal static extern IntPtr CreateAssertionTypeSet([In, MarshalAs(UnmanagedType.VariantBool)] bool includeAll);

		/// <summary>
		/// eOperation passes TypeOperation's integer value (Add 0, Subtract 1, AddNamespace 2,
		/// SubtractNamespace 3), so the enum's member order is part of the native contract.
		/// typeNameId carries RuntimeTypeHandle.Value.
		/// </summary>
		[DllImport(PROF_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
		internal static extern int AddAssertionTypeSetEntry(IntPtr ptrTypeSetId, TypeSet.TypeOperation eOperation,	 IntPtr typeNameId, bool includeSubClasses);

		/// <summary>
		/// typeName goes as UTF-16. isNamespace is a VARIANT_BOOL, while bIncludeSubClasses keeps
		/// default BOOL marshaling.
		/// </summary>
		[DllImport(PROF_DLL_NAME, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, BestFitMapping = false, PreserveSig = true)]
		internal static extern int AddAssertionTypeSetEntryUserType(IntPtr ptrTypeSetId, TypeSet.TypeOperation eOperation,
			string typeName, [In, MarshalAs(UnmanagedType.VariantBool)] bool isNamespace, bool bIncludeSubClasses);


		[DllImport(PROF_DLL_NAME, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, BestFitMapping = false, PreserveSig = true)]
		internal static extern void ReleaseAssertionTypeSet(IntPtr ptrTypeSetId);

		/// <summary>
		/// Several assertion functions return int and take type set ids from
		/// CreateAssertionTypeSet, or a single type name as a UTF-16 string.
		/// </summary>
		[DllImport(PROF_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
		internal static extern int InitAssertionsForCurrThread();

		[DllImport(PROF_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
		internal static extern int ActivateAllocationAssertions(IntPtr ptrAssertTypes, bool isThreadSpecific);

		[DllImport(PROF_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
		internal static extern int AllowAllocationsInAssertionScope(IntPtr typeSetId);

		[DllImport(PROF_DLL_NAME, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, BestFitMapping = false, PreserveSig = true)]
		internal static extern int AllowAllocationsInAssertionScopeUserType(string typeName);

		[DllImport(PROF_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
		internal static extern int DisallowAllocationsInAssertionScope(IntPtr typeSetId);

		[DllImport(PROF_DLL_NAME, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, BestFitMapping = false, PreserveSig = true)]
		internal static extern int DisallowAllocationsInAssertionScopeUserType(string typeName);

		/// <summary>
		/// snapshotId and compareId are the ids held by MemSnapshot instances. A false return
		/// leaves the out struct unused, and MemoryUsage then returns null.
		/// </summary>
		[DllImport(PROF_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
		internal static extern bool GetLiveInstancesData( IntPtr ptrTypeSetId, int snapshotId, int compareId, out LiveInstancesData pUsage);

		[DllImport(PROF_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
		internal static extern bool GetAllocationsData(IntPtr ptrTypeSetId, int snapshotId, int compareId, out AllocationsData pUsage);

		/// <summary>
		/// The test name is marshaled as UTF-16. MemProfiler passes an empty string in place of
		/// null.
		/// </summary>
		[DllImport(PROF_DLL_NAME, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, BestFitMapping = false, PreserveSig = true)]
		internal static extern int BeginTest(string pathSpec);

		[DllImport(PROF_DLL_NAME, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, BestFitMapping = false, PreserveSig = true)]
		internal static extern int EndTest(string pathSpec);

		/// <summary>
		/// Returns the new snapshot id, which MemProfiler wraps in a MemSnapshot.
		/// FastInternalSnapshot passes its includeInstances argument through, while FastSnapshot
		/// passes false.
		/// </summary>
		[DllImport(PROF_DLL_NAME, CallingConvention = CallingConvention.StdCall)]
		internal static extern int CollectFastSnapShot2(bool includeInstances);

		/// <summary>
		/// A null snapshotName, as from the overload without a name, is marshaled as a null
		/// pointer.
		/// </summary>
		[DllImport(PROF_DLL_NAME, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, BestFitMapping = false, PreserveSig = true)]
		internal static extern int CollectFullSnapShot(string snapshotName);

		[DllImport(PROF_DLL_NAME, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, BestFitMapping = false, PreserveSig = true)]
		internal static extern void AddRealTimeCommentCore(string comment);

		[DllImport(PROF_DLL_NAME, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, BestFitMapping = false, PreserveSig = true)]
		internal static extern void AddRealTimeCategoryAndCommentCore(string category, string comment);

		/// <summary>
		/// Returns IntPtr.Zero when the named module is not already loaded in the process. It does
		/// not load the module.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		internal static extern IntPtr GetModuleHandle(string lpModuleName);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		internal static extern int GetModuleFileName(IntPtr hModule, System.Text.StringBuilder lpFilename, int nSize);

		[DllImport("kernel32.dll")]
		internal static extern IntPtr GetCurrentProcess();

		/// <summary>
		/// Ends the process identified by hProcess with the given exit code.
		/// </summary>
		[DllImport("kernel32.dll")]
		internal static extern bool TerminateProcess(IntPtr hProcess, int uExitCode);


#pragma warning restore SA1310 // Field names must not contain underscore
	}
}
