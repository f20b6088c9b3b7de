using System;

using GaltaVan;
using GaltaVan.Profiler.Memory.Graph;

namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// Represents a stack of graph history elements.
    /// </summary>
    internal sealed class hYx<hYD> where hYD : IEquatable<hYD>
    {
        /// <summary>
        /// Entries are added to the history as they are performed. When the Undo command is provided
        /// the current index is decremented and entries from this.index-1 and down can be undone.
        /// If the graph changes again after the undo operations, the history element at this.index should
        /// be replaced and the current history cutoff at this index.
        /// </summary>
        private readonly System.Collections.Generic.List<GaltaVan.Profiler.Memory.Graph.RevertableGraphChanges<hYD>> history = new System.Collections.Generic.List<GaltaVan.Profiler.Memory.Graph.RevertableGraphChanges<hYD>>();

        internal bool c
        {
            // Redo is possible while entries remain at or past currentIndex. Undo is possible
            // while currentIndex is above zero.
            get { return currentIndex < history.Count; }
        }

        internal bool U
        {
            get { return currentIndex > 0; }
        }

        /// <summary>
        /// The current history index.
        /// </summary>
        private int currentIndex;
        /// <summary>
        /// The maximum number of history elements kept in the stack.
        /// </summary>
        private int maxEntries = 25;

        internal void HH(RevertableGraphChanges<hYD> changes)
        {
            // A new change after one or more undos discards the redo tail, so redo can never
            // replay changes that belonged to the abandoned branch.
            if (currentIndex < history.Count)
            {
                history.RemoveRange(currentIndex, history.Count - currentIndex);
            }
            history.Add(changes);
            currentIndex = history.Count;

            // Trimming removes the oldest entries first, so adding beyond the limit loses the
            // earliest undo steps.
            TrimToMaximum();
        }

        internal void Bo()
        {
            history.Clear();
            currentIndex = 0;
        }

        internal RevertableGraphChanges<hYD> BL()
        {
            if (!c)
            {
                throw new InvalidOperationException("No entries to redo");
            }

            RevertableGraphChanges<hYD> retVal = history[currentIndex];
            currentIndex++;

            return retVal;
        }

        internal RevertableGraphChanges<hYD> BM()
        {
            if (!U)
            {
                throw new InvalidOperationException("No entries to undo");
            }

            // Decrements before reading: the entry just below the index is the most recent change
            // still applied.
            currentIndex--;
            return history[currentIndex];
        }

        internal int l
        {
            get { return maxEntries; }
            set
            {
                // Zero or negative limits are rejected. Lowering the limit trims the existing
                // history at once.
                lA.mm(value < 1, "value");
                maxEntries = value;
                TrimToMaximum();
            }
        }

        private void TrimToMaximum()
        {
            if (history.Count > maxEntries)
            {
                int removeCount = history.Count - maxEntries;
                // For example, with 30 entries, a limit of 25 and currentIndex 28, 5 entries are
                // removed and the index becomes 23.
                history.RemoveRange(0, removeCount);
                currentIndex -= removeCount;
                // If we've removed the last undo-able entry through 
                // the resizing, clear the history (calling undo now
                // could completely scramble the state...).
                if (currentIndex < 0)
                {
                    Bo();
                }
            }
        }
    }
}
