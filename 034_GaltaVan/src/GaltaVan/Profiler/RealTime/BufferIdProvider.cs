/*
 * Issues buffer ids from a counter that is incremented atomically, so concurrent callers get
 * distinct ids, starting at 1, until the int wraps around.
 */
using System.Threading;

namespace GaltaVan.Profiler.RealTime
{
    public class BufferIdProvider : IIdProvider<BufferId>
    {
        private int lastId;

        /// <inheritdoc />
        public BufferId GetNewId()
        {
            int newId = Interlocked.Increment(ref this.lastId);

            return new BufferId(newId);
        }
    }
}
