/*
 * Keeps a running tally of instance count and total bytes, adjusted one instance at a time through
 * Add and Remove, with a constructor that copies another tally's values; CollapseSettings only
 * holds three limits and a flag, with no logic of its own.
 */
using System;

using GaltaVan;

namespace GaltaVan.Profiler.Memory
{
    public class CollapsedInstancesData
    {
        int instancesCount;
        long bytesCount;

        internal CollapsedInstancesData()
        {
        }

        internal CollapsedInstancesData(CollapsedInstancesData data)
        {
            this.instancesCount = data.instancesCount;
            this.bytesCount = data.bytesCount;
        }

        internal void Add(long size)
        {
            this.instancesCount++;
            this.bytesCount += size;
        }

        /// <summary>
        /// Undoes one Add, so callers pass the size given when that instance was added, keeping
        /// BytesCount the sum of the sizes still counted.
        /// </summary>
        internal void Remove(long size)
        {
            this.instancesCount--;
            this.bytesCount -= size;
        }

        public int InstancesCount
        {
            get { return this.instancesCount; }
        }

        public long BytesCount
        {
            get { return this.bytesCount; }
        }
    }

    public class CollapseSettings
    {
        public int MaxLayerWidth { get; set; }

        public int MaxShortestRootPathHeight { get; set; }

        public bool CollapseRootNodes { get; set; }
    }

}
