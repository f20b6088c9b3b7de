using System;
using System.Threading;
using System.Threading.Tasks;

namespace GaltaVan.Threading
{
    /// <summary>
    /// An <see cref="IAsyncOpWaiter"/> that can also wait for an operation without blocking the
    /// caller, returning a task that completes when the wait ends.
    /// </summary>
    public interface IAsyncOpWaiterEx : IAsyncOpWaiter
    {
        Task WaitForOperationAsync(AsyncOp operation, WaitBehavior cancelBehavior, ManualResetEvent continueEvent);
    }
}
