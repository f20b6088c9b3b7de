/*
 * Exercises the asynchronous worker model: a result reaching both the operation and its callback,
 * cancellation, errors kept on the result, continuations of failed parents, a manually finished
 * worker, and cancelling by group and work key. Await waits up to five seconds on the operation's
 * task, so a hung worker fails the test instead of blocking it.
 */
using System;
using System.Threading;
using GaltaVan.Threading;
using Xunit;

namespace GaltaVan.Tests.Model
{
	public class AsyncWorkerTests
	{
		private static AsyncResult Await(AsyncOp op)
		{
			Assert.True(op.Task.Wait(5000));
			return op.AsyncResult;
		}

		[Fact]
		public void WorkerMethodResultReachesOperationAndCallback()
		{
			AsyncOp<int> called = null;
			var done = new ManualResetEvent(false);
			var op = AsyncWorkerBase.ExecuteAsync<int>(new OperationInfo("Counting"), worker => 6 * 7,
				o => { called = o; done.Set(); });

			Assert.True(Await(op).HasResult);
			Assert.Equal(42, op.Result);
			// The callback is waited on through its own event instead of being assumed finished
			// along with the task.
			Assert.True(done.WaitOne(5000));
			Assert.Same(op, called);
		}

		[Fact]
		public void CancelledWorkerEndsCancelledAndFailingWorkerKeepsItsError()
		{
			var started = new ManualResetEvent(false);
			var cancelled = AsyncWorkerBase.ExecuteAsync<int>(worker =>
			{
				started.Set();
				while (true)
				{
					// The loop can end only through CheckCancelled, so the result must report a
					// cancellation.
					worker.CheckCancelled();
					Thread.Sleep(5);
				}
			});
			Assert.True(started.WaitOne(5000));
			cancelled.Cancel();
			var error = new InvalidOperationException("boom");
			var failed = AsyncWorkerBase.ExecuteAsync<int>(worker => { throw error; });

			Assert.True(Await(cancelled).IsCanceled);
			Assert.Same(error, Await(failed).Error);
		}

		[Fact]
		public void ContinuationOfFailedOperationFailsWithoutRunning()
		{
			var error = new InvalidOperationException("parent failed");
			var parent = AsyncOp.Execute<int>(token => { throw error; });
			bool ran = false;

			var continuation = parent.ContinueWith<int>(null, worker => { ran = true; return 1; });

			// The parent's error is passed on to the continuation, whose body never runs.
			Assert.Same(error, Await(continuation).Error);
			Assert.False(ran);
		}

		[Fact]
		public void ManualWorkerFinishesOnce()
		{
			var worker = new ManualAsyncWorker<string>();
			worker.NotifyFinished(new AsyncResult<string>("done"));

			Assert.Equal("done", worker.ActiveOperation.Result);
			Assert.Throws<InvalidOperationException>(() => worker.NotifyFinished(new AsyncResult<string>("again")));
		}

		private sealed class KeyedWorker : AsyncWorkerBase
		{
			public KeyedWorker(AsyncWorkerCollection collection, object workKey, object groupKey)
				: base(null, collection, null, null, workKey, groupKey) { }

			protected override AsyncResult ExecuteCore() { return null; }
		}

		[Fact]
		public void ExclusiveGroupCancelStopsTheWorkerWithThatGroupAndWorkKey()
		{
			var workers = new AsyncWorkerCollection();
			var match = new KeyedWorker(workers, "work", "group");
			// The same two keys in swapped roles show that the group key and the work key are each
			// matched in their own place.
			var crossed = new KeyedWorker(workers, "group", "work");

			workers.CancelExclusiveGroupWorkers("group", "work");

			Assert.True(match.ActiveOperation.IsCancelled);
			Assert.False(crossed.ActiveOperation.IsCancelled);
		}
	}
}
