using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory.ResourceTracker
{
    partial class ResourceInstanceBase
    {
        private InstanceSnapshot snapshot;

        /// <summary>
        /// Ties the instance to the snapshot that holds it and its wrappers.
        /// </summary>
        internal void SetSnapshot(InstanceSnapshot snapshot)
        {
            this.snapshot = snapshot;
        }

        /// <summary>
        /// The managed instances of the snapshot that hold this resource instance; none while the
        /// instance is in no snapshot.
        /// </summary>
        public IList<WrapperInstance> WrapperInstances
        {
            get
            {
                var wrappers = new List<WrapperInstance>();
                if (this.snapshot != null)
                {
                    foreach (TypeInstanceId referrerId in this.snapshot.GetReferrers(TypeInstanceId.FromInstanceId(this.instanceId)))
                        wrappers.Add(new WrapperInstance(referrerId));
                }
                return wrappers;
            }
        }
    }
}
