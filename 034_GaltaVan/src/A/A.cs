/*
 * Declares what the profiler uses to read Windows performance counters through Pdh.dll: a native
 * raw-sample layout, P/Invoke entry points and detail-level constants, plus contracts for counter
 * buffer storage, stream receiving and type instance evaluation.
 */
namespace A
{
	using System;
	using GaltaVan.Profiler.Memory;
	using GaltaVan.Profiler.Memory.Analysis;
	using System.IO;
	using System.Threading.Tasks;
	using GaltaVan.Threading;
	using GaltaVan.Profiler.RealTime.PerfCounters;
	using System.Runtime.InteropServices;
	using GaltaVan.IO;
#pragma warning disable 1591
	/// <summary>
	/// Field order and sizes mirror the native raw counter record, because structs default to
	/// sequential layout; reordering fields would scramble values filled in by
	/// PdhGetRawCounterValue.
	/// </summary>
	internal struct PdhRawCounter
	{
		internal uint CStatus;
		/// <summary>
		/// Low and high 32-bit halves of a FILETIME, combined as ((long)TimeStampHigh &lt;&lt; 32)
		/// | TimeStampLow.
		/// </summary>
		internal uint TimeStampLow;
		internal uint TimeStampHigh;
		internal long FirstValue;
		internal long SecondValue;
		internal uint MultiCount;
	}
	internal delegate T WorkKeyTransform<T>(T workKey);
	internal struct IssueEntry
	{
		internal TypeInstanceId InstanceId;
		internal CombinedIssueSource Source;
		internal IssueLink[] Links;
		internal object Tag;
	}
	internal interface IDataStreamReceiver
	{
		Task ReceiveStreamAsync(System.Guid id, Stream stream, long? length, OpInfoToken opInfo);
	}
	internal static class PdhConstants
	{
		internal const int MoreData = -2147481646;
		internal const uint DetailNovice = 100u;
		internal const uint DetailAdvanced = 200u;
		/// <summary>
		/// 0x12C is 300, keeping the 100-step progression between Advanced and Wizard.
		/// </summary>
		internal const int DetailExpert = 0x12C;
		internal const int DetailWizard = 400;
	}
	internal enum ProcessingMode : int
	{
		Default = 0,
		Alternate = 1,
	}
	internal interface IPerfCounterBufferStorage : IPerfCounterBuffer
	{
		void Read(BufferReader reader, bool includeHeader, int version);
		void Write(BinaryWriter writer, bool includeHeader, int version);
		CollectedPerformanceCounterBufferData GetCollectedData();
		int BufferIndex
		{
			get;
			set;
		}

	}
	/// <summary>
	/// Values are distinct powers of two, so options combine with bitwise OR.
	/// </summary>
	[Flags]
	internal enum CollectionOptions : int
	{
		Option1 = 1,
		Option2 = 2,
		Option3 = 4,
		Option4 = 8,
		Option5 = 16,
		Option6 = 32,
	}
	internal interface ITypeInstanceEvaluator
	{
		int Evaluate(TypeInstanceAccessor accessor);
	}
	internal enum SelectionKind : int
	{
		First = 0,
		Second = 1,
	}
	[System.Security.SuppressUnmanagedCodeSecurity]
	internal static class PdhNativeMethods
	{
		/// <summary>
		/// bufferLength is in/out: the native call writes back the size it needs, so a first call
		/// with IntPtr.Zero lets the caller allocate before calling again.
		/// </summary>
		[DllImport("Pdh", EntryPoint = "PdhEnumObjectsW", CharSet = CharSet.Unicode)]
		internal static extern int PdhEnumObjects([MarshalAs(UnmanagedType.LPWStr)] string dataSource, [MarshalAs(UnmanagedType.LPWStr)] string machineName, IntPtr objectList, ref uint bufferLength, uint detailLevel, [MarshalAs(UnmanagedType.Bool)] bool refresh);
		[DllImport("Pdh", EntryPoint = "PdhGetRawCounterValue")]
		internal static extern int PdhGetRawCounterValue(IntPtr counter, out uint counterType, out PdhRawCounter value);
	}
	internal enum ProfilerMessageId : int
	{
		Message1 = 1950,
		Message2 = 1951,
		Message3 = 1952,
	}
	internal static class ProfilerConstants
	{
		internal const int DefaultValue = 35650;
	}
}
