using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace GaltaVan.Diagnostics
{
	/// <summary>
	/// A named stopwatch that adds up the time of each timed run (Start, then dispose the returned
	/// ActiveStopwatch) and reports the count and total time to a logger.
	/// </summary>
	public sealed class StopwatchEx
	{
		private static readonly List<StopwatchEx> allStopwatches = new List<StopwatchEx>();

		private readonly string name;
		private readonly object syncRoot = new object();
		private TimeSpan totalTime;
		private int count;

		public StopwatchEx(string name)
		{
			this.name = name;
			lock (allStopwatches)
			{
				allStopwatches.Add(this);
			}
		}

		public ActiveStopwatch Start()
		{
			return new ActiveStopwatch(this);
		}

		public void Report(ILogger logger)
		{
			lock (syncRoot)
			{
				logger.Info(string.Format("{0}: {1} runs, {2:F1} ms", name, count, totalTime.TotalMilliseconds));
			}
		}

		public static void ReportAll(ILogger logger)
		{
			StopwatchEx[] stopwatches;
			lock (allStopwatches)
			{
				stopwatches = allStopwatches.ToArray();
			}
			foreach (StopwatchEx stopwatch in stopwatches)
			{
				stopwatch.Report(logger);
			}
		}

		private void Add(TimeSpan elapsed)
		{
			lock (syncRoot)
			{
				totalTime += elapsed;
				count++;
			}
		}

		/// <summary>
		/// One timed run; disposing it adds its time to the owner once.
		/// </summary>
		public sealed class ActiveStopwatch : IDisposable
		{
			private readonly StopwatchEx owner;
			private readonly Stopwatch stopwatch = Stopwatch.StartNew();
			private bool disposed;

			internal ActiveStopwatch(StopwatchEx owner)
			{
				this.owner = owner;
			}

			public void Dispose()
			{
				if (!disposed)
				{
					disposed = true;
					owner.Add(stopwatch.Elapsed);
				}
			}
		}
	}
}
