/*
 * Stores a set of instance ids as one bit per index of a WXN map, with the count kept in step by
 * Add and Remove. QD turns an id into an index, and 0 means the id is unknown. Enumeration and
 * CopyTo walk every id in the map's JG and keep those whose bit is set. Their cost therefore
 * follows the size of the map, not the size of the set, and their order is the map's order.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace GaltaVan.Profiler.Memory
{
    internal class InstanceIdBitSet
    {
        private const int MinBitSetCount = 5000;

        private readonly WXN instanceMap;

        private readonly BitArray bits;

        private int count;

        internal InstanceIdBitSet(WXN instanceMap, ICollection<TypeInstanceId> instanceIds)
        {
            this.instanceMap = instanceMap;
            // Sized MaxInstanceIndex + 1 so the highest index fits; BitArray throws
            // ArgumentOutOfRangeException for a larger index.
            this.bits = new BitArray(instanceMap.MaxInstanceIndex + 1);
            foreach (TypeInstanceId instanceId in instanceIds)
            {
                // Duplicate ids in the input are counted once, because Add returns false for a bit
                // that is already set.
                this.Add(instanceId);
            }
        }

        internal static bool ShouldUseBitSet(WXN instanceMap, int count)
        {
            // Both limits must hold: with VP = 1,280,000 the count must exceed 10,000, while with
            // VP = 100,000 (100,000 / 128 = 781) the 5000 minimum decides.
            return count > InstanceIdBitSet.MinBitSetCount && count > instanceMap.VP / 128;
        }

        internal bool Add(TypeInstanceId instanceId)
        {
            var index = this.instanceMap.QD(instanceId.ToValue());
            // An unknown id makes Add throw, while Remove and Contains just return false.
            if (index == 0)
                throw new ArgumentException("Invalid instance id");
            if (!this.bits[index])
            {
                this.bits[index] = true;
                this.count++;
                return true;
            }
            return false;
        }

        internal bool Remove(TypeInstanceId instanceId)
        {
            var index = this.instanceMap.QD(instanceId.ToValue());
            if (index != 0 && this.bits[index])
            {
                this.bits[index] = false;
                this.count--;
                return true;
            }
            return false;
        }

        internal bool Contains(TypeInstanceId instanceId)
        {
            int index = this.instanceMap.QD(instanceId.ToValue());
            return index != 0 && this.bits[index];
        }

        internal IEnumerator<TypeInstanceId> GetEnumerator()
        {
            var map = this.instanceMap;
            foreach (TypeInstanceId instanceId in map.JG)
            {
                int index = map.CD(instanceId.ToValue());
                if (this.bits[index])
                {
                    yield return instanceId;
                }
            }
        }

        /// <summary>
        /// The array needs room for Count items from arrayIndex; otherwise the indexer throws after
        /// some items have already been written.
        /// </summary>
        internal void CopyTo(TypeInstanceId[] array, int arrayIndex)
        {
            int targetIndex = arrayIndex;
            var map = this.instanceMap;
            foreach (TypeInstanceId instanceId in map.JG)
            {
                int index = map.CD(instanceId.ToValue());
                if (this.bits[index])
                    array[targetIndex++] = instanceId;
            }
        }

        internal int Count
        {
            get { return this.count; }
        }
    }
}
