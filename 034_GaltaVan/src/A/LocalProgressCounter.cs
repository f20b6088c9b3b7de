using GaltaVan.Threading;

namespace A
{
    /// <summary>
    /// Local progress counter behind an OpProgressToken: IncreaseProgress counts progress locally, ApplyProgress adds what was
    /// counted to the owning operation.
    /// </summary>
    internal sealed class LocalProgressCounter
    {
        private readonly OpInfoToken owner;

        private readonly long applyInterval;

        private long pending;

        internal LocalProgressCounter(OpInfoToken owner, long applyInterval)
        {
            this.owner = owner;
            this.applyInterval = applyInterval;
        }

        internal void IncreaseProgress(long value)
        {
            this.pending += value;
            if (this.applyInterval > 0 && this.pending >= this.applyInterval)
                this.ApplyProgress();
        }

        internal void ApplyProgress()
        {
            if (this.pending != 0)
            {
                this.owner.IncreaseProgress(this.pending);
                this.pending = 0;
            }
        }
    }
}
