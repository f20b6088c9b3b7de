// Stand-in for IIS Express's RuntimeStatusClient: IIS Express is a host that this build doesn't have, so no worker process is ever running.
using System;
using System.Collections.Generic;

namespace Microsoft.Web.RuntimeStatus
{
    public sealed class RuntimeStatusClient : IDisposable
    {
        public IEnumerable<WorkerProcess> GetAllWorkerProcesses()
        {
            return new WorkerProcess[0];
        }

        public void Dispose()
        {
        }
    }
}
