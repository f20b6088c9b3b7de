using GaltaVan.Metadata.Native;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// An unmanaged resource in the instance set picker, shown by its full name. Items of the same
    /// resource are equal.
    /// </summary>
    public sealed class ResourceItem : InstanceSetItem
    {
        public ResourceItem(UnmanagedResource resource)
            : base(resource.FullName)
        {
            this.Resource = resource;
        }

        public UnmanagedResource Resource { get; }

        public override bool Equals(object obj)
        {
            return obj is ResourceItem other && Equals(other.Resource, this.Resource);
        }

        public override int GetHashCode()
        {
            return this.Resource?.GetHashCode() ?? 0;
        }
    }
}
