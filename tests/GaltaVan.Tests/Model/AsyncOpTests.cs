using System;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Threading;
using Xunit;

namespace GaltaVan.Tests.Model
{
	public class AsyncOpTests
	{
		/// <summary>
		/// Waits at most 5 seconds, so a hung operation fails the test instead of blocking the run.
		/// </summary>
		private static AsyncResult<T> Await<T>(AsyncOp<T> op)
		{
			Assert.True(op.Task.Wait(5000));
			return op.AsyncResult;
		}

		[Fact]
		public void CompletedTaskGivesTypedResultToEventsAndLateCallbacks()
		{
			var source = new TaskCompletionSource<int>();
			var op = new AsyncOp<int>(source.Task);
			OperationCompletedEventArgs<int> completed = null;
			op.Completed += (s, e) => completed = e;
			// The result stays pending until the source task completes.
			Assert.True(op.HasPendingResult);

			source.SetResult(42);

			Assert.True(Await(op).HasResult);
			Assert.Equal(42, op.Result);
			Assert.Equal(42, completed.Result);
			int late = 0;
			// Once the operation has finished, the callback runs before GetResult returns, as the
			// next assert reads its value straight away.
			op.GetResult(res => late = res.Result);
			Assert.Equal(42, late);
			Assert.False(op.HasPendingResult);
		}

		[Fact]
		public void FailedAndThrowingMethodsGiveTheirOwnErrorWithoutResult()
		{
			var error = new InvalidOperationException("boom");
			// A faulted task and a method that throws before returning a task both give the same
			// exception instance, not a wrapper.
			var failed = AsyncOp.Execute<int>(token => Task.FromException<int>(error));
			var thrown = AsyncOp.Execute<int>(token => { throw error; });

			Assert.Same(error, Await(failed).Error);
			Assert.Same(error, Await(thrown).Error);
			Assert.False(thrown.HasResult);
			Assert.False(thrown.IsCancelled);
		}

		[Fact]
		public void CancelReachesTheMethodTokenAndEndsCancelled()
		{
			var op = AsyncOp.Execute<int>(async token =>
			{
				// This delay ends only when the operation's token is cancelled.
				await Task.Delay(Timeout.Infinite, token.CancellationToken);
				return 1;
			});

			op.Cancel();

			var result = Await(op);
			// The result says IsCanceled and the operation says IsCancelled; both are checked as
			// named.
			Assert.True(result.IsCanceled);
			Assert.IsAssignableFrom<OperationCanceledException>(result.Error);
			Assert.True(op.IsCancelled);
			Assert.False(op.HasResult);
		}

		[Fact]
		public void StopEndsTheWorkButCompletesWithThePartialResult()
		{
			var partial = new System.Collections.Generic.List<int> { 1 };
			var opInfo = new OpInfo();
			// The list given as the partial result is returned by Stop even though the task itself
			// never returns it.
			var op = new AsyncOp<System.Collections.Generic.List<int>>(
				Task.Run(async () => { await Task.Delay(Timeout.Infinite, opInfo.CancellationToken); return partial; }), opInfo, partial);

			// Stop cancels the OpInfo token, but the operation ends with a result and not as
			// cancelled.
			op.Stop();

			var result = Await(op);
			Assert.True(result.HasResult);
			Assert.False(op.IsCancelled);
			Assert.Same(partial, op.Result);
			Assert.True(opInfo.IsCancelled);
		}

		[Fact]
		public void OpInfoFollowsItsParentTokenAndReportsChildProgress()
		{
			var parent = new CancellationTokenSource();
			// The OpInfo follows the parent token, so cancelling the parent cancels it.
			var opInfo = new OpInfo(parent.Token);
			OpProgress reported = null;
			var op = new AsyncOp(new TaskCompletionSource<bool>().Task, opInfo);
			op.ProgressChanged += (s, e) => reported = e.Progress;

			opInfo.Token.Start("Comparing", true);
			// Child progress nests under the current progress instead of replacing it.
			opInfo.Token.StartChildOp("Reading types", ProgressType.Unknown);

			Assert.Equal("Comparing", reported.Message);
			Assert.Equal("Reading types", reported.ChildProgress.Message);
			// CurrentProgress is the same object as the last one reported.
			Assert.Same(reported, op.CurrentProgress);
			parent.Cancel();
			Assert.True(opInfo.IsCancelled);
			Assert.Throws<OperationCanceledException>(() => opInfo.Token.CheckCancelled());
		}

		[Fact]
		public void SuspendedInvokerHoldsEventsUntilTheLastResume()
		{
			var invoker = new EventInvoker(null);
			int raised = 0;
			EventHandler handler = (s, e) => raised++;

			// Suspends are counted: events are held until the count returns to zero.
			invoker.Suspend();
			invoker.Suspend();
			invoker.RaiseEvent(handler, this, EventArgs.Empty);
			invoker.Resume();
			Assert.Equal(0, raised);
			invoker.Resume();
			Assert.Equal(1, raised);
			// A Resume without a matching Suspend throws.
			Assert.Throws<InvalidOperationException>(() => invoker.Resume());
		}
	}
}
