using GaltaVan.Threading;

namespace A
{
    /// <summary>
    /// Local progress counter behind an OpProgressToken: P counts progress locally, K adds what was
    /// counted to the owning operation.
    /// </summary>
    internal sealed class UI
    {
        private readonly OpInfoToken owner;

        private readonly long applyInterval;

        private long pending;

        internal UI(OpInfoToken owner, long applyInterval)
        {
            this.owner = owner;
            this.applyInterval = applyInterval;
        }

        internal void P(long value)
        {
            this.pending += value;
            if (this.applyInterval > 0 && this.pending >= this.applyInterval)
                this.K();
        }

        internal void K()
        {
            if (this.pending != 0)
            {
                this.owner.IncreaseProgress(this.pending);
                this.pending = 0;
            }
        }
    }
}
