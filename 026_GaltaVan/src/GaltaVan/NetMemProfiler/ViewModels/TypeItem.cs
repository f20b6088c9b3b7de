using GaltaVan.Metadata.Managed;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// A type in the instance set picker, shown by the name given. Items of the same type are
    /// equal, so a selection can be found again in a rebuilt list.
    /// </summary>
    public sealed class TypeItem : InstanceSetItem
    {
        public TypeItem(ManagedType type, string name)
            : base(name)
        {
            this.Type = type;
        }

        public ManagedType Type { get; }

        public override bool Equals(object obj)
        {
            return obj is TypeItem other && Equals(other.Type, this.Type);
        }

        public override int GetHashCode()
        {
            return this.Type?.GetHashCode() ?? 0;
        }
    }
}
