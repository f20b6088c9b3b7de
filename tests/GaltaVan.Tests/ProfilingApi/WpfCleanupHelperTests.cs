using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Xunit;

namespace GaltaVan.Tests.ProfilingApi
{
	// WpfCleanupHelper runs in the profiled process: the native agent sets the cleanup event and then
	// waits on the finished event. Start needs the agent, so the test sets the helper's fields as Start
	// does, with WPF's dispatcher list and its lock replaced by fields of this class.
	public class WpfCleanupHelperTests
	{
		const BindingFlags Static = BindingFlags.NonPublic | BindingFlags.Static;
		static readonly object Gate = new object();
		static readonly List<WeakReference> Dispatchers = new List<WeakReference>();

		[Fact]
		public void ACleanupWithNoDispatcherStillSetsTheFinishedEvent()
		{
			Type helper = typeof(WpfCleanupHelper);
			var cleanup = new AutoResetEvent(false);
			var finished = new ManualResetEvent(false);
			helper.GetField("s_lockField", Static).SetValue(null, typeof(WpfCleanupHelperTests).GetField("Gate", Static));
			helper.GetField("s_dispatchersField", Static).SetValue(null, typeof(WpfCleanupHelperTests).GetField("Dispatchers", Static));
			helper.GetField("s_cleanupEvent", Static).SetValue(null, cleanup);
			helper.GetField("s_cleanupFinishedEvent", Static).SetValue(null, finished);
			var run = new Thread(() => helper.GetMethod("Run", Static).Invoke(null, null)) { IsBackground = true };
			run.Start();
			try
			{
				cleanup.Set();
				Assert.True(finished.WaitOne(5000));
			}
			finally
			{
				// Without a lock field the next round throws inside Run, and Run returns.
				helper.GetField("s_lockField", Static).SetValue(null, null);
				cleanup.Set();
				run.Join(5000);
				helper.GetField("s_dispatchersField", Static).SetValue(null, null);
				helper.GetField("s_cleanupEvent", Static).SetValue(null, null);
				helper.GetField("s_cleanupFinishedEvent", Static).SetValue(null, null);
			}
		}
	}
}
