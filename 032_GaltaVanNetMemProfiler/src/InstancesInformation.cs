/*
 * Holds four counts, of instances and bytes plus a second pair for new instances and new bytes,
 * fixed when the object is built.
 */
namespace GaltaVan.NetMemProfiler
{
    public class InstancesInformation
    {
        /// <summary>
        /// Being internal, only this assembly can create one; the get-only properties keep the
        /// values unchanged afterwards.
        /// </summary>
        internal InstancesInformation(int nInstances, long nBytes, int nNewInstances, long nNewBytes)
        {
            this.InstancesCount = nInstances;
            this.BytesCount = nBytes;
            this.NewInstancesCount = nNewInstances;
            this.NewBytesCount = nNewBytes;
        }

        public int InstancesCount { get; }
        public long BytesCount { get; }
        public int NewInstancesCount { get; }
        public long NewBytesCount { get; }

    }
}
