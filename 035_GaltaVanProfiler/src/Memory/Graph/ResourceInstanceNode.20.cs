/*
 * Memory-graph node whose only addition to InstanceGraphNode is a read-only resource instance
 * identifier.
 */
namespace GaltaVan.Profiler.Memory.Graph
{
    #region Using Directives


    using GaltaVan.Profiler.Memory.ResourceTracker;

    #endregion

    public class ResourceInstanceNode : InstanceGraphNode
    {
        /// <summary>
        /// Returns ResourceInstInfo, a member inherited rather than declared here, so it has no
        /// setter.
        /// </summary>
        public ResourceInstanceId ResourceInstanceId {
            get {
                return this.ResourceInstInfo;
            }
        }

    }
}
