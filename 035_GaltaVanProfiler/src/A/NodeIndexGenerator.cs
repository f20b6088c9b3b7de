/*
 * Hands out node indexes in a thread-safe way, counting up from 1. Release does nothing, so an
 * index is never handed out twice.
 */
using System.Threading;

namespace A
{
    internal class NodeIndexGenerator
    {
        #region Fields
        private int _count = 0;
        #endregion Fields

        internal int Acquire()
        {
            return Interlocked.Increment(ref _count);
        }

        internal void Release(int index)
        {
        }
    }
}
