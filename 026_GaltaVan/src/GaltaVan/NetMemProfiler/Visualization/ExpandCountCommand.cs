/*
 * Holds the settings for one expand-by-count action, set only in the constructor: a target, how
 * many items to expand, and a type-filter flag. hMh uses a null target for plain counts, and a
 * ManagedType with true for entries that expand a single type.
 */
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// Command for expanding a given number of collapsed nodes.
    /// </summary>
    sealed class ExpandCountCommand : UICommand
    {
        private object target;
        private int count;
        private bool isTypeFilter;

        internal ExpandCountCommand(object target, int count, bool isTypeFilter)
        {
            this.target = target;
            this.count = count;
            this.isTypeFilter = isTypeFilter;
        }

        internal object Target
        {
            get { return target; }
        }

        internal int Count
        {
            get { return count; }
        }

        internal bool IsTypeFilter
        {
            get { return isTypeFilter; }
        }
    }
}
