/*
 * Exercises the event plumbing: ordered handler lists, a typed time dispatcher, change
 * notifications from a binding list, a least-recently-used cache, and an active listener whose own
 * worker hands events to a multicaster. The last test loops many times so that a send racing with
 * the worker's empty-queue check would show up as a missing delivery within the two-second wait.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using GaltaVan.Collections;
using GaltaVan.Util;
using GaltaVan.Util.Event;
using Xunit;

namespace GaltaVan.Tests.Foundation
{
	public class EventDispatcherTests
	{
		[Fact]
		public void AddedHandlersAreInvokedInOrderUntilRemoved()
		{
			var dispatcher = new EventDispatcher<EventArgs>();
			var calls = new List<string>();
			EventHandler<EventArgs> first = (s, e) => calls.Add("first");
			dispatcher.Collection.Add(first);
			dispatcher.Collection.Add((s, e) => calls.Add("second"));

			dispatcher.Invoke(this, EventArgs.Empty);
			dispatcher.Collection.Remove(first);
			dispatcher.Invoke(this, EventArgs.Empty);

			// The first call reaches both handlers in the order they were added; after first is
			// removed, only second runs.
			Assert.Equal(new[] { "first", "second", "second" }, calls);
		}

		[Fact]
		public void AbsTimeDispatcherHandsOutItsTypedCollection()
		{
			var dispatcher = new AbsTimeEventDispatcher();
			AbsTime received = AbsTime.Undefined;
			dispatcher.Collection.AddHandler((s, e) => received = e.Time);
			dispatcher.Invoke(this, new AbsTimeEventArgs(new AbsTime(42)));
			Assert.Equal(42.0, received.ToDouble());
		}

		[Fact]
		public void BindingListReportsEachChangeWithItsIndex()
		{
			var list = new SimpleBindingList<string>();
			var changes = new List<string>();
			list.ListChanged += (s, e) => changes.Add(e.ListChangedType + ":" + e.NewIndex);
			list.Add("a");
			list.Insert(0, "b");
			list[1] = "c";
			list.Remove("b");
			list.Clear();
			// Insert at 0 reports index 0, setting index 1 reports a change at 1, removing b (now
			// at 0) reports 0, and Clear reports one Reset with index -1.
			Assert.Equal(new[] { "ItemAdded:0", "ItemAdded:0", "ItemChanged:1", "ItemDeleted:0", "Reset:-1" }, changes);
		}

		[Fact]
		public void LruCacheDropsTheLeastRecentlyUsedEntry()
		{
			var cache = new IndexedLRUCache(2);
			cache["a"] = 1;
			cache["b"] = 2;
			// Reading a makes it the most recent entry, so adding c pushes out b rather than a.
			Assert.Equal(1, cache["a"]);
			cache["c"] = 3;
			Assert.Null(cache["b"]);
			Assert.Equal(1, cache["a"]);
			cache.Untrack("a");
			Assert.Null(cache["a"]);
		}

		private class CountingMulticaster : EventMulticaster
		{
			internal int Delivered;
			protected override object callListener(IEventListener listener, object _event) { Interlocked.Increment(ref Delivered); return null; }
		}

		private class Sink : IEventListener { }

		[Fact]
		public void ActiveListenerDeliversAnEventQueuedJustAsItsWorkerFindsTheQueueEmpty()
		{
			var multicaster = new CountingMulticaster();
			var listener = new ActiveListener(new Sink()) { Enabled = true };
			multicaster.addListener(listener);
			// Each event is sent as the worker finishes the one before and finds the queue empty.
			for (int i = 1; i <= 100000; i++)
			{
				listener.handleEvent(i);
				var watch = Stopwatch.StartNew();
				while (Volatile.Read(ref multicaster.Delivered) < i && watch.ElapsedMilliseconds < 2000) { }
				Assert.Equal(i, Volatile.Read(ref multicaster.Delivered));
			}
		}
	}
}
