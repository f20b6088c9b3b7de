using System;
using System.Threading;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Lets one operation at a time change a running session (start, stop, snapshot). It is held
    /// across awaits, so it is not bound to a thread: Enter waits for it and returns the scope that
    /// gives it back, Exit gives it back.
    /// </summary>
    internal sealed class ModifyLock
    {
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        internal IDisposable Enter()
        {
            return this.Enter(CancellationToken.None);
        }

        internal IDisposable Enter(CancellationToken cancellationToken)
        {
            this.semaphore.Wait(cancellationToken);
            return new Scope(this);
        }

        internal void Exit()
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
                Interlocked.Exchange(ref this.owner, null)?.Exit();
            }
        }
    }
}
