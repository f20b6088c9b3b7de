/*
 * An immutable pair of an index and a Util.SortDirection; both are set only by the constructor and
 * exposed read-only.
 */
using System;
using GaltaVan.Drawing;

namespace GaltaVan.UI.Grid
{
    public struct SortEntry
    {
        public SortEntry(int index, Util.SortDirection sortDirection)
        {
            this.index = index;
            this.sortDirection = sortDirection;
        }

        int index;
        public int Index
        {
            get { return index; }
        }

        Util.SortDirection sortDirection;
        public Util.SortDirection Direction
        {
            get { return sortDirection; }
        }

    }
}
