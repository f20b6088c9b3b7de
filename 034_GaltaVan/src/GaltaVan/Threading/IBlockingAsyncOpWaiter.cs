using System;
using System.Threading;

namespace GaltaVan.Threading
{
    /// <summary>
    /// A waiter that can wait for an operation that blocks the main thread, keeping the UI
    /// responsive while the operation runs.
    /// </summary>
    public interface IBlockingAsyncOpWaiter
    {
        void WaitForBlockingOperation(AsyncOp operation, ManualResetEvent continueEvent);
    }
}
