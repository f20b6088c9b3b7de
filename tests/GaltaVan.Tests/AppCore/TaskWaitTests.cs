using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.NetMemProfiler;
using GaltaVan.Threading;
using Xunit;

namespace GaltaVan.Tests.AppCore
{
    /// <summary>
    /// How a profiler task waits for its operation (as the launch session's StartSession does):
    /// which wait of the application's waiter it takes, and where a failed operation's error goes.
    /// </summary>
    public class TaskWaitTests
    {
        /// <summary>
        /// Each wait method records which wait was used and completes the operation's task only
        /// then. The operation therefore always ends during the wait, never before it.
        /// </summary>
        private sealed class Waiter : IAsyncOpWaiterEx, IBlockingAsyncOpWaiter
        {
            public readonly TaskCompletionSource<bool> Work = new TaskCompletionSource<bool>();
            public Exception Failure;
            public string Used;
            public Exception Shown;

            private void Finish(string used)
            {
                this.Used = used;
                // With Failure set, the operation faults with that exception, so the tests can see
                // where a failed operation's error goes.
                if (this.Failure != null)
                    this.Work.SetException(this.Failure);
                else
                    this.Work.SetResult(true);
            }

            public void WaitForOperations(IEnumerable<AsyncOp> operations, WaitBehavior cancelBehavior, TimeSpan timeOut, ManualResetEvent continueEvent) => this.Finish("plain");

            public Task WaitForOperationAsync(AsyncOp operation, WaitBehavior cancelBehavior, ManualResetEvent continueEvent)
            {
                this.Finish("awaitable");
                return Task.FromResult(true);
            }

            public void WaitForBlockingOperation(AsyncOp operation, ManualResetEvent continueEvent) => this.Finish("blocking");

            public void ShowOperationError(Exception error) => this.Shown = error;
        }

        /// <summary>
        /// Returns the name of the waiter method the task chose for this behaviour, wait kind and
        /// sync/async call.
        /// </summary>
        private static string Wait(ProfilerTaskBehaviour behaviour, WaitBehavior waitBehavior, bool async)
        {
            var waiter = new Waiter();
            var scheduler = new ProfilerTaskScheduler(new EventInvoker(), waiter);
            using (ProfilerAsyncTask task = scheduler.BeginTask(behaviour))
            {
                // The operation wraps the waiter's task, which stays unfinished until one of the
                // wait methods runs.
                var op = new AsyncOp(waiter.Work.Task);
                if (async)
                    task.WaitForFinishedAsync(op, waitBehavior, ErrorAction.Report).Wait();
                else
                    task.WaitForFinished(op, waitBehavior, ErrorAction.Report);
            }

            // Disposing the task must end it at the scheduler, whichever wait was taken.
            Assert.False(scheduler.HasActiveTask);
            return waiter.Used;
        }

        [Fact]
        public void TheWaitFollowsTheTaskAndTheBehaviour()
        {
            // A task that blocks the main thread takes the blocking wait; a normal task waiting
            // synchronously takes the plain wait.
            Assert.Equal("blocking", Wait(ProfilerTaskBehaviour.BlocksMainThread, WaitBehavior.Modal, false));
            Assert.Equal("plain", Wait(ProfilerTaskBehaviour.Normal, WaitBehavior.Modal, false));
            // An async wait uses the awaitable wait only for Default. SynchronousWait forces the
            // plain wait even from the async call.
            Assert.Equal("awaitable", Wait(ProfilerTaskBehaviour.Normal, WaitBehavior.Default, true));
            Assert.Equal("plain", Wait(ProfilerTaskBehaviour.Normal, WaitBehavior.SynchronousWait, true));
        }

        [Fact]
        public void AnOperationThatEndsDuringTheWaitCountsAsCompleted()
        {
            foreach (bool async in new[] { false, true })
            {
                var waiter = new Waiter();
                var scheduler = new ProfilerTaskScheduler(new EventInvoker(), waiter);
                using (ProfilerAsyncTask task = scheduler.BeginTask())
                {
                    var op = new AsyncOp(waiter.Work.Task);
                    if (async)
                        task.WaitForFinishedAsync(op, WaitBehavior.Default, ErrorAction.Report).Wait();
                    else
                        task.WaitForFinished(op, WaitBehavior.Modal, ErrorAction.Report);
                    // The operation was still running when the wait began, yet the task counts its
                    // work as completed.
                    Assert.True(task.WorkCompleted);
                }
            }
        }

        [Fact]
        public void AFailedOperationIsShownOrThrownAsAsked()
        {
            var waiter = new Waiter { Failure = new InvalidOperationException("start failed") };
            var scheduler = new ProfilerTaskScheduler(new EventInvoker(), waiter);
            using (ProfilerAsyncTask task = scheduler.BeginTask())
            {
                // With ShowMessage the error is kept in task.Error and handed to
                // ShowOperationError instead of being thrown.
                task.WaitForFinished(new AsyncOp(waiter.Work.Task), WaitBehavior.Modal, ErrorAction.ShowMessage);
                Assert.Same(task.Error, waiter.Shown);
                Assert.Equal("start failed", task.Error.Message);
            }

            var thrower = new Waiter { Failure = new InvalidOperationException("stop failed") };
            // The waiter of an existing scheduler can be replaced; tasks begun afterwards use the
            // new one.
            scheduler.AsyncWaiter = thrower;
            using (ProfilerAsyncTask task = scheduler.BeginTask())
            {
                // Only the message is checked, so the exception may reach the caller as any type;
                // with Throw the error is not also shown.
                var error = Assert.ThrowsAny<Exception>(() =>
                    task.WaitForFinished(new AsyncOp(thrower.Work.Task), WaitBehavior.Default, ErrorAction.Throw));
                Assert.Equal("stop failed", error.Message);
                Assert.Null(thrower.Shown);
            }
        }
    }
}
