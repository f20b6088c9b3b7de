using GaltaVan.UI.Plots;
using GaltaVan.Util;
using System;

namespace GaltaVan.UI.Plots
{

    /// <summary>
    /// Internal class used when drawing major ticks
    /// </summary>
    internal sealed class MajorTickData
    {
        internal object[] plotTextObjectIds;
        internal double pos;
        internal string str;
        internal int tickAxisPosition;

        internal MajorTickData()
        {
        }

        internal MajorTickData(string str, double pos, object[] plotTextObjectIds, int tickAxisPosition)
        {
            this.pos = pos;
            this.plotTextObjectIds = plotTextObjectIds;
            this.str = str;
            this.tickAxisPosition = tickAxisPosition;
        }
    }

    /// <summary>
    /// This class is C#'s response to the java fast vector class
    /// </summary>
    public abstract class FastVector
    {
        private System.Collections.ArrayList vector = new System.Collections.ArrayList();
        private int nEntries = 0;

        protected abstract object createObject();

        public object getNewObject()
        {
            // Reuses an object left from an earlier pass before creating a new one, so
            // ClearEntries followed by refilling allocates nothing.
            if (nEntries < vector.Count)
                return vector[nEntries++];
            object newObject = createObject();
            vector.Add(newObject);
            // After a fresh add every pooled object is in use, so the live count equals the list
            // size.
            nEntries = vector.Count;
            return newObject;
        }

        /// <summary>
        /// The indexer does not check against Count, so an index past Count returns a stale pooled
        /// object rather than failing.
        /// </summary>
        public object this[int index]
        {
            get
            {
                return vector[index];
            }
        }

        /// <summary>
        /// Drops the pooled objects as well; use ClearEntries to keep them for reuse.
        /// </summary>
        public void Clear()
        {
            vector.Clear();
            nEntries = 0;
        }

        public int Count
        {
            get
            {
                return nEntries;
            }
        }

        /// <summary>
        /// Only resets the live count; old objects stay in the list and are handed out again by
        /// getNewObject with their previous field values.
        /// </summary>
        public void ClearEntries()
        {
            nEntries = 0;
        }
    }

    /// <summary>
    /// Used when drawing major ticks to store information about tickmarks
    /// </summary>
    internal sealed class FastMajorTickDataVector : FastVector
    {
        protected override object createObject()
        {
            return new MajorTickData();
        }

        /// <summary>
        /// The pooled object may hold values from an earlier pass, so every field is copied.
        /// </summary>
        public void addMajorTickData(MajorTickData data)
        {
            MajorTickData newData = (MajorTickData)getNewObject();
            newData.pos = data.pos;
            newData.plotTextObjectIds = data.plotTextObjectIds;
            newData.str = data.str;
            newData.tickAxisPosition = data.tickAxisPosition;
        }

        /// <summary>
        /// tickAxisPosition is not given here, so it is left as it was on the reused entry.
        /// </summary>
        public void addMajorTickData(string str, double pos, object[] objectIds)
        {
            MajorTickData newData = (MajorTickData)getNewObject();
            newData.pos = pos;
            newData.plotTextObjectIds = objectIds;
            newData.str = str;
        }

        public MajorTickData majorTickDataAt(int index)
        {
            return (MajorTickData)this[index];
        }
    }
}
