using System;
using System.Collections.Generic;
using System.Threading;

namespace GaltaVan.Threading
{
    /// <summary>
    /// Application support for waiting for operations to complete while showing their progress.
    /// </summary>
    public interface IAsyncOpWaiter
    {
        void WaitForOperations(IEnumerable<AsyncOp> operations, WaitBehavior cancelBehavior, TimeSpan timeOut, ManualResetEvent continueEvent);

        void ShowOperationError(Exception error);
    }
}
