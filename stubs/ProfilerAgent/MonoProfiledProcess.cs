// Stand-in for the native profiler agent (a CLR profiler that the profiled process loads; it is not in the
// tree): the agent's heap walk is handed to Mono's log profiler. One program run under the log profiler: its
// start options, its log (read as it grows) and the profiler's command port, for heap shots on demand and the
// real-time figures (GC counts and heap size from the log).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace GaltaVan.ProfilerAgent
{
	public sealed class MonoProfiledProcess : IDisposable
	{
		readonly object sync = new object();

		public MonoProfiledProcess(MonoLogProfiler profiler)
		{
			if (profiler == null)
				throw new ArgumentNullException(nameof(profiler));
			Profiler = profiler;
			Log = new MonoLogReader(profiler.OutputFile);
		}

		/// <summary>Configures <paramref name="startInfo"/> with <paramref name="profiler"/>'s options (new ones when null) and starts it.</summary>
		public static MonoProfiledProcess Start(ProcessStartInfo startInfo, MonoLogProfiler profiler = null)
		{
			var profiled = new MonoProfiledProcess(profiler ?? new MonoLogProfiler());
			try
			{
				profiled.Configure(startInfo);
				profiled.SetProcess(Process.Start(startInfo));
				return profiled;
			}
			catch
			{
				profiled.Dispose();
				throw;
			}
		}

		public MonoLogProfiler Profiler { get; }

		public MonoLogReader Log { get; }

		/// <summary>The profiled process; null until started or set.</summary>
		public Process Process { get; private set; }

		/// <summary>The command server's port: the one that the log header names, else the one chosen.</summary>
		public int Port => Log.HeaderRead && Log.Port != 0 ? Log.Port : Profiler.Port;

		public bool HasExited => Process != null && Process.HasExited;

		/// <summary>Adds the profiler's options to a start info (see MonoLogProfiler.Configure).</summary>
		public void Configure(ProcessStartInfo startInfo)
		{
			Profiler.Configure(startInfo);
		}

		/// <summary>The process that was started with the configured start info (by another starter).</summary>
		public void SetProcess(Process process)
		{
			Process = process;
		}

		/// <summary>Reads what the log gained; true if it gained complete buffers.</summary>
		public bool Update()
		{
			lock (sync)
				return Log.Update();
		}

		/// <summary>Reads what the log gained and hands the log to <paramref name="read"/>, under the lock of the log's readers.</summary>
		public void ReadLog(Action<MonoLogReader> read)
		{
			lock (sync)
			{
				Log.Update();
				read(Log);
			}
		}

		/// <summary>
		/// Asks the profiler for a heap shot and waits until the log holds one more complete heap shot, which it
		/// returns. Throws TimeoutException when none comes within the timeout, InvalidOperationException when the
		/// process ends first.
		/// </summary>
		public MonoHeapShot TakeHeapShot(TimeSpan timeout)
		{
			lock (sync)
			{
				var watch = Stopwatch.StartNew();
				Log.Update();
				int count = Log.HeapShots.Count;
				MonoCommandPort.SendHeapShotRequest(Port, timeout, () => HasExited);
				while (true)
				{
					Log.Update();
					if (Log.HeapShots.Count > count)
						return Log.HeapShots[Log.HeapShots.Count - 1];
					if (HasExited)
					{
						// What the process wrote before it ended.
						Log.Update();
						if (Log.HeapShots.Count > count)
							return Log.HeapShots[Log.HeapShots.Count - 1];
						throw new InvalidOperationException($"The process {Process.Id} ended before its heap shot.");
					}
					if (watch.Elapsed >= timeout)
						throw new TimeoutException($"No heap shot came from the log profiler within {timeout.TotalSeconds:0.#} s.");
					Thread.Sleep(10);
				}
			}
		}

		/// <summary>Collections started per generation, from the log's GC events.</summary>
		public IList<int> GcCounts
		{
			get
			{
				lock (sync)
				{
					Log.Update();
					return Log.GcCounts;
				}
			}
		}

		/// <summary>The managed heap's size of the last heap resize in the log.</summary>
		public long HeapSize
		{
			get
			{
				lock (sync)
				{
					Log.Update();
					return Log.HeapSize;
				}
			}
		}

		/// <summary>Ends the profiled process if it still runs.</summary>
		public void Kill()
		{
			if (Process != null && !Process.HasExited)
				Process.Kill();
		}

		/// <summary>Closes the log (and deletes it when it is a temporary file of the options); leaves the process running.</summary>
		public void Dispose()
		{
			lock (sync)
			{
				Log.Dispose();
				Process?.Dispose();
				if (Profiler.OwnsOutputFile)
				{
					try
					{
						File.Delete(Profiler.OutputFile);
					}
					catch (IOException)
					{
					}
					catch (UnauthorizedAccessException)
					{
					}
				}
			}
		}
	}
}
