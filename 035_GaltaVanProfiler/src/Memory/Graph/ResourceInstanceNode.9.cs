/*
 * Exposes an instance-graph node's stored value, typed as a ResourceInstanceId.
 */
namespace GaltaVan.Profiler.Memory.Graph
{
    #region Using Directives

    using GaltaVan.Profiler.Memory.ResourceTracker;

    #endregion

    public class ResourceInstanceNode : InstanceGraphNode
    {
        #region Properties

        public ResourceInstanceId ResourceInstanceId
        {
            // The explicit cast throws InvalidCastException if the stored value is another type.
            get { return (ResourceInstanceId)o; }
        }

        #endregion
    }
}
