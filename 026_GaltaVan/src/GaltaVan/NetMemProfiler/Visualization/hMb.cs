using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// Command for expanding a given number of collapsed nodes.
    /// </summary>
    sealed class hMb : UICommand
    {
        private object target;
        private int count;
        private bool isTypeFilter;

        /// <summary>
        /// The target may be null, meaning no specific target. isTypeFilter is true only when
        /// target is a type whose instances alone should be expanded.
        /// </summary>
        internal hMb(object target, int count, bool isTypeFilter)
        {
            this.target = target;
            this.count = count;
            this.isTypeFilter = isTypeFilter;
        }

        internal object B
        {
            get { return target; }
        }

        internal int n
        {
            get { return count; }
        }

        internal bool f
        {
            get { return isTypeFilter; }
        }
    }
}
