/*
 * Counter buffer that adds writing from a start index to UZ or BinaryWriter, collected-data
 * export, and a settable Capacity.
 */
namespace A {
	using GaltaVan.Profiler.RealTime.PerfCounters;
	using System.IO;
	internal interface IStoredPerfCounterBuffer : IPerfCounterBuffer {
		void Write(UZ writer, bool fullData, int startIndex);
		void Write(BinaryWriter writer, bool fullData, int startIndex);
		CollectedPerformanceCounterBufferData GetCollectedData();
		int Capacity { get; set; }
	}
}
