/*
 * Pairs a size map keyed by type instance with a collection of held instances, keeping both
 * references exactly as the constructor receives them.
 */
using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory {
    public class HeldBytesData {
        public readonly IDictionary<TypeInstanceId, ExtendedSize> Sizes;

        public readonly ICollection<TypeInstanceId> HeldInstances;

        /// <summary>
        /// Being internal, only this assembly can build one; the readonly fields are fixed here,
        /// though their collections stay mutable.
        /// </summary>
        internal HeldBytesData(IDictionary<TypeInstanceId, ExtendedSize> sizes, ICollection<TypeInstanceId> heldInstances) {
            this.Sizes = sizes;
            this.HeldInstances = heldInstances;
        }
    }
}
