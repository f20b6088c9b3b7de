using System;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// A size given both as a number of instances and as a number of bytes (e.g. held or reachable
    /// bytes).
    /// </summary>
    [Serializable]
    public struct ExtendedSize : IEquatable<ExtendedSize>
    {
        readonly int instancesCount;
        readonly long bytesCount;

        public ExtendedSize(int instancesCount, long bytesCount)
        {
            this.instancesCount = instancesCount;
            this.bytesCount = bytesCount;
        }

        public int InstancesCount
        {
            get { return instancesCount; }
        }

        public long BytesCount
        {
            get { return bytesCount; }
        }

        public static bool operator ==(ExtendedSize x, ExtendedSize y)
        {
            return x.Equals(y);
        }

        public static bool operator !=(ExtendedSize x, ExtendedSize y)
        {
            return !x.Equals(y);
        }

        public override bool Equals(object obj)
        {
            // False for null or any other type.
            return obj is ExtendedSize && Equals((ExtendedSize)obj);
        }

        public bool Equals(ExtendedSize other)
        {
            return instancesCount == other.instancesCount && bytesCount == other.bytesCount;
        }

        public override int GetHashCode()
        {
            // Equal values hash equal. Sizes with different fields can still collide.
            return instancesCount ^ bytesCount.GetHashCode();
        }
    }
}
