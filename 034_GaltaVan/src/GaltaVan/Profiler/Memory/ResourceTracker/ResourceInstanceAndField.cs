using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory.ResourceTracker
{
    /// <summary>
    /// A resource instance wrapped by a managed instance, and the field that holds it (null when the
    /// field is not known).
    /// </summary>
    public struct ResourceInstanceAndField
    {
        public ResourceInstanceAndField(ResourceInstanceId instanceId, StructuredField field)
        {
            this.InstanceId = instanceId;
            this.Field = field;
        }

        public ResourceInstanceId InstanceId { get; }

        public StructuredField Field { get; }
    }
}
