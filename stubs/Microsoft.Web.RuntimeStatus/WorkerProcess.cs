// Stand-in for IIS Express's WorkerProcess: a running worker process and the bindings it serves.
using System;
using System.Collections.Generic;

namespace Microsoft.Web.RuntimeStatus
{
    public sealed class WorkerProcess : IDisposable
    {
        public WorkerProcess(int processId, IList<string> registeredBindings)
        {
            ProcessId = processId;
            RegisteredBindings = registeredBindings;
        }

        public int ProcessId { get; }

        public IList<string> RegisteredBindings { get; }

        public void Dispose()
        {
        }
    }
}
