using System;
using System.Threading;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Lets one operation at a time change a running session (start, stop, snapshot). It is held
    /// across awaits, so it is not bound to a thread: NS waits for it and returns the scope that
    /// gives it back, SS gives it back.
    /// </summary>
    internal sealed class ModifyLock
    {
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        internal IDisposable NS()
        {
            return this.NS(CancellationToken.None);
        }

        internal IDisposable NS(CancellationToken cancellationToken)
        {
            this.semaphore.Wait(cancellationToken);
            return new Scope(this);
        }

        internal void SS()
        {
            this.semaphore.Release();
        }

        private sealed class Scope : IDisposable
        {
            private ModifyLock owner;

            internal Scope(ModifyLock owner)
            {
                this.owner = owner;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref this.owner, null)?.SS();
            }
        }
    }
}
