// Stand-in for the native profiler agent (a CLR profiler that the profiled process loads; it is not in the
// tree): the agent's heap walk is handed to Mono's log profiler. The real-time memory figures of a profiled
// process come from the OS: /proc/<pid>/status, or the Process class where there is no /proc.
using System;
using System.Diagnostics;
using System.IO;

namespace GaltaVan.ProfilerAgent
{
	public sealed class MonoProcessMemory
	{
		/// <summary>Resident memory in bytes (VmRSS).</summary>
		public long WorkingSet { get; set; }

		/// <summary>The peak of the resident memory in bytes (VmHWM).</summary>
		public long PeakWorkingSet { get; set; }

		/// <summary>Virtual memory in bytes (VmSize).</summary>
		public long VirtualSize { get; set; }

		/// <summary>Private memory in bytes: resident anonymous memory and swap (RssAnon + VmSwap).</summary>
		public long PrivateBytes { get; set; }

		public static MonoProcessMemory Read(Process process)
		{
			string status = "/proc/" + process.Id + "/status";
			if (File.Exists(status))
			{
				var memory = new MonoProcessMemory();
				foreach (string line in File.ReadAllLines(status))
				{
					int colon = line.IndexOf(':');
					if (colon < 0)
						continue;
					string name = line.Substring(0, colon);
					string[] value = line.Substring(colon + 1).Trim().Split(' ');
					long kilobytes;
					if (!long.TryParse(value[0], out kilobytes))
						continue;
					long bytes = kilobytes * 1024;
					switch (name)
					{
					case "VmRSS": memory.WorkingSet = bytes; break;
					case "VmHWM": memory.PeakWorkingSet = bytes; break;
					case "VmSize": memory.VirtualSize = bytes; break;
					case "RssAnon":
					case "VmSwap": memory.PrivateBytes += bytes; break;
					}
				}
				return memory;
			}
			process.Refresh();
			return new MonoProcessMemory
			{
				WorkingSet = process.WorkingSet64,
				PeakWorkingSet = process.PeakWorkingSet64,
				VirtualSize = process.VirtualMemorySize64,
				PrivateBytes = process.PrivateMemorySize64
			};
		}
	}
}
