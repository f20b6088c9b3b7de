/*
 * Exposes each resource instance graph node's resource instance identifier through a read-only
 * property.
 */
namespace GaltaVan.Profiler.Memory.Graph {
    public partial class ResourceInstanceNode : InstanceGraphNode {
        /// <summary>
        /// No setter, so callers can only read the stored identifier.
        /// </summary>
        public GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceId ResourceInstanceId {
            get {
                return resourceInstanceId;
            }
        }
    }
}
