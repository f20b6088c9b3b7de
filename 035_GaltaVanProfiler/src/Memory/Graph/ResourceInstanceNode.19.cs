/*
 * Exposes a resource node's inherited TypeInstanceId as a ResourceInstanceId through an explicit
 * cast.
 */
namespace GaltaVan.Profiler.Memory.Graph {
    using GaltaVan.Profiler.Memory.ResourceTracker;
    using System;
    
    
    public partial class ResourceInstanceNode : InstanceGraphNode {
        
        public ResourceInstanceId ResourceInstanceId {
            get {
                return ((ResourceInstanceId)(this.ItemId));
            }
        }
    }
}
