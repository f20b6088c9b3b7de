/*
 * Graph node for a tracked resource, exposing its inherited Id through a read-only
 * ResourceInstanceId property.
 */
namespace GaltaVan.Profiler.Memory.Graph
{
    public class ResourceInstanceNode : InstanceGraphNode
    {
        public GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceId ResourceInstanceId
        {
            get { return this.Id;}
        }
    }
}
