/*
 * Tracks an instance count and a byte total for a collapsed group; the setters are private, so
 * only the constructors, AddInstance and RemoveInstance change them.
 */
using System;

namespace GaltaVan.Profiler.Memory.Graph
{
    public class CollapsedInstancesData
    {
        long bytesCount;
        int instancesCount;

        internal CollapsedInstancesData()
        { }
        
        internal CollapsedInstancesData(int instancesCount, long bytesCount)
        {
            this.InstancesCount = instancesCount;
            this.BytesCount = bytesCount;
        }

        /// <summary>
        /// Copies both totals, so later adds or removes on either object leave the other unchanged.
        /// </summary>
        internal CollapsedInstancesData(CollapsedInstancesData other)
        {
            this.InstancesCount = other.InstancesCount;
            this.BytesCount = other.BytesCount;
        }

        public long BytesCount
        {
            get
            {
                return this.bytesCount;
            }

            private set
            {
                this.bytesCount = value;
            }
        }

        public int InstancesCount
        {
            get
            {
                return this.instancesCount;
            }

            private set
            {
                this.instancesCount = value;
            }
        }

        /// <summary>
        /// Each call adds one instance and its size: from 2 instances and 100 bytes,
        /// AddInstance(40) yields 3 and 140.
        /// </summary>
        internal void AddInstance(long instanceByteSize)
        {
            this.InstancesCount++;
            this.BytesCount += instanceByteSize;
        }

        /// <summary>
        /// Undoes an AddInstance only when given the same size that instance was added with.
        /// </summary>
        internal void RemoveInstance(long instanceByteSize)
        {
            this.InstancesCount--;
            this.BytesCount -= instanceByteSize;
        }
    }
}
